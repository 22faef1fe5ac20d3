/*
 * Builds raw Oracle SQL and runs it through an Entity Framework context to produce vaccination
 * counts. DieuKienTimKiemTheoCap turns a level code and an area id into an extra filter on the
 * alias d, and both query methods append it after their own conditions.
 * TinhSoDoiTuongChoTungNhomTuoi returns a single row of per-age-band subject counts.
 * LaySoLieuTyLeTiemKhangNguyenTheoLoaiHinhDichVu counts injection rows by antigen, dose and TCMR
 * flag, narrowed by the OR block that DieuKienTimKiemTheoVacxin builds. Dates cross into SQL as
 * dd/MM/yyyy strings that to_date converts back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Business.CommonBusiness.Dashboard;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;

namespace Business.CommonBusiness
{
    public class TyLeTiemKhangNguyenBusiness
    {
        /// <summary>
        /// Created once per instance in the constructor, so every query made through one instance
        /// shares this context.
        /// </summary>
        public Entities context;
        public TyLeTiemKhangNguyenBusiness()
        {
            context = new Entities();
        }

        /// <summary>
        /// Returns a fragment that starts with " and ", so it must follow an existing WHERE
        /// condition in a query that aliases the subject table as d.
        /// </summary>
        public string DieuKienTimKiemTheoCap(int hinhThuc, int diaPhuongId)
        {
            string result = "";
            // Any hinhThuc outside 1 to 4 falls through with an empty string, so it behaves like 0
            // and applies no area filter.
            switch (hinhThuc)
            {
                case 0:
                    result = "";
                    break;
                case 1:
                    // Selects every tinh_id whose vung_mien equals the id; for example, hinhThuc 2
                    // with diaPhuongId 7 instead yields " and d.tinh_dang_ky_id = 7".
                    result = " and d.tinh_dang_ky_id in (select tinh_id from tinh where vung_mien = " + diaPhuongId + ")";
                    break;
                case 2:
                    result = " and d.tinh_dang_ky_id = " + diaPhuongId;
                    break;
                case 3:
                    result = " and d.huyen_dang_ky_Id = " + diaPhuongId;
                    break;
                case 4:
                    result = " and d.xa_dang_ky_id = " + diaPhuongId;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Each column counts subjects whose age in days at tuNgay is below the band's upper bound
        /// and whose age at toiNgay reaches its lower bound, so a child who is in the band at any
        /// point in the range counts. For example, a child 70 days old at tuNgay is counted in
        /// NHOM_3_THANG: 70 &lt; 90, and its age at toiNgay is at least 70, which is ≥ 60. The
        /// outer WHERE keeps only rows in the under-150-day or 270-to-330-day windows, plus the
        /// area fragment.
        /// </summary>
        public SoLieuNhomDoiTuongBO TinhSoDoiTuongChoTungNhomTuoi(DateTime tuNgay, DateTime toiNgay, int hinhThuc, int diaPhuongId)
        {
            string sql = @"select sum(case when (trunc(to_date(:tuNgay1,'dd/mm/yyyy')) - trunc(d.ngay_sinh) <= 2 and trunc(to_date(:toiNgay1,'dd/mm/yyyy')) - trunc(d.ngay_sinh) >= 0)then 1 else 0 end) as NHOM_SO_SINH,
                                    sum(case when (trunc(to_date(:tuNgay2,'dd/mm/yyyy')) - trunc(d.ngay_sinh) <= 30 and trunc(to_date(:toiNgay2,'dd/mm/yyyy')) - trunc(d.ngay_sinh) >= 0) then 1 else 0 end) as NHOM_1_THANG,
                                    sum(case when (trunc(to_date(:tuNgay4,'dd/mm/yyyy')) - trunc(d.ngay_sinh) < 30*3 and trunc(to_date(:toiNgay4,'dd/mm/yyyy')) - trunc(d.ngay_sinh) >= 30*2) then 1 else 0 end) as NHOM_3_THANG,
                                    sum(case when (trunc(to_date(:tuNgay5,'dd/mm/yyyy')) - trunc(d.ngay_sinh) < 30*4 and trunc(to_date(:toiNgay5,'dd/mm/yyyy')) - trunc(d.ngay_sinh) >= 30*3) then 1 else 0 end) as NHOM_4_THANG,
                                    sum(case when (trunc(to_date(:tuNgay6,'dd/mm/yyyy')) - trunc(d.ngay_sinh) < 30*5 and trunc(to_date(:toiNgay6,'dd/mm/yyyy')) - trunc(d.ngay_sinh) >= 30*4) then 1 else 0 end) as NHOM_5_THANG,
                                    sum(case when (trunc(to_date(:tuNgay7,'dd/mm/yyyy')) - trunc(d.ngay_sinh) < 30*11 and trunc(to_date(:toiNgay7,'dd/mm/yyyy')) - trunc(d.ngay_sinh) >= 30*9) then 1 else 0 end) as NHOM_9_11_THANG
                                    from doi_tuong_2 d
                                    where d.is_active = 0
                                    and (
                                         (trunc(to_date(:tuNgay8,'dd/mm/yyyy')) - trunc(d.ngay_sinh) < 30*5 and trunc(to_date(:toiNgay8,'dd/mm/yyyy')) - trunc(d.ngay_sinh) >= 0)
                                      or (TRUNC(to_date(:tuNgay9,'dd/mm/yyyy')) - TRUNC(d.ngay_sinh) <= 11*30 AND TRUNC(to_date(:toiNgay9,'dd/mm/yyyy')) - TRUNC(d.ngay_sinh) >= 9*30)
                                    )"
                            + DieuKienTimKiemTheoCap(hinhThuc, diaPhuongId);
            // Every placeholder in the SQL has its own name, so each one needs its own parameter,
            // even though each pair repeats the same two values. Values are added in the order
            // their placeholders appear, which matters if the command binds by position rather
            // than by name.
            List<OracleParameter> lstParam = new List<OracleParameter>();
            lstParam.Add(new OracleParameter("tuNgay1", tuNgay.ToString("dd/MM/yyyy")));
            lstParam.Add(new OracleParameter("toiNgay1", toiNgay.ToString("dd/MM/yyyy")));
            lstParam.Add(new OracleParameter("tuNgay2", tuNgay.ToString("dd/MM/yyyy")));
            lstParam.Add(new OracleParameter("toiNgay2", toiNgay.ToString("dd/MM/yyyy")));
            lstParam.Add(new OracleParameter("tuNgay4", tuNgay.ToString("dd/MM/yyyy")));
            lstParam.Add(new OracleParameter("toiNgay4", toiNgay.ToString("dd/MM/yyyy")));
            lstParam.Add(new OracleParameter("tuNgay5", tuNgay.ToString("dd/MM/yyyy")));
            lstParam.Add(new OracleParameter("toiNgay5", toiNgay.ToString("dd/MM/yyyy")));
            lstParam.Add(new OracleParameter("tuNgay6", tuNgay.ToString("dd/MM/yyyy")));
            lstParam.Add(new OracleParameter("toiNgay6", toiNgay.ToString("dd/MM/yyyy")));
            lstParam.Add(new OracleParameter("tuNgay7", tuNgay.ToString("dd/MM/yyyy")));
            lstParam.Add(new OracleParameter("toiNgay7", toiNgay.ToString("dd/MM/yyyy")));
            lstParam.Add(new OracleParameter("tuNgay8", tuNgay.ToString("dd/MM/yyyy")));
            lstParam.Add(new OracleParameter("toiNgay8", toiNgay.ToString("dd/MM/yyyy")));
            lstParam.Add(new OracleParameter("tuNgay9", tuNgay.ToString("dd/MM/yyyy")));
            lstParam.Add(new OracleParameter("toiNgay9", toiNgay.ToString("dd/MM/yyyy")));
            // An aggregate with no GROUP BY yields exactly one row; when nothing matches, Oracle
            // SUM returns null for each column instead of zero.
            return context.Database.SqlQuery<SoLieuNhomDoiTuongBO>(sql, lstParam.ToArray()).FirstOrDefault();
        }

        /// <summary>
        /// Builds an OR of per-antigen dose conditions. Dose n must be given at an age from
        /// (n+1)*30 up to under (n+2)*30 days; for example, dose 2 gives an age range of 90 to
        /// under 120 days. Antigens with any other id are skipped and add no term. The date
        /// arguments are unused.
        /// </summary>
        public string DieuKienTimKiemTheoVacxin(List<KHANG_NGUYEN_INFO> dsVacxin, DateTime tuNgay, DateTime toiNgay)
        {
            // Terms are joined with " OR "; the two recorded lengths let an iteration that appends
            // no term be undone.
            StringBuilder builder = new StringBuilder();
            if (dsVacxin != null)
            {
                for (int i = 0; i < dsVacxin.Count; i++)
                {
                    // The length before the separator, so the rollback below also removes the " OR
                    // " this iteration added.
                    int doDaiTruoc = builder.Length;
                    if (builder.Length > 0)
                    {
                        builder.Append(" OR ");
                    }
                    // If the length is still this value after the branches run, no term was
                    // written for this antigen.
                    int doDaiSauOr = builder.Length;
                    if (dsVacxin[i].KHANG_NGUYEN_ID == 5 || dsVacxin[i].KHANG_NGUYEN_ID == 290 || dsVacxin[i].KHANG_NGUYEN_ID == 291
                        || dsVacxin[i].KHANG_NGUYEN_ID == 2 || dsVacxin[i].KHANG_NGUYEN_ID == 172)
                    {
                        // For dose 1, this keeps injections given from 60 to under 90 days of age.
                        builder.AppendFormat(@" (lstkn.khang_nguyen_id = {0} 
                                                                   and lstkn.stt = {1} 
                                                                   and trunc(lstkn.ngay_tiem) - trunc(d.ngay_sinh) <  {2} 
                                                                   and trunc(lstkn.ngay_tiem) - trunc(d.ngay_sinh) >= {3}) ",
                                                dsVacxin[i].KHANG_NGUYEN_ID,
                                                dsVacxin[i].LAN_TIEM,
                                                (dsVacxin[i].LAN_TIEM + 2) * 30,
                                                (dsVacxin[i].LAN_TIEM + 1) * 30);
                    }
                    else if (dsVacxin[i].KHANG_NGUYEN_ID == 3)
                    {
                        // Dose 0 of antigen 3 matches only rows where vgbss_24h = 0, given on the
                        // birth day or the next day (age 0 or 1).
                        if (dsVacxin[i].LAN_TIEM == 0)
                        {
                            builder.AppendFormat(@" (lstkn.khang_nguyen_id = {0}
                                                                   and lstkn.vgbss_24h = 0
                                                                   and trunc(lstkn.ngay_tiem) - trunc(d.ngay_sinh) <  2 
                                                                   and trunc(lstkn.ngay_tiem) - trunc(d.ngay_sinh) >= 0) ", dsVacxin[i].KHANG_NGUYEN_ID);
                        }
                        else
                        {
                            // Later doses of antigen 3 match on stt_vgb and require vgbss_24h to
                            // be null, so they never overlap the dose 0 rows above.
                            builder.AppendFormat(@" (lstkn.khang_nguyen_id = {0}
                                                                   and (lstkn.vgbss_24h is null and lstkn.stt_vgb = {1})
                                                                   and trunc(lstkn.ngay_tiem) - trunc(d.ngay_sinh) <  {2} 
                                                                   and trunc(lstkn.ngay_tiem) - trunc(d.ngay_sinh) >= {3}) ",
                                                dsVacxin[i].KHANG_NGUYEN_ID, dsVacxin[i].LAN_TIEM,
                                                (dsVacxin[i].LAN_TIEM + 2) * 30,
                                                (dsVacxin[i].LAN_TIEM + 1) * 30);
                        }
                    }
                    else if (dsVacxin[i].KHANG_NGUYEN_ID == 8)
                    {
                        // The age window is fixed at 270 to under 330 days whatever the dose,
                        // while stt must still equal the requested dose.
                        builder.AppendFormat(@" (lstkn.khang_nguyen_id = {0}
                                                                   and lstkn.stt = {1}
                                                                   and trunc(lstkn.ngay_tiem) - trunc(d.ngay_sinh) <  {2} 
                                                                   and trunc(lstkn.ngay_tiem) - trunc(d.ngay_sinh) >= {3}) ",
                                                dsVacxin[i].KHANG_NGUYEN_ID,
                                                dsVacxin[i].LAN_TIEM,
                                                (9 + 2) * 30,
                                                9 * 30);
                    }
                    else if (dsVacxin[i].KHANG_NGUYEN_ID == 270)
                    {
                        // Both bounds are inclusive here, so ages 0 through 30 days all match.
                        builder.AppendFormat(@" (lstkn.khang_nguyen_id = {0} 
                                                                   and lstkn.stt = {1} 
                                                                   and trunc(lstkn.ngay_tiem) - trunc(d.ngay_sinh) <=  {2} 
                                                                   and trunc(lstkn.ngay_tiem) - trunc(d.ngay_sinh) >= {3}) ",
                                                dsVacxin[i].KHANG_NGUYEN_ID,
                                                dsVacxin[i].LAN_TIEM,
                                                1 * 30,
                                                0 * 30);
                    }
                    // Rolls back a dangling " OR " when the antigen matched no branch, which keeps
                    // skipped ids out of the expression.
                    if (builder.Length == doDaiSauOr)
                    {
                        builder.Length = doDaiTruoc;
                    }
                }
            }
            string result = builder.ToString();
            // A null or empty list, or a list in which every id is skipped, adds no vaccine filter
            // at all.
            if (!string.IsNullOrEmpty(result))
            {
                // The parentheses keep the OR terms together, so they do not combine with the
                // surrounding AND conditions.
                result = " and ( " + result + " ) ";
            }
            return result;
        }

        /// <summary>
        /// Throws FormatException if TU_NGAY or TOI_NGAY is not in dd/MM/yyyy, because both are
        /// parsed before the SQL runs, even though the vaccine fragment ignores the dates.
        /// </summary>
        public List<ThongTinTiemKhangNguyen> LaySoLieuTyLeTiemKhangNguyenTheoLoaiHinhDichVu(BieuDoSearchBO searchParams, int hinhThuc, int diaPhuongId)
        {
            // The inner query reports dose 0 for antigen 3 rows with vgbss_24h = 0 and stt_vgb for
            // all others. The outer query's COUNT(*) counts joined injection rows per group, not
            // distinct subjects.
            string sql = @"SELECT lstkn2.KHANG_NGUYEN_ID,
                              lstkn2.STT,
                              lstkn2.TCMR as LOAI_TC,
                              COUNT(*) as TONG_SO_TRE
                            FROM
                              (SELECT lstkn.khang_nguyen_id,
                                (
                                CASE
                                  WHEN lstkn.vgbss_24h = 0 and lstkn.khang_nguyen_id = 3 THEN 0
                                  ELSE lstkn.stt_vgb
                                END) AS stt,
                                v.tcmr
                              FROM doi_tuong_2 d
                              JOIN lich_su_tiem_khang_nguyen lstkn
                              ON d.doi_tuong_2_id = lstkn.doi_tuong_id
                              JOIN lich_su_tiem_2 l
                              ON lstkn.lich_su_tiem_id = l.lich_su_tiem_id
                              JOIN vacxin_2 v
                              ON l.vacxin_id              = v.vacxin_id
                              WHERE d.is_active           = 0 " + DieuKienTimKiemTheoCap(hinhThuc, diaPhuongId)
                            + @"
                              AND TRUNC(lstkn.ngay_tiem) >= TRUNC(to_date(:tuNgay,'dd/mm/yyyy'))
                              AND TRUNC(lstkn.ngay_tiem) <= TRUNC(to_date(:toiNgay,'dd/mm/yyyy')) "
                            + DieuKienTimKiemTheoVacxin(searchParams.DanhSachVacXin, DateTime.ParseExact(searchParams.TU_NGAY, "dd/MM/yyyy", null), DateTime.ParseExact(searchParams.TOI_NGAY, "dd/MM/yyyy", null))
                            + @"
                              ) lstkn2
                            GROUP BY lstkn2.khang_nguyen_id,
                              lstkn2.stt,
                              lstkn2.tcmr
                            ORDER BY lstkn2.khang_nguyen_id,
                              lstkn2.stt,
                              lstkn2.tcmr";
            // The raw TU_NGAY and TOI_NGAY strings are bound directly, and to_date in the SQL
            // parses them as dd/mm/yyyy.
            List<OracleParameter> lstParam = new List<OracleParameter>();
            lstParam.Add(new OracleParameter(":tuNgay", searchParams.TU_NGAY));
            lstParam.Add(new OracleParameter(":toiNgay", searchParams.TOI_NGAY));
            // Returns one element per antigen, dose and TCMR group, in the ORDER BY sequence; no
            // matching rows gives an empty list.
            return context.Database.SqlQuery<ThongTinTiemKhangNguyen>(sql, lstParam.ToArray()).ToList();
        }
    }
}
