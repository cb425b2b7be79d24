using Jigfdt.Fdt100;

namespace SELBERO.DTM.Dtm
{
    /// <summary>
    /// Defines the dtm access functions. The use of the images will lead to the FDTObject interface.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IBaseDtmAccess
    {
        /// <summary>
        /// Only a getter is declared, so callers cannot replace the container through this
        /// interface.
        /// </summary>
        IFdtContainer FDTContainer { get; }
    }
}
