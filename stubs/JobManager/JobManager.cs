// Replaces the job manager of the outside DTM framework (CodeWrights.JobManager), which can't be had:
// queued jobs run in order on the manager's worker thread; once closed, it takes no job.
using System.Collections.Generic;
using System.Threading;

namespace CodeWrights.JobManager
{
    public delegate bool delAsyncJobExecute(clsAsyncJob Job, bool bSynchronous);

    public class clsAsyncJob
    {
        public clsAsyncJob(int nPriority, string strName, delAsyncJobExecute execute)
        {
            Execute = execute;
        }

        public delAsyncJobExecute Execute { get; private set; }
    }

    public class clsInvokeManager
    {
        private readonly Queue<clsAsyncJob> m_Jobs = new Queue<clsAsyncJob>();
        private bool m_Closed;
        private Thread m_Worker;

        /// <summary>Queues the job for the worker thread; false once the manager is closed.</summary>
        public bool QueueJob(clsAsyncJob job)
        {
            lock (m_Jobs)
            {
                if (m_Closed) return false;
                m_Jobs.Enqueue(job);
                if (m_Worker == null)
                {
                    m_Worker = new Thread(Work) { IsBackground = true, Name = "JobManager" };
                    m_Worker.Start();
                }
                Monitor.PulseAll(m_Jobs);
            }
            return true;
        }

        /// <summary>Takes no job after this; the queued jobs still run.</summary>
        public void Close()
        {
            lock (m_Jobs)
            {
                m_Closed = true;
                Monitor.PulseAll(m_Jobs);
            }
        }

        private void Work()
        {
            while (true)
            {
                clsAsyncJob job;
                lock (m_Jobs)
                {
                    while (m_Jobs.Count == 0)
                    {
                        if (m_Closed) return;
                        Monitor.Wait(m_Jobs);
                    }
                    job = m_Jobs.Dequeue();
                }
                job.Execute(job, false);
            }
        }
    }
}
