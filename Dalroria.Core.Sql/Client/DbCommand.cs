/*
 * Holds one SqlCommand together with a source for its connection: either a factory or a single
 * SqlConnection supplied by the caller. Every constructor turns the plain or interpolated command
 * text into the SqlCommand through CommandTextParser. Opening attaches the source's connection to
 * the command and opens it only if it is not already open. The execute helpers wrap the returned
 * DbConnection in using blocks.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Dalroria.Core.Sql.Tools;

namespace Dalroria.Core.Sql.Client
{
    public class DbCommand
    {
        /// <summary>
        /// Public and mutable. The extension methods add parameters to it and run it directly, and
        /// OpenConnection overwrites its Connection on every call.
        /// </summary>
        public SqlCommand Command;

        /// <summary>
        /// Fixed at construction; it decides whether connections come from the factory or from the
        /// given instance.
        /// </summary>
        private readonly IDbConnectionSource connectionSource;

        public DbCommand(
            Func<SqlConnection> getConnection,
            string commandText = null,
            CommandType commandType = CommandType.Text)
        {
            connectionSource = new DbConnectionFromFactory(getConnection);
            Command = CommandTextParser.Parse(commandText, commandType);
        }

        public DbCommand(
            Func<SqlConnection> getConnection,
            FormattableString commandTextInterpolated)
        {
            connectionSource = new DbConnectionFromFactory(getConnection);
            Command = CommandTextParser.Parse(commandTextInterpolated);
        }


        public DbCommand(
            SqlConnection connection,
            string commandText = null,
            CommandType commandType = CommandType.Text)
        {
            connectionSource = new DbConnectionFromInstance(connection);
            Command = CommandTextParser.Parse(commandText, commandType);
        }

        public DbCommand(
            SqlConnection connection,
            FormattableString commandTextInterpolated)
        {
            connectionSource = new DbConnectionFromInstance(connection);
            Command = CommandTextParser.Parse(commandTextInterpolated);
        }


        /// <summary>
        /// Must run before any execution, because it is what assigns Command.Connection. A
        /// connection that is already open, such as a shared instance, is left as it is.
        /// </summary>
        public DbConnection OpenConnection()
        {
            var result = connectionSource.GetDbConnection();

            Command.Connection = result.Connection;

            if (Command.Connection.State != ConnectionState.Open)
            {
                Command.Connection.Open();
            }

            return result;
        }

        /// <summary>
        /// Same steps as OpenConnection, but opens a closed connection with OpenAsync.
        /// </summary>
        public async Task<DbConnection> OpenConnectionAsync()
        {
            var result = connectionSource.GetDbConnection();

            Command.Connection = result.Connection;

            if (Command.Connection.State != ConnectionState.Open)
            {
                await Command.Connection.OpenAsync();
            }

            return result;
        }


    }
}
