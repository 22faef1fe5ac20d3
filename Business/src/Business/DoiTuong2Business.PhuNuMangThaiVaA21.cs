/*
 * Lists women at a facility, split by pregnancy status, and builds one vaccination record per
 * person. The two women queries apply the same birth-year and THON_AP filters. GetDsPhuNuMangThai
 * returns women who have a LICH_SU_MANG_THAI row with TRANG_THAI 1, and its IDs can be passed to
 * GetDsPhuNuKhongMangThai to fetch the remaining women. Both methods fill SO_MUI_UV for each woman
 * through LichSuTiem2Business, then apply the dose-count limit in memory. GetAllDoiTuongA21 joins
 * people to their vaccination history and folds the flat rows into one SoTiemChungA2BO per person.
 */
using Business.CommonBusiness;
using DAL.Mongo;
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using Model.TCMR;
using System.Text;
using System.Data;
using MongoDB.Bson;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        #region Phu nu mang thai
        /// <summary>
        /// Returns at most one row per woman, taken from her newest pregnancy record, with
        /// TRANG_THAI_MANG_THAI set to 1 or 2. The value is 2 when any date in NgayHenTiem falls
        /// after that pregnancy's ten-month window or after the recorded birth date. fromYear and
        /// toYear bound the birth year inclusively. dsThonApId restricts the registered THON_AP,
        /// and soMuiUVDaTiem caps the counted SO_MUI_UV. A null filter argument skips that
        /// condition, but NgayHenTiem is iterated directly.
        /// </summary>
        public List<DanhSachPhuNuBO> GetDsPhuNuMangThai(decimal CoSoID, List<DateTime> NgayHenTiem,int? fromYear, int? toYear, int? soMuiUVDaTiem, List<int> dsThonApId)
        {
            // Obtained once here and used in the per-woman loop below, which makes one count call
            // per returned woman.
            var lsTiemAccess = this.GetBusiness<LichSuTiem2Business>();
            List<DanhSachPhuNuBO> lstDanhSachPhuNuFilter = new List<DanhSachPhuNuBO>();
            StringBuilder sb = new StringBuilder();
            var param = new DynamicParameters();
            // Only the facility id and the two optional years are bound as parameters. THON_AP ids
            // are written into the SQL text as joined numbers.
            param.Add("pCO_SO_ID", CoSoID);

            sb.Append("SELECT dt.DOI_TUONG_2_ID DOI_TUONG_ID, ");
            sb.Append("  dt.HO_TEN, ");
            sb.Append("  dt.NGAY_SINH, ");
            sb.Append("  dt.MA_DINH_DANH CMT, ");
            sb.Append("  x.TENXA TEN_XA, ");
            sb.Append("  h.TENHUYEN TEN_HUYEN, ");
            sb.Append("  t.TENTINH TEN_TINH, ");
            sb.Append("  lsmt.NGAY_MANG_THAI, ");
            sb.Append("  lsmt.NGAY_SINH_EM_BE, ");
            // Every row starts as 1. The loop further down may change it to 2 after comparing the
            // row against the appointment dates.
            sb.Append("  1 AS TRANG_THAI_MANG_THAI ");
            sb.Append("FROM DOI_TUONG_2 dt ");
            sb.Append("LEFT JOIN TINH t ");
            sb.Append("ON dt.TINH_ID = t.TINH_ID AND t.IS_ACTIVE = 0 ");
            sb.Append("LEFT JOIN HUYEN h ");
            sb.Append("ON dt.HUYEN_ID = h.HUYEN_ID AND h.IS_ACTIVE = 0 ");
            sb.Append("LEFT JOIN XA x ");
            sb.Append("ON dt.XA_ID = x.XA_ID AND x.IS_ACTIVE = 0");

            sb.Append("LEFT JOIN THON_AP ta ");
            sb.Append("ON dt.THON_AP_DANG_KY_ID = ta.THON_AP_ID AND ta.IS_ACTIVE = 0 ");

            // Joining the pregnancy history here returns one row per matching pregnancy, so a
            // woman with several records appears several times until the de-duplication loop runs.
            sb.Append("LEFT JOIN LICH_SU_MANG_THAI lsmt ");
            sb.Append("ON dt.DOI_TUONG_2_ID    = lsmt.DOI_TUONG_ID AND lsmt.TRANG_THAI = 1 AND lsmt.IS_ACTIVE = 0");


            sb.Append("WHERE dt.CO_SO_ID       = :pCO_SO_ID ");
            if(fromYear != null)
            {
                // The birth year is rendered as a four-character string and compared with the
                // integer parameter, so both bounds are inclusive. For example, fromYear 1990 and
                // toYear 1995 keep births from 1990 through 1995.
                sb.Append("AND to_char(dt.NGAY_SINH, 'YYYY') >= :pFROM_YEAR ");
                param.Add("pFROM_YEAR", fromYear);
            }
                
            if(toYear != null)
            { 
                sb.Append("AND to_char(dt.NGAY_SINH, 'YYYY') <= :pTO_YEAR ");
                param.Add("pTO_YEAR", toYear);
            }

            if (dsThonApId != null && dsThonApId.Count > 0)
            {

                // The id -1 selects women whose registered THON_AP id finds no active THON_AP row.
                // With other ids present it is OR-ed with an IN list. For example, [-1, 4, 7]
                // yields "ta.THON_AP_ID is null OR dt.THON_AP_DANG_KY_ID IN (-1,4,7)".
                if (dsThonApId.Contains(-1))
                {
                    if (dsThonApId.Count == 1)
                    {
                        sb.Append(" AND ta.THON_AP_ID is null ");
                    }
                    else
                    {
                        sb.Append(" AND ((ta.THON_AP_ID is null) OR (dt.THON_AP_DANG_KY_ID IN ( ");
                        sb.Append(String.Join(",", dsThonApId));
                        sb.Append("))) ");
                    }
                }
                else
                {
                    // Without -1, only the listed registered THON_AP ids match. An empty or null
                    // list adds no condition at all.
                    sb.Append(" AND dt.THON_AP_DANG_KY_ID IN ( ");
                    sb.Append(String.Join(",", dsThonApId));
                    sb.Append(") ");
                }
            }

            
            sb.Append("AND dt.GIOI_TINH        = 1 ");
            // Repeating the join's conditions in WHERE drops women with no matching pregnancy row.
            // As a result, only women with a TRANG_THAI 1 pregnancy record are returned.
            sb.Append("AND lsmt.TRANG_THAI     = 1 ");
            sb.Append("AND dt.IS_ACTIVE        = 0 ");
            sb.Append("AND lsmt.IS_ACTIVE      = 0 ");
            sb.Append("AND (dt.NGUNG_THEO_DOI IS NULL ");
            sb.Append("OR dt.NGUNG_THEO_DOI    = 0) ");
            // The de-duplication loop below depends on this order. Rows for one woman are
            // adjacent, with her newest NGAY_MANG_THAI first.
            sb.Append("ORDER BY dt.DOI_TUONG_2_ID, ");
            sb.Append("  lsmt.NGAY_MANG_THAI DESC");

            List<DanhSachPhuNuBO> lstDanhSachPhuNu = this.Query<DanhSachPhuNuBO>(sb.ToString(), param).ToList();
            // Keeps the first row each time DOI_TUONG_ID changes, which is the newest pregnancy
            // because of the ORDER BY. For example, rows (5, newer), (5, older), (8, only) reduce
            // to (5, newer) and (8, only). The starting value -1 only needs to differ from the
            // first id.
            decimal t = -1;
            foreach (var item in lstDanhSachPhuNu)
            {
                if (t != item.DOI_TUONG_ID)
                {
                    t = item.DOI_TUONG_ID;
                    lstDanhSachPhuNuFilter.Add(item);
                }
            }

            foreach (var item in lstDanhSachPhuNuFilter)
            {
                // The count is stored on each kept woman before the soMuiUVDaTiem filter runs, so
                // it is computed even for women that filter later removes.
                item.SO_MUI_UV = lsTiemAccess.DemSoMuiUVPhuNuNew(item.DOI_TUONG_ID);

                foreach (var nht in NgayHenTiem)
                {
                    // The cut-off is the pregnancy date plus ten calendar months, compared by date
                    // only. For example, a pregnancy start in March gives a January cut-off the
                    // next year, and any appointment after that sets status 2. An earlier recorded
                    // birth date also triggers status 2. The break stops the search once one
                    // appointment date qualifies.
                    if (item.NGAY_MANG_THAI.Value.Date.AddMonths(10) < nht.Date || (item.NGAY_SINH_EM_BE.HasValue && item.NGAY_SINH_EM_BE.Value.Date < nht.Date))
                    {
                        item.TRANG_THAI_MANG_THAI = 2;
                        break;
                    }
                }
            }

            if(soMuiUVDaTiem != null)
            {
                // The limit is inclusive. For example, soMuiUVDaTiem 2 keeps women with 0, 1 or 2
                // counted doses.
                lstDanhSachPhuNuFilter = lstDanhSachPhuNuFilter.Where(o => o.SO_MUI_UV <= soMuiUVDaTiem).ToList();
            }

            return lstDanhSachPhuNuFilter;
        }

        /// <summary>
        /// Returns active, still-followed women at the facility, excluding the ids in
        /// dsDoiTuongIdPhuNuMangThai, each with the constant status 2. It uses the same birth-year,
        /// THON_AP and SO_MUI_UV filters as GetDsPhuNuMangThai. The pregnancy table is not joined,
        /// so each woman yields one row.
        /// </summary>
        public List<DanhSachPhuNuBO> GetDsPhuNuKhongMangThai(decimal CoSoID, List<decimal> dsDoiTuongIdPhuNuMangThai, int? fromYear, int? toYear, int? soMuiUVDaTiem, List<int> dsThonApId)
        {
            var lsTiemAccess = this.GetBusiness<LichSuTiem2Business>();
            StringBuilder sb = new StringBuilder();
            var param = new DynamicParameters();
            param.Add("pCO_SO_ID", CoSoID);

            sb.Append("SELECT dt.DOI_TUONG_2_ID DOI_TUONG_ID, ");
            sb.Append("  dt.HO_TEN, ");
            sb.Append("  dt.NGAY_SINH, ");
            sb.Append("  dt.MA_DINH_DANH CMT, ");
            sb.Append("  x.TENXA TEN_XA, ");
            sb.Append("  h.TENHUYEN TEN_HUYEN, ");
            sb.Append("  t.TENTINH TEN_TINH, ");
            // This query never reads pregnancy records, so the status is fixed at 2 for every row.
            sb.Append("  2 AS TRANG_THAI_MANG_THAI ");
            sb.Append("FROM DOI_TUONG_2 dt ");
            sb.Append("LEFT JOIN TINH t ");
            sb.Append("ON dt.TINH_ID = t.TINH_ID AND t.IS_ACTIVE = 0 ");
            sb.Append("LEFT JOIN HUYEN h ");
            sb.Append("ON dt.HUYEN_ID = h.HUYEN_ID AND h.IS_ACTIVE = 0 ");
            sb.Append("LEFT JOIN XA x ");
            sb.Append("ON dt.XA_ID = x.XA_ID AND x.IS_ACTIVE = 0 ");

            sb.Append("LEFT JOIN THON_AP ta ");
            sb.Append("ON dt.THON_AP_DANG_KY_ID = ta.THON_AP_ID AND ta.IS_ACTIVE = 0");

            sb.Append("WHERE dt.CO_SO_ID       = :pCO_SO_ID ");
            if(fromYear != null)
            {
                sb.Append("AND to_char(dt.NGAY_SINH, 'YYYY') >= :pFROM_YEAR ");
                param.Add("pFROM_YEAR", fromYear);
            }
                
            if(toYear != null)
            { 
                sb.Append("AND to_char(dt.NGAY_SINH, 'YYYY') <= :pTO_YEAR ");
                param.Add("pTO_YEAR", toYear);
            }

            if (dsThonApId != null && dsThonApId.Count > 0)
            {
                // The -1 handling matches the pregnant-women query: -1 alone matches women with no
                // active THON_AP row, and -1 with other ids matches either case.
                if (dsThonApId.Contains(-1))
                {
                    if (dsThonApId.Count == 1)
                    {
                        sb.Append(" AND ta.THON_AP_ID is null ");
                    }
                    else
                    {
                        sb.Append(" AND ((ta.THON_AP_ID is null) OR (dt.THON_AP_DANG_KY_ID IN ( ");
                        sb.Append(String.Join(",", dsThonApId));
                        sb.Append("))) ");
                    }
                }
                else
                {
                    sb.Append(" AND dt.THON_AP_DANG_KY_ID IN ( ");
                    sb.Append(String.Join(",", dsThonApId));
                    sb.Append(") ");
                }
            }

            // Removes women already listed as pregnant, with their ids written inline as a
            // comma-separated list. A null or empty list leaves every woman eligible.
            if (dsDoiTuongIdPhuNuMangThai != null && dsDoiTuongIdPhuNuMangThai.Count > 0) {
                sb.Append("AND dt.DOI_TUONG_2_ID NOT IN ( ");
                sb.Append(String.Join(",", dsDoiTuongIdPhuNuMangThai));
                sb.Append(") ");
            }
            sb.Append("AND dt.GIOI_TINH        = 1 ");
            sb.Append("AND dt.IS_ACTIVE        = 0 ");
            sb.Append("AND (dt.NGUNG_THEO_DOI IS NULL ");
            sb.Append("OR dt.NGUNG_THEO_DOI    = 0) ");
            sb.Append("ORDER BY dt.DOI_TUONG_2_ID ");

            List<DanhSachPhuNuBO> lstDanhSachPhuNuFilter = this.Query<DanhSachPhuNuBO>(sb.ToString(), param).ToList();

            foreach (var item in lstDanhSachPhuNuFilter)
            {
                // Unlike the pregnant-women path, there are no duplicate rows to collapse here, so
                // every returned woman is counted directly.
                item.SO_MUI_UV = lsTiemAccess.DemSoMuiUVPhuNuNew(item.DOI_TUONG_ID);
            }

            if(soMuiUVDaTiem != null)
            {
                // The same inclusive cap as in GetDsPhuNuMangThai, applied after the counts are
                // filled.
                lstDanhSachPhuNuFilter = lstDanhSachPhuNuFilter.Where(o => o.SO_MUI_UV <= soMuiUVDaTiem).ToList();
            }

            return lstDanhSachPhuNuFilter;
        }
        #endregion



        /// <summary>
        /// Builds one SoTiemChungA2BO per person matching the search. The query returns one row per
        /// vaccination-history entry, and those rows are folded into per-dose date and status
        /// fields. Vaccines outside the handled ids go into a per-person list, keyed as
        /// "VACXIN_ID_THU_TU_MUI_TIEM".
        /// </summary>
        public List<SoTiemChungA2BO> GetAllDoiTuongA21(SearchDoiTuongBO searchBO, UserInfoBO userInfo)
        {
            // Inner joins on both the current and registered TINH, HUYEN and XA drop people
            // missing any of those ids. THON_AP is left-joined, so its names may be null.
            string sqlQuery = $@"SELECT INITCAP(d.HO_TEN) AS HO_TEN,
                                  d.MA_DOI_TUONG,
                                  d.NGAY_SINH,
                                  d.GIOI_TINH,
                                  INITCAP(d.ten_me)           AS HO_TEN_ME,
                                  INITCAP(d.ten_bo)           AS HO_TEN_BO,
                                  INITCAP(d.ten_nguoi_bao_ho) AS HO_TEN_NGUOI_BAO_HO,
                                  d.DIEN_THOAI_ME,
                                  d.DIEN_THOAI_BO,
                                  d.DIEN_THOAI_NGUOI_BAO_HO,
                                  d.NGUOI_CHAM_SOC,
                                  d.DIA_CHI,
                                  t.TENTINH  AS TEN_TINH,
                                  h.TENHUYEN AS TEN_HUYEN,
                                  x.TENXA    AS TEN_XA,
                                  ta.TEN_THON_AP,
                                  d.DIA_CHI_DANG_KY,
                                  t_dk.TENTINH  AS TEN_TINH_DANG_KY,
                                  h2.TENHUYEN AS TEN_HUYEN_DANG_KY,
                                  x2.TENXA    AS TEN_XA_DANG_KY,
                                  ta2.TEN_THON_AP AS TEN_THON_AP_DANG_KY,
                                  d.TIEM_CHUNG_DAY_DU   AS TCDD,
                                  d.SO_MUI_UVSS_ME_TIEM AS SO_MUI_UV_ME_TIEM,
                                  l.NGAY_TIEM,
                                  l.VACXIN_ID,
                                  l.THU_TU_MUI_TIEM,
                                  l.VGBSS_24H,
                                  l.SEO,
                                  l.TRANG_THAI_MUI_TIEM,
                                  l.IS_ACTIVE AS LICH_SU_TIEM_ACTIVE
                                FROM DOI_TUONG_2 d
                                LEFT JOIN LICH_SU_TIEM_2 l
                                ON d.DOI_TUONG_2_ID = l.DOI_TUONG_ID
                                JOIN TINH t
                                ON d.TINH_ID = t.TINH_ID
                                JOIN HUYEN h
                                ON d.HUYEN_ID = h.HUYEN_ID
                                JOIN XA x
                                ON d.XA_ID = x.XA_ID
                                LEFT JOIN THON_AP ta
                                ON d.THON_AP_ID = ta.THON_AP_ID

                                JOIN TINH t_dk
                                ON d.TINH_DANG_KY_ID = t_dk.TINH_ID
                                JOIN HUYEN h2
                                ON d.HUYEN_DANG_KY_ID = h2.HUYEN_ID
                                JOIN XA x2
                                ON d.XA_DANG_KY_ID = x2.XA_ID
                                LEFT JOIN THON_AP ta2
                                ON d.THON_AP_DANG_KY_ID = ta2.THON_AP_ID

                                WHERE d.IS_ACTIVE       =0 ";
            DynamicParameters param = new DynamicParameters();
            // The text returned by BuildQueryBySearchCondition is appended after the IS_ACTIVE
            // condition. The same param object is passed in, so values bound there reach the Query
            // call.
            sqlQuery += BuildQueryBySearchCondition(searchBO, param, userInfo);
            sqlQuery += " order by d.NGAY_SINH DESC";
            List<SoTiemChungA2BO> lstSoTiemChungA2 = new List<SoTiemChungA2BO>();
            // Groups the flat rows by every person field that was selected, so each group holds
            // one person's history rows. GroupBy keeps first-seen order, so the output list stays
            // sorted by NGAY_SINH descending.
            var lstGr = this.Query<SoTiemChungA2BO>(sqlQuery, (object)param).ToList().GroupBy(z => new { z.HO_TEN, z.MA_DOI_TUONG, z.NGAY_SINH, z.GIOI_TINH, z.HO_TEN_ME, z.HO_TEN_BO, z.HO_TEN_NGUOI_BAO_HO, z.DIEN_THOAI_ME, z.DIEN_THOAI_BO, z.DIEN_THOAI_NGUOI_BAO_HO, z.NGUOI_CHAM_SOC, z.DIA_CHI, z.TEN_TINH, z.TEN_HUYEN, z.TEN_XA, z.TEN_THON_AP, z.DIA_CHI_DANG_KY, z.TEN_TINH_DANG_KY, z.TEN_HUYEN_DANG_KY, z.TEN_XA_DANG_KY, z.TEN_THON_AP_DANG_KY, z.TCDD, z.SO_MUI_UV_ME_TIEM});
            // Created once outside the loop and assigned to every record, so all records share one
            // dictionary. It holds every key seen across all people, each with a null value.
            Dictionary<string, int?> dsVacxinDv = new Dictionary<string, int?>();
            foreach (var g in lstGr)
            {
                SoTiemChungA2BO soTiemChungBO = new SoTiemChungA2BO()
                {
                    HO_TEN = g.Key.HO_TEN,
                    MA_DOI_TUONG = g.Key.MA_DOI_TUONG,
                    NGAY_SINH = g.Key.NGAY_SINH,
                    GIOI_TINH = g.Key.GIOI_TINH,
                    HO_TEN_ME = g.Key.HO_TEN_ME,
                    HO_TEN_BO = g.Key.HO_TEN_BO,
                    HO_TEN_NGUOI_BAO_HO = g.Key.HO_TEN_NGUOI_BAO_HO,
                    DIEN_THOAI_NGUOI_BAO_HO = g.Key.DIEN_THOAI_NGUOI_BAO_HO,
                    DIEN_THOAI_ME = g.Key.DIEN_THOAI_ME,
                    DIEN_THOAI_BO = g.Key.DIEN_THOAI_BO,
                    NGUOI_CHAM_SOC = g.Key.NGUOI_CHAM_SOC,
                    DIA_CHI = g.Key.DIA_CHI,
                    TEN_TINH = g.Key.TEN_TINH,
                    TEN_HUYEN = g.Key.TEN_HUYEN,
                    TEN_XA = g.Key.TEN_XA,
                    TEN_THON_AP = g.Key.TEN_THON_AP,
                    DIA_CHI_DANG_KY = g.Key.DIA_CHI_DANG_KY,
                    TEN_TINH_DANG_KY = g.Key.TEN_TINH_DANG_KY,
                    TEN_HUYEN_DANG_KY = g.Key.TEN_HUYEN_DANG_KY,
                    TEN_XA_DANG_KY = g.Key.TEN_XA_DANG_KY,
                    TEN_THON_AP_DANG_KY = g.Key.TEN_THON_AP_DANG_KY,
                    SO_MUI_UV_ME_TIEM = g.Key.SO_MUI_UV_ME_TIEM,
                    TCDD = g.Key.TCDD
                };
                List<NgayTiemDichVu> lTiemDv = new List<NgayTiemDichVu>();
                foreach (var l in g)
                {

                    // Only active history rows with TRANG_THAI_MUI_TIEM 2 or 3 are used. Any other
                    // row contributes nothing to the record.
                    if (l.LICH_SU_TIEM_ACTIVE != 0 || !(l.TRANG_THAI_MUI_TIEM == 2 || l.TRANG_THAI_MUI_TIEM == 3))
                        continue;
                    // Overwritten by each accepted row, so the record ends with the status of the
                    // last accepted row in query order.
                    soTiemChungBO.TRANG_THAI_MUI_TIEM = l.TRANG_THAI_MUI_TIEM;
                    // Each case copies the row's date and status into fixed fields. When several
                    // rows hit the same vaccine and dose, the later row wins.
                    switch (l.VACXIN_ID.Value)
                    {
                        // VACXIN_ID 1 ignores THU_TU_MUI_TIEM and also copies VGBSS_24H.
                        case 1:
                            {
                                soTiemChungBO.VGBSS_NGAY_TIEM = l.NGAY_TIEM;
                                soTiemChungBO.VGBSS_TRUOC_24H = l.VGBSS_24H;
                                soTiemChungBO.VGBSS_TRANG_THAI = l.TRANG_THAI_MUI_TIEM;
                                break;
                            }
                        // VACXIN_ID 2 ignores the dose order and also copies SEO.
                        case 2:
                            {
                                soTiemChungBO.BCG_NGAY_TIEM = l.NGAY_TIEM;
                                soTiemChungBO.BCG_SEO = l.SEO;
                                soTiemChungBO.BCG_TRANG_THAI = l.TRANG_THAI_MUI_TIEM;
                                break;
                            }
                        // VACXIN_ID 3 fills dose slots 1 to 3. Any other dose order is dropped.
                        case 3:
                            {
                                if (l.THU_TU_MUI_TIEM == 1)
                                {
                                    soTiemChungBO.DPT_VGB_HIB_1 = l.NGAY_TIEM;
                                    soTiemChungBO.DPT_VGB_HIB_1_TRANG_THAI = l.TRANG_THAI_MUI_TIEM;
                                }
                                else if (l.THU_TU_MUI_TIEM == 2)
                                {
                                    soTiemChungBO.DPT_VGB_HIB_2 = l.NGAY_TIEM;
                                    soTiemChungBO.DPT_VGB_HIB_2_TRANG_THAI = l.TRANG_THAI_MUI_TIEM;
                                }
                                else if (l.THU_TU_MUI_TIEM == 3)
                                {
                                    soTiemChungBO.DPT_VGB_HIB_3 = l.NGAY_TIEM;
                                    soTiemChungBO.DPT_VGB_HIB_3_TRANG_THAI = l.TRANG_THAI_MUI_TIEM;
                                }
                                break;
                            }
                        // VACXIN_ID 4 fills dose slots 1 to 3. Any other dose order is dropped.
                        case 4:
                            {
                                if (l.THU_TU_MUI_TIEM == 1)
                                {
                                    soTiemChungBO.OPV_1 = l.NGAY_TIEM;
                                    soTiemChungBO.OPV_1_TRANG_THAI = l.TRANG_THAI_MUI_TIEM;
                                }
                                else if (l.THU_TU_MUI_TIEM == 2)
                                {
                                    soTiemChungBO.OPV_2 = l.NGAY_TIEM;
                                    soTiemChungBO.OPV_2_TRANG_THAI = l.TRANG_THAI_MUI_TIEM;
                                }
                                else if (l.THU_TU_MUI_TIEM == 3)
                                {
                                    soTiemChungBO.OPV_3 = l.NGAY_TIEM;
                                    soTiemChungBO.OPV_3_TRANG_THAI = l.TRANG_THAI_MUI_TIEM;
                                }
                                break;
                            }
                        // VACXIN_ID 6 keeps only dose 1. Rows with other dose orders set the
                        // record status above but fill no field here.
                        case 6:
                            {
                                if (l.THU_TU_MUI_TIEM == 1)
                                {
                                    soTiemChungBO.SOI_1 = l.NGAY_TIEM;
                                    soTiemChungBO.SOI_1_TRANG_THAI = l.TRANG_THAI_MUI_TIEM;
                                }
                                break;
                            }
                        // VACXIN_ID 5 and 10 each map to a single field, whatever the dose order.
                        case 5:
                            {
                                soTiemChungBO.DPT_4 = l.NGAY_TIEM;
                                soTiemChungBO.DPT_4_TRANG_THAI = l.TRANG_THAI_MUI_TIEM;
                                break;
                            }
                        case 10:
                            {
                                soTiemChungBO.MR = l.NGAY_TIEM;
                                soTiemChungBO.MR_TRANG_THAI = l.TRANG_THAI_MUI_TIEM;
                                break;
                            }
                        // VACXIN_ID 7 fills dose slots 1 to 3. Any other dose order is dropped.
                        case 7:
                            {
                                if (l.THU_TU_MUI_TIEM == 1)
                                {
                                    soTiemChungBO.VNNB_1 = l.NGAY_TIEM;
                                    soTiemChungBO.VNNB_1_TRANG_THAI = l.TRANG_THAI_MUI_TIEM;
                                }
                                else if (l.THU_TU_MUI_TIEM == 2)
                                {
                                    soTiemChungBO.VNNB_2 = l.NGAY_TIEM;
                                    soTiemChungBO.VNNB_2_TRANG_THAI = l.TRANG_THAI_MUI_TIEM;
                                }
                                else if (l.THU_TU_MUI_TIEM == 3)
                                {
                                    soTiemChungBO.VNNB_3 = l.NGAY_TIEM;
                                    soTiemChungBO.VNNB_3_TRANG_THAI = l.TRANG_THAI_MUI_TIEM;
                                }
                                break;
                            }
                        default:
                            {
                                // Builds a key from the vaccine id and dose order. For example,
                                // VACXIN_ID 12 dose 2 gives "12_2". The key is registered once in
                                // the shared dictionary, and every matching row is added to this
                                // person's list.
                                var s = $"{l.VACXIN_ID}_{l.THU_TU_MUI_TIEM}";
                                if (!dsVacxinDv.ContainsKey(s))
                                {
                                    dsVacxinDv.Add(s, null);
                                }

                                lTiemDv.Add(new NgayTiemDichVu()
                                {
                                    KEY = s,
                                    NGAY_TIEM = l.NGAY_TIEM,
                                    TRANG_THAI_MUI_TIEM = l.TRANG_THAI_MUI_TIEM
                                });

                                break;
                            }
                    }

                }
                // Both the shared key dictionary and this person's list are attached before the
                // record is added to the result.
                soTiemChungBO.DsVacxinDichVu = dsVacxinDv;
                soTiemChungBO.DsVacxinDVDoiTuong = lTiemDv;
                lstSoTiemChungA2.Add(soTiemChungBO);
            }

            return lstSoTiemChungA2;
        }
    }
}
