namespace SELBERO.DTM.BusinessObject
{    
    /// <summary>
    /// Export file type
    /// </summary>
    public enum enumExportType
    {
        /// <summary>
        /// Use the extension to get the right export format
        /// </summary>
        UseExtension,
        /// <summary>
        /// Export in csv format 
        /// </summary>
        Csv,
        /// <summary>
        /// Export in txt format
        /// </summary>
        Txt,
        /// <summary>
        /// Export in xml format
        /// </summary>
        Xml
    }
}
