/*
 * Holds one VTPAY money transfer between a DAI_LY_CHUYEN_ID and a DAI_LY_NHAN_ID, with the sender
 * and receiver MA_CONG_TAC_VIEN codes, the AMOUNT, text notes and audit fields. It declares no
 * [Key] attribute.
 */
namespace Model.TCMR
{
	using System;
	
	public class TCMR_LICH_SU_NHAN_TIEN_VTPAY
	{
	    public decimal ID { get; set; }
	    public decimal DAI_LY_CHUYEN_ID { get; set; }
	    public string MA_CONG_TAC_VIEN_CHUYEN { get; set; }
	    /// <summary>
	    /// AMOUNT is a non-nullable decimal, so an unset value reads as 0 rather than null.
	    /// </summary>
	    public decimal AMOUNT { get; set; }
	    public decimal DAI_LY_NHAN_ID { get; set; }
	    public string MA_CONG_TAC_VIEN_NHAN { get; set; }
	    public string MO_TA { get; set; }
	    public string GHI_CHU { get; set; }
	    public Nullable<decimal> IS_ACTIVE { get; set; }
	    public Nullable<System.DateTime> NGAY_NHAN { get; set; }
	    public Nullable<System.DateTime> NGAY_TAO { get; set; }
	    public Nullable<decimal> NGUOI_TAO { get; set; }
	    public Nullable<System.DateTime> NGAY_SUA { get; set; }
	    public Nullable<decimal> NGUOI_SUA { get; set; }
	}
}
