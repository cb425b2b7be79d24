using System;
using System.Linq;
using System.Runtime.InteropServices;
using CWGenericBase;
using CWBaseDefinitions;
using SELBERO.DTM.General;

namespace SELBERO.DTM.Printing
{
    /// <summary>
    /// Abstract base for print nodes; each node renders itself as an XML fragment through
    /// GetPrintXml, using the ids and dataset fixed at construction.
    /// </summary>
    [ComVisible(false)]
    public abstract class PrintBase : BaseClass
    {
        /// <summary>
        /// SetOnlyOnCreation; type of printnode
        /// </summary>
        private enumPrintNodeType m_PrintNodeType;

        /// <summary>
        /// SetOnlyOnCreation; indicator, if the item is switch from a handling-point-of-view, which is in context of sub- and root-menus usually set to false
        /// </summary>
        private bool m_UseHandlingForValidity;

        /// <summary>
        /// Defaults to Process_Data; only the constructor that takes a DATASET overrides it.
        /// </summary>
        private CWBaseDefinitions.DATASET m_Dataset = DATASET.Process_Data;

        /// <summary>
        /// variable id, which is the base for printing-label (and in usually also the one that is printed)
        /// </summary>
        private String m_VariableId = "";

        /// <summary>
        /// variable id, which is the base for printing label, but which can be different from variableid
        /// </summary>
        private String m_LabelVariableId = "";



        /// <summary>
        /// The label id falls back to the variable id when it is null or empty, so the label is
        /// taken from the same variable unless another one is named.
        /// </summary>
        internal PrintBase(CWTracer tracer, enumPrintNodeType printnodetype, string variableid, String labelvariableid="", bool usehandlingforvalitiy=false)
            : base(tracer)
        {
            m_VariableId = variableid;
            if (String.IsNullOrEmpty(labelvariableid))
            {
                m_LabelVariableId = variableid;
            }
            else
            {
                m_LabelVariableId = labelvariableid;
            }

            m_PrintNodeType = printnodetype;
            m_UseHandlingForValidity = usehandlingforvalitiy;
        }

        /// <summary>
        /// The chained constructor sets ids, node type and validity flag first; the dataset default
        /// is then replaced.
        /// </summary>
        internal PrintBase(CWTracer tracer, enumPrintNodeType printnodetype, string variableid, DATASET dataset, String labelvariableid = "", bool usehandlingforvalitiy = false)
            : this(tracer, printnodetype, variableid, labelvariableid, usehandlingforvalitiy)
        {
            m_Dataset = dataset;
        }

        /// <summary>
        /// Objekte im Speicher nicht mehr erreichbar
        /// </summary>
        protected override bool Dispose(bool disposing)
        {
            // Nothing is held here that needs releasing; always reports success.
            return true;
        }

        /// <summary>
        /// Property-GET; Variablen-ID
        /// </summary>
        public String VariableId
        {
            get { return m_VariableId; }
        }

        /// <summary>
        /// Property-GET; Anzeige-ID
        /// </summary>
        public String LabelVariableId
        {
            get { return m_LabelVariableId; }
        }

        /// <summary>
        /// Property-GET; PrintNode-Typ
        /// </summary>
        public enumPrintNodeType PrintNodeType
        {
            get 
            { 
                return m_PrintNodeType;
            }
        }

        /// <summary>
        /// Property-GET; Dataset
        /// </summary>
        public DATASET Dataset
        {
            get
            { 
                return m_Dataset;
            }
        }

        /// <summary>
        /// Property-GET; use Validity-Handling Indicator
        /// </summary>
        public bool UseHandlingForValidity
        {
            get
            { 
                return m_UseHandlingForValidity;
            }
        }

        /// <summary>
        /// Returns the XML fragment for this node and any nodes below it, resolved against the
        /// given dtm's data and resources.
        /// </summary>
        public abstract String GetPrintXml(CWBaseDTM dtm);
    }
}
