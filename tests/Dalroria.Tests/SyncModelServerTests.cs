using Dalroria.Core.Base.Types;
using Dalroria.Core.Sql.Client;
using Sync.Client.Cfg;
using Sync.Client.Controller;
using Sync.Model.DbObjects;
using Sync.Model.MappingObjects;
using Xunit;

namespace Dalroria.Tests;

public class SyncModelServerTests(SqlStandIn server) : IClassFixture<SqlStandIn>
{
    private class Progress(List<string> lines, int line = -1) : IProgressWriter, IProgress
    {
        public IProgress Write(string text, Color? color = null) { lines.Add((color == Color.Red ? "!" : "") + text); return new Progress(lines, lines.Count - 1); }
        public void NewLine() { }
        public void Clear() { }
        public void Update(string text) => lines[line] += " " + text;
        public void Update(string text, Color color) => Update(text);
        public void Dispose() { }
    }

    private DbAdapter Create(string database)
    {
        var adapter = new DbAdapter(server.Config(database));
        foreach (var sql in new[]
        {
            "CREATE TABLE Country (Id int identity primary key, Name nvarchar(50))",
            "CREATE TABLE Customer (Id int identity, CountryId int REFERENCES Country(Id), Name nvarchar(100) not null, Price decimal(10,2), Total AS (Price * 2), CONSTRAINT PK_Customer PRIMARY KEY CLUSTERED (Id))",
            "CREATE SCHEMA sales",
            "CREATE TABLE sales.Orders (OrderId int, SiteId smallint, Amount money)",
            "CREATE VIEW sales.vOrders AS SELECT * FROM sales.Orders",
            "INSERT INTO Customer (Name, Price) VALUES ('Alfa', 1.5)"
        })
        {
            adapter.CreateCommand(sql).ExecuteNonQuery();
        }
        return adapter;
    }

    [Fact]
    public void LoadDatabaseReadsTablesReferencesLevelsAndColumns()
    {
        var database = DbLoader.LoadDatabase(Create("Load"));

        Assert.Equal(3, database.Tables.Count);
        var customer = database.FindTable("dbo", "Customer");
        Assert.Equal(1, database.FindTable("dbo", "Country").Level);
        Assert.Equal(2, customer.Level);
        Assert.Equal(new[] { "Id as int", "CountryId as int", "Name as nvarchar(200)", "Price as decimal(10,2)", "Total as int" }, customer.Columns.Select(c => c.ToString()));
        Assert.Same(customer.Columns[0], customer.IdentityColumn);
        Assert.True(customer.Columns[0].IsPrimaryKey);
        Assert.True(customer.Columns[4].IsComputed);
        Assert.Null(database.FindTable("sales", "Orders").IdentityColumn);
    }

    [Fact]
    public void LoadTablesFromModelAddsSyncColumnsAndIndexes()
    {
        var adapter = Create("Model");
        var lines = new List<string>();
        var config = new Config { Sql = server.Config("Model") };
        var controller = new DownloadController(config, null, new Progress(lines), null, null);
        var model = Model.LoadFromXml("<Model Name=\"M\"><Tables><Table Name=\"Customer\" /><Table Schema=\"sales\" Name=\"Orders\" SourceView=\"vOrders\" SourceSid=\"SiteId\" /></Tables></Model>");

        var download = controller.LoadTablesFromModel(model, 7);
        Assert.Equal(new[] { "načtení datového modelu M OK", "Aktualizace tabulky Customer OK", "Vytvoření indexu UX_SyncUID OK", "Aktualizace tabulky sales.Orders OK", "Vytvoření indexu UX_SyncUID OK" }, lines);
        Assert.All(download, t => Assert.Empty(t.Errors));
        Assert.Equal(7, adapter.CreateCommand("SELECT SyncSID FROM Customer").ExecuteScalar<short>());
        Assert.Equal(8, adapter.CreateCommand("SELECT SyncTST FROM Customer").ExecuteScalar<byte[]>().Length);

        lines.Clear();
        Create("Upload");
        config.Sql = server.Config("Upload");
        var view = new DownloadController(config, null, new Progress(lines), null, null).LoadTablesFromModel(model, 7, true)[1];
        Assert.Equal(new[] { "Aktualizace tabulky sales.Orders OK" }, lines.Skip(3));
        Assert.True(view.DbTable.IsView);
        Assert.Equal("SiteId", view.SIDColumn.Name);
        Assert.Contains(view.DbTable.Columns, c => c.Name == "SyncUID");
        Assert.False(view.IndexMissing);
    }
}
