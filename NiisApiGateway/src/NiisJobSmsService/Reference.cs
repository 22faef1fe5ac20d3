namespace NiisApiGateway.NiisJobSmsService {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ThongTinDoiTuongMoiTiem", Namespace="http://schemas.datacontract.org/2004/07/Business.CommonBusiness.MongoDB")]
    [System.SerializableAttribute()]
    public class ThongTinDoiTuongMoiTiem : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal CoSoIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<decimal> DaiLyIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal DanhSachTreTiemIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DiaDiemTiemField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DienThoaiLienHeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal DoiTuongIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string GioHenTiemField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string HoTenField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<short> LoaiGioHenTiemField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<System.DateTime> NgayDuDinhTiemField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NgayGioHenTiemField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NgayHenTiemField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NoiDungField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SoDienThoaiField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string TenCoSoField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string TenKhangNguyenField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal CoSoId {
            get {
                return this.CoSoIdField;
            }
            set {
                if ((this.CoSoIdField.Equals(value) != true)) {
                    this.CoSoIdField = value;
                    this.RaisePropertyChanged("CoSoId");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<decimal> DaiLyID {
            get {
                return this.DaiLyIDField;
            }
            set {
                if ((this.DaiLyIDField.Equals(value) != true)) {
                    this.DaiLyIDField = value;
                    this.RaisePropertyChanged("DaiLyID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal DanhSachTreTiemID {
            get {
                return this.DanhSachTreTiemIDField;
            }
            set {
                if ((this.DanhSachTreTiemIDField.Equals(value) != true)) {
                    this.DanhSachTreTiemIDField = value;
                    this.RaisePropertyChanged("DanhSachTreTiemID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DiaDiemTiem {
            get {
                return this.DiaDiemTiemField;
            }
            set {
                if ((object.ReferenceEquals(this.DiaDiemTiemField, value) != true)) {
                    this.DiaDiemTiemField = value;
                    this.RaisePropertyChanged("DiaDiemTiem");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DienThoaiLienHe {
            get {
                return this.DienThoaiLienHeField;
            }
            set {
                if ((object.ReferenceEquals(this.DienThoaiLienHeField, value) != true)) {
                    this.DienThoaiLienHeField = value;
                    this.RaisePropertyChanged("DienThoaiLienHe");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal DoiTuongID {
            get {
                return this.DoiTuongIDField;
            }
            set {
                if ((this.DoiTuongIDField.Equals(value) != true)) {
                    this.DoiTuongIDField = value;
                    this.RaisePropertyChanged("DoiTuongID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string GioHenTiem {
            get {
                return this.GioHenTiemField;
            }
            set {
                if ((object.ReferenceEquals(this.GioHenTiemField, value) != true)) {
                    this.GioHenTiemField = value;
                    this.RaisePropertyChanged("GioHenTiem");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string HoTen {
            get {
                return this.HoTenField;
            }
            set {
                if ((object.ReferenceEquals(this.HoTenField, value) != true)) {
                    this.HoTenField = value;
                    this.RaisePropertyChanged("HoTen");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<short> LoaiGioHenTiem {
            get {
                return this.LoaiGioHenTiemField;
            }
            set {
                if ((this.LoaiGioHenTiemField.Equals(value) != true)) {
                    this.LoaiGioHenTiemField = value;
                    this.RaisePropertyChanged("LoaiGioHenTiem");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.DateTime> NgayDuDinhTiem {
            get {
                return this.NgayDuDinhTiemField;
            }
            set {
                if ((this.NgayDuDinhTiemField.Equals(value) != true)) {
                    this.NgayDuDinhTiemField = value;
                    this.RaisePropertyChanged("NgayDuDinhTiem");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string NgayGioHenTiem {
            get {
                return this.NgayGioHenTiemField;
            }
            set {
                if ((object.ReferenceEquals(this.NgayGioHenTiemField, value) != true)) {
                    this.NgayGioHenTiemField = value;
                    this.RaisePropertyChanged("NgayGioHenTiem");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string NgayHenTiem {
            get {
                return this.NgayHenTiemField;
            }
            set {
                if ((object.ReferenceEquals(this.NgayHenTiemField, value) != true)) {
                    this.NgayHenTiemField = value;
                    this.RaisePropertyChanged("NgayHenTiem");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string NoiDung {
            get {
                return this.NoiDungField;
            }
            set {
                if ((object.ReferenceEquals(this.NoiDungField, value) != true)) {
                    this.NoiDungField = value;
                    this.RaisePropertyChanged("NoiDung");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SoDienThoai {
            get {
                return this.SoDienThoaiField;
            }
            set {
                if ((object.ReferenceEquals(this.SoDienThoaiField, value) != true)) {
                    this.SoDienThoaiField = value;
                    this.RaisePropertyChanged("SoDienThoai");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TenCoSo {
            get {
                return this.TenCoSoField;
            }
            set {
                if ((object.ReferenceEquals(this.TenCoSoField, value) != true)) {
                    this.TenCoSoField = value;
                    this.RaisePropertyChanged("TenCoSo");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TenKhangNguyen {
            get {
                return this.TenKhangNguyenField;
            }
            set {
                if ((object.ReferenceEquals(this.TenKhangNguyenField, value) != true)) {
                    this.TenKhangNguyenField = value;
                    this.RaisePropertyChanged("TenKhangNguyen");
                }
            }
        }
        
        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            global::System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

namespace NiisApiGateway.NiisJobSmsService {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class NiisSmsServiceClient : System.ServiceModel.ClientBase<NiisApiGateway.NiisJobSmsService.INiisSmsService>, NiisApiGateway.NiisJobSmsService.INiisSmsService {
        
        public NiisSmsServiceClient() {
        }
        
        public NiisSmsServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public NiisSmsServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NiisSmsServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NiisSmsServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void GuiTinNhanKichHoat(decimal DoiTuongId, string SoDienThoai, string NoiDung) {
            base.Channel.GuiTinNhanKichHoat(DoiTuongId, SoDienThoai, NoiDung);
        }
        
        public System.Threading.Tasks.Task GuiTinNhanKichHoatAsync(decimal DoiTuongId, string SoDienThoai, string NoiDung) {
            return base.Channel.GuiTinNhanKichHoatAsync(DoiTuongId, SoDienThoai, NoiDung);
        }
        
        public void TaoBanGhiTinNhanMoiTiemTheoKeHoach(decimal KeHoachTiemId, int XaId, decimal CoSoId, decimal NguoiTao) {
            base.Channel.TaoBanGhiTinNhanMoiTiemTheoKeHoach(KeHoachTiemId, XaId, CoSoId, NguoiTao);
        }
        
        public System.Threading.Tasks.Task TaoBanGhiTinNhanMoiTiemTheoKeHoachAsync(decimal KeHoachTiemId, int XaId, decimal CoSoId, decimal NguoiTao) {
            return base.Channel.TaoBanGhiTinNhanMoiTiemTheoKeHoachAsync(KeHoachTiemId, XaId, CoSoId, NguoiTao);
        }
        
        public void TaoBanGhiTinNhanMoiTiemChoDoiTuong(decimal DoiTuongId, decimal DanhSachTreTiemId, string[] ListSoDienThoaiNhanTin, System.DateTime NgayDuDinhTiem, int XaId, decimal CoSoId, decimal NguoiTao) {
            base.Channel.TaoBanGhiTinNhanMoiTiemChoDoiTuong(DoiTuongId, DanhSachTreTiemId, ListSoDienThoaiNhanTin, NgayDuDinhTiem, XaId, CoSoId, NguoiTao);
        }
        
        public System.Threading.Tasks.Task TaoBanGhiTinNhanMoiTiemChoDoiTuongAsync(decimal DoiTuongId, decimal DanhSachTreTiemId, string[] ListSoDienThoaiNhanTin, System.DateTime NgayDuDinhTiem, int XaId, decimal CoSoId, decimal NguoiTao) {
            return base.Channel.TaoBanGhiTinNhanMoiTiemChoDoiTuongAsync(DoiTuongId, DanhSachTreTiemId, ListSoDienThoaiNhanTin, NgayDuDinhTiem, XaId, CoSoId, NguoiTao);
        }
        
        public void TaoBanGhiTinNhanMoiTiemKhiSuaMuiTiem(decimal DanhSachTreTiemId, decimal DoiTuongId, int XaId, decimal CoSoId, decimal NguoiTao, short TrangThaiMoiTiemCu) {
            base.Channel.TaoBanGhiTinNhanMoiTiemKhiSuaMuiTiem(DanhSachTreTiemId, DoiTuongId, XaId, CoSoId, NguoiTao, TrangThaiMoiTiemCu);
        }
        
        public System.Threading.Tasks.Task TaoBanGhiTinNhanMoiTiemKhiSuaMuiTiemAsync(decimal DanhSachTreTiemId, decimal DoiTuongId, int XaId, decimal CoSoId, decimal NguoiTao, short TrangThaiMoiTiemCu) {
            return base.Channel.TaoBanGhiTinNhanMoiTiemKhiSuaMuiTiemAsync(DanhSachTreTiemId, DoiTuongId, XaId, CoSoId, NguoiTao, TrangThaiMoiTiemCu);
        }
        
        public void GuiTinNhanMoiTiemChoDoiTuong(decimal DoiTuongId, decimal DanhSachTreTiemId, string[] ListSoDienThoaiNhanTin, System.DateTime NgayDuDinhTiem, int XaId, decimal CoSoId, decimal NguoiTao) {
            base.Channel.GuiTinNhanMoiTiemChoDoiTuong(DoiTuongId, DanhSachTreTiemId, ListSoDienThoaiNhanTin, NgayDuDinhTiem, XaId, CoSoId, NguoiTao);
        }
        
        public System.Threading.Tasks.Task GuiTinNhanMoiTiemChoDoiTuongAsync(decimal DoiTuongId, decimal DanhSachTreTiemId, string[] ListSoDienThoaiNhanTin, System.DateTime NgayDuDinhTiem, int XaId, decimal CoSoId, decimal NguoiTao) {
            return base.Channel.GuiTinNhanMoiTiemChoDoiTuongAsync(DoiTuongId, DanhSachTreTiemId, ListSoDienThoaiNhanTin, NgayDuDinhTiem, XaId, CoSoId, NguoiTao);
        }
        
        public void GuiTinNhanMoiTiemTaiDanhSachHenTiem(NiisApiGateway.NiisJobSmsService.ThongTinDoiTuongMoiTiem[] DanhSachDoiTuongMoiTiem, int XaId, decimal CoSoId, decimal NguoiTao) {
            base.Channel.GuiTinNhanMoiTiemTaiDanhSachHenTiem(DanhSachDoiTuongMoiTiem, XaId, CoSoId, NguoiTao);
        }
        
        public System.Threading.Tasks.Task GuiTinNhanMoiTiemTaiDanhSachHenTiemAsync(NiisApiGateway.NiisJobSmsService.ThongTinDoiTuongMoiTiem[] DanhSachDoiTuongMoiTiem, int XaId, decimal CoSoId, decimal NguoiTao) {
            return base.Channel.GuiTinNhanMoiTiemTaiDanhSachHenTiemAsync(DanhSachDoiTuongMoiTiem, XaId, CoSoId, NguoiTao);
        }
        
        public void TaoBanGhiTinNhanMoiTiemKhiChuyenLich(decimal DoiTuongId, decimal DanhSachTreTiemIdOld, decimal DanhSachTreTiemIdNew, int XaId, decimal CoSoId, decimal NguoiTao) {
            base.Channel.TaoBanGhiTinNhanMoiTiemKhiChuyenLich(DoiTuongId, DanhSachTreTiemIdOld, DanhSachTreTiemIdNew, XaId, CoSoId, NguoiTao);
        }
        
        public System.Threading.Tasks.Task TaoBanGhiTinNhanMoiTiemKhiChuyenLichAsync(decimal DoiTuongId, decimal DanhSachTreTiemIdOld, decimal DanhSachTreTiemIdNew, int XaId, decimal CoSoId, decimal NguoiTao) {
            return base.Channel.TaoBanGhiTinNhanMoiTiemKhiChuyenLichAsync(DoiTuongId, DanhSachTreTiemIdOld, DanhSachTreTiemIdNew, XaId, CoSoId, NguoiTao);
        }
        
        public void TaoBanGhiThongBaoHuyLichTiem(decimal[] dsTreTiemDaXoa, string LyDoHuy, decimal CoSoId, decimal NguoiTao) {
            base.Channel.TaoBanGhiThongBaoHuyLichTiem(dsTreTiemDaXoa, LyDoHuy, CoSoId, NguoiTao);
        }
        
        public System.Threading.Tasks.Task TaoBanGhiThongBaoHuyLichTiemAsync(decimal[] dsTreTiemDaXoa, string LyDoHuy, decimal CoSoId, decimal NguoiTao) {
            return base.Channel.TaoBanGhiThongBaoHuyLichTiemAsync(dsTreTiemDaXoa, LyDoHuy, CoSoId, NguoiTao);
        }
        
        public void TaoBanGhiThongBaoThayDoiNgayTiem(decimal KeHoachTiemId, decimal CoSoId, decimal NguoiTao) {
            base.Channel.TaoBanGhiThongBaoThayDoiNgayTiem(KeHoachTiemId, CoSoId, NguoiTao);
        }
        
        public System.Threading.Tasks.Task TaoBanGhiThongBaoThayDoiNgayTiemAsync(decimal KeHoachTiemId, decimal CoSoId, decimal NguoiTao) {
            return base.Channel.TaoBanGhiThongBaoThayDoiNgayTiemAsync(KeHoachTiemId, CoSoId, NguoiTao);
        }
        
        public void ThemMoiDoiTuongTheoDoi(decimal doiTuongId, string dienThoai, string dienThoaiMe, string dienThoaiBo, string dienThoaiNguoiGiamHo) {
            base.Channel.ThemMoiDoiTuongTheoDoi(doiTuongId, dienThoai, dienThoaiMe, dienThoaiBo, dienThoaiNguoiGiamHo);
        }
        
        public System.Threading.Tasks.Task ThemMoiDoiTuongTheoDoiAsync(decimal doiTuongId, string dienThoai, string dienThoaiMe, string dienThoaiBo, string dienThoaiNguoiGiamHo) {
            return base.Channel.ThemMoiDoiTuongTheoDoiAsync(doiTuongId, dienThoai, dienThoaiMe, dienThoaiBo, dienThoaiNguoiGiamHo);
        }
        
        public void TaoBanGhiTinNhanMoiTiemTheoKeHoachTiemCovid(decimal KeHoachTiemId, decimal CoSoId, decimal NguoiTao) {
            base.Channel.TaoBanGhiTinNhanMoiTiemTheoKeHoachTiemCovid(KeHoachTiemId, CoSoId, NguoiTao);
        }
        
        public System.Threading.Tasks.Task TaoBanGhiTinNhanMoiTiemTheoKeHoachTiemCovidAsync(decimal KeHoachTiemId, decimal CoSoId, decimal NguoiTao) {
            return base.Channel.TaoBanGhiTinNhanMoiTiemTheoKeHoachTiemCovidAsync(KeHoachTiemId, CoSoId, NguoiTao);
        }
    }
}
