/*
 * Reads and writes SU_KIEN event rows: saving goes through the repository, while listing and
 * counting use raw Oracle SQL run on the shared context. The list and count queries apply the same
 * filters, so a count can be paired with a page of the list. Both take DoiTuongID = -1 to mean
 * "events of every object the subscriber follows" instead of one object. The list derives each
 * event's status from its start and end times against SYSDATE and can page the result with ROWNUM.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Business.CommonBusiness.API;
using Dapper;
using DAL;
using Model;
using Model.TCMR;
using System.Text;
using Oracle.ManagedDataAccess.Client;
using Business.CommonBusiness;
using System.Web.Configuration;
using Newtonsoft.Json;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using log4net;

namespace Business.Business
{
    public class SuKienBusiness : GenericBussiness<SU_KIEN>
    {
        /// <summary>
        /// The base is given null, and the repository is then built on the supplied context, so
        /// repository calls work on that context.
        /// </summary>
        public SuKienBusiness(Entities context = null)
            : base(null)
        {
            repository = new DAL.Repository.SuKienRepository(context);
        }

        public void Save(SU_KIEN sk)
        {
            try
            {
                // An ID of 0 marks a new row to insert; any other ID updates the existing row, and
                // Save then commits either change.
                if (sk.SU_KIEN_ID == 0)
                    repository.Insert(sk);
                else
                    repository.Update(sk);
                repository.Save();
            }
            catch (Exception ex)
            {
                // Callers get a plain Exception with the original message only.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Returns one page of events, or the whole list when PageNumber is -1.
        /// </summary>
        public List<SuKien> GetDsByParams(decimal DoiTuongID, decimal ThueBaoID, Int16 TrangThaiSuKien, int? PageNumber, int PageSize)
        {
            var conlist = new List<OracleParameter>();
            StringBuilder sql = new StringBuilder();
            sql.Append("SELECT sk.TEN_SU_KIEN, sk.DIA_DIEM, TO_CHAR(sk.THOI_GIAN_BAT_DAU, 'DD/MM/YYYY') THOI_GIAN_BAT_DAU, TO_CHAR(sk.THOI_GIAN_KET_THUC, 'DD/MM/YYYY') THOI_GIAN_KET_THUC, sk.DOI_TUONG_ID, sk.TEN_DOI_TUONG, ");
            sql.Append("(  CASE ");
            // Status is worked out per row: a future start gives SAP_DIEN_RA, an end at or before
            // now gives DA_KET_THUC, and anything else gives DANG_DIEN_RA.
            sql.Append("  WHEN sk.THOI_GIAN_BAT_DAU > SYSDATE THEN " + (short)(TrangThaiSKEnums.SAP_DIEN_RA));
            sql.Append("  WHEN sk.THOI_GIAN_KET_THUC <= SYSDATE THEN  " + (short)(TrangThaiSKEnums.DA_KET_THUC));
            sql.Append("  ELSE  " + (short)(TrangThaiSKEnums.DANG_DIEN_RA));
            sql.Append("  END) TRANG_THAI ");
            sql.Append(" FROM SU_KIEN sk ");

            // With -1 the query joins the followed-object tables so it can filter on the
            // subscriber, keeping only active objects still being followed.
            if (DoiTuongID == -1)
            {
                sql.Append(" JOIN DOI_TUONG_2 dt ON dt.DOI_TUONG_2_ID = sk.DOI_TUONG_ID and dt.IS_ACTIVE = " + Constants.ACTIVE);
                sql.Append(" JOIN DOI_TUONG_THEO_DOI dttd ON dttd.DOI_TUONG_ID = sk.DOI_TUONG_ID and dttd.DANG_THEO_DOI = 1 and dttd.IS_ACTIVE = " + Constants.ACTIVE);
            }

            sql.Append(" WHERE sk.IS_ACTIVE = " + Constants.ACTIVE);
            if (DoiTuongID != -1)
            {
                sql.Append(" AND sk.DOI_TUONG_ID = :pDOI_TUONG_ID ");
                conlist.Add(new OracleParameter("pDOI_TUONG_ID", DoiTuongID));

            }
            else
            {
                sql.Append(" AND dttd.THUE_BAO_ID = :pTHUE_BAO_ID ");
                conlist.Add(new OracleParameter("pTHUE_BAO_ID", ThueBaoID));
            }

            // Any status value other than the three listed adds no time filter, so every status is
            // returned.
            switch (TrangThaiSuKien)
            {
                case (short)TrangThaiSKEnums.SAP_DIEN_RA:
                    sql.Append(" AND sk.THOI_GIAN_BAT_DAU > SYSDATE ");
                    break;

                case (short)TrangThaiSKEnums.DA_KET_THUC:
                    sql.Append(" AND sk.THOI_GIAN_KET_THUC < SYSDATE ");
                    break;

                case (short)TrangThaiSKEnums.DANG_DIEN_RA:
                    sql.Append(" AND sk.THOI_GIAN_BAT_DAU <= SYSDATE and sk.THOI_GIAN_KET_THUC >= SYSDATE ");
                    break;

                default:
                    break;
            }

            // The ordering must sit inside the inner query so the ROWNUM added by the paging
            // wrapper numbers rows newest-start first.
            sql.Append("ORDER by sk.THOI_GIAN_BAT_DAU DESC ");

            string becauses = "";
            // ROWNUM is assigned in a middle query and filtered in the outer one. For example,
            // PageNumber 2 and PageSize 10 keep RowNo 11 to 20.
            becauses += "SELECT * FROM (SELECT sk2.*, ROWNUM AS RowNo FROM (";
            becauses += sql;
            becauses += ") sk2) sk3 WHERE RowNo >= " + ((PageNumber - 1) * PageSize + 1);
            becauses += " AND RowNo <= " + (PageSize * PageNumber);
            becauses += " ORDER by RowNo ";

            if (PageNumber == -1)
            {
                return context.Database.SqlQuery<SuKien>(sql.ToString(), conlist.ToArray()).ToList();
            }
            else
            {
                return context.Database.SqlQuery<SuKien>(becauses, conlist.ToArray()).ToList();
            }
        }

        /// <summary>
        /// Builds the same joins, subscriber or object filter, and status filter as GetDsByParams,
        /// but counts the rows instead of selecting them and applies no paging.
        /// </summary>
        public int GetCountDsByParams(decimal DoiTuongID, decimal ThueBaoID, Int16 TrangThaiSuKien)
        {
            var conlist = new List<OracleParameter>();
            StringBuilder sql = new StringBuilder();
            sql.Append("SELECT COUNT(1) ");
            sql.Append(" FROM SU_KIEN sk ");

            if (DoiTuongID == -1)
            {
                sql.Append(" JOIN DOI_TUONG_2 dt ON dt.DOI_TUONG_2_ID = sk.DOI_TUONG_ID and dt.IS_ACTIVE = " + Constants.ACTIVE);
                sql.Append(" JOIN DOI_TUONG_THEO_DOI dttd ON dttd.DOI_TUONG_ID = sk.DOI_TUONG_ID and dttd.DANG_THEO_DOI = 1 and dttd.IS_ACTIVE = " + Constants.ACTIVE);
            }

            sql.Append(" WHERE sk.IS_ACTIVE = " + Constants.ACTIVE);
            if (DoiTuongID != -1)
            {
                sql.Append(" AND sk.DOI_TUONG_ID = :pDOI_TUONG_ID ");
                conlist.Add(new OracleParameter("pDOI_TUONG_ID", DoiTuongID));

            }
            else
            {
                sql.Append(" AND dttd.THUE_BAO_ID = :pTHUE_BAO_ID ");
                conlist.Add(new OracleParameter("pTHUE_BAO_ID", ThueBaoID));
            }

            switch (TrangThaiSuKien)
            {
                case (short)TrangThaiSKEnums.SAP_DIEN_RA:
                    sql.Append(" AND sk.THOI_GIAN_BAT_DAU > SYSDATE ");
                    break;

                case (short)TrangThaiSKEnums.DA_KET_THUC:
                    sql.Append(" AND sk.THOI_GIAN_KET_THUC < SYSDATE ");
                    break;

                case (short)TrangThaiSKEnums.DANG_DIEN_RA:
                    sql.Append(" AND sk.THOI_GIAN_BAT_DAU <= SYSDATE and sk.THOI_GIAN_KET_THUC >= SYSDATE ");
                    break;

                default:
                    break;
            }

            // The single COUNT value is read as an int, with 0 if no row comes back.
            return context.Database.SqlQuery<int>(sql.ToString(), conlist.ToArray()).FirstOrDefault();
        }
    }


}
