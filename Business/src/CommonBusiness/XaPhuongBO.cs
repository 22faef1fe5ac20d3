/*
 * Holds three DM_ ids with their names, codes and two dates; NGAYTAO_XP is non-nullable and reads
 * as DateTime.MinValue when unset, whereas NGAYSUA_XP stays null.
 */
using System;
using System.Data.SqlClient;
using Newtonsoft.Json;
namespace Business.CommonBusiness
{
    public class XaPhuongBO
    {
        public int DM_QUANHUYEN_ID { get; set; }
        public int DM_TINH_ID { get; set; }
        public int DM_XAPHUONG_ID { get; set; }
        public string MA_XAPHUONG { get; set; }
        public string MOTA { get; set; }
        public DateTime? NGAYSUA_XP { get; set; }
        public DateTime NGAYTAO_XP { get; set; }
        public string TEN_XAPHUONG { get; set; }
        public string TEN_TINH { get; set; }
        public string TEN_QUANHUYEN { get; set; }
        public short TRANGTHAI { get; set; }
        public int CheckCreate { get; set; }

        public string GEO_CODE { get; set; }
    }
}
