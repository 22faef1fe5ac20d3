/*
 * Builds one Oracle report query and maps each result row to a TruyVanKetQuaTiemTheoKeHoachBO: for
 * every location row at the chosen administrative level, it gives the count of children called,
 * deferred and vaccinated per plan. BuildQueryAllLocationsKeHoachTiem turns the level and area
 * filters into the body of the COSO_TEMPT common table expression. GetTruyVanKetQuaTiemTheoKeHoach
 * wraps that body in a larger query, binds the date range and runs it through the shared Entities
 * context. The plan counts are then left-joined back onto those location rows.
 */
using Dapper;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Business.Business
{
    public class TruyVanKetQuaTiemTheoKeHoachBusiness
    {
        /// <summary>
        /// Created once per instance in the constructor and reused by every query this instance
        /// runs.
        /// </summary>
        public Entities context;
        public TruyVanKetQuaTiemTheoKeHoachBusiness()
        {
            context = new Entities();
        }
        public List<CommonBusiness.TruyVanKetQuaTiemTheoKeHoachBO> GetTruyVanKetQuaTiemTheoKeHoach(
            CommonBusiness.TruyVanKetQuaTiemTheoKeHoachSearchBO SearchParam)
        {
            try
            {
                // COSO_TEMPT lists the location and facility rows in scope. The EXISTS filter
                // keeps only active plans of those facilities whose start date falls in the range.
                // DATA then counts per plan: SO_GOI_TIEM counts joined child rows, SO_HOAN_TIEM
                // counts those matching a screening row with DU_DIEU_KIEN_TIEM = 0, and
                // SO_DUOC_TIEM counts rows whose so_mui_da_tiem is above zero. The final LEFT JOIN
                // keeps locations with no plans, with null counts; a facility with three plans
                // yields three rows.
                var sql = "WITH COSO_TEMPT AS(" + BuildQueryAllLocationsKeHoachTiem(SearchParam)
                    + @"
                  ),
                       DATA AS(SELECT k.KE_HOACH_TIEM_ID,
                                            k.LOAI_KE_HOACH AS LOAI_KE_HOACH,
                                            k.HINH_THUC_TIEM_CHUNG as HINH_THUC,
                                            k.co_so_id,
                                            TRUNC(TO_DATE(k.NGAY_BAT_DAU, 'dd/MM/yyyy')) AS DOT_TIEM,
                                          COUNT (dstt.DOI_TUONG_ID) AS SO_GOI_TIEM,
                                          COUNT (ksl.DOI_TUONG_ID) as SO_HOAN_TIEM,
                                            SUM(CASE WHEN tht.so_mui_da_tiem > 0 THEN 1 ELSE 0 END)  AS SO_DUOC_TIEM
                                            FROM(select * from ke_hoach_tiem WHERE     is_active = 0
                                            AND(trunc(ngay_bat_dau) >= TRUNC(TO_DATE( :pTU_NGAY, 'dd/mm/yyyy')))
                                            AND(trunc(ngay_bat_dau) <= TRUNC(TO_DATE( :pTOI_NGAY, 'dd/mm/yyyy')))
                                            and   EXISTS(SELECT * FROM COSO_TEMPT  where COSO_TEMPT.COSO_ID = co_so_id)
                                            ) k
                                            LEFT JOIN ke_hoach_tiem_chi_tiet kct
                                            ON k.ke_hoach_tiem_id = kct.ke_hoach_tiem_id      AND kct.is_active = 0

                                            LEFT JOIN
                                            (SELECT dstt1.DOI_TUONG_ID, dstt1.ke_hoach_tiem_chi_tiet_id, dstt1.DA_MOI_TIEM
                                            FROM danh_sach_tre_tiem dstt1
                                            join DOI_TUONG_2 dt on dt.DOI_TUONG_2_ID = dstt1.DOI_TUONG_ID and dt.is_active = 0
                                            WHERE dstt1.is_active = 0) dstt
                                            ON kct.ke_hoach_tiem_chi_tiet_id = dstt.ke_hoach_tiem_chi_tiet_id
                                            LEFT JOIN(SELECT*
                                                            FROM thuc_hien_tiem
                                                           WHERE is_active = 0) tht
                                            ON(dstt.doi_tuong_id = tht.doi_tuong_id
                                                      AND tht.ke_hoach_tiem_id = k.ke_hoach_tiem_id)
                                            LEFT JOIN(SELECT distinct DOI_TUONG_ID, ke_hoach_tiem_id FROM KHAM_SANG_LOC WHERE DU_DIEU_KIEN_TIEM = 0 and is_Active = 0) ksl
                                       ON ksl.DOI_TUONG_ID = dstt.DOI_TUONG_ID and ksl.ke_hoach_tiem_id = k.ke_hoach_tiem_id
                                            GROUP BY
                                               k.co_so_id,
                                               k.KE_HOACH_TIEM_ID,
                                               k.LOAI_KE_HOACH,
                                               TRUNC(TO_DATE(k.ngay_bat_dau, 'dd/MM/yyyy')),
                                               k.HINH_THUC_TIEM_CHUNG
                                            )
                                            SELECT
                                            COSO_TEMPT.TEN_DIA_PHUONG,
                                            COSO_TEMPT.DIA_PHUONG_ID,
                                            DATA.KE_HOACH_TIEM_ID,
                                            DATA.LOAI_KE_HOACH,
                                            DATA.HINH_THUC,
                                            DATA.co_so_id,
                                            DATA.DOT_TIEM,
                                            DATA.SO_GOI_TIEM,
                                            DATA.SO_HOAN_TIEM,
                                            DATA.SO_DUOC_TIEM
                                            FROM COSO_TEMPT
                                            LEFT JOIN DATA  on DATA.co_so_id = COSO_TEMPT.COSO_ID
";
                // Parameters are added in the order their placeholders appear, which matters if
                // the command binds by position. TO_DATE parses each value with the dd/mm/yyyy
                // mask, so both must be text in that form.
                var param = new List<OracleParameter>();
                param.Add(new OracleParameter("pTU_NGAY", SearchParam.TU_NGAY));
                param.Add(new OracleParameter("pTOI_NGAY", SearchParam.TOI_NGAY));
                // Result columns are mapped to properties of the BO by name, so the SELECT aliases
                // must keep matching those property names.
                var res = context.Database.SqlQuery<CommonBusiness.TruyVanKetQuaTiemTheoKeHoachBO>(
                    sql, param.ToArray()).ToList();
                if (res != null)
                {
                    return res;
                }
                return new List<CommonBusiness.TruyVanKetQuaTiemTheoKeHoachBO>();

            }
            catch (Exception)
            {
                // Any exception, including an SQL error from the built query, yields an empty list
                // rather than propagating.
                return new List<CommonBusiness.TruyVanKetQuaTiemTheoKeHoachBO>();
            }
        }
        /// <summary>
        /// Returns a SELECT producing COSO_ID, DIA_PHUONG_ID, TENCOSO and TEN_DIA_PHUONG. When
        /// CO_SO_ID is non-zero, or no level branch matches (for example CAP_ID 1 with VUNG_MIEN_ID
        /// 0), the string stays empty.
        /// </summary>
        private string BuildQueryAllLocationsKeHoachTiem(
            CommonBusiness.TruyVanKetQuaTiemTheoKeHoachSearchBO SearchParam)
        {
            string sql = "";
            if (SearchParam.CO_SO_ID == 0)
            {
                // With CAP_ID 0, every active TINH row is listed, each joined to its active
                // facilities. A TINH row with no facility still appears once, with a null COSO_ID.
                if (SearchParam.CAP_ID == 0)
                {
                    sql += @"select cs.COSO_ID , t.tinh_id as DIA_PHUONG_ID, cs.TENCOSO, t.TENTINH  as TEN_DIA_PHUONG
                            FROM TINH t
                            left join (select TENCOSO, COSO_ID, TINH_ID from COSOTIEMCHUNG 
                            where  is_active = 0     ) cs  
                            on t.TINH_ID = cs.TINH_ID 
                            where t.is_active = 0 ";
                }
                else if (SearchParam.CAP_ID == 1 && SearchParam.VUNG_MIEN_ID > 0)
                {
                    // With CAP_ID 1, both the facilities and the TINH rows are restricted to the
                    // given VUNG_MIEN_ID value, which is written into the SQL text as a number.
                    sql += @"select cs.COSO_ID , t.tinh_id as DIA_PHUONG_ID, cs.TENCOSO, t.TENTINH  as TEN_DIA_PHUONG
                            FROM TINH t
                            left join (select  TENCOSO, COSO_ID, TINH_ID from COSOTIEMCHUNG 
                            where vung_mien_id = " + SearchParam.VUNG_MIEN_ID.ToString()
                            + @" and is_active = 0 ) cs  
                            on t.TINH_ID = cs.TINH_ID 
                            where t.is_active = 0 " +
                            @" AND VUNG_MIEN = " + SearchParam.VUNG_MIEN_ID.ToString();
                }
                else if (SearchParam.CAP_ID == 2 && SearchParam.TINH_ID > 0)
                {
                    // Level 2 lists the districts of one province, keyed by HUYEN_ID.
                    sql += @" select cs.COSO_ID , t.HUYEN_ID as DIA_PHUONG_ID, cs.TENCOSO, t.TENHUYEN  as TEN_DIA_PHUONG
                            FROM HUYEN t
                            left join (select  TENCOSO, COSO_ID, HUYEN_ID from COSOTIEMCHUNG 
                            where tinh_id = " + SearchParam.TINH_ID.ToString()
                            + @" and is_active = 0 ) cs  
                            on t.HUYEN_ID = cs.HUYEN_ID 
                            where t.is_active = 0  " +
                            @" AND t.tinh_id = " + SearchParam.TINH_ID.ToString();
                }
                else if (SearchParam.CAP_ID == 3 && SearchParam.HUYEN_ID > 0)
                {
                    // With CAP_ID 3, the XA rows are those whose huyen_id equals HUYEN_ID. For
                    // HUYEN_ID 7, only facilities with huyen_id 7 can match an XA row.
                    sql += @" select cs.COSO_ID , t.XA_ID as DIA_PHUONG_ID, cs.TENCOSO, t.TENXA  as TEN_DIA_PHUONG
                            FROM XA t
                            left join (select TENCOSO, COSO_ID, XA_ID from COSOTIEMCHUNG 
                            where huyen_id = " + SearchParam.HUYEN_ID.ToString()
                            + @" and is_active = 0 ) cs  
                            on t.XA_ID = cs.XA_ID 
                            where t.is_active = 0  " +
                            @" AND t.huyen_id = " + SearchParam.HUYEN_ID.ToString();
                }
                else if (SearchParam.CAP_ID == 4 && SearchParam.XA_ID > 0)
                {
                    // With CAP_ID 4, the same XA shape narrows to the single XA_ID. The output is
                    // one row per active facility of that XA, or one row with a null COSO_ID if it
                    // has none.
                    sql += @" select cs.COSO_ID, t.XA_ID as DIA_PHUONG_ID, cs.TENCOSO, t.TENXA  as TEN_DIA_PHUONG
                            FROM XA t
                            left join (select  TENCOSO, COSO_ID, XA_ID from COSOTIEMCHUNG 
                            where xa_id = " + SearchParam.XA_ID.ToString() + @" and is_active = 0    ) cs  
                            on t.xa_id = cs.xa_id 
                            where t.is_active = 0  " +
                            @" AND t.XA_ID = " + SearchParam.XA_ID.ToString();
                }
            }
            return sql;
        }
    }
}
