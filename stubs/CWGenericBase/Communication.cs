// Replaces the communication modules of the outside DTM framework (CWGenericBase), which can't be had:
// the frame's channel, connect through the XML converter, validation, and transactions run in order on a
// worker thread against the channel, answered to their callbacks.
using System;
using System.Globalization;
using System.Xml;
using CodeWrights.JobManager;
using CWBaseDefinitions;
using Jigfdt.Fdt100;

namespace CWGenericBase
{
    /// <summary>Reads the channel's FDT connect response.</summary>
    public class CWBaseXMLConverter
    {
        /// <summary>True with the communication reference; false when the response holds a CommunicationError.</summary>
        public virtual bool ConvertIFdtCommunicationEvent_OnConnectResponse(string response, ref string CommRef)
        {
            XmlSeeker seeker = new XmlSeeker(response);
            XmlNode reference = seeker.SelectSingleNode("//x:FDT/x:ConnectResponse/@fdt:communicationReference");
            if (seeker.SelectSingleNode("//x:FDT/fdt:CommunicationError") != null || reference == null)
            {
                return false;
            }
            CommRef = reference.Value;
            return true;
        }
    }

    public class CWBaseCommFDTCommEvents
    {
        private IFdtCommunication _FdtCommunication;

        internal IFdtCommunication FdtChannel
        {
            get { return _FdtCommunication; }
            set { _FdtCommunication = value; }
        }
    }

    public class CWBaseComm : CWBaseCommFDTCommEvents
    {
        private readonly clsInvokeManager m_Worker = new clsInvokeManager();

        public CWBaseComm()
        {
            Tracer = new CWTracer(GetType().Name);
            CommunicationReference = "";
        }

        public CWTracer Tracer { get; private set; }
        public CWBaseDTM DTMModule { get; internal set; }
        public CWCustomBusinessObject BOModule { get; internal set; }
        /// <summary>The reference of the connection, "" while not connected.</summary>
        public string CommunicationReference { get; protected set; }
        public object BusAddress { get; set; }

        /// <summary>Runs one transaction; false when not connected.</summary>
        public bool TransactionRequest(BaseTransactionInfo info, ITransactionCallback callback)
        {
            return Queue(delegate
            {
                Execute(info);
                callback.OnTransactionResponse(info);
            });
        }

        /// <summary>Runs the block's transactions in order, then tells its end; false when not connected.</summary>
        public bool TransactionRequest(TransactionBlock block)
        {
            return block.Queue != null && Queue(delegate
            {
                bool success = true;
                foreach (BaseTransactionInfo info in block.Queue)
                {
                    success &= Execute(info);
                    block.Callback.OnTransactionResponse(info);
                }
                block.Callback.OnTransactionBlockStateChange(block,
                    success ? TBLOCK_STATE.TBLOCK_COMPLETED_SUCCESSFULLY : TBLOCK_STATE.TBLOCK_COMPLETED_WITH_ERROR);
                OnTransactionBlockEnded(block, success);
            });
        }

        internal virtual void OnTransactionBlockEnded(TransactionBlock block, bool success)
        {
        }

        private bool Execute(BaseTransactionInfo info)
        {
            IFdtCommunication channel = FdtChannel;
            info.Response = channel == null ? null : channel.TransactionRequest(CommunicationReference, info.Request);
            info.CommError = info.Response == null ? COMMDLLERROR.ERROR : COMMDLLERROR.OK;
            return info.CommError == COMMDLLERROR.OK;
        }

        /// <summary>Queues the work for the worker thread; false when not connected or released.</summary>
        private bool Queue(Action work)
        {
            return CommunicationReference != "" && m_Worker.QueueJob(new clsAsyncJob(0, "Transaction", delegate
            {
                try
                {
                    work();
                }
                catch (Exception ex)
                {
                    Tracer.Exception(TRACE_MODULE.TM_BOMODULE, ex);
                }
                return true;
            }));
        }

        protected internal virtual void OnInitialized()
        {
            Tracer.TraceIn();
        }

        /// <summary>Called when the DTM is released: the worker takes no more work.</summary>
        protected internal virtual void OnRelease()
        {
            m_Worker.Close();
        }
    }

    public class CWBaseDeviceComm : CWBaseComm
    {
        private CWBaseXMLConverter m_XmlConverter;

        public CWBaseDeviceComm(bool multipleConnections)
        {
            MultipleConnections = multipleConnections;
        }

        public bool MultipleConnections { get; private set; }

        protected CWBaseXMLConverter SetXMLConverter
        {
            set { m_XmlConverter = value; }
        }

