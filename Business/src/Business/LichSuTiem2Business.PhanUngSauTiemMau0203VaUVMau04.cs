/*
 * Runs size-zero Elasticsearch searches against the index named by the
 * ELASTICSEARCH_DEFAULT_LICH_SU_TIEM_INDEX app setting and turns aggregation buckets into report
 * counts. The first public method filters with BuildQueryContainerLichSuTiemPhanUngSauTiemMau0203.
 * It then groups by PHAN_UNG_CHA_ID and counts distinct THEO_DOI_SAU_TIEM_ID values for two of
 * those groups. The two UonVanPhuNu methods share BuildQueryContainerLichSuTiemUVMau04 and one
 * terms aggregation on SO_MUI_UONVAN, and differ only in how bucket keys map to output fields.
 * Each method builds a new result object, so calls do not affect one another's output.
 */
using Business.CommonBusiness;
using Business.CommonBusiness.BaoCao;
using Business.CommonBusiness.Elasticsearch;
using Business.CommonHelper;
using Model.TCMR;
using Nest;
using System;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;


namespace Business.Business
{
    public partial class LichSuTiem2Business : GenericBussiness<LICH_SU_TIEM_2>
    {
        /// <summary>
        /// Returns a TCTEMau02TCMR with only PU_NHE and PU_NANG set, while other fields keep their
        /// defaults. diaPhuongId, loaiCoSo and congDon are passed only to the query builder, which
        /// uses them to choose the place filter.
        /// </summary>
        public async Task<TCTEMau02TCMR> TimKiemDoiTuongLichSuTiemPhanUngSauTiemTheoDiaPhuongMau0203Elastic(BaoCaoSearchBO searchBO, int diaPhuongId, short? loaiCoSo, bool congDon = false)
        {
            try
            {
                // A missing app setting yields null, and ToString then throws. The catch below
                // rethrows that unchanged, as it does for search and date-parse errors.
                var defaultIndex = ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_LICH_SU_TIEM_INDEX].ToString();
                ElasticClient client = GetElasticClient();

                // Size 0 returns no documents, only the aggregations, and those carry every count
                // read below.
                int PageSize = 0;

                // The outer terms aggregation keys on a script reading PHAN_UNG_CHA_ID, with up to
                // 1000 keys, largest first. Each bucket holds a sub-aggregation of distinct
                // THEO_DOI_SAU_TIEM_ID values, up to 50000 of them, each with at least one
                // document.
                var response = client.Search<DoiTuongLichSuTiemBo>(s => s
                .Index(defaultIndex)
                .Size(PageSize)
                .Query(query =>
                {
                    return BuildQueryContainerLichSuTiemPhanUngSauTiemMau0203(query, searchBO, diaPhuongId, loaiCoSo, congDon);
                })
                .Aggregations(a => a.Terms("PHAN_UNG_CHA_ID", tm => tm.Script("doc['PHAN_UNG_CHA_ID'].value").Size(1000).Order(TermsOrder.KeyDescending).Terms("THEO_DOI_SAU_TIEM_ID", tmd2 => tmd2.Script("doc['THEO_DOI_SAU_TIEM_ID'].value").Size(50000).MinimumDocumentCount(1)))));
                var resultBO = new TCTEMau02TCMR();
                // Only keys "2" and "3" are read, and buckets for any other PHAN_UNG_CHA_ID are
                // skipped. When one of those keys has no bucket, its field keeps its default.
                foreach (var dichBenhBucket in response.Aggregations.Terms("PHAN_UNG_CHA_ID").Buckets)
                {
                    if (dichBenhBucket.Key == "2")
                    {
                        var dichBenhAgg = dichBenhBucket.Terms("THEO_DOI_SAU_TIEM_ID").Buckets;
                        // This counts sub-buckets, not documents, so matching documents that share
                        // one THEO_DOI_SAU_TIEM_ID count once. For example, five documents spread
                        // over three ids give 3. Ids beyond the 50000 sub-bucket limit are not
                        // counted.
                        resultBO.PU_NHE = dichBenhAgg.Count();
                    }
                    else if (dichBenhBucket.Key == "3")
                    {
                        var dichBenhAgg = dichBenhBucket.Terms("THEO_DOI_SAU_TIEM_ID").Buckets;
                        resultBO.PU_NANG = dichBenhAgg.Count();
                    }
                }

                return resultBO;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns one bool query whose clauses are joined with NEST's &amp;&amp; operator, so a
        /// document must match all of them. diaPhuongId arrives as an int from the caller and is
        /// used only in the COSO_ID branch.
        /// </summary>
        private QueryContainer BuildQueryContainerLichSuTiemPhanUngSauTiemMau0203(QueryContainerDescriptor<DoiTuongLichSuTiemBo> query, BaoCaoSearchBO searchBO, decimal diaPhuongId, short? loaiCoSo, bool congDon)
        {
            DateTime tuNgay;
            DateTime toiNgay;

            // Both dates must be in dd/MM/yyyy form. ParseExact throws on any other shape. That
            // exception reaches the caller's catch, which passes it on.
            tuNgay = DateTime.ParseExact(searchBO.TU_NGAY, "dd/MM/yyyy", null);

            // Both date bounds are read in the +07:00 zone, so the range covers whole local days.
            var queryContainer = query.DateRange(x => x
                .Field(fd => fd.NGAY_HEN_TIEM_MUI_SAU)
                .GreaterThanOrEquals(tuNgay)
                .TimeZone("+07:00"));

            // One day is added and the bound is exclusive, so the whole TOI_NGAY day is included.
            // A TOI_NGAY of day D admits times up to, but not including, the midnight that starts
            // D+1.
            toiNgay = DateTime.ParseExact(searchBO.TOI_NGAY, "dd/MM/yyyy", null).AddDays(1);

            queryContainer = queryContainer && query.DateRange(x => x
                .Field(fd => fd.NGAY_HEN_TIEM_MUI_SAU)
                .LessThan(toiNgay)
                .TimeZone("+07:00"));

            queryContainer = queryContainer && query.Term(p => p.Field(fd => fd.DIA_PHUONG_ID_PATH).Value(PropertyConstant.HA_NOI));

            //ton tai phan ung sau tiem
            queryContainer = queryContainer && query.Term(p => p
                .Field(field => field.IS_PHAN_UNG_SAU)
                .Value(true));

            // Sets a lower bound of 1 January of the year before TU_NGAY's year. A TU_NGAY in year
            // Y keeps people born on or after 1 January of Y-1, with no upper bound on birth date.
            DateTime tuNgaySinh = new DateTime(tuNgay.Year - 1, 1, 1);

            queryContainer = queryContainer && query.DateRange(x => x
                        .Field(fd => fd.NGAY_SINH)
                        .GreaterThanOrEquals(tuNgaySinh)
                        .TimeZone("+07:00"));

            // A LOAI_BAO_CAO above 0 adds a match on TINH_TRANG_HOAN_THANH_TIEM_CHUNG_ID.
            // Otherwise no filter is applied on that field.
            if (searchBO.LOAI_BAO_CAO > 0)
            {
                queryContainer = queryContainer && query.Term(p => p.Field(field => field.TINH_TRANG_HOAN_THANH_TIEM_CHUNG_ID).Value(searchBO.LOAI_BAO_CAO));
            }

            // Keeps a document unless both HUYEN and XA are true, because either one being false
            // satisfies the OR.
            queryContainer = queryContainer && (query.Term(p => p.Field(field => field.HUYEN).Value(false)) ||
                query.Term(p => p.Field(field => field.XA).Value(false)));

            // With congDon, a CAP_ID of 4, 3, 2 or 1 picks which name field must equal
            // TEN_BAO_CAO. Any other CAP_ID, including 0, adds no name or level filter in this
            // branch.
            if (congDon)
            {
                if (searchBO.CAP_ID == 4)
                {
                    queryContainer = queryContainer && query.Term(p => p.Field(fd => fd.TEN_BAO_CAO_SEARCH).Value(searchBO.TEN_BAO_CAO));
                    // LOAI_TY_LE 1 requires the level flag to be true. LOAI_TY_LE 2 negates that
                    // term, and as a bool must_not it also keeps documents where the flag is
                    // absent. Any other value adds no flag filter. The same pattern repeats for
                    // each level below.
                    if (searchBO.LOAI_TY_LE == 1)
                    {
                        queryContainer = queryContainer && query.Term(p => p.Field(fd => fd.CAP_TINH).Value(true));
                    }
                    else if (searchBO.LOAI_TY_LE == 2)
                    {
                        queryContainer = queryContainer && !query.Term(p => p.Field(fd => fd.CAP_TINH).Value(true));
                    }
                }
                else if (searchBO.CAP_ID == 3)
                {
                    queryContainer = queryContainer && query.Term(p => p.Field(fd => fd.TEN_HUYEN_SEARCH).Value(searchBO.TEN_BAO_CAO));
                    if (searchBO.LOAI_TY_LE == 1)
                    {
                        queryContainer = queryContainer && query.Term(p => p.Field(fd => fd.CAP_HUYEN).Value(true));
                    }
                    else if (searchBO.LOAI_TY_LE == 2)
                    {
                        queryContainer = queryContainer && !query.Term(p => p.Field(fd => fd.CAP_HUYEN).Value(true));
                    }

                }
                else if (searchBO.CAP_ID == 2)
                {
                    queryContainer = queryContainer && query.Term(p => p.Field(fd => fd.TEN_XA_SEARCH).Value(searchBO.TEN_BAO_CAO));
                    if (searchBO.LOAI_TY_LE == 1)
                    {
                        queryContainer = queryContainer && query.Term(p => p.Field(fd => fd.CAP_XA).Value(true));
                    }
                    else if (searchBO.LOAI_TY_LE == 2)
                    {
                        queryContainer = queryContainer && !query.Term(p => p.Field(fd => fd.CAP_XA).Value(true));
                    }

                }
                else if (searchBO.CAP_ID == 1)
                {
                    queryContainer = queryContainer && query.Term(p => p.Field(fd => fd.TEN_THON_PHO_SEARCH).Value(searchBO.TEN_BAO_CAO));
                    if (searchBO.LOAI_TY_LE == 1)
                    {
                        queryContainer = queryContainer && query.Term(p => p.Field(fd => fd.CAP_THON).Value(true));
                    }
                    else if (searchBO.LOAI_TY_LE == 2)
                    {
                        queryContainer = queryContainer && !query.Term(p => p.Field(fd => fd.CAP_THON).Value(true));
                    }
                }
            }
            else
            {
                // A null loaiCoSo fails this comparison, so only an explicit 0 takes the
                // name-field branch. Any other value, null included, filters by COSO_ID instead.
                if (loaiCoSo == 0)
                {
                    if (searchBO.CAP_ID == 4)
                    {
                        queryContainer = queryContainer && query.Term(p => p.Field(fd => fd.TEN_BAO_CAO_SEARCH).Value(searchBO.TEN_BAO_CAO));

                        if (searchBO.LOAI_TY_LE == 1)
                        {
                            queryContainer = queryContainer && query.Term(p => p.Field(fd => fd.CAP_TINH).Value(true));
                        }
                        else if (searchBO.LOAI_TY_LE == 2)
                        {
                            queryContainer = queryContainer && !query.Term(p => p.Field(fd => fd.CAP_TINH).Value(true));
                        }
                    }
                    else if (searchBO.CAP_ID == 3)
                    {
                        queryContainer = queryContainer && query.Term(p => p.Field(fd => fd.TEN_HUYEN_SEARCH).Value(searchBO.TEN_BAO_CAO));

                        if (searchBO.LOAI_TY_LE == 1)
                        {
                            queryContainer = queryContainer && query.Term(p => p.Field(fd => fd.CAP_HUYEN).Value(true));
                        }
                        else if (searchBO.LOAI_TY_LE == 2)
                        {
                            queryContainer = queryContainer && !query.Term(p => p.Field(fd => fd.CAP_HUYEN).Value(true));
                        }

                    }
                    else if (searchBO.CAP_ID == 2)
                    {
                        queryContainer = queryContainer && query.Term(p => p.Field(fd => fd.TEN_XA_SEARCH).Value(searchBO.TEN_BAO_CAO));

                        if (searchBO.LOAI_TY_LE == 1)
                        {
                            queryContainer = queryContainer && query.Term(p => p.Field(fd => fd.CAP_XA).Value(true));
                        }
                        else if (searchBO.LOAI_TY_LE == 2)
                        {
                            queryContainer = queryContainer && !query.Term(p => p.Field(fd => fd.CAP_XA).Value(true));
                        }

                    }
                    else if (searchBO.CAP_ID == 0 || searchBO.CAP_ID == 1)
                    {
                        queryContainer = queryContainer && query.Term(p => p.Field(fd => fd.TEN_THON_PHO_SEARCH).Value(searchBO.TEN_BAO_CAO));

                        if (searchBO.LOAI_TY_LE == 1)
                        {
                            queryContainer = queryContainer && query.Term(p => p.Field(fd => fd.CAP_THON).Value(true));
                        }
                        else if (searchBO.LOAI_TY_LE == 2)
                        {
                            queryContainer = queryContainer && !query.Term(p => p.Field(fd => fd.CAP_THON).Value(true));
                        }
                    }
                }
                else
                {
                    // diaPhuongId is compared with COSO_ID as a decimal.
                    queryContainer = queryContainer && query.Term(p => p.Field(fd => fd.COSO_ID).Value(diaPhuongId));
                }
            }

            return queryContainer;
        }

        #region UonVan

        /// <summary>
        /// Returns a UonVanPhuNu with only the SO_PNCT_UV fields set. The search has size 0, a
        /// filter from BuildQueryContainerLichSuTiemUVMau04, and a plain terms aggregation on
        /// SO_MUI_UONVAN.
        /// </summary>
        public async Task<UonVanPhuNu> LichSuTiemUVTheoDiaPhuongMau04Elastic(BaoCaoSearchBO searchBO, int diaPhuongId)
        {
            try
            {
                var defaultIndex = ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_LICH_SU_TIEM_INDEX].ToString();
                ElasticClient client = GetElasticClient();

                int PageSize = 0;

                // No Size is set on the terms aggregation, so Elasticsearch's default of ten
                // buckets, ordered by document count, applies. Keys outside those ten are not
                // added to any field.
                var response = client.Search<DoiTuongLichSuTiemBo>(s => s
                .Index(defaultIndex)
                .Size(PageSize)
                .Query(query =>
                {
                    return BuildQueryContainerLichSuTiemUVMau04(query, searchBO, diaPhuongId);
                })
                .Aggregations(a => a.Terms("SO_MUI_UV", tm => tm.Field(f => f.SO_MUI_UONVAN))));

                var resultBO = new UonVanPhuNu();

                // Keys "1" to "4" each fill their own field. Every other key, such as "0" or "7",
                // is added to SO_PNCT_UV5, so that line uses += while the others can assign, since
                // terms keys are unique. A bucket with no DocCount contributes 0.
                foreach (var item in response.Aggregations.Terms("SO_MUI_UV").Buckets)
                {
                    if (item.Key == "1")
                    {
                        resultBO.SO_PNCT_UV1 = item.DocCount.HasValue ? (int)item.DocCount.Value : 0;
                    }
                    else if (item.Key == "2")
                    {
                        resultBO.SO_PNCT_UV2 = item.DocCount.HasValue ? (int)item.DocCount.Value : 0;
                    }
                    else if (item.Key == "3")
                    {
                        resultBO.SO_PNCT_UV3 = item.DocCount.HasValue ? (int)item.DocCount.Value : 0;
                    }
                    else if (item.Key == "4")
                    {
                        resultBO.SO_PNCT_UV4 = item.DocCount.HasValue ? (int)item.DocCount.Value : 0;
                    }
                    else
                    {
                        resultBO.SO_PNCT_UV5 += item.DocCount.HasValue ? (int)item.DocCount.Value : 0;
                    }
                }

                return resultBO;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Counts women aged 15 to 35 by tetanus dose number, using the same query and aggregation
        /// as the pregnant-women count. Keys "1" and "2" get their own fields. Every other key is
        /// summed into SO_PN1535_UV3.
        /// </summary>
        public async Task<UonVanPhuNu> LichSuTiemUVPN1535TheoDiaPhuongMau04Elastic(BaoCaoSearchBO searchBO, int diaPhuongId)
        {
            try
            {
                var defaultIndex = ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_LICH_SU_TIEM_INDEX].ToString();
                ElasticClient client = GetElasticClient();

                int PageSize = 0;

                var response = client.Search<DoiTuongLichSuTiemBo>(s => s
                .Index(defaultIndex)
                .Size(PageSize)
                .Query(query =>
                {
                    return BuildQueryContainerLichSuTiemUVMau04(query, searchBO, diaPhuongId);
                })
                .Aggregations(a => a.Terms("SO_MUI_UV", tm => tm.Field(f => f.SO_MUI_UONVAN))));

                // Only the SO_PN1535_UV fields are set. If the index does not change between
                // calls, keys "1" and "2" give the same numbers as in
                // LichSuTiemUVTheoDiaPhuongMau04Elastic. The third field here then equals the sum
                // of that method's third, fourth and fifth fields.
                var resultBO = new UonVanPhuNu();

                foreach (var item in response.Aggregations.Terms("SO_MUI_UV").Buckets)
                {
                    if (item.Key == "1")
                    {
                        resultBO.SO_PN1535_UV1 = item.DocCount.HasValue ? (int)item.DocCount.Value : 0;
                    }
                    else if (item.Key == "2")
                    {
                        resultBO.SO_PN1535_UV2 = item.DocCount.HasValue ? (int)item.DocCount.Value : 0;
                    }
                    else
                    {
                        // Key "3" and every other key except "1" and "2", such as "0" or "5", are
                        // summed here. A missing DocCount adds 0.
                        resultBO.SO_PN1535_UV3 += item.DocCount.HasValue ? (int)item.DocCount.Value : 0;
                    }
                }

                return resultBO;
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion
    }
}
