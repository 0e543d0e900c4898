/*
 * Reads a list of formatted text items, each with a header and an image, from XML using
 * XmlSerializer, and can write any value back out as XML. GetTextItems loads the list once and
 * caches it. Deserialize treats its string as the name of a Unity resource, not as XML text, and
 * reads the XML from that TextAsset.
 */
using UnityEngine;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

/// <summary>
/// XmlSerializer maps public fields, so isAnchor becomes an element by default, while ID is
/// excluded and has to be set at run time.
/// </summary>
public class XMLFormatedItem
{
    public bool isAnchor;

    [XmlElement]
    public Header header = new Header();
    [XmlElement]
    public Image image = new Image();

    // dynamic ID, used for linking to text sections
    [XmlIgnore]
    public int ID { get; set; }

    // subtypes
    public class Header
    {
        public string text;
        [XmlAttribute]
        public HeaderSize hSize;
        [XmlAttribute]
        public TextAlignment hAlign;
        [XmlAttribute]
        public int hMaxWidth;
    }

    public class Image
    {
        public string name;
        [XmlAttribute]
        public bool sideImage;
    }
}

public class XMLTextData
{
    private List<XMLFormatedItem> m_textItems = new List<XMLFormatedItem>();

    public XMLTextData()
    {
    }

    /// <summary>
    /// Loading happens only while the cache is null or empty. Once a non-empty list is loaded,
    /// later calls return it whatever name they pass, and an empty or null result is loaded again
    /// on the next call.
    /// </summary>
    public List<XMLFormatedItem> GetTextItems(string xml)
    {
        if (m_textItems == null || m_textItems.Count == 0)
        {
            LoadXMLFormatedText(xml);
        }
        return m_textItems;
    }

    public void LoadXMLFormatedText(string xml)
    {
        m_textItems = XMLTextData.Deserialize<List<XMLFormatedItem>>(xml);        
    }

    /// <summary>
    /// A null or empty name returns default(T), which is null for the list type.
    /// </summary>
    public static T Deserialize<T>(string xml)
    {
        if (string.IsNullOrEmpty(xml))
        {
            return default(T);
        }

        XmlSerializer serializer = new XmlSerializer(typeof(T));
        XmlReaderSettings settings = new XmlReaderSettings();
        TextAsset asset = Resources.Load(xml) as TextAsset;

        StringReader textReader = new StringReader(asset.text);
        
        return (T)serializer.Deserialize(textReader);
    }

    /// <summary>
    /// A null value gives null rather than an empty document.
    /// </summary>
    public static string Serialize<T>(T value)
    {
        if (value == null)
        {
            return null;
        }

        XmlSerializer serializer = new XmlSerializer(typeof(T));
        XmlWriterSettings settings = new XmlWriterSettings();
        settings.Encoding = new UnicodeEncoding(false, false); // no BOM in a .NET string
        settings.Indent = true;
        settings.OmitXmlDeclaration = false;

        using (StringWriter textWriter = new StringWriter())
        {
            // Disposing the XmlWriter before ToString flushes its buffered output into textWriter.
            using (XmlWriter xmlWriter = XmlWriter.Create(textWriter, settings))
            {
                serializer.Serialize(xmlWriter, value);
            }
            return textWriter.ToString();
        }

    }
}
