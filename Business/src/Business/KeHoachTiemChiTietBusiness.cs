using Model.TCMR;
using System.Linq;

namespace Business.Business
{
    /// <summary>
    /// Days of a vaccination plan (KE_HOACH_TIEM_CHI_TIET). Written from its callers, which read a
    /// day by id and save new days.
    /// </summary>
    public class KeHoachTiemChiTietBusiness : GenericBussiness<KE_HOACH_TIEM_CHI_TIET>
    {
        public KeHoachTiemChiTietBusiness(Entities context = null) : base(context)
        {
        }

        public KE_HOACH_TIEM_CHI_TIET GetById(decimal keHoachTiemChiTietId)
        {
            return this.All.Where(o => o.KE_HOACH_TIEM_CHI_TIET_ID == keHoachTiemChiTietId).FirstOrDefault();
        }

        /// <summary>
        /// An id of 0 inserts a new day, any other id updates it; returns the id after saving.
        /// </summary>
        public decimal Save(KE_HOACH_TIEM_CHI_TIET keHoachTiemChiTiet)
        {
            if (keHoachTiemChiTiet.KE_HOACH_TIEM_CHI_TIET_ID == 0)
            {
                repository.Insert(keHoachTiemChiTiet);
            }
            else
            {
                repository.Update(keHoachTiemChiTiet);
            }
            repository.Save();
            return keHoachTiemChiTiet.KE_HOACH_TIEM_CHI_TIET_ID;
        }
    }
}
