/*
 * Holds one VACXIN_2 row with an int key, names, audit fields, optional VAT_TU_ID and DUNG_MOI_ID
 * links and a KHANG_NGUYEN string. It also has short and decimal columns such as TCMR, IPV,
 * DPT_VGB_HIB and COVID.
 */
namespace Model.TCMR
{
	using System;
	using System.ComponentModel.DataAnnotations;
	
	public class VACXIN_2
	{
	    [Key]
	    public int VACXIN_ID { get; set; }
	    public string TEN_VACXIN { get; set; }
	    public string TEN_THUONG_MAI { get; set; }
	    public Nullable<System.DateTime> NGAY_TAO { get; set; }
	    public Nullable<System.DateTime> NGAY_SUA { get; set; }
	    public Nullable<decimal> NGUOI_TAO { get; set; }
	    public Nullable<decimal> NGUOI_SUA { get; set; }
	    public Nullable<short> IS_ACTIVE { get; set; }
	    public Nullable<short> TCMR { get; set; }
	    /// <summary>
	    /// VAT_TU_ID is a nullable decimal, which matches the decimal type of VAT_TU's key.
	    /// </summary>
	    public Nullable<decimal> VAT_TU_ID { get; set; }
	    public Nullable<decimal> DUNG_MOI_ID { get; set; }
	    /// <summary>
	    /// KHANG_NGUYEN is one string on this row, while VACXIN_KHANG_NGUYEN holds separate
	    /// VACXIN_ID and KHANG_NGUYEN_ID pairs.
	    /// </summary>
	    public string KHANG_NGUYEN { get; set; }
	    public Nullable<short> STT_TCMR { get; set; }
	    public Nullable<short> LOAI_VAT_TU { get; set; }
	    public Nullable<short> IPV { get; set; }
	    public Nullable<short> DUONG_DUNG { get; set; }
	    public Nullable<decimal> DPT_VGB_HIB { get; set; }
	    public Nullable<decimal> COVID { get; set; }
	}
}
