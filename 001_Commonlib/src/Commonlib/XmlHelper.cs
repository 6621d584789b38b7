/*
 * Reads XML text into T with XmlSerializer; malformed text or a wrong root element throws
 * InvalidOperationException to the caller.
 */
using System.IO;
using System.Xml.Serialization;

namespace Commonlib
{
    /// <summary>
    /// XML反序列化帮助类
    /// </summary>
    public class XmlHelper
    {
        public static T Deserialze<T>(string xml)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringReader reader = new StringReader(xml))
            {
                return (T)serializer.Deserialize(reader);
            }
        }
    }
}
