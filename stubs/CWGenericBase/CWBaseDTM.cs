// Replaces the DTM base of the outside DTM framework (CWGenericBase), which can't be had: the DTM's
// modules and their linking, its parameter, state delegates, GUI (ActiveX) pool, error events, message box,
// and the entry points that an FDT frame calls on a device DTM.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using CodeWrights.JobManager;
using CWBaseDefinitions;
using Jigfdt.Fdt100;

namespace CWGenericBase
{
    public class PacParameter
    {
        public string Vendor { get; set; }
        public string Version { get; set; }
        public DateTime Date { get; set; }
        public string Description { get; set; }
        public string Tag { get; set; }
        public string UserDefinedBus { get; set; }
        public string Address { get; private set; }
        public string MasterSlaveAddress { get; private set; }
        public string MasterSlaveInfo { get; private set; }

        public void SetAddress(string address)
        {
            Address = address;
        }

        public void SetPBInfo(string address, string info)
        {
            MasterSlaveAddress = address;
            MasterSlaveInfo = info;
        }
    }

    public class PacDelegates
    {
        public event DelegateStateChanged DelegateStateChanged;

        internal void Fire(FDT_STATE oldState, FDT_STATE newState)
        {
            DelegateStateChanged handlers = DelegateStateChanged;
            if (handlers != null) handlers(oldState, newState);
        }
    }

    /// <summary>The pool of the DTM's open GUIs; its delegates hear of each GUI opened or closed.</summary>
    public class PacActiveX
    {
        private readonly List<DelegateActiveXChange> m_Delegates = new List<DelegateActiveXChange>();
        private readonly Dictionary<string, int> m_Open = new Dictionary<string, int>();

        public void AddDelegate(DelegateActiveXChange change)
        {
            lock (m_Delegates) if (!m_Delegates.Contains(change)) m_Delegates.Add(change);
        }

        public void RemoveDelegate(DelegateActiveXChange change)
        {
            lock (m_Delegates) m_Delegates.Remove(change);
        }

        internal string Open(int functionId)
        {
            string instanceId = Guid.NewGuid().ToString();
            lock (m_Delegates) m_Open.Add(instanceId, functionId);
            Notify(true, functionId, instanceId);
            return instanceId;
        }

        internal bool Close(string instanceId)
        {
            int functionId;
            lock (m_Delegates)
            {
                if (!m_Open.TryGetValue(instanceId, out functionId)) return false;
                m_Open.Remove(instanceId);
            }
            Notify(false, functionId, instanceId);
            return true;
        }

        private void Notify(bool opened, int functionId, string instanceId)
        {
            DelegateActiveXChange[] delegates;
            int instances;
            lock (m_Delegates)
            {
                delegates = m_Delegates.ToArray();
                instances = m_Open.Count;
            }
            foreach (DelegateActiveXChange change in delegates) change(opened, functionId, instanceId, instances);
        }
    }

    public class PacEvents
    {
        private readonly CWBaseDTM m_Dtm;

        internal PacEvents(CWBaseDTM dtm)
        {
            m_Dtm = dtm;
        }

        /// <summary>Hands the message to the frame's container.</summary>
        public void OnErrorMessage(string message)
        {
            if (m_Dtm.Container != null) m_Dtm.Container.OnErrorMessage(m_Dtm.SystemTag, message);
            else m_Dtm.Tracer.Exception(TRACE_MODULE.TRACE_MODULE_BASEDTM, new Exception(message));
        }
    }

    public class PacDialog
    {
        /// <summary>Shows a WinForms message box and gives the button pressed.</summary>
        public MSGBOXBTN FdtMessageBox(string message, MSGBOXTYPE type, MSGBOXBTNGROUP group, MSGBOXBTN defaultButton)
        {
            MessageBoxButtons buttons = group == MSGBOXBTNGROUP.YesNo ? MessageBoxButtons.YesNo : MessageBoxButtons.OK;
            MessageBoxIcon icon = type == MSGBOXTYPE.Error ? MessageBoxIcon.Error
                : (type == MSGBOXTYPE.MSGTYPE_QUESTION ? MessageBoxIcon.Question : MessageBoxIcon.Information);
            MessageBoxDefaultButton focus = (group == MSGBOXBTNGROUP.YesNo && defaultButton == MSGBOXBTN.No)
                ? MessageBoxDefaultButton.Button2 : MessageBoxDefaultButton.Button1;
            switch (MessageBox.Show(message, "DTM", buttons, icon, focus))
            {
                case DialogResult.Yes: return MSGBOXBTN.Yes;
                case DialogResult.No: return MSGBOXBTN.No;
                default: return MSGBOXBTN.OK;
            }
        }
    }

