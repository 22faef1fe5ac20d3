/*
 * Pairs the name of whoever made a change with a list of per-column entries, each giving a display
 * name and the old and new values as strings.
 */
using System;
using System.Collections.Generic;

namespace Business.CommonBusiness
{
    public class DataAuditBO
    {
        public String ChangeBy { get; set; }
        /// <summary>
        /// ListDetail starts null, so assign a list before adding entries.
        /// </summary>
        public List<DataAuditDetail> ListDetail { get; set; }
    }

    public class DataAuditDetail
    {
        public String ColumnDisplayName { get; set; }
        public String OldValue { get; set; }
        public String NewValue { get; set; }
    }
}
