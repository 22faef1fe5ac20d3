/*
 * Holds one template row with NOI_DUNG text, a LOAI_TIN_NHAN code, an optional owning DAI_LY_ID, a
 * RESOURCE_KEY string and audit fields.
 */
namespace Model.TCMR
{
	using System;
	using System.ComponentModel.DataAnnotations;
	
	public class TCMR_MAU_TIN_NHAN
	{
	    [Key]
	    public decimal TCMR_MAU_TIN_NHAN_ID { get; set; }
	    public string NOI_DUNG { get; set; }
	    /// <summary>
	    /// LOAI_TIN_NHAN is a non-nullable short, so an unset value reads as 0.
	    /// </summary>
	    public short LOAI_TIN_NHAN { get; set; }
	    public Nullable<decimal> DAI_LY_ID { get; set; }
	    public Nullable<decimal> NGUOI_TAO { get; set; }
	    public Nullable<System.DateTime> NGAY_TAO { get; set; }
	    public Nullable<decimal> NGUOI_SUA { get; set; }
	    public Nullable<System.DateTime> NGAY_SUA { get; set; }
	    public Nullable<short> IS_ACTIVE { get; set; }
	    public string RESOURCE_KEY { get; set; }
	}
}
