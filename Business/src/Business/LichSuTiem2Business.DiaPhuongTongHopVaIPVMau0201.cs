/*
 * Reads lists of localities and facilities from the database, and counts IPV vaccination records
 * in an Elasticsearch index for a summary report. When congDon is false, the DIA_PHUONG_ID values
 * that the locality list gives for a CAP_ID are at the same level that the shared query builder
 * matches diaPhuongId against. The first search counts distinct subjects who have a third or later
 * IPV dose. The second search splits the matching records by dose order. A separate method sets a
 * send counter on the sync table.
 */
using Business.CommonBusiness;
using Business.CommonBusiness.BaoCao;
using Business.CommonBusiness.Elasticsearch;
using Business.CommonHelper;
using Dapper;
using Hl7.Fhir.Model;
using Model;
using Model.TCMR;
using Nest;
using NiisCore;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Configuration;
using System.Threading.Tasks;

namespace Business.Business
{
    public partial class LichSuTiem2Business : GenericBussiness<LICH_SU_TIEM_2>
    {
        /// <summary>
        /// Sets so_lan_gui on every sync row linked to the given id. It returns true whenever the
        /// statement runs without throwing, even if no row matched. Any exception is swallowed and
        /// reported only as false.
        /// </summary>
        public bool UpdateSoLanGuiLstImport(decimal lichSuTiemId, int soLanGui)
        {
            try
            {
                // The :name placeholders are bound by name from dyParam, so the two Add calls
                // below must use these exact names.
                var sql = @"
                       update lich_su_tiem_cv_sync_hssk set so_lan_gui = :soLanGui where lich_su_tiem_2_id = :lichSuTiemId
                        ";

                DynamicParameters dyParam = new DynamicParameters();
                dyParam.Add("lichSuTiemId", lichSuTiemId);
                dyParam.Add("soLanGui", soLanGui);

                Execute(sql, dyParam);

                return true;
            }
            catch
            {
                return false;
            }


        }

