/*
 * Defines three holders for appointment rows. HenTiemBO is one appointment with identity and
 * contact fields. HenTiemChiTietBO is one dose row, linked by DOITUONG_ID, HENTIEM_ID and
 * LICHSUTIEM_ID. HenTiemTheoLichBO is a listing row that also exposes a formatted birth date. Only
 * TITLE_NGAYSINH computes anything; every other member returns what was set.
 */
using System;

namespace Business.CommonBusiness
{
    public class HenTiemBO
    {
        public Int32 COSO_ID { get; set; }
        public string DIENTHOAIDANGKY { get; set; }
        public Int64 DOITUONG_ID { get; set; }
        public Int64 HENTIEM_ID { get; set; }
        public Int16 HINHTHUCHEN { get; set; }
        public Int16 MUITIEM_CHITIET_ID { get; set; }
        /// <summary>
        /// NGAYHEN is not nullable, so an unset value reads as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime NGAYHEN { get; set; }

        /// <summary>
        /// MUITIEM_ID is Int32 here but Int16? in HenTiemTheoLichBO, so copying it across needs a
        /// cast. In the default unchecked context a value such as 40000 wraps to -25536.
        /// </summary>
        public Int32 MUITIEM_ID { get; set; }

        public string MASO { get; set; }
        public DateTime NGAYSINH { get; set; }
        public Int16 GIOITINH { get; set; }
        public string HOTEN { get; set; }
        public string HOTENNGUOIBAOHO { get; set; }
        public string CMTNGUOIBAOHO { get; set; }
        public string SDTNGUOIBAOHO { get; set; }

    }

    public class HenTiemChiTietBO
    {
        public Int64 DOITUONG_ID { get; set; }
        public Int64 HENTIEM_ID { get; set; }
        public Int64 HENTIEM_CHITIET_ID { get; set; }
        public Int16 MUITIEM_CHITIET_ID { get; set; }
        public Int64 LICHSUTIEM_ID { get; set; }
        public string MALO { get; set; }
        public Int32? LO_ID { get; set; }
        public string TENMUICHITIET { get; set; }
        public Int16 SOMUI { get; set; }
        public string TENMUITIEM { get; set; }
        public Int16 THUTUMUITIEM { get; set; }
        public DateTime NGAYTIEM { get; set; }
    }
    public class HenTiemTheoLichBO
    {
        public Int64? LICHTIEMID { get; set; }
        public string MASO { get; set; }
        public string HOTEN { get; set; }
        public DateTime NGAYSINH { get; set; }
        /// <summary>
        /// Formats NGAYSINH as a two-digit day, a two-digit month and a four-digit year, so 5 March
        /// 2020 gives "05/03/2020". The slash is replaced by the current culture's date separator.
        /// An unset NGAYSINH gives "01/01/0001".
        /// </summary>
        public string TITLE_NGAYSINH
        {
            get
            {
                string _TITLE_NGAYSINH = "";
                if (NGAYSINH != null)
                {
                    _TITLE_NGAYSINH = NGAYSINH.ToString("dd/MM/yyyy");
                }
                return _TITLE_NGAYSINH;
            }
        }
        public int GIOITINH { get; set; }
        public string VACXINHEN { get; set; }
        public string DIACHI { get; set; }
        public string HOTENME { get; set; }
        public string CMTNDME { get; set; }
        public string HOTENBO { get; set; }
        public string CMTNDBO { get; set; }
        public string DIENTHOAILIENHE { get; set; }
        public Int64 DOITUONG_ID { get; set; }
        public Int64 HENTIEM_ID { get; set; }
        public Int16 MUITIEM_CHITIET_ID { get; set; }
        /// <summary>
        /// MUITIEM_ID and THOIGIANTIEM are nullable here, so rows without them keep null.
        /// </summary>
        public Int16? MUITIEM_ID { get; set; }
        public int COSO_ID { get; set; }
        public DateTime NGAYHEN { get; set; }
        public string TENMUITIEM { get; set; }
        public Int16? THOIGIANTIEM { get; set; }
        public string TENNGUOIBAOHO { get; set; }
        public Int16? TRANGTHAI { get; set; }
        public Int16? NAMSINHNGUOIBAOHO { get; set; }
    }

}
