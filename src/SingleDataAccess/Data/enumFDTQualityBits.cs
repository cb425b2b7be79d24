/*
 * Lists the quality states as a plain enum, numbered by position from 0.
 */
namespace SELBERO.DTM.SingleDataAccess.Data
{
    /// <summary>
    /// Defines all existing quality states.
    /// </summary>
    public enum enumFDTQualityBits
    {
        Type_bad,
        Type_badConfigurationError,
        Type_badNotConnected,
        Type_badDeviceFailure,
        Type_badSensorFailure,
        Type_badLastKnownValue,
        Type_badCommFailure,
        Type_badOutOfService,
        Type_badWaitingForInitialData,
        /// <summary>
        /// The bad states take 0 to 8, the uncertain states start here at 9, and the good states
        /// take 14 and 15.
        /// </summary>
        Type_uncertain,
        Type_uncertainLastUsableValue,
        Type_uncertainSensorNotAccurate,
        Type_uncertainEUExceeded,
        Type_uncertainSubNormal,
        Type_good,
        Type_goodLocalOverride
    }
}
