/*
 * Holds one TON_GIAO lookup row with a short key, a name and a nullable IS_ACTIVE flag.
 */
namespace Model.TCMR
{
	using System;
	using System.ComponentModel.DataAnnotations;
	
	public class TON_GIAO
	{
	    [Key]
	    public short TON_GIAO_ID { get; set; }
	    public string TEN_TON_GIAO { get; set; }
	    public Nullable<short> IS_ACTIVE { get; set; }
	}
}
