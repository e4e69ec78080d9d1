using Dalroria.Core.Sql.Client;
using Dalroria.Core.Sql.Tools;
using Xunit;

namespace Dalroria.Tests;

/// <summary>
/// Tests in the same xUnit collection run one after another, never in parallel.
/// </summary>
[Collection("UI")]
public class CoreSqlServerTests(SqlStandIn server) : IClassFixture<SqlStandIn>
{
    public class Item
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int? Amount { get; set; }
    }

    public class Day
    {
        public DayOfWeek Id { get; set; }
    }

    /// <summary>
    /// Each call creates Item with an identity Id, so rows inserted in order get 1, 2 and 3.
    /// </summary>
    private DbAdapter Adapter(string database)
    {
        var adapter = new DbAdapter(server.Config(database));
        adapter.CreateCommand("CREATE TABLE Item (Id int identity, Name nvarchar(50), Amount int)").ExecuteNonQuery();
        return adapter;
    }

    [Fact]
    public void AdapterConnectsAndKeepsVersionsAndProperties()
    {
        var adapter = new DbAdapter(server.Config("Props"));
        // TestConnection is false while the new database holds no table, and true once it has one.
        Assert.False(adapter.TestConnection());
        adapter.CreateCommand("CREATE TABLE T (A int)").ExecuteNonQuery();
        Assert.True(adapter.TestConnection());
        Assert.EndsWith(".Props (dbo)", adapter.GetConnectionInfo());

        // Versions read as 0.0 before any SetVersion. A later SetVersion overwrites an earlier
        // one, and a schema name keeps a separate version.
        Assert.Equal(new Version(), adapter.GetVersion());
        adapter.SetVersion(new Version(1, 2, 3));
        adapter.SetVersion(new Version(1, 2, 4));
        adapter.SetVersion(new Version(2, 0, 0), "sales");
        Assert.Equal(new Version(1, 2, 4), adapter.GetVersion());
        Assert.Equal(new Version(2, 0, 0), adapter.GetVersion("sales"));

        adapter.SetDbProperty("Owner", "Dalroria");
        Assert.Equal("Dalroria", adapter.GetDbProperty("Owner"));
        adapter.DeleteDbProperty("Owner");
        // The schema version is an extended property named Version, so deleting that property
        // resets the version to 0.0.
        adapter.DeleteSchemaProperty("sales", "Version");
        Assert.Null(adapter.GetDbProperty("Owner"));
        Assert.Equal(new Version(), adapter.GetVersion("sales"));
        // A server that does not answer within the one-second timeout gives false rather than an
        // exception.
        Assert.False(new DbAdapter(new SqlConfig { Server = "127.0.0.1,1", Database = "x", ConnectionTimeout = 1 }).TestConnection());
    }

    [Fact]
    public async Task CommandsExecuteAndMapRows()
    {
        var adapter = Adapter("Commands");
        // ExecuteNonQuery returns the affected row count. ExecuteIdentity returns the new row's
        // Id, here 2, and a null value is stored as NULL.
        Assert.Equal(1, adapter.CreateCommand("INSERT INTO Item (Name, Amount) VALUES (@Name, @Amount)").AddParameter("@Name", "a").AddParameter("@Amount", 10).ExecuteNonQuery());
        Assert.Equal(2, adapter.CreateCommand("INSERT INTO Item (Name, Amount) VALUES (@Name, @Amount)").AddParameter("@Name", "b").AddParameter("@Amount", null).ExecuteIdentity());
        Assert.Equal(3, await adapter.CreateCommand("INSERT INTO Item (Name) VALUES (@Name)").AddParameter("@Name", "c").ExecuteIdentityAsync());
        Assert.Equal(1, await adapter.CreateCommand("UPDATE Item SET Amount = @Amount WHERE Id = @Id").AddParameter("@Amount", 30).AddParameter("@Id", 3).ExecuteNonQueryAsync());

        Assert.Equal(3, adapter.CreateCommand("SELECT COUNT(*) FROM Item").ExecuteScalar<int>());
        // The interpolation hole becomes a parameter, not text.
        Assert.Equal("b", await adapter.CreateCommandInterpolated($"SELECT Name FROM Item WHERE Id = {2}").ExecuteScalarAsync<string>());
        var item = adapter.CreateCommand("SELECT * FROM Item WHERE Id = @Id").AddParameter("@Id", 1).ExecuteObject<Item>();
        Assert.Equal(("a", 10), (item.Name, item.Amount));
        Assert.Null((await adapter.CreateCommand("SELECT Id, Name, Amount FROM Item WHERE Id = 2").ExecuteObjectAsync<Item>()).Amount);
        // With allowNull, no matching row gives null. The next query returns three rows, and
        // ExecuteObject rejects that with an exception.
        Assert.Null(adapter.CreateCommand("SELECT * FROM Item WHERE Id = 9").ExecuteObject<Item>(allowNull: true));
        Assert.Throws<Exception>(() => adapter.CreateCommand("SELECT * FROM Item").ExecuteObject<Item>());
        Assert.Equal(new[] { "a", "b", "c" }, adapter.CreateCommand("SELECT * FROM Item ORDER BY Id").ExecuteList<Item>().Select(i => i.Name));
        // The int value 3 maps to the enum property as DayOfWeek.Wednesday.
        Assert.Equal(DayOfWeek.Wednesday, adapter.CreateCommand("SELECT Id FROM Item WHERE Id = 3").ExecuteObject<Day>().Id);
        Assert.Equal(new[] { 30 }, (await adapter.CreateCommand("SELECT Amount FROM Item WHERE Amount > 10").ExecuteListAsync(r => r.GetInt32(0))));

        adapter.CreateCommand("CREATE TABLE Sale (Price decimal(10,2), Day date)").ExecuteNonQuery();
        // Decimal and date values round-trip through parameters, including the leap day
        // 2024-02-29.
        adapter.CreateCommand("INSERT INTO Sale (Price, Day) VALUES (@Price, '2024-02-29')").AddParameter("@Price", 12.5m).ExecuteNonQuery();
        Assert.Equal(12.5m, adapter.CreateCommand("SELECT Price FROM Sale WHERE Day = @Day").AddParameter("@Day", new DateTime(2024, 2, 29)).ExecuteScalar<decimal>());
        Assert.Equal((12.5m, new DateTime(2024, 2, 29)), adapter.CreateCommand("SELECT Price, Day FROM Sale").ExecuteObject(r => (r.GetDecimal(0), r.GetDateTime(1))));
    }

    [Fact]
    public void DiscoveredParametersTakeColumnTypesAndAreCached()
    {
        var adapter = Adapter("Discover");
        var cache = new ParameterCache();
        const string sql = "INSERT INTO Item (Name, Amount) VALUES (@Name, @Amount)";

        var first = adapter.CreateCommand(sql).DiscoverParameters(cache);
        // For this INSERT text, the Name parameter reports size 100 for the nvarchar(50) column,
        // while the procedure below reports its declared 50.
        Assert.Equal(new[] { "@Name:NVarChar:100", "@Amount:Int:4" }, first.Command.Parameters.Cast<Microsoft.Data.SqlClient.SqlParameter>().Select(x => $"{x.ParameterName}:{x.SqlDbType}:{x.Size}"));
        Assert.True(cache.Contains(sql));
        // AddParameterValues fills the discovered parameters by position.
        first.AddParameterValues("x", 5).ExecuteNonQuery();

        // A command built from the cache gets its own parameter objects, and SetParametrValue
        // accepts a name with or without the @.
        var second = adapter.CreateCommand(sql).DiscoverParameters(cache).SetParametrValue("Name", "y").SetParametrValue("@Amount", 6);
        Assert.NotSame(first.Command.Parameters[0], second.Command.Parameters[0]);
        second.ExecuteNonQuery();
        // The two inserts give 5 + 6 = 11.
        Assert.Equal(11, adapter.CreateCommand("SELECT Amount FROM Item").ExecuteList(r => r.GetInt32(0)).Sum());
        // Discovery also works without a cache.
        Assert.Equal(6, adapter.CreateCommand("SELECT Amount FROM Item WHERE Name = @Name").DiscoverParameters().SetParametrValue("Name", "y").ExecuteScalar<int>());

        adapter.CreateCommand("CREATE PROCEDURE GetAmount @Name nvarchar(50), @Min int = 0 AS SELECT Amount FROM Item WHERE Name = @Name AND Amount > @Min").ExecuteNonQuery();
        // EXEC GetAmount is run as a stored procedure, and its cache entry is keyed by the
        // procedure name alone.
        var procedure = adapter.CreateCommand("EXEC GetAmount").DiscoverParameters(cache);
        Assert.Equal(new[] { "@Name:NVarChar:50", "@Min:Int:0" }, procedure.Command.Parameters.Cast<Microsoft.Data.SqlClient.SqlParameter>().Select(x => $"{x.ParameterName}:{x.SqlDbType}:{x.Size}"));
        // With Name x and Min 1, the single row with Amount 5 passes, so the scalar is 5.
        Assert.Equal(5, procedure.AddParameterValues("x", 1).ExecuteScalar<int>());
        Assert.True(cache.Contains("GetAmount"));
    }

    [Fact]
    public void ExtendedPropertiesBecomeConfigurationValues()
    {
        var adapter = new DbAdapter(server.Config("Settings"));
        adapter.SetDbProperty("Mail", "info@example.cz");
        adapter.SetVersion(new Version(3, 1, 0));
        var builder = new Dalroria.Core.Sql.CfgProvider.SqlConfigurationBuilder();
        Microsoft.Extensions.Configuration.MemoryConfigurationBuilderExtensions.AddInMemoryCollection(builder, new Dictionary<string, string> { ["Sql:Server"] = $"127.0.0.1,{server.Port}", ["Sql:Database"] = "Settings", ["Sql:Uid"] = "sa", ["Sql:Pwd"] = "x" });
        // The database's extended properties, Version among them, appear as keys under the Db
        // prefix.
        Dalroria.Core.Sql.CfgProvider.SqlConfigurationExtensions.AddExtendedProperties(builder, "Db", null);

        var configuration = builder.Build();
        Assert.Equal("info@example.cz", configuration["Db:Mail"]);
        Assert.Equal("3.1.0", configuration["Db:Version"]);
    }
}
