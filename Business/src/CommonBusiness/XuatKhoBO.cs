/*
 * Holds one row of ids, quantities, dates and names, plus a text label derived from LOAIHINH and a
 * nested LoVacxin object.
 */
namespace Business.CommonBusiness
{
    using Newtonsoft.Json;
    using System;
    using System.Data.SqlClient;

    public class XuatKhoBO
    {
        public int? COSO_ID { get; set; }
        public int? HUYEN_ID { get; set; }
        public short IS_ACTIVE { get; set; }
        public int LO_ID { get; set; }
        public short LOAIHINH { get; set; }
        public string MA_XUAT_KHO { get; set; }
        public decimal SO_XUAT { get; set; }
        public short? TINH_ID { get; set; }
        public int VACXIN_ID { get; set; }
        public int? DUNGMOI_ID { get; set; }
        public int? XA_ID { get; set; }
        public int XUAT_KHO_ID { get; set; }
        public int SO_NHAN { get; set; }
        public int SOTON { get; set; }
        public string MALO { get; set; }
        public DateTime? NGAYTAO { get; set; }
        /// <summary>
        /// Non-nullable, so an unset date reads as DateTime.MinValue, whereas NGAYTAO stays null.
        /// </summary>
        public DateTime HANSUDUNG { get; set; }
        /// <summary>
        /// 0 maps to "Chưa xác nhận", 1 maps to "Đã xác nhận", and any other value, such as 2 or
        /// -1, falls to "Nhập tay"; the label has no setter and is recomputed on each read.
        /// </summary>
        public string TEXTLOAIHINH
        {
            get
            {
                if (LOAIHINH == 0)
                    return "Chưa xác nhận";
                else if (LOAIHINH == 1)
                    return "Đã xác nhận";
                else
                    return "Nhập tay";
            }
        }

        public string NHASANXUAT { get; set; }
        public string NHACUNGCAP { get; set; }
        public string TENKHANGNGUYEN { get; set; }
        public string KHANGNGUYEN_ID { get; set; }

        public short HINHTHUCTIEM { get; set; }

        public string TENVACXIN { get; set; }
        public string TENNHASANXUAT { get; set; }
        public string TENNHACUNGCAP { get; set; }

        public string GHICHU { get; set; }

        public string NGUOITAO { get; set; }

        /// <summary>
        /// Null until assigned; nothing here fills it from LO_ID or MALO.
        /// </summary>
        public DanhSachLoVacxinBO LoVacxin { get; set; }
    }
}
