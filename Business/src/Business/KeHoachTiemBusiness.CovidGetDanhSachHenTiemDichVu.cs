/*
 * Reads vaccination appointment data for one facility from an Oracle database through Dapper and
 * Entity Framework, as part of the KE_HOACH_TIEM business class. The main method runs one large
 * SQL statement that joins plans, plan detail lines, the child list, people and address tables,
 * then attaches the planned and already completed doses as comma-joined text. Three smaller
 * queries look up plans by start date and plan type, plan ids by planned date and person, and the
 * plan type of one plan id. Each method builds its own parameters and connection or context call,
 * so they share no state and may be called in any order.
 */
using System.Collections.Generic;
using System.Linq;
using Model.TCMR;
using Dapper;
using Business.CommonBusiness;
using System.Data;
using System.Data.Entity;
using System.Linq.Expressions;
using System.Text;

namespace Business.Business
{
    public partial class KeHoachTiemBusiness : GenericBussiness<KE_HOACH_TIEM>
    {
        /// <summary>
        /// Lay danh sach ke hoach tiem theo ngay tiem va danh muc vacxin nhieu mui
        /// </summary>
        /// <param name="NGAY_TIEM"></param>
        /// <param name="CO_SO_ID"></param>
        /// <param name="BUOI_TIEM"></param>
        /// <returns></returns>
        public List<DanhSachHenTiemDichVuBO> Covid_GetDanhSachHenTiemDichVu(decimal CO_SO_ID, string NGAY_TIEM, short BUOI_TIEM, 
            short TRANG_THAI_TIEM, string KHT_BO, string KHT_ME, string KHT_BO_EN, string KHT_ME_EN)
        {

            string query = string.Empty;
            // Replaced by the query result below; when the query finds no rows the method returns
            // null rather than this empty list.
            List<DanhSachHenTiemDichVuBO> Results = new List<DanhSachHenTiemDichVuBO>();

            // Each placeholder in the SQL appears only once, so a value used twice (date, session,
            // status, parent labels) is added under two separate names below.
            DynamicParameters parameter = new DynamicParameters();
            query = @"SELECT /*+ index(dsvt DSVXT_VACXIN_ID_IDX) */ dsht.*, 
                                LISTAGG(TO_CHAR(V2.TEN_VACXIN) || ' ' || dsvt.THU_TU_MUI_TIEM, ', ') WITHIN GROUP (ORDER BY V2.TEN_VACXIN, 
                            dsvt.THU_TU_MUI_TIEM) AS MUI_TIEM, LISTAGG(NVL2(lst.VACXIN_ID, TO_CHAR(V2.TEN_VACXIN), '') || ' ' || NVL2(lst.THU_TU_MUI_TIEM, lst.THU_TU_MUI_TIEM, ''), ', ') WITHIN GROUP (ORDER BY V2.TEN_VACXIN, 
                            dsvt.THU_TU_MUI_TIEM) AS MUI_DA_TIEM_THAY_THE 
                            FROM (SELECT DOI_TUONG_ID, 
                                        XA_DANG_KY_ID, 
                                        MA_DOI_TUONG, 
                                        HO_TEN, 
                                        HO_TEN_EN, 
                                        NGAY_SINH, 
                                        LOAI_KE_HOACH_TIEM, 
                                        NGAY_DU_DINH_TIEM, 
                                        DIA_CHI, 
                                        TEN_ME, 
                                        TEN_ME_EN, 
                                        DIEN_THOAI, 
                                        KE_HOACH_TIEM_CHI_TIET_ID, 
                                        THOI_GIAN_TIEM, 
                                        DONE, LOAI_DOI_TUONG,
                                        KE_HOACH_TIEM_ID, 
                                        TRANG_THAI, 
                                        TRANG_THAI_ID, 
                                        BUOI_TIEM, 
                                        ListMuiTiemExport 
                                    FROM (SELECT /*+ index(dstt KE_HOACH_TIEM_CHI_TIET_FK, DOI_TUONG_FK) */ dt2.DOI_TUONG_2_ID AS DOI_TUONG_ID, 
                                                dt2.XA_DANG_KY_ID, 
                                                dt2.MA_DOI_TUONG, 
                                                dt2.HO_TEN, 
                                                dt2.HO_TEN_EN, 
                                                dt2.NGAY_SINH, 
                                                kht.LOAI_KE_HOACH AS LOAI_KE_HOACH_TIEM, 
                                                khct.NGAY_DU_DINH_TIEM, 
                                                CASE WHEN dt2.DIA_CHI_DANG_KY IS NOT NULL THEN dt2.DIA_CHI_DANG_KY || CASE WHEN ta.TEN_THON_AP IS NOT NULL THEN ', ' || ta.TEN_THON_AP || CASE WHEN x.TENXA IS NOT NULL THEN ', ' || x.TENXA || CASE WHEN h.TENHUYEN IS NOT NULL THEN ', ' || h.TENHUYEN || CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                                                                                                                                                                                                ELSE NULL END 
                                                                                                                                                                                                                                                    ELSE CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                                                                                                                                                ELSE NULL END END 
                                                                                                                                                                                                ELSE CASE WHEN h.TENHUYEN IS NOT NULL THEN ', ' || h.TENHUYEN || CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                                                                                                                                                    ELSE CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                                                                                                                                                                ELSE NULL END END 
                                                                                                                                                                                                        ELSE CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                                                                                                    ELSE NULL END END END 
                                                                                                                            ELSE CASE WHEN x.TENXA IS NOT NULL THEN ', ' || x.TENXA || CASE WHEN h.TENHUYEN IS NOT NULL THEN ', ' || h.TENHUYEN || CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                                                                                                                                        ELSE NULL END 
                                                                                                                                                                                            ELSE CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                                                                                    ELSE NULL END END 
                                                                                                                                    ELSE CASE WHEN h.TENHUYEN IS NOT NULL THEN ', ' || h.TENHUYEN || CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                                                                                            ELSE CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                                                                                                    ELSE NULL END END 
                                                                                                                                                ELSE CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                                        ELSE NULL END END END END 
                                                    ELSE CASE WHEN ta.TEN_THON_AP IS NOT NULL THEN ta.TEN_THON_AP || CASE WHEN x.TENXA IS NOT NULL THEN ', ' || x.TENXA || CASE WHEN h.TENHUYEN IS NOT NULL THEN ', ' || h.TENHUYEN || CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                                                                                                                            ELSE NULL END 
                                                                                                                                                                                ELSE CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                                                                            ELSE NULL END END 
                                                                                                                            ELSE CASE WHEN h.TENHUYEN IS NOT NULL THEN ', ' || h.TENHUYEN || CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                                                                                ELSE CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                                                                                            ELSE NULL END END 
                                                                                                                                    ELSE CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                                ELSE NULL END END END 
                                                                ELSE CASE WHEN x.TENXA IS NOT NULL THEN x.TENXA || CASE WHEN h.TENHUYEN IS NOT NULL THEN ', ' || h.TENHUYEN || CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                                                                    ELSE NULL END 
                                                                                                                        ELSE CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                ELSE NULL END END 
                                                                        ELSE CASE WHEN h.TENHUYEN IS NOT NULL THEN ', ' || h.TENHUYEN || CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                                ELSE CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                                        ELSE NULL END END 
                                                                                    ELSE CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                            ELSE NULL END END END END END AS DIA_CHI, 
                                                CASE
                                                       WHEN dt2.NGUOI_CHAM_SOC = 3
                                                        THEN dt2.TEN_NGUOI_BAO_HO
                                                        WHEN (dt2.NGUOI_CHAM_SOC = 1
                                                        OR dt2.NGUOI_CHAM_SOC    = 2)
                                                        THEN NVL2(dt2.TEN_BO, '(' || :rBo || ') '
                                                          || dt2.TEN_BO
                                                          || NVL2(dt2.TEN_ME, ' / (' || :rMe1 || ') '
                                                          || dt2.TEN_ME,''), NVL2(dt2.TEN_ME, '(' || :rMe2 || ') '
                                                          || dt2.TEN_ME, NULL))
                                                      END AS TEN_ME,
                                                      CASE
                                                        WHEN dt2.NGUOI_CHAM_SOC = 3
                                                        THEN dt2.TEN_NGUOI_BAO_HO_EN
                                                        WHEN (dt2.NGUOI_CHAM_SOC = 1
                                                        OR dt2.NGUOI_CHAM_SOC    = 2)
                                                        THEN NVL2(dt2.TEN_BO_EN, '(' || :rBoEn || ') '
                                                          || dt2.TEN_BO_EN
                                                          || NVL2(dt2.TEN_ME_EN, ' / (' || :rMeEn1 || ') '
                                                          || dt2.TEN_ME_EN,''), NVL2(dt2.TEN_ME_EN, '(' || :rMeEn2 || ') '
                                                          || dt2.TEN_ME_EN, NULL))
                                                      END AS TEN_ME_EN,
                                                CASE WHEN dt2.NGUOI_CHAM_SOC = 1 THEN dt2.DIEN_THOAI_ME 
                                                    WHEN dt2.NGUOI_CHAM_SOC = 2 THEN dt2.DIEN_THOAI_BO 
                                                    WHEN dt2.NGUOI_CHAM_SOC = 3 THEN dt2.DIEN_THOAI_NGUOI_BAO_HO
                                                    ELSE dt2.SO_DIEN_THOAI END AS DIEN_THOAI, 
                                                khct.KE_HOACH_TIEM_CHI_TIET_ID, 
                                                dstt.THOI_GIAN_TIEM, dstt.LOAI_DOI_TUONG,
                                                kht.DONE, 
                                                kht.KE_HOACH_TIEM_ID, 
                                                NULL AS TRANG_THAI, 
                                                NVL(dstt.TRANG_THAI, 0) AS TRANG_THAI_ID, 
                                                -1 AS BUOI_TIEM, 
                                                NULL AS ListMuiTiemExport, 
                                                NULL AS MUI_TIEM_ID, 
                                                -1 AS MUI_TIEM_ID_NEW, 
                                                NULL AS TEN_MUI_TIEM, 
                                                NULL AS LIST_MUI_TIEM_ID 
                                            FROM KE_HOACH_TIEM kht 
                                                JOIN KE_HOACH_TIEM_CHI_TIET khct 
                                                    ON kht.KE_HOACH_TIEM_ID = khct.KE_HOACH_TIEM_ID 
                                                JOIN DANH_SACH_TRE_TIEM dstt 
                                                    ON khct.KE_HOACH_TIEM_CHI_TIET_ID = dstt.KE_HOACH_TIEM_CHI_TIET_ID 
                                                JOIN DOI_TUONG_2_COVID dt2 
                                                    ON dstt.DOI_TUONG_ID = dt2.DOI_TUONG_2_ID 
                                                LEFT JOIN THON_AP ta 
                                                    ON dt2.THON_AP_DANG_KY_ID = ta.THON_AP_ID 
                                                LEFT JOIN XA x 
                                                    ON dt2.XA_DANG_KY_ID = x.XA_ID 
                                                LEFT JOIN HUYEN h 
                                                    ON dt2.HUYEN_DANG_KY_ID = h.HUYEN_ID 
                                                LEFT JOIN TINH t 
                                                    ON dt2.TINH_DANG_KY_ID = t.TINH_ID 
                                            WHERE kht.CO_SO_ID = :CO_SO_ID AND dt2.IS_ACTIVE = 0 AND kht.IS_ACTIVE = 0
                                            AND (TRUNC(kht.NGAY_BAT_DAU) = TRUNC(TO_DATE(:ngayTiem1, 'dd/mm/yyyy')) 
                                                    OR TRUNC(khct.NGAY_DU_DINH_TIEM) = TRUNC(TO_DATE(:ngayTiem2, 'dd/mm/yyyy'))) 
                                            AND khct.IS_ACTIVE = 0 
                                            AND dstt.IS_ACTIVE = 0) V1 
                                    ORDER BY HO_TEN) dsht 
                                LEFT JOIN DANH_SACH_VACXIN_TIEM dsvt
                                    ON dsht.KE_HOACH_TIEM_CHI_TIET_ID = dsvt.KE_HOACH_TIEM_CHI_TIET_ID and dsvt.IS_ACTIVE = 0
                                 LEFT JOIN VACXIN_2 V2 ON dsvt.VACXIN_ID = V2.VACXIN_ID
                                 LEFT JOIN (SELECT l.DOI_TUONG_ID, l.VACXIN_ID, (
                                        CASE WHEN l.SO_MUI_UV IS NOT NULL AND  l.VACXIN_ID IN (40,255,12,210,237,238,239,240,241,246,308,328,356) THEN  SO_MUI_UV
                                             WHEN dpt.THU_TU_MUI_TIEM IS NOT NULL THEN dpt.THU_TU_MUI_TIEM
                                            ELSE l.THU_TU_MUI_TIEM END) as THU_TU_MUI_TIEM
                                              FROM LICH_SU_TIEM_2 l LEFT JOIN LICH_SU_DPT_VGB_HIB dpt on l.LICH_SU_TIEM_ID = dpt.LICH_SU_TIEM_ID
                                             WHERE l.IS_ACTIVE = 0 AND l.TRANG_THAI_MUI_TIEM = 2) lst
                                    ON dsvt.VACXIN_ID = lst.VACXIN_ID 
                                    AND dsvt.THU_TU_MUI_TIEM = lst.THU_TU_MUI_TIEM 
                                    AND dsht.DOI_TUONG_ID = lst.DOI_TUONG_ID 
                            WHERE 1 = 1 
                            AND (:buoiTiem1 <= 0 OR dsht.THOI_GIAN_TIEM = :buoiTiem2) AND (:trangThaiTiem1 < 0 OR dsht.TRANG_THAI_ID = :trangThaiTiem2)
                            GROUP BY dsht.DOI_TUONG_ID, dsht.LOAI_DOI_TUONG, dsht.XA_DANG_KY_ID, dsht.MA_DOI_TUONG, dsht.HO_TEN, dsht.HO_TEN_EN, dsht.NGAY_SINH, dsht.LOAI_KE_HOACH_TIEM, dsht.NGAY_DU_DINH_TIEM, dsht.DIA_CHI, dsht.TEN_ME, dsht.TEN_ME_EN, dsht.DIEN_THOAI, dsht.KE_HOACH_TIEM_CHI_TIET_ID, dsht.THOI_GIAN_TIEM, dsht.DONE, dsht.KE_HOACH_TIEM_ID, dsht.TRANG_THAI, dsht.TRANG_THAI_ID, dsht.BUOI_TIEM, dsht.ListMuiTiemExport";

            // These three parent labels and their English forms are placed in front of the father
            // and mother names in TEN_ME and TEN_ME_EN, for example '(label) name'.
            parameter.Add("rBo", KHT_BO);
            parameter.Add("RMe1", KHT_ME);
            parameter.Add("RMe2", KHT_ME);
            parameter.Add("rBoEn", KHT_BO_EN);
            parameter.Add("RMeEn1", KHT_ME_EN);
            parameter.Add("RMeEn2", KHT_ME_EN);
            // The facility id restricts plans through kht.CO_SO_ID, and NGAY_TIEM must be a
            // 'dd/mm/yyyy' string because the SQL parses it with TO_DATE in that format.
            parameter.Add("CO_SO_ID", CO_SO_ID);
            parameter.Add("ngayTiem1", NGAY_TIEM);
            parameter.Add("ngayTiem2", NGAY_TIEM);
            // Passing 0 or a negative session returns rows for every session; a positive value
            // keeps only rows whose THOI_GIAN_TIEM equals it.
            parameter.Add("buoiTiem1", BUOI_TIEM);
            parameter.Add("buoiTiem2", BUOI_TIEM);
            // Passing a negative status returns every status; any other value, including 0, must
            // equal TRANG_THAI_ID, where a null status counts as 0 through NVL.
            parameter.Add("trangThaiTiem1", TRANG_THAI_TIEM);
            parameter.Add("trangThaiTiem2", TRANG_THAI_TIEM);
            // The Query helper comes from the generic base class and maps each result column to
            // the DanhSachHenTiemDichVuBO property of the same name.
            Results = this.Query<DanhSachHenTiemDichVuBO>(query, parameter).ToList();
            // The GROUP BY does not keep the inner ORDER BY HO_TEN, so the rows are sorted again
            // by name in memory.
            if(Results != null && Results.Count > 0)
            {
                //sort result by name
                return Results.OrderBy(x => x.HO_TEN).ToList();
            }
            // Callers get null, not an empty list, when no appointment matches, so they must check
            // for null before iterating.
            return null;
        }

