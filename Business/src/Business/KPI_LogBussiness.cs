/*
 * Inserts one row into the KPI_LOG table per call, copying the fields of a KPI_LOG_BO onto named
 * bind parameters and letting the database stamp the creation date. The connection comes from the
 * base class. It is opened, used for a single Dapper Execute and disposed within the one method,
 * so no state is shared between calls.
 */
using Business.CommonBusiness;
using Business.CommonBusiness.API;
using Business.DTO;
using Dapper;
using DAL;
using DAL.Repository;
using log4net;
using Model.TCMR;
using System;
using System.Data;

namespace Business.Business
{
    public class KPI_LogBussiness : GenericBussiness<object>
    {
        public KPI_LogBussiness() : base(null) { }

        /// <summary>
        /// Any exception from opening the connection or executing the insert reaches the caller,
        /// and nothing is retried.
        /// </summary>
        public void CapNhatBangKPI_LOG(KPI_LOG_BO KPI_LOG_BO)
        {
            try
            {
                using (IDbConnection conn = GetDbConnection())
                {
                    conn.Open();
                    // CREATEDDATE takes SYSDATE, so it is the database server's clock at insert
                    // time, independent of the STARTTIME and ENDTIME the caller supplies.
                    string sql = @" 
                                 INSERT INTO KPI_LOG 
                                    (APPLICATIONCODE, SERVICECODE, SESSIONID, IP_PORT_PARENTNODE, IP_PORT_CURRENTNODE, REQUESTCONTENT, RESPONSECONTENT,
                                     STARTTIME, ENDTIME, DURATION, ERRORCODE, ERRORDESCRIPTION, TRANSACTIONSTATUS, ACTIONNAME, USERNAME, ACCOUNT, CREATEDDATE
                                    )
                                    VALUES
                                    (
                                     :P_APPLICATIONCODE, :P_SERVICECODE, :P_SESSIONID, :P_IP_PORT_PARENTNODE, :P_IP_PORT_CURRENTNODE, :P_REQUESTCONTENT, :P_RESPONSECONTENT,
                                     :P_STARTTIME, :P_ENDTIME, :P_DURATION, :P_ERRORCODE, :P_ERRORDESCRIPTION, :P_TRANSACTIONSTATUS, :P_ACTIONNAME, :P_USERNAME, :P_ACCOUNT, SYSDATE
                                    )
                                ";
                    // Names are added without the colon, and Dapper matches each one to the :P_
                    // placeholder of the same name. Renaming a placeholder means changing the
                    // matching Add as well.
                    var param = new DynamicParameters();

                    param.Add("P_APPLICATIONCODE", KPI_LOG_BO.APPLICATIONCODE);
                    param.Add("P_SERVICECODE", KPI_LOG_BO.SERVICECODE);
                    param.Add("P_SESSIONID", KPI_LOG_BO.SESSIONID);
                    param.Add("P_IP_PORT_PARENTNODE", KPI_LOG_BO.IP_PORT_PARENTNODE);
                    param.Add("P_IP_PORT_CURRENTNODE", KPI_LOG_BO.IP_PORT_CURRENTNODE);
                    param.Add("P_REQUESTCONTENT", KPI_LOG_BO.REQUESTCONTENT);
                    param.Add("P_RESPONSECONTENT", KPI_LOG_BO.RESPONSECONTENT);

                    param.Add("P_STARTTIME", KPI_LOG_BO.STARTTIME);
                    param.Add("P_ENDTIME", KPI_LOG_BO.ENDTIME);
                    param.Add("P_DURATION", KPI_LOG_BO.DURATION);
                    param.Add("P_ERRORCODE", KPI_LOG_BO.ERRORCODE);
                    param.Add("P_ERRORDESCRIPTION", KPI_LOG_BO.ERRORDESCRIPTION);
                    param.Add("P_TRANSACTIONSTATUS", KPI_LOG_BO.TRANSACTIONSTATUS);
                    param.Add("P_ACTIONNAME", KPI_LOG_BO.ACTIONNAME);
                    param.Add("P_USERNAME", KPI_LOG_BO.USERNAME);
                    param.Add("P_ACCOUNT", KPI_LOG_BO.ACCOUNT);

                    // Execute runs the insert once, with no explicit transaction and with the
                    // affected row count ignored.
                    conn.Execute(sql, param);
                    conn.Close();

                }
            }
            catch (Exception ex) { throw ex; }
        }
    }
}
