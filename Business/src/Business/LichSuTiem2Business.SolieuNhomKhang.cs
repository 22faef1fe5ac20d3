/*
 * Runs Elasticsearch searches over immunization-history documents (DoiTuongLichSuTiemBo) and
 * returns the raw response. The response holds matching hits plus a nested aggregation that counts
 * entries per KHANG_NGUYEN_ID and, inside each, per dose-order value. The public search methods
 * pick a set of indices from the report dates and then build the same nested aggregation. The
 * variants ending in 0305 bucket doses by THU_TU_MUI_VNNB; the others bucket by
 * THU_TU_MUI_TIEM_KHANG_NGUYEN. Filtering is delegated to BuildQueryContainerLichSuTiemMau0303,
 * which reads a BaoCaoSearchBO and folds its filters into one QueryContainer with NEST's
 * overloaded &, && and || operators. For LoaiDuLieu 2 to 10, both the index range and the
 * NGAY_TIEM filter are widened by a year on each side, so the two must be changed together.
 */
using Business.CommonBusiness;
using Business.CommonBusiness.Elasticsearch;
using Dapper;
using DAL;
using log4net;
using Newtonsoft.Json;
using Nest;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Linq;
using Z.EntityFramework.Plus;

namespace Business.Business
{
    /// <summary>
    /// Business class typed on LICH_SU_TIEM_2; the members below do not touch that entity and
    /// instead query Elasticsearch documents of type DoiTuongLichSuTiemBo through NEST.
    /// </summary>
    public class LichSuTiem2Business : GenericBussiness<Model.TCMR.LICH_SU_TIEM_2>
    {
        /// <summary>
        /// Runs the report search and returns the untyped search response: up to PageSize hits plus
        /// GroupNested → KHANG_NGUYEN_ID → THU_TU_MUI_TIEM_KHANG_NGUYEN buckets. All filtering
        /// comes from BuildQueryContainerLichSuTiemMau0303, which receives searchBO, LoaiDuLieu and
        /// congDon as given.
        /// </summary>
        public object SolieuNhomKhang_diaphuong(BaoCaoSearchBO searchBO, int diaPhuongId, short? loaiCoSo, int LoaiDuLieu, bool congDon)
        {
            // The index name comes from the report date range, widened by a year on each side in
            // the LoaiDuLieu branches that widen the date filter by a year.
            string defaultIndex = (LoaiDuLieu >= 2 && LoaiDuLieu <= 10)
                ? ElasticsearchIndexUtils.GenIndexSearch(searchBO.TU_NGAY.AddYears(-1), searchBO.DEN_NGAY.AddYears(1))
                : ElasticsearchIndexUtils.GenIndexSearch(searchBO.TU_NGAY, searchBO.DEN_NGAY);
            // A client is fetched on every call; the method keeps nothing on this instance between
            // calls.
            var _client = ElasticsearchClientUtils.GetClient();
            // Size limits only the number of hits sent back. The aggregations are computed over
            // every matching document, so bucket counts can exceed this figure.
            int PageSize = 10000;
            // The nested aggregation steps into LICH_SU_TIEM_KHANG_NGUYEN, so bucket doc counts
            // are counts of nested antigen entries, not of parent records. A record with three
            // antigen entries adds one to each of three KHANG_NGUYEN_ID buckets. First() in the
            // field expressions only names the path inside the collection for NEST and is never
            // executed. Terms sizes keep at most 200 antigen buckets and 20 dose buckets under
            // each, chosen by doc count.
            var results = _client.Search<global::Business.CommonBusiness.Elasticsearch.DoiTuongLichSuTiemBo>(query =>
                    query.Index(defaultIndex)
                        .Type("_doc")
                        .Size(PageSize)
                        .Query(q => BuildQueryContainerLichSuTiemMau0303(q, searchBO, diaPhuongId, loaiCoSo, LoaiDuLieu, congDon, 3))
                        .Aggregations(agg => agg.Nested("GroupNested", nested => nested
                            .Path(p => p.LICH_SU_TIEM_KHANG_NGUYEN)
                            .Aggregations(k => k.Terms("KHANG_NGUYEN_ID", t => t.Field(f => f.LICH_SU_TIEM_KHANG_NGUYEN.First().KHANG_NGUYEN_ID).Size(200))
                                .Aggregations(a => a
                                    .Terms("THU_TU_MUI_TIEM_KHANG_NGUYEN", x => x.Field(f => f.LICH_SU_TIEM_KHANG_NGUYEN.First().THU_TU_MUI_TIEM_KHANG_NGUYEN).Size(20)))
                                )
                            )
                        )
                );
            // Returned as object, so a caller must cast to ISearchResponse<DoiTuongLichSuTiemBo>
            // and check validity itself. The names GroupNested, KHANG_NGUYEN_ID and
            // THU_TU_MUI_TIEM_KHANG_NGUYEN are the keys for finding the buckets in it.
            return results;
        }

