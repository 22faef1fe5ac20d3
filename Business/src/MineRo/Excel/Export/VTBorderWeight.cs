/*
 * Four border thickness levels, numbered implicitly from HairLine = 0 to Thick = 3.
 */
using System;

namespace MineRo.Excel.Export
{
    [Serializable]
    public enum VTBorderWeight
    {
        HairLine,
        Thin,
        Medium,
        Thick
    }
}