        /// <summary>
        /// Returns the rows to report on for level CAP_ID. CAP_ID 0 gives all provinces, 1 gives
        /// the provinces of a region, 2 the districts of a province, 3 the communes of a district,
        /// and any other value the single commune XA_ID. LOAI_CO_SO then chooses what comes back:
        /// -1 gives localities plus both kinds of child facility of CO_SO_ID, 1 or 2 gives only
        /// that kind of facility, and any other value gives only localities.
        /// </summary>
        public List<DSDiaPhuong> LayDanhSachDiaPhuongTongHopBaoCao(BaoCaoSearchBO searchBO)
        {
            string sqlTinh = " SELECT TINH_ID as DIA_PHUONG_ID, TENTINH as TEN_DIA_PHUONG, 0 as LOAI_CO_SO from TINH ";
            string sqlHuyen = " SELECT HUYEN_ID as DIA_PHUONG_ID, TENHUYEN as TEN_DIA_PHUONG, 0 as LOAI_CO_SO from HUYEN WHERE TINH_ID = :TINH_ID ";
            string sqlXa = " SELECT XA_ID as DIA_PHUONG_ID, TENXA as TEN_DIA_PHUONG, 0 as LOAI_CO_SO from XA WHERE HUYEN_ID = :HUYEN_ID ";
            string sqlXaDangKy = " SELECT XA_ID as DIA_PHUONG_ID, TENXA as  TEN_DIA_PHUONG, 0 as LOAI_CO_SO\r\n" +
                                 "                            FROM XA \r\n" +
                                 "                            WHERE XA_ID = :XA_ID";

            string sqlVungMien =
                " SELECT TINH_ID as DIA_PHUONG_ID, TENTINH as TEN_DIA_PHUONG, 0 as LOAI_CO_SO from TINH WHERE VUNG_MIEN = :VUNG_MIEN ";

            #region cosotiemchung

            // Facility rows carry phanloai as LOAI_CO_SO, while locality rows use the constant 0.
            // Callers can tell the two apart from that column, and the union can sort on it.
            string sqlCoDia = " select coso_id as DIA_PHUONG_ID, tencoso as TEN_DIA_PHUONG, phanloai as LOAI_CO_SO " +
                              " From cosotiemchung where is_active = 0 and phanloai  = 1 and coso_id_cha = :COSO_ID";

            string sqlCoDoan = " select coso_id as DIA_PHUONG_ID, tencoso as TEN_DIA_PHUONG, phanloai as LOAI_CO_SO " +
                               " From cosotiemchung where is_active = 0 and phanloai  = 2 and coso_id_cha = :COSO_ID";

            #endregion

            string sql = "";
            string sqlUnion = "";
            DynamicParameters dyParam = new DynamicParameters();
            if (searchBO.CAP_ID == 0)
            {
                sqlUnion = sqlTinh;
            }
            else if (searchBO.CAP_ID == 1)
            {
                sqlUnion = sqlVungMien;
            }
            else if (searchBO.CAP_ID == 2)
            {
                sqlUnion = sqlHuyen;
            }
            else if (searchBO.CAP_ID == 3)
            {
                sqlUnion = sqlXa;
            }
            else
            {
                sqlUnion = sqlXaDangKy;
            }

            // In the combined query, the outer ORDER BY LOAI_CO_SO puts localities (0) first, then
            // type-1 and then type-2 facilities, each ordered by id. The locality bind below
            // follows the same CAP_ID branching used to pick sqlUnion.
            if (searchBO.LOAI_CO_SO == -1)
            {
                sql = "SELECT DIA_PHUONG_ID, TEN_DIA_PHUONG, LOAI_CO_SO " +
                      " FROM ( " + sqlUnion + "  union all "
                          + sqlCoDia + " union all " + sqlCoDoan + " ) order by LOAI_CO_SO, DIA_PHUONG_ID";
                if (searchBO.CAP_ID == 1)
                {
                    dyParam.Add("VUNG_MIEN", searchBO.VUNG_MIEN_ID);
                }
                else if (searchBO.CAP_ID == 2)
                {
                    dyParam.Add("TINH_ID", searchBO.TINH_ID);
                }
                else if (searchBO.CAP_ID == 3)
                {
                    dyParam.Add("HUYEN_ID", searchBO.HUYEN_ID);
                }
                else
                {
                    dyParam.Add("XA_ID", searchBO.XA_ID);
                }

                dyParam.Add("COSO_ID", searchBO.CO_SO_ID);
            }
            else if (searchBO.LOAI_CO_SO == 1)
            {
                sql = sqlCoDia;
                dyParam.Add("COSO_ID", searchBO.CO_SO_ID);
            }
            else if (searchBO.LOAI_CO_SO == 2)
            {
                sql = sqlCoDoan;
                dyParam.Add("COSO_ID", searchBO.CO_SO_ID);
            }
            else
            {
                if (searchBO.CAP_ID == 0)
                {
                    sql = sqlTinh +
                          " ORDER BY TINH_ID  ";
                }
                else if (searchBO.CAP_ID == 1)
                {
                    sql = sqlVungMien +
                          " ORDER BY TINH_ID  ";
                    dyParam.Add("VUNG_MIEN", searchBO.VUNG_MIEN_ID);
                }
                else if (searchBO.CAP_ID == 2)
                {
                    sql = sqlHuyen +
                          " ORDER BY HUYEN_ID  ";
                    dyParam.Add("TINH_ID", searchBO.TINH_ID);
                }
                else if (searchBO.CAP_ID == 3)
                {
                    sql = sqlXa +
                          " ORDER BY XA_ID ";
                    dyParam.Add("HUYEN_ID", searchBO.HUYEN_ID);
                }
                else
                {
                    // Only the single-commune query gets no ORDER BY.
                    sql = sqlXaDangKy;
                    dyParam.Add("XA_ID", searchBO.XA_ID);
                }
            }

            // The column aliases DIA_PHUONG_ID, TEN_DIA_PHUONG and LOAI_CO_SO are what Dapper maps
            // onto DSDiaPhuong.
            var list = Query<DSDiaPhuong>(sql, dyParam).ToList();

            return list;
        }

