/*
 * Holds one TIEP_DON row recording NGAY_TIEP_DON and CAN_BO_TIEP_DON for an optional DOI_TUONG_ID
 * and KE_HOACH_TIEM_ID. Every field except the key may be null.
 */
namespace Model.TCMR
{
	using System;
	using System.ComponentModel.DataAnnotations;
	
	public class TIEP_DON
	{
	    [Key]
	    public decimal TIEP_DON_ID { get; set; }
	    public Nullable<System.DateTime> NGAY_TIEP_DON { get; set; }
	    public Nullable<decimal> CAN_BO_TIEP_DON { get; set; }
	    public Nullable<decimal> DOI_TUONG_ID { get; set; }
	    public Nullable<decimal> KE_HOACH_TIEM_ID { get; set; }
	    public Nullable<decimal> IS_ACTIVE { get; set; }
	}
}
