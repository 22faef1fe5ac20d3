/*
 * Maps a TCMR.DATA_AUDIT row recording one column change. It stores the table, column and display
 * name, the ROW_ID, when and by whom, and the old and new values as strings.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    [Table("DATA_AUDIT", Schema = "TCMR")]

    public class DATA_AUDIT
    {
        [Key]
        public decimal ID { get; set; }
        public string CHANGED_TABLE { get; set; }
        public string CHANGED_COLUMN { get; set; }
        public decimal ROW_ID { get; set; }
        /// <summary>
        /// CHANGED_DATE is non-nullable, so an unset new object carries DateTime.MinValue.
        /// </summary>
        public System.DateTime CHANGED_DATE { get; set; }
        public string CHANGED_BY { get; set; }
        public string OLD_VALUE { get; set; }
        public string NEW_VALUE { get; set; }
        public string CHANGED_COLUMN_DISPLAY_NAME { get; set; }
    }
}
