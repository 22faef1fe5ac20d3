/*
 * Builds a quarterly report of two DynamicReport rows from an Elasticsearch search and from record
 * lists fetched by other methods of this class. GetVGBSS_24HMau0203 turns the quarter into a date
 * window and a birth-date lower bound. It then runs a search whose filter comes from
 * BuildQueryContainerLichSuTiemVGBSS_24HMau0203 and sums the buckets of a terms aggregation. Next
 * it pulls record lists for the argument ranges 0–3, 3–10 (twice), 24–168 and 168–720, filters
 * them field by field, and writes the counts as strings into child rows. Both rows share the same
 * sum, percentage and count; only the second holds computed child counts.
 */
using AutoMapper;
using Business.CommonBusiness;
using Business.CommonBusiness.Elasticsearch;
using Model.TCMR;
using MongoDB.Driver;
using Nest;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using static Business.CommonBusiness.WebServiceQuanTriCmnd;

namespace Business.Business
{
    public partial class LichSuTiem2Business : GenericBussiness<LICH_SU_TIEM_2>
    {
        /// <summary>
        /// Every filter is ANDed onto a MatchAll seed, so the result narrows to documents meeting
        /// all of them. Under NEST's conditionless-query rules a term whose value is null is left
        /// out of the combination, so a null id removes that filter instead of matching null.
        /// diaPhuongId is decimal here; the int passed by GetVGBSS_24HMau0203 converts implicitly.
        /// </summary>
        public QueryContainer BuildQueryContainerLichSuTiemVGBSS_24HMau0203(QueryContainerDescriptor<DoiTuongLichSuTiemBo> q, BaoCaoSearchBO searchBO, decimal diaPhuongId, short? loaiCoSo, bool congDon)
        {
            // MatchAll gives the first &= a left operand, so with no other filter every document
            // matches.
            QueryContainer container = q.MatchAll();

            // A null or empty NGUON_DU_LIEU leaves the source unrestricted.
            if (!string.IsNullOrEmpty(searchBO.NGUON_DU_LIEU))
            {
                // Term queries compare the stored value exactly, with no text analysis.
                container &= q.Term(t => t.Field(f => f.SOURCE).Value(searchBO.NGUON_DU_LIEU));
            }
            // Unlike the source, the report-type filter is applied on every call.
            container &= q.Term(t => t.Field(f => f.HINH_THUC_TIEM_CHUNG).Value(searchBO.LOAI_BAO_CAO));

            // Theo địa chỉ cư trú
            if (searchBO.LOAI_DIA_CHI == Convert.ToInt16(EnumLoaiDiaChi.CU_TRU))
            {
                //Xã
                if (loaiCoSo == Convert.ToInt16(EnumLoaiCoSo.CO_SO_XA))
                {
                    // With resident addresses the level ids come from searchBO, not from
                    // diaPhuongId.
                    container &= q.Term(t => t.Field(f => f.CO_SO_XA_ID).Value(searchBO.XA_ID));
                }
                else if (loaiCoSo == Convert.ToInt16(EnumLoaiCoSo.CO_SO_INTERNAL))
                {
                    //Nếu loại cơ sở là internal và đang lọc theo xa đương ký thì phải bỏ vào cudm trình rồi mới lọc
                    if (searchBO.MA_XA_DANG_KY == null)
                    {
                        // With CO_SO_INTERNAL both arms of the MA_XA_DANG_KY check add the same
                        // term, XA_DANG_KY_ID equal to XA_ID. Because each level's else-if tests
                        // CO_SO_INTERNAL, an internal caller gets all four registered filters:
                        // commune, district, province and region.
                        container &= q.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(searchBO.XA_ID));
                    }
                    else
                    {
                        container &= q.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(searchBO.XA_ID));
                    }
                }

