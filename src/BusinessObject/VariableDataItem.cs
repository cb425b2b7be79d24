using SELBERO.DTM.General;
namespace SELBERO.DTM.BusinessObject
{
    /// <summary>
    /// Represents a datatype based on the CW4 datatype. CW4 datatype is only able to 
    /// handle one datatype so this class ables to handle multiple datatypes.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public class VariableDataItem : BaseClass
    {

        /// <summary>
        /// These fields have no setters, so a VariableDataItem keeps its constructor values for its
        /// whole lifetime.
        /// </summary>
        private int m_VariableId;
        private object m_ReleaseCommunicationValue;

        private CWBaseDefinitions.HANDLING m_InitialOnlineHandling;
        /// <summary>
        /// The only constructor always overwrites this ReadWrite default with its argument.
        /// </summary>
        private enumReadOnlyHandling m_ReadonlyHandling = enumReadOnlyHandling.ReadWrite;

        #region Constructors
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="variableid"></param>
        /// <param name="releasecommunicationvalue"></param>
        /// <param name="readonlyhandling"></param>
        /// <param name="initialonlinehandling"></param>
        internal VariableDataItem(int variableid, object releasecommunicationvalue, enumReadOnlyHandling readonlyhandling, CWBaseDefinitions.HANDLING initialonlinehandling)
            : base(null)
        {

            m_VariableId = variableid;
            m_ReleaseCommunicationValue = releasecommunicationvalue;
            m_ReadonlyHandling = readonlyhandling;
            m_InitialOnlineHandling = initialonlinehandling;
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Resources are freed by the garbage collector. Therefore no explicite handling is needed.
        /// </summary>
        /// <returns>true for success</returns>
        /// <seealso cref="BaseClass.Dispose"/>
        protected override bool Dispose(bool disposing)
        {
            // Nothing is released here and the result is always true; no field is cleared.
            return true;
        }
        #endregion

        #region Public Properties
        /// <summary>
        ///  V100
        /// Return the index of the value.
        /// </summary>
        public int VariableId { get { return m_VariableId; } }

        /// <summary>
        ///  V100
        /// Return the value.
        /// </summary>
        public object ReleaseCommunicationValue { get { return m_ReleaseCommunicationValue; } }

        /// <summary>
        /// This holds the handling given at construction, whatever the default above says.
        /// </summary>
        public enumReadOnlyHandling ReadonlyHandling { get { return m_ReadonlyHandling; } }

        /// <summary>
        /// V112
        /// </summary>
        public CWBaseDefinitions.HANDLING InitialOnlineHandling { get { return m_InitialOnlineHandling; } }
        #endregion
    }
}
