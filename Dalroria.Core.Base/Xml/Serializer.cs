/*
 * Converts objects to and from XML; Serialize uses the object's runtime type and flushes the
 * writer afterwards.
 */
using System.Xml.Serialization;

namespace Dalroria.Core.Xml
{
    public static class Serializer
    {
        public static void Serialize(object obj, TextWriter writer)
        {
            new XmlSerializer(obj.GetType()).Serialize(writer, obj);
            writer.Flush();
        }

        public static T Deserialize<T>(TextReader reader)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }
    }
}
