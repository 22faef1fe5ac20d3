/*
 * Holds one VUNG_MIEN lookup row with a short key, a code, a name, a THU_TU order and a GEO_CODE.
 */
namespace Model.TCMR
{
	using System;
	using System.ComponentModel.DataAnnotations;
	
	public class VUNG_MIEN
	{
	    [Key]
	    public short VUNG_MIEN_ID { get; set; }
	    public string MA_VUNG_MIEN { get; set; }
	    public string TEN_VUNG_MIEN { get; set; }
	    /// <summary>
	    /// IS_ACTIVE is a non-nullable short here, so an unset value reads as 0.
	    /// </summary>
	    public short IS_ACTIVE { get; set; }
	    public Nullable<short> THU_TU { get; set; }
	    public string GEO_CODE { get; set; }
	}
}
