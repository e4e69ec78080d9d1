/*
 * Maps each ProjectServiceFileType to the settings ProjectServiceFileSource uses: the XPath
 * selector, the attribute names, a name suffix and the download folder. Instances come only from
 * Get, because the constructor is private.
 */
using System;

namespace Dalroria.Core.App.FileSource
{
    public enum ProjectServiceFileType { Template, Script, File, Package, Custom, Application }

    public class ProjectServiceParameters
    {
        /// <summary>
        /// File and Application share one set of settings, and Package uses the same values as they
        /// do. Any other enum value throws.
        /// </summary>
        public static ProjectServiceParameters Get(ProjectServiceFileType type)
        {
            // Script differs most. Its names come from ScriptName with ".sql" appended, so
            // "Create" becomes "Create.sql", and its path comes from the Folder attribute. Custom
            // reads Name, Path, Date and UID from File elements at any depth. Its FileLocation is
            // empty, so the source falls back to each node's Location attribute.
            return
                type switch
                {
                    ProjectServiceFileType.File or ProjectServiceFileType.Application => new ProjectServiceParameters()
                    {
                        FileType = type,
                        NodeSelector = "//Files/File",
                        NameAttribute = "FileName",
                        PathAttribute = "FilePath",
                        DateAttribute = "FileDate",
                        UidAttribute = "FileUID",
                        NameSuffix = "",
                        FileLocation = "Files/Files"
                    }
                    ,
                    ProjectServiceFileType.Package => new ProjectServiceParameters()
                    {
                        FileType = type,
                        NodeSelector = "//Files/File",
                        NameAttribute = "FileName",
                        PathAttribute = "FilePath",
                        DateAttribute = "FileDate",
                        UidAttribute = "FileUID",
                        NameSuffix = "",
                        FileLocation = "Files/Files"
                    }
                    ,
                    ProjectServiceFileType.Template => new ProjectServiceParameters()
                    {
                        FileType = type,
                        NodeSelector = "//Templates/Template",
                        NameAttribute = "FileName",
                        PathAttribute = "FilePath",
                        DateAttribute = "FileDate",
                        UidAttribute = "FileUID",
                        NameSuffix = "",
                        FileLocation = "Files/Templates"
                    }
                    ,
                    ProjectServiceFileType.Script => new ProjectServiceParameters()
                    {
                        FileType = type,
                        NodeSelector = "//Scripts/Script",
                        NameAttribute = "ScriptName",
                        PathAttribute = "Folder",
                        DateAttribute = "FileDate",
                        UidAttribute = "FileUID",
                        NameSuffix = ".sql",
                        FileLocation = "Files/Scripts"
                    }
                    ,
                    ProjectServiceFileType.Custom => new ProjectServiceParameters()
                    {
                        FileType = type,
                        NodeSelector = "//File",
                        NameAttribute = "Name",
                        PathAttribute = "Path",
                        DateAttribute = "Date",
                        UidAttribute = "UID",
                        NameSuffix = "",
                        FileLocation = ""
                    }
                    ,
                    _ => throw new Exception($"Unknown storage {type}")
                };
        }

        private ProjectServiceParameters() { }

        public ProjectServiceFileType FileType { get; set; }
        /// <summary>
        /// XPath passed to XmlDocument.SelectNodes; a leading "//" matches elements at any depth.
        /// </summary>
        public string NodeSelector { get; set; }
        public string NameAttribute { get; set; }
        public string DateAttribute { get; set; }
        public string UidAttribute { get; set; }
        /// <summary>
        /// Appended to the name attribute's value to form File.Name.
        /// </summary>
        public string NameSuffix { get; set; }
        public string PathAttribute { get; set; }
        /// <summary>
        /// Path segment placed between the service base and "{uid}.zip". An empty value means it is
        /// taken from the entry's Location attribute.
        /// </summary>
        public string FileLocation { get; set; }
    }
}
