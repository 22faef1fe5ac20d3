/*
 * Holds one THUE_BAO_XAC_ZALTEBEX row tying a THUE_BAO_ID and a DOI_TUONG_ID to a VACXIN_ID and a
 * COSO_ID. It carries dose and appointment dates, the NOI_DUNG_XAC_ZALTEBEX text, processing
 * fields, and TINH, HUYEN, XA and VUNG_MIEN ids. THUE_BAO_XAC_ZALTEBEX_IMAGE rows point back to it
 * through XAC_ZALTEBEX_ID.
 */
namespace Model.TCMR
{
	using System;
	using System.ComponentModel.DataAnnotations;
	
	public class THUE_BAO_XAC_ZALTEBEX
	{
	    [Key]
	    public decimal XAC_ZALTEBEX_ID { get; set; }
	    /// <summary>
	    /// DOI_TUONG_ID, THUE_BAO_ID, VACXIN_ID and COSO_ID are required decimals that read as 0
	    /// when unset.
	    /// </summary>
	    public decimal DOI_TUONG_ID { get; set; }
	    public decimal THUE_BAO_ID { get; set; }
	    /// <summary>
	    /// LOAI_HINH_XAC_ZALTEBEX and TRANG_THAI are bytes, so their codes must fit in 0 to 255.
	    /// </summary>
	    public byte LOAI_HINH_XAC_ZALTEBEX { get; set; }
	    public Nullable<decimal> LICH_SU_TIEM_ID { get; set; }
	    public decimal VACXIN_ID { get; set; }
	    public Nullable<System.DateTime> NGAY_TIEM { get; set; }
	    /// <summary>
	    /// THU_TU_MUI_TIEM is also a byte, so a dose order above 255 cannot be stored.
	    /// </summary>
	    public Nullable<byte> THU_TU_MUI_TIEM { get; set; }
	    public Nullable<System.DateTime> NGAY_HEN { get; set; }
	    public decimal COSO_ID { get; set; }
	    public string NOI_DUNG_XAC_ZALTEBEX { get; set; }
	    public Nullable<short> IS_ACTIVE { get; set; }
	    public Nullable<decimal> NGUOI_TAO { get; set; }
	    public Nullable<decimal> NGUOI_SUA { get; set; }
	    public Nullable<System.DateTime> NGAY_TAO { get; set; }
	    public Nullable<System.DateTime> NGAY_SUA { get; set; }
	    public Nullable<byte> TRANG_THAI { get; set; }
	    /// <summary>
	    /// NGUOI_XU_LY, NGAY_XU_LY and KET_QUA_XU_LY may each be null.
	    /// </summary>
	    public Nullable<decimal> NGUOI_XU_LY { get; set; }
	    public Nullable<System.DateTime> NGAY_XU_LY { get; set; }
	    public string KET_QUA_XU_LY { get; set; }
	    /// <summary>
	    /// TINH_ID, HUYEN_ID and XA_ID are nullable decimals here, while TINH and XA declare their
	    /// keys as short and int.
	    /// </summary>
	    public Nullable<decimal> TINH_ID { get; set; }
	    public Nullable<decimal> HUYEN_ID { get; set; }
	    public Nullable<decimal> XA_ID { get; set; }
	    public Nullable<short> VUNG_MIEN_ID { get; set; }
	}
}
