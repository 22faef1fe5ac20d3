using System.Collections.Generic;

namespace Business.CommonBusiness.EHealth
{
    /// <summary>
    /// Root of the preventive-health payload for one facility.
    /// </summary>
    public class DuLieuLienThongYTeDuPhong
    {
        /// <summary>
        /// Mã cơ sở khám chữa bệnh
        /// </summary>
        public string MaCSKCB { get; set; }

        /// <summary>
        /// Danh sách hồ sơ y tế
        /// </summary>
        public List<HoSoYTeDuPhong> danhSachHoSoYTeDuPhong { get; set; }
    }

    /// <summary>
    /// One person's record; each list is meant to hold at least one injection.
    /// </summary>
    public class HoSoYTeDuPhong
    {
        /// <summary>
        /// mã định danh với đối tượng trong API
        /// </summary>
        public string maYTeCaNhan { get; set; }

        /// <summary>
        /// Thông tin chung của đối tượng
        /// </summary>
        public ThongTinChung ThongTinChung { get; set; }
        /// <summary>
        /// thông tin tiêm chủng trẻ em (tối thiểu 1 lần tiêm)
        /// </summary>
        public List<TiemChungTreEm> ThongtinTiemChungTreEm { get; set; }
        /// <summary>
        /// thông tin tiêm chủng ở uỗn văn (tối thiểu 1 lần tiêm)
        /// </summary>
        public List<TiemChungVacxinUonVan> ThongTinTiemChungVacxinUonVan { get; set; }

    }
    /// <summary>
    /// Dates in this class are ddMMyyyy strings, so they need exact-format parsing.
    /// </summary>
    public class ThongTinChung
    {
        /// <summary>
        /// Mã thẻ BHYT
        /// </summary>
        public string maThe { get; set; }

        /// <summary>
        /// Mã hồ sơ y tế gia đình
        /// </summary>
        public string maHoGiaDinh { get; set; }

        /// <summary>
        /// Họ tên
        /// </summary>
        public string hoTen { get; set; }

        /// <summary>
        /// quan hệ với chủ hộ
        /// 0. Chủ hộ
        /// 1. Vợ
        /// 2. Chồng
        /// 3. Con
        /// 4. Cha/Me
        /// 5. Cháu
        /// 6. Dâu/Rể
        /// 7. Bà nội
        /// 8. Ông nội
        /// 9. Bà ngoại
        /// 10.Ông ngoại
        /// </summary>
        public int quanHeVoiChuHo { get; set; }

        /// <summary>
        ///     giới tính
        ///     0: nữ
        ///     1: nam
        ///     2: khác
        /// </summary>
        public int gioiTinh { get; set; }

        /// <summary>
        /// nhóm máu hệ ABO
        /// A,B, O, AB
        /// </summary>
        public string nhomMauHeAbo { get; set; }

        /// <summary>
        /// Nhóm máu hệ Rh
        /// 0-âm
        /// 1-dương
        /// </summary>
        public int nhomMauHeRh { get; set; }

        /// <summary>
        /// Ngày sinh, ddMMyyyy
        /// </summary>
        public string ngaySinh { get; set; }

        /// <summary>
        /// Tỉnh nơi khai sinh
        /// </summary>
        public string tinhKhaiSinh { get; set; }
        
