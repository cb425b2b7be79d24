/*
 * Emits one DocumentVariable XML element for a single data object, looked up by VariableId in the
 * node's dataset. The element's name comes from the resource label of LabelVariableId and its
 * displayed value from an enumeration label or the raw value. Its descriptor comes from the
 * resource, and an optional unit from the object.
 */
using System;
using System.Runtime.InteropServices;
using CWGenericBase;
using CWBaseDefinitions;
using SELBERO.DTM.General;

namespace SELBERO.DTM.Printing
{
    [ComVisible(false)]
    public class PrintVariable : PrintBase
    {
        /// <summary>
        /// Erzeugen eines Objekts PrintVariable
        /// </summary>
        public PrintVariable(CWTracer tracer, string variableid, String labelvariableid = "", bool usehandlingforvalitiy = false,ObjectChanged updatecallback=null)
            : base(tracer,enumPrintNodeType.Variable, variableid, labelvariableid, usehandlingforvalitiy)
        {
            m_UpdateCallback = updatecallback;
        }

        public PrintVariable(CWTracer tracer, string variableid, DATASET dataset, String labelvariableid = "", bool usehandlingforvalitiy=false, ObjectChanged updatecallback = null)
            : base(tracer, enumPrintNodeType.Variable, variableid, dataset, labelvariableid, usehandlingforvalitiy)
        {
            m_UpdateCallback = updatecallback;
        }

        protected override bool Dispose(bool disposing)
        {
            return true;
        }

        /// <summary>
        /// Optional hook called with the looked-up object before its validity is checked, so
        /// whatever it changes on the object is seen by the check and the output below.
        /// </summary>
        private ObjectChanged m_UpdateCallback = null;

        /// <summary>
        /// Erzeugung eines Variablen-Strings
        /// </summary>
        public override string GetPrintXml(CWBaseDTM dtm)
        {
            string result = "";
            int id = 0;

            id = dtm.BOModule.GetIdByName(Dataset, VariableId);
            // An id of 0 means the name is unknown in the dataset, and nothing is emitted.
            if (id != 0)
            {
                CWGenericDataType obj = dtm.BOModule.GetObject(Dataset, id);

                if (m_UpdateCallback != null)
                {
                    m_UpdateCallback(obj);
                }
                
                // The object is printed when it is valid, or when the node opted into validity
                // handling and the object's Handling is UNSWITCHED.
                if ((obj.Validity) || (UseHandlingForValidity && (obj.Handling == HANDLING.UNSWITCHED)))
                {

                    string strValue = null;
                    // Byte and boolean values are shown as their enumeration text from the
                    // resource; if none is returned, the raw value's ToString is used.
                    if((obj.DataType == DATATYPES.BYTE)||(obj.DataType == DATATYPES.BOOLEAN))
                    {
                        strValue = dtm.Resource.GetResourceEnumItem(VariableId, obj.Int);
                    }
                    if(strValue == null)
                    {
                        strValue = obj.Value.ToString();
                    }

                    // The label uses LabelVariableId, while the enumeration text and descriptor
                    // use VariableId, so a node can print one variable under another's name.
                    result = result + "<DocumentVariable fdt:name=\"" + BaseFunctions.XmlEscapeString(dtm.Resource.GetResourceLabel(LabelVariableId)) + "\"" +
                                      "  fdt:display=\"" + BaseFunctions.XmlEscapeString(strValue) + "\"" +
                                      "  fdt:descriptor=\"" + BaseFunctions.XmlEscapeString(dtm.Resource.GetResourceDescription(VariableId)) + "\" " + ">";
                    // Einheit in Beschreibung integrieren
                    if (obj.Unit != null && obj.Unit.Length > 0)
                    {
                        // The unit is written as a single enumerator entry with index 1, and only
                        // when the object has a non-empty unit.
                        result = result + "<fdt:Unit> <fdt:EnumeratorVariable> <fdt:Variable> <fdt:EnumeratorEntry index=\"1\" name=\"" + BaseFunctions.XmlEscapeString(obj.Unit) + "\"/></fdt:Variable> </fdt:EnumeratorVariable> </fdt:Unit>";
                    }
                    result = result + "</DocumentVariable>";
                }
            }
            return result;
        }
    }
}
