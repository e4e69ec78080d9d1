/*
 * Joins a ModelTable mapping to the DbTable found in the database and generates the SQL that
 * synchronization runs against it. Assigning DbTable builds the SID, TST and UID column checks and
 * the error list, and RefreshStatus reloads the table and checks them again. From that state it
 * builds the ALTER TABLE that adds missing sync columns and the unique index on UID. It also
 * builds an upload SELECT that returns changed rows as XML, and a download batch that merges such
 * XML back in by UID.
 */
using System.Collections.Generic;
using System.Text;
using Dalroria.Core.Base.Extensions;
using Dalroria.Core.Sql.Client;
using Sync.Model.DbObjects;
using Sync.Model.MappingObjects;

namespace Sync.Model.SyncObjects
{
    public class SyncTable
    {
        DbTable dbTable;

        public SyncTable(ModelTable modelTable, DbTable dbTable, bool isUpload)
        {
            ModelTable = modelTable;
            IsUpload = isUpload;
            DbTable = dbTable;
        }

        public List<string> Errors { get; private set; }
        public bool IsUpload { get; set; }
        public ModelTable ModelTable { get; }
        public SIDColumn SIDColumn { get; set; }
        public TSTColumn TSTColumn { get; set; }
        public UIDColumn UIDColumn { get; set; }
        
        
        /// <summary>
        /// A null table leaves only a missing-table error and does not rebuild the sync columns,
        /// which stay null if never set. Otherwise all three columns are rebuilt and checked before
        /// Errors is derived from them.
        /// </summary>
        public DbTable DbTable
        {
            get => dbTable;
            set
            {
                dbTable = value;
                if (dbTable == null)
                {
                    Errors = new List<string> {"Missing table " + ModelTable.FullName};
                    return;
                }

                SIDColumn = new SIDColumn(dbTable, GetSIDColumnName());
                TSTColumn = new TSTColumn(dbTable, ModelTable.TSTColumnName);
                UIDColumn = new UIDColumn(dbTable, ModelTable.UIDColumnName);
                Errors = GetErrors();
            }
        }

        /// <summary>
        /// Only an upload that has both a source view and a SourceSid name uses that name; every
        /// other case uses the table's Sid attribute.
        /// </summary>
        private string GetSIDColumnName()
        {
            if (IsUpload && ModelTable.SourceView.HasValue() && ModelTable.SourceSIDColumnName.HasValue())
            {
                return ModelTable.SourceSIDColumnName;
            }

            return ModelTable.SIDColumnName;
        }

        /// <summary>
        /// Only missing columns call for an update; a TypeConflict shows up in Errors but never
        /// here.
        /// </summary>
        public bool UpdateRequired
        {
            get
            {
                if (DbTable == null) return false;
                return SIDColumn.Status == ColumnStatus.Missing 
                       || TSTColumn.Status == ColumnStatus.Missing 
                       || UIDColumn.Status == ColumnStatus.Missing; 
            }
        }

        public bool UpdateEnabled => true;

        public bool IndexMissing => !DbTable.Indexes.Contains(IndexName) && !DbTable.IsView;


        /// <summary>
        /// DbLoader.ReloadTable runs first so the three column checks read the table after it;
        /// Errors is rebuilt last from their new statuses.
        /// </summary>
        public void RefreshStatus(DbAdapter dbAdapter)
        {
            if (DbTable == null) return;

            DbLoader.ReloadTable(dbAdapter, DbTable);
            SIDColumn.RefreshStatus(DbTable);
            TSTColumn.RefreshStatus(DbTable);
            UIDColumn.RefreshStatus(DbTable);
            Errors = GetErrors();
        }
        
        private List<string> GetErrors()
        {
            var list = new List<string>();
            list.AddIfNotNull(SIDColumn.GetError());
            list.AddIfNotNull(TSTColumn.GetError());
            list.AddIfNotNull(UIDColumn.GetError());
            return list;
        }
        