        /// <summary>
        /// Same search as SolieuNhomKhang_diaphuong, with 4 passed as mau. Each KHANG_NGUYEN_ID
        /// bucket is split by THU_TU_MUI_VNNB instead of THU_TU_MUI_TIEM_KHANG_NGUYEN.
        /// </summary>
        public object SolieuNhomKhang_diaphuong_0305(BaoCaoSearchBO searchBO, int diaPhuongId, short? loaiCoSo, int LoaiDuLieu, bool congDon)
        {
            // LoaiDuLieu 2 to 10 are exactly the builder cases whose NGAY_TIEM range is widened by
            // a year each way, and this index span follows the same rule. For example, LoaiDuLieu
            // 7 searches indices from TU_NGAY−1 year to DEN_NGAY+1 year, while LoaiDuLieu 0 uses
            // only TU_NGAY to DEN_NGAY. If one side changes without the other, the index set and
            // the date filter cover different spans.
            string defaultIndex = (LoaiDuLieu >= 2 && LoaiDuLieu <= 10)
                ? ElasticsearchIndexUtils.GenIndexSearch(searchBO.TU_NGAY.AddYears(-1), searchBO.DEN_NGAY.AddYears(1))
                : ElasticsearchIndexUtils.GenIndexSearch(searchBO.TU_NGAY, searchBO.DEN_NGAY);
            var _client = ElasticsearchClientUtils.GetClient();
            int PageSize = 10000;
            // The inner aggregation here is named THU_TU_MUI_VNNB, so a reader of this response
            // must look under that key rather than THU_TU_MUI_TIEM_KHANG_NGUYEN.
            var results = _client.Search<global::Business.CommonBusiness.Elasticsearch.DoiTuongLichSuTiemBo>(query =>
                    query.Index(defaultIndex)
                        .Type("_doc")
                        .Size(PageSize)
                        .Query(q => BuildQueryContainerLichSuTiemMau0303(q, searchBO, diaPhuongId, loaiCoSo, LoaiDuLieu, congDon, 4))
                        .Aggregations(agg => agg.Nested("GroupNested", nested => nested
                            .Path(p => p.LICH_SU_TIEM_KHANG_NGUYEN)
                            .Aggregations(k => k.Terms("KHANG_NGUYEN_ID", t => t.Field(f => f.LICH_SU_TIEM_KHANG_NGUYEN.First().KHANG_NGUYEN_ID).Size(200))
                                .Aggregations(a => a
                                    .Terms("THU_TU_MUI_VNNB", x => x.Field(f => f.LICH_SU_TIEM_KHANG_NGUYEN.First().THU_TU_MUI_VNNB).Size(20)))
                                )
                            )
                        )
                );
            return results;
        }

