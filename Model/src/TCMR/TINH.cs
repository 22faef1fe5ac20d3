/*
 * Holds one TINH row with a short key, a code, a name, GEO_CODE, GSO_ID, MA_BCCS and MA_CHI_NHANH
 * strings, and a nullable VUNG_MIEN whose short type matches VUNG_MIEN's key.
 */
namespace Model.TCMR
{
	using System;
	using System.ComponentModel.DataAnnotations;
	
	public class TINH
	{
	    [Key]
	    public short TINH_ID { get; set; }
	    public string MATINH { get; set; }
	    public string TENTINH { get; set; }
	    public Nullable<decimal> TIMESTAMP { get; set; }
	    /// <summary>
	    /// THU_TU is a string, so ordering by it follows text order, where "10" comes before "9".
	    /// </summary>
	    public string THU_TU { get; set; }
	    public Nullable<short> VUNG_MIEN { get; set; }
	    public Nullable<short> IS_ACTIVE { get; set; }
	    public string GEO_CODE { get; set; }
	    public string GSO_ID { get; set; }
	    public string MA_BCCS { get; set; }
	    public string MA_CHI_NHANH { get; set; }
	}
}
