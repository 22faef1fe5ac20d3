/*
 * Holds one XU_TRI_SAU_TIEM row tied by THEO_DOI_SAU_TIEM_ID to a THEO_DOI_SAU_TIEM key. It has
 * free-text fields for people, places, TIEN_SU, CACH_XU_TRI and KET_LUAN, plus a TINH_TRANG code
 * and two dates.
 */
namespace Model.TCMR
{
	using System;
	using System.ComponentModel.DataAnnotations;
	
	public class XU_TRI_SAU_TIEM
	{
	    [Key]
	    public decimal XU_TRI_ID { get; set; }
	    public string NOI_XU_TRI_KHAC { get; set; }
	    /// <summary>
	    /// NGUOI_XU_TRI and NGUOI_BAO_CAO are free strings, not the decimal user ids used in other
	    /// classes.
	    /// </summary>
	    public string NGUOI_XU_TRI { get; set; }
	    public Nullable<short> TINH_TRANG { get; set; }
	    public string MO_TA_TINH_TRANG { get; set; }
	    public Nullable<System.DateTime> NGAY_TU_VONG { get; set; }
	    public string NGUOI_BAO_CAO { get; set; }
	    public string KET_LUAN { get; set; }
	    public Nullable<decimal> IS_ACTIVE { get; set; }
	    public Nullable<decimal> THEO_DOI_SAU_TIEM_ID { get; set; }
	    public string TIEN_SU { get; set; }
	    public string CACH_XU_TRI { get; set; }
	    public string NOI_XU_TRI { get; set; }
	    public Nullable<System.DateTime> NGAY_PHAN_UNG { get; set; }
	}
}
