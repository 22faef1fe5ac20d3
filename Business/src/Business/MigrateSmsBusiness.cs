/*
 * Copies three kinds of message records into Oracle tables, one day-long window at a time. Each
 * public method steps forward one day at a time while the window start is before the end time. For
 * each window it fetches the records through a per-type business class and passes any non-empty
 * list to a private insert method. Each insert method opens its own OracleHelper connection, binds
 * every column as an array with one element per record, runs one batch statement and closes the
 * connection in finally. Insert errors are logged through the inherited log and rethrown, which
 * stops the walk at that day.
 */
using Business.Business.DichVuTinNhan;
using Business.CommonBusiness.MongoDB;
using DAL.Mongo;
using DAL.Mongo.TinNhan;
using Newtonsoft.Json;
using Oracle.ManagedDataAccess.Client;
using SqlTool;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Business.Business
{
    /// <summary>
    /// Holds no state of its own: each call builds fresh business and OracleHelper objects, and its
    /// methods use only the log inherited from the base class.
    /// </summary>
    public class MigrateSmsBusiness : GenericBussiness<object>
    {

        /// <summary>
        /// Walks from dtTuNgay to dtDenNgay in one-day windows. Example: from 00:00 on day D to
        /// 12:00 on day D+2, windows start at D, D+1 and D+2, and the last reads up to D+3 00:00,
        /// past dtDenNgay. If dtTuNgay is not before dtDenNgay, no window runs and the message
        /// reports 0.
        /// </summary>
        public async Task<string> ThemMoiTinNhanMoiTiem(DateTime dtTuNgay, DateTime dtDenNgay)
        {
            var batDau = dtTuNgay;
            decimal soluong = 0;
            while (batDau < dtDenNgay)
            {
                var tinhNhanMoiTiemBusiness = new TinNhanMoiTiemBusiness();
                // A new business object is made per window, and each fetch is awaited before that
                // day's insert, so days are handled strictly in order.
                var lstTinNhan = await tinhNhanMoiTiemBusiness.GetDsTinNhanTheoKhoangThoiGian(batDau, batDau.AddDays(1));
                // The total adds every record read; a failed batch insert throws to the caller.
                soluong += lstTinNhan.Count;
                if (lstTinNhan != null && lstTinNhan.Count > 0)
                {
                    // Skipped for an empty window, so a day with no records opens no connection.
                    insertDb_tn_moi_tiem(lstTinNhan);
                }
                batDau = batDau.AddDays(1);
            }
            // Both placeholders get the same total of records read, not a separate count of rows
            // written.
            return string.Format("Đã thực hiện migrate {0}/{1} tin nhắn mời tiêm", soluong, soluong);

        }

        /// <summary>
        /// Inserts all given records with one array-bound statement. Each parameter holds an array
        /// in list order, so element i of every array forms row i. Every array has data.Count
        /// elements, which is the count handed to ExecuteSqlBatch.
        /// </summary>
        private void insertDb_tn_moi_tiem(List<TIN_NHAN_MOI_TIEM> data)
        {
            var sqlHelper = new OracleHelper();
            try
            {
                sqlHelper.OpenConnection();
                // The column list and VALUES placeholders follow the same order as the parameter
                // list below; keep all three aligned when adding a column.
                string sql = @"INSERT INTO tin_nhan_moi_tiem (
                                        doi_tuong_id,
                                        noi_dung,
                                        nguoi_tao,
                                        co_so_tao,
                                        ngay_tao,
                                        trang_thai,
                                        is_active,
                                        so_dien_thoai,
                                        noi_dung_en,
                                        thoi_gian_gui,
                                        ngay_du_dinh_tiem,
                                        danh_sach_tre_tiem_id
                                    ) VALUES (
                                        :doiTuongId,
                                        :noiDung,
                                        :nguoiTao,
                                        :coSoTao,
                                        :ngayTao,
                                        :trangThai,
                                        :isActive,
                                        :soDienThoai,
                                        :noiDungEN,
                                        :thoiGianGui,
                                        :ngayDuDinhTiem,
                                        :danhSachTreTiemId
                                    )";

                // thoiGianGui and ngayDuDinhTiem are moved forward seven hours before binding,
                // while ngayTao is passed unchanged. A null THOI_GIAN_GUI stays null instead of
                // being shifted.
                List<OracleParameter> parms = new List<OracleParameter>
                {
                    new OracleParameter("doiTuongId", OracleDbType.Decimal, data.Select(o => o.DOI_TUONG_ID).ToArray(), ParameterDirection.Input),
                    new OracleParameter("noiDung", OracleDbType.Varchar2, data.Select(o => o.NOI_DUNG).ToArray(), ParameterDirection.Input),
                    new OracleParameter("nguoiTao", OracleDbType.Decimal, data.Select(o => o.NGUOI_TAO).ToArray(), ParameterDirection.Input),
                    new OracleParameter("coSoTao", OracleDbType.Decimal, data.Select(o => o.CO_SO_TAO).ToArray(), ParameterDirection.Input),
                    new OracleParameter("ngayTao", OracleDbType.Date, data.Select(o => o.NGAY_TAO).ToArray(), ParameterDirection.Input),
                    new OracleParameter("trangThai", OracleDbType.Int16, data.Select(o => o.TRANG_THAI).ToArray(), ParameterDirection.Input),
                    new OracleParameter("isActive", OracleDbType.Int16, data.Select(o => o.IS_ACTIVE).ToArray(), ParameterDirection.Input),
                    new OracleParameter("soDienThoai", OracleDbType.Varchar2, data.Select(o => o.SO_DIEN_THOAI).ToArray(), ParameterDirection.Input),
                    new OracleParameter("noiDungEN", OracleDbType.Varchar2, data.Select(o => o.NOI_DUNG_EN).ToArray(), ParameterDirection.Input),
                    new OracleParameter("thoiGianGui", OracleDbType.Date, data.Select(o => @o.THOI_GIAN_GUI == null ? o.THOI_GIAN_GUI : o.THOI_GIAN_GUI.Value.AddHours(7)).ToArray(), ParameterDirection.Input),
                    new OracleParameter("ngayDuDinhTiem", OracleDbType.Date, data.Select(o => o.NGAY_DU_DINH_TIEM.AddHours(7)).ToArray(), ParameterDirection.Input),
                    new OracleParameter("danhSachTreTiemId", OracleDbType.Decimal, data.Select(o => o.DANH_SACH_TRE_TIEM_ID).ToArray(), ParameterDirection.Input)
                    
                };

                // One statement covers the whole day's list. If it throws, the exception reaches
                // the caller's loop and no later day is attempted.
                sqlHelper.ExecuteSqlBatch(sql, parms, data.Count);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                // The bare throw keeps the original stack trace after logging.
                throw;
            }
            finally
            {
                // Runs on success and on failure, so each day's connection is released before the
                // next day opens a new one.
                sqlHelper.CloseConnection();
            }
        }

        /// <summary>
        /// gen tin nhắn nhắc lịch
        /// </summary>
        public async Task<string> ThemMoiTinNhanNhacLich(DateTime dtTuNgay, DateTime dtDenNgay)
        {
            var batDau = dtTuNgay;
            decimal soluong = 0;
            while (batDau < dtDenNgay)
            {
                // Same per-day walk as ThemMoiTinNhanMoiTiem, with a fresh LichNhanTinBusiness for
                // each window and the same ordering and empty-window rules.
                var t = new LichNhanTinBusiness();
                var lst = await t.GetDsTinNhanTheoKhoangThoiGian(batDau, batDau.AddDays(1));
                soluong += lst.Count;
                if (lst != null && lst.Count > 0)
                {
                    insertDb_tn_nhac_lich(lst);
                }
                batDau = batDau.AddDays(1);
            }
            // As in the other walks, the count in both placeholders is the number of records read
            // across all windows.
            return string.Format("Đã thực hiện migrate {0}/{1} tin nhắn nhắc lịch", soluong, soluong);
        }

        /// <summary>
        /// Writes one day's reminder records in a single batch on its own connection. Errors are
        /// logged and then passed to the caller.
        /// </summary>
        private void insertDb_tn_nhac_lich(List<LICH_NHAN_TIN> data)
        {
            var sqlHelper = new OracleHelper();
            try
            {
                sqlHelper.OpenConnection();
                // The column list, the VALUES placeholders and the parameter list below are in the
                // same order.
                var sql = @"
                        Insert into LICH_NHAN_TIN (DOI_TUONG_ID,HO_TEN,NGAY_SINH,DICH_VU_DANG_KY_ID,DICH_VU_ID,TEN_DICH_VU,THOI_GIAN_NHAC,SO_DIEN_THOAI,NOI_DUNG,NOI_DUNG_EN,TRANG_THAI_GUI,THOI_GIAN_GUI,DANH_SACH_DICH_VU_CHI_TIET) 
                                VALUES
                                (
                                    :DOI_TUONG_ID, :HO_TEN, :NGAY_SINH, :DICH_VU_DANG_KY_ID, :DICH_VU_ID, :TEN_DICH_VU, :THOI_GIAN_NHAC, :SO_DIEN_THOAI, :NOI_DUNG, :NOI_DUNG_EN, :TRANG_THAI_GUI, :THOI_GIAN_GUI, :DANH_SACH_DICH_VU_CHI_TIET
                                )
                ";

                // NGAY_SINH, THOI_GIAN_NHAC and a non-null THOI_GIAN_GUI are moved forward seven
                // hours; a null THOI_GIAN_GUI is bound as null. The DANH_SACH_DICH_VU_CHI_TIET
                // column takes the record's DANH_SACH_DICH_VU_CHI_TIET_STR property, bound as
                // Varchar2.
                List<OracleParameter> parms = new List<OracleParameter>
                {
                    new OracleParameter("DOI_TUONG_ID", OracleDbType.Decimal, data.Select(o => o.DOI_TUONG_ID).ToArray(), ParameterDirection.Input),
                    new OracleParameter("HO_TEN", OracleDbType.Varchar2, data.Select(o => o.HO_TEN).ToArray(), ParameterDirection.Input),
                    new OracleParameter("NGAY_SINH", OracleDbType.Date, data.Select(o => o.NGAY_SINH.AddHours(7)).ToArray(), ParameterDirection.Input),
                    new OracleParameter("DICH_VU_DANG_KY_ID", OracleDbType.Decimal, data.Select(o => o.DICH_VU_DANG_KY_ID).ToArray(), ParameterDirection.Input),
                    new OracleParameter("DICH_VU_ID", OracleDbType.Decimal, data.Select(o => o.DICH_VU_ID).ToArray(), ParameterDirection.Input),
                    new OracleParameter("TEN_DICH_VU", OracleDbType.Varchar2, data.Select(o => o.TEN_DICH_VU).ToArray(), ParameterDirection.Input),
                    new OracleParameter("THOI_GIAN_NHAC", OracleDbType.Date, data.Select(o => o.THOI_GIAN_NHAC.AddHours(7)).ToArray(), ParameterDirection.Input),
                    new OracleParameter("SO_DIEN_THOAI", OracleDbType.Varchar2, data.Select(o => o.SO_DIEN_THOAI).ToArray(), ParameterDirection.Input),
                    new OracleParameter("NOI_DUNG", OracleDbType.Varchar2, data.Select(o => o.NOI_DUNG).ToArray(), ParameterDirection.Input),
                    new OracleParameter("NOI_DUNG_EN", OracleDbType.Varchar2, data.Select(o => o.NOI_DUNG_EN).ToArray(), ParameterDirection.Input),
                    new OracleParameter("TRANG_THAI_GUI", OracleDbType.Int16, data.Select(o => o.TRANG_THAI_GUI).ToArray(), ParameterDirection.Input),
                    new OracleParameter("THOI_GIAN_GUI", OracleDbType.Date, data.Select(o => @o.THOI_GIAN_GUI==null? o.THOI_GIAN_GUI : o.THOI_GIAN_GUI.Value.AddHours(7)).ToArray(), ParameterDirection.Input),
                    new OracleParameter("DANH_SACH_DICH_VU_CHI_TIET", OracleDbType.Varchar2, data.Select(o =>o.DANH_SACH_DICH_VU_CHI_TIET_STR).ToArray(), ParameterDirection.Input)
                };

                // Executes the whole day's reminder list at once, with the record count matching
                // every array's length.
                sqlHelper.ExecuteSqlBatch(sql, parms, data.Count);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                throw;
            }
            finally
            {
                // Always closes this batch's connection, whether the insert succeeded or threw.
                sqlHelper.CloseConnection();
            }
        }

        /// <summary>
        /// Unlike the other two walks, the whole loop sits inside a try. A failure while fetching a
        /// window is therefore logged here too, and an insert failure is logged twice: first inside
        /// insertDb_log_tin_nhan, then here.
        /// </summary>
        public async Task<string> ThemMoiLogTinNhan(DateTime dtTuNgay, DateTime dtDenNgay)
        {
            try
            {
                var batDau = dtTuNgay;
                decimal soluong = 0;
                while (batDau < dtDenNgay)
                {
                    // A new LogTinNhanBusiness is made for each one-day window, as in the other
                    // walks.
                    var t = new LogTinNhanBusiness();
                    var lst = await t.GetDsTinNhanTheoKhoangThoiGian(batDau, batDau.AddDays(1));
                    soluong += lst.Count;
                    if (lst != null && lst.Count > 0)
                    {
                        insertDb_log_tin_nhan(lst);
                    }
                    batDau = batDau.AddDays(1);
                }
                return string.Format("Đã thực hiện migrate {0}/{1} log tin nhắn", soluong, soluong);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Writes one day's send-log records in a single batch. Insert errors are logged here and
        /// then passed to the outer try.
        /// </summary>
        private void insertDb_log_tin_nhan(List<LOG_TIN_NHAN> data)
        {
            // Each call gets its own helper and connection, so one day's failure cannot leave a
            // connection open for the next call.
            var sqlHelper = new OracleHelper();
            try
            {
                sqlHelper.OpenConnection();
                var sql = @"
                      Insert into LOG_TIN_NHAN (DOI_TUONG_ID, LOAI_TIN_NHAN, THOI_GIAN_GUI, NOI_DUNG, SO_DIEN_THOAI)
                                    VALUES
                                    (
                                        :DOI_TUONG_ID, :LOAI_TIN_NHAN, :THOI_GIAN_GUI, :NOI_DUNG, :SO_DIEN_THOAI
                                    )
                ";
                // THOI_GIAN_GUI is non-nullable here and is always shifted seven hours. NOI_DUNG
                // and SO_DIEN_THOAI bind as NVarchar2, unlike the Varchar2 used for the same
                // fields in the other two tables. LOAI_TIN_NHAN binds as Int16.
                List<OracleParameter> parms = new List<OracleParameter>
                {
                    new OracleParameter("DOI_TUONG_ID", OracleDbType.Decimal, data.Select(o => o.DOI_TUONG_ID).ToArray(), ParameterDirection.Input),
                    new OracleParameter("LOAI_TIN_NHAN", OracleDbType.Int16, data.Select(o => o.LOAI_TIN_NHAN).ToArray(), ParameterDirection.Input),
                    new OracleParameter("THOI_GIAN_GUI", OracleDbType.Date, data.Select(o => o.THOI_GIAN_GUI.AddHours(7)).ToArray(), ParameterDirection.Input),
                    new OracleParameter("NOI_DUNG", OracleDbType.NVarchar2, data.Select(o => o.NOI_DUNG).ToArray(), ParameterDirection.Input),
                    new OracleParameter("SO_DIEN_THOAI", OracleDbType.NVarchar2, data.Select(o => o.SO_DIEN_THOAI).ToArray(), ParameterDirection.Input)
                };

                // One batch for the day's send-log records; the array lengths all equal
                // data.Count.
                sqlHelper.ExecuteSqlBatch(sql, parms, data.Count);


            }
            catch (Exception ex)
            {
                log.Error(ex);
                throw;
            }
            finally
            {
                // Closes the connection on both paths before control returns to the day loop.
                sqlHelper.CloseConnection();
            }
        }
    }
}
