/*
 * Runs two duplicate-lookup queries and one partial update against the doi_tuong_2 table, each
 * driven by a DoiTuongBO the caller fills in. KiemTrungDoiTuong matches case-insensitively on
 * name, birth date, sex and registration area, and can narrow the match by one caregiver's name.
 * KiemTrungDoiTuongChinhXacKhiThemDoiTuongTuExcel matches exactly and case-sensitively on more
 * columns, including current address ids and the mother's name and phone. CapNhatThongTinPhuNu
 * builds an UPDATE whose SET list grows only with the fields the object carries, then executes it
 * through Dapper on the EF context's connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Model;
using Model.TCMR;
using Dapper;
using Oracle.ManagedDataAccess.Client;
using Business.CommonBusiness;
using System.Data.Entity;
using DAL;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Returns rows with is_active = 0 that look like the same person as doiTuongBO, using
        /// Dapper named parameters through the base class's Query helper. TenDoiTuong must be
        /// non-null, because Trim is called on it directly.
        /// </summary>
        public List<DOI_TUONG_2> KiemTrungDoiTuong(DoiTuongBO doiTuongBO)
        {
            // Both sides of the name test are lowercased, either by LOWER in SQL or by ToLower on
            // the input. TRUNC drops the time part of ngay_sinh, so a stored date that has a time
            // still matches the plain date string.
            var query = new StringBuilder(@"SELECT *
                              FROM doi_tuong_2
                             WHERE     is_active = 0
                                   AND LOWER (ho_ten) = :hoTen
                                   AND TRUNC (ngay_sinh) = TO_DATE ( :ngaySinh, 'dd/mm/yyyy')
                                   AND gioi_tinh = :gioiTinh
                                   AND tinh_dang_ky_id = :tinhDangKy
                                   AND huyen_dang_ky_id = :huyenDangKy
                                   AND xa_dang_ky_id = :xaDangKy");

            DynamicParameters dp = new DynamicParameters();
            // Trimming and lowercasing here pairs with LOWER(ho_ten). For example, " Abc Def "
            // becomes "abc def" and matches a stored "ABC Def", but not one that has extra inner
            // spaces.
            dp.Add("hoTen", doiTuongBO.TenDoiTuong.Trim().ToLower());
            // NgaySinh is passed as a string and must be in dd/mm/yyyy form for TO_DATE; any other
            // shape makes Oracle raise a conversion error.
            dp.Add("ngaySinh", doiTuongBO.NgaySinh);
            dp.Add("gioiTinh", doiTuongBO.GioiTinh);
            dp.Add("tinhDangKy", doiTuongBO.TinhDangKyId);
            dp.Add("huyenDangKy", doiTuongBO.HuyenDangKyId);
            dp.Add("xaDangKy", doiTuongBO.XaDangKyId);

            // Only when LoaiDoiTuong is 1 is one extra caregiver condition added. NguoiChamSoc
            // picks the column: 1 for the mother, 2 for the father, 3 for the guardian. If the
            // chosen name is blank, or NguoiChamSoc is any other value, no extra filter is added
            // and the broader match stands.
            if (doiTuongBO.LoaiDoiTuong == 1)
            {
                // For example, NguoiChamSoc 2 with TenBo " Xy Z " skips this branch, adds "AND
                // LOWER(ten_bo) = :tenBo" and binds "xy z". The else-if chain ensures at most one
                // caregiver clause is appended.
                if (doiTuongBO.NguoiChamSoc == 1 && !string.IsNullOrWhiteSpace(doiTuongBO.TenMe))
                {
                    query.AppendLine(" AND LOWER(ten_me) = :tenMe");

                    dp.Add("tenMe", doiTuongBO.TenMe.Trim().ToLower());
                }
                else if (doiTuongBO.NguoiChamSoc == 2 && !string.IsNullOrWhiteSpace(doiTuongBO.TenBo))
                {
                    query.AppendLine(" AND LOWER(ten_bo) = :tenBo");

                    dp.Add("tenBo", doiTuongBO.TenBo.Trim().ToLower());
                }
                else if (doiTuongBO.NguoiChamSoc == 3 && !string.IsNullOrWhiteSpace(doiTuongBO.TenNguoiGiamHo))
                {
                    query.AppendLine(" AND LOWER(ten_nguoi_bao_ho) = :tenNguoiBaoHo");

                    dp.Add("tenNguoiBaoHo", doiTuongBO.TenNguoiGiamHo.Trim().ToLower());
                }
            }

            // The SQL text and the parameter set are built together, so each placeholder appended
            // above has a matching dp entry when the query runs.
            return Query<DOI_TUONG_2>(query.ToString(), dp).ToList();
        }

        /// <summary>
        /// Runs a stricter duplicate check meant for rows imported from Excel. It compares exact,
        /// untransformed values on name, birth date, current and registration area ids, and the
        /// mother's name and phone, and runs through Entity Framework's raw SqlQuery rather than
        /// Dapper.
        /// </summary>
        public List<DOI_TUONG_2> KiemTrungDoiTuongChinhXacKhiThemDoiTuongTuExcel(DoiTuongBO doiTuongBO)
        {
            // Unlike KiemTrungDoiTuong, ho_ten is compared without LOWER, so case differences
            // prevent a match. Both sides of the date test are truncated to the day.
            var sqlString = @"SELECT * 
                            FROM doi_tuong_2 
                            WHERE is_active = 0 
                            AND ho_ten =:ho_ten 
                            AND TRUNC(ngay_sinh) = TRUNC(to_date(:ngay_sinh,'dd/mm/yyyy'))
                            AND TINH_ID =:tinh_id
                            AND HUYEN_ID =:huyen_id
                            AND XA_ID =:xa_id 
                            AND TINH_DANG_KY_ID =:tinh_dang_ky_id
                            AND HUYEN_DANG_KY_ID =:huyen_dang_ky_id
                            AND XA_DANG_KY_ID =:xa_dang_ky_id
                            AND TEN_ME =:ten_me
                            AND DIEN_THOAI_ME =:dien_thoai_me
                            ";
            // The parameters are added in the same order as their placeholders appear in the SQL
            // text, one for each placeholder.
            var parameterList = new List<OracleParameter>();
            parameterList.Add(new OracleParameter("ho_ten", doiTuongBO.TenDoiTuong.Trim()));
            parameterList.Add(new OracleParameter("ngay_sinh", doiTuongBO.NgaySinh));
            parameterList.Add(new OracleParameter("tinh_id", doiTuongBO.TinhId));
            parameterList.Add(new OracleParameter("huyen_id", doiTuongBO.HuyenId));
            parameterList.Add(new OracleParameter("xa_id", doiTuongBO.XaId));
            parameterList.Add(new OracleParameter("tinh_dang_ky_id", doiTuongBO.TinhDangKyId));
            parameterList.Add(new OracleParameter("huyen_dang_ky_id", doiTuongBO.HuyenDangKyId));
            parameterList.Add(new OracleParameter("xa_dang_ky_id", doiTuongBO.XaDangKyId));
            // A blank or whitespace-only TenMe or DienThoaiMe is passed as null rather than as an
            // empty string; non-blank values are trimmed.
            parameterList.Add(new OracleParameter("ten_me", !string.IsNullOrWhiteSpace(doiTuongBO.TenMe) ? doiTuongBO.TenMe.Trim() : null));
            parameterList.Add(new OracleParameter("dien_thoai_me", !string.IsNullOrWhiteSpace(doiTuongBO.DienThoaiMe) ? doiTuongBO.DienThoaiMe.Trim() : null));

            // SqlQuery maps result columns onto DOI_TUONG_2 properties by name, and ToList runs
            // the query immediately.
            return this.context.Database.SqlQuery<DOI_TUONG_2>(sqlString, parameterList.ToArray()).ToList();
        }

        /// <summary>
        /// Updates one doi_tuong_2 row, picked by doiTuongBO.Id. The audit columns and the
        /// birth-facility columns are always written; every other column is written only when its
        /// input is present. A null or blank input leaves the stored value as it is, so this method
        /// cannot clear a column.
        /// </summary>
        public async Task CapNhatThongTinPhuNu(DoiTuongBO doiTuongBO, int cosoId, UserInfoBO userInfo)
        {
            // This fixed SET part always comes first. Every optional fragment below begins with a
            // comma, so it must be appended after this text and before the WHERE clause. The
            // subquery copies the facility name for cosoId into ten_co_so_khai_sinh, and GROUP BY
            // ten folds repeated rows with the same name into one.
            var query = new StringBuilder(@"UPDATE doi_tuong_2
                                               SET nguoi_sua_id = :userId,
                                                   ngay_sua = SYSDATE,
                                                   nguoi_ghi_nhan_mot_cua = :userName,
                                                   co_so_khai_sinh_id = :cosoDangKyId,
                                                   ten_co_so_khai_sinh = (  SELECT ten
                                                                              FROM co_so_kcb
                                                                             WHERE id = :cosoDangKyId
                                                                          GROUP BY ten) ");

            // Each parameter name below is used once, and each is added in the same branch that
            // appends its placeholder, so the SQL and dp stay in step.
            var dp = new DynamicParameters();
            dp.Add("userId", userInfo.UserId);
            dp.Add("userName", userInfo.Username);
            dp.Add("cosoDangKyId", cosoId);

            // Setting a name also writes a "khong dau" copy. The name is trimmed, its spaces are
            // removed, it is passed through CommonProviderBO.RemoveVietnameseTones, and the result
            // is lowercased; " Ab Cd " goes in as "AbCd". The same steps are used for the mother,
            // father and guardian names below.
            if (!string.IsNullOrWhiteSpace(doiTuongBO.TenDoiTuong))
            {
                query.AppendLine(" ,ho_ten = :hoTen");
                dp.Add("hoTen", doiTuongBO.TenDoiTuong.Trim());

                query.AppendLine(" ,ho_ten_khong_dau = :hoTenKhongDau");
                dp.Add("hoTenKhongDau", CommonProviderBO.RemoveVietnameseTones(doiTuongBO.TenDoiTuong.Trim().Replace(" ", "")).ToLower());
            }

            // NgaySinh is converted with to_date in dd/mm/yyyy form, the same format the lookups
            // use.
            if (!string.IsNullOrWhiteSpace(doiTuongBO.NgaySinh))
            {
                query.AppendLine(" ,ngay_sinh = to_date(:ngaySinh, 'dd/mm/yyyy')");
                dp.Add("ngaySinh", doiTuongBO.NgaySinh);
            }

            // GioiTinh is tested against null rather than for blankness, so any non-null value,
            // including an empty string if the type allows one, is written.
            if (doiTuongBO.GioiTinh != null)
            {
                query.AppendLine(" ,gioi_tinh = :gioiTinh");
                dp.Add("gioiTinh", doiTuongBO.GioiTinh);
            }

            if (!string.IsNullOrWhiteSpace(doiTuongBO.DanTocCode))
            {
                query.AppendLine(" ,dan_toc_code = :danTocCode");
                dp.Add("danTocCode", doiTuongBO.DanTocCode);
            }

            if (!string.IsNullOrWhiteSpace(doiTuongBO.NguyenQuanCode))
            {
                query.AppendLine(" ,nguyen_quan_code = :nguyenQuanCode");
                dp.Add("nguyenQuanCode", doiTuongBO.NguyenQuanCode);
            }

            // Each area id that has a value is written with its display name, read from the
            // matching TINH, HUYEN or XA entity set by primary key. The name is bound only when
            // Find returns an entity. The three current-address blocks and the three
            // registration-address blocks follow this same pattern.
            if (doiTuongBO.TinhId.HasValue)
            {
                query.AppendLine(" ,tinh_id = :tinhCode");
                dp.Add("tinhCode", doiTuongBO.TinhId);

                query.AppendLine(" ,ten_tinh = :tinhName");
                var findNgheNghiep = context.TINH.Find(doiTuongBO.TinhId);

                if (findNgheNghiep != null)
                {
                    var tinhName = findNgheNghiep.ten;
                    dp.Add("tinhName", tinhName);
                }
            }

            if (doiTuongBO.HuyenId.HasValue)
            {
                query.AppendLine(" ,huyen_id = :huyenCode");
                dp.Add("huyenCode", doiTuongBO.HuyenId);

                query.AppendLine(" ,ten_huyen = :huyenName");
                var findNgheNghiep = context.HUYEN.Find(doiTuongBO.HuyenId);

                if (findNgheNghiep != null)
                {
                    var huyenName = findNgheNghiep.ten;
                    dp.Add("huyenName", huyenName);
                }
            }

            if (doiTuongBO.XaId.HasValue)
            {
                query.AppendLine(" ,xa_id = :xaCode");
                dp.Add("xaCode", doiTuongBO.XaId);

                query.AppendLine(" ,ten_xa = :xaName");
                var findNgheNghiep = context.XA.Find(doiTuongBO.XaId);

                if (findNgheNghiep != null)
                {
                    var xaName = findNgheNghiep.ten;
                    dp.Add("xaName", xaName);
                }
            }

            if (!string.IsNullOrWhiteSpace(doiTuongBO.DiaChi))
            {
                query.AppendLine(" ,dia_chi = :diaChi");
                dp.Add("diaChi", doiTuongBO.DiaChi);
            }

            // The registration area (dang_ky) columns are separate from tinh_id, huyen_id and
            // xa_id above, and they reuse the same TINH, HUYEN and XA lookups.
            if (doiTuongBO.TinhDangKyId.HasValue)
            {
                query.AppendLine(" ,tinh_dang_ky_id = :tinhDangkyCode");
                dp.Add("tinhDangkyCode", doiTuongBO.TinhDangKyId);

                query.AppendLine(" ,ten_tinh_dang_ky = :tinhDangKyName");
                var findNgheNghiep = context.TINH.Find(doiTuongBO.TinhDangKyId);

                if (findNgheNghiep != null)
                {
                    var tinhDangKyName = findNgheNghiep.ten;
                    dp.Add("tinhDangKyName", tinhDangKyName);
                }
            }

            if (doiTuongBO.HuyenDangKyId.HasValue)
            {
                query.AppendLine(" ,huyen_dang_ky_id = :huyenDangkyCode");
                dp.Add("huyenDangkyCode", doiTuongBO.HuyenDangKyId);

                query.AppendLine(" ,ten_huyen_dang_ky = :huyenDangKyName");
                var findNgheNghiep = context.HUYEN.Find(doiTuongBO.HuyenDangKyId);

                if (findNgheNghiep != null)
                {
                    var huyenDangKyName = findNgheNghiep.ten;
                    dp.Add("huyenDangKyName", huyenDangKyName);
                }
            }

            if (doiTuongBO.XaDangKyId.HasValue)
            {
                query.AppendLine(" ,xa_dang_ky_id = :xaDangkyCode");
                dp.Add("xaDangkyCode", doiTuongBO.XaDangKyId);

                query.AppendLine(" ,ten_xa_dang_ky = :xaDangKyName");
                var findNgheNghiep = context.XA.Find(doiTuongBO.XaDangKyId);

                if (findNgheNghiep != null)
                {
                    var xaDangKyName = findNgheNghiep.ten;
                    dp.Add("xaDangKyName", xaDangKyName);
                }
            }

            // The mother's name goes into ten_me. Its trimmed form must stay the same as the one
            // the Excel duplicate check compares against.
            if (!string.IsNullOrWhiteSpace(doiTuongBO.TenMe))
            {
                query.AppendLine(" ,ten_me = :tenMe");
                dp.Add("tenMe", doiTuongBO.TenMe.Trim());

                query.AppendLine(" ,ten_me_khong_dau = :tenMeKhongDau");
                dp.Add("tenMeKhongDau", CommonProviderBO.RemoveVietnameseTones(doiTuongBO.TenMe.Trim().Replace(" ", "")).ToLower());
            }

            if (!string.IsNullOrWhiteSpace(doiTuongBO.NoiSinhCode))
            {
                query.AppendLine(" ,noi_sinh_code = :noiSinhCode");
                dp.Add("noiSinhCode", doiTuongBO.NoiSinhCode);
            }

            if (!string.IsNullOrWhiteSpace(doiTuongBO.TrinhDoVanHoaCode))
            {
                query.AppendLine(" ,trinh_do_van_hoa_code = :trinhDoVanHoaCode");
                dp.Add("trinhDoVanHoaCode", doiTuongBO.TrinhDoVanHoaCode);
            }

            if (!string.IsNullOrWhiteSpace(doiTuongBO.NgheNghiepMeCode))
            {
                query.AppendLine(" ,nghe_nghiep_me_code = :ngheNghiepMeCode");
                dp.Add("ngheNghiepMeCode", doiTuongBO.NgheNghiepMeCode);
            }

            if (!string.IsNullOrWhiteSpace(doiTuongBO.DienThoaiMe))
            {
                query.AppendLine(",dien_thoai_me = :dienThoaiMe");
                dp.Add("dienThoaiMe", doiTuongBO.DienThoaiMe.Trim());
            }

            if (!string.IsNullOrWhiteSpace(doiTuongBO.TenBo))
            {
                query.AppendLine(" ,ten_bo = :tenBo");
                dp.Add("tenBo", doiTuongBO.TenBo.Trim());

                query.AppendLine(" ,ten_bo_khong_dau = :tenBoKhongDau");
                dp.Add("tenBoKhongDau", CommonProviderBO.RemoveVietnameseTones(doiTuongBO.TenBo.Trim().Replace(" ", "")).ToLower());
            }

            if (!string.IsNullOrWhiteSpace(doiTuongBO.TenNguoiGiamHo))
            {
                query.AppendLine(" ,ten_nguoi_bao_ho = :tenNguoiGiamHo");
                dp.Add("tenNguoiGiamHo", doiTuongBO.TenNguoiGiamHo.Trim());

                query.AppendLine(" ,ten_nguoi_bao_ho_khong_dau = :tenNguoiGiamHoKhongDau");
                dp.Add("tenNguoiGiamHoKhongDau", CommonProviderBO.RemoveVietnameseTones(doiTuongBO.TenNguoiGiamHo.Trim().Replace(" ", "")).ToLower());
            }

            if (!string.IsNullOrWhiteSpace(doiTuongBO.QuocTichCode))
            {
                query.AppendLine(" ,quoc_tich_code = :quocTichCode");
                dp.Add("quocTichCode", doiTuongBO.QuocTichCode);
            }

            // These permanent-residence (thuong_tru) and current-residence (noi_o) codes and
            // detail strings are stored exactly as given, with no trimming and no name lookup.
            if (!string.IsNullOrWhiteSpace(doiTuongBO.ThuongTruChiTiet))
            {
                query.AppendLine(" ,thuong_tru_chi_tiet = :thuongTruChiTiet");
                dp.Add("thuongTruChiTiet", doiTuongBO.ThuongTruChiTiet);
            }

            if (!string.IsNullOrWhiteSpace(doiTuongBO.ThuongTruTinhCode))
            {
                query.AppendLine(" ,thuong_tru_tinh_code = :thuongTruTinhCode");
                dp.Add("thuongTruTinhCode", doiTuongBO.ThuongTruTinhCode);
            }

            if (!string.IsNullOrWhiteSpace(doiTuongBO.ThuongtruHuyenCode))
            {
                query.AppendLine(" ,thuong_tru_huyen_code = :thuongTruHuyenCode");
                dp.Add("thuongTruHuyenCode", doiTuongBO.ThuongtruHuyenCode);
            }

            if (!string.IsNullOrWhiteSpace(doiTuongBO.ThuongTruXaCode))
            {
                query.AppendLine(" ,thuong_tru_xa_code = :thuongTruXaCode");
                dp.Add("thuongTruXaCode", doiTuongBO.ThuongTruXaCode);
            }

            if (!string.IsNullOrWhiteSpace(doiTuongBO.NoiOChiTiet))
            {
                query.AppendLine(" ,noi_o_chi_tiet = :noiOChiTiet");
                dp.Add("noiOChiTiet", doiTuongBO.NoiOChiTiet);
            }

            if (!string.IsNullOrWhiteSpace(doiTuongBO.NoiOTinhCode))
            {
                query.AppendLine(" ,noi_o_tinh_code = :noiOTinhCode");
                dp.Add("noiOTinhCode", doiTuongBO.NoiOTinhCode);
            }

            if (!string.IsNullOrWhiteSpace(doiTuongBO.NoiOHuyenCode))
            {
                query.AppendLine(" ,noi_o_huyen_code = :noiOHuyenCode");
                dp.Add("noiOHuyenCode", doiTuongBO.NoiOHuyenCode);
            }

            if (!string.IsNullOrWhiteSpace(doiTuongBO.NoiOXaCode))
            {
                query.AppendLine(" ,noi_o_xa_code = :noiOXaCode");
                dp.Add("noiOXaCode", doiTuongBO.NoiOXaCode);
            }

            if (!string.IsNullOrWhiteSpace(doiTuongBO.LoaiCongNhanCode))
            {
                query.AppendLine(" ,loai_cong_nhan_code = :loaiCongNhanCode");
                dp.Add("loaiCongNhanCode", doiTuongBO.LoaiCongNhanCode);
            }

            // ma_co_so_kcb is always set. It takes MaCoSoKhaiSinh when that is non-null and
            // otherwise falls back to cosoId, the same id used for co_so_khai_sinh_id.
            if (doiTuongBO.MaCoSoKhaiSinh != null)
            {
                query.AppendLine(" ,ma_co_so_kcb = :maCoSoKCB");
                dp.Add("maCoSoKCB", doiTuongBO.MaCoSoKhaiSinh);
            }

            
            else
            {
                // This uses a different parameter name from the if-branch. Only one of the two is
                // added, so the two names never collide.
                query.AppendLine(" ,ma_co_so_kcb = :maCoSoKCB2");
                dp.Add("maCoSoKCB2", cosoId);
            }
            

            if (doiTuongBO.NguoiCapGiayChungSinh != null)
            {
                query.AppendLine(" ,nguoi_cap_giay_chung_sinh = :nguoiCapGiayChungSinh");
                dp.Add("nguoiCapGiayChungSinh", doiTuongBO.NguoiCapGiayChungSinh);
            }

            // The certificate and admission dates are strings in dd/mm/yyyy form. They are skipped
            // only when null, so an empty string reaches to_date.
            if (doiTuongBO.NgayCapGiayChungSinh != null)
            {
                query.AppendLine(" ,ngay_cap_giay_chung_sinh = to_date(:ngayCapGiayChungSinh, 'dd/mm/yyyy')");
                dp.Add("ngayCapGiayChungSinh", doiTuongBO.NgayCapGiayChungSinh);
            }

            if (doiTuongBO.NgayVaoVien != null)
            {
                query.AppendLine(" ,ngay_vao_vien = to_date(:ngayVaoVien, 'dd/mm/yyyy')");
                dp.Add("ngayVaoVien", doiTuongBO.NgayVaoVien);
            }

            // The WHERE clause goes on last, after every SET fragment, so that the statement is
            // valid.
            query.AppendLine(" where id = :doiTuongId");
            dp.Add("doiTuongId", doiTuongBO.Id);

            // Dapper's ExecuteAsync runs the statement on the context's underlying connection, and
            // the using block disposes that connection once the update finishes. The affected-row
            // count is discarded, so an Id that matches no row completes without any signal.
            using (var db = context.Database.Connection)
            {
                await db.ExecuteAsync(query.ToString(), dp);
            }
        }
    }
}
