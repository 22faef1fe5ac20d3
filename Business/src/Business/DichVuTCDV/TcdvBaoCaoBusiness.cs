/*
 * Builds and runs three Oracle-style SQL reports (colon bind names, to_date, trunc, DECODE)
 * through Dapper on a connection from the inherited GetDbConnection. Each method starts from fixed
 * SQL text and appends a filter clause only when its input is set, adding the matching bind
 * parameter in the same step so the SQL text and the parameters stay in step. The two paged
 * methods wrap the grouped query in an outer select that filters on a ROW_NUMBER column, and run a
 * separate COUNT(*) over the same filtered text for the total. The third method returns every
 * matching row, unpaged. Each call opens and closes its own connection, and the class keeps no
 * state between calls.
 */
using System;
using Business.CommonBusiness.DichVuTCDV;
using Business.DTO;
using Dapper;
using Model.TCMR;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Business.CommonBusiness;
using Z.EntityFramework.Plus;

namespace Business.Business.DichVuTCDV
{
    /// <summary>
    /// Stateless report queries; every method rebuilds its SQL and parameters on each call.
    /// </summary>
    public class TcdvBaoCaoBusiness : GenericBussiness<object>
    {
        /// <summary>
        /// Lists service registrations with their facility, user and service. PageNumber 0 returns
        /// all rows with TotalItem left at 0, and any other page number returns one page plus the
        /// grouped-row total. TU_NGAY and TOI_NGAY are bound on every call and parsed with
        /// 'dd/mm/yyyy', so both must be given in that form.
        /// </summary>
        public async Task<PagedList<TieuDungDichVuBO>> GetSoLieuTieuDung(BaoCaoSearchBO input)
        {

            // The select list is kept apart from the FROM/WHERE/GROUP BY text so the count query
            // can reuse that text with a different select. RowNo numbers the grouped rows by
            // province, district and facility name.
            var query = @"select t.tentinh ten_tinh,  h.tenhuyen ten_huyen,  cstc.tencoso ten_co_so, 
                                   nd.tendangnhap ten_dang_nhap, dvdk.ma_cong_tac_vien,
                                   dt.ma_doi_tuong, dt.ho_ten, dvdk.ten_nguoi_dang_ky, dvdk.dien_thoai_nhan_tin so_dien_thoai,
                                   to_char(dvdk.ngay_tao, 'dd/mm/yyyy') ngay_dang_ky, dv.ma_dich_vu, dv.ten_dich_vu, dv.phi_dich_vu,
                                   row_number () over (order by t.tentinh,h.tenhuyen, cstc.tencoso) as RowNo ";
            Dapper.DynamicParameters parameters = new Dapper.DynamicParameters();
            var mainQueryBuilder = new StringBuilder();
            // tinh is an inner join, so a facility without an active province row is dropped.
            // huyen and xa are left joins, so a facility missing either still appears with nulls.
            // Rows are kept only where their is_active equals 0.
            mainQueryBuilder.Append(@"from tcdv_dich_vu_dang_ky dvdk
                            join dich_vu dv on dv.dich_vu_id = dvdk.dich_vu_id
                            join doi_tuong_2 dt on dt.doi_tuong_2_id = dvdk.doi_tuong_id
                            join dm_nguoidung nd on nd.dm_nguoidung_id = dvdk.nguoi_tao
                            join cosotiemchung cstc on nd.coso_id = cstc.coso_id
                            join tinh t on t.is_active = 0 and cstc.tinh_id = t.tinh_id
                            left join huyen h on h.is_active = 0 and cstc.huyen_id = h.huyen_id
                            left join xa x on x.is_active = 0 and cstc.xa_id = x.xa_id
                            where dvdk.is_active = 0  and cstc.is_active = 0");
            // Each area id filters only when it is greater than 0, so 0 or a negative value means
            // no filter at that level. The three ids are applied independently and are not checked
            // against each other.
            if (input.TINH_ID > 0)
            {
                mainQueryBuilder.Append(" and cstc.tinh_id   = :tinhId ");
                parameters.Add("tinhId", input.TINH_ID);
            }

            if (input.HUYEN_ID > 0)
            {
                mainQueryBuilder.Append(" and cstc.huyen_id   = :huyenId ");
                parameters.Add("huyenId", input.HUYEN_ID);
            }

            if (input.XA_ID > 0)
            {
                mainQueryBuilder.Append(" and cstc.xa_id   = :xaId ");
                parameters.Add("xaId", input.XA_ID);
            }

            // A null or non-positive service type means every type is included.
            if (input.LOAI_DICH_VU != null && input.LOAI_DICH_VU > 0)
            {
                mainQueryBuilder.Append(" and dv.LOAI_DICH_VU   = :p_LOAI_DICH_VU ");
                parameters.Add("p_LOAI_DICH_VU", input.LOAI_DICH_VU);
            }

            // trunc drops the time of ngay_tao, so both bounds are inclusive by whole day. A
            // registration made late in the evening of the TOI_NGAY day still matches. The GROUP
            // BY repeats every non-window column of the select list, so it folds rows with
            // identical values into one output row.
            mainQueryBuilder.Append(@" and trunc(dvdk.ngay_tao) >= to_date(:tuNgay,'dd/mm/yyyy') 
                                      and trunc(dvdk.ngay_tao) <= to_date(:toiNgay,'dd/mm/yyyy') 
                                      group by t.tentinh, h.tenhuyen,  cstc.tencoso, nd.tendangnhap, dvdk.ma_cong_tac_vien, 
                                      dt.ma_doi_tuong, dt.ho_ten, dvdk.ten_nguoi_dang_ky, dvdk.dien_thoai_nhan_tin,  
                                      to_char(dvdk.ngay_tao, 'dd/mm/yyyy'), dv.ma_dich_vu, dv.ten_dich_vu, dv.phi_dich_vu ");
            parameters.Add("tuNgay", input.TU_NGAY);
            parameters.Add("toiNgay", input.TOI_NGAY);
            using (var connection = GetDbConnection())
            {
                connection.Open();
                int countTotal = 0;
                IEnumerable<TieuDungDichVuBO> result = null;
                // When PageNumber is 0 there is no count query and no row-number window, and
                // countTotal stays 0.
                if (input.PageNumber == 0)
                {
                    result = await connection.QueryAsync<TieuDungDichVuBO>(query + mainQueryBuilder.ToString(), parameters);
                }
                else
                {
                    // The count keeps the same FROM/WHERE/GROUP BY, so it counts grouped rows,
                    // which are the rows RowNo numbers. It runs before FromRn and ToRn are added,
                    // so at that point the parameters hold only names its text uses.
                    countTotal = await connection.QueryFirstOrDefaultAsync<int>(
                        "SELECT count(*) from (select  t.tentinh  " + mainQueryBuilder.ToString() + " )", parameters);
                    // RowNo is a window alias that cannot be filtered at the same query level, so
                    // the page filter sits in an outer select.
                    var getListTransQuery =
                            "SELECT * FROM (" + query + mainQueryBuilder.ToString()
                            + ") WHERE RowNo >= :FromRn AND RowNo <= :ToRn ORDER BY RowNo";
                    // Page bounds are inclusive: PageNumber 3 with PageSize 20 gives FromRn 41 and
                    // ToRn 60.
                    parameters.Add("FromRn", ((input.PageNumber - 1) * input.PageSize) + 1);
                    parameters.Add("ToRn", input.PageNumber * input.PageSize);

                    result = await connection.QueryAsync<TieuDungDichVuBO>(getListTransQuery, parameters);
                }

                connection.Close();
                return new PagedList<TieuDungDichVuBO>
                {
                    PageNumber = input.PageNumber,
                    PageSize = input.PageSize,
                    DataList = result.ToList(),
                    TotalItem = countTotal,

                };

            }

        }

        /// <summary>
        /// Sums messages and amounts per facility and agent from send-history rows that have
        /// neither a doi_tuong_id nor a dich_vu_dang_ky_id. Every filter is optional, and pageSize
        /// -1 returns all rows on a single page.
        /// </summary>
        public async Task<PagedList<GetTcdvBcTinNhanChuDongTongQuanOutput>>
            XemBaoCaoTinNhanChuDongTongQuan(int? loaiCoSo, int? tinhId, int? huyenId, int? xaId, string tuNgay,
                string toiNgay, int pageSize, int pageNumber)
        {
            // query and countQuery get the same clauses in the same order. The count text differs
            // only in leaving out the RowNo column, so both group the same rows.
            var query = new StringBuilder();
            var countQuery = new StringBuilder();
            // Only active facilities and agents are included. RowNo orders by province, district,
            // commune and facility name, then by facility id.
            query.Append(@"SELECT t.tentinh                                                                    AS TenTinh,
                                        t.tinh_id                                                                         AS TinhId,
                                        h.tenhuyen                                                                        AS TenHuyen,
                                        h.huyen_id                                                                        AS HuyenId,
                                        x.tenxa                                                                           AS TenXa,
                                        x.xa_id                                                                           AS XaId,
                                        c.tencoso                                                                         AS TenCoSo,
                                        c.coso_id                                                                         AS CoSoId,
                                        dl.dai_ly_id                                                                      AS DaiLyId,
                                        dl.ma_cong_tac_vien                                                               AS MaCongTacVien,
                                        SUM(lsgt.so_tin_nhan)                                                             AS SoTinNhan,
                                        SUM(lsgt.so_tien)                                                                 AS SoTien,
                                        ROW_NUMBER() OVER (ORDER BY t.TENTINH, h.TENHUYEN, x.TENXA, c.TENCOSO, c.COSO_ID) AS RowNo
                                    FROM cosotiemchung c
                                    JOIN tcdv_dai_ly dl
                                    ON c.coso_id = dl.co_so_id
                                    JOIN tcdv_lich_su_gui_tin lsgt
                                    ON dl.dai_ly_id = lsgt.dai_ly_id
                                    JOIN tinh t
                                    ON c.tinh_id = t.tinh_id
                                    LEFT JOIN huyen h
                                    ON c.huyen_id = h.huyen_id
                                    LEFT JOIN xa x
                                    ON c.xa_id                   = x.xa_id
                                    WHERE c.is_active            = 0
                                    AND dl.is_active             = 0
                                    AND lsgt.doi_tuong_id       IS NULL
                                    AND lsgt.dich_vu_dang_ky_id IS NULL");
            countQuery.Append(@"SELECT t.tentinh                                                                    AS TenTinh,
                                        t.tinh_id                                                                         AS TinhId,
                                        h.tenhuyen                                                                        AS TenHuyen,
                                        h.huyen_id                                                                        AS HuyenId,
                                        x.tenxa                                                                           AS TenXa,
                                        x.xa_id                                                                           AS XaId,
                                        c.tencoso                                                                         AS TenCoSo,
                                        c.coso_id                                                                         AS CoSoId,
                                        dl.dai_ly_id                                                                      AS DaiLyId,
                                        dl.ma_cong_tac_vien                                                               AS MaCongTacVien,
                                        SUM(lsgt.so_tin_nhan)                                                             AS SoTinNhan,
                                        SUM(lsgt.so_tien)                                                                 AS SoTien
                                       
                                    FROM cosotiemchung c
                                    JOIN tcdv_dai_ly dl
                                    ON c.coso_id = dl.co_so_id
                                    JOIN tcdv_lich_su_gui_tin lsgt
                                    ON dl.dai_ly_id = lsgt.dai_ly_id
                                    JOIN tinh t
                                    ON c.tinh_id = t.tinh_id
                                    LEFT JOIN huyen h
                                    ON c.huyen_id = h.huyen_id
                                    LEFT JOIN xa x
                                    ON c.xa_id                   = x.xa_id
                                    WHERE c.is_active            = 0
                                    AND dl.is_active             = 0
                                    AND lsgt.doi_tuong_id       IS NULL
                                    AND lsgt.dich_vu_dang_ky_id IS NULL");


            DynamicParameters parameters = new DynamicParameters();
            DynamicParameters countParameters = new DynamicParameters();
            // Filters here test for null rather than > 0, so a value of 0 is applied as a real
            // filter.
            if (loaiCoSo != null)
            {
                query.Append(" AND c.phanloai = :PhanLoai");
                countQuery.Append(" AND c.phanloai = :PhanLoai");
                parameters.Add("PhanLoai", loaiCoSo);
                countParameters.Add("PhanLoai", loaiCoSo);
            }

            if (tinhId != null)
            {
                query.Append(" AND c.tinh_id = :TinhId");
                countQuery.Append(" AND c.tinh_id = :TinhId");
                parameters.Add("TinhId", tinhId);
                countParameters.Add("TinhId", tinhId);
            }

            if (huyenId != null)
            {
                query.Append(" AND c.huyen_id = :HuyenId");
                countQuery.Append(" AND c.huyen_id = :HuyenId");
                parameters.Add("HuyenId", huyenId);
                countParameters.Add("HuyenId", huyenId);
            }

            if (xaId != null)
            {
                query.Append(" AND c.xa_id = :XaId");
                countQuery.Append(" AND c.xa_id = :XaId");
                parameters.Add("XaId", xaId);
                countParameters.Add("XaId", xaId);
            }


            // The dates are trimmed before binding and parsed as 'dd/mm/yyyy'. A null or empty
            // value leaves that side of the range open.
            if (!string.IsNullOrEmpty(tuNgay))
            {
                query.Append(" AND lsgt.ngay_gui >= to_date(:TuNgay,'dd/mm/yyyy')");
                countQuery.Append(" AND lsgt.ngay_gui >= to_date(:TuNgay,'dd/mm/yyyy')");
                parameters.Add("TuNgay", tuNgay.Trim());
                countParameters.Add("TuNgay", tuNgay.Trim());
            }

            if (!string.IsNullOrEmpty(toiNgay))
            {
                // "< to_date(...) + 1" means before midnight after the end day, so the whole end
                // day is included without using trunc on ngay_sent's column. A message sent at
                // 23:59 on the toiNgay day still counts.
                query.Append(" AND lsgt.ngay_gui < to_date(:ToiNgay,'dd/mm/yyyy') + 1");
                countQuery.Append(" AND lsgt.ngay_gui < to_date(:ToiNgay,'dd/mm/yyyy') + 1");
                parameters.Add("ToiNgay", toiNgay.Trim());
                countParameters.Add("ToiNgay", toiNgay.Trim());
            }

            // Grouping includes dai_ly_id, so a facility with several agents yields one row per
            // agent.
            query.Append(@" GROUP BY t.tentinh,
                                        t.tinh_id,
                                        h.tenhuyen,
                                        h.huyen_id,
                                        x.tenxa,
                                        x.xa_id,
                                        c.tencoso,
                                        c.coso_id,
                                        dl.dai_ly_id,
                                        dl.ma_cong_tac_vien");
            countQuery.Append(@" GROUP BY t.tentinh,
                                        t.tinh_id,
                                        h.tenhuyen,
                                        h.huyen_id,
                                        x.tenxa,
                                        x.xa_id,
                                        c.tencoso,
                                        c.coso_id,
                                        dl.dai_ly_id,
                                        dl.ma_cong_tac_vien");

            // The page is cut in an outer query on p.RowNo, because the window alias cannot be
            // used in the inner WHERE.
            var getListTransQuery = "SELECT * FROM (" + query + ") p WHERE p.RowNo >= :FromRn AND p.RowNo <= :ToRn ORDER BY p.RowNo";
            // Counts grouped rows, matching the number of rows that RowNo numbers before paging.
            var COUNT = "SELECT COUNT(*) FROM (" + countQuery + ") p";

            // A pageSize of -1 sets the range from 1 to int.MaxValue, so every row comes back in
            // one result.
            if (pageSize == -1)
            {
                parameters.Add("FromRn", 1);
                parameters.Add("ToRn", int.MaxValue);
            }
            else
            {
                // The range is inclusive: pageNumber 2 with pageSize 10 gives rows 11 through 20.
                parameters.Add("FromRn", (pageNumber - 1) * pageSize + 1);
                parameters.Add("ToRn", (pageNumber * pageSize));
            }

            using (var connection = GetDbConnection())
            {
                connection.Open();
                var result = await connection.QueryAsync<GetTcdvBcTinNhanChuDongTongQuanOutput>(getListTransQuery, parameters);
                // COUNT(*) always yields one row, so QueryFirstAsync has a value to return.
                // TotalItem is the full grouped total, not the size of the page.
                var COUNTER = await connection.QueryFirstAsync<int>(COUNT, parameters);

                connection.Close();

                // PageSize is echoed as given, so a caller that passed -1 gets -1 back.
                return new PagedList<GetTcdvBcTinNhanChuDongTongQuanOutput>
                {
                    TotalItem = COUNTER,
                    PageNumber = pageNumber,
                    PageSize = pageSize,
                    DataList = result.ToList()
                };
            }
        }

        /// <summary>
        /// Runs synchronously and returns every matching software-service registration, with no
        /// paging. The user table is joined on facility, so a registration appears once for each
        /// active user account of its facility.
        /// </summary>
        public List<TcdvBaoCaoTieuDungPhanMemBO> XemBaoCaoTieuDungDichvuPhanMem(TcdvBaoCaoTieuDungDichVuPhanMemTimKiemInput input)
        {
            // ThanhTien is fee times quantity: a fee of 50000 with so_luong 3 gives 150000.
            // HinhThuc shows the debt label when a row in the debt-history table has TRANSCODE
            // equal to the registration id, and the card/wallet label otherwise. Unlike the first
            // report, tinh is a left join here.
            var query = @"SELECT t.tentinh                    AS TenTinh,
                                    h.tenhuyen                        AS TenHuyen,
                                    x.tenxa                           AS TenXa,
                                    c.tencoso                         AS TenCoSo,
                                    dm.tendangnhap                    AS TenDangNhap,
                                    dk.ma_cong_tac_vien               AS MaCongTacVien,
                                    TO_CHAR(dk.ngay_tao,'dd/mm/yyyy') AS NgayDangKy,
                                    dv.ma_dich_vu                     AS MaDichVu,
                                    dv.ten_dich_vu                    AS TenDichVu,
                                    dv.phi_dich_vu                    AS PhiDichVu,
                                    dk.so_luong                       AS SoLuong,
                                    (dv.phi_dich_vu * dk.so_luong)    AS ThanhTien,
                                    DECODE (cn.ID, null, 'Thẻ cào - Viettel Pay', 'Công nợ') HinhThuc
                                FROM tcdv_dai_ly dl
                                JOIN cosotiemchung c
                                ON dl.co_so_id = c.coso_id
                                JOIN tcdv_dang_ky_phan_mem dk
                                ON dl.dai_ly_id = dk.dai_ly_id
                                JOIN tcdv_dich_vu_phan_mem dv
                                ON dk.tcdv_phan_mem_dich_vu_id = dv.tcdv_dich_vu_phan_mem_id
                                JOIN dm_nguoidung dm
                                ON c.coso_id = dm.coso_id
                                LEFT JOIN tinh t
                                ON c.tinh_id = t.tinh_id
                                LEFT JOIN huyen h
                                ON c.huyen_id = h.huyen_id
                                LEFT JOIN xa x
                                ON c.xa_id         = x.xa_id
                                LEFT JOIN TCDV_LS_DB_BCCS_CONGNO_DV cn 
                                on cn.TRANSCODE = dk.TCDV_DANG_KY_PHAN_MEM_ID
                                WHERE dl.is_active =0
                                AND c.is_active    =0
                                AND dk.is_active   =0
                                AND dv.is_active   = 0
                                AND dm.is_active   =0 ";
            DynamicParameters parameters = new DynamicParameters();
            // A null id leaves that area level unfiltered.
            if (input.TinhId != null)
            {
                query += " AND c.tinh_id = :TinhId";
                parameters.Add("TinhId", input.TinhId);
            }

            if (input.HuyenId != null)
            {
                query += " AND c.huyen_id = :HuyenId";
                parameters.Add("HuyenId", input.HuyenId);
            }

            if (input.XaId != null)
            {
                query += " AND c.xa_id = :XaId";
                parameters.Add("XaId", input.XaId);
            }

            // The date strings are bound untrimmed and skipped only when null or whitespace. The
            // upper bound adds one day so the whole end day is included.
            if (!string.IsNullOrWhiteSpace(input.TuNgay))
            {
                query += " AND dk.ngay_tao >= to_date(:TuNgay, 'dd/mm/yyyy')";
                parameters.Add("TuNgay", input.TuNgay);
            }
            if (!string.IsNullOrWhiteSpace(input.ToiNgay))
            {
                query += " AND dk.ngay_tao < to_date(:ToiNgay, 'dd/mm/yyyy') + 1";
                parameters.Add("ToiNgay", input.ToiNgay);
            }
            // Dapper expands the array into one bind value per element for IN. The filter is added
            // only when at least one id is given, so a null or empty array means every service.
            if (input.DichVuIds != null && input.DichVuIds.Length > 0)
            {
                query += " AND dv.tcdv_dich_vu_phan_mem_id IN :DichVuIds";
                parameters.Add("DichVuIds", input.DichVuIds);
            }
            using (var cn = GetDbConnection())
            {
                cn.Open();
                var result = cn.Query<TcdvBaoCaoTieuDungPhanMemBO>(query, parameters);
                cn.Close();
                return result.ToList();
            }
        }

    }
}
