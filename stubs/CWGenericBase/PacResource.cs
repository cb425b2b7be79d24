// Replaces the label resources of the outside DTM framework (CWGenericBase), which can't be had:
// labels, descriptions and enumeration texts from the one XML label file that the device DTM names:
// <RESOURCES><SCOPE Name="GLOBAL"><LABEL Name=".." Text=".." Description=".."><ITEM Value="0" Text=".."/></LABEL></SCOPE></RESOURCES>
using System.Xml;

namespace CWGenericBase
{
    public class PacResource
    {
        private const string CGLOBAL = "GLOBAL";
        private readonly XmlDocument m_Labels = new XmlDocument();

        public PacResource(string labelfile)
        {
            m_Labels.Load(labelfile);
        }

        private XmlElement Find(string scope, string name)
        {
            foreach (XmlElement label in m_Labels.SelectNodes("/RESOURCES/SCOPE/LABEL"))
            {
                if (label.GetAttribute("Name") == name && ((XmlElement)label.ParentNode).GetAttribute("Name") == scope)
                {
                    return label;
                }
            }
            return null;
        }

        /// <summary>The label in the GLOBAL scope, "" when absent.</summary>
        public string GetResourceLabel(string name)
        {
            return GetResourceLabel(CGLOBAL, name) ?? "";
        }

        /// <summary>The label in the given scope, null when absent.</summary>
        public string GetResourceLabel(string scope, string name)
        {
            XmlElement label = Find(scope, name);
            return label == null ? null : label.GetAttribute("Text");
        }

        public string GetResourceDescription(string name)
        {
            XmlElement label = Find(CGLOBAL, name);
            return label == null ? "" : label.GetAttribute("Description");
        }

        /// <summary>The text of an enumeration value, null when absent.</summary>
        public string GetResourceEnumItem(string name, int value)
        {
            XmlElement label = Find(CGLOBAL, name);
            if (label != null)
            {
                foreach (XmlElement item in label.SelectNodes("ITEM"))
                {
                    if (item.GetAttribute("Value") == value.ToString())
                    {
                        return item.GetAttribute("Text");
                    }
                }
            }
            return null;
        }
    }
}