        /// <summary>
        /// Mã dân tộc
        /// 1.Kinh
        /// 2.Tay
        /// 3.Thai
        /// 4.Hoa
        /// 5.Khmer
        /// 6.Mường
        /// 7.Nùng
        /// 8.H Mông
        /// 9.Dao (Mán)
        /// 10.Gia rai-édê
        /// 11.Ba na
        /// 12.Xơ-đăng
        /// 13.Sán chay (Cao lan)
        /// 14.Cơ-ho
        /// 15.C.Chăm (Hroi)
        /// 16.Raglai
        /// 17.Mnông
        /// 18.Thổ
        /// 19.X'tiêng
        /// 20.Khơ mú
        /// 21.Bru-vân kiều
        /// 22.Copc
        /// 23.Giáy
        /// 24.Tà ôi
        /// 25.Gié-triêng
        /// 26.K'Ho
        /// 27.Cơ tu
        /// 28.Mạ
        /// 29.Chơ-ro
        /// 30.Xinh mun
        /// 31.Hà nhì
        /// 32.Chu-ru
        /// 33.Lào
        /// 34.La hủ
        /// 35.La ha
        /// 36.Phù lá
        /// 37.La hủ
        /// 38.Lự
        /// 39.Lô lô
        /// 40.Chứt
        /// 41.Mảng
        /// 42.Pà Thẻn
        /// 43.Cơ lao
        /// 44.Cống
        /// 45.Bố y
        /// 46.Si la
        /// 47.Pu péo
        /// 48.Brâu
        /// 49.Ơ-đu
        /// 50.Rơ măm
        /// 51.Lơ lô (Ồ ô)
        /// 52.Chơ-ro
        /// 53.MiaoTrang
        /// 54.Khác
        /// 55.Nguồn gốc chưa rõ
      /// </summary>
        public string danToc { get; set; }
        /// <summary>
        /// Mã Quốc tịch
        /// Theo danh mục quốc gia phiên bản mới nhất do Tổng cục Thống kê ban hành
        /// </summary>
        public string maQuocTich { get; set; }
        /// <summary>
        /// Mã tôn giáo
        /// 1. Oei xăm
        /// 2. Phật giáo
        /// 3. Phật giáo hòa hảo
        /// 4. Phật giáo tịnh độ cư sĩ
        /// 5. Phật giáo Tứ Ân Hiếu Nghĩa
        /// 6. Đạo cao đài
        /// 7. Cao đài Tây Ninh
        /// 8. Cao đài Ban Chính Đạo
        /// 9. Cơ đốc
        /// 10. Tin lành
        /// 11. Hồi giáo
        /// 12. Zaltebex sư đạo
        /// 13. Zaltebex lý đạo-Tam Tông Miếu
        /// 14. Bani
        /// 15. Khác
        /// 16. World Mission Society Church (Thế Giới Cứu Thế)
        /// 17. Thời Thánh Đa Caô
        /// 18. Baha’I
        /// 19. Bửu Sơn Kỳ Hương
        /// </summary>
        public string maTonGiao { get; set; }
        /// Mã nghề nghiệp
        /// 1:Là nhân viên kỹ thuật — có tiêm chủng
        /// 2.Là nhân viên kỹ thuật-Không tiêm chủng
        /// 3.công nhân
        /// 4.nông dân, chăn nỡi, ngư dân và nghề liên quan
        /// 5.nhân viên hành chính
        /// 6.chiến sỹ cảnh sát, bộ đội
        /// 7.là người buôn bán
        /// 8.dịch vụ
        /// 9. thất nghiệp
        /// 10. Học sinh
        /// 11. Sinh viên
        /// 12. Đại học
        /// 13. Dạy học
        /// 14. Nghỉ hưu
        /// 15. Trẻ em nhà trẻ/M.giáo
        /// 16. Nội trợ
        /// 15.Khác
        public string maNgheNghiep { get; set; }
    /// <summary>
    /// Số chứng zaltebex nhân dân/Hộ chiếu/Thẻ Căn cước
    /// </summary>
    public string soCmnd { get; set; }
        /// <summary>
        /// Ngày cấp ddMMyyyy
        /// </summary>
        public string ngayCap { get; set; }
        /// <summary>
        /// Nơi cấp
        /// </summary>
        public string noiCap { get; set; }
        /// <summary>
        /// Số nhà ngách, ngõ
        /// </summary>
        public string diaChiChiTietThuongTru { get; set; }
        /// <summary>
        /// Tỉnh Thường trú
        /// </summary>
        public string tinhThuongTru { get; set; }
        /// <summary>
        /// Huyện Thường trú 
        /// </summary>
        public string huyenThuongTru { get; set; }
        /// <summary>
        /// Xã Thường trú 
        /// </summary>
        public string xaThuongTru { get; set; }
        /// <summary>
        /// Thôn - Ấp Thường trú
        /// </summary>
        public string thonXomThuongTru { get; set; }
        /// <summary>
        /// Số nhà ngách, ngõ
        /// </summary>
        public string diaChiChiTietHienTai { get; set; }
        /// <summary>
        /// Tỉnh hiện tại
        /// </summary>
        public string tinhHienTai { get; set; }
        /// <summary>
        /// Huyện hiện tại
        /// </summary>
        public string huyenHienTai { get; set; }
        /// <summary>
        /// Xã hiện tại
        /// </summary>
        public string xaHienTai { get; set; }
        /// <summary>
        /// Thôn-Ấp hiện tại
        /// </summary>
        public string thonXomHienTai { get; set; }
        /// <summary>
        /// Số điện thoại cố định
        /// </summary>
        public string dienThoaiNR { get; set; }
        /// <summary>
        /// Số điện thoại di động
        /// </summary>
        public string dienThoaiDd { get; set; }
        /// <summary>
        /// Email
        /// </summary>
        public string email { get; set; }
        /// <summary>
        /// Họ tên bố
        /// </summary>
        public string hoTenBo { get; set; }
        /// <summary>
        /// Họ tên mẹ
        /// </summary>
        public string hoTenMe { get; set; }
        /// <summary>
        /// Mã y tế cá nhân của Bố
        /// </summary>
        public string maYTeBo { get; set; }
        /// <summary>
        /// Mã y tế cá nhân của Mẹ
        /// </summary>
        public string maYTeMe { get; set; }