    public abstract class CWBaseDTM
    {
        private readonly object m_StateLock = new object();
        private FDT_STATE m_CommunicationState = FDT_STATE.FDT_COMMUNICATION_RELEASED;
        private FDT_STATE m_DtmState = FDT_STATE.NONE;

        protected CWBaseDTM()
        {
            Tracer = new CWTracer(GetType().Name);
            Parameter = new PacParameter();
            Delegates = new PacDelegates();
            ActiveX = new PacActiveX();
            Events = new PacEvents(this);
            Dialog = new PacDialog();
            DtmDeviceName = "";
            SystemTag = "";
        }

        public CWTracer Tracer { get; private set; }
        public CWCustomBusinessObject BOModule { get; private set; }
        public CWBaseComm CommModule { get; private set; }
        public PacResource Resource { get; private set; }
        public PacParameter Parameter { get; private set; }
        public PacDelegates Delegates { get; private set; }
        public PacActiveX ActiveX { get; private set; }
        public PacEvents Events { get; private set; }
        public PacDialog Dialog { get; private set; }
        public string DtmDeviceName { get; protected set; }
        public string SystemTag { get; protected set; }
        internal IFdtContainer Container { get; set; }

        /// <summary>The device DTM hands over its modules and label file; they are linked and initialized.</summary>
        protected void InitializeModules(CWCustomBusinessObject bo, CWBaseComm comm, string labelfile)
        {
            Resource = new PacResource(labelfile);
            BOModule = bo;
            CommModule = comm;
            bo.DTMModule = this;
            bo.CommModule = comm;
            comm.DTMModule = this;
            comm.BOModule = bo;
            bo.OnInitialized();
            comm.OnInitialized();
        }

        /// <summary>Tells the frame that the DTM's parameters changed.</summary>
        public void OnParameterChanged(bool modified)
        {
            if (Container != null) Container.OnParameterChanged(SystemTag, modified);
        }

        /// <summary>The language of a Windows LCID, "" when there is none.</summary>
        public virtual string GetLangStringFromLangId(int langId)
        {
            try
            {
                return new CultureInfo(langId).TwoLetterISOLanguageName;
            }
            catch (ArgumentException)
            {
                return "";
            }
        }

        /// <summary>Fires a state on its track: the communication's or the DTM's.</summary>
        internal void ChangeState(FDT_STATE newState)
        {
            FDT_STATE oldState;
            lock (m_StateLock)
            {
                if (newState == FDT_STATE.FDT_COMMUNICATION_SET || newState == FDT_STATE.FDT_COMMUNICATION_RELEASED)
                {
                    oldState = m_CommunicationState;
                    m_CommunicationState = newState;
                }
                else
                {
                    oldState = m_DtmState;
                    if (newState != FDT_STATE.STATE_RUNNING && newState != FDT_STATE.STATE_CONNECTED && newState != FDT_STATE.FDT_DOWNLOAD_PARAMETER)
                    {
                        m_DtmState = newState;
                    }
                }
            }
            Delegates.Fire(oldState, newState);
        }
    }

    /// <summary>A device DTM as the frame drives it.</summary>
    public abstract class CWDeviceDTM : CWBaseDTM
    {
        private readonly clsInvokeManager m_JobManager = new clsInvokeManager();

        public clsInvokeManager JobManager
        {
            get { return m_JobManager; }
        }

        public bool Environment2(string systemTag, IFdtContainer container, string frameInfo)
        {
            HandleIDtm2_Environment2(systemTag, container, frameInfo);
            return true;
        }

        /// <summary>Creates the data set of the named device.</summary>
        public bool InitNew(string deviceType)
        {
            DtmDeviceName = deviceType;
            BOModule.InitializeDataSet(deviceType);
            ChangeState(FDT_STATE.CONFIGURED);
            ChangeState(FDT_STATE.STATE_RUNNING);
            return true;
        }

        public bool SetCommunication(IFdtCommunication communication)
        {
            CommModule.FdtChannel = communication;
            ChangeState(FDT_STATE.FDT_COMMUNICATION_SET);
            return true;
        }

        public bool ReleaseCommunication()
        {
            ((CWBaseDeviceComm)CommModule).Disconnect();
            CommModule.FdtChannel = null;
            ChangeState(FDT_STATE.FDT_COMMUNICATION_RELEASED);
            return true;
        }

        public bool PrepareToRelease()
        {
            return HandleIDtm_PrepareToRelease();
        }

        protected virtual void HandleIDtm2_Environment2(string systemTag, IFdtContainer container, string frameinfo)
        {
            SystemTag = systemTag;
            Container = container;
            ChangeState(FDT_STATE.OPENED);
        }

        /// <summary>Releases the modules; the job manager takes no job after it.</summary>
        protected virtual bool HandleIDtm_PrepareToRelease()
        {
            m_JobManager.Close();
            CommModule.OnRelease();
            BOModule.OnRelease();
            return true;
        }
    }
}
