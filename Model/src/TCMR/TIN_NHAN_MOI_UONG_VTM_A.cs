/*
 * Holds one TIN_NHAN_MOI_UONG_VTM_A message row. It is shaped like TIN_NHAN_MOI_TIEM, except that
 * NGAY_DU_DINH_UONG and DANH_SACH_DINH_DUONG_ID replace that class's last two fields.
 */
namespace Model.TCMR
{
	using System;
	using System.ComponentModel.DataAnnotations;
	
	public class TIN_NHAN_MOI_UONG_VTM_A
	{
	    [Key]
	    public decimal TIN_NHAN_MOI_UONG_VTM_A_ID { get; set; }
	    public Nullable<decimal> DOI_TUONG_ID { get; set; }
	    public string NOI_DUNG { get; set; }
	    public Nullable<decimal> NGUOI_TAO { get; set; }
	    public Nullable<decimal> CO_SO_TAO { get; set; }
	    public Nullable<System.DateTime> NGAY_TAO { get; set; }
	    /// <summary>
	    /// TRANG_THAI and IS_ACTIVE are nullable shorts, so null is distinct from 0.
	    /// </summary>
	    public Nullable<short> TRANG_THAI { get; set; }
	    public Nullable<short> IS_ACTIVE { get; set; }
	    public string SO_DIEN_THOAI { get; set; }
	    public string NOI_DUNG_EN { get; set; }
	    public Nullable<System.DateTime> THOI_GIAN_GUI { get; set; }
	    public Nullable<System.DateTime> NGAY_DU_DINH_UONG { get; set; }
	    public Nullable<decimal> DANH_SACH_DINH_DUONG_ID { get; set; }
	}
}
