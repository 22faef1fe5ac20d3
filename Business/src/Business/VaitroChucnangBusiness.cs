/*
 * Saves links between roles and functions (VAITRO_CHUCNANG) through the generic business base with
 * a dedicated repository.
 */
using Model.TCMR;
using System;
using System.Transactions;
using System.Web;
using Business.CommonBusiness;

namespace Business.Business
{
    public class VaitroChucnangBusiness : GenericBussiness<Model.TCMR.VAITRO_CHUCNANG>
    {
        public VaitroChucnangBusiness(Entities context = null) : base(context)
        {
            this.repository = new DAL.Repository.VaitroChucnangRepository(context);
        }
        /// <summary>
        /// TIMESTAMP is refreshed first. An id of 0 means insert, any other id means update, and
        /// repository.Save writes the change. A failure is rethrown with only its message.
        /// </summary>
        public void Save(Model.TCMR.VAITRO_CHUCNANG vaitro_chucnang)
        {
            try
            {
                vaitro_chucnang.TIMESTAMP = CommonHelper.CommonConvert.GetTimestampSecond();
                if (vaitro_chucnang.VAITRO_CHUCNANG_ID == 0)
                {
                    repository.Insert(vaitro_chucnang);
                }
                else
                {
                    repository.Update(vaitro_chucnang);
                }
                repository.Save();

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
    }
}