        /// <summary>
        /// Builds the filter for all four searches by folding conditions into queryLon in a fixed
        /// order. The order is subject group, facility location, a LoaiDuLieu block (report type,
        /// commune, NGAY_TIEM range), survey area from khuvuc, then subject level from doi_tuong.
        /// NEST drops a null operand of &amp;, &amp;&amp; or ||, so null &amp; X yields X, and
        /// starting from null needs no special first step. After the location block, every step
        /// only ANDs onto what came before.
        /// </summary>
        private QueryContainer BuildQueryContainerLichSuTiemMau0303(QueryContainerDescriptor<DoiTuongLichSuTiemBo> q,
            BaoCaoSearchBO searchBO, decimal diaPhuongId, short? loaiCoSo, int LoaiDuLieu, bool congDon, int mau)
        {
            // tuNgay and toiNgay form a half-open range, from the start of TU_NGAY up to but not
            // including the start of the day after DEN_NGAY. A DEN_NGAY at 15:30 becomes midnight
            // of the next day, so any time on the last day passes the LessThan bound.
            var tuNgay = searchBO.TU_NGAY.Date;
            var toiNgay = searchBO.DEN_NGAY.Date.AddDays(1);
            // condition 1
            var orQ1 = !string.IsNullOrEmpty(searchBO.nhom_doi_tuong);
            // condition2, condition3, condition4
            var orQc234 = !string.IsNullOrEmpty(searchBO.ma_huyen) || !string.IsNullOrEmpty(searchBO.TINH_ID) || !string.IsNullOrEmpty(searchBO.VUNG_MIEN_ID);
            // Running result of the fold; it stays null until the first filter is added.
            QueryContainer queryLon = null;
            if (orQ1)
            {
                // Exact term match on the subject group, added only when nhom_doi_tuong is
                // non-empty.
                var q1 = q.Term(t => t.Field(f => f.NHOM_DOI_TUONG)
                                .Value(searchBO.nhom_doi_tuong));
                queryLon = q1;
            }

            // Only the non-empty location fields build a term. The terms are then folded into
            // queryLon in district, province, region order.
            if (orQc234)
            {
                QueryContainer qc2 = null;
                if (!string.IsNullOrEmpty(searchBO.ma_huyen))
                {
                    var q2 = q.Term(t => t.Field(f => f.CO_SO_HUYEN_ID)
                                .Value(searchBO.ma_huyen));

                    qc2 = q2;
                }
                QueryContainer qc3 = null;
                if (!string.IsNullOrEmpty(searchBO.TINH_ID))
                {
                    var q3 = q.Term(t => t.Field(f => f.CO_SO_TINH_ID)
                                .Value(searchBO.TINH_ID));

                    qc3 = q3;
                }
                QueryContainer qc4 = null;
                if (!string.IsNullOrEmpty(searchBO.VUNG_MIEN_ID))
                {
                    var q4 = q.Term(t => t.Field(f => f.CO_SO_VUNG_MIEN_ID)
                                .Value(searchBO.VUNG_MIEN_ID));

                    qc4 = q4;
                }
                // gán q = UnionLocation
                if (qc2 != null)
                {
                    // Each present level is ANDed onto the running query and ORed with the next
                    // level's term, and a null next level drops out. With only ma_huyen set the
                    // result is queryLon & qc2. With only TINH_ID set, qc2 is skipped and the next
                    // step gives queryLon & qc3.
                    queryLon = (queryLon & qc2) || (qc3);
                }
                if (qc3 != null)
                {
                    // With ma_huyen and TINH_ID both set, this ANDs qc3 onto (group & qc2) || qc3
                    // from the previous step, then ORs the region term if there is one.
                    queryLon = (queryLon & qc3) || (qc4);
                }
                if (qc4 != null)
                {
                    // The region term, when present, is ANDed on last and has no OR partner.
                    queryLon = (queryLon & qc4);
                }
            }

            // LoaiDuLieu picks the per-report block. Cases 0 and 1 and the default keep NGAY_TIEM
            // within the report days. Cases 2 to 10 share one shape with a year-widened range.
            // Every branch ends by ANDing its block onto queryLon.
            switch (LoaiDuLieu)
            {
                // Polio: Uống 0 liều(BCG trừ uống 2 giọt lúc ra viện)
                case 0:
                    {
                        QueryContainer queryLichSuTiem_qCommon = null;
                        // Report type: HINH_THUC_TIEM_CHUNG must equal LOAI_BAO_CAO.
                        var qICommon1 = q.Term(t => t.Field(f => f.HINH_THUC_TIEM_CHUNG).Value(searchBO.LOAI_BAO_CAO));
                        queryLichSuTiem_qCommon = qICommon1;
                        // Without congDon only the facility commune CO_SO_XA_ID is matched. Either
                        // way, the commune term is added only when XA_ID is non-empty.
                        if(!congDon)
                        {
                            if (!string.IsNullOrEmpty(searchBO.XA_ID))
                            {
                                var intersectCommon3a = q.Term(t => t.Field(f => f.CO_SO_XA_ID).Value(searchBO.XA_ID));
                                queryLichSuTiem_qCommon = queryLichSuTiem_qCommon & intersectCommon3a;
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(searchBO.XA_ID))
                            {
                                var intersectCommon3a1 = q.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(searchBO.XA_ID));
                                var intersectCommon3a2 = q.Term(t => t.Field(f => f.CO_SO_XA_ID).Value(searchBO.XA_ID));
                                // With congDon a record counts if XA_ID matches either its
                                // registered commune or its facility commune. Someone registered
                                // in commune A and vaccinated at a facility in commune B is
                                // counted for both A and B.
                                queryLichSuTiem_qCommon &= (intersectCommon3a1 || intersectCommon3a2);
                            }
                        }
                        // Bounds go through ToUniversalTime, which treats a Local or Unspecified
                        // DateTime as server-local time, so the midnight bounds shift by the
                        // server's UTC offset. On a UTC+7 server, local midnight becomes 17:00 of
                        // the previous UTC day. The report-type term is ANDed again on top of the
                        // same term already in the block.
                        queryLichSuTiem_qCommon = (q.DateRange(r => r.Field(f => f.NGAY_TIEM).GreaterThanOrEquals(tuNgay.ToUniversalTime()))
                                  && q.DateRange(r => r.Field(f => f.NGAY_TIEM).LessThan(toiNgay.ToUniversalTime())))
                                 && q.Term(t => t.Field(f => f.HINH_THUC_TIEM_CHUNG).Value(searchBO.LOAI_BAO_CAO))
                                    && queryLichSuTiem_qCommon;

                        // If no group or location filter was added, queryLon is null and this
                        // yields only the case block.
                        queryLon = queryLon & queryLichSuTiem_qCommon;
                        break;
                    }
                    
                // NorV: VNNB(sơ sinh)
                case 1:
                    {
                        QueryContainer queryLichSuTiem_qCommon = null;
                        // The field is named by string here. The string is sent as written, while
                        // expression fields such as f => f.NGAY_TIEM go through the client's
                        // field-name inference, so the two agree only if that inference leaves
                        // names unchanged.
                        var qICommon1 = q.Term(t => t.Field("HINH_THUC_TIEM_CHUNG").Value(searchBO.LOAI_BAO_CAO));
                        queryLichSuTiem_qCommon = qICommon1;

                        // This case adds no commune filter, only report type and the unwidened
                        // NGAY_TIEM range.
                        queryLichSuTiem_qCommon = (q.DateRange(r => r.Field(f => f.NGAY_TIEM).GreaterThanOrEquals(tuNgay.ToUniversalTime()))
                                  && q.DateRange(r => r.Field(f => f.NGAY_TIEM).LessThan(toiNgay.ToUniversalTime())))
                                 && q.Term(t => t.Field(f => f.HINH_THUC_TIEM_CHUNG).Value(searchBO.LOAI_BAO_CAO))
                                    && queryLichSuTiem_qCommon;

                        queryLon = queryLon & queryLichSuTiem_qCommon;
                        break;
                    }
                    
                // DPT, SXH: 3 mũi VNNB
                case 2:
                    {
                        QueryContainer queryLichSuTiem_vnnb = null;
                        // Same string-named report-type term as case 1; the field-name inference
                        // note there applies to every case from here to 10.
                        var termVN1 = q.Term(t => t.Field("HINH_THUC_TIEM_CHUNG").Value(searchBO.LOAI_BAO_CAO));
                        queryLichSuTiem_vnnb = termVN1;
                        QueryContainer q5 = null;
                        // Unlike case 0, the commune term here is added without checking whether
                        // XA_ID is empty.
                        if (congDon)
                        {
                            var q51 = q.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(searchBO.XA_ID));
                            var q52 = q.Term(t => t.Field(f => f.CO_SO_XA_ID).Value(searchBO.XA_ID));
                            // With congDon, either the registered commune or the facility commune
                            // may match XA_ID.
                            q5 = q51 || q52;
                        }
                        else
                        {
                            var q5Single = q.Term(t => t.Field(f => f.CO_SO_XA_ID).Value(searchBO.XA_ID));
                            q5 = q5Single;
                        }
                        queryLichSuTiem_vnnb = queryLichSuTiem_vnnb && q5;

                        QueryContainer q6 = null;
                        // The NGAY_TIEM window runs from a year before tuNgay to a year after
                        // toiNgay. A one-month report therefore reads about 25 months of records,
                        // which matches the widened index span the callers choose for LoaiDuLieu 2
                        // to 10.
                        var q61 =
                            q.DateRange(
                                r =>
                                    r.Field(f => f.NGAY_TIEM)
                                        .GreaterThanOrEquals(tuNgay.ToUniversalTime().AddYears(-1)));
                        var q62 =
                            q.DateRange(r =>
                                r.Field(f => f.NGAY_TIEM)
                                    .LessThan(toiNgay.ToUniversalTime().AddYears(1)));
                        q6 = q61 && q62;

                        queryLichSuTiem_vnnb = queryLichSuTiem_vnnb && q6;

                        // ANDed onto queryLon like every other branch.
                        queryLon = queryLon & queryLichSuTiem_vnnb;
                        break;
                    }
                    
