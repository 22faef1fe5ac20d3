/*
 * Holds one TRINH_DO_CHUYEN_MON lookup row with a short key, a TEN_TRINH_DO name, a RESOURCE_KEY
 * string and an IS_ACTIVE flag.
 */
namespace Model.TCMR
{
	using System;
	using System.ComponentModel.DataAnnotations;
	
	public class TRINH_DO_CHUYEN_MON
	{
	    [Key]
	    public short TRINH_DO_CHUYEN_MON_ID { get; set; }
	    public string TEN_TRINH_DO { get; set; }
	    public Nullable<short> IS_ACTIVE { get; set; }
	    public string RESOURCE_KEY { get; set; }
	}
}
