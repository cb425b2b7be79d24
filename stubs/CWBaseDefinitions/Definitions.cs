// Replaces the enumerations of the outside DTM framework (namespace CWBaseDefinitions), which can't
// be had: the names that SELBERO.DTM uses. Where src names one type several ways, the names share a value.
namespace CWBaseDefinitions
{
    /// <summary>Data sets of a business object: ONLINE is the online set when there is one, every other the write set.</summary>
    public enum DATASET { WRITE, ONLINE, PARAMETER, DSGLOBAL, SERVICES, VIRTUALVARIABLES, Process_Data }

    public enum DATATYPES
    {
        FLOAT, DATA_TYPE_FLOAT = FLOAT, DATATYPE_REAL = FLOAT,
        BYTE, DATA_TYPE_BYTE = BYTE,
        INTEGER32, DATA_TYPE_INT = INTEGER32,
        UNSIGNED32, DATA_TYPE_UNSIGNED = UNSIGNED32,
        STRING, DATA_TYPE_STRING = STRING,
        BOOLEAN,
        DATA_TYPE_LONG
    }

    public enum MSGBOXBTNGROUP { OK, YesNo, BTN_YESNO = YesNo }

    public enum MSGBOXBTN { OK, Yes, BTN_YES = Yes, No, BTN_NO = No }

    public enum MSGBOXTYPE { Information, MSGTYPE_QUESTION, Error }

    public enum HANDLING { UNSWITCHED, HANDLING_READ_WRITE, HANDLING_READONLY, HANDLING_NO_CHANGE }

    public enum PERSISTENT { PERSISENT_NO, PERSISTENT_YES }

    public enum OBJECT_STATUS { OBJECT_UNCHANGED, OBJECT_WRITTEN, OBJECT_DATA_TO_BE_WRITTEN }

    public enum COMMDLLERROR { OK, ERROR }

    public enum TRANSACTION_TYPE { UPLOAD, DOWNLOAD, VALIDATION, TRANS_READ_PRIMARYLINK, TRANS_WRITE_PRIMARYLINK }

    public enum TRANSACTION_PRIORITY { NORMAL }

    public enum TBLOCK_ATTRIBUTES { NONE }

    public enum TBLOCK_STATE
    {
        TBLOCK_COMPLETED_SUCCESSFULLY, TBLOCK_COMPLETED_WITH_ERROR, TBLOCK_DEVICE_ACCESS_ERROR,
        TBLOCK_SUSPENDED, TBLOCK_RESUMED, TBLOCK_COMPLETED_WITH_USER_CANCEL
    }

    /// <summary>What the frame's XML holds when variables are imported.</summary>
    public enum EXPORT { TOPOLOGY, ALL }

    /// <summary>
    /// States fired through PacDelegates.DelegateStateChanged. Communication track: FDT_COMMUNICATION_*.
    /// DTM track: OPENED, CONFIGURED, IDENTIFIED, ONLINE, OFFLINE, DISCONNECTED; STATE_RUNNING,
    /// STATE_CONNECTED and FDT_DOWNLOAD_PARAMETER are announced on it without replacing the current state.
    /// </summary>
    public enum FDT_STATE
    {
        NONE, FDT_COMMUNICATION_RELEASED, FDT_COMMUNICATION_SET,
        OPENED, CONFIGURED, STATE_RUNNING, STATE_CONNECTED, IDENTIFIED, ONLINE, OFFLINE, DISCONNECTED,
        FDT_DOWNLOAD_PARAMETER
    }
}
