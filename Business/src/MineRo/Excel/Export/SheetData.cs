namespace MineRo.Excel.Export
{
    /// <summary>
    /// One sheet of a WorkBookData, found by its name.
    /// </summary>
    public class SheetData
    {
        public string Name { get; set; }
    }
}
