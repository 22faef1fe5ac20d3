/*
 * Builds three Elasticsearch aggregation requests over the vaccination-history index, each
 * counting nested KHANG_NGUYENs entries for one antigen id and dose order within a date window,
 * level and area. Each public method reads the index name from app settings and passes
 * BuildQueryContainerAdvanced to NEST as the query, so all three share one filter. Each asks for
 * zero hits and nests a filter/terms aggregation chain under the KHANG_NGUYENs path. It then walks
 * the returned buckets by the same names and copies the doc count of the matching dose bucket into
 * a new TCTEMau03TCMR. Each result carries only the fields that method's antigen fills.
 */
using Model.TCMR;
using System;
using System.Linq;
using System.Threading.Tasks;
using Business.CommonHelper;

namespace Business.Business
{
    public partial class LichSuTiem2Business : GenericBussiness<LICH_SU_TIEM_2>
    {
        /// <summary>
        /// Every condition is joined with &amp;, so a record must meet all of them: the injection
        /// date in the window, optionally the update date, the birth date, the lock flag, one of
        /// the nested KHANG_NGUYENs clauses, then a level filter and an area filter chosen from
        /// CAP_ID. A CAP_ID that matches none of the listed values adds no level or area term. NEST
        /// calls this through a lambda, so the container is built from searchBO and the other
        /// arguments as they are at that time.
        /// </summary>
        private Nest.QueryContainer BuildQueryContainerAdvanced(Nest.QueryContainerDescriptor<CommonBusiness.Elasticsearch.DoiTuongLichSuTiemBo> query, CommonBusiness.BaoCaoSearchBO searchBO, decimal diaPhuongId, bool congDon)
        {
            ///Build Query
            DateTime tuNgay = DateTime.ParseExact(searchBO.TU_NGAY, "dd/MM/yyyy", null);
            // The end date is pushed forward one day so that records from the whole last day
            // count. For example, TOI_NGAY "31/12/2023" becomes an upper bound of 01/01/2024
            // 00:00. ParseExact throws if either date is not in dd/MM/yyyy form, and the calling
            // methods pass that on.
            DateTime toiNgay = DateTime.ParseExact(searchBO.TOI_NGAY, "dd/MM/yyyy", null).AddDays(1);
            // Both bounds are inclusive, so a record stamped exactly 00:00 on the day after
            // TOI_NGAY also falls inside the window.
            Nest.QueryContainer result = query.DateRange(x => x.Field(fl => fl.NGAY_TIEM).GreaterThanOrEquals(tuNgay).LessThanOrEquals(toiNgay));
            // In cumulative mode the last-update date must fall in the same window as well, on top
            // of the injection date, so a record needs both dates inside it.
            if (congDon)
            {
                result = result & query.DateRange(x => x.Field(fl => fl.NGAY_CAP_NHAT).GreaterThanOrEquals(tuNgay).LessThanOrEquals(toiNgay));
            }

            // The birth-date floor is 1 January of the year before TU_NGAY's year, whatever month
            // the window starts in. TU_NGAY "15/03/2024" gives 01/01/2023, and children born from
            // then up to the end bound are kept.
            DateTime tuNgaySinhLayDuLieu = new DateTime(tuNgay.Year - 1, 1, 1);
            result = result & query.DateRange(x => x.Field(fl => fl.NGAY_SINH).GreaterThanOrEquals(tuNgaySinhLayDuLieu).LessThanOrEquals(toiNgay));


            // Only records whose per-area lock field, named by the constant, holds the string "0"
            // are kept.
            result = result & query.Term(x => x.Field(Constant.Elasticsearch.Field_DOI_TUONG_KHOA_SO_THEO_DP_TIEM).Value("0"));
            
            // A nested query tests its conditions inside a single KHANG_NGUYENs entry, so a record
            // passes when at least one of its entries meets any of these four branches joined by
            // |. Every branch requires DA_HUY "0", and each later branch adds DA_TIEM, CO_PHAN_UNG
            // and DUOC_KHAM_SANG_LOC values on that same entry.
            result = result & (query.Nested(x => x
                                                .Path("KHANG_NGUYENs")
                                                .Query(q => q.Term(m => m.Field("KHANG_NGUYENs.DA_HUY").Value("0")))
                                                ) |
                                query.Nested(x => x
                                                .Path("KHANG_NGUYENs")
                                                .Query(q => q.Term(m => m.Field("KHANG_NGUYENs.DA_HUY").Value("0"))
                                                        & q.Term(m => m.Field("KHANG_NGUYENs.DA_TIEM").Value("1")))
                                                ) |
                                query.Nested(x => x
                                                .Path("KHANG_NGUYENs")
                                                .Query(q => q.Term(m => m.Field("KHANG_NGUYENs.DA_HUY").Value("0"))
                                                        & q.Term(m => m.Field("KHANG_NGUYENs.DA_TIEM").Value("0"))
                                                        & q.Term(m => m.Field("KHANG_NGUYENs.CO_PHAN_UNG").Value("1"))
                                                        )
                                                ) |
                                query.Nested(x => x
                                                .Path("KHANG_NGUYENs")
                                                .Query(q => q.Term(n => n.Field("KHANG_NGUYENs.DA_HUY").Value("0"))
                                                        & q.Term(n => n.Field("KHANG_NGUYENs.DA_TIEM").Value("0"))
                                                        & q.Term(n => n.Field("KHANG_NGUYENs.CO_PHAN_UNG").Value("0"))
                                                        & q.Term(n => n.Field("KHANG_NGUYENs.DUOC_KHAM_SANG_LOC").Value("1")))
                                                )
                );

            //Nếu công dồn thì lọc lại theo cấp bản ghi, nếu không thì lấy đúng bản ghi theo cấp
            if (congDon)
            {
                //Cấp TW
                if (searchBO.CAP_ID == (int)Constant.WITHMENU_LEVEL.TUYEN_TW)
                {
                    // Cumulative mode filters on CAP_NGUOI_TIEM_ID and maps each menu level to its
                    // unit level, here TUYEN_TW to CapDonVi.TW. The three branches below follow
                    // the same pattern for TINH, HUYEN and XA.
                    result = result & query.Term(x => x.Field(fl => fl.CAP_NGUOI_TIEM_ID).Value(Constant.CapDonVi.TW));
                }
                else if (searchBO.CAP_ID == (int)Constant.WITHMENU_LEVEL.TUYEN_TINH)
                {
                    result = result & query.Term(x => x.Field(fl => fl.CAP_NGUOI_TIEM_ID).Value(Constant.CapDonVi.TINH));
                }
                else if (searchBO.CAP_ID == (int)Constant.WITHMENU_LEVEL.TUYEN_HUYEN)
                {
                    result = result & query.Term(x => x.Field(fl => fl.CAP_NGUOI_TIEM_ID).Value(Constant.CapDonVi.HUYEN));
                }
                else if (searchBO.CAP_ID == (int)Constant.WITHMENU_LEVEL.TUYEN_XA)
                {
                    result = result & query.Term(x => x.Field(fl => fl.CAP_NGUOI_TIEM_ID).Value(Constant.CapDonVi.XA));
                }
            }
            else
            {
                //Cấp TW
                if (searchBO.CAP_ID == (int)Constant.WITHMENU_LEVEL.TUYEN_TW)
                {
                    // Non-cumulative mode filters on CAP_GHI_NHAN_ID instead, with the same level
                    // mapping as the branch above.
                    result = result & query.Term(x => x.Field(fl2 => fl2.CAP_GHI_NHAN_ID).Value(Constant.CapDonVi.TW));
                }
                else if (searchBO.CAP_ID == (int)Constant.WITHMENU_LEVEL.TUYEN_TINH)
                {
                    result = result & query.Term(x => x.Field(fl2 => fl2.CAP_GHI_NHAN_ID).Value(Constant.CapDonVi.TINH));
                }
                else if (searchBO.CAP_ID == (int)Constant.WITHMENU_LEVEL.TUYEN_HUYEN)
                {
                    result = result & query.Term(x => x.Field(fl2 => fl2.CAP_GHI_NHAN_ID).Value(Constant.CapDonVi.HUYEN));
                }
                else if (searchBO.CAP_ID == (int)Constant.WITHMENU_LEVEL.TUYEN_XA || searchBO.CAP_ID == (int)Constant.WITHMENU_LEVEL.TRAM_Y_TE)
                {
                    // Only this mode also sends TRAM_Y_TE to the XA unit level. In cumulative mode
                    // a TRAM_Y_TE value gets no level term.
                    result = result & query.Term(x => x.Field(fl2 => fl2.CAP_GHI_NHAN_ID).Value(Constant.CapDonVi.XA));
                }
            }

            // The area, on the child's registered address: in cumulative mode the id on searchBO
            // at the level of CAP_ID, otherwise diaPhuongId at that level (CAP_ID 0 as a province).
            if (searchBO.CAP_ID == DefineVungMien.CapXa)
            {
                // Example: with CAP_ID equal to CapXa and congDon true, the term is XA_DANG_KY_ID
                // = searchBO.XA_ID. With congDon false it is XA_DANG_KY_ID = diaPhuongId.
                result = result & query.Term(x => x.Field(fl => fl.XA_DANG_KY_ID).Value(congDon ? searchBO.XA_ID : diaPhuongId));
            }
            else if (searchBO.CAP_ID == DefineVungMien.CapHuyen)
            {
                result = result & query.Term(x => x.Field(fl => fl.HUYEN_DANG_KY_ID).Value(congDon ? searchBO.HUYEN_ID : diaPhuongId));
            }
            else if (searchBO.CAP_ID == DefineVungMien.CapTinh || (!congDon && searchBO.CAP_ID == DefineVungMien.CapXa_CapTinh))
            {
                // The extra CapXa_CapTinh condition holds only when congDon is false. In that case
                // the province id filter takes diaPhuongId.
                result = result & query.Term(x => x.Field(fl => fl.TINH_DANG_KY_ID).Value(congDon ? searchBO.TINH_ID : diaPhuongId));
            }
            else if (searchBO.CAP_ID == DefineVungMien.CapKhuVuc)
            {
                result = result & query.Term(x => x.Field(fl => fl.VUNG_MIEN_DANG_KY_ID).Value(congDon ? searchBO.VUNG_MIEN_ID : diaPhuongId));
            }

            // NEST turns the chained & and | operators into bool must and should clauses. The
            // caller gets one combined container.
            return result;
        }

