/*
 * Holds one TIN_NHAN_MOI_TIEM message row for a DOI_TUONG_ID and a SO_DIEN_THOAI. It carries
 * NOI_DUNG and NOI_DUNG_EN text, a TRANG_THAI code, send and planned dates, and a
 * DANH_SACH_TRE_TIEM_ID link.
 */
namespace Model.TCMR
{
	using System;
	using System.ComponentModel.DataAnnotations;
	
	public class TIN_NHAN_MOI_TIEM
	{
	    [Key]
	    public decimal TIN_NHAN_MOI_TIEM_ID { get; set; }
	    public Nullable<decimal> DOI_TUONG_ID { get; set; }
	    public string NOI_DUNG { get; set; }
	    public Nullable<decimal> NGUOI_TAO { get; set; }
	    public Nullable<decimal> CO_SO_TAO { get; set; }
	    public Nullable<System.DateTime> NGAY_TAO { get; set; }
	    public Nullable<short> TRANG_THAI { get; set; }
	    public Nullable<short> IS_ACTIVE { get; set; }
	    public string SO_DIEN_THOAI { get; set; }
	    /// <summary>
	    /// NOI_DUNG_EN is a second text beside NOI_DUNG, and either may be null.
	    /// </summary>
	    public string NOI_DUNG_EN { get; set; }
	    public Nullable<System.DateTime> THOI_GIAN_GUI { get; set; }
	    public Nullable<System.DateTime> NGAY_DU_DINH_TIEM { get; set; }
	    public Nullable<decimal> DANH_SACH_TRE_TIEM_ID { get; set; }
	}
}
