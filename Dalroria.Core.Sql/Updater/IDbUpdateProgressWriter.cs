/*
 * Receives the progress of a database update: version start and end, no update found, each script
 * and its numbered commands, and exceptions.
 */
using System;

namespace Dalroria.Core.Sql.Updater;

public interface IDbUpdateProgressWriter
{
	void UpdateStarted(Version version);
	void UpdateCompleted(Version version);
	void NoUpdateFound(Version version);
	void StartScript(string name);
	void ProgressScript(int n);
	void Exception(Exception exception);
}
