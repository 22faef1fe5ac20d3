using System;

namespace MineRo.Excel.Export
{
    /// <summary>
    /// A separate VTBorderStyle exists in MineRo.Excel.Style; namespaces keep them apart.
    /// </summary>
    [Serializable]
    public enum VTBorderStyle
    {
        Dashed,
        Dotted,
        Double,
        Hidden,
        Solid
    }
}
