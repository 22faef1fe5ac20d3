/*
 * Lists rows of phac_do_tiem_chung_rut_gon joined to their khangnguyen record for its name and
 * MO_TA, either paged with a name filter or all at once. Each row also gets TUOI_TIEM_QUY_DOI,
 * which rescales tuoi_tiem by its unit code. This lets entries stated in different units be sorted
 * on one scale. Only rows whose khangnguyen record has is_active 0 are returned; the schedule
 * table itself is not filtered on is_active.
 */
using Business.CommonBusiness.DanhMuc;
using Business.DTO;
using DAL.Repository;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Business.Business.DanhMuc
{
    public class PhacDoTiemChungRutGonBusiness : GenericBussiness<PHAC_DO_TIEM_CHUNG_RUT_GON>
    {
        public PhacDoTiemChungRutGonBusiness(Entities context = null) : base(context)
        {
            repository = new GenericRepository<PHAC_DO_TIEM_CHUNG_RUT_GON>(context);
        }


        /// <summary>
        /// Pages are 1-based with inclusive bounds: page 2 with size 10 gives ROW_NO 11 to 20.
        /// keyword must not be null, since ToLower is called on it. It is lower-cased, wrapped in
        /// %, and matched against the khangnguyen name only.
        /// </summary>
        public PagedList<PhacDoTiemChungRutGonBO> TimKiem(string keyword, int pageNumber, int pageSize)
        {
            //lay chi so bat dau va chi so ket thuc
            int startIndex = (pageNumber - 1) * pageSize + 1;
            int endIndex = pageNumber * pageSize;

            // Wraps the same numbered subquery as the page query and counts all its rows without
            // the ROW_NO window, so TotalItem equals the filtered total. It uses only :keyword,
            // which is why just the first parameter is passed to it below.
            string sqlCount = @" SELECT COUNT(1)
                                FROM
                                  (SELECT t.*,
                                    row_number() over (order by t.tuoi_tiem_quy_doi, t.thu_tu, t.ten_khang_nguyen ASC) AS ROW_NO
                                  FROM
                                    (SELECT p.phac_do_id,
                                      p.khang_nguyen_id,
                                      p.thu_tu,
                                      p.don_vi_tuoi_tiem,
                                      p.tong_so_mui,
                                      p.tuoi_tiem,
                                      k.tenkhangnguyen AS TEN_KHANG_NGUYEN,
                                      k.MO_TA,
                                      (
                                      CASE
                                        WHEN p.don_vi_tuoi_tiem = 1
                                        THEN p.tuoi_tiem
                                        WHEN p.don_vi_tuoi_tiem = 2
                                        THEN p.tuoi_tiem * 7
                                        WHEN p.don_vi_tuoi_tiem = 3
                                        THEN p.tuoi_tiem * 30
                                        WHEN p.don_vi_tuoi_tiem = 4
                                        THEN p.tuoi_tiem * 365
                                        ELSE p.tuoi_tiem
                                      END) AS TUOI_TIEM_QUY_DOI
                                    FROM phac_do_tiem_chung_rut_gon p
                                    JOIN khangnguyen k
                                    ON p.khang_nguyen_id = k.khangnguyen_id
                                    WHERE k.is_active    = 0 AND lower(k.TENKHANGNGUYEN) like :keyword
                                    ) t
                                  )";

            // The CASE scales tuoi_tiem by unit code: code 1 as is, 2 times 7, 3 times 30, 4 times
            // 365, and any other code as is. For example, tuoi_tiem 2 with unit 3 gives 60 and
            // tuoi_tiem 1 with unit 4 gives 365, so the second sorts later. Rows are numbered by
            // this value, then thu_tu, then name, and the outer filter keeps the page window.
            string sql = @" SELECT *
                                FROM
                                  (SELECT t.*,
                                    row_number() over (order by t.tuoi_tiem_quy_doi, t.thu_tu, t.ten_khang_nguyen ASC) AS ROW_NO
                                  FROM
                                    (SELECT p.phac_do_id,
                                      p.khang_nguyen_id,
                                      p.thu_tu,
                                      p.don_vi_tuoi_tiem,
                                      p.tong_so_mui,
                                      p.tuoi_tiem,
                                      k.tenkhangnguyen AS TEN_KHANG_NGUYEN,
                                      k.MO_TA,
                                      (
                                      CASE
                                        WHEN p.don_vi_tuoi_tiem = 1
                                        THEN p.tuoi_tiem
                                        WHEN p.don_vi_tuoi_tiem = 2
                                        THEN p.tuoi_tiem * 7
                                        WHEN p.don_vi_tuoi_tiem = 3
                                        THEN p.tuoi_tiem * 30
                                        WHEN p.don_vi_tuoi_tiem = 4
                                        THEN p.tuoi_tiem * 365
                                        ELSE p.tuoi_tiem
                                      END) AS TUOI_TIEM_QUY_DOI
                                    FROM phac_do_tiem_chung_rut_gon p
                                    JOIN khangnguyen k
                                    ON p.khang_nguyen_id = k.khangnguyen_id
                                    WHERE k.is_active    = 0 AND lower(k.TENKHANGNGUYEN) like :keyword
                                    ) t
                                  )
                                WHERE ROW_NO >= :startIndex
                                AND ROW_NO   <= :endIndex";

            // keyword must remain the first parameter, because the count query takes it alone
            // through Take(1).
            List<OracleParameter> parameters = new List<OracleParameter>();
            parameters.Add(new OracleParameter("keyword",string.Format("%{0}%",keyword.ToLower())));
            parameters.Add(new OracleParameter("startIndex", startIndex));
            parameters.Add(new OracleParameter("endIndex", endIndex));

            List<PhacDoTiemChungRutGonBO> result = context.Database.SqlQuery<PhacDoTiemChungRutGonBO>(sql, parameters.ToArray()).ToList();
            int total = context.Database.SqlQuery<int>(sqlCount, parameters.Take(1).ToArray()).FirstOrDefault();
            return new PagedList<PhacDoTiemChungRutGonBO>()
            {
                DataList = result,
                PageNumber = pageNumber,
                PageSize = pageSize,
                TotalItem = total
            };
        }


        /// <summary>
        /// Returns every row whose khangnguyen record is active, with no paging and no keyword
        /// filter. Unlike TimKiem, it orders by khangnguyen name rather than by TUOI_TIEM_QUY_DOI,
        /// although it still computes that value for each row.
        /// </summary>
        public List<PhacDoTiemChungRutGonBO> GetAll()
        {
            string sql = string.Empty;
            sql = @"SELECT p.phac_do_id,
                            p.khang_nguyen_id,
                            p.thu_tu,
                            p.don_vi_tuoi_tiem,
                            p.tong_so_mui,
                            p.tuoi_tiem,
                            k.tenkhangnguyen AS TEN_KHANG_NGUYEN,
                            k.MO_TA,
                            (
                            CASE
                            WHEN p.don_vi_tuoi_tiem = 1
                            THEN p.tuoi_tiem
                            WHEN p.don_vi_tuoi_tiem = 2
                            THEN p.tuoi_tiem * 7
                            WHEN p.don_vi_tuoi_tiem = 3
                            THEN p.tuoi_tiem * 30
                            WHEN p.don_vi_tuoi_tiem = 4
                            THEN p.tuoi_tiem * 365
                            ELSE p.tuoi_tiem
                            END) AS TUOI_TIEM_QUY_DOI
                        FROM phac_do_tiem_chung_rut_gon p
                        JOIN khangnguyen k
                        ON p.khang_nguyen_id = k.khangnguyen_id
                        WHERE k.is_active    = 0 
                        order by k.tenkhangnguyen
                ";

            return context.Database.SqlQuery<PhacDoTiemChungRutGonBO>(sql).ToList();
        }
    }
}
