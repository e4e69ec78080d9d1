/*
 * Maps one synchronized table from the XML model: its schema and name, an optional source view,
 * and the names of its three sync columns. It also holds comma-separated include and skip lists,
 * which IsAllowedColumn applies to column names. The constructor sets defaults, and the
 * XxxSpecified properties, which XmlSerializer checks before writing each attribute, keep those
 * defaults out of saved XML.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

namespace Sync.Model.MappingObjects
{
    [XmlRoot("Table")]
    public class ModelTable
    {
        /// <summary>
        /// Parsed form of ColumnList, kept in step by that property's setter; null means there is
        /// no include filter.
        /// </summary>
        string[] columns;

        public ModelTable()
        {
            Schema = "dbo";
            SIDColumnName = "SyncSID";
            TSTColumnName = "SyncTST";
            UIDColumnName = "SyncUID";  
        }

        [XmlIgnore]
        public int Id { get; set; }

        [XmlAttribute("Schema")]
        public string Schema { get; set; }

        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("SourceView")]
        public string SourceView { get; set; }

        [XmlAttribute("SourceSid")]
        public string SourceSIDColumnName { get; set; }

        public string FullName => Schema + "." + Name;

        public override string ToString()
        {
            return FullName;
        }

        string columnList;

        [XmlAttribute("Columns")]
        public string ColumnList
        {
            get => columnList; 
            set
            {
                columnList = value;
                // Entries are not trimmed, so "Id, Name" yields " Name", which never matches a
                // column called Name.
                columns = string.IsNullOrEmpty(value) ? null : value.Split(',');
            }
        }

        string skipColumnList;

        [XmlAttribute("SkipColumns")]
        public string SkipColumnList
        {
            get => skipColumnList;
            set
            {
                skipColumnList = value;
                skipColumns = string.IsNullOrEmpty(value) ? null : value.Split(',');
            }
        }

        string[] skipColumns;

        /// <summary>
        /// A column passes when the include list is absent or names it, and the skip list is absent
        /// or omits it, ignoring case. With Columns "Id,Name" and SkipColumns "Name", only Id
        /// passes.
        /// </summary>
        public bool IsAllowedColumn(string column)
        {
            return 
                (this.columns == null || this.columns.Contains(column, StringComparer.OrdinalIgnoreCase)) &&
                (this.skipColumns == null || this.skipColumns.Contains(column, StringComparer.OrdinalIgnoreCase) == false) ;
        }

        [XmlAttribute("Sid")]
        public string SIDColumnName { get; set; }

        [XmlAttribute("Tst")]
        public string TSTColumnName { get; set; }

        [XmlAttribute("Uid")]
        public string UIDColumnName { get; set; }

        [XmlIgnore]
        public bool SchemaSpecified => Schema != "dbo";

        [XmlIgnore]
        public bool SIDColumnNameSpecified => SIDColumnName != "SyncSID";

        [XmlIgnore]
        public bool TSTColumnNameSpecified => TSTColumnName != "SyncTST";

        [XmlIgnore]
        public bool UIDColumnNameSpecified => UIDColumnName != "SyncUID";

        [XmlIgnore]
        public bool SourceViewSpecified => string.IsNullOrEmpty(SourceView) == false;
    }
}
