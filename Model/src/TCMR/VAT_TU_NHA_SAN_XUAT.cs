/*
 * Holds one pairing of a VAT_TU_ID with a NHA_SAN_XUAT_ID, plus the unit, conversion and packing
 * fields for that pair.
 */
namespace Model.TCMR
{
	using System;
	using System.ComponentModel.DataAnnotations;
	
	public class VAT_TU_NHA_SAN_XUAT
	{
	    [Key]
	    public int VAT_TU_NHA_SAN_XUAT_ID { get; set; }
	    public Nullable<int> VAT_TU_ID { get; set; }
	    public Nullable<int> NHA_SAN_XUAT_ID { get; set; }
	    public Nullable<short> DON_VI_TINH { get; set; }
	    /// <summary>
	    /// DON_VI_TINH_QUY_DOI is a nullable decimal here but a nullable short on VAT_TU.
	    /// </summary>
	    public Nullable<decimal> DON_VI_TINH_QUY_DOI { get; set; }
	    public Nullable<decimal> SO_LUONG_QUY_DOI { get; set; }
	    public Nullable<short> IS_ACTIVE { get; set; }
	    public string QUY_CACH_DONG_GOI { get; set; }
	}
}