        /// <summary>
        /// Each missing column adds its fragment, then string.Format puts the table name into {0}
        /// and sid into the SID default's {1}. With SID and TST missing and sid 7, the clause adds
        /// SyncSID smallint not null default 7, then the TST part. When nothing is missing, the
        /// result is empty.
        /// </summary>
        public string GetUpdateCommand(int sid)
        {
            if (DbTable == null) return string.Empty;

            string addColumns = string.Empty;
            addColumns = addColumns.Append(SIDColumn.GetAlterTablePart(), ',', true);
            addColumns = addColumns.Append(TSTColumn.GetAlterTablePart(), ',', true);
            addColumns = addColumns.Append(UIDColumn.GetAlterTablePart(), ',', true);
            if (string.IsNullOrEmpty(addColumns)) return string.Empty;

            return string.Format("ALTER Table {0} Add " + addColumns, DbTable.FullName, sid);
        }

        /// <summary>
        /// A table that is not a view needs no refresh and gets an empty command; this method and
        /// the index and upload members expect DbTable to be set.
        /// </summary>
        public string GetRefreshViewCommand()
        {
            if (DbTable.IsView)
            {
                return "sp_refreshview " + DbTable.ViewName;
            }

            return string.Empty;
        }
        
        public string GetCreateIndexCommand()
        {
            return $"CREATE UNIQUE NONCLUSTERED INDEX {IndexName} ON {DbTable.FullName} ({UIDColumn.Name} ASC)";
        }

        /// <summary>
        /// Built from the UID column name, for example UX_SyncUID; IndexMissing looks for it in
        /// DbTable.Indexes and never reports a view.
        /// </summary>
        public string IndexName => "UX_" + UIDColumn.Name;



        public string GetUploadCommand()
        {
            return $"SELECT {GetUploadColumnList(DbTable, SIDColumn, TSTColumn, UIDColumn)} " +
                   $"FROM {DbTable.SourceName} " +
                   $"WHERE {SIDColumn.Name}=@SiteId and {TSTColumn.Name}>@LastTimeStamp and {TSTColumn.Name}<=@CurrentTimeStamp " +
                   $"FOR XML AUTO";
        }

        /// <summary>
        /// Computed columns are skipped. A sync column stored under a custom name is listed twice,
        /// as itself and aliased to the default name, so a column SiteNo serving as SID gives
        /// SiteNo and SiteNo as SyncSID.
        /// </summary>
        private static string GetUploadColumnList(DbTable table, SIDColumn sid, TSTColumn tst, UIDColumn uid)
        {
            var sb = new StringBuilder();
            foreach (var column in table.Columns)
            {
                if (column.IsComputed) continue;

                sb.Append(column.Name, ",");
                if (column.HasName(sid.Name) && column.HasName(SIDColumn.DEFAULT_COLUMN_NAME) == false)
                {
                    sb.Append(sid.Name + " as " +  SIDColumn.DEFAULT_COLUMN_NAME, ",");
                    continue;
                }

                if (column.HasName(tst.Name) && column.HasName(TSTColumn.DEFAULT_COLUMN_NAME) == false)
                {
                    sb.Append(tst.Name + " as " + TSTColumn.DEFAULT_COLUMN_NAME, ",");
                    continue;
                }

                if (column.HasName(uid.Name) && column.HasName(UIDColumn.DEFAULT_COLUMN_NAME) == false)
                {
                    sb.Append(uid.Name + " as " + UIDColumn.DEFAULT_COLUMN_NAME, ",");
                }
            }

            return sb.ToString();
        }

