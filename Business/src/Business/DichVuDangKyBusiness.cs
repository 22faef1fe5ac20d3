/*
 * Reads and writes service registration records (DICH_VU_DANG_KY) through a repository for saves,
 * raw Oracle SQL on the Entity Framework context for filtered and paged lists, Dapper-style
 * Query/QueryAsync for joined reports, and LINQ over All for single lookups. Save decides between
 * insert and update on its own. GetDsByParams and GetCountDsByParams build identical joins and
 * filters, so a page of rows and the total count agree. Most readers keep only rows whose
 * is_active is 0.
 */
using Business.CommonBusiness;
using Business.CommonBusiness.API;
using Dapper;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
namespace Business.Business
{
    public partial class DichVuDangKyBusiness : GenericBussiness<DICH_VU_DANG_KY>
    {
        /// <summary>
        /// The base receives null, and the repository is built on the given context, which may
        /// itself be null.
        /// </summary>
        public DichVuDangKyBusiness(Entities context = null)
            : base(null)
        {
            repository = new DAL.Repository.DichVuDangKyRepository(context);
        }

        public void Save(DICH_VU_DANG_KY dvdk)
        {
            try
            {
                // An ID of 0 marks a new record and is inserted; any other ID is treated as
                // existing and updated. Both paths are committed by the repository.Save call
                // below.
                if (dvdk.DICH_VU_DANG_KY_ID == 0)
                {
                    repository.Insert(dvdk);
                }
                else
                {
                    repository.Update(dvdk);
                }
                repository.Save();
            }
            catch (Exception e)
            {
                // Only the message survives, so callers get a plain Exception without the inner
                // type or stack trace.
                throw new Exception(e.Message);
            }
        }
        public async Task<List<DICH_VU_DANG_KY>> GetAllDichVuDangKy()
        {
            // No filter other than is_active = 0, so every such registration is loaded.
            string str_sql = $@"SELECT * FROM dich_vu_dang_ky  WHERE is_active = 0";
            return (await this.QueryAsync<DICH_VU_DANG_KY>(str_sql)).ToList();
        }
        public List<DichVuDangKy> GetDsByParams(decimal? DoiTuongID, decimal ThueBaoID, int? PageNumber, int PageSize)
        {
            // A DoiTuongID of -1 is treated like null, and the subject filter is left out.
            int defaultIntValue = -1;

            List<Oracle.ManagedDataAccess.Client.OracleParameter> oracleParams
                 = new List<Oracle.ManagedDataAccess.Client.OracleParameter>();
            StringBuilder sqlsb = new StringBuilder();
            sqlsb.Append(@"SELECT dvdk.DICH_VU_DANG_KY_ID, dvdk.DICH_VU_ID,dv.TEN_DICH_VU, dvdk.DOI_TUONG_ID,dvdk.THUE_BAO_ID, dvdk.SO_TIN_NHAN, ");
            sqlsb.Append(@"TO_CHAR(dvdk.NGAY_BAT_DAU, 'DD/MM/YYYY') NGAY_BAT_DAU, TO_CHAR(dvdk.NGAY_HET_HAN, 'DD/MM/YYYY') NGAY_HET_HAN, TO_CHAR(dvdk.NGAY_GIA_HAN, 'DD/MM/YYYY') NGAY_GIA_HAN ");
            sqlsb.Append(@" FROM DICH_VU_DANG_KY dvdk ");
            // The cast short is concatenated into the SQL as the literal 0, not bound as a
            // parameter.
            sqlsb.Append(@" JOIN DICH_VU dv ON dv.DICH_VU_ID = dvdk.DICH_VU_ID and dv.IS_ACTIVE = " + (short)0);
            sqlsb.Append(@" JOIN DOI_TUONG_2 dt ON dt.DOI_TUONG_2_ID = dvdk.DOI_TUONG_ID and dt.IS_ACTIVE = " + (short)0);
            // A registration appears only if its subject has a DOI_TUONG_THEO_DOI row with
            // DANG_THEO_DOI = 1 and is_active 0.
            sqlsb.Append(@" JOIN DOI_TUONG_THEO_DOI dttd ON dttd.DOI_TUONG_ID = dvdk.DOI_TUONG_ID and dttd.DANG_THEO_DOI = 1 and dttd.IS_ACTIVE = " + (short)0);
            sqlsb.Append(@" WHERE dvdk.IS_ACTIVE = " + (short)0);
            if (DoiTuongID != null && DoiTuongID != defaultIntValue)
            {
                sqlsb.Append(@" AND dvdk.DOI_TUONG_ID = :pDOI_TUONG_ID ");
                oracleParams.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pDOI_TUONG_ID", DoiTuongID));
            }
            // The subscriber filter is always applied, since ThueBaoID cannot be null.
            sqlsb.Append(@" AND dvdk.THUE_BAO_ID = :pTHUE_BAO_ID ");
            oracleParams.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pTHUE_BAO_ID", ThueBaoID));
            // Sorting inside the inner query means ROWNUM is assigned after ordering by expiry
            // date, so pages follow that order.
            sqlsb.Append("ORDER BY dvdk.NGAY_HET_HAN ");
            // For example, PageNumber 3 with PageSize 10 gives RowNo 21 to 30. This string is
            // built even when the unpaged branch is taken.
            string sqlsbString = @"SELECT * FROM (SELECT sk2.*, ROWNUM AS RowNo FROM (" + sqlsb.ToString() + ") sk2) sk3 WHERE RowNo >= " + ((PageNumber - 1) * PageSize + 1) + " AND RowNo <= " + PageSize * PageNumber;

            // A PageNumber of -1 runs the base query and returns every matching row.
            if (PageNumber == -1)
                return context.Database.SqlQuery<DichVuDangKy>(sqlsb.ToString(), oracleParams.ToArray()).ToList();
            else
                return context.Database.SqlQuery<DichVuDangKy>(sqlsbString, oracleParams.ToArray()).ToList();
        }
        /// <summary>
        /// This mirrors the joins and filters of GetDsByParams, so the count equals the length of
        /// its unpaged result.
        /// </summary>
        public int GetCountDsByParams(decimal? DoiTuongID, decimal ThueBaoID)
        {
            int defaultIntValue = -1;

            List<Oracle.ManagedDataAccess.Client.OracleParameter> oracleParams
                 = new List<Oracle.ManagedDataAccess.Client.OracleParameter>();
            StringBuilder sqlsb = new StringBuilder();
            sqlsb.Append("SELECT COUNT(1) ");
            sqlsb.Append(@" FROM DICH_VU_DANG_KY dvdk ");
            sqlsb.Append(@" JOIN DICH_VU dv ON dv.DICH_VU_ID = dvdk.DICH_VU_ID and dv.IS_ACTIVE = " + (short)0);
            sqlsb.Append(@" JOIN DOI_TUONG_2 dt ON dt.DOI_TUONG_2_ID = dvdk.DOI_TUONG_ID and dt.IS_ACTIVE = " + (short)0);
            sqlsb.Append(@" JOIN DOI_TUONG_THEO_DOI dttd ON dttd.DOI_TUONG_ID = dvdk.DOI_TUONG_ID and dttd.DANG_THEO_DOI = 1 and dttd.IS_ACTIVE = " + (short)0);
            sqlsb.Append(@" WHERE dvdk.IS_ACTIVE = " + (short)0);
            if (DoiTuongID != null && DoiTuongID != defaultIntValue)
            {
                sqlsb.Append(@" AND dvdk.DOI_TUONG_ID = :pDOI_TUONG_ID ");
                oracleParams.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pDOI_TUONG_ID", DoiTuongID));
            }
            sqlsb.Append(@" AND dvdk.THUE_BAO_ID = :pTHUE_BAO_ID ");
            oracleParams.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pTHUE_BAO_ID", ThueBaoID));
            // The first column of the single COUNT row is read as the total.
            return context.Database.SqlQuery<int>(sqlsb.ToString(), oracleParams.ToArray()).FirstOrDefault();
        }
        public DICH_VU_DANG_KY GetDichVuDangKyByDoiTuongVaDichVu(decimal? doi_tuong_id, decimal? dich_vu_id)
        {
            // Returns the first active registration for this subject and service pair, or null
            // when there is none.
            return All.Where(o => o.DOI_TUONG_ID == doi_tuong_id && o.DICH_VU_ID == dich_vu_id && o.IS_ACTIVE == (int) IS_ACTIVE.ACTIVE).FirstOrDefault();
        }

