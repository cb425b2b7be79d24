namespace SELBERO.DTM.SingleDataAccess.Data
{
    /// <summary>
    /// Defines the group type. Device specific is not supported by the FDT interface at all.
    /// </summary>
    public enum enumFDTItemType
    {
        /// <summary>
        /// Type_standard is 0, so an unassigned field of this type reads as standard.
        /// </summary>
        Type_standard,
        Type_specific
    }
}
