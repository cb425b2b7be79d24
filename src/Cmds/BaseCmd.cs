using SELBERO.DTM.BusinessObject;
using System;

using System.Runtime.InteropServices;
using CWGenericBase;
using CWBaseDefinitions;
using System.Collections.Generic;
using System.Collections;



namespace SELBERO.DTM.Cmds
{
    /// <summary>
    /// Abstract base for device commands. It holds positions into the business object's variables
    /// and clears their to-be-written state after a successful response. The commands with the same
    /// Hashkey count as identical.
    /// </summary>
    [ComVisible(false)]
    public abstract class BaseCmd : General.BaseClass
    {
        #region Member
        /// <summary>
        /// V100
        /// </summary>
        private List<int> m_VarList;


        /// <summary>
        /// V100..
        /// </summary>
        private List<int> m_DynamicVarList;

        /// <summary>
        /// V100
        /// </summary>
        private Hashtable m_EnumTranslatorHash;

        /// <summary>
        /// The property is used when the value read or written by the cmd belongs to the service layer.
        /// Otherwise the value of the property is ignored.
        /// </summary>
        private CWBaseDefinitions.DATASET m_Dataset = CWBaseDefinitions.DATASET.SERVICES;

        protected readonly object LockObject = new object();

        /// <summary>
        /// V100
        /// </summary>
        private BaseBo m_Bo;

        /// <summary>
        /// The hashkey identifies the commands. If the hashkey of two cmds is equal, the cmds are identical and only one
		/// has to be invoked for processing
        /// </summary>
        public string Hashkey { get; protected set; }

        /// <summary>
        /// V112 used for checking if hashkey1 and hashkey2 are set. e.g. if hashkey1 is set and hashkey2 not then the cmd is regarded as not created.
        /// Therefore the hashkey is set but not hashkey2 and cmdfactory.CreateCmd returns false. DevelopmentEnvironment 2.5
        /// </summary>
        public string Hashkey2 { get; protected set; }

