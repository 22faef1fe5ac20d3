/*
 * Holds one record keyed by the string MA_DOI_TUONG_MAX, so each distinct string is one row;
 * XA_ID, NAM and NGAY_CAP_NHAT cannot be null.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public class MA_DOI_TUONG
    {
        [Key]
        public string MA_DOI_TUONG_MAX { get; set; }
        public int XA_ID { get; set; }
        public short NAM { get; set; }
        public DateTime NGAY_CAP_NHAT { get; set; }
        public short IS_ACTIVE { get; set; }
    }
}
