/*
 * Reads and writes SMS reminder schedules kept in the Oracle table LICH_NHAN_TIN and its two
 * sister tables, LICH_NHAN_TIN_DTNL and LICH_NHAN_TIN_DTNL_VAS. Reads open a connection from
 * GetDbConnection and map rows with Dapper into LichNhanTinBO. Writes go through the inherited
 * context's ExecuteSqlCommand with OracleParameter lists. SinhLaiLichNhanTin rebuilds a
 * registration's schedule: it deletes the old rows, computes one reminder date per age point from
 * the service details and the person's birth date, fills the text from a template through
 * GetNoiDungNhacLich, and inserts each row with InsertOne. Sending state is held in
 * TRANG_THAI_GUI: the pending queries take 0 and 2, and GetDsTinNhanDaGui takes 1.
 */
using Business.CommonBusiness.DichVuTinNhan;
using Business.CommonHelper;
using DAL.Mongo.TinNhan;
using Dapper;
using log4net;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Business.Business.DichVuTinNhan
{
    /// <summary>
    /// Holds no per-call state beyond the inherited context. Each read opens and disposes its own
    /// connection, so the read methods do not depend on one another and can be called in any order.
    /// </summary>
    public class LichNhanTinOrcBusiness : GenericBussiness<object>
    {
        /// <summary>
        /// Shared by every instance and named after the class. Only SinhLaiLichNhanTin writes to
        /// it, when rebuilding a schedule fails.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(typeof(LichNhanTinOrcBusiness).Name);

        /// <summary>
        /// Passes a null Entities to the base constructor. The write methods below use the
        /// inherited context, while the reads use GetDbConnection.
        /// </summary>
        public LichNhanTinOrcBusiness() : base((Entities)null)
        {
        }

        /// <summary>
        /// Returns at most LimitNumber rows with TRANG_THAI_GUI 0 or 2 whose reminder falls in a
        /// three-calendar-day window starting today. The lower bound compares the full timestamp
        /// against today's midnight. The upper bound truncates the reminder to its day and compares
        /// it with today plus two days. For example, if today is the 10th, the window runs from the
        /// 10th at 00:00 through any time on the 12th.
        /// </summary>
        public async Task<List<LichNhanTinBO>> GetDsTinNhanChuaGui(int LimitNumber)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // ROWNUM is applied as rows are found, and there is no ORDER BY. Which rows make
                // up the limited batch is therefore left to the database, not chosen by reminder
                // time.
                var query = @"SELECT * FROM lich_nhan_tin WHERE TRANG_THAI_GUI IN (0,2)
                                   and THOI_GIAN_NHAC >= :startDate and TRUNC(THOI_GIAN_NHAC) <= :endDate and  ROWNUM <= :limitNumber  ";

                var param = new DynamicParameters();
                param.Add("startDate", DateTime.Now.Date);
                param.Add("endDate", DateTime.Now.Date.AddDays(2));
                param.Add("limitNumber", LimitNumber);
                // Dapper maps columns to LichNhanTinBO properties by name, which is why the query
                // selects every column with *.
                var res = await connection.QueryAsync<LichNhanTinBO>(query, param);
                connection.Close();
                return res.ToList();
            }
        }

        /// <summary>
        /// Returns every row whose TRANG_THAI_GUI is 1, with no date window or limit, so the result
        /// grows with the table.
        /// </summary>
        public async Task<List<LichNhanTinBO>> GetDsTinNhanDaGui()
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                var query = @"SElECT * FROM lich_nhan_tin WHERE TRANG_THAI_GUI = 1 ";
                var res = await connection.QueryAsync<LichNhanTinBO>(query);
                connection.Close();
                return res.ToList();
            }
        }

        /// <summary>
        /// Lists the full schedule of one registration, earliest reminder first, whatever its
        /// sending state.
        /// </summary>
        public async Task<List<LichNhanTinBO>> GetDsLichNhanTin(decimal dichVuDangKyId)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                var query = @"SElECT * FROM lich_nhan_tin WHERE dich_vu_dang_ky_id = :dich_vu_dang_ky_id order by THOI_GIAN_NHAC";

                var param = new DynamicParameters();
                param.Add("dich_vu_dang_ky_id", dichVuDangKyId);

                var res = await connection.QueryAsync<LichNhanTinBO>(query, param);
                connection.Close();
                return res.ToList();
            }
        }

        /// <summary>
        /// Inserts the rows one by one through InsertOne, each as its own statement. An empty list
        /// does nothing. A null list throws when foreach starts. If one insert throws, the rows
        /// before it stay inserted.
        /// </summary>
        public void ThemLichNhanTin(List<LichNhanTinBO> dsNhanTin)
        {
            foreach (LichNhanTinBO nhanTin in dsNhanTin)
            {
                InsertOne(nhanTin);
            }
        }

        /// <summary>
        /// Adds one row to LICH_NHAN_TIN with every column taken from the object. No
        /// LICH_NHAN_TIN_ID is supplied, so the object's id is not written by this statement.
        /// </summary>
        public void InsertOne(LichNhanTinBO lichNhanTin)
        {
            var sql = @"INSERT INTO lich_nhan_tin (
                                            doi_tuong_id,
                                            ho_ten,
                                            ngay_sinh,
                                            dich_vu_dang_ky_id,
                                            dich_vu_id,
                                            ten_dich_vu,
                                            thoi_gian_nhac,
                                            so_dien_thoai,
                                            noi_dung,
                                            noi_dung_en,
                                            trang_thai_gui,
                                            thoi_gian_gui,
                                            danh_sach_dich_vu_chi_tiet
                                        ) VALUES (
                                            :doi_tuong_id,
                                            :ho_ten,
                                            :ngay_sinh,
                                            :dich_vu_dang_ky_id,
                                            :dich_vu_id,
                                            :ten_dich_vu,
                                            :thoi_gian_nhac,
                                            :so_dien_thoai,
                                            :noi_dung,
                                            :noi_dung_en,
                                            :trang_thai_gui,
                                            :thoi_gian_gui,
                                            :danh_sach_dich_vu_chi_tiet
                                    )";

            // The parameters are added in the same order as the placeholders appear in the
            // statement. Keep that order when adding or removing a column.
            var paramlist = new List<OracleParameter>();
            paramlist.Add(new OracleParameter("doiTuongId", lichNhanTin.DOI_TUONG_ID));
            paramlist.Add(new OracleParameter("ho_ten", lichNhanTin.HO_TEN));
            paramlist.Add(new OracleParameter("ngay_sinh", lichNhanTin.NGAY_SINH));
            paramlist.Add(new OracleParameter("dich_vu_dang_ky_id", lichNhanTin.DICH_VU_DANG_KY_ID));
            paramlist.Add(new OracleParameter("dich_vu_id", lichNhanTin.DICH_VU_ID));
            paramlist.Add(new OracleParameter("ten_dich_vu", lichNhanTin.TEN_DICH_VU));
            paramlist.Add(new OracleParameter("thoi_gian_nhac", lichNhanTin.THOI_GIAN_NHAC));
            paramlist.Add(new OracleParameter("so_dien_thoai", lichNhanTin.SO_DIEN_THOAI));
            paramlist.Add(new OracleParameter("noi_dung", lichNhanTin.NOI_DUNG));
            paramlist.Add(new OracleParameter("noi_dung_en", lichNhanTin.NOI_DUNG_EN));
            paramlist.Add(new OracleParameter("trang_thai_gui", lichNhanTin.TRANG_THAI_GUI));
            paramlist.Add(new OracleParameter("thoi_gian_gui", lichNhanTin.THOI_GIAN_GUI));
            paramlist.Add(new OracleParameter("danh_sach_dich_vu_chi_tiet", lichNhanTin.DANH_SACH_DICH_VU_CHI_TIET));

            context.Database.ExecuteSqlCommand(sql, paramlist.ToArray());
        }


        /// <summary>
        /// Overwrites all thirteen data columns of the LICH_NHAN_TIN row whose id matches
        /// LICH_NHAN_TIN_ID. Fields left unset on the object are written as their current values,
        /// so load the row first if only some fields should change.
        /// </summary>
        public void UpdateOne(LichNhanTinBO lichNhanTin)
        {
            var sql = @"UPDATE lich_nhan_tin SET 
                                            doi_tuong_id = :doi_tuong_id,
                                            ho_ten = :ho_ten,
                                            ngay_sinh = :ngay_sinh,
                                            dich_vu_dang_ky_id = :dich_vu_dang_ky_id,
                                            dich_vu_id = :dich_vu_id,
                                            ten_dich_vu = :ten_dich_vu,
                                            thoi_gian_nhac = :thoi_gian_nhac,
                                            so_dien_thoai = :so_dien_thoai,
                                            noi_dung = :noi_dung,
                                            noi_dung_en = :noi_dung_en,
                                            trang_thai_gui = :trang_thai_gui,
                                            thoi_gian_gui = :thoi_gian_gui,
                                            danh_sach_dich_vu_chi_tiet = :danh_sach_dich_vu_chi_tiet
                                        WHERE lich_nhan_tin_id = :lich_nhan_tin_id ";

            var paramlist = new List<OracleParameter>();
            paramlist.Add(new OracleParameter("doiTuongId", lichNhanTin.DOI_TUONG_ID));
            paramlist.Add(new OracleParameter("ho_ten", lichNhanTin.HO_TEN));
            paramlist.Add(new OracleParameter("ngay_sinh", lichNhanTin.NGAY_SINH));
            paramlist.Add(new OracleParameter("dich_vu_dang_ky_id", lichNhanTin.DICH_VU_DANG_KY_ID));
            paramlist.Add(new OracleParameter("dich_vu_id", lichNhanTin.DICH_VU_ID));
            paramlist.Add(new OracleParameter("ten_dich_vu", lichNhanTin.TEN_DICH_VU));
            paramlist.Add(new OracleParameter("thoi_gian_nhac", lichNhanTin.THOI_GIAN_NHAC));
            paramlist.Add(new OracleParameter("so_dien_thoai", lichNhanTin.SO_DIEN_THOAI));
            paramlist.Add(new OracleParameter("noi_dung", lichNhanTin.NOI_DUNG));
            paramlist.Add(new OracleParameter("noi_dung_en", lichNhanTin.NOI_DUNG_EN));
            paramlist.Add(new OracleParameter("trang_thai_gui", lichNhanTin.TRANG_THAI_GUI));
            paramlist.Add(new OracleParameter("thoi_gian_gui", lichNhanTin.THOI_GIAN_GUI));
            paramlist.Add(new OracleParameter("danh_sach_dich_vu_chi_tiet", lichNhanTin.DANH_SACH_DICH_VU_CHI_TIET));
            // The id parameter goes last to match the WHERE placeholder, which follows the SET
            // list.
            paramlist.Add(new OracleParameter("lich_nhan_tin_id", lichNhanTin.LICH_NHAN_TIN_ID));
            context.Database.ExecuteSqlCommand(sql, paramlist.ToArray());
        }

        /// <summary>
        /// Same full-row overwrite as UpdateOne, but against LICH_NHAN_TIN_DTNL. The row is matched
        /// on the same id column.
        /// </summary>
        public void UpdateOnePortal(LichNhanTinBO lichNhanTin)
        {
            var sql = @"UPDATE LICH_NHAN_TIN_DTNL SET 
                                            doi_tuong_id = :doi_tuong_id,
                                            ho_ten = :ho_ten,
                                            ngay_sinh = :ngay_sinh,
                                            dich_vu_dang_ky_id = :dich_vu_dang_ky_id,
                                            dich_vu_id = :dich_vu_id,
                                            ten_dich_vu = :ten_dich_vu,
                                            thoi_gian_nhac = :thoi_gian_nhac,
                                            so_dien_thoai = :so_dien_thoai,
                                            noi_dung = :noi_dung,
                                            noi_dung_en = :noi_dung_en,
                                            trang_thai_gui = :trang_thai_gui,
                                            thoi_gian_gui = :thoi_gian_gui,
                                            danh_sach_dich_vu_chi_tiet = :danh_sach_dich_vu_chi_tiet
                                        WHERE lich_nhan_tin_id = :lich_nhan_tin_id ";

            var paramlist = new List<OracleParameter>();
            paramlist.Add(new OracleParameter("doiTuongId", lichNhanTin.DOI_TUONG_ID));
            paramlist.Add(new OracleParameter("ho_ten", lichNhanTin.HO_TEN));
            paramlist.Add(new OracleParameter("ngay_sinh", lichNhanTin.NGAY_SINH));
            paramlist.Add(new OracleParameter("dich_vu_dang_ky_id", lichNhanTin.DICH_VU_DANG_KY_ID));
            paramlist.Add(new OracleParameter("dich_vu_id", lichNhanTin.DICH_VU_ID));
            paramlist.Add(new OracleParameter("ten_dich_vu", lichNhanTin.TEN_DICH_VU));
            paramlist.Add(new OracleParameter("thoi_gian_nhac", lichNhanTin.THOI_GIAN_NHAC));
            paramlist.Add(new OracleParameter("so_dien_thoai", lichNhanTin.SO_DIEN_THOAI));
            paramlist.Add(new OracleParameter("noi_dung", lichNhanTin.NOI_DUNG));
            paramlist.Add(new OracleParameter("noi_dung_en", lichNhanTin.NOI_DUNG_EN));
            paramlist.Add(new OracleParameter("trang_thai_gui", lichNhanTin.TRANG_THAI_GUI));
            paramlist.Add(new OracleParameter("thoi_gian_gui", lichNhanTin.THOI_GIAN_GUI));
            paramlist.Add(new OracleParameter("danh_sach_dich_vu_chi_tiet", lichNhanTin.DANH_SACH_DICH_VU_CHI_TIET));
            paramlist.Add(new OracleParameter("lich_nhan_tin_id", lichNhanTin.LICH_NHAN_TIN_ID));
            context.Database.ExecuteSqlCommand(sql, paramlist.ToArray());
        }

        /// <summary>
        /// Same full-row overwrite as UpdateOne, but against LICH_NHAN_TIN_DTNL_VAS.
        /// </summary>
        public void UpdateOneVAS(LichNhanTinBO lichNhanTin)
        {
            var sql = @"UPDATE LICH_NHAN_TIN_DTNL_VAS SET 
                                            doi_tuong_id = :doi_tuong_id,
                                            ho_ten = :ho_ten,
                                            ngay_sinh = :ngay_sinh,
                                            dich_vu_dang_ky_id = :dich_vu_dang_ky_id,
                                            dich_vu_id = :dich_vu_id,
                                            ten_dich_vu = :ten_dich_vu,
                                            thoi_gian_nhac = :thoi_gian_nhac,
                                            so_dien_thoai = :so_dien_thoai,
                                            noi_dung = :noi_dung,
                                            noi_dung_en = :noi_dung_en,
                                            trang_thai_gui = :trang_thai_gui,
                                            thoi_gian_gui = :thoi_gian_gui,
                                            danh_sach_dich_vu_chi_tiet = :danh_sach_dich_vu_chi_tiet
                                        WHERE lich_nhan_tin_id = :lich_nhan_tin_id ";

            var paramlist = new List<OracleParameter>();
            paramlist.Add(new OracleParameter("doiTuongId", lichNhanTin.DOI_TUONG_ID));
            paramlist.Add(new OracleParameter("ho_ten", lichNhanTin.HO_TEN));
            paramlist.Add(new OracleParameter("ngay_sinh", lichNhanTin.NGAY_SINH));
            paramlist.Add(new OracleParameter("dich_vu_dang_ky_id", lichNhanTin.DICH_VU_DANG_KY_ID));
            paramlist.Add(new OracleParameter("dich_vu_id", lichNhanTin.DICH_VU_ID));
            paramlist.Add(new OracleParameter("ten_dich_vu", lichNhanTin.TEN_DICH_VU));
            paramlist.Add(new OracleParameter("thoi_gian_nhac", lichNhanTin.THOI_GIAN_NHAC));
            paramlist.Add(new OracleParameter("so_dien_thoai", lichNhanTin.SO_DIEN_THOAI));
            paramlist.Add(new OracleParameter("noi_dung", lichNhanTin.NOI_DUNG));
            paramlist.Add(new OracleParameter("noi_dung_en", lichNhanTin.NOI_DUNG_EN));
            paramlist.Add(new OracleParameter("trang_thai_gui", lichNhanTin.TRANG_THAI_GUI));
            paramlist.Add(new OracleParameter("thoi_gian_gui", lichNhanTin.THOI_GIAN_GUI));
            paramlist.Add(new OracleParameter("danh_sach_dich_vu_chi_tiet", lichNhanTin.DANH_SACH_DICH_VU_CHI_TIET));
            paramlist.Add(new OracleParameter("lich_nhan_tin_id", lichNhanTin.LICH_NHAN_TIN_ID));
            context.Database.ExecuteSqlCommand(sql, paramlist.ToArray());
        }


        /// <summary>
        /// Rebuilds the LICH_NHAN_TIN schedule of one registration and returns the new rows. It
        /// returns null when the registration yields no detail rows. In that case the old schedule
        /// has already been deleted and nothing replaces it.
        /// </summary>
        public async Task<List<LichNhanTinBO>> SinhLaiLichNhanTin(decimal dichVuDangKyId)
        {
            // The delete runs before the query and as its own statement. A failure later in this
            // method does not bring the deleted rows back.
            DeleteByDichVuDangKyId(dichVuDangKyId);

            // Joins the registration to its service, the service's detail rows and the person,
            // keeping only rows where both the person and the detail have IS_ACTIVE 0.
            // THOI_GIAN_NHAC is the vaccination age added to the birth date: unit 0 adds days,
            // unit 1 adds months, unit 2 adds TUOI_TIEM times 12 months, and any other unit falls
            // back to days. For example, TUOI_TIEM 2 with unit 1, for a child born on the 15th,
            // gives the 15th two months later.
            var sql = @"SELECT dvdk.DOI_TUONG_ID, dvdk.DIEN_THOAI_NHAN_TIN SO_DIEN_THOAI,
                                                  dvdk.DAI_LY_ID,
                                                  d.HO_TEN,
                                                  d.NGAY_SINH,
                                                  dvct.DICH_VU_ID,
                                                  dv.TEN_DICH_VU,
                                                  dvct.DICH_VU_CHI_TIET_ID,
                                                  dvct.VACXIN_ID,
                                                  dvct.TEN_VACXIN,
                                                  dvct.KHANG_NGUYEN,
                                                  dvct.THU_TU_MUI_TIEM,
                                                  dvct.TUOI_TIEM,
                                                  dvct.DON_VI_TUOI_TIEM,
                                                  (CASE dvct.DON_VI_TUOI_TIEM 
                                                    WHEN 0 THEN TRUNC(d.NGAY_SINH) + dvct.TUOI_TIEM
                                                    WHEN 1 THEN TRUNC(ADD_MONTHS(d.NGAY_SINH, dvct.TUOI_TIEM))
                                                    WHEN 2 THEN TRUNC(ADD_MONTHS(d.NGAY_SINH, dvct.TUOI_TIEM * 12))
                                                    ELSE TRUNC(d.NGAY_SINH) + dvct.TUOI_TIEM
                                                   END) AS THOI_GIAN_NHAC
                                                FROM DICH_VU dv
                                                JOIN DICH_VU_CHI_TIET dvct
                                                ON dv.DICH_VU_ID = dvct.DICH_VU_ID
                                                JOIN DICH_VU_DANG_KY dvdk
                                                ON dvct.DICH_VU_ID = dvdk.DICH_VU_ID
                                                JOIN DOI_TUONG_2 d
                                                ON d.DOI_TUONG_2_ID         = dvdk.DOI_TUONG_ID
                                                WHERE d.IS_ACTIVE           = 0
                                                AND dvct.IS_ACTIVE          = 0
                                                AND dvdk.DICH_VU_DANG_KY_ID = :dichVuDangKyId";
            var paramlist = new List<OracleParameter>();
            paramlist.Add(new OracleParameter("dichVuDangKyId", dichVuDangKyId));
            // This query runs on a fresh Entities instance rather than the inherited context. The
            // columns are mapped into ThongTinNhacLich by name.
            var danhSachNhanTin = await new Entities().Database.SqlQuery<ThongTinNhacLich>(sql, paramlist.ToArray()).ToListAsync();

            if (danhSachNhanTin != null && danhSachNhanTin.Count > 0)
            {
                try
                {
                    List<LichNhanTinBO> dsLichNhanTin = new List<LichNhanTinBO>();

                    // One reminder is made per distinct (TUOI_TIEM, DON_VI_TUOI_TIEM) pair, so all
                    // doses due at the same age share one message. Two pairs that reach the same
                    // calendar day, such as 2 months and 60 days, still give two separate rows.
                    var duLieu = danhSachNhanTin.GroupBy(x => new { x.TUOI_TIEM, x.DON_VI_TUOI_TIEM });

                    // Holds the DAI_LY_ID of the group's first row. It is used only to choose the
                    // message template for that group.
                    decimal daiLyId = 0;

                    foreach (var item in duLieu)
                    {
                        LichNhanTinBO lichNhanTin = new LichNhanTinBO();

                        StringBuilder tenVacxin = new StringBuilder();

                        foreach (var chiTiet in item)
                        {
                            // The header fields are copied from the first row of the group, which
                            // is the row seen while HO_TEN is still empty. Later rows in the group
                            // add only their detail id and vaccine name.
                            if (string.IsNullOrEmpty(lichNhanTin.HO_TEN))
                            {
                                lichNhanTin.DICH_VU_DANG_KY_ID = dichVuDangKyId;
                                lichNhanTin.DICH_VU_ID = chiTiet.DICH_VU_ID;
                                lichNhanTin.DOI_TUONG_ID = chiTiet.DOI_TUONG_ID;
                                lichNhanTin.HO_TEN = chiTiet.HO_TEN;
                                lichNhanTin.NGAY_SINH = chiTiet.NGAY_SINH;
                                lichNhanTin.SO_DIEN_THOAI = chiTiet.SO_DIEN_THOAI;
                                lichNhanTin.TEN_DICH_VU = chiTiet.TEN_DICH_VU;
                                lichNhanTin.THOI_GIAN_NHAC = chiTiet.THOI_GIAN_NHAC;
                                lichNhanTin.TRANG_THAI_GUI = 0;

                                daiLyId = chiTiet.DAI_LY_ID;
                            }

                            // Each detail id is appended with a leading comma, and the first comma
                            // is stripped after the loop. For ids 11 and 12, the value grows to
                            // ",11,12" and becomes "11,12".
                            lichNhanTin.DANH_SACH_DICH_VU_CHI_TIET += "," + chiTiet.DICH_VU_CHI_TIET_ID.ToString();

                            // Builds the vaccine list as "name dose" pairs separated by ", ". For
                            // example, two details give "A 1, B 2", and this text replaces the
                            // {KHANG_NGUYEN} placeholder.
                            if (tenVacxin.Length == 0)
                            {
                                tenVacxin.AppendFormat(@"{0} {1}", chiTiet.TEN_VACXIN, chiTiet.THU_TU_MUI_TIEM);
                            }
                            else
                            {
                                tenVacxin.AppendFormat(@", {0} {1}", chiTiet.TEN_VACXIN, chiTiet.THU_TU_MUI_TIEM);
                            }
                        }

                        // The template is looked up again for every group, using the agent id of
                        // that group's first row.
                        lichNhanTin.NOI_DUNG = await GetNoiDungNhacLich(daiLyId, lichNhanTin.HO_TEN, tenVacxin.ToString());
                        // NOI_DUNG_EN holds the result of CommonConvert.ConvertToUnSign applied to
                        // the finished message.
                        lichNhanTin.NOI_DUNG_EN = CommonConvert.ConvertToUnSign(lichNhanTin.NOI_DUNG);

                        lichNhanTin.DANH_SACH_DICH_VU_CHI_TIET = lichNhanTin.DANH_SACH_DICH_VU_CHI_TIET.Remove(0, 1);

                        // Each group is inserted as soon as it is built. If a later group throws,
                        // the groups already inserted remain in the table.
                        InsertOne(lichNhanTin);

                        dsLichNhanTin.Add(lichNhanTin);
                    }

                    return dsLichNhanTin;
                }
                catch (Exception ex)
                {
                    // The registration id and the original message go only to the log. Callers get
                    // a new Exception with a fixed text and no inner exception.
                    logger.Error(string.Format("Không thể tạo lại lịch nhắc nhở DICH_VU_DANG_KY_ID = {0}. Chi tiết: {1}", dichVuDangKyId, ex.Message));
                    throw new Exception("Không thể tạo lại lịch nhắc nhở");
                }
            }

            return null;
        }

        /// <summary>
        /// Fetches template type 3 for the given agent. If that comes back empty, it falls back to
        /// the template stored under id -1. It then substitutes {HO_TEN} with the person's name and
        /// {KHANG_NGUYEN} with the vaccine list.
        /// </summary>
        private async Task<string> GetNoiDungNhacLich(decimal DaiLyId, string HoTen, string TenKhangNguyen)
        {
            //ADMIN_ID
            int adminId = -1;

            MauTinNhanBusiness mauTinNhanBusiness = new MauTinNhanBusiness();
            string noiDungNhac = await mauTinNhanBusiness.GetNoiDungTheoLoaiTinNhan(DaiLyId, 3);

            if (string.IsNullOrEmpty(noiDungNhac))
            {
                noiDungNhac = await mauTinNhanBusiness.GetNoiDungTheoLoaiTinNhan(adminId, 3);
            }

            return noiDungNhac.Replace("{HO_TEN}", HoTen).Replace("{KHANG_NGUYEN}", TenKhangNguyen).ToString();
        }

        /// <summary>
        /// Removes every LICH_NHAN_TIN row of one registration, sent or not. The two sister tables
        /// are not touched.
        /// </summary>
        public void DeleteByDichVuDangKyId(decimal dichVuDangKyId)
        {
            var sql = @"DELETE FROM lich_nhan_tin WHERE dich_vu_dang_ky_id = :dich_vu_dang_ky_id ";
            var paramlist = new List<OracleParameter>();
            paramlist.Add(new OracleParameter("dich_vu_dang_ky_id", dichVuDangKyId));
            context.Database.ExecuteSqlCommand(sql, paramlist.ToArray());
        }

        /// <summary>
        /// Returns LICH_NHAN_TIN rows whose reminder day falls between the two dates, both ends
        /// included, ordered by time. Only the stored value is truncated to its day. A startDate of
        /// the 10th at 09:00 therefore leaves out the 10th itself, so pass dates at midnight.
        /// </summary>
        public async Task<List<LichNhanTinBO>> GetDsTinNhanTheoKhoangThoiGian(DateTime startDate, DateTime endDate)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                var query = @"SElECT * FROM LICH_NHAN_TIN WHERE TRUNC(THOI_GIAN_NHAC) >= :startDate and TRUNC(THOI_GIAN_NHAC) <= :endDate
                                ORDER BY THOI_GIAN_NHAC ";

                var param = new DynamicParameters();
                param.Add("startDate", startDate);
                param.Add("endDate", endDate);
                var res = await connection.QueryAsync<LichNhanTinBO>(query, param);
                connection.Close();
                return res.ToList();
            }
        }

        /// <summary>
        /// Sets the phone number on every LICH_NHAN_TIN row of the registration, including rows
        /// already sent. The sister tables are not touched.
        /// </summary>
        public void CapNhatSoDienThoai(decimal dichVuDangKyId, string soDienThoai)
        {
            var sql = @"UPDATE LICH_NHAN_TIN SET
                                        SO_DIEN_THOAI = :soDienThoai
                                    WHERE DICH_VU_DANG_KY_ID = :dichVuDangKyId";

            var paramlist = new List<OracleParameter>();
            paramlist.Add(new OracleParameter("soDienThoai", soDienThoai));
            paramlist.Add(new OracleParameter("dichVuDangKyId", dichVuDangKyId));
            context.Database.ExecuteSqlCommand(sql, paramlist.ToArray());
        }

        /// <summary>
        /// Moves every LICH_NHAN_TIN row in state trangThaiCu to trangThaiMoi in one statement,
        /// across all registrations. If both arguments are equal, the matching rows are rewritten
        /// with their own value.
        /// </summary>
        public void CapNhatTrangThai(Int16 trangThaiCu, Int16 trangThaiMoi)
        {
            var sql = @"UPDATE LICH_NHAN_TIN SET
                                        TRANG_THAI_GUI = :trangThaiMoi         
                                    WHERE TRANG_THAI_GUI = :trangThaiCu";

            var paramlist = new List<OracleParameter>();
            paramlist.Add(new OracleParameter("trangThaiMoi", trangThaiMoi));

            paramlist.Add(new OracleParameter("trangThaiCu", trangThaiCu));
            context.Database.ExecuteSqlCommand(sql, paramlist.ToArray());
        }

        /// <summary>
        /// Same bulk state change as CapNhatTrangThai, applied to LICH_NHAN_TIN_DTNL.
        /// </summary>
        public void CapNhatTrangThaiPortal(Int16 trangThaiCu, Int16 trangThaiMoi)
        {
            var sql = @"UPDATE LICH_NHAN_TIN_DTNL SET
                                        TRANG_THAI_GUI = :trangThaiMoi         
                                    WHERE TRANG_THAI_GUI = :trangThaiCu";

            var paramlist = new List<OracleParameter>();
            paramlist.Add(new OracleParameter("trangThaiMoi", trangThaiMoi));

            paramlist.Add(new OracleParameter("trangThaiCu", trangThaiCu));
            context.Database.ExecuteSqlCommand(sql, paramlist.ToArray());
        }

        /// <summary>
        /// Same bulk state change as CapNhatTrangThai, applied to LICH_NHAN_TIN_DTNL_VAS.
        /// </summary>
        public void CapNhatTrangThaiVAS(Int16 trangThaiCu, Int16 trangThaiMoi)
        {
            var sql = @"UPDATE LICH_NHAN_TIN_DTNL_VAS SET
                                        TRANG_THAI_GUI = :trangThaiMoi         
                                    WHERE TRANG_THAI_GUI = :trangThaiCu";

            var paramlist = new List<OracleParameter>();
            paramlist.Add(new OracleParameter("trangThaiMoi", trangThaiMoi));

            paramlist.Add(new OracleParameter("trangThaiCu", trangThaiCu));
            context.Database.ExecuteSqlCommand(sql, paramlist.ToArray());
        }


        /// <summary>
        /// Adds 20 to the remaining message count of every registration that has IS_ACTIVE 0, fewer
        /// than 10 messages left and an expiry date after SYSDATE. For example, 7 remaining becomes
        /// 27.
        /// </summary>
        public async Task GiaHanSoTinNhan()
        {
            var sql = string.Empty;
            var sqlUpdate = string.Empty;
            sql = @"select 
                            dich_vu_dang_ky_id
                        from
                            dich_vu_dang_ky
                        where 
                            is_active = 0 and
                            so_tin_nhan_con_lai < 10 and
                            ngay_het_han > SYSDATE
            ";

            // The update embeds the select as a subquery, so the database picks the rows again
            // when the update runs. The list read below only decides whether the update runs at
            // all.
            sqlUpdate = @"update
                            dich_vu_dang_ky
                        set
                            so_tin_nhan_con_lai = so_tin_nhan_con_lai + 20
                        where 
                            dich_vu_dang_ky_id in (" + sql + @")
            ";

            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();

                var lstData = this.Query<DICH_VU_DANG_KY>(sql, null, null, true, null, CommandType.Text).ToList();

                if (lstData != null && lstData.Count > 0)
                {
                    // A registration that qualified is raised once per call. Calling the method
                    // again while the count is still below 10 adds another 20.
                    await connection.QueryAsync(sqlUpdate);
                }

                connection.Close();
            }
        }

        /// <summary>
        /// Gives a registration code and message text to up to 49 persons in
        /// doi_tuong_moi_dangky_dichvu that have no MA_DANG_KY_DICH_VU yet. Once a row is filled it
        /// drops out of the selection, so repeated calls work through the table batch by batch.
        /// </summary>
        public async Task UploadMaDangKyDichVuChoDoiTuongGuiTin()
        {
            var sql = string.Empty;

            // ROWNUM < 50 caps the batch at 49 rows.
            sql = @"select DOI_TUONG_2_ID, MA_DOI_TUONG, MA_DANG_KY_DICH_VU, NOI_DUNG_MA_HOA, NOI_DUNG_TIN_NHAN, TINH_ID, HUYEN_ID, XA_ID from doi_tuong_moi_dangky_dichvu where MA_DANG_KY_DICH_VU is null and ROWNUM < 50
            ";

            var lstData = context.Database.SqlQuery<DOI_TUONG_MOI_DANG_KY_DICH_VU_BO>(sql).ToList();

            if (lstData != null && lstData.Count > 0)
            {
                for (int i = 0; i < lstData.Count; i++)
                {
                    var sqlUpdate = string.Empty;

                    // The code comes from MaHoaMatKhau.MD5_Encode_MaDOiTuong applied to the
                    // person's MA_DOI_TUONG. The same value is stored as MA_DANG_KY_DICH_VU and
                    // appended as the pi query value in both texts below.
                    var md5Code = MaHoaMatKhau.MD5_Encode_MaDOiTuong(lstData[i].MA_DOI_TUONG);

                    var noiDungMaHoa = @"http://sms-reminder.example?pi=" + md5Code;


                    // The message text places the trimmed code inside a fixed sentence that
                    // contains the registration link.
                    var noiDung = @"Bạn đang có con trong độ tuổi tiêm chủng, để không bỏ lỡ lịch tiêm chủng của trẻ, đưa trẻ đi tiêm đúng và đầy đủ hãy truy cập Website http://sms-reminder.example?pi=" + md5Code.Trim()
                        + " để đăng ký gói tin nhắn nhắc lịch tiêm chủng. Chi tiết liên hệ 18000000 nhánh 4 (miễn phí) để được tư vấn";

                    sqlUpdate = @"update
                            doi_tuong_moi_dangky_dichvu
                        set
                            MA_DANG_KY_DICH_VU = :MA_DANG_KY_DICH_VU,
                            NOI_DUNG_TIN_NHAN =:NOI_DUNG_TIN_NHAN,
                            NOI_DUNG_MA_HOA =:NOI_DUNG_MA_HOA
                        where 
                            DOI_TUONG_2_ID =:DOI_TUONG_2_ID
                     ";

                    var paramlist = new List<OracleParameter>();

                    paramlist.Add(new OracleParameter("MA_DANG_KY_DICH_VU", md5Code));
                    paramlist.Add(new OracleParameter("NOI_DUNG_TIN_NHAN", noiDung));
                    paramlist.Add(new OracleParameter("NOI_DUNG_MA_HOA", noiDungMaHoa));
                    paramlist.Add(new OracleParameter("DOI_TUONG_2_ID", lstData[i].DOI_TUONG_2_ID));

                    // Each row is updated by DOI_TUONG_2_ID as its own statement, so a failure
                    // partway leaves the earlier rows of the batch already filled in.
                    context.Database.ExecuteSqlCommand(sqlUpdate, paramlist.ToArray());
                }
            }
        }

        /// <summary>
        /// Same pending-message query and three-day window as GetDsTinNhanChuaGui, run against
        /// LICH_NHAN_TIN_DTNL.
        /// </summary>
        public async Task<List<LichNhanTinBO>> GetDsTinNhanChuaGuiPortal(int LimitNumber)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                var query = @"SELECT * FROM LICH_NHAN_TIN_DTNL WHERE TRANG_THAI_GUI IN (0,2)
                                   and THOI_GIAN_NHAC >= :startDate and TRUNC(THOI_GIAN_NHAC) <= :endDate and  ROWNUM <= :limitNumber  ";

                var param = new DynamicParameters();
                param.Add("startDate", DateTime.Now.Date);
                param.Add("endDate", DateTime.Now.Date.AddDays(2));
                param.Add("limitNumber", LimitNumber);
                var res = await connection.QueryAsync<LichNhanTinBO>(query, param);
                connection.Close();
                return res.ToList();
            }
        }

        /// <summary>
        /// Same pending-message query and three-day window as GetDsTinNhanChuaGui, run against
        /// LICH_NHAN_TIN_DTNL_VAS.
        /// </summary>
        public async Task<List<LichNhanTinBO>> GetDsTinNhanChuaGuiVAS(int LimitNumber)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                var query = @"SELECT * FROM LICH_NHAN_TIN_DTNL_VAS WHERE TRANG_THAI_GUI IN (0,2)
                                   and THOI_GIAN_NHAC >= :startDate and TRUNC(THOI_GIAN_NHAC) <= :endDate and  ROWNUM <= :limitNumber  ";

                var param = new DynamicParameters();
                param.Add("startDate", DateTime.Now.Date);
                param.Add("endDate", DateTime.Now.Date.AddDays(2));
                param.Add("limitNumber", LimitNumber);
                var res = await connection.QueryAsync<LichNhanTinBO>(query, param);
                connection.Close();
                return res.ToList();
            }
        }

        /// <summary>
        /// Inserts one row into LICH_NHAN_TIN_DTNL_VAS, with the same column list and parameter
        /// order as InsertOne. No id is supplied.
        /// </summary>
        public void InsertOneNhacLich(LichNhanTinBO lichNhanTin)
        {
            var sql = @"INSERT INTO LICH_NHAN_TIN_DTNL_VAS (
                                            doi_tuong_id,
                                            ho_ten,
                                            ngay_sinh,
                                            dich_vu_dang_ky_id,
                                            dich_vu_id,
                                            ten_dich_vu,
                                            thoi_gian_nhac,
                                            so_dien_thoai,
                                            noi_dung,
                                            noi_dung_en,
                                            trang_thai_gui,
                                            thoi_gian_gui,
                                            danh_sach_dich_vu_chi_tiet
                                        ) VALUES (
                                            :doi_tuong_id,
                                            :ho_ten,
                                            :ngay_sinh,
                                            :dich_vu_dang_ky_id,
                                            :dich_vu_id,
                                            :ten_dich_vu,
                                            :thoi_gian_nhac,
                                            :so_dien_thoai,
                                            :noi_dung,
                                            :noi_dung_en,
                                            :trang_thai_gui,
                                            :thoi_gian_gui,
                                            :danh_sach_dich_vu_chi_tiet
                                    )";

            var paramlist = new List<OracleParameter>();
            paramlist.Add(new OracleParameter("doiTuongId", lichNhanTin.DOI_TUONG_ID));
            paramlist.Add(new OracleParameter("ho_ten", lichNhanTin.HO_TEN));
            paramlist.Add(new OracleParameter("ngay_sinh", lichNhanTin.NGAY_SINH));
            paramlist.Add(new OracleParameter("dich_vu_dang_ky_id", lichNhanTin.DICH_VU_DANG_KY_ID));
            paramlist.Add(new OracleParameter("dich_vu_id", lichNhanTin.DICH_VU_ID));
            paramlist.Add(new OracleParameter("ten_dich_vu", lichNhanTin.TEN_DICH_VU));
            paramlist.Add(new OracleParameter("thoi_gian_nhac", lichNhanTin.THOI_GIAN_NHAC));
            paramlist.Add(new OracleParameter("so_dien_thoai", lichNhanTin.SO_DIEN_THOAI));
            paramlist.Add(new OracleParameter("noi_dung", lichNhanTin.NOI_DUNG));
            paramlist.Add(new OracleParameter("noi_dung_en", lichNhanTin.NOI_DUNG_EN));
            paramlist.Add(new OracleParameter("trang_thai_gui", lichNhanTin.TRANG_THAI_GUI));
            paramlist.Add(new OracleParameter("thoi_gian_gui", lichNhanTin.THOI_GIAN_GUI));
            paramlist.Add(new OracleParameter("danh_sach_dich_vu_chi_tiet", lichNhanTin.DANH_SACH_DICH_VU_CHI_TIET));

            context.Database.ExecuteSqlCommand(sql, paramlist.ToArray());
        }
    }
}
