/*
 * Holds one XA row with an int key, a required int HUYEN_ID, a code and name, THU_TU, GEO_CODE,
 * GSO_ID and a CAP string.
 */
namespace Model.TCMR
{
	using System;
	using System.ComponentModel.DataAnnotations;
	
	public class XA
	{
	    [Key]
	    public int XA_ID { get; set; }
	    public string MAXA { get; set; }
	    public int HUYEN_ID { get; set; }
	    public string TENXA { get; set; }
	    public Nullable<decimal> TIMESTAMP { get; set; }
	    /// <summary>
	    /// THU_TU is a nullable int here, while TINH stores its THU_TU as a string.
	    /// </summary>
	    public Nullable<int> THU_TU { get; set; }
	    public Nullable<short> IS_ACTIVE { get; set; }
	    public string GEO_CODE { get; set; }
	    public string GSO_ID { get; set; }
	    public string CAP { get; set; }
	}
}
