/*
 * Reads articles from the kien_thuc table for display. One method returns a page of rows with the
 * total row count, and the other returns a single article by id. Both map the lower-case columns
 * onto KienThucBO properties through SQL aliases and return the creation date as preformatted text
 * rather than a date value.
 */
using Business.CommonBusiness.API;
using Business.DTO;
using DAL;
using Model.TCMR;
using System.Data;
using Dapper;
using DAL.Repository;
using Oracle.ManagedDataAccess.Client;
using Business.CommonBusiness;

namespace Business.Business
{
    public class KienThucBusiness : GenericBussiness<object>
    {
        public KienThucBusiness() : base(null) { }

        /// <summary>
        /// Builds a page by numbering every row with row_number and keeping only the window between
        /// the two bounds. kien_thuc_id breaks ties on equal ngay_tao, so the contents of a page
        /// stay stable between calls.
        /// </summary>
        public PagedList<KienThucBO> TimKiem(int pageNumber, int pageSize)
        {
            string query = @"SELECT *
                            FROM
                              (SELECT kien_thuc_id as KienThucId,
                                  tieu_de as TieuDe,
                                  noi_dung as NoiDung,
                                  to_char(ngay_tao,'dd/mm/yyyy hh24:mi:ss') as NgayTao,
                                  nguoi_tao as NguoiTao,
                                  nguon_bai_viet as NguonBaiViet,
                                  photo_url as PhotoUrl,
                                  trich_doan as TrichDoan,
                                row_number() over (order by ngay_tao DESC, kien_thuc_id DESC) rn
                              FROM kien_thuc
                              ) k
                            WHERE k.rn >= :FromRn
                            AND k.rn   <= :ToRn";
            string query1 = "SELECT count(*) FROM kien_thuc";
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                // For pageNumber 2 and pageSize 10, FromRn is 11 and ToRn is 20. With a positive
                // pageSize, a pageNumber of 0 or less gives ToRn of at most 0 and so an empty
                // page.
                var result = conn.Query<KienThucBO>(query,
                new
                {
                    FromRn = ((pageNumber - 1) * pageSize) + 1,
                    ToRn = pageNumber * pageSize
                });
                conn.Close();
                // The connection is already closed here, but Dapper opens and closes a closed
                // connection around the query itself, so the count still runs. It counts every
                // row, whatever page was requested.
                int total = conn.QueryFirst<int>(query1);
                return new PagedList<KienThucBO>()
                {
                    PageNumber = pageNumber,
                    PageSize = pageSize,
                    TotalItem = total,
                    DataList = result.AsList<KienThucBO>()
                };
            }

        }
        public KienThucBO XemChiTiet(decimal kienThucId)
        {
            string query = @"SELECT kien_thuc_id as KienThucId,
                              tieu_de as TieuDe,
                              noi_dung as NoiDung,
                              to_char(ngay_tao,'dd/mm/yyyy hh24:mi:ss') as NgayTao,
                              nguoi_tao as NguoiTao,
                              nguon_bai_viet as NguonBaiViet,
                              photo_url as PhotoUrl,
                              trich_doan as TrichDoan
                            FROM kien_thuc WHERE kien_thuc_id = :KienThucId";
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                // Returns the default of KienThucBO, null for a class, when no row has this id.
                var result = conn.QueryFirstOrDefault<KienThucBO>(query,
                new
                {
                    KienThucId = kienThucId
                });
                conn.Close();
                return result;
            }
        }

    }
}
