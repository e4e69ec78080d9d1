/*
 * Builds a SqlCommand from either a plain string or an interpolated string. For a plain string,
 * blank text gives an empty command, and an explicit StoredProcedure or TableDirect type is kept
 * as given. Otherwise text starting with EXEC or EXECUTE becomes a stored procedure call with that
 * keyword removed. For an interpolated string, each hole becomes a numbered parameter.
 */
using System.Data;
using Dalroria.Core.Base.Extensions;

namespace Dalroria.Core.Sql.Tools;

public static class CommandTextParser
{
	public static SqlCommand Parse(string commandText, CommandType commandType = default)
	{
		if (commandText.IsNullOrWhiteSpace())
		{
			return new SqlCommand();
		}

		// CommandType.Text is 1, and the parameter's default of 0 is below it. So only
		// StoredProcedure (4) and TableDirect (512) skip the EXEC check.
		if (commandType > CommandType.Text)
		{
			return new SqlCommand { CommandText = commandText, CommandType = commandType };
		}

		return IsStoredProcedure(ref commandText)
			? new SqlCommand { CommandText = commandText, CommandType = CommandType.StoredProcedure }
			: new SqlCommand(commandText);
	}

	public static SqlCommand Parse(FormattableString commandTextInterpolated)
	{
		var command = new SqlCommand();
		var sqlParameters = commandTextInterpolated.GetArguments()
			.Select((a, i) => new SqlParameter
			{
				ParameterName = $"@p{i}",
				Value = a ?? DBNull.Value,
			}).ToArray();

		// Each placeholder is replaced by its parameter name. For example, $"select * from t where
		// id = {id}" has the format "…id = {0}" and becomes "…id = @p0", with id bound as @p0.
		// Null arguments are sent as DBNull.
		command.CommandText = string.Format(
			commandTextInterpolated.Format,
			sqlParameters.Select(x => x.ParameterName).ToArray());

		command.Parameters.AddRange(sqlParameters);

		return command;
	}

	private static bool IsStoredProcedure(ref string commandText)
	{
		// Matching ignores case through ToUpper, so "exec dbo.Load" gives CommandText "dbo.Load".
		// The keyword must be followed by exactly one space to be recognised.
		if (commandText.ToUpper().StartsWith("EXEC "))
		{
			commandText = commandText.Substring(5);
			return true;
		}

		if (commandText.ToUpper().StartsWith("EXECUTE "))
		{
			commandText = commandText.Substring(8);
			return true;
		}

		return false;
	}
}
