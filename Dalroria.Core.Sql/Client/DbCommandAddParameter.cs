/*
 * Fluent extension methods that add, fill and read parameters on a DbCommand's SqlCommand, each
 * returning the same DbCommand so calls can be chained. When adding, a null value is converted to
 * DBNull.Value so the server receives NULL. Reading and writing by name go through FindParametr,
 * which accepts names with or without the leading @.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using Dalroria.Core.Base.Extensions;

namespace Dalroria.Core.Sql.Client
{
    public static class DbCommandAddParameter
    {
        public static DbCommand AddParameter(this DbCommand dbCommand,
            string name, object value)
        {
            // AddWithValue infers the SQL type from the value's runtime type; the typed overloads
            // below set the type explicitly.
            dbCommand.Command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            return dbCommand;
        }

        public static DbCommand AddParameter(this DbCommand dbCommand,
            string name, SqlDbType type, int size, object value)
        {
            dbCommand.Command.Parameters.Add(name, type, size)
                .Value = value ?? DBNull.Value;
            return dbCommand;
        }

        public static DbCommand AddParameter(this DbCommand dbCommand,
            string name, SqlDbType type, object value)
        {
            dbCommand.Command.Parameters.Add(name, type)
                .Value = value ?? DBNull.Value;
            return dbCommand;
        }

        public static DbCommand AddOutputParameter(this DbCommand dbCommand,
            string name, SqlDbType type, int size)
        {
            dbCommand.Command.Parameters.Add(name, type, size);
            // The new parameter is fetched again by name to set its direction; no value is
            // assigned here.
            dbCommand.Command.Parameters[name].Direction = ParameterDirection.Output;
            return dbCommand;
        }

        /// <summary>
        /// Assigns values by position to parameters that already exist, e.g. after
        /// DiscoverParameters. With 3 values and 2 parameters only the first two are set, and a
        /// null array sets nothing. Values are stored as given, without the null-to-DBNull
        /// conversion.
        /// </summary>
        public static DbCommand AddParameterValues(this DbCommand dbCommand, params object[] parameterValues)

        {
            int valuesCount = parameterValues?.Length ?? 0;
            int parametersCount = dbCommand.Command.Parameters.Count;

            for (var i = 1; i <= Math.Min(valuesCount, parametersCount); i++)
            {
                dbCommand.Command.Parameters[i - 1].Value = parameterValues[i - 1];
            }

            return dbCommand;
        }

        public static T GetParametrValue<T>(this DbCommand dbCommand, string parameterName)
        {
            var p = dbCommand.FindParametr(parameterName);
            // A direct cast, so T must match the runtime type of the stored value, e.g. an Int32
            // output parameter read as int.
            return (T)p.Value;
        }

        public static DbCommand SetParametrValue<T>(this DbCommand dbCommand, string parameterName, T value)
        {
            var p = dbCommand.FindParametr(parameterName);
            p.Value = value;
            return dbCommand;
        }

        private static SqlParameter FindParametr(this DbCommand dbCommand, string parameterName)
        {
            if (parameterName.IsNullOrWhiteSpace())
            {
                throw new ArgumentException(@"", nameof(parameterName));
            }

            if (!parameterName.StartsWith("@"))
            {
                parameterName = "@" + parameterName;
            }

            if (dbCommand.Command.Parameters.Contains(parameterName))
            {
                return dbCommand.Command.Parameters[parameterName];
            }

            throw new Exception("Missing sql parameter " + parameterName + ".");
        }
    }
}
