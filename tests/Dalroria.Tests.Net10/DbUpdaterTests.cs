using System.Drawing;
using Dalroria.Core.Base.Types;
using Dalroria.Core.Sql.Client;
using Dalroria.Core.Sql.Updater;
using Xunit;

namespace Dalroria.Tests;

public class DbUpdaterTests(SqlStandIn server) : IClassFixture<SqlStandIn>
{
    /// <summary>
    /// Shadows System.Console inside this class. Only the text is kept: colour, font and size are
    /// ignored, and NewLine, Clear, Save and Restore do nothing.
    /// </summary>
    private class Console : IConsoleWriter
    {
        public List<string> Lines { get; } = new();
        public bool IsLocked { get; set; }
        public TextPosition Write(string text, TextFormat format, TextPosition position = null) => Write(text, position: position);
        public TextPosition Write(string text, Color? color = null, FontStyle? fontStyle = null, float? size = null, TextPosition position = null)
        {
            // Text written at a position joins the last entry, and text without one starts a new
            // entry.
            if (position != null) Lines[^1] += text; else Lines.Add(text);
            return new TextPosition();
        }
        public void NewLine() { }
        public void Clear() { }
        public string Save() => "";
        public void Restore(string value) { }
    }

    [Fact]
    public async Task RunAppliesNewerScriptsInOrderAndStopsAtAFailure()
    {
        // One connection string without SqlCredential, so that the pooled connection stays in the
        // transaction (a credential object per connection would make a new pool and need DTC).
        var connectionString = SqlConfigExtensions.GetConnectionString($"127.0.0.1,{server.Port}", "Updater", "sa", "x");
        var adapter = new DbAdapter(() => new Microsoft.Data.SqlClient.SqlConnection(connectionString));
        adapter.SetVersion(new Version(1, 0, 0));
        var console = new Console();
        var updater = new DbUpdater(adapter.GetConnection, new DbUpdateConsoleProgressWriter(console));
        var scripts = new[]
        {
            new DbScript("1.0.0 Start.sql", "CREATE TABLE Old (A int)"),
            new DbScript("1.1.0 Tables.sql", "CREATE TABLE A (Id int, Name nvarchar(20))\nGO\nINSERT INTO A (Id, Name) VALUES (1, 'x')\nGO"),
            new DbScript("1.1.5 Summary.sql", "CREATE TABLE Summary (A int)"),
            new DbScript("1.2.0 More.sql", "UPDATE A SET Name = 'y' WHERE Id = 1"),
        };

        // The database is at 1.0.0, so 1.0.0 Start.sql is not run. 1.1.5 Summary.sql is passed
        // over because 1.2.0 More.sql is newer, so the report names only the 1.1.0 and 1.2.0
        // scripts.
        await updater.Run(scripts);

        Assert.Equal(new Version(1, 2, 0), adapter.GetVersion());
        Assert.Equal("y", adapter.CreateCommand("SELECT Name FROM A WHERE Id = 1").ExecuteScalar<string>());
        Assert.Equal(new[] { "Update started\n", "version 1.0.0\n", "1.1.0 Tables.sql\t", " 12", "1.2.0 More.sql\t", " 1", "Update completed\n", "version 1.2.0\n" }, console.Lines);

        console.Lines.Clear();
        // An unchanged table count after the failing run shows that the table made by the first
        // batch of 1.3.0 Broken.sql is rolled back, and 1.4.0 Next.sql is never reached.
        var tables = adapter.CreateCommand("SELECT COUNT(*) FROM sys.Tables").ExecuteScalar<int>();
        await updater.Run(scripts.Append(new DbScript("1.3.0 Broken.sql", "CREATE TABLE Partial (A int)\nGO\nMERGE A")).Append(new DbScript("1.4.0 Next.sql", "CREATE TABLE Next (A int)")));
        Assert.Equal(new Version(1, 2, 0), adapter.GetVersion());
        Assert.Equal(tables, adapter.CreateCommand("SELECT COUNT(*) FROM sys.Tables").ExecuteScalar<int>());
        // With a progress writer, Run returns normally after the failure, and no completion line
        // is written.
        Assert.DoesNotContain(console.Lines, l => l.Contains("Update completed"));
        // Without a progress writer the failure reaches the caller.
        await Assert.ThrowsAsync<Microsoft.Data.SqlClient.SqlException>(() => new DbUpdater(adapter.GetConnection, null).Run(scripts.Append(new DbScript("1.3.0 Broken.sql", "MERGE A"))));

        console.Lines.Clear();
        // Running the original list again at 1.2.0 finds nothing newer.
        await updater.Run(scripts);
        Assert.Equal(new[] { "No update was found\n", "version 1.2.0\n" }, console.Lines);
    }
}
