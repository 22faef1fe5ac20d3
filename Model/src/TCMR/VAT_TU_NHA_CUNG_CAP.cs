/*
 * Holds one pairing of a nullable int VAT_TU_ID with a nullable int NHA_CUNG_CAP_ID, under a
 * decimal key and with an IS_ACTIVE flag.
 */
namespace Model.TCMR
{
	using System;
	using System.ComponentModel.DataAnnotations;
	
	public class VAT_TU_NHA_CUNG_CAP
	{
	    [Key]
	    public decimal VAT_TU_NHA_CUNG_CAP_ID { get; set; }
	    public Nullable<int> VAT_TU_ID { get; set; }
	    public Nullable<int> NHA_CUNG_CAP_ID { get; set; }
	    public Nullable<short> IS_ACTIVE { get; set; }
	}
}
