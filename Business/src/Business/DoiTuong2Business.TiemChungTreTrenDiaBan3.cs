/*
 * Builds a per-child vaccination register for a date range. A single SQL query, run with Dapper
 * bind parameters, reads dose rows with IS_ACTIVE = 0 and TRANG_THAI_MUI_TIEM = 2. Each row is
 * joined to its child, its vaccine, an optional combined-vaccine dose order and the names of the
 * child's residence and registration areas. Optional filters for injection form and administrative
 * level are appended before the ORDER BY. The rows are then grouped in memory per child, and each
 * group's doses are spread into the date columns of one SoTiemChungA2BO according to vaccine id
 * and dose order.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using Business.CommonBusiness;
using Dapper;
using DAL;
using DAL.Mongo;
using Elasticsearch.Net;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Model.TCMR;
using Nest;
using Payment.Utility;
using EntityState = System.Data.Entity.EntityState;

namespace Business.Business
{
    public partial class DoiTuong2Business: GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// A child appears only if at least one qualifying dose falls in the range, because the
        /// dose table is inner-joined. Children whose registration province, district or commune
        /// has no matching row are also dropped, since those three joins are inner joins rather
        /// than LEFT JOINs.
        /// </summary>
        public List<SoTiemChungA2BO> LayDanhSachTiemChungTreTrenDiaBan_3(BaoCaoSearchBO searchBO, UserInfoBO userInfo)
        {
            // Both date checks apply TRUNC and an inclusive BETWEEN, so the time of day is
            // ignored. TU_NGAY and TOI_NGAY must be 'DD/MM/YYYY' strings, or TO_DATE fails. TCDD
            // is 1 only when the full-vaccination flag is 1 and its date lies in the same range.
            // THU_TU_MUI_TIEM takes the combined-vaccine sequence value when a LICH_SU_DPT_VGB_HIB
            // row exists, and the dose row's own order otherwise. A null NGUNG_THEO_DOI becomes 0.
            var query = @"SELECT INITCAP(d.HO_TEN) AS HO_TEN,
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

                                WHERE  lst.IS_ACTIVE = 0
                                AND lst.TRANG_THAI_MUI_TIEM = 2  AND lst.NGAY_TIEM IS NOT NULL
                                AND (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY, 'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY, 'DD/MM/YYYY'))
                                

                    ";
            // LOAI_BAO_CAO 1 or 2 keeps only doses with that HINH_THUC_TIEM_CHUNG. Any other value
            // leaves both forms in. The fragment starts with AND because the base query already
            // ends inside its WHERE clause.
            if (searchBO.LOAI_BAO_CAO == 1)
            {
                query += " AND lst.HINH_THUC_TIEM_CHUNG  = 1 ";

            }
            else if (searchBO.LOAI_BAO_CAO == 2)
            {
                query += " AND lst.HINH_THUC_TIEM_CHUNG  = 2 ";


            }
            // TU_NGAY and TOI_NGAY each appear twice in the SQL, and one named parameter serves
            // both uses.
            var parameters = new DynamicParameters();
            parameters.Add("TU_NGAY", searchBO.TU_NGAY);
            parameters.Add("TOI_NGAY", searchBO.TOI_NGAY);

            // The level filter uses the registration area, not the residence area. For example,
            // CAP_ID 3 with HUYEN_ID 12 keeps only children whose HUYEN_DANG_KY_ID is 12. A CAP_ID
            // outside 2 to 4 adds no area filter, so every area in the date range is returned.
            if (searchBO.CAP_ID == 4) // XA
            {
                query += " AND d.XA_DANG_KY_ID = :P_XA_ID ";
                parameters.Add("P_XA_ID", searchBO.XA_ID);
            }
            else if (searchBO.CAP_ID == 3) // HUYEN
            {
                query += " AND d.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";
                parameters.Add("P_HUYEN_ID", searchBO.HUYEN_ID);
            }
            else if (searchBO.CAP_ID == 2) // TINH
            {
                query += " AND d.TINH_DANG_KY_ID = :P_TINH_ID ";
                parameters.Add("P_TINH_ID", searchBO.TINH_ID);
            }

            // The ORDER BY has to be appended after every optional filter, or the SQL would be
            // invalid. Enumerable.GroupBy yields groups in the order their first row appears, so
            // the output stays sorted by birth date, newest first.
            query += " order by d.NGAY_SINH DESC";

            var result = new List<SoTiemChungA2BO>();

            // The rows are materialised into a list before grouping, so the SQL runs once.
            var queryResult = Query<SoTiemChungA2BO>(query, parameters).ToList();
            // The anonymous key compares all of its members by value, with nulls treated as equal.
            // All of these columns come from the child row and its lookups, so the dose rows of
            // one child share a key, and each group stands for one child and holds all of that
            // child's doses.
            var groupResult = queryResult

                .GroupBy(z => new { z.HO_TEN, z.MA_DOI_TUONG, z.NGAY_SINH, z.GIOI_TINH, z.HO_TEN_ME, z.HO_TEN_BO ,z.HO_TEN_NGUOI_BAO_HO, z.DIEN_THOAI_ME, z.DIEN_THOAI_BO, z.DIEN_THOAI_NGUOI_BAO_HO,  z.NGUOI_CHAM_SOC, z.DIA_CHI, z.TEN_TINH, z.TEN_HUYEN, z.TEN_XA, z.TEN_THON_AP, z.TEN_DAN_TOC ,z.DIA_CHI_DANG_KY, z.TEN_TINH_DANG_KY, z.TEN_HUYEN_DANG_KY, z.TEN_XA_DANG_KY, z.TEN_THON_AP_DANG_KY, z.TCDD ,z.SO_MUI_UV_ME_TIEM, z.DA_XOA, z.NGUNG_THEO_DOI });
            foreach (var item in groupResult)
            {
                // The child-level columns are copied from the key once. The dose date columns
                // start unset and are filled from the group's rows below.
                var temp = new SoTiemChungA2BO
                {
                    HO_TEN = item.Key.HO_TEN,
                    MA_DOI_TUONG = item.Key.MA_DOI_TUONG,
                    NGAY_SINH = item.Key.NGAY_SINH,
                    GIOI_TINH = item.Key.GIOI_TINH,
                    HO_TEN_ME = item.Key.HO_TEN_ME,
                    HO_TEN_BO = item.Key.HO_TEN_BO,
                    HO_TEN_NGUOI_BAO_HO = item.Key.HO_TEN_NGUOI_BAO_HO,
                    DIEN_THOAI_NGUOI_BAO_HO = item.Key.DIEN_THOAI_NGUOI_BAO_HO,
                    DIEN_THOAI_ME = item.Key.DIEN_THOAI_ME,
                    DIEN_THOAI_BO = item.Key.DIEN_THOAI_BO,
                    NGUOI_CHAM_SOC = item.Key.NGUOI_CHAM_SOC,
                    DIA_CHI = item.Key.DIA_CHI,
                    TEN_TINH = item.Key.TEN_TINH,
                    TEN_HUYEN = item.Key.TEN_HUYEN,
                    TEN_XA = item.Key.TEN_XA,
                    TEN_THON_AP = item.Key.TEN_THON_AP,
                    TEN_DAN_TOC = item.Key.TEN_DAN_TOC,
                    DIA_CHI_DANG_KY = item.Key.DIA_CHI_DANG_KY,
                    TEN_TINH_DANG_KY = item.Key.TEN_TINH_DANG_KY,
                    TEN_HUYEN_DANG_KY = item.Key.TEN_HUYEN_DANG_KY,
                    TEN_XA_DANG_KY = item.Key.TEN_XA_DANG_KY,
                    TEN_THON_AP_DANG_KY = item.Key.TEN_THON_AP_DANG_KY,
                    TCDD = item.Key.TCDD,
                    SO_MUI_UV_ME_TIEM = item.Key.SO_MUI_UV_ME_TIEM,
                    DA_XOA = item.Key.DA_XOA,
                    NGUNG_THEO_DOI = item.Key.NGUNG_THEO_DOI
                };

                // When two rows map to the same column, the later row overwrites the earlier one.
                // Row order within a group follows the query result, not NGAY_TIEM, so the
                // surviving date is whichever row comes last.
                foreach (var record in item)
                {
                    // A row without a vaccine id fills no column.
                    if (record.VACXIN_ID != null)
                    {
                        // The combined-vaccine check runs before the switch and independently of
                        // it, so one row can fill both a DPT_VGB_HIB column and a vaccine-specific
                        // column. Only dose orders 1 to 3 fill a column; any other order is
                        // ignored here.
                        if (record.DPT_VGB_HIB == 1)
                        {
                            if (record.THU_TU_MUI_TIEM == 1)
                            {
                                temp.DPT_VGB_HIB_1 = record.NGAY_TIEM;
                            }
                            else if (record.THU_TU_MUI_TIEM == 2)
                            {
                                temp.DPT_VGB_HIB_2 = record.NGAY_TIEM;

                            }
                            else if (record.THU_TU_MUI_TIEM == 3)
                            {
                                temp.DPT_VGB_HIB_3 = record.NGAY_TIEM;
                            }
                        }

                        switch (record.VACXIN_ID.Value)
                        {
                            // Ids 3, 8 and 9 have no vaccine-specific column. Their dates reach
                            // the report only through the combined-vaccine check above, when
                            // DPT_VGB_HIB is 1.
                            case 3: //VGB
                            case 8: // VGB+HIB
                            case 9: // SII (6in1)
                                {
                                    break;
                                }
                            // Only dose order 1 sets the BCG date.
                            case 2: // BCG
                                {
                                    if (record.THU_TU_MUI_TIEM == 1)
                                        temp.BCG_NGAY_TIEM = record.NGAY_TIEM;
                                    break;
                                }
                            // For vaccine 1, the dose order is not read. A VGBSS_24H of 0 fills
                            // the before-24-hours date and 1 fills the after-24-hours date. Null
                            // or any other value leaves both unset.
                            case 1:
                                {

                                    if (record.VGBSS_24H == 0)
                                        temp.NGAY_VGBSS_TRUOC_24H = record.NGAY_TIEM;
                                    else if (record.VGBSS_24H == 1)
                                        temp.NGAY_VGBSS_SAU_24H = record.NGAY_TIEM;
                                    break;
                                }
                            // Dose orders 1 to 3 fill OPV_1 to OPV_3, and other orders are
                            // ignored.
                            case 4:// BL OPV
                                {
                                    if (record.THU_TU_MUI_TIEM == 1)
                                        temp.OPV_1 = record.NGAY_TIEM;
                                    else if (record.THU_TU_MUI_TIEM == 2)
                                        temp.OPV_2 = record.NGAY_TIEM;
                                    else if (record.THU_TU_MUI_TIEM == 3)
                                        temp.OPV_3 = record.NGAY_TIEM;
                                    break;
                                }

                            // The IPV, Soi, MR and DPT cases take the dose date whatever its
                            // order. If several rows exist, the last one read wins.
                            case 52:// IPV
                                {
                                    temp.IPV = record.NGAY_TIEM;
                                    break;
                                }
                            case 6: // Soi
                                {
                                    temp.SOI_1 = record.NGAY_TIEM;
                                    break;
                                }

                            case 10: // MR
                                {
                                    temp.MR = record.NGAY_TIEM;
                                    break;
                                }
                            // Every dose of vaccine 5, of any order, lands in DPT_4.
                            case 5: // DPT
                                    {
                                        temp.DPT_4 = record.NGAY_TIEM;
                                        break;
                                    }
                            // Vaccine 7 fills VNNB_1 to VNNB_3 by dose order 1 to 3, and other
                            // orders are ignored.
                            case 7: 
                                    {
                                        if (record.THU_TU_MUI_TIEM == 1)
                                        {
                                            temp.VNNB_1 = record.NGAY_TIEM;
                                        }
                                        else if (record.THU_TU_MUI_TIEM == 2)
                                        {
                                            temp.VNNB_2 = record.NGAY_TIEM;
                                        }
                                        else if (record.THU_TU_MUI_TIEM == 3)
                                        {
                                            temp.VNNB_3 = record.NGAY_TIEM;
                                        }
                                        break;

                                    }
                        }
                    }


                }

                // Exactly one entry is added per group, even when none of its rows matched a date
                // column.
                result.Add(temp);
            }



            // An empty list is returned when the query yields no rows.
            return result;

        }
    }
}
