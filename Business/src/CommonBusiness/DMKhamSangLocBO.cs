/*
 * Mutable record with a long key, optional long and short values, a name string and a bool
 * selection flag, with no logic of its own.
 */
using System;

namespace Business.CommonBusiness
{
    public class DMKhamSangLocBO
    {
        /// <summary>
        /// The empty constructor leaves every property at its default: 0 for numbers, null for
        /// nullables and strings, and false for IS_SELECT.
        /// </summary>
        public DMKhamSangLocBO()
        {
        }

        public Nullable<short> CAPDOHIENTHI { get; set; }

        public long DM_KHAMSANGLOC_ID { get; set; }

        public Nullable<long> ID_CHA { get; set; }

        public short ISACTIVE { get; set; }

        /// <summary>
        /// ISDELETE is nullable while ISACTIVE is not, so an unset ISACTIVE reads 0 but an unset
        /// ISDELETE reads null.
        /// </summary>
        public Nullable<short> ISDELETE { get; set; }

        public string TEN { get; set; }
        public bool IS_SELECT { get; set; }
    }
}