        /// <summary>Connects through the frame's channel, then validates the device; false when it can't connect.</summary>
        public bool Connect()
        {
            IFdtCommunication channel = FdtChannel;
            if (channel == null || CommunicationReference != "") return false;
            string response = channel.ConnectRequest(DTMModule.SystemTag, Convert.ToString(BusAddress, CultureInfo.InvariantCulture));
            string commRef = "";
            if (!(m_XmlConverter ?? new CWBaseXMLConverter()).ConvertIFdtCommunicationEvent_OnConnectResponse(response, ref commRef))
            {
                return false;
            }
            CommunicationReference = commRef;
            DTMModule.ChangeState(FDT_STATE.STATE_CONNECTED);
            TransactionQueue validation = null;
            ITransactionCallback callback = null;
            if (GetValidationTransactions(ref validation, ref callback))
            {
                TransactionRequest(new TransactionBlock(validation, callback, TRANSACTION_TYPE.VALIDATION,
                    TRANSACTION_PRIORITY.NORMAL, TBLOCK_ATTRIBUTES.NONE, Guid.NewGuid().ToString(), "Validation"));
            }
            else
            {
                GoOnline();
            }
            return true;
        }

        public bool Disconnect()
        {
            if (CommunicationReference == "") return false;
            FdtChannel.DisconnectRequest(CommunicationReference);
            CommunicationReference = "";
            DTMModule.ChangeState(FDT_STATE.OFFLINE);
            DTMModule.ChangeState(FDT_STATE.DISCONNECTED);
            return true;
        }

        /// <summary>The frame's IDtmOnlineParameter.UploadRequest.</summary>
        public bool UploadRequest(string invokeId, string parameterPath)
        {
            return HandleIDtmOnlineParameter_UploadRequest(invokeId, parameterPath);
        }

        /// <summary>The frame's IDtmOnlineParameter.DownloadRequest.</summary>
        public bool DownloadRequest(string invokeId, string parameterPath)
        {
            DTMModule.ChangeState(FDT_STATE.FDT_DOWNLOAD_PARAMETER);
            return HandleIDtmOnlineParameter_DownloadRequest(invokeId, parameterPath);
        }

        /// <summary>The initial upload (the VALIDATION block with the empty guid) ended: the device is online.</summary>
        internal override void OnTransactionBlockEnded(TransactionBlock block, bool success)
        {
            if (success && block.Type == TRANSACTION_TYPE.VALIDATION && block.Guid == Guid.Empty.ToString())
            {
                GoOnline();
            }
        }

        private void GoOnline()
        {
            DTMModule.ChangeState(FDT_STATE.IDENTIFIED);
            DTMModule.ChangeState(FDT_STATE.ONLINE);
        }

        protected virtual bool GetValidationTransactions(ref TransactionQueue TValidation, ref ITransactionCallback TCallback)
        {
            return false;
        }

        protected virtual void GetUploadTransactions(ref TransactionQueue TUpload, ref ITransactionCallback TCallback)
        {
        }

        protected virtual void GetDownloadTransactions(ref TransactionQueue TDownload, ref ITransactionCallback TCallback)
        {
        }

        protected virtual bool HandleIDtmOnlineParameter_UploadRequest(string invokeId, string parameterPath)
        {
            return RequestBlock(invokeId, parameterPath, true);
        }

        protected virtual void HandleIDtmOnlineParameter_UploadRequestFailed(string invokeId, string parameterPath)
        {
            Tracer.TraceIn();
        }

        protected virtual bool HandleIDtmOnlineParameter_DownloadRequest(string invokeId, string parameterPath)
        {
            return RequestBlock(invokeId, parameterPath, false);
        }

        protected virtual void HandleIDtmOnlineParameter_DownloadRequestFailed(string invokeId, string parameterPath)
        {
            Tracer.TraceIn();
        }

        /// <summary>Runs the upload (TRANS_WRITE_PRIMARYLINK) or download (TRANS_READ_PRIMARYLINK) block;
        /// false when not connected, the *Failed hook when the block can't be started.</summary>
        private bool RequestBlock(string invokeId, string parameterPath, bool upload)
        {
            if (CommunicationReference == "") return false;
            TransactionQueue queue = null;
            ITransactionCallback callback = null;
            if (upload) GetUploadTransactions(ref queue, ref callback);
            else GetDownloadTransactions(ref queue, ref callback);
            TRANSACTION_TYPE type = upload ? TRANSACTION_TYPE.TRANS_WRITE_PRIMARYLINK : TRANSACTION_TYPE.TRANS_READ_PRIMARYLINK;
            if (!TransactionRequest(new TransactionBlock(queue, callback, type, TRANSACTION_PRIORITY.NORMAL,
                TBLOCK_ATTRIBUTES.NONE, invokeId, upload ? "Upload" : "Download")))
            {
                if (upload) HandleIDtmOnlineParameter_UploadRequestFailed(invokeId, parameterPath);
                else HandleIDtmOnlineParameter_DownloadRequestFailed(invokeId, parameterPath);
            }
            return true;
        }
    }
}
