/*
 * Manages vaccination bookings for one vaccination facility: paged search, a detail view,
 * approving or rejecting pending bookings, and the facility's booking time slots and holidays.
 * Every public method takes a facility id and puts it into its SQL, either as a direct facility
 * filter or by joining through the agent row linked to that facility, so each call only sees or
 * changes rows of that facility. Each method builds its own SQL, opens a connection from the base
 * class, runs the statement with Dapper, and closes it again, so no state is shared between calls.
 * Flat query rows are reshaped into business objects, with person fields passed through
 * NiisDoiTuongBusiness.Tranform and vaccines gathered into a per-booking list.
 */
using Business.CommonBusiness.NiisBO;
using Business.Business.DichVuTCDV;
using Business.CommonBusiness.DichVuTCDV;
using Business.DTO;
using Business.Exceptions;
using System;
using Dapper;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Business.Business.NiisBusiness
{
    /// <summary>
    /// Inherits GetDbConnection and GetNextSEQValue from GenericBussiness; it holds no fields, so
    /// instances can be created per request and methods called in any order.
    /// </summary>
    public class DatTiemBusiness : GenericBussiness<object>
    {
        /// <summary>
        /// Returns one page of bookings for facility cosoId, matching the optional filters in
        /// input. It runs a count query and a paged row query with the same filters, groups the
        /// joined rows back into one DatTiemBO per booking with its vaccines in ds_vacxin, and
        /// builds the nested person object through NiisDoiTuongBusiness.Tranform. PageNumber is
        /// expected to start at 1.
        /// </summary>
        public PagedList<DatTiemBO> TimKiemDatTiem(TimKiemDatTiemInput input, int cosoId)
        {
            // Joins booking, facility, agent, person and vaccine, so each booking appears once per
            // vaccine. Booking and birth dates come back as dd/mm/yyyy text. ROW_NUMBER numbers
            // these joined rows newest booking first, with ties broken by higher booking id; the
            // outer query in the paging step selects a range of these numbers.
            var SELECT_ROW_STATEMENT = new StringBuilder(
            @"SELECT l.lich_dat_tiem_id,
                                                l.thue_bao_id,
                                                l.so_dien_thoai as dien_thoai_dat_tiem,
                                                to_char(l.ngay_dat_tiem,'dd/mm/yyyy') as ngay_dat_tiem,
                                                l.khung_thoi_gian as thoi_gian_dat_tiem,
                                                l.email,                                                
                                                l.trang_thai,
                                                l.ghi_chu,
                                                l.co_so_id,
                                                l.doi_tuong_id,
                                                d.ma_doi_tuong,
                                                d.ho_ten,
                                                to_char(d.ngay_sinh,'dd/mm/yyyy') as ngay_sinh,
                                                d.gioi_tinh,
                                                d.dan_toc_id,
                                                d.so_dien_thoai,
                                                d.ma_dinh_danh     AS cmnd,
                                                d.tinh_id          AS ho_khau_tinh_id,
                                                d.huyen_id         AS ho_khau_huyen_id,
                                                d.xa_id            AS ho_khau_xa_id,
                                                d.dia_chi          AS ho_khau_dia_chi,
                                                d.tinh_dang_ky_id  AS tam_tru_tinh_id,
                                                d.huyen_dang_ky_id AS tam_tru_huyen_id,
                                                d.xa_dang_ky_id    AS tam_tru_xa_id,
                                                d.dia_chi_dang_ky  AS tam_tru_dia_chi,
                                                d.tiem_chung_day_du,
                                                d.ngay_tiem_chung_day_du,
                                                d.so_mui_uvss_me_tiem,
                                                d.tre_duoc_bao_ve_uvss,
                                                d.ten_me,
                                                d.nam_sinh_me,
                                                d.cmt_me,
                                                d.dien_thoai_me,
                                                d.ten_bo,
                                                d.nam_sinh_bo,
                                                d.cmt_bo,
                                                d.dien_thoai_bo,
                                                d.ten_nguoi_bao_ho,
                                                d.nam_sinh_nguoi_bao_ho,
                                                d.dien_thoai_nguoi_bao_ho,
                                                v.vacxin_id,
                                                v.ten_vacxin,
                                                v.khang_nguyen,
                                                d.cmt_nguoi_bao_ho, ROW_NUMBER() OVER(ORDER BY l.ngay_dat_tiem desc, l.lich_dat_tiem_id desc) as Rn
                                            FROM lich_dat_tiem l
                                            JOIN cosotiemchung c
                                            ON l.co_so_id = c.coso_id
                                            JOIN tcdv_dai_ly dl
                                            ON c.coso_id = dl.co_so_id
                                            JOIN doi_tuong_2 d
                                            ON l.doi_tuong_id    = d.doi_tuong_2_id
                                            JOIN LICH_DAT_TIEM_VACXIN ldtvx
                                            ON l.LICH_DAT_TIEM_ID = ldtvx.LICH_DAT_TIEM_ID
                                            JOIN VACXIN_2 v
                                            ON ldtvx.vacxin_id   = v.vacxin_id
                                            WHERE l.is_active    = 0
                                            AND c.is_active      = 0
                                            AND dl.is_active     = 0
                                            AND d.is_active      = 0 AND c.coso_id = :CoSoId
                                            
                                            ");

            // Has the same FROM and WHERE as the row query, and the filter blocks below append the
            // same conditions to both, so the total counts exactly the rows that are paged; any
            // change to the joins or filters must be made in both statements. The count is in
            // joined booking–vaccine rows, not in distinct bookings.
            var SELECT_COUNT_STATEMENT = new StringBuilder(


            @"SELECT count(*)
                                            FROM lich_dat_tiem l
                                            JOIN cosotiemchung c
                                            ON l.co_so_id = c.coso_id
                                            JOIN tcdv_dai_ly dl
                                            ON c.coso_id = dl.co_so_id
                                            JOIN doi_tuong_2 d
                                            ON l.doi_tuong_id    = d.doi_tuong_2_id
                                            JOIN LICH_DAT_TIEM_VACXIN ldtvx
                                            ON l.LICH_DAT_TIEM_ID = ldtvx.LICH_DAT_TIEM_ID
                                            JOIN VACXIN_2 v
                                            ON ldtvx.vacxin_id   = v.vacxin_id
                                            WHERE l.is_active    = 0
                                            AND c.is_active      = 0
                                            AND dl.is_active     = 0
                                            AND d.is_active      = 0 AND c.coso_id = :CoSoId
                                            ");

            // Two parameter sets are kept in step because only the row query gets the FromRn and
            // ToRn paging bounds.
            var queryParams = new DynamicParameters();
            var queryParamsForCount = new DynamicParameters();
            queryParams.Add("CoSoId", cosoId);
            queryParamsForCount.Add("CoSoId", cosoId);

            // Each optional filter is added only when its input has text other than whitespace.
            // The value is trimmed and bound as a parameter, never pasted into the SQL, and the
            // same condition and value go to both queries.
            if (!string.IsNullOrWhiteSpace(input.TuNgay))
            {
                SELECT_ROW_STATEMENT.AppendLine(" AND l.ngay_dat_tiem >= to_date(:TuNgay, 'dd/mm/yyyy')");
                SELECT_COUNT_STATEMENT.AppendLine(" AND l.ngay_dat_tiem >= to_date(:TuNgay, 'dd/mm/yyyy')");

                queryParams.Add("TuNgay", input.TuNgay.Trim());
                queryParamsForCount.Add("TuNgay", input.TuNgay.Trim());
            }

            // Adding one day to the end date and comparing with "<" keeps every booking on the end
            // day itself, whatever its time. For an end day D, rows up to just before midnight at
            // the start of D+1 match.
            if (!string.IsNullOrWhiteSpace(input.ToiNgay))
            {
                SELECT_ROW_STATEMENT.AppendLine(" AND l.ngay_dat_tiem  < to_date(:ToiNgay, 'dd/mm/yyyy') + 1");
                SELECT_COUNT_STATEMENT.AppendLine(" AND l.ngay_dat_tiem  < to_date(:ToiNgay, 'dd/mm/yyyy') + 1");

                queryParams.Add("ToiNgay", input.ToiNgay.Trim());
                queryParamsForCount.Add("ToiNgay", input.ToiNgay.Trim());
            }

            // Matches the person code exactly, with no wildcard or case folding.
            if (!string.IsNullOrWhiteSpace(input.MaDoiTuong))
            {
                SELECT_ROW_STATEMENT.AppendLine(" AND d.ma_doi_tuong   = :MaDoiTuong");
                SELECT_COUNT_STATEMENT.AppendLine(" AND d.ma_doi_tuong   = :MaDoiTuong");

                queryParams.Add("MaDoiTuong", input.MaDoiTuong.Trim());
                queryParamsForCount.Add("MaDoiTuong", input.MaDoiTuong.Trim());
            }

            // Filters on the phone number stored on the booking, not the person's own phone
            // number.
            if (!string.IsNullOrWhiteSpace(input.SoDienThoai))
            {
                SELECT_ROW_STATEMENT.AppendLine(" AND l.so_dien_thoai  = :SoDienThoai");
                SELECT_COUNT_STATEMENT.AppendLine(" AND l.so_dien_thoai  = :SoDienThoai");

                queryParams.Add("SoDienThoai", input.SoDienThoai.Trim());
                queryParamsForCount.Add("SoDienThoai", input.SoDienThoai.Trim());
            }

            // Skipped when TrangThai is null or empty. Dapper expands an array parameter used with
            // IN into one bind variable per element, so several status values can be matched at
            // once.
            if (input.TrangThai != null && input.TrangThai.Length > 0)
            {
                SELECT_ROW_STATEMENT.AppendLine(" AND l.trang_thai    IN :TrangThai");
                SELECT_COUNT_STATEMENT.AppendLine(" AND l.trang_thai    IN :TrangThai");

                queryParams.Add("TrangThai", input.TrangThai);
                queryParamsForCount.Add("TrangThai",input.TrangThai);
            }


            // Paging wraps the numbered query and keeps rows whose number falls in the requested
            // range, still in Rn order.
            string query = "SELECT * FROM (" + SELECT_ROW_STATEMENT.ToString() + ") p WHERE p.Rn >= :FromRn AND p.Rn <= :ToRn ORDER BY p.Rn";
            // Worked example: PageNumber 3 and PageSize 10 give FromRn (3-1)*10+1 = 21 and ToRn
            // 3*10 = 30, so rows 21 to 30 are returned. Because the range covers joined rows, a
            // page can hold fewer than PageSize bookings when a booking has several vaccines.
            queryParams.Add("FromRn", (input.PageNumber - 1) * input.PageSize + 1);
            queryParams.Add("ToRn", input.PageNumber * input.PageSize);

            // The using block disposes the connection even if a query throws; the explicit Open
            // and Close only bracket the two queries.
            using (var connection = GetDbConnection())
            {
                connection.Open();

                // QueryFirstOrDefault on count(*) reads the single numeric value; it would give 0
                // only if no row came back.
                var totalItem = connection.QueryFirstOrDefault<int>(SELECT_COUNT_STATEMENT.ToString(), queryParamsForCount);
                // Both results are read before the connection is closed. Dapper's Query buffers by
                // default, so data is already in memory when it is enumerated further down.
                var data = connection.Query<DatTiemBO>(query, queryParams);

                connection.Close();

                // The helper is created once per call and reused for every booking on the page.
                var _doiTuongBusiness = new NiisDoiTuongBusiness();

                // With a total of 0 the method skips grouping and returns the empty result in the
                // else branch, where DataList is null rather than an empty list.
                if (totalItem > 0)
                {
                    // The key holds every booking and person column but none of the vaccine
                    // columns, so the rows of one booking, which differ only in vaccine, fall into
                    // one group. Enumerable.GroupBy yields groups in the order their first row
                    // appears, so bookings keep the Rn order. If two rows of the same booking
                    // differed in any key field, they would form separate groups.
                    var rs = data.GroupBy(x => new
                    {
                        x.lich_dat_tiem_id,
                        x.thue_bao_id,
                        x.dien_thoai_dat_tiem,
                        x.ngay_dat_tiem,
                        x.thoi_gian_dat_tiem,
                        x.email,
                        x.trang_thai,
                        x.ghi_chu,
                        x.ma_doi_tuong,
                        x.ho_ten,
                        x.ngay_sinh,
                        x.gioi_tinh,
                        x.dan_toc_id,
                        x.so_dien_thoai,
                        x.cmnd,
                        x.ho_khau_tinh_id,
                        x.ho_khau_huyen_id,
                        x.ho_khau_xa_id,
                        x.ho_khau_dia_chi,
                        x.tam_tru_tinh_id,
                        x.tam_tru_huyen_id,
                        x.tam_tru_xa_id,
                        x.tam_tru_dia_chi,
                        x.tiem_chung_day_du,
                        x.ngay_tiem_chung_day_du,
                        x.so_mui_uvss_me_tiem,
                        x.tre_duoc_bao_ve_uvss,
                        x.ten_me,
                        x.nam_sinh_me,
                        x.dien_thoai_me,
                        x.cmt_me,
                        x.ten_bo,
                        x.nam_sinh_bo,
                        x.dien_thoai_bo,
                        x.cmt_bo,
                        x.ten_nguoi_bao_ho,
                        x.nam_sinh_nguoi_bao_ho,
                        x.cmt_nguoi_bao_ho,
                        x.dien_thoai_nguoi_bao_ho
                    });

                    // First pass: one flat DatTiemBO per group, copying the key fields, with the
                    // group's rows turned into its vaccine list.
                    var groups = new List<DatTiemBO>();
                    foreach(var g in rs)
                    {
                        var item = new DatTiemBO
                        {
                            lich_dat_tiem_id = g.Key.lich_dat_tiem_id,
                            thue_bao_id = g.Key.thue_bao_id,
                            dien_thoai_dat_tiem = g.Key.dien_thoai_dat_tiem,
                            ngay_dat_tiem = g.Key.ngay_dat_tiem,
                            thoi_gian_dat_tiem = g.Key.thoi_gian_dat_tiem,
                            email = g.Key.email,
                            trang_thai = g.Key.trang_thai,
                            ghi_chu = g.Key.ghi_chu,
                            ma_doi_tuong = g.Key.ma_doi_tuong,
                            ho_ten = g.Key.ho_ten,
                            ngay_sinh = g.Key.ngay_sinh,
                            gioi_tinh = g.Key.gioi_tinh,
                            dan_toc_id = g.Key.dan_toc_id,
                            so_dien_thoai = g.Key.so_dien_thoai,
                            cmnd = g.Key.cmnd,
                            ho_khau_tinh_id = g.Key.ho_khau_tinh_id,
                            ho_khau_huyen_id = g.Key.ho_khau_huyen_id,
                            ho_khau_xa_id = g.Key.ho_khau_xa_id,
                            ho_khau_dia_chi = g.Key.ho_khau_dia_chi,
                            tam_tru_tinh_id = g.Key.tam_tru_tinh_id,
                            tam_tru_huyen_id = g.Key.tam_tru_huyen_id,
                            tam_tru_xa_id = g.Key.tam_tru_xa_id,
                            tam_tru_dia_chi = g.Key.tam_tru_dia_chi,
                            tiem_chung_day_du = g.Key.tiem_chung_day_du,
                            ngay_tiem_chung_day_du = g.Key.ngay_tiem_chung_day_du,
                            so_mui_uvss_me_tiem = g.Key.so_mui_uvss_me_tiem,
                            tre_duoc_bao_ve_uvss = g.Key.tre_duoc_bao_ve_uvss,
                            ten_me = g.Key.ten_me,
                            nam_sinh_me = g.Key.nam_sinh_me,
                            dien_thoai_me = g.Key.dien_thoai_me,
                            cmt_me = g.Key.cmt_me,
                            ten_bo = g.Key.ten_bo,
                            nam_sinh_bo = g.Key.nam_sinh_bo,
                            dien_thoai_bo = g.Key.dien_thoai_bo,
                            cmt_bo = g.Key.cmt_bo,
                            ten_nguoi_bao_ho = g.Key.ten_nguoi_bao_ho,
                            nam_sinh_nguoi_bao_ho = g.Key.nam_sinh_nguoi_bao_ho,
                            cmt_nguoi_bao_ho = g.Key.cmt_nguoi_bao_ho,
                            dien_thoai_nguoi_bao_ho = g.Key.dien_thoai_nguoi_bao_ho
                        };

                        // Each row in the group contributes one VacxinBO, in page order; a vaccine
                        // that appears twice for the same booking is added twice.
                        item.ds_vacxin = new List<VacxinBO>();

                        // Only the vaccine columns are read from each row; the other columns are
                        // already copied from the key.
                        foreach (var l in g)
                        {
                            var vacxin = new VacxinBO
                            {
                                VACXIN_ID = l.vacxin_id,
                                TEN_VACXIN = l.ten_vacxin,
                                KHANG_NGUYEN = l.khang_nguyen
                            };
                            item.ds_vacxin.Add(vacxin);
                        }
                        groups.Add(item);
                    }



                    // Second pass builds the returned objects: booking fields are copied, the flat
                    // person columns are packed into a DoiTuongBO and handed to Tranform, whose
                    // result becomes doi_tuong, and the vaccine list from the first pass is
                    // carried over unchanged. TotalItem is the joined-row count from the count
                    // query.
                    return new PagedList<DatTiemBO>
                    {
                        TotalItem = totalItem,
                        PageNumber = input.PageNumber,
                        PageSize = input.PageSize,
                        DataList = groups.Select(x => new DatTiemBO
                        {
                            lich_dat_tiem_id = x.lich_dat_tiem_id,
                            thue_bao_id = x.thue_bao_id,
                            dien_thoai_dat_tiem = x.dien_thoai_dat_tiem,
                            ngay_dat_tiem = x.ngay_dat_tiem,
                            thoi_gian_dat_tiem = x.thoi_gian_dat_tiem,
                            email = x.email,
                            trang_thai = x.trang_thai,
                            ghi_chu = x.ghi_chu,
                            doi_tuong = _doiTuongBusiness.Tranform(new DoiTuongBO {
                                MA_DOI_TUONG = x.ma_doi_tuong,
                                HO_TEN = x.ho_ten,
                                NGAY_SINH = x.ngay_sinh,
                                GIOI_TINH = x.gioi_tinh,
                                DAN_TOC_ID = x.dan_toc_id,
                                SO_DIEN_THOAI = x.so_dien_thoai,
                                CMND = x.cmnd,
                                HO_KHAU_TINH_ID = x.ho_khau_tinh_id,
                                HO_KHAU_HUYEN_ID = x.ho_khau_huyen_id,
                                HO_KHAU_XA_ID = x.ho_khau_xa_id,
                                HO_KHAU_DIA_CHI = x.ho_khau_dia_chi,
                                TAM_TRU_TINH_ID = x.tam_tru_tinh_id,
                                TAM_TRU_HUYEN_ID = x.tam_tru_huyen_id,
                                TAM_TRU_XA_ID = x.tam_tru_xa_id,
                                TAM_TRU_DIA_CHI = x.tam_tru_dia_chi,
                                TIEM_CHUNG_DAY_DU = x.tiem_chung_day_du,
                                NGAY_TIEM_CHUNG_DAY_DU = x.ngay_tiem_chung_day_du,
                                SO_MUI_UVSS_ME_TIEM = x.so_mui_uvss_me_tiem,
                                TRE_DUOC_BAO_VE_UVSS = x.tre_duoc_bao_ve_uvss,
                                TEN_ME = x.ten_me,
                                NAM_SINH_ME = x.nam_sinh_me,
                                DIEN_THOAI_ME = x.dien_thoai_me,
                                CMT_ME = x.cmt_me,
                                TEN_BO = x.ten_bo,
                                NAM_SINH_BO = x.nam_sinh_bo,
                                DIEN_THOAI_BO = x.dien_thoai_bo,
                                CMT_BO = x.cmt_bo,
                                TEN_NGUOI_BAO_HO = x.ten_nguoi_bao_ho,
                                NAM_SINH_NGUOI_BAO_HO = x.nam_sinh_nguoi_bao_ho,
                                CMT_NGUOI_BAO_HO = x.cmt_nguoi_bao_ho,
                                DIEN_THOAI_NGUOI_BAO_HO = x.dien_thoai_nguoi_bao_ho
                            }),
                            ds_vacxin = x.ds_vacxin
                        }).ToList()
                    };
                }
                else
                {
                    // The empty result echoes the requested page number and size so the caller can
                    // still render paging controls.
                    return new PagedList<DatTiemBO>
                    {
                        TotalItem = 0,
                        PageNumber = input.PageNumber,
                        PageSize = input.PageSize,
                        DataList = null
                    };

                }
            }
        }

        /// <summary>
        /// Returns one booking of facility cosoId with its person and vaccine list, or throws
        /// UserFriendlyException when no active booking with that id exists under an active
        /// facility, agent and person of that facility. Booking and person are read in one query,
        /// then the vaccines in a second query.
        /// </summary>
        public DatTiemBO XemChiTiet(decimal lich_dat_tiem_id, int cosoId)
        {
            // Selects no vaccine columns, so the join yields at most one row per booking id;
            // vaccines are read separately below. Unlike the search query, ngay_dat_tiem is
            // selected as the raw column here.
            string SELECT_ROW_STATEMENT =
            @"SELECT l.lich_dat_tiem_id,
                                    l.thue_bao_id,
                                    l.so_dien_thoai AS dien_thoai_dat_tiem,
                                    l.ngay_dat_tiem,
                                    l.khung_thoi_gian AS thoi_gian_dat_tiem,
                                    l.email,
                                    l.trang_thai,
                                    l.ghi_chu,
                                    l.co_so_id,
                                    l.doi_tuong_id,
                                    d.ma_doi_tuong,
                                    d.ho_ten,
                                    TO_CHAR(d.ngay_sinh,'dd/mm/yyyy') AS ngay_sinh,
                                    d.gioi_tinh,
                                    d.dan_toc_id,
                                    d.so_dien_thoai,
                                    d.ma_dinh_danh     AS cmnd,
                                    d.tinh_id          AS ho_khau_tinh_id,
                                    d.huyen_id         AS ho_khau_huyen_id,
                                    d.xa_id            AS ho_khau_xa_id,
                                    d.dia_chi          AS ho_khau_dia_chi,
                                    d.tinh_dang_ky_id  AS tam_tru_tinh_id,
                                    d.huyen_dang_ky_id AS tam_tru_huyen_id,
                                    d.xa_dang_ky_id    AS tam_tru_xa_id,
                                    d.dia_chi_dang_ky  AS tam_tru_dia_chi,
                                    d.tiem_chung_day_du,
                                    d.ngay_tiem_chung_day_du,
                                    d.so_mui_uvss_me_tiem,
                                    d.tre_duoc_bao_ve_uvss,
                                    d.ten_me,
                                    d.nam_sinh_me,
                                    d.cmt_me,
                                    d.dien_thoai_me,
                                    d.ten_bo,
                                    d.nam_sinh_bo,
                                    d.cmt_bo,
                                    d.dien_thoai_bo,
                                    d.ten_nguoi_bao_ho,
                                    d.nam_sinh_nguoi_bao_ho,
                                    d.dien_thoai_nguoi_bao_ho,
                                    d.cmt_nguoi_bao_ho
                                FROM lich_dat_tiem l
                                JOIN cosotiemchung c
                                ON l.co_so_id = c.coso_id
                                JOIN tcdv_dai_ly dl
                                ON c.coso_id = dl.co_so_id
                                JOIN doi_tuong_2 d
                                ON l.doi_tuong_id = d.doi_tuong_2_id
                                WHERE l.is_active = 0
                                AND c.is_active   = 0
                                AND dl.is_active  = 0
                                AND d.is_active   = 0
                                AND l.lich_dat_tiem_id = :LichDatTiemId
                                AND c.coso_id     = :CoSoId";
            // Anonymous-object property names must match the :LichDatTiemId and :CoSoId bind names
            // in the SQL.
            var queryParams = new { LichDatTiemId = lich_dat_tiem_id, CoSoId = cosoId };
            using (var connection = GetDbConnection())
            {
                connection.Open();

                // Returns null when nothing matches, which leads to the exception at the end of
                // the method.
                var record = connection.QueryFirstOrDefault<DatTiemBO>(SELECT_ROW_STATEMENT, queryParams);

                connection.Close();

                if (record != null)
                {
                    // The flat record is copied into a fresh DatTiemBO with only the booking
                    // fields, so the person columns appear solely inside doi_tuong.
                    var _doiTuongBusiness = new NiisDoiTuongBusiness();
                    var data = new DatTiemBO
                    {
                        lich_dat_tiem_id = record.lich_dat_tiem_id,
                        thue_bao_id = record.thue_bao_id,
                        dien_thoai_dat_tiem = record.dien_thoai_dat_tiem,
                        ngay_dat_tiem = record.ngay_dat_tiem,
                        thoi_gian_dat_tiem = record.thoi_gian_dat_tiem,
                        email = record.email,
                        trang_thai = record.trang_thai,
                        ghi_chu = record.ghi_chu
                    };


                    // The person fields go through Tranform in the same way as in the search, so
                    // both methods return the same doi_tuong shape.
                    data.doi_tuong = _doiTuongBusiness.Tranform(new DoiTuongBO
                    {
                        MA_DOI_TUONG = record.ma_doi_tuong,
                        HO_TEN = record.ho_ten,
                        NGAY_SINH = record.ngay_sinh,
                        GIOI_TINH = record.gioi_tinh,
                        DAN_TOC_ID = record.dan_toc_id,
                        SO_DIEN_THOAI = record.so_dien_thoai,
                        CMND = record.cmnd,
                        HO_KHAU_TINH_ID = record.ho_khau_tinh_id,
                        HO_KHAU_HUYEN_ID = record.ho_khau_huyen_id,
                        HO_KHAU_XA_ID = record.ho_khau_xa_id,
                        HO_KHAU_DIA_CHI = record.ho_khau_dia_chi,
                        TAM_TRU_TINH_ID = record.tam_tru_tinh_id,
                        TAM_TRU_HUYEN_ID = record.tam_tru_huyen_id,
                        TAM_TRU_XA_ID = record.tam_tru_xa_id,
                        TAM_TRU_DIA_CHI = record.tam_tru_dia_chi,
                        TIEM_CHUNG_DAY_DU = record.tiem_chung_day_du,
                        NGAY_TIEM_CHUNG_DAY_DU = record.ngay_tiem_chung_day_du,
                        SO_MUI_UVSS_ME_TIEM = record.so_mui_uvss_me_tiem,
                        TRE_DUOC_BAO_VE_UVSS = record.tre_duoc_bao_ve_uvss,
                        TEN_ME = record.ten_me,
                        NAM_SINH_ME = record.nam_sinh_me,
                        DIEN_THOAI_ME = record.dien_thoai_me,
                        CMT_ME = record.cmt_me,
                        TEN_BO = record.ten_bo,
                        NAM_SINH_BO = record.nam_sinh_bo,
                        DIEN_THOAI_BO = record.dien_thoai_bo,
                        CMT_BO = record.cmt_bo,
                        TEN_NGUOI_BAO_HO = record.ten_nguoi_bao_ho,
                        NAM_SINH_NGUOI_BAO_HO = record.nam_sinh_nguoi_bao_ho,
                        CMT_NGUOI_BAO_HO = record.cmt_nguoi_bao_ho,
                        DIEN_THOAI_NGUOI_BAO_HO = record.dien_thoai_nguoi_bao_ho,
                    });

                    // Vaccine links are filtered on their own is_active = 0, keyed by the id of
                    // the record already found, so a booking from another facility never reaches
                    // this query.
                    var selectQueryDsVacxinDatTiem =
                    @"SELECT v.ten_vacxin,
                                                v.vacxin_id,
                                                v.khang_nguyen
                                            FROM lich_dat_tiem_vacxin l
                                            JOIN vacxin_2 v
                                            ON l.vacxin_id           = v.vacxin_id
                                            WHERE l.lich_dat_tiem_id = :LichDatTiemId
                                            AND l.is_active          =0";
                    // The connection was closed above; Dapper opens a closed connection for the
                    // call and closes it again afterwards, so this query runs without an explicit
                    // Open.
                    var dsVacxin = connection.Query<VacxinBO>(selectQueryDsVacxinDatTiem, new { LichDatTiemId = record.lich_dat_tiem_id });
                    
                    // A booking with no active vaccine links gets an empty list, not null.
                    data.ds_vacxin = dsVacxin.ToList();
                    return data;
                }
                // One message covers a missing id, an inactive row and a booking from another
                // facility, so callers cannot tell these cases apart.
                throw new UserFriendlyException("Lịch đặt tiêm không tồn tại hoặc đã bị xóa hoặc bạn không có quyền xem lịch đặt tiêm này");
            }
        }

        /// <summary>
        /// Moves a booking from the new status (MoiDat) to approved (DaDuyet), overwriting ghi_chu
        /// and stamping ngay_sua with the database time. The conditions in WHERE make this a
        /// one-way step: only an active booking of facility cosoId that is still new is changed. It
        /// returns the number of rows updated, 1 on success and 0 otherwise, and does not throw on
        /// 0, so the caller must check the result.
        /// </summary>
        public int PheDuyet(PheDuyetDatTiemInput input, int cosoId)
        {
            string updateQuery =
            @"UPDATE lich_dat_tiem
                            SET trang_thai         = :TrangThaiDaDuyet,
                                ghi_chu              = :GhiChu,
                                ngay_sua             = sysdate
                            WHERE lich_dat_tiem_id = :LichDatTiemId
                            AND is_active          = 0
                            AND co_so_id           = :CoSoId
                            AND trang_thai         = :TrangThaiChoDuyet";

            var queryParams = new DynamicParameters();
            // Status values are bound as the integer values of the DatTiemStatus enum, so the
            // numbers stored in trang_thai must match that enum.
            queryParams.Add("TrangThaiDaDuyet", (int)DatTiemStatus.DaDuyet);
            // ghi_chu is written as given, so a null input clears any earlier note.
            queryParams.Add("GhiChu", input.ghi_chu);
            queryParams.Add("LichDatTiemId", input.lich_dat_tiem_id);
            queryParams.Add("CoSoId", cosoId);
            queryParams.Add("TrangThaiChoDuyet", (int)DatTiemStatus.MoiDat);

            using (var connection = GetDbConnection())
            {
                connection.Open();
                // Execute returns the affected row count; calling again on an approved booking
                // returns 0 because the status check no longer matches.
                var rowEffect = connection.Execute(updateQuery,queryParams);
                connection.Close();

                return rowEffect;
            }
        }

        /// <summary>
        /// Works like PheDuyet but sets the rejected status (TuChoi); it also applies only to
        /// active new bookings of facility cosoId and returns 0 instead of throwing when nothing
        /// changed.
        /// </summary>
        public int TuChoi(PheDuyetDatTiemInput input, int cosoId)
        {
            string updateQuery =
            @"UPDATE lich_dat_tiem
                            SET trang_thai         = :TrangThaiTuChoi,
                                ghi_chu              = :GhiChu,
                                ngay_sua             = sysdate
                            WHERE lich_dat_tiem_id = :LichDatTiemId
                            AND is_active          = 0
                            AND co_so_id           = :CoSoId
                            AND trang_thai         = :TrangThaiChoDuyet";

            var queryParams = new DynamicParameters();
            queryParams.Add("TrangThaiTuChoi", (int)DatTiemStatus.TuChoi);
            queryParams.Add("GhiChu", input.ghi_chu);
            queryParams.Add("LichDatTiemId", input.lich_dat_tiem_id);
            queryParams.Add("CoSoId", cosoId);
            // Requiring the new status prevents rejecting an already approved booking, or
            // rejecting one twice.
            queryParams.Add("TrangThaiChoDuyet", (int)DatTiemStatus.MoiDat);

            using (var connection = GetDbConnection())
            {
                connection.Open();
                // A 0 here covers a missing id, another facility's booking and a booking already
                // handled.
                var rowEffect = connection.Execute(updateQuery, queryParams);
                connection.Close();

                return rowEffect;
            }
        }
        /// <summary>
        /// Lists the booking time slots of the agent linked to facility cosoId, sorted by start
        /// time, as KhungThoiGianDatTiemBO objects filled by Dapper from every column of the slot
        /// table.
        /// </summary>
        public List<KhungThoiGianDatTiemBO> GetKhungThoiGianDatTiem(int cosoId)
        {
            // Slots belong to an agent, not to a facility, so the join goes through the agent to
            // reach the facility; the is_active filters apply to the agent and the facility rows.
            string SELECT_ROW_STATEMENT =
                @"SELECT k.*
                            FROM khung_thoi_gian_dat_tiem k
                            JOIN tcdv_dai_ly dl
                            ON k.dai_ly_id = dl.dai_ly_id
                            JOIN cosotiemchung c
                            ON dl.co_so_id     = c.coso_id
                            WHERE dl.is_active = 0
                            AND c.is_active    = 0
                            AND c.coso_id      = :CoSoId ORDER BY k.thoi_gian_bat_dau";

            using (var connection = GetDbConnection())
            {
                connection.Open();

                var ds = connection.Query<KhungThoiGianDatTiemBO>(SELECT_ROW_STATEMENT, new { CoSoId = cosoId });

                connection.Close();

                // Returns an empty list, not null, when the facility has no slots.
                return ds.ToList();
            }
        }
        /// <summary>
        /// Deletes one time slot for good and returns the deleted row count; it throws
        /// UserFriendlyException when nothing was deleted.
        /// </summary>
        public int XoaKhungThoiGianDatTiem(decimal khung_thoi_gian_dat_tiem_id, int cosoId)
        {
            // The EXISTS subquery deletes the slot only if its agent is linked to facility cosoId,
            // so an id from another facility deletes nothing and leads to the exception.
            string DELETE_ROW_STATEMENT =
            @"DELETE
                            FROM khung_thoi_gian_dat_tiem k
                            WHERE k.khung_thoi_gian_dat_tiem_id = :KhungThoiGianDatTiemId
                            AND EXISTS
                                (SELECT *
                                FROM tcdv_dai_ly dl
                                JOIN cosotiemchung c
                                ON dl.co_so_id   = c.coso_id
                                AND dl.dai_ly_id = k.dai_ly_id
                                AND c.coso_id    = :CoSoId
                                )";
            using (var connection = GetDbConnection())
            {
                connection.Open();

                var rowEffect = connection.Execute(DELETE_ROW_STATEMENT,new { KhungThoiGianDatTiemId = khung_thoi_gian_dat_tiem_id, CoSoId = cosoId });

                connection.Close();

                // A count of 0 means the id was not found or belongs to another facility; both
                // cases get the same message.
                if(rowEffect > 0)
                {
                    return rowEffect;
                }

                throw new UserFriendlyException("Không thể xóa khung thời gian đặt tiêm. Lý do: khung thời gian không tồn tại hoặc bị xóa hoặc bạn không có quyền xóa");
            }
        }

        /// <summary>
        /// Adds a time slot for the agent of facility cosoId and returns the same input object with
        /// its new id filled in. The id is taken from KHUNG_THOI_GIAN_DAT_TIEM_SEQ before the
        /// insert so it can be written back to the caller.
        /// </summary>
        public KhungThoiGianDatTiemBO ThemKhungThoiGianDatTiem(KhungThoiGianDatTiemBO input, int cosoId)
        {
            var tcdvDaiLyBusiness = new TcdvDaiLyBusiness();
            // The agent is looked up from the facility; its DaiLyId is the owner of the new slot,
            // and the caller cannot choose another agent.
            var tcdvDaiLy = tcdvDaiLyBusiness.GetDaiLyByCoSoId(cosoId);

            decimal khungThoiGianDatTiemId = base.GetNextSEQValue("KHUNG_THOI_GIAN_DAT_TIEM_SEQ");

            // Only the id, agent and the four time fields are inserted; other columns of the table
            // get their database defaults.
            string insertStatement =
                @"INSERT
                                INTO KHUNG_THOI_GIAN_DAT_TIEM
                                    (KHUNG_THOI_GIAN_DAT_TIEM_ID,
                                    DAI_LY_ID,
                                    NGAY_TRONG_TUAN,
                                    THOI_GIAN_BAT_DAU,
                                    THOI_GIAN_KET_THUC,
                                    KHOANG_THOI_GIAN
                                    )
                                    VALUES
                                    (
                                    :KhungThoiGianDatTiemId,
                                    :DaiLyId,
                                    :NgayTrongTuan,
                                    :ThoiGianBatDau,
                                    :ThoiGianKetThuc,
                                    :KhoangThoiGian
                                    )";
            using (var connection = GetDbConnection())
            {
                connection.Open();

                // Values come from the input's day-of-week, start, end and interval fields and are
                // bound unchanged, with no check here that start comes before end.
                var rowEffect = connection.Execute(insertStatement, new { KhungThoiGianDatTiemId = khungThoiGianDatTiemId, DaiLyId = tcdvDaiLy.DaiLyId, NgayTrongTuan = input.ngay_trong_tuan, ThoiGianBatDau = input.thoi_gian_bat_dau, ThoiGianKetThuc = input.thoi_gian_ket_thuc, KhoangThoiGian = input.khoang_thoi_gian });

                connection.Close();

                if (rowEffect > 0)
                {
                    // The caller's object is changed in place, so the reference passed in and the
                    // one returned are the same object.
                    input.khung_thoi_gian_dat_tiem_id = khungThoiGianDatTiemId;

                    return input;
                }

                throw new UserFriendlyException("Không thể thêm khung thời gian đặt tiêm");
            }
        }

        /// <summary>
        /// Lists the holidays of the agent linked to facility cosoId, with each date as dd/mm/yyyy
        /// text; only rows whose holiday, agent and facility all have is_active = 0 are returned.
        /// </summary>
        public List<NgayLeBO> GetDsNgayLe(int cosoId)
        {
            // The aliases NgayLeId and ngay are the names Dapper maps onto NgayLeBO. There is no
            // ORDER BY, so the database may return the holidays in any order.
            string SELECT_ROW_STATEMENT =
            @"SELECT nl.ngay_le_id as NgayLeId, to_char(nl.ngay, 'dd/mm/yyyy') as ngay
                            FROM ngay_le nl
                            JOIN tcdv_dai_ly dl
                            ON nl.dai_ly_id = dl.dai_ly_id
                            JOIN cosotiemchung c
                            ON dl.co_so_id     = c.coso_id
                            WHERE nl.is_active = 0
                            AND dl.is_active   = 0
                            AND c.is_active    =0
                            AND c.coso_id      = :CoSoId";

            using (var connection = GetDbConnection())
            {
                connection.Open();

                var ds = connection.Query<NgayLeBO>(SELECT_ROW_STATEMENT, new { CoSoId = cosoId });

                connection.Close();

                return ds.ToList();
            }
        }
        /// <summary>
        /// Deletes one holiday for good and returns the deleted row count; it throws
        /// UserFriendlyException when nothing matched.
        /// </summary>
        public int XoaNgayLe(decimal NgayLeId, int CoSoId)
        {
            // Besides matching the id, the row must be active, and the EXISTS subquery requires
            // its agent to be an active agent of an active facility with id CoSoId.
            string DELETE_ROW_STATEMENT =
            @"DELETE
                            FROM ngay_le nl
                            WHERE nl.is_active = 0
                            AND nl.ngay_le_id  = :NgayLeId
                            AND EXISTS
                              (SELECT *
                              FROM tcdv_dai_ly dl
                              JOIN cosotiemchung c
                              ON dl.co_so_id     = c.coso_id
                              WHERE dl.is_active =0
                              AND c.is_active    = 0
                              AND dl.dai_ly_id   = nl.dai_ly_id
                              AND c.coso_id      = :CoSoId
                              )";
            using (var connection = GetDbConnection())
            {
                connection.Open();

                // The anonymous object takes its property names from the method parameters CoSoId
                // and NgayLeId, and those names must match the :CoSoId and :NgayLeId bind names;
                // renaming either parameter would break the binding.
                var rowEffect = connection.Execute(DELETE_ROW_STATEMENT, new { CoSoId, NgayLeId });

                connection.Close();

                // A count of 0 covers a missing id, an inactive row and another facility's holiday
                // alike.
                if (rowEffect > 0)
                {
                    return rowEffect;
                }

                throw new UserFriendlyException("Không thể xóa ngày lễ. Lý do: ngày lễ không tồn tại hoặc đã bị xóa hoặc bạn không có quyền");
            }
        }
        /// <summary>
        /// Adds a holiday for the agent of facility cosoId and returns the input object with
        /// NgayLeId set from NGAY_LE_SEQ. The new row is active, so it shows up in GetDsNgayLe and
        /// can be deleted with XoaNgayLe.
        /// </summary>
        public NgayLeBO ThemNgayLe(NgayLeBO input, int cosoId)
        {

            var tcdvDaiLyBusiness = new TcdvDaiLyBusiness();
            // The owning agent comes from the facility, in the same way as when adding a time
            // slot.
            var tcdvDaiLy = tcdvDaiLyBusiness.GetDaiLyByCoSoId(cosoId);

            decimal ngayLeId = base.GetNextSEQValue("NGAY_LE_SEQ");

            // Ngay is parsed from text in dd/mm/yyyy form, the same form GetDsNgayLe returns; text
            // in another form makes to_date fail and the insert throws. ngay_tao is set from the
            // database clock and is_active is set to 0.
            string insertStatement =
                @"INSERT
                            INTO ngay_le
                              (
                                ngay_le_id,
                                dai_ly_id,
                                ngay,
                                nguoi_tao,
                                ngay_tao,
                                is_active
                              )
                              VALUES
                              (
                                :NgayLeId,
                                :DaiLyId,
                                to_date(:Ngay, 'dd/mm/yyyy'),
                                :NguoiTao,
                                sysdate,
                                0
                              )";
            using (var connection = GetDbConnection())
            {
                connection.Open();

                // NguoiTao is taken from the input as is, and the sequence id is bound as
                // NgayLeId.
                var rowEffect = connection.Execute(insertStatement, new
                {
                    NgayLeId = ngayLeId,
                    DaiLyId = tcdvDaiLy.DaiLyId,
                    Ngay = input.Ngay,
                    NguoiTao = input.NguoiTao
                });

                connection.Close();

                if (rowEffect > 0)
                {
                    // As with time slots, the id is written back onto the object the caller passed
                    // in.
                    input.NgayLeId = ngayLeId;

                    return input;
                }

                // Reached only when the insert reports no row; a database error throws before this
                // line.
                throw new UserFriendlyException("Không thể xóa ngày lễ. Lý do: ngày lễ không tồn tại hoặc đã bị xóa hoặc bạn không có quyền");
            }
        }
    }
}
