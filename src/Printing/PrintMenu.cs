/*
 * Builds one nested DocumentVariables XML element for a menu node by concatenating the XML of its
 * child print nodes in the order they were added. The node owns its children: disposing it
 * disposes each child and drops the list.
 */
using System.Runtime.InteropServices;
using CWGenericBase;
using System.Collections;
using CWBaseDefinitions;
using SELBERO.DTM.General;

namespace SELBERO.DTM.Printing
{
    /// <summary>
    /// Kontainer für Print-Knoten
    /// Kapselt einen Menu-Knoten
    /// </summary>
    [ComVisible(false)]
    public class PrintMenu : PrintBase
    {
        /// <summary>
        /// Collection of subnodes of this entity
        /// </summary>
        private ArrayList m_SubNodes = new ArrayList();

        /// <summary>
        /// Konstruktor
        /// </summary>
        public PrintMenu(CWTracer tracer, string variableid)
            : base(tracer, enumPrintNodeType.Menu, variableid, "", false)
        {
            
        }

        /// <summary>
        /// Lets derived menus such as PrintRootMenu pass their own node type while reusing the
        /// child list.
        /// </summary>
        protected PrintMenu(CWTracer tracer, enumPrintNodeType printnodetype, string variableid)
            : base(tracer, printnodetype, variableid)
        {

        }

        protected override bool Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_SubNodes != null)
                {
                    PrintBase pNode = null;
                    for (int i = 0; i < m_SubNodes.Count; i++)
                    {
                        pNode = m_SubNodes[i] as PrintBase;
                        pNode.Dispose();
                    }
                }
            }
            // After disposal the list is null, so the node must not be used again.
            m_SubNodes = null;
            return true;
        }

        /// <summary>
        /// Methode AddSubNode
        /// </summary>
        /// <param name="node"> </param>
        public void AddSubNode(PrintBase node)
        {
            m_SubNodes.Add(node);
        }

        protected ArrayList SubNodes
        {
            get 
            { return m_SubNodes; }
        }

        /// <summary>
        /// Erzeugung eines Unterknote-Strings
        /// </summary>
        public override string GetPrintXml(CWBaseDTM dtm)
        {
            string result = "";
            PrintBase printNode = null;
            bool bIsValid = true;
            int id = 0;

            // A menu counts as valid unless a data object with its VariableId exists and reports
            // Validity false. An id of 0 means no such object, and the menu is printed.
            id = dtm.BOModule.GetIdByName(Dataset, VariableId);
            if (id != 0)
            {
                CWGenericDataType obj = dtm.BOModule.GetObject(Dataset, id);
                if (obj != null)
                {
                    bIsValid = obj.Validity;
                }
            }
            // An invalid menu returns an empty string, which drops its whole subtree from the
            // document.
            if (bIsValid)
            {
                // The element name is the resource label for VariableId, escaped for XML. Each
                // child adds its own fragment inside it.
                result = "<DocumentVariables fdt:name=\"" + BaseFunctions.XmlEscapeString(dtm.Resource.GetResourceLabel(VariableId)) + "\">";
                for (int i = 0; i < SubNodes.Count; i++)
                {
                    printNode = SubNodes[i] as PrintBase;
                    result = result + printNode.GetPrintXml(dtm);
                }
                result = result + "</DocumentVariables>";
            }
            return result;
        }
    }
}