        /// <summary>
        /// Counts the distinct subjects among matching records that have THU_TU_IPV of 3 or more,
        /// and stores the count in IPV3_PLUS. The other fields of the result keep their defaults.
        /// </summary>
        public async Task<TCTEVacXinCoBanTheoKhangNguyen> TimKiemDoiTuongLichSuTiemIPV3TheoDiaPhuongMau0201Elastic(BaoCaoSearchBO searchBO, int diaPhuongId, bool congDon = false)
        {
            try
            {
                var defaultIndex =
                    ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_LICH_SU_TIEM_INDEX].ToString();


                var client = GetElasticClient();
                var PageSize = 0;

                // The terms aggregation on the MA_DOI_TUONG keyword uses Size int.MaxValue, so
                // every distinct subject gets a bucket. The bucket count is therefore the number
                // of subjects, not of records. For example, one subject with order-3 and order-4
                // doses in range gives two records but one bucket.
                var response = client.Search<DoiTuongLichSuTiemBo>(s => s.

                                 #region query

                                 Query(p => BuildQueryContainerLichSuTiemIPV(p, searchBO, diaPhuongId, congDon, IPV3: true))

                                 #endregion

                                 #region aggregations

                                 .Aggregations(a => a
                                     .Terms("DOI_TUONG_ID", t => t.
                                         Field(ab => ab.MA_DOI_TUONG.Suffix("keyword")).Size(int.MaxValue)
                                     )
                                 )

                         #endregion
                         );

                TCTEVacXinCoBanTheoKhangNguyen tcTEVacXinCoBanTheoKhangNguyen = new TCTEVacXinCoBanTheoKhangNguyen();

                var doiTuongChuaLichSuTiemBoList = response.Aggregations.Terms("DOI_TUONG_ID").Buckets;


                var soCaDuocTiemIPV3Plus = doiTuongChuaLichSuTiemBoList.Count();
                tcTEVacXinCoBanTheoKhangNguyen.IPV3_PLUS = soCaDuocTiemIPV3Plus;

                return tcTEVacXinCoBanTheoKhangNguyen;
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// Splits matching IPV records by dose order into IPV1, IPV2 and IPV3_PLUS. The counts are
        /// document counts, so a subject with two records of the same order is counted twice.
        /// </summary>
        public async Task<TCTEVacXinCoBanTheoKhangNguyen> TimKiemDoiTuongLichSuTiemIPVTheoDiaPhuongMau0201Elastic(BaoCaoSearchBO searchBO, int diaPhuongId, bool congDon = false)
        {
            try
            {
                var defaultIndex =
                    ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_LICH_SU_TIEM_INDEX].ToString();


                var client = GetElasticClient();
                var PageSize = 0;

                var response = client.Search<DoiTuongLichSuTiemBo>(s => s.

                                 #region query

                                 Query(p => BuildQueryContainerLichSuTiemIPV(p, searchBO, diaPhuongId, congDon))

                                 #endregion

                                 #region aggregations

                                 .Aggregations(a => a
                                     .Terms("THU_TU_IPV", t => t.
                                         Field(ab => ab.THU_TU_IPV)
                                     )
                                 )

                         #endregion
                         );

                TCTEVacXinCoBanTheoKhangNguyen tcTEVacXinCoBanTheoKhangNguyen = new TCTEVacXinCoBanTheoKhangNguyen();

                var tienTrinhIPVTheoDoiTuong = response.Aggregations.Terms("THU_TU_IPV").Buckets;

                // Only the keys "1", "2" and "3" are read. Records of order 4 or more match the
                // query but are added nowhere, so IPV3_PLUS here holds only order-3 records,
                // unlike the subject count from the IPV3 method. A null DocCount gives 0, and a
                // missing key leaves its field at the default.
                foreach (var tienTrinh in tienTrinhIPVTheoDoiTuong)
                {
                    if (tienTrinh.Key == "1")
                        tcTEVacXinCoBanTheoKhangNguyen.IPV1 = tienTrinh.DocCount.HasValue ? (int)tienTrinh.DocCount : 0;
                    if (tienTrinh.Key == "2")
                        tcTEVacXinCoBanTheoKhangNguyen.IPV2 = tienTrinh.DocCount.HasValue ? (int)tienTrinh.DocCount : 0;
                    if (tienTrinh.Key == "3")
                        tcTEVacXinCoBanTheoKhangNguyen.IPV3_PLUS = tienTrinh.DocCount.HasValue ? (int)tienTrinh.DocCount : 0;
                }

                return tcTEVacXinCoBanTheoKhangNguyen;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the filter shared by both searches. It covers the injection date window, IPV
        /// equal to 1, dose order of at least 3 when IPV3 is set, a birth-date lower bound,
        /// LST_IS_ACTIVE equal to 0, and one location term. Each part is joined with &amp;=, so a
        /// document must satisfy all of them.
        /// </summary>
        private QueryContainer BuildQueryContainerLichSuTiemIPV(QueryContainerDescriptor<DoiTuongLichSuTiemBo> query,
            BaoCaoSearchBO searchBO, decimal diaPhuongId, bool congDon, bool IPV3 = false)
        {
            // Both dates must be in dd/MM/yyyy form. A bad or null string throws here, and the
            // calling search passes it on to its caller. The parsed value is
            // unspecified-kind, so ToUniversalTime treats it as server local time.
            DateTime tuNgay = DateTime.ParseExact(searchBO.TU_NGAY, "dd/MM/yyyy", null);

            // The lower bound is midnight at the start of TU_NGAY, inclusive.
            QueryContainer queryContainer =
                query.DateRange(r => r
                    .Field(f => f.NGAY_TIEM)
                                .GreaterThanOrEquals(tuNgay.ToUniversalTime()));

            DateTime denNgay = DateTime.ParseExact(searchBO.TOI_NGAY, "dd/MM/yyyy", null);
            // This makes the end day inclusive. The upper bound is midnight at the start of the
            // day after TOI_NGAY, and LessThan is used. A record at any time on TOI_NGAY matches,
            // but none from the following day does.
            var toiNgay = denNgay.AddDays(1);
            queryContainer &= query.DateRange(r => r
                    .Field(f => f.NGAY_TIEM)
                    .LessThan(toiNgay.ToUniversalTime()));

            // Keeps only records whose IPV field is 1. Without this, the dose-order terms would
            // also count records of other vaccines.
            queryContainer &= query.Term(t => t
                .Field(f => f.IPV)
                .Value(1));

            if (IPV3)
            {
                queryContainer &= query.Range(r => r
                .Field(f => f.THU_TU_IPV)
                .GreaterThanOrEquals(3));
            }

            // The birth-date lower bound is January 1 of the year before TU_NGAY's year. For
            // example, if TU_NGAY falls in year Y, only subjects born on or after January 1 of Y-1
            // are kept.
            DateTime tuNgaySinhLayDuLieu = new DateTime(tuNgay.Year - 1, 1, 1);

            queryContainer &= query.DateRange(r => r
                .Field(f => f.NGAY_SINH)
                .GreaterThanOrEquals(tuNgaySinhLayDuLieu.ToUniversalTime()));

            queryContainer &= query.Term(t => t
                .Field(f => f.LST_IS_ACTIVE)
                .Value(0));

            // With congDon set, the term uses searchBO's own id at CAP_ID's level, so the whole
            // searched area is counted and diaPhuongId is ignored. CAP_ID 0, or any value outside
            // 1 to 4, adds no location term, so the count spans every location.
            if (congDon)
            {
                if (searchBO.CAP_ID == 4)
                {
                    queryContainer &= query.Term(t => t
                        .Field(f => f.XA_DANG_KY_ID)
                        .Value(searchBO.XA_ID));
                }
                else if (searchBO.CAP_ID == 3)
                {
                    queryContainer &= query.Term(t => t
                        .Field(f => f.HUYEN_DANG_KY_ID)
                        .Value(searchBO.HUYEN_ID));
                }
                else if (searchBO.CAP_ID == 2)
                {
                    queryContainer &= query.Term(t => t
                        .Field(f => f.TINH_DANG_KY_ID)
                        .Value(searchBO.TINH_ID));
                }
                else if (searchBO.CAP_ID == 1)
                {
                    queryContainer &= query.Term(t => t
                        .Field(f => f.VUNG_MIEN_DANG_KY_ID)
                        .Value(searchBO.VUNG_MIEN_ID));
                }
            }
            else
            {
                // Without congDon, diaPhuongId is matched one level below CAP_ID, which is the
                // level that LayDanhSachDiaPhuongTongHopBaoCao lists. CAP_ID 3 matches it as a
                // commune, 2 as a district, and 0 or 1 as a province. CAP_ID 4 matches the commune
                // itself. Values outside 0 to 4 add no location term.
                if (searchBO.CAP_ID == 4)
                {
                    queryContainer &= query.Term(t => t
                        .Field(f => f.XA_DANG_KY_ID)
                        .Value(diaPhuongId));
                }
                else if (searchBO.CAP_ID == 3)
                {
                    queryContainer &= query.Term(t => t
                        .Field(f => f.XA_DANG_KY_ID)
                        .Value(diaPhuongId));
                }
                else if (searchBO.CAP_ID == 2)
                {
                    queryContainer &= query.Term(t => t
                        .Field(f => f.HUYEN_DANG_KY_ID)
                        .Value(diaPhuongId));
                }
                else if (searchBO.CAP_ID == 1 || searchBO.CAP_ID == 0)
                {
                    queryContainer &= query.Term(t => t
                        .Field(f => f.TINH_DANG_KY_ID)
                        .Value(diaPhuongId));
                }
            }

            return queryContainer;
        }

    }
}
