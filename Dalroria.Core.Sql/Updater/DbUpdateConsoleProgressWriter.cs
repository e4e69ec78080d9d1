/*
 * Reports database update progress through an IConsoleWriter. Titles are bold, versions use the
 * info colour, script names use the script colour and exceptions use the error colour; all four
 * colours can be changed. StartScript writes the script name and a placeholder, remembers the
 * placeholder's TextPosition and moves to a new line. ProgressScript then writes its number at
 * that remembered position, so StartScript must run first for the count to land on the script's
 * line.
 */
using System.Drawing;
using Dalroria.Core.Base.Types;

namespace Dalroria.Core.Sql.Updater;

public class DbUpdateConsoleProgressWriter : IDbUpdateProgressWriter
{
	private readonly IConsoleWriter consoleWriter;
	private TextPosition lastPosition;

	public DbUpdateConsoleProgressWriter(IConsoleWriter consoleWriter)
	{
		this.consoleWriter = consoleWriter;
		TitleColor = Color.Green;
		InfoColor = Color.DimGray;
		ScriptColor = Color.Blue;
		ErrorColor = Color.DarkRed;
	}

	public Color TitleColor { get; set; }
	public Color InfoColor { get; set; }
	public Color ScriptColor { get; set; }
	public Color ErrorColor { get; set; }

	public virtual void Exception(Exception exception)
	{
		consoleWriter.Write(exception.ToString(), ErrorColor);
	}

	public virtual void UpdateStarted(Version version)
	{
		consoleWriter.Write("Update started\n", color: TitleColor, fontStyle: FontStyle.Bold);
		consoleWriter.Write($"version {version}\n", InfoColor);
	}

	public virtual void UpdateCompleted(Version version)
	{
		consoleWriter.Write("Update completed\n", color: TitleColor, fontStyle: FontStyle.Bold);
		consoleWriter.Write($"version {version}\n", InfoColor);
	}

	public virtual void NoUpdateFound(Version version)
	{
		consoleWriter.Write("No update was found\n", color: TitleColor, fontStyle: FontStyle.Bold);
		consoleWriter.Write($"version {version}\n", InfoColor);
	}

	public virtual void StartScript(string name)
	{
		consoleWriter.Write(name + "\t", ScriptColor);
		// The TextPosition returned for this single space is where ProgressScript later writes its
		// count. The number goes beside the name rather than on the following line.
		lastPosition = consoleWriter.Write(" ", null, null, null, null);
		consoleWriter.NewLine();
	}

	public virtual void ProgressScript(int n)
	{
		// Each call writes at the same stored position, so a new count is drawn over the previous
		// one.
		consoleWriter.Write($"{n}", ScriptColor, null, null, lastPosition);
	}
}
