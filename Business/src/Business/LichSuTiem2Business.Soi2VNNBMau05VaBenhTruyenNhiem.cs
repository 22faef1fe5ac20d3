/*
 * Computes report figures for one locality over a date range. The first two methods each send one
 * size-zero Elasticsearch search to the vaccination-history index named in app settings, filtered
 * by locality and recognition date. They read only nested per-antigen, per-dose bucket counts into
 * fixed fields of a KetQuaTiemVGBBO. The third runs an Oracle query that combines two report
 * tables with UNION ALL and sums them into one UonVanPhuNu row. The methods share no state beyond
 * the GetElasticClient and QueryAsync helpers, so they can be called in any order.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Business.CommonBusiness;
using Business.CommonBusiness.BaoCao;
using Business.CommonBusiness.Elasticsearch;
using Business.CommonHelper;
using Dapper;
using Model.TCMR;
using Nest;

namespace Business.Business
{
    public partial class LichSuTiem2Business : GenericBussiness<LICH_SU_TIEM_2>
    {
        /// <summary>
        /// Fills RUBELA from dose 2 of antigen key 8 and DPT4 from dose 4 of antigen key 290, both
        /// from the same aggregation response.
        /// </summary>
        public async Task<KetQuaTiemVGBBO> TimKiemDoiTuongLichSuTiemSoi2TheoDiaPhuongMau05Elastic(BaoCaoSearchBO searchBO, int diaPhuongId)
        {
            try
            {
                string defaultIndex = ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_LICH_SU_TIEM_INDEX].ToString();
                var client = GetElasticClient();
                // The query keeps documents whose DIA_PHUONG_TREN_HO_SO_ID equals diaPhuongId and
                // whose NGAY_CONG_NHAN falls from TU_NGAY up to, but not including, the day after
                // TOI_NGAY, so the whole end day counts. For example, TOI_NGAY 31/01 gives an
                // upper bound of 01/02 exclusive.
                int PageSize = 0;

                //size = 0 -> queryResponse.Documents trả về null
                var searchResponse = client.Search<DoiTuongLichSuTiemBo>(s => s.Size(PageSize)
                    .Index(defaultIndex)
                    .Query(q =>
                        q.Term(p => p.DIA_PHUONG_TREN_HO_SO_ID, diaPhuongId) && (q.DateRange(dr => dr
                    .Field(p => p.NGAY_CONG_NHAN)
                    .GreaterThanOrEquals(DateTimeHelper.ParseInddmmyyyy2(searchBO.TU_NGAY))
                    .LessThan(DateTimeHelper.ParseInddmmyyyy2(searchBO.TOI_NGAY).AddDays(1)))))
                    .Aggregations(e => e
                        .Nested("GroupNested", c => c
                            .Path(p => p.LICH_SU_TIEM)
                            .Aggregations(a => a
                                .Terms("KHANG_NGUYEN_ID", o => o
                                    .Field(p => p.LICH_SU_TIEM.First().KHANG_NGUYEN_ID)
                                    .Size((int)KhachTheoTinhTrang.MAX.GetHashCode())
                                    .Aggregations(i => i
                                        .Terms("THU_TU_MUI_TIEM_KHANG_NGUYEN", l => l
                                            .Field(p => p.LICH_SU_TIEM.First().MUI_TIEM)
                                    ))))))

                        );

                // Any antigen/dose pair absent from the buckets leaves its field at the value a
                // new KetQuaTiemVGBBO holds.
                KetQuaTiemVGBBO ketQua = new KetQuaTiemVGBBO();
                // The nested aggregation counts entries in LICH_SU_TIEM, not parent documents, so
                // a bucket's DocCount is the number of matching injection-history entries. The
                // dose sub-aggregation sets no size, so Elasticsearch returns at most its default
                // of ten dose values per antigen.
                foreach (var khangNguyen in searchResponse.Aggregations.Nested("GroupNested").Terms("KHANG_NGUYEN_ID").Buckets)
                {
                    // Terms bucket keys come back as strings, so antigen and dose ids are compared
                    // as text.
                    if (khangNguyen.Key == "8")
                    {
                        foreach (var mui in khangNguyen.Terms("THU_TU_MUI_TIEM_KHANG_NGUYEN").Buckets)
                        {
                            if (mui.Key == "2")
                            {
                                // A missing DocCount becomes 0, and the long count is narrowed to
                                // int.
                                ketQua.RUBELA = mui.DocCount.HasValue ? (int)mui.DocCount.Value : 0;
                            }
                        }
                    }
                    else if (khangNguyen.Key == "290")
                    {
                        foreach (var mui in khangNguyen.Terms("THU_TU_MUI_TIEM_KHANG_NGUYEN").Buckets)
                        {
                            if (mui.Key == "4")
                            {
                                ketQua.DPT4 = mui.DocCount.HasValue ? (int)mui.DocCount.Value : 0;
                            }
                        }
                    }


                }
                return ketQua;
            } catch (Exception)
            {
                // Any failure, including a missing config key or a bad date, is passed on to
                // the caller as an error, so callers can tell no data apart from a failure.
                throw;
            }
        }

        /// <summary>
        /// Runs the same filtered search as the previous method with a differently named dose
        /// sub-aggregation, then reads doses 1, 2 and 3 of antigen key 9 into VNNB1, VNNB2 and
        /// VNNB3.
        /// </summary>
        public async Task<KetQuaTiemVGBBO> TimKiemDoiTuongLichSuTiemVNNBTheoDiaPhuongMau05Elastic(BaoCaoSearchBO searchBO, int diaPhuongId)
        {
            try
            {
                string defaultIndex = ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_LICH_SU_TIEM_INDEX].ToString();
                var client = GetElasticClient();
                int PageSize = 0;

                //size = 0 -> queryResponse.Documents trả về null
                var searchResponse = client.Search<DoiTuongLichSuTiemBo>(s => s.Size(PageSize)
                    .Index(defaultIndex)
                    .Query(q =>
                        q.Term(p => p.DIA_PHUONG_TREN_HO_SO_ID, diaPhuongId) && (q.DateRange(dr => dr
                    .Field(p => p.NGAY_CONG_NHAN)
                    .GreaterThanOrEquals(DateTimeHelper.ParseInddmmyyyy2(searchBO.TU_NGAY))
                    .LessThan(DateTimeHelper.ParseInddmmyyyy2(searchBO.TOI_NGAY).AddDays(1)))))
                    .Aggregations(e => e
                        .Nested("GroupNested", c => c
                            .Path(p => p.LICH_SU_TIEM)
                            .Aggregations(a => a
                                .Terms("KHANG_NGUYEN_ID", o => o
                                    .Field(p => p.LICH_SU_TIEM.First().KHANG_NGUYEN_ID)
                                    .Size((int)KhachTheoTinhTrang.MAX.GetHashCode())
                                    .Aggregations(i => i
                                        .Terms("THU_TU_MUI_VNNB", l => l
                                            .Field(p => p.LICH_SU_TIEM.First().MUI_TIEM)
                                    ))))))

                        );

                KetQuaTiemVGBBO ketQua = new KetQuaTiemVGBBO();
                foreach (var khangNguyen in searchResponse.Aggregations.Nested("GroupNested").Terms("KHANG_NGUYEN_ID").Buckets)
                {
                    // Buckets for every other antigen are ignored. Dose keys other than 1 to 3
                    // under key 9 are also skipped.
                    if (khangNguyen.Key == "9")
                    {
                        foreach (var mui in khangNguyen.Terms("THU_TU_MUI_VNNB").Buckets)
                        {
                            if (mui.Key == "1")
                            {
                                ketQua.VNNB1 = mui.DocCount.HasValue ? (int)mui.DocCount.Value : 0;
                            }
                            else if (mui.Key == "2")
                            {
                                ketQua.VNNB2 = mui.DocCount.HasValue ? (int)mui.DocCount.Value : 0;
                            }
                            else if (mui.Key == "3")
                            {
                                ketQua.VNNB3 = mui.DocCount.HasValue ? (int)mui.DocCount.Value : 0;
                            }

                        }
                    }
                }
                return ketQua;
            }
            catch (Exception)
            {
                // A failure here is also passed on to the caller.
                throw;
            }
        }

        /// <summary>
        /// Unlike the Elasticsearch methods, this reads relational report tables and has no
        /// try/catch, so database errors go straight to the caller.
        /// </summary>
        public async Task<UonVanPhuNu> BenhTruyenNhiemMau04(BaoCaoSearchBO searchBO, int diaPhuongId)
        {
            // The first branch counts BC_TCMR06_UVSS detail rows by NGAY_CHET within the range,
            // with an exclusive bound one day past the end date. It also counts the rows where
            // DUOC_DIEU_TRA = 1, and those where both UON_VAN_SO_SINH and DUOC_DIEU_TRA are 1. The
            // second branch works on monthly BC_TCMR05_BTN reports for BENH_TRUYEN_NHIEM_ID 5. It
            // dates each report on the 15th of its month and keeps reports from the first day of
            // the start month to the 25th of the end month. It then sums the four case columns and
            // the four death columns. Each branch fills the other branch's columns with 0, so the
            // outer GROUP BY adds them into one row. The thang 1–12 filter keeps the constructed
            // date valid.
            string sql = @" SELECT x.DIA_PHUONG_ID,
                SUM(x.CHET_SO_SINH_TONG) as CHET_SO_SINH_TONG,
                SUM(x.CHET_SO_SINH_DIEU_TRA) as CHET_SO_SINH_DIEU_TRA,
                SUM(x.UVSS_MAC) as UVSS_MAC,
                SUM(x.UVSS_DIEU_TRA) as UVSS_DIEU_TRA,
                SUM(x.UVSS_CHET) as UVSS_CHET

                FROM ( 
                SELECT NVL(NVL(bc.XA_ID,HUYEN_ID),TINH_ID) AS DIA_PHUONG_ID,
                  COUNT(*)                                 AS CHET_SO_SINH_TONG,
                  SUM(
                  CASE
                    WHEN CT.DUOC_DIEU_TRA = 1
                    THEN 1
                    ELSE 0
                  END) AS CHET_SO_SINH_DIEU_TRA,
                  0    AS UVSS_MAC,
                  SUM(
                  CASE
                    WHEN CT.UON_VAN_SO_SINH = 1
                    AND CT.DUOC_DIEU_TRA    = 1
                    THEN 1
                    ELSE 0
                  END) AS UVSS_DIEU_TRA,
                  0    AS UVSS_CHET
                FROM BC_TCMR06_UVSS bc
                JOIN BC_TCMR06_UVSS_CHI_TIET ct
                ON bc.BAO_CAO_ID = ct.BAO_CAO_ID
                WHERE (CT.NGAY_CHET)                          >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR')
                AND (CT.NGAY_CHET)                             < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR')+ INTERVAL '1' DAY
                AND ct.IS_ACTIVE                               = 0
                AND bc.TRANG_THAI                              = 1
                AND BC.IS_ACTIVE                               = 0
                AND  NVL(NVL(bc.XA_ID, bc.HUYEN_ID), bc.TINH_ID) = :diaPhuongId
                GROUP BY NVL(NVL(bc.XA_ID, bc.HUYEN_ID), bc.TINH_ID)
                UNION ALL
                SELECT NVL(NVL(bc.XA_ID,HUYEN_ID),TINH_ID)                                                            AS DIA_PHUONG_ID,
                  0                                                                                                   AS CHET_SO_SINH_TONG,
                  0                                                                                                   AS CHET_SO_SINH_DIEU_TRA,
                  SUM(ct.DUOI_1T_TCDD_MAC + ct.DUOI_1T_KO_TCDD_MAC + ct.DUOI_1T_KO_TC_MAC + ct.DUOI_1T_KO_RO_MAC)     AS UVSS_MAC,
                  0                                                                                                   AS UVSS_DIEU_TRA,
                  SUM(ct.DUOI_1T_TCDD_CHET + ct.DUOI_1T_KO_TCDD_CHET + ct.DUOI_1T_KO_TC_CHET + ct.DUOI_1T_KO_RO_CHET) AS UVSS_CHET
                FROM BC_TCMR05_BTN bc
                JOIN BC_TCMR05_BTN_CHI_TIET ct
                ON bc.BAO_CAO_ID = ct.BAO_CAO_ID
                WHERE TO_DATE('15/'
                  || (
                  CASE
                    WHEN bc.thang < 10
                    THEN '0'
                      || TO_CHAR(bc.thang)
                    ELSE TO_CHAR(bc.thang)
                  END)
                  || '/'
                  || TO_CHAR(bc.nam), 'dd/MM/yyyy')
  
                  BETWEEN 
                  to_date('01' || SUBSTR(:p_Tu_Ngay, 3), 'dd/MM/yyyy' )
                  and
                  to_date('25' || SUBSTR(:p_Toi_Ngay, 3), 'dd/MM/yyyy' )
                AND ct.IS_ACTIVE            = 0
                AND bc.TRANG_THAI           = 1
                AND BC.IS_ACTIVE            = 0
                AND ct.BENH_TRUYEN_NHIEM_ID = 5
                AND bc.thang                > 0
                AND bc.thang                < 13
                AND NVL(NVL(bc.XA_ID, bc.HUYEN_ID), bc.TINH_ID) = :diaPhuongId
                GROUP BY NVL(NVL(bc.XA_ID, bc.HUYEN_ID), bc.TINH_ID)
                ) x GROUP BY x.DIA_PHUONG_ID ";

            // The parameter names match the :diaPhuongId, :p_Tu_Ngay and :p_Toi_Ngay placeholders.
            // The dates are passed as strings, and the SQL expects them in dd/MM/yyyy form.
            // SUBSTR(x, 3) keeps "/MM/yyyy", so a start of 05/03/2024 becomes 01/03/2024. The
            // locality is the first non-null of XA_ID, HUYEN_ID and TINH_ID.
            var parameters = new DynamicParameters();
            parameters.Add("diaPhuongId", diaPhuongId);
            parameters.Add("p_Tu_Ngay", searchBO.TU_NGAY);
            parameters.Add("p_Toi_Ngay", searchBO.TOI_NGAY);

            // Both branches filter to the single diaPhuongId, so the query yields at most one row.
            // When neither table has matching reports, FirstOrDefault returns null rather than a
            // zero-filled object.
            var result = (await QueryAsync<UonVanPhuNu>(sql, parameters,
                null, null, CommandType.Text)).FirstOrDefault();

            return result;
        }
    }
}
