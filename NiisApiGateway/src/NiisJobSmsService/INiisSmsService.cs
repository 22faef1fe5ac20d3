namespace NiisApiGateway.NiisJobSmsService {
    using System;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="NiisJobSmsService.INiisSmsService")]
    public interface INiisSmsService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INiisSmsService/GuiTinNhanKichHoat", ReplyAction="http://tempuri.org/INiisSmsService/GuiTinNhanKichHoatResponse")]
        void GuiTinNhanKichHoat(decimal DoiTuongId, string SoDienThoai, string NoiDung);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INiisSmsService/GuiTinNhanKichHoat", ReplyAction="http://tempuri.org/INiisSmsService/GuiTinNhanKichHoatResponse")]
        System.Threading.Tasks.Task GuiTinNhanKichHoatAsync(decimal DoiTuongId, string SoDienThoai, string NoiDung);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INiisSmsService/TaoBanGhiTinNhanMoiTiemTheoKeHoach", ReplyAction="http://tempuri.org/INiisSmsService/TaoBanGhiTinNhanMoiTiemTheoKeHoachResponse")]
        void TaoBanGhiTinNhanMoiTiemTheoKeHoach(decimal KeHoachTiemId, int XaId, decimal CoSoId, decimal NguoiTao);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INiisSmsService/TaoBanGhiTinNhanMoiTiemTheoKeHoach", ReplyAction="http://tempuri.org/INiisSmsService/TaoBanGhiTinNhanMoiTiemTheoKeHoachResponse")]
        System.Threading.Tasks.Task TaoBanGhiTinNhanMoiTiemTheoKeHoachAsync(decimal KeHoachTiemId, int XaId, decimal CoSoId, decimal NguoiTao);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INiisSmsService/TaoBanGhiTinNhanMoiTiemChoDoiTuong", ReplyAction="http://tempuri.org/INiisSmsService/TaoBanGhiTinNhanMoiTiemChoDoiTuongResponse")]
        void TaoBanGhiTinNhanMoiTiemChoDoiTuong(decimal DoiTuongId, decimal DanhSachTreTiemId, string[] ListSoDienThoaiNhanTin, System.DateTime NgayDuDinhTiem, int XaId, decimal CoSoId, decimal NguoiTao);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INiisSmsService/TaoBanGhiTinNhanMoiTiemChoDoiTuong", ReplyAction="http://tempuri.org/INiisSmsService/TaoBanGhiTinNhanMoiTiemChoDoiTuongResponse")]
        System.Threading.Tasks.Task TaoBanGhiTinNhanMoiTiemChoDoiTuongAsync(decimal DoiTuongId, decimal DanhSachTreTiemId, string[] ListSoDienThoaiNhanTin, System.DateTime NgayDuDinhTiem, int XaId, decimal CoSoId, decimal NguoiTao);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INiisSmsService/TaoBanGhiTinNhanMoiTiemKhiSuaMuiTiem", ReplyAction="http://tempuri.org/INiisSmsService/TaoBanGhiTinNhanMoiTiemKhiSuaMuiTiemResponse")]
        void TaoBanGhiTinNhanMoiTiemKhiSuaMuiTiem(decimal DanhSachTreTiemId, decimal DoiTuongId, int XaId, decimal CoSoId, decimal NguoiTao, short TrangThaiMoiTiemCu);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INiisSmsService/TaoBanGhiTinNhanMoiTiemKhiSuaMuiTiem", ReplyAction="http://tempuri.org/INiisSmsService/TaoBanGhiTinNhanMoiTiemKhiSuaMuiTiemResponse")]
        System.Threading.Tasks.Task TaoBanGhiTinNhanMoiTiemKhiSuaMuiTiemAsync(decimal DanhSachTreTiemId, decimal DoiTuongId, int XaId, decimal CoSoId, decimal NguoiTao, short TrangThaiMoiTiemCu);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INiisSmsService/GuiTinNhanMoiTiemChoDoiTuong", ReplyAction="http://tempuri.org/INiisSmsService/GuiTinNhanMoiTiemChoDoiTuongResponse")]
        void GuiTinNhanMoiTiemChoDoiTuong(decimal DoiTuongId, decimal DanhSachTreTiemId, string[] ListSoDienThoaiNhanTin, System.DateTime NgayDuDinhTiem, int XaId, decimal CoSoId, decimal NguoiTao);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INiisSmsService/GuiTinNhanMoiTiemChoDoiTuong", ReplyAction="http://tempuri.org/INiisSmsService/GuiTinNhanMoiTiemChoDoiTuongResponse")]
        System.Threading.Tasks.Task GuiTinNhanMoiTiemChoDoiTuongAsync(decimal DoiTuongId, decimal DanhSachTreTiemId, string[] ListSoDienThoaiNhanTin, System.DateTime NgayDuDinhTiem, int XaId, decimal CoSoId, decimal NguoiTao);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INiisSmsService/GuiTinNhanMoiTiemTaiDanhSachHenTiem", ReplyAction="http://tempuri.org/INiisSmsService/GuiTinNhanMoiTiemTaiDanhSachHenTiemResponse")]
        void GuiTinNhanMoiTiemTaiDanhSachHenTiem(ThongTinDoiTuongMoiTiem[] DanhSachDoiTuongMoiTiem, int XaId, decimal CoSoId, decimal NguoiTao);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INiisSmsService/GuiTinNhanMoiTiemTaiDanhSachHenTiem", ReplyAction="http://tempuri.org/INiisSmsService/GuiTinNhanMoiTiemTaiDanhSachHenTiemResponse")]
        System.Threading.Tasks.Task GuiTinNhanMoiTiemTaiDanhSachHenTiemAsync(ThongTinDoiTuongMoiTiem[] DanhSachDoiTuongMoiTiem, int XaId, decimal CoSoId, decimal NguoiTao);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INiisSmsService/TaoBanGhiTinNhanMoiTiemKhiChuyenLich", ReplyAction="http://tempuri.org/INiisSmsService/TaoBanGhiTinNhanMoiTiemKhiChuyenLichResponse")]
        void TaoBanGhiTinNhanMoiTiemKhiChuyenLich(decimal DoiTuongId, decimal DanhSachTreTiemIdOld, decimal DanhSachTreTiemIdNew, int XaId, decimal CoSoId, decimal NguoiTao);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INiisSmsService/TaoBanGhiTinNhanMoiTiemKhiChuyenLich", ReplyAction="http://tempuri.org/INiisSmsService/TaoBanGhiTinNhanMoiTiemKhiChuyenLichResponse")]
        System.Threading.Tasks.Task TaoBanGhiTinNhanMoiTiemKhiChuyenLichAsync(decimal DoiTuongId, decimal DanhSachTreTiemIdOld, decimal DanhSachTreTiemIdNew, int XaId, decimal CoSoId, decimal NguoiTao);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INiisSmsService/TaoBanGhiThongBaoHuyLichTiem", ReplyAction="http://tempuri.org/INiisSmsService/TaoBanGhiThongBaoHuyLichTiemResponse")]
        void TaoBanGhiThongBaoHuyLichTiem(decimal[] dsTreTiemDaXoa, string LyDoHuy, decimal CoSoId, decimal NguoiTao);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INiisSmsService/TaoBanGhiThongBaoHuyLichTiem", ReplyAction="http://tempuri.org/INiisSmsService/TaoBanGhiThongBaoHuyLichTiemResponse")]
        System.Threading.Tasks.Task TaoBanGhiThongBaoHuyLichTiemAsync(decimal[] dsTreTiemDaXoa, string LyDoHuy, decimal CoSoId, decimal NguoiTao);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INiisSmsService/TaoBanGhiThongBaoThayDoiNgayTiem", ReplyAction="http://tempuri.org/INiisSmsService/TaoBanGhiThongBaoThayDoiNgayTiemResponse")]
        void TaoBanGhiThongBaoThayDoiNgayTiem(decimal KeHoachTiemId, decimal CoSoId, decimal NguoiTao);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INiisSmsService/TaoBanGhiThongBaoThayDoiNgayTiem", ReplyAction="http://tempuri.org/INiisSmsService/TaoBanGhiThongBaoThayDoiNgayTiemResponse")]
        System.Threading.Tasks.Task TaoBanGhiThongBaoThayDoiNgayTiemAsync(decimal KeHoachTiemId, decimal CoSoId, decimal NguoiTao);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INiisSmsService/ThemMoiDoiTuongTheoDoi", ReplyAction="http://tempuri.org/INiisSmsService/ThemMoiDoiTuongTheoDoiResponse")]
        void ThemMoiDoiTuongTheoDoi(decimal doiTuongId, string dienThoai, string dienThoaiMe, string dienThoaiBo, string dienThoaiNguoiGiamHo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INiisSmsService/ThemMoiDoiTuongTheoDoi", ReplyAction="http://tempuri.org/INiisSmsService/ThemMoiDoiTuongTheoDoiResponse")]
        System.Threading.Tasks.Task ThemMoiDoiTuongTheoDoiAsync(decimal doiTuongId, string dienThoai, string dienThoaiMe, string dienThoaiBo, string dienThoaiNguoiGiamHo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INiisSmsService/TaoBanGhiTinNhanMoiTiemTheoKeHoachTiemCovid", ReplyAction="http://tempuri.org/INiisSmsService/TaoBanGhiTinNhanMoiTiemTheoKeHoachTiemCovidRespo" +
            "nse")]
        void TaoBanGhiTinNhanMoiTiemTheoKeHoachTiemCovid(decimal KeHoachTiemId, decimal CoSoId, decimal NguoiTao);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INiisSmsService/TaoBanGhiTinNhanMoiTiemTheoKeHoachTiemCovid", ReplyAction="http://tempuri.org/INiisSmsService/TaoBanGhiTinNhanMoiTiemTheoKeHoachTiemCovidRespo" +
            "nse")]
        System.Threading.Tasks.Task TaoBanGhiTinNhanMoiTiemTheoKeHoachTiemCovidAsync(decimal KeHoachTiemId, decimal CoSoId, decimal NguoiTao);
    }
}
