/*
 * Holds one pairing of an int VACXIN_ID, which matches VACXIN_2's key type, with a short
 * KHANG_NGUYEN_ID.
 */
namespace Model.TCMR
{
	using System;
	using System.ComponentModel.DataAnnotations;
	
	public class VACXIN_KHANG_NGUYEN
	{
	    [Key]
	    public int VACXIN_KHANG_NGUYEN_ID { get; set; }
	    public int VACXIN_ID { get; set; }
	    public short KHANG_NGUYEN_ID { get; set; }
	    public Nullable<decimal> IS_ACTIVE { get; set; }
	}
}