        /// <summary>
        /// Kiem tra da co ke hoach tiem phong tai co so theo ngay lap ke hoach <=> ngay bat dau ke hoach tiem
        /// </summary>
        /// <param name="NgayTiem"></param>
        /// <param name="CoSoId"></param>
        /// <returns></returns>
        public List<KE_HOACH_TIEM> Covid_CheckExistKeHoachTiemByParam(string NgayTiem, int CoSoId)
        {
            // The connection is opened here and disposed when the using block ends, which also
            // happens if the query throws.
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                // string.Format only inserts the fixed constants 4 (plan type) and 0 (active
                // flag), while the facility and date stay bound parameters. NGAY_BAT_DAU is
                // compared without TRUNC, so a start date stored with a time of day other than
                // midnight will not match the given day.
                string sqlQuery = string.Format("SELECT * FROM KE_HOACH_TIEM WHERE CO_SO_ID = :coSoId AND LOAI_KE_HOACH = {0} AND IS_ACTIVE = {1} AND NGAY_BAT_DAU = TO_DATE(:ngayBatDau, 'DD/MM/YYYY')", 4, 0);
                DynamicParameters parameters = new DynamicParameters();
                parameters.Add("coSoId", CoSoId);
                parameters.Add("ngayBatDau", NgayTiem);
                // An empty list means the facility has no active type-4 plan starting on that day;
                // more than one element means several such plans exist.
                List<KE_HOACH_TIEM> result = conn.Query<KE_HOACH_TIEM>(sqlQuery, parameters).ToList();
                conn.Close();
                return result;
            }
        }
        /// <summary>
        /// Uses the same lookup as the method above but filters on plan type 3 instead of 4. It
        /// returns every active plan at the facility whose NGAY_BAT_DAU equals the given
        /// 'DD/MM/YYYY' day, and an empty list when none exist.
        /// </summary>
        public List<KE_HOACH_TIEM> CheckExistKeHoachTiemByParam(string NgayTiem, int CoSoId)
        {
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                // Only the constants 3 and 0 are formatted into the text, and the caller's values
                // stay in the bound parameters coSoId and ngayBatDau.
                string sqlQuery = string.Format("SELECT * FROM KE_HOACH_TIEM WHERE CO_SO_ID = :coSoId AND LOAI_KE_HOACH = {0} AND IS_ACTIVE = {1} AND NGAY_BAT_DAU = TO_DATE(:ngayBatDau, 'DD/MM/YYYY')", 3, 0);
                DynamicParameters parameters = new DynamicParameters();
                parameters.Add("coSoId", CoSoId);
                parameters.Add("ngayBatDau", NgayTiem);
                List<KE_HOACH_TIEM> result = conn.Query<KE_HOACH_TIEM>(sqlQuery, parameters).ToList();
                conn.Close();
                return result;
            }
        }

        /// <summary>
        /// Lay danh sach ke hoach tiem theo ngay tiem va co so
        /// </summary>
        /// <param name="ngayTiem"> la ngay bat dau trong cung ke hoach (do chac chan la ngay lap ke hoach == ngay bat dau) 
        ///         hoac ngay tiem trong doi tuong tre chi tiet ke hoach tiem chi tiet (co the khac ngay lap ke hoach) </param>
        /// <returns></returns>
        public List<decimal> GetDsKeHoachTiemIdByNgayTiem(string ngayTiem, int coSoId, decimal doiTuongId)
        {
            // The query goes from plan to detail line to child-list entry, so it returns a plan id
            // only when the given person is listed on a detail line of that plan.
            StringBuilder sqlQuery = new StringBuilder();
            sqlQuery.Append("SELECT kht.KE_HOACH_TIEM_ID ");
            sqlQuery.Append("FROM KE_HOACH_TIEM kht ");
            sqlQuery.Append("JOIN KE_HOACH_TIEM_CHI_TIET khtct ");
            sqlQuery.Append("ON kht.KE_HOACH_TIEM_ID = khtct.KE_HOACH_TIEM_ID ");
            sqlQuery.Append("JOIN DANH_SACH_TRE_TIEM dstt ");
            sqlQuery.Append("ON khtct.KE_HOACH_TIEM_CHI_TIET_ID = dstt.KE_HOACH_TIEM_CHI_TIET_ID ");
            // All three tables must have IS_ACTIVE = 0, the same active flag the other queries in
            // this class check.
            sqlQuery.Append("WHERE kht.CO_SO_ID                 = :pCO_SO_ID ");
            // TRUNC removes the time from the planned date, and to_date with 'DD/MM/YYYY' yields
            // midnight, so any time on the given day matches.
            sqlQuery.Append("AND TRUNC(khtct.NGAY_DU_DINH_TIEM) = to_date(:pNGAY_DU_DINH_TIEM, 'DD/MM/YYYY') ");
            sqlQuery.Append("AND dstt.DOI_TUONG_ID              = :pDOI_TUONG_ID ");
            sqlQuery.Append("AND kht.IS_ACTIVE                  = 0 ");
            sqlQuery.Append("AND khtct.IS_ACTIVE                = 0 ");
            sqlQuery.Append("AND dstt.IS_ACTIVE                 = 0 ");

            DynamicParameters parameter = new DynamicParameters();

            // The method receives an int facility id here, while the appointment list method uses
            // decimal; both are bound to the same CO_SO_ID column.
            parameter.Add("pCO_SO_ID", coSoId);
            // ngay tiem = ngay du dinh tiem trong chi tiet ke hoach
            parameter.Add("pNGAY_DU_DINH_TIEM", ngayTiem);
            parameter.Add("pDOI_TUONG_ID", doiTuongId);
            // There is no DISTINCT, so a plan whose detail lines list the person on the given day
            // more than once returns its id once for each such line. No match gives an empty list.
            return Query<decimal>(sqlQuery.ToString(), parameter).ToList();
        }

        /// <summary>
        /// Returns the LOAI_KE_HOACH value of an active plan with the given id, or -1 when no
        /// active plan has that id or its type is not positive.
        /// </summary>
        public short GetLoaiKeHoachByKeHoachID(decimal KeHoachTiemID)
        {
            // FirstOrDefault returns 0 when no active row matches, which the check below turns
            // into -1. The cast to short runs inside the projection, so the plan type must fit in
            // a short.
            var loaiKeHoach = context.KE_HOACH_TIEM.Where(kht => kht.IS_ACTIVE == 0 && kht.KE_HOACH_TIEM_ID == KeHoachTiemID).Select(kht => (short)kht.LOAI_KE_HOACH).FirstOrDefault();
            // Only positive values are treated as real plan types. For example, a type-4 plan
            // returns 4, while a missing plan gives 0 and returns -1.
            if(loaiKeHoach > 0)
            {
                return loaiKeHoach;
            }
            // A value of -1 covers both a missing or inactive plan and a stored type that is zero
            // or negative, so callers cannot tell these cases apart.
            return -1;
        }
    }
}
