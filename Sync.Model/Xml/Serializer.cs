/*
 * XmlSerializer wrapper used by Model. Serializing writes indented XML with no declaration and an
 * empty namespace map, which keeps xmlns attributes off the root. Deserializing reads from a
 * string or an open StreamReader, casts to T, and throws on XML that does not fit T.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Sync.Model.Xml
{
    public static class Serializer
    {
        public static string SerializeObject<T>(T obj)
        {
            var sb = new StringBuilder();
            var xs = new XmlSerializer(typeof(T), "");
            var writer = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true });
            xs.Serialize(writer, obj, new XmlSerializerNamespaces(new[] { new XmlQualifiedName("", "") }));
            return sb.ToString();
        }

        public static T DeserializeObject<T>(string xml)
        {
            var reader = new StringReader(xml);
            var xs = new XmlSerializer(typeof(T));
            return (T)xs.Deserialize(reader);
        }

        public static T DeserializeObject<T>(StreamReader rdr)
        {
            var xs = new XmlSerializer(typeof(T));
            return (T)xs.Deserialize(rdr);
        }
    }
}
