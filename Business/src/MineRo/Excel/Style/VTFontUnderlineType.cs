/*
 * Font underline kinds with fixed numeric values; the accounting variants jump to 0x21 and 0x22
 * after DOUBLE = 2.
 */
namespace MineRo.Excel.Style
{
    public enum VTFontUnderlineType
    {
        NONE = 0,
        SINGLE = 1,
        DOUBLE = 2,

        SINGLE_ACCOUNTING = 0x21,
        DOUBLE_ACCOUNTING = 0x22
    }
}