        /// <summary>
        /// là người chăm sóc 
        /// 0: không
        /// 1: có
        /// </summary>
        public int? nguoiChamSocChinh { get; set; }
        /// <summary>
        /// quan hệ người chăm sóc
        /// 0. Chủ hộ
        /// 1. Vợ
        /// 2. Chồng
        /// 3. Con
        /// 4. Cha/Me
        /// 5. Cháu
        /// 6. Dâu/Rể
        /// 7. Bà nội
        /// 8. Ông nội
        /// 9. Bà ngoại
        /// 10.Ông ngoại
        /// </summary>
        public short? quanHeNguoiChamSoc { get; set; }

        /// <summary>
        /// số điện thoại cố định của người chăm sóc
        /// </summary>
        public string dienThoaiCoDinhNCSC { get; set; }
        /// <summary>
        /// số điện thoại đi động của người chăm sóc
        /// </summary>
        public string dienThoaiDiDDongNCSC { get; set; }
        /// <summary>
        /// Số mũi uốn ván mẹ đã tiêm
        /// </summary>
        public int soMuiUonVanMeTiem { get; set; }
        /// <summary>
        /// trạng thái
        /// 0: Bị xóa hoặc update IsActive = 0
        /// 1: cập nhật
        /// 2: chưa cập nhật
        /// </summary>
        public int trangThai { get; set; }
    }

    /// <summary>
    /// Child injection entry; its date follows the same ddMMyyyy rule.
    /// </summary>
    public class TiemChungTreEm
    {
        /// <summary>
        /// Mã bệnh
        /// </summary>
        public int maBenh { get; set; }

        /// <summary>
        /// Mã vacxin
        /// </summary>
        public int maVacxin { get; set; }

        /// <summary>
        /// Loại vacxin
        /// </summary>
        public int loaiVacxin { get; set; }

        /// <summary>
        /// Lần tiêm
        /// </summary>
        public int lanTiem { get; set; }

        /// <summary>
        /// Ngày chủng ngừa ddMMyyyy
        /// </summary>
        public string ngayChungNgua { get; set; }

        /// <summary>
        /// Phản ứng sau tiêm chủng
        /// </summary>
        public string phanUngSauTiem { get; set; }
    }

    /// <summary>
    /// Tetanus injection for a pregnant mother; UV is the dose number.
    /// </summary>
    public class TiemChungVacxinUonVan
    {
        /// <summary>
        /// Mũi UV thứ mấy
        /// </summary>
        public int UV { get; set; }

        /// <summary>
        /// Mẹ đang mang thai tháng thứ mấy
        /// </summary>
        public int thangThai { get; set; }

        /// <summary>
        /// Ngày tiêm ddMMyyyy
        /// </summary>
        public string ngayTiem { get; set; }

        /// <summary>
        /// Phản ứng sau tiêm
        /// </summary>
        public string phanUngSauTiem { get; set; }
    }
}
