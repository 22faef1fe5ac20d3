/*
 * Three worksheet visibility states, numbered implicitly 0 to 2 from VTXSheetVisible to
 * VTXSheetVeryHidden.
 */
using System;

namespace MineRo.Excel
{ 
    [Serializable]
    public enum VTSheetVisibility
    {
        VTXSheetVisible,
        VTXSheetHidden,
        VTXSheetVeryHidden,
    }
}
