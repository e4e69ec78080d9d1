/*
 * Runs a DbCommand in the usual ways: row count, single scalar, new identity value, one mapped
 * object or a list of mapped objects. Each method opens the connection through OpenConnection
 * inside a using block, so the connection wrapper is disposed whether the call returns or throws.
 * When no row delegate is given, the reader-based methods fall back to GenericMapper, and they
 * leave row iteration to DataRowReader.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;

namespace Dalroria.Core.Sql.Client
{
    public static class DbCommandExecute
    {
        public static int ExecuteNonQuery(this DbCommand dbCommand)
        {
            using (dbCommand.OpenConnection())
            {
                return dbCommand.Command.ExecuteNonQuery();
            }
        }

        public static object ExecuteScalar(this DbCommand dbCommand)
        {
            return dbCommand.ExecuteScalar<object>();
        }
        /// <summary>
        /// A NULL value, DBNull and no row all give default(T), e.g. 0 for int. Any other value is
        /// cast directly, so T must match the type the provider returns.
        /// </summary>
        public static T ExecuteScalar<T>(this DbCommand dbCommand)
        {
            object scalar;

            using (dbCommand.OpenConnection())
            {
                scalar = dbCommand.Command.ExecuteScalar();

                if (scalar is DBNull || scalar is null)
                {
                    return default(T);
                }
            }

            return (T)scalar;
        }

        public static int ExecuteIdentity(this DbCommand dbCommand)
        {
            //pro typickou operaci ExecuteScalar/INSERT verzi vylepseniho ExecuteScalar, ktera je bezpecnejsi
            var identityCommand = dbCommand.Command;
            // A second command carries the identity query. It shares the opened connection, so the
            // identity functions see the insert's session.
            var scopeCommand = new SqlCommand();

            using (var connection = dbCommand.OpenConnection())
            {
                identityCommand.Connection = connection.Connection;
                scopeCommand.Connection = connection.Connection;

                // A procedure runs in its own scope, so the insert is executed first and
                // @@identity is read afterwards on the same session.
                if (identityCommand.CommandType == System.Data.CommandType.StoredProcedure)
                {
                    identityCommand.ExecuteNonQuery();
                    scopeCommand.CommandText = "select @@identity";
                }
                else
                {
                    // For text, the insert and SCOPE_IDENTITY() run as one batch on the second
                    // command, using cloned parameters because the originals remain in
                    // identityCommand's collection. identityCommand itself is not executed on this
                    // path.
                    scopeCommand.CommandText = identityCommand.CommandText + "\r\n SELECT SCOPE_IDENTITY()";

                    scopeCommand.Parameters.AddRange(identityCommand.CloneParameters());
                }

                var identity = scopeCommand.ExecuteScalar();

                // When no identity was produced, e.g. an insert into a table without an identity
                // column, the method throws rather than returning 0.
                if (identity == null || identity is DBNull)
                {
                    throw new Exception("IdentityInsertException");
                }

                // Convert.ToInt32 accepts the decimal that SCOPE_IDENTITY() returns; a value above
                // Int32.MaxValue throws OverflowException.
                return Convert.ToInt32(identity);
            }
        }

        public static T ExecuteObject<T>(this DbCommand dbCommand, bool allowNull = false, bool forceSingleRow = true)
            where T : new()
        {
            return dbCommand.ExecuteObjectInternal(null, () => new T(), allowNull, forceSingleRow);
        }

        public static T ExecuteObject<T>(this DbCommand dbCommand, Func<SqlDataReader, T> processRow, bool allowNull = false, bool forceSingleRow = true)
        {
            return dbCommand.ExecuteObjectInternal(processRow, null, allowNull, forceSingleRow);
        }

        /// <summary>
        /// CommandBehavior.CloseConnection ties the connection to the reader, so rdr.Close() also
        /// closes it. The constructor delegate is used only when no processRow is supplied.
        /// </summary>
        private static T ExecuteObjectInternal<T>(this DbCommand dbCommand, Func<SqlDataReader, T> processRow, Func<T> constructor, bool allowNull, bool forceSingleRow)
        {
            using (dbCommand.OpenConnection())
            {
                var rdr = dbCommand.Command.ExecuteReader(System.Data.CommandBehavior.CloseConnection);

                if (processRow == null)
                {
                    processRow = new Tools.GenericMapper<T>(rdr, constructor).ProcessRow;
                }

                T result = DataRowReader.ReadRow(rdr, processRow, allowNull, forceSingleRow);

                rdr.Close();

                return result;
            }
        }

        /// <summary>
        /// Needs a class with a public parameterless constructor, because each item is created
        /// through GenericMapper with new T().
        /// </summary>
        public static List<T> ExecuteList<T>(this DbCommand dbCommand)
           where T : class, new()
        {

            return dbCommand.ExecuteListInternal<T>(null, () => new T());
        }

        public static List<T> ExecuteList<T>(this DbCommand dbCommand, Func<SqlDataReader, T> processRow)
        {
            return dbCommand.ExecuteListInternal<T>(processRow);
        }

        /// <summary>
        /// create stays null when processRow is supplied, because GenericMapper is built only when
        /// there is no row delegate.
        /// </summary>
        private static List<T> ExecuteListInternal<T>(this DbCommand dbCommand, Func<SqlDataReader, T> processRow, Func<T> create = null)
        {
            using (dbCommand.OpenConnection())
            {
                var rdr = dbCommand.Command.ExecuteReader(System.Data.CommandBehavior.CloseConnection);

                if (processRow == null)
                {
                    processRow = new Tools.GenericMapper<T>(rdr, create).ProcessRow;
                }

                var result = new List<T>(DataRowReader.ReadRows(rdr, processRow));

                rdr.Close();

                return result;
            }
        }

    }
}
