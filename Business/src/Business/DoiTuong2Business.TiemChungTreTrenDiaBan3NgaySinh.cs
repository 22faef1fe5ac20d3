/*
 * Builds and runs one Oracle query that finds the subjects with a qualifying dose in a report
 * period and returns their vaccination history as one row per subject, with one date field for
 * each vaccine and dose. The SQL has two halves: a CTE named lstls picks the qualifying
 * subject-dose rows, and an outer query joins back to it to fetch those subjects' doses. Both
 * halves get the same optional filters, added by parallel branches. Each branch in one half must
 * stay in step with its counterpart in the other and with the DynamicParameters entry it needs.
 * The loop at the end groups the one-row-per-dose result by subject and sorts vaccine IDs and dose
 * numbers into fields of SoTiemChungA2BO.
 */
using Business.CommonBusiness;
using Dapper;
using DAL;
using Model.TCMR;
using System.Collections.Generic;
using System.Linq;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Returns one SoTiemChungA2BO per distinct subject key, ordered by birth date newest
        /// first, or an empty list when nothing qualifies. searchBO supplies the period TU_NGAY and
        /// TOI_NGAY, the flags LOAI_NGAY_SINH and LOAI_BAO_CAO, CAP_ID with its area ID, and either
        /// birth-date bounds or YEAR. userInfo is not read here.
        /// </summary>
        public List<SoTiemChungA2BO> LayDanhSachTiemChungTreTrenDiaBan_3_NgaySinh(BaoCaoSearchBO searchBO, UserInfoBO userInfo)
        {
            // The CTE keeps a dose only when the dose and its subject both have IS_ACTIVE 0, share
            // co_so_id, and TRANG_THAI_MUI_TIEM is 2. The dose date, truncated so a time late on
            // the last day still counts, must also fall inside TU_NGAY..TOI_NGAY, bounds included.
            // The qualifying doses are vaccine 6 dose 2, 10 dose 1, 7 doses 1 to 3, and any dose
            // of 5 or 9. The registered TINH, HUYEN and XA are inner joins, so a subject missing
            // one of them drops out. TCDD is 1 only when TIEM_CHUNG_DAY_DU is 1 and its date also
            // lies in the period.
            string sql = $@" with lstls as (
                               SELECT INITCAP(d.HO_TEN) AS HO_TEN,
                                  d.MA_DOI_TUONG,
                                  d.NGAY_SINH,
                                  d.GIOI_TINH,
                                  INITCAP(d.ten_me)           AS HO_TEN_ME,
                                  INITCAP(d.ten_bo)           AS HO_TEN_BO,
                                  INITCAP(d.ten_nguoi_bao_ho) AS HO_TEN_NGUOI_BAO_HO,
                                  d.DIEN_THOAI_ME,
                                  d.DIEN_THOAI_BO,
                                  d.DIEN_THOAI_NGUOI_BAO_HO,
                                  d.NGUOI_CHAM_SOC,
                                  d.DIA_CHI,
                                  t.TENTINH  AS TEN_TINH,
                                  h.TENHUYEN AS TEN_HUYEN,
                                  x.TENXA    AS TEN_XA,
                                  ta.TEN_THON_AP,
                                  d.DIA_CHI_DANG_KY,
                                  t_dk.TENTINH  AS TEN_TINH_DANG_KY,
                                  h2.TENHUYEN AS TEN_HUYEN_DANG_KY,
                                  x2.TENXA    AS TEN_XA_DANG_KY,
                                  ta2.TEN_THON_AP AS TEN_THON_AP_DANG_KY,
                                  dtoc.TEN_DAN_TOC,
                                  (CASE WHEN d.TIEM_CHUNG_DAY_DU = 1 AND d.NGAY_TIEM_CHUNG_DAY_DU IS NOT NULL  AND (TRUNC(d.NGAY_TIEM_CHUNG_DAY_DU) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) then 1 else 0 end)   AS TCDD,
                                  d.DU_MUI_BAI_LIET,
                                  d.SO_MUI_UVSS_ME_TIEM AS SO_MUI_UV_ME_TIEM,
                                  lst.NGAY_TIEM,
                                  lst.VACXIN_ID,
                                  vx.DPT_VGB_HIB,
                                  NVL(ls_dpt.THU_TU_MUI_TIEM, lst.THU_TU_MUI_TIEM) as THU_TU_MUI_TIEM,
                                  lst.VGBSS_24H,
                                  d.IS_ACTIVE as DA_XOA,
                                  NVL(d.NGUNG_THEO_DOI,0) as NGUNG_THEO_DOI,
                                  d.DOI_TUONG_2_ID
                                FROM DOI_TUONG_2 d
                                JOIN LICH_SU_TIEM_2 lst
                                ON d.DOI_TUONG_2_ID = lst.DOI_TUONG_ID
                                JOIN VACXIN_2 vx ON lst.VACXIN_ID = vx.VACXIN_ID
                                LEFT JOIN LICH_SU_DPT_VGB_HIB ls_dpt
                                ON lst.LICH_SU_TIEM_ID = ls_dpt.LICH_SU_TIEM_ID
                                LEFT JOIN TINH t
                                ON d.TINH_ID = t.TINH_ID
                                LEFT JOIN HUYEN h
                                ON d.HUYEN_ID = h.HUYEN_ID
                                LEFT JOIN XA x
                                ON d.XA_ID = x.XA_ID
                                LEFT JOIN THON_AP ta
                                ON d.THON_AP_ID = ta.THON_AP_ID

                                JOIN TINH t_dk
                                ON d.TINH_DANG_KY_ID = t_dk.TINH_ID
                                JOIN HUYEN h2
                                ON d.HUYEN_DANG_KY_ID = h2.HUYEN_ID
                                JOIN XA x2
                                ON d.XA_DANG_KY_ID = x2.XA_ID
                                LEFT JOIN THON_AP ta2
                                ON d.THON_AP_DANG_KY_ID = ta2.THON_AP_ID

                                LEFT JOIN DAN_TOC dtoc
                                ON d.DAN_TOC_ID = dtoc.DAN_TOC_ID

                                WHERE  lst.IS_ACTIVE = 0 and d.IS_ACTIVE = 0     AND d.co_so_id            = lst.co_so_id
                                AND lst.TRANG_THAI_MUI_TIEM = 2  AND lst.NGAY_TIEM IS NOT NULL
                                AND (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY, 'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY, 'DD/MM/YYYY'))
                                AND ((lst.vacxin_id = 6 AND lst.thu_tu_mui_tiem = 2) OR (lst.vacxin_id = 10 AND lst.thu_tu_mui_tiem = 1) OR (lst.vacxin_id = 5) OR (lst.vacxin_id = 7 AND (lst.thu_tu_mui_tiem = 1 OR lst.thu_tu_mui_tiem = 2 OR lst.thu_tu_mui_tiem = 3)) OR (lst.vacxin_id = 9)
                                    )
                    ";
            // With LOAI_NGAY_SINH 1 the subject's birth date must fall in the given bounds.
            // LOAI_BAO_CAO 1 or 2 then picks HINH_THUC_TIEM_CHUNG, and any other value leaves both
            // forms in.
            if (searchBO.LOAI_NGAY_SINH == 1)
            {
                // Like TU_NGAY and TOI_NGAY, the birth-date bounds pass through TO_DATE with the
                // DD/MM/YYYY mask and are inclusive after TRUNC.
                sql += " AND (TRUNC(d.NGAY_SINH) BETWEEN TO_DATE(:NGAYSINH_TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:NGAYSINH_TOI_NGAY,'DD/MM/YYYY') ) ";
                if (searchBO.LOAI_BAO_CAO == 1)
                {
                    sql += " AND lst.HINH_THUC_TIEM_CHUNG  = 1 ";
                }
                else if (searchBO.LOAI_BAO_CAO == 2)
                {
                    sql += " AND lst.HINH_THUC_TIEM_CHUNG  = 2 ";
                }
            }
            else
            {
                // Otherwise the YEAR-based filter applies. LOAI_BAO_CAO 2 selects form 2 with no
                // age limit. A value of 1, or any other value, selects form 1 plus the age window,
                // which is why two branches append identical text.
                if (searchBO.LOAI_BAO_CAO == 1)
                {
                    // Vaccine 6 dose 2, vaccine 10 dose 1 and vaccine 5 qualify only for subjects
                    // born in YEAR minus 2 or later. Vaccine 7 doses 1 to 3 qualify for subjects
                    // born in YEAR minus 5 or later. Vaccine 9 is in neither group, so its doses
                    // cannot qualify in this mode. Example: a subject born three years before YEAR
                    // fails the first group and qualifies only through a vaccine 7 dose.
                    sql += " AND lst.HINH_THUC_TIEM_CHUNG  = 1 and (((extract(YEAR FROM d.ngay_sinh) >= :p_nam - 2) and ((lst.vacxin_id = 6 AND lst.thu_tu_mui_tiem = 2) OR (lst.vacxin_id = 10 AND lst.thu_tu_mui_tiem = 1) OR (lst.vacxin_id = 5))) OR ((extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5) and ((lst.vacxin_id = 7 AND (lst.thu_tu_mui_tiem = 1 OR lst.thu_tu_mui_tiem = 2 OR lst.thu_tu_mui_tiem = 3))) ))";
                }
                else if (searchBO.LOAI_BAO_CAO == 2)
                {
                    sql += " AND lst.HINH_THUC_TIEM_CHUNG  = 2 ";
                }
                else
                {
                    // Same clause as the LOAI_BAO_CAO 1 branch, so any change to one must be
                    // copied to the other.
                    sql += " AND lst.HINH_THUC_TIEM_CHUNG  = 1 and (((extract(YEAR FROM d.ngay_sinh) >= :p_nam - 2) and ((lst.vacxin_id = 6 AND lst.thu_tu_mui_tiem = 2) OR (lst.vacxin_id = 10 AND lst.thu_tu_mui_tiem = 1) OR (lst.vacxin_id = 5))) OR ((extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5) and ((lst.vacxin_id = 7 AND (lst.thu_tu_mui_tiem = 1 OR lst.thu_tu_mui_tiem = 2 OR lst.thu_tu_mui_tiem = 3))) ))";
                }
            }

            // Area filter on the registered location: CAP_ID 4 filters XA_DANG_KY_ID, 3 filters
            // HUYEN_DANG_KY_ID and 2 filters TINH_DANG_KY_ID. Any other value adds no area limit.
            if (searchBO.CAP_ID == 4)
            {
                sql += " AND d.XA_DANG_KY_ID = :P_XA_ID ";
            }
            else if (searchBO.CAP_ID == 3)
            {
                sql += " AND d.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";
            }
            else if (searchBO.CAP_ID == 2)
            {
                sql += " AND d.TINH_DANG_KY_ID = :P_TINH_ID ";
            }

            // Closes the CTE's opening parenthesis, so every CTE filter has to be appended before
            // this point.
            sql += " ) ";
            // The outer query repeats the CTE's columns and joins, without DOI_TUONG_2_ID, and
            // joins lstls so only subjects with a qualifying dose appear. It has no NGAY_TIEM
            // range and no vaccine list, so those subjects' other doses of any vaccine and date
            // come back as well. A subject with several qualifying doses matches several lstls
            // rows, so each of its doses repeats. The grouping below simply writes the same dates
            // again.
            sql += $@"
                               SELECT INITCAP(d.HO_TEN) AS HO_TEN,
                                  d.MA_DOI_TUONG,
                                  d.NGAY_SINH,
                                  d.GIOI_TINH,
                                  INITCAP(d.ten_me)           AS HO_TEN_ME,
                                  INITCAP(d.ten_bo)           AS HO_TEN_BO,
                                  INITCAP(d.ten_nguoi_bao_ho) AS HO_TEN_NGUOI_BAO_HO,
                                  d.DIEN_THOAI_ME,
                                  d.DIEN_THOAI_BO,
                                  d.DIEN_THOAI_NGUOI_BAO_HO,
                                  d.NGUOI_CHAM_SOC,
                                  d.DIA_CHI,
                                  t.TENTINH  AS TEN_TINH,
                                  h.TENHUYEN AS TEN_HUYEN,
                                  x.TENXA    AS TEN_XA,
                                  ta.TEN_THON_AP,
                                  d.DIA_CHI_DANG_KY,
                                  t_dk.TENTINH  AS TEN_TINH_DANG_KY,
                                  h2.TENHUYEN AS TEN_HUYEN_DANG_KY,
                                  x2.TENXA    AS TEN_XA_DANG_KY,
                                  ta2.TEN_THON_AP AS TEN_THON_AP_DANG_KY,
                                  dtoc.TEN_DAN_TOC,
                                  (CASE WHEN d.TIEM_CHUNG_DAY_DU = 1 AND d.NGAY_TIEM_CHUNG_DAY_DU IS NOT NULL  AND (TRUNC(d.NGAY_TIEM_CHUNG_DAY_DU) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) then 1 else 0 end)   AS TCDD,
                                  d.DU_MUI_BAI_LIET,
                                  d.SO_MUI_UVSS_ME_TIEM AS SO_MUI_UV_ME_TIEM,
                                  lst.NGAY_TIEM,
                                  lst.VACXIN_ID,
                                  vx.DPT_VGB_HIB,
                                  NVL(ls_dpt.THU_TU_MUI_TIEM, lst.THU_TU_MUI_TIEM) as THU_TU_MUI_TIEM,
                                  lst.VGBSS_24H,
                                  d.IS_ACTIVE as DA_XOA,
                                  NVL(d.NGUNG_THEO_DOI,0) as NGUNG_THEO_DOI
                                  
                                FROM DOI_TUONG_2 d
                                JOIN LICH_SU_TIEM_2 lst
                                ON d.DOI_TUONG_2_ID = lst.DOI_TUONG_ID
                                JOIN VACXIN_2 vx ON lst.VACXIN_ID = vx.VACXIN_ID
                                LEFT JOIN LICH_SU_DPT_VGB_HIB ls_dpt
                                ON lst.LICH_SU_TIEM_ID = ls_dpt.LICH_SU_TIEM_ID
                                LEFT JOIN TINH t
                                ON d.TINH_ID = t.TINH_ID
                                LEFT JOIN HUYEN h
                                ON d.HUYEN_ID = h.HUYEN_ID
                                LEFT JOIN XA x
                                ON d.XA_ID = x.XA_ID
                                LEFT JOIN THON_AP ta
                                ON d.THON_AP_ID = ta.THON_AP_ID

                                JOIN TINH t_dk
                                ON d.TINH_DANG_KY_ID = t_dk.TINH_ID
                                JOIN HUYEN h2
                                ON d.HUYEN_DANG_KY_ID = h2.HUYEN_ID
                                JOIN XA x2
                                ON d.XA_DANG_KY_ID = x2.XA_ID
                                LEFT JOIN THON_AP ta2
                                ON d.THON_AP_DANG_KY_ID = ta2.THON_AP_ID

                                LEFT JOIN DAN_TOC dtoc
                                ON d.DAN_TOC_ID = dtoc.DAN_TOC_ID
                                JOIN lstls lstl ON lstl.DOI_TUONG_2_ID = d.DOI_TUONG_2_ID
                                WHERE  lst.IS_ACTIVE = 0 and d.IS_ACTIVE = 0 
                                AND lst.TRANG_THAI_MUI_TIEM = 2  AND lst.NGAY_TIEM IS NOT NULL
                                AND d.co_so_id            = lst.co_so_id
                    ";

            // Placeholders are bound by name, so every :NAME used in either half needs an entry
            // here.
            DynamicParameters parameter = new DynamicParameters();
            // TU_NGAY and TOI_NGAY serve the CTE's period filter and the TCDD expression in both
            // halves.
            parameter.Add("TU_NGAY", searchBO.TU_NGAY);
            parameter.Add("TOI_NGAY", searchBO.TOI_NGAY);
            // In birth-year mode the outer query repeats the CTE's HINH_THUC_TIEM_CHUNG filter but
            // adds no age filter, so a qualifying child's doses of every vaccine in that form are
            // listed. P_NAM is bound for the CTE.
            if (searchBO.LOAI_NGAY_SINH == 1)
            {
                // Mirrors the CTE's birth-date branch, so the outer rows use the same form as the
                // rows that qualified.
                if (searchBO.LOAI_BAO_CAO == 1)
                {
                    sql += " AND lst.HINH_THUC_TIEM_CHUNG  = 1 ";
                }
                else if (searchBO.LOAI_BAO_CAO == 2)
                {
                    sql += " AND lst.HINH_THUC_TIEM_CHUNG  = 2 ";
                }
                // The same birth window as the CTE. Without it, the join to lstls would still
                // limit subjects, but the outer rows would not be checked against it.
                sql += " AND (TRUNC(d.NGAY_SINH) BETWEEN TO_DATE(:NGAYSINH_TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:NGAYSINH_TOI_NGAY,'DD/MM/YYYY') ) ";
                // Bound only in this mode, because only this mode puts the birth-date placeholders
                // into either half.
                parameter.Add("NGAYSINH_TU_NGAY", searchBO.NGAYSINH_TU_NGAY);
                parameter.Add("NGAYSINH_TOI_NGAY", searchBO.NGAYSINH_TOI_NGAY);
            }
            else
            {
                // Matches the CTE's form choice in this mode: form 2 only for LOAI_BAO_CAO 2,
                // otherwise form 1.
                sql += searchBO.LOAI_BAO_CAO == 2 ? " AND lst.HINH_THUC_TIEM_CHUNG  = 2 " : " AND lst.HINH_THUC_TIEM_CHUNG  = 1 ";
                parameter.Add("P_NAM", searchBO.YEAR);
            }
            // Must mirror the CTE's CAP_ID branch. Each branch binds only the single area ID that
            // its placeholder uses, and both halves share it.
            if (searchBO.CAP_ID == 4)
            {
                sql += " AND d.XA_DANG_KY_ID = :P_XA_ID ";
                parameter.Add("P_XA_ID", searchBO.XA_ID);
            }
            else if (searchBO.CAP_ID == 3)
            {
                sql += " AND d.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";
                parameter.Add("P_HUYEN_ID", searchBO.HUYEN_ID);
            }
            else if (searchBO.CAP_ID == 2)
            {
                sql += " AND d.TINH_DANG_KY_ID = :P_TINH_ID ";
                parameter.Add("P_TINH_ID", searchBO.TINH_ID);
            }
            // Only birth date is sorted, so a subject's doses arrive in no fixed order among
            // themselves.
            sql += " order by d.NGAY_SINH DESC";

            // Filled with one item per group in the loop below.
            var data = new List<SoTiemChungA2BO>();
            // Groups dose rows by every subject-level column, TCDD and the location names
            // included. LINQ GroupBy yields groups in the order of each key's first row, which
            // keeps the newest-birth-date-first order from the SQL.
            var ls = Query<SoTiemChungA2BO>(sql, parameter).ToList().GroupBy(z => new { z.HO_TEN, z.MA_DOI_TUONG, z.NGAY_SINH, z.GIOI_TINH, z.HO_TEN_ME, z.HO_TEN_BO, z.HO_TEN_NGUOI_BAO_HO, z.DIEN_THOAI_ME, z.DIEN_THOAI_BO, z.DIEN_THOAI_NGUOI_BAO_HO, z.NGUOI_CHAM_SOC, z.DIA_CHI, z.TEN_TINH, z.TEN_HUYEN, z.TEN_XA, z.TEN_THON_AP, z.TEN_DAN_TOC, z.DIA_CHI_DANG_KY, z.TEN_TINH_DANG_KY, z.TEN_HUYEN_DANG_KY, z.TEN_XA_DANG_KY, z.TEN_THON_AP_DANG_KY, z.TCDD, z.SO_MUI_UV_ME_TIEM, z.DA_XOA, z.NGUNG_THEO_DOI });
            foreach (var it in ls)
            {
                // Copies the key fields. Every vaccine date field stays null unless a row below
                // sets it.
                var item = new SoTiemChungA2BO()
                {
                    HO_TEN = it.Key.HO_TEN,
                    MA_DOI_TUONG = it.Key.MA_DOI_TUONG,
                    NGAY_SINH = it.Key.NGAY_SINH,
                    GIOI_TINH = it.Key.GIOI_TINH,
                    HO_TEN_ME = it.Key.HO_TEN_ME,
                    HO_TEN_BO = it.Key.HO_TEN_BO,
                    HO_TEN_NGUOI_BAO_HO = it.Key.HO_TEN_NGUOI_BAO_HO,
                    DIEN_THOAI_NGUOI_BAO_HO = it.Key.DIEN_THOAI_NGUOI_BAO_HO,
                    DIEN_THOAI_ME = it.Key.DIEN_THOAI_ME,
                    DIEN_THOAI_BO = it.Key.DIEN_THOAI_BO,
                    NGUOI_CHAM_SOC = it.Key.NGUOI_CHAM_SOC,
                    DIA_CHI = it.Key.DIA_CHI,
                    TEN_TINH = it.Key.TEN_TINH,
                    TEN_HUYEN = it.Key.TEN_HUYEN,
                    TEN_XA = it.Key.TEN_XA,
                    TEN_THON_AP = it.Key.TEN_THON_AP,
                    TEN_DAN_TOC = it.Key.TEN_DAN_TOC,
                    DIA_CHI_DANG_KY = it.Key.DIA_CHI_DANG_KY,
                    TEN_TINH_DANG_KY = it.Key.TEN_TINH_DANG_KY,
                    TEN_HUYEN_DANG_KY = it.Key.TEN_HUYEN_DANG_KY,
                    TEN_XA_DANG_KY = it.Key.TEN_XA_DANG_KY,
                    TEN_THON_AP_DANG_KY = it.Key.TEN_THON_AP_DANG_KY,
                    TCDD = it.Key.TCDD,
                    SO_MUI_UV_ME_TIEM = it.Key.SO_MUI_UV_ME_TIEM,
                    DA_XOA = it.Key.DA_XOA,
                    NGUNG_THEO_DOI = it.Key.NGUNG_THEO_DOI
                };
                // When two rows map to the same field, the row processed later overwrites the
                // earlier one. With no SQL ordering by dose, which row that is can vary.
                foreach (var z in it)
                {
                    // Rows with no vaccine ID contribute nothing.
                    if (z.VACXIN_ID.HasValue)
                    {
                        // Rows whose vaccine has DPT_VGB_HIB 1 fill DPT_VGB_HIB_1 to _3 by dose
                        // number, which comes from LICH_SU_DPT_VGB_HIB when that table has a row.
                        // Dose numbers outside 1 to 3 are dropped. The switch still runs
                        // afterwards for the same row.
                        if (z.DPT_VGB_HIB == 1)
                        {
                            if (z.THU_TU_MUI_TIEM == 1)
                            {
                                item.DPT_VGB_HIB_1 = z.NGAY_TIEM;
                            }
                            else if (z.THU_TU_MUI_TIEM == 2)
                            {
                                item.DPT_VGB_HIB_2 = z.NGAY_TIEM;
                            }
                            else if (z.THU_TU_MUI_TIEM == 3)
                            {
                                item.DPT_VGB_HIB_3 = z.NGAY_TIEM;
                            }
                        }
                        // A vaccine ID with no case here sets nothing beyond what the flag check
                        // above set.
                        switch (z.VACXIN_ID.Value)
                        {
                            //DPT-VGB+Hib 
                            case 3:
                            // IDs 3, 8 and 9 have no field of their own. If flagged, the check
                            // above has already recorded them.
                            case 8:
                            case 9:
                                break;
                            //BCG
                            case 2:
                                // Only dose 1 of ID 2 is kept; later doses are ignored.
                                if (z.THU_TU_MUI_TIEM == 1)
                                {
                                    item.BCG_NGAY_TIEM = z.NGAY_TIEM;
                                }
                                break;
                            //Vi-rus gan B
                            case 1:
                                // VGBSS_24H 0 and 1 go to separate fields. Any other value, null
                                // included, records nothing.
                                if (z.VGBSS_24H == 0)
                                {
                                    item.NGAY_VGBSS_TRUOC_24H = z.NGAY_TIEM;
                                }
                                if (z.VGBSS_24H == 1)
                                {
                                    item.NGAY_VGBSS_SAU_24H = z.NGAY_TIEM;
                                }
                                break;
                            //OPV
                            case 4:
                                // Doses 1 to 3 of ID 4 each get their own field; higher dose
                                // numbers are ignored.
                                if (z.THU_TU_MUI_TIEM == 1)
                                {
                                    item.OPV_1 = z.NGAY_TIEM;
                                }
                                else if (z.THU_TU_MUI_TIEM == 2)
                                {
                                    item.OPV_2 = z.NGAY_TIEM;
                                }
                                else if (z.THU_TU_MUI_TIEM == 3)
                                {
                                    item.OPV_3 = z.NGAY_TIEM;
                                }
                                break;
                            //IPV
                            case 52:
                                // ID 52 ignores dose number, so any dose of it writes IPV.
                                item.IPV = z.NGAY_TIEM;
                                break;
                            //Soi
                            case 6:
                                // ID 6 ignores dose number. The CTE lets only dose 2 qualify, but
                                // the outer query returns every dose of it, and any of them can
                                // land in SOI_1.
                                item.SOI_1 = z.NGAY_TIEM;
                                break;
                            //MR(Soi-ru)
                            case 10:
                                // ID 10 also ignores dose number, even though only dose 1
                                // qualifies in the CTE.
                                item.MR = z.NGAY_TIEM;
                                break;
                            //DPT-4
                            case 5:
                                // Every dose of ID 5 goes to DPT_4 regardless of its number.
                                item.DPT_4 = z.NGAY_TIEM;
                                break;
                            //VNNB
                            case 7:
                                // Only doses 1 to 3 of ID 7 are recorded, matching the doses the
                                // CTE lets qualify.
                                if (z.THU_TU_MUI_TIEM == 1)
                                {
                                    item.VNNB_1 = z.NGAY_TIEM;
                                }
                                if (z.THU_TU_MUI_TIEM == 2)
                                {
                                    item.VNNB_2 = z.NGAY_TIEM;
                                }
                                if (z.THU_TU_MUI_TIEM == 3)
                                {
                                    item.VNNB_3 = z.NGAY_TIEM;
                                }
                                break;
                        }
                    }
                }
                // Added once per group, so the list length equals the number of distinct subject
                // keys.
                data.Add(item);
            }
            // Empty when the query returns no rows.
            return data;
        }
    }
}
