// Replaces the XML helper of the outside DTM framework (CWGenericBase), which can't be had:
// XPath over an FDT document, with prefix x for the root's namespace and the root's own prefixes.
using System.Xml;

namespace CWGenericBase
{
    public class XmlSeeker
    {
        private readonly XmlDocument m_Document = new XmlDocument();
        private readonly XmlNamespaceManager m_Namespaces;

        public XmlSeeker(string xml)
        {
            m_Document.XmlResolver = null;
            m_Document.LoadXml(xml);
            m_Namespaces = new XmlNamespaceManager(m_Document.NameTable);
            XmlElement root = m_Document.DocumentElement;
            m_Namespaces.AddNamespace("x", root.NamespaceURI);
            foreach (XmlAttribute attribute in root.Attributes)
            {
                if (attribute.Prefix == "xmlns")
                {
                    m_Namespaces.AddNamespace(attribute.LocalName, attribute.Value);
                }
            }
        }

        public XmlNode SelectSingleNode(string xpath)
        {
            return m_Document.SelectSingleNode(xpath, m_Namespaces);
        }

        public XmlNodeList SelectNodes(string xpath)
        {
            return m_Document.SelectNodes(xpath, m_Namespaces);
        }
    }
}
