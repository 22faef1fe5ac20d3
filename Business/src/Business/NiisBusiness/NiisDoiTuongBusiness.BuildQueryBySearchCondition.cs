/*
 * Turns a subject search form into Oracle SQL filter text with Dapper bind parameters, and
 * reshapes a flat subject record so that its mother, father and guardian fields become a list of
 * caregivers. The builder only appends conditions and adds each value to the caller's parameter
 * set. It runs no query, so the caller joins the returned text and the filled parameters into its
 * own statement. The two methods share no state.
 */
using Business.CommonBusiness;
using Business.CommonBusiness.NiisBO;
using Business.CommonHelper;
using Dapper;
using Model.TCMR;
using System;
using System.Data.Entity;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DoiTuongBO = Business.CommonBusiness.NiisBO.DoiTuongBO;

namespace Business.Business.NiisBusiness
{
    public partial class NiisDoiTuongBusiness : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Returns a string of conditions that each begin with " AND", or an empty string when no
        /// filter applies. It must therefore be placed after an existing WHERE condition. Each
        /// placeholder named here is added to lstOfParams at the same moment, so the text and the
        /// parameters stay in step. The userId is only read when DonViTao is 1 or 2.
        /// </summary>
        public String BuildQueryBySearchCondition(DoiTuongSearchBO searchBO, DynamicParameters lstOfParams, decimal userId)
        {
            StringBuilder queryString = new StringBuilder();
            String keyword;
            // A null or -1 gender means no gender filter.
            if (searchBO.GioiTinh != null && searchBO.GioiTinh != -1)
            {
                queryString.Append(" AND d.GIOI_TINH = :gioiTinh");
                lstOfParams.Add("gioiTinh", searchBO.GioiTinh);
            }
            // A LoaiDiaChi of 0 or null matches either the current address (d.*_ID, alias t) or
            // the registered address (d.*_DANG_KY_ID, alias t_dk). A value of 1 matches only the
            // first and 2 only the second. Any other value adds no location filter at all.
            if (searchBO.LoaiDiaChi == 0 || searchBO.LoaiDiaChi == null)
            {
                if (searchBO.VungMienId != null)
                {
                    // The placeholders on the two sides of each OR get different names, and both
                    // are bound to the same value.
                    queryString.Append(" AND (t.VUNG_MIEN = :vungMien1 OR t_dk.VUNG_MIEN = :vungMien2)");
                    lstOfParams.Add("vungMien1", searchBO.VungMienId);
                    lstOfParams.Add("vungMien2", searchBO.VungMienId);
                }
                if (searchBO.TinhId != null)
                {
                    queryString.Append(" AND (d.TINH_ID = :tinhId1 OR d.TINH_DANG_KY_ID = :tinhId2)");
                    lstOfParams.Add("tinhId1", searchBO.TinhId);
                    lstOfParams.Add("tinhId2", searchBO.TinhId);
                }

                if (searchBO.HuyenId != null)
                {
                    queryString.Append(" AND (d.HUYEN_ID = :huyenId1 OR d.HUYEN_DANG_KY_ID = :huyenId2)");
                    lstOfParams.Add("huyenId1", searchBO.HuyenId);
                    lstOfParams.Add("huyenId2", searchBO.HuyenId);
                }

                if (searchBO.XaId != null)
                {
                    queryString.Append(" AND (d.XA_ID = :xaId1 OR d.XA_DANG_KY_ID = :xaId2)");
                    lstOfParams.Add("xaId1", searchBO.XaId);
                    lstOfParams.Add("xaId2", searchBO.XaId);
                }
            }
            else if (searchBO.LoaiDiaChi == 1)
            {
                // These branches reuse the names vungMien1, tinhId, huyenId and xaId. That is
                // possible because only one LoaiDiaChi branch ever runs.
                if (searchBO.VungMienId != null)
                {
                    queryString.Append(" AND (t.VUNG_MIEN = :vungMien1)");
                    lstOfParams.Add("vungMien1", searchBO.VungMienId);
                }
                if (searchBO.TinhId != null)
                {
                    queryString.Append(" AND d.TINH_ID = :tinhId");
                    lstOfParams.Add("tinhId", searchBO.TinhId);
                }

                if (searchBO.HuyenId != null)
                {
                    queryString.Append(" AND d.HUYEN_ID = :huyenId");
                    lstOfParams.Add("huyenId", searchBO.HuyenId);
                }

                if (searchBO.XaId != null)
                {
                    queryString.Append(" AND d.XA_ID = :xaId");
                    lstOfParams.Add("xaId", searchBO.XaId);
                }
            }
            else if (searchBO.LoaiDiaChi == 2)
            {
                if (searchBO.VungMienId != null)
                {
                    queryString.Append(" AND (t_dk.VUNG_MIEN = :vungMien1)");
                    lstOfParams.Add("vungMien1", searchBO.VungMienId);
                }
                if (searchBO.TinhId != null)
                {
                    queryString.Append(" AND d.TINH_DANG_KY_ID = :tinhId");
                    lstOfParams.Add("tinhId", searchBO.TinhId);
                }

                if (searchBO.HuyenId != null)
                {
                    queryString.Append(" AND d.HUYEN_DANG_KY_ID = :huyenId");
                    lstOfParams.Add("huyenId", searchBO.HuyenId);
                }

                if (searchBO.XaId != null)
                {
                    queryString.Append(" AND d.XA_DANG_KY_ID = :xaId");
                    lstOfParams.Add("xaId", searchBO.XaId);
                }
            }

            // A DonViTao of 1 keeps only records whose NGUOI_TAO equals userId, and 2 keeps only
            // the others. Null or any other value leaves the creator unfiltered.
            if (searchBO.DonViTao != null)
            {
                if (searchBO.DonViTao == 1)
                {
                    queryString.Append(" AND d.NGUOI_TAO = :nguoiTao");
                    lstOfParams.Add("nguoiTao", userId);
                }
                else if (searchBO.DonViTao == 2)
                {
                    queryString.Append(" AND d.NGUOI_TAO != :nguoiTao");
                    lstOfParams.Add("nguoiTao", userId);
                }
            }


            if (searchBO.DanTocId != null)
            {
                queryString.Append(" AND d.DAN_TOC_ID = :danTocId");
                lstOfParams.Add("danTocId", searchBO.DanTocId);
            }

            // The bound value is parsed by to_date with the dd/mm/yyyy mask. trunc removes the
            // time of day, so a birth at 23:00 on the end date still passes the upper bound.
            if (searchBO.NgaySinhTuNgay != null)
            {
                queryString.Append(" AND trunc(d.NGAY_SINH) >= trunc(to_date(:ngaySinhTu,'dd/mm/yyyy'))");
                lstOfParams.Add("ngaySinhTu", searchBO.NgaySinhTuNgay);
            }

            if (searchBO.NgaySinhToiNgay != null)
            {
                queryString.Append(" AND trunc(d.NGAY_SINH) <= trunc(to_date(:ngaySinhToi,'dd/mm/yyyy'))");
                lstOfParams.Add("ngaySinhToi", searchBO.NgaySinhToiNgay);
            }

            if (searchBO.NgungTheoDoi != null)
            {
                queryString.Append(" AND d.NGUNG_THEO_DOI = :ngungTheoDoi");
                lstOfParams.Add("ngungTheoDoi", searchBO.NgungTheoDoi);
            }

            keyword = searchBO.Keyword;
            if (!string.IsNullOrWhiteSpace(keyword))
            {
                // The keyword is lowercased and then passed through ConvertToUnSign before use.
                // Both the code match and the name search therefore see the converted text.
                keyword = CommonConvert.ConvertToUnSign(searchBO.Keyword.ToLower());
                // thực hiện tìm MA_DOI_TUONG
                Regex regexKeyword = new Regex("\\d{15,}");
                // A run of 15 or more digits anywhere in the keyword selects an exact match on
                // ma_doi_tuong. The whole converted keyword is bound, not just the digits. For
                // example, "123456789012345" becomes an equality test, while "12345" falls through
                // to the name search.
                if (regexKeyword.Match(keyword).Success)
                {
                    queryString.AppendLine(" and d.ma_doi_tuong = :keyword");
                    lstOfParams.Add("keyword", keyword);
                }
                else if (!string.IsNullOrWhiteSpace(keyword))
                {
                    // thực hiện tìm họ tên
                    queryString.AppendLine(" and contains(d.ho_ten_en, :keyword) > 0 ");

                    // Oracle Text treats text inside braces literally. Wrapping the keyword this
                    // way stops words such as "and" or symbols in a name from acting as query
                    // operators. For example, "nguyen van a" is bound as "{nguyen van a}".
                    lstOfParams.Add("keyword", string.Format("{{{0}}}", keyword));
                }
            }

            return queryString.ToString();
        }

