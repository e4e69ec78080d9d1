/*
 * Fills a DbCommand's parameter collection by asking the server. Stored procedures go through
 * SqlCommandBuilder.DeriveParameters, and any other command text goes through
 * sp_describe_undeclared_parameters. The cached overload keys results by command text, storing and
 * handing out clones so that no SqlParameter instance is shared between commands. After discovery,
 * every parameter that is not plain input is given DBNull.Value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Microsoft.Data.SqlClient;
using Dalroria.Core.Sql.Tools;

namespace Dalroria.Core.Sql.Client
{
    public static class DbCommandDiscoverParameters
    {
        /// <summary>
        /// A SqlParameter can belong to only one collection, so a cache hit clones the cached set
        /// again before adding it. On a miss, the discovered parameters are cloned into the cache,
        /// so later hits also carry the DBNull values set for output parameters during discovery.
        /// </summary>
        public static DbCommand DiscoverParameters(this DbCommand dbCommand, IParameterCache parameterCache)
        {
            string commandText = dbCommand.Command.CommandText;

            if (parameterCache.Contains(commandText))
            {
                dbCommand.Command.Parameters.AddRange(parameterCache.Get(commandText).CloneParameters());
            }
            else
            {
                DiscoverParameters(dbCommand);
                parameterCache.Set(commandText, dbCommand.Command.CloneParameters());
            }

            return dbCommand;
        }

        /// <summary>
        /// Picks the discovery route from CommandType; every type other than StoredProcedure is
        /// treated as SQL text.
        /// </summary>
        public static DbCommand DiscoverParameters(this DbCommand dbCommand)
        {
            switch (dbCommand.Command.CommandType)
            {
                case CommandType.StoredProcedure:
                    DiscoverSpParameters(dbCommand);
                    break;

                default:
                    DiscoverSqlParameters(dbCommand);
                    break;
            }

            //initialize output parametres
            InitializeOutputParameters(dbCommand);

            return dbCommand;
        }

        /// <summary>
        /// DeriveParameters needs the open connection that OpenConnection attaches. Any failure is
        /// rethrown with the procedure name, keeping the original as the inner exception.
        /// </summary>
        static void DiscoverSpParameters(DbCommand dbCommand)
        {
            try
            {
                using (dbCommand.OpenConnection())
                {
                    SqlCommandBuilder.DeriveParameters(dbCommand.Command);
                    // DeriveParameters puts the procedure's return value first. Dropping index 0
                    // leaves only the declared arguments, in order, which is the order
                    // AddParameterValues fills.
                    dbCommand.Command.Parameters.RemoveAt(0);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("ParameterDiscovery for procedure " + dbCommand.Command.CommandText + " failed.", ex);
            }
        }

        private static void DiscoverSqlParameters(DbCommand dbCommand)
        {
            var sqlParameterDiscoveryCommand = new SqlCommand
                                                   {
                                                       CommandType = CommandType.StoredProcedure,
                                                       CommandText = "sp_describe_undeclared_parameters"
                                                   };

            sqlParameterDiscoveryCommand.Parameters.Add("@tsql", SqlDbType.NVarChar).Value = dbCommand.Command.CommandText;

            // The discovery command has no connection of its own, so it borrows the one that
            // OpenConnection attaches to the target command.
            using (var cnx = dbCommand.OpenConnection())
            {
                sqlParameterDiscoveryCommand.Connection = cnx.Connection;

                using (var rdr = sqlParameterDiscoveryCommand.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        dbCommand.Command.Parameters.Add(DiscoverSqlParameter(rdr));
                    }
                }
            }
        }

        /// <summary>
        /// Every parameter whose direction is not Input, e.g. Output or InputOutput, starts as
        /// DBNull.Value.
        /// </summary>
        private static void InitializeOutputParameters(DbCommand dbCommand)
        {
            foreach (SqlParameter param in dbCommand.Command.Parameters)
            {
                if (param.Direction != ParameterDirection.Input)
                {
                    param.Value = DBNull.Value;
                }
            }
        }

        /// <summary>
        /// Reads the name, system type id and max length columns at ordinals 1, 2 and 4. The length
        /// is read as Int16 and widened to int.
        /// </summary>
        private static SqlParameter DiscoverSqlParameter(SqlDataReader rdr)
        {
            string name = rdr.GetString(1);
            int systemTypeId = rdr.GetInt32(2);
            int maxLength = rdr.GetInt16(4);

            return new SqlParameter(name, GetSqlDbType(systemTypeId), maxLength);
        }


        /// <summary>
        /// Clones through ICloneable, so the copies keep name, type, size and direction but are new
        /// instances that belong to no collection.
        /// </summary>
        public static SqlParameter[] CloneParameters(this SqlCommand command)
        {
            return command.Parameters.Cast<SqlParameter>().CloneParameters();
        }

        public static SqlParameter[] CloneParameters(this IEnumerable<SqlParameter> parameters)
        {
            return parameters.Select(CloneParameter).ToArray();
        }

        private static SqlParameter CloneParameter(SqlParameter parameter)
        {
            return (SqlParameter)((ICloneable)parameter).Clone();
        }

        /// <summary>
        /// Any type id not listed falls back to Variant, and both 106 and 108 map to Decimal.
        /// </summary>
        private static SqlDbType GetSqlDbType(int systemTypeId)
        {
            switch (systemTypeId)
            {
                case 34: return SqlDbType.Image;
                case 35: return SqlDbType.Text;
                case 36: return SqlDbType.UniqueIdentifier;
                case 40: return SqlDbType.Date;
                case 41: return SqlDbType.Time;
                case 42: return SqlDbType.DateTime2;
                case 43: return SqlDbType.DateTimeOffset;
                case 48: return SqlDbType.TinyInt;
                case 52: return SqlDbType.SmallInt;
                case 56: return SqlDbType.Int;
                case 58: return SqlDbType.SmallDateTime;
                case 59: return SqlDbType.Real;
                case 60: return SqlDbType.Money;
                case 61: return SqlDbType.DateTime;
                case 62: return SqlDbType.Float;
                case 98: return SqlDbType.Variant;
                case 99: return SqlDbType.NText;
                case 104: return SqlDbType.Bit;
                case 106: return SqlDbType.Decimal;
                case 108: return SqlDbType.Decimal;
                case 122: return SqlDbType.SmallMoney;
                case 127: return SqlDbType.BigInt;
                case 165: return SqlDbType.VarBinary;
                case 167: return SqlDbType.VarChar;
                case 173: return SqlDbType.Binary;
                case 175: return SqlDbType.Char;
                case 189: return SqlDbType.Timestamp;
                case 231: return SqlDbType.NVarChar;
                case 239: return SqlDbType.NChar;
                case 241: return SqlDbType.Xml;
                default: return SqlDbType.Variant;
            }
        }
    }
}
