/*
 * Reads vaccination data with Oracle SQL through the inherited Query helper and Dapper parameters,
 * and shapes it into check results and report rows. ValidateKeHoachTiem walks a comma-separated
 * list of person IDs and reports, as a JSON object, the first one still linked to an unfinished
 * plan. LayDanhSachTiemChungTreTrenDiaBan reads khang_nguyen_id 9 records sorted by person and
 * folds consecutive rows into one object per person. It keeps only the dose dates that pass its
 * birth-year and spacing rules. LayDanhSachDoiTuongBC0303 builds a facility-ID subquery from
 * CAP_ID and LOAI_CO_SO, then lists dose records in a date range at those facilities. Each method
 * builds its SQL by appending clauses with ORDER BY last, and the methods share no state.
 */
using Business.CommonBusiness;
using System;
using System.Collections.Generic;
using System.Linq;
using Model.TCMR;
using Dapper;
using System.Data;
using Newtonsoft.Json.Linq;
using System.Web;
using System.Globalization;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Returns Status 1 with the name and code of the first listed person who still has an
        /// unfinished active vaccination plan, or Status 1 with the error on any exception.
        /// Otherwise it returns Status 0 with an empty message.
        /// </summary>
        public JObject ValidateKeHoachTiem(string dsDoiTuongID)
        {
            // The object is filled only on the way out: on a match, in the catch, or after the
            // loop finds nothing.
            JObject json = new JObject();
            try
            {
                List<string> list = new List<string>();
                // The input is a comma-separated list of IDs. A single ID without a comma is
                // handled separately. A blank or non-numeric item throws in Convert.ToDecimal, and
                // the whole call returns Status 1 with the error.
                if (dsDoiTuongID.Contains(","))
                {
                    list = dsDoiTuongID.Split(',').ToList();
                }
                else
                {
                    list.Add(dsDoiTuongID);
                }
                // IDs are checked in input order and the loop stops at the first match, so later
                // IDs are never queried. Convert.ToDecimal accepts whitespace around an item, so
                // "1, 2" works.
                foreach (string it in list)
                {
                    decimal doiTuongID = Convert.ToDecimal(it);
                    // Keeps only rows where the plan, the plan detail and the list entry all have
                    // is_active 0. Sorting by done ascending puts any done = 0 row first, so the
                    // check below reads only the first row. For example, done values 1 and 0 come
                    // back as 0, 1 and the person matches, while 1 and 1 do not.
                    string sql = @"select kht.done as Done from KE_HOACH_TIEM kht, ke_hoach_tiem_chi_tiet khtct, danh_sach_tre_tiem dstt 
                                        where kht.ke_hoach_tiem_id=khtct.ke_hoach_tiem_id and khtct.ke_hoach_tiem_chi_tiet_id = dstt.ke_hoach_tiem_chi_tiet_id 
                                        and dstt.is_active=0
                                        and khtct.is_active=0
                                        and kht.is_active=0
                                        and dstt.doi_tuong_id=:DOITUONG_ID order by kht.done ASC";

                    DynamicParameters parameters = new DynamicParameters();
                    parameters.Add("DOITUONG_ID", doiTuongID);
                    List<Trangthaikehoach> listTrangthaikehoach = new List<Trangthaikehoach>();
                    listTrangthaikehoach = Query<Trangthaikehoach>(sql, parameters, null, true, null, CommandType.Text).ToList();

                    // An empty result means the person is in no active plan, and the loop moves on
                    // to the next ID.
                    if (listTrangthaikehoach.Count() > 0 && listTrangthaikehoach[0].Done == 0)
                    {
                        // If Find returns null, the property access below throws. The catch then
                        // returns Status 1 with the error.
                        DOI_TUONG_2 doituong = repository.Find(doiTuongID);
                        json.Add("Status", 1);
                        json.Add("Message", doituong.HO_TEN + " - " + doituong.MA_DOI_TUONG);
                        return json;
                    }
                }

            }
            catch (Exception ex)
            {
                // Status may already be set when the name lookup fails, so assign rather than add.
                json["Status"] = 1;
                json["Message"] = ex.Message;
                return json;
            }

            // Reached only when every ID was checked with no match and no exception.
            json.Add("Status", 0);
            json.Add("Message", "");
            return json;
        }

        /// <summary>
        /// Returns one DoiTuongTiem per person, holding up to three dose dates (VNNB1 to VNNB3)
        /// that count for the year of TU_NGAY. TU_NGAY and TOI_NGAY must be dd/MM/yyyy, or
        /// ParseExact throws a FormatException that is not caught here. The SQL returns candidate
        /// rows, and the per-person dose rules are applied afterwards in memory.
        /// </summary>
        public List<DoiTuongTiem> LayDanhSachTiemChungTreTrenDiaBan(BaoCaoSearchBO searchBO)
        {
            DateTime fromDate = DateTime.ParseExact(searchBO.TU_NGAY, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
            DateTime endDate = DateTime.ParseExact(searchBO.TOI_NGAY, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
            // Cắt chuỗi ngày tháng, lấy năm từ chuỗi ngày nhập vào. Phòng tránh trường hợp không hợp lệ
            searchBO.YEAR = fromDate.Year;
            // Selects khang_nguyen_id 9 rows from active records with hinh_thuc_tiem_chung 1 and
            // trang_thai_mui_tiem 2. It keeps people born no earlier than P_NAM minus 5 whose
            // ngung_theo_doi is 0 or null. The inner joins to tinh, huyen and xa drop anyone whose
            // registered IDs have no matching row.
            string sqlGetDoiTuongTiem = @"SELECT
                                 kn.doi_tuong_id AS doi_tuong_id,
                                 dt.ngay_sinh,
                                 dt.ho_ten,
                                 kn.lich_su_tiem_id,
                                 kn.ngay_tiem,
                                 kn.stt,
                                 t_dk.TENTINH  AS TEN_TINH_DANG_KY,
                                 h2.TENHUYEN AS TEN_HUYEN_DANG_KY,
                                 x2.TENXA    AS TEN_XA_DANG_KY
                             FROM
                                 doi_tuong_2 dt
                                 JOIN lich_su_tiem_2 lst ON dt.doi_tuong_2_id = lst.doi_tuong_id
                                 JOIN lich_su_tiem_khang_nguyen kn ON lst.lich_su_tiem_id = kn.lich_su_tiem_id
                                 JOIN tinh t_dk ON dt.tinh_dang_ky_id = t_dk.tinh_id
                                 JOIN huyen h2 ON dt.huyen_dang_ky_id = h2.huyen_id
                                 JOIN xa x2 ON dt.xa_dang_ky_id = x2.xa_id
                                 LEFT JOIN thon_ap ta2 ON dt.thon_ap_dang_ky_id = ta2.thon_ap_id
                             WHERE
                                 lst.hinh_thuc_tiem_chung = 1
                                 AND lst.NGAY_TIEM IS NOT NULL
                                 AND dt.is_active = 0
                                 AND kn.khang_nguyen_id = 9
                                 AND EXTRACT(YEAR FROM dt.ngay_sinh) >= :P_NAM - 5
                                 AND nvl(dt.ngung_theo_doi,0) = 0
                                 AND lst.TRANG_THAI_MUI_TIEM = 2
                                 AND lst.IS_ACTIVE = 0
                    ";
            DynamicParameters parameters = new DynamicParameters();
            // P_NAM is the year of TU_NGAY, set on searchBO just above, and the same YEAR drives
            // the birth-year windows in the loop.
            parameters.Add("P_NAM", searchBO.YEAR);
            // CAP_ID picks the area filter: 4 filters by XA_DANG_KY_ID, 3 by HUYEN_DANG_KY_ID and
            // 2 by TINH_DANG_KY_ID. Any other value adds no area clause, so every area is
            // included.
            if (Convert.ToDecimal(searchBO.CAP_ID) == 4)
            {
                sqlGetDoiTuongTiem += " AND dt.XA_DANG_KY_ID = :P_XA_ID ";
                parameters.Add("P_XA_ID", searchBO.XA_ID);
            }
            else if (Convert.ToDecimal(searchBO.CAP_ID) == 3)
            {
                sqlGetDoiTuongTiem += " AND dt.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";
                parameters.Add("P_HUYEN_ID", searchBO.HUYEN_ID);
            }
            else if (Convert.ToDecimal(searchBO.CAP_ID) == 2)
            {
                sqlGetDoiTuongTiem += " AND dt.TINH_DANG_KY_ID = :P_TINH_ID ";
                parameters.Add("P_TINH_ID", searchBO.TINH_ID);
            }
            // Sắp xếp theo doi_tuong, stt khang nguyen, ngay_tiem
            sqlGetDoiTuongTiem += " order by doi_tuong_id, kn.STT, kn.ngay_tiem  ASC";
            List<DoiTuongTiem> listDoiTuongTiem = new List<DoiTuongTiem>();
            // The ORDER BY keeps all rows of one person together, sorted by STT and then date. The
            // loop below needs that order to build each person in a single pass.
            listDoiTuongTiem = Query<DoiTuongTiem>(sqlGetDoiTuongTiem, parameters, (System.Data.IDbTransaction)null, true, (System.Int32?)null, (System.Data.CommandType?)CommandType.Text).ToList();
            List<DoiTuongTiem> listDoiTuong = new List<DoiTuongTiem>();
            // DoiTuong_Temp is the person being filled and ngayTiemMui2_Temp is the last dose-2
            // date seen for that person. Both live across iterations of the lambda. A DOI_TUONG_ID
            // of 0 is treated as no person started yet.
            DoiTuongTiem DoiTuong_Temp = new DoiTuongTiem();
            DateTime? ngayTiemMui2_Temp = null;
            listDoiTuongTiem.ForEach(e =>
            {
                DateTime ngayTiemTemp = (DateTime)(e.NGAY_TIEM);
                // Dropping the time of day makes the gap checks below count whole calendar days.
                DateTime ngayTiemTempNoTime = new DateTime(ngayTiemTemp.Year, ngayTiemTemp.Month, ngayTiemTemp.Day);
                // A different ID means the previous person is complete, so it is stored and a
                // fresh object is started.
                if (DoiTuong_Temp.DOI_TUONG_ID != 0 && DoiTuong_Temp.DOI_TUONG_ID != e.DOI_TUONG_ID)
                {

                    listDoiTuong.Add(DoiTuong_Temp);
                    DoiTuong_Temp = new DoiTuongTiem();
                }
                if (DoiTuong_Temp.DOI_TUONG_ID == 0)
                {
                    DoiTuong_Temp.DOI_TUONG_ID = e.DOI_TUONG_ID;
                    DoiTuong_Temp.NGAY_SINH = e.NGAY_SINH;
                    DoiTuong_Temp.HO_TEN = e.HO_TEN;
                    ngayTiemMui2_Temp = null;
                }

                // Dose 1 has no null check, so with rows sorted by date the last qualifying dose-1
                // date of the person is the one kept.
                if (e.STT == 1)
                {
                    // The birth-year window runs from YEAR minus 5 to YEAR minus 1. With YEAR = Y,
                    // a child born in Y is returned by the SQL but gets no dose dates here.
                    if ((DoiTuong_Temp.NGAY_SINH.Value.Year >= (searchBO.YEAR - 5) && DoiTuong_Temp.NGAY_SINH.Value.Year < searchBO.YEAR))
                    {
                        DoiTuong_Temp.VNNB1 = ngayTiemTempNoTime;
                    }
                }
                else if (DoiTuong_Temp.VNNB2 == null && e.STT == 2)
                {
                    if ((DoiTuong_Temp.NGAY_SINH.Value.Year >= (searchBO.YEAR - 5) && DoiTuong_Temp.NGAY_SINH.Value.Year < searchBO.YEAR))
                    {
                        ngayTiemMui2_Temp = ngayTiemTempNoTime;
                        // Dose 2 counts when no dose 1 was kept, or when it falls at least 7 days
                        // after dose 1. Dose 1 on day 1 and dose 2 on day 5 gives 4 days and is
                        // rejected; a later dose 2 on day 10 gives 9 days and is kept.
                        if (DoiTuong_Temp.VNNB1 == null || (ngayTiemTempNoTime - (DateTime)(DoiTuong_Temp.VNNB1)).Days >= 7)
                        {
                            DoiTuong_Temp.VNNB2 = ngayTiemTempNoTime;
                        }
                    }
                }
                else if (DoiTuong_Temp.VNNB3 == null && e.STT == 3)
                {
                    // ngayTiemMui2_Temp keeps the dose-2 date of the current person and is reset
                    // when a new person starts, so dose 3 needs a one-year gap from dose 2.
                    if (ngayTiemMui2_Temp == null || (ngayTiemTempNoTime - ((DateTime)ngayTiemMui2_Temp).AddYears(1)).Days >= 0)
                    {
                        // When no dose-2 row was seen, the gap check above passes. Dose 3 uses a
                        // narrower window, YEAR minus 5 to YEAR minus 2, so with YEAR = Y a child
                        // born in Y minus 1 gets no dose 3 even with a valid gap.
                        if ((DoiTuong_Temp.NGAY_SINH.Value.Year >= (searchBO.YEAR - 5) && DoiTuong_Temp.NGAY_SINH.Value.Year < (searchBO.YEAR - 1)))
                        {
                            DoiTuong_Temp.VNNB3 = ngayTiemTempNoTime;
                        }
                    }
                }
            });
            // The last person built in the loop is added here. An empty query result gives an
            // empty list.
            if (DoiTuong_Temp.DOI_TUONG_ID != 0)
            {
                listDoiTuong.Add(DoiTuong_Temp);
            }
            // People come out in ascending doi_tuong_id order, as the query sorted them.
            return listDoiTuong;
        }

        /// <summary>
        /// Returns true when ngay lies in the inclusive range tungay to denngay, comparing full
        /// date and time. With a range from day 1 to day 10 at midnight, day 10 at midnight passes
        /// but day 10 at noon fails. A null ngay makes .Value throw InvalidOperationException.
        /// </summary>
        private bool CheckNgay(DateTime tungay, DateTime denngay, DateTime? ngay)
        {
            int a = ngay.Value.CompareTo(tungay);
            int b = ngay.Value.CompareTo(denngay);
            if ((a >= 0) && (b <= 0))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lists report rows for doses given between TU_NGAY and TOI_NGAY, for several vacxin_id,
        /// khang_nguyen_id and stt combinations. Only doses at the facilities chosen by CAP_ID and
        /// LOAI_CO_SO are listed. The facility query is built first as text and placed inside the
        /// IN clause of the main query. Optional filters are then appended before the ORDER BY.
        /// </summary>
        public List<DanhSachDoiTuongBC0303> LayDanhSachDoiTuongBC0303(BaoCaoSearchBO searchBO, UserInfoBO userInfo)
        {
            // CAP_ID sets the area of the facility subquery: 4 by XA_ID, 3 by HUYEN_ID and
            // TINH_ID, 2 by TINH_ID through HUYEN, 1 by VUNG_MIEN, and 0 with no area.
            string conditionCoSo = String.Empty;
            if (searchBO.CAP_ID == 4)
            {
                // At CAP_ID 4 the facility type is fixed to PHANLOAI 0 with hinhthuc 4, and
                // LOAI_CO_SO is not applied.
                conditionCoSo = @"SELECT COSO_ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              and phanloai = 0 and hinhthuc = 4
                              AND COSOTIEMCHUNG.XA_ID = :P_XA_ID ";
            }
            else if (searchBO.CAP_ID == 3)
            {
                // This branch aliases the facility table as cs, so the clauses its switch appends
                // use cs. The other branches use the full table name.
                conditionCoSo = @"SELECT cs.COSO_ID
                              FROM COSOTIEMCHUNG cs, XA x
                              WHERE 
                              cs.IS_ACTIVE =0
                              AND cs.XA_ID = x.XA_ID
                              AND cs.HUYEN_ID  = :P_HUYEN_ID
                              AND cs.TINH_ID = :P_TINH_ID ";
            // LOAI_CO_SO 0 allows all three PHANLOAI values, each paired with its own hinhthuc,
            // and values 1 to 3 pick PHANLOAI 0, 1 or 2. Any other value adds no type clause. The
            // paired hinhthuc values shift with CAP_ID: 4, 3, 3 here; 3, 2, 2 at CAP_ID 2; 2, 1, 1
            // at CAP_ID 1; and 2, 0, 0 at CAP_ID 0.
            switch (searchBO.LOAI_CO_SO)
            {
                case 0:
                    conditionCoSo += "AND ( (cs.PHANLOAI=0 AND cs.hinhthuc=4 ) OR (cs.PHANLOAI=1 AND cs.hinhthuc=3 ) OR (cs.PHANLOAI=2 AND cs.hinhthuc=3 ) ) ";
                    break;
                case 1:
                    conditionCoSo += "AND cs.PHANLOAI=0 AND cs.hinhthuc=4 ";
                    break;
                case 2:
                    conditionCoSo += "AND cs.PHANLOAI=1 AND cs.hinhthuc=3 ";
                    break;
                case 3:
                    conditionCoSo += "AND cs.PHANLOAI=2 AND cs.hinhthuc=3 ";
                    break;
            }
        }
            else if (searchBO.CAP_ID == 2)
            {
                conditionCoSo = @"SELECT COSOTIEMCHUNG.COSO_ID
                              FROM COSOTIEMCHUNG, HUYEN
                              WHERE  COSOTIEMCHUNG.IS_ACTIVE =0
                              AND COSOTIEMCHUNG.HUYEN_ID = HUYEN.HUYEN_ID
                              AND HUYEN.TINH_ID    = :P_TINH_ID ";
            switch (searchBO.LOAI_CO_SO)
            {
                case 0:
                    conditionCoSo += "AND ( (COSOTIEMCHUNG.PHANLOAI=0 AND COSOTIEMCHUNG.hinhthuc=3 ) OR (COSOTIEMCHUNG.PHANLOAI=1 AND COSOTIEMCHUNG.hinhthuc=2 ) OR (COSOTIEMCHUNG.PHANLOAI=2 AND COSOTIEMCHUNG.hinhthuc=2 ) ) ";
                    break;
                case 1:
                    conditionCoSo += "AND COSOTIEMCHUNG.PHANLOAI=0 AND COSOTIEMCHUNG.hinhthuc=3 ";
                    break;
                case 2:
                    conditionCoSo += "AND COSOTIEMCHUNG.PHANLOAI=1 AND COSOTIEMCHUNG.hinhthuc=2 ";
                    break;
                case 3:
                    conditionCoSo += "AND COSOTIEMCHUNG.PHANLOAI=2 AND COSOTIEMCHUNG.hinhthuc=2 ";
                    break;
            }
        }
            else if (searchBO.CAP_ID == 1)
            {
                // Keeps facilities in active TINH rows whose VUNG_MIEN equals P_VUNG_MIEN_ID.
                conditionCoSo = @"SELECT COSOTIEMCHUNG.COSO_ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                            AND COSOTIEMCHUNG.TINH_ID = TINH.TINH_ID
                            AND TINH.IS_ACTIVE = 0
                            AND TINH.VUNG_MIEN = :P_VUNG_MIEN_ID ";
            switch (searchBO.LOAI_CO_SO)
            {
                case 0:
                    conditionCoSo += "AND ( (COSOTIEMCHUNG.PHANLOAI=0 AND COSOTIEMCHUNG.hinhthuc=2 ) OR (COSOTIEMCHUNG.PHANLOAI=1 AND COSOTIEMCHUNG.hinhthuc=1) OR (COSOTIEMCHUNG.PHANLOAI=2 AND COSOTIEMCHUNG.hinhthuc=1) ) ";
                    break;
                case 1:
                    conditionCoSo += "AND COSOTIEMCHUNG.PHANLOAI=0 AND COSOTIEMCHUNG.hinhthuc=2 ";
                    break;
                case 2:
                    conditionCoSo += "AND COSOTIEMCHUNG.PHANLOAI=1 AND COSOTIEMCHUNG.hinhthuc=1";
                    break;
                case 3:
                    conditionCoSo += "AND COSOTIEMCHUNG.PHANLOAI=2 AND COSOTIEMCHUNG.hinhthuc=1";
                    break;
            }
        }
            else if (searchBO.CAP_ID == 0)
            {
                // No area parameter is used here; the join only requires the facility's TINH_ID to
                // exist in TINH.
                conditionCoSo = @"SELECT COSOTIEMCHUNG.COSO_ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                            AND COSOTIEMCHUNG.TINH_ID = TINH.TINH_ID ";
            switch (searchBO.LOAI_CO_SO)
            {
                case 0:
                    conditionCoSo += "AND ( (COSOTIEMCHUNG.PHANLOAI=0 AND COSOTIEMCHUNG.hinhthuc=2 ) OR (COSOTIEMCHUNG.PHANLOAI=1 AND COSOTIEMCHUNG.hinhthuc=0) OR (COSOTIEMCHUNG.PHANLOAI=2 AND COSOTIEMCHUNG.hinhthuc=0) ) ";
                    break;
                case 1:
                    conditionCoSo += "AND COSOTIEMCHUNG.PHANLOAI=0 AND COSOTIEMCHUNG.hinhthuc=2  ";
                    break;
                case 2:
                    conditionCoSo += "AND COSOTIEMCHUNG.PHANLOAI=1 AND COSOTIEMCHUNG.hinhthuc=0";
                    break;
                case 3:
                    conditionCoSo += "AND COSOTIEMCHUNG.PHANLOAI=2 AND COSOTIEMCHUNG.hinhthuc=0";
                    break;
            }
        }
            // Each WHERE alternative matches exactly one CASE column, so every row carries one
            // dose date and null in the other four. DISTINCT then removes repeated identical rows.
            // quanly_vanglai is 1 when the dose was given at the person's own co_so_id. Because
            // the WHERE tests lstkn columns, records with no matching lstkn row are dropped
            // despite the LEFT JOIN. trunc drops the time, so the whole end day falls inside the
            // range.
            string sqlSelect = @" select DISTINCT d.ma_doi_tuong,  initcap(d.ho_ten) AS ho_ten,
                             d.ngay_sinh,
                             d.gioi_tinh,
                             initcap(d.ten_me) AS ho_ten_me,
                             initcap(d.ten_bo) AS ho_ten_bo,
                             d.dien_thoai_me,
                             d.dien_thoai_bo,
                             t_dk.tentinh            AS ten_tinh_dang_ky,
                             h2.tenhuyen             AS ten_huyen_dang_ky,
                             x2.tenxa                AS ten_xa_dang_ky,
                             ta2.ten_thon_ap         AS ten_thon_ap_dang_ky,
                             dtoc.ten_dan_toc,
                             case when lst.co_so_id=d.co_so_id then 1 else 0 end quanly_vanglai,
                             case when lst.vacxin_id = 10  AND lstkn.stt = 2 and lstkn.khang_nguyen_id=8  then lst.ngay_tiem else null end soi_rubella,
                             case when lst.vacxin_id = 5 AND lstkn.stt = 4 and lstkn.khang_nguyen_id=5  then lst.ngay_tiem else null end dpt4,
                             case when lstkn.stt=1 and lst.vacxin_id = 7 and lstkn.khang_nguyen_id=9  then lst.ngay_tiem else null end VNNB_1,
                             case when lstkn.stt=2 and lst.vacxin_id = 7 and lstkn.khang_nguyen_id=9  then lst.ngay_tiem else null end VNNB_2,
                             case when lstkn.stt=3 and lst.vacxin_id = 7 and lstkn.khang_nguyen_id=9  then lst.ngay_tiem else null end VNNB_3,
                             d.ngung_theo_doi
                             from lich_su_tiem_2 lst 
                             JOIN doi_tuong_2 d  ON d.doi_tuong_2_id = lst.doi_tuong_id
                             JOIN vacxin_2 vx ON lst.vacxin_id = vx.vacxin_id
                             LEFT JOIN  tinh t_dk ON d.tinh_dang_ky_id = t_dk.tinh_id
                             LEFT JOIN  huyen h2 ON d.huyen_dang_ky_id = h2.huyen_id
                             LEFT JOIN  xa x2 ON d.xa_dang_ky_id = x2.xa_id
                             LEFT JOIN thon_ap ta2 ON d.thon_ap_dang_ky_id = ta2.thon_ap_id
                             LEFT JOIN dan_toc dtoc ON d.dan_toc_id = dtoc.dan_toc_id
                             LEFT JOIN lich_su_tiem_khang_nguyen lstkn ON lst.lich_su_tiem_id = lstkn.lich_su_tiem_id and lstkn.doi_tuong_id=lst.doi_tuong_id
                             where lst.trang_thai_mui_tiem = 2
                             and lst.is_active=0
                             AND lst.ngay_tiem IS NOT NULL
                             AND vx.tcmr=1
                             AND vx.is_active=0
                             AND ((lst.vacxin_id = 5 AND lstkn.stt = 4 and lstkn.khang_nguyen_id=5) OR 
                                  (lstkn.stt=1 and lst.vacxin_id = 7 and lstkn.khang_nguyen_id=9) OR 
                                  (lstkn.stt=2 and lst.vacxin_id = 7 and lstkn.khang_nguyen_id=9) OR 
                                  (lstkn.stt=3 and lst.vacxin_id = 7 and lstkn.khang_nguyen_id=9) OR 
                                  (lst.vacxin_id = 10  AND lstkn.stt = 2 and lstkn.khang_nguyen_id=8) )
                             AND d.is_active   = 0 
                             AND ( trunc(lst.ngay_tiem) BETWEEN TO_DATE(:tu_ngay,'DD/MM/YYYY') AND TO_DATE(:toi_ngay,'DD/MM/YYYY') )
                             AND lst.co_so_id in (" + conditionCoSo + ") ";

            // LOAI_TY_LE 1 keeps doses given at the person's own facility, 2 keeps those given
            // elsewhere, and any other value keeps both.
            if (searchBO.LOAI_TY_LE == 1)
            {
                sqlSelect += " AND lst.co_so_id  =  d.co_so_id ";
            }
            else if (searchBO.LOAI_TY_LE == 2)
            {
                sqlSelect += " AND lst.co_so_id  !=   d.co_so_id ";
            }
            // Every area parameter is added whatever CAP_ID is. The dates are passed as text and
            // read by TO_DATE as DD/MM/YYYY.
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("P_XA_ID", searchBO.XA_ID);
            parameters.Add("TU_NGAY", searchBO.TU_NGAY);
            parameters.Add("TOI_NGAY", searchBO.TOI_NGAY);
            parameters.Add("P_TINH_ID", searchBO.TINH_ID);
            parameters.Add("P_HUYEN_ID", searchBO.HUYEN_ID);
            parameters.Add("P_VUNG_MIEN_ID", searchBO.VUNG_MIEN_ID);
            // The birth-date filter applies only when LOAI_NGAY_SINH is 1, and its bounds are
            // strings read as DD/MM/RRRR.
            if (searchBO.LOAI_NGAY_SINH == 1)
            {
                sqlSelect += " AND (TO_DATE(d.NGAY_SINH,'DD/MM/RRRR') BETWEEN TO_DATE(:NGAYSINH_TU_NGAY,'DD/MM/RRRR') AND TO_DATE(:NGAYSINH_TOI_NGAY,'DD/MM/RRRR') ) ";
                parameters.Add("NGAYSINH_TU_NGAY", searchBO.NGAYSINH_TU_NGAY);
                parameters.Add("NGAYSINH_TOI_NGAY", searchBO.NGAYSINH_TOI_NGAY);
            }
            // LOAI_BAO_CAO 1 or 2 keeps that single hinh_thuc_tiem_chung value. Any other value
            // keeps both 1 and 2, which still leaves out records with other values.
            if (searchBO.LOAI_BAO_CAO == 1)
            {
                sqlSelect += " AND lst.HINH_THUC_TIEM_CHUNG  = 1  ";
            }
            else if (searchBO.LOAI_BAO_CAO == 2)
            {
                sqlSelect += " AND lst.HINH_THUC_TIEM_CHUNG  = 2 ";
            }
            else
            {
                sqlSelect += " AND ( (lst.HINH_THUC_TIEM_CHUNG = 2 ) or (lst.HINH_THUC_TIEM_CHUNG = 1 ))  ";
            }

            // Newest births come first; rows with the same birth date have no further ordering.
            sqlSelect += " order by d.NGAY_SINH DESC";
            List<DanhSachDoiTuongBC0303> listdoituong5 = new List<DanhSachDoiTuongBC0303>();
            try
            {
                // The command timeout is 360 seconds. Any failure, not only a timeout, is written
                // to the console and passed on to the caller.
                listdoituong5 = Query<DanhSachDoiTuongBC0303>(sqlSelect, parameters, (System.Data.IDbTransaction)null, true, (System.Int32?)360, (System.Data.CommandType?)CommandType.Text).ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(ex);
                throw;
            }
            return listdoituong5;
        }
    }
}