        /// <summary>
        /// Counts KHANG_NGUYENs entries with antigen id 8 and dose order 2 in records that match
        /// BuildQueryContainerAdvanced, and returns the count in MR_CS. The int diaPhuongId widens
        /// to the decimal the query builder takes.
        /// </summary>
        public async Task<CommonBusiness.TCTEMau03TCMR>
            TimKiemDoiTuongLichSuTiemSoi2TheoDiaPhuongMau0303Elastic
            (
                CommonBusiness.BaoCaoSearchBO searchBO,
                int diaPhuongId,
                short? loaiCoSo,
                int LoaiDuLieu,
                bool congDon = false
            )
        {
            // Any exception, whether from config lookup, date parsing, the search or reading the
            // aggregations, is passed on to the caller.
            try
            {
                // Indexing AppSettings with a key that is not configured gives null, so ToString
                // then throws a NullReferenceException, which reaches the caller through the
                // rethrow.
                string defaultIndex = System.Configuration.ConfigurationManager
                    .AppSettings[CommonHelper.Constant.ELASTICSEARCH_DEFAULT_LICH_SU_TIEM_INDEX].ToString();
                var client = GetElasticClient();

                // Size 0 returns no hit documents. Only the aggregation counts are read from the
                // response.
                int PageSize = 0;

                // The lambda is handed straight to Query, so the filter is built from the current
                // arguments when NEST builds the request.
                Func<Nest.QueryContainerDescriptor<CommonBusiness.Elasticsearch.DoiTuongLichSuTiemBo>,
                    Nest.QueryContainer> queryFilter = query => BuildQueryContainerAdvanced(query, searchBO, diaPhuongId,
                        congDon);
                // The aggregation chain steps into the KHANG_NGUYENs entries and keeps those with
                // antigen id 8, then buckets them by antigen id. It keeps dose order 2 and buckets
                // by dose order, with a sub-filter for entries whose NGAY_TIEM_CHUNG exists.
                // Counts are of nested entries, so one record with two matching entries adds two.
                var response = client
                    .Search<CommonBusiness.Elasticsearch.DoiTuongLichSuTiemBo>
                    (
                        s => s.Index(defaultIndex)
                            .Query(queryFilter)
                            .Size(PageSize)
                            .Aggregations(x => x
                                .Nested("GroupNested", gc => gc
                                    .Path("KHANG_NGUYENs")
                                    .Aggregations(c1 => c1
                                        .Filter("filter_khang_nguyen_id",
                                            s2 => s2.Filter(q2 => q2.Term(k2 => k2.Field("KHANG_NGUYENs.KHANG_NGUYEN_ID")
                                                .Value(8))) //Get All DT_NHAN_TIEM_CHUNG have KHANG_NGUYEN_ID = 8
                                            .Aggregations(n1 => n1.Terms("KHANG_NGUYEN_ID",
                                                a => a.Field("KHANG_NGUYENs.KHANG_NGUYEN_ID") //Get All DT_NHAN_TIEM_CHUNG
                                                    .Aggregations(c2 => c2
                                                        .Filter("filter_thu_tu_mui_tiem",
                                                            s3 => s3.Filter(q3 =>
                                                                q3.Term(k3 =>
                                                                    k3.Field("KHANG_NGUYENs.THU_TU_MUI_TIEM_KHANG_NGUYEN")
                                                                        .Value(2))) //Get All DT_NHAN_TIEM_CHUNG have THU_TU_MUI_TIEM_KHANG_NGUYEN = 2
                                                            .Aggregations(n3 => n3.Terms("THU_TU_MUI_TIEM_KHANG_NGUYEN",
                                                                m3 => m3.Field("KHANG_NGUYENs.THU_TU_MUI_TIEM_KHANG_NGUYEN") //Get All DT_NHAN_TIEM_CHUNG
                                                                    .Aggregations(c3 => c3
                                                                        .Filter("filter_khang_nguyen_da_tiem",
                                                                            s4 => s4.Filter(q4 =>
                                                                                q4.Exists(k4 =>
                                                                                    k4.Field("KHANG_NGUYENs.NGAY_TIEM_CHUNG") //Check KHANG_NGUYENs.NGAY_TIEM_CHUNG is not null to get the KhangNguyen was vaccinated
                                                                                        ))
                                                                        )
                                                                    ))))))))))));

                // This object starts empty. MR_CS is set only if the expected buckets come back;
                // otherwise it keeps the type's default.
                var mau03tctCS = new CommonBusiness.TCTEMau03TCMR();

                // The bucket names read here must match the names given in the aggregation
                // request. Renaming either side makes the lookup fail, and the catch passes that
                // on.
                var records = response.Aggregations.Nested("GroupNested");
                // Terms keys for these numeric fields come back as strings, which is why the loop
                // below compares against "8".
                var groups = records.Filter("filter_khang_nguyen_id").Terms("KHANG_NGUYEN_ID")
                    .Buckets;
                foreach (Nest.KeyedBucket<string> group in groups)
                {
                    // The filter above leaves only entries with id 8, and this key check picks
                    // that bucket before its dose buckets are read.
                    if(group.Key == "8")
                    {
                        var groups1 = group.Filter("filter_thu_tu_mui_tiem").Terms("THU_TU_MUI_TIEM_KHANG_NGUYEN")
                            .Buckets;
                        foreach (Nest.KeyedBucket<string> group1 in groups1)
                        {
                            if (group1.Key == "2")
                            {
                                // The value read is the dose bucket's own doc count. For example,
                                // 120 entries with dose order 2 give MR_CS = 120, and a missing
                                // DocCount gives 0.
                                mau03tctCS.MR_CS = group1.DocCount.HasValue ? (int)group1.DocCount.Value : 0;
                            }
                        }
                    }
                }

                // The object is returned whether or not the buckets matched. A window with no
                // matching entries yields an object with MR_CS unset rather than null.
                return mau03tctCS;
            }
            catch (Exception ex)
            {
                // A bare throw keeps the original stack trace of the exception.
                throw;
            }
        }

