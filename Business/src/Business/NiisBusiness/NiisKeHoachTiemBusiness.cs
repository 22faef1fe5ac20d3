/*
 * Lists and updates the vaccination plans (ke_hoach_tiem) of one facility. Search builds raw
 * Oracle SQL for Dapper and appends optional filters to a shared StringBuilder. It runs one paged
 * query and one count query over the same filtered grouping, so the page contents and the total
 * agree. Tranform turns a flat DoiTuongBO, which holds caregiver and pregnancy fields as columns,
 * into one that carries those as lists. CapNhatThanhPhanBuoiTiem saves the letter signer on a plan
 * through the repository. It then replaces every staff-role row of that plan with an Entity
 * Framework Plus batch delete, followed by inserts through a separate business object.
 */
using Business.CommonBusiness.KeHoachTiem;
using Business.CommonBusiness.NiisBO;
using Business.Exceptions;
using DAL.Repository;
using Dapper;
using Model.TCMR;
using Newtonsoft.Json;
using Business.DTO;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Z.EntityFramework.Plus;

namespace Business.Business.NiisBusiness
{
    /// <summary>
    /// lớp xử lý business
    /// </summary>
    public partial class NiisKeHoachTiemBusiness : GenericBussiness<KE_HOACH_TIEM>
    {
        public NiisKeHoachTiemBusiness(Entities context = null)
            : base(context)
        {
            if (context == null)
            {
                context = new Entities();
            }
            // The repository is set here for KE_HOACH_TIEM. The Update and Save calls in
            // CapNhatThanhPhanBuoiTiem go through it, not through the inserting business object.
            repository = new GenericRepository<KE_HOACH_TIEM>();
        }

