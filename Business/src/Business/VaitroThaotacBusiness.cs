/*
 * Saves links between roles and operations (VAITRO_THAOTAC) through the generic business base with
 * a dedicated repository.
 */
using Model.TCMR;
using System;
using System.Transactions;
using System.Web;
using Business.CommonBusiness;

namespace Business.Business
{
    public class VaitroThaotacBusiness : GenericBussiness<Model.TCMR.VAITRO_THAOTAC>
    {
        public VaitroThaotacBusiness(Entities context = null) : base(context)
        {
            this.repository = new DAL.Repository.VaitroThaotacRepository(context);
        }
        /// <summary>
        /// TIMESTAMP is refreshed first. An id of 0 inserts a new row, any other id updates, and
        /// repository.Save writes the change. Errors are rethrown with only their message.
        /// </summary>
        public void Save(Model.TCMR.VAITRO_THAOTAC vaitro_thaotac)
        {
            try
            {
                vaitro_thaotac.TIMESTAMP = CommonHelper.CommonConvert.GetTimestampSecond();
                if (vaitro_thaotac.VAITRO_THAOTAC_ID == 0)
                {
                    repository.Insert(vaitro_thaotac);
                }
                else
                {
                    repository.Update(vaitro_thaotac);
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
