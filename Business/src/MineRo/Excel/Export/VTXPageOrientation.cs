using System;

namespace MineRo.Excel.Export
{
    /// <summary>
    /// The direction in which the page prints.
    /// </summary>
    [Serializable]
    public enum VTXPageOrientation
    {
        /// <summary>
        /// Landscape is value zero, so it is the default orientation.
        /// </summary>
        VTxlLandscape,

        VTxlPortrait
    }
}
