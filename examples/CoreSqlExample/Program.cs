// Dalroria.Core.Sql example against the SQL Server stand-in (dotnet run --project stubs/SqlServer):
// versioned scripts through DbUpdater, database properties, and the extended-properties configuration provider.
using System.Drawing;
using Dalroria.Core.Base.Types;
using Dalroria.Core.Sql.CfgProvider;
using Dalroria.Core.Sql.Client;
using Dalroria.Core.Sql.Updater;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;

var server = args.FirstOrDefault() ?? "127.0.0.1,14330";
var connectionString = SqlConfigExtensions.GetConnectionString(server, "CoreSqlExample", "sa", "example");
var adapter = new DbAdapter(() => new SqlConnection(connectionString));

// Each script name begins with its version, 1.0.0 and then 1.1.0. The first script holds two
// statements separated by a GO line.
var scripts = new[]
{
    new DbScript("1.0.0 Create.sql", "CREATE TABLE Note (Id int identity, Text nvarchar(100))\nGO\nINSERT INTO Note (Text) VALUES ('první')"),
    new DbScript("1.1.0 Second.sql", "INSERT INTO Note (Text) VALUES ('druhá')"),
};
// The updater receives the adapter's GetConnection as a method group, so it uses the same
// connection string as the adapter.
await new DbUpdater(adapter.GetConnection, new DbUpdateConsoleProgressWriter(new StdoutWriter())).Run(scripts);
// ExecuteList maps each result row through the lambda, which reads column 0 as a string.
Console.WriteLine($"database version {adapter.GetVersion()}, notes: {string.Join(", ", adapter.CreateCommand("SELECT Text FROM Note").ExecuteList(r => r.GetString(0)))}");

// The property is set before Build, so it exists in the database when the provider below reads it.
adapter.SetDbProperty("Owner", "Dalroria");
var builder = new SqlConfigurationBuilder();
// These in-memory keys supply the server and login values. AddExtendedProperties registers its
// provider under the "Db" prefix, so the loop keeps only keys starting with "Db:" and prints them
// sorted.
builder.AddInMemoryCollection(new Dictionary<string, string> { ["Sql:Server"] = server, ["Sql:Database"] = "CoreSqlExample", ["Sql:Uid"] = "sa", ["Sql:Pwd"] = "example" });
builder.AddExtendedProperties("Db", null);
foreach (var (key, value) in builder.Build().AsEnumerable().Where(p => p.Key.StartsWith("Db:")).OrderBy(p => p.Key))
{
    Console.WriteLine($"{key} = {value}");
}
adapter.DeleteDbProperty("Owner");
// When the getter returns null, "(none)" is printed instead.
Console.WriteLine($"Owner after delete: {adapter.GetDbProperty("Owner") ?? "(none)"}");

// Writes the updater's progress to the terminal; colours are left out.
class StdoutWriter : IConsoleWriter
{
    public bool IsLocked { get; set; }
    public TextPosition Write(string text, TextFormat format, TextPosition position = null) => Write(text, position: position);
    public TextPosition Write(string text, Color? color = null, FontStyle? fontStyle = null, float? size = null, TextPosition position = null)
    {
        Console.Write(position == null ? text : $"    část {text}{Environment.NewLine}");
        // Unlike the writer in the app example, this returns a new TextPosition with no length
        // set.
        return position ?? new TextPosition();
    }
    public void NewLine() => Console.WriteLine();
    public void Clear() { }
    public string Save() => string.Empty;
    public void Restore(string value) { }
}
