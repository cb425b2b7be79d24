/*
 * Runs the base class's conversion of a connect response and, when it fails and
 * OnConnectRequestFailed has a handler, raises that event with a reason read from the response
 * XML.
 */
using System;
using System.Xml;
using CWGenericBase;
namespace SELBERO.DTM.Communication
{
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public abstract class BaseXMLConverter : CWGenericBase.CWBaseXMLConverter
    {
        public delegate void DelegateOnConnectRequestFailed(string reason);

        public event DelegateOnConnectRequestFailed OnConnectRequestFailed;

        public override bool ConvertIFdtCommunicationEvent_OnConnectResponse(string response, ref string CommRef)
        {
            bool success = false;

            success = base.ConvertIFdtCommunicationEvent_OnConnectResponse(response, ref CommRef);
            // The reason lookup only happens on failure and with a subscriber attached; the base
            // result is returned unchanged either way.
            if (!success && (this.OnConnectRequestFailed != null))
            {
                string reason = "Unknown error";
                try
                {
                    XmlSeeker seeker = new XmlSeeker(response);


                    // Without this attribute the reason stays "Unknown error", and if parsing the
                    // response throws, the exception message is passed instead.
                    XmlNode attrNode = seeker.SelectSingleNode("//x:FDT/fdt:CommunicationError/@communicationError");
                    if (attrNode != null)
                    {
                        reason = attrNode.Value;
                    }
                }
                catch (Exception ex)
                {
                    reason = ex.Message;
                }
                this.OnConnectRequestFailed(reason);
            }
            return success;
        }

    }
}
