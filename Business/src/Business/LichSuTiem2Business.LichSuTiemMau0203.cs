/*
 * Adds three read paths to the partial class. One fetches a single injection record through raw
 * SQL. One lists a subject's injected doses of one vaccine through the Entity Framework context.
 * One counts doses per vaccine and dose number from an Elasticsearch index for the 02/03 report
 * forms. The counting method sends one search with size 0 and nested terms aggregations, and gets
 * its filter from the private query builder. The builder uses only the arguments it is given and
 * keeps no state between calls.
 */
using Business.CommonBusiness;
using Business.CommonBusiness.BaoCao;
using Business.CommonBusiness.Elasticsearch;
using Business.CommonBusiness.EHealth;
using Business.CommonBusiness.ThongKe;
using Business.CommonHelper;
using DAL.Mongo;
using Nest;
using Nest.JsonNetSerializer;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Web;
using Model;
using Model.TCMR;
using MongoDB.Bson;
using MongoDB.Driver;

namespace Business.Business
{
    public partial class LichSuTiem2Business : GenericBussiness<LICH_SU_TIEM_2>
    {
        /// <summary>
        /// Returns null when no active row has this id. Because subject, staff and facility come
        /// through left joins, a missing or inactive match there still returns the row, with those
        /// columns left null.
        /// </summary>
        public MuiTiemCovid GetKetQuaTiemDongBoByLichSuTiemId(decimal lichSuTiemId)
        {

            // The column aliases are chosen to match MuiTiemCovid property names, since the
            // mapping goes by name. Renaming an alias breaks the mapping for that property.
            string strSql = @"
                        select dt.doi_tuong_2_id doiTuongId
                                , dt.hssk_id patientId
                                , dt.ho_ten fullname
                                , dt.so_dien_thoai personalPhoneNumber
                                , dt.ngay_sinh ngay_sinh
                                , lst.lo_vacxin batchNumber
                                , cb.ten_can_bo doctorName
                                , cstc.ma_cskcb healthfacilitesId
                                , lst.ngay_tiem ngay_tiem
                                , cstc.tencoso injectionPlace
                        from lich_su_tiem_2 lst
                        left join doi_tuong_2_covid dt on lst.doi_tuong_id = dt.doi_tuong_2_id and dt.is_active = 0
                        left join can_bo cb on lst.can_bo_tiem = cb.can_bo_id and cb.is_active = 0
                        left join cosotiemchung cstc on lst.co_so_id = cstc.coso_id and cstc.is_active = 0
                        where lst.is_active = 0 
                        and lich_su_tiem_id = :lichSuTiemId
                        ";
          // The id is bound as the named parameter :lichSuTiemId rather than joined into the SQL
          // text.
          var param = new Dapper.DynamicParameters();
            param.Add("lichSuTiemId", lichSuTiemId);

           // FirstOrDefault keeps only the first row if the joins produce more than one.
           return  this.Query<MuiTiemCovid>(strSql, param).FirstOrDefault();

        }


        /// <summary>
        /// Returns null, not an empty list, when nothing matches, so callers must test for null
        /// before iterating.
        /// </summary>
        public List<LICH_SU_TIEM_2> GetListLichSuTiemByDoiTuongAndVacXin(decimal DoiTuongID, int vacXinID)
        {
            // The Where only builds the query. It runs against the database at each ToList call
            // below.
            var rs = context.LICH_SU_TIEM_2.Where(lst => lst.DOI_TUONG_ID == DoiTuongID
                                                         && lst.TRANG_THAI_MUI_TIEM == (int)UIConstant.TRANG_THAI_MUI_TIEM.DA_TIEM
                                                         && lst.VACXIN_ID == vacXinID
                                                         && lst.IS_ACTIVE == (int)DA_DONG_BO.CHUA_DONG_BO);
            // The count check runs the query once and the return runs it again, so rows written in
            // between can make the two results differ.
            if (rs == null || rs.ToList().Count == 0)
            {
                return null;
            }

            return rs.ToList();
        }