                //Huyện
                if (loaiCoSo == Convert.ToInt16(EnumLoaiCoSo.CO_SO_HUYEN))
                {
                    // The level tests are independent, so a CO_SO_HUYEN caller gets only this term
                    // from the block, and a null or unlisted loaiCoSo gets no address term at all.
                    container &= q.Term(t => t.Field(f => f.CO_SO_HUYEN_ID).Value(searchBO.HUYEN_ID));
                }
                else if (loaiCoSo == Convert.ToInt16(EnumLoaiCoSo.CO_SO_INTERNAL))
                {
                    //Nếu loại cơ sở là internal và đang lọc theo huyện đương ký thì phải bỏ cudm trình vào rồi mới lọc
                    if (searchBO.MA_HUYEN_DANG_KY == null)
                    {
                        container &= q.Term(t => t.Field(f => f.HUYEN_DANG_KY_ID).Value(searchBO.HUYEN_ID));
                    }
                    else
                    {
                        container &= q.Term(t => t.Field(f => f.HUYEN_DANG_KY_ID).Value(searchBO.HUYEN_ID));
                    }
                }

                //Tỉnh
                if (loaiCoSo == Convert.ToInt16(EnumLoaiCoSo.CO_SO_TINH))
                {
                    container &= q.Term(t => t.Field(f => f.CO_SO_TINH_ID).Value(searchBO.TINH_ID));
                }
                else if (loaiCoSo == Convert.ToInt16(EnumLoaiCoSo.CO_SO_INTERNAL))
                {
                    if (searchBO.MA_TINH_DANG_KY == null)
                    {
                        container &= q.Term(t => t.Field(f => f.TINH_DANG_KY_ID).Value(searchBO.TINH_ID));
                    }
                    else
                    {
                        container &= q.Term(t => t.Field(f => f.TINH_DANG_KY_ID).Value(searchBO.TINH_ID));
                    }
                }

