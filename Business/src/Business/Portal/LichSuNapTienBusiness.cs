/*
 * Stores LICH_SU_NAP_TIEN rows through a generic repository and reads a subscriber's recent rows
 * with raw Oracle SQL. Save inserts or updates depending on whether the id is 0.
 * GetLichSuNapTienTrong10PhutGanNhat returns at most five rows with IS_ACTIVE = 0 whose NGAY_NAP
 * falls in the ten minutes ending at the given time, newest first.
 */
using Model.TCMR;
using DAL.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using Dapper;
using System.Data.Entity;
using Oracle.ManagedDataAccess.Client;
using Business;
using Business.CommonBusiness;
using Newtonsoft.Json;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Business.CommonBusiness.API;
using System.Dynamic;
using Business.CommonHelper;
using System.Data.Entity.SqlServer;
using System.Security.Cryptography;
namespace Business.Business.Portal
{
    public class LichSuNapTienBusiness : GenericBussiness<LICH_SU_NAP_TIEN>
    {
        #region Khoi tao
        public LichSuNapTienBusiness(Entities context = null) : base()
        {
            this.repository = new GenericRepository<LICH_SU_NAP_TIEN>(context);
        }
        #endregion

        #region Save
        /// <summary>
        /// An id of 0 inserts a new row, and any other id updates one; repository.Save then writes
        /// the change.
        /// </summary>
        public void Save(LICH_SU_NAP_TIEN lsNapTien)
        {
            try
            {
                if (lsNapTien.LICH_SU_NAP_TIEN_ID == 0)
                {
                    this.repository.Insert(lsNapTien);
                }
                else
                {
                    this.repository.Update(lsNapTien);
                }
                this.repository.Save();
            }
            catch (Exception ex)
            {
                // The failure is rethrown as a plain Exception holding only the original message.
                throw new Exception(ex.Message);
            }
        }
        #endregion

        #region GetLichSuNapTienTrong10PhutGanNhat
        /// <summary>
        /// Lấy lịch sử nạp tiền tối đa 5 bản ghi trong 10 phút gần nhất.
        /// </summary>
        /// <param name="thue_bao_id"></param>
        /// <param name="timeCheck"></param>
        /// <returns></returns>
        public List<LICH_SU_NAP_TIEN> GetLichSuNapTienTrong10PhutGanNhat(decimal thue_bao_id, DateTime timeCheck)
        {
            var sql = new StringBuilder();
            sql.Append("SELECT * ");
            sql.Append("FROM ");
            sql.Append("  (SELECT * ");
            sql.Append("  FROM LICH_SU_NAP_TIEN lsnt ");
            // Only rows with IS_ACTIVE equal to 0 are counted in the window.
            sql.Append("  WHERE lsnt.IS_ACTIVE = 0 ");
            sql.Append("  AND lsnt.THUE_BAO_ID = :pTHUE_BAO_ID ");
            // Oracle date arithmetic works in days and a day has 1440 minutes, so 10/1440 is ten
            // minutes. A timeCheck of 10:30 gives the inclusive window 10:20 to 10:30.
            sql.Append("  AND lsnt.NGAY_NAP   >= (:pTIME_CHECK - 10/1440) ");
            sql.Append("  AND lsnt.NGAY_NAP   <= :pTIME_CHECK ");
            // Ordering inside the subquery comes before the outer rownum limit, so the five rows
            // kept are the latest ones. The outer ORDER BY rownum keeps that newest-first order.
            sql.Append("  ORDER BY lsnt.NGAY_NAP DESC ");
            sql.Append("  ) ");
            sql.Append("WHERE rownum <=5 ");
            sql.Append("ORDER BY rownum ");

            var pTHUE_BAO_ID = new OracleParameter("pTHUE_BAO_ID", thue_bao_id);
            // timeCheck is bound as an Oracle DATE, which keeps time to the second with no
            // fractional part. The same parameter supplies both window bounds.
            var pTIME_CHECK = new OracleParameter("pTIME_CHECK", OracleDbType.Date, timeCheck, ParameterDirection.Input);                   
            


            var lstPara = new List<OracleParameter>();
            lstPara.Add(pTHUE_BAO_ID);
            lstPara.Add(pTIME_CHECK);
            var lstResult = context.Database.SqlQuery<LICH_SU_NAP_TIEN>(sql.ToString(), lstPara.ToArray()).ToList();
            return lstResult;
        }
        #endregion
    }
}
