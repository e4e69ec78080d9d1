/*
 * Describes one catalog column and builds its SQL type declaration. A length is added only for the
 * character and binary types, and precision and scale only for decimal and numeric. HasName
 * compares names ignoring case.
 */
using System;

namespace Sync.Model.DbObjects
{
    public class DbColumn
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public bool IsIdentity { get; set; }
        public bool IsComputed { get; set; }

        public int MaxLength { get; set; }
        public int Precision { get; set; }
        public int Scale { get; set; }
        public bool IsPrimaryKey { get; set; }

        public override string ToString()
        {
            return $"{Name} as {TypeDeclaration}";
        }

        /// <summary>
        /// Precision types are checked first, so decimal with Precision 18 and Scale 2 gives
        /// decimal(18,2). A MaxLength of -1 gives varchar(max), and any other type, such as int,
        /// comes back bare.
        /// </summary>
        public string TypeDeclaration
        {
            get
            {
                if (IsPrecisionType(Type))
                {
                    return $"{Type}({Precision},{Scale})";
                }

                if (IsMaxLengthType(Type))
                {
                    if (MaxLength == -1)
                    {
                        return $"{Type}(max)";
                    }

                    // MaxLength is the catalog's length in bytes; nchar and nvarchar take two a character.
                    return $"{Type}({(Type == "nchar" || Type == "nvarchar" ? MaxLength / 2 : MaxLength)})";
                }

                return Type;
            }            
        }

        /// <summary>
        /// The match is ordinal and case-insensitive, so SyncUID and syncuid count as the same
        /// column; Name itself must not be null.
        /// </summary>
        public bool HasName(string value)
        {
            return Name.Equals(value, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Type names are compared case-sensitively, so NVARCHAR gets no length.
        /// </summary>
        private bool IsMaxLengthType(string type)
        {
            if (type == "char" ||
                type == "nchar" ||
                type == "varchar" ||
                type == "nvarchar" ||
                type == "binary" ||
                type == "varbinary")
            {
                return true;
            }

            return false;
        }

        private bool IsPrecisionType(string type)
        {
            if (type == "decimal" ||
                type == "numeric")
            {
                return true;
            }

            return false;
        }
    }
}
