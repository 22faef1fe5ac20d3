/*
 * Reads rows of EHEALTH_CAU_HINH_DONG_BO through the query helpers inherited from
 * GenericBussiness, matching each row by DIA_PHUONG_ID together with a CAP level. CAP 2 pairs with
 * tinhId, CAP 3 with huyenId and CAP 4 with xaId. The constructor points the generic repository at
 * the given context. Each lookup binds its ids as named Dapper parameters, written with a ":"
 * prefix in the SQL text; one lookup only counts matches and the other two return a single row.
 */
using Model.TCMR;
using DAL.Repository;
using System.Collections.Generic;
using Dapper;
using System.Linq;
using System.Linq.Expressions;
namespace Business.Business
{
    public class EhealthCauHinhDongBoBusiness : GenericBussiness<EHEALTH_CAU_HINH_DONG_BO>
    {
        public EhealthCauHinhDongBoBusiness(Entities context = null)
        {
            repository = new GenericRepository<EHEALTH_CAU_HINH_DONG_BO>(context);
        }

        public List<EHEALTH_CAU_HINH_DONG_BO> GetAll()
        {
             var query = @"SELECT * FROM EHEALTH_CAU_HINH_DONG_BO";

            return Query<EHEALTH_CAU_HINH_DONG_BO>(query).ToList();
        }

        /// <summary>
        /// True when at least one of the three id and level pairs has a row. A null id matches
        /// nothing at its level, since comparing with NULL is never true in SQL.
        /// </summary>
        public bool KiemTraCauHinhDongBo(decimal? tinhId, decimal? huyenId, decimal? xaId)
        {
            var query = @"SELECT COUNT (*)
                              FROM EHEALTH_CAU_HINH_DONG_BO
                             WHERE    (DIA_PHUONG_ID = :tinhId AND CAP = 2)
                                   OR (DIA_PHUONG_ID = :huyenId AND CAP = 3)
                                   OR (DIA_PHUONG_ID = :xaId AND CAP = 4)";
            var param = new DynamicParameters();
            param.Add("tinhId", tinhId);
            param.Add("huyenId", huyenId);
            param.Add("xaId", xaId);

            return QueryFirst<int>(query, param) > 0;
        }
        /// <summary>
        /// Chooses the most specific level that has a positive id: xaId first, then huyenId,
        /// otherwise tinhId. For example (79, 0, null) falls through to the CAP 2 query with tinhId
        /// 79.
        /// </summary>
        public EHEALTH_CAU_HINH_DONG_BO GetCauHinhDongBo(decimal? tinhId, decimal? huyenId, decimal? xaId)
        {
            string query;
            if (xaId !=null && xaId > 0)
                query = @"SELECT *
                              FROM EHEALTH_CAU_HINH_DONG_BO
                             WHERE DIA_PHUONG_ID = :xaId AND CAP = 4 ";
            else if (huyenId != null && huyenId > 0)
                 query = @"SELECT *
                              FROM EHEALTH_CAU_HINH_DONG_BO
                             WHERE DIA_PHUONG_ID = :huyenId AND CAP = 3 ";
            else
                query = @"SELECT *
                              FROM EHEALTH_CAU_HINH_DONG_BO
                             WHERE DIA_PHUONG_ID = :tinhId AND CAP = 2 ";

            // All three parameters are added even though each query text names only one of them.
            var param = new DynamicParameters();
            param.Add("tinhId", tinhId);
            param.Add("huyenId", huyenId);
            param.Add("xaId", xaId);

            return QueryFirst<EHEALTH_CAU_HINH_DONG_BO>(query,param);
        }

        /// <summary>
        /// Unlike GetCauHinhDongBo, this OR query can match rows at several levels at once. The row
        /// returned is whichever comes first, since the query has no ORDER BY.
        /// </summary>
        public EHEALTH_CAU_HINH_DONG_BO GetCauHinhDongBoChiTiet(decimal? tinhId, decimal? huyenId, decimal? xaId)
        {
            var query = @"SELECT *
                              FROM EHEALTH_CAU_HINH_DONG_BO
                             WHERE    (DIA_PHUONG_ID = :tinhId AND CAP = 2)
                                   OR (DIA_PHUONG_ID = :huyenId AND CAP = 3)
                                   OR (DIA_PHUONG_ID = :xaId AND CAP = 4)";
            var param = new DynamicParameters();
            param.Add("tinhId", tinhId);
            param.Add("huyenId", huyenId);
            param.Add("xaId", xaId);

            return QueryFirst<EHEALTH_CAU_HINH_DONG_BO>(query, param);
        }

        
    }
}
