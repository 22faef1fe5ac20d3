/*
 * Builds SMS texts for vaccination invitations and cancellations, and reads and updates
 * DANH_SACH_TRE_TIEM rows, which tie a person (DOI_TUONG_ID) to a plan detail row. The text
 * methods load a template by agency ID and message type, fall back to the template keyed -1 when
 * the agency has none, and then fill the placeholders. The queries join KE_HOACH_TIEM,
 * KE_HOACH_TIEM_CHI_TIET and DANH_SACH_TRE_TIEM and keep rows whose IS_ACTIVE is 0. Appointment
 * times are written through Oracle TO_DATE with 'DD/MM/YYYY HH24:MI', so callers must pass strings
 * in that format.
 */
using Business.CommonBusiness;
using Business.CommonBusiness.MongoDB;
using Dapper;
using Model;
using Model.TCMR;
using NPOI.SS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Business.Business
{
    public partial class DanhSachTreTiemBusiness : GenericBussiness<DANH_SACH_TRE_TIEM>
    {
        /// <summary>
        /// Uses the DANG_KY_NIEM_YET template with doiTuong.DaiLyID exactly as given. Unlike the
        /// two cancellation methods, it does not look up the agency from CoSoId, so the caller must
        /// set DaiLyID first.
        /// </summary>
        private async Task<string> GetNoiDungMoiUong(ThongTinDoiTuongMoiTiem doiTuong)
        {
            // Agency key for the second template lookup, used only when the agency has no template
            // of its own.
            int codeCommon = -1;
            // A number such as 0901 becomes "(0901)". A null number becomes "", so {SO_DIEN_THOAI}
            // is removed from the text instead of leaving empty brackets.
            var soDienThoai = doiTuong.DienThoaiLienHe != null ? "(" + doiTuong.DienThoaiLienHe + ")" : "";
            var mauTinNhanBusiness = new MauTinNhanBusiness();
            var message = await mauTinNhanBusiness.GetNoiDungTheoLoaiTinNhan(doiTuong.DaiLyID, (int)ELoaiTinNhan.DANG_KY_NIEM_YET);
            // An empty template counts as missing, the same as null, so an agency that has a blank
            // template still gets the shared one.
            if (string.IsNullOrEmpty(message)) {
                message = await mauTinNhanBusiness.GetNoiDungTheoLoaiTinNhan(codeCommon, (int)ELoaiTinNhan.DANG_KY_NIEM_YET);
            }
            // Each Replace changes every occurrence of its placeholder. A null field value removes
            // the placeholder, and placeholders the template lacks are skipped. If both lookups
            // return null, the first Replace throws NullReferenceException. The final ToString
            // returns the same string.
            return message
                .Replace("{HO_TEN}", doiTuong.HoTen)
                .Replace("{DIA_DIEM}", doiTuong.DiaDiemTiem)
                .Replace("{KHANG_NGUYEN}", doiTuong.TenKhangNguyen)
                .Replace("{GIO}", doiTuong.GioHenTiem)
                .Replace("{NGAY}", doiTuong.NgayHenTiem)
                .Replace("{TEN_CO_SO}", doiTuong.TenCoSo)
                .Replace("{SO_DIEN_THOAI}", soDienThoai).ToString();

        }

        /// <summary>
        /// Builds the HUY_LICH_TIEM cancellation text with the reason in {LY_DO}. It fills only
        /// {HO_TEN}, {LY_DO}, {NGAY}, {TEN_CO_SO} and {SO_DIEN_THOAI}. Any {GIO}, {DIA_DIEM} or
        /// {KHANG_NGUYEN} in the template stays as literal text.
        /// </summary>
        public async Task<string> GetNoiDungHuyLichTiem(ThongTinDoiTuongMoiTiem doiTuong, string lyDoHuyLich)
        {
            int codeCommon = -1;
            //Tìm DaiLy dựa vào cơ sở id

            var daiLyBusiness = new DaiLyBusiness(this.context);
            // Resolves the agency from the facility, so the agency template is chosen even when
            // the caller did not set DaiLyID.
            DAI_LY daiLy = daiLyBusiness.GetDaiLyByCoSoID(doiTuong.CoSoId);
            if (daiLy != null)
            {
                // Writes into the caller's object, so the caller sees the new DaiLyID after the
                // call. When no agency is found, the DaiLyID already on the object is used for the
                // lookup.
                doiTuong.DaiLyID = daiLy.DAI_LY_ID;
            }

            var soDienThoai = doiTuong.DienThoaiLienHe != null ? "(" + doiTuong.DienThoaiLienHe + ")" : "";
            var mauTinNhanBusiness = new MauTinNhanBusiness();
            var message = await mauTinNhanBusiness.GetNoiDungTheoLoaiTinNhan(doiTuong.DaiLyID, (int)ELoaiTinNhan.HUY_LICH_TIEM);
            if (string.IsNullOrEmpty(message))
            {
                message = await mauTinNhanBusiness.GetNoiDungTheoLoaiTinNhan(codeCommon, (int)ELoaiTinNhan.HUY_LICH_TIEM);
            }
            return message
                .Replace("{HO_TEN}", doiTuong.HoTen)
                .Replace("{LY_DO}", lyDoHuyLich)
                .Replace("{NGAY}", doiTuong.NgayHenTiem)
                .Replace("{TEN_CO_SO}", doiTuong.TenCoSo)
                .Replace("{SO_DIEN_THOAI}", soDienThoai).ToString();

        }
        
        
        /// <summary>
        /// Same steps as GetNoiDungHuyLichTiem, but loads the HUY_LICH_DANG_KY_NIEM_YET template,
        /// so the agency lookup also overwrites doiTuong.DaiLyID here.
        /// </summary>
        public async Task<string> GetNoiDungHuyLichUong(ThongTinDoiTuongMoiTiem doiTuong, string lyDoHuyLich)
        {
            int codeCommon = -1;
            //Tìm DaiLy dựa vào cơ sở id

            var daiLyBusiness = new DaiLyBusiness(this.context);
            DAI_LY daiLy = daiLyBusiness.GetDaiLyByCoSoID(doiTuong.CoSoId);
            if (daiLy != null)
            {
                doiTuong.DaiLyID = daiLy.DAI_LY_ID;
            }

            var soDienThoai = doiTuong.DienThoaiLienHe != null ? "(" + doiTuong.DienThoaiLienHe + ")" : "";
            var mauTinNhanBusiness = new MauTinNhanBusiness();
            var message = await mauTinNhanBusiness.GetNoiDungTheoLoaiTinNhan(doiTuong.DaiLyID, (int)ELoaiTinNhan.HUY_LICH_DANG_KY_NIEM_YET);
            if (string.IsNullOrEmpty(message))
            {
                message = await mauTinNhanBusiness.GetNoiDungTheoLoaiTinNhan(codeCommon, (int)ELoaiTinNhan.HUY_LICH_DANG_KY_NIEM_YET);
            }
            return message
                .Replace("{HO_TEN}", doiTuong.HoTen)
                .Replace("{LY_DO}", lyDoHuyLich)
                .Replace("{NGAY}", doiTuong.NgayHenTiem)
                .Replace("{TEN_CO_SO}", doiTuong.TenCoSo)
                .Replace("{SO_DIEN_THOAI}", soDienThoai).ToString();

        }

        /// <summary>
        /// Finds this person's row in any detail day of the given plan. There is no ORDER BY, so
        /// when the person appears on several days the row returned is whichever Oracle yields
        /// first. Returns null when there is no match.
        /// </summary>
        public DANH_SACH_TRE_TIEM GetDsTreTiemByKeHoachVaDoiTuong(decimal keHoachTiemId, decimal doiTuongId)
        {
            string sql = @"SELECT dstt.*
                            FROM KE_HOACH_TIEM kht
                            JOIN KE_HOACH_TIEM_CHI_TIET khtct
                            ON kht.KE_HOACH_TIEM_ID = khtct.KE_HOACH_TIEM_ID
                            JOIN DANH_SACH_TRE_TIEM dstt
                            ON khtct.KE_HOACH_TIEM_CHI_TIET_ID = dstt.KE_HOACH_TIEM_CHI_TIET_ID
                            WHERE kht.IS_ACTIVE                = 0
                            AND khtct.IS_ACTIVE                = 0
                            AND dstt.IS_ACTIVE                 = 0
                            AND kht.KE_HOACH_TIEM_ID           = :pKE_HOACH_TIEM_ID
                            AND dstt.DOI_TUONG_ID              = :pDOI_TUONG_ID";

            // Dapper binds these by name to the :pKE_HOACH_TIEM_ID and :pDOI_TUONG_ID
            // placeholders, so the names must match the SQL text.
            var parameters = new DynamicParameters();
            parameters.Add("pKE_HOACH_TIEM_ID", keHoachTiemId);
            parameters.Add("pDOI_TUONG_ID", doiTuongId);

            return Query<DANH_SACH_TRE_TIEM>(sql, parameters).FirstOrDefault();
        }

        /// <summary>
        /// Returns every active row of the person at the facility whose detail day falls on the
        /// given date. NGAY_DU_DINH_TIEM must be a 'DD/MM/YYYY' string, or Oracle rejects it when
        /// the query runs.
        /// </summary>
        public List<DANH_SACH_TRE_TIEM> GetDsTreTiemKeHoachPhatSinh(string NGAY_DU_DINH_TIEM, decimal DOI_TUONG_ID, int CO_SO_ID)
        {
            var sql = new StringBuilder();
            sql.Append("SELECT dstt.* ");
            sql.Append("FROM KE_HOACH_TIEM kht ");
            sql.Append("JOIN KE_HOACH_TIEM_CHI_TIET khtct ");
            sql.Append("ON kht.KE_HOACH_TIEM_ID = khtct.KE_HOACH_TIEM_ID ");
            sql.Append("JOIN DANH_SACH_TRE_TIEM dstt ");
            sql.Append("ON khtct.KE_HOACH_TIEM_CHI_TIET_ID = dstt.KE_HOACH_TIEM_CHI_TIET_ID ");
            sql.Append("WHERE kht.CO_SO_ID                 = :pCO_SO_ID ");
            // TRUNC drops the stored time of day, so a detail row planned for any hour of that
            // date matches the midnight value from to_date.
            sql.Append("AND TRUNC(khtct.NGAY_DU_DINH_TIEM) = to_date(:pNGAY_DU_DINH_TIEM, 'DD/MM/YYYY') ");
            sql.Append("AND dstt.DOI_TUONG_ID              = :pDOI_TUONG_ID ");
            sql.Append("AND kht.IS_ACTIVE                  = 0 ");
            sql.Append("AND khtct.IS_ACTIVE                = 0 ");
            sql.Append("AND dstt.IS_ACTIVE                 = 0 ");

            var parameters = new DynamicParameters();
            parameters.Add("pCO_SO_ID", CO_SO_ID);
            parameters.Add("pNGAY_DU_DINH_TIEM", NGAY_DU_DINH_TIEM);
            parameters.Add("pDOI_TUONG_ID", DOI_TUONG_ID);

            return Query<DANH_SACH_TRE_TIEM>(sql.ToString(), parameters).ToList();
        }

        /// <summary>
        /// Sets the appointment date and time, the editor and the time-slot type on one active row.
        /// ThoiGian must match 'DD/MM/YYYY HH24:MI' with a 24-hour clock. A null LoaiGioHenTiem
        /// writes NULL. An unknown or inactive ID updates zero rows, and nothing reports that.
        /// </summary>
        public void CapNhatThoiGianHenTiem(decimal DanhSachTreTiemID, string ThoiGian, int? LoaiGioHenTiem, decimal NguoiSua)
        {
            string sql = @"UPDATE DANH_SACH_TRE_TIEM
                                SET NGAY_GIO_HEN_TIEM     = TO_DATE(:ThoiGian, 'DD/MM/YYYY HH24:MI'),
                                  NGAY_SUA                = SYSDATE,
                                  NGUOI_SUA               = :NguoiSua,
                                  LOAI_GIO_HEN_TIEM       = :LoaiGioHenTiem
                                WHERE IS_ACTIVE           = 0
                                AND DANH_SACH_TRE_TIEM_ID = :DanhSachTreTiemId";

            var parameters = new DynamicParameters();
            parameters.Add("ThoiGian", ThoiGian);
            parameters.Add("NguoiSua", NguoiSua);
            parameters.Add("LoaiGioHenTiem", LoaiGioHenTiem);
            parameters.Add("DanhSachTreTiemId", DanhSachTreTiemID);

            // The using block disposes the connection even if Execute throws, so the explicit
            // Close runs only on success.
            using (IDbConnection cnn = GetDbConnection())
            {
                cnn.Open();
                cnn.Execute(sql, parameters);
                cnn.Close();
            }
        }

        public void CapNhatThoiGianHenTiem_Multi(List<ThongTinDoiTuongMoiTiem> data, decimal NguoiSua)
        {
            // A null or empty list returns before any connection is opened.
            if (data == null || data.Count == 0)
            {
                return;
            }

            using (IDbConnection cnn = GetDbConnection())
            {
                cnn.Open();
                using (IDbTransaction tran = cnn.BeginTransaction())
                {
                    try
                    {
                        foreach (var item in data)
                        {
                            // Each item gets its own UPDATE through the shared connection. The
                            // statements run inside the transaction opened above, so the Commit
                            // below applies all the updates together.
                            string sql = @"UPDATE DANH_SACH_TRE_TIEM
                                SET NGAY_GIO_HEN_TIEM     = TO_DATE(:ThoiGian, 'DD/MM/YYYY HH24:MI'),
                                  NGAY_SUA                = SYSDATE,
                                  NGUOI_SUA               = :NguoiSua,
                                  LOAI_GIO_HEN_TIEM       = :LoaiGioHenTiem
                                WHERE IS_ACTIVE           = 0
                                AND DANH_SACH_TRE_TIEM_ID = :DanhSachTreTiemId";

                            var parameters = new DynamicParameters();
                            // NgayGioHenTiem of each item must match 'DD/MM/YYYY HH24:MI', or that
                            // Execute throws and every earlier update of the batch is rolled back.
                            parameters.Add("ThoiGian", item.NgayGioHenTiem);
                            parameters.Add("NguoiSua", NguoiSua);
                            parameters.Add("LoaiGioHenTiem", item.LoaiGioHenTiem);
                            parameters.Add("DanhSachTreTiemId", item.DanhSachTreTiemID);
                            cnn.Execute(sql, parameters);
                        }
                    }
                    catch
                    {
                        tran.Rollback();
                        throw;
                    }

                    // Commit runs only when every item was updated. On an exception the
                    // transaction is rolled back and the exception reaches the caller.
                    tran.Commit();
                }
                cnn.Close();
            }
        }

        /// <summary>
        /// Counts the active rows under one plan detail row, so every person booked into the same
        /// detail row is included. count(*) always returns one row, so the result is 0 when there
        /// are none.
        /// </summary>
        public int GetSoDoiTuongCungVacxin(decimal KeHoachTiemChiTietId)
        {
            string sql = @"select count(*) from DANH_SACH_TRE_TIEM
                            where KE_HOACH_TIEM_CHI_TIET_ID = :KeHoachTiemChiTietId and IS_ACTIVE = 0";

            var parameters = new DynamicParameters();
            parameters.Add("KeHoachTiemChiTietId", KeHoachTiemChiTietId);

            return QueryFirst<int>(sql, parameters);
        }

        /// <summary>
        /// Joins through the plan detail and its vaccines to the history rows of the same person
        /// and plan, limited to the detail day that matches NgayDuDinhTiem.
        /// </summary>
        public int CheckDoiTuongDaTiemTheoKeHoach(decimal DanhSachTreTiemId, DateTime NgayDuDinhTiem)
        {
            var parameters = new DynamicParameters();

            // The count is of vaccination-history rows, not of people. Each vaccine on the session
            // day that has a history row of this person for the same plan, with TRANG_THAI_MUI_TIEM
            // other than 0, adds one. A person given two vaccines of that session can therefore
            // return 2.
            // Callers should test for a value greater than 0.
            var sql = @"select count(lst.LICH_SU_TIEM_ID) from DANH_SACH_TRE_TIEM dstt 
                        join KE_HOACH_TIEM_CHI_TIET kct on kct.IS_ACTIVE = 0 and kct.KE_HOACH_TIEM_CHI_TIET_ID = dstt.KE_HOACH_TIEM_CHI_TIET_ID
                        join DANH_SACH_VACXIN_TIEM vx on vx.IS_ACTIVE = 0 and vx.KE_HOACH_TIEM_CHI_TIET_ID = kct.KE_HOACH_TIEM_CHI_TIET_ID
                        join LICH_SU_TIEM_2 lst on lst.IS_ACTIVE = 0 and lst.KE_HOACH_TIEM_ID = kct.KE_HOACH_TIEM_ID and lst.VACXIN_ID = vx.VACXIN_ID and lst.DOI_TUONG_ID = dstt.DOI_TUONG_ID
                        where dstt.IS_ACTIVE = 0 and lst.TRANG_THAI_MUI_TIEM != 0
                        and dstt.DANH_SACH_TRE_TIEM_ID = :danhSachTreTiemId
                        and TRUNC(kct.NGAY_DU_DINH_TIEM) = TO_DATE(:ngayDuDinhTiem, 'dd/MM/yyyy')";

            parameters.Add("danhSachTreTiemId", DanhSachTreTiemId);
            // Only the date part is sent, matching TRUNC on the column, so the time of day in
            // NgayDuDinhTiem has no effect.
            parameters.Add("ngayDuDinhTiem", NgayDuDinhTiem.ToString("dd/MM/yyyy"));

            return QueryFirst<int>(sql, parameters);
        }

        /// <summary>
        /// Counts distinct (person, messaging phone) pairs, so a person with two registered phones
        /// counts twice. Rows need DA_MOI_TIEM 0 or NULL, a subscription with messages left and
        /// KHOA 0, and the plan not DONE. Adding SO_NGAY_TIEM days to NGAY_BAT_DAU gives the plan's
        /// end: with 3 days, it counts until three days after the start time. A NULL NGAY_HET_HAN
        /// fails the &gt;= test, so such subscriptions are left out.
        /// </summary>
        public int GetTongDoiTuongChuaNhanTinNhan(decimal keHoachTiemId)
        {
            var sql = @"select count(*) from 
                            (SELECT distinct dstt.DOI_TUONG_ID, dvdk.dien_thoai_nhan_tin
                                                          FROM KE_HOACH_TIEM k
                                                               JOIN KE_HOACH_TIEM_CHI_TIET kct
                                                                  ON k.KE_HOACH_TIEM_ID = kct.KE_HOACH_TIEM_ID
                                                               JOIN DANH_SACH_TRE_TIEM dstt
                                                                  ON kct.KE_HOACH_TIEM_CHI_TIET_ID = dstt.KE_HOACH_TIEM_CHI_TIET_ID
                                                               JOIN DICH_VU_DANG_KY dvdk ON dstt.DOI_TUONG_ID = dvdk.DOI_TUONG_ID
                                                         WHERE     kct.IS_ACTIVE = 0
                                                               AND k.KE_HOACH_TIEM_ID = :KeHoachTiemId
                                                               AND dstt.IS_ACTIVE = 0 AND (dstt.DA_MOI_TIEM = 0 OR dstt.DA_MOI_TIEM IS NULL)
                                                               AND dvdk.IS_ACTIVE = 0 AND dvdk.SO_TIN_NHAN_CON_LAI > 0 AND dvdk.KHOA = 0
                                                               AND k.DONE = 0
                                                               AND k.NGAY_BAT_DAU + k.SO_NGAY_TIEM > SYSDATE  AND dvdk.NGAY_HET_HAN >= TRUNC(SYSDATE))";
            using (IDbConnection cnn = GetDbConnection())
            {
                cnn.Open();
                // COUNT always returns one row, so the OrDefault fallback of 0 is never what
                // produces the result.
                int result = cnn.QueryFirstOrDefault<int>(sql, new { KeHoachTiemId = keHoachTiemId });
                cnn.Close();
                return result;
            }
        }

        /// <summary>
        /// Counts distinct persons from the doi_tuong_2_covid table who have an active
        /// invitation-message row with trang_thai 0. No subscription conditions apply here.
        /// DISTINCT makes a person with several message rows count once.
        /// </summary>
        public int Covid_GetTongDoiTuongChuaNhanTinNhan(decimal keHoachTiemId)
        {
            var sql = @"SELECT COUNT (distinct dstt.DOI_TUONG_ID)
                              FROM KE_HOACH_TIEM k
                                   JOIN KE_HOACH_TIEM_CHI_TIET kct
                                      ON k.KE_HOACH_TIEM_ID = kct.KE_HOACH_TIEM_ID
                                   JOIN DANH_SACH_TRE_TIEM dstt
                                      ON kct.KE_HOACH_TIEM_CHI_TIET_ID = dstt.KE_HOACH_TIEM_CHI_TIET_ID
                                   JOIN tin_nhan_moi_tiem tnmt ON tnmt.danh_sach_tre_tiem_id = dstt.danh_sach_tre_tiem_id
                                    JOIN doi_tuong_2_covid dt ON dt.doi_tuong_2_id = dstt.doi_tuong_id
                             WHERE     kct.IS_ACTIVE = 0
                                   AND k.KE_HOACH_TIEM_ID = :KeHoachTiemId
                                   AND dstt.IS_ACTIVE = 0 AND (dstt.DA_MOI_TIEM = 0 OR dstt.DA_MOI_TIEM IS NULL)
                                   --AND dvdk.IS_ACTIVE = 0 AND dvdk.SO_TIN_NHAN_CON_LAI > 0 AND dvdk.KHOA = 0
                                   AND k.DONE = 0
                                   AND k.NGAY_BAT_DAU + k.SO_NGAY_TIEM > SYSDATE  
                                   AND tnmt.trang_thai = 0
                                   AND tnmt.is_active = 0
                                   --AND dvdk.NGAY_HET_HAN >= TRUNC(SYSDATE) 
                            ";
            using (IDbConnection cnn = GetDbConnection())
            {
                cnn.Open();
                int result = cnn.QueryFirstOrDefault<int>(sql, new { KeHoachTiemId = keHoachTiemId });
                cnn.Close();
                return result;
            }
        }

        /// <summary>
        /// Lists the people of one plan day (ThuTuNgayTiem) whose NVL(DA_MOI_TIEM, 0) equals
        /// NhanTinNhan, so 0 selects NULL rows too. TBL_DVDK keeps subscriptions that have messages
        /// left and an expiry of today or later, or none, one row per (person, phone) with the
        /// largest remaining count. The inner join drops people without such a subscription and
        /// returns one row per phone. GIO_TIEM maps THOI_GIAN_TIEM 1 to '08:00' and 2 to '13:30',
        /// and any other value to NULL.
        /// </summary>
        public async Task<List<DoiTuongMoiTiemBO>> GetDanhSachDoiTuongMoiTiemNhanTinNhan(decimal KeHoachTiemId, short ThuTuNgayTiem, short NhanTinNhan)
        {
            var sql = new StringBuilder();
            // AppendFormat puts the value of CommonParams.NUMBER_ZERO into every {0} as SQL text.
            // Any literal brace added to this SQL must be written doubled, or AppendFormat throws
            // FormatException.
            sql.AppendFormat(@"WITH TBL_DVDK AS
                                  (SELECT dvdk.DOI_TUONG_ID,
                                    dvdk.DIEN_THOAI_NHAN_TIN,
                                    MAX(dvdk.SO_TIN_NHAN_CON_LAI) SO_TIN_NHAN_CON_LAI
                                  FROM dich_vu_dang_ky dvdk
                                  JOIN dich_vu dv
                                  ON dv.DICH_VU_ID = dvdk.DICH_VU_ID
                                  AND dv.IS_ACTIVE = {0}
                                  WHERE dvdk.IS_ACTIVE         = {0}
                                  AND dvdk.SO_TIN_NHAN_CON_LAI > 0
                                  AND (dvdk.NGAY_HET_HAN      IS NULL
                                  OR TRUNC(dvdk.NGAY_HET_HAN) >= TRUNC(sysdate))
                                  GROUP BY dvdk.DIEN_THOAI_NHAN_TIN,
                                    dvdk.DOI_TUONG_ID
                                  )
                                SELECT dstt.DANH_SACH_TRE_TIEM_ID,
                                  dstt.DOI_TUONG_ID,
                                  dt.MA_DOI_TUONG,
                                  dt.HO_TEN,
                                  dt.NGAY_SINH,
                                  dvdk.DIEN_THOAI_NHAN_TIN,
                                  NVL(dvdk.SO_TIN_NHAN_CON_LAI, 0) SO_TIN_NHAN_CON_LAI,
                                  TO_CHAR(khtct.NGAY_DU_DINH_TIEM, 'DD/MM/YYYY') NGAY_TIEM,
                                  dstt.NGAY_GIO_HEN_TIEM,
                                  dstt.THOI_GIAN_TIEM,
                                  TO_CHAR(dstt.THOI_GIAN_MOI_TIEM, 'DD/MM/YYYY HH24:MI') THOI_GIAN_MOI_TIEM,
                                  dstt.LOAI_GIO_HEN_TIEM,
                                  (
                                  CASE
                                    WHEN dstt.THOI_GIAN_TIEM = 1
                                    THEN '08:00'
                                    WHEN dstt.THOI_GIAN_TIEM = 2
                                    THEN '13:30'
                                  END ) GIO_TIEM
                                FROM danh_sach_tre_tiem dstt
                                JOIN ke_hoach_tiem_chi_tiet khtct
                                ON dstt.KE_HOACH_TIEM_CHI_TIET_ID = khtct.KE_HOACH_TIEM_CHI_TIET_ID
                                AND khtct.IS_ACTIVE               = {0}
                                JOIN ke_hoach_tiem kht
                                ON kht.KE_HOACH_TIEM_ID = khtct.KE_HOACH_TIEM_ID
                                AND kht.IS_ACTIVE       = {0}
                                JOIN doi_tuong_2 dt
                                ON dt.DOI_TUONG_2_ID = dstt.DOI_TUONG_ID
                                AND dt.IS_ACTIVE = {0}
                                JOIN TBL_DVDK dvdk
                                ON dvdk.DOI_TUONG_ID = dstt.DOI_TUONG_ID
                                WHERE dstt.IS_ACTIVE = {0}
                                AND kht.KE_HOACH_TIEM_ID    = :keHoachTiemId
                                AND khtct.THU_TU_NGAY_TIEM  = :thuTuNgayTiem
                                AND NVL(dstt.DA_MOI_TIEM,0) = :daMoiTiem", CommonParams.NUMBER_ZERO);

            // NhanTinNhan is bound to :daMoiTiem, the invitation flag filter, and not to anything
            // about message counts.
            var parameters = new DynamicParameters();
            parameters.Add("keHoachTiemId", KeHoachTiemId);
            parameters.Add("thuTuNgayTiem", ThuTuNgayTiem);
            parameters.Add("daMoiTiem", NhanTinNhan);

            return (await QueryAsync<DoiTuongMoiTiemBO>(sql.ToString(), parameters)).ToList();
        }

        /// <summary>
        /// Same selection as GetDanhSachDoiTuongMoiTiemNhanTinNhan, but persons come from
        /// doi_tuong_2_covid, with no subscription join. That gives one row per list entry even
        /// when the person has no phone. No SO_TIN_NHAN_CON_LAI column is selected, so that
        /// property of each DoiTuongMoiTiemBO keeps its default.
        /// </summary>
        public async Task<List<DoiTuongMoiTiemBO>> Covid_GetDanhSachDoiTuongMoiTiemNhanTinNhan(decimal KeHoachTiemId, short ThuTuNgayTiem, short NhanTinNhan)
        {
            var sql = new StringBuilder();
            // SO_DIEN_THOAI is aliased to DIEN_THOAI_NHAN_TIN so both list methods return the
            // phone under the same column name.
            sql.AppendFormat(@"
                                SELECT dstt.DANH_SACH_TRE_TIEM_ID,
                                  dstt.DOI_TUONG_ID,
                                  dt.MA_DOI_TUONG,
                                  dt.HO_TEN,
                                  dt.NGAY_SINH,
                                  dt.SO_DIEN_THOAI AS DIEN_THOAI_NHAN_TIN,
                                  TO_CHAR(khtct.NGAY_DU_DINH_TIEM, 'DD/MM/YYYY') NGAY_TIEM,
                                  dstt.NGAY_GIO_HEN_TIEM,
                                  dstt.THOI_GIAN_TIEM,
                                  TO_CHAR(dstt.THOI_GIAN_MOI_TIEM, 'DD/MM/YYYY HH24:MI') THOI_GIAN_MOI_TIEM,
                                  dstt.LOAI_GIO_HEN_TIEM,
                                  (
                                  CASE
                                    WHEN dstt.THOI_GIAN_TIEM = 1
                                    THEN '08:00'
                                    WHEN dstt.THOI_GIAN_TIEM = 2
                                    THEN '13:30'
                                  END ) GIO_TIEM
                                FROM danh_sach_tre_tiem dstt
                                JOIN ke_hoach_tiem_chi_tiet khtct
                                ON dstt.KE_HOACH_TIEM_CHI_TIET_ID = khtct.KE_HOACH_TIEM_CHI_TIET_ID
                                AND khtct.IS_ACTIVE               = {0}
                                JOIN ke_hoach_tiem kht
                                ON kht.KE_HOACH_TIEM_ID = khtct.KE_HOACH_TIEM_ID
                                AND kht.IS_ACTIVE       = {0}
                                JOIN doi_tuong_2_covid dt
                                ON dt.DOI_TUONG_2_ID = dstt.DOI_TUONG_ID
                                AND dt.IS_ACTIVE = {0}
                                WHERE dstt.IS_ACTIVE = {0}
                                AND kht.KE_HOACH_TIEM_ID    = :keHoachTiemId
                                AND khtct.THU_TU_NGAY_TIEM  = :thuTuNgayTiem
                                AND NVL(dstt.DA_MOI_TIEM,0) = :daMoiTiem", CommonParams.NUMBER_ZERO);

            var parameters = new DynamicParameters();
            parameters.Add("keHoachTiemId", KeHoachTiemId);
            parameters.Add("thuTuNgayTiem", ThuTuNgayTiem);
            parameters.Add("daMoiTiem", NhanTinNhan);

            return (await QueryAsync<DoiTuongMoiTiemBO>(sql.ToString(), parameters)).ToList();
        }
    }
}
