/*
 * Builds and runs one Oracle report query that returns, for each province, district, commune,
 * agent, facility, login and collaborator code, the successful top-up total, new subscription
 * counts and fees, cumulative registrations and sent-message counts. The SQL is assembled in a
 * StringBuilder in stages of common table expressions. The optional service-type and service-id
 * filters are re-appended in each stage so every stage sees the same subset of services. All bind
 * values go into one DynamicParameters instance, and the date range is bound under three separate
 * name pairs. A helper turns a comma-separated id string into bind parameters for the same IN
 * filters.
 */
using DAL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using Business.CommonBusiness;
using Business.CommonHelper;
using Dapper;
using System.Transactions;
using Oracle.ManagedDataAccess.Client;
using AutoMapper;

namespace Business.Business
{
    public partial class DaiLyBusiness : GenericBussiness<Model.TCMR.DAI_LY>
    {
        //Thống kê theo CTV và đại lý
        public List<BaoCaoChiTietKhachHangBO> GetBaoCaoChiTietKhachHangSMSDichVu(BaoCaoSearchBO SearchParam)
        {
            // The SQL is appended strictly in order, so each filter block must be added right
            // after the WHERE clause of the stage it belongs to and before that stage's GROUP BY.
            var sb = new StringBuilder();
            var paramater = new DynamicParameters();
            // Composite formatting with (Int16)0 turns every {0} into 0, so only rows whose
            // IS_ACTIVE is 0 take part. TBL_NAPTIEN sums SO_TIEN of top-ups whose CODE is '00'
            // within the day range. TBL_SOTHUEBAO counts registrations made by users of the
            // agent's facility, counts those with MOBILE_NETWORK other than 1 as off-network, and
            // sums service fee and sale price.
            sb.AppendFormat(
                @"WITH TBL_NAPTIEN AS
                                  (SELECT t.TENTINH,
                                    h.TENHUYEN,
                                    x.TENXA,
                                    dl.DAI_LY_ID,
                                    cs.TENCOSO,
                                    lsnt.TEN_DANG_NHAP,
                                    lsnt.MA_CONG_TAC_VIEN,
                                    SUM(lsnt.SO_TIEN) AS SO_TIEN_DA_NAP
                                  FROM tcdv_dai_ly dl
                                  JOIN cosotiemchung cs
                                  ON dl.CO_SO_ID = cs.COSO_ID
                                  JOIN tcdv_lich_su_nap_tien lsnt
                                  ON dl.DAI_LY_ID = lsnt.DAI_LY_ID
                                  JOIN tinh t
                                  ON cs.TINH_ID = t.TINH_ID
                                  LEFT JOIN huyen h
                                  ON cs.HUYEN_ID = h.HUYEN_ID
                                  LEFT JOIN xa x
                                  ON cs.XA_ID               = x.XA_ID
                                  WHERE cs.IS_ACTIVE        = {0}
                                  AND dl.IS_ACTIVE          = {0}
                                  AND t.IS_ACTIVE           = {0}
                                  AND lsnt.CODE             = '00'
                                  AND TRUNC(lsnt.NGAY_NAP) >= TRUNC(TO_DATE(:TU_NGAY1, 'dd/mm/yyyy'))
                                  AND TRUNC(lsnt.NGAY_NAP) <= TRUNC(TO_DATE(:TOI_NGAY1, 'dd/mm/yyyy'))
                                  GROUP BY t.TENTINH,
                                    h.TENHUYEN,
                                    x.TENXA,
                                    lsnt.TEN_DANG_NHAP,
                                    dl.DAI_LY_ID,
                                    cs.TENCOSO,
                                    lsnt.MA_CONG_TAC_VIEN
                                  ) ,
                                  TBL_SOTHUEBAO AS
                                  (SELECT t.TENTINH,
                                    h.TENHUYEN,
                                    x.TENXA,
                                    dl.DAI_LY_ID,
                                    cs.TENCOSO,
                                    dm.TENDANGNHAP AS TEN_DANG_NHAP,
                                    dvdk.MA_CONG_TAC_VIEN,
                                    COUNT(*) AS TONG_THUE_BAO,
                                    SUM(
                                    CASE
                                      WHEN dvdk.MOBILE_NETWORK <> 1
                                      THEN 1
                                      ELSE 0
                                    END)                AS NGOAI_MANG,
                                    SUM(dv.PHI_DICH_VU) AS TIEU_DUNG,
                                    SUM(dv.GIA_BAN)     AS TOAN_BO_GOI_CUOC
                                  FROM tcdv_dai_ly dl
                                  JOIN cosotiemchung cs
                                  ON dl.CO_SO_ID = cs.COSO_ID
                                  JOIN dm_nguoidung dm
                                  ON dm.COSO_ID = cs.COSO_ID
                                  JOIN tcdv_dich_vu_dang_ky dvdk
                                  ON dvdk.NGUOI_TAO = dm.DM_NGUOIDUNG_ID
                                  JOIN dich_vu dv
                                  ON dvdk.DICH_VU_ID = dv.DICH_VU_ID
                                  JOIN tinh t
                                  ON cs.TINH_ID = t.TINH_ID
                                  LEFT JOIN huyen h
                                  ON cs.HUYEN_ID = h.HUYEN_ID
                                  LEFT JOIN xa x
                                  ON cs.XA_ID                   = x.XA_ID
                                  WHERE cs.IS_ACTIVE            = {0}
                                  AND dl.IS_ACTIVE              = {0}
                                  AND dm.IS_ACTIVE              = {0}
                                  AND dvdk.IS_ACTIVE            = {0}
                                  AND dv.IS_ACTIVE              = {0} ", (Int16)0);
            // The SQL passes these values through TO_DATE with 'dd/mm/yyyy', so they must be text
            // in that form. TRUNC on both sides compares whole days, so a range ending on a given
            // day still keeps a top-up made late that same day.
            paramater.Add("TU_NGAY1", SearchParam.TU_NGAY);
            paramater.Add("TOI_NGAY1", SearchParam.TOI_NGAY);

            // A null or -1 service type means no filter. At this point the text is inside
            // TBL_SOTHUEBAO, so the filter narrows subscription counts and fees only; top-up sums
            // are never filtered by service.
            if (SearchParam.LOAI_DICH_VU != null && SearchParam.LOAI_DICH_VU != -1)
            {
                sb.AppendFormat($@"AND dv.LOAI_DICH_VU = {SearchParam.LOAI_DICH_VU} ");
            }
            // The shared helper binds each id from the list as a parameter and returns the
            // placeholder text placed inside IN ( ).
            if (SearchParam.DS_DICH_VU_ID != null && SearchParam.DS_DICH_VU_ID.Count > 0)
            {
                string param = CommonConvert.InsertDapperParameters(ref paramater, SearchParam.DS_DICH_VU_ID, "dsDichVuId");
                sb.AppendFormat(@"AND dv.DICH_VU_ID IN ( " + param + ") ");
            }
            // The string form may be given together with the list, in which case both IN clauses
            // are ANDed and only ids present in both remain.
            if (!string.IsNullOrEmpty(SearchParam.STRING_DS_DICH_VU_ID) && SearchParam.STRING_DS_DICH_VU_ID.Length > 0)
            {
                string param = InsertStringDichVuIdParameters(ref paramater, SearchParam.STRING_DS_DICH_VU_ID);
                sb.AppendFormat(@"AND dv.DICH_VU_ID IN ( " + param + ") ");
            }
            // The interpolated string turns {{0}} into {0} before AppendFormat replaces it with 0.
            // TBL_DONVI full-outer-joins the two stages on location names, facility, login and
            // collaborator code, so a collaborator with top-ups but no new subscriptions, or the
            // reverse, still gets a row. NVL takes whichever side exists and zero-fills the two
            // counts, and NOI_MANG is the total minus off-network, e.g. 10 subscriptions with 3
            // off-network give 7. HET_HAN is always 0.
            sb.AppendFormat($@"AND TRUNC(dvdk.NGAY_BAT_DAU) >= TRUNC(TO_DATE(:TU_NGAY2, 'dd/mm/yyyy'))
                                  AND TRUNC(dvdk.NGAY_BAT_DAU) <= TRUNC(TO_DATE(:TOI_NGAY2, 'dd/mm/yyyy'))
                                  GROUP BY t.TENTINH,
                                    h.TENHUYEN,
                                    x.TENXA,
                                    dm.TENDANGNHAP,
                                    dl.DAI_LY_ID,
                                    cs.TENCOSO,
                                    dvdk.MA_CONG_TAC_VIEN
                                  ),
                                  TBL_DONVI AS
                                  (SELECT NVL(stn.TENTINH, tn.TENTINH) AS TEN_TINH,
                                    NVL(stn.TENHUYEN, tn.TENHUYEN)     AS TEN_HUYEN,
                                    NVL(stn.TENXA, tn.TENXA)           AS TEN_XA,
                                    NVL(stn.DAI_LY_ID, tn.DAI_LY_ID)   AS DAI_LY_ID,
                                    NVL(stn.TENCOSO, tn.TENCOSO) TEN_CO_SO,
                                    NVL(stn.TEN_DANG_NHAP, tn.TEN_DANG_NHAP) TEN_DANG_NHAP,
                                    NVL(stn.MA_CONG_TAC_VIEN, tn.MA_CONG_TAC_VIEN) MA_CTV,
                                    NVL(tn.TONG_THUE_BAO,0) TONG_THUE_BAO,
                                    (NVL(tn.TONG_THUE_BAO,0) - NVL(tn.NGOAI_MANG,0)) NOI_MANG,
                                    NVL(tn.NGOAI_MANG,0) NGOAI_MANG,
                                    stn.SO_TIEN_DA_NAP,
                                    tn.TIEU_DUNG,
                                    tn.TOAN_BO_GOI_CUOC,
                                    0 AS HET_HAN
                                  FROM TBL_NAPTIEN stn
                                  FULL OUTER JOIN TBL_SOTHUEBAO tn
                                  ON (stn.TENTINH          = tn.TENTINH
                                  AND stn.TENHUYEN         = tn.TENHUYEN
                                  AND stn.TENXA            = tn.TENXA
                                  AND stn.TENCOSO          = tn.TENCOSO
                                  AND stn.TEN_DANG_NHAP    = tn.TEN_DANG_NHAP
                                  AND stn.MA_CONG_TAC_VIEN = tn.MA_CONG_TAC_VIEN)
                                  ) ,
                                  TBL AS
                                  (SELECT dt.TEN_TINH,
                                    dt.TEN_HUYEN,
                                    dt.TEN_XA,
                                    dt.DAI_LY_ID,
                                    dt.TEN_CO_SO,
                                    dt.TEN_DANG_NHAP,
                                    dt.MA_CTV,
                                    dt.TONG_THUE_BAO,
                                    dt.NOI_MANG,
                                    dt.NGOAI_MANG,
                                    dt.SO_TIEN_DA_NAP,
                                    dt.TIEU_DUNG,
                                    dt.TOAN_BO_GOI_CUOC,
                                    dt.HET_HAN,
                                    COUNT(dvdk.DICH_VU_DANG_KY_ID) AS THUE_BAO_LUY_KE
                                  FROM TBL_DONVI dt
                                  JOIN tcdv_dai_ly dl
                                  ON dt.DAI_LY_ID = dl.DAI_LY_ID
                                  JOIN cosotiemchung cs
                                  ON dl.CO_SO_ID = cs.COSO_ID
                                  JOIN dm_nguoidung dm
                                  ON dm.COSO_ID = dl.CO_SO_ID
                                  LEFT JOIN tcdv_dich_vu_dang_ky dvdk
                                  ON dm.DM_NGUOIDUNG_ID = dvdk.NGUOI_TAO
                                  LEFT JOIN dich_vu dv
                                  ON dv.DICH_VU_ID = dvdk.DICH_VU_ID
                                  WHERE dl.IS_ACTIVE    = {{0}}
                                  AND cs.IS_ACTIVE      = {{0}}
                                  AND dm.IS_ACTIVE      = {{0}} ", (Int16)0);
            // Second binding of the same range, read by TBL_SOTHUEBAO's NGAY_BAT_DAU condition
            // above.
            paramater.Add("TU_NGAY2", SearchParam.TU_NGAY);
            paramater.Add("TOI_NGAY2", SearchParam.TOI_NGAY);

            // TBL counts registrations by the facility's users into THUE_BAO_LUY_KE with no date
            // limit. The same service filters are repeated here so that count covers the same
            // services, this time with the type going through a {0} placeholder.
            if (SearchParam.LOAI_DICH_VU != null && SearchParam.LOAI_DICH_VU != -1)
            {
                sb.AppendFormat(@"AND dv.LOAI_DICH_VU = {0} ", SearchParam.LOAI_DICH_VU);
            }
            if (SearchParam.DS_DICH_VU_ID != null && SearchParam.DS_DICH_VU_ID.Count > 0)
            {
                // The same list and prefix are passed as in the first stage, so this stage filters
                // on the same ids.
                string param = CommonConvert.InsertDapperParameters(ref paramater, SearchParam.DS_DICH_VU_ID, "dsDichVuId");
                sb.AppendFormat(@"AND dv.DICH_VU_ID IN ( " + param + ") ");
            }
            if (!string.IsNullOrEmpty(SearchParam.STRING_DS_DICH_VU_ID) && SearchParam.STRING_DS_DICH_VU_ID.Length > 0)
            {
                string param = InsertStringDichVuIdParameters(ref paramater, SearchParam.STRING_DS_DICH_VU_ID);
                sb.AppendFormat(@"AND dv.DICH_VU_ID IN ( " + param + ") ");
            }

            // The final SELECT renames columns to the report's names and joins each TBL row back
            // to the facility's users and to their registrations for the same collaborator code
            // within the date range. It then left-joins the message history. COUNT over the
            // history id counts messages, the CASE counts those with MOBILE_NETWORK other than 1,
            // and COUNT DISTINCT counts matched registrations once each. For example, one
            // registration with three messages gives 3 and 1.
            sb.AppendFormat($@"GROUP BY dt.TEN_TINH,
                                    dt.TEN_HUYEN,
                                    dt.TEN_XA,
                                    dt.DAI_LY_ID,
                                    dt.TEN_CO_SO,
                                    dt.TEN_DANG_NHAP,
                                    dt.MA_CTV,
                                    dt.TONG_THUE_BAO,
                                    dt.NOI_MANG,
                                    dt.NGOAI_MANG,
                                    dt.SO_TIEN_DA_NAP,
                                    dt.TIEU_DUNG,
                                    dt.TOAN_BO_GOI_CUOC,
                                    dt.HET_HAN
                                  )
                                SELECT dt.TEN_TINH,
                                  dt.TEN_HUYEN,
                                  dt.TEN_XA,
                                  dt.DAI_LY_ID,
                                  dt.TEN_CO_SO TEN_CO_SO_Y_TE,
                                  dt.TEN_DANG_NHAP,
                                  dt.MA_CTV MA_CONG_TAC_VIEN,
                                  dt.TONG_THUE_BAO TONG_THUE_BAO_DANG_KY_MOI,
                                  dt.NOI_MANG TONG_THUE_BAO_NOI_MANG,
                                  dt.NGOAI_MANG TONG_THUE_BAO_NGOAI_MANG,
                                  dt.SO_TIEN_DA_NAP TONG_NAP_TIEN_TAI_KHOAN,
                                  dt.TIEU_DUNG TONG_PHI_DICH_VU,
                                  dt.TOAN_BO_GOI_CUOC TONG_GIA_BAN,
                                  dt.HET_HAN TONG_THUE_BAO_HET_HAN,
                                  dt.THUE_BAO_LUY_KE TONG_THUE_BAO_DANG_HOAT_DONG,
                                  COUNT(lsgt.LICH_SU_GUI_TIN_ID) AS TONG_SO_TIN_NHAN_DA_GUI,
                                  SUM(
                                  CASE
                                    WHEN lsgt.MOBILE_NETWORK <> 1
                                    THEN 1
                                    ELSE 0
                                  END)                                     AS SO_TIN_NHAN_DA_GUI_NGOAI_MANG,
                                  COUNT(DISTINCT dvdk.DICH_VU_DANG_KY_ID) AS TONG_SO_THUE_BAO_DA_GUI
                                FROM TBL dt
                                JOIN tcdv_dai_ly dl
                                ON dt.DAI_LY_ID = dl.DAI_LY_ID
                                JOIN cosotiemchung cs
                                ON dl.CO_SO_ID = cs.COSO_ID
                                JOIN dm_nguoidung dm
                                ON dm.COSO_ID = dl.CO_SO_ID
                                LEFT JOIN
                                  (SELECT dvdk.*
                                  FROM tcdv_dich_vu_dang_ky dvdk
                                  JOIN dich_vu dv
                                  ON dv.DICH_VU_ID              = dvdk.DICH_VU_ID 
                                WHERE (1 = 1) ");
            // Service filters go inside the derived table so they narrow registrations before the
            // left join. WHERE (1 = 1) lets every optional filter start with AND.
            if (SearchParam.LOAI_DICH_VU != null && SearchParam.LOAI_DICH_VU != -1)
            {
                sb.AppendFormat(@"AND dv.LOAI_DICH_VU = {0} ", SearchParam.LOAI_DICH_VU);
            }
            if (SearchParam.DS_DICH_VU_ID != null && SearchParam.DS_DICH_VU_ID.Count > 0)
            {
                string param = CommonConvert.InsertDapperParameters(ref paramater, SearchParam.DS_DICH_VU_ID, "dsDichVuId");
                sb.AppendFormat(@"AND dv.DICH_VU_ID IN ( " + param + ") ");
            }
            if (!string.IsNullOrEmpty(SearchParam.STRING_DS_DICH_VU_ID) && SearchParam.STRING_DS_DICH_VU_ID.Length > 0)
            {
                string param = InsertStringDichVuIdParameters(ref paramater, SearchParam.STRING_DS_DICH_VU_ID);
                sb.AppendFormat(@"AND dv.DICH_VU_ID IN ( " + param + ") ");
            }
            // {0} becomes 0 for the IS_ACTIVE test. Keeping the active, collaborator-code and date
            // conditions in the ON clause rather than WHERE keeps TBL rows that have no such
            // registration, and those rows get zero message counts.
            sb.AppendFormat(@" ) dvdk
                                ON (dm.DM_NGUOIDUNG_ID         = dvdk.NGUOI_TAO
                                AND dvdk.IS_ACTIVE            = {0}
                                AND dvdk.MA_CONG_TAC_VIEN     = dt.MA_CTV
                                AND TRUNC(dvdk.NGAY_BAT_DAU) >= TRUNC(TO_DATE(:TU_NGAY3, 'dd/mm/yyyy'))
                                AND TRUNC(dvdk.NGAY_BAT_DAU) <= TRUNC(TO_DATE(:TOI_NGAY3, 'dd/mm/yyyy')))
                                LEFT JOIN tcdv_lich_su_gui_tin lsgt
                                ON lsgt.DICH_VU_DANG_KY_ID = dvdk.DICH_VU_DANG_KY_ID
                                WHERE (1                 =1) ", (Int16)0);
            // Third binding of the range, used for the registration window of the final stage.
            paramater.Add("TU_NGAY3", SearchParam.TU_NGAY);
            paramater.Add("TOI_NGAY3", SearchParam.TOI_NGAY);

            // -1 means all provinces, while district and commune are skipped on either 0 or -1.
            // These conditions act only on the final WHERE through cs, so the earlier stages still
            // aggregate across all locations before rows are dropped.
            if (SearchParam.TINH_ID != -1)
            {
                sb.Append("AND cs.TINH_ID   = :pTINH_ID ");
                paramater.Add("pTINH_ID", SearchParam.TINH_ID);
            }
            if (SearchParam.HUYEN_ID != 0 && SearchParam.HUYEN_ID != -1)
            {
                sb.Append("AND cs.HUYEN_ID   = :pHUYEN_ID ");
                paramater.Add("pHUYEN_ID", SearchParam.HUYEN_ID);
            }
            if (SearchParam.XA_ID != 0 && SearchParam.XA_ID != -1)
            {
                sb.Append("AND cs.XA_ID   = :pXA_ID ");
                paramater.Add("pXA_ID", SearchParam.XA_ID);
            }
            // Grouping on every TBL column yields one output row per distinct TBL row. NLSSORT
            // with the vietnamese sort orders names by Vietnamese collation rather than by binary
            // character codes, and the collaborator code breaks remaining ties.
            sb.Append(@"GROUP BY dt.TEN_TINH,
                              dt.TEN_HUYEN,
                              dt.TEN_XA,
                              dt.DAI_LY_ID,
                              dt.TEN_CO_SO,
                              dt.TEN_DANG_NHAP,
                              dt.MA_CTV,
                              dt.TONG_THUE_BAO,
                              dt.NOI_MANG,
                              dt.NGOAI_MANG,
                              dt.SO_TIEN_DA_NAP,
                              dt.TIEU_DUNG,
                              dt.TOAN_BO_GOI_CUOC,
                              dt.HET_HAN,
                              dt.THUE_BAO_LUY_KE
                            ORDER BY NLSSORT(dt.TEN_TINH,'NLS_SORT=vietnamese'),
                              NLSSORT(dt.TEN_HUYEN,'NLS_SORT=vietnamese'),
                              NLSSORT(dt.TEN_XA,'NLS_SORT=vietnamese'),
                              NLSSORT(dt.TEN_CO_SO,'NLS_SORT=vietnamese'),
                              NLSSORT(dt.TEN_DANG_NHAP,'NLS_SORT=vietnamese'),
                              dt.MA_CTV");
            string sqlText = sb.ToString();
            // The aliases of the final SELECT are the column names the rows come back with, so
            // renaming an alias changes what reaches BaoCaoChiTietKhachHangBO.
            var result = Query<BaoCaoChiTietKhachHangBO>(sqlText, paramater, null, true, null, CommandType.Text).ToList();
            return result;
        }

        /// <summary>
        /// Turns a comma-separated id string into bind parameters and returns the placeholder text
        /// for an IN list. Each piece is trimmed and parsed as a decimal with invariant culture,
        /// and pieces that fail are dropped, e.g. "12, x, 7.0" yields 12 and 7.0. Because the
        /// string is split on commas first, no thousands separator ever reaches the parser. The
        /// caller's parameter set is extended in place under the strDsDichVuId prefix, and the
        /// caller invokes this once per stage with the same string.
        /// </summary>
        private string InsertStringDichVuIdParameters(ref DynamicParameters paramater, string dsDichVuId)
        {
            var dsId = new List<decimal>();
            foreach (var item in dsDichVuId.Split(','))
            {
                decimal id;
                if (decimal.TryParse(item.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out id))
                {
                    dsId.Add(id);
                }
            }
            // When nothing parses, the literal NULL makes the clause IN ( NULL ), which no row
            // satisfies. An all-invalid string therefore filters out every row rather than none.
            if (dsId.Count == 0)
            {
                return "NULL";
            }
            return CommonConvert.InsertDapperParameters(ref paramater, dsId, "strDsDichVuId");
        }
    }
}
