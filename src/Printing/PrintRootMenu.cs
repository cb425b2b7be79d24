/*
 * Produces the complete documentation XML document. It writes a header with namespace declarations
 * and the device name as title, then a version-information element, then one top-level
 * DocumentVariables element holding the output of every child node.
 */
using System;
using System.Runtime.InteropServices;
using CWGenericBase;
using CWBaseDefinitions;
using SELBERO.DTM.General;

namespace SELBERO.DTM.Printing
{
    /// <summary>
    /// Kapselt einen Root-Menu-Knoten
    /// </summary>
    [ComVisible(false)]
    public class PrintRootMenu : PrintMenu
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public PrintRootMenu(CWTracer tracer, string variableid)
            : base(tracer, enumPrintNodeType.RootMenu, variableid)
        {
            
        }

        protected override bool Dispose(bool disposing)
        {
            return base.Dispose(disposing);
        }

        /// <summary>
        /// Erzeugung des RootMenu-Strings (mit allen Unterknoten bis zum Blattknoten)
        /// </summary>
        public override string GetPrintXml(CWBaseDTM dtm)
        {
            string result = "";
            PrintBase printNode = null;

            // Unlike PrintMenu, the root performs no validity check and always emits its header
            // and children.
            result = "<?xml version=\"1.0\"?><FDT xmlns=\"x-schema:DTMDocumentationSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\" xmlns:dtmi=\"x-schema:DTMInformationSchema.xml\" title=\"" + BaseFunctions.XmlEscapeString(dtm.DtmDeviceName) + "\">";
            result += "<fdt:VersionInformation name=\"" + BaseFunctions.XmlEscapeString(dtm.DtmDeviceName) + "\" ";
            // Vendor, version, date and descriptor attributes are written only when dtm.Parameter
            // is set; otherwise the element carries just the name.
            if (dtm.Parameter != null)
            {
                result += "vendor=\"" + BaseFunctions.XmlEscapeString(dtm.Parameter.Vendor) + "\" ";
                result += "version=\"" + BaseFunctions.XmlEscapeString(dtm.Parameter.Version) + "\" ";
                // The date uses the fixed pattern yyyy-MM-dd.
                result += "date=\"" + BaseFunctions.XmlEscapeString(dtm.Parameter.Date.ToString("yyyy-MM-dd")) + "\" ";
                result += "descriptor=\"" + BaseFunctions.XmlEscapeString(dtm.Parameter.Description) + "\" ";
            }
            result += "/>";
            result += "<DocumentVariables fdt:name=\"" + BaseFunctions.XmlEscapeString(dtm.Resource.GetResourceLabel(VariableId)) + "\">";
            for (int i = 0; i < SubNodes.Count; i++)
            {
                printNode = SubNodes[i] as PrintBase;
                result = result + printNode.GetPrintXml(dtm);
            }
            result = result + "</DocumentVariables>";
            // The DocumentVariables element is closed before the root element.
            result += "</FDT>";

            return result;
        }
    }
}
