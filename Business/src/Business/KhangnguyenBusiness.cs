/*
 * Reads and saves antigen records (KHANGNGUYEN) and checks which vaccines share an antigen, using
 * the repository set up in the constructor for writes and the base class's `context` and `All` for
 * reads. Every read counts a row as current only when IS_ACTIVE equals 0. The two check methods
 * build raw Oracle SQL that joins vaccines, the vaccine–antigen link table and antigens. They bind
 * every id as a named parameter instead of writing the value into the text.
 */
using Business.CommonHelper;
using DAL.Repository;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Linq;
using Business.CommonBusiness;
using System.Text;
using Oracle.ManagedDataAccess.Client;

namespace Business.Business
{
    public class KhangnguyenBusiness : GenericBussiness<KHANGNGUYEN>
    {
        /// <summary>
        /// The optional context goes only to the new KhangnguyenRepository, which then handles
        /// Insert, Update and Save.
        /// </summary>
        public KhangnguyenBusiness(Entities context = null) : base()
        {
            this.repository = new KhangnguyenRepository(context);
        }

        public List<KHANGNGUYEN> GetListKhangNguyen()
        {
            return context.KHANGNGUYEN.Where(khangnguyen => khangnguyen.IS_ACTIVE == 0).ToList();
        }

        /// <summary>
        /// The timestamp is set before choosing the branch, so inserts and updates both get it. Id
        /// 0 means a new record and anything else an existing one. Any failure reaches the caller
        /// as a plain Exception that keeps only the original message.
        /// </summary>
        public void Save(KHANGNGUYEN KhangNguyen)
        {
            try
            {
                KhangNguyen.TIMESTAMP = CommonConvert.GetTimestampSecond();
                if (KhangNguyen.KHANGNGUYEN_ID == 0)
                {
                    repository.Insert(KhangNguyen);
                }
                else
                {
                    repository.Update(KhangNguyen);
                }
                repository.Save();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Each anonymous item has lowercase `id` and `text` members, taken from the antigen id and
        /// its name.
        /// </summary>
        public object GetAllKhangNguyenSelect2()
        {
            return context.KHANGNGUYEN.Where(kn => kn.IS_ACTIVE == 0).Select(kn => new { id = kn.KHANGNGUYEN_ID, text = kn.TENKHANGNGUYEN }).ToList();
        }

        public List<KHANGNGUYEN> GetList8KhangNguyenCoBan()
        {
            var lstKhangNguyenId_Request = new List<int> { 270, 3, 2, 5, 290, 291, 172, 8 }; // DS ID 8 KHÁNG NGUYÊN CƠ BẢN
            List<KHANGNGUYEN> lstkhangNguyen = new List<KHANGNGUYEN>();
            // The ids are looked up one at a time in this order, so the result keeps that order. A
            // missing or inactive id adds null at its position, so the list always has eight
            // entries.
            foreach (var id in lstKhangNguyenId_Request)
            {
                var khangnguyen = this.All.Where(o => o.KHANGNGUYEN_ID == id && o.IS_ACTIVE == 0).FirstOrDefault();
                lstkhangNguyen.Add(khangnguyen);
            }
            return lstkhangNguyen;
        }

        public List<KHANGNGUYEN> getAllKhangNguyen()
        {
            return this.All.Where(kn => kn.IS_ACTIVE == 0).ToList<KHANGNGUYEN>();
        }

        /// <summary>
        /// Returns a vaccine-name and antigen-name row for each active vaccine in the list that is
        /// linked to the given active antigen. An empty result means no overlap.
        /// </summary>
        public List<ValidateKhamSangLocBO> KiemTraTrungKhangNguyen(List<int> ListVacXinKSL, short KhangNguyenID)
        {
            var sbSql = new StringBuilder();
            sbSql.Append("SELECT vx.TEN_VACXIN TEN_VAC_XIN, ");
            sbSql.Append("  kn.TENKHANGNGUYEN TEN_KHANG_NGUYEN ");
            sbSql.Append("FROM VACXIN_2 vx ");
            sbSql.Append("JOIN VACXIN_KHANG_NGUYEN vxkn ");
            sbSql.Append("ON vx.VACXIN_ID = vxkn.VACXIN_ID ");
            sbSql.Append("JOIN KHANGNGUYEN kn ");
            sbSql.Append("ON kn.KHANGNGUYEN_ID  = vxkn.KHANG_NGUYEN_ID ");
            sbSql.Append("WHERE vx.IS_ACTIVE    = 0 ");
            sbSql.Append("AND vxkn.IS_ACTIVE    = 0 ");
            sbSql.Append("AND kn.IS_ACTIVE      = 0 ");
            sbSql.Append("AND ( ");
            List<OracleParameter> parastmp = new List<OracleParameter>();
            var cnt = 1;
            // The first id opens the OR chain and later ones prefix " OR ". For ids [5, 9] this
            // gives (vx.VACXIN_ID = :pVacXinID0) OR (vx.VACXIN_ID = :pVacXinID1). The list must
            // not be empty, or the parentheses stay empty.
            foreach (var v in ListVacXinKSL)
            {
                // Names come from the current parameter count, so each placeholder is unique and
                // matches the parameter added next.
                var paramName = "pVacXinID" + parastmp.Count;
                parastmp.Add(new OracleParameter(paramName, v));
                if (cnt == 1)
                {
                    sbSql.Append("  (vx.VACXIN_ID = :" + paramName + " )  ");
                    ++cnt;
                }
                else
                {
                    sbSql.Append(" OR (vx.VACXIN_ID = :" + paramName + " ) ");
                }
            }
            sbSql.Append(" ) ");
            sbSql.Append("AND kn.KHANGNGUYEN_ID = :pKhangNguyenID ");
            parastmp.Add(new OracleParameter("pKhangNguyenID", KhangNguyenID));
            var lstValidateKhamSangLocBO = context.Database.SqlQuery<ValidateKhamSangLocBO>(sbSql.ToString(), parastmp.ToArray()).ToList();

            return lstValidateKhamSangLocBO;
        }

        /// <summary>
        /// Works like KiemTraTrungKhangNguyen but matches any of several antigens. Both lists must
        /// be non-empty for the same reason.
        /// </summary>
        public List<ValidateKhamSangLocBO> KiemTraTrungKhangNguyenNew(List<int> ListVacXinKSL, List<KHANGNGUYEN> ListKhangNguyen)
        {
            var sbSql = new StringBuilder();
            sbSql.Append("SELECT vx.TEN_VACXIN TEN_VAC_XIN, ");
            sbSql.Append("  kn.TENKHANGNGUYEN TEN_KHANG_NGUYEN ");
            sbSql.Append("FROM VACXIN_2 vx ");
            sbSql.Append("JOIN VACXIN_KHANG_NGUYEN vxkn ");
            sbSql.Append("ON vx.VACXIN_ID = vxkn.VACXIN_ID ");
            sbSql.Append("JOIN KHANGNGUYEN kn ");
            sbSql.Append("ON kn.KHANGNGUYEN_ID  = vxkn.KHANG_NGUYEN_ID ");
            sbSql.Append("WHERE vx.IS_ACTIVE    = 0 ");
            sbSql.Append("AND vxkn.IS_ACTIVE    = 0 ");
            sbSql.Append("AND kn.IS_ACTIVE      = 0 ");
            sbSql.Append("AND ( ");
            List<OracleParameter> parastmp = new List<OracleParameter>();
            var cnt = 1;
            foreach (var v in ListVacXinKSL)
            {
                var paramName = "pVacXinID" + parastmp.Count;
                parastmp.Add(new OracleParameter(paramName, v));
                if (cnt == 1)
                {
                    sbSql.Append("  (vx.VACXIN_ID = :" + paramName + " )  ");
                    ++cnt;
                }
                else
                {
                    sbSql.Append(" OR (vx.VACXIN_ID = :" + paramName + " ) ");
                }
            }
            sbSql.Append(" ) ");
            sbSql.Append("AND ( ");
            var cnt2 = 1;
            foreach (var v in ListKhangNguyen)
            {
                // Numbering continues from the vaccine parameters. With two vaccine ids, the first
                // antigen becomes pKhangNguyenID2, so no name repeats across the two groups.
                var paramName = "pKhangNguyenID" + parastmp.Count;
                parastmp.Add(new OracleParameter(paramName, v.KHANGNGUYEN_ID));
                if (cnt2 == 1)
                {
                    sbSql.Append("  (kn.KHANGNGUYEN_ID = :" + paramName + " )  ");
                    ++cnt2;
                }
                else
                {
                    sbSql.Append(" OR (kn.KHANGNGUYEN_ID = :" + paramName + " ) ");
                }
            }
            sbSql.Append(" ) ");
            var lstValidateKhamSangLocBO = context.Database.SqlQuery<ValidateKhamSangLocBO>(sbSql.ToString(), parastmp.ToArray()).ToList();

            return lstValidateKhamSangLocBO;
        }
    }
}
