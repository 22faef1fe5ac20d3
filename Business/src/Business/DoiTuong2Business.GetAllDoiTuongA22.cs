/*
 * Builds register rows for a listing of people. Each method runs one Oracle query that joins
 * DOI_TUONG_2 to its LICH_SU_TIEM_2 history and to the TINH, HUYEN, XA and THON_AP name tables for
 * both the residence and the registered address. It then folds the one-row-per-history-record
 * result into one object per person. GetAllDoiTuongA22_New picks people by an id list and also
 * carries NGUNG_THEO_DOI and a stop-follow-up reason. GetAllDoiTuongA22 picks people through
 * BuildQueryBySearchCondition. Both apply identical dose-slotting rules, so a change to which
 * vaccines, doses or statuses are recorded has to be made in both loops.
 */
using AutoMapper;
using Business.CommonBusiness;
using Dapper;
using Model.TCMR;
using NPOI.SS.Formula.Functions;
using Oracle.ManagedDataAccess.Client;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Returns one row per person whose DOI_TUONG_2_ID is in Lst_DoiTuong and whose IS_ACTIVE
        /// is 0, ordered by NGAY_SINH newest first. Each row has up to three VNNB dates, two TA
        /// dates and one THUONG_HAN date, each with its status. Ids that match no such person
        /// produce no row rather than an empty one.
        /// </summary>
        public List<SoTiemChungA2BO_Lydo> GetAllDoiTuongA22_New(List<decimal> Lst_DoiTuong)
        {
            //join DOI_TUONG_NGUNG_THEO_DOI lấy lý do ngừng
            string sql = @"SELECT INITCAP(d.HO_TEN) AS HO_TEN,
                                  d.MA_DOI_TUONG,
                                  d.NGAY_SINH,
                                  d.GIOI_TINH,
                                  INITCAP(d.ten_me) AS HO_TEN_ME,
                                  INITCAP(d.ten_bo) AS HO_TEN_BO,
                                  INITCAP(d.ten_nguoi_bao_ho) AS HO_TEN_NGUOI_BAO_HO,
                                  d.DIEN_THOAI_ME DIEN_THOAI_ME, 
                                d.DIEN_THOAI_BO DIEN_THOAI_BO,
                                d.DIEN_THOAI_NGUOI_BAO_HO DIEN_THOAI_NGUOI_BAO_HO,
                             --     CASE WHEN d.DIEN_THOAI_ME is not null THEN 'xxxxxx'|| SUBSTR(d.DIEN_THOAI_ME,7)
                             --        ELSE '' END DIEN_THOAI_ME,
                             --     CASE WHEN d.DIEN_THOAI_BO is not null THEN 'xxxxxx'|| SUBSTR(d.DIEN_THOAI_BO,7)
                             --        ELSE '' END DIEN_THOAI_BO,
                             --     CASE WHEN d.DIEN_THOAI_NGUOI_BAO_HO is not null THEN 'xxxxxx'|| SUBSTR(d.DIEN_THOAI_NGUOI_BAO_HO,7)
                             --        ELSE '' END DIEN_THOAI_NGUOI_BAO_HO,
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
                                  l.NGAY_TIEM,
                                  l.VACXIN_ID,
                                  l.THU_TU_MUI_TIEM,
                                  l.TRANG_THAI_MUI_TIEM,
                                  l.IS_ACTIVE AS LICH_SU_TIEM_ACTIVE,
                                  d.NGUNG_THEO_DOI,
                                  dtntd.ly_do AS LY_DO_NGUNG_THEO_DOI
                                FROM DOI_TUONG_2 d
                                LEFT JOIN  (SELECT doi_tuong_id, ly_do, ROW_NUMBER() OVER (PARTITION BY doi_tuong_id ORDER BY ID) AS rn
                                            FROM DOI_TUONG_NGUNG_THEO_DOI WHERE TRANG_THAI = 1)  dtntd ON dtntd.doi_tuong_id = d.doi_tuong_2_id AND dtntd.rn = 1
                                LEFT JOIN LICH_SU_TIEM_2 l
                                ON d.DOI_TUONG_2_ID = l.DOI_TUONG_ID
                                JOIN TINH t
                                ON d.TINH_ID = t.TINH_ID
                                JOIN HUYEN h
                                ON d.HUYEN_ID = h.HUYEN_ID
                                JOIN XA x
                                ON d.XA_ID = x.XA_ID
                                LEFT JOIN THON_AP ta
                                ON d.THON_AP_ID   = ta.THON_AP_ID

                                JOIN TINH t_dk
                                ON d.TINH_DANG_KY_ID = t_dk.TINH_ID
                                JOIN HUYEN h2
                                ON d.HUYEN_DANG_KY_ID = h2.HUYEN_ID
                                JOIN XA x2
                                ON d.XA_DANG_KY_ID = x2.XA_ID
                                LEFT JOIN THON_AP ta2
                                ON d.THON_AP_DANG_KY_ID = ta2.THON_AP_ID
                                WHERE d.IS_ACTIVE       =";
            // The 0 is concatenated as a literal, giving "WHERE d.IS_ACTIVE =0 AND ...", while the
            // id list goes in as a parameter that Dapper expands into one bind variable per
            // element for the IN clause. In the SQL above, the inner joins on TINH, HUYEN and XA
            // drop any person whose residence or registered ids have no match. THON_AP is a left
            // join, so a missing hamlet only leaves its name null. The ROW_NUMBER subquery keeps
            // the TRANG_THAI = 1 stop row with the lowest ID.
            string finalQuery = sql + (short)0 + " AND d.DOI_TUONG_2_ID IN :LST_DOI_TUONG_ID  order by d.NGAY_SINH DESC ";
            var dyParam = new DynamicParameters();

            dyParam.Add("LST_DOI_TUONG_ID", Lst_DoiTuong);
            // Filled in group order, so its order is the order persons first appear in the query
            // result.
            var soTiemChungA2BOs = new List<SoTiemChungA2BO_Lydo>();

            // Query comes from the GenericBussiness base class; ToList materializes the rows once
            // so the grouping below runs on in-memory objects.
            var query = Query<SoTiemChungA2BO_Lydo>(finalQuery, dyParam, null, true, null);

            // Rows are grouped by every person-level column, so two people only merge if all of
            // these values match. Only one active stop-follow-up row is joined per person, so the
            // reason in the key does not split a person.
            var groupData = query.ToList().GroupBy(z => new
            {
                z.HO_TEN,
                z.MA_DOI_TUONG,
                z.NGAY_SINH,
                z.GIOI_TINH,
                z.HO_TEN_ME,
                z.HO_TEN_BO,
                z.HO_TEN_NGUOI_BAO_HO,
                z.NGUOI_CHAM_SOC,
                z.DIEN_THOAI_ME,
                z.DIEN_THOAI_BO,
                z.DIA_CHI,
                z.TEN_TINH,
                z.TEN_HUYEN,
                z.TEN_XA,
                z.TEN_THON_AP,
                z.DIEN_THOAI_NGUOI_BAO_HO,
                z.DIA_CHI_DANG_KY,
                z.TEN_TINH_DANG_KY,
                z.TEN_HUYEN_DANG_KY,
                z.TEN_XA_DANG_KY,
                z.TEN_THON_AP_DANG_KY,
                z.LY_DO_NGUNG_THEO_DOI,
                z.NGUNG_THEO_DOI
            });

            // GroupBy keeps groups in the order their first row appears, so persons come out in
            // the NGAY_SINH DESC order of the query.
            foreach (var item in groupData)
            {
                // Person fields are copied from the key, so every row in the group agrees on them
                // by construction; vaccine fields start unset and are filled only by qualifying
                // history rows below.
                var itemSoTiemChungA2Bo = new SoTiemChungA2BO_Lydo
                {
                    HO_TEN = item.Key.HO_TEN,
                    MA_DOI_TUONG = item.Key.MA_DOI_TUONG,
                    NGAY_SINH = item.Key.NGAY_SINH,
                    GIOI_TINH = item.Key.GIOI_TINH,
                    HO_TEN_ME = item.Key.HO_TEN_ME,
                    HO_TEN_BO = item.Key.HO_TEN_BO,
                    HO_TEN_NGUOI_BAO_HO = item.Key.HO_TEN_NGUOI_BAO_HO,
                    DIEN_THOAI_NGUOI_BAO_HO = item.Key.DIEN_THOAI_NGUOI_BAO_HO,
                    DIEN_THOAI_ME = item.Key.DIEN_THOAI_ME,
                    DIEN_THOAI_BO = item.Key.DIEN_THOAI_BO,
                    NGUOI_CHAM_SOC = item.Key.NGUOI_CHAM_SOC,
                    DIA_CHI = item.Key.DIA_CHI,
                    TEN_TINH = item.Key.TEN_TINH,
                    TEN_HUYEN = item.Key.TEN_HUYEN,
                    TEN_XA = item.Key.TEN_XA,
                    TEN_THON_AP = item.Key.TEN_THON_AP,
                    DIA_CHI_DANG_KY = item.Key.DIA_CHI_DANG_KY,
                    TEN_TINH_DANG_KY = item.Key.TEN_TINH_DANG_KY,
                    TEN_HUYEN_DANG_KY = item.Key.TEN_HUYEN_DANG_KY,
                    TEN_XA_DANG_KY = item.Key.TEN_XA_DANG_KY,
                    TEN_THON_AP_DANG_KY = item.Key.TEN_THON_AP_DANG_KY,
                    LY_DO_NGUNG_THEO_DOI = item.Key.LY_DO_NGUNG_THEO_DOI,
                    NGUNG_THEO_DOI = item.Key.NGUNG_THEO_DOI,
                };

                // Each row of the group is one history record, or the single null-history row of a
                // person with none. When several rows fill the same slot, the one enumerated last
                // wins. The SQL orders only by NGAY_SINH, so the order among one person's rows is
                // not fixed by the query.
                foreach (var item2 in item)
                {
                    // A row counts only when its history IS_ACTIVE is 0 and its status is 2 or 3.
                    // Example: the rows (VNNB, dose 1, status 2, active 0), (TA, dose 2, status 3,
                    // active 0) and (TA, dose 1, status 1, active 0) set VNNB_1 and TA_2 but leave
                    // TA_1 empty.
                    if (item2.LICH_SU_TIEM_ACTIVE == (short)0x0 && (item2.TRANG_THAI_MUI_TIEM == 0x2 || item2.TRANG_THAI_MUI_TIEM == 0x3))
                    {
                        // VACXIN_ID is read through .Value, so every row that passes the test
                        // above has to carry a vaccine id; .Value throws InvalidOperationException
                        // on a null.
                        switch (item2.VACXIN_ID.Value)
                        {
                            case (int)VACXIN_ENUM.VẮC_XIN_NÃO_NHẬT:
                                // Only doses 1 to 3 have VNNB slots; a VNNB row with any other
                                // THU_TU_MUI_TIEM falls through all three branches and is ignored.
                                if (item2.THU_TU_MUI_TIEM == 0x1)
                                {
                                    itemSoTiemChungA2Bo.VNNB_1 = item2.NGAY_TIEM;
                                    // The status is kept beside the date so a status 2 dose can be
                                    // told apart from a status 3 one in the output.
                                    itemSoTiemChungA2Bo.VNNB_1_TRANG_THAI = item2.TRANG_THAI_MUI_TIEM;
                                }
                                else if (item2.THU_TU_MUI_TIEM == 0x2)
                                {
                                    itemSoTiemChungA2Bo.VNNB_2 = item2.NGAY_TIEM;
                                    itemSoTiemChungA2Bo.VNNB_2_TRANG_THAI = item2.TRANG_THAI_MUI_TIEM;
                                }
                                else if (item2.THU_TU_MUI_TIEM == 0x3)
                                {
                                    itemSoTiemChungA2Bo.VNNB_3 = item2.NGAY_TIEM;
                                    itemSoTiemChungA2Bo.VNNB_3_TRANG_THAI = item2.TRANG_THAI_MUI_TIEM;
                                }
                                break;
                            case (int)VACXIN_ENUM.VACXIN_TA:
                                // TA has only two slots; a TA row with dose 3 or higher matches
                                // neither branch and is dropped.
                                if (item2.THU_TU_MUI_TIEM == 0x1)
                                {
                                    itemSoTiemChungA2Bo.TA_1 = item2.NGAY_TIEM;
                                    itemSoTiemChungA2Bo.TA_1_TRANG_THAI = item2.TRANG_THAI_MUI_TIEM;
                                }
                                else if (item2.THU_TU_MUI_TIEM == 0x2)
                                {
                                    itemSoTiemChungA2Bo.TA_2 = item2.NGAY_TIEM;
                                    itemSoTiemChungA2Bo.TA_2_TRANG_THAI = item2.TRANG_THAI_MUI_TIEM;
                                }
                                break;
                            case (int)VACXIN_ENUM.VACXIN_THUONG_HAN:
                                // THUONG_HAN has a single slot whatever THU_TU_MUI_TIEM says, so
                                // with several qualifying THUONG_HAN rows the last one enumerated
                                // is the one kept.
                                itemSoTiemChungA2Bo.THUONG_HAN = item2.NGAY_TIEM;
                                itemSoTiemChungA2Bo.THUONG_HAN_TRANG_THAI = item2.TRANG_THAI_MUI_TIEM;
                                break;
                            // Vaccine ids other than the three above have no slot in this object
                            // and leave it unchanged.
                            default:
                                break;
                        }
                    }
                }
                // Added only after all of the group's rows have been applied, so each object is
                // complete when it enters the list.
                soTiemChungA2BOs.Add(itemSoTiemChungA2Bo);
            }
            return soTiemChungA2BOs;
        }

        /// <summary>
        /// Builds the same per-person register as GetAllDoiTuongA22_New, but without NGUNG_THEO_DOI
        /// and the stop-follow-up reason. Persons are filtered by the SQL that
        /// BuildQueryBySearchCondition makes from searchBO and userInfo instead of by an id list.
        /// </summary>
        public List<SoTiemChungA2BO> GetAllDoiTuongA22(SearchDoiTuongBO searchBO, UserInfoBO userInfo)
        {
            string sql = @"SELECT INITCAP(d.HO_TEN) AS HO_TEN,
                                  d.MA_DOI_TUONG,
                                  d.NGAY_SINH,
                                  d.GIOI_TINH,
                                  INITCAP(d.ten_me) AS HO_TEN_ME,
                                  INITCAP(d.ten_bo) AS HO_TEN_BO,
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
                                  l.NGAY_TIEM,
                                  l.VACXIN_ID,
                                  l.THU_TU_MUI_TIEM,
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
                                ON d.THON_AP_ID   = ta.THON_AP_ID

                                JOIN TINH t_dk
                                ON d.TINH_DANG_KY_ID = t_dk.TINH_ID
                                JOIN HUYEN h2
                                ON d.HUYEN_DANG_KY_ID = h2.HUYEN_ID
                                JOIN XA x2
                                ON d.XA_DANG_KY_ID = x2.XA_ID
                                LEFT JOIN THON_AP ta2
                                ON d.THON_AP_DANG_KY_ID = ta2.THON_AP_ID
                                WHERE d.IS_ACTIVE = ";
            // Appends the literal 0 to the IS_ACTIVE test plus a space so the search text can
            // follow directly. This query has no join to DOI_TUONG_NGUNG_THEO_DOI, so each person
            // yields exactly one row per history record, or a single row when there is none.
            string finalQuery = sql + (short)0 + " ";
            var dyParam = new DynamicParameters();
            // BuildQueryBySearchCondition adds its bind values to dyParam and returns SQL text.
            // That text lands between the IS_ACTIVE test and ORDER BY, so it has to read as a
            // continuation of the WHERE clause. It has to run before Query so the parameters it
            // adds are present.
            finalQuery += BuildQueryBySearchCondition(searchBO, dyParam, userInfo);

            // sap xep lai theo ngay sinh
            finalQuery += " order by d.NGAY_SINH DESC";

            var soTiemChungA2BOs = new List<SoTiemChungA2BO>();
            // Unlike the id-list method, Query is called here with only the SQL and the
            // parameters.
            var query = Query<SoTiemChungA2BO>(finalQuery, dyParam);

            // The key is the one used in GetAllDoiTuongA22_New minus the two stop-follow-up
            // fields; two persons collapse into one output row only if every one of these columns
            // is equal, MA_DOI_TUONG included.
            var groupData = query.ToList().GroupBy(z => new
            {
                z.HO_TEN,
                z.MA_DOI_TUONG,
                z.NGAY_SINH,
                z.GIOI_TINH,
                z.HO_TEN_ME,
                z.HO_TEN_BO,
                z.HO_TEN_NGUOI_BAO_HO,
                z.NGUOI_CHAM_SOC,
                z.DIEN_THOAI_ME,
                z.DIEN_THOAI_BO,
                z.DIA_CHI,
                z.TEN_TINH,
                z.TEN_HUYEN,
                z.TEN_XA,
                z.TEN_THON_AP,
                z.DIEN_THOAI_NGUOI_BAO_HO,
                z.DIA_CHI_DANG_KY,
                z.TEN_TINH_DANG_KY,
                z.TEN_HUYEN_DANG_KY,
                z.TEN_XA_DANG_KY,
                z.TEN_THON_AP_DANG_KY
            });

            // Groups follow first-appearance order, which preserves the NGAY_SINH DESC sort of the
            // query in the returned list.
            foreach (var item in groupData)
            {
                var itemSoTiemChungA2Bo = new SoTiemChungA2BO
                {
                    HO_TEN = item.Key.HO_TEN,
                    MA_DOI_TUONG = item.Key.MA_DOI_TUONG,
                    NGAY_SINH = item.Key.NGAY_SINH,
                    GIOI_TINH = item.Key.GIOI_TINH,
                    HO_TEN_ME = item.Key.HO_TEN_ME,
                    HO_TEN_BO = item.Key.HO_TEN_BO,
                    HO_TEN_NGUOI_BAO_HO = item.Key.HO_TEN_NGUOI_BAO_HO,
                    DIEN_THOAI_NGUOI_BAO_HO = item.Key.DIEN_THOAI_NGUOI_BAO_HO,
                    DIEN_THOAI_ME = item.Key.DIEN_THOAI_ME,
                    DIEN_THOAI_BO = item.Key.DIEN_THOAI_BO,
                    NGUOI_CHAM_SOC = item.Key.NGUOI_CHAM_SOC,
                    DIA_CHI = item.Key.DIA_CHI,
                    TEN_TINH = item.Key.TEN_TINH,
                    TEN_HUYEN = item.Key.TEN_HUYEN,
                    TEN_XA = item.Key.TEN_XA,
                    TEN_THON_AP = item.Key.TEN_THON_AP,
                    DIA_CHI_DANG_KY = item.Key.DIA_CHI_DANG_KY,
                    TEN_TINH_DANG_KY = item.Key.TEN_TINH_DANG_KY,
                    TEN_HUYEN_DANG_KY = item.Key.TEN_HUYEN_DANG_KY,
                    TEN_XA_DANG_KY = item.Key.TEN_XA_DANG_KY,
                    TEN_THON_AP_DANG_KY = item.Key.TEN_THON_AP_DANG_KY
                };

                // The dose-slotting rules here mirror those in GetAllDoiTuongA22_New. Changing
                // which statuses, doses or vaccines are kept in only one of the two loops makes
                // the two listings disagree for the same person.
                foreach (var item2 in item)
                {
                    // For a person without history, the status column comes back null from the
                    // LEFT JOIN and cannot equal 2 or 3. That row never reaches the switch, and
                    // the person is returned with every vaccine slot empty.
                    if (item2.LICH_SU_TIEM_ACTIVE == (short)0x0 && (item2.TRANG_THAI_MUI_TIEM == 0x2 || item2.TRANG_THAI_MUI_TIEM == 0x3))
                    {
                        switch (item2.VACXIN_ID.Value)
                        {
                            case (int)VACXIN_ENUM.VẮC_XIN_NÃO_NHẬT:
                                if (item2.THU_TU_MUI_TIEM == 0x1)
                                {
                                    itemSoTiemChungA2Bo.VNNB_1 = item2.NGAY_TIEM;
                                    itemSoTiemChungA2Bo.VNNB_1_TRANG_THAI = item2.TRANG_THAI_MUI_TIEM;
                                }
                                else if (item2.THU_TU_MUI_TIEM == 0x2)
                                {
                                    itemSoTiemChungA2Bo.VNNB_2 = item2.NGAY_TIEM;
                                    itemSoTiemChungA2Bo.VNNB_2_TRANG_THAI = item2.TRANG_THAI_MUI_TIEM;
                                }
                                else if (item2.THU_TU_MUI_TIEM == 0x3)
                                {
                                    itemSoTiemChungA2Bo.VNNB_3 = item2.NGAY_TIEM;
                                    itemSoTiemChungA2Bo.VNNB_3_TRANG_THAI = item2.TRANG_THAI_MUI_TIEM;
                                }
                                break;

                            case (int)VACXIN_ENUM.VACXIN_TA:
                                // As in the other method, only TA doses 1 and 2 are stored; later
                                // TA doses are discarded.
                                if (item2.THU_TU_MUI_TIEM == 0x1)
                                {
                                    itemSoTiemChungA2Bo.TA_1 = item2.NGAY_TIEM;
                                    itemSoTiemChungA2Bo.TA_1_TRANG_THAI = item2.TRANG_THAI_MUI_TIEM;
                                }
                                else if (item2.THU_TU_MUI_TIEM == 0x2)
                                {
                                    itemSoTiemChungA2Bo.TA_2 = item2.NGAY_TIEM;
                                    itemSoTiemChungA2Bo.TA_2_TRANG_THAI = item2.TRANG_THAI_MUI_TIEM;
                                }
                                break;

                            case (int)VACXIN_ENUM.VACXIN_THUONG_HAN:
                                // Any THU_TU_MUI_TIEM lands in this one slot, overwritten by each
                                // later qualifying THUONG_HAN row.
                                itemSoTiemChungA2Bo.THUONG_HAN = item2.NGAY_TIEM;
                                itemSoTiemChungA2Bo.THUONG_HAN_TRANG_THAI = item2.TRANG_THAI_MUI_TIEM;
                                break;

                            default:
                                break;
                        }
                    }
                }
                soTiemChungA2BOs.Add(itemSoTiemChungA2Bo);
            }

            // When no person matches, the loop never runs and an empty list is returned, not null.
            return soTiemChungA2BOs;
        }
    }
}