                //Vùng miền
                if (loaiCoSo == Convert.ToInt16(EnumLoaiCoSo.CO_SO_VUNG_MIEN))
                {
                    // The region level exists only for resident addresses; the
                    // temporary-registration block and the congDon block below have no region
                    // case.
                    container &= q.Term(t => t.Field(f => f.CO_SO_VUNG_MIEN_ID).Value(searchBO.VUNG_MIEN_ID));
                }
                else if (loaiCoSo == Convert.ToInt16(EnumLoaiCoSo.CO_SO_INTERNAL))
                {
                    // Vùng miền lúc này là vùng miền đăng ký tức là lấy mã tỉnh của tỉnh đăng ký
                    if (searchBO.MA_TINH_DANG_KY == null)
                    {
                        // The registered-region term is picked by MA_TINH_DANG_KY, yet both arms
                        // add VUNG_MIEN_DANG_KY_ID equal to VUNG_MIEN_ID.
                        container &= q.Term(t => t.Field(f => f.VUNG_MIEN_DANG_KY_ID).Value(searchBO.VUNG_MIEN_ID));
                    }
                    else
                    {
                        container &= q.Term(t => t.Field(f => f.VUNG_MIEN_DANG_KY_ID).Value(searchBO.VUNG_MIEN_ID));
                    }
                }
            }
            // Theo địa chỉ đăng ký tạm trú
            else if (searchBO.LOAI_DIA_CHI == Convert.ToInt16(EnumLoaiDiaChi.DANG_KY_TAM_TRU))
            {
                //Xã
                if (loaiCoSo == Convert.ToInt16(EnumLoaiCoSo.CO_SO_XA))
                {
                    // For temporary-registration addresses only the commune level is filtered, and
                    // the value is diaPhuongId; a district, province or region caller gets no
                    // address term from this block.
                    container &= q.Term(t => t.Field(f => f.CO_SO_XA_ID).Value(diaPhuongId));
                }
                else if (loaiCoSo == Convert.ToInt16(EnumLoaiCoSo.CO_SO_INTERNAL))
                {
                    //Nếu loại cơ sở là internal và đang lọc theo xa đương ký thì phải bỏ cudm trình vào rồi mới lọc
                    if (searchBO.MA_XA_DANG_KY == null)
                    {
                        // Internal callers filter on the registered commune id, the same term in
                        // both arms.
                        container &= q.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(diaPhuongId));
                    }
                    else
                    {
                        container &= q.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(diaPhuongId));
                    }
                }
            }
            else
            {
                // Any LOAI_DIA_CHI other than the two handled values ends the build with this
                // exception, before the search is sent.
                throw new ArgumentException("Lỗi tham số truyền lên khi tìm kiếm, yêu cầu kiểm tra lại dữ liệu");
            }

            //Loại cơ sở
            if (congDon == true)
            {
                //Xã
                if (loaiCoSo == Convert.ToInt16(EnumLoaiCoSo.CO_SO_XA))
                {
                    // When congDon is true the level term is added again with diaPhuongId. Terms
                    // on the same field are ANDed, so with resident addresses a document needs
                    // CO_SO_XA_ID equal to both XA_ID and diaPhuongId: 101 and 101 match, 101 and
                    // 102 match nothing.
                    container &= q.Term(t => t.Field(f => f.CO_SO_XA_ID).Value(diaPhuongId));
                }
                else if (loaiCoSo == Convert.ToInt16(EnumLoaiCoSo.CO_SO_INTERNAL))
                {
                    if (searchBO.MA_XA_DANG_KY == null)
                    {
                        // Internal callers get registered commune, district and province terms
                        // with diaPhuongId here; this block has no region term.
                        container &= q.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(diaPhuongId));
                    }
                    else
                    {
                        container &= q.Term(t => t.Field(f => f.XA_DANG_KY_ID).Value(diaPhuongId));
                    }
                }

                //Huyện
                if (loaiCoSo == Convert.ToInt16(EnumLoaiCoSo.CO_SO_HUYEN))
                {
                    container &= q.Term(t => t.Field(f => f.CO_SO_HUYEN_ID).Value(diaPhuongId));
                }
                else if (loaiCoSo == Convert.ToInt16(EnumLoaiCoSo.CO_SO_INTERNAL))
                {
                    if (searchBO.MA_HUYEN_DANG_KY == null)
                    {
                        container &= q.Term(t => t.Field(f => f.HUYEN_DANG_KY_ID).Value(diaPhuongId));
                    }
                    else
                    {
                        container &= q.Term(t => t.Field(f => f.HUYEN_DANG_KY_ID).Value(diaPhuongId));
                    }
                }

                //Tỉnh
                if (loaiCoSo == Convert.ToInt16(EnumLoaiCoSo.CO_SO_TINH))
                {
                    container &= q.Term(t => t.Field(f => f.CO_SO_TINH_ID).Value(diaPhuongId));
                }
                else if (loaiCoSo == Convert.ToInt16(EnumLoaiCoSo.CO_SO_INTERNAL))
                {
                    if (searchBO.MA_TINH_DANG_KY == null)
                    {
                        container &= q.Term(t => t.Field(f => f.TINH_DANG_KY_ID).Value(diaPhuongId));
                    }
                    else
                    {
                        container &= q.Term(t => t.Field(f => f.TINH_DANG_KY_ID).Value(diaPhuongId));
                    }
                }
            }
            else
            {
                // Without congDon the only facility filter is CO_SO_TIEM_ID equal to diaPhuongId,
                // whatever loaiCoSo is.
                container &= q.Term(t => t.Field(f => f.CO_SO_TIEM_ID).Value(diaPhuongId));
            }

            return container;
        }

        /// <summary>
        /// Báo cáo tình hình thực hiện 24H và báo cáo tình hình thực hiện 48H theo bộ mẫu cũ
        /// </summary>
        public async Task<List<DynamicReport>> GetVGBSS_24HMau0203(BaoCaoSearchBO searchBO, int diaPhuongId, int startRowIndex,
            int PageSize, short? loaiCoSo, bool congDon)
        {
            // Early returns hand the caller this empty list, never null.
            var data = new List<DynamicReport>();

            // nếu thiếu/null THỜI GIAN báo cáo thì hủy
            if (searchBO.ThgianBcao == null)
                return data;

            //Xác định ngày tháng báo cáo
            DateTime tuNgay;
            // No initializers are needed because every path through the quarter check assigns all
            // three dates or throws.
            DateTime toiNgay;
            DateTime tuNgaySinhLayDuLieu;
            // Only quarters 1 to 4 are accepted; a null QUY fails every comparison and reaches the
            // throw below.
            if (searchBO.QUY == 1 || searchBO.QUY == 2 || searchBO.QUY == 3 || searchBO.QUY == 4)
            {
                // Quarter 1 has its own branch; its birth-date bound lands three months before
                // tuNgay, while the other quarters use nine.
                if(searchBO.QUY == 1)
                {
                    // Quarter 1 starts on 1 January of ThgianBcao's year. For 2024 this gives
                    // 2024-01-01.
                    tuNgay = new DateTime(searchBO.ThgianBcao.Value.Year, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    // The end is an exclusive bound on 1 April of the same year, so for 2024 the
                    // window is 2024-01-01 up to 2024-04-01.
                    toiNgay = new DateTime(searchBO.ThgianBcao.Value.Year, 4, 1, 0, 0, 0, DateTimeKind.Utc);
                    // Quarter 1 is the only branch that reads QUY == 4, and only quarter 1 reaches
                    // this line, so the start month is always (1 + 2) * 3 + 1 = 10. The year is
                    // one before tuNgay's year, so a start of January 2024 gives October 2023.
                    tuNgaySinhLayDuLieu = new DateTime(tuNgay.Year - 1, searchBO.QUY==4 ? 7 :( searchBO.QUY.Value +2 ) * 3 + 1, 1, 0, 0, 0, DateTimeKind.Utc);
                }
                else
                {
                    // The first month is (QUY - 1) * 3 + 1, so QUY = 3 gives July and a 2024
                    // window starting 2024-07-01.
                    tuNgay = new DateTime(searchBO.ThgianBcao.Value.Year, (searchBO.QUY.Value - 1) * 3 + 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    // This is an exclusive upper bound on the first day after the quarter. For QUY
                    // = 3 it is 2024-10-01. For QUY = 4 it is 1 January of the next year.
                    toiNgay = tuNgay.AddMonths(3);
                    // The birth-date lower bound is nine months before the window start. For QUY
                    // = 2 in 2024 it is 2023-07-01. For QUY = 4 it is 2024-01-01.
                    tuNgaySinhLayDuLieu = tuNgay.AddMonths(-9);
                }
            }
            else
            {
                // This check comes after the ThgianBcao test, so a null report time returns an
                // empty list even with a bad quarter.
                throw new ArgumentException("Loại quý không phù hợp do quý từ 1 đến 4!");
            }

            // Elasticsearch index names must be lowercase, so the configured name is normalized
            // before use.
            var defaultIndex = this.defaultIndex.ToLower();

            // Size caps the returned hits at PageSize, but the aggregation is computed over every
            // matching document, so the sum below does not depend on the page size. None of the
            // three dates is passed to this query.
            var searchResponse = await EsClient.ApiClient.SearchAsync<DoiTuongLichSuTiemBo>(query => query
               .Index(defaultIndex)
               .Type("_doc")
               .Size(PageSize)
               .Query(q => BuildQueryContainerLichSuTiemVGBSS_24HMau0203(q, searchBO, diaPhuongId, loaiCoSo, congDon))
               .Aggregations(agg => agg.Terms("VGBSS_24H", t => t.Field(f => f.VGBSS_24H))));

            var sum = 0L; var ptram = 0m;
            // Read back by the name "VGBSS_24H" given to the terms aggregation above; the two
            // strings must match.
            var countAggs = searchResponse.Aggregations.Terms("VGBSS_24H");
            // A terms aggregation returns only its top buckets, ten by default, and documents with
            // no VGBSS_24H value fall in none, so sum counts only documents in the returned
            // buckets. Buckets of 120 and 30 give 150.
            foreach (var item in countAggs.Buckets)
            {
                // DocCount is nullable; a missing count adds 0.
                sum += item.DocCount ?? 0;
            }
            // This percentage becomes CAU_5 of both rows and TY_LE of the second row.
            ptram = await this.GetPtramVGBSS_24H(searchBO, diaPhuongId, loaiCoSo, congDon);

            // đối tượng theo loại cơ sở lấy ra dân số trung bình
            var doiTuongPney24Query = await this.GetDoiTuongPney24H(tuNgay, toiNgay, tuNgaySinhLayDuLieu, searchBO, diaPhuongId);

            // The first row holds the period label, such as "2024-Quý 2", plus sum, ptram and the
            // GetDoiTuongPney24H count; its children hold only labels, empty strings and "X"
            // marks.
            data.Add(new DynamicReport
            {
                STT = "1",
                DIA_PHUONG_ID = diaPhuongId,
                NAM_BAO_CAO = (searchBO.ThgianBcao.Value.Year + "-" + "Quý " + searchBO.QUY),
                CHI_TIEU = "",
                SO_TRE_BI = "",
                VACXIN_CHUA_UONG = "",
                SO_KT_DO_KH_UONG = "",
                SO_TRE_DA_UONG = "",
                TY_LE = "",

                CAU_4 = sum,
                CAU_5 = ptram,
                CAU_8 = doiTuongPney24Query.Count,

                Children = new List<DynamicReport>
                {
                    new DynamicReport
                    {
                        // The second row's children reuse these five labels and put computed
                        // counts in some of these cells.
                        STT = "1",
                        CHI_TIEU = "Uống từ 0 đến 3 giờ",
                        SO_TRE_BI = "",
                        VACXIN_CHUA_UONG = "",
                        SO_KT_DO_KH_UONG = "X",
                        SO_TRE_DA_UONG = "X",
                        OPACITY = "X",
                        TY_LE = "X",
                    },
                    new DynamicReport
                    {
                        STT = "2",
                        CHI_TIEU = "Uống sau 3 giờ đến 24 giờ",
                        SO_TRE_BI = "X",
                        VACXIN_CHUA_UONG = "X",
                        SO_KT_DO_KH_UONG = "",
                        SO_TRE_DA_UONG = "",
                        OPACITY = "",
                        TY_LE = "",
                    },
                    new DynamicReport
                    {
                        STT = "3",
                        CHI_TIEU = "Uống sau 24 giờ đến 7 ngày",
                        SO_TRE_BI = "X",
                        VACXIN_CHUA_UONG = "",
                        SO_KT_DO_KH_UONG = "X",
                        SO_TRE_DA_UONG = "X",
                        OPACITY = "X",
                        TY_LE = "X",
                    },
                    new DynamicReport
                    {
                        STT = "4",
                        CHI_TIEU = "Uống sau 7 ngày đến 1 tháng",
                        SO_TRE_BI = "X",
                        VACXIN_CHUA_UONG = "",
                        SO_KT_DO_KH_UONG = "X",
                        SO_TRE_DA_UONG = "X",
                        OPACITY = "X",
                        TY_LE = "X",
                    },
                    new DynamicReport
                    {
                        STT = "5",
                        CHI_TIEU = "Uống sau 1 tháng",
                        SO_TRE_BI = "X",
                        VACXIN_CHUA_UONG = "X",
                        SO_KT_DO_KH_UONG = "",
                        SO_TRE_DA_UONG = "",
                        OPACITY = "",
                        TY_LE = "",
                    },
                }
            });

            // Danh sách đối tượng đủ/chưa đủ 24h
            var listDoiTuongPney24H = await this.GetListDoiTuongPney24H(tuNgay, toiNgay, tuNgaySinhLayDuLieu, searchBO, diaPhuongId);

            #region Cac phep tinh Sum

            //Số trẻ bị ốm
            var allHumTre = await this.GetListDoiTuongPney24HOming(tuNgay, toiNgay, tuNgaySinhLayDuLieu, searchBO, diaPhuongId);
            // Keeps records whose MAU_SAC_TRANG_THAI_TIEM is 3. Where is deferred, so the filter
            // runs again each time the unions below enumerate it.
            var allHumTreYellow = allHumTre.Where(row => row.MAU_SAC_TRANG_THAI_TIEM == 3);

            //Số KT đã sổ khi có KN chưa uống VGBSS_48H_TYPE => 3h đầu
            var allTre3hDau = await this.GetListTreToiDaUong(tuNgay, toiNgay, searchBO, diaPhuongId, 0, 3);
            // Testing HasValue and then Value keeps only records where CO_KHANG_NGUYEN is true;
            // null and false are dropped.
            var hasDataChecked = allTre3hDau.FindAll(row => row.CO_KHANG_NGUYEN.HasValue && row.CO_KHANG_NGUYEN.Value == true);
            // Records must have both stimulation fields and DAT_TRE_DU null and DAT_TRE_BT at
            // least SO_NGAY_THEO_DOI, and a dose on the birth day itself is excluded. The day test
            // calls .Value on NGAY_TIEM and NGAY_SINH, so a record reaching it needs both set, or
            // Nullable throws InvalidOperationException.
            var chiTieu_COL_1_of_ENVGBSS_48HDau = hasDataChecked.FindAll(row => row.KICH_THICH_CH == null && row.KICH_THICH_KH == null && row.DAT_TRE_BT != null && (int)row.DAT_TRE_BT >= (int)searchBO.SO_NGAY_THEO_DOI && row.DAT_TRE_DU == null && row.NGAY_TIEM.Value.Date != row.NGAY_SINH.Value.Date);

            //Số trẻ chưa uống VGBSS_48H_TYPE => 3h10h
            var allTre3h10 = await this.GetListTreToiDaUong(tuNgay, toiNgay, searchBO, diaPhuongId, 3, 10);
            // Keeps records with all seven position fields set.
            var trueEmp = allTre3h10.FindAll(row => row.VI_TRI_MUI_TIEM_UI != null && row.VI_TRI_MUI_TIEM_HO != null && row.VI_TRI_SAU_MUI_TIEM_BAM != null && row.VI_TRI_MUI_TIEM_BAM != null && row.KHOANG_CACH != null && row.VI_TRI_MUI_TIEM_CHAI != null && row.VI_TRI_MUI_TIEM_BP != null);
            // Keeps records with all seven listed fields null.
            var notEmp = allTre3h10.FindAll(row => row.LO_VACXIN_TIEM_1 == null && row.NOI_DUNG_THEO_DOI_TRE_DA_UONG == null && row.THANG_CHU_KY_TIEM_1 == null && row.USER_ZALTEBEX_CHUNG == null && row.LO_VACXIN_TIEM_UNG_DUNG == null && row.GHI_CHU == null && row.THANG_CHU_KY_TIEM_UNG_DUNG == null);
            // Except keeps records of notEmp that are not in trueEmp and drops duplicates, using
            // the element type's default equality. Both lists are FindAll results over allTre3h10,
            // so a record in both is the same object.
            var chiTieu_COL_5 = notEmp.Except(trueEmp);

            //Số trẻ chưa đủ 24H>7 ngày
            var allTreHon24H = await this.GetListTreToiDaUong(tuNgay, toiNgay, searchBO, diaPhuongId, 24, 24 * 7);
            // The list above comes from the bounds 24 and 24 * 7 = 168. The && chain
            // short-circuits, so a new BusinessFactory nationality lookup runs once for each
            // record with no THOI_GIAN_DUOC_THEO_DOI and QUOC_TICH_ID not 240; a lookup that finds
            // nothing yields a null MA_HC and drops the record.
            var chiTieu_COL_6 = allTreHon24H.FindAll(row => row.THOI_GIAN_DUOC_THEO_DOI == null && row.QUOC_TICH_ID != 240 && new BusinessFactory().DanhMucQuocTich().FindOne(q => q.ID == row.QUOC_TICH_ID)?.MA_HC == "VNM");

            //Số trẻ uống sau 7 ngày đến 1 tháng
            var allTre7NgayDen1Thang = await this.GetListTreToiDaUong(tuNgay, toiNgay, searchBO, diaPhuongId, 24 * 7, 24 * 30);
            // The 24 hour to 7 day and 7 day to 1 month rows apply the 0 to 3 hour checks to their
            // own lists. A dose given 24 hours or more after birth is never on the day of birth.
            var chiTieu_COL_1_of_24HDen7Ngay = allTreHon24H.FindAll(row => row.CO_KHANG_NGUYEN == true && row.KICH_THICH_CH == null && row.KICH_THICH_KH == null && row.DAT_TRE_BT != null && (int)row.DAT_TRE_BT >= (int)searchBO.SO_NGAY_THEO_DOI && row.DAT_TRE_DU == null);
            // The bounds for allTre7NgayDen1Thang are 24 * 7 = 168 and 24 * 30 = 720. Comparing a
            // bool? with true gives false for null, so no HasValue test is needed here.
            var chiTieu_COL_1_of_7NgayDen1Thang = allTre7NgayDen1Thang.FindAll(row => row.CO_KHANG_NGUYEN == true && row.KICH_THICH_CH == null && row.KICH_THICH_KH == null && row.DAT_TRE_BT != null && (int)row.DAT_TRE_BT >= (int)searchBO.SO_NGAY_THEO_DOI && row.DAT_TRE_DU == null);

            //Số KT đã sổ khi có KN chưa uống => 3h10h
            var allKyThuat3h10 = await this.GetListTreToiDaUong(tuNgay, toiNgay, searchBO, diaPhuongId, 3, 10);

            //Số TE đã uống VGBSS_48H_TYPE => 3h10h   
            var COL11 = allTre3h10.Count(row => (row.LOAI_VACOXIN_NHAC_LAI == 0 || row.LOAI_VACOXIN_NHAC_LAI == null) && 
                                                ((row.LOAI_VACOMEN == 4 && row.LOAI_MUI_THU_MAY == 1) || (row.LOAI_VACOMEN != 4)));

            #endregion Cac phep tinh Sum

            // Union removes duplicates, so a record in several of chiTieu_COL_6, chiTieu_COL_5 and
            // allHumTreYellow counts once, and naming chiTieu_COL_6 twice adds nothing. The total
            // keeps records whose LOAI_VACOMEN is not 4, or is 4 with LOAI_MUI_THU_MAY 1.
            // LIST_DATA carries the raw list only when LAY_DU_LIEU is set.
            data.Add(new DynamicReport
            {
                STT = "2",
                CHI_TIEU = "Số trẻ uống Vắc xin phòng Viêm gan B sơ sinh",
                OPACITY = $"{listDoiTuongPney24H.Where(f => f.TINH_TRANG_SONG.HasValue && f.TINH_TRANG_SONG == 0).Count()}",  
                SO_TRE_BI = $"{allHumTreYellow?.Count() ?? 0}",
                VACXIN_CHUA_UONG = $"{chiTieu_COL_6.Union(chiTieu_COL_5).Union(allHumTreYellow.Union(chiTieu_COL_6)).Count(row => (row.LOAI_VACOMEN == 4 && row.LOAI_MUI_THU_MAY == 1) || row.LOAI_VACOMEN != 4)}",
                SO_KT_DO_KH_UONG = $"{allKyThuat3h10.Count(row => row.LOAI_VACOMEN != null && row.CO_KHANG_NGUYEN == true)}",
                SO_TRE_DA_UONG = $"{COL11}",
                TY_LE = $"{ptram}",
                LIST_DATA = searchBO.LAY_DU_LIEU ? listDoiTuongPney24H : null,

                CAU_4 = sum,                                                                                 // Số cặp mẹ con
                CAU_5 = ptram,                                                                               // Tỷ lệ
                CAU_8 = doiTuongPney24Query.Count,                                                           // Số trẻ sinh sống

                Children = new List<DynamicReport>
                {
                     new DynamicReport
                     {
                         // Every child count filters on LOAI_VACOMEN 3. In the fifth child let U
                         // be the union count, S the OPACITY count, A and B the first child's two
                         // counts, and K the allKyThuat3h10 count with antigen. Then
                         // VACXIN_CHUA_UONG is U - (S - A - B + (K - B)). With U 40, S 50, A 20, B
                         // 5 and K 15 this is 40 - 35 = 5, and SO_KT_DO_KH_UONG is K - B = 10.
                         STT = "1",
                         CHI_TIEU = "Uống từ 0 đến 3 giờ",
                         SO_TRE_BI = "",
                         VACXIN_CHUA_UONG = "",
                         SO_KT_DO_KH_UONG = $"{allTre3hDau.Count(row=>row.LOAI_VACOMEN == 3 && row.CO_KHANG_NGUYEN.HasValue && row.CO_KHANG_NGUYEN.Value == true && row.NGAY_TIEM.Value.Date != row.NGAY_SINH.Value.Date)}",
                         SO_TRE_DA_UONG = $"{chiTieu_COL_1_of_ENVGBSS_48HDau.Count(row=>row.LOAI_VACOMEN == 3)}",
                         OPACITY = "X",
                         TY_LE = "X",
                     },
                     new DynamicReport
                     {
                         STT = "2",
                         CHI_TIEU = "Uống sau 3 giờ đến 24 giờ",
                         SO_TRE_BI = "X",
                         VACXIN_CHUA_UONG = $"{chiTieu_COL_6.Union(chiTieu_COL_5).Union(allHumTreYellow.Union(chiTieu_COL_6)).Count(row=>row.LOAI_VACOMEN == 3)}",
                         SO_KT_DO_KH_UONG = "",
                         SO_TRE_DA_UONG = "",
                         OPACITY = "",
                         TY_LE = "",
                    },
                     new DynamicReport
                     {
                         STT = "3",
                         CHI_TIEU = "Uống sau 24 giờ đến 7 ngày",
                         SO_TRE_BI = "X",
                         VACXIN_CHUA_UONG ="",
                         SO_KT_DO_KH_UONG = $"{allTreHon24H.Count(row=>row.LOAI_VACOMEN == 3 && row.CO_KHANG_NGUYEN.HasValue && row.CO_KHANG_NGUYEN.Value == true)}",
                         SO_TRE_DA_UONG = $"{chiTieu_COL_1_of_24HDen7Ngay.Count(row=>row.LOAI_VACOMEN == 3)}",
                         OPACITY = "X",
                         TY_LE = "X",
                    },
                     new DynamicReport
                     {
                         STT = "4",
                         CHI_TIEU = "Uống sau 7 ngày đến 1 tháng",
                         SO_TRE_BI = "X",
                         VACXIN_CHUA_UONG = "",
                         SO_KT_DO_KH_UONG = $"{allTre7NgayDen1Thang.Count(row=>row.LOAI_VACOMEN == 3 && row.CO_KHANG_NGUYEN.HasValue && row.CO_KHANG_NGUYEN.Value == true)}",
                         SO_TRE_DA_UONG = $"{chiTieu_COL_1_of_7NgayDen1Thang.Count(row=>row.LOAI_VACOMEN == 3)}",
                         OPACITY = "X",
                         TY_LE = "X",
                     },
                     new DynamicReport
                     {
                         STT = "5",
                         CHI_TIEU = "Uống sau 1 tháng",
                         SO_TRE_BI = "X",
                         VACXIN_CHUA_UONG = $"{(chiTieu_COL_6.Union(chiTieu_COL_5).Union(allHumTreYellow.Union(chiTieu_COL_6)).Count(row=>row.LOAI_VACOMEN == 3) - (listDoiTuongPney24H.Where(f => f.TINH_TRANG_SONG.HasValue && f.TINH_TRANG_SONG == 0).Count() - ((allTre3hDau.Count(row=>row.LOAI_VACOMEN == 3 && row.CO_KHANG_NGUYEN.HasValue && row.CO_KHANG_NGUYEN.Value == true && row.NGAY_TIEM.Value.Date != row.NGAY_SINH.Value.Date))) -(chiTieu_COL_1_of_ENVGBSS_48HDau.Count(row=>row.LOAI_VACOMEN == 3)) + 
                         ((allKyThuat3h10.Count(row => row.LOAI_VACOMEN == 3 && row.CO_KHANG_NGUYEN == true)) - chiTieu_COL_1_of_ENVGBSS_48HDau.Count(row=>row.LOAI_VACOMEN == 3))))}",
                         SO_KT_DO_KH_UONG = $"{allKyThuat3h10.Count(row => row.LOAI_VACOMEN == 3 && row.CO_KHANG_NGUYEN == true) - chiTieu_COL_1_of_ENVGBSS_48HDau.Count(row=>row.LOAI_VACOMEN == 3)}",
                         SO_TRE_DA_UONG = $"{allTre3h10.Count(row=>row.LOAI_VACOMEN == 3)}",
                         OPACITY = "",
                         TY_LE = "",
                     }
                }
            });

            // The list holds the label row followed by the computed row.
            return data;
        }
    }
}
