/*
 * Builds dashboard figures with SQL run through the base class Query, using three shared fragments
 * for live subjects, the under-one rule and the period. The public methods for each area level
 * pass a table name and its id, name and parent columns to private workers, which splice them into
 * one query. The period strings are bound by name as :tuNgay and :denNgay wherever the fragments
 * use them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Business.CommonBusiness;
using Business.CommonBusiness.Dashboard;
using Dapper;
using Model.TCMR;

namespace Business.Business
{
    /// <summary>
    /// Figures of the dashboard over the live subjects registered (the *_DANG_KY_ID address) in an
    /// area. A child counts towards a vaccination target while under one year old at the end of
    /// the period; periods are given as dd/MM/yyyy.
    /// </summary>
    public class DashboardBusiness : GenericBussiness<object>
    {
        /// <summary>
        /// Live subjects are active and still followed, and NVL counts a null NGUNG_THEO_DOI as
        /// followed. Each fragment starts and ends with a space because it is concatenated straight
        /// between keywords.
        /// </summary>
        private const string DOI_TUONG_SONG = " d.is_active = 0 AND NVL(d.ngung_theo_doi, 0) = 0 ";
        /// <summary>
        /// A child counts when born on or before the end date and under 12 months old on it: a
        /// child born 11 months before the end date counts, and one born 12 months before does not.
        /// </summary>
        private const string DUOI_1_TUOI = " d.ngay_sinh <= TO_DATE(:denNgay, 'dd/mm/yyyy') AND MONTHS_BETWEEN(TO_DATE(:denNgay, 'dd/mm/yyyy'), d.ngay_sinh) < 12 ";
        /// <summary>
        /// Both callers put TRUNC on the date they compare, so a dose at any time on the end date
        /// still counts, since TO_DATE with no time gives midnight.
        /// </summary>
        private const string TRONG_KY = " BETWEEN TO_DATE(:tuNgay, 'dd/mm/yyyy') AND TO_DATE(:denNgay, 'dd/mm/yyyy') ";

        public DashboardBusiness(Entities context = null) : base(context)
        {
        }

        /// <summary>
        /// Subjects of a province by group; women are those aged 15 to 35, pregnant when a live,
        /// current (TRANG_THAI 1) pregnancy of the last 280 days has no birth yet.
        /// </summary>
        public SoLieuTongQuanDoiTuongBO SoLieuDoiTuongTongQuanTinh(int tinhId)
        {
            // Ages are measured against today (SYSDATE) rather than a period. Children are under
            // 180 months old, women are GIOI_TINH 1 aged 180 to 420 months inclusive, and the
            // pregnancy test looks only at the subject's own pregnancy rows.
            string sql = @"SELECT COUNT(1) AS TongDoiTuong,
                                  SUM(CASE WHEN MONTHS_BETWEEN(SYSDATE, d.ngay_sinh) < 12 THEN 1 ELSE 0 END) AS TongTreEmDuoi1Tuoi,
                                  SUM(CASE WHEN MONTHS_BETWEEN(SYSDATE, d.ngay_sinh) >= 9 AND MONTHS_BETWEEN(SYSDATE, d.ngay_sinh) < 12 THEN 1 ELSE 0 END) AS TongTreEmTu9Den12Thang,
                                  SUM(CASE WHEN MONTHS_BETWEEN(SYSDATE, d.ngay_sinh) >= 18 AND MONTHS_BETWEEN(SYSDATE, d.ngay_sinh) < 24 THEN 1 ELSE 0 END) AS TongTreEmTu18Den24Thang,
                                  SUM(CASE WHEN MONTHS_BETWEEN(SYSDATE, d.ngay_sinh) < 180 THEN 1 ELSE 0 END) AS TongTreEm,
                                  SUM(CASE WHEN d.gioi_tinh = 1 AND MONTHS_BETWEEN(SYSDATE, d.ngay_sinh) BETWEEN 180 AND 420 THEN 1 ELSE 0 END) AS TongPhuNu,
                                  SUM(CASE WHEN d.gioi_tinh = 1 AND EXISTS (SELECT 1 FROM lich_su_mang_thai m
                                                                            WHERE m.doi_tuong_id = d.doi_tuong_2_id AND m.is_active = 0
                                                                            AND m.trang_thai = 1 AND m.ngay_sinh_em_be IS NULL AND m.ngay_mang_thai >= TRUNC(SYSDATE) - 280)
                                           THEN 1 ELSE 0 END) AS TongPhuNuCoThai
                             FROM doi_tuong_2 d
                            WHERE" + DOI_TUONG_SONG + "AND d.tinh_dang_ky_id = :tinhId";
            // An aggregate with no GROUP BY always returns one row, so First always has a row to
            // take.
            var result = Query<SoLieuTongQuanDoiTuongBO>(sql, new { tinhId }).First();
            // The remainder after children and women: 100 subjects, 60 children and 25 women give
            // 15. The pregnancy count is not subtracted.
            result.TongKhac = result.TongDoiTuong - result.TongTreEm - result.TongPhuNu;
            return result;
        }

        public List<TyLeTiemChungDayDu> TyLeTCDDGiuaCacHuyen(string tuNgay, string denNgay, int tinhId)
        {
            return TyLeTCDD("huyen", "h.huyen_id", "h.tenhuyen", "h.tinh_id", tuNgay, denNgay, tinhId);
        }

        public List<TyLeTiemChungDayDu> TyLeTCDDGiuaCacXa(string tuNgay, string denNgay, int huyenId)
        {
            return TyLeTCDD("xa", "h.xa_id", "h.tenxa", "h.huyen_id", tuNgay, denNgay, huyenId);
        }

        /// <summary>
        /// For each area under the parent: its children under one and those of them fully
        /// immunised (TIEM_CHUNG_DAY_DU) within the period.
        /// </summary>
        private List<TyLeTiemChungDayDu> TyLeTCDD(string bang, string cotId, string cotTen, string cotCha, string tuNgay, string denNgay, int chaId)
        {
            // The subject filters sit in the LEFT JOIN condition rather than the WHERE, so an area
            // with no matching children still gets a row, and its TONG_SO_TRE is 0 because COUNT
            // skips the null subject id.
            string sql = "SELECT " + cotId + " AS DIAPHUONG_ID, " + cotTen + @" AS TENDIAPHUONG, h.geo_code AS GEO_CODE,
                                 COUNT(d.doi_tuong_2_id) AS TONG_SO_TRE,
                                 SUM(CASE WHEN d.tiem_chung_day_du = 1 AND TRUNC(d.ngay_tiem_chung_day_du)" + TRONG_KY + @"THEN 1 ELSE 0 END) AS SO_DOI_TUONG_TCDD
                            FROM " + bang + @" h
                            LEFT JOIN doi_tuong_2 d ON d." + bang + "_dang_ky_id = " + cotId + " AND" + DOI_TUONG_SONG + "AND" + DUOI_1_TUOI + @"
                           WHERE h.is_active = 0 AND " + cotCha + " = :chaId GROUP BY " + cotId + ", " + cotTen + ", h.geo_code ORDER BY " + cotTen;
            return Query<TyLeTiemChungDayDu>(sql, new { tuNgay, denNgay, chaId }).ToList();
        }

        public List<SoLieuTiemChung> GetTienDoTCDDTinh(string tuNgay, string denNgay, int tinhId)
        {
            return GetTienDoTCDD("tinh", tuNgay, denNgay, tinhId);
        }

        public List<SoLieuTiemChung> GetTienDoTCDDHuyen(string tuNgay, string denNgay, int huyenId)
        {
            return GetTienDoTCDD("huyen", tuNgay, denNgay, huyenId);
        }

        public List<SoLieuTiemChung> GetTienDoTCDDXa(string tuNgay, string denNgay, int xaId)
        {
            return GetTienDoTCDD("xa", tuNgay, denNgay, xaId);
        }

        /// <summary>
        /// One row per month of the period: the children under one of the area fully immunised in
        /// that month, the running total, and the children under one the area has.
        /// </summary>
        private List<SoLieuTiemChung> GetTienDoTCDD(string cap, string tuNgay, string denNgay, int id)
        {
            // The count and the dates share one condition and one parameter object, so the total
            // and the monthly figures cover the same children under one.
            string dieuKien = " FROM doi_tuong_2 d WHERE" + DOI_TUONG_SONG + "AND" + DUOI_1_TUOI + "AND d." + cap + "_dang_ky_id = :id";
            var param = new { tuNgay, denNgay, id };
            int tongDoiTuong = Query<int>("SELECT COUNT(1)" + dieuKien, param).First();
            // Only the dates come back; they are grouped by month in memory below.
            var dsNgayTCDD = Query<DateTime>("SELECT d.ngay_tiem_chung_day_du" + dieuKien
                + " AND d.tiem_chung_day_du = 1 AND TRUNC(d.ngay_tiem_chung_day_du)" + TRONG_KY, param).ToList();
            var ketQua = new List<SoLieuTiemChung>();
            int luyKe = 0;
            // Runs over month numbers from the start date to the end date, so a period from month
            // 2 to month 4 gives three rows: 2, 3 and 4. ParseExact throws when a date is not in
            // dd/MM/yyyy form.
            for (int thang = DateTime.ParseExact(tuNgay, "dd/MM/yyyy", null).Month; thang <= DateTime.ParseExact(denNgay, "dd/MM/yyyy", null).Month; thang++)
            {
                int soTiem = dsNgayTCDD.Count(x => x.Month == thang);
                // Running total: with 3, 0 and 5 children in the three months, SO_TIEM_LUY_KE is
                // 3, 3 and 8, while TONG_DOI_TUONG repeats the same total on every row.
                luyKe += soTiem;
                ketQua.Add(new SoLieuTiemChung { THANG = thang, SO_TIEM = soTiem, SO_TIEM_LUY_KE = luyKe, TONG_DOI_TUONG = tongDoiTuong });
            }
            return ketQua;
        }

        public List<TyLeTiemChung> TyLeTiemChungTheoKhangNguyenGiuaCacHuyen(string tuNgay, string denNgay, int khangNguyenId, int thuTuMuiTiem, int tinhId)
        {
            return TyLeTheoKhangNguyen("huyen", "h.huyen_id", "h.tenhuyen", "h.tinh_id", tuNgay, denNgay, khangNguyenId, thuTuMuiTiem, tinhId);
        }

        public List<TyLeTiemChung> TyLeTiemChungTheoKhangNguyenGiuaCacXa(string tuNgay, string denNgay, int khangNguyenId, int thuTuMuiTiem, int huyenId)
        {
            return TyLeTheoKhangNguyen("xa", "h.xa_id", "h.tenxa", "h.huyen_id", tuNgay, denNgay, khangNguyenId, thuTuMuiTiem, huyenId);
        }

        /// <summary>
        /// For each area under the parent: its children under one and those of them given a dose
        /// of the antigen within the period; a dose number of 0 takes any dose.
        /// </summary>
        private List<TyLeTiemChung> TyLeTheoKhangNguyen(string bang, string cotId, string cotTen, string cotCha, string tuNgay, string denNgay, int khangNguyenId, int thuTuMuiTiem, int chaId)
        {
            // As in TyLeTCDD, the join condition keeps every area. A child counts once however
            // many matching doses it has, because EXISTS only tests for one. A dose number of 0
            // passes the :thuTuMuiTiem = 0 test and so matches any STT.
            string sql = "SELECT " + cotId + " AS DIA_PHUONG_ID, " + cotTen + @" AS TEN_DIA_PHUONG,
                                 COUNT(d.doi_tuong_2_id) AS TONG_DOI_TUONG,
                                 SUM(CASE WHEN EXISTS (SELECT 1 FROM lich_su_tiem_khang_nguyen l
                                                       WHERE l.doi_tuong_id = d.doi_tuong_2_id AND l.khang_nguyen_id = :khangNguyenId
                                                       AND (:thuTuMuiTiem = 0 OR l.stt = :thuTuMuiTiem) AND TRUNC(l.ngay_tiem)" + TRONG_KY + @")
                                          THEN 1 ELSE 0 END) AS SO_DA_TIEM
                            FROM " + bang + @" h
                            LEFT JOIN doi_tuong_2 d ON d." + bang + "_dang_ky_id = " + cotId + " AND" + DOI_TUONG_SONG + "AND" + DUOI_1_TUOI + @"
                           WHERE h.is_active = 0 AND " + cotCha + " = :chaId GROUP BY " + cotId + ", " + cotTen + " ORDER BY " + cotTen;
            var ketQua = Query<TyLeTiemChung>(sql, new { tuNgay, denNgay, khangNguyenId, thuTuMuiTiem, chaId }).ToList();
            foreach (var item in ketQua)
            {
                item.KHANG_NGUYEN_ID = khangNguyenId;
                // The decimal cast keeps the division from being integer division: 7 of 30
                // children gives 23.33. An area with no children gets 0 instead of a division by
                // zero.
                item.TY_LE_TIEM = item.TONG_DOI_TUONG == 0 ? 0 : Math.Round((decimal)item.SO_DA_TIEM * 100 / item.TONG_DOI_TUONG, 2);
            }
            return ketQua;
        }
    }
}
