/*
 * Horizontal cell alignment options, numbered implicitly from GENERAL = 0 to DISTRIBUTED = 7.
 */
namespace MineRo.Excel.Style
{
    public enum VTHorizontalAlignment
    {
        GENERAL,
        LEFT,
        CENTER,
        RIGHT,
        FILL,
        JUSTIFY,
        CENTER_SELECTION,
        DISTRIBUTED,
    }
}
