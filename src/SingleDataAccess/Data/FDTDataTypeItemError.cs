/*
 * Writes an ItemError element wrapping one child fragment, such as an ItemErrorDescription element
 * that carries an error kind and an optional descriptor.
 */
using System.Xml;
using SELBERO.DTM.General;

namespace SELBERO.DTM.SingleDataAccess.Data
{
    public class FDTDataTypeItemErrorDescription : FDTDataTypeBase
    {
        public FDTDataTypeItemErrorDescription(enumFDTItemErrorDescription itemerrordescription, string descriptor = null)
        {
            ItemErrorDescription = itemerrordescription;
            Descriptor = descriptor;
        }

        public enumFDTItemErrorDescription ItemErrorDescription { get; private set; }

        public string Descriptor { get; private set; }

        public override void AddXmlFragment(XmlWriter xw)
        {
            xw.WriteStartElement("ItemErrorDescription");
            // The enum member's name minus its leading Type_ prefix becomes the attribute value,
            // so member names are expected to start with that prefix.
            xw.WriteAttributeString("itemErrorDescription", ItemErrorDescription.ToString().Substring(CTYPE_PREFIX.Length));
            if (Descriptor != null)
            {
                // The descriptor attribute is namespace-qualified and omitted entirely when null.
                xw.WriteAttributeString("descriptor", CNS_DATATYPES, Descriptor);
            }
            xw.WriteEndElement();
        }
    }

    public class FDTDataTypeItemError : FDTDataTypeBase
    {
        public FDTDataTypeItemError(FDTDataTypeBase childitem)
        {
            ChildItem = childitem;
        }

        public FDTDataTypeBase ChildItem { get; private set; }

        public override void AddXmlFragment(XmlWriter xw)
        {
            xw.WriteStartElement("ItemError");
            // The child writes itself inside the open ItemError element, so it must not close that
            // element itself.
            ChildItem.AddXmlFragment(xw);
            xw.WriteEndElement();
        }
    }
}
