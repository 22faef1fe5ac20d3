/*
 * Holds one record keyed by LICH_SU_PHAN_UNG_SAU_TIEM_ID, with every other property either
 * nullable or a string.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public class LICH_SU_PHAN_UNG_SAU_TIEM
    {
        [Key]
        public decimal LICH_SU_PHAN_UNG_SAU_TIEM_ID { get; set; }
        public Nullable<short> PHAN_UNG_ID { get; set; }
        public Nullable<decimal> THEO_DOI_SAU_TIEM_ID { get; set; }
        public string GHI_CHU { get; set; }
        public Nullable<decimal> IS_ACTIVE { get; set; }
        public Nullable<System.DateTime> NGAY_PHAN_UNG { get; set; }
        public string PHAN_UNG_KHAC { get; set; }
        /// <summary>
        /// Both this and NGAY_PHAN_UNG are nullable, and the class does not check that this one
        /// comes later.
        /// </summary>
        public Nullable<System.DateTime> NGAY_KET_THUC { get; set; }
        //1- theo dõi sau tiêm, 2- hội đồng đánh giá
        public Nullable<decimal> TYPE { get; set; }
    }

}
