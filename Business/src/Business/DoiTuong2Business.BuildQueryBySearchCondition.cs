/*
 * Turns a search form into an Oracle WHERE-clause fragment and fills the matching Dapper bind
 * parameters as it goes. Each set field appends an " AND ..." condition that refers to the outer
 * aliases d, t and t_dk, so the caller's query must define those aliases and already have a WHERE
 * condition in place. The pregnancy filters embed a correlated subquery from the second method.
 * When no field is set, the result is an empty string.
 */
using System;
using System.Linq;
using System.Text;
using Business.CommonBusiness;
using Business.CommonHelper;
using Dapper;
using System.Text.RegularExpressions;
using Model.TCMR;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        public string BuildQueryBySearchCondition(SearchDoiTuongBO searchBO,
            DynamicParameters parameter, UserInfoBO userInfo)
        {
            // Now is read once, so all three age cutoffs are measured from the same moment.
            var ago5Year = DateTime.Now.AddYears(-5);
            var ago15Year = DateTime.Now.AddYears(-15);
            // This cutoff is 35 years back, despite the variable name.
            var ago44Year = DateTime.Now.AddYears(-35);
            StringBuilder query = new StringBuilder();
            #region dinh tinh chung
            if (searchBO.GioiTinh != null && searchBO.GioiTinh != (short)GioiTinh.ALL)
            {
                query.Append(" AND d.GIOI_TINH = :gioiTinh");
                parameter.Add("gioiTinh", searchBO.GioiTinh);
            }
            if (searchBO.LuaTuoi != null && searchBO.LuaTuoi != -1)
            {
                if (searchBO.LuaTuoi == 1)
                {
                    // The dates are sent as dd/MM/yyyy text so they match the to_date mask; trunc
                    // drops the time of day on both sides. Age band 1 keeps people born within the
                    // last 5 years.
                    query.Append(" AND trunc(d.NGAY_SINH) >= trunc(to_date(:ago5Year,'dd/mm/yyyy'))");
                    parameter.Add("ago5Year", ago5Year.ToString("dd/MM/yyyy"));
                }
                else if (searchBO.LuaTuoi == 2)
                {
                    // Age band 2 requires GIOI_TINH = 1 and a birth date between 35 and 15 years
                    // ago, both ends included.
                    query.Append(" AND d.GIOI_TINH = 1 AND trunc(d.NGAY_SINH) <= trunc(to_date(:ago15Year,'dd/mm/yyyy')) " +
                        "AND trunc(d.NGAY_SINH) >= trunc(to_date(:ago44Year, 'dd/mm/yyyy'))");
                    parameter.Add("ago15Year", ago15Year.ToString("dd/MM/yyyy"));
                    parameter.Add("ago44Year", ago44Year.ToString("dd/MM/yyyy"));
                }
            }
            // Only one address mode applies, so the reused bind names such as tinhId are added
            // once. In this mode each level matches either the current column or the registered
            // column, which is why every value is bound twice under two names.
            if (searchBO.LoaiDiaChi == (int)LoaiDiaChi.DiaChiThuongXuyen)
            {
                if (searchBO.VungMienId != null)
                {
                    // The levels are ANDed together. Setting both TinhId and HuyenId requires both
                    // to match, each on either address.
                    query.Append(" AND (t.VUNG_MIEN = :vungMien1 OR t_dk.VUNG_MIEN = :vungMien2)");
                    parameter.Add("vungMien1", searchBO.VungMienId);
                    parameter.Add("vungMien2", searchBO.VungMienId);
                }
                if (searchBO.TinhId != null)
                {
                    query.Append(" AND (d.TINH_ID = :tinhId1 OR d.TINH_DANG_KY_ID = :tinhId2)");
                    parameter.Add("tinhId1", searchBO.TinhId);
                    parameter.Add("tinhId2", searchBO.TinhId);
                }
                if (searchBO.HuyenId != null)
                {
                    query.Append(" AND (d.HUYEN_ID = :huyenId1 OR d.HUYEN_DANG_KY_ID = :huyenId2)");
                    parameter.Add("huyenId1", searchBO.HuyenId);
                    parameter.Add("huyenId2", searchBO.HuyenId);
                }
                if (searchBO.XaId != null)
                {
                    query.Append(" AND (d.XA_ID = :xaId1 OR d.XA_DANG_KY_ID = :xaId2)");
                    parameter.Add("xaId1", searchBO.XaId);
                    parameter.Add("xaId2", searchBO.XaId);
                }
                if (searchBO.ThonApId != null)
                {
                    query.Append(" AND (d.THON_AP_ID = :thonApId1 OR d.THON_AP_DANG_KY_ID = :thonApId2)");
                    parameter.Add("thonApId1", searchBO.ThonApId);
                    parameter.Add("thonApId2", searchBO.ThonApId);
                }
            }
            else if (searchBO.LoaiDiaChi == (int)LoaiDiaChi.DiaChiHienTai)
            {
                // This mode filters only the current-address columns and region t.
                if (searchBO.VungMienId != null)
                {
                    query.Append(" AND (t.VUNG_MIEN = :vungMien1)");
                    parameter.Add("vungMien1", searchBO.VungMienId);
                }
                if (searchBO.TinhId != null)
                {
                    query.Append(" AND d.TINH_ID = :tinhId");
                    parameter.Add("tinhId", searchBO.TinhId);
                }
                if (searchBO.HuyenId != null)
                {
                    query.Append(" AND d.HUYEN_ID = :huyenId");
                    parameter.Add("huyenId", searchBO.HuyenId);
                }
                if (searchBO.XaId != null)
                {
                    query.Append(" AND d.XA_ID = :xaId");
                    parameter.Add("xaId", searchBO.XaId);
                }
                if (searchBO.ThonApId != null)
                {
                    query.Append(" AND d.THON_AP_ID = :thonApId");
                    parameter.Add("thonApId", searchBO.ThonApId);
                }
            }
            else if (searchBO.LoaiDiaChi == (int)LoaiDiaChi.DiaChiDangKyThuongTru)
            {
                // This mode filters only the registered-address columns and region t_dk.
                if (searchBO.VungMienId != null)
                {
                    query.Append(" AND (t_dk.VUNG_MIEN = :vungMien1)");
                    parameter.Add("vungMien1", searchBO.VungMienId);
                }
                if (searchBO.TinhId != null)
                {
                    query.Append(" AND d.TINH_DANG_KY_ID = :tinhId");
                    parameter.Add("tinhId", searchBO.TinhId);
                }
                if (searchBO.HuyenId != null)
                {
                    query.Append(" AND d.HUYEN_DANG_KY_ID = :huyenId");
                    parameter.Add("huyenId", searchBO.HuyenId);
                }
                if (searchBO.XaId != null)
                {
                    query.Append(" AND d.XA_DANG_KY_ID = :xaId");
                    parameter.Add("xaId", searchBO.XaId);
                }
                if (searchBO.ThonApId != null)
                {
                    query.Append(" AND d.THON_AP_DANG_KY_ID = :thonApId");
                    parameter.Add("thonApId", searchBO.ThonApId);
                }
            }

            if(searchBO.DonViTao != null)
            {
                // A new context is built per call to look up the user linked to the unit, and that
                // user's id becomes the creator filter.
                DmNguoidungBusiness dmNguoidungBusiness = new DmNguoidungBusiness(new Entities());
                var user = dmNguoidungBusiness.GetByCoSoId((int)searchBO.DonViTao);
                if(user != null)
                {
                    query.Append(" AND d.NGUOI_TAO = :nguoiTao");
                    parameter.Add("nguoiTao", user.DM_NGUOIDUNG_ID);
                }else
                {
                    // When no user is found, the creator condition is still applied, compared
                    // against -1, so the unit filter is not silently dropped.
                    query.Append(" AND d.NGUOI_TAO = -1 ");
                }
            }
            #endregion

            #region dinh tinh ca nhan
            if (searchBO.DanTocId != null)
            {
                query.Append(" AND d.DAN_TOC_ID = :danTocId");
                parameter.Add("danTocId", searchBO.DanTocId);
            }
            if (searchBO.NgaySinhTu != null)
            {
                // NgaySinhTu is parsed by to_date with dd/mm/yyyy, so its text must be in that
                // form. The same applies to NgaySinhToi below.
                query.Append(" AND trunc(d.NGAY_SINH) >= trunc(to_date(:ngaySinhTu,'dd/mm/yyyy'))");
                parameter.Add("ngaySinhTu", searchBO.NgaySinhTu);
            }
            if (searchBO.NgaySinhToi != null)
            {
                query.Append(" AND trunc(d.NGAY_SINH) <= trunc(to_date(:ngaySinhToi,'dd/mm/yyyy'))");
                parameter.Add("ngaySinhToi", searchBO.NgaySinhToi);
            }
            if (!string.IsNullOrWhiteSpace(searchBO.MaDoiTuong))
            {
                // The pattern matches 15 or more consecutive digits anywhere in the input. For
                // example, a 15-digit code gets an exact match, while "1234" does a substring
                // search through INSTR.
                Regex reg1 = new Regex(@"\d{15,}");
                if (reg1.Match(searchBO.MaDoiTuong).Success)
                {
                    query.AppendLine(" and d.MA_DOI_TUONG = :maDoiTuong");
                    parameter.Add("maDoiTuong", searchBO.MaDoiTuong);
                }
                else
                {
                    query.Append(" AND INSTR(d.MA_DOI_TUONG,:maDoiTuong) > 0");
                    parameter.Add("maDoiTuong", searchBO.MaDoiTuong.Trim());
                }
            }
            if (!string.IsNullOrWhiteSpace(searchBO.TenDoiTuong))
            {
                // The normalized name is written back into searchBO, so the caller sees the
                // changed value afterwards. Both sides are upper-cased in SQL, so the match
                // ignores case.
                searchBO.TenDoiTuong = searchBO.TenDoiTuong.Trim().ToLower().ConvertToUnSign();
                query.Append(" AND upper(d.HO_TEN_EN) like '%'||upper(:hoTen1)||'%' ");
                parameter.Add("hoTen1", searchBO.TenDoiTuong);
            }
            if (!string.IsNullOrWhiteSpace(searchBO.MaDinhDanh))
            {
                // INSTR > 0 means the trimmed input appears anywhere in the column, so a partial
                // identifier or phone number matches.
                query.Append(" AND INSTR(d.MA_DINH_DANH, :MaDinhDanh) > 0");
                parameter.Add("MaDinhDanh", searchBO.MaDinhDanh.Trim());
            }
            if (!string.IsNullOrWhiteSpace(searchBO.SoDienThoai))
            {
                query.Append(" AND INSTR(d.SO_DIEN_THOAI,:SoDienThoai) > 0");
                parameter.Add("SoDienThoai", searchBO.SoDienThoai.Trim());
            }
            if (searchBO.TinhTrangMangThai == (int)TinhTrangMangThai.MangThai)
            {
                // EXISTS and NOT EXISTS use the same correlated subquery, so the two statuses
                // split the rows exactly.
                query.Append(" AND EXISTS ( " + GetAllDoiTuongTrangThaiMangThai(searchBO, parameter, userInfo) + ") ");
            }
            if (searchBO.TinhTrangMangThai == (int)TinhTrangMangThai.KhongMangThai)
            {
                query.Append(" AND NOT EXISTS ( " + GetAllDoiTuongTrangThaiMangThai(searchBO, parameter, userInfo) + ") ");
            }
            if (searchBO.TinhTrangTheoDoi == (int)TinhTrangTheoDoi.NgungTheoDoi_str)
            {
                query.Append(" AND d.NGUNG_THEO_DOI = :NgungTheoDoi ");
                parameter.Add("NgungTheoDoi", Constant.NGUNG_THEO_DOI.NGUNG_THEO_DOI);
            } else if (searchBO.TinhTrangTheoDoi == (int)TinhTrangTheoDoi.DangTheoDoi_str)
            {
                // NVL maps a null NGUNG_THEO_DOI to 0 before the comparison, so null rows match
                // only when DANG_THEO_DOI equals 0.
                query.Append(" AND NVL(d.NGUNG_THEO_DOI, 0) = :DangTheoDoi ");
                parameter.Add("DangTheoDoi", Constant.NGUNG_THEO_DOI.DANG_THEO_DOI);
            }
        #endregion
        return query.ToString();
        }

        /// <summary>
        /// Returns a SELECT over LICH_SU_MANG_THAI that is tied to the outer row through
        /// d.DOI_TUONG_2_ID, so it only works inside a query that defines alias d. It keeps history
        /// rows with IS_ACTIVE = 0 and TRANG_THAI = 1 whose pregnancy started less than 10 months
        /// ago and whose birth date is empty or still in the future. For example, a pregnancy
        /// recorded 9 months ago qualifies, while one recorded 11 months ago does not. The subquery
        /// uses SYSDATE, the database clock, rather than the application's clock.
        /// </summary>
        public string GetAllDoiTuongTrangThaiMangThai(SearchDoiTuongBO searchBO,
            DynamicParameters parameter, UserInfoBO userInfo)
        {
            StringBuilder query = new StringBuilder();

            query.Append($@"SELECT *
                                 FROM LICH_SU_MANG_THAI lsmt
                                  WHERE     lsmt.IS_ACTIVE = 0
                                      AND lsmt.TRANG_THAI = 1
                                      AND lsmt.DOI_TUONG_ID = d.DOI_TUONG_2_ID
                                      AND ADD_MONTHS (lsmt.NGAY_MANG_THAI, 10) >=
                                             TRUNC (SYSDATE)
                                      AND (   lsmt.NGAY_SINH_EM_BE IS NULL
                                           OR lsmt.NGAY_SINH_EM_BE > SYSDATE) ");
            return query.ToString();

        }
    }
}
