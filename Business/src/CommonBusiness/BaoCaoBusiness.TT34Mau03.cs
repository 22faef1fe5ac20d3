/*
 * Builds Oracle-style SQL as text and runs it through Dapper parameters for two vaccination
 * reports. The first is an OPV dose count per location. The second is a per-facility table of
 * doses linked to pregnancies, newborn deaths and newborn tetanus cases, ending with a
 * year-to-date total row. The reporting level and rate type are chosen in C# and spliced into the
 * text, while the year and dates are bound as parameters. LayDuLieuBaoCao_TT34_Mau03_Async runs
 * the per-facility query first, then rewrites SearchParam.TU_NGAY to 1 January of its year and
 * calls LayDuLieuBaoCao_TT34_Mau03_ConDon_Async, whose single row is appended last. The caller
 * therefore sees the changed start date afterwards.
 */
using Business.Business;
using Business.CommonBusiness.BaoCao;
using Dapper;
using Model.TCMR;
using Payment.Utility;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Returns one row per location from the helper-built location list. Each row counts
        /// completed doses (TRANG_THAI_MUI_TIEM = 2) whose antigen link has khang_nguyen_id 2 and
        /// whose vaccine has duong_dung 2, split by the antigen sequence stt into first, second and
        /// third-or-later doses.
        /// </summary>
        public System.Collections.Generic.List<TCTE_LOAI_OPV> LayDuLieuBaoCao_VacXinXinCoBanTheoKhangNguyen_OPV_CongDon_cnn(TCMR_TYPE cnn, BaoCaoSearchBO SearchParam)
        {
            // NVL2 yields the DATA2 count when it is non-null and 0 otherwise, so a location with
            // no matching doses still appears with zeros. It is the LEFT JOIN from AllLocation
            // that keeps such locations in the result at all.
            string sql = @" SELECT AllLocation.TEN_DIA_PHUONG                   AS TEN_DIA_PHUONG,
                               NVL2(DATA2.OPV1,DATA2.OPV1,0)                     AS OPV1,
                               NVL2(DATA2.OPV2,DATA2.OPV2,0)                     AS OPV2,
                               NVL2(DATA2.OPV3_PLUS,DATA2.OPV3_PLUS,0)           AS OPV3_PLUS "
            + " FROM (SELECT " + BuildQueryAllLocations(SearchParam)
            + ") AllLocation "
            + " LEFT JOIN (SELECT " + BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // COUNT skips the nulls that a CASE without ELSE produces, so each column counts only
            // rows with the matching stt. For example, stt 1 goes to OPV1, stt 2 to OPV2, and stt
            // 3, 4 or higher all go to OPV3_PLUS.
            sql += @"  count (CASE WHEN lstkn.stt = 1 THEN dt.doi_tuong_2_id END) AS OPV1,
                       count (CASE WHEN lstkn.stt = 2 THEN dt.doi_tuong_2_id END) AS OPV2,
                       count (CASE WHEN lstkn.stt >= 3 THEN dt.doi_tuong_2_id END) AS OPV3_PLUS ";
            // These are comma joins whose join conditions live in the WHERE text below. Dropping
            // any of those conditions turns this FROM list into a cross product and inflates every
            // count.
            sql += @" FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst ,   LICH_SU_TIEM_KHANG_NGUYEN lstkn, vacxin_khang_nguyen   vx_kn, vacxin_2 vx";
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // The birth year must be at least P_NAM - 1 and the dose year must be exactly P_NAM,
            // with both dates capped at TOI_NGAY. With YEAR = Y, a child born in Y - 2 is excluded
            // even if dosed in Y. The text ends with "XA_DANG_KY_ID= ", so the fragment appended
            // next must supply the right-hand side of that comparison.
            sql += @" WHERE dt.IS_ACTIVE=" + (short)0 + " AND l.IS_ACTIVE=" + (short)0 + "  AND lst.IS_ACTIVE=" + (short)0 + "  "

                                                                                                                                                                                    + "  AND lst.TRANG_THAI_MUI_TIEM = 2 "
                                                                                                                                                                                    + "AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID " +
                                                                                                                                                                                    "  AND lstkn.lich_su_tiem_id = lst.lich_su_tiem_id " +
                                                                                                                                                                                    "  AND lstkn.khang_nguyen_id = vx_kn.khang_nguyen_id " +
                                                                                                                                                                                    "  AND vx_kn.is_active = 0 " +
                                                                                                                                                                                    "  AND vx_kn.vacxin_id = vx.vacxin_id " +
                                                                                                                                                                                    "  AND vx.is_active = 0 " +
                                                                                                                                                                                    "  AND vx.duong_dung = 2 " +
                                                                                                                                                                                    "  AND lst.NGAY_TIEM IS NOT NULL " +
                                                                                                                                                                                    "and EXTRACT (YEAR FROM dt.NGAY_SINH) >= :P_NAM - 1 " +
                                                                                                                                                                                    " AND TRUNC(dt.NGAY_SINH) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY')  "
                                                                                                                                                                                    + " AND  EXTRACT(year FROM lst.NGAY_TIEM)=:P_NAM " +
                                                                                                                                                                                    " AND TRUNC(lst.NGAY_TIEM) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') " +
                                                                                                                                                                                    " AND NVL(dt.NGUNG_THEO_DOI,0) = 0 " +
                                                                                                                                                                                    " AND vx_kn.khang_nguyen_id = 2 " +
                                                                                                                                                                                    "AND dt.XA_DANG_KY_ID= ";
            sql += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            // The SELECT, GROUP BY and ORDER BY fragments must agree on the location columns,
            // because Oracle rejects non-aggregated select columns that are missing from GROUP BY.
            // DATA2 must expose LocationId for the final join.
            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            sql += ") DATA2 "
                   + " ON DATA2.LocationId=AllLocation.LocationId ";

            // PARENTID is bound only when CAP_ID is positive, and its value comes from
            // BuildQueryGetParentId.
            var parameters = new DynamicParameters();
            if (SearchParam.CAP_ID > 0)
            {
                parameters.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }
            parameters.Add("TU_NGAY", SearchParam.TU_NGAY);
            parameters.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            parameters.Add("P_NAM", SearchParam.YEAR);
            // The text, cnn.NIIS_VALUE and the parameters are passed to Query, and the rows are
            // materialized into a list.
            return Query<TCTE_LOAI_OPV>(sql, cnn.NIIS_VALUE, parameters).ToList();
        }

        /// <summary>
        /// Returns one row per facility from BuildCSTiemChung, ordered by phanloai then COSO_ID.
        /// The list is followed by one year-to-date total row built with the same filters.
        /// </summary>
        public async Task<System.Collections.Generic.List<BaoCaoTT34BOMau3>> LayDuLieuBaoCao_TT34_Mau03_Async(BaoCaoSearchBO SearchParam)
        {
            var queryCoSoTiemChung = BuildCSTiemChung(SearchParam);

            string idLocationSearch = "";
            // Chooses the bc_tcmr06_uvss column that is matched to data_coso.id: Xa and Huyen both
            // use XA_ID, Tinh uses HUYEN_ID, and KhuVuc and Quoc_Gia use TINH_ID. The name is
            // spliced into the SELECT alias, the join, the GROUP BY and the final join. Death and
            // tetanus figures are therefore keyed by location rather than by facility, so every
            // facility row sharing that id shows the same figures.
            switch (SearchParam.CAP_ID)
            {
                case CapDonVi.Xa:
                    idLocationSearch = "XA_ID";
                    break;
                case CapDonVi.Huyen:
                    idLocationSearch = "XA_ID";
                    break;
                case CapDonVi.Tinh:
                    idLocationSearch = "HUYEN_ID";
                    break;
                case CapDonVi.KhuVuc:
                case CapDonVi.Quoc_Gia:
                    idLocationSearch = "TINH_ID";
                    break;
            }

            // LOAI_TY_LE 1 keeps doses given at the subject's own facility, 2 keeps doses given
            // elsewhere, and any other value adds no filter. The SQL "--" comment inside the
            // fragment ends at the line break that opens the next verbatim piece. If that piece
            // lost its leading newline, the date filter after it would be commented out.
            string conditionTyLeTiem = "";
            if (SearchParam.LOAI_TY_LE == 1)
            {
                conditionTyLeTiem = " AND d.co_so_id = lst.co_so_id --Đối tượng quản lý";
            }
            else if (SearchParam.LOAI_TY_LE == 2)
            {
                conditionTyLeTiem = " AND d.co_so_id != lst.co_so_id --Đối tượng vãng lai";
            }

            // data_doi_tuong counts active, still-tracked subjects per facility born in year P_NAM
            // - 1, independent of the date window. data_uv counts doses of vaccine id 40 linked to
            // a pregnancy record by so_mui_uv 1 to 5, so a so_mui_uv of 6 or null lands in no
            // column. The WHERE admits a detail row if either ngay_chet or ngay_sinh is in the
            // window, and each CASE rechecks its own date. A row admitted only by its birth date
            // therefore adds nothing to the death columns.
            string sql = @"WITH data_coso AS (" + queryCoSoTiemChung + @" ), data_doi_tuong as(
    select 
        d.co_so_id,
        count(d.doi_tuong_2_id) as so_doi_tuong
    from doi_tuong_2 d
    join data_coso on d.co_so_id = data_coso.coso_id
    where d.is_active = 0 and nvl(d.ngung_theo_doi, 0) = 0 
    AND EXTRACT(YEAR FROM d.ngay_sinh) = :P_NAM - 1
    group by d.co_so_id
    )
    , data_uv AS (
    SELECT
        lst.co_so_id co_so_id,
        COUNT(
            CASE
                WHEN lst.vacxin_id = 40
                     AND lst.so_mui_uv = 1 THEN
                    lst.lich_su_tiem_id
            END
        ) AS uv_1,
        COUNT(case
                WHEN lst.vacxin_id = 40
                     AND lst.so_mui_uv = 2 THEN
                    lst.lich_su_tiem_id
            END
        ) AS uv_2,
        COUNT(
            CASE
                WHEN lst.vacxin_id = 40
                     AND lst.so_mui_uv = 3 THEN
                    lst.lich_su_tiem_id
            END
        ) AS uv_3,
        COUNT(
            CASE
                WHEN lst.vacxin_id = 40
                     AND lst.so_mui_uv = 4 THEN
                    lst.lich_su_tiem_id
            END
        ) AS uv_4,
        COUNT(
            CASE
                WHEN lst.vacxin_id = 40
                     AND lst.so_mui_uv = 5 THEN
                    lst.lich_su_tiem_id
            END
        ) AS uv_5
    FROM
        lich_su_tiem_2   lst
        JOIN data_coso        c ON c.coso_id = lst.co_so_id
        JOIN doi_tuong_2      d ON lst.doi_tuong_id = d.doi_tuong_2_id
                              AND lst.is_active = 0
                              AND lst.trang_thai_mui_tiem = 2
                              AND d.is_active = 0
                              where
        lst.lich_su_mang_thai_id IS NOT NULL " + conditionTyLeTiem + @"
        AND trunc(lst.ngay_tiem) BETWEEN TO_DATE(:P_TU_NGAY, 'dd/mm/yyyy') AND TO_DATE(:P_TOI_NGAY, 'dd/mm/yyyy')
    GROUP BY
        lst.co_so_id
    ), data_chetss_va_uvss AS (
    SELECT
        bc_tcmr06_uvss." + idLocationSearch + @" " + idLocationSearch + @",
        COUNT(
            CASE
                WHEN trunc(bc_tcmr06_uvss_chi_tiet.ngay_chet) BETWEEN TO_DATE(:P_TU_NGAY, 'dd/mm/yyyy') AND TO_DATE(:P_TOI_NGAY, 'dd/mm/yyyy'
                ) THEN
                    bao_cao_chi_tiet_id
            END
        ) chet_so_sinh_tong,
        COUNT(
            CASE
                WHEN bc_tcmr06_uvss_chi_tiet.duoc_dieu_tra = 1
                     AND trunc(bc_tcmr06_uvss_chi_tiet.ngay_chet) BETWEEN TO_DATE(:P_TU_NGAY, 'dd/mm/yyyy') AND TO_DATE(:P_TOI_NGAY
                     , 'dd/mm/yyyy') THEN
                    bao_cao_chi_tiet_id
            END
        ) chet_so_sinh_da_dieu_tra,
        COUNT(
            CASE
                WHEN bc_tcmr06_uvss_chi_tiet.uon_van_so_sinh = 1
                     AND trunc(bc_tcmr06_uvss_chi_tiet.ngay_sinh) BETWEEN TO_DATE(:P_TU_NGAY, 'dd/mm/yyyy') AND TO_DATE(:p_toi_ngay
                     , 'dd/mm/yyyy') THEN
                    bao_cao_chi_tiet_id
            END
        ) so_uvss,
        COUNT(
            CASE
                WHEN bc_tcmr06_uvss_chi_tiet.uon_van_so_sinh = 1
                     AND bc_tcmr06_uvss_chi_tiet.duoc_dieu_tra = 1
                     AND trunc(bc_tcmr06_uvss_chi_tiet.ngay_sinh) BETWEEN TO_DATE(:P_TU_NGAY, 'dd/mm/yyyy') AND TO_DATE(:P_TOI_NGAY
                     , 'dd/mm/yyyy') THEN
                    bao_cao_chi_tiet_id
            END
        ) so_uvss_da_dieu_tra,
        COUNT(
            CASE
                WHEN bc_tcmr06_uvss_chi_tiet.uon_van_so_sinh = 1
                     AND bc_tcmr06_uvss_chi_tiet.ngay_chet IS NOT NULL
                     AND trunc(bc_tcmr06_uvss_chi_tiet.ngay_sinh) BETWEEN TO_DATE(:P_TU_NGAY, 'dd/mm/yyyy') AND TO_DATE(:P_TOI_NGAY
                     , 'dd/mm/yyyy') THEN
                    bao_cao_chi_tiet_id
            END
        ) so_uvss_da_chet
    FROM
        bc_tcmr06_uvss
        JOIN data_coso ON bc_tcmr06_uvss." + idLocationSearch + @" = data_coso.id
        JOIN bc_tcmr06_uvss_chi_tiet ON bc_tcmr06_uvss.bao_cao_id = bc_tcmr06_uvss_chi_tiet.bao_cao_id
                                        AND bc_tcmr06_uvss.is_active = 0
                                        AND bc_tcmr06_uvss_chi_tiet.is_active = 0
    WHERE
         (trunc(bc_tcmr06_uvss_chi_tiet.ngay_chet) BETWEEN TO_DATE(:P_TU_NGAY, 'dd/mm/yyyy') AND TO_DATE(:P_TOI_NGAY, 'dd/mm/yyyy')
          OR trunc(bc_tcmr06_uvss_chi_tiet.ngay_sinh) BETWEEN TO_DATE(:P_TU_NGAY, 'dd/mm/yyyy') AND TO_DATE(:P_TOI_NGAY, 'dd/mm/yyyy'))
    GROUP BY
        bc_tcmr06_uvss." + idLocationSearch + @"
    )
    SELECT
        data_coso.tencoso AS TEN_DIA_PHUONG,
        data_doi_tuong.so_doi_tuong AS PN_SO_DOI_TUONG,
        data_uv.uv_1 AS PN_UV1,
        data_uv.uv_2 AS PN_UV2,
        data_uv.uv_3 AS PN_UV3,
        data_uv.uv_4 AS PN_UV4,
        data_uv.uv_5 AS PN_UV5,
        data_chetss_va_uvss.chet_so_sinh_tong AS CHET_SO_SINH,
        data_chetss_va_uvss.chet_so_sinh_da_dieu_tra AS CHET_SO_SINH_DA_DIEU_TRA,
        data_chetss_va_uvss.so_uvss AS UVSS_TONG_SO,
        data_chetss_va_uvss.so_uvss_da_dieu_tra AS UVSS_DA_DIEU_TRA,
        data_chetss_va_uvss.so_uvss_da_chet AS UVSS_CHET,
        data_coso.ma_cskcb as MA_CSKCB
    FROM
        data_coso
        left join data_doi_tuong on data_coso.coso_id = data_doi_tuong.co_so_id
        left join data_uv on data_coso.coso_id = data_uv.co_so_id
        left join data_chetss_va_uvss on data_chetss_va_uvss." + idLocationSearch + @" = data_coso.id order by data_coso.phanloai,data_coso.COSO_ID";

            // The literal SQL above uses only P_NAM, P_TU_NGAY and P_TOI_NGAY. The location ids
            // are bound so that any such placeholder in the data_coso text has a value.
            var parameters = new DynamicParameters();
            parameters.Add("P_XA_ID", SearchParam.XA_ID);
            parameters.Add("P_TU_NGAY", SearchParam.TU_NGAY);
            parameters.Add("P_TOI_NGAY", SearchParam.TOI_NGAY);
            parameters.Add("P_NAM", SearchParam.YEAR);
            parameters.Add("P_TINH_ID", SearchParam.TINH_ID);
            parameters.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
            parameters.Add("P_VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID);
            var lstBaoCao = new System.Collections.Generic.List<BaoCaoTT34BOMau3>();
            try
            {
                // Facilities that have no match in a CTE come back from the left joins with null
                // counts, not zeros.
                lstBaoCao = (await QueryAsync<BaoCaoTT34BOMau3>(sql, parameters, null, 360, System.Data.CommandType.Text).ConfigureAwait(false)).ToList();
                // Cập nhật lại từ ngày là 01/01/{ngayKetThuc.year}
                var ngayKetThuc = DateTime.ParseExact(SearchParam.TU_NGAY, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                // TU_NGAY 15/03/Y becomes 01/01/Y, while TOI_NGAY is left as it is, so the total
                // row spans the start of that year up to the same end date. The change is made on
                // the caller's object and persists after return.
                SearchParam.TU_NGAY = ngayKetThuc.ToString("01/01/yyyy");
                // PN_SO_DOI_TUONG in the total depends only on P_NAM, so the reset widens only the
                // dose, death and tetanus counts.
                var lstBaoCaoCongDon = await LayDuLieuBaoCao_TT34_Mau03_ConDon_Async(SearchParam).ConfigureAwait(false);
                // The total is appended after the ordered facility rows, so the last element of
                // the list is always the total.
                lstBaoCao.Add(lstBaoCaoCongDon);
            }
            catch (Exception e)
            {
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(e.ToString());
                // Any failure, including a TU_NGAY that is not in dd/MM/yyyy form or a failure in
                // the year-to-date query, is rethrown.
                throw;
            }
            return lstBaoCao;
        }

        /// <summary>
        /// Runs the same CTEs without grouping, so each one collapses to a single aggregate row
        /// over all facilities in data_coso. The cross join of three one-row CTEs then yields
        /// exactly one row. TEN_DIA_PHUONG is an empty string and MA_CSKCB is not selected. The
        /// method awaits nothing, so the query runs synchronously and the returned task is already
        /// complete.
        /// </summary>
        public async Task<BaoCaoTT34BOMau3> LayDuLieuBaoCao_TT34_Mau03_ConDon_Async(BaoCaoSearchBO SearchParam)
        {
            var queryCoSoTiemChung = BuildCSTiemChung(SearchParam);

            string idLocationSearch = "";
            // Uses the same level-to-column mapping as the per-facility method. The trailing space
            // in two of the names does no harm where they are spliced into the SQL.
            switch (SearchParam.CAP_ID)
            {
                case CapDonVi.Xa:
                    idLocationSearch = "XA_ID";
                    break;
                case CapDonVi.Huyen:
                    idLocationSearch = "XA_ID";
                    break;
                case CapDonVi.Tinh:
                    idLocationSearch = "HUYEN_ID ";
                    break;
                case CapDonVi.KhuVuc:
                case CapDonVi.Quoc_Gia:
                    idLocationSearch = "TINH_ID ";
                    break;
            }

            // Applies the same rate-type filter. Again, the newline that opens the following
            // string piece is what ends the SQL comment.
            string conditionTyLeTiem = "";
            if (SearchParam.LOAI_TY_LE == 1)
            {
                conditionTyLeTiem = " AND d.co_so_id = lst.co_so_id --Đối tượng quản lý";
            }
            else if (SearchParam.LOAI_TY_LE == 2)
            {
                conditionTyLeTiem = " AND d.co_so_id != lst.co_so_id --Đối tượng vãng lai";
            }
            // data_doi_tuong here counts subjects of every facility in data_coso who were born in
            // P_NAM - 1, without any date window.
            string sql = @"WITH data_coso AS (" + queryCoSoTiemChung + @" ), data_doi_tuong as(
            select 
                count(d.doi_tuong_2_id) as so_doi_tuong
            from doi_tuong_2 d
            join data_coso on d.co_so_id = data_coso.coso_id
            where d.is_active = 0 and nvl(d.ngung_theo_doi, 0) = 0 
            AND EXTRACT(YEAR FROM d.ngay_sinh) = :p_nam - 1
            )
            , data_uv AS (
            SELECT
        
                COUNT(
                    CASE
                        WHEN lst.vacxin_id = 40
                             AND lst.so_mui_uv = 1 THEN
                            lst.lich_su_tiem_id
                    END
                ) AS uv_1,
                COUNT(case
                        WHEN lst.vacxin_id = 40
                             AND lst.so_mui_uv = 2 THEN
                            lst.lich_su_tiem_id
                    END
                ) AS uv_2,
                COUNT(
                    CASE
                        WHEN lst.vacxin_id = 40
                             AND lst.so_mui_uv = 3 THEN
                            lst.lich_su_tiem_id
                    END
                ) AS uv_3,
                COUNT(
                    CASE
                        WHEN lst.vacxin_id = 40
                             AND lst.so_mui_uv = 4 THEN
                            lst.lich_su_tiem_id
                    END
                ) AS uv_4,
                COUNT(
                    CASE
                        WHEN lst.vacxin_id = 40
                             AND lst.so_mui_uv = 5 THEN
                            lst.lich_su_tiem_id
                    END
                ) AS uv_5
            FROM
                lich_su_tiem_2   lst
                JOIN data_coso        c ON c.coso_id = lst.co_so_id
                JOIN doi_tuong_2      d ON lst.doi_tuong_id = d.doi_tuong_2_id
                                      AND lst.is_active = 0
                                      AND lst.trang_thai_mui_tiem = 2
                                      AND d.is_active = 0
                                      where
                lst.lich_su_mang_thai_id IS NOT NULL  " + conditionTyLeTiem + @"
                AND trunc(lst.ngay_tiem) BETWEEN TO_DATE(:P_TU_NGAY, 'dd/mm/yyyy') AND TO_DATE(:P_TOI_NGAY, 'dd/mm/yyyy')
    
            ), data_chetss_va_uvss AS (
            SELECT
        
                COUNT(
                    CASE
                        WHEN trunc(bc_tcmr06_uvss_chi_tiet.ngay_chet) BETWEEN TO_DATE(:P_TU_NGAY, 'dd/mm/yyyy') AND TO_DATE(:P_TOI_NGAY, 'dd/mm/yyyy'
                        ) THEN
                            bao_cao_chi_tiet_id
                    END
                ) chet_so_sinh_tong,
                COUNT(
                    CASE
                        WHEN bc_tcmr06_uvss_chi_tiet.duoc_dieu_tra = 1
                             AND trunc(bc_tcmr06_uvss_chi_tiet.ngay_chet) BETWEEN TO_DATE(:P_TU_NGAY, 'dd/mm/yyyy') AND TO_DATE(:P_TOI_NGAY
                             , 'dd/mm/yyyy') THEN
                            bao_cao_chi_tiet_id
                    END
                ) chet_so_sinh_da_dieu_tra,
                COUNT(
                    CASE
                        WHEN bc_tcmr06_uvss_chi_tiet.uon_van_so_sinh = 1
                             AND trunc(bc_tcmr06_uvss_chi_tiet.ngay_sinh) BETWEEN TO_DATE(:P_TU_NGAY, 'dd/mm/yyyy') AND TO_DATE(:P_TOI_NGAY
                             , 'dd/mm/yyyy') THEN
                            bao_cao_chi_tiet_id
                    END
                ) so_uvss,
                COUNT(
                    CASE
                        WHEN bc_tcmr06_uvss_chi_tiet.uon_van_so_sinh = 1
                             AND bc_tcmr06_uvss_chi_tiet.duoc_dieu_tra = 1
                             AND trunc(bc_tcmr06_uvss_chi_tiet.ngay_sinh) BETWEEN TO_DATE(:P_TU_NGAY, 'dd/mm/yyyy') AND TO_DATE(:P_TOI_NGAY
                             , 'dd/mm/yyyy') THEN
                            bao_cao_chi_tiet_id
                    END
                ) so_uvss_da_dieu_tra,
                COUNT(
                    CASE
                        WHEN bc_tcmr06_uvss_chi_tiet.uon_van_so_sinh = 1
                             AND bc_tcmr06_uvss_chi_tiet.ngay_chet IS NOT NULL
                             AND trunc(bc_tcmr06_uvss_chi_tiet.ngay_sinh) BETWEEN TO_DATE(:P_TU_NGAY, 'dd/mm/yyyy') AND TO_DATE(:P_TOI_NGAY
                             , 'dd/mm/yyyy') THEN
                            bao_cao_chi_tiet_id
                    END
                ) so_uvss_da_chet
            FROM
                bc_tcmr06_uvss
                JOIN data_coso ON bc_tcmr06_uvss." + idLocationSearch + @" = data_coso.id
                JOIN bc_tcmr06_uvss_chi_tiet ON bc_tcmr06_uvss.bao_cao_id = bc_tcmr06_uvss_chi_tiet.bao_cao_id
                                                AND bc_tcmr06_uvss.is_active = 0
                                                AND bc_tcmr06_uvss_chi_tiet.is_active = 0
            WHERE
                (trunc(bc_tcmr06_uvss_chi_tiet.ngay_chet) BETWEEN TO_DATE(:P_TU_NGAY, 'dd/mm/yyyy') AND TO_DATE(:P_TOI_NGAY, 'dd/mm/yyyy')
                 OR trunc(bc_tcmr06_uvss_chi_tiet.ngay_sinh) BETWEEN TO_DATE(:P_TU_NGAY, 'dd/mm/yyyy') AND TO_DATE(:P_TOI_NGAY, 'dd/mm/yyyy'))
            )
            SELECT
                '' AS TEN_DIA_PHUONG,
                data_doi_tuong.so_doi_tuong AS PN_SO_DOI_TUONG,
                data_uv.uv_1 AS PN_UV1,
                data_uv.uv_2 AS PN_UV2,
                data_uv.uv_3 AS PN_UV3,
                data_uv.uv_4 AS PN_UV4,
                data_uv.uv_5 AS PN_UV5,
                data_chetss_va_uvss.chet_so_sinh_tong AS CHET_SO_SINH,
                data_chetss_va_uvss.chet_so_sinh_da_dieu_tra AS CHET_SO_SINH_DA_DIEU_TRA,
                data_chetss_va_uvss.so_uvss AS UVSS_TONG_SO,
                data_chetss_va_uvss.so_uvss_da_dieu_tra AS UVSS_DA_DIEU_TRA,
                data_chetss_va_uvss.so_uvss_da_chet AS UVSS_CHET
            FROM
                data_doi_tuong,data_uv,data_chetss_va_uvss";

            // These are the same bindings as the per-facility query. When called from there,
            // P_TU_NGAY already holds the reset start of the year.
            var parameters = new DynamicParameters();
            parameters.Add("P_XA_ID", SearchParam.XA_ID);
            parameters.Add("P_TU_NGAY", SearchParam.TU_NGAY);
            parameters.Add("P_TOI_NGAY", SearchParam.TOI_NGAY);
            parameters.Add("P_NAM", SearchParam.YEAR);
            parameters.Add("P_TINH_ID", SearchParam.TINH_ID);
            parameters.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
            parameters.Add("P_VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID);
            var baoCao = new BaoCaoTT34BOMau3();
            try
            {
                // COUNT over an empty set returns 0, so with no matching records this row holds
                // zeros. Facility rows with no matches hold nulls from the left joins instead.
                // FirstOrDefault takes the single row.
                baoCao = Query<BaoCaoTT34BOMau3>(sql, parameters, null, true, 360, System.Data.CommandType.Text).FirstOrDefault();
            }
            catch (Exception e)
            {
                // Errors are written to the console and rethrown.
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(e.ToString());
                throw;
            }
            // The per-facility method appends this as the total row.
            return baoCao;
        }
    }
}