        /// <summary>
        /// V100
        /// </summary>
        public string ProtocolId { get; protected set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Default Constructor
        /// </summary>
        /// <param name="bo"></param>
        /// <param name="var"></param>
        /// <param name="hashkey"></param>		
        public BaseCmd(BaseBo bo, string hashkey, int var, params int [] vars)
            : base(bo.Tracer)
        {
            m_Bo = bo;
            this.Hashkey = hashkey;


            // Filled only by GetObject when m_VarList is empty. It records every Bo index that was
            // read, so those indices are also reset after a response.
            m_DynamicVarList = new List<int>();
            

            m_VarList = new List<int>();
            // The constructor always adds var first, so the list starts with at least one entry.
            // Example: BaseCmd(bo, "k", 5, 7, 9) gives [5, 7, 9], and GetObject(1) reads Bo
            // variable 7.
            m_VarList.Add(var);
            // A params array is null only when a caller passes null explicitly.
            if (vars != null)
            {
                for (int i = 0; i < vars.Length; i++)
                {
                    m_VarList.Add(vars[i]); 
                }
            }




            m_EnumTranslatorHash = new Hashtable();
        }
        #endregion

        #region Public Methods - Transactions



        /// <summary>
        /// The returned info's InvokeID identifies the later response. CyclicCmdReader matches
        /// responses against it.
        /// </summary>
        public abstract CWGenericBase.BaseTransactionInfo GetReadTransaction(string commref);
        public abstract CWGenericBase.BaseTransactionInfo GetWriteTransaction(string commref);

		public virtual bool DownloadSupported 
		{ 
			get
			{
				return true;
			}
		}


        #endregion

        #region Public Events
        public event DelegateOnCmdReadResponse OnCmdReadResponse;
        #endregion

        #region Protected Properties
        /// <summary>
        /// V100
        /// </summary>
        protected BaseBo Bo
        {
            get
            {
                return m_Bo;
            }
        }

        /// <summary>
        /// V100
        /// </summary>
        protected CWBaseDefinitions.DATASET Dataset
        {
            get
            {
                return m_Dataset;
            }
            set
            {
                m_Dataset = value;
            }
        }
        #endregion

        #region Procted Methods
        /// <summary>
        /// Spezialized resource cleanup in child classes.
        /// </summary>
        /// <returns></returns>
        protected override bool Dispose(bool disposing)
        {
            // After this, GetObject and the response handlers would dereference a null m_Bo. The
            // command must not be used once disposed.
            m_Bo = null;
            m_VarList = null;
            m_EnumTranslatorHash = null;
            return true;
        }
        #endregion

        #region V100 Protected Methods

        /// <summary>
        /// returns true if the command is supported by the device
        /// </summary>
        /// <param name="protocolid"></param>
        /// <returns></returns>
        public bool IsCmdSupported(string protocolid)
        {
            // A null or empty ProtocolId means the command is supported for every protocol id.
            return (string.IsNullOrEmpty(this.ProtocolId) || this.ProtocolId == protocolid);
        }

        /// <summary>
        /// V100
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defaultenum"></param>
        /// <param name="defaultvalue"></param>
        /// <returns></returns>
        protected CmdEnumTranslator AddEnumTranslator(string name, int defaultenum, string defaultvalue)
        {
            CmdEnumTranslator translator = new CmdEnumTranslator(this.Tracer, name, defaultenum, defaultvalue);
            // Hashtable.Add throws on a duplicate or null name, so each translator name can be
            // registered only once per command.
            this.m_EnumTranslatorHash.Add(name, translator);
            return translator;
        }

        /// <summary>
        /// V100
        /// </summary>
        /// <param name="name"></param>
        /// <param name="enumid"></param>
        /// <returns></returns>
        protected string GetEnumValue(string name, int enumid)
        {
            // An unknown translator name yields an empty string here, and 0 in GetEnumId, rather
            // than an exception.
            string value = "";
            if (this.m_EnumTranslatorHash.ContainsKey(name))
            {
                CmdEnumTranslator translator = (CmdEnumTranslator)m_EnumTranslatorHash[name];
                value = translator.GetEnumValue(enumid);
            }
            return value;
        }

        /// <summary>
        /// V100
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        protected int GetEnumId(string name, string value)
        {
            int enumid = 0;
            if (this.m_EnumTranslatorHash.ContainsKey(name))
            {
                CmdEnumTranslator translator = (CmdEnumTranslator)m_EnumTranslatorHash[name];
                enumid = translator.GetEnumId(value);
            }
            return enumid;
        }


        /// <summary>
        /// V100
        /// </summary>
        /// <param name="dataset"></param>
        /// <param name="varindex"></param>
        /// <returns></returns>
        protected CWGenericDataType GetObject(CWBaseDefinitions.DATASET dataset, int varindex)
        {
            CWGenericBase.CWGenericDataType value = null;

            if (m_VarList.Count > 0)
            {
                // In this branch varindex is a position in m_VarList, not a Bo index. Entries of 0
                // or less, and out-of-range positions, yield null.
                if ((varindex >= 0) && (varindex < m_VarList.Count) && (m_VarList[varindex] > 0))
                {
                    value = m_Bo.GetObject(dataset, m_VarList[varindex]);
                }
            }
            else
            {
                // Reached only if m_VarList was emptied through VarList. Here varindex is the Bo
                // index itself, and it is remembered only once and only when the Bo returned a
                // value.
                value = m_Bo.GetObject(dataset, varindex);
                if ((value != null) && (!m_DynamicVarList.Contains(varindex)))
                {
                    //V100
                    m_DynamicVarList.Add(varindex);
                }
            }
            return value;
        }
       
        protected CWGenericBase.CWGenericDataType GetObject(int varindex )
        {
            // Uses the current m_Dataset, which OnReadTransactionResponse may have switched
            // temporarily for the duration of SetCmdData.
            return this.GetObject(this.m_Dataset, varindex);
        }



        /// <summary>
        /// V100
        /// </summary>
        /// <returns></returns>
        protected virtual byte[] GetCmdData()
        {
            return null;
        }


        /// <summary>
        /// V100
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        protected virtual bool SetCmdData( CWGenericBase.BaseTransactionInfo info)
        {
            // The default reports failure, so a read response is never successful unless a derived
            // command overrides this.
            return false;
        }
        #endregion

        #region V100 Public Methods

        public bool OnReadTransactionResponse(CWBaseDefinitions.DATASET dataset, CWGenericBase.BaseTransactionInfo info)
        {
            bool success = false;
            // On a communication error SetCmdData is not called and no state is reset. The event
            // below is still raised with success false.
            if (info.CommError == CWBaseDefinitions.COMMDLLERROR.OK)
            {
                success = true;

                // The lock keeps the temporary m_Dataset switch from leaking into a concurrent
                // response or a GetObject(int) call that takes the same lock.
                lock( this.LockObject )
                {
                    if ( dataset != this.m_Dataset)
                    {
                        //Temporarily set the dataset required for the response of the command
                        //Otherwise the command has to support an datset property in every property
                        //setter function.
                        CWBaseDefinitions.DATASET datasetoriginal = m_Dataset;
                        // SetCmdData overrides read values through GetObject(int), which uses
                        // m_Dataset. Switching it routes them to the dataset of this response
                        // without a dataset parameter.
                        m_Dataset = dataset;
                        try
                        {
                            success = this.SetCmdData(info);
                        }
                        catch ( Exception ex )
                        {
                            throw ex;
                        }
                        finally
                        {
                        //restore dataset
                        m_Dataset = datasetoriginal;
                        }

                    }
                    else
                    {
                        success = this.SetCmdData(info);
                    }
                }//end lock

                // Only responses for the SERVICES dataset clear the to-be-written state. Reads
                // into other datasets leave pending writes marked.
                if ( dataset == CWBaseDefinitions.DATASET.SERVICES )
                {
                    if ( success )
                    {
                        for (int i = 0; i < m_VarList.Count; i++)
                        {
                            m_Bo.ResetBoValueToBeWrittenState( m_VarList[i] );
                        }
                 
                        //V100
                        foreach (int varindex in this.m_DynamicVarList)
                        {
                            m_Bo.ResetBoValueToBeWrittenState(varindex);
                        }
                    }
                }

            }

            // Raised for every response, successful or not. CyclicCmdReader relies on this to
            // clear its pending invoke id.
            if (OnCmdReadResponse != null)
            {
                OnCmdReadResponse(this, info, success);
            }

            return success;
        }

        /// <summary>
        /// V100
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public bool OnReadTransactionResponse(CWGenericBase.BaseTransactionInfo info)
        {
            return this.OnReadTransactionResponse(this.m_Dataset, info);
        }

        /// <summary>
        /// V100
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public virtual bool OnWriteTransactionResponse(CWGenericBase.BaseTransactionInfo info)
        {
            // Unlike the read path, this resets the to-be-written state for any dataset and does
            // not call SetCmdData.
            bool success = false;
            if (info.CommError == CWBaseDefinitions.COMMDLLERROR.OK)
            {
                success = true;
                for (int i = 0; i < m_VarList.Count; i++)
                {
                    m_Bo.ResetBoValueToBeWrittenState(m_VarList[i]);
                }
                //V100
                foreach (int varindex in this.m_DynamicVarList)
                {
                    m_Bo.ResetBoValueToBeWrittenState(varindex);
                }
            }
            return success;
        }


        /// <summary>
        /// V100
        /// </summary>
        public List<int> VarList
        {
            get
            {
                return m_VarList;
            }
        }

        #endregion


    }
}
