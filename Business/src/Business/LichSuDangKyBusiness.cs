/*
 * Persists registration-history entities through a repository and serves a filtered, paged
 * registration listing together with its matching total count. Save and GetByDaiLyID go through
 * the repository and the inherited All query. The two listing methods build raw Oracle SQL over
 * DICH_VU_DANG_KY joined to DICH_VU, DAI_LY and COSOTIEMCHUNG, keeping only rows whose IS_ACTIVE
 * is 0 in every table. Both methods add the same optional filters in the same order, so a page and
 * its total agree only while the two filter blocks are kept identical.
 */
using Business.CommonBusiness;
using Business.CommonBusiness.BaoCaoKinhDoanh;
using DAL.Repository;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Business.Business
{
    public class LichSuDangKyBusiness : GenericBussiness<LICH_SU_DANG_KY>
    {
        public LichSuDangKyBusiness(Entities context = null) : base(context)
        {
            // The repository gets the same context that was handed to the base class.
            this.repository = new LichSuDangKyRepository(context);
        }
        public void Save(LICH_SU_DANG_KY lsdk)
        {
            try
            {
                // An ID of 0 marks an entity that has not been stored yet, so it is inserted; any
                // other ID is treated as an existing row and updated.
                if (lsdk.LICH_SU_DANG_KY_ID == 0)
                {
                    this.repository.Insert(lsdk);
                }
                else
                {
                    this.repository.Update(lsdk);
                }
                // Both branches share this single repository.Save call.
                this.repository.Save();
            }
            catch (Exception ex)
            {
                // Callers receive a base Exception that carries only the original message; the
                // original exception is not attached as the inner exception.
                throw new Exception(ex.Message);
            }
        }
        public LICH_SU_DANG_KY GetByDaiLyID(decimal DaiLyID)
        {
            // Returns the first row for the agent whose IS_ACTIVE is 0, or null if there is none;
            // no ordering is applied, so which row comes back among several matches is not fixed.
            return All.Where(ls => ls.IS_ACTIVE == 0 && ls.DAI_LY_ID == DaiLyID).FirstOrDefault();
        }

        public List<LichSuDangKyHienThiBO> getDanhSachLichSuDangKyHienThi(LichSuDangKySearchBO searchParams)
        {
            // The innermost query sorts newest first, and ROWNUM is assigned over that sorted set
            // in the middle query, so ROWNO follows the newest-first order and can be cut into
            // pages by the outer WHERE.
            string sql = @"SELECT *
                                    FROM
                                      (SELECT TBLPAGE.*,
                                        ROWNUM AS ROWNO
                                      FROM
                                        (SELECT LSDK.DIEN_THOAI_NHAN_TIN                          AS SO_DIEN_THOAI,
                                          DV.TEN_DICH_VU                                  AS TEN_DICH_VU,
                                          TO_CHAR(LSDK.NGAY_BAT_DAU,'DD/MM/YYYY HH24:MI') AS THOI_GIAN_DANG_KY,
                                          CSTC.TENCOSO                                    AS TEN_DAI_LY,
                                          DV.TEN_DICH_VU                           AS NOI_DUNG
                                        FROM DICH_VU_DANG_KY LSDK   
                                        JOIN DICH_VU DV
                                        ON LSDK.DICH_VU_ID = DV.DICH_VU_ID
                                        JOIN DAI_LY DL
                                        ON LSDK.DAI_LY_ID = DL.DAI_LY_ID
                                        JOIN COSOTIEMCHUNG CSTC
                                        ON DL.CO_SO_ID       = CSTC.COSO_ID
                                        WHERE LSDK.IS_ACTIVE = 0
                                        AND LSDK.IS_ACTIVE     = 0
                                        AND DV.IS_ACTIVE     = 0
                                        AND DL.IS_ACTIVE     = 0
                                        AND CSTC.IS_ACTIVE   = 0
                                       ";
            // Parameters are appended in the same order as their placeholders appear in the SQL:
            // FROMDATE, TODATE, SDT, MADAILY twice, then LOAIDICHVU five times.
            List<OracleParameter> parameters = new List<OracleParameter>();
            // Null or empty filter fields add no clause at all. Date strings must match the
            // DD/MM/YYYY HH24:MI mask or TO_DATE fails.
            if (searchParams.TuNgay != null && searchParams.TuNgay != "")
            {
                sql += " AND (LSDK.NGAY_BAT_DAU >= TO_DATE(:FROMDATE,'DD/MM/YYYY HH24:MI')) ";
                parameters.Add(new OracleParameter("FROMDATE", searchParams.TuNgay));
            }

            if (searchParams.ToiNgay != null && searchParams.ToiNgay != "")
            {
                sql += "  AND (LSDK.NGAY_BAT_DAU <= TO_DATE(:TODATE,'DD/MM/YYYY HH24:MI'))";
                parameters.Add(new OracleParameter("TODATE", searchParams.ToiNgay));
            }

            if (searchParams.SoDienThoai != null && searchParams.SoDienThoai != "")
            {
                // The value is bound unchanged, without added wildcards, so it matches as a
                // case-insensitive equality unless the caller puts % or _ in it; backslash escapes
                // those characters.
                sql += " AND (UPPER(LSDK.DIEN_THOAI_NHAN_TIN) LIKE UPPER(:SDT) ESCAPE '\\') ";
                parameters.Add(new OracleParameter("SDT", searchParams.SoDienThoai));
            }

            if (searchParams.MaDaiLy != null && searchParams.MaDaiLy != "")
            {
                // The block runs only for a non-empty code, so the null test never holds here and
                // the clause reduces to the case-insensitive LIKE on MA_DAI_LY.
                sql += " AND (:MADAILY is null or UPPER(DL.MA_DAI_LY) LIKE UPPER(:MADAILY) ESCAPE '\\') ";
                parameters.Add(new OracleParameter("MADAILY", searchParams.MaDaiLy));
                // A second MADAILY parameter is added, one for each of the two occurrences of the
                // placeholder in the clause.
                parameters.Add(new OracleParameter("MADAILY", searchParams.MaDaiLy));
            }

            if (searchParams.MaDichVu != null && searchParams.MaDichVu != "")
            {
                // With a non-empty MaDichVu the first branch holds only when DV.MA_DICH_VU equals
                // the value exactly, and the second branch's null or zero-length test does not
                // hold.
                sql += @"   AND ((:LOAIDICHVU      IS NOT NULL
                                        AND LENGTH(:LOAIDICHVU) > 0
                                        AND :LOAIDICHVU         = DV.MA_DICH_VU)
                                        OR (:LOAIDICHVU        IS NULL
                                        OR LENGTH(:LOAIDICHVU)  = 0)) ";
                // Five parameters are added, one for each occurrence of :LOAIDICHVU in the clause
                // above.
                for (int i = 0; i < 5; i++) parameters.Add(new OracleParameter("LOAIDICHVU", searchParams.MaDichVu));
            }

            // Page bounds are computed in C# and written into the SQL text. Example: PAGE_NUMBER 3
            // and PAGE_SIZE 10 give ROWNO from 21 to 30; page 1 gives 1 to 10.
            sql = sql + @" 
                                      
                                        ORDER BY LSDK.NGAY_BAT_DAU DESC
                                        ) TBLPAGE
                                      ) TBL
                                WHERE ROWNO >= " + ((searchParams.PAGE_NUMBER - 1) * searchParams.PAGE_SIZE + 1)
                                  + " AND ROWNO <= " + (searchParams.PAGE_SIZE * searchParams.PAGE_NUMBER);

            // Result columns map to LichSuDangKyHienThiBO by their aliases.
            var items = this.context.Database.SqlQuery<LichSuDangKyHienThiBO>(sql, parameters.ToArray()).ToList();

            return items;
        }

        /// <summary>
        /// Returns how many rows the listing would hold without paging, using the same joins and
        /// filters, so a caller can work out the number of pages.
        /// </summary>
        public int getTotalItemLichSuDangKy(LichSuDangKySearchBO searchParams)
        {
            // No ORDER BY or ROWNUM wrapper is used here because only the count is needed.
            string sql = @"SELECT COUNT(*)
                                FROM DICH_VU_DANG_KY LSDK   
                                        JOIN DICH_VU DV
                                        ON LSDK.DICH_VU_ID = DV.DICH_VU_ID
                                        JOIN DAI_LY DL
                                        ON LSDK.DAI_LY_ID = DL.DAI_LY_ID
                                        JOIN COSOTIEMCHUNG CSTC
                                        ON DL.CO_SO_ID       = CSTC.COSO_ID
                                        WHERE LSDK.IS_ACTIVE = 0
                                        AND LSDK.IS_ACTIVE     = 0
                                        AND DV.IS_ACTIVE     = 0
                                        AND DL.IS_ACTIVE     = 0
                                        AND CSTC.IS_ACTIVE   = 0                                       
                                        ";
            List<OracleParameter> parameters = new List<OracleParameter>();
            if (searchParams.TuNgay != null && searchParams.TuNgay != "")
            {
                sql += " AND (LSDK.NGAY_BAT_DAU >= TO_DATE(:FROMDATE,'DD/MM/YYYY HH24:MI')) ";
                parameters.Add(new OracleParameter("FROMDATE", searchParams.TuNgay));
            }

            if (searchParams.ToiNgay != null && searchParams.ToiNgay != "")
            {
                sql += "  AND (LSDK.NGAY_BAT_DAU <= TO_DATE(:TODATE,'DD/MM/YYYY HH24:MI'))";
                parameters.Add(new OracleParameter("TODATE", searchParams.ToiNgay));
            }

            if (searchParams.SoDienThoai != null && searchParams.SoDienThoai != "")
            {
                sql += " AND (UPPER(LSDK.DIEN_THOAI_NHAN_TIN) LIKE UPPER(:SDT) ESCAPE '\\') ";
                parameters.Add(new OracleParameter("SDT", searchParams.SoDienThoai));
            }

            if (searchParams.MaDaiLy != null && searchParams.MaDaiLy != "")
            {
                sql += " AND (:MADAILY is null or UPPER(DL.MA_DAI_LY) LIKE UPPER(:MADAILY) ESCAPE '\\') ";
                parameters.Add(new OracleParameter("MADAILY", searchParams.MaDaiLy));
                parameters.Add(new OracleParameter("MADAILY", searchParams.MaDaiLy));
            }

            if (searchParams.MaDichVu != null && searchParams.MaDichVu != "")
            {
                sql += @"AND ((:LOAIDICHVU      IS NOT NULL
                                        AND LENGTH(:LOAIDICHVU) > 0
                                        AND :LOAIDICHVU         = DV.MA_DICH_VU)
                                        OR (:LOAIDICHVU        IS NULL
                                        OR LENGTH(:LOAIDICHVU)  = 0)) ";
                // As in the listing, one LOAIDICHVU parameter is added for each of the five
                // occurrences of the placeholder.
                for (int i = 0; i < 5; i++) parameters.Add(new OracleParameter("LOAIDICHVU", searchParams.MaDichVu));
            }

            // COUNT(*) returns one row even when nothing matches, so the result is 0 in that case.
            var items = this.context.Database.SqlQuery<int>(sql, parameters.ToArray()).FirstOrDefault();

            return items;
        }
    }
}
