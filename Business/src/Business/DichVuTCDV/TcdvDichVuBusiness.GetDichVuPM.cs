/*
 * Reads software service packages from an Oracle database with Dapper, joining each to its scale
 * row so that every result also carries that scale's maximum injection count. All five query
 * methods share the same select list, which Dapper maps into TcdvDichVu_PM_BO, and they differ
 * only in their WHERE filters. Each call opens its own connection from GetDbConnection, runs one
 * query and closes it, so no state is shared between calls. List results come back sorted by fee,
 * lowest first.
 */
using Dapper;
using Oracle.ManagedDataAccess.Client;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Business.CommonBusiness.DichVuTCDV;
namespace Business.Business.DichVuTCDV
{
    public partial class TcdvDichVuBusiness : GenericBussiness<object>
    {
        /// <summary>
        /// Returns active packages whose scale is at least the one recorded for the facility's
        /// active TCDV_DAI_LY row, plus packages whose scale is 0, which pass whatever the
        /// facility's scale. The subquery must yield at most one row, or Oracle rejects the
        /// statement. If it yields none, the comparison with NULL is not true, so only scale-0
        /// packages come back. Optional filters narrow the result further, and the type filter
        /// depends on which of them were given.
        /// </summary>
        public List<TcdvDichVu_PM_BO> GetDichVuPM(decimal coSoId,string maDichvu, decimal[] dsGoiCuocCauHinhIds = null)
        {
            var sqlQuery =
                        @"SELECT dv.TCDV_DICH_VU_PHAN_MEM_ID AS DICH_VU_ID,
                                  dv.MA_DICH_VU,
                                  dv.TEN_DICH_VU,
                                  dv.THOI_GIAN_SU_DUNG,
                                  dv.DON_VI_THOI_GIAN AS DON_VI_THOI_GIAN_SU_DUNG,
                                  dv.PHI_DICH_VU,
                                  dv.LOAI_DICH_VU AS LOAI_DICH_VU,
                                  dv.MO_TA,
                                  qm.TCDV_QUY_MO_PHAN_MEM_ID,
                                  qm.SO_MUI_TIEM_TOI_DA
                                FROM TCDV_DICH_VU_PHAN_MEM dv
                                JOIN TCDV_QUY_MO_PHAN_MEM qm
                                ON dv.TCDV_QUY_MO_PHAN_MEM_ID = qm.TCDV_QUY_MO_PHAN_MEM_ID
                                WHERE dv.IS_ACTIVE            = 0                               
                                AND (qm.SO_MUI_TIEM_TOI_DA    >=
                                  (SELECT qm1.SO_MUI_TIEM_TOI_DA
                                  FROM TCDV_DAI_LY dl
                                  JOIN TCDV_QUY_MO_PHAN_MEM qm1
                                  ON dl.TCDV_QUY_MO_PHAN_MEM_ID = qm1.TCDV_QUY_MO_PHAN_MEM_ID
                                  WHERE dl.CO_SO_ID             = :CoSoId
                                  AND dl.IS_ACTIVE              = 0  
                                  )or qm.SO_MUI_TIEM_TOI_DA = 0) ";
            // CoSoId is always bound, because the base query references :CoSoId in its subquery
            // whatever optional filters follow.
            var dyParam = new DynamicParameters();
            dyParam.Add("CoSoId", coSoId);
            // Counts the applied filters, starting at 1 for the facility. Each optional filter
            // adds 1, so count stays at 1 only when neither the id list nor the code was given.
            int count = 1;
            if (dsGoiCuocCauHinhIds != null)
            {
                // With an id list, the result is limited to types 1 and 2. An empty array is still
                // non-null, so it also takes this branch and raises count.
                sqlQuery += @" AND dv.LOAI_DICH_VU  in (1, 2) ";
                // Dapper expands the bound array into a parenthesised list of parameters, so the
                // SQL holds only the :DsGoiCuocCauHinhIds placeholder.
                sqlQuery += " and dv.TCDV_DICH_VU_PHAN_MEM_ID IN :DsGoiCuocCauHinhIds ";
                dyParam.Add("DsGoiCuocCauHinhIds", dsGoiCuocCauHinhIds);
                count += 1;
            }
            // A null, empty or whitespace-only code is treated as absent and adds no condition.
            if (!string.IsNullOrWhiteSpace(maDichvu))
            {
                sqlQuery += $@" and dv.MA_DICH_VU = :MaDichVu";
                dyParam.Add("MaDichVu", maDichvu);
               count += 1;
            }
            // Fallback when no optional filter applied, limiting results to type 1 only. Example:
            // ids null and maDichvu "ABC" gives count 2, so this is skipped and a matching package
            // of any type is returned.
            if (count <= 1)
            {
                sqlQuery += @" AND dv.LOAI_DICH_VU =1 ";
            }
            // The ORDER BY is appended last, so it follows every optional AND clause.
            sqlQuery += @" ORDER by dv.PHI_DICH_VU ";
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                // ToList materialises the rows while the connection is still open, so the returned
                // list does not depend on it afterwards.
                List<TcdvDichVu_PM_BO> result = conn.Query<TcdvDichVu_PM_BO>(sqlQuery, dyParam).ToList();
                conn.Close();
                return result;
            }
        }

