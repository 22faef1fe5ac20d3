/*
 * Inserts one DIA_DIEM_TIEM row per THON_AP_ID for a given KE_HOACH_TIEM_ID through parameterized
 * SQL, summing the affected-row counts.
 */
using Oracle.ManagedDataAccess.Client;

namespace Business.Business
{
    public class DiaDiemTiemBusiness : GenericBussiness<Model.TCMR.DIA_DIEM_TIEM>
    {
        public DiaDiemTiemBusiness(Model.TCMR.Entities context = null) : base(context)
        {
            repository = new DAL.Repository.GenericRepository<Model.TCMR.DIA_DIEM_TIEM>();
        }

        public int InsertMany(int[] thonApIds, decimal keHoachTiemId)
        {
            // Oracle bind names (:thonApId, :keHoachTiemId) match the anonymous object's property
            // names, and new rows start with IS_ACTIVE 0.
            var sql = "INSERT INTO DIA_DIEM_TIEM(KE_HOACH_TIEM_ID, THON_AP_ID, IS_ACTIVE) VALUES(:keHoachTiemId, :thonApId, 0)";

            var ketQua = 0;

            foreach (var thonApId in thonApIds)
            {
                ketQua += Execute(sql, new { thonApId = thonApId, keHoachTiemId = keHoachTiemId }, null, null, System.Data.CommandType.Text);
            }

            // An empty array yields 0.
            return ketQua;
        }
    }
}
