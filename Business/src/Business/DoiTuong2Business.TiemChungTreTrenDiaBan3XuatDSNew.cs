/*
 * Builds one Oracle query that lists vaccinated children for a report export, runs it, and returns
 * the rows. First a facility-id subquery is picked from the report level and facility type. That
 * same text is pasted into two branches: dose rows found through the child's managing facility,
 * and completion rows for children who finished polio or the full course in the range. UNION ALL
 * joins the two branches, and an outer select turns the stored dose and reaction ids into dates.
 * Fields of BaoCaoSearchBO decide which SQL fragments are added, while area ids and the date range
 * are bound as named parameters.
 */
using AutoMapper;
using Business.CommonBusiness;
using Dapper;
using DAL;
using DAL.Mongo;
using Model;
using Model.TCMR;
using Nest;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        
        /// <summary>
        /// Returns the export rows for children vaccinated in the chosen area and date range. These
        /// are dose rows plus children who completed their polio or full course in the range. A
        /// query failure is passed on to the caller.
        /// </summary>
        public List<DanhSachDoiTuongBC0203> LayDanhSachTiemChungTreTrenDiaBan_3_XuatDS_new(BaoCaoSearchBO searchBO, UserInfoBO userInfo)
        {
            // Each level branch below replaces this with a query that returns COSO_ID values. The
            // text is later pasted twice, into the EXISTS of the dose branch and into the IN list
            // of the completion branch, so a change here alters both branches at once. When CAP_ID
            // matches none of the five levels, it stays as the empty string set here.
            string sql_coso = "";
            // Which facilities count depends on the report level, and each level uses different
            // hinhthuc values for the same PHANLOAI. The commune level always takes only PHANLOAI
            // 0 / hinhthuc 4 facilities and ignores LOAI_CO_SO.
            if (searchBO.CAP_ID == (int)EUserSurveyReportLevel.XA)
            {
                // Only P_XA_ID is read at this level. The other area parameters are still bound
                // below but this text never refers to them. The facility's own XA_ID is compared,
                // with no join to any area table.
                sql_coso = @"SELECT COSO_ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              and phanloai = 0 and hinhthuc = 4
                              AND COSOTIEMCHUNG.XA_ID = :P_XA_ID ";
            }
            else if (searchBO.CAP_ID == (int)EUserSurveyReportLevel.HUYEN)
            {
                // The inner join to XA keeps only facilities whose XA_ID has a row in XA. HUYEN_ID
                // and TINH_ID must both match, so a district id paired with a different province
                // id finds no facility. The text ends with a space so that the type condition from
                // the switch can be appended directly.
                sql_coso = @"SELECT cs.COSO_ID
                              FROM COSOTIEMCHUNG cs, XA x
                              WHERE 
                              cs.IS_ACTIVE =0
                              AND cs.XA_ID = x.XA_ID
                              AND cs.HUYEN_ID  = :P_HUYEN_ID
                              AND cs.TINH_ID = :P_TINH_ID ";
                // LOAI_CO_SO 0 takes all three facility kinds, and 1 to 3 take one kind each. Any
                // other value adds no type condition, so every active facility in the district is
                // used.
                switch (searchBO.LOAI_CO_SO)
                {
                    // Worked example at district level with LOAI_CO_SO 0: the bracketed OR admits
                    // a facility with PHANLOAI 1 and hinhthuc 3, but rejects one with PHANLOAI 1
                    // and hinhthuc 4, because each PHANLOAI is paired with exactly one hinhthuc.
                    case 0:
                        sql_coso += "AND ( (cs.PHANLOAI=0 AND cs.hinhthuc=4 ) OR (cs.PHANLOAI=1 AND cs.hinhthuc=3 ) OR (cs.PHANLOAI=2 AND cs.hinhthuc=3 ) ) ";
                        break;
                    case 1:
                        // At district level PHANLOAI 0 pairs with hinhthuc 4, one higher than the
                        // hinhthuc 3 used here for PHANLOAI 1 and 2.
                        sql_coso += "AND cs.PHANLOAI=0 AND cs.hinhthuc=4 ";
                        break;
                    case 2:
                        sql_coso += "AND cs.PHANLOAI=1 AND cs.hinhthuc=3 ";
                        break;
                    case 3:
                        sql_coso += "AND cs.PHANLOAI=2 AND cs.hinhthuc=3 ";
                        break;
                    default: break;
                }
               
            }
            else if (searchBO.CAP_ID == (int)EUserSurveyReportLevel.TINH)
            {
                // The inner join to HUYEN drops any facility whose HUYEN_ID has no row in HUYEN.
                // P_TINH_ID is the only area parameter this text reads.
                sql_coso = @"SELECT COSOTIEMCHUNG.COSO_ID
                              FROM COSOTIEMCHUNG, HUYEN
                              WHERE  COSOTIEMCHUNG.IS_ACTIVE =0
                              AND COSOTIEMCHUNG.HUYEN_ID = HUYEN.HUYEN_ID
                              AND HUYEN.TINH_ID    = :P_TINH_ID ";
                // The province level matches through HUYEN.TINH_ID rather than the facility's own
                // TINH_ID, so a facility is found by the province of its district.
                switch (searchBO.LOAI_CO_SO)
                {
                    // Each province-level pair is one lower than its district-level pair: PHANLOAI
                    // 0 goes with hinhthuc 3, and PHANLOAI 1 and 2 go with hinhthuc 2. Example:
                    // LOAI_CO_SO 2 here appends PHANLOAI=1 AND hinhthuc=2.
                    case 0:
                        sql_coso += "AND ( (COSOTIEMCHUNG.PHANLOAI=0 AND COSOTIEMCHUNG.hinhthuc=3 ) OR (COSOTIEMCHUNG.PHANLOAI=1 AND COSOTIEMCHUNG.hinhthuc=2 ) OR (COSOTIEMCHUNG.PHANLOAI=2 AND COSOTIEMCHUNG.hinhthuc=2 ) ) ";
                        break;
                    case 1:
                        sql_coso += "AND COSOTIEMCHUNG.PHANLOAI=0 AND COSOTIEMCHUNG.hinhthuc=3 ";
                        break;
                    case 2:
                        sql_coso += "AND COSOTIEMCHUNG.PHANLOAI=1 AND COSOTIEMCHUNG.hinhthuc=2 ";
                        break;
                    case 3:
                        sql_coso += "AND COSOTIEMCHUNG.PHANLOAI=2 AND COSOTIEMCHUNG.hinhthuc=2 ";
                        break;
                    default: break;
                }
            }
            else if (searchBO.CAP_ID == (int)EUserSurveyReportLevel.VUNG)
            {
                // The region level uses only active provinces in the chosen VUNG_MIEN.
                sql_coso = @"SELECT COSOTIEMCHUNG.COSO_ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                            AND COSOTIEMCHUNG.TINH_ID = TINH.TINH_ID
                            AND TINH.IS_ACTIVE = 0
                            AND TINH.VUNG_MIEN = :P_VUNG_MIEN_ID ";
                // Region-level pairs are PHANLOAI 0 with hinhthuc 2, and PHANLOAI 1 and 2 with
                // hinhthuc 1. P_VUNG_MIEN_ID is the only area parameter read. Cases 2 and 3 add no
                // trailing space. Their text still works because, in both places where sql_coso is
                // pasted, a closing parenthesis or a line break follows it.
                switch (searchBO.LOAI_CO_SO)
                {
                    case 0:
                        // Same three-pair OR as the other levels, with this level's hinhthuc
                        // values, so LOAI_CO_SO 0 returns the union of what cases 1, 2 and 3
                        // return on their own.
                        sql_coso += "AND ( (COSOTIEMCHUNG.PHANLOAI=0 AND COSOTIEMCHUNG.hinhthuc=2 ) OR (COSOTIEMCHUNG.PHANLOAI=1 AND COSOTIEMCHUNG.hinhthuc=1) OR (COSOTIEMCHUNG.PHANLOAI=2 AND COSOTIEMCHUNG.hinhthuc=1) ) ";
                        break;
                    case 1:
                        sql_coso += "AND COSOTIEMCHUNG.PHANLOAI=0 AND COSOTIEMCHUNG.hinhthuc=2 ";
                        break;
                    case 2:
                        sql_coso += "AND COSOTIEMCHUNG.PHANLOAI=1 AND COSOTIEMCHUNG.hinhthuc=1";
                        break;
                    case 3:
                        sql_coso += "AND COSOTIEMCHUNG.PHANLOAI=2 AND COSOTIEMCHUNG.hinhthuc=1";
                        break;
                    default: break;
                }
            }
            else if (searchBO.CAP_ID == (int)EUserSurveyReportLevel.QUOC_GIA)
            {
                // The national level applies no area parameter. The join to TINH only keeps
                // facilities that have a matching province row.
                sql_coso = @"SELECT COSOTIEMCHUNG.COSO_ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                            AND COSOTIEMCHUNG.TINH_ID = TINH.TINH_ID ";
                // National pairs keep hinhthuc 2 for PHANLOAI 0, as at region level, but use
                // hinhthuc 0 for PHANLOAI 1 and 2. This text has no bind parameter, so at this
                // level the query reads only the date parameters.
                switch (searchBO.LOAI_CO_SO)
                {
                    case 0:
                        // Any value of LOAI_CO_SO outside 0 to 3 skips this switch, and every
                        // active facility with a matching TINH row is counted nationwide.
                        sql_coso += "AND ( (COSOTIEMCHUNG.PHANLOAI=0 AND COSOTIEMCHUNG.hinhthuc=2 ) OR (COSOTIEMCHUNG.PHANLOAI=1 AND COSOTIEMCHUNG.hinhthuc=0) OR (COSOTIEMCHUNG.PHANLOAI=2 AND COSOTIEMCHUNG.hinhthuc=0) ) ";
                        break;
                    case 1:
                        sql_coso += "AND COSOTIEMCHUNG.PHANLOAI=0 AND COSOTIEMCHUNG.hinhthuc=2  ";
                        break;
                    case 2:
                        sql_coso += "AND COSOTIEMCHUNG.PHANLOAI=1 AND COSOTIEMCHUNG.hinhthuc=0";
                        break;
                    case 3:
                        sql_coso += "AND COSOTIEMCHUNG.PHANLOAI=2 AND COSOTIEMCHUNG.hinhthuc=0";
                        break;
                    default: break;
                }
            }

            // This first branch gives one row per counted dose. The vaccine columns hold the
            // dose's lich_su_tiem_id rather than its date, and the outer query turns that id into
            // ngay_tiem. A child with several doses in range therefore shows up on several rows,
            // each with one vaccine column filled.
            string comma_sql_empty_data = @"  SELECT DISTINCT
                                         d.doi_tuong_2_id   AS doi_tuong_id,
                                         initcap(d.ho_ten) AS ho_ten,
                                         d.ma_doi_tuong,
                                         d.ngay_sinh,
                                         d.gioi_tinh,
                                         initcap(d.ten_me) AS ho_ten_me,
                                         initcap(d.ten_bo) AS ho_ten_bo,
                                         initcap(d.ten_nguoi_bao_ho) AS ho_ten_nguoi_bao_ho,
                                         d.dien_thoai_me,
                                         d.dien_thoai_bo,
                                         d.dien_thoai_nguoi_bao_ho,
                                         d.nguoi_cham_soc,
                                         d.dia_chi_dang_ky,
                                         t_dk.tentinh       AS ten_tinh_dang_ky,
                                         h2.tenhuyen        AS ten_huyen_dang_ky,
                                         x2.tenxa           AS ten_xa_dang_ky,
                                         ta2.ten_thon_ap    AS ten_thon_ap_dang_ky,
                                         dtoc.ten_dan_toc,
                                         case when lst.co_so_id=d.co_so_id then 1 else 0 end quanly_vanglai,
                                         CASE
                                             WHEN lst.vacxin_id = 2 
                                                 THEN lst.lich_su_tiem_id
                                             ELSE NULL
                                         END bcg,
                                         CASE
                                             WHEN lst.vacxin_id = 1 
                                                  AND lst.vgbss_24h = 0 THEN lst.lich_su_tiem_id
                                             ELSE NULL
                                         END vgb24h,
                                         CASE
                                             WHEN lst.vacxin_id = 1 
                                                  AND lst.vgbss_24h = 1 THEN lst.lich_su_tiem_id
                                             ELSE NULL
                                         END vgbs24h,
                                         CASE
                                             WHEN vx.dpt_vgb_hib = 1 
                                                  AND ls_dpt.thu_tu_mui_tiem = 1 THEN lst.lich_su_tiem_id
                                             ELSE NULL
                                         END dpt1,
                                         CASE
                                             WHEN vx.dpt_vgb_hib = 1 
                                                  AND ls_dpt.thu_tu_mui_tiem = 2 THEN lst.lich_su_tiem_id
                                             ELSE NULL
                                         END dpt2,
                                         CASE
                                             WHEN vx.dpt_vgb_hib = 1 
                                                  AND ls_dpt.thu_tu_mui_tiem = 3 THEN lst.lich_su_tiem_id
                                             ELSE NULL
                                         END dpt3,
                                         CASE
                                             WHEN lst.vacxin_id = 4 
                                                  AND lst.thu_tu_mui_tiem = 1 THEN lst.lich_su_tiem_id
                                             ELSE NULL
                                         END bl1,
                                         CASE
                                             WHEN lst.vacxin_id = 4 
                                                  AND lst.thu_tu_mui_tiem = 2 THEN lst.lich_su_tiem_id
                                             ELSE NULL
                                         END bl2,
                                         CASE
                                             WHEN lst.vacxin_id = 4 
                                                  AND lst.thu_tu_mui_tiem = 3 THEN lst.lich_su_tiem_id
                                             ELSE NULL
                                         END bl3,
                                         CASE
                                             WHEN vx.ipv = 1 
                                                   THEN lst.lich_su_tiem_id
                                             ELSE NULL
                                         END ipv,
                                         null du_mui_bai_liet,
                                         CASE
                                             WHEN lskh.khang_nguyen_id = 8 
                                                  AND lskh.stt = 1 THEN lst.lich_su_tiem_id
                                             ELSE NULL
                                         END soi,
                                         null tiem_chung_day_du,
                                         CASE WHEN phan_ung_cha_id = 2 AND ( lst.vacxin_id = 2
                                                    OR ( lst.vacxin_id = 1
                                                         AND lst.vgbss_24h = 0 )
                                                    OR ( lst.vacxin_id = 1
                                                         AND lst.vgbss_24h = 1 )
                                                    OR ( vx.dpt_vgb_hib = 1
                                                         AND ls_dpt.thu_tu_mui_tiem = 1 )
                                                    OR ( vx.dpt_vgb_hib = 1
                                                         AND ls_dpt.thu_tu_mui_tiem = 2 )
                                                    OR ( vx.dpt_vgb_hib = 1
                                                         AND ls_dpt.thu_tu_mui_tiem = 3 )
                                                    OR ( lst.vacxin_id = 4
                                                         AND lst.thu_tu_mui_tiem = 1 )
                                                    OR ( lst.vacxin_id = 4
                                                         AND lst.thu_tu_mui_tiem = 2 )
                                                    OR ( lst.vacxin_id = 4
                                                         AND lst.thu_tu_mui_tiem = 3 )
                                                    OR vx.ipv = 1
                                                    OR ( lskh.khang_nguyen_id = 8
                                                         AND lskh.stt = 1 ) ) 
                                         THEN lsst.lich_su_phan_ung_sau_tiem_id ELSE NULL  END pu_nhe,
                                         CASE WHEN phan_ung_cha_id = 3 AND ( lst.vacxin_id = 2
                                                        OR ( lst.vacxin_id = 1
                                                             AND lst.vgbss_24h = 0 )
                                                        OR ( lst.vacxin_id = 1
                                                             AND lst.vgbss_24h = 1 )
                                                        OR ( vx.dpt_vgb_hib = 1
                                                             AND ls_dpt.thu_tu_mui_tiem = 1 )
                                                        OR ( vx.dpt_vgb_hib = 1
                                                             AND ls_dpt.thu_tu_mui_tiem = 2 )
                                                        OR ( vx.dpt_vgb_hib = 1
                                                             AND ls_dpt.thu_tu_mui_tiem = 3 )
                                                        OR ( lst.vacxin_id = 4
                                                             AND lst.thu_tu_mui_tiem = 1 )
                                                        OR ( lst.vacxin_id = 4
                                                             AND lst.thu_tu_mui_tiem = 2 )
                                                        OR ( lst.vacxin_id = 4
                                                             AND lst.thu_tu_mui_tiem = 3 )
                                                        OR vx.ipv = 1
                                                        OR ( lskh.khang_nguyen_id = 8
                                                             AND lskh.stt = 1 ) ) 
                                         THEN lsst.lich_su_phan_ung_sau_tiem_id  ELSE NULL END pu_nang,
                                         d.ngung_theo_doi
                                     FROM
                                         doi_tuong_2 d
                                         JOIN lich_su_tiem_2 lst ON d.doi_tuong_2_id = lst.doi_tuong_id
                                          AND EXISTS  ( SELECT 1 FROM ("+ sql_coso + ") cs_temp WHERE d.co_so_id = cs_temp.coso_id ";
            // This condition sits inside the EXISTS on the managing facility. Case 1 keeps doses
            // given at the child's own facility (resident), and case 2 keeps doses given elsewhere
            // (visiting). The default case accepts both, so it places no limit on where the dose
            // was given.
            switch (searchBO.LOAI_TY_LE)
            {
                // Example: a child managed by facility 10 has doses at facilities 10 and 12. Only
                // the facility-10 dose is kept here, and quanly_vanglai is 1 on its row.
                case 1:
                    comma_sql_empty_data += " and d.co_so_id = lst.CO_SO_ID ";
                    break;
                // In the same example, only the facility-12 dose is kept, and its quanly_vanglai
                // is 0.
                case 2: comma_sql_empty_data += " and d.co_so_id != lst.CO_SO_ID ";
                    break;
                default:
                    // Under SQL null logic, a dose whose CO_SO_ID is NULL makes both comparisons
                    // unknown. Such a dose is therefore dropped by every case, this one included.
                    comma_sql_empty_data += " and ( (d.co_so_id = lst.CO_SO_ID) OR ( d.co_so_id != lst.CO_SO_ID)) ";
                    break;
            }
            // Only active doses with status 2 and a non-null date count, on active vaccines with
            // tcmr = 1 and active children. trunc drops the time of day, so both ends of the range
            // are inclusive whole days. Example: a dose at 17:30 on the TOI_NGAY day is still
            // counted.
            comma_sql_empty_data += "   )\r\n                                         JOIN vacxin_2 vx ON lst.vacxin_id = vx.vacxin_id\r\n                                         LEFT JOIN tinh t_dk ON d.tinh_dang_ky_id = t_dk.tinh_id\r\n                                         LEFT JOIN huyen h2 ON d.huyen_dang_ky_id = h2.huyen_id\r\n                                         LEFT JOIN xa x2 ON d.xa_dang_ky_id = x2.xa_id\r\n                                         LEFT JOIN thon_ap ta2 ON d.thon_ap_dang_ky_id = ta2.thon_ap_id\r\n                                         LEFT JOIN dan_toc dtoc ON d.dan_toc_id = dtoc.dan_toc_id\r\n                                         LEFT JOIN lich_su_dpt_vgb_hib ls_dpt ON lst.lich_su_tiem_id = ls_dpt.lich_su_tiem_id\r\n                                         LEFT JOIN lich_su_tiem_khang_nguyen lskh ON lskh.lich_su_tiem_id = lst.lich_su_tiem_id\r\n                                         LEFT JOIN theo_doi_sau_tiem st ON lst.theo_doi_sau_tiem_id = st.theo_doi_sau_tiem_id\r\n                                               AND 0 = st.is_active\r\n                                        LEFT JOIN lich_su_phan_ung_sau_tiem lsst ON st.theo_doi_sau_tiem_id = lsst.theo_doi_sau_tiem_id\r\n                                                         AND 0 = lsst.is_active\r\n                                        LEFT JOIN phan_ung_sau_tiem pu ON lsst.phan_ung_id = pu.phan_ung_sau_tiem_id\r\n                                               AND 0 = pu.is_active\r\n                                     WHERE\r\n                                         lst.is_active = 0\r\n                                         AND lst.trang_thai_mui_tiem = 2\r\n                                         AND lst.ngay_tiem IS NOT NULL\r\n                                         AND ( trunc(lst.ngay_tiem) BETWEEN TO_DATE(:tu_ngay,'DD/MM/YYYY') AND TO_DATE(:toi_ngay,'DD/MM/YYYY') )\r\n                                         AND vx.tcmr = 1\r\n                                         AND vx.is_active=0 \r\n                                         AND d.is_active = 0  ";
            // LOAI_BAO_CAO 1 keeps only HINH_THUC_TIEM_CHUNG 1 doses for children aged 36 months
            // or less at TOI_NGAY. Value 2 keeps only HINH_THUC_TIEM_CHUNG 2 doses with no age
            // limit. Any other value keeps both, each under its own rule.
            if (searchBO.LOAI_BAO_CAO == 1)
            {
                // months_between counts from the birth date to the end of the range, not to the
                // dose date. A child who is 36.5 months old at TOI_NGAY is left out, even for a
                // dose given when younger.
                comma_sql_empty_data += " AND lst.HINH_THUC_TIEM_CHUNG  = 1   AND months_between(TO_DATE(:TOI_NGAY,'DD/MM/RRRR'),d.ngay_sinh) <= 36  ";
            }
            else if (searchBO.LOAI_BAO_CAO == 2)
            {
                // This removes the age check from the dose branch only. The completion branch
                // further down still requires 36 months or less at TOI_NGAY before it fills
                // du_mui_bai_liet or tiem_chung_day_du.
                comma_sql_empty_data += @" AND lst.HINH_THUC_TIEM_CHUNG  = 2 ";
            }
            else
            {
                // Example: a child who is 40 months old at TOI_NGAY keeps a HINH_THUC_TIEM_CHUNG 2
                // dose but loses a HINH_THUC_TIEM_CHUNG 1 dose. A dose whose HINH_THUC_TIEM_CHUNG
                // is NULL or any other value fails both sides of the OR and is dropped.
                comma_sql_empty_data += @" AND ( (lst.HINH_THUC_TIEM_CHUNG = 2 ) or (lst.HINH_THUC_TIEM_CHUNG = 1  AND months_between(TO_DATE(:TOI_NGAY,'DD/MM/RRRR'),d.ngay_sinh) <= 36 ))  ";
            }

            // The second branch adds children whose polio-complete or fully-vaccinated date falls
            // in the range. They are found without looking at any dose. Its NULL columns keep the
            // same count and order as the first branch, which UNION ALL needs. The outer filter
            // drops children who have neither date, and children with ngung_theo_doi set are left
            // out here.
            comma_sql_empty_data += @"  UNION ALL
                             select * from(SELECT DISTINCT
                                 d.doi_tuong_2_id AS doi_tuong_id,
                                 initcap(d.ho_ten) AS ho_ten,
                                 d.ma_doi_tuong,
                                 d.ngay_sinh,
                                 d.gioi_tinh,
                                 initcap(d.ten_me) AS ho_ten_me,
                                 initcap(d.ten_bo) AS ho_ten_bo,
                                 initcap(d.ten_nguoi_bao_ho) AS ho_ten_nguoi_bao_ho,
                                 d.dien_thoai_me,
                                 d.dien_thoai_bo,
                                 d.dien_thoai_nguoi_bao_ho,
                                 d.nguoi_cham_soc,
                                 d.dia_chi_dang_ky,
                                 t_dk.tentinh AS ten_tinh_dang_ky,
                                 h2.tenhuyen AS ten_huyen_dang_ky,
                                 x2.tenxa AS ten_xa_dang_ky,
                                 ta2.ten_thon_ap AS ten_thon_ap_dang_ky,
                                 dtoc.ten_dan_toc,
                                 NULL quanly_vanglai,
                                 NULL bcg,
                                 NULL vgb24h,
                                 NULL vgbs24h,
                                 NULL dpt1,
                                 NULL dpt2,
                                 NULL dpt3,
                                 NULL bl1,
                                 NULL bl2,
                                 NULL bl3,
                                 NULL ipv,
                                 CASE
                                     WHEN d.du_mui_bai_liet = 1
                                          AND months_between(TO_DATE(:toi_ngay,'DD/MM/RRRR'),d.ngay_sinh) <= 36
                                          AND TO_DATE(d.ngay_du_mui_bai_liet,'DD/MM/RRRR') BETWEEN TO_DATE(:tu_ngay,'DD/MM/RRRR') AND TO_DATE(:toi_ngay
                                         ,'DD/MM/RRRR') THEN d.ngay_du_mui_bai_liet
                                     ELSE NULL
                                 END du_mui_bai_liet,
                                 NULL soi,
                                 CASE
                                     WHEN d.tiem_chung_day_du = 1
                                          AND months_between(TO_DATE(:toi_ngay,'DD/MM/RRRR'),d.ngay_sinh) <= 36
                                          AND TO_DATE(d.ngay_tiem_chung_day_du,'DD/MM/RRRR') BETWEEN TO_DATE(:tu_ngay,'DD/MM/RRRR') AND TO_DATE(:toi_ngay
                                         ,'DD/MM/RRRR') THEN d.ngay_tiem_chung_day_du
                                     ELSE NULL
                                 END tiem_chung_day_du,
                                 NULL pu_nhe,
                                 NULL pu_nang,
                                 d.ngung_theo_doi
                             FROM
                                 doi_tuong_2 d
                                 LEFT JOIN tinh t_dk ON d.tinh_dang_ky_id = t_dk.tinh_id
                                 LEFT JOIN huyen h2 ON d.huyen_dang_ky_id = h2.huyen_id
                                 LEFT JOIN xa x2 ON d.xa_dang_ky_id = x2.xa_id
                                 LEFT JOIN thon_ap ta2 ON d.thon_ap_dang_ky_id = ta2.thon_ap_id
                                 LEFT JOIN dan_toc dtoc ON d.dan_toc_id = dtoc.dan_toc_id
                             WHERE
                                 d.co_so_id IN(
                                   " + sql_coso + @"
                                 )
                                 AND d.is_active = 0
                                 AND nvl(d.ngung_theo_doi,0) = 0 ) where du_mui_bai_liet is not null or tiem_chung_day_du is not null ";

            // Each scalar subquery turns a stored dose or reaction id back into its date. A NULL
            // id matches no row and gives a NULL date, so any column the inner row left empty
            // stays empty.
            string sql_oracle = @"SELECT
                             doi_tuong_id,
                             ho_ten,
                             ma_doi_tuong,
                             ngay_sinh,
                             gioi_tinh,
                             ho_ten_me,
                             ho_ten_bo,
                             ho_ten_nguoi_bao_ho,
                             dien_thoai_me,
                             dien_thoai_bo,
                             dien_thoai_nguoi_bao_ho,
                             nguoi_cham_soc,
                             dia_chi_dang_ky,
                             ten_tinh_dang_ky,
                             ten_huyen_dang_ky,
                             ten_xa_dang_ky,
                             ten_thon_ap_dang_ky,
                             ten_dan_toc,
                             quanly_vanglai,
                            (select ngay_tiem from lich_su_tiem_2 where lich_su_tiem_id=bcg)  bcg,
                            (select ngay_tiem from lich_su_tiem_2 where lich_su_tiem_id=vgb24h)  vgb24h,
                            (select ngay_tiem from lich_su_tiem_2 where lich_su_tiem_id=vgbs24h)  vgbs24h,
                            (select ngay_tiem from lich_su_tiem_2 where lich_su_tiem_id=dpt1)  dpt1,
                            (select ngay_tiem from lich_su_tiem_2 where lich_su_tiem_id=dpt2)  dpt2,
                            (select ngay_tiem from lich_su_tiem_2 where lich_su_tiem_id=dpt3)  dpt3,
                            (select ngay_tiem from lich_su_tiem_2 where lich_su_tiem_id=bl1)  bl1,
                            (select ngay_tiem from lich_su_tiem_2 where lich_su_tiem_id=bl2)  bl2,
                            (select ngay_tiem from lich_su_tiem_2 where lich_su_tiem_id=bl3)  bl3,
                            (select ngay_tiem from lich_su_tiem_2 where lich_su_tiem_id=ipv)  ipv,
                             du_mui_bai_liet,
                           (select ngay_tiem from lich_su_tiem_2 where lich_su_tiem_id=soi)   soi,
                             tiem_chung_day_du,
                             (
                                 SELECT
                                     ngay_phan_ung
                                 FROM
                                     lich_su_phan_ung_sau_tiem
                                 WHERE
                                     lich_su_phan_ung_sau_tiem_id = pu_nhe
                             ) pu_nhe,
                             (
                                 SELECT
                                     ngay_phan_ung
                                 FROM
                                     lich_su_phan_ung_sau_tiem
                                 WHERE
                                     lich_su_phan_ung_sau_tiem_id = pu_nang
                             ) pu_nang,
                             ngung_theo_doi
                         FROM 
                         (" + comma_sql_empty_data + ") ";
            // All area parameters are added whatever the level, while the SQL text refers only to
            // those of its own branch. TU_NGAY and TOI_NGAY must be strings in DD/MM/YYYY form,
            // since the SQL parses them with TO_DATE.
            DynamicParameters dyParam = new DynamicParameters();
            // Read only by the commune-level facility text. Each name holds one value, and the SQL
            // refers to the date names several times across both branches.
            dyParam.Add("P_XA_ID", searchBO.XA_ID);
            // This is the start of the range, as DD/MM/YYYY text. The dose branch parses it with
            // the YYYY mask and the completion branch with RRRR. Both masks read a four-digit year
            // the same way.
            dyParam.Add("TU_NGAY", searchBO.TU_NGAY);
            // The end date has three roles: the inclusive upper bound for dose dates, the upper
            // bound for the completion dates, and the reference day for every 36-month age check
            // in both branches.
            dyParam.Add("TOI_NGAY", searchBO.TOI_NGAY);
            // Read by the district text, which also checks P_HUYEN_ID, and by the province text,
            // which matches it through HUYEN.
            dyParam.Add("P_TINH_ID", searchBO.TINH_ID);
            // Read only by the district-level text, and there only together with P_TINH_ID.
            dyParam.Add("P_HUYEN_ID", searchBO.HUYEN_ID);
            // Read only by the region-level text, compared with TINH.VUNG_MIEN.
            dyParam.Add("P_VUNG_MIEN_ID", searchBO.VUNG_MIEN_ID);
            // The list can hold several rows per child: one per counted dose, and more when a dose
            // has several active reaction records, since those rows differ in pu_nhe or pu_nang
            // and so survive DISTINCT. A child whose completion date falls in the range adds one
            // more row. There is no ORDER BY, so the row order is whatever Oracle returns.
            var result = new List<DanhSachDoiTuongBC0203>();
            // The query call and the ToList enumeration both run inside the try, so an error
            // raised while rows are being read is logged the same way as one raised at execution.
            try
            {
                // The query may run up to 360 seconds before it times out.
                result = (this.Query<DanhSachDoiTuongBC0203>(sql_oracle, dyParam, commandTimeout: 360, commandType: CommandType.Text)).ToList();
            }
            catch (Exception ex)
            {
                // This line is written for every exception caught, whatever its type, and the
                // exception's own text follows on the next line.
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(ex);
                // A bare throw rethrows the same exception object with its original stack trace,
                // so the caller gets the database error itself rather than a wrapper.
                throw;
            }
            // This is reached only when the query succeeds, so the list is the query's rows. It is
            // empty, not null, when no child matches.
            return result;
        }
    }
}
