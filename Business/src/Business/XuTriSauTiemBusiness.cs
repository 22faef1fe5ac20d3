/*
 * Stores and reads post-vaccination treatment records (XU_TRI_SAU_TIEM), each linked to a
 * follow-up record (THEO_DOI_SAU_TIEM) through THEO_DOI_SAU_TIEM_ID. Writes go through the
 * repository created in the constructor, while reads mix LINQ joins on the shared context, raw
 * Oracle SQL with bind parameters, and a Dapper query. Every read keeps only rows whose IS_ACTIVE
 * is 0. The delete methods set IS_ACTIVE to 1 and push each row back through Save, so the rows
 * stay in the table.
 */
using System;
using System.Data;
using System.Text;
using Model;
using Model.TCMR;
using System.Data.Common;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Oracle.ManagedDataAccess.Client;
using Dapper;
using Business.CommonBusiness;
using DAL.Repository;

namespace Business.Business
{
    public class XuTriSauTiemBusiness : GenericBussiness<XU_TRI_SAU_TIEM>
    {
        /// <summary>
        /// The same context, which may be null, goes to the base class and to the repository, so
        /// both work through one context.
        /// </summary>
        public XuTriSauTiemBusiness(Model.TCMR.Entities context = null)
            : base(context)
        {
            this.repository = new XuTriSauTiemRepository(context);
        }

