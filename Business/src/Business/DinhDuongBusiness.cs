/*
 * Reads nutrition-plan data from an Oracle database with Dapper, each public method building one
 * SQL string, binding named parameters and mapping the rows onto business objects or model
 * entities. Subject queries return registered doi_tuong_2 records, filtered by commune and
 * facility, or those already listed on a saved plan. Plan queries summarise plans, fetch one plan,
 * or return a plan's hamlets and signer. Only rows whose is_active is 0 are read from the tables
 * filtered. No state is shared between methods: each opens and disposes its own connection, so
 * calls can come in any order.
 */
using AutoMapper;
using Business.CommonBusiness;
using Dapper;
using Model;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Business.Business
{
    /// <summary>
    /// Holds no fields of its own; every method is self-contained and talks to the database through
    /// the GetDbConnection helper inherited from the base class.
    /// </summary>
    public class DinhDuongBusiness : GenericBussiness<object>
    {
        /// <summary>
        /// Hands the default value of Model.TCMR.Entities to the base constructor; the methods
        /// below do not use a context instance and query through raw SQL instead.
        /// </summary>
        public DinhDuongBusiness() : base(default(Model.TCMR.Entities))
        {
        }

        /// <summary>
        /// Builds the subject list for a plan: the base query fixes commune and facility, and each
        /// optional argument appends one AND clause plus its parameter. Date strings must be in
        /// dd/mm/yyyy form, since Oracle's to_date raises an error on text that does not match that
        /// mask.
        /// </summary>
        public List<CommonBusiness.DoiTuongBO> LapKeHoach(string ngayBatDau, string ngaySinhTuNgay, string ngaySinhToiNgay, int[] thonApIds, int coSoId, int xaId)
        {
            // Inner joins to tinh, huyen and xa drop subjects whose registered province, district
            // or commune is missing or inactive, while the LEFT JOIN keeps subjects with no
            // hamlet, giving a null TenThonAp. Column aliases must match DoiTuongBO property names
            // for Dapper to fill them.
            var sql = @"SELECT d.doi_tuong_2_id                   AS DoiTuongId,
                                    d.ma_doi_tuong                     AS MaDoiTuong,
                                    d.ho_ten                           AS TenDoiTuong,
                                    TO_CHAR(d.ngay_sinh, 'dd/mm/yyyy') AS NgaySinh,
                                    d.so_dien_thoai                    AS DienThoai,
                                    d.gioi_tinh                        AS GioiTinh,
                                    d.ten_me                           AS TenMe,
                                    d.dien_thoai_me                    AS DienThoaiMe,
                                    d.ten_bo                           AS TenBo,
                                    d.dien_thoai_bo                    AS DienThoaiBo,
                                    d.ten_nguoi_bao_ho                 AS TenNguoiGiamHo,
                                    d.dien_thoai_nguoi_bao_ho          AS DienThoaiNguoiGiamHo,
                                    d.nguoi_cham_soc                   AS NguoiChamSoc,
                                    d.tinh_dang_ky_id                  AS TinhDangKyId,
                                    d.huyen_dang_ky_id                 AS HuyenDangKyId,
                                    d.xa_dang_ky_id                    AS XaDangKyId,
                                    d.dia_chi_dang_ky                  AS DiaChiDangKyChiTiet,
                                    t.tentinh                          AS TenTinh,
                                    h.tenhuyen                         AS TenHuyen,
                                    x.tenxa                            AS TenXa,
                                    ta.ten_thon_ap                     AS TenThonAp
                                FROM doi_tuong_2 d
                                JOIN tinh t
                                ON d.tinh_dang_ky_id = t.tinh_id
                                JOIN huyen h
                                ON d.huyen_dang_ky_id = h.huyen_id
                                JOIN xa x
                                ON d.xa_dang_ky_id = x.xa_id
                                LEFT JOIN thon_ap ta
                                ON d.thon_ap_dang_ky_id = ta.thon_ap_id
                                WHERE d.is_active       = 0
                                AND t.is_active         = 0
                                AND h.is_active         = 0
                                AND x.is_active         = 0
                                AND x.xa_id             = :xaId
                                AND d.co_so_id          = :coSoId";
            // Parameter names here must match the :name placeholders in the SQL text; a
            // placeholder left without a value makes Oracle reject the statement.
            DynamicParameters oracleDynamicParameters = new DynamicParameters();
            oracleDynamicParameters.Add("xaId", xaId);
            oracleDynamicParameters.Add("coSoId", coSoId);
            // Keeps subjects who are still under 60 months old on the day after the start date.
            // Example: start 10/03/2024 gives a cut-off of 11/03/2024, so a subject born
            // 11/03/2019 (60 months reached exactly on the cut-off) is excluded, while one born
            // 12/03/2019 is kept.
            if(!string.IsNullOrEmpty(ngayBatDau)) {
                sql += " AND ADD_MONTHS(d.ngay_sinh,60) > to_date(:ngayBatDau, 'dd/mm/yyyy') + 1";
                oracleDynamicParameters.Add("ngayBatDau", ngayBatDau);
            }
            // Inclusive lower bound on birth date, compared at midnight of the given day.
            if(!string.IsNullOrEmpty(ngaySinhTuNgay)) {
                sql += " AND d.ngay_sinh >= to_date(:ngaySinhTuNgay, 'dd/mm/yyyy')";
                oracleDynamicParameters.Add("ngaySinhTuNgay", ngaySinhTuNgay);
            }
            // Adding one day and using a strict less-than makes the upper bound cover the whole
            // given day: 31/12/2020 becomes < 01/01/2021, so births at any time on 31/12 still
            // match.
            if(!string.IsNullOrEmpty(ngaySinhToiNgay)) {
                sql += " AND d.ngay_sinh < to_date(:ngaySinhToiNgay, 'dd/mm/yyyy') + 1";
                oracleDynamicParameters.Add("ngaySinhToiNgay", ngaySinhToiNgay);
            }
            // A null or empty array applies no hamlet filter at all. Dapper expands the array
            // bound to IN :thonApIds into a list of separate parameters, one per element.
            if(thonApIds != null && thonApIds.Length > 0) {
                // -1 acts as a marker that also selects subjects with no registered hamlet; the
                // marker itself is still sent in the IN list alongside the real ids.
                if(thonApIds.Contains(-1)) {
                    sql += " AND (d.THON_AP_DANG_KY_ID is null or d.THON_AP_DANG_KY_ID IN :thonApIds)";
                    oracleDynamicParameters.Add("thonApIds", thonApIds);
                }
                else {
                    sql += " AND d.THON_AP_DANG_KY_ID IN :thonApIds";
                    oracleDynamicParameters.Add("thonApIds", thonApIds);
                }
            }

            // Dapper's Query buffers rows by default, so the sequence is already fully read when
            // the connection closes, and ToList afterwards only copies it.
            using(var conn = GetDbConnection()) {
                conn.Open();
                var data = conn.Query<CommonBusiness.DoiTuongBO>(sql, oracleDynamicParameters);
                conn.Close();
                return data.ToList();
            }
        }

        /// <summary>
        /// Returns the subjects attached to one saved plan through DANH_SACH_TRE_DINH_DUONG, with
        /// the same columns and joins as LapKeHoach, so the two lists map onto the same DoiTuongBO
        /// shape. An unknown plan id yields an empty list.
        /// </summary>
        public List<CommonBusiness.DoiTuongBO> LapDSTreByKeHoachDinhDuongId(decimal KeHoachDinhDuongId, int coSoId, int xaId)
        {
            // Both the list entry (ds.IS_ACTIVE) and the subject (d.is_active) must have is_active
            // 0, so removing a subject from the plan or deactivating the subject hides it here.
            var sql = @" SELECT d.doi_tuong_2_id              AS DoiTuongId,
                              d.ma_doi_tuong                     AS MaDoiTuong,
                              d.ho_ten                           AS TenDoiTuong,
                              TO_CHAR(d.ngay_sinh, 'dd/mm/yyyy') AS NgaySinh,
                              d.so_dien_thoai                    AS DienThoai,
                              d.gioi_tinh                        AS GioiTinh,
                              d.ten_me                           AS TenMe,
                              d.dien_thoai_me                    AS DienThoaiMe,
                              d.ten_bo                           AS TenBo,
                              d.dien_thoai_bo                    AS DienThoaiBo,
                              d.ten_nguoi_bao_ho                 AS TenNguoiGiamHo,
                              d.dien_thoai_nguoi_bao_ho          AS DienThoaiNguoiGiamHo,
                              d.nguoi_cham_soc                   AS NguoiChamSoc,
                              d.tinh_dang_ky_id                  AS TinhDangKyId,
                              d.huyen_dang_ky_id                 AS HuyenDangKyId,
                              d.xa_dang_ky_id                    AS XaDangKyId,
                              d.dia_chi_dang_ky                  AS DiaChiDangKyChiTiet,
                              t.tentinh                          AS TenTinh,
                              h.tenhuyen                         AS TenHuyen,
                              x.tenxa                            AS TenXa,
                              ta.ten_thon_ap                     AS TenThonAp
                            FROM KE_HOACH_DINH_DUONG kh
                            JOIN DANH_SACH_TRE_DINH_DUONG ds
                            ON kh.KE_HOACH_DINH_DUONG_ID = ds.KE_HOACH_DINH_DUONG_ID
                            JOIN DOI_TUONG_2 d
                            ON ds.DOI_TUONG_ID = d.DOI_TUONG_2_ID
                            JOIN tinh t
                            ON d.tinh_dang_ky_id = t.tinh_id
                            JOIN huyen h
                            ON d.huyen_dang_ky_id = h.huyen_id
                            JOIN xa x
                            ON d.xa_dang_ky_id = x.xa_id
                            LEFT JOIN thon_ap ta
                            ON d.thon_ap_dang_ky_id = ta.thon_ap_id
                            WHERE d.is_active       = 0
                            AND ds.IS_ACTIVE        = 0
                            AND t.is_active         = 0
                            AND h.is_active         = 0
                            AND x.is_active         = 0
                            and kh.KE_HOACH_DINH_DUONG_ID = :KE_HOACH_DINH_DUONG_ID
                            ";
            // Only KE_HOACH_DINH_DUONG_ID is referenced by the SQL text above; xaId and coSoId are
            // added to the parameter bag without matching placeholders.
            DynamicParameters oracleDynamicParameters = new DynamicParameters();
            oracleDynamicParameters.Add("KE_HOACH_DINH_DUONG_ID", KeHoachDinhDuongId);
            oracleDynamicParameters.Add("xaId", xaId);
            oracleDynamicParameters.Add("coSoId", coSoId);

            using(var conn = GetDbConnection()) {
                conn.Open();
                var data = conn.Query<CommonBusiness.DoiTuongBO>(sql, oracleDynamicParameters);
                conn.Close();
                return data.ToList();
            }
        }

        /// <summary>
        /// Lists a facility's plans with two counts each: distinct subjects on the plan's list and
        /// distinct subjects with a SO_DO_CO_THE record for that same plan. Optional dd/mm/yyyy
        /// bounds filter on the plan start date.
        /// </summary>
        public List<CommonBusiness.KeHoachDinhDuongBO> LayDSKeHoach(string TuNgay, string ToiNgay, int coSoId, int xaId)
        {
            // Filters on ds and sd sit in the LEFT JOIN conditions, not in WHERE, so a plan with
            // no listed subjects or no records still appears with counts of 0. COUNT(DISTINCT ...)
            // stops a subject with several SO_DO_CO_THE rows from being counted more than once.
            var sql = @"
                        SELECT dd.KE_HOACH_DINH_DUONG_ID,
                                 NVL2 (dd.NGAY_BAT_DAU, TO_CHAR (dd.NGAY_BAT_DAU, 'dd/MM/yyyy'), NULL)
                                    AS NGAY_BAT_DAU,
                                 dd.DIA_DIEM,
                                 count(DISTINCT ds.DOI_TUONG_ID) AS TONG_DOI_TUONG,
                                 count(DISTINCT sd.DOI_TUONG_ID) AS TONG_UONG_CAN_DO
                            FROM KE_HOACH_DINH_DUONG dd
                            LEFT JOIN DANH_SACH_TRE_DINH_DUONG ds on dd.KE_HOACH_DINH_DUONG_ID = ds.KE_HOACH_DINH_DUONG_ID and ds.IS_ACTIVE = 0
                            LEFT JOIN SO_DO_CO_THE sd on ds.DOI_TUONG_ID = sd.DOI_TUONG_ID and sd.IS_ACTIVE = 0 and dd.KE_HOACH_DINH_DUONG_ID = sd.KE_HOACH_DINH_DUONG_ID
    
                           WHERE   dd.IS_ACTIVE = 0
                                 AND dd.CO_SO_ID = :CO_SO_ID
		 
               
                ";
            DynamicParameters oracleDynamicParameters = new DynamicParameters();
            oracleDynamicParameters.Add("CO_SO_ID", coSoId);
            // The date clauses are appended before GROUP BY is added at the end; reordering these
            // steps would put AND clauses after GROUP BY and break the SQL.
            if (!string.IsNullOrEmpty(TuNgay))
            {
                sql += " AND dd.NGAY_BAT_DAU >= to_date(:TuNgay, 'dd/mm/yyyy')";
                oracleDynamicParameters.Add("TuNgay", TuNgay);
            }
            if (!string.IsNullOrEmpty(ToiNgay))
            {
                // Same next-day exclusive bound as in LapKeHoach, so plans starting at any time on
                // ToiNgay are included.
                sql += " AND dd.NGAY_BAT_DAU < to_date(:ToiNgay, 'dd/mm/yyyy') + 1";
                oracleDynamicParameters.Add("ToiNgay", ToiNgay);
            }


            // Groups by every non-aggregated column selected; newest start date first, with the
            // higher plan id breaking ties between plans that share a start date.
            sql += @" 	GROUP BY dd.KE_HOACH_DINH_DUONG_ID, dd.NGAY_BAT_DAU, dd.DIA_DIEM  ORDER BY dd.NGAY_BAT_DAU DESC, dd.KE_HOACH_DINH_DUONG_ID DESC ";

            using (var conn = GetDbConnection())
            {
                conn.Open();
                var data = conn.Query<CommonBusiness.KeHoachDinhDuongBO>(sql, oracleDynamicParameters);
                conn.Close();
                return data.ToList();
            }
        }

        /// <summary>
        /// Fetches one plan's id and its start date formatted as dd/MM/yyyy text, returning null
        /// when no active plan with that id belongs to the given facility. A null CO_SO_ID is bound
        /// as a database null, and an equality test against null matches no row, so the result is
        /// then null.
        /// </summary>
        public CommonBusiness.KE_HOACH_DINH_DUONG_BO LayThongTinKeHoach(decimal KE_HOACH_DINH_DUONG_ID, int? CO_SO_ID)
        {
            // NVL2 returns NULL when NGAY_BAT_DAU is null, leaving NGAY_BAT_DAU_STR null rather
            // than formatting an empty date.
            var sql = @"SELECT dd.KE_HOACH_DINH_DUONG_ID,
                                  NVL2(dd.NGAY_BAT_DAU, TO_CHAR(dd.NGAY_BAT_DAU,'dd/MM/yyyy'), NULL) AS NGAY_BAT_DAU_STR
                    FROM KE_HOACH_DINH_DUONG dd
                    where dd.IS_ACTIVE = 0
                        and dd.KE_HOACH_DINH_DUONG_ID = :KE_HOACH_DINH_DUONG_ID
                        and dd.CO_SO_ID = :CO_SO_ID
                ";
            DynamicParameters oracleDynamicParameters = new DynamicParameters();
            oracleDynamicParameters.Add("KE_HOACH_DINH_DUONG_ID", KE_HOACH_DINH_DUONG_ID);
            oracleDynamicParameters.Add("CO_SO_ID", CO_SO_ID);

            using (var conn = GetDbConnection())
            {
                conn.Open();
                var data = conn.Query<CommonBusiness.KE_HOACH_DINH_DUONG_BO>(sql, oracleDynamicParameters).FirstOrDefault();
                conn.Close();
                return data;
            }
        }

        /// <summary>
        /// Returns hamlet names attached through DIA_DIEM_DINH_DUONG to a facility's active plans,
        /// optionally limited to given hamlet ids and to one start date. A hamlet linked to several
        /// matching plans appears once per link, since there is no DISTINCT.
        /// </summary>
        public List<string> LayDSKeHoachTheoNgayBatDau(string Ngay_Bat_Dau,int[] thonApIds, int coSoId)
        {
            var sql = @"
                SELECT ta.TEN_THON_AP
                FROM KE_HOACH_DINH_DUONG dd
                JOIN DIA_DIEM_DINH_DUONG dddd on dd.KE_HOACH_DINH_DUONG_ID = dddd.KE_HOACH_DINH_DUONG_ID
                JOIN THON_AP ta on dddd.THON_AP_ID = ta.THON_AP_ID
                WHERE dd.IS_ACTIVE = 0
                AND dd.CO_SO_ID    = :CO_SO_ID
                
                ";
            DynamicParameters oracleDynamicParameters = new DynamicParameters();
            oracleDynamicParameters.Add("CO_SO_ID", coSoId);
            if (thonApIds != null && thonApIds.Length > 0)
            {
                if (thonApIds.Contains(-1))
                {
                    // Mirrors the -1 marker handling in LapKeHoach, here applied to the
                    // plan-location rows.
                    sql += " AND (dddd.thon_ap_id is null or dddd.thon_ap_id IN :thonApIds)";
                    oracleDynamicParameters.Add("thonApIds", thonApIds);
                }
                else
                {
                    sql += " AND dddd.thon_ap_id IN :thonApIds";
                    oracleDynamicParameters.Add("thonApIds", thonApIds);
                }
            }
            if (!string.IsNullOrEmpty(Ngay_Bat_Dau))
            {
                // Equality with to_date compares against midnight of the given day, so only plans
                // whose stored start date equals that value match.
                sql += " AND dd.NGAY_BAT_DAU = to_date(:Ngay_Bat_Dau,'dd/MM/yyyy')";
                oracleDynamicParameters.Add("Ngay_Bat_Dau", Ngay_Bat_Dau);
            }
           
            using (var conn = GetDbConnection())
            {
                conn.Open();
                var data = conn.Query<string>(sql, oracleDynamicParameters);
                conn.Close();
                return data.ToList();
            }
        }

        /// <summary>
        /// Returns the active hamlets linked to a plan through active DIA_DIEM_DINH_DUONG rows,
        /// ordered by Vietnamese linguistic sort so accented names order as Vietnamese readers
        /// expect rather than by byte value. SELECT * relies on Dapper matching column names to
        /// THON_AP properties; unmatched columns are ignored.
        /// </summary>
        public List<Model.TCMR.THON_AP> LayDSThonAp(decimal KE_HOACH_DINH_DUONG_ID)
        {
            // The IN subquery returns each hamlet once even if the plan lists it on several
            // location rows.
            var sql = @"   
                SELECT * FROM THON_AP ta
                WHERE ta.THON_AP_ID in (SELECT dd.THON_AP_ID FROM DIA_DIEM_DINH_DUONG dd
                where dd.KE_HOACH_DINH_DUONG_ID = :KE_HOACH_DINH_DUONG_ID and dd.IS_ACTIVE = 0
                )
                and ta.IS_ACTIVE = 0
                ORDER BY NLSSORT(ta.TEN_THON_AP, 'nls_sort = Vietnamese') ASC
                ";
            DynamicParameters oracleDynamicParameters = new DynamicParameters();
            oracleDynamicParameters.Add("KE_HOACH_DINH_DUONG_ID", KE_HOACH_DINH_DUONG_ID);

            using (var conn = GetDbConnection())
            {
                conn.Open();
                var data = conn.Query<Model.TCMR.THON_AP>(sql, oracleDynamicParameters);
                conn.Close();
                return data.ToList();
            }
        }
        /// <summary>
        /// Looks up the staff record stored in the plan's NGUOI_KY_THU_MOI column, returning an
        /// empty list when the plan is inactive, has no signer set, or the signer is inactive.
        /// </summary>
        public List<Model.TCMR.CAN_BO> LayDSCanBoKy(decimal KE_HOACH_DINH_DUONG_ID)
        {
            // Vietnamese sort order only matters if more than one CAN_BO row matches the subquery.
            var sql = @"   
               SELECT * FROM CAN_BO cb
                WHERE cb.CAN_BO_ID in (SELECT dd.NGUOI_KY_THU_MOI FROM KE_HOACH_DINH_DUONG dd
                where dd.KE_HOACH_DINH_DUONG_ID = :KE_HOACH_DINH_DUONG_ID and dd.IS_ACTIVE = 0
                )
                and cb.IS_ACTIVE = 0
                ORDER BY NLSSORT(cb.TEN_CAN_BO, 'nls_sort = Vietnamese') ASC
                ";
            DynamicParameters oracleDynamicParameters = new DynamicParameters();
            oracleDynamicParameters.Add("KE_HOACH_DINH_DUONG_ID", KE_HOACH_DINH_DUONG_ID);

            using (var conn = GetDbConnection())
            {
                conn.Open();
                var data = conn.Query<Model.TCMR.CAN_BO>(sql, oracleDynamicParameters);
                conn.Close();
                return data.ToList();
            }
        }


    }
}
