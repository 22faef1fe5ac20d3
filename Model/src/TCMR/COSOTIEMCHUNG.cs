/*
 * Maps a TCMR.COSOTIEMCHUNG row. It holds a code, a name, address and contact strings, province,
 * district and commune ids, classification flags, coordinates and audit fields. Entities such as
 * CAN_BO and DAI_LY hold a CO_SO_ID as a decimal, while this key COSO_ID is an int, so comparing
 * them in a query needs a cast.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    [Table("COSOTIEMCHUNG", Schema = "TCMR")]

    public class COSOTIEMCHUNG
    {
        [Key]
        public int COSO_ID { get; set; }
        public string MACOSO { get; set; }
        /// <summary>
        /// The area ids use different widths: TINH_ID is a short, while HUYEN_ID and XA_ID are
        /// ints.
        /// </summary>
        public Nullable<int> XA_ID { get; set; }
        public string TENCOSO { get; set; }
        public string DIACHI { get; set; }
        public string DIENTHOAI { get; set; }
        public string WEBSITE { get; set; }
        public string EMAIL { get; set; }
        public string FAX { get; set; }
        public Nullable<short> TINH_ID { get; set; }
        public Nullable<int> HUYEN_ID { get; set; }
        /// <summary>
        /// PHANLOAI and HINHTHUC are non-nullable, so a new object left unset saves 0 for each.
        /// </summary>
        public short PHANLOAI { get; set; }
        public Nullable<System.DateTime> NGAYTAO { get; set; }
        public string NGUOITAO { get; set; }
        public Nullable<System.DateTime> NGAYSUA { get; set; }
        public string NGUOISUA { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public Nullable<System.DateTime> LAST_MODIFIED_DATE { get; set; }
        public short HINHTHUC { get; set; }
        public Nullable<decimal> TIMESTAMP { get; set; }
        /// <summary>
        /// COSO_ID_CHA has the same int type as COSO_ID and can hold another row's key. No
        /// navigation property exists, so the parent chain is followed by matching ids in queries.
        /// </summary>
        public Nullable<int> COSO_ID_CHA { get; set; }
        public Nullable<short> TIEM_CHUNG_MO_RONG { get; set; }
        public Nullable<short> TIEM_CHUNG_DICH_VU { get; set; }
        public Nullable<short> VUNG_MIEN_ID { get; set; }
        public string TEN_CO_SO_EN { get; set; }
        public Nullable<short> LINH_VUC { get; set; }
        /// <summary>
        /// The coordinates are plain decimals, not a spatial type.
        /// </summary>
        public Nullable<decimal> LATITUDE { get; set; }
        public Nullable<decimal> LONGITUDE { get; set; }
        public string LOGO_URL { get; set; }
        public string MA_CSKCB { get; set; }
        public Nullable<System.DateTime> NGAY_CAP_NHAT_SDT { get; set; }
        public Nullable<short> CAU_HINH_DONG_BO { get; set; }
        public string MA_SO_THUE { get; set; }
        public string DON_VI_QUAN_LY { get; set; }
    }
}