        public string GetDownloadCommand()
        {
            var sb = new StringBuilder();
            sb.AppendLine("DECLARE @idoc int");
            sb.AppendLine("DECLARE @upd int");
            sb.AppendLine("DECLARE @ins int");
            sb.AppendLine("EXEC sp_xml_preparedocument @idoc OUTPUT, @xml");

            // Explicit identity values are inserted only when the model allows the identity
            // column, and the OFF near the end mirrors this ON.
            bool identityInsert = dbTable.IdentityColumn != null && ModelTable.IsAllowedColumn(dbTable.IdentityColumn.Name);
            if (identityInsert)
            {
                sb.AppendFormat("SET IDENTITY_INSERT {0} ON", DbTable.FullName);
                sb.AppendLine();
            }

            var insertColumns = GetInsertColumnList(false);
            var openXmlColumns = GetInsertColumnList(true);

            var updateColumns = GetUpdateColumnList();
            if (updateColumns.HasValue())
            {
                sb.AppendFormat(@"UPDATE {0}", this.DbTable.FullName);
                sb.AppendLine();
                sb.AppendFormat(@"SET {0}", updateColumns);
                sb.AppendLine();
                sb.AppendLine("FROM");
                sb.AppendLine("(");
                sb.AppendFormat(@"SELECT * FROM OPENXML (@idoc, '/Root/{0}') WITH  ({1})", this.DbTable.FullName, openXmlColumns);
                sb.AppendLine();
                sb.AppendLine(") as X");
                sb.AppendFormat(@"WHERE X.{0} = {1}.{0}", this.UIDColumn.Name, this.DbTable.FullName);
                sb.AppendLine();
                sb.AppendLine("SET @upd=@@ROWCOUNT");
            }
            else
            {
                sb.AppendLine("SET @upd=0");
            }

            if (insertColumns.HasValue())
            {
                sb.AppendFormat(@"INSERT {0}({1})", this.DbTable.FullName, insertColumns);
                sb.AppendLine();
                sb.AppendFormat(@"SELECT {1} FROM OPENXML (@idoc, '/Root/{0}') WITH ({2})", this.DbTable.FullName, insertColumns, openXmlColumns);
                sb.AppendLine();
                // Rows whose UID already exists were handled by the UPDATE, so only new UIDs are
                // inserted.
                sb.AppendFormat(@"WHERE {0} not in (SELECT {0} FROM {1})", this.UIDColumn.Name, this.DbTable.FullName);
                sb.AppendLine();
                sb.AppendLine("SET @ins=@@ROWCOUNT");
            }
            else
            {
                sb.AppendLine("SET @ins=0");
            }
            
            sb.AppendLine("EXEC sp_xml_removedocument @idoc");
            sb.AppendLine();

            if (identityInsert)
            {
                sb.AppendFormat("SET IDENTITY_INSERT {0} OFF", DbTable.FullName);
                sb.AppendLine();
            }
            
            sb.AppendLine("SELECT @upd, @ins");

            return sb.ToString();
        }

        /// <summary>
        /// TST is left out because SQL Server rejects explicit values for a timestamp column, while
        /// UID and SID always go in, even if the model filters them. With types included, the list
        /// reads like Id int,Name nvarchar(50),SyncUID uniqueidentifier for the OPENXML WITH
        /// clause.
        /// </summary>
        private string GetInsertColumnList(bool includeTypeDeclaration)
        {
            var sb = new StringBuilder();
            foreach (var column in DbTable.Columns)
            {
                if(column.IsComputed) continue;
                if (column.HasName(TSTColumn.Name)) continue;

                if (ModelTable.IsAllowedColumn(column.Name) || column.HasName(UIDColumn.Name) || column.HasName(SIDColumn.Name))
                {
                    sb.Append(column.Name, ",");
                    if (includeTypeDeclaration)
                    {
                        sb.Append(" " + column.TypeDeclaration);
                    }
                }
            }

            return sb.ToString();
        }

        private string GetUpdateColumnList()
        {
            var sb = new StringBuilder();
            foreach (var column in DbTable.Columns)
            {
                if(ModelTable.IsAllowedColumn(column.Name) == false) continue;
                if (column.IsComputed) continue;
                if (column.IsPrimaryKey) continue;
                if (column.HasName(TSTColumn.Name)) continue;
                if (column.HasName(UIDColumn.Name)) continue;
                if (column.HasName(SIDColumn.Name)) continue;

                sb.Append($"{column.Name}=X.{column.Name}", ",");
            }

            return sb.ToString();
        }

    }
}
