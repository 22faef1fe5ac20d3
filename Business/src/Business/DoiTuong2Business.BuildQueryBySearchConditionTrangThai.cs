/*
 * Turns a SearchDoiTuongBO into Oracle SQL filters with bound parameters, and runs a paged search
 * over doi_tuong_2 rows. BuildQueryBySearchConditionTrangThai returns a string of " AND ..."
 * clauses that refer to the aliases d, t and t_dk. It adds one entry to the caller's
 * DynamicParameters for each placeholder it writes, so it must be appended after an existing WHERE
 * in a query that defines those aliases. TimKiemDoiTuong builds such a query, numbers its rows
 * with row_number, and pages on that number.
 */
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Business.CommonHelper;
using Dapper;
using Business.CommonBusiness;
using System.Text.RegularExpressions;
using System.Data.Entity.Validation;
using System.Web;
using DAL;
using Newtonsoft.Json;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Each filter is added only when its field is set, so an empty search returns an empty
        /// string. Placeholder names end in 2, 12 or 22, keeping them apart from other names that
        /// may already be in the same parameters object.
        /// </summary>
        public string BuildQueryBySearchConditionTrangThai(SearchDoiTuongBO searchBO, DynamicParameters parameter, UserInfoBO userInfo)
        {
            // Age limits are measured back from the current local time. They are sent as
            // dd/MM/yyyy text to match the to_date mask, and trunc drops the time part on both
            // sides.
            DateTime ago5Year = DateTime.Now.AddYears(-5);
            DateTime ago15Year = DateTime.Now.AddYears(-15);
            DateTime ago44Year = DateTime.Now.AddYears(-35);
            StringBuilder query = new StringBuilder();
            // A GioiTinh of -1 means no filter, as does null.
            if (searchBO.GioiTinh != null && (searchBO.GioiTinh ?? -1) != -1)
            {
                query.Append(" AND d.GIOI_TINH = :gioiTinh2");
                parameter.Add("gioiTinh2", searchBO.GioiTinh);
            }
            if (searchBO.LuaTuoi != null && searchBO.LuaTuoi != -1)
            {
                // LuaTuoi 1 keeps people born on or after the date five years ago, so a
                // three-year-old passes and a six-year-old does not. LuaTuoi 2 keeps rows with
                // GIOI_TINH = 1 born between 35 and 15 years before now, both ends included. Other
                // values add nothing.
                if (searchBO.LuaTuoi == 1)
                {
                    query.Append(" AND trunc(d.NGAY_SINH) >= trunc(to_date(:ago5Year2,'dd/mm/yyyy'))");
                    parameter.Add("ago5Year2", ago5Year.ToString("dd/MM/yyyy"));
                }
                else if (searchBO.LuaTuoi == 2)
                {
                    query.Append(" AND d.GIOI_TINH = 1 AND trunc(d.NGAY_SINH) <= trunc(to_date(:ago15Year2,'dd/mm/yyyy')) AND trunc(d.NGAY_SINH) >= trunc(to_date(:ago44Year2, 'dd/mm/yyyy'))");
                    parameter.Add("ago15Year2", ago15Year.ToString("dd/MM/yyyy"));
                    parameter.Add("ago44Year2", ago44Year.ToString("dd/MM/yyyy"));
                }
            }
            // LoaiDiaChi picks which address columns the location filters test. 0 matches either
            // the residence columns or the *_DANG_KY columns, 1 only residence, and 2 only
            // registration. Any other value adds no location filter at all.
            if (searchBO.LoaiDiaChi == 0)
            {
                if (searchBO.VungMienId != null)
                {
                    // Two placeholders carry the same value because the clause uses it twice. Each
                    // placeholder has its own name.
                    query.Append(" AND (t.VUNG_MIEN = :vungMien12 OR t_dk.VUNG_MIEN = :vungMien22)");
                    parameter.Add("vungMien12", searchBO.VungMienId);
                    parameter.Add("vungMien22", searchBO.VungMienId);
                }
                if (searchBO.TinhId != null)
                {
                    query.Append(" AND (d.TINH_ID = :tinhId12 OR d.TINH_DANG_KY_ID = :tinhId22)");
                    parameter.Add("tinhId12", searchBO.TinhId);
                    parameter.Add("tinhId22", searchBO.TinhId);
                }
                if (searchBO.HuyenId != null)
                {
                    query.Append(" AND (d.HUYEN_ID = :huyenId12 OR d.HUYEN_DANG_KY_ID = :huyenId22)");
                    parameter.Add("huyenId12", searchBO.HuyenId);
                    parameter.Add("huyenId22", searchBO.HuyenId);
                }
                if (searchBO.XaId != null)
                {
                    query.Append(" AND (d.XA_ID = :xaId12 OR d.XA_DANG_KY_ID = :xaId22)");
                    parameter.Add("xaId12", searchBO.XaId);
                    parameter.Add("xaId22", searchBO.XaId);
                }
                if (searchBO.ThonApId != null)
                {
                    query.Append(" AND (d.THON_AP_ID = :thonApId12 OR d.THON_AP_DANG_KY_ID = :thonApId22)");
                    parameter.Add("thonApId12", searchBO.ThonApId);
                    parameter.Add("thonApId22", searchBO.ThonApId);
                }
            }
            else if (searchBO.LoaiDiaChi == 1)
            {
                // t is the tinh row joined on TINH_ID, so region here follows the residence
                // province.
                if (searchBO.VungMienId != null)
                {
                    query.Append(" AND (t.VUNG_MIEN = :vungMien12)");
                    parameter.Add("vungMien12", searchBO.VungMienId);
                }
                if (searchBO.TinhId != null)
                {
                    query.Append(" AND d.TINH_ID = :tinhId2");
                    parameter.Add("tinhId2", searchBO.TinhId);
                }
                if (searchBO.HuyenId != null)
                {
                    query.Append(" AND d.HUYEN_ID = :huyenId2");
                    parameter.Add("huyenId2", searchBO.HuyenId);
                }
                if (searchBO.XaId != null)
                {
                    query.Append(" AND d.XA_ID = :xaId2");
                    parameter.Add("xaId2", searchBO.XaId);
                }
                if (searchBO.ThonApId != null)
                {
                    query.Append(" AND d.THON_AP_ID = :thonApId2");
                    parameter.Add("thonApId2", searchBO.ThonApId);
                }
            }
            else if (searchBO.LoaiDiaChi == 2) {
                // t_dk is the tinh row joined on TINH_DANG_KY_ID, so region follows the
                // registration province.
                if (searchBO.VungMienId != null)
                {
                    query.Append(" AND (t_dk.VUNG_MIEN = :vungMien12)");
                    parameter.Add("vungMien12", searchBO.VungMienId);
                }
                if (searchBO.TinhId != null)
                {
                    query.Append(" AND d.TINH_DANG_KY_ID = :tinhId2");
                    parameter.Add("tinhId2", searchBO.TinhId);
                }
                if (searchBO.HuyenId != null)
                {
                    query.Append(" AND d.HUYEN_DANG_KY_ID = :huyenId2");
                    parameter.Add("huyenId2", searchBO.HuyenId);
                }
                if (searchBO.XaId != null)
                {
                    query.Append(" AND d.XA_DANG_KY_ID = :xaId2");
                    parameter.Add("xaId2", searchBO.XaId);
                }
                if (searchBO.ThonApId != null)
                {
                    query.Append(" AND d.THON_AP_DANG_KY_ID = :thonApId2");
                    parameter.Add("thonApId2", searchBO.ThonApId);
                }
            }
            if (searchBO.DonViTao != null)
            {
                // DonViTao is mapped through GetByCoSoId to a DM_NGUOIDUNG row, and the filter
                // then matches that row's DM_NGUOIDUNG_ID as creator.
                DmNguoidungBusiness dmccBusiness = new DmNguoidungBusiness(new Model.TCMR.Entities());
                var nguoitao = dmccBusiness.GetByCoSoId(searchBO.DonViTao ?? -1);
                if (nguoitao != null)
                {
                    query.Append(" AND d.NGUOI_TAO = :nguoiTao2");
                    parameter.Add("nguoiTao2", nguoitao.DM_NGUOIDUNG_ID);
                }
                else
                {
                    // When no row is found, the filter becomes NGUOI_TAO = -1 rather than being
                    // dropped, so the search stays restricted.
                    query.Append(" AND d.NGUOI_TAO = -1 ");
                }
            }
            if (searchBO.DanTocId != null)
            {
                query.Append(" AND d.DAN_TOC_ID = :danTocId2");
                parameter.Add("danTocId2", searchBO.DanTocId);
            }
            // The birth date bounds are bound as given and parsed by to_date with the dd/mm/yyyy
            // mask, so they must already be in that form.
            if (searchBO.NgaySinhTu != null)
            {
                query.Append(" AND trunc(d.NGAY_SINH) >= trunc(to_date(:ngaySinhTu2,'dd/mm/yyyy'))");
                parameter.Add("ngaySinhTu2", searchBO.NgaySinhTu);
            }
            if (searchBO.NgaySinhToi != null)
            {
                query.Append(" AND trunc(d.NGAY_SINH) <= trunc(to_date(:ngaySinhToi2,'dd/mm/yyyy'))");
                parameter.Add("ngaySinhToi2", searchBO.NgaySinhToi);
            }
            if (!string.IsNullOrWhiteSpace(searchBO.MaDoiTuong))
            {
                // The pattern is not anchored, so any run of 15 or more digits anywhere in the
                // text picks the exact-match branch. For example, "123456789012345" is compared
                // with =, untrimmed, while "AB12" is looked up as a trimmed substring with INSTR.
                Regex reg = new Regex(@"\d{15,}");
                if (reg.Match(searchBO.MaDoiTuong).Success)
                {
                    query.AppendLine(" and d.MA_DOI_TUONG = :maDoiTuong2");
                    parameter.Add("maDoiTuong2", searchBO.MaDoiTuong);
                }
                else
                {
                    query.Append(" AND INSTR(d.MA_DOI_TUONG,:maDoiTuong2) > 0");
                    parameter.Add("maDoiTuong2", searchBO.MaDoiTuong.Trim());
                }
            }
            if (!string.IsNullOrWhiteSpace(searchBO.TenDoiTuong))
            {
                // The trimmed, lowercased name is passed through CommonConvert.ConvertToUnSign and
                // written back into searchBO, so the caller's object changes. The clause uses
                // Oracle Text CONTAINS, where a score above 0 means a match.
                searchBO.TenDoiTuong = CommonConvert.ConvertToUnSign(searchBO.TenDoiTuong.Trim().ToLower());
                query.Append(" AND CONTAINS(d.HO_TEN_EN, :hoTen12) > 0");
                parameter.Add("hoTen12", searchBO.TenDoiTuong);
            }
            if (!string.IsNullOrWhiteSpace(searchBO.TenMe))
            {
                // The mother, father and guardian name fields are each matched against d.HO_TEN_EN
                // too. Every field that is filled adds one more CONTAINS that the same column must
                // satisfy.
                searchBO.TenMe = CommonConvert.ConvertToUnSign(searchBO.TenMe.Trim().ToLower());
                query.Append(" AND CONTAINS(d.HO_TEN_EN, :tenMe12) > 0");
                parameter.Add("tenMe12", searchBO.TenMe);
            }
            if (!string.IsNullOrWhiteSpace(searchBO.TenBo))
            {
                searchBO.TenBo = CommonConvert.ConvertToUnSign(searchBO.TenBo.Trim().ToLower());
                query.Append(" AND CONTAINS(d.HO_TEN_EN,:tenBo12) > 0");
                parameter.Add("tenBo12", searchBO.TenBo);
            }
            if (!string.IsNullOrWhiteSpace(searchBO.TenNguoiGiamHo))
            {
                searchBO.TenNguoiGiamHo = CommonConvert.ConvertToUnSign(searchBO.TenNguoiGiamHo.Trim().ToLower());
                query.Append(" AND CONTAINS(d.HO_TEN_EN, :tenNguoiGiamHo12) > 0");
                parameter.Add("tenNguoiGiamHo12", searchBO.TenNguoiGiamHo);
            }

            // The identifier and phone filters are plain substring tests on the trimmed input.
            if (!string.IsNullOrWhiteSpace(searchBO.MaDinhDanh))
            {
                query.Append(" AND INSTR(d.MA_DINH_DANH, :MaDinhDanh2) > 0");
                parameter.Add("MaDinhDanh2", searchBO.MaDinhDanh.Trim());
            }
            if (!string.IsNullOrWhiteSpace(searchBO.SoDienThoai))
            {
                query.Append(" AND INSTR(d.SO_DIEN_THOAI,:SoDienThoai2) > 0");
                parameter.Add("SoDienThoai2", searchBO.SoDienThoai.Trim());
            }

            return query.ToString();
        }

        public List<DOI_TUONG_2> TimKiemDoiTuong(SearchDoiTuongBO searchBO, UserInfoBO userInfo)
        {
            // The using block disposes the connection even if the query throws.
            using (var connection = GetDbConnection())
            {
                connection.Open();
                var parameters = new DynamicParameters();
                var query = new StringBuilder();
                // The ORDER BY inside row_number sorts newest births first and uses DOI_TUONG_2_ID
                // to break ties, so page boundaries stay stable. Both joins are inner joins, so a
                // row whose residence or registration province has no tinh row is left out. The
                // query ends in a WHERE clause so the appended AND filters can attach to it.
                query.Append(@"SELECT d.DOI_TUONG_2_ID, d.NGAY_SINH, d.HO_TEN, d.MA_DOI_TUONG, d.TIEM_CHUNG_DAY_DU, d.GIOI_TINH,
                                    t.vung_mien    AS vung_mien_id,
                                    t_dk.vung_mien AS vung_mien_dang_ky_id,
                                    row_number() over (order by d.ngay_sinh desc, d.DOI_TUONG_2_ID) as rn
                                FROM doi_tuong_2 d
                                JOIN tinh t on d.tinh_id = t.tinh_id
                                JOIN tinh t_dk on d.tinh_dang_ky_id = t_dk.tinh_id
                                WHERE d.is_active = 0");
                // The same parameters object is passed in so that the filter placeholders and the
                // paging placeholders are bound together.
                query.Append(BuildQueryBySearchCondition(searchBO, parameters, userInfo));
                var fullQuery = "select * from (" + query.ToString() + ") p where p.rn > :fromRn and p.rn <= :toRn order by p.rn";
                // PageNumber is 1-based. With PageSize 20 and PageNumber 3, fromRn is 40 and toRn
                // is 60, which returns rows 41 to 60. A PageNumber of 0 gives a negative range and
                // so no rows.
                parameters.Add("fromRn", (searchBO.PageSize) * (searchBO.PageNumber - 1));
                parameters.Add("toRn", (searchBO.PageSize) * searchBO.PageNumber);
                var data = connection.Query<DOI_TUONG_2>(fullQuery, parameters).ToList();
                connection.Close();
                return data;
            }
        }
    }
}
