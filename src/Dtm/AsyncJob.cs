using CodeWrights.JobManager;

namespace SELBERO.DTM.Dtm
{
    /// <summary>
    /// A queued job that carries the data of the request it answers.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class AsyncJob : clsAsyncJob
    {
        /// <summary>
        /// The job manager hands the job back to its delegate, which reads the request data from
        /// JobData.
        /// </summary>
        public AsyncJob(int priority, string name, delAsyncJobExecute execute, object jobdata)
            : base(priority, name, execute)
        {
            JobData = jobdata;
        }

        public object JobData { get; private set; }
    }
}
