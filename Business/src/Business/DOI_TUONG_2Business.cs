/*
 * Builds filtered, paged and sorted searches over the doi_tuong_2 Elasticsearch index and wraps
 * the hits in a result object. It also reads single DOI_TUONG_2 records, either mapped into a
 * KhaiSinhNhanhInfo or as their pregnancy-history rows fetched with Dapper. A date-range Excel
 * listing is passed on to MeService after its date strings are parsed. A second class sets a
 * VERSION_REDIS flag on a DOI_TUONG_2 row with raw SQL. The methods share no state beyond the
 * contexts and database type inherited from GenericBussiness.
 */
using DAL;
using System.Collections.Generic;
using System.Linq;
using Model.TCMR;
using System;
using System.Xml.Serialization;
using Model;
using System.Data;
using Dapper;
using AutoMapper;
using Business.CommonBusiness;
using Nest;
using Business.CommonBusiness.Elasticsearch;

namespace Business.Business
{
    public class DoiTuong2Business : GenericBussiness<Model.TCMR.DOI_TUONG_2>
    {
        /// <summary>
        /// Assembles one BoolQuery from the search fields, excludes codes beginning with "84." when
        /// asked, sorts by confirmation date and hands paging to CommonES.SearchWithPaging.
        /// </summary>
        public RestResultLayDanhSachDoiTuongBO<List<DoiTuongBO>> LayDsDoiTuongElasticsearch(SearchDoiTuongBO searchBO)
        {
            var ago10month = DateTime.Now.AddMonths(-10);
            var DateNow = DateTime.Now;
            // MaDoiTuong may be null; it then stays null and its filter is dropped.
            searchBO.MaDoiTuong = searchBO.MaDoiTuong?.Trim();
            #region Query
            var query = new BoolQuery();
            #region Datatable
            // NEST treats a term query whose value is null as conditionless and leaves it out of
            // the bool query, so any of these six ids left null does not narrow the search.
            var must = new List<QueryContainer>
                {
                    Query<DoiTuongBO>.Term(t => t.Field(f => f.TINH_DANG_KY_ID).Value(searchBO.TinhId)),
                    Query<DoiTuongBO>.Term(t => t.Field(f => f.HUYEN_DANG_KY_ID).Value(searchBO.HuyenId)),
                    Query<DoiTuongBO>.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(searchBO.XaId)),
                    Query<DoiTuongBO>.Term(t => t.Field(f => f.THON_AP_DANG_KY_ID).Value(searchBO.ThonApId)),
                    Query<DoiTuongBO>.Term(t => t.Field(f => f.DAN_TOC_ID).Value(searchBO.DanTocId)),
                    Query<DoiTuongBO>.Term(t => t.Field(f => f.MA_DOI_TUONG).Value(searchBO.MaDoiTuong?.Trim()))
                };

            if (!string.IsNullOrEmpty(searchBO.TenDoiTuong))
            {
                // The name goes through ConvertToUnSign before matching the HO_TEN_EN field as a
                // phrase, so its words must appear in that order and next to each other. The
                // mother, father and guardian names below follow the same rule.
                must.Add(Query<DoiTuongBO>.MatchPhrase(m => m.Field(f => f.HO_TEN_EN).Query(CommonHelper.CommonConvert.ConvertToUnSign(searchBO.TenDoiTuong))));
            }

            if (!string.IsNullOrEmpty(searchBO.TenMe))
            {
                must.Add(Query<DoiTuongBO>.MatchPhrase(m => m.Field(f => f.TEN_ME_EN).Query(CommonHelper.CommonConvert.ConvertToUnSign(searchBO.TenMe))));
            }

            if (!string.IsNullOrEmpty(searchBO.TenBo))
            {
                must.Add(Query<DoiTuongBO>.MatchPhrase(m => m.Field(f => f.TEN_BO_EN).Query(CommonHelper.CommonConvert.ConvertToUnSign(searchBO.TenBo))));
            }

            if (!string.IsNullOrEmpty(searchBO.TenNguoiGiamHo))
            {
                must.Add(Query<DoiTuongBO>.MatchPhrase(m => m.Field(f => f.TEN_NGUOI_BAO_HO_EN).Query(CommonHelper.CommonConvert.ConvertToUnSign(searchBO.TenNguoiGiamHo))));
            }

            if (!string.IsNullOrEmpty(searchBO.MaDinhDanh))
            {
                // Unlike MaDoiTuong and SoDienThoai, this identifier is not trimmed, so
                // surrounding spaces make the exact term miss.
                must.Add(Query<DoiTuongBO>.Term(m => m.Field(f => f.MA_DINH_DANH).Value(searchBO.MaDinhDanh)));
            }

