/*
 * Checks the sync model without a database. It covers XML model loading and saving, column
 * filtering, type declarations, and the SQL text SyncTable builds for altering, indexing,
 * downloading and uploading a table. Tables are assembled by hand from DbColumn values through Col
 * and Customer, so each test controls exactly which sync columns exist. The SQL assertions pin
 * exact strings, so any change to spacing, casing or column order in the generated commands breaks
 * them.
 */
using Sync.Model.DbObjects;
using Sync.Model.MappingObjects;
using Sync.Model.SyncObjects;
using Xunit;

namespace Dalroria.Tests;

public class SyncModelTests
{
    /// <summary>
    /// Sets only the fields the assertions read. A len of 0 means no length, and -1 is declared as
    /// max.
    /// </summary>
    private static DbColumn Col(string name, string type, int len = 0, bool pk = false, bool identity = false, bool computed = false, int precision = 0, int scale = 0) =>
        new() { Name = name, Type = type, MaxLength = len, IsPrimaryKey = pk, IsIdentity = identity, IsComputed = computed, Precision = precision, Scale = scale };

    /// <summary>
    /// withSyncColumns adds SyncSID, SyncTST and SyncUID under their default names, so SyncTable
    /// finds nothing to add.
    /// </summary>
    private static DbTable Customer(bool withSyncColumns)
    {
        var table = new DbTable(1, "dbo", "Customer");
        // A MaxLength of 200 on nvarchar is declared as nvarchar(100) in the generated SQL. The
        // computed Total and the identity Id are treated differently in the download command.
        table.Columns.AddRange(new[] { Col("Id", "int", pk: true, identity: true), Col("Name", "nvarchar", 200), Col("Price", "decimal", precision: 10, scale: 2), Col("Total", "decimal", computed: true, precision: 12, scale: 2) });
        table.IdentityColumn = table.Columns[0];
        if (withSyncColumns)
        {
            table.Columns.AddRange(new[] { Col("SyncSID", "smallint"), Col("SyncTST", "timestamp"), Col("SyncUID", "uniqueidentifier") });
        }
        return table;
    }

    [Fact]
    public void ModelRoundTripsThroughXml()
    {
        // Orders uses every optional attribute. Customer has no Schema and no Tst, so it falls
        // back to the defaults.
        var xml = "<Model Name=\"Shop\"><Tables><Table Schema=\"sales\" Name=\"Orders\" SourceView=\"vOrders\" SourceSid=\"SiteId\" Columns=\"A,B\" Tst=\"Stamp\" /><Table Name=\"Customer\" SkipColumns=\"Note\" /></Tables></Model>";

        var model = Model.LoadFromXml(xml);
        Assert.Equal("Shop", model.Name);
        Assert.Equal("sales.Orders", model.Tables[0].FullName);
        Assert.Equal("Stamp", model.Tables[0].TSTColumnName);
        // SourceSid does not change SIDColumnName, which stays SyncSID, whereas Tst does replace
        // the TST column name.
        Assert.Equal("SyncSID", model.Tables[0].SIDColumnName);
        Assert.Equal("dbo.Customer", model.Tables[1].FullName);

        // The saved XML keeps the custom Tst but leaves out any Sid attribute and the default dbo
        // schema. Saving a reloaded model reproduces the same text.
        var saved = Model.SaveToXml(model);
        Assert.Contains("Tst=\"Stamp\"", saved);
        Assert.DoesNotContain(" Sid=", saved);
        Assert.DoesNotContain("Schema=\"dbo\"", saved);
        Assert.Equal(saved, Model.SaveToXml(Model.LoadFromXml(saved)));
    }

    [Fact]
    public void ModelTableColumnListsDecideAllowedColumns()
    {
        // ColumnList admits only Id and Name, matched without regard to case as "id" shows, and
        // SkipColumnList then removes Name. A table with neither list allows every column.
        var table = new ModelTable { ColumnList = "Id,Name", SkipColumnList = "Name" };
        Assert.True(table.IsAllowedColumn("id"));
        Assert.False(table.IsAllowedColumn("Name"));
        Assert.False(table.IsAllowedColumn("Price"));
        Assert.True(new ModelTable().IsAllowedColumn("Price"));
    }

    [Fact]
    public void DbColumnDeclaresLengthsAndPrecision()
    {
        // Sized types show their length, -1 becomes max, and decimal takes precision and scale.
        // int drops its length of 4.
        Assert.Equal("decimal(10,2)", Col("a", "decimal", precision: 10, scale: 2).TypeDeclaration);
        Assert.Equal("nvarchar(max)", Col("a", "nvarchar", -1).TypeDeclaration);
        Assert.Equal("varbinary(16)", Col("a", "varbinary", 16).TypeDeclaration);
        Assert.Equal("int", Col("a", "int", 4).TypeDeclaration);
    }

