/*
 * Splits SQL text into batches at lines that hold only GO, ignoring case and surrounding
 * whitespace. The string overload drops empty lines while splitting. The reader overload reads
 * lines lazily and closes the reader when enumeration ends or stops early.
 */
using System.Text;
using Dalroria.Core.Base.Extensions;

namespace Dalroria.Core.Sql.Updater;

public static class ScriptParser
{
	public static IEnumerable<string> Parse(string source)
	{
		var lines = source.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
		return Parse(lines);
	}

	public static IEnumerable<string> Parse(TextReader reader)
	{
		return Parse(GetLines(reader));
	}

	private static IEnumerable<string> GetLines(TextReader reader)
	{
		try
		{
			while (reader.Peek() >= 0)
			{
				yield return reader.ReadLine()!;
			}
		}
		finally
		{
			reader.Close();
		}
	}

	private static IEnumerable<string> Parse(IEnumerable<string> lines)
	{
		var sb = new StringBuilder();
		var emptyLines = 0;

		foreach (var l in lines)
		{
			var line = l.Trim();
			if (line.Equals("go", StringComparison.OrdinalIgnoreCase))
			{
				emptyLines = 0;
				// we have something
				if (sb.Length != 0)
				{
					var cmd = sb.ToString();
					sb.Clear();
					yield return cmd;
				}
			}
			else if (line.Length > 0)
			{
				// Blank lines seen inside a batch are counted and passed to AppendLines only when
				// more content follows. Leading blank lines and blank lines before a GO are
				// therefore dropped.
				sb.AppendLines(emptyLines);
				emptyLines = 0;
				// Leading indentation is kept and only trailing whitespace is removed.
				sb.AppendLine(l.TrimEnd());
			}
			else
			{
				if (sb.Length > 0)
				{
					emptyLines++;
				}
			}
		}

		// A last batch with no closing GO is still returned.
		if (sb.Length > 0)
		{
			yield return sb.ToString();
		}
	}
}
