/*
 * Sets the dose order number on the given vaccine entry and returns that same object. It loads the
 * list entry and its person, then either counts earlier doses of one kind and adds one, or adds
 * one to the highest recorded order for that vaccine.
 */
using System.Linq;
using System;
using Model.TCMR;
using Business.CommonBusiness.KeHoachTiem;
using Business.CommonBusiness.NiisBO;
using System.Data.Entity;
using Z.EntityFramework.Plus;
using Business.CommonBusiness;
using System.Threading.Tasks;
using Model;
using Oracle.ManagedDataAccess.Client;
using System.Data;
using MongoDB.Bson;
using MongoDB.Driver;
using System.Web;

namespace Business.Business.NiisBusiness
{
    public partial class NiisKeHoachTiemBusiness : GenericBussiness<KE_HOACH_TIEM>
    {
        public async Task<DanhSachVacxinTiemDto> TinhToanThuTuMuiTiem(long ke_hoach_tiem_id, long danh_sach_tre_tiem_id, DanhSachVacxinTiemDto vacxinTiem)
        {
            // First throws if no active row has this id, so a missing or inactive entry stops the
            // method here.
            var danh_sach_tre_tiem = context.DANH_SACH_TRE_TIEM.Where(x => x.IS_ACTIVE == Constants.IS_ACTIVE && x.DANH_SACH_TRE_TIEM_ID == danh_sach_tre_tiem_id).First();

            var LichSuTiem2Business = GetBusiness<LichSuTiem2Business>();
            var DoiTuong2Business = GetBusiness<DoiTuong2Business>();
            var VacXin2Business = GetBusiness<VacXin2Business>();
            var doi_tuong = await DoiTuong2Business.GetDoiTuongByIdNonTrackingState(danh_sach_tre_tiem.DOI_TUONG_ID);
            if(doi_tuong.GIOI_TINH == 1)
            {
                // Age in years uses a mean year of 365.242199 days; for example, 4383 days gives
                // about 12.0003, which passes.
                if((DateTime.Now - (DateTime)doi_tuong.NGAY_SINH).TotalDays / 365.242199 >= 12)
                {
                    if(VacXin2Business.KiemTraVacXinChuaDuyNhatKNUonVan(vacxinTiem.vacxin_id) > 0)
                    {
                        int so_mui_uv = LichSuTiem2Business.DemSoMuiUVPhuNuNew(doi_tuong.DOI_TUONG_2_ID).Value;
                        vacxinTiem.thu_tu_mui_tiem = so_mui_uv + 1;
                        return vacxinTiem;
                    }
                }
            }
            // This is the fallback for every case the branch above did not return from; for
            // example, a highest recorded order of 2 gives 3.
            vacxinTiem.thu_tu_mui_tiem = LichSuTiem2Business.GetMaxThuTuMuiDaTiem(doi_tuong.DOI_TUONG_2_ID, vacxinTiem.vacxin_id) + 1;
            return vacxinTiem;
        }
    }
}
