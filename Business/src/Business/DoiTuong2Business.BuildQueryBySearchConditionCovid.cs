/*
 * Builds the extra WHERE-clause text and bind values for a search over records aliased d, joined
 * to tables aliased t and t_dk. Each filled-in field of the search object appends one " AND ..."
 * fragment to a StringBuilder and, for most fragments, adds a matching named value to the shared
 * DynamicParameters. The caller must run the returned text against a query that defines those
 * aliases and must pass the same parameter object it gives to Dapper, since the names here are
 * only bound there. When no filter applies, the result is an empty string.
 */
using Business.CommonBusiness;
using Business.CommonHelper;
using Dapper;
using Model.TCMR;
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        public string BuildQueryBySearchConditionCovid(SearchDoiTuongBO searchBO, DynamicParameters parameter, UserInfoBO userInfo)
        {
            // Age cut-offs are measured from the current clock time and later formatted as
            // dd/MM/yyyy, so the comparisons below work on whole days.
            var ago5Year = DateTime.Now.AddYears(-5);
            var ago15Year = DateTime.Now.AddYears(-15);
            // Despite its name this value is 35 years before now, and it is the older bound used
            // by LuaTuoi 2.
            var ago44Year = DateTime.Now.AddYears(-35);

            // build query
            StringBuilder query = new StringBuilder();

            /*===================CONDITION===================*/
            if (searchBO.GioiTinh != null
                && searchBO.GioiTinh != -1)
            {
                query.Append(" AND d.GIOI_TINH = :gioiTinh");
                parameter.Add("gioiTinh", searchBO.GioiTinh);
            }
            // Null or -1 means no age filter; values other than 1 and 2 also add nothing.
            if (searchBO.LuaTuoi != null
            && searchBO.LuaTuoi != -1)
            {
                if (searchBO.LuaTuoi == 1)
                {
                    // LuaTuoi 1 keeps people born on or after the day five years ago, that is,
                    // anyone at most five years old.
                    query.Append(" AND trunc(d.NGAY_SINH) >= trunc(to_date(:ago5Year,'dd/mm/yyyy'))");
                    parameter.Add("ago5Year", ago5Year.ToString("dd/MM/yyyy"));
                }
                else if (searchBO.LuaTuoi == 2)
                {
                    // LuaTuoi 2 also fixes GIOI_TINH to 1 and keeps birth dates between 35 and 15
                    // years ago, both ends inclusive, regardless of the separate GioiTinh filter
                    // above.
                    query.Append(" AND d.GIOI_TINH = 1 AND trunc(d.NGAY_SINH) <= trunc(to_date(:ago15Year,'dd/mm/yyyy')) AND trunc(d.NGAY_SINH) >= trunc(to_date(:ago44Year, 'dd/mm/yyyy'))");
                    parameter.Add("ago15Year", ago15Year.ToString("dd/MM/yyyy"));
                    parameter.Add("ago44Year", ago44Year.ToString("dd/MM/yyyy"));
                }
            }
            // LoaiDiaChi picks which address columns the area filters use: 0 matches either column
            // set, 1 only the non-registered columns, and 2 only the _DANG_KY columns. Any other
            // value adds no area filter at all.
            if (searchBO.LoaiDiaChi == 0)
            {
                if (searchBO.VungMienId != null)
                {
                    // In the either-address case, each value is bound under two names because it
                    // appears twice in the fragment.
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
            else if (searchBO.LoaiDiaChi == 1)
            {
                if (searchBO.VungMienId != null)
                {
                    // The bind names reuse those of branch 0, which is allowed only because the
                    // LoaiDiaChi branches are mutually exclusive.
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
            else if (searchBO.LoaiDiaChi == 2)
            {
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

            if (searchBO.DonViTao.HasValue)
            {
                // The creating unit is resolved to one user through its facility id, with a fresh
                // context created for each call.
                DmNguoidungBusiness userBusiness = new DmNguoidungBusiness(new Entities());
                DM_NGUOIDUNG nguoiDung = userBusiness.GetByCoSoId(searchBO.DonViTao.Value);
                if (nguoiDung != null)
                {
                    query.Append(" AND d.NGUOI_TAO = :nguoiTao");
                    parameter.Add("nguoiTao", nguoiDung.DM_NGUOIDUNG_ID);
                }
                else
                {
                    // When no user exists for the unit, the filter is still added, using the
                    // literal -1, so an unknown unit narrows the search rather than being ignored.
                    query.Append(" AND d.NGUOI_TAO = -1 ");
                }

            }
            if (searchBO.DanTocId != null)
            {
                query.Append(" AND d.DAN_TOC_ID = :danTocId");
                parameter.Add("danTocId", searchBO.DanTocId);
            }

            // The birth-date bounds are bound unchanged, so their text must already fit the
            // dd/mm/yyyy mask used by to_date.
            if (searchBO.NgaySinhTu != null)
            {
                query.Append(" AND trunc(d.NGAY_SINH) >= trunc(to_date(:ngaySinhTu,'dd/mm/yyyy'))");
                parameter.Add("ngaySinhTu", searchBO.NgaySinhTu);
            }
            if (searchBO.NgaySinhToi != null)
            {
                query.Append(" AND trunc(d.NGAY_SINH) <= trunc(to_date(:ngaySinhToi,'dd/mm/yyyy'))");
                parameter.Add("ngaySinhToi", searchBO.NgaySinhToi);
            }

            if (!String.IsNullOrWhiteSpace(searchBO.MaDoiTuong))
            {
                // A run of 15 or more digits anywhere in the input selects exact matching on the
                // untrimmed value. For example, "001234567890123" matches only that code, while
                // "12345" falls through to the substring search below.
                Regex r = new Regex("\\d{15,}");
                if (r.Match(searchBO.MaDoiTuong).Success)
                {
                    query.AppendLine(" and d.MA_DOI_TUONG = :maDoiTuong");
                    parameter.Add("maDoiTuong", searchBO.MaDoiTuong);
                }
                else
                {
                    // INSTR above 0 means the trimmed input occurs anywhere in the code.
                    query.Append(" AND INSTR(d.MA_DOI_TUONG,:maDoiTuong) > 0");
                    parameter.Add("maDoiTuong", searchBO.MaDoiTuong.Trim());
                }

            }
            if(!string.IsNullOrWhiteSpace(searchBO.TenDoiTuong))
            {
                // This overwrites the caller's TenDoiTuong with the trimmed, lowercased, unsigned
                // form. Both sides are then upper-cased, so the containment test on HO_TEN_EN
                // ignores case.
                searchBO.TenDoiTuong = CommonConvert.ConvertToUnSign(searchBO.TenDoiTuong.Trim().ToLower());
                query.Append(" AND upper(d.HO_TEN_EN) like '%'||upper(:hoTen1)||'%' ");
                parameter.Add("hoTen1", searchBO.TenDoiTuong);
            }
           
            if (!string.IsNullOrWhiteSpace(searchBO.MaDinhDanh))
            {
                query.Append(" AND INSTR(d.MA_DINH_DANH, :MaDinhDanh) > 0");
                parameter.Add("MaDinhDanh", searchBO.MaDinhDanh.Trim());
            }
            if (!string.IsNullOrWhiteSpace(searchBO.SoDienThoai))
            {
                query.Append(" AND INSTR(d.SO_DIEN_THOAI,:SoDienThoai) > 0");
                parameter.Add("SoDienThoai", searchBO.SoDienThoai.Trim());
            }
           
            // Both pregnancy branches embed a subquery built from the same search object and
            // parameter collection. Value 1 keeps records for which that subquery finds a row, and
            // 2 keeps those for which it finds none.
            if (searchBO.TinhTrangMangThai == 1)
            {
                query.Append(" AND EXISTS ( " + GetAllDoiTuongTrangThaiMangThai(searchBO,parameter, userInfo) + ") ");
            }
            if (searchBO.TinhTrangMangThai == 2)
            {
                query.Append(" AND NOT EXISTS ( " + GetAllDoiTuongTrangThaiMangThai(searchBO, parameter, userInfo) + ") ");
            }
            if (searchBO.TinhTrangTheoDoi == 1)
            {
                // Value 1 keeps only records whose NGUNG_THEO_DOI equals the stopped-tracking
                // constant.
                query.Append(" AND d.NGUNG_THEO_DOI = :NgungTheoDoi ");
                parameter.Add("NgungTheoDoi", Constant.NGUNG_THEO_DOI.NGUNG_THEO_DOI);
            }
            else if (searchBO.TinhTrangTheoDoi == 0)
            {
                // NVL makes a null NGUNG_THEO_DOI compare as 0, so records that never had the flag
                // set count as still tracked when DANG_THEO_DOI is 0. Other TinhTrangTheoDoi
                // values add no filter.
                query.Append(" AND NVL(d.NGUNG_THEO_DOI, 0) = :DangTheoDoi ");
                parameter.Add("DangTheoDoi", Constant.NGUNG_THEO_DOI.DANG_THEO_DOI);
            }

            return query.ToString();
        }
    }
}
