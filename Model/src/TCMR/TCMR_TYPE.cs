/*
 * Holds one CODE and NAME lookup row with optional NIIS_TYPE and NIIS_VALUE fields and creation
 * audit fields. It declares no [Key] attribute.
 */
namespace Model.TCMR
{
	using System;
	
	public class TCMR_TYPE
	{
	    public decimal ID { get; set; }
	    public string CODE { get; set; }
	    public string NAME { get; set; }
	    public Nullable<short> NIIS_TYPE { get; set; }
	    public string NIIS_VALUE { get; set; }
	    public Nullable<short> IS_ACTIVE { get; set; }
	    public Nullable<decimal> CREATE_USER { get; set; }
	    public Nullable<System.DateTime> CREATE_DATE { get; set; }
	}
}
