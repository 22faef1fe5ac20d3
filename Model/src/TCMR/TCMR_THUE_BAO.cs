/*
 * Holds one TCMR_THUE_BAO row. It links a DOI_TUONG_ID, a DICH_VU_ID and a SO_DIEN_THOAI to the
 * period from NGAY_BAT_DAU to NGAY_HET_HAN, with a KHOA flag and audit fields.
 */
namespace Model.TCMR
{
	using System;
	using System.ComponentModel.DataAnnotations;
	
	public class TCMR_THUE_BAO
	{
	    public decimal DOI_TUONG_ID { get; set; }
	    /// <summary>
	    /// Both period dates are non-nullable, so an unset one reads as DateTime.MinValue rather
	    /// than null.
	    /// </summary>
	    public System.DateTime NGAY_BAT_DAU { get; set; }
	    public System.DateTime NGAY_HET_HAN { get; set; }
	    public decimal DICH_VU_ID { get; set; }
	    public string SO_DIEN_THOAI { get; set; }
	    public Nullable<short> KHOA { get; set; }
	    public Nullable<System.DateTime> NGAY_TAO { get; set; }
	    public Nullable<decimal> NGUOI_TAO { get; set; }
	    public Nullable<System.DateTime> NGAY_SUA { get; set; }
	    public Nullable<decimal> NGUOI_SUA { get; set; }
	    public Nullable<short> IS_ACTIVE { get; set; }
	    /// <summary>
	    /// The [Key] attribute marks the primary key, so it does not matter that TCMR_THUE_BAO_ID
	    /// is declared after the other columns.
	    /// </summary>
	    [Key]
	    public decimal TCMR_THUE_BAO_ID { get; set; }
	    public Nullable<decimal> DAI_LY_ID { get; set; }
	}
}
