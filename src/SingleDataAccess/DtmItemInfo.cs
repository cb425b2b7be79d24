/*
 * Describes one device variable and writes it as XML. AddXmlInfo emits the variable's static
 * description. AddXmlItem reads the variable's current value from a business object and emits it
 * as a DtmItem fragment, or emits an error fragment when reading is not allowed. AddXmlFragment is
 * the shared writer behind both value and error output, and AddXmlError is a thin wrapper over it.
 * Every method writes into a caller-supplied XmlWriter that must be positioned where a new element
 * may start.
 */
using System;
using System.Windows.Forms;
using System.Xml;

using CWBaseDefinitions;
using CWGenericBase;
using SELBERO.DTM.BusinessObject;
using SELBERO.DTM.General;

namespace SELBERO.DTM.SingleDataAccess
{
    public class DtmItemInfo
    {
        #region fields
        private int m_VarId;
        private string m_Id;
        private string m_Name;
        private Data.enumFDTItemType m_ItemType;
        /// <summary>
        /// Items are Type_others unless a caller sets ItemKind after construction, because the
        /// constructor takes no kind.
        /// </summary>
        private Data.enumFDTItemKind m_ItemKind = Data.enumFDTItemKind.Type_others;
        private string m_Label;
        /// <summary>
        /// Items start readable and not writable, and AddXmlItem checks ReadAccess before it reads
        /// the value.
        /// </summary>
        private bool m_ReadAccess = true;
        private bool m_WriteAccess;
        private string m_ApplicationDomain;
        private string m_SemanticId;
        #endregion

        public DtmItemInfo(int varid, DATASET dataset, string name, Data.enumFDTDataType datatype, Data.enumFDTItemType itemtype, string label = null, string semanticid = null, string applicationdomain = null)
        {
            m_VarId = varid;
            Dataset = dataset;
            // The XML id is the decimal text of the variable id, so variable id 42 is written as
            // "42".
            m_Id = varid.ToString();
            m_Name = name;
            DataType = datatype;
            m_ItemType = itemtype;
            m_Label = label;
            m_SemanticId = semanticid;
            m_ApplicationDomain = applicationdomain;
        }

        public DATASET Dataset { get; private set; }

        public Data.enumFDTDataType DataType { get; private set; }

        public Data.enumFDTItemKind ItemKind
        {
            get { return m_ItemKind; }
            set { m_ItemKind = value; }
        }

        public int VarId
        {
            get { return m_VarId; }
        }

        public bool ReadAccess
        {
            get { return m_ReadAccess; }
            set { m_ReadAccess = value; }
        }

        public bool WriteAccess
        {
            get { return m_WriteAccess; }
            set { m_WriteAccess = value; }
        }

        /// <summary>
        /// Writes a DtmItem element holding a timestamp and a quality element, then lets dataitem
        /// write its own payload as the last child before the element is closed.
        /// </summary>
        public static void AddXmlFragment(XmlWriter xw, string id, Data.enumFDTQualityBits quality, Data.FDTDataTypeBase dataitem)
        {
            xw.WriteStartElement("DtmItem");
            xw.WriteAttributeString("id", Data.FDTDataTypeBase.CNS_DATATYPES, id);
            xw.WriteStartElement("TimeStamp");
            // Local time with second precision and no zone offset, taken when the fragment is
            // written.
            xw.WriteAttributeString("time", Data.FDTDataTypeBase.CNS_DATATYPES, DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));
            xw.WriteEndElement();
            xw.WriteStartElement("Quality");
            // The enum member name loses its first CTYPE_PREFIX.Length characters, so every member
            // name must be at least that long or Substring throws; data type, item type and item
            // kind below are trimmed the same way.
            xw.WriteAttributeString("qualityBits", quality.ToString().Substring(Data.FDTDataTypeBase.CTYPE_PREFIX.Length));
            xw.WriteEndElement();

            dataitem.AddXmlFragment(xw);

            xw.WriteEndElement();
        }

        /// <summary>
        /// Errors reuse the value fragment with bad quality and an item-error payload built from
        /// the error code and the optional text.
        /// </summary>
        public static void AddXmlError(XmlWriter xw, string id, Data.enumFDTItemErrorDescription errordesc, string description = null)
        {
            AddXmlFragment(xw, id, Data.enumFDTQualityBits.Type_bad,
                                new Data.FDTDataTypeItemError(new Data.FDTDataTypeItemErrorDescription(errordesc, description)));
        }

        public void AddXmlInfo(XmlWriter xw)
        {
            xw.WriteStartElement("DtmItemInfo");
            xw.WriteAttributeString("id", Data.FDTDataTypeBase.CNS_DATATYPES, m_Id);
            xw.WriteAttributeString("name", Data.FDTDataTypeBase.CNS_DATATYPES, m_Name);
            xw.WriteAttributeString("dataType", Data.FDTDataTypeBase.CNS_DATATYPES, DataType.ToString().Substring(Data.FDTDataTypeBase.CTYPE_PREFIX.Length));
            // Unlike id, name and the access flags, itemType and label are written without the
            // CNS_DATATYPES namespace.
            xw.WriteAttributeString("itemType", m_ItemType.ToString().Substring(Data.FDTDataTypeBase.CTYPE_PREFIX.Length));
            xw.WriteAttributeString("readAccess", Data.FDTDataTypeBase.CNS_DATATYPES, m_ReadAccess ? "1" : "0");
            xw.WriteAttributeString("writeAccess", Data.FDTDataTypeBase.CNS_DATATYPES, m_WriteAccess ? "1" : "0");
            if (!string.IsNullOrEmpty(m_Label))
            {
                xw.WriteAttributeString("label", m_Label);
            }
            // Semantic information is written only when both the application domain and the
            // semantic id are non-empty; if only one of them is set, it is dropped.
            if (!string.IsNullOrEmpty(m_ApplicationDomain) && !string.IsNullOrEmpty(m_SemanticId))
            {
                xw.WriteStartElement("SemanticInformation", Data.FDTDataTypeBase.CNS_DATATYPES);
                xw.WriteAttributeString("applicationDomain", m_ApplicationDomain);
                xw.WriteAttributeString("semanticId", m_SemanticId);
                xw.WriteEndElement();
            }
            xw.WriteStartElement("ItemKind");
            xw.WriteAttributeString("itemKind", m_ItemKind.ToString().Substring(Data.FDTDataTypeBase.CTYPE_PREFIX.Length));
            xw.WriteEndElement();
            xw.WriteEndElement();
        }

        public void AddXmlItem(XmlWriter xw, BusinessObject.BaseBo bo)
        {
            if (ReadAccess)
            {
                // The value is fetched from bo by this item's dataset and variable id, and the
                // variant receives this item together with that value.
                CWGenericDataType item = bo.GetObject(Dataset, m_VarId);
                AddXmlFragment(xw, m_Id, Data.enumFDTQualityBits.Type_good,
                                    new Data.FDTDataTypeVariant(this, item));
            }
            else
            {
                // Unreadable items still produce a DtmItem with the same id, so each call writes
                // exactly one DtmItem whether or not reading is allowed.
                AddXmlError(xw, m_Id, Data.enumFDTItemErrorDescription.Type_dtmSpecific, "No read access");
            }
        }
    }
}
