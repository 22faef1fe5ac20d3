/*
 * Holds one row linking an optional CAN_BO_ID to an optional KE_HOACH_TIEM_ID by a short VAI_TRO
 * code.
 */
namespace Model.TCMR
{
	using System;
	using System.ComponentModel.DataAnnotations;
	
	public class THANH_PHAN_BUOI_TIEM
	{
	    [Key]
	    public decimal THANH_PHAN_BUOI_TIEM_ID { get; set; }
	    public Nullable<decimal> CAN_BO_ID { get; set; }
	    public Nullable<decimal> KE_HOACH_TIEM_ID { get; set; }
	    public Nullable<short> VAI_TRO { get; set; }
	    /// <summary>
	    /// IS_ACTIVE is a nullable decimal here, not a short.
	    /// </summary>
	    public Nullable<decimal> IS_ACTIVE { get; set; }
	}
}
