/*
 * Holds one TON_DAU_KY header row for a KHO_ID and an optional CO_SO_ID. Its line rows are
 * TON_DAU_KY_CHI_TIET records that carry this TON_DAU_KY_ID.
 */
namespace Model.TCMR
{
	using System;
	using System.ComponentModel.DataAnnotations;
	
	public class TON_DAU_KY
	{
	    [Key]
	    public decimal TON_DAU_KY_ID { get; set; }
	    public decimal KHO_ID { get; set; }
	    public Nullable<System.DateTime> NGAY_TAO { get; set; }
	    public Nullable<decimal> NGUOI_TAO { get; set; }
	    public Nullable<System.DateTime> NGAY_SUA { get; set; }
	    public Nullable<decimal> NGUOI_SUA { get; set; }
	    public Nullable<decimal> CO_SO_ID { get; set; }
	    /// <summary>
	    /// NGAY_CHOT is non-nullable and reads as DateTime.MinValue when unset.
	    /// </summary>
	    public System.DateTime NGAY_CHOT { get; set; }
	}
}
