using System;
using DAL.Repository;
using Model.TCMR;
using Newtonsoft.Json;
using Model;

namespace Business.Business
{
    /// <summary>
    /// Business layer for saving vaccination records.
    /// </summary>
    public class ApiViTiemChungBusiness : GenericBussiness<VI_TIEM_CHUNG>
    {
        /// <param name="context"></param>
        public ApiViTiemChungBusiness(Entities context = null) : base(null)
        {
            repository = new ViTiemChungRepository(context);
        }

        /// <summary>
        /// Phương thức lưu dữ liệu
        /// </summary>
        /// <param name="ViTiemChung">Dữ liệu đối tượng</param>
        /// <returns>ID của đối tượng (có bổ sung ID nếu là thêm mới)</returns>
        public decimal Save(VI_TIEM_CHUNG ViTiemChung)
        {
            // An ID of 0 inserts; any other ID updates. After the save, the generated ID is
            // returned.
            try
            {
                if (ViTiemChung.VI_TIEM_CHUNG_ID == 0)
                {
                    this.repository.Insert(ViTiemChung);
                }
                else
                {
                    this.repository.Update(ViTiemChung);
                }
                this.repository.Save();
                return ViTiemChung.VI_TIEM_CHUNG_ID;
            }
            catch (Exception ex)
            {
                // Only the message survives; the type and stack trace are lost.
                throw new Exception(ex.Message);
            }
        }
    }
}
