/*
 * Holds one line of a TON_DAU_KY for a VAT_TU_ID. It records SO_LUONG, DON_GIA, SO_LO, HAN_DUNG
 * and NGAY_SAN_XUAT, supplier and maker ids, two short indicator flags, GHI_CHU, a GIAO_DICH_ID
 * and audit fields.
 */
namespace Model.TCMR
{
	using System;
	using System.ComponentModel.DataAnnotations;
	
	public class TON_DAU_KY_CHI_TIET
	{
	    [Key]
	    public decimal TON_DAU_KY_CHI_TIET_ID { get; set; }
	    /// <summary>
	    /// KHO_ID and CO_SO_ID repeat fields that the TON_DAU_KY header also holds. Nothing in this
	    /// class keeps the two sets of values equal.
	    /// </summary>
	    public decimal KHO_ID { get; set; }
	    public decimal TON_DAU_KY_ID { get; set; }
	    /// <summary>
	    /// VAT_TU_ID is an int here while VAT_TU declares its key as a decimal, so only ids within
	    /// int range fit.
	    /// </summary>
	    public int VAT_TU_ID { get; set; }
	    /// <summary>
	    /// SO_LUONG and DON_GIA are nullable, so a missing quantity or price is distinct from 0.
	    /// </summary>
	    public Nullable<decimal> SO_LUONG { get; set; }
	    public Nullable<decimal> DON_GIA { get; set; }
	    public Nullable<System.DateTime> HAN_DUNG { get; set; }
	    public string SO_LO { get; set; }
	    public Nullable<int> NHA_SAN_XUAT_ID { get; set; }
	    public Nullable<int> NHA_CUNG_CAP_ID { get; set; }
	    public Nullable<short> NGUON_CUNG_CAP_ID { get; set; }
	    public Nullable<decimal> NGUOI_TAO { get; set; }
	    public Nullable<System.DateTime> NGAY_TAO { get; set; }
	    public Nullable<decimal> NGUOI_SUA { get; set; }
	    public Nullable<System.DateTime> NGAY_SUA { get; set; }
	    public Nullable<decimal> CO_SO_ID { get; set; }
	    public Nullable<decimal> GIAO_DICH_ID { get; set; }
	    public Nullable<System.DateTime> NGAY_SAN_XUAT { get; set; }
	    public Nullable<short> CHI_THI_DONG_BANG { get; set; }
	    public Nullable<short> CHI_THI_NHIET_DO { get; set; }
	    public string GHI_CHU { get; set; }
	    public Nullable<short> IS_ACTIVE { get; set; }
	}
}
