/*
 * Counts vaccination-history documents in an Elasticsearch index by their SO_MUI_UV value and
 * returns one SO_MUI_BO row per bucket with its document count. Buckets whose number exceeds the
 * given threshold are labelled "TREN_" plus the threshold. BuildQueryTiemChungUV combines an
 * injection-date window, a minimum birth date, a HINH_THUC_TIEM_CHUNG term and BuildTermQuery's
 * filter with AND.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Nest;
using Newtonsoft.Json;
using Business.CommonBusiness.Elasticsearch;
using Model.TCMR;
using System.Globalization;

namespace Business.Business
{
    public partial class LichSuTiem2Business : GenericBussiness<LICH_SU_TIEM_2>
    {
        #region Bảng tổng hợp mũi thêm UV

        public List<SO_MUI_BO> getTopPeopleDeclareByAge(int sotoida, CommonBusiness.BaoCaoSearchBO searchBO, int diaPhuongId)
        {
            var defaultIndex = ElasticsearchBaseCodeClassBusiness.GetCodeClassDefaultIndex();
            // Only limits the hits returned; the aggregation counts every matching document.
            int PageSize = 500;

            var results = extension.Search<DoiTuongLichSuTiemBo>(query => query
                .Index(defaultIndex)
                .Type("_doc")
                .Size(PageSize)
                .Query(q => BuildQuerySoMuiUVMau04(q, searchBO, diaPhuongId, 1, false))
                .Aggregations(agg => agg
                    .Terms("SO_MUI_UV", t => t.Field(f => f.SO_MUI_UV))));
            var aggregate = results.Aggregations["SO_MUI_UV"] as BucketAggregate;
            var soMui = aggregate?.Items.OfType<KeyedBucket<object>>();
            // Null when the aggregation is absent or not a BucketAggregate; an empty list is
            // returned instead of throwing.
            if (soMui == null)
            {
                Console.WriteLine("Error trong thống kê mũi Tiêm cho ĐTTU");
                return new List<SO_MUI_BO>();
            }
            return soMui.Select(delegate (KeyedBucket<object> buc)
            {
                var totalSoMui = Convert.ToInt32(buc.Key);
                // With sotoida 3, a key of 5 becomes "TREN_3". Buckets are not merged, so several
                // rows may share that label.
                if (totalSoMui > sotoida)
                {
                    return new SO_MUI_BO { SO_MUI_UV = "TREN_" + sotoida, SO_CHON = buc.DocCount.GetValueOrDefault(0) };
                }
                return new SO_MUI_BO { SO_MUI_UV = totalSoMui.ToString(), SO_CHON = buc.DocCount.GetValueOrDefault(0) };
            }).ToList();
        }

        public QueryContainer BuildQueryTiemChungUV(QueryContainerDescriptor<DoiTuongLichSuTiemBo> q, CommonBusiness.BaoCaoSearchBO searchBO, decimal diaPhuongId)
        {
            // Dates must be exactly yyyyMMdd, such as "20210115"; any other format throws.
            DateTime tuNgay = DateTime.ParseExact(searchBO.TU_NGAY, "yyyyMMdd", CultureInfo.InvariantCulture);
            DateTime toiNgay = DateTime.ParseExact(searchBO.DEN_NGAY, "yyyyMMdd", CultureInfo.InvariantCulture);
            DateTime tuNgaySinhLayDuLieu = DateTime.ParseExact(searchBO.TU_NGAY_SINH, "yyyyMMdd", CultureInfo.InvariantCulture);
            // The injection range is half-open: TU_NGAY inclusive, DEN_NGAY exclusive, with local
            // times converted to UTC.
            return q
                .DateRange(r => r.Field(f => f.NGAY_TIEM).GreaterThanOrEquals(tuNgay.ToUniversalTime()))
                && q.DateRange(r => r.Field(f => f.NGAY_TIEM).LessThan(toiNgay.ToUniversalTime()))
                && q.DateRange(r => r.Field(f => f.NGAY_SINH).GreaterThanOrEquals(tuNgaySinhLayDuLieu.ToUniversalTime()))
                && q.Term(t => t.Field(f => f.HINH_THUC_TIEM_CHUNG).Value(searchBO.LOAI_BAO_CAO)) && (BuildTermQuery(q, searchBO, diaPhuongId));
        }

        #endregion
    }
}
