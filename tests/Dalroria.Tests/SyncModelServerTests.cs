/*
 * Exercises the sync model against a live SQL database supplied by the class fixture. Each test
 * builds its own named database through Create. It then either loads the schema with DbLoader,
 * prepares tables from an XML model through DownloadController, or runs the generated download and
 * upload SQL. Create has to run first on each database, because the counts and levels asserted
 * later depend on the objects it creates. The Progress writer records every progress line in a
 * list, so a test can compare the exact sequence of messages.
 */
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
    /// <summary>
    /// Write appends a line to the shared list, prefixed with "!" when the colour is red. It
    /// returns a new Progress bound to that line's index, so Update on the returned writer appends
    /// " text" to that same line. Writing "Aktualizace tabulky Customer" and then calling
    /// Update("OK") gives the "... OK" lines the model test expects. Update on a Progress with the
    /// default index of -1 throws, because the list has no such index.
    /// </summary>
    private class Progress(List<string> lines, int line = -1) : IProgressWriter, IProgress
    {
        public IProgress Write(string text, Color? color = null) { lines.Add((color == Color.Red ? "!" : "") + text); return new Progress(lines, lines.Count - 1); }
        public void NewLine() { }
        public void Clear() { }
        public void Update(string text) => lines[line] += " " + text;
        public void Update(string text, Color color) => Update(text);
        public void Dispose() { }
    }

    /// <summary>
    /// Opens an adapter on the named database and runs the script in order. Country comes before
    /// Customer because CountryId references it, and the sales schema comes before its table and
    /// view. The single insert runs last, so Customer holds one existing row (Alfa) when sync
    /// columns are added later. Customer has an identity key, a not-null name, a decimal and a
    /// computed Total, while sales.Orders has no key and no identity.
    /// </summary>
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
        var adapter = Create("Load");
        // Adds a foreign key inside the non-dbo schema: Site references nothing and Visit
        // references Site.
        adapter.CreateCommand("CREATE TABLE sales.Site (Id int primary key)").ExecuteNonQuery();
        adapter.CreateCommand("CREATE TABLE sales.Visit (SiteId int, CONSTRAINT FK_Visit FOREIGN KEY (SiteId) REFERENCES sales.Site(Id))").ExecuteNonQuery();
        var database = DbLoader.LoadDatabase(adapter);

        // The five tables are Country, Customer and sales.Orders from Create, plus Site and Visit.
        // The view sales.vOrders is not counted.
        Assert.Equal(5, database.Tables.Count);
        // Levels follow reference depth: Country, with no foreign key, is level 1, while Visit and
        // Customer, which each reference another table, are level 2.
        Assert.Equal(2, database.FindTable("sales", "Visit").Level);
        var customer = database.FindTable("dbo", "Customer");
        Assert.Equal(1, database.FindTable("dbo", "Country").Level);
        Assert.Equal(2, customer.Level);
        // Columns keep declaration order and render as "name as type", with length or precision
        // only where the type carries one.
        Assert.Equal(new[] { "Id as int", "CountryId as int", "Name as nvarchar(100)", "Price as decimal(10,2)", "Total as int" }, customer.Columns.Select(c => c.ToString()));
        Assert.Same(customer.Columns[0], customer.IdentityColumn);
        Assert.True(customer.Columns[0].IsPrimaryKey);
        Assert.True(customer.Columns[4].IsComputed);
        // sales.Orders was created without an identity column, so IdentityColumn stays null.
        Assert.Null(database.FindTable("sales", "Orders").IdentityColumn);
    }

    [Fact]
    public void LoadTablesFromModelAddsSyncColumnsAndIndexes()
    {
        var adapter = Create("Model");
        var lines = new List<string>();
        var config = new Config { Sql = server.Config("Model") };
        // Only the config and the recording Progress are supplied; the other three arguments are
        // null.
        var controller = new DownloadController(config, null, new Progress(lines), null, null);
        // Customer falls back to the dbo schema, and sales.Orders is read through the view vOrders
        // with SiteId as its source SID column.
        var model = Model.LoadFromXml("<Model Name=\"M\"><Tables><Table Name=\"Customer\" /><Table Schema=\"sales\" Name=\"Orders\" SourceView=\"vOrders\" SourceSid=\"SiteId\" /></Tables></Model>");

        // 7 becomes the default of the added SyncSID column, so the existing Alfa row reads 7
        // below.
        var download = controller.LoadTablesFromModel(model, 7);
        // After the model line, each table gives one update line and one index line, in model
        // order.
        Assert.Equal(new[] { "načtení datového modelu M OK", "Aktualizace tabulky Customer OK", "Vytvoření indexu UX_SyncUID OK", "Aktualizace tabulky sales.Orders OK", "Vytvoření indexu UX_SyncUID OK" }, lines);
        Assert.All(download, t => Assert.Empty(t.Errors));
        Assert.Equal(7, adapter.CreateCommand("SELECT SyncSID FROM Customer").ExecuteScalar<short>());
        // SyncTST is a timestamp, so it reads back as an 8-byte array.
        Assert.Equal(8, adapter.CreateCommand("SELECT SyncTST FROM Customer").ExecuteScalar<byte[]>().Length);

        lines.Clear();
        Create("Upload");
        config.Sql = server.Config("Upload");
        // A fresh database is prepared with the third argument true, and index [1] is the
        // view-backed Orders table.
        var view = new DownloadController(config, null, new Progress(lines), null, null).LoadTablesFromModel(model, 7, true)[1];
        // Skip(3) drops the model line and Customer's two lines, leaving Orders' update line with
        // no index line after it.
        Assert.Equal(new[] { "Aktualizace tabulky sales.Orders OK" }, lines.Skip(3));
        Assert.True(view.DbTable.IsView);
        Assert.Equal("SiteId", view.SIDColumn.Name);
        Assert.Contains(view.DbTable.Columns, c => c.Name == "SyncUID");
        Assert.DoesNotContain(view.DbTable.Columns, c => c.IsPrimaryKey);
        // IndexMissing is false for the view, which is why no index line was written for it.
        Assert.False(view.IndexMissing);
    }

    [Fact]
    public async Task DownloadBatchSavesXmlRowsAndUploadQueryReadsChanges()
    {
        var adapter = Create("Data");
        var config = new Config { Sql = server.Config("Data") };
        var model = Model.LoadFromXml("<Model Name=\"M\"><Tables><Table Name=\"Country\" /><Table Name=\"Customer\" /></Tables></Model>");
        var country = new DownloadController(config, null, new Progress(new List<string>()), null, null).LoadTablesFromModel(model, 7)[0];
        // Runs Country's download command with the XML bound to @xml, and reads the single result
        // row as (updated, inserted).
        Task<(int upd, int ins)> Save(string xml) => adapter.CreateCommand(country.GetDownloadCommand()).AddParameter("@xml", xml).ExecuteObjectAsync(r => (r.GetInt32(0), r.GetInt32(1)));
        // Fixed SyncUID values let a later save target an existing row by UID.
        const string a = "6f9619ff-8b86-d011-b42d-00c04fc964f1", b = "6f9619ff-8b86-d011-b42d-00c04fc964f2";

        // Both UIDs are new, so 0 rows are updated and 2 are inserted, with the explicit Ids 5 and
        // 6 kept.
        Assert.Equal((0, 2), await Save($"<Root><Country Id=\"5\" Name=\"Česko\" SyncSID=\"1\" SyncUID=\"{a}\"/><Country Id=\"6\" Name=\"Slovensko\" SyncSID=\"1\" SyncUID=\"{b}\"/></Root>"));
        // The database timestamp taken here is the lower bound of the upload range, so only rows
        // changed after it count.
        var before = adapter.CreateCommand("select @@DBTS").ExecuteScalar<byte[]>();
        // Same UID a with a new name: one update and no insert.
        Assert.Equal((1, 0), await Save($"<Root><Country Id=\"5\" Name=\"Czechia\" SyncSID=\"1\" SyncUID=\"{a}\"/></Root>"));
        Assert.Equal("Czechia", adapter.CreateCommand("SELECT Name FROM Country WHERE Id = 5").ExecuteScalar<string>());
        // A 60-character name overflows Country's nvarchar(50) column, and the failure surfaces as
        // an exception that mentions truncation.
        var error = await Assert.ThrowsAnyAsync<Exception>(() => Save($"<Root><Country Id=\"8\" Name=\"{new string('x', 60)}\" SyncSID=\"1\" SyncUID=\"{Guid.NewGuid()}\"/></Root>"));
        Assert.Contains("truncated", error.Message);

        // Upload parameters are site 1, the timestamp from before the rename, and the current
        // @@DBTS. Only the renamed row falls inside that range.
        var command = adapter.CreateCommand(country.GetUploadCommand()).AddParameter("@SiteId", 1).AddParameter("@LastTimeStamp", before).AddParameter("@CurrentTimeStamp", adapter.CreateCommand("select @@DBTS").ExecuteScalar<byte[]>());
        using (command.OpenConnection())
        using (var xml = command.Command.ExecuteXmlReader())
        {
            // Read moves onto the first element, and ReadOuterXml returns it and advances past it,
            // so EOF shows it was the only row.
            xml.Read();
            var row = xml.ReadOuterXml();
            Assert.StartsWith("<Country Id=\"5\" Name=\"Czechia\" SyncSID=\"1\"", row);
            Assert.Contains(a, row);
            Assert.True(xml.EOF);
        }
    }
}
