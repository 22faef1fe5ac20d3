/*
 * Line styles for cell borders, numbered implicitly from NONE = 0 to SLANTED_DASH_DOT = 13, so
 * reordering members changes their numeric values.
 */
namespace MineRo.Excel.Style
{
    public enum VTBorderStyle
    {
        NONE,
        THIN,
        MEDIUM,
        DASHED,
        HAIR,
        THICK,
        DOUBLE,
        DOTTED,
        MEDIUM_DASHED,
        DASH_DOT,
        MEDIUM_DASH_DOT,
        DASH_DOT_DOT,
        MEDIUM_DASH_DOT_DOT,
        SLANTED_DASH_DOT
    }
}
