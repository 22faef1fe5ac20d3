/*
 * Saves message-type entities through a repository: an ID of 0 is inserted, any other ID is
 * updated, and both paths then call repository.Save. The class has no access modifier, so it is
 * internal to its assembly.
 */
using DAL;
using DAL.Repository;
using Model.TCMR;
using System;

namespace Business.Business
{
    class LoaiTinNhanBusiness : GenericBussiness<LOAI_TIN_NHAN>
    {
        public LoaiTinNhanBusiness(Entities context = null) : base(context)
        {
            this.repository = new LoaiTinNhanRepository(context);
        }
        public void Save(LOAI_TIN_NHAN ltn)
        {
            try
            {
                if (ltn.LOAI_TIN_NHAN_ID == 0)
                {
                    this.repository.Insert(ltn);
                }
                else
                {
                    this.repository.Update(ltn);
                }
                this.repository.Save();
            }
            catch (Exception ex)
            {
                // Failures come back as a base Exception that holds only the original message.
                throw new Exception(ex.Message);
            }
        }
    }
}
