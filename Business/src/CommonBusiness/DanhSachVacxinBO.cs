/*
 * Flat mutable record with many optional fields and no behaviour. Its key-like fields use
 * different types: MUITIEM_ID is short, VACXIN_ID is int, NHACUNGCAP_ID and NHASANXUAT_ID are
 * nullable long, and KHANGNGUYEN_ID is a string. Matching these against other records therefore
 * needs conversions. Non-nullable members read as 0 or DateTime.MinValue when unset.
 */
using Model.TCMR;
using System;

namespace Business.CommonBusiness
{
    public class DanhSachVacxinBO
    {
        public Nullable<decimal> GIATHANH { get; set; }

        public Nullable<short> IS_ACTIVE { get; set; }

        public Nullable<System.DateTime> LAST_MODIFIED_DATE { get; set; }

        public short MUITIEM_ID { get; set; }

        public Nullable<System.DateTime> NGAYSUA { get; set; }

        /// <summary>
        /// NGAYTAO is a non-nullable DateTime, so an unset value reads DateTime.MinValue rather
        /// than null, unlike NGAYSUA.
        /// </summary>
        public System.DateTime NGAYTAO { get; set; }

        public string NGUOISUA { get; set; }

        public string NGUOITAO { get; set; }

        public Nullable<long> NHACUNGCAP_ID { get; set; }

        public Nullable<long> NHASANXUAT_ID { get; set; }

        public string TENVACXIN { get; set; }

        public int VACXIN_ID { get; set; }
        public string TENNHASANXUAT { get; set; }
        public  string TENNHACUNGCAP { get; set; }
        public short SOMUI { get; set; }
        public string TENMUITIEM { get; set; }

        public string CHUTHICH { get; set; }
        public short HINHTHUCTIEM { get; set; }
        /// <summary>
        /// KHANGNGUYEN_ID is a string, so comparing it with a numeric key such as
        /// DanhSachTreTheoKhangNguyenBO.KHANG_NGUYEN_ID requires converting one side.
        /// </summary>
        public string KHANGNGUYEN_ID { get; set; }
        public Nullable<short> KHOANGCACHTIEM { get; set; }
        public Nullable<short> LUATUOI { get; set; }
        public string TENKHANGNGUYEN { get; set; }
        public string XUATSU { get; set; }
        public string SODANGKY { get; set; }
        public Nullable<int> DUNGMOI_ID { get; set; }
        public string TENDUNGMOI { get; set; }
        public Nullable<short> LOAI { get; set; }
    }
}