            // The four phone terms are combined as one Must clause, so at least one of the four
            // phone fields has to hold the trimmed number.
            if (!string.IsNullOrEmpty(searchBO.SoDienThoai))
            {
                must.Add(Query<DoiTuongBO>.Term(m => m.Field(f => f.SO_DIEN_THOAI).Value(searchBO.SoDienThoai.Trim()))
                    || Query<DoiTuongBO>.Term(m => m.Field(f => f.DIEN_THOAI_ME).Value(searchBO.SoDienThoai.Trim()))
                    || Query<DoiTuongBO>.Term(m => m.Field(f => f.DIEN_THOAI_BO).Value(searchBO.SoDienThoai.Trim()))
                    || Query<DoiTuongBO>.Term(m => m.Field(f => f.DIEN_THOAI_NGUOI_BAO_HO).Value(searchBO.SoDienThoai.Trim())));

            }

            // Both flags must equal the string "0" for the pregnancy filters to apply. A null flag
            // or any other value skips them.
            if (searchBO.IsSDTCoDauHoaThanhKhongDau == "0" && searchBO.IsSDTKhongDauHoaThanhCoDau == "0")
            {
                if (!string.IsNullOrEmpty(searchBO.LichSuMangThai))
                {
                    // Any non-empty LichSuMangThai turns on both ranges: the pregnancy date must
                    // fall within the ten months before now, and the baby's birth date must be now
                    // or later. First() only names the nested path for NEST and does not pick an
                    // element.
                    must.Add(Query<DoiTuongBO>.DateRange(n => n.Field(x => x.LICH_SU_MANG_THAI.First().NGAY_MANG_THAI).GreaterThanOrEquals(ago10month.ToUniversalTime())));

                    must.Add(Query<DoiTuongBO>.DateRange(n => n.Field(x => x.LICH_SU_MANG_THAI.First().NGAY_SINH_EM_BE).GreaterThanOrEquals(DateNow.ToUniversalTime())));
                }

            }

            query.Must = must;

            #endregion

            // When the flag is false, records whose ma_doi_tuong starts with "84." are removed
            // after the Must clauses have matched.
            if (searchBO.IsDoiTuongCoMaMe == false)
            {
                query.MustNot = new List<QueryContainer>
                {
                    new PrefixQuery
                    {
                        Field = "ma_doi_tuong",
                        Value = "84."
                    }
                };
            }

            var sort = new List<ISort>();
            // Newest ngay_xac_nhan_sinh comes first, and no secondary sort breaks ties.
            sort.Add(new SortField { Field = "ngay_xac_nhan_sinh", Order = SortOrder.Descending });

            // CurrenPage is treated as 1-based. For example, page 3 with PageSize 20 passes
            // PageIndex 2. IsToCount asks for the total so totalData can be filled.
            var param = new ParamSearchES
            {
                Index = "doi_tuong_2",
                PageIndex = searchBO.CurrenPage - 1,
                PageSize = searchBO.PageSize,
                Query = query,
                Sorts = sort,
                IsToCount = true,
                IsToHighlight = false
            };

            var search = CommonES.SearchWithPaging<DoiTuongBO>(param);
            var result = new RestResultLayDanhSachDoiTuongBO<List<DoiTuongBO>>();

            // With no hits, success keeps its default and totalData is not set, but dataSearch is
            // still an empty list rather than null.
            if (search.HasValues)
            {
                result.totalData = search.TotalItems;
                result.dataSearch = search.Value.ToList();
                result.success = true;
            }
            else
            {
                result.dataSearch = new List<DoiTuongBO>();
            }

            return result;

            #endregion
        }
        /// <summary>
        /// Each date string is either empty or in day/month/year form with a two-digit day and
        /// month. An empty string leaves the default DateTime, while any other format makes
        /// ParseExact throw.
        /// </summary>
        public DataTable LoadDanhSachXacNhanThongTinSauKhiXoaThongTinExcel(ref UserInfoBO userinfo, ref string errorMessage, string tungay, string denngay, int huyen, int xa, int thonApId)
        {
            MeService meServices = new MeService();
            DateTime tungay_cn = new DateTime();
            // A null string is not equal to "", so it reaches ParseExact and throws instead of
            // falling back to the default.
            if (tungay != "") tungay_cn = DateTime.ParseExact(tungay, "dd/MM/yyyy", null);
            DateTime denngay_cn = new DateTime();
            if (denngay != "") denngay_cn = DateTime.ParseExact(denngay, "dd/MM/yyyy", null);
            return meServices.LoadDanhSachXacNhanThongTinSauKhiXoaThongTinExcel(tungay_cn, denngay_cn, huyen, xa, thonApId);
        }

