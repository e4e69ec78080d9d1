/*
 * Tests the SQL tools that need no server: splitting scripts on GO, picking the scripts to run
 * from a version, reading a version from a script name, and turning text into a command.
 */
using System.Data;
using Dalroria.Core.Sql.Tools;
using Dalroria.Core.Sql.Updater;
using Xunit;

namespace Dalroria.Tests;

public class CoreSqlTests
{
    [Fact]
    public void ScriptParserSplitsOnGoAndKeepsInnerEmptyLines()
    {
        var parts = ScriptParser.Parse(new StringReader("create table A (x int)\r\ngo\r\n\r\nselect 1\r\n\r\nselect 2\r\nGO\r\n  go  \r\nselect 3")).ToList();

        // Line ends are normalised before comparing. GO counts in any case and with spaces around
        // it. Empty lines after GO are dropped while empty lines inside a part are kept, and the
        // last part, which has no GO, still ends with a line break.
        Assert.Equal(new[] { "create table A (x int)\r\n", "select 1\r\n\r\nselect 2\r\n", "select 3\r\n" }, parts.Select(p => p.Replace(Environment.NewLine, "\r\n")));
    }

    [Fact]
    public void VersionSelectorTakesIncrementalScriptsAndTheLastSummary()
    {
        var scripts = new[] { "1.0.0 a.sql", "1.1.0 b.sql", "1.2.0 c.sql", "1.1.5 sum.sql", "1.2.7 sum2.sql" }.Select(n => new DbScript(n, ""));

        // From 1.0.0, the incremental 1.1.0 and 1.2.0 scripts run and the later summary 1.2.7 is
        // taken, while 1.1.5 sum.sql, older than 1.2.0, is passed over.
        Assert.Equal(new[] { "1.1.0 b.sql", "1.2.0 c.sql", "1.2.7 sum2.sql" }, scripts.GetScriptsForVersion(new Version(1, 0, 0)).Select(s => s.ToString()));
        // Name omits the version prefix, so this filter drops sum2.sql. From 1.1.0 only 1.2.0
        // c.sql remains.
        Assert.Equal(new[] { "1.2.0 c.sql" }, scripts.Where(s => s.Name != "sum2.sql").GetScriptsForVersion(new Version(1, 1, 0)).Select(s => s.ToString()));
    }

    [Fact]
    public void DbScriptReadsVersionFromName()
    {
        var script = new DbScript("2.3.4 Update tables.sql", "select 1");
        Assert.Equal(new Version(2, 3, 4), script.Version);
        Assert.Equal("Update tables.sql", script.Name);

        var plain = new DbScript("Update.sql", "select 1");
        Assert.Equal(new Version(0, 0, 0), plain.Version);
        Assert.Equal("Update.sql", plain.ToString());
        // ToString gives a zero version no prefix and pads a two-part version to three parts.
        Assert.Equal("1.2.0 Title.sql", new DbScript("1.2 Title.sql", "select 1").ToString());
    }

    [Fact]
    public void CommandTextParserRecognisesExecAndInterpolatedParameters()
    {
        var proc = CommandTextParser.Parse("EXEC sp_addextendedproperty", CommandType.Text);
        Assert.Equal(CommandType.StoredProcedure, proc.CommandType);
        Assert.Equal("sp_addextendedproperty", proc.CommandText);

        var text = CommandTextParser.Parse("select 1");
        Assert.Equal(CommandType.Text, text.CommandType);

        var explicitProc = CommandTextParser.Parse("MyProc", CommandType.StoredProcedure);
        Assert.Equal(CommandType.StoredProcedure, explicitProc.CommandType);

        string name = null;
        // The holes become @p0 and @p1 in order, and a null value becomes DBNull.Value.
        var cmd = CommandTextParser.Parse((FormattableString)$"select * from T where Id={5} and Name={name}");
        Assert.Equal("select * from T where Id=@p0 and Name=@p1", cmd.CommandText);
        Assert.Equal(5, cmd.Parameters["@p0"].Value);
        Assert.Equal(DBNull.Value, cmd.Parameters["@p1"].Value);
    }
}
