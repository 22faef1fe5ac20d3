// A stand-in for the remote calls these business classes make to the BCCS billing service
// (doReceiveRevenueGeneral) and to the TCDV software server (trial-plan registration). Neither
// server can be had here, and a billing service is not rebuilt: BCCS answers unpaid, so a sync
// or a debt-paid purchase is never confirmed, and the trial-plan call registers nothing.
using Business.CommonBusiness;
using Business.CommonBusiness.DichVuTCDV;

namespace Business.Business
{
    public partial class DaiLyBusiness
    {
        private RevenueInforDTO callServiceDoReceiveRevenueGeneralOnBCCSFull(RevenueInforDTO revenue)
        {
            revenue.responseCode = "1";
            return revenue;
        }

        private RevenueInforDTO callServiceDoReceiveRevenueGeneralOnBCCSFullTCDV(RevenueInforDTO revenue)
        {
            return callServiceDoReceiveRevenueGeneralOnBCCSFull(revenue);
        }
    }
}

namespace Business.Business.DichVuTCDV
{
    public partial class TcdvDichVuBusiness
    {
        private RevenueInforDTOCongNo callServiceDoReceiveRevenueGeneralOnBCCSCongNo(RevenueInforDTOCongNo revenue)
        {
            revenue.responseCode = "1";
            revenue.description = "BCCS không xác nhận giao dịch";
            return revenue;
        }

        private void DangKyGoiCuocTraiNghiemAPI(string ketQua, TcdvDichVu_PM_BO dichVu, string tenDangNhap, int soLuong)
        {
            log.Info(string.Format("Dang ky goi cuoc trai nghiem khong gui: {0}, {1}, {2}", tenDangNhap, dichVu.MA_DICH_VU, soLuong));
        }
    }
}