        /// <summary>
        /// Returns every package row with IS_ACTIVE 0 and applies no facility scale filter and no
        /// type filter.
        /// </summary>
        public List<TcdvDichVu_PM_BO> GetDichVuPM_ALL()
        {
            var sqlQuery =
                        @"SELECT dv.TCDV_DICH_VU_PHAN_MEM_ID AS DICH_VU_ID,
                                  dv.MA_DICH_VU,
                                  dv.TEN_DICH_VU,
                                  dv.THOI_GIAN_SU_DUNG,
                                  dv.DON_VI_THOI_GIAN AS DON_VI_THOI_GIAN_SU_DUNG,
                                  dv.PHI_DICH_VU,
                                  dv.LOAI_DICH_VU AS LOAI_DICH_VU,
                                  dv.MO_TA,
                                  qm.TCDV_QUY_MO_PHAN_MEM_ID,
                                  qm.SO_MUI_TIEM_TOI_DA
                                FROM TCDV_DICH_VU_PHAN_MEM dv
                                JOIN TCDV_QUY_MO_PHAN_MEM qm
                                ON dv.TCDV_QUY_MO_PHAN_MEM_ID = qm.TCDV_QUY_MO_PHAN_MEM_ID
                                WHERE dv.IS_ACTIVE            = 0
                                ORDER BY dv.PHI_DICH_VU";
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                List<TcdvDichVu_PM_BO> result = conn.Query<TcdvDichVu_PM_BO>(sqlQuery).ToList();
                conn.Close();
                return result;
            }
        }

        /// <summary>
        /// Same query shape as the TinNhan method but bound to type 0, and it has no facility
        /// filter.
        /// </summary>
        public List<TcdvDichVu_PM_BO> GetDichVuPM_TraiNghiem()
        {
            var sqlQuery =
                        @"SELECT dv.TCDV_DICH_VU_PHAN_MEM_ID AS DICH_VU_ID,
                                  dv.MA_DICH_VU,
                                  dv.TEN_DICH_VU,
                                  dv.THOI_GIAN_SU_DUNG,
                                  dv.DON_VI_THOI_GIAN AS DON_VI_THOI_GIAN_SU_DUNG,
                                  dv.PHI_DICH_VU,
                                  dv.LOAI_DICH_VU AS LOAI_DICH_VU,
                                  dv.MO_TA,
                                  qm.TCDV_QUY_MO_PHAN_MEM_ID,
                                  qm.SO_MUI_TIEM_TOI_DA
                                FROM TCDV_DICH_VU_PHAN_MEM dv
                                JOIN TCDV_QUY_MO_PHAN_MEM qm
                                ON dv.TCDV_QUY_MO_PHAN_MEM_ID = qm.TCDV_QUY_MO_PHAN_MEM_ID
                                WHERE dv.IS_ACTIVE            = 0
                                AND dv.LOAI_DICH_VU           = :LoaiDichVu
                                ORDER BY dv.PHI_DICH_VU";
            using (IDbConnection conn = GetDbConnection())
            {
                DynamicParameters dyParam = new DynamicParameters();
                // Type is bound as a parameter, not written into the SQL, so the statement text is
                // identical to the one in GetDichVuPM_TinNhan and only the value differs.
                dyParam.Add("LoaiDichVu", 0);
                conn.Open();
                List<TcdvDichVu_PM_BO> result = conn.Query<TcdvDichVu_PM_BO>(sqlQuery, dyParam).ToList();
                conn.Close();
                return result;
            }
        }

        /// <summary>
        /// Returns active packages of type 2 sorted by fee, with no facility or scale filtering.
        /// </summary>
        public List<TcdvDichVu_PM_BO> GetDichVuPM_TinNhan()
        {
            var sqlQuery =
                        @"SELECT dv.TCDV_DICH_VU_PHAN_MEM_ID AS DICH_VU_ID,
                                  dv.MA_DICH_VU,
                                  dv.TEN_DICH_VU,
                                  dv.THOI_GIAN_SU_DUNG,
                                  dv.DON_VI_THOI_GIAN AS DON_VI_THOI_GIAN_SU_DUNG,
                                  dv.PHI_DICH_VU,
                                  dv.LOAI_DICH_VU AS LOAI_DICH_VU,
                                  dv.MO_TA,
                                  qm.TCDV_QUY_MO_PHAN_MEM_ID,
                                  qm.SO_MUI_TIEM_TOI_DA
                                FROM TCDV_DICH_VU_PHAN_MEM dv
                                JOIN TCDV_QUY_MO_PHAN_MEM qm
                                ON dv.TCDV_QUY_MO_PHAN_MEM_ID = qm.TCDV_QUY_MO_PHAN_MEM_ID
                                WHERE dv.IS_ACTIVE            = 0
                                AND dv.LOAI_DICH_VU           = :LoaiDichVu
                                ORDER BY dv.PHI_DICH_VU";
            using (IDbConnection conn = GetDbConnection())
            {
                DynamicParameters dyParam = new DynamicParameters();
                dyParam.Add("LoaiDichVu", 2);
                conn.Open();
                List<TcdvDichVu_PM_BO> result = conn.Query<TcdvDichVu_PM_BO>(sqlQuery, dyParam).ToList();
                conn.Close();
                return result;
            }
        }

        /// <summary>
        /// Looks up one package by its id, but only if its IS_ACTIVE is 0. This overload has no
        /// ORDER BY, since at most one row is expected.
        /// </summary>
        public TcdvDichVu_PM_BO GetDichVuPM(int DichVuId)
        {
            var sqlQuery =
                        @"SELECT dv.TCDV_DICH_VU_PHAN_MEM_ID AS DICH_VU_ID,
                                    dv.MA_DICH_VU,
                                    dv.TEN_DICH_VU,
                                    dv.THOI_GIAN_SU_DUNG,
                                    dv.DON_VI_THOI_GIAN AS DON_VI_THOI_GIAN_SU_DUNG,
                                    dv.PHI_DICH_VU,
                                    dv.LOAI_DICH_VU AS LOAI_DICH_VU,
                                    dv.MO_TA,
                                    qm.TCDV_QUY_MO_PHAN_MEM_ID,
                                    qm.SO_MUI_TIEM_TOI_DA
                                FROM TCDV_DICH_VU_PHAN_MEM dv
                                JOIN TCDV_QUY_MO_PHAN_MEM qm
                                ON dv.TCDV_QUY_MO_PHAN_MEM_ID   = qm.TCDV_QUY_MO_PHAN_MEM_ID
                                WHERE dv.IS_ACTIVE              = 0
                                AND dv.TCDV_DICH_VU_PHAN_MEM_ID = :DichVuId";
            using (IDbConnection conn = GetDbConnection())
            {
                DynamicParameters dyParam = new DynamicParameters();
                dyParam.Add("DichVuId", DichVuId);
                conn.Open();
                // QueryFirstOrDefault returns null when no row matches, either because the id is
                // unknown or because the package's IS_ACTIVE is not 0, so callers must check the
                // result for null.
                TcdvDichVu_PM_BO result = conn.QueryFirstOrDefault<TcdvDichVu_PM_BO>(sqlQuery, dyParam);
                conn.Close();
                return result;
            }
        }
    }
}
