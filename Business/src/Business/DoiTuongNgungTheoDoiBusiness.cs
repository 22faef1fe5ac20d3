/*
 * Manages stopped-follow-up records in the DOI_TUONG_NGUNG_THEO_DOI table with parameterized
 * Oracle SQL run through the Entity Framework context inherited from GenericBussiness. Each
 * constructor also stores a DoiTuongNgungTheoDoiRepository in the inherited repository field.
 * ThemMoi keeps one active row per DOI_TUONG_ID by deactivating that subject's older rows before
 * inserting the new one. CapNhat and Xoa each address a single row by ID. The paged search builds
 * its filter dynamically over NHA_PHAT_TRIEN and maps the results to the same entity type.
 */
using DAL;
using DAL.Repository;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Business;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System.Data.Common;
using System.Threading.Tasks;
using Business.CommonBusiness.DanhMuc;
using System.Text;

namespace Business.Business
{
    public class DoiTuongNgungTheoDoiBusiness : GenericBussiness<DOI_TUONG_NGUNG_THEO_DOI>
    {

        /// <summary>
        /// The base is built without a context, and the repository receives the context argument as
        /// given, which is null when the default is used.
        /// </summary>
        public DoiTuongNgungTheoDoiBusiness(Entities context = null)
            : base((Entities)null)
        {
            this.repository = new DoiTuongNgungTheoDoiRepository(context);
        }

        /// <summary>
        /// this.context is read after the base constructor has run, so the repository works on the
        /// context the base set up from the connection string.
        /// </summary>
        public DoiTuongNgungTheoDoiBusiness(string connectionString)
            : base(connectionString)
        {
            this.repository = new DoiTuongNgungTheoDoiRepository(this.context);
        }

        public List<DOI_TUONG_NGUNG_THEO_DOI> GetDsNhaPhatTrienByParams(NhaPhatTrienSearchBO SearchParams)
        {
            List<OracleParameter> parameters = new List<OracleParameter>();

            StringBuilder strSql = new StringBuilder();

            strSql.Append("SELECT * FROM NHA_PHAT_TRIEN ");

            // IS_ACTIVE is written as a literal 0 rather than a parameter, and every optional
            // filter below is joined to it with AND.
            strSql.Append(" WHERE IS_ACTIVE = " + (short)0);

            if (!string.IsNullOrEmpty(SearchParams.TEN_CONG_TY))
            {
                // INSTR is case-sensitive; the term is lowercased and unaccented the same way as
                // the stored TEN_CONG_TY_EN.
                strSql.Append(" AND INSTR(TEN_CONG_TY_EN,:pTEN_CONG_TY) > 0 ");
                parameters.Add(new OracleParameter("pTEN_CONG_TY", CommonHelper.CommonConvert.ConvertToUnSign(SearchParams.TEN_CONG_TY.Trim().ToLower())));
            }

            if (!string.IsNullOrEmpty(SearchParams.TEN_PHAN_MEM))
            {
                // Uses the same normalisation as the company name: the term is trimmed, lowercased
                // and unaccented, then matched as a substring of TEN_PHAN_MEM_EN.
                strSql.Append(" AND INSTR(TEN_PHAN_MEM_EN,:pTEN_PHAN_MEM) > 0 ");
                parameters.Add(new OracleParameter("pTEN_PHAN_MEM", CommonHelper.CommonConvert.ConvertToUnSign(SearchParams.TEN_PHAN_MEM.Trim().ToLower())));
            }

            // A value of -1 means no status filter, while any other value, including 0, filters on
            // equality.
            if (SearchParams.TRANG_THAI != -1)
            {
                strSql.Append(" AND TRANG_THAI    = :pTRANG_THAI ");
                parameters.Add(new OracleParameter("pTRANG_THAI", SearchParams.TRANG_THAI));
            }

            strSql.Append(" ORDER BY TEN_CONG_TY ");

            // ROWNUM is assigned in the middle query over the already ordered inner result, so row
            // numbers follow TEN_CONG_TY. PAGE_NUMBER is 1-based: for page 3 with size 10 the
            // range is 21 to 30. A page number of 0 gives a range from -9 to 0 and returns no
            // rows.
            string paging = "SELECT * FROM (SELECT DL2.*, ROWNUM AS RowNo FROM (" + strSql.ToString() + ") DL2) DL3 WHERE RowNo >= " + ((SearchParams.PAGE_NUMBER - 1) * SearchParams.PAGE_SIZE + 1) + " AND RowNo <= " + (SearchParams.PAGE_SIZE * SearchParams.PAGE_NUMBER);

            // Each optional clause adds its parameter only when its placeholder is appended, so
            // the parameter list and the SQL text always match.
            return context.Database.SqlQuery<DOI_TUONG_NGUNG_THEO_DOI>(paging, parameters.ToArray()).ToList();
        }

