/*
 * A DataContract class in which every property is marked DataMember, so a data-contract serializer
 * writes each one under its own name. Unlike the MongoDB classes next to it, it has no ObjectId
 * and no Bson attributes.
 */
using System;
using System.Runtime.Serialization;

namespace Business.CommonBusiness.MongoDB
{
    [DataContract]
    public class ThongTinDoiTuongMoiTiem
    {
        [DataMember]
        public decimal DanhSachTreTiemID { get; set; }
        [DataMember]
        public decimal DoiTuongID { get; set; }
        [DataMember]
        public string SoDienThoai { get; set; }
        [DataMember]
        public string NoiDung { get; set; }
        /// <summary>
        /// NgayDuDinhTiem is a nullable DateTime. NgayGioHenTiem, NgayHenTiem and GioHenTiem are
        /// plain strings, so this class does not parse or check the date text they hold.
        /// </summary>
        [DataMember]
        public DateTime? NgayDuDinhTiem { get; set; }
        [DataMember]
        public string NgayGioHenTiem { get; set; }
        [DataMember]
        public string HoTen { get; set; }
        [DataMember]
        public string TenCoSo { get; set; }
        [DataMember]
        public string DienThoaiLienHe { get; set; }
        [DataMember]
        public string DiaDiemTiem { get; set; }
        [DataMember]
        public string NgayHenTiem { get; set; }
        [DataMember]
        public string GioHenTiem { get; set; }
        [DataMember]
        public short? LoaiGioHenTiem { get; set; }
        [DataMember]
        public string TenKhangNguyen { get; set; }
        [DataMember]
        public decimal CoSoId { get; set; }
        [DataMember]
        public decimal? DaiLyID { get; set; }
    }
}