        /// <summary>
        /// Dates come in as dd/mm/yyyy strings and are parsed by Oracle TO_DATE, not in C#.
        /// pageNumber starts at 1. The result holds one page of plans plus the total number of
        /// matching plans, for the pager.
        /// </summary>
        public PagedList<KeHoachTiemBO> Search(string ngayBatDauTuNgay, string ngayBatDauToiNgay, int cosoId, int? trangThai, int pageNumber, int pageSize)
        {
            // Each query gets its own parameter set. Filter values must be added to both sets, but
            // skipCount and maxResultCount go only into paramsList, because the count query has no
            // offset or fetch clause.
            var paramsList = new DynamicParameters();
            var paramsListFirst = new DynamicParameters();

            // This text holds the extra AND clauses. string.Format drops it into the {0} slot of
            // both queries, so a filter added here narrows the page and the total in the same way.
            var stringBuider = new StringBuilder();

            if (!string.IsNullOrEmpty(ngayBatDauToiNgay))
            {
                // The upper bound is exclusive and adds one day, so any time on the end date still
                // matches. For an end date D, a plan starting at 17:00 on D is kept, and one
                // starting at 00:00 on D+1 is not.
                stringBuider.AppendLine($@" AND k.ngay_bat_dau < TO_DATE ( :ngayBatDauToiNgay, 'dd/mm/yyyy') + 1");
                paramsList.Add("ngayBatDauToiNgay", ngayBatDauToiNgay);
                paramsListFirst.Add("ngayBatDauToiNgay", ngayBatDauToiNgay);
            }
            // The filter uses NVL like the selected value, so rows with a null done value match
            // when trangThai is 0.
            if (trangThai.HasValue)
            {
                stringBuider.AppendLine($@" AND NVL(k.done,0) = :trangThai");
                paramsList.Add("trangThai", trangThai);
                paramsListFirst.Add("trangThai", trangThai);
            }

            // The inner subquery k2 makes one row per plan. It joins the plan's details, child
            // lists and subjects, and keeps only rows whose is_active is 0, which is the value new
            // rows get in CapNhatThanhPhanBuoiTiem. count(1) counts every child row as the total.
            // The sum counts children whose trang_thai is 3 or 4 as vaccinated. Because these are
            // inner joins, a plan with no matching child rows never appears. The outer level
            // left-joins the vaccines, so a plan with none is still listed. listagg joins the
            // vaccine names, sorted and comma-separated.
            string query = string.Format(@"select 
                                k2.ke_hoach_tiem_id as KeHoachTiemId,
                                to_char(k2.ngay_bat_dau, 'dd/mm/yyyy') as NgayBatDau,
                                k2.so_ngay_tiem as SoNgayTiem,
                                k2.loai_ke_hoach as LoaiKeHoach,
                                k2.hinh_thuc_tiem_chung as HinhThucTiemChung,
                                k2.dia_diem_tiem as DiaDiemTiem,
                                k2.done as HoanThanh,
                                k2.tong_doi_tuong_da_tiem as TongDoiTuongDaTiem,
                                k2.tong_doi_tuong as TongDoiTuong,
                                listagg(to_char(v.ten_vacxin), ', ') within group (order by v.ten_vacxin) as vacxin
                             from (SELECT k.ke_hoach_tiem_id ,
                                 k.ngay_bat_dau ,
                                 k.so_ngay_tiem ,
                                 k.loai_ke_hoach,
                                 k.hinh_thuc_tiem_chung,
                                 k.dia_diem_tiem ,
                                 NVL(k.done,0) as done,
                                 sum (case when (dstt.trang_thai = 3 or dstt.trang_thai = 4) then 1 else 0 end) as tong_doi_tuong_da_tiem,
                                 count (1) as tong_doi_tuong     
                            FROM ke_hoach_tiem k
                                 JOIN ke_hoach_tiem_chi_tiet kct
                                    ON k.ke_hoach_tiem_id = kct.ke_hoach_tiem_id
                                 JOIN danh_sach_tre_tiem dstt
                                    ON dstt.ke_hoach_tiem_chi_tiet_id =
                                          kct.ke_hoach_tiem_chi_tiet_id
                                 JOIN doi_tuong_2 d ON dstt.doi_tuong_id = d.doi_tuong_2_id          
                            WHERE     k.is_active = 0
                                 AND kct.is_active = 0
                                 AND dstt.is_active = 0
                                 AND d.is_active = 0                                         
                                 AND k.co_so_id = :cosoId
                                 AND k.ngay_bat_dau >= TO_DATE ( :ngayBatDauTuNgay, 'dd/mm/yyyy')
                                 {0}
                            Group by k.ke_hoach_tiem_id, k.ngay_bat_dau, k.so_ngay_tiem, k.loai_ke_hoach, k.hinh_thuc_tiem_chung, k.dia_diem_tiem, k.done) k2 
                            LEFT JOIN ke_hoach_tiem_vacxin kv
                                    on k2.ke_hoach_tiem_id = kv.ke_hoach_tiem_id and kv.is_active = 0
                                 LEFT JOIN vacxin_2 v
                                    on kv.vacxin_id = v.vacxin_id and v.is_active = 0
                            group by 
                                k2.ke_hoach_tiem_id,
                                k2.ngay_bat_dau,
                                k2.so_ngay_tiem ,
                                k2.loai_ke_hoach ,
                                k2.hinh_thuc_tiem_chung ,
                                k2.dia_diem_tiem ,
                                k2.done,
                                k2.tong_doi_tuong_da_tiem,
                                k2.tong_doi_tuong
                            order by k2.ngay_bat_dau desc, k2.ke_hoach_tiem_id desc
                            offset :skipCount rows
                            fetch next :maxResultCount rows only", stringBuider);

            // The facility and the start bound are required parts of the query, so they are added
            // to both sets unconditionally, here and again for the count.
            paramsList.Add("cosoId", cosoId);
            paramsList.Add("ngayBatDauTuNgay", ngayBatDauTuNgay);
            // The offset is derived from the page number. pageNumber 3 with pageSize 20 gives
            // skipCount 40, so rows 41 to 60 are returned. Sorting by start date and then plan id,
            // both descending, keeps the order stable across pages.
            paramsList.Add("skipCount", (pageNumber - 1) * pageSize);
            paramsList.Add("maxResultCount", pageSize);
            // Dapper maps each column alias, such as KeHoachTiemId or HoanThanh, to the
            // KeHoachTiemBO property of the same name. Changing an alias breaks that mapping.
            var result = this.Query<KeHoachTiemBO>(query, paramsList).ToList();


            // The count wraps the same grouped query without ordering or paging, so it counts
            // plans rather than children or vaccines. Any change to the joins, filters or grouping
            // of the paged query has to be made here too, or TotalItem will disagree with the
            // pages.
            string queryFirst = string.Format(@"select 
                                    COUNT(1)
                                 from (select 1
                                 from (SELECT k.ke_hoach_tiem_id ,
                                 k.ngay_bat_dau ,
                                 k.so_ngay_tiem ,
                                 k.loai_ke_hoach,
                                 k.hinh_thuc_tiem_chung,
                                 k.dia_diem_tiem ,
                                 NVL(k.done,0) as done,
                                 sum (case when (dstt.trang_thai = 3 or dstt.trang_thai = 4) then 1 else 0 end) as tong_doi_tuong_da_tiem,
                                 count (1) as tong_doi_tuong     
                            FROM ke_hoach_tiem k
                                 JOIN ke_hoach_tiem_chi_tiet kct
                                    ON k.ke_hoach_tiem_id = kct.ke_hoach_tiem_id
                                 JOIN danh_sach_tre_tiem dstt
                                    ON dstt.ke_hoach_tiem_chi_tiet_id =
                                          kct.ke_hoach_tiem_chi_tiet_id
                                 JOIN doi_tuong_2 d ON dstt.doi_tuong_id = d.doi_tuong_2_id          
                            WHERE     k.is_active = 0
                                 AND kct.is_active = 0
                                 AND dstt.is_active = 0
                                 AND d.is_active = 0                                         
                                 AND k.co_so_id = :cosoId
                                 AND k.ngay_bat_dau >= TO_DATE ( :ngayBatDauTuNgay, 'dd/mm/yyyy')
                                 {0}
                            Group by k.ke_hoach_tiem_id, k.ngay_bat_dau, k.so_ngay_tiem, k.loai_ke_hoach, k.hinh_thuc_tiem_chung, k.dia_diem_tiem, k.done) k2 
                            LEFT JOIN ke_hoach_tiem_vacxin kv
                                    on k2.ke_hoach_tiem_id = kv.ke_hoach_tiem_id and kv.is_active = 0
                                 LEFT JOIN vacxin_2 v
                                    on kv.vacxin_id = v.vacxin_id and v.is_active = 0
                            group by 
                                k2.ke_hoach_tiem_id,
                                k2.ngay_bat_dau,
                                k2.so_ngay_tiem ,
                                k2.loai_ke_hoach ,
                                k2.hinh_thuc_tiem_chung ,
                                k2.dia_diem_tiem ,
                                k2.done,
                                k2.tong_doi_tuong_da_Tiem,
                                k2.tong_doi_tuong)", stringBuider);


            paramsListFirst.Add("cosoId", cosoId);
            paramsListFirst.Add("ngayBatDauTuNgay", ngayBatDauTuNgay);

            // QueryFirst<int> reads the single COUNT value. When nothing matches it is 0, and
            // DataList is then an empty list.
            var totalItem = this.QueryFirst<int>(queryFirst, paramsListFirst);
            // PageNumber and PageSize are echoed back unchanged, so the caller can work out the
            // page count from TotalItem.
            return new PagedList<KeHoachTiemBO>()
            {
                DataList = result,
                TotalItem = totalItem,
                PageNumber = pageNumber,
                PageSize = pageSize
            };
        }

        /// <summary>
        /// Scalar fields are copied one by one into a new object. The flat mother, father and
        /// guardian columns become DS_NGUOI_CHAM_SOC, and the single pregnancy record becomes
        /// DS_LICH_SU_MANG_THAI. The input object is not modified.
        /// </summary>
        public DoiTuongBO Tranform(DoiTuongBO doiTuongBO)
        {
            var outPut = new DoiTuongBO
            {
                DOI_TUONG_ID = doiTuongBO.DOI_TUONG_ID,
                MA_DOI_TUONG = doiTuongBO.MA_DOI_TUONG,
                HO_TEN = doiTuongBO.HO_TEN,
                HO_TEN_EN = doiTuongBO.HO_TEN_EN,
                NGAY_SINH = doiTuongBO.NGAY_SINH,
                DT_NGAY_SINH = doiTuongBO.DT_NGAY_SINH,
                GIOI_TINH = doiTuongBO.GIOI_TINH,
                DAN_TOC_ID = doiTuongBO.DAN_TOC_ID,
                TEN_DAN_TOC = doiTuongBO.TEN_DAN_TOC,
                SO_DIEN_THOAI = doiTuongBO.SO_DIEN_THOAI,
                CMND = doiTuongBO.CMND,
                THE_BHYT = doiTuongBO.THE_BHYT,
                GHI_CHU = doiTuongBO.GHI_CHU,
                HO_KHAU_TINH_ID = doiTuongBO.HO_KHAU_TINH_ID,
                HO_KHAU_HUYEN_ID = doiTuongBO.HO_KHAU_HUYEN_ID,
                HO_KHAU_XA_ID = doiTuongBO.HO_KHAU_XA_ID,
                HO_KHAU_THON_AP_ID = doiTuongBO.HO_KHAU_THON_AP_ID,
                HO_KHAU_DIA_CHI = doiTuongBO.HO_KHAU_DIA_CHI,
                HO_KHAU_TEN_TINH = doiTuongBO.HO_KHAU_TEN_TINH,
                HO_KHAU_TEN_HUYEN = doiTuongBO.HO_KHAU_TEN_HUYEN,
                HO_KHAU_TEN_XA = doiTuongBO.HO_KHAU_TEN_XA,
                HO_KHAU_TEN_THON_AP = doiTuongBO.HO_KHAU_TEN_THON_AP,
                TAM_TRU_TINH_ID = doiTuongBO.TAM_TRU_TINH_ID,
                TAM_TRU_HUYEN_ID = doiTuongBO.TAM_TRU_HUYEN_ID,
                TAM_TRU_XA_ID = doiTuongBO.TAM_TRU_XA_ID,
                TAM_TRU_THON_AP_ID = doiTuongBO.TAM_TRU_THON_AP_ID,
                TAM_TRU_DIA_CHI = doiTuongBO.TAM_TRU_DIA_CHI,
                TAM_TRU_TEN_TINH = doiTuongBO.TAM_TRU_TEN_TINH,
                TAM_TRU_TEN_HUYEN = doiTuongBO.TAM_TRU_TEN_HUYEN,
                TAM_TRU_TEN_XA = doiTuongBO.TAM_TRU_TEN_XA,
                TAM_TRU_TEN_THON_AP = doiTuongBO.TAM_TRU_TEN_THON_AP,
                TIEM_CHUNG_DAY_DU = doiTuongBO.TIEM_CHUNG_DAY_DU,
                NGAY_TIEM_CHUNG_DAY_DU = doiTuongBO.NGAY_TIEM_CHUNG_DAY_DU,
                SO_MUI_UVSS_ME_TIEM = doiTuongBO.SO_MUI_UVSS_ME_TIEM,
                TRE_DUOC_BAO_VE_UVSS = doiTuongBO.TRE_DUOC_BAO_VE_UVSS,
                NGAY_BVUVSS = doiTuongBO.NGAY_BVUVSS,
            };
            // The list is created before any checks, so the output never has a null caregiver
            // list, even when no caregiver name is set.
            outPut.DS_NGUOI_CHAM_SOC = new List<NGUOI_CHAM_SOC>();

            // A caregiver entry is added only when the name is not null. An empty string still
            // produces an entry, while the other fields of that person may be null.
            if (doiTuongBO.TEN_ME != null)
            {
                var nguoiChamSocMe = new NGUOI_CHAM_SOC
                {
                    HO_TEN = doiTuongBO.TEN_ME,
                    NAM_SINH = doiTuongBO.NAM_SINH_ME,
                    CMND = doiTuongBO.CMT_ME,
                    SO_DIEN_THOAI = doiTuongBO.DIEN_THOAI_ME,
                    QUAN_HE = (short)QuanHe.ME
                };
                // NGUOI_CHAM_SOC picks which relation is the default. If both parents are named
                // and NGUOI_CHAM_SOC equals QuanHe.BO, the list holds the mother with MAC_DINH 0
                // and then the father with MAC_DINH 1.
                if (doiTuongBO.NGUOI_CHAM_SOC == (int)QuanHe.ME)
                {
                    nguoiChamSocMe.MAC_DINH = 1; //là
                }
                else
                {
                    nguoiChamSocMe.MAC_DINH = 0;// không
                }
                outPut.DS_NGUOI_CHAM_SOC.Add(nguoiChamSocMe);
            }
            // Entries are appended in a fixed order: mother, then father, then other guardian.
            // Consumers that index the list see that order.
            if (doiTuongBO.TEN_BO != null)
            {
                var nguoiChamSocBo = new NGUOI_CHAM_SOC
                {
                    HO_TEN = doiTuongBO.TEN_BO,
                    NAM_SINH = doiTuongBO.NAM_SINH_BO,
                    CMND = doiTuongBO.CMT_BO,
                    SO_DIEN_THOAI = doiTuongBO.DIEN_THOAI_BO,
                    QUAN_HE = (short)QuanHe.BO
                };
                if (doiTuongBO.NGUOI_CHAM_SOC == (int)QuanHe.BO)
                {
                    nguoiChamSocBo.MAC_DINH = 1; //là
                }
                else
                {
                    nguoiChamSocBo.MAC_DINH = 0;// không
                }
                outPut.DS_NGUOI_CHAM_SOC.Add(nguoiChamSocBo);
            }
            // The other-guardian entry uses the NGUOI_BAO_HO fields and is stored with QUAN_HE set
            // to GIAM_HO_KHAC.
            if (doiTuongBO.TEN_NGUOI_BAO_HO != null)
            {
                var nguoiChamSocKhacBaoHo = new NGUOI_CHAM_SOC
                {
                    HO_TEN = doiTuongBO.TEN_NGUOI_BAO_HO,
                    NAM_SINH = doiTuongBO.NAM_SINH_NGUOI_BAO_HO,
                    CMND = doiTuongBO.CMT_NGUOI_BAO_HO,
                    SO_DIEN_THOAI = doiTuongBO.DIEN_THOAI_NGUOI_BAO_HO,
                    QUAN_HE = (short)QuanHe.GIAM_HO_KHAC
                };
                if (doiTuongBO.NGUOI_CHAM_SOC == (int)QuanHe.GIAM_HO_KHAC)
                {
                    nguoiChamSocKhacBaoHo.MAC_DINH = 1; //là
                }
                else
                {
                    nguoiChamSocKhacBaoHo.MAC_DINH = 0;// không
                }
                outPut.DS_NGUOI_CHAM_SOC.Add(nguoiChamSocKhacBaoHo);
            }
            // This list is likewise never null. It holds at most one record, because the flat
            // input carries only one pregnancy.
            outPut.DS_LICH_SU_MANG_THAI = new List<LichSuMangThaiBO>();

            // A pregnancy entry is built only for a positive id. An id of 0 or below is taken as
            // no record, and the other pregnancy fields are then ignored.
            if (doiTuongBO.LICH_SU_MANG_THAI_ID > 0)
            {
                var lichSuMangThai = new LichSuMangThaiBO
                {
                    LICH_SU_MANG_THAI_ID = doiTuongBO.LICH_SU_MANG_THAI_ID,
                    MA_DOI_TUONG = doiTuongBO.MA_DOI_TUONG,
                    LAN_MANG_THAI = doiTuongBO.LAN_MANG_THAI,
                    NGAY_MANG_THAI = doiTuongBO.NGAY_MANG_THAI,
                    TRANG_THAI = doiTuongBO.TRANG_THAI_LS_MANG_THAI,
                    NGAY_SINH_EM_BE = doiTuongBO.NGAY_SINH_EM_BE

                };
                outPut.DS_LICH_SU_MANG_THAI.Add(lichSuMangThai);
            }
            return outPut;
        }

        /// <summary>
        /// Cap nhat thanh phan buoi tiem
        /// </summary>
        /// <param name="keHoachTiemId"></param>
        /// <param name="thanhPhanBuoiTiem"></param>
        /// <param name="coSoId"></param>
        public void CapNhatThanhPhanBuoiTiem(long coSoId, long keHoachTiemId, CapNhatThanhPhanBuoiTiemInputDto thanhPhanBuoiTiem)
        {
            var thanhPhanBuoiTiemBusiness = GetBusiness<ThanhPhanBuoiTiemNewBusiness>();
            var keHoachTiemBusiness = GetBusiness<NiisKeHoachTiemBusiness>();
            // The lookup matches both the plan id and the facility. A plan that belongs to another
            // facility is treated as missing and leads to the exception below.
            var info = context.KE_HOACH_TIEM.Where(x => x.KE_HOACH_TIEM_ID == keHoachTiemId && x.CO_SO_ID == coSoId).FirstOrDefault();

            if (info != null)
            {
                // The signer is written and saved before the staff rows are replaced. Its Save is
                // separate from the Save that writes the inserted rows.
                info.NGUOI_KY_THU_MOI = thanhPhanBuoiTiem.KyThuMoi;
                repository.Update(info);
                repository.Save();


                // This Entity Framework Plus batch delete runs directly in the database and
                // removes every staff row of the plan, whatever its IS_ACTIVE value. The loops
                // below then rebuild the full set, so the input must list all staff, not only the
                // changes.
                context.THANH_PHAN_BUOI_TIEM.Where(x => x.KE_HOACH_TIEM_ID == keHoachTiemId).Delete();

                // Each id in the four role lists becomes one row with that list's role. The same
                // id in two lists gives two rows with different roles. A repeated id within one
                // list gives duplicate rows.
                foreach (var id in thanhPhanBuoiTiem.TiepDon)
                {
                    var thanhPhanBuoiTiemObj = new THANH_PHAN_BUOI_TIEM();
                    thanhPhanBuoiTiemObj.CAN_BO_ID = id;
                    thanhPhanBuoiTiemObj.KE_HOACH_TIEM_ID = keHoachTiemId;
                    thanhPhanBuoiTiemObj.VAI_TRO = (short)VaiTroThanhPhanBuoiTiem.tiepDon;
                    thanhPhanBuoiTiemObj.IS_ACTIVE = 0;
                    thanhPhanBuoiTiemBusiness.Insert(thanhPhanBuoiTiemObj);
                }
                foreach (var id in thanhPhanBuoiTiem.KhamSangLoc)
                {
                    var thanhPhanBuoiTiemObj = new THANH_PHAN_BUOI_TIEM();
                    thanhPhanBuoiTiemObj.CAN_BO_ID = id;
                    thanhPhanBuoiTiemObj.KE_HOACH_TIEM_ID = keHoachTiemId;
                    thanhPhanBuoiTiemObj.VAI_TRO = (short)VaiTroThanhPhanBuoiTiem.khamSangLoc;
                    thanhPhanBuoiTiemObj.IS_ACTIVE = 0;
                    thanhPhanBuoiTiemBusiness.Insert(thanhPhanBuoiTiemObj);
                }
                foreach (var id in thanhPhanBuoiTiem.ThucHienTiem)
                {
                    var thanhPhanBuoiTiemObj = new THANH_PHAN_BUOI_TIEM();
                    thanhPhanBuoiTiemObj.CAN_BO_ID = id;
                    thanhPhanBuoiTiemObj.KE_HOACH_TIEM_ID = keHoachTiemId;
                    thanhPhanBuoiTiemObj.VAI_TRO = (short)VaiTroThanhPhanBuoiTiem.thucHienTiem;
                    thanhPhanBuoiTiemObj.IS_ACTIVE = 0;
                    thanhPhanBuoiTiemBusiness.Insert(thanhPhanBuoiTiemObj);
                }
                foreach (var id in thanhPhanBuoiTiem.TheoDoiSauTiem)
                {
                    var thanhPhanBuoiTiemObj = new THANH_PHAN_BUOI_TIEM();
                    thanhPhanBuoiTiemObj.CAN_BO_ID = id;
                    thanhPhanBuoiTiemObj.KE_HOACH_TIEM_ID = keHoachTiemId;
                    thanhPhanBuoiTiemObj.VAI_TRO = (short)VaiTroThanhPhanBuoiTiem.theoDoiSauTiem;
                    thanhPhanBuoiTiemObj.IS_ACTIVE = 0;
                    thanhPhanBuoiTiemBusiness.Insert(thanhPhanBuoiTiemObj);
                }
                // Exactly one person-in-charge row is always inserted, using whatever value
                // PhuTrach holds, unlike the role lists, which may add none.
                var thanhPhanBuoiTiemPhuTrachObj = new THANH_PHAN_BUOI_TIEM();
                thanhPhanBuoiTiemPhuTrachObj.CAN_BO_ID = thanhPhanBuoiTiem.PhuTrach;
                thanhPhanBuoiTiemPhuTrachObj.KE_HOACH_TIEM_ID = keHoachTiemId;
                thanhPhanBuoiTiemPhuTrachObj.VAI_TRO = (short)VaiTroThanhPhanBuoiTiem.phuTrach;
                thanhPhanBuoiTiemPhuTrachObj.IS_ACTIVE = 0;
                thanhPhanBuoiTiemBusiness.Insert(thanhPhanBuoiTiemPhuTrachObj);
                // The inserts are staged through thanhPhanBuoiTiemBusiness, and this one Save
                // writes all of them.
                thanhPhanBuoiTiemBusiness.Save();
            }
            else
            {
                // A missing plan raises a user-facing error whose message is shown to the user in
                // Vietnamese. Nothing is deleted or saved in that case.
                throw new UserFriendlyException("Kế hoạch tiêm không tồn tại hoặc đã bị xóa");
            }

        }
    }
}