    [Fact]
    public void MissingSyncColumnsAndIndexAreCreated()
    {
        var sync = new SyncTable(new ModelTable { Name = "Customer" }, Customer(false), false);

        Assert.True(sync.UpdateRequired);
        Assert.Equal(new[] { "Missing SID column SyncSID", "Missing TST column SyncTST", "Missing UID column SyncUID" }, sync.Errors);
        // Every missing column is added in one ALTER. SyncSID defaults to the passed SID (7) and
        // SyncUID to newid(), so the existing rows get values too.
        Assert.Equal("ALTER Table Customer Add SyncSID smallint not null default 7,SyncTST timestamp not null,SyncUID uniqueidentifier not null default newid()", sync.GetUpdateCommand(7));
        // UX_SyncUID is unique on SyncUID, which the download command uses to match rows.
        Assert.True(sync.IndexMissing);
        Assert.Equal("CREATE UNIQUE NONCLUSTERED INDEX UX_SyncUID ON Customer (SyncUID ASC)", sync.GetCreateIndexCommand());

        var ready = new SyncTable(new ModelTable { Name = "Customer" }, Customer(true), false);
        Assert.False(ready.UpdateRequired);
        Assert.Equal(string.Empty, ready.GetUpdateCommand(7));
    }

    [Fact]
    public void DownloadCommandInsertsAndUpdatesFromXml()
    {
        // Newlines are normalised so the expected SQL can be written with \n on any platform.
        var sql = new SyncTable(new ModelTable { Name = "Customer" }, Customer(true), false).GetDownloadCommand().Replace(Environment.NewLine, "\n");

        // IDENTITY_INSERT is turned on because the identity column Id is among the synced columns.
        Assert.Contains("EXEC sp_xml_preparedocument @idoc OUTPUT, @xml\nSET IDENTITY_INSERT Customer ON\n", sql);
        // The update sets only Name and Price, matched by SyncUID. Id is read but not updated, and
        // Total and SyncTST never enter the OPENXML column list.
        Assert.Contains("UPDATE Customer\nSET Name=X.Name,Price=X.Price\nFROM\n(\nSELECT * FROM OPENXML (@idoc, '/Root/Customer') WITH  (Id int,Name nvarchar(100),Price decimal(10,2),SyncSID smallint,SyncUID uniqueidentifier)\n) as X\nWHERE X.SyncUID = Customer.SyncUID\nSET @upd=@@ROWCOUNT\n", sql);
        // The insert takes only rows whose SyncUID is not yet in the table. The final SELECT
        // returns @upd and @ins together.
        Assert.Contains("INSERT Customer(Id,Name,Price,SyncSID,SyncUID)\nSELECT Id,Name,Price,SyncSID,SyncUID FROM OPENXML (@idoc, '/Root/Customer') WITH (Id int,Name nvarchar(100),Price decimal(10,2),SyncSID smallint,SyncUID uniqueidentifier)\nWHERE SyncUID not in (SELECT SyncUID FROM Customer)\nSET @ins=@@ROWCOUNT\n", sql);
        Assert.EndsWith("SET IDENTITY_INSERT Customer OFF\nSELECT @upd, @ins\n", sql);

        // Limiting ColumnList to Name leaves Id out, so no IDENTITY_INSERT is emitted and the
        // insert lists Name plus the sync columns.
        var limited = new SyncTable(new ModelTable { Name = "Customer", ColumnList = "Name" }, Customer(true), false).GetDownloadCommand();
        Assert.DoesNotContain("IDENTITY_INSERT", limited);
        Assert.Contains("INSERT Customer(Name,SyncSID,SyncUID)", limited);
    }

    [Fact]
    public void UploadCommandReadsViewWithRenamedSyncColumns()
    {
        var view = new DbTable(2, "sales", "Orders", "vOrders", true);
        // The view has no SyncSID or SyncTST. The model points SID at SiteId and TST at Stamp
        // instead.
        view.Columns.AddRange(new[] { Col("OrderId", "int"), Col("Total", "money", computed: true), Col("SiteId", "smallint"), Col("Stamp", "timestamp"), Col("SyncUID", "uniqueidentifier") });
        var model = new ModelTable { Schema = "sales", Name = "Orders", SourceView = "vOrders", SourceSIDColumnName = "SiteId", TSTColumnName = "Stamp" };

        var sync = new SyncTable(model, view, true);

        // The model names resolve every sync column and SyncUID is present, so nothing is
        // reported.
        Assert.Empty(sync.Errors);
        Assert.False(sync.IndexMissing);
        Assert.Equal("sp_refreshview sales.vOrders", sync.GetRefreshViewCommand());
        // Each renamed sync column is selected twice, once under its own name and once aliased to
        // its default sync name. The query filters by @SiteId and by the range (@LastTimeStamp,
        // @CurrentTimeStamp], and the computed Total is left out.
        Assert.Equal("SELECT OrderId,SiteId,SiteId as SyncSID,Stamp,Stamp as SyncTST,SyncUID FROM sales.vOrders as Orders WHERE SiteId=@SiteId and Stamp>@LastTimeStamp and Stamp<=@CurrentTimeStamp FOR XML AUTO", sync.GetUploadCommand());
        // With the third argument false, SIDColumn resolves to SyncSID instead of the source
        // SiteId.
        Assert.Equal("SyncSID", new SyncTable(model, view, false).SIDColumn.Name);
    }
}
