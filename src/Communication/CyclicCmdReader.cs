/*
 * Sends one command's read transaction over and over on a background thread while the device is
 * online, no download is running, and either a GUI is open or the abort-on-timeout flag is set.
 * DTM state changes and ActiveX open/close callbacks update the online flag and the GUI count, and
 * UpdateCyclicTimer then starts or aborts the thread to match. The thread sends a new request only
 * when none is outstanding, which m_CmdInvokeId tracks; OnCmdReadResponse clears it when the
 * matching response arrives. A countdown set by StartCountDownRead turns the reader off after that
 * many matching responses. The shared flags are read and written under m_LockObject.
 */
using System;
using System.Collections.Generic;

using System.Threading;

using CWGenericBase;
using CWBaseDefinitions;

using SELBERO.DTM.Cmds;
using SELBERO.DTM.BusinessObject;
using SELBERO.DTM.General;

namespace SELBERO.DTM.Communication
{
    /// <summary>
    /// V100
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public class CyclicCmdReader : BaseClass
    {
        #region Members

        /// <summary>
        /// used for thread synchronization
        /// </summary>
        private object m_LockObject = new object();




        /// <summary>
        /// Supplies the tracer, the comm module, the BO module and the state and ActiveX
        /// subscriptions; Dispose sets it to null.
        /// </summary>
        private CWBaseDTM m_Dtm;
        /// <summary>
        /// Invoke id of the read request still in flight, or empty when none is outstanding. It is
        /// cleared by a matching response, a failed or throwing request, going offline, the end of
        /// a download, or disabling.
        /// </summary>
        private string m_CmdInvokeId = "";

        /// <summary>
        /// The the time intervall in ms in which the cmd is persued
        /// </summary>
        private int m_TimerIntervall = 100;

        /// <summary>
        /// The current timeintervall between two calls to Transactrionrequest
        /// </summary>
        private int m_SleepTime = 10;


       


        /// <summary>
        /// The cmd to be executed
        /// </summary>
        private BaseCmd m_Cmd;


        /// <summary>
        /// Set by the ONLINE state and cleared by CONFIGURED or OFFLINE in OnStateChange.
        /// </summary>
        private bool m_Online;

        /// <summary>
        /// Number of opened guis
        /// </summary>
        private int m_GuiCount;

        /// <summary>
        /// True if the file is downloaded
        /// </summary>
        private bool m_DownloadActive;

        /// <summary>
        /// If True the Connection is aborted after a transactionreponse is recieved if no gui opened
        /// </summary>
        private bool m_AbortConnectionOnTimeout;

        /// <summary>
        /// When false the thread keeps running but skips sending; only UpdateCyclicTimer stops the
        /// thread.
        /// </summary>
        private bool m_Enabled = true;


        #region V107
        /// <summary>
        /// Matching responses left before the reader disables itself; 0 means no countdown is
        /// active.
        /// </summary>
        private int m_CountDown;
        private EventHandler m_EnabledChanged;
        #endregion

        #endregion

        #region Construction / Initialization

        /// <summary>
        /// Default Constructor. The CyclicCmdReader will execute the command in a specified interval while the device isConnected.
        /// The communication will be aborted if abortconnectionontimeout is set to true and no gui is opened.
        /// </summary>
        /// <param name="dtm">The hosting dtm</param>
        /// <param name="cmd">V100 The cmd executed in the specified interval</param>
        /// <param name="timerintervall">V100 time intervall in ms</param>
        /// <param name="abortconnectionontimeout">V100 true if the communication should be aborted if no gui opened</param>
        public CyclicCmdReader(CWBaseDTM dtm, BaseCmd cmd, int timerintervall, bool abortconnectionontimeout)
            : base(dtm.Tracer)
        {
            try
            {
                this.Tracer.TraceIn();
                m_Dtm = dtm;
                m_Cmd = cmd;
                // Lets the reader clear m_CmdInvokeId when the command reports the response to a
                // request it sent.
                m_Cmd.OnCmdReadResponse += new DelegateOnCmdReadResponse(this.OnCmdReadResponse);

                // Only the state event is subscribed here; the ActiveX subscription is added
                // later, when the device reaches IDENTIFIED.
                m_Dtm.Delegates.DelegateStateChanged += new DelegateStateChanged(this.OnStateChange);

                m_TimerIntervall = timerintervall;
                m_AbortConnectionOnTimeout = abortconnectionontimeout;
                this.Tracer.TraceOut();
            }
            catch (Exception ex)
            {
                // The exception is traced and not rethrown, so a failure here leaves an instance
                // with only some fields set.
                Tracer.Exception(CWGenericBase.TRACE_MODULE.TRACE_MODULE_BASEDTM, ex);
            }
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Resources are freed. Classes that override this method must call the base class method in thier own dispose method.
        /// </summary>
        /// <returns>true for success. Child classes must not dispose member that are referenced in the general base
        /// class implementation if the method returns true.</returns>
        /// <seealso cref="BaseClass.Dispose"/>
        protected override bool Dispose(bool disposing)
        {
            bool success = false;

            try
            {
                this.Tracer.TraceIn();
                if (disposing)
                {
                    lock (m_LockObject)
                    {
                        // ThreadExecutor catches ThreadAbortException and leaves its loop, so
                        // aborting here ends the thread.
                        if (m_CommThread != null)
                        {
                            m_CommThread.Abort();
                        }
                    }


                    if (m_Cmd != null)
                    {
                        m_Cmd.OnCmdReadResponse -= new DelegateOnCmdReadResponse(this.OnCmdReadResponse);
                    }

                    if (m_Dtm != null)
                    {
                        this.m_Dtm.Delegates.DelegateStateChanged -= new DelegateStateChanged(this.OnStateChange);
                        // Removes the OnActiveXChange handler that OnStateChange adds on
                        // IDENTIFIED.
                        this.m_Dtm.ActiveX.RemoveDelegate(OnActiveXChange);
                    }

                }
                m_CommThread = null;
                m_Dtm = null;
                m_Cmd = null;

                success = true;
                this.Tracer.TraceOut();
            }
            catch (Exception ex)
            {
                Tracer.Exception(CWGenericBase.TRACE_MODULE.TRACE_MODULE_BASEDTM, ex);
            }
            return success;
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// The first lock decides whether to start or stop, and the second acts on that decision.
        /// The thread should run only when online, with no download, and with a GUI open or the
        /// abort flag set.
        /// </summary>
        private void UpdateCyclicTimer()
        {
            bool tryStartTimer = false;
            bool tryStopTimer = false;

            lock (m_LockObject)
            {
                if (!m_Online)
                {
                    // Going offline also ends any download state, so the next ONLINE can start the
                    // thread without a separate Download(false).
                    m_DownloadActive = false;
                }


                if (m_CommThread != null)
                {
                    // Example: online, GuiCount 0 and abort flag false stops the thread; the same
                    // case with the abort flag true keeps it running.
                    if ((!m_Online) || ((m_GuiCount <= 0) && (!m_AbortConnectionOnTimeout)) || (m_DownloadActive))
                    {
                        tryStopTimer = true;
                        // Starting or stopping the thread cancels any pending countdown from
                        // StartCountDownRead.
                        this.m_CountDown = 0;
                    }

                }
                else
                {
                    if ((m_Online) && (!m_DownloadActive))
                    {
                        if ((m_GuiCount > 0) || (m_AbortConnectionOnTimeout))
                        {
                            tryStartTimer = true;
                            m_CountDown = 0;
                        }
                    }
                }
            }

            lock (m_LockObject)
            {
                if (tryStartTimer)
                {
                    // m_CommThread is checked again, because another caller may have started or
                    // stopped the thread between the two locks.
                    if (m_CommThread == null)
                    {
                        m_CommThread = new System.Threading.Thread(ThreadExecutor);
                        m_CommThread.Start();
                    }
                }

                if (tryStopTimer)
                {
                    if (m_CommThread != null)
                    {
                        m_CommThread.Abort();
                        m_CommThread = null;
                    }
                }
            }
        }

        /// <summary>
        /// The polling thread, or null when it is not running; only UpdateCyclicTimer starts it or
        /// sets it to null while running.
        /// </summary>
        Thread m_CommThread;

        /// <summary>
        /// V100
        /// </summary>
        private void ThreadExecutor()
        {
            try
            {

                // Stays null until the first accepted request, so the first pass tries to send
                // right away.
                PerformanceTime perft = null;
                while (true)
                {
                    try
                    {
                        bool tryCall = false;
                        BaseTransactionInfo info = null;
                        CWBaseComm Comm = null;


                        if (perft == null)
                        {
                            tryCall = true;
                        }
                        else
                        {
                            // Time is measured from the last accepted TransactionRequest. Example:
                            // with interval 100 and sleep 10, a pass becomes eligible after 90 ms,
                            // and the following 10 ms sleep brings the spacing to about 100 ms.
                            tryCall = (perft.TimeElapstMS >= (this.m_TimerIntervall - this.m_SleepTime));
                        }
                        if (tryCall)
                        {
                            tryCall = false;
                            lock (m_LockObject)
                            {
                                // Every gate is checked under the lock: enabled, not disposed,
                                // online, a GUI open or the abort flag set, no request
                                // outstanding, and a comm module present.
                                if ((m_Enabled) && (!this.IsDisposed))
                                {
                                    if (m_Online)
                                    {
                                        if ((m_GuiCount > 0) || (m_AbortConnectionOnTimeout))
                                        {
                                            if (String.IsNullOrEmpty(m_CmdInvokeId))
                                            {
                                                if ((m_Dtm != null) && (m_Dtm.CommModule != null))
                                                {
                                                    Comm = this.m_Dtm.CommModule;
                                                    // The transaction is built and its invoke id
                                                    // recorded before sending, so a quick response can
                                                    // already match m_CmdInvokeId.
                                                    info = m_Cmd.GetReadTransaction(Comm.CommunicationReference);
                                                    m_CmdInvokeId = info.InvokeID;
                                                    tryCall = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (tryCall)
                        {
                            BaseBo bo = m_Dtm.BOModule as SELBERO.DTM.BusinessObject.BaseBo;
                            if (bo != null)
                            {
                                // The request is sent outside the lock with the BaseBo passed
                                // along. A false return, or a BO module that is not a BaseBo,
                                // clears the invoke id so a later pass retries.
                                if (!Comm.TransactionRequest(info, bo))
                                {
                                    tryCall = false;
                                }

                            }
                            else
                            {
                                tryCall = false;
                            }


                            lock (m_LockObject)
                            {
                                if (!tryCall)
                                {
                                    m_CmdInvokeId = "";
                                }
                                else
                                {
                                    //start elaps timer for the first time after TransactionRquest of the CmdInfo has been input 
                                    //to first invokation by CW4BO. Timing between invokations is started after  the read response.
                                    if (perft == null)
                                    {
                                        // The timer is created lazily and restarted after every
                                        // accepted request; a failed request leaves the previous
                                        // start time in place.
                                        perft = new PerformanceTime();
                                    }
                                    perft.SetStart();
                                }

                            }
                        }


                    }
                    catch (ThreadAbortException)
                    {
                        //important!!
                        break;
                    }
                    catch (Exception)
                    {
                        // Any other error drops the in-flight id so the loop does not stall
                        // waiting for a response that will never come.
                        m_CmdInvokeId = "";
                    }


                    // The sleep sets the polling granularity and is also subtracted from the
                    // interval check above.
                    Thread.Sleep(m_SleepTime);

                }
            }
            catch (ThreadAbortException)
            {
                //ignore
            }
            catch (Exception)
            {
            }
        }

        #endregion
        #region Public / Internal Methods
        /// <summary>
        /// Is invoked after a write/read cmd response is recieved.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="success"></param>
        private void OnCmdReadResponse(object source, CWGenericBase.BaseTransactionInfo info, bool success)
        {
            lock (m_LockObject)
            {
                if (info != null)
                {
                    // Responses with any other invoke id are ignored and leave the outstanding
                    // request in place.
                    if (info.InvokeID == m_CmdInvokeId)
                    {

                        if (this.m_CountDown > 0)
                        {
                            m_CountDown--;
                            if (m_CountDown == 0)
                            {
                                m_CmdInvokeId = "";
                                // The Enabled setter takes the same lock again, which Monitor
                                // allows on the same thread. Because the id was just cleared, the
                                // setter does not wait.
                                this.Enabled = false;
                            }

                            
                        }
                        m_CmdInvokeId = "";
                    }
                }
            }
        }



        /// <summary>
        /// Handles the state changes globally(from Dtmbase).
        /// </summary>
        /// <param name="oldState"></param>
        /// <param name="newState"></param>
        private void OnStateChange(FDT_STATE oldState, FDT_STATE newState)
        {
            try
            {
                Tracer.TraceIn();

                switch (newState)
                {
                    case FDT_STATE.IDENTIFIED:
                        // The ActiveX handler is added only when IDENTIFIED follows DISCONNECTED,
                        // OPENED or CONFIGURED.
                        if ((oldState == FDT_STATE.DISCONNECTED) || (oldState == FDT_STATE.OPENED) || (oldState == FDT_STATE.CONFIGURED))
                        {
                            m_Dtm.ActiveX.AddDelegate(new DelegateActiveXChange(OnActiveXChange));
                        }
                        break;
                    case FDT_STATE.ONLINE:
                        lock (m_LockObject)
                        {
                            m_Online = true;
                        }
                        UpdateCyclicTimer();
                        break;
                    case FDT_STATE.CONFIGURED:
                    case FDT_STATE.OFFLINE:
                        lock (m_LockObject)
                        {
                            // An outstanding request is forgotten, so no stale invoke id blocks
                            // the next session.
                            m_CmdInvokeId = "";
                            m_Online = false;
                        }
                        UpdateCyclicTimer();
                        break;
                    default:
                        break;
                }
                Tracer.TraceOut();
            }
            catch (Exception ex)
            {
                Tracer.Exception(CWGenericBase.TRACE_MODULE.TRACE_MODULE_BASEDTM, ex);
            }
        }


        /// <summary>
        /// Counts the opened guis and updates the cyclic timer.
        ///     Is subscribed to the ActiveX pool when the device gets identified.
        /// </summary>
        public void OnActiveXChange(bool bOpened, int functionId, string instanceId, int nInstances)
        {
            try
            {
                Tracer.TraceIn();

                if (!bOpened)
                {
                    // The count is clamped at 0. UpdateCyclicTimer runs only on edges: when the
                    // count reaches 0 on a close or becomes 1 on an open. Example: opening two
                    // GUIs triggers one update, and closing both triggers one more.
                    m_GuiCount--;
                    if (m_GuiCount <= 0)
                    {
                        m_GuiCount = 0;
                        UpdateCyclicTimer();
                    }
                }
                else
                {
                    m_GuiCount++;
                    if (m_GuiCount == 1)
                    {
                        UpdateCyclicTimer();
                    }
                }

                Tracer.TraceOut();
            }
            catch (Exception ex)
            {
                Tracer.Exception(CWGenericBase.TRACE_MODULE.TRACE_MODULE_BASEDTM, ex);
            }
        }


        /// <summary>
        /// true stops the polling thread; false clears the outstanding id and restarts the thread
        /// if the other conditions still hold.
        /// </summary>
        internal void Download(bool downloadflag)
        {
            lock (m_LockObject)
            {
                m_DownloadActive = downloadflag;
                if (!m_DownloadActive)
                {
                    m_CmdInvokeId = "";
                }
            }

            UpdateCyclicTimer();

        }

        #endregion

        #region V107
        /// <summary>
        /// V107
        /// </summary>
        /// <param name="countdownstart"></param>
        public void StartCountDownRead(int countdownstart)
        {
            lock (m_LockObject)
            {
                // Does not start polling itself, and a later start or stop of the thread resets
                // the value to 0.
                m_CountDown = countdownstart;
            }
        }

        public int CountDown
        {
            get
            {
                return m_CountDown;
            }
        }


        public bool Enabled
        {
            get
            {
                return m_Enabled;
            }

            set
            {
                // Disabling with a request in flight waits, outside the lock, up to 1000 ms in 20
                // ms steps for the response, then clears the id anyway. EnabledChanged fires only
                // when the value actually changes.
                bool wait = false;

                bool HasChanged = false;

                lock (m_LockObject)
                {
                    if (m_Enabled != value)
                    {
                        HasChanged = true;
                        m_Enabled = value;
                        if (m_Enabled == false)
                        {
                            m_CountDown = 0;
                            wait = true;
                        }
                    }
                }
                if (HasChanged)
                {
                    if ((wait) && (!String.IsNullOrEmpty(m_CmdInvokeId)))
                    {
                        PerformanceTime perf = new PerformanceTime();
                        perf.SetStart();
                        while((perf.TimeElapstMS < 1000.0) && (!String.IsNullOrEmpty(m_CmdInvokeId)))
                        {
                            Thread.Sleep(20);
                        }
                        m_CmdInvokeId = "";
                    }

                    OnEnabledChanged(new System.EventArgs());
                }
            }
        }

        public event EventHandler EnabledChanged
        {
            add
            {
                // Explicit accessors combine handlers into m_EnabledChanged, which
                // OnEnabledChanged invokes.
                this.m_EnabledChanged = (EventHandler)Delegate.Combine(m_EnabledChanged, value);
            }
            remove
            {
                this.m_EnabledChanged = (EventHandler)Delegate.Remove(m_EnabledChanged, value);
            }
        }
        protected void OnEnabledChanged(System.EventArgs e)
        {
            if (m_EnabledChanged!= null)
            {
                // When a countdown disables the reader, handlers run inside OnCmdReadResponse
                // while m_LockObject is still held.
                m_EnabledChanged(this, e);
            }
        }

        #endregion

    }
}
