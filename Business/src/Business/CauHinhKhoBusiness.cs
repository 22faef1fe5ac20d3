/*
 * Reads the configuration row for one warehouse, using a repository built from the optional
 * context as the base class's data access.
 */
using Model.TCMR;
using DAL.Repository;

namespace Business.Business
{
    public class CauHinhKhoBusiness : GenericBussiness<CAU_HINH_KHO>
    {
        public CauHinhKhoBusiness(Entities context = null) : base()
        {
            this.repository = new CauHinhKhoRepository(context);
        }

        public CAU_HINH_KHO GetCauHinhKho(decimal khoId) {
            // Only rows whose IS_ACTIVE is 0 match. That literal is written into the text, while
            // the warehouse ID is bound as :khoId.
            string query = string.Format(
                    @"SELECT * FROM CAU_HINH_KHO WHERE KHO_ID = :khoId AND IS_ACTIVE = {0}",
                    0);
            var dyParam = new Dapper.DynamicParameters();
            dyParam.Add("khoId", khoId);
            return this.QueryFirst<CAU_HINH_KHO>(query, dyParam);
        }
    }
}