                // Sởi, Quai bị, Rubella: 1 mũi VNNB
                case 3:
                    {
                        QueryContainer queryLichSuTiem_vnnb = null;
                        // Built exactly as case 2: report-type term, commune term chosen by
                        // congDon, and the year-widened NGAY_TIEM window.
                        var termVN1 = q.Term(t => t.Field("HINH_THUC_TIEM_CHUNG").Value(searchBO.LOAI_BAO_CAO));
                        queryLichSuTiem_vnnb = termVN1;

                        QueryContainer q5 = null;
                        if (congDon)
                        {
                            var q51 = q.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(searchBO.XA_ID));
                            var q52 = q.Term(t => t.Field(f => f.CO_SO_XA_ID).Value(searchBO.XA_ID));
                            q5 = q51 || q52;
                        }
                        else
                        {
                            var q5Single = q.Term(t => t.Field(f => f.CO_SO_XA_ID).Value(searchBO.XA_ID));
                            q5 = q5Single;
                        }
                        queryLichSuTiem_vnnb = queryLichSuTiem_vnnb && q5;

                        QueryContainer q6 = null;
                        var q61 =
                            q.DateRange(
                                r =>
                                    r.Field(f => f.NGAY_TIEM)
                                        .GreaterThanOrEquals(tuNgay.ToUniversalTime().AddYears(-1)));
                        var q62 =
                            q.DateRange(r =>
                                r.Field(f => f.NGAY_TIEM)
                                    .LessThan(toiNgay.ToUniversalTime().AddYears(1)));
                        q6 = q61 && q62;

                        queryLichSuTiem_vnnb = queryLichSuTiem_vnnb && q6;

                        queryLon = queryLon & queryLichSuTiem_vnnb;
                        break;
                    }
                    
                // NBVM(sởi - rubella): 2 mũi VNNB
                case 4:
                    {
                        QueryContainer queryLichSuTiem_vnnb = null;
                        // Same three parts as case 2; only the case value differs.
                        var termVN1 = q.Term(t => t.Field("HINH_THUC_TIEM_CHUNG").Value(searchBO.LOAI_BAO_CAO));
                        queryLichSuTiem_vnnb = termVN1;

                        QueryContainer q5 = null;
                        if (congDon)
                        {
                            var q51 = q.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(searchBO.XA_ID));
                            var q52 = q.Term(t => t.Field(f => f.CO_SO_XA_ID).Value(searchBO.XA_ID));
                            q5 = q51 || q52;
                        }
                        else
                        {
                            var q5Single = q.Term(t => t.Field(f => f.CO_SO_XA_ID).Value(searchBO.XA_ID));
                            q5 = q5Single;
                        }
                        queryLichSuTiem_vnnb = queryLichSuTiem_vnnb && q5;

                        QueryContainer q6 = null;
                        var q61 =
                            q.DateRange(
                                r =>
                                    r.Field(f => f.NGAY_TIEM)
                                        .GreaterThanOrEquals(tuNgay.ToUniversalTime().AddYears(-1)));
                        var q62 =
                            q.DateRange(r =>
                                r.Field(f => f.NGAY_TIEM)
                                    .LessThan(toiNgay.ToUniversalTime().AddYears(1)));
                        q6 = q61 && q62;

                        queryLichSuTiem_vnnb = queryLichSuTiem_vnnb && q6;

