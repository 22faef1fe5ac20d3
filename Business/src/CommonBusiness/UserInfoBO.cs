/*
 * Describes a user and the permission data attached to that user. UserInfoBO holds identity and
 * password fields, place and facility ids, and several flags, and it carries lists of ChucNangBO
 * and ThaoTacBO entries. All three types are marked [Serializable], so serializers that need that
 * attribute accept them. Those serializers then write every field, including Password,
 * PasswordSalt and listThoiGian, with the object.
 */
using System;
using System.Collections.Generic;

namespace Business.CommonBusiness
{
    [Serializable]
    public class UserInfoBO
    {
        public decimal UserID { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Fullname { get; set; }
        /// <summary>
        /// DM_VAITRO_ID is a string while RoleID is an int, and the class does not keep the two in
        /// agreement.
        /// </summary>
        public string DM_VAITRO_ID { get; set; }
        public int RoleID { get; set; }
        public string PasswordSalt { get; set; }
        public DateTime? LastLoginDate { get; set; }
        /// <summary>
        /// ListCN and ListCNFULL are separate lists of the same type, null until assigned. Nothing
        /// here derives one from the other.
        /// </summary>
        public List<ChucNangBO> ListCN { get; set; }
        public List<ChucNangBO> ListCNFULL { get; set; }
        public List<ThaoTacBO> ListThaoTac { get; set; }
        public decimal PhieuDangKyId
        {
            get;
            set;
        }
        /// <summary>
        /// The facility and place ids are nullable, so an unset level stays null rather than 0.
        /// </summary>
        public int? CoSoTiemID { get; set; }
        public int? VungMienID { get; set; }
        public int? TinhID { get; set; }
        public int? HuyenID { get; set; }
        public int? XaID { get; set; }
        public string MaCoSo { get; set; }
        public string TenCoSo { get; set; }
        public string TenHuyen { get; set; }
        public string Tentinh { get; set; }
        public int PhanLoai { get; set; }
        public int HinhThuc { get; set; }
        public bool DUOCTIEM { get; set; }
        public int TrangThai { get; set; }
        public int HanDungKho { get; set; }
        public decimal KhoID { get; set; }
        public string THUAT_TOAN { get; set; }
        /// <summary>
        /// IS_DAI_LY is a non-nullable short, while DAI_LY_ID and DOI_MAT_KHAU are nullable.
        /// </summary>
        public short IS_DAI_LY { get; set; }
        public decimal? DAI_LY_ID { get; set; }
        public string MA_CTV_DAI_LY { get; set; }
        public short? DOI_MAT_KHAU { get; set; }
        public string SO_DIEN_THOAI_CO_SO { get; set; }
    }

    [Serializable]
    public class ChucNangBO
    {
        public Int16 DM_CHUCNANG_ID { get; set; }
        public string MA_CHUC_NANG { get; set; }
        public string TEN_CHUCNANG { get; set; }
        public Int16? TT_HIENTHI { get; set; }
        public string URL { get; set; }
        /// <summary>
        /// CHUCNANG_CHA is Int32 while DM_CHUCNANG_ID is Int16, so comparing a parent link with an
        /// id widens the id to Int32.
        /// </summary>
        public Int32? CHUCNANG_CHA { get; set; }
        public Int16? MAC_DINH { get; set; }
        public Int16? IS_HIDDEN { get; set; }
        public string RESOURCE_KEY { get; set; }
    }

    [Serializable]
    public class ThaoTacBO
    {
        /// <summary>
        /// Uses the same short type as ChucNangBO.DM_CHUCNANG_ID, so an entry can be matched to its
        /// ChucNangBO without conversion.
        /// </summary>
        public short DM_CHUCNANG_ID { get; set; }
        public int DM_THAOTAC_ID { get; set; }
        public string TEN_THAOTAC { get; set; }
        public string MA_BUOC { get; set; }
        public string THAOTAC { get; set; }
        public short TT_HIENTHI { get; set; }
        public short IS_MENU { get; set; }
        public string RESOURCE_KEY { get; set; }
        /// <summary>
        /// A public field rather than a property, set to an empty list at construction. A new
        /// ThaoTacBO can be appended to without a null check, unlike the list properties of
        /// UserInfoBO.
        /// </summary>
        public List<DateTime?> listThoiGian = new List<DateTime?>();
    }
}
