using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace CyleNor.Core.Configuration
{
    /// <summary>
    /// Dictionary that the XmlSerializer can write to and read from the settings files.
    /// Each entry is written as an item element holding a key and a value element.
    /// </summary>
    /// <typeparam name="TKey">Type of the keys.</typeparam>
    /// <typeparam name="TValue">Type of the values.</typeparam>
    [XmlRoot("Dictionary")]
    public class CXmlSerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        private const string _ItemTag = "item";
        private const string _KeyTag = "key";
        private const string _ValueTag = "value";

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the entries from XML.
        /// </summary>
        /// <param name="p_Reader">The reader positioned on the dictionary element.</param>
        public void ReadXml(XmlReader p_Reader)
        {
            XmlSerializer l_KeySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer l_ValueSerializer = new XmlSerializer(typeof(TValue));

            bool l_IsEmpty = p_Reader.IsEmptyElement;
            p_Reader.Read();
            if (l_IsEmpty)
            {
                return;
            }

            p_Reader.MoveToContent();
            while (p_Reader.NodeType != XmlNodeType.EndElement)
            {
                p_Reader.ReadStartElement(_ItemTag);

                p_Reader.ReadStartElement(_KeyTag);
                TKey l_Key = (TKey)l_KeySerializer.Deserialize(p_Reader);
                p_Reader.ReadEndElement();

                p_Reader.ReadStartElement(_ValueTag);
                TValue l_Value = (TValue)l_ValueSerializer.Deserialize(p_Reader);
                p_Reader.ReadEndElement();

                this[l_Key] = l_Value;

                p_Reader.ReadEndElement();
                p_Reader.MoveToContent();
            }
            p_Reader.ReadEndElement();
        }

        /// <summary>
        /// Writes the entries to XML.
        /// </summary>
        /// <param name="p_Writer">The writer inside the dictionary element.</param>
        public void WriteXml(XmlWriter p_Writer)
        {
            XmlSerializer l_KeySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer l_ValueSerializer = new XmlSerializer(typeof(TValue));

            foreach (KeyValuePair<TKey, TValue> l_Pair in this)
            {
                p_Writer.WriteStartElement(_ItemTag);

                p_Writer.WriteStartElement(_KeyTag);
                l_KeySerializer.Serialize(p_Writer, l_Pair.Key);
                p_Writer.WriteEndElement();

                p_Writer.WriteStartElement(_ValueTag);
                l_ValueSerializer.Serialize(p_Writer, l_Pair.Value);
                p_Writer.WriteEndElement();

                p_Writer.WriteEndElement();
            }
        }
    }
}
