/*
 * NGAY_GIAO_DICH is non-nullable, so an unset date reads as DateTime.MinValue; DON_GIA holds whole
 * numbers only.
 */
namespace Business.CommonBusiness.QuanTri
{
    using System;

    public class LoVacxinBO
    {
        public decimal SOLONHAP_ID { get; set; }

        public string TEN_VAT_TU { get; set; }

        public string SO_LO { get; set; }

        public DateTime NGAY_GIAO_DICH { get; set; }

        public int DON_GIA { get; set; }
    }
}
