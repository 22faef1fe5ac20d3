/*
 * Lists border targets: four single edges, both diagonals, and groups such as All, Around and the
 * inside lines.
 */
using System;

namespace MineRo.Excel.Export
{
    [Serializable]
    public enum VTBorderIndex
    {
        All,
        Around,
        DiagonalDown,
        DiagonalUp,
        EdgeBottom,
        EdgeLeft,
        EdgeRight,
        EdgeTop,
        InsideAll,
        InsideHorizontal,
        InsideVertical
    }
}
