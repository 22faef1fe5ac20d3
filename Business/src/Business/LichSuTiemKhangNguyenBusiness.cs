/*
 * Gives access to the antigen rows attached to a vaccination history record. A raw DELETE removes
 * every such row for one LICH_SU_TIEM_ID. A Dapper query joins the rows to KHANGNGUYEN to return
 * each antigen's ID and name together with the STT_VGB and VGBSS_24H values.
 */
using Business.CommonBusiness;
using System.Collections.Generic;
using System.Linq;
using DAL;
using DAL.Repository;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using Dapper;

namespace Business.Business
{
    public class LichSuTiemKhangNguyenBusiness : GenericBussiness<LICH_SU_TIEM_KHANG_NGUYEN>
    {
        public LichSuTiemKhangNguyenBusiness(Entities context = null) : base(context)
        {
            this.repository = new LichSuTiemKhangNguyenRepository(context);
        }

        public void XoaLichSuTiemKhangNguyen(decimal LICH_SU_TIEM_ID)
        {
            string sql = @"DELETE FROM LICH_SU_TIEM_KHANG_NGUYEN WHERE LICH_SU_TIEM_ID= :lichSuTiemId";
            // Every row with the given LICH_SU_TIEM_ID is removed in one statement; an ID with no
            // rows deletes nothing and does not fail.
            this.context.Database.ExecuteSqlCommand(sql.ToString(), new OracleParameter("lichSuTiemId", LICH_SU_TIEM_ID));
        }

        public List<LichSuTiemKhangNguyenBO> GetDsLstKnByLichSuTiemId(decimal lichSuTiemId)
        {
            // KHANGNGUYEN_ID and TENKHANGNGUYEN are aliased to khang_nguyen_id and
            // ten_khang_nguyen so that the columns line up with LichSuTiemKhangNguyenBO.
            string sql = @"
                                SELECT
                                    lstkn.lich_su_tiem_id,
                                    lstkn.stt_vgb,
                                    lstkn.vgbss_24h,
                                    kn.khangnguyen_id as khang_nguyen_id,
                                    kn.tenkhangnguyen as ten_khang_nguyen
                                FROM
                                    lich_su_tiem_khang_nguyen lstkn
                                    JOIN khangnguyen kn ON lstkn.khang_nguyen_id = kn.khangnguyen_id
                                WHERE
                                    lstkn.lich_su_tiem_id = :lichSuTiemId
                                ";
            var parameters = new DynamicParameters();
            parameters.Add("lichSuTiemId", lichSuTiemId);
            // Parameters go through Dapper's DynamicParameters here, unlike the OracleParameter
            // used for the delete.
            return Query<LichSuTiemKhangNguyenBO>(sql, parameters).ToList();
        }
    }
}