        /// <summary>
        /// Uses the same request shape and bucket walk as the method above, but for antigen id 290
        /// and dose order 4, and returns the count in DPT4_CS.
        /// </summary>
        public async Task<CommonBusiness.TCTEMau03TCMR>
           TimKiemDoiTuongLichSuTiemDPT4TheoDiaPhuongMau0303Elastic
           (
               CommonBusiness.BaoCaoSearchBO searchBO,
               int diaPhuongId,
               short? loaiCoSo,
               int LoaiDuLieu,
               bool congDon = false
           )
        {
            try
            {
                string defaultIndex = System.Configuration.ConfigurationManager
                    .AppSettings[CommonHelper.Constant.ELASTICSEARCH_DEFAULT_LICH_SU_TIEM_INDEX].ToString();
                var client = GetElasticClient();

                int PageSize = 0;

                Func<Nest.QueryContainerDescriptor<CommonBusiness.Elasticsearch.DoiTuongLichSuTiemBo>,
                    Nest.QueryContainer> queryFilter = query => BuildQueryContainerAdvanced(query, searchBO, diaPhuongId,
                       congDon);
                // Only the two filter values differ from the previous request. The aggregation
                // names are the same, so the reading code below changes only in the keys it
                // compares.
                var response = client
                    .Search<CommonBusiness.Elasticsearch.DoiTuongLichSuTiemBo>
                    (
                        s => s.Index(defaultIndex)
                           .Query(queryFilter)
                           .Size(PageSize)
                           .Aggregations(x => x
                               .Nested("GroupNested", gc => gc
                               .Path("KHANG_NGUYENs")
                               .Aggregations(c1 => c1
                                   .Filter("filter_khang_nguyen_id",
                                       s2 => s2.Filter(q2 => q2.Term(k2 => k2.Field("KHANG_NGUYENs.KHANG_NGUYEN_ID")
                                           .Value(290))) //Get All DT_NHAN_TIEM_CHUNG have KHANG_NGUYEN_ID = 290
                                       .Aggregations(n1 => n1.Terms("KHANG_NGUYEN_ID",
                                           a => a.Field("KHANG_NGUYENs.KHANG_NGUYEN_ID") //Get All DT_NHAN_TIEM_CHUNG
                                               .Aggregations(c2 => c2
                                                   .Filter("filter_thu_tu_mui_tiem",
                                                       s3 => s3.Filter(q3 =>
                                                           q3.Term(k3 =>
                                                               k3.Field("KHANG_NGUYENs.THU_TU_MUI_TIEM_KHANG_NGUYEN")
                                                                   .Value(4))) //Get All DT_NHAN_TIEM_CHUNG have THU_TU_MUI_TIEM_KHANG_NGUYEN = 4
                                                       .Aggregations(n3 => n3.Terms("THU_TU_MUI_TIEM_KHANG_NGUYEN",
                                                           m3 => m3.Field("KHANG_NGUYENs.THU_TU_MUI_TIEM_KHANG_NGUYEN") //Get All DT_NHAN_TIEM_CHUNG
                                                               .Aggregations(c3 => c3
                                                                   .Filter("filter_khang_nguyen_da_tiem",
                                                                       s4 => s4.Filter(q4 =>
                                                                           q4.Exists(k4 =>
                                                                               k4.Field("KHANG_NGUYENs.NGAY_TIEM_CHUNG") //Check KHANG_NGUYENs.NGAY_TIEM_CHUNG is not null to get the KhangNguyen was vaccinated
                                                                                   ))
                                                                   )
                                                               ))))))))))));

                var mau03tctDPT4 = new CommonBusiness.TCTEMau03TCMR();

                var records = response.Aggregations.Nested("GroupNested");
                var groups = records.Filter("filter_khang_nguyen_id").Terms("KHANG_NGUYEN_ID")
                    .Buckets;
                foreach (Nest.KeyedBucket<string> group in groups)
                {
                    // Antigen keys arrive as strings, so the id 290 is matched as "290".
                    if (group.Key == "290")
                    {
                        var groups1 = group.Filter("filter_thu_tu_mui_tiem").Terms("THU_TU_MUI_TIEM_KHANG_NGUYEN")
                            .Buckets;
                        foreach (Nest.KeyedBucket<string> group1 in groups1)
                        {
                            if (group1.Key == "4")
                            {
                                // Example: a dose-4 bucket with DocCount 57 sets DPT4_CS to 57. If
                                // no dose-4 bucket comes back, DPT4_CS stays at its default.
                                mau03tctDPT4.DPT4_CS = group1.DocCount.HasValue ? (int)group1.DocCount.Value : 0;
                            }
                        }
                    }
                }

                return mau03tctDPT4;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Counts antigen id 9 entries by their THU_TU_MUI_VNNB value 1, 2 or 3, and stores the
        /// three counts in VNNB1_CS, VNNB2_CS and VNNB3_CS.
        /// </summary>
        public async Task<CommonBusiness.TCTEMau03TCMR>
            TimKiemDoiTuongLichSuTiemVNNBTheoDiaPhuongMau0303Elastic
            (
                CommonBusiness.BaoCaoSearchBO searchBO,
                int diaPhuongId,
                short? loaiCoSo,
                int LoaiDuLieu,
                bool congDon = false
            )
        {
            try
            {
                string defaultIndex = System.Configuration.ConfigurationManager
                    .AppSettings[CommonHelper.Constant.ELASTICSEARCH_DEFAULT_LICH_SU_TIEM_INDEX].ToString();
                var client = GetElasticClient();

                int PageSize = 0;

                Func<Nest.QueryContainerDescriptor<CommonBusiness.Elasticsearch.DoiTuongLichSuTiemBo>,
                    Nest.QueryContainer> queryFilter = query => BuildQueryContainerAdvanced(query, searchBO, diaPhuongId,
                       congDon);
                // Unlike the other two requests, the dose filter here is a terms query on
                // THU_TU_MUI_VNNB that matches any of 1, 2 or 3. The terms aggregation under it
                // splits those entries into one bucket per value.
                var response = client
                    .Search<CommonBusiness.Elasticsearch.DoiTuongLichSuTiemBo>
                    (
                        s => s.Index(defaultIndex)
                           .Query(queryFilter)
                           .Size(PageSize)
                           .Aggregations(x => x
                               .Nested("GroupNested", gc => gc
                               .Path("KHANG_NGUYENs")
                               .Aggregations(c1 => c1
                                   .Filter("filter_khang_nguyen_id",
                                       s2 => s2.Filter(q2 => q2.Term(k2 => k2.Field("KHANG_NGUYENs.KHANG_NGUYEN_ID")
                                           .Value(9))) //Get All DT_NHAN_TIEM_CHUNG have KHANG_NGUYEN_ID = 9
                                       .Aggregations(n1 => n1.Terms("KHANG_NGUYEN_ID",
                                           a => a.Field("KHANG_NGUYENs.KHANG_NGUYEN_ID") //Get All DT_NHAN_TIEM_CHUNG
                                               .Aggregations(c3 => c3
                                                   .Filter("filter_khang_nguyen_da_tiem",
                                                       s4 => s4.Filter(q4 =>
                                                           q4.Exists(k4 =>
                                                               k4.Field("KHANG_NGUYENs.NGAY_TIEM_CHUNG") //Check KHANG_NGUYENs.NGAY_TIEM_CHUNG is not null to get the KhangNguyen was vaccinated
                                                                   ))
                                                   )
                                               ).Aggregations(c2 => c2
                                                   .Filter("filter_thu_tu_mui_tiem",
                                                       s3 => s3.Filter(q3 =>
                                                           q3.Terms(k3 =>
                                                               k3.Field("KHANG_NGUYENs.THU_TU_MUI_VNNB")
                                                                   .Terms(1, 2, 3))) //Get All DT_NHAN_TIEM_CHUNG have THU_TU_MUI_VNNB in 1, 2, 3
                                                       .Aggregations(n3 => n3.Terms("THU_TU_MUI_VNNB",
                                                           m3 => m3.Field("KHANG_NGUYENs.THU_TU_MUI_VNNB") //Get All DT_NHAN_TIEM_CHUNG
                                                               
                                                               )))))

                                       ))))));

                var mau03tctVNNB = new CommonBusiness.TCTEMau03TCMR();

                var records = response.Aggregations.Nested("GroupNested");
                var groups = records.Filter("filter_khang_nguyen_id").Terms("KHANG_NGUYEN_ID")
                    .Buckets;
                foreach (Nest.KeyedBucket<string> group in groups)
                {
                    if (group.Key == "9")
                    {
                        // The bucket name read here is THU_TU_MUI_VNNB. It must match the terms
                        // aggregation in this request, not the THU_TU_MUI_TIEM_KHANG_NGUYEN name
                        // the other two methods use.
                        var groups1 = group.Filter("filter_thu_tu_mui_tiem").Terms("THU_TU_MUI_VNNB")
                            .Buckets;
                        foreach (Nest.KeyedBucket<string> group1 in groups1)
                        {
                            // Each dose bucket fills its own field: keys "1", "2" and "3" go to
                            // VNNB1_CS, VNNB2_CS and VNNB3_CS. A value that returns no bucket
                            // leaves its field unset.
                            if (group1.Key == "1")
                            {
                                mau03tctVNNB.VNNB1_CS = group1.DocCount.HasValue ? (int)group1.DocCount.Value : 0;
                            }
                            else if (group1.Key == "2")
                            {
                                mau03tctVNNB.VNNB2_CS = group1.DocCount.HasValue ? (int)group1.DocCount.Value : 0;
                            }
                            else if (group1.Key == "3")
                            {
                                mau03tctVNNB.VNNB3_CS = group1.DocCount.HasValue ? (int)group1.DocCount.Value : 0;
                            }
                        }
                    }
                }

                // Only the three VNNB fields can be filled here. The other fields of the object
                // stay at their defaults.
                return mau03tctVNNB;
            }
            catch(Exception ex)
            {
                // The rethrow keeps the stack trace of any failure from the config lookup, the
                // search or the bucket lookups.
                throw;
            }
        }
    }
}
