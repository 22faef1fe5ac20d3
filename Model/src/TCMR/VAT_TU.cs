/*
 * Holds one VAT_TU row with a decimal key, a required LOAI_VAT_TU_ID, a name, an optional
 * NHA_SAN_XUAT_ID, unit and conversion fields, packing text, TCMR flags, a CVX_CODE and audit
 * fields.
 */
namespace Model.TCMR
{
	using System;
	using System.ComponentModel.DataAnnotations;
	
	public class VAT_TU
	{
	    /// <summary>
	    /// VAT_TU_ID is a decimal, but TON_DAU_KY_CHI_TIET, VAT_TU_NHA_CUNG_CAP and
	    /// VAT_TU_NHA_SAN_XUAT store it as int or int?, so ids above int range cannot be held
	    /// there.
	    /// </summary>
	    [Key]
	    public decimal VAT_TU_ID { get; set; }
	    public decimal LOAI_VAT_TU_ID { get; set; }
	    public string TEN_VAT_TU { get; set; }
	    public Nullable<decimal> NHA_SAN_XUAT_ID { get; set; }
	    /// <summary>
	    /// SO_LUONG_QUY_DOI, DON_VI_TINH_QUY_DOI and QUY_CACH_DONG_GOI also appear on
	    /// VAT_TU_NHA_SAN_XUAT for each maker, and nothing here keeps the two copies in step.
	    /// </summary>
	    public Nullable<decimal> SO_LUONG_QUY_DOI { get; set; }
	    public Nullable<short> DON_VI_TINH_ID { get; set; }
	    public Nullable<short> DON_VI_TINH_QUY_DOI { get; set; }
	    public string QUY_CACH_DONG_GOI { get; set; }
	    public Nullable<decimal> NGUOI_TAO { get; set; }
	    public Nullable<System.DateTime> NGAY_TAO { get; set; }
	    public Nullable<decimal> NGUOI_SUA { get; set; }
	    public Nullable<System.DateTime> NGAY_SUA { get; set; }
	    public Nullable<short> IS_ACTIVE { get; set; }
	    public Nullable<short> TCMR { get; set; }
	    public Nullable<short> STT_TCMR { get; set; }
	    public string CVX_CODE { get; set; }
	    public string GHI_CHU { get; set; }
	}
}