        /// <summary>
        /// Loads one DOI_TUONG_2 by id and copies its birth, parent and address data into a
        /// KhaiSinhNhanhInfo. It returns null when no row has that id.
        /// </summary>
        public KhaiSinhNhanhInfo GetKhaiSinhNhanhInfo(decimal doiTuongId)
        {
            var query = _excutorContextTedis.DOI_TUONG_2.Where(x => x.DOI_TUONG_ID == doiTuongId);
            // The projection fetches only these columns plus the linked address entities, so the
            // name lookups below do not need to load the whole record.
            var objDoiTuong = query.Select(x => new
            {
                MATHAI_ME = x.MATHAI_ME,
                MA_DINH_DANH = x.MA_DINH_DANH,
                HO_TEN_EN = x.HO_TEN_EN,
                SINH_TOI_TUAN = x.SINH_TOI_TUAN,
                TEN_ME_EN = x.TEN_ME_EN,
                TEN_BO_EN = x.TEN_BO_EN,
                NGAY_SINH = x.NGAY_SINH,
                GIO_SINH = x.GIO_SINH,
                THANG_SINH = x.THANG_SINH,
                NAM_SINH = x.NAM_SINH,
                PHAI_THAI_ID = x.PHAI_THAI_ID,
                CAN_NANG = x.CAN_NANG,
                NGAY_XAC_NHAN_SINH = x.NGAY_XAC_NHAN_SINH,
                NGUYEN_NHAN_ID = x.NGUYEN_NHAN_ID,
                KHOI_BENH_VIEN_ID = x.DOI_TUONG_BA.KHOI_BENH_VIEN_ID,
                SO_NHA_THON = x.SO_NHA_THON,
                THON_DANG_KY_ID = x.THON_DANG_KY_ID,
                THON_DANG_KY = x.THON_DANG_KY,
                XA_DANG_KY_ID = x.XA_DANG_KY_ID,
                XA_DANG_KY = x.XA_DANG_KY,
                HUYEN_DANG_KY_ID = x.HUYEN_DANG_KY_ID,
                HUYEN_DANG_KY = x.HUYEN_DANG_KY,
                TINH_DANG_KY_ID = x.TINH_DANG_KY_ID,
                TINH_DANG_KY = x.TINH_DANG_KY,
                DIA_CHI_KHAC = x.DIA_CHI_KHAC,
                THON_BO_ME_DANG_KY_ID = x.THON_BO_ME_DANG_KY_ID,
                THON_BO_ME_DANG_KY = x.THON_BO_ME_DANG_KY,
                XA_BO_ME_DANG_KY_ID = x.XA_BO_ME_DANG_KY_ID,
                XA_BO_ME_DANG_KY = x.XA_BO_ME_DANG_KY,
                HUYEN_BO_ME_DANG_KY_ID = x.HUYEN_BO_ME_DANG_KY_ID,
                HUYEN_BO_ME_DANG_KY = x.HUYEN_BO_ME_DANG_KY,
                TINH_BO_ME_DANG_KY_ID = x.TINH_BO_ME_DANG_KY_ID,
                TINH_BO_ME_DANG_KY = x.TINH_BO_ME_DANG_KY,
                KHOI_BENH_VIEN_ID1 = x.DOI_TUONG_BA.KHOI_BENH_VIEN_ID,
                NGAY_SINH_EM_BE = x.NGAY_SINH_EM_BE
            }).FirstOrDefault();

            // FirstOrDefault yields null when the filter matches nothing, and that null is passed
            // straight back to the caller.
            if (objDoiTuong == null)
            {
                return null;
            }

            // NoiCuTru is filled from the record's own registered address, including house number
            // and free-text address. NoiThuongTru takes the parents' registered address, which has
            // neither of those fields.
            return new KhaiSinhNhanhInfo()
            {
                MaThaiMe = objDoiTuong.MATHAI_ME,
                SoDinhDanh = objDoiTuong.MA_DINH_DANH,
                HoTenDK = objDoiTuong.HO_TEN_EN,
                SinhToiTuan = objDoiTuong.SINH_TOI_TUAN,
                TenMe = objDoiTuong.TEN_ME_EN,
                TenBo = objDoiTuong.TEN_BO_EN,
                NgaySinh = objDoiTuong.NGAY_SINH,
                GioSinh = objDoiTuong.GIO_SINH,
                ThangSinh = objDoiTuong.THANG_SINH,
                NamSinh = objDoiTuong.NAM_SINH,
                PhaiThaiId = objDoiTuong.PHAI_THAI_ID,
                CanNang = objDoiTuong.CAN_NANG,
                NgayXacNhanSinh = objDoiTuong.NGAY_XAC_NHAN_SINH,
                NoiSinhId = 2, // Hiện tại mặc định là Bệnh Viện
                NguyenNhanSinhId = 1, // Hiện tại chỉ lấy Sinh Thường
                KhoiBenhVienId = objDoiTuong.KHOI_BENH_VIEN_ID,
                NoiCuTru = new NiisCore.DanhMuc.DIA_CHI_CHUAN()
                {
                    SONHA = objDoiTuong.SO_NHA_THON,
                    THON_ID = objDoiTuong.THON_DANG_KY_ID,
                    THON_TEXT = objDoiTuong.THON_DANG_KY?.TEN_THON,
                    XA_ID = objDoiTuong.XA_DANG_KY_ID,
                    XA_TEXT = objDoiTuong.XA_DANG_KY?.TEN_XA,
                    HUYEN_ID = objDoiTuong.HUYEN_DANG_KY_ID,
                    HUYEN_TEXT = objDoiTuong.HUYEN_DANG_KY?.TEN_HUYEN,
                    TINH_ID = objDoiTuong.TINH_DANG_KY_ID,
                    TINH_TEXT = objDoiTuong.TINH_DANG_KY?.TEN_TINH,
                    DIACHIKHAC = objDoiTuong.DIA_CHI_KHAC,
                },
                NoiThuongTru = new NiisCore.DanhMuc.DIA_CHI_CHUAN()
                {
                    THON_ID = objDoiTuong.THON_BO_ME_DANG_KY_ID,
                    THON_TEXT = objDoiTuong.THON_BO_ME_DANG_KY?.TEN_THON,
                    XA_ID = objDoiTuong.XA_BO_ME_DANG_KY_ID,
                    XA_TEXT = objDoiTuong.XA_BO_ME_DANG_KY?.TEN_XA,
                    HUYEN_ID = objDoiTuong.HUYEN_BO_ME_DANG_KY_ID,
                    HUYEN_TEXT = objDoiTuong.HUYEN_BO_ME_DANG_KY?.TEN_HUYEN,
                    TINH_ID = objDoiTuong.TINH_BO_ME_DANG_KY_ID,
                    TINH_TEXT = objDoiTuong.TINH_BO_ME_DANG_KY?.TEN_TINH,
                },
                KhoiBenhVien = objDoiTuong.KHOI_BENH_VIEN_ID1,
                NgaySinhEmBe = objDoiTuong.NGAY_SINH_EM_BE
            };
        }

