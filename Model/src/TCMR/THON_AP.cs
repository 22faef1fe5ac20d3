/*
 * Holds one THON_AP row with an int key, a code, a name and an optional XA_ID. That XA_ID is an
 * int, matching the key type of XA.
 */
namespace Model.TCMR
{
	using System;
	using System.ComponentModel.DataAnnotations;
	
	public class THON_AP
	{
	    [Key]
	    public int THON_AP_ID { get; set; }
	    public string MA_THON_AP { get; set; }
	    public string TEN_THON_AP { get; set; }
	    public Nullable<int> XA_ID { get; set; }
	    public Nullable<short> IS_ACTIVE { get; set; }
	}
}
