/*
 * Holds one pre-vaccination screening record for a subject, linked to a vaccination plan through
 * KE_HOACH_TIEM_ID. It stores the examiner, screening date, numbered answer columns, vital signs,
 * allergy and illness notes, specialist referral and the resulting eligibility flag and conclusion
 * on one wide row. Every column except the key is nullable, so any subset of the form may be
 * filled.
 */
using System;
using System.Data.SqlClient;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public partial class KHAM_SANG_LOC
    {
        [Key]
        public decimal KHAM_SANG_LOC_ID { get; set; }
        /// <summary>
        /// The examiner, subject and plan ids are nullable, so a screening row can be saved before
        /// it is attached to a person or plan.
        /// </summary>
        public Nullable<decimal> CAN_BO_KHAM_SANG_LOC_ID { get; set; }
        public Nullable<decimal> DOI_TUONG_ID { get; set; }
        public Nullable<short> CAU_HOI_1 { get; set; }
        public Nullable<short> CAU_HOI_2 { get; set; }
        public Nullable<short> CAU_HOI_3 { get; set; }
        public Nullable<short> CAU_HOI_4 { get; set; }
        public Nullable<short> CAU_HOI_5 { get; set; }
        public Nullable<short> CAU_HOI_6 { get; set; }
        public Nullable<short> CAU_HOI_7 { get; set; }
        public Nullable<short> CAU_HOI_8 { get; set; }
        public Nullable<decimal> KE_HOACH_TIEM_ID { get; set; }
        /// <summary>
        /// DU_DIEU_KIEN_TIEM is stored as its own short, not derived from the answers, so the
        /// answer columns and the eligibility result can disagree unless the saving code keeps them
        /// aligned.
        /// </summary>
        public Nullable<short> DU_DIEU_KIEN_TIEM { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        /// <summary>
        /// CAU_HOI_1_SS is a decimal while the other _SS answers are shorts.
        /// </summary>
        public Nullable<decimal> CAU_HOI_1_SS { get; set; }
        public Nullable<short> CAU_HOI_2_SS { get; set; }
        public Nullable<short> CAU_HOI_3_SS { get; set; }
        public Nullable<short> CAU_HOI_4_SS { get; set; }
        public Nullable<short> CAU_HOI_5_SS { get; set; }
        public Nullable<short> CAU_HOI_6_SS { get; set; }
        /// <summary>
        /// The answer sets CAU_HOI, CAU_HOI_COVID and CAU_HOI_COVID_V2 all sit on the same row, so
        /// readers use whichever set is filled.
        /// </summary>
        public Nullable<System.DateTime> NGAY_KHAM_SANG_LOC { get; set; }
        public Nullable<decimal> PHAN_LOAI { get; set; }

        public string CAU_HOI_9_GHI_CHU { get; set; }
        /// <summary>
        /// CAN_NANG, THAN_NHIET and TUOI_THAI are nullable decimals, so fractional values are kept
        /// and missing measurements stay null rather than zero.
        /// </summary>
        public Nullable<decimal> CAN_NANG { get; set; }
        /// <summary>
        /// The HBsAg test flag and its result are separate columns, so a result may be present or
        /// absent independently of the flag.
        /// </summary>
        public Nullable<decimal> DA_XET_NGHIEM_HBSAG { get; set; }
        public Nullable<decimal> KET_QUA_HBSAG { get; set; }
        /// <summary>
        /// The specialist-referral flag sits beside free-text specialty, reason and result, none of
        /// which this type requires.
        /// </summary>
        public Nullable<decimal> KSL_CHUYEN_KHOA { get; set; }
        public string CHUYEN_KHOA { get; set; }
        public string LY_DO { get; set; }
        public string KET_QUA_CHUYEN_KHOA { get; set; }
        public string KET_LUAN { get; set; }
        public Nullable<decimal> THAN_NHIET { get; set; }
        public Nullable<decimal> TUOI_THAI { get; set; }
        /// <summary>
        /// CAU_HOI_9 is stored as text with a separate note column, unlike questions 1 to 8, which
        /// are shorts.
        /// </summary>
        public string CAU_HOI_9 { get; set; }

        public Nullable<short> CAU_HOI_COVID_1 { get; set; }
        public Nullable<short> CAU_HOI_COVID_2 { get; set; }
        public Nullable<short> CAU_HOI_COVID_3 { get; set; }
        public Nullable<short> CAU_HOI_COVID_4 { get; set; }
        public Nullable<short> CAU_HOI_COVID_5 { get; set; }
        public Nullable<short> CAU_HOI_COVID_6 { get; set; }
        public Nullable<short> CAU_HOI_COVID_7 { get; set; }
        public string NGHE_NGHIEP { get; set; }
        public string DON_VI { get; set; }
        public Nullable<short> CAU_HOI_COVID_8 { get; set; }

        /// <summary>
        /// The second COVID answer set runs to fifteen questions, numbered 1 to 12 here and 13 to
        /// 15 further down, all nullable shorts.
        /// </summary>
        public Nullable<short> CAU_HOI_COVID_V2_1 { get; set; }
        public Nullable<short> CAU_HOI_COVID_V2_2 { get; set; }
        public Nullable<short> CAU_HOI_COVID_V2_3 { get; set; }
        public Nullable<short> CAU_HOI_COVID_V2_4 { get; set; }
        public Nullable<short> CAU_HOI_COVID_V2_5 { get; set; }
        public Nullable<short> CAU_HOI_COVID_V2_6 { get; set; }
        public Nullable<short> CAU_HOI_COVID_V2_7 { get; set; }
        public Nullable<short> CAU_HOI_COVID_V2_8 { get; set; }
        public Nullable<short> CAU_HOI_COVID_V2_9 { get; set; }
        public Nullable<short> CAU_HOI_COVID_V2_10 { get; set; }
        public Nullable<short> CAU_HOI_COVID_V2_11 { get; set; }
        public Nullable<short> CAU_HOI_COVID_V2_12 { get; set; }
        /// <summary>
        /// The vital signs are nullable; HUYET_AP is held as text.
        /// </summary>
        public Nullable<decimal> MACH { get; set; }
        public string HUYET_AP { get; set; }
        public Nullable<decimal> NHIP_THO { get; set; }
        public Nullable<decimal> SPO2 { get; set; }
        /// <summary>
        /// Allergy, referral destination and acute or chronic illness are plain text, with further
        /// detail held in DI_UNG_DI_NGUYEN and BENH_MAN_TINH_KHOI below.
        /// </summary>
        public string DI_UNG { get; set; }
        public string CHUYEN_DEN { get; set; }
        public string BENH_CAP_TINH { get; set; }
        public string BENH_MAN_TINH { get; set; }
        public string LOAI_VACXIN { get; set; }
        /// <summary>
        /// MAU_MOI presumably flags which form layout produced the row.
        /// </summary>
        public Nullable<short> MAU_MOI { get; set; }
        /// <summary>
        /// These continue the second COVID answer set begun with CAU_HOI_COVID_V2_1.
        /// </summary>
        public Nullable<short> CAU_HOI_COVID_V2_13 { get; set; }
        public Nullable<short> CAU_HOI_COVID_V2_14 { get; set; }
        public Nullable<short> CAU_HOI_COVID_V2_15 { get; set; }
        public string DI_UNG_DI_NGUYEN { get; set; }
        public string BENH_MAN_TINH_KHOI { get; set; }


    }

}
