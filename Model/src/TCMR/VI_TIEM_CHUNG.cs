/*
 * Holds one VI_TIEM_CHUNG row giving the SO_TIEN amount for a THUE_BAO_ID.
 */
namespace Model.TCMR
{
	using System;
	using System.ComponentModel.DataAnnotations;
	
	public class VI_TIEM_CHUNG
	{
	    [Key]
	    public decimal VI_TIEM_CHUNG_ID { get; set; }
	    public decimal THUE_BAO_ID { get; set; }
	    public decimal SO_TIEN { get; set; }
	    /// <summary>
	    /// NGAY_TAO and IS_ACTIVE are non-nullable, so when unset they read as DateTime.MinValue
	    /// and 0.
	    /// </summary>
	    public System.DateTime NGAY_TAO { get; set; }
	    public Nullable<System.DateTime> NGAY_SUA { get; set; }
	    public short IS_ACTIVE { get; set; }
	}
}
