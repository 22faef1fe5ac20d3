/*
 * Holds one record as plain settable properties: a decimal key plus optional text, dates and
 * decimals, with no logic of its own.
 */
namespace Model.TCMR
{
    using System.ComponentModel.DataAnnotations;
    public class YEUCAU_DONVI
{
	/// <summary>
	/// The DataAnnotations Key attribute marks YEUCAU_DONVI_ID as the identifier; it is the only
	/// non-nullable value property.
	/// </summary>
	[Key]
	public decimal YEUCAU_DONVI_ID { get; set; }
	public string MA_YEU_CAU { get; set; }
	public string TIEU_DE { get; set; }
	public string NOI_DUNG { get; set; }
	/// <summary>
	/// Nullable dates and decimals let a missing value stay null instead of defaulting to zero or
	/// DateTime.MinValue.
	/// </summary>
	public System.Nullable<System.DateTime> NGAY_TAO { get; set; }
	public System.Nullable<decimal> NGUOI_TAO { get; set; }
	public System.Nullable<decimal> TRANGTHAI { get; set; }
	public System.Nullable<decimal> NGUOI_XULY { get; set; }
	public System.Nullable<decimal> DONVIXULY { get; set; }
	public System.Nullable<System.DateTime> NGAYGUI { get; set; }
	public System.Nullable<System.DateTime> NGAYBATDAU { get; set; }
	public System.Nullable<System.DateTime> NGAYKETTHUC { get; set; }
	public System.Nullable<System.DateTime> NGAYCAPNHAT { get; set; }
	public string KETQUA { get; set; }
	public System.Nullable<decimal> NHOM_DICH_VU { get; set; }
	public System.Nullable<decimal> TINH_ID { get; set; }
	public System.Nullable<decimal> HUYEN_ID { get; set; }
	public System.Nullable<decimal> XA_ID { get; set; }
	public System.Nullable<decimal> COSO_ID { get; set; }
}
}