        //Hàm thêm mới đối tượng ngừng theo dõi
        public void ThemMoi(DOI_TUONG_NGUNG_THEO_DOI DoiTuongNgungTheoDoi, decimal userId)
        {
            // The inserted row is always marked active with 1.
            var trangThai = 1;
            try
            {
                var updateSql = "UPDATE DOI_TUONG_NGUNG_THEO_DOI" +
                             "  SET TRANG_THAI = :TRANG_THAI" +
                             " WHERE DOI_TUONG_ID = :DOI_TUONG_ID";

                var updateParams = new List<OracleParameter>();
                updateParams.Add(new OracleParameter("TRANG_THAI", "0"));
                updateParams.Add(new OracleParameter("DOI_TUONG_ID", DoiTuongNgungTheoDoi.DOI_TUONG_ID));

                // This must run before the insert. It sets every existing row for the subject to
                // 0, so the row inserted below is the only active one. Running it after the insert
                // would deactivate the new row as well.
                this.context.Database.ExecuteSqlCommand(updateSql, updateParams.ToArray());

                var ngayTao = DateTime.Now;

                // The caller's entity is modified in place, so after the call it carries the
                // creator, the creation time and the active status.
                DoiTuongNgungTheoDoi.NGUOI_TAO = userId;
                DoiTuongNgungTheoDoi.NGAY_TAO = ngayTao;
                DoiTuongNgungTheoDoi.TRANG_THAI = trangThai;

                var sql = "INSERT INTO DOI_TUONG_NGUNG_THEO_DOI (DOI_TUONG_ID, LY_DO_ID, LY_DO, NGAY_TAO, NGUOI_TAO, TRANG_THAI) " +
                          " VALUES (:DOI_TUONG_ID,:LY_DO_ID,:LY_DO,:NGAY_TAO,:NGUOI_TAO, :TRANG_THAI)";
                var paramsUpdateDtNd = new List<OracleParameter>();
                paramsUpdateDtNd.Add(new OracleParameter("DOI_TUONG_ID", DoiTuongNgungTheoDoi.DOI_TUONG_ID));
                paramsUpdateDtNd.Add(new OracleParameter("LY_DO_ID", DoiTuongNgungTheoDoi.LY_DO_ID));
                paramsUpdateDtNd.Add(new OracleParameter("LY_DO", DoiTuongNgungTheoDoi.LY_DO));
                paramsUpdateDtNd.Add(new OracleParameter("NGAY_TAO", DoiTuongNgungTheoDoi.NGAY_TAO));
                paramsUpdateDtNd.Add(new OracleParameter("NGUOI_TAO", DoiTuongNgungTheoDoi.NGUOI_TAO));
                paramsUpdateDtNd.Add(new OracleParameter("TRANG_THAI", DoiTuongNgungTheoDoi.TRANG_THAI));
                this.context.Database.ExecuteSqlCommand(sql, paramsUpdateDtNd.ToArray());
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Overwrites every column of the row whose ID matches. NGUOI_TAO is taken from userId and
        /// NGAY_TAO is written exactly as supplied by the entity. If no row has that ID, nothing
        /// changes.
        /// </summary>
        public async Task CapNhat(DOI_TUONG_NGUNG_THEO_DOI DoiTuongNgungTheoDoi, decimal userId)
        {
            List<OracleParameter> parameters = new List<OracleParameter>();
            var cmdText = @"UPDATE DOI_TUONG_NGUNG_THEO_DOI 
                        SET DOI_TUONG_ID = :DOI_TUONG_ID,
                            LY_DO_ID = :LY_DO_ID,
                            LY_DO = :LY_DO,
                            NGAY_TAO = :NGAY_TAO,
                            NGUOI_TAO = :NGUOI_TAO,
                            TRANG_THAI = :TRANG_THAI                            
                        WHERE ID = :ID";
            parameters.Add(new OracleParameter("DOI_TUONG_ID", DoiTuongNgungTheoDoi.DOI_TUONG_ID));
            parameters.Add(new OracleParameter("LY_DO_ID", DoiTuongNgungTheoDoi.LY_DO_ID));
            parameters.Add(new OracleParameter("LY_DO", DoiTuongNgungTheoDoi.LY_DO));
            parameters.Add(new OracleParameter("NGAY_TAO", DoiTuongNgungTheoDoi.NGAY_TAO));
            parameters.Add(new OracleParameter("NGUOI_TAO", userId));
            parameters.Add(new OracleParameter("TRANG_THAI", DoiTuongNgungTheoDoi.TRANG_THAI));
            parameters.Add(new OracleParameter("ID", DoiTuongNgungTheoDoi.ID));
            await context.Database.ExecuteSqlCommandAsync(cmdText, parameters.ToArray());
        }     
        /// <summary>
        /// Only the entity's ID is used. The row is deleted outright and the subject's other rows
        /// keep their status, so a subject can be left with no active row.
        /// </summary>
        public async Task Xoa(DOI_TUONG_NGUNG_THEO_DOI DoiTuongNgungTheoDoi)
        {
            List<OracleParameter> parameters = new List<OracleParameter>();

            var cmdText = @"Delete From DOI_TUONG_NGUNG_THEO_DOI                         
                        WHERE ID = :ID";
            parameters.Add(new OracleParameter("ID", DoiTuongNgungTheoDoi.ID));
            await context.Database.ExecuteSqlCommandAsync(cmdText, parameters.ToArray());
        }
    }
}
