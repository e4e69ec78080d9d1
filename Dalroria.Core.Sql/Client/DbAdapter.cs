/*
 * Wraps a connection factory and hands out DbCommand objects that open their connection through
 * it. On top of those commands it offers database-level helpers: a connectivity probe, a server
 * and user description, and reading, writing and deleting extended properties on the database or
 * on a schema. Getting and setting the version go through the property helpers under the name
 * Version, and use the schema variant only when a schema name is given. Each property write first
 * reads the current value, so a set costs one lookup query plus at most one write.
 */
using System;
using Microsoft.Data.SqlClient;
using Dalroria.Core.Base.Extensions;

namespace Dalroria.Core.Sql.Client
{
    public class DbAdapter
    {
        /// <summary>
        /// The factory is only stored here; each command created below calls it when it opens, so
        /// no connection is made by constructing the adapter.
        /// </summary>
        public DbAdapter(Func<SqlConnection> getConnection)
        {
            GetConnection = getConnection;
        }

        /// <summary>
        /// Passes config.CreateConnection as a method group, so connection creation is deferred to
        /// the commands just as with the factory constructor.
        /// </summary>
        public DbAdapter(SqlConfig config) : this(config.CreateConnection)
        {
        }

        public DbCommand CreateCommand() => new DbCommand(GetConnection);
        public DbCommand CreateCommand(string commandText) => new DbCommand(GetConnection, commandText);

        public DbCommand CreateProcedure(string commandText) =>
             new DbCommand(GetConnection, commandText, System.Data.CommandType.StoredProcedure);

        public DbCommand CreateCommandInterpolated(
            FormattableString commandTextInterpolated) =>
            new DbCommand(GetConnection, commandTextInterpolated);

        public Func<SqlConnection> GetConnection { get; }

        /// <summary>
        /// Any failure, such as an unreachable server or a failed cast, is reported as false. True
        /// needs at least one row in sys.Tables, so a database with no tables also gives false.
        /// </summary>
        public bool TestConnection()
        {
            try
            {
                return (int)CreateCommand("SELECT COUNT(*) FROM sys.Tables").ExecuteScalar() > 0;
            }
            catch
            {
                return false;
            }
        }

        public string GetConnectionInfo()
        {
            // Yields text shaped like server.database (user). A null scalar becomes an empty
            // string rather than null.
            return CreateCommand("SELECT @@SERVERNAME +'.'+DB_NAME() + ' (' + USER + ')'").ExecuteScalar()?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Reads the Version property from the schema when schemaName.HasValue() is true, otherwise
        /// from the database.
        /// </summary>
        public Version GetVersion(string schemaName = "")
        {
            string version;

            if (schemaName.HasValue())
            {
                version = GetSchemaProperty(schemaName, "Version");
            }
            else
            {
                version = GetDbProperty("Version");
            }

            // A missing property comes back as null from ExecuteScalar<string>, so it gives new
            // Version() (0.0) instead of an error; only text that Version.TryParse rejects throws.
            if (version.IsNullOrEmpty())
            {
                return new Version();
            }

            if (Version.TryParse(version, out Version result))
            {
                return result;
            }

            throw new Exception("Unable parse version " + version);
        }

        public void SetVersion(
            Version version,
            string schemaName = "")
        {
            if (schemaName.HasValue())
            {
                SetSchemaProperty(schemaName, "Version", version.ToString(3));
            }
            else
            {
                SetDbProperty("Version", version.ToString(3));
            }
        }

        /// <summary>
        /// Filters on class 0 and the name only. No row or a NULL value returns null, which the
        /// setters and deleters use to tell that the property is missing.
        /// </summary>
        public string GetDbProperty(string propertyName)
        {
            return CreateCommand("select value from sys.extended_properties where class=0 and name=@name")
                                .AddParameter("@name", propertyName)
                                .ExecuteScalar<string>();
        }

        /// <summary>
        /// Joins sys.schemas so the property is found by schema name rather than schema id. It
        /// returns null when either the schema or the property is absent.
        /// </summary>
        public string GetSchemaProperty(string schemaName, string propertyName)
        {
            return
                CreateCommand("select P.Value from sys.extended_properties P inner join sys.schemas S on S.schema_id=P.major_id where P.class=3 and S.name=@schema and P.name=@name")
                    .AddParameter("@schema", schemaName)
                    .AddParameter("@name", propertyName)
                    .ExecuteScalar<string>();
        }

        /// <summary>
        /// The current value decides the action through CreatePropertyCommand. When it already
        /// equals value, the command is null and the ?. chain skips both parameters and the
        /// execution.
        /// </summary>
        public void SetDbProperty(string propertyName, string value)
        {
            var command = CreatePropertyCommand(value, GetDbProperty(propertyName));

            command?
                .AddParameter("@name", propertyName)
                .AddParameter("@value", value)
                .ExecuteScalar();
        }

        /// <summary>
        /// The level0type and level0name pair attaches the property to the named schema rather than
        /// to the database.
        /// </summary>
        public void SetSchemaProperty(string schemaName, string propertyName, string value)
        {
            var command = CreatePropertyCommand(value, GetSchemaProperty(schemaName, propertyName));

            command?
                .AddParameter("@name", propertyName)
                .AddParameter("@value", value)
                .AddParameter("@level0type", "Schema")
                .AddParameter("@level0name", schemaName)
                .ExecuteScalar();
        }

        /// <summary>
        /// Chooses add when nothing exists yet, update when the value differs, and null when it is
        /// unchanged, using ordinal string equality. E.g. current "1.2.0" with value "1.2.0" gives
        /// null; current null gives the add command.
        /// </summary>
        private DbCommand CreatePropertyCommand(
            string value,
            string currentValue)
        {
            if (currentValue == null)
            {
                return CreateCommand("exec sp_addextendedproperty");
            }

            if (currentValue == value)
            {
                return null;
            }

            return CreateCommand("exec sp_updateextendedproperty");
        }

        /// <summary>
        /// Checking first makes deleting an absent property a silent no-op instead of a call to
        /// sp_dropextendedproperty.
        /// </summary>
        public void DeleteDbProperty(string propertyName)
        {
            if (GetDbProperty(propertyName) == null)
            {
                return;
            }

            CreateCommand("EXEC sp_dropextendedproperty")
                .AddParameter("@name", propertyName)
                .ExecuteNonQuery();
        }

        public void DeleteSchemaProperty(
            string schemaName,
            string propertyName)
        {
            if (GetSchemaProperty(schemaName, propertyName) == null)
            {
                return;
            }

            CreateCommand("EXEC sp_dropextendedproperty")
                .AddParameter("@name", propertyName)
                .AddParameter("@level0type", "Schema")
                .AddParameter("@level0name", schemaName)
                .ExecuteNonQuery();
        }
    }
}
