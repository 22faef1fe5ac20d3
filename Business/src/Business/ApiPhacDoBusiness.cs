/*
 * Reads vaccination schedule rows joined to their antigen records from the Oracle database through
 * raw SQL run on the inherited `context`. The three query methods are independent: each builds its
 * own SQL, binds any parameter, and maps the result columns to a model type. The two schedule
 * queries use the same join. One normalises ages to a single unit across all active antigens; the
 * other returns raw values for one antigen.
 */
using Business.CommonBusiness.API;
using Model;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace Business.Business
{
    public class ApiPhacDoBusiness : GenericBussiness<PHAC_DO_TIEM_CHUNG_RUT_GON>
    {
        /// <summary>
        /// The cast makes the null select the base constructor overload that takes `Entities`.
        /// </summary>
        public ApiPhacDoBusiness() : base((Entities)null)
        {
        }

        /// <summary>
        /// Returns schedule rows only for antigens with `IS_ACTIVE = 0`, and gives an empty list
        /// when none match.
        /// </summary>
        public List<PhacDoKhangNguyen> GetPhacDoTiemChung()
        {
            StringBuilder sql = new StringBuilder();
            sql.Append($@"SELECT pdtc.PHAC_DO_ID phac_do_id, ");
            sql.Append($@"  pdtc.KHANG_NGUYEN_ID khang_nguyen_id, ");
            sql.Append($@"  kn.TENKHANGNGUYEN ten_khang_nguyen, ");
            sql.Append($@"  pdtc.THU_TU thu_tu, ");
            sql.Append($@"  pdtc.TONG_SO_MUI tong_so_mui, ");
            sql.Append($@"  kn.MO_TA mo_ta, ");
            // Converts ages to unit 3. For example, `TUOI_TIEM` 2 with unit 4 becomes 24, unit 3
            // values pass through unchanged, and any other unit yields 0.
            sql.Append($@"  (CASE WHEN pdtc.DON_VI_TUOI_TIEM = 4 THEN pdtc.TUOI_TIEM * 12 WHEN pdtc.DON_VI_TUOI_TIEM = 3 THEN pdtc.TUOI_TIEM ELSE 0 END ) tuoi_tiem, ");
            // Every row reports unit 3, matching the conversion above.
            sql.Append($@"  3 don_vi_tuoi_tiem ");
            sql.Append($@"FROM PHAC_DO_TIEM_CHUNG_RUT_GON pdtc ");
            sql.Append($@"JOIN KHANGNGUYEN kn ");
            sql.Append($@"ON pdtc.KHANG_NGUYEN_ID = kn.KHANGNGUYEN_ID ");
            sql.Append($@"WHERE kn.IS_ACTIVE      = 0");

            // The column aliases are the names `SqlQuery` matches to `PhacDoKhangNguyen`
            // properties, so renaming an alias breaks the mapping.
            var result = context.Database.SqlQuery<PhacDoKhangNguyen>(sql.ToString()).ToList();

            return result;
        }

        /// <summary>
        /// Unlike `GetPhacDoTiemChung`, this keeps the stored age and unit, and takes `mo_ta` from
        /// the schedule table instead of the antigen table.
        /// </summary>
        public List<PhacDoKhangNguyen> GetMoTaKhangNguyen(decimal khang_nguyen_id)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append($@"SELECT pdtc.PHAC_DO_ID phac_do_id, ");
            sql.Append($@"  pdtc.KHANG_NGUYEN_ID khang_nguyen_id, ");
            sql.Append($@"  kn.TENKHANGNGUYEN ten_khang_nguyen, ");
            sql.Append($@"  pdtc.THU_TU thu_tu, ");
            sql.Append($@"  pdtc.TONG_SO_MUI tong_so_mui, ");
            sql.Append($@"  pdtc.MO_TA mo_ta, ");
            sql.Append($@"  pdtc.TUOI_TIEM tuoi_tiem, ");
            sql.Append($@"  pdtc.DON_VI_TUOI_TIEM don_vi_tuoi_tiem ");
            sql.Append($@"FROM PHAC_DO_TIEM_CHUNG_RUT_GON pdtc ");
            sql.Append($@"JOIN KHANGNGUYEN kn ");
            sql.Append($@"ON pdtc.KHANG_NGUYEN_ID = kn.KHANGNGUYEN_ID ");
            sql.Append($@"WHERE kn.IS_ACTIVE      = 0 ");
            sql.Append($@"AND pdtc.KHANG_NGUYEN_ID = :pKHANG_NGUYEN_ID ");

            List<OracleParameter> parammeterList = new List<OracleParameter>();

            parammeterList.Add(new OracleParameter("pKHANG_NGUYEN_ID", khang_nguyen_id));

            var result = context.Database.SqlQuery<PhacDoKhangNguyen>(sql.ToString(), parammeterList.ToArray()).ToList();

            return result;
        }

        /// <summary>
        /// Has no `IS_ACTIVE` filter. Returns null when no description row exists, and with no
        /// `ORDER BY` an arbitrary row when several exist.
        /// </summary>
        public KHANGNGUYENMOTA GetKhangNguyenMoTa(decimal khang_nguyen_id)
        {
            string sql = $@" SELECT mt.KHANG_NGUYEN_ID,
                                   kh.TENKHANGNGUYEN as ten_khang_nguyen,
                                   mt.MO_TA
                            FROM KHANG_NGUYEN_MO_TA mt
                            JOIN KHANGNGUYEN kh on mt.KHANG_NGUYEN_ID = kh.KHANGNGUYEN_ID
                            WHERE mt.KHANG_NGUYEN_ID = :P_KHANG_NGUYEN_ID ";

            List<OracleParameter> parammeterList = new List<OracleParameter>();

            parammeterList.Add(new OracleParameter("P_KHANG_NGUYEN_ID", khang_nguyen_id));

            var result = context.Database.SqlQuery<KHANGNGUYENMOTA>(sql.ToString(), parammeterList.ToArray()).FirstOrDefault();

            return result;
        }
    }
}
