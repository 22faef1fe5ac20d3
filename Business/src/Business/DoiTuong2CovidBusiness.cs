/*
 * Reads subject rows of DOI_TUONG_2_COVID in three ways. Single-row lookups run LINQ over All and
 * keep only rows whose IS_ACTIVE equals IS_ACTIVE.ACTIVE. A duplicate check builds parameterised
 * SQL and runs it through Query. A vaccination history comes from one of two SQL queries, chosen
 * by a flag. Both constructors create the repository over the same context the base class holds,
 * so repository work and the context reads here share one unit of work. The history method reads
 * the subject through that context first, because its IS_ACTIVE value decides which is_active rows
 * the SQL returns.
 */
using Business.CommonBusiness;
using DAL.Repository;
using Dapper;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Business.Business
{
    public partial class DoiTuong2CovidBusiness : GenericBussiness<DOI_TUONG_2_COVID>
    {
        /// <summary>
        /// Reset by the eHealth plan export before it sends a plan's subjects.
        /// </summary>
        public static int MaxOfSoLanTiemMui1Mui2Mui3;

        /// <summary>
        /// The base constructor runs first and sets this.context, so the repository built here is
        /// bound to that context; with no argument, whatever base(null) sets up is used.
        /// </summary>
        public DoiTuong2CovidBusiness(Entities context = null)
            : base(context)
        {
            repository = new DoiTuong2CovidRepository(this.context);
        }
        /// <summary>
        /// Same wiring as the other constructor, but the base class builds the context from the
        /// connection string before the repository is created over it.
        /// </summary>
        public DoiTuong2CovidBusiness(string connectionString) : base(connectionString)
        {
            repository = new DoiTuong2CovidRepository(this.context);
        }
        public DOI_TUONG_2_COVID GetDoiTuongByID(decimal DoiTuongID)
        {
            // Returns null when no row has this id with IS_ACTIVE equal to IS_ACTIVE.ACTIVE. If
            // more than one row qualifies, an arbitrary one is returned, since no ordering is
            // applied.
            return All.Where(o => o.DOI_TUONG_2_ID == DoiTuongID && o.IS_ACTIVE == IS_ACTIVE.ACTIVE).FirstOrDefault();
        }
        public DOI_TUONG_2_COVID GetDoiTuongByMaDoiTuong(string MaDoiTuong)
        {
            // Same rule as the lookup by id: only rows with IS_ACTIVE equal to IS_ACTIVE.ACTIVE
            // are considered, and null means not found.
            return All.Where(o => o.MA_DOI_TUONG == MaDoiTuong && o.IS_ACTIVE == IS_ACTIVE.ACTIVE).FirstOrDefault();
        }
        /// <summary>
        /// Returns null when no active row carries this HSSK_ID; with several matches an arbitrary
        /// one is returned, since nothing orders the rows.
        /// </summary>
        public DOI_TUONG_2_COVID GetDoiTuongByHsskID(decimal hsskID)
        {
            return All.Where(o => o.HSSK_ID == hsskID && o.IS_ACTIVE == IS_ACTIVE.ACTIVE).FirstOrDefault();
        }
        /// <summary>
        /// The card number is compared exactly as passed, with no trimming or lower-casing, unlike
        /// the name match in KiemTrungDoiTuong; null is returned when nothing active matches.
        /// </summary>
        public DOI_TUONG_2_COVID GetDoiTuongByTheBHYT(string TheBHYT)
        {
            return All.Where(o => o.THE_BHYT == TheBHYT && o.IS_ACTIVE == IS_ACTIVE.ACTIVE).FirstOrDefault();
        }

        /// <summary>
        /// Returns every row with is_active = 0 that matches the given subject's trimmed,
        /// lower-cased name, birth date, gender and registered tinh/huyen/xa ids, plus at most one
        /// caregiver name. An empty list means no duplicate was found.
        /// </summary>
        public List<DOI_TUONG_2_COVID> KiemTrungDoiTuong(DoiTuongBO doiTuongBO)
        {        
            // The text ends without a trailing space or newline, which is why each appended clause
            // begins with a space. LOWER on the column and ToLower on the value make the name
            // match case-insensitive, but the column itself is not trimmed.
            StringBuilder query = new StringBuilder(@"SELECT *
                              FROM DOI_TUONG_2_COVID
                             WHERE     is_active = 0
                                   AND LOWER (ho_ten) = :hoTen
                                   AND TRUNC (ngay_sinh) = TO_DATE ( :ngaySinh, 'dd/mm/yyyy')
                                   AND gioi_tinh = :gioiTinh
                                   AND tinh_dang_ky_id = :tinhDangKy
                                   AND huyen_dang_ky_id = :huyenDangKy
                                   AND xa_dang_ky_id = :xaDangKy");

            #region using DynamicParameters

            // Values are bound by name to the :name placeholders in the SQL rather than
            // concatenated, and each name added must match a placeholder spelled the same way.
            var parameters = new DynamicParameters();
            // TenDoiTuong must not be null, since Trim would throw before the query runs; for
            // example "  ABC " is sent as "abc".
            parameters.Add("hoTen", doiTuongBO.TenDoiTuong.Trim().ToLower());
            // Passed unchanged; the SQL converts it with TO_DATE and the dd/mm/yyyy mask, so a
            // value such as 05/03/2020 means 5 March 2020. TRUNC on ngay_sinh drops any stored
            // time of day, so only the day is compared.
            parameters.Add("ngaySinh", doiTuongBO.NgaySinh);
            parameters.Add("gioiTinh", doiTuongBO.GioiTinh);
            parameters.Add("tinhDangKy", doiTuongBO.TinhDangKyId);
            parameters.Add("huyenDangKy", doiTuongBO.HuyenDangKyId);
            parameters.Add("xaDangKy", doiTuongBO.XaDangKyId);

            // Only the first matching branch applies, and only when LoaiDoiTuong is 1 and the
            // chosen name is not blank. For example, LoaiDoiTuong 1 with NguoiChamSoc 2 and TenBo
            // "  ABC " adds ten_bo = "abc". Any other LoaiDoiTuong or NguoiChamSoc value, or a
            // blank name, adds no caregiver filter, so more rows can match.
            if (doiTuongBO.LoaiDoiTuong == 1 && doiTuongBO.NguoiChamSoc == 1 &&
                !String.IsNullOrWhiteSpace(doiTuongBO.TenMe))
            {
                query.AppendLine(" AND LOWER(ten_me) = :tenMe");
                parameters.Add("tenMe", doiTuongBO.TenMe.Trim().ToLower());
            }
            else if (doiTuongBO.LoaiDoiTuong == 1 && doiTuongBO.NguoiChamSoc == 2 &&
                !String.IsNullOrWhiteSpace(doiTuongBO.TenBo))
            {
                query.AppendLine(" AND LOWER(ten_bo) = :tenBo");
                parameters.Add("tenBo", doiTuongBO.TenBo.Trim().ToLower());
            }
            else if (doiTuongBO.LoaiDoiTuong == 1 && doiTuongBO.NguoiChamSoc == 3 &&
                !String.IsNullOrWhiteSpace(doiTuongBO.TenNguoiGiamHo))
            {
                // The clause targets the column ten_nguoi_bao_ho, but its value comes from
                // TenNguoiGiamHo.
                query.AppendLine(" AND LOWER(ten_nguoi_bao_ho) = :tenNguoiBaoHo");
                parameters.Add("tenNguoiBaoHo", doiTuongBO.TenNguoiGiamHo.Trim().ToLower());
            }

            string sqlDoiTuong = query.ToString();
            // Query runs the text command with the bound parameters; ToList materialises the rows,
            // so the caller gets a list it can count, empty when nothing matches.
            List<DOI_TUONG_2_COVID> lstDoiTuongInDb = this.Query<DOI_TUONG_2_COVID>(sqlDoiTuong, parameters, commandType: CommandType.Text).ToList();
            return lstDoiTuongInDb;

            #endregion

        }
        
        /// <summary>
        /// Returns a subject's vaccination history, either one row per dose when viewMode is true
        /// or one row per antigen entry otherwise. Rows come back empty rather than null when
        /// nothing matches.
        /// </summary>
        public List<LichSuTiemKhangNguyenBO> GetDsLichSuTiemChung(decimal doiTuongId, bool viewMode)
        {
            // Find looks up the subject by primary key through the shared context; only its
            // IS_ACTIVE value is used here.
            var itemDoiTuong = context.DOI_TUONG_2_COVID.Find(doiTuongId);
            // Stays "0" when the subject does not exist or its IS_ACTIVE is anything other than 1,
            // so the concatenated filter value is only ever "0" or "1". Both queries apply it to
            // the subject and to its lich_su_tiem_2 rows, so a subject with IS_ACTIVE 1 is shown
            // with doses whose is_active is also 1.
            var itemActive = "0";
            if (itemDoiTuong != null)
            {
                if (itemDoiTuong.IS_ACTIVE == 1)
                {
                    itemActive = "1";
                }
            }
            // Dose view, newest first. c1 is the facility recorded on the dose, and c2 is the
            // facility of the user in nguoi_tao, reached through dm_nguoidung. The LEFT JOINs keep
            // a dose when its facility, creator or lich_su_dpt_vgb_hib row is absent, filling
            // those columns with null. A dose linked to several lich_su_dpt_vgb_hib rows appears
            // once per linked row.
            if (viewMode)
            {

                string sqlv = @"SELECT l.lich_su_tiem_id,
                                             l.trang_thai_mui_tiem,
                                             l.vacxin_id,
                                             l.ngay_tiem,
                                             v.ten_vacxin,
                                             v.KHANG_NGUYEN AS DS_KHANG_NGUYEN,
                                             v.tcmr,
                                             v.DUONG_DUNG,
                                             l.thu_tu_mui_tiem,
                                             l.so_mui_uv,
                                             l.loai_co_so_tiem,
                                             l.co_so_id,
                                             c2.tencoso AS TEN_CO_SO_CAP_NHAT,
                                             c1.tencoso AS TEN_CO_SO,
                                             c1.TINH_ID,
                                             c1.HUYEN_ID,
                                             c1.XA_ID,
                                             c1.TENTINH AS TEN_TINH,
                                             c1.TENHUYEN AS TEN_HUYEN,
                                             c1.TENXA AS TEN_XA,
                                             l.DIA_DIEM_TIEM_KHAC,
                                             lsp.thu_tu_mui_tiem AS STT_DPT_VGB_HIB,
                                             v.covid
                                        FROM DOI_TUONG_2_COVID d
                                             JOIN lich_su_tiem_2 l ON d.doi_tuong_2_id = l.doi_tuong_id
                                             JOIN vacxin_2 v ON l.vacxin_id = v.vacxin_id
                                             LEFT JOIN (SELECT c.coso_id,
                                                               c.tencoso,
                                                               c.tinh_id,
                                                               c.huyen_id,
                                                               c.xa_id,
                                                               t.tentinh,
                                                               h.tenhuyen,
                                                               x.tenxa
                                                          FROM cosotiemchung c
                                                               LEFT JOIN tinh t ON c.tinh_id = t.tinh_id
                                                               LEFT JOIN huyen h ON c.huyen_id = h.huyen_id
                                                               LEFT JOIN xa x ON c.xa_id = x.xa_id
                                                         WHERE c.is_active = 0) c1
                                                ON l.co_so_id = c1.coso_id
                                             LEFT JOIN dm_nguoidung nd on l.nguoi_tao = nd.dm_nguoidung_id

                                             LEFT JOIN (SELECT c.coso_id,
                                                               c.tencoso,
                                                               c.tinh_id,
                                                               c.huyen_id,
                                                               c.xa_id,
                                                               t.tentinh,
                                                               h.tenhuyen,
                                                               x.tenxa
                                                          FROM cosotiemchung c
                                                               LEFT JOIN tinh t ON c.tinh_id = t.tinh_id
                                                               LEFT JOIN huyen h ON c.huyen_id = h.huyen_id
                                                               LEFT JOIN xa x ON c.xa_id = x.xa_id
                                                         WHERE c.is_active = 0) c2
                                                ON nd.coso_id = c2.coso_id

                                             LEFT JOIN lich_su_dpt_vgb_hib lsp
                                                ON l.lich_su_tiem_id = lsp.lich_su_tiem_id
                                       WHERE     d.is_active = " + itemActive + @"
                                             AND l.is_active = " + itemActive + @"
                                             AND v.is_active = 0
                                             AND d.doi_tuong_2_id = :doiTuongId
                                    ORDER BY l.ngay_tiem DESC";

                // doiTuongId is the only bound value; the is_active values were already written
                // into the SQL text above.
                var parametersV = new DynamicParameters();
                parametersV.Add("doiTuongId", doiTuongId);
                return Query<LichSuTiemKhangNguyenBO>(sqlv, parametersV, commandType: CommandType.Text).ToList();
            }

            // Antigen view, built from lich_su_tiem_khang_nguyen. Inner joins drop entries whose
            // antigen, dose or vaccine row is missing or filtered out, and only antigens with
            // is_active = 0 remain. ngay_tiem here comes from the antigen entry rather than the
            // dose. Rows are ordered oldest first, then by display order, antigen id, name and
            // stt, so entries for the same date stay grouped per antigen.
            string sql = @"SELECT l.lich_su_tiem_id,
                                                 l.trang_thai_mui_tiem,
                                                 l.vacxin_id,
                                                 kn.khangnguyen_id AS KHANG_NGUYEN_ID,
                                                 kn.tenkhangnguyen AS TEN_KHANG_NGUYEN,
                                                 lstkn.stt,
                                                 v.tcmr,v.DUONG_DUNG,
                                                 lstkn.ngay_tiem,
                                                 v.ten_vacxin,
                                                 l.loai_co_so_tiem,
                                                 l.co_so_id,
                                                 c1.tencoso AS TEN_CO_SO,
                                                 c1.TINH_ID,
                                                 c1.HUYEN_ID,
                                                 c1.XA_ID,
                                                 c1.TENTINH AS TEN_TINH,
                                                 c1.TENHUYEN AS TEN_HUYEN,
                                                 c1.TENXA AS TEN_XA,
                                                 l.DIA_DIEM_TIEM_KHAC,
                                                 v.covid
                                            FROM DOI_TUONG_2_COVID d
                                                 JOIN lich_su_tiem_khang_nguyen lstkn
                                                    ON d.doi_tuong_2_id = lstkn.doi_tuong_id
                                                 JOIN khangnguyen kn ON lstkn.khang_nguyen_id = kn.khangnguyen_id
                                                 JOIN lich_su_tiem_2 l ON lstkn.lich_su_tiem_id = l.lich_su_tiem_id
                                                 JOIN vacxin_2 v ON l.vacxin_id = v.vacxin_id
                                                 LEFT JOIN (SELECT c.coso_id,
                                                                   c.tencoso,
                                                                   c.tinh_id,
                                                                   c.huyen_id,
                                                                   c.xa_id,
                                                                   t.tentinh,
                                                                   h.tenhuyen,
                                                                   x.tenxa
                                                              FROM cosotiemchung c
                                                                   LEFT JOIN tinh t ON c.tinh_id = t.tinh_id
                                                                   LEFT JOIN huyen h ON c.huyen_id = h.huyen_id
                                                                   LEFT JOIN xa x ON c.xa_id = x.xa_id
                                                             WHERE c.is_active = 0) c1
                                                    ON l.co_so_id = c1.coso_id
                                           WHERE     d.is_active = " + itemActive + @"
                                                 AND l.is_active = " + itemActive + @"
                                                 AND v.is_active = 0
                                                 AND d.doi_tuong_2_id = :doiTuongId
                                                 AND kn.is_active = 0
                                        ORDER BY lstkn.ngay_tiem,
                                                 kn.thu_tu_hien_thi,
                                                 kn.khangnguyen_id,
                                                 kn.tenkhangnguyen,
                                                 lstkn.stt";

            var parameters = new DynamicParameters();
            parameters.Add("doiTuongId", doiTuongId);
            // The column aliases in the SQL, such as TEN_CO_SO and KHANG_NGUYEN_ID, set the names
            // that Query uses when mapping each row onto LichSuTiemKhangNguyenBO.
            return Query<LichSuTiemKhangNguyenBO>(sql, parameters, commandType: CommandType.Text).ToList();
        }

    }
}
