/*
 * Collects a workbook's sheets and a string-keyed value bag, both created empty so callers can add
 * to them at once.
 */
using System;
using System.Collections.Generic;

namespace MineRo.Excel.Export
{
    public class WorkBookData
    {
        public List<SheetData> ListSheet { get; set; }
        public Dictionary<String, Object> Data { get; set; }

        public WorkBookData()
        {
            ListSheet = new List<SheetData>();
            Data = new Dictionary<string, object>();
        }

        /// <summary>
        /// Returns the first sheet whose name is an exact, case-sensitive match, or null if none
        /// matches.
        /// </summary>
        public SheetData GetSheet(String name)
        {
            foreach (var m in ListSheet)
            {
                if (m.Name == name) return m;
            }
            return null;
        }
    }
}
