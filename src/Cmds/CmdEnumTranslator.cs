using System.Collections;


using SELBERO.DTM.General;
using CWGenericBase;


namespace SELBERO.DTM.Cmds
{
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]

    /// <summary>
    /// Class to convert a descriptors enumid to a string and reverse
    /// </summary>
    public class CmdEnumTranslator: General.BaseClass
    {
        #region Member
        /// <summary>
        /// Stores the enumid additional to the value
        /// </summary>
        private Hashtable m_ToValueHash;

        /// <summary>
        /// Stores the value additional to the enumid
        /// </summary>
        private Hashtable m_ToEnumHash;
        private int m_DefaultEnum;
        /// <summary>
        /// Both empty-string defaults are always overwritten by the constructor.
        /// </summary>
        private string m_Name = "";
        private string m_DefaultValue = "";
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a new translator
        /// </summary>
        /// <param name="name">The name is used for identification of the translator. It must meet the requirements of a  multi language enum</param>
        /// <param name="defaultenum"></param>
        /// <param name="defaultvalue"></param>
        internal CmdEnumTranslator(CWTracer tracer, string name, int defaultenum, string defaultvalue)
            : base(tracer)
        {
            m_Name = name;
            m_DefaultEnum = defaultenum;
            m_DefaultValue = defaultvalue;
            this.m_ToEnumHash = new Hashtable();
            this.m_ToValueHash = new Hashtable();
        }


        #endregion

        #region Public Methods
        /// <summary>
        /// Dispose must be able to handle multile calls
        /// </summary>
        /// <returns>false if an error occured</returns>
        protected override bool Dispose(bool disposing)
        {
            // Setting the maps to null makes repeated calls harmless, but AddItem, GetEnumId and
            // GetEnumValue throw NullReferenceException afterwards.
            this.m_ToEnumHash = null;
            this.m_ToValueHash = null;
            return true;
        }

        #region Public Methods
        /// <summary>
        /// Associates an enum with a value
        /// </summary>
        /// <param name="enumid"></param>
        /// <param name="value"></param>
        public void AddItem(int enumid, string value)
        {
            // Hashtable.Add throws on a duplicate or null key. A repeated value throws here before
            // anything is stored. A repeated enumid throws only on the next line, after the value
            // has already been stored in this map.
            m_ToEnumHash.Add(value, enumid);

            this.m_ToValueHash.Add(enumid, value);
        }

        /// <summary>
        /// returns an enumid from a value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public int GetEnumId(string value)
        {
            // Unknown values map to the default enum. A null value makes ContainsKey throw
            // ArgumentNullException instead.
            int enumid = this.m_DefaultEnum;
            if (m_ToEnumHash.ContainsKey(value))
            {
                enumid = (int)m_ToEnumHash[value];
            }
            return enumid;
        }

        /// <summary>
        /// returns a value from an enumid
        /// </summary>
        /// <param name="enumid"></param>
        /// <returns></returns>
        public string GetEnumValue(int enumid)
        {
            // Unknown enum ids map to the default value. The default pair does not have to be
            // added with AddItem.
            string value = m_DefaultValue;

            if (m_ToValueHash.ContainsKey(enumid))
            {
                value = (string)m_ToValueHash[enumid];
            }
            return value;
        }



        /// <summary>
        /// V100
        /// </summary>
        public string Name
        {
            get
            {
                return m_Name;
            }
        }
        #endregion

        #endregion
    }
}