                        queryLon = queryLon & queryLichSuTiem_vnnb;
                        break;
                    }
                    
                // Zona: 1 mũi VNNB
                case 5:
                    {

                        QueryContainer queryLichSuTiem_vnnb = null;
                        // Same block as case 2: report type, commune by congDon, and the widened
                        // date window.
                        var termVN1 = q.Term(t => t.Field("HINH_THUC_TIEM_CHUNG").Value(searchBO.LOAI_BAO_CAO));
                        queryLichSuTiem_vnnb = termVN1;

                        QueryContainer q5 = null;
                        if (congDon)
                        {
                            var q51 = q.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(searchBO.XA_ID));
                            var q52 = q.Term(t => t.Field(f => f.CO_SO_XA_ID).Value(searchBO.XA_ID));
                            q5 = q51 || q52;
                        }
                        else
                        {
                            var q5Single = q.Term(t => t.Field(f => f.CO_SO_XA_ID).Value(searchBO.XA_ID));
                            q5 = q5Single;
                        }
                        queryLichSuTiem_vnnb = queryLichSuTiem_vnnb && q5;

                        QueryContainer q6 = null;
                        var q61 =
                            q.DateRange(
                                r =>
                                    r.Field(f => f.NGAY_TIEM)
                                        .GreaterThanOrEquals(tuNgay.ToUniversalTime().AddYears(-1)));
                        var q62 =
                            q.DateRange(r =>
                                r.Field(f => f.NGAY_TIEM)
                                    .LessThan(toiNgay.ToUniversalTime().AddYears(1)));
                        q6 = q61 && q62;

                        queryLichSuTiem_vnnb = queryLichSuTiem_vnnb && q6;

                        queryLon = queryLon & queryLichSuTiem_vnnb;
                        break;
                    }
                    
                // VRR: 2mũi VNNB
                case 6:
                    {
                        QueryContainer queryLichSuTiem_vnnb = null;
                        // Identical in shape to case 2, including the unchecked XA_ID term.
                        var termVN1 = q.Term(t => t.Field("HINH_THUC_TIEM_CHUNG").Value(searchBO.LOAI_BAO_CAO));
                        queryLichSuTiem_vnnb = termVN1;

                        QueryContainer q5 = null;
                        if (congDon)
                        {
                            var q51 = q.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(searchBO.XA_ID));
                            var q52 = q.Term(t => t.Field(f => f.CO_SO_XA_ID).Value(searchBO.XA_ID));
                            q5 = q51 || q52;
                        }
                        else
                        {
                            var q5Single = q.Term(t => t.Field(f => f.CO_SO_XA_ID).Value(searchBO.XA_ID));
                            q5 = q5Single;
                        }
                        queryLichSuTiem_vnnb = queryLichSuTiem_vnnb && q5;

                        QueryContainer q6 = null;
                        var q61 =
                            q.DateRange(
                                r =>
                                    r.Field(f => f.NGAY_TIEM)
                                        .GreaterThanOrEquals(tuNgay.ToUniversalTime().AddYears(-1)));
                        var q62 =
                            q.DateRange(r =>
                                r.Field(f => f.NGAY_TIEM)
                                    .LessThan(toiNgay.ToUniversalTime().AddYears(1)));
                        q6 = q61 && q62;

                        queryLichSuTiem_vnnb = queryLichSuTiem_vnnb && q6;

                        queryLon = queryLon & queryLichSuTiem_vnnb;
                        break;
                    }
                    
                // DPT, SXH: 4 mũi TCM
                case 7:
                    {
                        QueryContainer queryLichSuTiem_qThuTuTCMgroup2 = null;
                        // Same filter as case 2 under different variable names; the widened window
                        // applies here too.
                        var qThuTuTCM1 = q.Term(t => t.Field("HINH_THUC_TIEM_CHUNG").Value(searchBO.LOAI_BAO_CAO));
                        queryLichSuTiem_qThuTuTCMgroup2 = qThuTuTCM1;

                        QueryContainer q5 = null;
                        if (congDon)
                        {
                            var q51 = q.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(searchBO.XA_ID));
                            var q52 = q.Term(t => t.Field(f => f.CO_SO_XA_ID).Value(searchBO.XA_ID));
                            q5 = q51 || q52;
                        }
                        else
                        {
                            var q5Single = q.Term(t => t.Field(f => f.CO_SO_XA_ID).Value(searchBO.XA_ID));
                            q5 = q5Single;
                        }
                        queryLichSuTiem_qThuTuTCMgroup2 = queryLichSuTiem_qThuTuTCMgroup2 && q5;

                        QueryContainer q6 = null;
                        var q61 =
                            q.DateRange(
                                r =>
                                    r.Field(f => f.NGAY_TIEM)
                                        .GreaterThanOrEquals(tuNgay.ToUniversalTime().AddYears(-1)));
                        var q62 =
                            q.DateRange(r =>
                                r.Field(f => f.NGAY_TIEM)
                                    .LessThan(toiNgay.ToUniversalTime().AddYears(1)));
                        q6 = q61 && q62;

                        queryLichSuTiem_qThuTuTCMgroup2 = queryLichSuTiem_qThuTuTCMgroup2 && q6;

                        queryLon = queryLon & queryLichSuTiem_qThuTuTCMgroup2;
                        break;
                    }
                    
                // NBVM: 2 mũi TCM
                case 8:
                    {
                        QueryContainer queryLichSuTiem_qThuTuTCMgroup2 = null;
                        // Same as case 2: report type, commune by congDon, and the NGAY_TIEM range
                        // widened by a year each way.
                        var qThuTuTCM1 = q.Term(t => t.Field("HINH_THUC_TIEM_CHUNG").Value(searchBO.LOAI_BAO_CAO));
                        queryLichSuTiem_qThuTuTCMgroup2 = qThuTuTCM1;

                        QueryContainer q5 = null;
                        if (congDon)
                        {
                            var q51 = q.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(searchBO.XA_ID));
                            var q52 = q.Term(t => t.Field(f => f.CO_SO_XA_ID).Value(searchBO.XA_ID));
                            q5 = q51 || q52;
                        }
                        else
                        {
                            var q5Single = q.Term(t => t.Field(f => f.CO_SO_XA_ID).Value(searchBO.XA_ID));
                            q5 = q5Single;
                        }
                        queryLichSuTiem_qThuTuTCMgroup2 = queryLichSuTiem_qThuTuTCMgroup2 && q5;

                        QueryContainer q6 = null;
                        var q61 =
                            q.DateRange(
                                r =>
                                    r.Field(f => f.NGAY_TIEM)
                                        .GreaterThanOrEquals(tuNgay.ToUniversalTime().AddYears(-1)));
                        var q62 =
                            q.DateRange(r =>
                                r.Field(f => f.NGAY_TIEM)
                                    .LessThan(toiNgay.ToUniversalTime().AddYears(1)));
                        q6 = q61 && q62;

                        queryLichSuTiem_qThuTuTCMgroup2 = queryLichSuTiem_qThuTuTCMgroup2 && q6;

                        queryLon = queryLon & queryLichSuTiem_qThuTuTCMgroup2;
                        break;
                    }
                    
                // Quai bị: 2 mũi TCM
                case 9:
                    {
                        QueryContainer queryLichSuTiem_qThuTuTCMgroup2 = null;
                        // Same block as case 2.
                        var qThuTuTCM1 = q.Term(t => t.Field("HINH_THUC_TIEM_CHUNG").Value(searchBO.LOAI_BAO_CAO));
                        queryLichSuTiem_qThuTuTCMgroup2 = qThuTuTCM1;

                        QueryContainer q5 = null;
                        if (congDon)
                        {
                            var q51 = q.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(searchBO.XA_ID));
                            var q52 = q.Term(t => t.Field(f => f.CO_SO_XA_ID).Value(searchBO.XA_ID));
                            q5 = q51 || q52;
                        }
                        else
                        {
                            var q5Single = q.Term(t => t.Field(f => f.CO_SO_XA_ID).Value(searchBO.XA_ID));
                            q5 = q5Single;
                        }
                        queryLichSuTiem_qThuTuTCMgroup2 = queryLichSuTiem_qThuTuTCMgroup2 && q5;
                        QueryContainer q6 = null;
                        var q61 =
                            q.DateRange(
                                r =>
                                    r.Field(f => f.NGAY_TIEM)
                                        .GreaterThanOrEquals(tuNgay.ToUniversalTime().AddYears(-1)));
                        var q62 =
                            q.DateRange(r =>
                                r.Field(f => f.NGAY_TIEM)
                                    .LessThan(toiNgay.ToUniversalTime().AddYears(1)));
                        q6 = q61 && q62;

                        queryLichSuTiem_qThuTuTCMgroup2 = queryLichSuTiem_qThuTuTCMgroup2 && q6;

                        queryLon = queryLon & queryLichSuTiem_qThuTuTCMgroup2;
                        break;
                    }
                    
                // NorV: TCM
                case 10:
                    {
                        QueryContainer queryLichSuTiem_qThuTuTCMgroup2 = null;
                        // Same block as case 2; this is the last widened case, matching the upper
                        // limit of 10 in the callers' index choice.
                        var qThuTuTCM1 = q.Term(t => t.Field("HINH_THUC_TIEM_CHUNG").Value(searchBO.LOAI_BAO_CAO));
                        queryLichSuTiem_qThuTuTCMgroup2 = qThuTuTCM1;

                        QueryContainer q5 = null;
                        if (congDon)
                        {
                            var q51 = q.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(searchBO.XA_ID));
                            var q52 = q.Term(t => t.Field(f => f.CO_SO_XA_ID).Value(searchBO.XA_ID));
                            q5 = q51 || q52;
                        }
                        else
                        {
                            var q5Single = q.Term(t => t.Field(f => f.CO_SO_XA_ID).Value(searchBO.XA_ID));
                            q5 = q5Single;
                        }
                        queryLichSuTiem_qThuTuTCMgroup2 = queryLichSuTiem_qThuTuTCMgroup2 && q5;
                        QueryContainer q6 = null;
                        var q61 =
                            q.DateRange(
                                r =>
                                    r.Field(f => f.NGAY_TIEM)
                                        .GreaterThanOrEquals(tuNgay.ToUniversalTime().AddYears(-1)));
                        var q62 =
                            q.DateRange(r =>
                                r.Field(f => f.NGAY_TIEM)
                                    .LessThan(toiNgay.ToUniversalTime().AddYears(1)));
                        q6 = q61 && q62;

                        queryLichSuTiem_qThuTuTCMgroup2 = queryLichSuTiem_qThuTuTCMgroup2 && q6;

                        queryLon = queryLon & queryLichSuTiem_qThuTuTCMgroup2;
                        break;
                    }
                    
                default:
                    {
                        // Any LoaiDuLieu outside 0 to 10, such as 11 or −1, gets only the
                        // report-day NGAY_TIEM range, with no report-type or commune term.
                        var q51 = q.DateRange(r => r.Field(f => f.NGAY_TIEM).GreaterThanOrEquals(tuNgay.ToUniversalTime()));
                        var q52 = q.DateRange(r => r.Field(f => f.NGAY_TIEM).LessThan(toiNgay.ToUniversalTime()));
                        queryLon = queryLon && q51 && q52;
                        break;
                    }
            }
            string khuvuc = searchBO.khuvuc;
            if(!string.IsNullOrEmpty(khuvuc))
            {
                // khuvuc is trimmed before matching, so " 2 " selects the province branch. Any
                // value other than 1, 2 or 3 adds nothing.
                khuvuc = khuvuc.Trim();
                switch (khuvuc)
                {
                    case "1":
                        {
                            // Convert.ToInt32 turns a null ma_huyen into 0 and throws
                            // FormatException for empty or non-numeric text. Because this builder
                            // runs inside the Search query lambda, that exception leaves through
                            // the caller's Search call.
                            queryLon = queryLon && q.Term(t => t.Field(f => f.HUYEN_DIEU_TRA_ID).Value(Convert.ToInt32(searchBO.ma_huyen)));
                            break;
                        }
                    case "2":
                        {
                            // Province survey area: TINH_ID is converted the same way, with the
                            // same null-to-0 and FormatException behaviour.
                            queryLon = queryLon && q.Term(t => t.Field(f => f.TINH_DIEU_TRA_ID).Value(Convert.ToInt32(searchBO.TINH_ID)));
                            break;
                        }
                    case "3":
                        {
                            // Region survey area: VUNG_MIEN_ID is converted the same way.
                            queryLon = queryLon && q.Term(t => t.Field(f => f.VUNG_MIEN_DIEU_TRA_ID).Value(Convert.ToInt32(searchBO.VUNG_MIEN_ID)));
                            break;
                        }
                    default:
                        break;
                }
               
            }

            // doi_tuong is compared as given, without the Trim that khuvuc gets.
            string doituong = searchBO.doi_tuong;
            if (!string.IsNullOrEmpty(doituong))
            {
                switch (doituong)
                {
                    case "1":
                        {
                            QueryContainer qc1 = null;
                            if (!string.IsNullOrEmpty(searchBO.ma_huyen))
                            {
                                // condition 2a
                                var q2 = q.Term(t => t.Field(f => f.CO_SO_HUYEN_ID)
                                            .Value(searchBO.ma_huyen));
                                var tinhCoSo = q.Term(t => t.Field(f => f.CO_SO_TINH_ID).Value(searchBO.TINH_ID));

                                qc1 = q2 && tinhCoSo;
                            }
                            break;
                        }
                        
                    // Subject level 2 builds district-, province- and region-level alternatives
                    // and ANDs their OR onto queryLon.
                    case "2":
                        {
                            // condition 2a
                            var capHuyen1 = q.Term(t => t.Field(f => f.CO_SO_HUYEN_ID).Value(searchBO.ma_huyen));
                            var tinhCoSo = q.Term(t => t.Field(f => f.CO_SO_TINH_ID).Value(searchBO.TINH_ID));
                            // District alternative a: the facility district equals ma_huyen and
                            // the facility province equals TINH_ID.
                            var capHuyen1a = capHuyen1 && tinhCoSo;

                            // condition 2b
                            var capHuyen2 = q.Term(t => t.Field(f => f.HUYEN_DANG_KY_ID).Value(searchBO.HUYEN_ID));
                            var tinhDangKy = q.Term(t => t.Field(f => f.TINH_DANG_KY_ID).Value(searchBO.TINH_ID));
                            // District alternative b uses the registered district against HUYEN_ID
                            // (not ma_huyen) and the registered province against TINH_ID.
                            var capHuyen1b = capHuyen2 && tinhDangKy;

                            // condition 2
                            capHuyen1 = capHuyen1a || capHuyen1b;

                            // condition 3a
                            var capTinh1 = q.Term(t => t.Field(f => f.CO_SO_TINH_ID).Value(searchBO.TINH_ID));
                            var vungCoSo = q.Term(t => t.Field(f => f.CO_SO_VUNG_MIEN_ID).Value(searchBO.VUNG_MIEN_ID));
                            // Province alternative a: the facility province equals TINH_ID and the
                            // facility region equals VUNG_MIEN_ID.
                            var capTinh1a = capTinh1 && vungCoSo;

                            // condition 3b
                            var capTinh2 = q.Term(t => t.Field(f => f.TINH_DANG_KY_ID).Value(searchBO.TINH_ID));
                            var vungDangKy = q.Term(t => t.Field(f => f.VUNG_MIEN_DANG_KY_ID).Value(searchBO.VUNG_MIEN_ID));
                            // Province alternative b: the registered province and registered
                            // region match instead.
                            var capTinh1b = capTinh2 && vungDangKy;

                            // condition 3
                            capTinh1 = capTinh1a || capTinh1b;

                            // condition 4
                            var capVung1 = q.Term(t => t.Field(f => f.CO_SO_VUNG_MIEN_ID).Value(searchBO.VUNG_MIEN_ID));

                            // A facility-province term is added to the whole district alternative.
                            // A record that matches only through its registered district and
                            // province must therefore also have CO_SO_TINH_ID equal to TINH_ID.
                            capHuyen1 = capHuyen1 && q.Term(t => t.Field(f => f.CO_SO_TINH_ID).Value(searchBO.TINH_ID));
                            // Likewise, the province alternative additionally requires
                            // CO_SO_VUNG_MIEN_ID to equal VUNG_MIEN_ID.
                            capTinh1 = capTinh1 && q.Term(t => t.Field(f => f.CO_SO_VUNG_MIEN_ID).Value(searchBO.VUNG_MIEN_ID));
                            // A record passes if any of the three alternatives holds. For example,
                            // a record whose facility region equals VUNG_MIEN_ID passes through
                            // capVung1 alone, whatever its district or province.
                            var qMain = capHuyen1 || capTinh1  || capVung1;

                            queryLon = queryLon && qMain;
                            break;
                        }
                        
                    case "3":
                        {
                            QueryContainer qc1 = null;
                            if (!string.IsNullOrEmpty(searchBO.TINH_ID))
                            {
                                // condition 2a
                                var vung1a = q.Term(t => t.Field(f => f.CO_SO_TINH_ID).Value(searchBO.TINH_ID));
                                var vungCoSo = q.Term(t => t.Field(f => f.CO_SO_VUNG_MIEN_ID).Value(searchBO.VUNG_MIEN_ID));

                                qc1 = vung1a && vungCoSo;
                            }
                            break;
                        }
                        
                    default:
                        break;
                }
            }
            // Every path through the LoaiDuLieu switch adds an NGAY_TIEM range, so the returned
            // query is never null and always bounds the vaccination date.
            return queryLon;
        }

        /// <summary>
        /// Same index choice, filter, mau 3 and aggregation as SolieuNhomKhang_diaphuong; only the
        /// method name differs.
        /// </summary>
        public object SolieuNhomKhang_huyen(BaoCaoSearchBO searchBO, int diaPhuongId, short? loaiCoSo, int LoaiDuLieu, bool congDon)
        {
            #region filter
            string defaultIndex = (LoaiDuLieu >= 2 && LoaiDuLieu <= 10)
                ? ElasticsearchIndexUtils.GenIndexSearch(searchBO.TU_NGAY.AddYears(-1), searchBO.DEN_NGAY.AddYears(1))
                : ElasticsearchIndexUtils.GenIndexSearch(searchBO.TU_NGAY, searchBO.DEN_NGAY);
            var _client = ElasticsearchClientUtils.GetClient();
            int PageSize = 10000;
            // The aggregation keys are identical to SolieuNhomKhang_diaphuong, so one reader can
            // parse the output of either method.
            var results = _client.Search<global::Business.CommonBusiness.Elasticsearch.DoiTuongLichSuTiemBo>(query =>
                    query.Index(defaultIndex)
                        .Type("_doc")
                        .Size(PageSize)
                        .Query(q => BuildQueryContainerLichSuTiemMau0303(q, searchBO, diaPhuongId, loaiCoSo, LoaiDuLieu, congDon, 3))
                        .Aggregations(agg => agg.Nested("GroupNested", nested => nested
                            .Path(p => p.LICH_SU_TIEM_KHANG_NGUYEN)
                            .Aggregations(k => k.Terms("KHANG_NGUYEN_ID", t => t.Field(f => f.LICH_SU_TIEM_KHANG_NGUYEN.First().KHANG_NGUYEN_ID).Size(200))
                                .Aggregations(a => a
                                    .Terms("THU_TU_MUI_TIEM_KHANG_NGUYEN", x => x.Field(f => f.LICH_SU_TIEM_KHANG_NGUYEN.First().THU_TU_MUI_TIEM_KHANG_NGUYEN).Size(20)))
                                )
                            )
                        )
                );
            return results;
            #endregion
        }

        /// <summary>
        /// Same index choice, filter, mau 4 and THU_TU_MUI_VNNB aggregation as
        /// SolieuNhomKhang_diaphuong_0305; only the method name differs.
        /// </summary>
        public object SolieuNhomKhang_huyen_0305(BaoCaoSearchBO searchBO, int diaPhuongId, short? loaiCoSo, int LoaiDuLieu, bool congDon)
        {
            #region filter
            string defaultIndex = (LoaiDuLieu >= 2 && LoaiDuLieu <= 10)
                ? ElasticsearchIndexUtils.GenIndexSearch(searchBO.TU_NGAY.AddYears(-1), searchBO.DEN_NGAY.AddYears(1))
                : ElasticsearchIndexUtils.GenIndexSearch(searchBO.TU_NGAY, searchBO.DEN_NGAY);
            var _client = ElasticsearchClientUtils.GetClient();
            int PageSize = 10000;
            // Buckets are found under GroupNested, KHANG_NGUYEN_ID and THU_TU_MUI_VNNB, the same
            // keys as the _0305 method above.
            var results = _client.Search<global::Business.CommonBusiness.Elasticsearch.DoiTuongLichSuTiemBo>(query =>
                    query.Index(defaultIndex)
                        .Type("_doc")
                        .Size(PageSize)
                        .Query(q => BuildQueryContainerLichSuTiemMau0303(q, searchBO, diaPhuongId, loaiCoSo, LoaiDuLieu, congDon, 4))
                        .Aggregations(agg => agg.Nested("GroupNested", nested => nested
                            .Path(p => p.LICH_SU_TIEM_KHANG_NGUYEN)
                            .Aggregations(k => k.Terms("KHANG_NGUYEN_ID", t => t.Field(f => f.LICH_SU_TIEM_KHANG_NGUYEN.First().KHANG_NGUYEN_ID).Size(200))
                                .Aggregations(a => a
                                    .Terms("THU_TU_MUI_VNNB", x => x.Field(f => f.LICH_SU_TIEM_KHANG_NGUYEN.First().THU_TU_MUI_VNNB).Size(20)))
                                )
                            )
                        )
                );
            return results;
            #endregion
        }
    }
}
