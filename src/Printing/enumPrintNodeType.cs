namespace SELBERO.DTM.Printing
{
    /// <summary>
    /// Defines the print node types of the print tree.
    /// </summary>
    public enum enumPrintNodeType
    {
        /// <summary>Root node</summary>
        RootMenu,
        /// <summary>Menu with sub variables</summary>
        Menu,
        /// <summary>Variable node</summary>
        Variable
    }
}
