namespace SELBERO.DTM.BusinessObject
{
    /// <summary>
    /// Defines the transfer direction.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum enumReadOnlyHandling
    {        
        /// <summary>
        /// Always transfer value from device to dtm.
        /// </summary>
        ReadOnly,
        /// <summary>
        /// Always transfer value from dtm to device and from device to dtm.
        /// </summary>
        ReadWrite,
        /// <summary>
        /// In off line mode transfer value from dtm to device.
        /// </summary>
        ReadOnlyOffline,
        /// <summary>
        /// In on line mode transfer value from device to dtm.
        /// </summary>
        ReadOnlyOnline
    }
}
