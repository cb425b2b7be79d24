namespace SELBERO.DTM.BusinessObject
{
    /// <summary>
    /// Is defining the id's of the extension variables.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum enumExtensionVariable
    {
        /// <summary>User topology address</summary>
        UserAddress,
        /// <summary>User master slave address</summary>
        MasterSlaveAddress,
        /// <summary>User slave address</summary>
        SlaveAddress,
        /// <summary>Fdt tag name</summary>
        FdtTagName
    }
}
