// Stand-in for a field device behind the frame's communication channel (not rebuilt): answers the connect
// request, or refuses it with a communication error, and executes transactions on a plain memory of the
// device's values: "READ:a,b" is answered "a=1|b=2", "WRITE:a=1|b=2" stores the values and is answered "OK".
// An unknown value, another request or a wrong communication reference gets no answer.
using System;
using System.Collections.Generic;
using Jigfdt.Fdt100;

namespace StandIns
{
    public class DeviceChannel : IFdtCommunication
    {
        private const string CHEAD = "<FDT xmlns='x-schema:FDTCommunicationSchema.xml' xmlns:fdt='x-schema:FDTDataTypesSchema.xml'>";
        private readonly Dictionary<string, string> m_Memory = new Dictionary<string, string>();
        private readonly string[] m_Protocols;
        private string m_Reference;

        public DeviceChannel(params string[] protocols)
        {
            m_Protocols = protocols;
        }

        /// <summary>When set, connect requests are refused with this communication error.</summary>
        public string ConnectError { get; set; }

        public string this[string address]
        {
            get { lock (m_Memory) return m_Memory[address]; }
            set { lock (m_Memory) m_Memory[address] = value; }
        }

        public string GetSupportedProtocols()
        {
            string categories = "";
            foreach (string protocol in m_Protocols)
            {
                categories += "<fdt:BusCategory busCategory='" + protocol + "'/>";
            }
            return CHEAD + "<fdt:BusCategories>" + categories + "</fdt:BusCategories></FDT>";
        }

        public string ConnectRequest(string systemTag, string busAddress)
        {
            if (ConnectError != null)
            {
                return CHEAD + "<fdt:CommunicationError communicationError='" + ConnectError + "'/></FDT>";
            }
            m_Reference = Guid.NewGuid().ToString();
            return CHEAD + "<ConnectResponse fdt:communicationReference='" + m_Reference + "'/></FDT>";
        }

        public string TransactionRequest(string communicationReference, string request)
        {
            lock (m_Memory)
            {
                if (communicationReference != m_Reference) return null;
                if (request.StartsWith("READ:"))
                {
                    List<string> values = new List<string>();
                    foreach (string address in request.Substring(5).Split(','))
                    {
                        if (!m_Memory.ContainsKey(address)) return null;
                        values.Add(address + "=" + m_Memory[address]);
                    }
                    return string.Join("|", values);
                }
                if (request.StartsWith("WRITE:"))
                {
                    foreach (string pair in request.Substring(6).Split('|'))
                    {
                        string[] parts = pair.Split(new[] { '=' }, 2);
                        m_Memory[parts[0]] = parts[1];
                    }
                    return "OK";
                }
                return null;
            }
        }

        public bool DisconnectRequest(string communicationReference)
        {
            lock (m_Memory)
            {
                if (communicationReference != m_Reference) return false;
                m_Reference = null;
                return true;
            }
        }
    }
}
