namespace SELBERO.DTM.SingleDataAccess.Data
{
    /// <summary>
    /// Defines the item error types.
    /// </summary>
    public enum enumFDTItemErrorDescription
    {
        /// <summary>
        /// Type_dtmSpecific is declared first, so it is 0, the default value.
        /// </summary>
        Type_dtmSpecific,
        Type_noLock,
        Type_notLongerValid,
        Type_outOfResources,
        Type_invalidValue
    }
}