        #region Lich sử mang thai

        public List<LICH_SU_MANG_THAI_DETAIL> GetDetailLichSuMangThais(decimal DoiTuongID)
        {
            List<LICH_SU_MANG_THAI_DETAIL> result = new List<LICH_SU_MANG_THAI_DETAIL>();
            // The connection is opened for the database type set in _typeDb and disposed as soon
            // as the query returns.
            using (var innerConn = DAL.DataAccess.DatabaseConnection.EzOpenConnection(_typeDb))
            {
                // lay danh sach 
                result = innerConn.Query<LICH_SU_MANG_THAI_DETAIL>("select * from lich_su_mang_thai l where  l.doi_tuong_id= :DoiTuongID order by l.ngay_tao asc ", new { DoiTuongID }).ToList();
            }
            // Rows come oldest first by ngay_tao, and an id with no history gives an empty list.
            return result;
        }

        #endregion
    }
    #region More

    /// <summary>
    /// Although its generic type is DOI_TUONG_DULIEUCOSO, its one shown method writes to the
    /// DOI_TUONG_2 table.
    /// </summary>
    public class DTDLCSBusiness : GenericBussiness<Model.TCMR.DOI_TUONG_DULIEUCOSO>
    {

        #region DM_TINH
        /// <summary>
        /// Sets VERSION_REDIS to 1 for the given DOI_TUONG_ID and reports whether any row changed.
        /// An id that matches no row returns false.
        /// </summary>
        public bool UpdateVersionRedis(decimal doiTuongID)
        {
            bool result = false;
            result = _excutorContextTedis
                .Database.ExecuteSqlCommand($"UPDATE DOI_TUONG_2 SET VERSION_REDIS = 1 WHERE DOI_TUONG_ID={doiTuongID}") > 0;
            return result;
        }

        #endregion       
    }
    #endregion
}
