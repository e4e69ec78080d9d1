/*
 * Exposes files listed in a remote XML manifest as File objects. Each constructor builds the
 * manifest URL for one kind of query and sets FileType. Through ProjectServiceParameters, FileType
 * chooses the XPath and the attribute names used to read entries. The manifest is loaded on the
 * first GetFiles call and reused after that. Each file's GetData downloads a zip named by the
 * entry's UID, checks that its first entry has the file's name, and returns that entry's bytes.
 * When LocalCacheFolder is set, the download goes through LocalFileCache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml;
using Dalroria.Core.Base.Extensions;
using Dalroria.Core.Base.Types;
using File = Dalroria.Core.Base.Types.File;

namespace Dalroria.Core.App.FileSource
{
    public class ProjectServiceFileSource : IFileSource
    {
        private const string URL_BASE = "http://manager.vendor.example";
        private readonly string url;
        /// <summary>
        /// Null until the first GetFiles call. After that the same document is reused, so later
        /// changes on the server are not seen by this instance.
        /// </summary>
        private XmlDocument doc;

        /// <summary>
        /// For Package, ".ZIP" is appended to the very end of the URL, after the Ver value.
        /// </summary>
        public ProjectServiceFileSource(string appCode, string appVersion, ProjectServiceFileType defaultFileType, bool allowZip = true)
        {
            url = $"{URL_BASE}/xml/update.aspx?SiteId=1&PM=2018&App={appCode}&Ver={appVersion}";

            if (defaultFileType == ProjectServiceFileType.Package)
            {
                url += ".ZIP";
            }

            FileType = defaultFileType;
            AllowZip = allowZip;
        }

        /// <summary>
        /// Entries from this licence-key query are read with the File parameters.
        /// </summary>
        public ProjectServiceFileSource(string licenceKey)
        {
            url = $"{URL_BASE}/xml/getfiles.aspx?LicenceKey=" + licenceKey;

            FileType = ProjectServiceFileType.File;
            AllowZip = true;
        }

        /// <summary>
        /// Entries from this single-file query are read with the Custom parameters. Their
        /// FileLocation is empty, so each file's folder comes from its Location attribute.
        /// </summary>
        public ProjectServiceFileSource(string appCode, string appVersion, string path, string name)
        {
            url = $"{URL_BASE}/xml/getfile.aspx?app={appCode}&ver={appVersion}&path={path}&name={name}";

            FileType = ProjectServiceFileType.Custom;
            AllowZip = true;
        }

        public ProjectServiceFileType FileType { get; set; }
        public bool AllowZip { get; set; }

        public string LocalCacheFolder { get; set; }

        /// <summary>
        /// FileType, AllowZip and the mask are read each time this is called. The filters are added
        /// lazily on top of the enumeration.
        /// </summary>
        public IEnumerable<File> GetFiles(string fileMask = "")
        {
            var files = GetFiles(ProjectServiceParameters.Get(FileType));

            if (!AllowZip)
            {
                // Drops entries whose extension is ".zip" in any letter case.
                files = files.Where(f => f.Extension.ToLower() != ".zip");
            }

            if (fileMask.HasValue())
            {
                files = files.Where(f => f.Name.IsMatch(fileMask));
            }

            return files;
        }

        private IEnumerable<File> GetFiles(ProjectServiceParameters parameters)
        {
            if (doc == null)
            {
                doc = new XmlDocument();
                doc.Load(url);
            }

            var nodes = doc.SelectNodes(parameters.NodeSelector);
            // A cache object is created per call when LocalCacheFolder has a value; without it
            // every GetData downloads.
            var cache = LocalCacheFolder.HasValue() ? new LocalFileCache(LocalCacheFolder) : null;

            if (nodes != null)
            {
                return nodes.Cast<XmlNode>().Select(
                        node =>
                            {
                                // Attributes missing from the node read as empty strings. An empty
                                // or unparsable date makes Convert.ToDateTime throw when this
                                // entry is enumerated.
                                var file = new File
                                {
                                    Name = GetAttributeValue(node, parameters.NameAttribute) + parameters.NameSuffix,
                                    Path = GetAttributeValue(node, parameters.PathAttribute),
                                    Date = Convert.ToDateTime(GetAttributeValue(node, parameters.DateAttribute)),
                                };

                                var uid = GetAttributeValue(node, parameters.UidAttribute) ?? "";
                                // An empty FileLocation falls back to "Files/" plus the node's
                                // Location attribute. Example: a Script entry with UID "42" is
                                // downloaded from "{URL_BASE}/Files/Scripts/42.zip".
                                var location = parameters.FileLocation.IfNullOrEmpty("Files/" + GetAttributeValue(node, "Location"));
                                var fileUrl = $"{URL_BASE}/{location}/{uid}.zip";

                                if (cache != null)
                                {
                                    // The cache is keyed by UID. A UID already cached returns the
                                    // stored bytes without downloading or validating again.
                                    file.GetData = () => cache.GetData(uid, () => DownloadData(fileUrl, file.Name));
                                }
                                else
                                {
                                    file.GetData = () => DownloadData(fileUrl, file.Name);
                                }

                                return file;
                            });
            }
            return Enumerable.Empty<File>();
        }

        private static string GetAttributeValue(XmlNode node, string name)
        {
            return node?.Attributes?[name]?.Value ?? string.Empty;
        }

        /// <summary>
        /// Downloads the archive at url and requires its first entry to be named name, ignoring
        /// case. It returns that entry's uncompressed bytes; any further entries are ignored.
        /// </summary>
        public async Task<byte[]> DownloadData(string url, string name)
        {
            using (var archive = await DownloadZip(url))
            {
                Validate(archive, name);

                return UnZip(archive);
            }
        }

        private static async Task<ZipArchive> DownloadZip(string url)
        {
            using (var client = new WebClient())
            {
                return new ZipArchive(new MemoryStream(await client.DownloadDataTaskAsync(url)));
            }
        }

        private static void Validate(ZipArchive archive, string name)
        {
            // Throws for an archive with no entries, and when the first entry's name differs from
            // the expected one.
            if (archive.Entries.Count == 0) { throw new Exception("Empty archive file"); }

            if (!archive.Entries[0].Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                throw new Exception("Archive doesn't contains file " + name);
        }

        private static byte[] UnZip(ZipArchive archive)
        {
            var stream = new MemoryStream();
            using (var entry = archive.Entries[0].Open())
            {
                entry.CopyTo(stream);
            }

            return stream.ToArray();
        }
    }
}
