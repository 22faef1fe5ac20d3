/*
 * Builds per-person vaccination records for a given list of DOI_TUONG_2 ids. One SQL query returns
 * one row per person and antigen-history entry, with the person's columns and location names
 * repeated on every row. The rows are grouped back into one object per person, and each history
 * row's NGAY_TIEM is copied into a slot chosen by KHANG_NGUYEN_ID and the dose number STT. For
 * KHANG_NGUYEN_ID 9, the helper KiemTraDoiTuongTiemMuiVNNBMui1CoPhaiImojevkhong runs a second
 * query that decides whether that antigen's doses are shifted one slot later.
 */
using System;
using System.Linq;
using System.Transactions;
using Dapper;
using DAL;
using Business.CommonBusiness;
using System.Data.Entity;
using MongoDB.Driver;
using System.Collections.Generic;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<Model.TCMR.DOI_TUONG_2>
    {
        /// <summary>
        /// Lấy danh sách sổ tiêm chủng A2 theo kháng nguyên
        /// </summary>
        /// <param name="Lst_DoiTuong"></param>
        /// <returns></returns>
        public List<SoTiemChungA2KhangNguyenBO> GetAllDoiTuongA21KhangNguyen_New(List<decimal> Lst_DoiTuong)
        {
            // The history table is LEFT JOINed, so a person with no history still gives one row
            // whose history columns are null. The registration province, district and commune use
            // inner JOINs, so a person with no match in any of those three is left out of the
            // result entirely. The home-address and hamlet joins are LEFT, so they only yield null
            // names. IS_ACTIVE is compared with a literal 0 built into the string, while the id
            // list is passed as a bind parameter.
            var sql = @" SELECT  INITCAP(d.HO_TEN)                    AS HO_TEN,
    d.DOI_TUONG_2_ID AS DOI_TUONG_ID,
    d.MA_DOI_TUONG,
    d.NGAY_SINH,
    d.GIOI_TINH,
    INITCAP(d.ten_me)                          AS HO_TEN_ME,
    INITCAP(d.ten_bo)                          AS HO_TEN_BO,
    INITCAP(d.ten_nguoi_bao_ho)                AS HO_TEN_NGUOI_BAO_HO,
    d.dien_thoai_me                            AS DIEN_THOAI_ME,
    d.dien_thoai_bo                            AS DIEN_THOAI_BO,
    d.dien_thoai_nguoi_bao_ho                  AS DIEN_THOAI_NGUOI_BAO_HO,
    d.NGUOI_CHAM_SOC,
    d.DIA_CHI,
    t.TENTINH                                  AS TEN_TINH,
    h.TENHUYEN                                 AS TEN_HUYEN,
    x.TENXA                                    AS TEN_XA,
    ta.TEN_THON_AP,
    d.DIA_CHI_DANG_KY,
    t_dk.TENTINH                               AS TEN_TINH_DANG_KY,
    h2.TENHUYEN                                AS TEN_HUYEN_DANG_KY,
    x2.TENXA                                   AS TEN_XA_DANG_KY,
    ta2.TEN_THON_AP                            AS TEN_THON_AP_DANG_KY,
    d.TIEM_CHUNG_DAY_DU                        AS TCDD,
    d.NGAY_TIEM_CHUNG_DAY_DU                   AS NGAY_TCDD,
    d.DU_MUI_BAI_LIET,
    d.ngay_du_mui_bai_liet                     AS NGAY_DMBL ,
    d.SO_MUI_UVSS_ME_TIEM                      AS SO_MUI_UV_ME_TIEM,
    d.TRE_DUOC_BAO_VE_UVSS                     AS BAO_VE_UVSS,
    d.NGAY_BVUVSS                              AS NGAY_BVUVSS,
    d.NGUNG_THEO_DOI,
    lstkn.NGAY_TIEM,
    lstkn.KHANG_NGUYEN_ID,
    lstkn.STT,
    lstkn.VGBSS_24H,
    lstkn.STT_VGB
  FROM DOI_TUONG_2 d
  LEFT JOIN LICH_SU_TIEM_KHANG_NGUYEN lstkn
  ON d.DOI_TUONG_2_ID = lstkn.DOI_TUONG_ID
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
                                WHERE d.IS_ACTIVE       = " + (short)0 + " AND d.DOI_TUONG_2_ID IN :LST_DOI_TUONG_ID  ";

            // LINQ GroupBy keeps groups in the order their first row appears, so the returned list
            // is also ordered newest birth date first. The order of one person's history rows is
            // not set by this clause.
            sql += " order by d.NGAY_SINH DESC ";

            // Dapper expands an enumerable parameter used after IN into one bind parameter per
            // element. This is why the list is passed as-is and not joined into the SQL text.
            var dataDT = new DynamicParameters();
            dataDT.Add("LST_DOI_TUONG_ID", Lst_DoiTuong);

            var lstSLTKN = new List<SoTiemChungA2KhangNguyenBO>();
            // Query comes from the GenericBussiness base class and maps the columns by their
            // aliases onto SoTiemChungA2KhangNguyenBO. At this point each object holds the person
            // data plus one history row.
            lstSLTKN = Query<SoTiemChungA2KhangNguyenBO>(sql, dataDT).ToList();
            // The key is an anonymous type, so groups are formed by comparing every listed value.
            // All these columns come from the same DOI_TUONG_2 row and its joins, so each person
            // id gives exactly one group. History columns are left out of the key on purpose, so a
            // person's injections fall into that person's group.
            var lstSLTKNGrToDoiTuong = lstSLTKN.GroupBy(z => new { z.DOI_TUONG_ID, z.HO_TEN, z.MA_DOI_TUONG, z.NGAY_SINH, z.GIOI_TINH, z.HO_TEN_ME, z.HO_TEN_BO, z.HO_TEN_NGUOI_BAO_HO, z.DIEN_THOAI_ME, z.DIEN_THOAI_BO, z.DIEN_THOAI_NGUOI_BAO_HO, z.NGUOI_CHAM_SOC, z.DIA_CHI, z.TEN_TINH, z.TEN_HUYEN, z.TEN_XA, z.TEN_THON_AP, z.DIA_CHI_DANG_KY, z.TEN_TINH_DANG_KY, z.TEN_HUYEN_DANG_KY, z.TEN_XA_DANG_KY, z.TEN_THON_AP_DANG_KY, z.TCDD, z.NGAY_TCDD, z.DU_MUI_BAI_LIET, z.NGAY_DMBL, z.SO_MUI_UV_ME_TIEM, z.BAO_VE_UVSS, z.NGAY_BVUVSS, z.NGUNG_THEO_DOI });
            // Holds one result per person, added in group order.
            var lstRE = new List<SoTiemChungA2KhangNguyenBO>();

            foreach (var sltknItem in lstSLTKNGrToDoiTuong)
            {
                // Only the person fields are copied from the key. Every dose slot starts unset and
                // is filled only by the matching history rows below.
                var reItem = new SoTiemChungA2KhangNguyenBO
                {
                    DOI_TUONG_ID = sltknItem.Key.DOI_TUONG_ID,
                    HO_TEN = sltknItem.Key.HO_TEN,
                    MA_DOI_TUONG = sltknItem.Key.MA_DOI_TUONG,
                    NGAY_SINH = sltknItem.Key.NGAY_SINH,
                    GIOI_TINH = sltknItem.Key.GIOI_TINH,
                    HO_TEN_ME = sltknItem.Key.HO_TEN_ME,
                    HO_TEN_BO = sltknItem.Key.HO_TEN_BO,
                    HO_TEN_NGUOI_BAO_HO = sltknItem.Key.HO_TEN_NGUOI_BAO_HO,
                    DIEN_THOAI_NGUOI_BAO_HO = sltknItem.Key.DIEN_THOAI_NGUOI_BAO_HO,
                    DIEN_THOAI_ME = sltknItem.Key.DIEN_THOAI_ME,
                    DIEN_THOAI_BO = sltknItem.Key.DIEN_THOAI_BO,
                    NGUOI_CHAM_SOC = sltknItem.Key.NGUOI_CHAM_SOC,
                    DIA_CHI = sltknItem.Key.DIA_CHI,
                    TEN_TINH = sltknItem.Key.TEN_TINH,
                    TEN_HUYEN = sltknItem.Key.TEN_HUYEN,
                    TEN_XA = sltknItem.Key.TEN_XA,
                    TEN_THON_AP = sltknItem.Key.TEN_THON_AP,
                    DIA_CHI_DANG_KY = sltknItem.Key.DIA_CHI_DANG_KY,
                    TEN_TINH_DANG_KY = sltknItem.Key.TEN_TINH_DANG_KY,
                    TEN_HUYEN_DANG_KY = sltknItem.Key.TEN_HUYEN_DANG_KY,
                    TEN_XA_DANG_KY = sltknItem.Key.TEN_XA_DANG_KY,
                    TEN_THON_AP_DANG_KY = sltknItem.Key.TEN_THON_AP_DANG_KY,
                    SO_MUI_UV_ME_TIEM = sltknItem.Key.SO_MUI_UV_ME_TIEM,
                    TCDD = sltknItem.Key.TCDD,
                    NGAY_TCDD = sltknItem.Key.NGAY_TCDD,
                    DU_MUI_BAI_LIET = sltknItem.Key.DU_MUI_BAI_LIET,
                    NGAY_DMBL = sltknItem.Key.NGAY_DMBL,
                    BAO_VE_UVSS = sltknItem.Key.BAO_VE_UVSS,
                    NGAY_BVUVSS = sltknItem.Key.NGAY_BVUVSS,
                    NGUNG_THEO_DOI = sltknItem.Key.NGUNG_THEO_DOI
                };


                // When two rows map to the same slot, the row seen last wins. Rows are not sorted
                // by dose or date within a group, so which row that is depends on the order the
                // database returns them.
                foreach (var itemSLTKN in sltknItem)
                {
                    // A null antigen id comes from the LEFT JOIN for a person with no history.
                    // That person is still added, with all dose slots empty.
                    if (itemSLTKN.KHANG_NGUYEN_ID != null)
                    {
                        switch (Convert.ToInt32(itemSLTKN.KHANG_NGUYEN_ID))
                        {
                            case 3: //VIÊM GAN B
                                // VGBSS_24H picks the before-24h or after-24h slot. Any value
                                // other than 0 or 1 fills neither. This check is separate from the
                                // STT chain below, so one row can fill both a VGBSS slot and a
                                // VGB_n slot.
                                if (itemSLTKN.VGBSS_24H == 0)
                                {
                                    reItem.VGBSS_TRUOC_24H = itemSLTKN.NGAY_TIEM;
                                }
                                else if (itemSLTKN.VGBSS_24H == 1)
                                {
                                    reItem.VGBSS_SAU_24H = itemSLTKN.NGAY_TIEM;
                                }

                                // Doses 1 to 3 each have their own slot, and every higher dose
                                // shares VGB_4_PLUS. For example, with rows of STT 4 and 5,
                                // VGB_4_PLUS ends with the date of whichever row comes last. An
                                // STT of 0 or below fills nothing.
                                if (Convert.ToInt32(itemSLTKN.STT) == 1)
                                {
                                    reItem.VGB_1 = itemSLTKN.NGAY_TIEM;
                                }
                                else if (Convert.ToInt32(itemSLTKN.STT) == 2)
                                {
                                    reItem.VGB_2 = itemSLTKN.NGAY_TIEM;
                                }
                                else if (Convert.ToInt32(itemSLTKN.STT) == 3)
                                {
                                    reItem.VGB_3 = itemSLTKN.NGAY_TIEM;
                                }
                                else if (Convert.ToInt32(itemSLTKN.STT) > 3)
                                {
                                    reItem.VGB_4_PLUS = itemSLTKN.NGAY_TIEM;
                                }
                                break;
                            // Only the first dose is recorded for this antigen. Any later dose
                            // numbers are dropped.
                            case 270: //LAO
                                if (Convert.ToInt32(itemSLTKN.STT) == 1)
                                {
                                    reItem.LAO = itemSLTKN.NGAY_TIEM;
                                }
                                break;
                            case 5: //BẠCH HẦU
                                // Four slots are kept here. A fifth or later dose is not stored
                                // anywhere.
                                if (Convert.ToInt32(itemSLTKN.STT) == 1)
                                {
                                    reItem.BACH_HAU_1 = itemSLTKN.NGAY_TIEM;
                                }
                                else if (Convert.ToInt32(itemSLTKN.STT) == 2)
                                {
                                    reItem.BACH_HAU_2 = itemSLTKN.NGAY_TIEM;
                                }
                                else if (Convert.ToInt32(itemSLTKN.STT) == 3)
                                {
                                    reItem.BACH_HAU_3 = itemSLTKN.NGAY_TIEM;
                                }
                                else if (Convert.ToInt32(itemSLTKN.STT) == 4)
                                {
                                    reItem.BACH_HAU_4 = itemSLTKN.NGAY_TIEM;
                                }
                                break;
                            case 290: //HO GÀ
                                // Same four-slot pattern as the block above. STT values outside 1
                                // to 4 are ignored.
                                if (Convert.ToInt32(itemSLTKN.STT) == 1)
                                {
                                    reItem.HO_GA_1 = itemSLTKN.NGAY_TIEM;
                                }
                                else if (Convert.ToInt32(itemSLTKN.STT) == 2)
                                {
                                    reItem.HO_GA_2 = itemSLTKN.NGAY_TIEM;
                                }
                                else if (Convert.ToInt32(itemSLTKN.STT) == 3)
                                {
                                    reItem.HO_GA_3 = itemSLTKN.NGAY_TIEM;
                                }
                                else if (Convert.ToInt32(itemSLTKN.STT) == 4)
                                {
                                    reItem.HO_GA_4 = itemSLTKN.NGAY_TIEM;
                                }
                                break;
                            case 291: //UỐN VÁN
                                // Same four-slot pattern again, writing to the UON_VAN fields.
                                if (Convert.ToInt32(itemSLTKN.STT) == 1)
                                {
                                    reItem.UON_VAN_1 = itemSLTKN.NGAY_TIEM;
                                }
                                else if (Convert.ToInt32(itemSLTKN.STT) == 2)
                                {
                                    reItem.UON_VAN_2 = itemSLTKN.NGAY_TIEM;
                                }
                                else if (Convert.ToInt32(itemSLTKN.STT) == 3)
                                {
                                    reItem.UON_VAN_3 = itemSLTKN.NGAY_TIEM;
                                }
                                else if (Convert.ToInt32(itemSLTKN.STT) == 4)
                                {
                                    reItem.UON_VAN_4 = itemSLTKN.NGAY_TIEM;
                                }
                                break;
                            case 2: //BẠI LIỆT
                                // Only three slots exist for this antigen, so a fourth dose is
                                // dropped.
                                if (Convert.ToInt32(itemSLTKN.STT) == 1)
                                {
                                    reItem.BAI_LIET_1 = itemSLTKN.NGAY_TIEM;
                                }
                                else if (Convert.ToInt32(itemSLTKN.STT) == 2)
                                {
                                    reItem.BAI_LIET_2 = itemSLTKN.NGAY_TIEM;
                                }
                                else if (Convert.ToInt32(itemSLTKN.STT) == 3)
                                {
                                    reItem.BAI_LIET_3 = itemSLTKN.NGAY_TIEM;
                                }
                                break;
                            case 172: //Hib
                                // Three slots as well. Higher dose numbers are ignored.
                                if (Convert.ToInt32(itemSLTKN.STT) == 1)
                                {
                                    reItem.HIB_1 = itemSLTKN.NGAY_TIEM;
                                }
                                else if (Convert.ToInt32(itemSLTKN.STT) == 2)
                                {
                                    reItem.HIB_2 = itemSLTKN.NGAY_TIEM;
                                }
                                else if (Convert.ToInt32(itemSLTKN.STT) == 3)
                                {
                                    reItem.HIB_3 = itemSLTKN.NGAY_TIEM;
                                }
                                break;
                            case 8:
                                // Two slots. Any dose number other than 1 or 2 is ignored.
                                if (Convert.ToInt32(itemSLTKN.STT) == 1)
                                {
                                    reItem.SOI_1 = itemSLTKN.NGAY_TIEM;
                                }
                                else if (Convert.ToInt32(itemSLTKN.STT) == 2)
                                {
                                    reItem.SOI_2 = itemSLTKN.NGAY_TIEM;
                                }
                                break;
                            case 176:
                                // Only dose 1 is kept, in a field that has no dose number.
                                if (Convert.ToInt32(itemSLTKN.STT) == 1)
                                {
                                    reItem.RUBELLA = itemSLTKN.NGAY_TIEM;
                                }
                                break;
                            case 9:
                                // The helper sends a query for every history row with antigen 9,
                                // so a person with three such rows causes three database round
                                // trips. When it returns true, dose numbers move one slot later
                                // and VNNB_1 stays empty. For example, STT 1 goes to VNNB_2 and
                                // STT 2 to VNNB_3.
                                if (KiemTraDoiTuongTiemMuiVNNBMui1CoPhaiImojevkhong(reItem.DOI_TUONG_ID)) //VIÊM NÃO
                                {
                                    // In this branch an STT of 3 or more has no slot and is
                                    // dropped.
                                    if (Convert.ToInt32(itemSLTKN.STT) == 1)
                                    {
                                        reItem.VNNB_2 = itemSLTKN.NGAY_TIEM;
                                    }
                                    else if (Convert.ToInt32(itemSLTKN.STT) == 2)
                                    {
                                        reItem.VNNB_3 = itemSLTKN.NGAY_TIEM;
                                    }
                                }
                                else
                                {
                                    // When the helper returns false, STT 1 to 3 map directly to
                                    // VNNB_1 to VNNB_3.
                                    if (Convert.ToInt32(itemSLTKN.STT) == 1)
                                    {
                                        reItem.VNNB_1 = itemSLTKN.NGAY_TIEM;
                                    }
                                    else if (Convert.ToInt32(itemSLTKN.STT) == 2)
                                    {
                                        reItem.VNNB_2 = itemSLTKN.NGAY_TIEM;
                                    }
                                    else if (Convert.ToInt32(itemSLTKN.STT) == 3)
                                    {
                                        reItem.VNNB_3 = itemSLTKN.NGAY_TIEM;
                                    }
                                }
                                break;
                            case 6: //TA
                                // Two slots for this antigen. Higher doses are ignored.
                                if (Convert.ToInt32(itemSLTKN.STT) == 1)
                                {
                                    reItem.TA_1 = itemSLTKN.NGAY_TIEM;
                                }
                                else if (Convert.ToInt32(itemSLTKN.STT) == 2)
                                {
                                    reItem.TA_2 = itemSLTKN.NGAY_TIEM;
                                }
                                break;
                            case 13: //THƯƠNG HÀN
                                // Only the first dose is stored.
                                if (Convert.ToInt32(itemSLTKN.STT) == 1)
                                {
                                    reItem.THUONG_HAN = itemSLTKN.NGAY_TIEM;
                                }
                                break;
                            // Antigen ids not listed above add nothing to the record, but the
                            // person is still returned.
                            default:
                                break;
                        }
                    }
                }
                // Runs once per group, so the list holds exactly one entry per person that the
                // query returned.
                lstRE.Add(reItem);
            }
            // If the query returns no rows, the result is an empty list, not null.
            return lstRE;

        }

        /// <summary>
        /// Returns true when this person has at least one history record where antigen 9 has STT 1
        /// and the parent injection's vacxin_id is 171. The caller uses this to shift antigen 9
        /// dose slots.
        /// </summary>
        private bool KiemTraDoiTuongTiemMuiVNNBMui1CoPhaiImojevkhong(decimal doiTuongId)
        {
            // The vaccine id is stored on Lich_Su_Tiem_2 while the antigen and dose number are on
            // the antigen history table, so the two are joined on lich_su_tiem_id. All filter
            // values except the person id are literals in the SQL text.
            var sql = @" SELECT lst.lich_su_tiem_id FROM Lich_Su_Tiem_2 lst 
                                JOIN lich_su_tiem_khang_nguyen lstkn on lst.lich_su_tiem_id = lstkn.lich_su_tiem_id
                                where lstkn.khang_nguyen_id = 9 and lstkn.stt = 1 and lst.vacxin_id = 171
                                and lst.doi_tuong_id = :doiTuongId ";

            // The person id is bound as a parameter, not written into the SQL string.
            var data = new DynamicParameters();
            data.Add("doiTuongId", doiTuongId);

            // Count() reads every matching id, but only whether there is at least one matters.
            // Zero rows gives false, and one or more gives true.
            if (Query<decimal>(sql, data).Count() <= 0)
            {
                return false;
            }

            return true;
        }
    }
}
