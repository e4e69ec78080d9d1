// Sync.Model example against the SQL Server stand-in (dotnet run --project stubs/SqlServer): makes two
// tables, loads the database and a model, and prints the sync commands for each model table.
using Dalroria.Core.Sql.Client;
using Microsoft.Data.SqlClient;
using Sync.Model.DbObjects;
using Sync.Model.MappingObjects;
using Sync.Model.SyncObjects;

var server = args.FirstOrDefault() ?? "127.0.0.1,14330";
// The process id makes the database name unique per run, so the CREATE TABLE statements below
// never meet tables left by an earlier run.
var connectionString = SqlConfigExtensions.GetConnectionString(server, "SyncModelExample" + Environment.ProcessId, "sa", "example");
var adapter = new DbAdapter(() => new SqlConnection(connectionString));
adapter.CreateCommand("CREATE TABLE Country (Id int identity primary key, Name nvarchar(50))").ExecuteNonQuery();
// REFERENCES links Customer to Country with a foreign key. The loop below lists the loaded tables
// ordered by Level.
adapter.CreateCommand("CREATE TABLE Customer (Id int identity primary key, CountryId int REFERENCES Country(Id), Name nvarchar(100))").ExecuteNonQuery();

var database = DbLoader.LoadDatabase(adapter);
foreach (var table in database.Tables.Values.OrderBy(t => t.Level))
{
    Console.WriteLine($"{table.FullName} (level {table.Level}): {string.Join(", ", table.Columns)}");
}

// The model takes both tables but skips Customer's Name column.
var model = Model.LoadFromXml("<Model Name=\"Example\"><Tables><Table Name=\"Country\" /><Table Name=\"Customer\" SkipColumns=\"Name\" /></Tables></Model>");
var loader = new DbLoader(adapter);
foreach (var modelTable in model.Tables)
{
    // Each model table is paired with its table as loaded from the database. Its errors, joined by
    // "; ", are printed before the three generated commands.
    var sync = new SyncTable(modelTable, loader.LoadTable(modelTable, false), false);
    Console.WriteLine();
    Console.WriteLine($"-- {modelTable.FullName}: {string.Join("; ", sync.Errors)}");
    Console.WriteLine(sync.GetUpdateCommand(1));
    Console.WriteLine(sync.GetCreateIndexCommand());
    Console.WriteLine(sync.GetDownloadCommand());
}
