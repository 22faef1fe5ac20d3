/*
 * Builds two Oracle reports as raw SQL text and runs each through the inherited Query method with
 * Dapper parameters. The dose report picks a facility query by CAP_ID and LOAI_CO_SO and wraps it
 * as a CTE. It then counts doses per facility and targets per location, and sums the facilities
 * into one row per location. The subject-count report assembles its SQL from location helper
 * fragments, counts subjects per location by birth window, and left joins these counts onto the
 * full location list. Both methods write any query exception to the console and rethrow it.
 */
using Business.Business;
using Dapper;
using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure.Pluralization;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using Z.EntityFramework.Plus;
using log4net;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        #region BM 01 - TCT-EM-M02/TC-MR
        /// <summary>
        /// Builds the per-location dose report for one CAP_ID level (0 national, 1 province, 2
        /// district, 3 commune, 4 a single XA_ID). Doses are counted per facility in data_temp and
        /// summed per location ID. Target and completion counts come from dt_1t and are joined on
        /// the same ID. A CAP_ID outside 0 to 4 leaves the facility query empty, which yields
        /// invalid SQL, and the error is rethrown.
        /// </summary>
        public List<TCTEMau02TCMR> LayDuLieuBaoCao_02TCMR_03_New(BaoCaoSearchBO SearchParam)
        {
            // Stays empty unless CAP_ID matches one of the branches below. The branches are
            // separate ifs on distinct values, so at most one assigns it and their order does not
            // matter.
            string strCoSoQuery = "";

            #region Cấp Xã trở lên
            // At the single-commune level each facility is its own row, because ID is COSO_ID and
            // TENCOSO is the facility name. No LOAI_CO_SO filter is appended here, so every
            // facility in the XA_ID with IS_ACTIVE 0 is included.
            if (SearchParam.CAP_ID == 4)
            {
                strCoSoQuery = @"SELECT COSO_ID,
                                TENCOSO,   TINH_ID, HUYEN_ID,
                                COSO_ID ID, XA_ID,
                                phanloai
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              AND COSOTIEMCHUNG.XA_ID = :P_XA_ID";
            }
            if (SearchParam.CAP_ID == 3)
            {
                // Public facilities (phanloai 0) show the commune name, while others keep their
                // own name. The final select groups by TENCOSO and ID, so all public facilities of
                // one commune fold into a single row and each private facility name stays a
                // separate row under the same ID.
                strCoSoQuery = @"SELECT cs.COSO_ID,
                                (Case when cs.phanloai = 0 then x.TENXA
                                else cs.tencoso end) TENCOSO, 
                                x.XA_ID ID, cs.TINH_ID, cs.HUYEN_ID, cs.XA_ID,
                                cs.phanloai
                              FROM COSOTIEMCHUNG cs, XA x
                              WHERE cs.XA_ID = x.XA_ID
                              AND cs.IS_ACTIVE =0
                              AND cs.HUYEN_ID    = :P_HUYEN_ID
                              AND cs.TINH_ID = :P_TINH_ID 

                            ";
                // At commune level private facilities need hinhthuc 3 and public ones hinhthuc 4.
                // A LOAI_CO_SO outside the four cases appends nothing, so every active facility of
                // the district passes whatever its PHANLOAI or hinhthuc.
                switch (SearchParam.LOAI_CO_SO)
                {
                    case (int)MyConstants.LOAI_CO_SO_TIEM_CHUNG.TAT_CA:
                        strCoSoQuery += "AND ( (cs.PHANLOAI=0 AND cs.hinhthuc=4 ) OR (cs.PHANLOAI=1 AND cs.hinhthuc=3 ) OR (cs.PHANLOAI=2 AND cs.hinhthuc=3 ) ) ";
                        break;
                    case (int)MyConstants.LOAI_CO_SO_TIEM_CHUNG.CONG_LAP:
                        strCoSoQuery += "AND cs.PHANLOAI=0 AND cs.hinhthuc=4 ";
                        break;
                    case (int)MyConstants.LOAI_CO_SO_TIEM_CHUNG.TU_NHAN:
                        strCoSoQuery += "AND cs.PHANLOAI=1 AND cs.hinhthuc=3 ";
                        break;
                    case (int)MyConstants.LOAI_CO_SO_TIEM_CHUNG.KHOA_TIEM_TU_NHAN:
                        strCoSoQuery += "AND cs.PHANLOAI=2 AND cs.hinhthuc=3 ";
                        break;
                }
            }
            #endregion

            #region Cấp Huyện
            if (SearchParam.CAP_ID == 2)
            {
                // Same shape as the commune branch, but the location is the district: ID is
                // HUYEN_ID and public facilities show TENHUYEN. The join also matches TINH_ID, so
                // a district is only paired with facilities of its own province.
                strCoSoQuery = @"SELECT COSOTIEMCHUNG.COSO_ID,
                                (Case when COSOTIEMCHUNG.phanloai = 0 then HUYEN.TENHUYEN
                                else COSOTIEMCHUNG.tencoso end) TENCOSO,
                                HUYEN.HUYEN_ID ID, COSOTIEMCHUNG.TINH_ID, COSOTIEMCHUNG.HUYEN_ID, COSOTIEMCHUNG.XA_ID,
                                COSOTIEMCHUNG.phanloai
                              FROM COSOTIEMCHUNG, HUYEN
                              WHERE COSOTIEMCHUNG.HUYEN_ID    = HUYEN.HUYEN_ID
                              AND COSOTIEMCHUNG.TINH_ID    = HUYEN.TINH_ID
                              AND COSOTIEMCHUNG.IS_ACTIVE =0
                              AND HUYEN.IS_ACTIVE =0
                              AND HUYEN.TINH_ID    = :P_TINH_ID ";
                // At district level private facilities must have hinhthuc 2, while public ones
                // still need hinhthuc 4.
                switch (SearchParam.LOAI_CO_SO)
                {
                    case (int)MyConstants.LOAI_CO_SO_TIEM_CHUNG.TAT_CA:
                        strCoSoQuery += "AND ( (COSOTIEMCHUNG.PHANLOAI=0 AND COSOTIEMCHUNG.hinhthuc=4 ) OR (COSOTIEMCHUNG.PHANLOAI=1 AND COSOTIEMCHUNG.hinhthuc=2 ) OR (COSOTIEMCHUNG.PHANLOAI=2 AND COSOTIEMCHUNG.hinhthuc=2 ) ) ";
                        break;
                    case (int)MyConstants.LOAI_CO_SO_TIEM_CHUNG.CONG_LAP:
                        strCoSoQuery += "AND COSOTIEMCHUNG.PHANLOAI=0 AND COSOTIEMCHUNG.hinhthuc=4 ";
                        break;
                    case (int)MyConstants.LOAI_CO_SO_TIEM_CHUNG.TU_NHAN:
                        strCoSoQuery += "AND COSOTIEMCHUNG.PHANLOAI=1 AND COSOTIEMCHUNG.hinhthuc=2 ";
                        break;
                    case (int)MyConstants.LOAI_CO_SO_TIEM_CHUNG.KHOA_TIEM_TU_NHAN:
                        strCoSoQuery += "AND COSOTIEMCHUNG.PHANLOAI=2 AND COSOTIEMCHUNG.hinhthuc=2 ";
                        break;
                }
            }
            #endregion

            #region Cấp Tỉnh
            if (SearchParam.CAP_ID == 1)
            {
                // ID is TINH_ID, and only provinces whose VUNG_MIEN equals P_VUNG_MIEN_ID are
                // kept, so the report lists the provinces of one region.
                strCoSoQuery = @"SELECT COSOTIEMCHUNG.COSO_ID,
                                (Case when COSOTIEMCHUNG.phanloai = 0 then TINH.TENTINH
                                else COSOTIEMCHUNG.tencoso end) TENCOSO,
                                TINH.TINH_ID ID, COSOTIEMCHUNG.TINH_ID, COSOTIEMCHUNG.HUYEN_ID, COSOTIEMCHUNG.XA_ID,
                                COSOTIEMCHUNG.phanloai

                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                                and TINH.IS_ACTIVE = 0
                                AND TINH.VUNG_MIEN = :P_VUNG_MIEN_ID ";
                // At province level, and at national level below, private facilities need hinhthuc
                // 1 and public ones hinhthuc 4.
                switch (SearchParam.LOAI_CO_SO)
                {
                    case (int)MyConstants.LOAI_CO_SO_TIEM_CHUNG.TAT_CA:
                        strCoSoQuery += "AND ( (COSOTIEMCHUNG.PHANLOAI=0 AND COSOTIEMCHUNG.hinhthuc=4 ) OR (COSOTIEMCHUNG.PHANLOAI=1 AND COSOTIEMCHUNG.hinhthuc=1) OR (COSOTIEMCHUNG.PHANLOAI=2 AND COSOTIEMCHUNG.hinhthuc=1) ) ";
                        break;
                    case (int)MyConstants.LOAI_CO_SO_TIEM_CHUNG.CONG_LAP:
                        strCoSoQuery += "AND COSOTIEMCHUNG.PHANLOAI=0 AND COSOTIEMCHUNG.hinhthuc=4 ";
                        break;
                    case (int)MyConstants.LOAI_CO_SO_TIEM_CHUNG.TU_NHAN:
                        strCoSoQuery += "AND COSOTIEMCHUNG.PHANLOAI=1 AND COSOTIEMCHUNG.hinhthuc=1";
                        break;
                    case (int)MyConstants.LOAI_CO_SO_TIEM_CHUNG.KHOA_TIEM_TU_NHAN:
                        strCoSoQuery += "AND COSOTIEMCHUNG.PHANLOAI=2 AND COSOTIEMCHUNG.hinhthuc=1";
                        break;
                }
            }
            #endregion

            #region Cấp Viện khu vực (Toàn Quốc)

            if (SearchParam.CAP_ID == 0)
            {
                // Same as the province branch but without the VUNG_MIEN filter, so every active
                // province becomes one location ID.
                strCoSoQuery = @"SELECT COSOTIEMCHUNG.COSO_ID,
                                (Case when COSOTIEMCHUNG.phanloai = 0 then TINH.TENTINH
                                else COSOTIEMCHUNG.tencoso end) TENCOSO, 
                            TINH.TINH_ID ID, COSOTIEMCHUNG.TINH_ID, COSOTIEMCHUNG.HUYEN_ID, COSOTIEMCHUNG.XA_ID, COSOTIEMCHUNG.phanloai
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                                and TINH.IS_ACTIVE = 0 ";
                switch (SearchParam.LOAI_CO_SO)
                {
                    case (int)MyConstants.LOAI_CO_SO_TIEM_CHUNG.TAT_CA:
                        strCoSoQuery += "AND ( (COSOTIEMCHUNG.PHANLOAI=0 AND COSOTIEMCHUNG.hinhthuc=4 ) OR (COSOTIEMCHUNG.PHANLOAI=1 AND COSOTIEMCHUNG.hinhthuc=1) OR (COSOTIEMCHUNG.PHANLOAI=2 AND COSOTIEMCHUNG.hinhthuc=1) ) ";
                        break;
                    case (int)MyConstants.LOAI_CO_SO_TIEM_CHUNG.CONG_LAP:
                        strCoSoQuery += "AND COSOTIEMCHUNG.PHANLOAI=0 AND COSOTIEMCHUNG.hinhthuc=4 ";
                        break;
                    case (int)MyConstants.LOAI_CO_SO_TIEM_CHUNG.TU_NHAN:
                        strCoSoQuery += "AND COSOTIEMCHUNG.PHANLOAI=1 AND COSOTIEMCHUNG.hinhthuc=1";
                        break;
                    case (int)MyConstants.LOAI_CO_SO_TIEM_CHUNG.KHOA_TIEM_TU_NHAN:
                        strCoSoQuery += "AND COSOTIEMCHUNG.PHANLOAI=2 AND COSOTIEMCHUNG.hinhthuc=1";
                        break;
                }
            }
            #endregion

            // dt_1t sums, per location ID, the subjects in doi_tuong_2 whose facility and whose
            // registered province, district and commune all match a cs_temp row. Each end bound is
            // to_date(toi_ngay) + 1 with a strict less-than, so events at any time on the TOI_NGAY
            // day still count. sodt depends on the server year. With p_nam = Y, a sysdate in year
            // Y counts children born in Y-1, and any other sysdate year counts children born in Y.
            string q = "";
            // The facility query chosen above becomes the cs_temp CTE, so every branch must return
            // COSO_ID, TENCOSO, ID and PHANLOAI. The join in dt_1t also reads tinh_id, huyen_id and
            // xa_id from it, so every branch selects those three columns too.
            q = @"WITH cs_temp AS -- Copy thay cac cau lenh tuy tung cap
                  (" + strCoSoQuery + @"
                  ),
                 dt_1t AS
                  (
                        SELECT
                        c.id,
                        SUM(
                            CASE
                                WHEN d.tiem_chung_day_du = 1
                                     AND EXTRACT(YEAR FROM d.ngay_sinh) >= :p_nam - 1
                                     AND d.ngay_tiem_chung_day_du >= to_date(:p_tu_ngay, 'DD/MM/YYYY') AND d.ngay_tiem_chung_day_du < to_date(:p_toi_ngay, 'DD/MM/YYYY') + 1
                                     THEN
                                    1
                                ELSE
                                    0
                            END
                        ) tcdd,
                        SUM(
                            CASE
                                WHEN d.du_mui_bai_liet = 1
                                     AND EXTRACT(YEAR FROM d.ngay_sinh) >= :p_nam - 1
                                     AND d.ngay_du_mui_bai_liet >= to_date(:p_tu_ngay, 'DD/MM/YYYY') AND d.ngay_du_mui_bai_liet < to_date(:p_toi_ngay, 'DD/MM/YYYY') + 1
                                     THEN
                                    1
                                ELSE
                                    0
                            END
                        ) du_bl,
                        SUM(
                            CASE
                                WHEN d.tre_duoc_bao_ve_uvss = 1
                                     AND EXTRACT(YEAR FROM d.ngay_sinh) >= :p_nam - 1
                                     AND d.ngay_bvuvss >= to_date(:p_tu_ngay, 'DD/MM/YYYY') AND d.ngay_bvuvss < to_date(:p_toi_ngay, 'DD/MM/YYYY') + 1
                                     THEN
                                    1
                                ELSE
                                    0
                            END
                        ) bvuvss,
                        SUM(
                            CASE
                                WHEN EXTRACT(YEAR FROM sysdate) = :p_nam
                                     AND EXTRACT(YEAR FROM d.ngay_sinh) = :p_nam - 1 THEN
                                    1
                                WHEN EXTRACT(YEAR FROM sysdate) != :p_nam
                                     AND EXTRACT(YEAR FROM d.ngay_sinh) = :p_nam THEN
                                    1
                                ELSE
                                    0
                            END
                        ) sodt
                    FROM
                        doi_tuong_2   d,
                        cs_temp       c
                    WHERE
                        d.co_so_id = c.coso_id and d.tinh_dang_ky_id = c.tinh_id and d.huyen_dang_ky_id = c.huyen_id and d.xa_dang_ky_id = c.xa_id
                        AND d.is_active = 0
                        AND nvl(d.ngung_theo_doi, 0) = 0
                    GROUP BY
                        c.id
                  ), ";
            // data_temp counts distinct dose IDs per giving facility. DISTINCT is needed because
            // one dose joins several antigen rows in lskh and any number of follow-up and reaction
            // rows, which would otherwise multiply the counts. For DPT-VGB-Hib doses the order
            // comes from ls_dpt.thu_tu_mui_tiem and falls back to the dose's own order when there
            // is no ls_dpt row. pu_nhe and pu_nang count follow-up IDs, not dose IDs.
            q += @" 
                  data_temp AS
                  (
                     SELECT
                    l.co_so_id,
                    COUNT(DISTINCT
                        CASE
                            WHEN l.vacxin_id = 2
                                 THEN
                                l.lich_su_tiem_id
                            ELSE
                                NULL
                        END
                    ) bcg,
                    COUNT(DISTINCT
                        CASE
                            WHEN lskh.khang_nguyen_id = 3
                                 AND lskh.vgbss_truoc_24 = 1 THEN
                                lskh.lich_su_tiem_id
                            ELSE
                                NULL
                        END
                    ) vgb24,
                    COUNT(DISTINCT
                        CASE
                            WHEN lskh.khang_nguyen_id = 3
                                 AND lskh.vgbss_sau_24 = 1 THEN
                                lskh.lich_su_tiem_id
                            ELSE
                                NULL
                        END
                    ) vgbs24,
                    COUNT(DISTINCT
                        CASE
                            WHEN vx.dpt_vgb_hib = 1
                                 AND nvl(ls_dpt.thu_tu_mui_tiem, l.thu_tu_mui_tiem) = 1 THEN
                                l.lich_su_tiem_id
                            ELSE
                                NULL
                        END
                    ) q1,
                    COUNT(DISTINCT
                        CASE
                            WHEN vx.dpt_vgb_hib = 1
                                 AND nvl(ls_dpt.thu_tu_mui_tiem, l.thu_tu_mui_tiem) = 2 THEN
                                l.lich_su_tiem_id
                            ELSE
                                NULL
                        END
                    ) q2,
                    COUNT(DISTINCT
                        CASE
                            WHEN vx.dpt_vgb_hib = 1
                                 AND nvl(ls_dpt.thu_tu_mui_tiem, l.thu_tu_mui_tiem) = 3 THEN
                                l.lich_su_tiem_id
                            ELSE
                                NULL
                        END
                    ) q3,
                    COUNT(DISTINCT
                        CASE
                            WHEN l.vacxin_id = 4
                                 AND l.thu_tu_mui_tiem = 1 THEN
                                l.lich_su_tiem_id
                            ELSE
                                NULL
                        END
                    ) bl1,
                    COUNT(DISTINCT
                        CASE
                            WHEN l.vacxin_id = 4
                                 AND l.thu_tu_mui_tiem = 2 THEN
                                l.lich_su_tiem_id
                            ELSE
                                NULL
                        END
                    ) bl2,
                    COUNT(DISTINCT
                        CASE
                            WHEN l.vacxin_id = 4
                                 AND l.thu_tu_mui_tiem = 3 THEN
                                l.lich_su_tiem_id
                            ELSE
                                NULL
                        END
                    ) bl3,
                    COUNT(DISTINCT
                        CASE
                            WHEN l.vacxin_id = 52
                                 AND l.thu_tu_mui_tiem = 1 THEN
                                l.lich_su_tiem_id
                            ELSE
                                NULL
                        END
                    ) ipv,
                    COUNT(DISTINCT
                        CASE
                            WHEN lskh.khang_nguyen_id = 8
                                 AND lskh.stt = 1 THEN
                                lskh.lich_su_tiem_id
                            ELSE
                                NULL
                        END
                    ) soi,
                    COUNT(DISTINCT
                        CASE
                            WHEN phan_ung_cha_id = 2 THEN
                                st.theo_doi_sau_tiem_id
                            ELSE
                                NULL
                        END
                    ) pu_nhe,
                    COUNT(DISTINCT
                        CASE
                            WHEN phan_ung_cha_id = 3 THEN
                                st.theo_doi_sau_tiem_id
                            ELSE
                                NULL
                        END
                    ) pu_nang
                FROM
                    lich_su_tiem_2_full   l
                    join cs_temp cs ";
            // LOAI_TY_LE chooses which doses belong to a facility. CO_SO keeps doses a facility
            // gave to its own subjects (dt_co_so_id equals co_so_id). BI_TIEM_GIUM keeps doses it
            // gave to subjects of another facility. Any other value keeps every dose given at the
            // facility.
            if (SearchParam.LOAI_TY_LE == (int)MyConstants.LOAI_TY_LE.CO_SO)
            {
                q += @" ON l.dt_co_so_id  = cs.coso_id AND l.co_so_id = l.dt_co_so_id ";
            }
            else if (SearchParam.LOAI_TY_LE == (int)MyConstants.LOAI_TY_LE.BI_TIEM_GIUM)
            {
                q += @" ON l.co_so_id  = cs.coso_id AND l.co_so_id != l.dt_co_so_id ";
            }
            else
            {
                q += @" ON l.co_so_id  = cs.coso_id ";
            }
            // The inner joins to lskh and vx drop any dose without an antigen row or a vacxin_2
            // row, and this applies to every count, bcg included. The LEFT JOINs keep doses that
            // have no follow-up or reaction rows. lsst rows are kept only when the reaction date
            // lies inside the report range.
            q += @"    JOIN lich_su_tiem_khang_nguyen_full   lskh ON lskh.lich_su_tiem_id = l.lich_su_tiem_id
                    JOIN vacxin_2                    vx ON l.vacxin_id = vx.vacxin_id
                    LEFT JOIN lich_su_dpt_vgb_hib         ls_dpt ON l.lich_su_tiem_id = ls_dpt.lich_su_tiem_id
                    LEFT JOIN theo_doi_sau_tiem           st ON l.ke_hoach_tiem_id = st.ke_hoach_tiem_id
                                                      AND l.doi_tuong_id = st.doi_tuong_id
                                                      AND st.is_active = 0
                    LEFT JOIN lich_su_phan_ung_sau_tiem   lsst ON st.theo_doi_sau_tiem_id = lsst.theo_doi_sau_tiem_id
                                                                AND 0 = lsst.is_active
                                                                AND lsst.ngay_phan_ung >= to_date(:p_tu_ngay, 'DD/MM/YYYY') AND lsst.ngay_phan_ung < ( to_date(:p_toi_ngay, 'DD/MM/RRRR') + 1 )                             
                    LEFT JOIN phan_ung_sau_tiem           pu ON lsst.phan_ung_id = pu.phan_ung_sau_tiem_id
                                                      AND 0 = pu.is_active
                WHERE
                    l.is_active = 0  
            ";
            // LOAI_BAO_CAO narrows doses to one HINH_THUC_TIEM_CHUNG value: MAT_THAT_LUNG gives 1,
            // LANH_THO_1_TUOI gives 2 and SQ_RP gives 3. Any other value adds no filter, so all
            // forms are counted.
            if (SearchParam.LOAI_BAO_CAO == (int) MyConstants.LOAI_BAO_CAO_TCT_EM_M02.MAT_THAT_LUNG)
            {
                q += " AND l.HINH_THUC_TIEM_CHUNG = 1 ";
            } else if (SearchParam.LOAI_BAO_CAO == (int) MyConstants.LOAI_BAO_CAO_TCT_EM_M02.LANH_THO_1_TUOI)
            {
                q += " AND l.HINH_THUC_TIEM_CHUNG = 2 ";
            } else if (SearchParam.LOAI_BAO_CAO == (int) MyConstants.LOAI_BAO_CAO_TCT_EM_M02.SQ_RP)
            {
                q += " AND l.HINH_THUC_TIEM_CHUNG = 3 ";
            }
            // Only doses with trang_thai_mui_tiem 2, on vaccines with tcmr 1, given within the
            // range count; the end bound includes the whole TOI_NGAY day, as in dt_1t. Grouping is
            // by the giving facility, so the final select can join data_temp back to cs_temp on
            // coso_id.
            q += @" AND l.trang_thai_mui_tiem          = 2
                      and vx.tcmr = 1
                      AND l.ngay_tiem >= to_date(:p_tu_ngay, 'DD/MM/YYYY')
                      AND l.ngay_tiem < to_date(:p_toi_ngay, 'DD/MM/YYYY') + 1
                  GROUP BY l.co_so_id
                )
                ";

            // The inner subquery starts from cs_temp and left joins data_temp, so a facility with
            // no doses still gives a row with counts of 0 through nvl. dt_1t is outer joined on ID
            // alone, so rows that share an ID, such as a public row and a private facility in one
            // district, carry the same target figures. IDs absent from dt_1t get 0. Rows are
            // ordered by phanloai, then ID, which puts phanloai 0 first.
            q += @"   SELECT
                        tencoso     ten_dia_phuong,
                        nvl(b.sodt, 0) so_tre_duoi_1_tuoi,
                        bcg         bcg,
                        vgb24       vgbss_truoc_24,
                        vgbs24      vgbss_sau_24,
                        q1          dpt1,
                        q2          dpt2,
                        q3          dpt3,
                        bl1         opv1,
                        bl2         opv2,
                        bl3         opv3,
                        ipv         ipv,
                        soi         soi1,
                        nvl(b.du_bl, 0) so_du_bl,
                        nvl(b.bvuvss, 0) so_tre_duoc_bao_ve_uvss,
                        nvl(b.tcdd, 0) SO_TCDD,
                        pu_nhe,
                        pu_nang
                    FROM
                        (
                            SELECT
                                t1.tencoso,
                                t1.id,
                                t1.phanloai,
                                nvl(SUM(t.bcg), 0) bcg,
                                nvl(SUM(t.vgb24), 0) vgb24,
                                nvl(SUM(t.vgbs24), 0) vgbs24,
                                nvl(SUM(t.q1), 0) q1,
                                nvl(SUM(t.q2), 0) q2,
                                nvl(SUM(t.q3), 0) q3,
                                nvl(SUM(t.bl1), 0) bl1,
                                nvl(SUM(t.bl2), 0) bl2,
                                nvl(SUM(t.bl3), 0) bl3,
                                nvl(SUM(t.ipv), 0) ipv,
                                nvl(SUM(t.soi), 0) soi,
                                nvl(SUM(t.pu_nhe), 0) pu_nhe,
                                nvl(SUM(t.pu_nang), 0) pu_nang
                            FROM
                                cs_temp     t1
                                LEFT JOIN data_temp   t ON t1.coso_id = t.co_so_id
                            GROUP BY
                                t1.tencoso,
                                t1.id, t1.phanloai
                        ) a,
                        dt_1t b
                    WHERE
                        a.id = b.id (+)
                    ORDER BY
                        a.phanloai, a.id ";
            // Values are added under the placeholder names used in the SQL. All seven are supplied
            // at every level, though each facility branch references only its own; for example,
            // P_XA_ID is used only at CAP_ID 4.
            DynamicParameters p = new DynamicParameters();
            p.Add("P_XA_ID", SearchParam.XA_ID);
            p.Add("P_TU_NGAY", SearchParam.TU_NGAY);
            p.Add("P_TOI_NGAY", SearchParam.TOI_NGAY);
            p.Add("P_NAM", SearchParam.YEAR);
            p.Add("P_TINH_ID", SearchParam.TINH_ID);
            p.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
            p.Add("P_VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID);
            List<TCTEMau02TCMR> results = new List<TCTEMau02TCMR>();
            // Any exception, not only a timeout, is written to the console and rethrown.
            try
            {
                // Query comes from the base class. ToList materializes every row, so the list is
                // complete before the method returns.
                results = Query<TCTEMau02TCMR>(q, p).ToList();
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Got expected SqlException due to command timeout ");
                System.Console.WriteLine(e);
                throw;
            }

            return results;
        }
        #endregion

        #region Bao cao so doi tuong 03-01
        // Bao cao so doi tuong 03-01
        public List<BaoCaoSoDoiTuongBO> BaoCao_SoDoiTuong_03_01_New(BaoCaoSearchBO SearchParam)
        {
            // The report year is concatenated into the SQL text as a literal, both for the NAM
            // column and for the birth windows, so only PARENTID goes through a parameter.
            string q = "";
            // NVL2(x, x, 0) yields x when it is not null and 0 otherwise, so locations with no
            // DATA2 match show zeros instead of nulls.
            q = @"
               SELECT AllLocation.TEN_DIA_PHUONG AS TEN_CO_SO, "+SearchParam.YEAR.ToString()+@" AS NAM, NVL2(DATA2.SO_TRE_18_THANG,DATA2.SO_TRE_18_THANG,0) AS SO_TRE_18_THANG,NVL2(DATA2.SO_DOI_TUONG_TIEM_VNNB_1_2,DATA2.SO_DOI_TUONG_TIEM_VNNB_1_2,0) AS SO_DOI_TUONG_TIEM_VNNB_1_2,NVL2(DATA2.SO_DOI_TUONG_TIEM_VNNB_3,DATA2.SO_DOI_TUONG_TIEM_VNNB_3,0) AS SO_DOI_TUONG_TIEM_VNNB_3 ";
            // AllLocation must expose LocationId and TEN_DIA_PHUONG, because the outer select and
            // the closing join read those columns.
            q += " FROM (SELECT ";
            q += BuildQueryAllLocations(SearchParam);
            q += ") AllLocation ";
            q += " LEFT JOIN (SELECT ";

            // The SUM list follows this fragment directly, so the fragment must leave the select
            // list open for more columns and must produce the LocationId that the closing join
            // reads from DATA2.
            q += BuildQuerySelectLocationsForLichSuTiem(SearchParam);

            // With Y = YEAR, SO_TRE_18_THANG counts births from 1 July of Y-2 up to, but not
            // including, 1 July of Y-1. SO_DOI_TUONG_TIEM_VNNB_1_2 counts births in calendar year
            // Y-1. SO_DOI_TUONG_TIEM_VNNB_3 counts births in calendar year Y-2 that also have an
            // lnb row.
            q += @" SUM (CASE WHEN sdt.NGAY_SINH >= TO_DATE('01/07/' || " + (SearchParam.YEAR-2).ToString()+@" , 'dd/MM/yyyy') AND sdt.NGAY_SINH < TO_DATE('01/07/' || "+
                  (SearchParam.YEAR-1).ToString()+@" , 'dd/MM/yyyy') THEN 1 ELSE 0 END) AS SO_TRE_18_THANG,
                   SUM (CASE WHEN sdt.NGAY_SINH >= TO_DATE('01/01/' || " + (SearchParam.YEAR-1).ToString()+@" , 'dd/MM/yyyy') AND sdt.NGAY_SINH < TO_DATE('01/01/' || "+
                  SearchParam.YEAR.ToString()+@" , 'dd/MM/yyyy') THEN 1 ELSE 0 END) AS SO_DOI_TUONG_TIEM_VNNB_1_2,
                   SUM (CASE WHEN sdt.NGAY_SINH >= TO_DATE('01/01/' || " +(SearchParam.YEAR-2).ToString()+@" , 'dd/MM/yyyy') AND sdt.NGAY_SINH < TO_DATE('01/01/' || "+
                  (SearchParam.YEAR-1).ToString()+@" , 'dd/MM/yyyy') " +
            @"  AND lnb.doi_tuong_id = sdt.doi_tuong_2_id " +
                  @"   THEN 1 ELSE 0 END) AS SO_DOI_TUONG_TIEM_VNNB_3 ";

            q += @" FROM DOI_TUONG_2 sdt ";
            // The join fragment must introduce the alias l, since the WHERE clause below filters
            // on l.IS_ACTIVE.
            q += BuildQueryFromLocationsForLichSuTiem_Join(SearchParam);

            // lnb holds each DOI_TUONG_ID with a KHANG_NGUYEN_ID 9, STT 2 record once, because of
            // DISTINCT. Joining it therefore adds at most one row per subject and does not raise
            // the SUM counts. Subjects without such a record keep a null lnb and are counted only
            // in the first two columns. Only subjects with NGUNG_THEO_DOI null or 0 and IS_ACTIVE
            // equal to CONST_ACTIVE are counted.
            q += @"left join (select DISTINCT DOI_TUONG_ID from lich_su_tiem_khang_nguyen_full kn where kn.KHANG_NGUYEN_ID =9 and kn.STT = 2) lnb on lnb.doi_tuong_id = sdt.doi_tuong_2_id  
                        WHERE l.IS_ACTIVE="+MyConstants.CONST_ACTIVE+@" AND NVL(sdt.NGUNG_THEO_DOI,0) = 0 " + " AND sdt.IS_ACTIVE = " + MyConstants.CONST_ACTIVE + " ";

            // The GROUP BY and ORDER BY fragments must use the same location columns as the select
            // fragment, so that each DATA2 row stands for one LocationId.
            q += @"GROUP BY ";
            q += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            q += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            q += @") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";

            DynamicParameters p = new DynamicParameters();

            // PARENTID is supplied only above the national level. At CAP_ID 0 no parameter is
            // added, so the SQL built for that level must not reference :PARENTID.
            if (SearchParam.CAP_ID > 0)
            {
                p.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }
            List<BaoCaoSoDoiTuongBO> results = new List<BaoCaoSoDoiTuongBO>();
            // Any exception is written to the console and rethrown, the same as the dose report.
            try
            {
                results = Query<BaoCaoSoDoiTuongBO>(q, p).ToList();
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Got expected SqlException due to command timeout ");
                System.Console.WriteLine(e);
                throw;
            }
            return results;
        }
        #endregion

    }
}