        /// <summary>
        /// An entity whose XU_TRI_ID is 0 is inserted; any other value updates the existing row.
        /// Callers get back whatever XU_TRI_ID holds once the repository has saved. On failure they
        /// get a plain Exception carrying only the message, without the original exception type.
        /// </summary>
        public decimal Save(XU_TRI_SAU_TIEM xuTriSauTiem)
        {
            try
            {
                if (xuTriSauTiem.XU_TRI_ID == 0)
                {
                    repository.Insert(xuTriSauTiem);
                }
                else
                {
                    repository.Update(xuTriSauTiem);
                }
                repository.Save();
                return xuTriSauTiem.XU_TRI_ID;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Finds the active treatment rows for one follow-up record, and requires that record to be
        /// active and to match the given plan and subject. Each match is set to IS_ACTIVE 1, so
        /// later reads that filter on 0 skip it. Because Save runs per item, the repository saves
        /// once for every row.
        /// </summary>
        public void DeleteXuTriByKeHoachAndDoiTuong(decimal KeHoachTiemID, decimal DoiTuongID, decimal TheoDoiID)
        {
            int notDeleted = 1;

            List<XU_TRI_SAU_TIEM> listXUTRIToXoa = context
                .THEO_DOI_SAU_TIEM.Join(context.XU_TRI_SAU_TIEM, tdst => tdst.THEO_DOI_SAU_TIEM_ID, xtst => xtst.THEO_DOI_SAU_TIEM_ID, (tdst, xtst) => new { tdst, xtst })
                .Where(q => q.tdst.IS_ACTIVE == 0 && q.xtst.IS_ACTIVE == 0 && q.tdst.KE_HOACH_TIEM_ID == KeHoachTiemID && q.tdst.DOI_TUONG_ID == DoiTuongID && q.xtst.THEO_DOI_SAU_TIEM_ID == TheoDoiID)
                .Select(q => q.xtst).ToList();
            foreach (XU_TRI_SAU_TIEM item in listXUTRIToXoa)
            {
                item.IS_ACTIVE = notDeleted;
                Save(item);
            }
        }

        /// <summary>
        /// Works like the method above but also needs NGAY_PHAN_UNG to equal thoigian exactly, so
        /// only the reaction at that timestamp is marked inactive.
        /// </summary>
        public void DeleteXuTriByKeHoachAndDoiTuongAndTime(decimal KeHoachTiemID, decimal DoiTuongID, decimal TheoDoiID, DateTime thoigian)
        {
            int notDeleted = 1;

            List<XU_TRI_SAU_TIEM> listXUTRIToXoa = context
                .THEO_DOI_SAU_TIEM.Join(context.XU_TRI_SAU_TIEM, tdst => tdst.THEO_DOI_SAU_TIEM_ID, xtst => xtst.THEO_DOI_SAU_TIEM_ID, (tdst, xtst) => new { tdst, xtst })
                .Where(q => q.tdst.IS_ACTIVE == 0 && q.xtst.IS_ACTIVE == 0 && q.tdst.KE_HOACH_TIEM_ID == KeHoachTiemID && q.tdst.DOI_TUONG_ID == DoiTuongID && q.xtst.THEO_DOI_SAU_TIEM_ID == TheoDoiID && q.xtst.NGAY_PHAN_UNG == thoigian)
                .Select(q => q.xtst).ToList();
            foreach (XU_TRI_SAU_TIEM item in listXUTRIToXoa)
            {
                item.IS_ACTIVE = notDeleted;
                Save(item);
            }
        }

        /// <summary>
        /// The result is null when no active pair matches. With no ordering, any one of several
        /// matches may come back.
        /// </summary>
        public XU_TRI_SAU_TIEM GetXuTriByKeHoachAndDoiTuong(decimal KeHoachTiemID, decimal DoiTuongID)
        {
            return context
                .THEO_DOI_SAU_TIEM.Join(context.XU_TRI_SAU_TIEM, tdst => tdst.THEO_DOI_SAU_TIEM_ID, xtst => xtst.THEO_DOI_SAU_TIEM_ID, (tdst, xtst) => new { tdst, xtst })
                .Where(q => q.tdst.IS_ACTIVE == 0 && q.xtst.IS_ACTIVE == 0 && q.tdst.KE_HOACH_TIEM_ID == KeHoachTiemID && q.tdst.DOI_TUONG_ID == DoiTuongID)
                .Select(q => q.xtst).FirstOrDefault();
        }

        /// <summary>
        /// NGAY_PHAN_UNG is compared for exact equality, so a thoigian that differs by even a
        /// second finds nothing.
        /// </summary>
        public XU_TRI_SAU_TIEM GetXuTriByKeHoachAndDoiTuongAndTime(decimal KeHoachTiemID, decimal DoiTuongID, DateTime thoigian)
        {
            return context
                .THEO_DOI_SAU_TIEM.Join(context.XU_TRI_SAU_TIEM, tdst => tdst.THEO_DOI_SAU_TIEM_ID, xtst => xtst.THEO_DOI_SAU_TIEM_ID, (tdst, xtst) => new { tdst, xtst })
                .Where(q => q.tdst.IS_ACTIVE == 0 && q.xtst.IS_ACTIVE == 0 && q.tdst.KE_HOACH_TIEM_ID == KeHoachTiemID && q.tdst.DOI_TUONG_ID == DoiTuongID && q.xtst.NGAY_PHAN_UNG == thoigian)
                .Select(q => q.xtst).FirstOrDefault();
        }

        public ThongTinXuTriBO GetThongTinXuTri(decimal DoiTuongID, decimal KeHoachTiemID)
        {
            // The column aliases match the property names that SqlQuery fills on ThongTinXuTriBO.
            // The :name placeholders are Oracle bind variables.
            string querySql = @"select xt.TINH_TRANG TinhTrangHienTai, xt.NGAY_TU_VONG NgayTuVong, xt.NOI_XU_TRI NoiXuTri, xt.NGUOI_XU_TRI NguoiXuTri, xt.TIEN_SU TienSu, xt.MO_TA_TINH_TRANG MoTaTinhTrang, xt.NGUOI_BAO_CAO NguoiBaoCao  
                            from THEO_DOI_SAU_TIEM tdst
                            join XU_TRI_SAU_TIEM xt on tdst.THEO_DOI_SAU_TIEM_ID = xt.THEO_DOI_SAU_TIEM_ID
                            where tdst.IS_ACTIVE = 0
                            and xt.IS_ACTIVE = 0
                            and tdst.DOI_TUONG_ID = :doiTuongID
                            and tdst.KE_HOACH_TIEM_ID = :keHoachTiemID";

            var listParameter = new List<OracleParameter>();
            listParameter.Add(new OracleParameter("doiTuongID", DoiTuongID));
            listParameter.Add(new OracleParameter("keHoachTiemID", KeHoachTiemID));

            // If several active treatment rows match, only the first one returned is used.
            return context.Database.SqlQuery<ThongTinXuTriBO>(querySql, listParameter.ToArray()).FirstOrDefault();
        }

        /// <summary>
        /// Matches one subject against any of several plan ids. The list must hold at least one id,
        /// because only the last pass of the loop closes the parenthesis opened below.
        /// </summary>
        public ThongTinXuTriBO GetThongTinXuTriDV(decimal DoiTuongID, List<decimal> ListKeHoachTiemID)
        {
            var builder = new StringBuilder();
            builder.Append(@"select xt.TINH_TRANG TinhTrangHienTai, xt.NGAY_TU_VONG NgayTuVong, xt.NOI_XU_TRI NoiXuTri, xt.NGUOI_XU_TRI NguoiXuTri, xt.TIEN_SU TienSu, xt.MO_TA_TINH_TRANG MoTaTinhTrang, xt.NGUOI_BAO_CAO NguoiBaoCao ");
            builder.Append(@" from THEO_DOI_SAU_TIEM tdst ");
            builder.Append(@" join XU_TRI_SAU_TIEM xt on tdst.THEO_DOI_SAU_TIEM_ID = xt.THEO_DOI_SAU_TIEM_ID ");
            builder.Append(@" where tdst.IS_ACTIVE = 0 ");
            builder.Append(@" and xt.IS_ACTIVE = 0 ");
            builder.Append(@" and tdst.DOI_TUONG_ID = :doiTuongID ");
            builder.Append(@" and ( ");

            var listParameter = new List<OracleParameter>();
            listParameter.Add(new OracleParameter("doiTuongID", DoiTuongID));

            for (int i = 0; i < ListKeHoachTiemID.Count; i++)
            {
                if (i < ListKeHoachTiemID.Count - 1)
                {
                    // For ids [7, 9], pass 0 writes "(tdst.KE_HOACH_TIEM_ID = :keHoachTiemID0 ) OR
                    // " and pass 1 writes "(… = :keHoachTiemID1 ))". Each pass also adds a
                    // parameter with the same indexed name, so placeholders and parameters stay
                    // paired.
                    builder.Append(@"  (tdst.KE_HOACH_TIEM_ID = :keHoachTiemID" + i + " ) OR ");
                }
                else
                {
                    builder.Append(@"  (tdst.KE_HOACH_TIEM_ID = :keHoachTiemID" + i + " ))");
                }
                listParameter.Add(new OracleParameter("keHoachTiemID" + i, ListKeHoachTiemID[i]));
            }

            return context.Database.SqlQuery<ThongTinXuTriBO>(builder.ToString(), listParameter.ToArray()).FirstOrDefault();
        }

        /// <summary>
        /// A null id becomes a parameter with a null value. In SQL, THEO_DOI_SAU_TIEM_ID = NULL is
        /// never true, so the method returns null.
        /// </summary>
        public async Task<XU_TRI_SAU_TIEM> GetThongTinXuTriByTheoDoiSauTiemId(decimal? theoDoiSauTiemId)
        {
            const string sql = @"SELECT * FROM XU_TRI_SAU_TIEM WHERE IS_ACTIVE = 0 AND THEO_DOI_SAU_TIEM_ID = :theoDoiSauTiemId";

            var listParameter = new List<OracleParameter>();
            listParameter.Add(new OracleParameter("theoDoiSauTiemId", theoDoiSauTiemId));

            return await context.Database.SqlQuery<XU_TRI_SAU_TIEM>(sql, listParameter.ToArray()).FirstOrDefaultAsync();

        }

        public async Task<XU_TRI_SAU_TIEM> Covid_GetThongTinXuTriByTheoDoiSauTiemId(decimal? theoDoiSauTiemId, string thoigian)
        {
            // TO_CHAR turns the stored date into text, so thoigian must use exactly the
            // 'DD/MM/YYYY HH24:MI:SS' layout, for example "05/03/2021 14:07:00". A different
            // layout or a missing seconds part matches no row.
            const string sql = @"SELECT * FROM XU_TRI_SAU_TIEM WHERE IS_ACTIVE = 0 AND THEO_DOI_SAU_TIEM_ID = :theoDoiSauTiemId AND TO_CHAR(ngay_phan_ung, 'DD/MM/YYYY HH24:MI:SS') = :thoigian";

            var listParameter = new List<OracleParameter>();
            listParameter.Add(new OracleParameter("theoDoiSauTiemId", theoDoiSauTiemId));
            listParameter.Add(new OracleParameter("thoigian", thoigian));
            return await context.Database.SqlQuery<XU_TRI_SAU_TIEM>(sql, listParameter.ToArray()).FirstOrDefaultAsync();

        }

        public XU_TRI_SAU_TIEM GetXuTriSauTiemByLichSuTiemId(decimal lichSuTiemId)
        {
            // The WHERE condition on xtst.is_active drops history rows that have no treatment row,
            // so the LEFT JOIN returns only matched treatments. If none match, the method returns
            // null.
            const string sql =
@"
                                SELECT
                                    xtst.*
                                FROM
                                    lich_su_tiem_2 lst
                                    LEFT JOIN xu_tri_sau_tiem xtst ON xtst.theo_doi_sau_tiem_id = lst.theo_doi_sau_tiem_id
                                WHERE
                                    lst.lich_su_tiem_id = :lichSuTiemId
                                    AND lst.is_active = 0
                                    AND xtst.is_active = 0
                                ";
            // This query goes through Dapper, so it uses DynamicParameters and the inherited Query
            // helper instead of OracleParameter arrays.
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("lichSuTiemId", lichSuTiemId);
            return Query<XU_TRI_SAU_TIEM>(sql, parameters).FirstOrDefault();
        }
    }
}
