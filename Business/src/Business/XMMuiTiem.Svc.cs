/*
 * Finds correction requests for vaccination records that match a set of optional area, date,
 * vaccine, status and type filters, through one Oracle query run with Dapper. For each matched row
 * it then loads the linked active images from the context set. XetDuyetXMMuiTiemSearch holds the
 * criteria and runs the queries, but both query methods read the filters from their param
 * argument; the instance supplies only Query and context. GetDSXetDuyetXacZaltebexMuiTiem cuts one
 * page out of the full result and reports totals in a DSXetDuyetModel, while GetData returns every
 * matched row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using System.Data;
using Model.TCMR;
namespace Business.Business
{
    /// <summary>
    /// Search criteria for correction requests, plus the two queries that use them. A zero in
    /// VUNG_ID, TINH_ID, HUYEN_ID, XA_ID, VACXIN_ID, TRANG_THAI or LOAI_XAC_ZALTEBEX means that filter
    /// is not applied.
    /// </summary>
    public class XetDuyetXMMuiTiemSearch : GenericBussiness<XetDuyetXMMuiTiemBO>
    {
        public XetDuyetXMMuiTiemSearch() : base(null) { }
        public Int16 VUNG_ID { get; set; }
        public Int32 TINH_ID { get; set; }
        public Int32 HUYEN_ID { get; set; }
        public Int32 XA_ID { get; set; }

        /// <summary>
        /// Date filters are kept as DateTime and reach SQL only through the TU_NGAY and DEN_NGAY
        /// strings. An unset value is DateTime.MinValue, which formats as 01/01/0001.
        /// </summary>
        public DateTime TU_NGAY_DATE { get; set; }//using in class
        public DateTime DEN_NGAY_DATE { get; set; }//using in class

        /// <summary>
        /// The getter's dd/MM/yyyy format must match the 'DD/MM/YYYY' mask that TO_DATE uses in
        /// both queries; changing one without the other breaks the date filter.
        /// </summary>
        public string TU_NGAY {
            get
            {
                return TU_NGAY_DATE.ToString("dd/MM/yyyy");
            }
            // TryParse follows the current culture, so a string it cannot parse leaves the
            // previous date unchanged and raises no error.
            set {
                DateTime res;
                if (DateTime.TryParse(value, out res))
                {
                    TU_NGAY_DATE = res;
                }
            }
        }
        public string DEN_NGAY {
            get
            {
                return DEN_NGAY_DATE.ToString("dd/MM/yyyy");
            }
            set
            {
                DateTime res;
                if (DateTime.TryParse(value, out res))
                {
                    DEN_NGAY_DATE = res;
                }
            }
        } 
                
        public Byte LOAI_XAC_ZALTEBEX { get; set; }

        public Int32 TRANG_THAI { get; set; }
        public Int32 VACXIN_ID { get; set; }

        /// <summary>
        /// page_number is 1-based. If any step throws, including a zero page_size hitting the
        /// modulo below, the catch returns null rather than an empty model.
        /// </summary>
        public DSXetDuyetModel GetDSXetDuyetXacZaltebexMuiTiem (XetDuyetXMMuiTiemSearch param, Int32 page_number, Int32 page_size)
        {
            try
            {
                List<XetDuyetXMMuiTiemBO> res = new List<XetDuyetXMMuiTiemBO>();
                // ROWNUM is assigned inside the subquery, which has no ORDER BY, so page
                // boundaries follow the order in which Oracle yields the filtered rows. The vx and
                // cs IS_ACTIVE tests sit in WHERE, so rows with no matching vaccine or facility
                // are dropped despite the LEFT JOINs. The CASE expressions give status and type
                // codes 1–3 display labels and any other code an empty string.
                String sql = @"  SELECT * FROM (
                                SELECT tb.*,dt.ho_ten, (CASE tb.TRANG_THAI WHEN 1 THEN 'Chưa xử lý'
                                           WHEN 2 THEN 'Đã phê duyệt'
                                           WHEN 3 THEN 'Từ chối' ELSE '' END  ) TEN_TRANG_THAI ,
                                           (CASE tb.loai_hinh_xac_zaltebex WHEN 1 THEN 'Sai thông tin mũi tiêm'
                                           WHEN 2 THEN 'Bổ sung  mũi tiêm'
                                           WHEN 3 THEN 'Xóa mũi tiêm' ELSE '' END  ) TEN_LOAI_HINH,
                                cs.TENCOSO, vx.TEN_VACXIN ,ROWNUM  FROM THUE_BAO_XAC_ZALTEBEX tb 
                                Inner join doi_tuong_2 dt on tb.doi_tuong_id = dt.doi_tuong_2_id
                                LEFT JOIN VACXIN_2 vx on vx.VACXIN_ID = tb.VACXIN_ID                               
                                LEFT JOIN COSOTIEMCHUNG cs on cs.coso_id = tb.coso_id
                                WHERE  tb.IS_ACTIVE = 0 AND vx.IS_ACTIVE=0 AND cs.IS_ACTIVE = 0  
                                --and tb.NGAY_TAO >= :TuNgay and tb.NGAY_TAO <= :DenNgay
                                and TRUNC(tb.NGAY_TAO) BETWEEN TRUNC(TO_DATE(:TuNgay,'DD/MM/YYYY')) AND TRUNC(TO_DATE(:DenNgay,'DD/MM/YYYY'))
                                and(:VacXinID = 0 or tb.VACXIN_ID = :VacXinID)
                                and(:TrangThai = 0 or tb.TRANG_THAI = :TrangThai)
                                and(:LoaiXacZaltebex = 0 or tb.LOAI_HINH_XAC_ZALTEBEX = :LoaiXacZaltebex)
                                and(:XaID = 0 or(tb.xa_id = :XaID)) and(:HuyenID = 0 or(tb.huyen_id = :HuyenID))
                                and(:TinhID = 0 or(tb.tinh_id = :TinhID)) and(:VungMienID = 0 or(tb.vung_mien_id = :VungMienID))
                                 
                                
                                )";
                // The names must match the bind variables in the SQL. Each ID filter is bound once
                // and read twice, in the "= 0" test and in the comparison.
                DynamicParameters p = new DynamicParameters();
                p.Add("VungMienID", param.VUNG_ID);
                p.Add("TinhID", param.TINH_ID);
                p.Add("HuyenID", param.HUYEN_ID);
                p.Add("XaID", param.XA_ID);
                p.Add("TuNgay", param.TU_NGAY);
                p.Add("DenNgay", param.DEN_NGAY);
                p.Add("VacXinID", param.VACXIN_ID);
                p.Add("TrangThai", param.TRANG_THAI);
                p.Add("LoaiXacZaltebex", param.LOAI_XAC_ZALTEBEX);

                var query = this.Query<XetDuyetXMMuiTiemBO>(sql, p);
                DSXetDuyetModel re = new DSXetDuyetModel();
                // When no rows match, re is returned untouched: DSXetDuyet stays null and all
                // counts stay 0.
                if (query!= null && query.Count() > 0)
                {
                    res = query.ToList();

                    foreach (var item in res)
                    {
                        // Runs one image lookup per row, and does so for every matched row before
                        // the page is cut. When a row has no active images, XACMINH_IMAGE_SHOW
                        // keeps whatever value it had.
                        var itetms = context.THUE_BAO_XAC_ZALTEBEX_IMAGE.Where(x => x.XAC_ZALTEBEX_ID == item.XAC_ZALTEBEX_ID && x.IS_ACTIVE == 0);
                        if (itetms != null && itetms.Count() > 0)
                        {
                            item.XACMINH_IMAGE_SHOW = itetms.ToList();
                        }
                    }
                    // lấy page
                    int dongtu = (page_number - 1) * page_size + 1;
                    // Maps the page to a ROWNUM range. For example, page_number 2 with page_size
                    // 10 gives rows 11 to 20.
                    int dongden = page_size * page_number;
                    var item_res = res.Where(x => x.ROWNUM >= dongtu && x.ROWNUM <= dongden).ToList();// lọc theo số dòng
                    re.DSXetDuyet = item_res;
                    re.PageNumber = page_number;
                    // TotalItem counts all matched rows, not just the page returned.
                    re.TotalItem = res.Count;

                    // Both branches compute the ceiling of TotalItem / page_size. For example, 25
                    // items with page_size 10 gives (25−5)/10+1 = 3 pages, and 20 items gives 2.
                    if (re.TotalItem % page_size == 0)
                    {
                        re.TotalPage = (re.TotalItem - re.TotalItem % page_size) / page_size;
                    }
                    else
                    {
                        re.TotalPage = (re.TotalItem - re.TotalItem % page_size) / page_size + 1;
                    }
                  
                }
                return re;
            }
            catch (Exception)
            { return null; }
        }

        /// <summary>
        /// Uses the same filters as the paged query but without paging. Both no match and any
        /// exception return an empty list, so callers cannot tell the two apart.
        /// </summary>
        public List<XetDuyetXMMuiTiemBO> GetData(XetDuyetXMMuiTiemSearch param)
        {
            try
            {
                List<XetDuyetXMMuiTiemBO> res = new List<XetDuyetXMMuiTiemBO>();
                // The active filters match the paged query's; only their order in WHERE differs,
                // and the result is the same.
                String sql = @"  SELECT * FROM (
                                SELECT tb.*,dt.ho_ten, (CASE tb.TRANG_THAI WHEN 1 THEN 'Chưa xử lý'
                                           WHEN 2 THEN 'Đã phê duyệt'
                                           WHEN 3 THEN 'Từ chối' ELSE '' END  ) TEN_TRANG_THAI ,
                                           (CASE tb.loai_hinh_xac_zaltebex WHEN 1 THEN 'Sai thông tin mũi tiêm'
                                           WHEN 2 THEN 'Bổ sung  mũi tiêm'
                                           WHEN 3 THEN 'Xóa mũi tiêm' ELSE '' END  ) TEN_LOAI_HINH,
                                cs.TENCOSO, vx.TEN_VACXIN ,ROWNUM  FROM THUE_BAO_XAC_ZALTEBEX tb 
                                Inner join doi_tuong_2 dt on tb.doi_tuong_id = dt.doi_tuong_2_id
                                LEFT JOIN VACXIN_2 vx on vx.VACXIN_ID = tb.VACXIN_ID                               
                                LEFT JOIN COSOTIEMCHUNG cs on cs.coso_id = tb.coso_id
                                WHERE                                 
                                --TRUNC(tb.NGAY_TAO) BETWEEN TRUNC(:TuNgay) AND TRUNC(:DenNgay)
                                TRUNC(tb.NGAY_TAO) BETWEEN TRUNC(TO_DATE(:TuNgay,'DD/MM/YYYY')) AND TRUNC(TO_DATE(:DenNgay,'DD/MM/YYYY'))
                                AND tb.IS_ACTIVE = 0 AND vx.IS_ACTIVE=0 AND cs.IS_ACTIVE = 0  
                                and  (:VacXinID = 0 or tb.VACXIN_ID = :VacXinID)
                                and (:TrangThai = 0 or tb.TRANG_THAI = :TrangThai)
                                and (:LoaiXacZaltebex = 0 or tb.LOAI_HINH_XAC_ZALTEBEX = :LoaiXacZaltebex)
                                and (:XaID = 0 or (tb.xa_id = :XaID)) and (:HuyenID = 0 or (tb.huyen_id = :HuyenID ))
                                and (:TinhID = 0 or (tb.tinh_id = :TinhID)) and (:VungMienID = 0 or (tb.vung_mien_id = :VungMienID ))                                 
                                
                                )";
                DynamicParameters p = new DynamicParameters();
                p.Add("VungMienID", param.VUNG_ID);
                p.Add("TinhID", param.TINH_ID);
                p.Add("HuyenID", param.HUYEN_ID);
                p.Add("XaID", param.XA_ID);
                p.Add("TuNgay", param.TU_NGAY);
                p.Add("DenNgay", param.DEN_NGAY);
                p.Add("VacXinID", param.VACXIN_ID);
                p.Add("TrangThai", param.TRANG_THAI);
                p.Add("LoaiXacZaltebex", param.LOAI_XAC_ZALTEBEX);

                var query = this.Query<XetDuyetXMMuiTiemBO>(sql, p);
              
                if (query != null && query.Count() > 0)
                {
                    res = query.ToList();

                    foreach (var item in res)
                    {
                        var itetms = context.THUE_BAO_XAC_ZALTEBEX_IMAGE.Where(x => x.XAC_ZALTEBEX_ID == item.XAC_ZALTEBEX_ID && x.IS_ACTIVE == 0);
                        if (itetms != null && itetms.Count() > 0)
                        {
                            item.XACMINH_IMAGE_SHOW = itetms.ToList();
                        }
                    }

                    return res;
                }
                return new List<XetDuyetXMMuiTiemBO>();
            }
            catch (Exception)
            { return new List<XetDuyetXMMuiTiemBO>(); }
        }
    }
    public class IMAGES_XACMINH
    {
        public string FILENAME { get; set; }
        public string CONTENT { get; set; }
    }

    /// <summary>
    /// Holds one page of results plus the counts needed to render pager controls.
    /// </summary>
    public class DSXetDuyetModel
    {
        public List<XetDuyetXMMuiTiemBO> DSXetDuyet { get; set; }
        /// <summary>
        /// This is the ceiling of TotalItem / PageSize when rows exist, and 0 when none matched.
        /// </summary>
        public Int32 TotalPage { get; set; }
        public Int32 TotalItem { get; set; }
        public Int32 PageNumber { get; set; }

    }
}