        public DICH_VU_DANG_KY GetByDoiTuongVaSoDienThoai(decimal doiTuongId, string soDienThoai)
        {
            // The phone number must match exactly through Equals. The result is null when no
            // active registration matches.
            return All.Where(o => o.DOI_TUONG_ID == doiTuongId && o.DIEN_THOAI_NHAN_TIN.Equals(soDienThoai) && o.IS_ACTIVE == (int)IS_ACTIVE.ACTIVE).FirstOrDefault();
        }

        public async Task<List<DichVuDangKyBO>> GetDsDichVuDangKy(decimal DoiTuongId)
        {
            // Registrations are tied to a facility through the user who created them, and only
            // active facilities count. The user's own active flag is not checked. Rows are listed
            // newest start date first.
            string str_sql = $@"SELECT dv.TEN_DICH_VU,
                                     dvdk.*,
                                     c.tencoso AS TEN_CO_SO,
                                     c.coso_id AS CO_SO_ID,
                                     dm.tendangnhap AS TEN_DANG_NHAP
                                FROM DICH_VU dv
                                     JOIN dich_vu_dang_ky dvdk ON dv.dich_vu_id = dvdk.dich_vu_id
                                     JOIN dm_nguoidung dm ON dvdk.nguoi_tao = dm.dm_nguoidung_id
                                     JOIN cosotiemchung c ON dm.coso_id = c.coso_id
                               WHERE  c.is_active = 0 
                                 --    AND dm.is_active = 0
                                     AND dvdk.is_active = 0
                                     AND dvdk.DOI_TUONG_ID = :doiTuongId
                            ORDER BY dvdk.ngay_bat_dau DESC";
            // The parameter name matches the :doiTuongId placeholder in the SQL.
            DynamicParameters dynamicParam = new DynamicParameters();
            dynamicParam.Add("doiTuongId", DoiTuongId);

            return (await this.QueryAsync<DichVuDangKyBO>(str_sql, dynamicParam)).ToList();
        }
        public List<DichVuDangKyBO> GetDsDichVuDangKyByDoiTuongId(decimal doiTuongId)
        {
            // Synchronous variant that also requires an active service, returns only ID, code and
            // phone columns, and orders by service ID.
            string str_sql = $@"SELECT dvdk.DICH_VU_DANG_KY_ID, dv.DICH_VU_ID,
                              dv.MA_DICH_VU,
                              dvdk.DIEN_THOAI_NHAN_TIN
                            FROM DICH_VU dv
                            JOIN dich_vu_dang_ky dvdk
                            ON dv.dich_vu_id      = dvdk.dich_vu_id
                            WHERE dv.is_active    = 0
                            AND dvdk.is_active    = 0
                            AND dvdk.DOI_TUONG_ID = :doiTuongId
                            ORDER BY dv.DICH_VU_ID";
            DynamicParameters dynamicParam = new DynamicParameters();
            List<DichVuDangKyBO> result = null;
            dynamicParam.Add("doiTuongId", doiTuongId);
            result = this.Query<DichVuDangKyBO>(str_sql, dynamicParam).ToList();
            return result;
        }
    }
}
