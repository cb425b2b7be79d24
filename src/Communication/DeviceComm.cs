/*
 * Abstract base for a device's communication part. It builds read and write transaction queues for
 * upload, download and connect validation from the business object's command lists. Those queues
 * go either to the base class when it asks for them or to TransactionRequest. OnInitialized
 * subscribes OnStateChange, which creates the XML converter and the connect validator through the
 * derived class's GetCommunicationHelpers; the number of protocol ids passed to the constructor
 * decides which overload is used. When the validator reports success, the connect commands are
 * read in one validation block, and upload and download requests from the frame keep their invoke
 * ids until they fail or are reset.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CWBaseDefinitions;
using CWGenericBase;
using SELBERO.DTM.BusinessObject;
using SELBERO.DTM.Cmds;
using SELBERO.DTM.General;
using Jigfdt.Fdt100;

namespace SELBERO.DTM.Communication
{
    /// <summary>
    /// General communication segment
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public abstract class DeviceComm : CWBaseDeviceComm
    {
        #region const

        #endregion

        #region members

        /// <summary>
        /// Created in OnStateChange and disposed there on a protocol change or in OnRelease. It is
        /// null until then, so GetValidationTransactions returns false before it exists.
        /// </summary>
        ConnectValidator m_ConnectValidator;
        /// <summary>
        /// Set on the first STATE_RUNNING only, so a single-protocol device creates its helpers
        /// once per instance even if the running state is entered again.
        /// </summary>
        bool m_RunningStateReached;
        //there are more than one protocol in fdt-file and no specification of the active protocol in FdtXmlFile
        IFdtCommunication m_FdtCommunication;
        //there are more than one protocol in fdt-file
        FieldInfo m_FdtCommunicationFieldInfo;
        #endregion

        #region methods
        /// <summary>
        /// Constructor.
        /// </summary>
        public DeviceComm()
            : base(false)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="supportedprotocolids">Protocol ids supported by the device.</param>
        public DeviceComm(
            params string[] supportedprotocolids): base (false) 
        {
            // A null array leaves the list empty, which sends the device down the single-protocol
            // path in OnStateChange.
            if (supportedprotocolids != null)
            {
                // The list's field initializer runs before this constructor body, so the list
                // already exists here. Order matters, because the first id is the fallback when
                // the frame's protocol can't be read.
                m_SupportProtocolIdList.AddRange(supportedprotocolids);
            }
        }

        
        ///<summary>
        /// Method from CWBaseDevicecomm
        /// called from the CWBASEModule Destructor
        /// releases lates components, already deleted components should be noticed
        /// Used eg. for releasing internal created objekts. (Non DispatchObjects).
        ///</summary>
        protected override void OnRelease()
        {
            // Exceptions are traced and not rethrown, so release never propagates an error to its
            // caller.
            try
            {
                Tracer.TraceIn();
                if (m_ConnectValidator != null)
                {
                    // Unsubscribed before disposing, so the disposed validator no longer calls
                    // ConnectValidator_ValidateFinished.
                    m_ConnectValidator.ValidateFinished -= ConnectValidator_ValidateFinished;
                    m_ConnectValidator.Dispose();
                    m_ConnectValidator = null;
                }
                base.OnRelease();
                Tracer.TraceOut();
            }
            catch (Exception e)
            {
                Tracer.Exception(TRACE_MODULE.TM_BOMODULE, e);
            }
        }

        /// <summary>
        /// Write-only private wrapper that forwards the converter chosen in OnStateChange to the
        /// base class.
        /// </summary>
        private CWBaseXMLConverter SetXMLConverter
        {
            set { base.SetXMLConverter = value; }
        }
        //there are more than one protocol in fdt-file and no specification of the active protocol in FdtXmlFile
        private IFdtCommunication FdtCommunication
        {
            get
            {
                // OnStateChange clears this cache on every connected or running state, so the
                // interface is read again after each such state change.
                if (m_FdtCommunication == null)
                {
                    if (m_FdtCommunicationFieldInfo == null)
                    {
                        // Looks up the non-public instance field _FdtCommunication of
                        // CWBaseCommFDTCommEvents by reflection and reuses the FieldInfo
                        // afterwards. If no field of that name exists, GetField returns null and
                        // the property returns null.
                        m_FdtCommunicationFieldInfo = 
                            typeof(CWBaseCommFDTCommEvents).GetField("_FdtCommunication", BindingFlags.Instance | BindingFlags.NonPublic);
                    }
                    if (m_FdtCommunicationFieldInfo != null)
                    {
                        // The 'as' cast yields null if the field holds something that isn't an
                        // IFdtCommunication.
                        m_FdtCommunication = m_FdtCommunicationFieldInfo.GetValue(this) as IFdtCommunication;
                    }
                }
                return m_FdtCommunication;
            }
        }
        //there are more than one protocol in fdt-file and no specification of the active protocol in FdtXmlFile
        public static string FactoryGetSupportedProtocolId(IFdtCommunication fdtcommunication)
        {
            // Returns the busCategory attribute of the first BusCategory element in the frame's
            // supported-protocols XML. It returns "" when anything fails: a null argument, a
            // missing element (which makes the attribute access throw) or a missing attribute are
            // all swallowed by the empty catch.
            string busCategory = "";
            try
            {
                string supportedProtocols = fdtcommunication.GetSupportedProtocols();
                XmlSeeker SX = new XmlSeeker(supportedProtocols);
                //1st protocol
                System.Xml.XmlElement BusCategoryElement = SX.SelectSingleNode("//x:FDT/fdt:BusCategories/fdt:BusCategory") as System.Xml.XmlElement;
                busCategory = BusCategoryElement.Attributes["busCategory"].Value;
            }
            catch (Exception)
            {
            }
            return busCategory;
        }
        #endregion
        #region properties
        /// <summary>
        /// Empty until the first successful connect validation, then the string form of Guid.Empty.
        /// </summary>
        private string m_InitalUploadBlockGuid = "";
        /// <summary>
        /// These hold the frame's invoke ids while an upload or download request is pending; ""
        /// means none is pending.
        /// </summary>
        private string m_UploadRequestId = "";
        private string m_DownloadRequestId = "";
        public ConnectValidator ConnectValidator
        {
            get { return m_ConnectValidator; }
        }
        public string InitalUploadBlockGuid
        {
            get { return m_InitalUploadBlockGuid; }
        }
        public string UploadRequestId
        {
            get { return m_UploadRequestId; }
        }
        public string DownloadRequestId
        {
            get { return m_DownloadRequestId; }
        }
        //there are more than one protocol in fdt-file
        private List<string> m_SupportProtocolIdList = new List<string>();
        /// <summary>
        /// Stays "" for devices given fewer than two protocol ids, because only the multi-protocol
        /// path assigns it.
        /// </summary>
        private string m_CurrentProtocolId = "";
        public string CurrentProtocolId
        {
            get { return m_CurrentProtocolId; }
        }
        #endregion
        #region events
        /// <summary>
        /// Provides the validation transactions.
        /// </summary>
        /// <param name="TValidation">Transaction block.</param>
        /// <param name="TCallback">Callback-function.</param>
        /// <returns>true if a connect validator is available, otherwise false.</returns>
        protected override bool GetValidationTransactions(ref TransactionQueue TValidation, ref ITransactionCallback TCallback)
        {
            bool ret = false;
            try
            {
                Tracer.TraceIn();


                // With no validator, the ref arguments are left as passed and false is returned.
                // Otherwise the validator supplies the queue and also receives the results as
                // callback.
                if (m_ConnectValidator != null)
                {
                    TValidation = m_ConnectValidator.GetValidationTransactions();
                    TCallback = m_ConnectValidator;
                    ret = true;
                }
                Tracer.TraceOut();
            }
            catch (Exception e)
            {
                Tracer.Exception(TRACE_MODULE.TM_BOMODULE, e);
            }
            return ret;
        }

        /// <summary>
        /// Delegate to PerformUpload method.
        /// </summary>
        /// <param name="TUpload">Transaction block</param>
        /// <param name="TCallback">Results callback function.</param>
        protected override void GetUploadTransactions(ref TransactionQueue TUpload, ref ITransactionCallback TCallback)
        {
            // Builds the same queue as PerformUpload. Results go to the business object, which is
            // null if BOModule isn't a BaseBo.
            TUpload = GetUploadTransactions();
            TCallback = BOModule as BaseBo;
        }

        /// <summary>
        /// Delegate to PerformDownload method.
        /// </summary>
        /// <param name="TDownload">Transaction block</param>
        /// <param name="TCallback">Results callback function.</param>
        protected override void GetDownloadTransactions(ref TransactionQueue TDownload, ref ITransactionCallback TCallback)
        {
            // Builds the same queue as PerformDownload, with the business object as result
            // callback.
            TDownload = GetDownloadTransactions();
            TCallback = BOModule as BaseBo;
        }

        ///<summary>
        /// Method from CWBaseDevicecomm
        /// Called after communication initialized.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                Tracer.TraceIn();
                // Base initialization runs first, then OnStateChange is hooked to the module's
                // state-change delegate. OnStateChange is the only caller of
                // GetCommunicationHelpers here, so without this subscription no validator or
                // converter is created.
                base.OnInitialized();
                // add delegate for state change
                PacDelegates Delegates = DTMModule.Delegates;
                Delegates.DelegateStateChanged += new CWGenericBase.DelegateStateChanged(OnStateChange);
                Tracer.TraceOut();
            }
            catch (Exception e)
            {
                Tracer.Exception(TRACE_MODULE.TM_BOMODULE, e);
            }
        }

        /// <summary>
        /// Handler for Statechanges.
        /// </summary>
        /// <param name="oldState"></param>
        /// <param name="newState"></param>
        private void OnStateChange(FDT_STATE oldState, FDT_STATE newState)
        {
            try
            {
                Tracer.TraceIn();

                // Only the connected and running states are handled; every other state leaves the
                // switch without effect.
                switch (newState)
                {
                    case FDT_STATE.STATE_CONNECTED:
                        {
                            // Drops the cached frame interface so FdtCommunication reads the field
                            // again for this connection.
                            m_FdtCommunication = null;
                            // Multi-protocol devices choose their protocol on every connect.
                            // Single-protocol devices are set up once on STATE_RUNNING instead.
                            if (m_SupportProtocolIdList.Count > 1)
                            {
                                string protocolid = "";
                                if (FdtCommunication != null)
                                {
                                    protocolid = FactoryGetSupportedProtocolId(FdtCommunication);
                                }
                                // Example: with ids {"A","B"} and unreadable protocol XML from the
                                // frame, "A" becomes the protocol.
                                if (string.IsNullOrEmpty(protocolid))
                                {
                                    protocolid = m_SupportProtocolIdList[0];
                                }
                                // Helpers are rebuilt only when the protocol differs from the
                                // previous one. m_CurrentProtocolId starts as "", so the first
                                // connect builds them unless the resolved id is itself empty.
                                // Reconnecting with the same protocol keeps the existing validator
                                // and converter.
                                if (protocolid != m_CurrentProtocolId)
                                {
                                    m_CurrentProtocolId = protocolid;
                                    if (m_ConnectValidator != null)
                                    {
                                        // The old validator is detached and disposed before the
                                        // out argument overwrites the field, so at most one
                                        // validator is subscribed at a time.
                                        m_ConnectValidator.ValidateFinished -= ConnectValidator_ValidateFinished;
                                        m_ConnectValidator.Dispose();
                                        m_ConnectValidator = null;
                                    }
                                    CWBaseXMLConverter xmlconverter = null;
                                    // The field is passed directly as the out argument, so it
                                    // holds whatever the derived class returns, possibly null.
                                    GetCommunicationHelpers(protocolid, out xmlconverter, out m_ConnectValidator);
                                    // The converter is handed to the base even when the derived
                                    // class returned null.
                                    SetXMLConverter = xmlconverter;
                                    if (m_ConnectValidator != null)
                                    {
                                        m_ConnectValidator.ValidateFinished += ConnectValidator_ValidateFinished;
                                    }
                                }
                            }
                            break;
                        }
                    case FDT_STATE.STATE_RUNNING:
                        {
                            m_FdtCommunication = null;
                            //only first time
                            if (!m_RunningStateReached)
                            {
                                m_RunningStateReached = true;
                                // With zero or one protocol id, m_CurrentProtocolId stays "", so
                                // the transaction builders test commands with IsCmdSupported("").
                                if (m_SupportProtocolIdList.Count <= 1)
                                {
                                    CWBaseXMLConverter xmlconverter = null;
                                    // Uses the overload without a protocol id. Multi-protocol
                                    // devices do nothing here because their connected state
                                    // already built the helpers.
                                    GetCommunicationHelpers(out xmlconverter, out m_ConnectValidator);
                                    SetXMLConverter = xmlconverter;
                                    if (m_ConnectValidator != null)
                                    {
                                        m_ConnectValidator.ValidateFinished += ConnectValidator_ValidateFinished;
                                    }
                                }
                            }
                            break;
                        }
                }
                Tracer.TraceOut();
            }
            catch (Exception e)
            {
                Tracer.Exception(TRACE_MODULE.TM_BOMODULE, e);
            }
        } 

        /// <summary>
        /// Method from CWBaseDevicecomm
        /// Handle remote procedure call for IDtmOnlineParameter interface.
        /// Uploads all registers in deviceManager
        /// </summary>
        /// <param name="invokeId"></param>
        /// <param name="parameterPath"></param>
        /// <returns></returns>
        protected override bool HandleIDtmOnlineParameter_UploadRequest(string invokeId, string parameterPath)
        {
            bool ret = false;
            try
            {
                Tracer.TraceIn();
                // The invoke id is stored before the base call, so UploadRequestId already holds
                // it while the base handles the request. It is cleared again if the base returns
                // false, and ResetUploadRequestId can clear it from elsewhere in the assembly.
                m_UploadRequestId = invokeId;
                ret = base.HandleIDtmOnlineParameter_UploadRequest(invokeId, parameterPath);

                if (!ret)
                {
                    m_UploadRequestId = "";
                    // A false return from the base is reported as a read error, with "NO
                    // CONNECTION" passed to GetLabel.
                    string msg = ToolFunctions.GetLabel(DTMModule.Resource, Consts.CLANG_SCOPE, Consts.CMSG_READERROR, Consts.CMSG_READERROR, "NO CONNECTION", true);
                    DTMModule.Events.OnErrorMessage(msg);
                }
                Tracer.TraceOut();
            }
            catch (Exception e)
            {
                Tracer.Exception(TRACE_MODULE.TM_BOMODULE, e);
            }
            return ret;
        }


        /// <summary>
        /// Clears the pending upload id and reports a read error with "START FAILED". Unlike the
        /// request handler, it doesn't call the base.
        /// </summary>
        protected override void HandleIDtmOnlineParameter_UploadRequestFailed(string invokeId, string parameterPath)
        {
            try
            {
                Tracer.TraceIn();
                m_UploadRequestId = "";
                string msg = ToolFunctions.GetLabel(DTMModule.Resource, Consts.CLANG_SCOPE, Consts.CMSG_READERROR, Consts.CMSG_READERROR, "START FAILED", true);
                DTMModule.Events.OnErrorMessage(msg);
                Tracer.TraceOut();
            }
            catch (Exception e)
            {
                Tracer.Exception(TRACE_MODULE.TM_BOMODULE, e);
            }
        }

        /// <summary>
        /// Method from CWBaseDevicecomm
        /// Handle remote procedure call for IDtmOnlineParameter interface.
        /// Downloads all registers from deviceManager 
        /// </summary>
        /// <param name="invokeId"></param>
        /// <param name="parameterPath"></param>
        /// <returns></returns>
        protected override bool HandleIDtmOnlineParameter_DownloadRequest(string invokeId, string parameterPath)
        {
            bool ret = false;
            try
            {
                Tracer.TraceIn();
                // Stored first, so a PrepareDownload refusal still passes through
                // DownloadRequestFailed, which clears it again.
                m_DownloadRequestId = invokeId;

                BaseBo bo = (BaseBo)BOModule;
                // The business object must accept the download before the base is asked. If
                // PrepareDownload returns false, the request ends as "START FAILED". A BOModule
                // that isn't a BaseBo makes the cast throw, which is traced and returns false.
                ret = bo.PrepareDownload();
                if (ret == true)
                {
                    ret = base.HandleIDtmOnlineParameter_DownloadRequest(invokeId, parameterPath);
                    if (!ret)
                    {
                        m_DownloadRequestId = "";
                        string msg = ToolFunctions.GetLabel(DTMModule.Resource, Consts.CLANG_SCOPE, Consts.CMSG_WRITEERROR, Consts.CMSG_WRITEERROR, "NO CONNECTION", true);
                        DTMModule.Events.OnErrorMessage(msg);
                    }
                }
                else
                {
                    // ret stays false on this path, so the caller also sees the request as
                    // refused.
                    HandleIDtmOnlineParameter_DownloadRequestFailed(invokeId, parameterPath);
                }
                Tracer.TraceOut();
            }
            catch (Exception e)
            {
                Tracer.Exception(TRACE_MODULE.TM_BOMODULE, e);
            }
            return ret;
        }

        /// <summary>
        /// Counterpart of the upload failure handler: it clears the pending download id and reports
        /// a write error with "START FAILED".
        /// </summary>
        protected override void HandleIDtmOnlineParameter_DownloadRequestFailed(string invokeId, string parameterPath)
        {
            try
            {
                Tracer.TraceIn();
                m_DownloadRequestId = "";
                string msg = ToolFunctions.GetLabel(DTMModule.Resource, Consts.CLANG_SCOPE, Consts.CMSG_WRITEERROR, Consts.CMSG_WRITEERROR, "START FAILED", true);
                DTMModule.Events.OnErrorMessage(msg);
                Tracer.TraceOut();
            }
            catch (Exception e)
            {
                Tracer.Exception(TRACE_MODULE.TM_BOMODULE, e);
            }
        }
        #endregion         
        #region ValidConnect

        /// <summary>
        /// Creates the xml converter and the connect validator.
        /// </summary>
        /// <param name="xmlconverter">Created xml converter.</param>
        /// <param name="connectvalidator">Created connect validator.</param>
        protected abstract void GetCommunicationHelpers(out CWBaseXMLConverter xmlconverter, out ConnectValidator connectvalidator);

        /// <summary>
        /// Creates the xml converter and the connect validator for the given protocol.
        /// </summary>
        /// <param name="protocolid">Active protocol id.</param>
        /// <param name="xmlconverter">Created xml converter.</param>
        /// <param name="connectvalidator">Created connect validator.</param>
        protected virtual void GetCommunicationHelpers(string protocolid, out CWBaseXMLConverter xmlconverter, 
            out ConnectValidator connectvalidator)
        {
            // The default ignores the protocol id and falls back to the single-protocol overload;
            // derived classes can override it to return protocol-specific helpers.
            GetCommunicationHelpers(out xmlconverter, out connectvalidator);
        }

        /// <summary>
        /// Hook called after every validation result, success or not. On success it runs after the
        /// connect-command read block has been requested.
        /// </summary>
        protected virtual void OnConnectValidateFinished(bool success) 
        {
        }
        /// <summary>
        /// Constructs the upload transaction block.
        /// </summary>
        /// <returns>transaction block.</returns>
        public TransactionQueue GetUploadTransactions()
        {
            // Commands are queued in three passes: priority, then the upload list, then the
            // connect list. Each key Hashkey_Hashkey2 is queued at most once, and the earliest
            // pass wins. Commands for which IsCmdSupported(m_CurrentProtocolId) is false are
            // skipped. Example: a command in both the priority and upload lists is queued once, as
            // a priority read, with its type not changed to UPLOAD.
            TransactionQueue queue = new TransactionQueue();
            string deviceName = this.CommunicationReference;
            // bo is used without a null check, so BOModule must be a BaseBo or the list access
            // throws.
            SELBERO.DTM.BusinessObject.BaseBo bo = BOModule as SELBERO.DTM.BusinessObject.BaseBo;
            System.Collections.ArrayList commCmds = bo.UploadCmdList;
            System.Collections.ArrayList connectCmds = bo.ConnectCmdList;
            List<BaseCmd> priorityCmds = bo.PriorityCmdList;

            List<string> AddedCmdLst =
                new List<string>();

            //First do "PriorityCmds"
            foreach (BaseCmd Cmd in priorityCmds)
            {
                if (Cmd.IsCmdSupported(m_CurrentProtocolId) && !AddedCmdLst.Contains(Cmd.Hashkey + "_" + Cmd.Hashkey2))
                {
                    queue.Enqueue(Cmd.GetReadTransaction(deviceName));
                    AddedCmdLst.Add(Cmd.Hashkey + "_" + Cmd.Hashkey2);
                }
            }

            for (int intCounter = 0; intCounter < commCmds.Count; intCounter++)
            {
                BaseCmd cmd = (BaseCmd)commCmds[intCounter];
                if (cmd.IsCmdSupported(m_CurrentProtocolId) && !AddedCmdLst.Contains(cmd.Hashkey + "_" + cmd.Hashkey2))
                {
                    BaseTransactionInfo description = cmd.GetReadTransaction(deviceName);
                    // Only reads from the upload list are marked UPLOAD; priority and connect
                    // reads keep the type GetReadTransaction gave them.
                    description.Type = TRANSACTION_TYPE.UPLOAD;
                    queue.Enqueue(description);
                    AddedCmdLst.Add(cmd.Hashkey + "_" + cmd.Hashkey2);
                }
            }
            for (int intCounter = 0; intCounter < connectCmds.Count; intCounter++)
            {
                BaseCmd cmd = (BaseCmd)connectCmds[intCounter];
                if (cmd.IsCmdSupported(m_CurrentProtocolId) && !AddedCmdLst.Contains(cmd.Hashkey + "_" + cmd.Hashkey2))
                {
                    queue.Enqueue(cmd.GetReadTransaction(deviceName));
                    AddedCmdLst.Add(cmd.Hashkey + "_" + cmd.Hashkey2);
                }
            }
            return queue;
        }

        /// <summary>
        /// Constructs the download transaction block.
        /// </summary>
        /// <returns>transaction block.</returns>
        public TransactionQueue GetDownloadTransactions()
        {
            // Built like the upload queue, with these differences. Priority commands still produce
            // read transactions. Download-list commands produce write transactions when both
            // DownloadSupported and IsCmdSupported are true, and those writes are neither checked
            // against nor added to the key list. So a command in both the download and connect
            // lists gets a write followed by a read, while one already queued as a priority read
            // is skipped in the connect pass.
            TransactionQueue queue = new TransactionQueue();
            string deviceName = this.CommunicationReference;
            SELBERO.DTM.BusinessObject.BaseBo bo = BOModule as SELBERO.DTM.BusinessObject.BaseBo;

            System.Collections.ArrayList commCmds = bo.DownloadCmdList;
            System.Collections.ArrayList connectCmds = bo.ConnectCmdList;
            List<BaseCmd> priorityCmds = bo.PriorityCmdList;

            List<string> AddedCmdLst = new List<string>();
            //First do "PriorityCmds"
            foreach (BaseCmd Cmd in priorityCmds)
            {
                if (Cmd.IsCmdSupported(m_CurrentProtocolId) && !AddedCmdLst.Contains(Cmd.Hashkey + "_" + Cmd.Hashkey2))
                {
                    queue.Enqueue(Cmd.GetReadTransaction(deviceName));
                    AddedCmdLst.Add(Cmd.Hashkey + "_" + Cmd.Hashkey2);
                }
            }
            for (int intCounter = 0; intCounter < commCmds.Count; intCounter++)
            {
                BaseCmd cmd = (BaseCmd)commCmds[intCounter];
                if (cmd.DownloadSupported && cmd.IsCmdSupported(m_CurrentProtocolId))
                {
                    BaseTransactionInfo description = cmd.GetWriteTransaction(deviceName);
                    description.Type = TRANSACTION_TYPE.DOWNLOAD;
                    queue.Enqueue(description);
                }
            }
            for (int intCounter = 0; intCounter < connectCmds.Count; intCounter++)
            {
                BaseCmd cmd = (BaseCmd)connectCmds[intCounter];

                if (cmd.IsCmdSupported(m_CurrentProtocolId) && 
                    !AddedCmdLst.Contains(cmd.Hashkey + "_" + cmd.Hashkey2))
                {
                    queue.Enqueue(cmd.GetReadTransaction(deviceName));
                    AddedCmdLst.Add(cmd.Hashkey + "_" + cmd.Hashkey2);
                }
            }

            return queue;
        }
        /// <summary>
        /// Executes upload transaction.
        /// </summary>
        public bool PerformUpload()
        {
            bool ret = false;
            // Nothing is sent when the communication reference is empty; otherwise the result of
            // TransactionRequest is returned. Each block gets a fresh GUID as its id and the label
            // "Upload".
            if (CommunicationReference != "")
            {
                TransactionQueue queue = GetUploadTransactions();
                BaseBo bo = BOModule as BaseBo;

                if (queue != null)
                {
                    ret = TransactionRequest(new TransactionBlock(queue, bo, TRANSACTION_TYPE.UPLOAD, TRANSACTION_PRIORITY.NORMAL, TBLOCK_ATTRIBUTES.NONE, Guid.NewGuid().ToString(), "Upload"));
                }
            }
            return ret;
        }
        /// <summary>
        /// Executes the download transaction
        /// </summary>
        public bool PerformDownload()
        {
            bool ret = false;
            if (CommunicationReference != "")
            {
                TransactionQueue queue = GetDownloadTransactions();
                BaseBo bo = BOModule as BaseBo;

                // PrepareDownload runs after the queue has been built. If it returns false,
                // nothing is requested and false is returned.
                if (bo.PrepareDownload() && queue != null)
                {
                    ret = TransactionRequest(new TransactionBlock(queue, bo, TRANSACTION_TYPE.DOWNLOAD, TRANSACTION_PRIORITY.NORMAL, TBLOCK_ATTRIBUTES.NONE, Guid.NewGuid().ToString(), "Download"));
                }
            }
            return ret;
        }
        /// <summary>
        /// Clears the stored upload invoke id, as the failure paths in this class do.
        /// </summary>
        internal void ResetUploadRequestId()
        {
            m_UploadRequestId = "";
        }
        internal void ResetDownloadRequestId()
        {
            m_DownloadRequestId = "";
        }
        private void ConnectValidator_ValidateFinished(object source, bool success)
        {
            // On success, all connect commands are read in one VALIDATION block. Unlike the queue
            // builders, this neither filters by IsCmdSupported nor removes duplicate keys.
            if (success)
            {
                BaseBo bo = BOModule as BaseBo;
                TransactionQueue q = new TransactionQueue();
                foreach (BaseCmd cmd in bo.ConnectCmdList)
                {
                    q.Enqueue(cmd.GetReadTransaction(CommunicationReference));
                }
                // The block id is Guid.Empty's string form, so every validation block requested
                // here carries the same id, readable through InitalUploadBlockGuid.
                m_InitalUploadBlockGuid = System.Guid.Empty.ToString();
                // The return value of TransactionRequest is not used.
                TransactionRequest(new TransactionBlock(q, bo, CWBaseDefinitions.TRANSACTION_TYPE.VALIDATION,
                    CWBaseDefinitions.TRANSACTION_PRIORITY.NORMAL, CWBaseDefinitions.TBLOCK_ATTRIBUTES.NONE,
                    m_InitalUploadBlockGuid, ""));
            }
            OnConnectValidateFinished(success);
        }
        #endregion
    }
}
