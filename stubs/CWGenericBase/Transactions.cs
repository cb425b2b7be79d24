// Replaces the transaction types and small helpers of the outside DTM framework (CWGenericBase), which
// can't be had. A transaction carries a request that the device commands build and the device's response.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using CWBaseDefinitions;

namespace CWGenericBase
{
    public delegate void DelegateStateChanged(FDT_STATE oldState, FDT_STATE newState);

    public delegate void DelegateActiveXChange(bool bOpened, int functionId, string instanceId, int nInstances);

    public interface ITransactionCallback
    {
        void OnTransactionBlockStateChange(TransactionBlock TBlock, TBLOCK_STATE blockState);
        void OnTransactionResponse(BaseTransactionInfo TInfo);
    }

    public class BaseTransactionInfo
    {
        public BaseTransactionInfo(TRANSACTION_TYPE type, string request)
        {
            InvokeID = Guid.NewGuid().ToString();
            Type = type;
            Request = request;
        }

        public string InvokeID { get; set; }
        public TRANSACTION_TYPE Type { get; set; }
        public COMMDLLERROR CommError { get; set; }
        /// <summary>What is sent to the device.</summary>
        public string Request { get; set; }
        /// <summary>The device's answer, null when there was none.</summary>
        public string Response { get; set; }
    }

    public class TransactionQueue : Queue<BaseTransactionInfo>
    {
    }

    public class TransactionBlock
    {
        public TransactionBlock(TransactionQueue queue, ITransactionCallback callback, TRANSACTION_TYPE type,
            TRANSACTION_PRIORITY priority, TBLOCK_ATTRIBUTES attributes, string guid, string name)
        {
            Queue = queue;
            Callback = callback;
            Type = type;
            Guid = guid;
        }

        public TransactionQueue Queue { get; private set; }
        public ITransactionCallback Callback { get; private set; }
        public TRANSACTION_TYPE Type { get; private set; }
        public string Guid { get; private set; }
    }

    public class PerformanceTime
    {
        private readonly Stopwatch m_Watch = new Stopwatch();

        public void SetStart()
        {
            m_Watch.Restart();
        }

        public double TimeElapstMS
        {
            get { return m_Watch.Elapsed.TotalMilliseconds; }
        }
    }

    public static class BaseFunctions
    {
        public static string XmlEscapeString(string text)
        {
            return System.Security.SecurityElement.Escape(text ?? "");
        }
    }
}
