// Stand-in for an FDT frame application (not rebuilt): the container that loads a device DTM, records
// what the DTM tells it (error messages, parameter changes, window requests, data access answers) and
// opens and closes the DTM's GUIs.
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using CWGenericBase;
using Jigfdt.Fdt100;

namespace StandIns
{
    public class FrameContainer : IFdtContainer, IFdtActiveX, IFdtActiveX2, IDtmSingleDeviceDataAccessEvents
    {
        private readonly List<string> m_ErrorMessages = new List<string>();
        private readonly List<string> m_FunctionCalls = new List<string>();
        private readonly Dictionary<string, string> m_Responses = new Dictionary<string, string>();
        private CWDeviceDTM m_Dtm;

        public int ParameterChanges { get; private set; }

        public string[] ErrorMessages
        {
            get { lock (m_ErrorMessages) return m_ErrorMessages.ToArray(); }
        }

        /// <summary>The function calls of the windows and dialogs the DTM asked for.</summary>
        public string[] FunctionCalls
        {
            get { lock (m_FunctionCalls) return m_FunctionCalls.ToArray(); }
        }

        /// <summary>Loads the DTM: hands it this container under the given system tag.</summary>
        public void Load(CWDeviceDTM dtm, string systemTag)
        {
            m_Dtm = dtm;
            dtm.Environment2(systemTag, this, "");
        }

        public string OpenGui(int functionId)
        {
            return m_Dtm.ActiveX.Open(functionId);
        }

        public bool CloseGui(string instanceId)
        {
            return m_Dtm.ActiveX.Close(instanceId);
        }

        /// <summary>Waits for the data access answer to the invoke id; null when none came in time.</summary>
        public string WaitForResponse(string invokeId, int timeoutMs)
        {
            lock (m_Responses)
            {
                string response;
                while (!m_Responses.TryGetValue(invokeId, out response))
                {
                    if (!Monitor.Wait(m_Responses, timeoutMs)) return null;
                }
                return response;
            }
        }

        public void OnErrorMessage(string systemTag, string message)
        {
            lock (m_ErrorMessages) m_ErrorMessages.Add(message);
        }

        public void OnParameterChanged(string systemTag, bool modified)
        {
            if (modified) ParameterChanges++;
        }

        /// <summary>Opens a window for the function; it stays open until CloseGui.</summary>
        public bool OpenActiveXControlRequest(string systemTag, string functionCall)
        {
            OpenGui(Record(functionCall));
            return true;
        }

        /// <summary>Opens a modal dialog for the function; it is closed when the call returns.</summary>
        public bool OpenDialogActiveXControlRequest(string systemTag, string functionCall)
        {
            return CloseGui(OpenGui(Record(functionCall)));
        }

        private int Record(string functionCall)
        {
            lock (m_FunctionCalls) m_FunctionCalls.Add(functionCall);
            XmlNode id = new XmlSeeker(functionCall).SelectSingleNode("//x:FDT/x:FDTFunctionCall/@func:functionId");
            return int.Parse(id.Value);
        }

        public void OnItemListResponse(string invokeId, string response)
        {
            Respond(invokeId, response);
        }

        public void OnReadResponse(string invokeId, string response)
        {
            Respond(invokeId, response);
        }

        public void OnWriteResponse(string invokeId, string response)
        {
            Respond(invokeId, response);
        }

        private void Respond(string invokeId, string response)
        {
            lock (m_Responses)
            {
                m_Responses[invokeId] = response;
                Monitor.PulseAll(m_Responses);
            }
        }
    }
}
