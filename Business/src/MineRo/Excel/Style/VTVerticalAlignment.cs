/*
 * Vertical cell alignment options, numbered implicitly from TOP = 0 to DISTRIBUTED = 4.
 */
namespace MineRo.Excel.Style
{
    public enum VTVerticalAlignment
    {
        TOP,
        CENTER,
        BOTTOM,
        JUSTIFY,
        DISTRIBUTED
    }
}
