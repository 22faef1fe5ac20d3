/*
 * Reads and writes STC_DOI_TUONG_TAM rows. Inserts and updates go through a generic repository,
 * and lookups run raw Oracle SQL on the context's Database. KiemTrungDoiTuong finds rows that
 * match a subscriber, gender, lowercased name and birth date. TimKiemDoiTuong and GetTongDoiTuong
 * build the same filtered WHERE clause from a SearchDoiTuongBO: the first returns one
 * ROWNUM-numbered page, the second the total count, so a pager calls both and their filters must
 * stay identical.
 */
using DAL.Repository;
using Model.TCMR;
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
    public class DoiTuongTamBusiness : GenericBussiness<STC_DOI_TUONG_TAM>
    {
        #region Khoi tao
        /// <summary>
        /// The context argument may be null and is handed unchanged to the repository that Save
        /// uses.
        /// </summary>
        public DoiTuongTamBusiness(Entities context = null) : base()
        {
            this.repository = new GenericRepository<STC_DOI_TUONG_TAM>(context);
        }
        #endregion

        #region GetDoiTuongByID
        /// <summary>
        /// Lấy đối tượng tạm theo Id
        /// </summary>
        /// <param name="DoiTuongID"></param>
        /// <returns></returns>
        public STC_DOI_TUONG_TAM GetDoiTuongByID(decimal DoiTuongID)
        {
            var b = new STC_DOI_TUONG_TAM();
            // Returns null when no row has this id.
            b = this.All.Where(o => o.STC_DOI_TUONG_TAM_ID == DoiTuongID).FirstOrDefault();
            return b;
        }
        #endregion

        #region KiemTrungDoiTuong
        /// <summary>
        /// Kiểm trùng đối tượng trong tạm trú
        /// </summary>
        /// <param name="doiTuongTam"></param>
        /// <returns></returns>
        public List<STC_DOI_TUONG_TAM> KiemTrungDoiTuong(DoiTuongTamBO doiTuongTam, decimal thueBaoID)
        {
            // LOWER on the column is compared with trimmed, lowercased input, so the name match
            // ignores case but is otherwise exact. trunc on both sides compares dates without the
            // time part, and the birth date must be text in dd/MM/yyyy form, for example
            // "05/03/2010" for 5 March 2010.
            var strSQl = @"select * from STC_DOI_TUONG_TAM d
                            where d.thue_bao_id = :thueBaoID
                            and d.gioi_tinh = :gioiTinh
                            and LOWER(d.ho_ten) = :hoTen
                            and trunc(d.ngay_sinh) = trunc(to_date(:ngaySinh,'dd/MM/yyyy'))";

            var lstPara = new List<OracleParameter>();
            lstPara.Add(new OracleParameter("thueBaoID", thueBaoID));
            lstPara.Add(new OracleParameter("gioiTinh", doiTuongTam.gioi_tinh));
            // ho_ten and ngay_sinh must not be null, since Trim is called on them.
            lstPara.Add(new OracleParameter("hoTen", doiTuongTam.ho_ten.Trim().ToLower()));
            lstPara.Add(new OracleParameter("ngaySinh", doiTuongTam.ngay_sinh.Trim()));
            var lstResult = context.Database.SqlQuery<STC_DOI_TUONG_TAM>(strSQl, lstPara.ToArray()).ToList();
            return lstResult;
        }
        #endregion

        #region Save
        /// <summary>
        /// An id of 0 marks a new row to insert, and any other id updates the existing row.
        /// repository.Save then writes the pending change.
        /// </summary>
        public void Save(STC_DOI_TUONG_TAM doiTuongTam)
        {
            try
            {
                if (doiTuongTam.STC_DOI_TUONG_TAM_ID == 0)
                {
                    this.repository.Insert(doiTuongTam);
                }
                else
                {
                    this.repository.Update(doiTuongTam);
                }
                this.repository.Save();
            }
            catch (Exception ex)
            {
                // Any failure from insert, update or save is rethrown as a plain Exception that
                // carries only the original message.
                throw new Exception(ex.Message);
            }
        }
        #endregion

        #region TimKiemDoiTuong
        public List<STC_DOI_TUONG_TAM> TimKiemDoiTuong(SearchDoiTuongBO searchBO)
        {
            var sbCommand = new StringBuilder();
            var lstPara = new List<OracleParameter>();
            // Only rows with trang_thai 0 or 2 are listed. GetTongDoiTuong applies the same rule
            // so that page and total agree.
            sbCommand.Append(@"select * from STC_DOI_TUONG_TAM d
                            where d.trang_thai IN (0,2) ");
            // Each area filter is added only for a positive id, so 0 or a negative id leaves that
            // level unfiltered.
            if (searchBO.XaId > 0)
            {
                sbCommand.Append(" and d.xa_dang_ky = :tam_tru_xa_id ");
                lstPara.Add(new OracleParameter("tam_tru_xa_id", searchBO.XaId));
            }
            if (searchBO.HuyenId > 0)
            {
                sbCommand.Append(" and d.huyen_dang_ky = :tam_tru_huyen_id ");
                lstPara.Add(new OracleParameter("tam_tru_huyen_id", searchBO.HuyenId));
            }
            if (searchBO.TinhId > 0)
            {
                sbCommand.Append(" and d.tinh_dang_ky = :tam_tru_tinh_id ");
                lstPara.Add(new OracleParameter("tam_tru_tinh_id", searchBO.TinhId));
            }
            if (!string.IsNullOrWhiteSpace(searchBO.TenDoiTuong))
            {
                // Substring match on ho_ten_en. The search text is trimmed, lowercased and passed
                // through ConvertToUnSign, so it matches only where ho_ten_en holds text in that
                // same converted form.
                sbCommand.Append(" and INSTR(d.ho_ten_en,:hoTen) > 0");
                lstPara.Add(new OracleParameter("hoTen", CommonHelper.CommonConvert.ConvertToUnSign(searchBO.TenDoiTuong.Trim().ToLower())));
            }
            // Sorting happens inside the inner query, so the outer ROWNUM numbers rows in
            // birth-date order, newest first, before the page is cut.
            sbCommand.Append(" ORDER BY d.ngay_sinh DESC");
            // Page bounds are inclusive row numbers: PageNumber 3 with PageSize 20 gives RowNo 41
            // to 60.
            var sql = "SELECT * FROM (SELECT DT3.*, ROWNUM AS RowNo FROM ("
                        + sbCommand.ToString()
                        + ") DT3) DT4 WHERE RowNo >= " + ((searchBO.PageNumber - 1) * searchBO.PageSize + 1) + " AND RowNo <= " + ((searchBO.PageSize) * (searchBO.PageNumber));
            var lstReturn = context.Database.SqlQuery<STC_DOI_TUONG_TAM>(sql, lstPara.ToArray()).ToList();
            return lstReturn;
        }
        #endregion

        #region GetTongDoiTuong
        /// <summary>
        /// Lấy bản ghi tổng đối tượng tìm được
        /// </summary>
        /// <param name="searchBO"></param>
        /// <returns></returns>
        public int GetTongDoiTuong(SearchDoiTuongBO searchBO)
        {
            var sbCommand = new StringBuilder();
            var lstPara = new List<OracleParameter>();
            // Same filters as TimKiemDoiTuong, with no ordering or paging; any change to one
            // filter list must be made to the other.
            sbCommand.Append(@"select COUNT(1) from STC_DOI_TUONG_TAM d
                            where d.trang_thai IN (0,2) ");
            if (searchBO.XaId > 0)
            {
                sbCommand.Append(" and d.xa_dang_ky = :tam_tru_xa_id ");
                lstPara.Add(new OracleParameter("tam_tru_xa_id", searchBO.XaId));
            }
            if (searchBO.HuyenId > 0)
            {
                sbCommand.Append(" and d.huyen_dang_ky = :tam_tru_huyen_id ");
                lstPara.Add(new OracleParameter("tam_tru_huyen_id", searchBO.HuyenId));
            }
            if (searchBO.TinhId > 0)
            {
                sbCommand.Append(" and d.tinh_dang_ky = :tam_tru_tinh_id ");
                lstPara.Add(new OracleParameter("tam_tru_tinh_id", searchBO.TinhId));
            }
            if (!string.IsNullOrWhiteSpace(searchBO.TenDoiTuong))
            {
                sbCommand.Append(" and INSTR(d.ho_ten_en,:hoTen) > 0");
                lstPara.Add(new OracleParameter("hoTen", CommonHelper.CommonConvert.ConvertToUnSign(searchBO.TenDoiTuong.Trim().ToLower())));
            }
            // COUNT returns exactly one row, and FirstOrDefault reads its value.
            var lstReturn = context.Database.SqlQuery<int>(sbCommand.ToString(), lstPara.ToArray()).FirstOrDefault();
            return lstReturn;
        }
        #endregion
    }
}