        /// <summary>
        /// Counts doses per vaccine and dose number for the 02/03 report forms; any failure in the
        /// search or the bucket reading is passed on to the caller.
        /// </summary>
        public async Task<TCTEMau02TCMR> TimKiemDoiTuongLichSuTiemTheoDiaPhuongMau0203Elastic(BaoCaoSearchBO searchBO, int diaPhuongId, short? loaiCoSo, bool congDon = false)
        {
            // The catch below only rethrows, so every exception keeps its original stack trace.
            try
            {
               
                    // If the app setting is missing, the indexer returns null and ToString throws
                    // before any search is sent.
                    string defaultIndex = ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_LICH_SU_TIEM_INDEX].ToString();
                    ElasticClient client = GetElasticClient();
                    // Size 0 asks the search for no documents, so only the aggregation buckets
                    // come back.
                    int PageSize = 0;
                    // Outer terms split matching records by VACXIN_ID, with size int.MaxValue so
                    // no vaccine bucket is cut off. Inner terms split each vaccine by
                    // THU_TU_MUI_TIEM with the default bucket size.
                    var response = client.Search<DoiTuongLichSuTiemBo>(
                        s => s
                        .Size(PageSize)
                        .Query(q => BuildQueryContainerLichSuTiemMau0203(q, searchBO, diaPhuongId, loaiCoSo, congDon))
                        .Aggregations(a => a
                            .Terms("VACXIN_ID", t => t
                                .Field(f => f.VACXIN_ID)
                                .Size(int.MaxValue)
                                .Aggregations(aa => aa
                                    .Terms("THU_TU_MUI_TIEM", tt => tt.Field(f => f.THU_TU_MUI_TIEM)))))
                        .Index(defaultIndex)
                    );

                    //Lay thong tin vacxin
                    var td = new TCTEMau02TCMR();
                    // Bucket keys come back as strings, so each vaccine and dose is matched by its
                    // string form. A vaccine absent from the results leaves its fields at their
                    // default values.
                    var terms = response.Aggregations.Terms("VACXIN_ID");
                    foreach (var item in terms.Buckets)
                    {
                        // Only dose "1" is read for this vaccine, and any other dose bucket is
                        // ignored.
                        if (item.Key == "2")
                        {
                            var BCG_Terms = item.Terms("THU_TU_MUI_TIEM");
                            foreach (var bcg_item in BCG_Terms.Buckets)
                            {
                                if (bcg_item.Key == "1")
                                {
                                    // DocCount is nullable and is cast from long to int, with null
                                    // read as 0.
                                    td.BCG = bcg_item.DocCount.HasValue ? (int)bcg_item.DocCount.Value : 0;
                                }
                            }
                        }
                        else if (item.Key == "4")
                        {
                            // Doses "1" to "3" fill OPV1 to OPV3. For example, buckets "1":120,
                            // "2":95, "3":80, "4":5 give OPV1=120, OPV2=95, OPV3=80, and the "4"
                            // bucket is dropped.
                            var BCG_Terms = item.Terms("THU_TU_MUI_TIEM");
                            foreach (var bcg_item in BCG_Terms.Buckets)
                            {
                                if (bcg_item.Key == "1")
                                {
                                    td.OPV1 = bcg_item.DocCount.HasValue ? (int)bcg_item.DocCount.Value : 0;
                                }
                                else if (bcg_item.Key == "2")
                                {
                                    td.OPV2 = bcg_item.DocCount.HasValue ? (int)bcg_item.DocCount.Value : 0;
                                }
                                else if (bcg_item.Key == "3")
                                {
                                    td.OPV3 = bcg_item.DocCount.HasValue ? (int)bcg_item.DocCount.Value : 0;
                                }
                            }
                        }
                        else if (item.Key == "52")
                        {
                            // Only dose "1" of this vaccine is counted, into IPV.
                            var BCG_Terms = item.Terms("THU_TU_MUI_TIEM");
                            foreach (var bcg_item in BCG_Terms.Buckets)
                            {
                                if (bcg_item.Key == "1")
                                {
                                    td.IPV = bcg_item.DocCount.HasValue ? (int)bcg_item.DocCount.Value : 0;
                                }
                            }
                        }else if (item.Key == "6")
                        {
                            // Only dose "1" of this vaccine is counted, into SOI1.
                            var SOI_Terms = item.Terms("THU_TU_MUI_TIEM");
                            foreach (var bcg_item in SOI_Terms.Buckets)
                            {
                                if (bcg_item.Key == "1")
                                {
                                    td.SOI1 = bcg_item.DocCount.HasValue ? (int)bcg_item.DocCount.Value : 0;
                                }
                            }
                        }
                    }

                    return td;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Starts from the injection date range and adds every later filter with &amp;=, which
        /// makes each one a required clause. The result is a single bool query that is the same for
        /// every report level. After that, one branch adds an area or facility filter chosen by
        /// congDon, loaiCoSo and CAP_ID.
        /// </summary>
        private QueryContainer BuildQueryContainerLichSuTiemMau0203(QueryContainerDescriptor<DoiTuongLichSuTiemBo> query, BaoCaoSearchBO searchBO, decimal diaPhuongId, short? loaiCoSo, bool congDon)
        {
            QueryContainer container;
            // The current time is read once, so the refuseDate bound is fixed for the whole query.
            var now = DateTime.Now;
            // Both dates must be in dd/MM/yyyy form; any other format throws here, and the caller
            // passes that on.
            DateTime tuNgay = DateTime.ParseExact(searchBO.TU_NGAY, "dd/MM/yyyy", null);
            // The upper bound is TOI_NGAY plus one day and is inclusive, so injections up to and
            // including midnight at the start of the following day match. Both bounds are read in
            // the +07:00 time zone.
            container = query.DateRange(dr => dr
                     .GreaterThanOrEquals(tuNgay)
                         .LessThanOrEquals(DateTime.ParseExact(searchBO.TOI_NGAY, "dd/MM/yyyy", null).AddDays(1))
                         .Field("injectionDate")
                         .TimeZone("+07:00")
                     );
            // A range query matches only documents that have the field, so records with no
            // refuseDate are excluded by this clause.
            container &= query.DateRange(dr => dr.LessThanOrEquals(now).Field("refuseDate"));
            container &= query.Term(m => m.Field(fld => fld.REFUSE_SESSION).Value(0));
            container &= query.Term(m => m.Field(fld => fld.INJECTED_SESSION).Value(0));
            container &= query.Term(m => m.Field(fld => fld.IS_ACTIVE).Value(1));

            // The birth date floor is 1 January of the year before TU_NGAY. For example, a TU_NGAY
            // in year Y keeps only subjects born on or after 1 January of Y-1.
            var tuNgaySinhLayDuLieu = new DateTime(tuNgay.Year - 1, 1, 1);
            container &= query.DateRange(dr => dr.GreaterThanOrEquals(tuNgaySinhLayDuLieu).Field("ngaySinh"));

            // A LOAI_BAO_CAO of zero or less adds no report-type filter.
            if (searchBO.LOAI_BAO_CAO > 0)
            {
                container &= query.Term(m => m.Field(fld => fld.LOAI_BAO_CAO).Value(searchBO.LOAI_BAO_CAO));
            }

            // The three status terms are joined with ||, so a record passes if its
            // MOI_TIEM_DU_2_THANG_NAM_CDC equals any one of them.
            container &= (query.Term(m => m.Field(fld => fld.MOI_TIEM_DU_2_THANG_NAM_CDC).Value(DAtoDC.PHAN_MEM)) ||
                        query.Term(m => m.Field(fld => fld.MOI_TIEM_DU_2_THANG_NAM_CDC).Value(DAtoDC.CHUA_DUYET)) ||
                        query.Term(m => m.Field(fld => fld.MOI_TIEM_DU_2_THANG_NAM_CDC).Value(DAtoDC.CDC_DA_DUYET)));

            // In the cumulative branch, no clause uses diaPhuongId. Records are selected by the
            // DA_LAY_HET_PHIEU_CUA_XA flag and the export flag for the level. A CAP_ID outside the
            // four levels listed adds nothing here.
            if (congDon)
            {
                if (searchBO.CAP_ID == (int)TuyenDoan.Huyen)
                {
                    container &= query.Term(m => m.Field(fld => fld.DA_LAY_HET_PHIEU_CUA_XA).Value(1));
                    // Total mode requires the level's export flag to equal 1. Detail mode negates
                    // that term, so it also keeps records where the flag is missing. Any other
                    // LOAI_TY_LE adds no export filter.
                    if (searchBO.LOAI_TY_LE == (int)LoaiTiLeMau0201.MAU_0201_TONG_TY_LE)
                    {
                        container &= query.Term(m => m.Field(fld => fld.EXPORT_MAU_02_01_TONG_HUYEN).Value(1));
                    }
                    else if (searchBO.LOAI_TY_LE == (int)LoaiTiLeMau0201.MAU_0201_CHI_TIET_TY_LE)
                    {
                        container &= !query.Term(m => m.Field(fld => fld.EXPORT_MAU_02_01_TONG_HUYEN).Value(1));
                    }
                }
                else if (searchBO.CAP_ID == (int)TuyenDoan.Xa)
                {
                    container &= query.Term(m => m.Field(fld => fld.DA_LAY_HET_PHIEU_CUA_XA).Value(1));
                    if (searchBO.LOAI_TY_LE == (int)LoaiTiLeMau0201.MAU_0201_TONG_TY_LE)
                    {
                        container &= query.Term(m => m.Field(fld => fld.EXPORT_MAU_02_01_TONG_XA).Value(1));
                    }
                    else if (searchBO.LOAI_TY_LE == (int)LoaiTiLeMau0201.MAU_0201_CHI_TIET_TY_LE)
                    {
                        container &= !query.Term(m => m.Field(fld => fld.EXPORT_MAU_02_01_TONG_XA).Value(1));
                    }
                }
                else if (searchBO.CAP_ID == (int)TuyenDoan.KhomPho)
                {
                    container &= query.Term(m => m.Field(fld => fld.DA_LAY_HET_PHIEU_CUA_XA).Value(1));
                    if (searchBO.LOAI_TY_LE == (int)LoaiTiLeMau0201.MAU_0201_TONG_TY_LE)
                    {
                        container &= query.Term(m => m.Field(fld => fld.EXPORT_MAU_02_01_TONG_KP).Value(1));
                    }
                    else if (searchBO.LOAI_TY_LE == (int)LoaiTiLeMau0201.MAU_0201_CHI_TIET_TY_LE)
                    {
                        container &= !query.Term(m => m.Field(fld => fld.EXPORT_MAU_02_01_TONG_KP).Value(1));
                    }
                }
                else if (searchBO.CAP_ID == (int)TuyenDoan.ToDan)
                {
                    container &= query.Term(m => m.Field(fld => fld.DA_LAY_HET_PHIEU_CUA_XA).Value(1));
                    if (searchBO.LOAI_TY_LE == (int)LoaiTiLeMau0201.MAU_0201_TONG_TY_LE)
                    {
                        container &= query.Term(m => m.Field(fld => fld.EXPORT_MAU_02_01_TONG_TODAN).Value(1));
                    }
                    else if (searchBO.LOAI_TY_LE == (int)LoaiTiLeMau0201.MAU_0201_CHI_TIET_TY_LE)
                    {
                        container &= !query.Term(m => m.Field(fld => fld.EXPORT_MAU_02_01_TONG_TODAN).Value(1));
                    }
                }
            }
            else
            {
                // A null loaiCoSo does not equal the constant, so it falls to the facility branch
                // below.
                if (loaiCoSo == (int)LoaiCoSoTag.TAT_CA_CO_SO)
                {
                    if (searchBO.CAP_ID == (int)TuyenDoan.Xa)
                    {
                        // At commune level, diaPhuongId is matched against WARD_ID, together with
                        // the commune export flag.
                        container &= query.Term(m => m.Field(fld => fld.WARD_ID).Value(diaPhuongId));
                        if (searchBO.LOAI_TY_LE == (int)LoaiTiLeMau0201.MAU_0201_TONG_TY_LE)
                        {
                            container &= query.Term(m => m.Field(fld => fld.EXPORT_MAU_02_01_TONG_XA).Value(1));
                        }
                        else if (searchBO.LOAI_TY_LE == (int)LoaiTiLeMau0201.MAU_0201_CHI_TIET_TY_LE)
                        {
                            container &= !query.Term(m => m.Field(fld => fld.EXPORT_MAU_02_01_TONG_XA).Value(1));
                        }
                    }
                    else if (searchBO.CAP_ID == (int)TuyenDoan.Huyen)
                    {
                        // At district level, diaPhuongId is matched against DISTRICT_ID, together
                        // with the district export flag.
                        container &= query.Term(m => m.Field(fld => fld.DISTRICT_ID).Value(diaPhuongId));
                        if (searchBO.LOAI_TY_LE == (int)LoaiTiLeMau0201.MAU_0201_TONG_TY_LE)
                        {
                            container &= query.Term(m => m.Field(fld => fld.EXPORT_MAU_02_01_TONG_HUYEN).Value(1));
                        }
                        else if (searchBO.LOAI_TY_LE == (int)LoaiTiLeMau0201.MAU_0201_CHI_TIET_TY_LE)
                        {
                            container &= !query.Term(m => m.Field(fld => fld.EXPORT_MAU_02_01_TONG_HUYEN).Value(1));
                        }
                    }
                    else if (searchBO.CAP_ID == (int)TuyenDoan.KhomPho)
                    {
                        // At this level, diaPhuongId is matched against KHOMPHO_ID, together with
                        // the KP export flag.
                        container &= query.Term(m => m.Field(fld => fld.KHOMPHO_ID).Value(diaPhuongId));
                        if (searchBO.LOAI_TY_LE == (int)LoaiTiLeMau0201.MAU_0201_TONG_TY_LE)
                        {
                            container &= query.Term(m => m.Field(fld => fld.EXPORT_MAU_02_01_TONG_KP).Value(1));
                        }
                        else if (searchBO.LOAI_TY_LE == (int)LoaiTiLeMau0201.MAU_0201_CHI_TIET_TY_LE)
                        {
                            container &= !query.Term(m => m.Field(fld => fld.EXPORT_MAU_02_01_TONG_KP).Value(1));
                        }
                    }
                    else if (searchBO.CAP_ID == (int)TuyenDoan.ToDan || searchBO.CAP_ID == (int)TuyenDoan.Tinh)
                    {
                        // Tinh filters by TINH_ID and ToDan by TODAN_ID. Both then share the TODAN
                        // export flag in the two checks below.
                        container &= searchBO.CAP_ID == (int)TuyenDoan.Tinh ? query.Term(m => m.Field(fld => fld.TINH_ID).Value(diaPhuongId)) : query.Term(m => m.Field(fld => fld.TODAN_ID).Value(diaPhuongId));
                        if (searchBO.LOAI_TY_LE == (int)LoaiTiLeMau0201.MAU_0201_TONG_TY_LE)
                        {
                            container &= query.Term(m => m.Field(fld => fld.EXPORT_MAU_02_01_TONG_TODAN).Value(1));
                        }
                        else if (searchBO.LOAI_TY_LE == (int)LoaiTiLeMau0201.MAU_0201_CHI_TIET_TY_LE)
                        {
                            container &= !query.Term(m => m.Field(fld => fld.EXPORT_MAU_02_01_TONG_TODAN).Value(1));
                        }
                    }
                }
                else
                {
                    // Here diaPhuongId is matched as a facility id against CO_SO_ID, and no export
                    // flag or area filter is added.
                    container &= query.Term(m => m.Field(fld => fld.CO_SO_ID).Value(diaPhuongId));
                }
            }

            // The container returned has every filter added above, combined as required clauses.
            return container;
        }

    }
}
