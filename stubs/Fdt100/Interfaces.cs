// Replaces the FDT 1.2 interfaces (Jigfdt.Fdt100), which can't be had: what the frame implements and
// what the framework and the DTM call on it. The frame and the device stand-ins in StandIns/ implement them.
namespace Jigfdt.Fdt100
{
    /// <summary>The frame's container: what the framework tells the frame.</summary>
    public interface IFdtContainer
    {
        void OnErrorMessage(string systemTag, string message);
        void OnParameterChanged(string systemTag, bool modified);
    }

    public interface IFdtActiveX
    {
        bool OpenActiveXControlRequest(string systemTag, string functionCall);
    }

    public interface IFdtActiveX2
    {
        bool OpenDialogActiveXControlRequest(string systemTag, string functionCall);
    }

    /// <summary>The communication channel that the frame hands to the DTM.</summary>
    public interface IFdtCommunication
    {
        string GetSupportedProtocols();
        /// <summary>Gives the FDT connect response: a communication reference or a communication error.</summary>
        string ConnectRequest(string systemTag, string busAddress);
        /// <summary>Gives the device's response, null when the device gives none.</summary>
        string TransactionRequest(string communicationReference, string request);
        bool DisconnectRequest(string communicationReference);
    }

    public interface IDtmSingleDeviceDataAccessEvents
    {
        void OnItemListResponse(string invokeId, string response);
        void OnReadResponse(string invokeId, string response);
        void OnWriteResponse(string invokeId, string response);
    }
}
