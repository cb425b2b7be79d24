/*
 * Serializes a data object's current value as a Variant element in the data-types namespace. It
 * chooses a number or string child element from the object's data type.
 */
using CWGenericBase;
using System.Xml;
using System.Globalization;

namespace SELBERO.DTM.SingleDataAccess.Data
{
    public class FDTDataTypeVariant : FDTDataTypeBase
    {
        public FDTDataTypeVariant(DtmItemInfo iteminfo, CWGenericDataType dataobject)
        {
            ItemInfo = iteminfo;
            DataObject = dataobject;
        }

        public DtmItemInfo ItemInfo { get; private set; }

        public CWGenericDataType DataObject { get; private set; }

        public override void AddXmlFragment(XmlWriter xw)
        {
            xw.WriteStartElement("Variant", CNS_DATATYPES);
            // The declared data type comes from ItemInfo with the Type_ prefix removed, while the
            // branch below uses the data object's own type.
            xw.WriteAttributeString("dataType", ItemInfo.DataType.ToString().Substring(CTYPE_PREFIX.Length));

            switch (DataObject.DataType)
            {
                case (CWBaseDefinitions.DATATYPES.BOOLEAN):
                case (CWBaseDefinitions.DATATYPES.BYTE):
                case (CWBaseDefinitions.DATATYPES.INTEGER32):
                case (CWBaseDefinitions.DATATYPES.UNSIGNED32):
                    // Boolean, byte and 32-bit integer types are all written from the object's Int
                    // value.
                    xw.WriteStartElement("NumberData", CNS_DATATYPES);
                    xw.WriteAttributeString("number", DataObject.Int.ToString());
                    xw.WriteEndElement();
                    break;

                case (CWBaseDefinitions.DATATYPES.FLOAT):
                    xw.WriteStartElement("NumberData", CNS_DATATYPES);
                    // Invariant culture keeps a dot as decimal separator, e.g. 1.5 is written as
                    // "1.5".
                    xw.WriteAttributeString("number", DataObject.Float.ToString(CultureInfo.InvariantCulture));
                    xw.WriteEndElement();
                    break;

                default:
                    // Any other type falls back to the value's ToString as string data.
                    xw.WriteStartElement("StringData", CNS_DATATYPES);
                    xw.WriteAttributeString("string", DataObject.Value.ToString());
                    xw.WriteEndElement();
                    break;
            }


            xw.WriteEndElement();
        }
    }
}
