using System;

namespace MineRo.Excel.Export
{
    /// <summary>
    /// The paper size of the printed page.
    /// </summary>
    [Serializable]
    public enum VTXPageSize
    {
        /// <summary>
        /// VTxlNone is the zero default, meaning no paper size chosen.
        /// </summary>
        VTxlNone,
        VTxlPaperLetter,
        VTxlPaperA3,
        VTxlPaperA4,
        VTxlPaperA5,
        VTxlPaperExecutive,
    }
}
