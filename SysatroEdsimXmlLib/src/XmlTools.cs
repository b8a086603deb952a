using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Sysatro.Edsim.XmlLib
{
    /// <summary>
    /// Objects to XML text and back through XmlSerializer.
    /// </summary>
    public static class XmlTools
    {
        /// <summary>
        /// The object as XML without a declaration, so that the text can stand inside another
        /// document; indented when indent is set.
        /// </summary>
        public static string Serialize(object obj, bool indent = true)
        {
            var settings = new XmlWriterSettings { OmitXmlDeclaration = true, Indent = indent };
            var names = new XmlSerializerNamespaces();
            names.Add("", "");
            using (var text = new StringWriter())
            {
                using (var writer = XmlWriter.Create(text, settings))
                    new XmlSerializer(obj.GetType()).Serialize(writer, obj, names);
                return text.ToString();
            }
        }

        public static T DeSerialize<T>(string xml)
        {
            using (var text = new StringReader(xml))
                return (T)new XmlSerializer(typeof(T)).Deserialize(text);
        }
    }
}
