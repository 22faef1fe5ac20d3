/*
 * Looks up ethnic-group records and a country list, mixing LINQ queries over the entity context
 * with raw SQL run through Dapper's Query and DynamicParameters. The constructor hands its
 * optional context to a DanTocRepository. Most lookups filter on an active flag and return a list
 * or a single record.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DAL.Repository;
using Model.TCMR;
using Dapper;

namespace Business.Business
{
    public class DanTocBusiness : GenericBussiness<DAN_TOC> 
    {
        /// <summary>
        /// contructor
        /// </summary>
        /// <param name="context"></param>
        public DanTocBusiness(Entities context = null) : base()
        {
            repository = new DanTocRepository(context);
        }
        /// <summary>
        /// Lấy danh sách dân tộc
        /// </summary>
        /// <returns></returns>
        public List<DAN_TOC> GetDsDanToc()
        {
            return context.DAN_TOC.Where(d => d.IS_ACTIVE == Constants.IS_ACTIVE).OrderBy(d => d.TEN_DAN_TOC).ToList();
        }
        /// <summary>
        /// lấy 1 bản ghi dan tộc theo id
        /// </summary>
        /// <param name="danTocId"></param>
        /// <returns></returns>
        public DAN_TOC GetDanTocById(short? danTocId)
        {
            // Returns null when the id is null, unknown, or belongs to an inactive record.
            return context.DAN_TOC.FirstOrDefault(d => d.IS_ACTIVE == Constants.IS_ACTIVE && d.DAN_TOC_ID == danTocId);
        }

        public List<QUOC_GIA> GetAllQuocGia()
        {
            var sql = new StringBuilder();
            // Filters with the literal 0 and needs both a name and a code; with no ORDER BY, row
            // order is left to the database.
            sql.AppendLine(@" SELECT  *
                                    FROM QUOC_GIA 
                                    WHERE IS_ACTIVE = 0 and TEN_QUOC_GIA is not null and MA_QUOC_GIA is not null ");
            return Query<QUOC_GIA>(sql.ToString()).ToList();
        }

        public DAN_TOC getDanTocByMaGSO(string maGSO)
        {
            // The value goes in as a bind parameter; there is no active filter, and the result is
            // null when nothing matches.
            string sql = @"SELECT * from dan_toc where gso_id = :maGSO";
            var para = new DynamicParameters();
            para.Add("maGSO", maGSO);
            var lst = Query<DAN_TOC>(sql, para).FirstOrDefault();
            return lst;
        }

        public List<DAN_TOC> GetAllDanToc()
        {
            return All.Where(o => o.IS_ACTIVE.Value == Constants.IS_ACTIVE).ToList();
        }

        public DAN_TOC getDanTocByTen(string tenDanToc)
        {
            // Unlike the GSO lookup, this also requires is_active = 0.
            string sql = @"SELECT * from dan_toc where ten_dan_toc = :tenDanToc and is_active = 0";
            var para = new DynamicParameters();
            para.Add("tenDanToc", tenDanToc);
            var lst = Query<DAN_TOC>(sql, para).FirstOrDefault();
            return lst;
        }
    }
}
