/*
 * Saves DICH_VU_LOAI_DOI_TUONG rows through a dedicated repository, inserting when the key is 0
 * and updating otherwise.
 */
using DAL.Repository;
using Model.TCMR;
using System;

namespace Business.Business
{
    public class DichVuLoaiDoiTuongBusiness : GenericBussiness<DICH_VU_LOAI_DOI_TUONG>
    {
        /// <summary>
        /// The base receives null, and its repository is then replaced by one built on the given
        /// context, which may itself be null.
        /// </summary>
        public DichVuLoaiDoiTuongBusiness(Entities context = null)
            : base(null)
        {
            this.repository = new DichVuLoaiDoiTuongRepository(context);
        }
        public void Save(DICH_VU_LOAI_DOI_TUONG dvldt)
        {
            try
            {
                if (dvldt.DICH_VU_LOAI_DOI_TUONG_ID == 0)
                {
                    repository.Insert(dvldt);
                }
                else
                {
                    repository.Update(dvldt);
                }
                repository.Save();
            }
            catch (Exception e)
            {
                // Rethrows as a plain Exception carrying only the message, so callers lose the
                // original exception type and stack trace.
                throw new Exception(e.Message);
            }            
        }
    }
}
