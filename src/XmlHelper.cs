/*
 * Parses an XML string into an XmlDocument with DTD processing prohibited and no resolver, so
 * input containing a DOCTYPE throws XmlException instead of loading.
 */
using System.Xml;

namespace Autodesk.SmartMonkey.Utility
{
    public static class XmlHelper
    {
        public static XmlDocument LoadXmlSafely(string xml)
        {
            XmlReaderSettings settings = new XmlReaderSettings();

            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;

            XmlReader reader = XmlReader.Create(new System.IO.StringReader(xml), settings);

            XmlDocument document = new XmlDocument();
            document.Load(reader);
            return document;
        }
    }
}
