/*
 * Root of the XML mapping file: a named list of ModelTable entries. It is read from a UTF-8 file
 * or string and written back to XML through Serializer.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using Sync.Model.Xml;

namespace Sync.Model.MappingObjects
{
    [XmlRoot("Model")]
    public class Model
    {
        public static Model LoadFromFile(string path)
        {
            return LoadFromXml(System.IO.File.ReadAllText(path, new UTF8Encoding(false)));
        }

        public static Model LoadFromXml(string xml)
        {
            return Serializer.DeserializeObject<Model>(xml);
        }

        public static string SaveToXml(Model model)
        {
            return Serializer.SerializeObject(model);
        }

        /// <summary>
        /// Creating the list here means both a new and a deserialized model have a Tables list to
        /// add to, never null.
        /// </summary>
        public Model()
        {
            Tables = new List<ModelTable>();
        }

        [XmlArray("Tables")]
        [XmlArrayItem("Table")]
        public List<ModelTable> Tables { get; private set; }

        [XmlAttribute("Name")]
        public string Name { get; set; }
    }
}
