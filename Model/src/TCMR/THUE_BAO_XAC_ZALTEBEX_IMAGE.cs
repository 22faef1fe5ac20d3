/*
 * Holds one IMAGE_URL row with a byte IS_ACTIVE flag, linked by a nullable XAC_ZALTEBEX_ID to a
 * THUE_BAO_XAC_ZALTEBEX key.
 */
namespace Model.TCMR
{
	using System;
	using System.ComponentModel.DataAnnotations;
	
	public class THUE_BAO_XAC_ZALTEBEX_IMAGE
	{
	    [Key]
	    public decimal IMAGE_ID { get; set; }
	    public string IMAGE_URL { get; set; }
	    public Nullable<byte> IS_ACTIVE { get; set; }
	    public Nullable<decimal> XAC_ZALTEBEX_ID { get; set; }
	}
}