        /// <summary>
        /// Builds a new DoiTuongBO that copies the identity, vaccination and both address blocks
        /// field by field. The input object is left unchanged. The separate parent and guardian
        /// fields are then rewritten into DS_NGUOI_CHAM_SOC.
        /// </summary>
        public DoiTuongBO Tranform(DoiTuongBO doiTuongBO)
        {
            DoiTuongBO doiTuong = new DoiTuongBO
            {
                DOI_TUONG_ID = doiTuongBO.DOI_TUONG_ID,
                MA_DOI_TUONG = doiTuongBO.MA_DOI_TUONG,
                HO_TEN = doiTuongBO.HO_TEN,
                NGAY_SINH = doiTuongBO.NGAY_SINH,
                GIOI_TINH = doiTuongBO.GIOI_TINH,
                DAN_TOC_ID = doiTuongBO.DAN_TOC_ID,
                TEN_DAN_TOC = doiTuongBO.TEN_DAN_TOC,
                SO_DIEN_THOAI = doiTuongBO.SO_DIEN_THOAI,
                CMND = doiTuongBO.CMND,
                THE_BHYT = doiTuongBO.THE_BHYT,
                GHI_CHU = doiTuongBO.GHI_CHU,
                TIEM_CHUNG_DAY_DU = doiTuongBO.TIEM_CHUNG_DAY_DU,
                NGUNG_THEO_DOI = doiTuongBO.NGUNG_THEO_DOI,
                NGAY_TIEM_CHUNG_DAY_DU = doiTuongBO.NGAY_TIEM_CHUNG_DAY_DU,
                TRE_DUOC_BAO_VE_UVSS = doiTuongBO.TRE_DUOC_BAO_VE_UVSS,
                NGAY_BVUVSS = doiTuongBO.NGAY_BVUVSS,
                SO_MUI_UVSS_ME_TIEM = doiTuongBO.SO_MUI_UVSS_ME_TIEM,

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
                TAM_TRU_TEN_THON_AP = doiTuongBO.TAM_TRU_TEN_THON_AP
            };

            // The list is always created, so callers get an empty list rather than null when no
            // mother, father or guardian name is present.
            doiTuong.DS_NGUOI_CHAM_SOC = new System.Collections.Generic.List<NGUOI_CHAM_SOC>();
            // Each caregiver is added only when its name is non-null. The entries go in a fixed
            // order: mother (QUAN_HE 1), father (2), then guardian (3).
            if (doiTuongBO.TEN_ME != null)
            {
                NGUOI_CHAM_SOC me = new NGUOI_CHAM_SOC
                {
                    HO_TEN = doiTuongBO.TEN_ME,
                    NAM_SINH = doiTuongBO.NAM_SINH_ME,
                    CMND = doiTuongBO.CMT_ME,
                    SO_DIEN_THOAI = doiTuongBO.DIEN_THOAI_ME,
                    QUAN_HE = 1
                };

                // NGUOI_CHAM_SOC picks the default caregiver by the same code as QUAN_HE, so at
                // most one entry gets MAC_DINH 1. If it points to someone who was not added, no
                // entry is marked. For example, a mother's name with a null father's name and
                // NGUOI_CHAM_SOC = 2 yields one mother entry with MAC_DINH 0.
                if (doiTuongBO.NGUOI_CHAM_SOC == 1)
                {
                    me.MAC_DINH = 1;
                }
                else
                {
                    me.MAC_DINH = 0;
                }

                doiTuong.DS_NGUOI_CHAM_SOC.Add(me);
            }
            if (doiTuongBO.TEN_BO != null)
            {
                NGUOI_CHAM_SOC bo = new NGUOI_CHAM_SOC
                {
                    HO_TEN = doiTuongBO.TEN_BO,
                    NAM_SINH = doiTuongBO.NAM_SINH_BO,
                    CMND = doiTuongBO.CMT_BO,
                    SO_DIEN_THOAI = doiTuongBO.DIEN_THOAI_BO,
                    QUAN_HE = 2
                };

                if (doiTuongBO.NGUOI_CHAM_SOC == 2)
                {
                    bo.MAC_DINH = 1;
                }
                else
                {
                    bo.MAC_DINH = 0;
                }

                doiTuong.DS_NGUOI_CHAM_SOC.Add(bo);
            }
            if (doiTuongBO.TEN_NGUOI_BAO_HO != null)
            {
                NGUOI_CHAM_SOC nguoiBaoHo = new NGUOI_CHAM_SOC
                {
                    HO_TEN = doiTuongBO.TEN_NGUOI_BAO_HO,
                    NAM_SINH = doiTuongBO.NAM_SINH_NGUOI_BAO_HO,
                    CMND = doiTuongBO.CMT_NGUOI_BAO_HO,
                    SO_DIEN_THOAI = doiTuongBO.DIEN_THOAI_NGUOI_BAO_HO,
                    QUAN_HE = 3
                };

                if (doiTuongBO.NGUOI_CHAM_SOC == 3)
                {
                    nguoiBaoHo.MAC_DINH = 1;
                }
                else
                {
                    nguoiBaoHo.MAC_DINH = 0;
                }

                doiTuong.DS_NGUOI_CHAM_SOC.Add(nguoiBaoHo);
            }

            return doiTuong;
        }
    }
}
