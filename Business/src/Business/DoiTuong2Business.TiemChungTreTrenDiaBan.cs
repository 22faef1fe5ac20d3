/*
 * Builds two vaccination registers for children in an area from the DOI_TUONG_2 table, each by
 * composing an Oracle SQL string, appending the text returned by BuildQueryBySearchCondition along
 * with a shared Dapper DynamicParameters, and running it through the inherited Query method. The
 * first method fetches one row per child per antigen dose, groups those rows back into one object
 * per child in memory, and spreads each dose date into a field chosen by antigen and dose number.
 * The second does its pivoting in SQL: it turns OPV and IPV history rows into day-first date
 * strings and folds them into one row per child code. Both read only children whose IS_ACTIVE is 0
 * and whose registered province, district and commune all resolve through inner joins.
 */
using Business.CommonBusiness;
using Dapper;
using Model.TCMR;
using System.Collections.Generic;
using System.Linq;
using Oracle.ManagedDataAccess.Client;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Returns one SoTiemChungA2KhangNguyenBO per child, in the query's birth-date-descending
        /// order, with the child's details and one date per recognised antigen dose slot. A child
        /// with no dose history still appears, with every dose field left at its default, because
        /// the history table is left-joined.
        /// </summary>
        public List<SoTiemChungA2KhangNguyenBO> LayDanhSachTiemChungTreTrenDiaBan(SearchDoiTuongBO searchBO, UserInfoBO userInfo)
        {
			// The left join to LICH_SU_TIEM_KHANG_NGUYEN yields one row per dose record, so a
			// child with five doses comes back as five rows that repeat the same personal and
			// address columns; the grouping below relies on that repetition. Current-address
			// lookups are left joins and may come back null, while the registered province,
			// district and commune are inner joins, so a child missing any of those three is
			// dropped. The text ends with a space so the appended search clause does not run into
			// the 0.
			string query = @"SELECT INITCAP(d.HO_TEN) AS HO_TEN,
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
                                  d.TIEM_CHUNG_DAY_DU   AS TCDD,
                                  d.DU_MUI_BAI_LIET,
                                  d.SO_MUI_UVSS_ME_TIEM AS SO_MUI_UV_ME_TIEM,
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

                                LEFT JOIN DAN_TOC dtoc
                                ON d.DAN_TOC_ID = dtoc.DAN_TOC_ID

                                WHERE d.IS_ACTIVE       = 0 ";
            // The same parameter object goes to BuildQueryBySearchCondition and then to Query, so
            // any values the appended clause binds travel with the statement.
            var dynamicParameters = new DynamicParameters();
            query += BuildQueryBySearchCondition(searchBO, dynamicParameters, userInfo);
            // The leading space keeps ORDER BY apart from the appended clause. Sorting is by birth
            // date only, so the order of one child's dose rows is not fixed by the query.
            query += " order by d.NGAY_SINH DESC";
            List<SoTiemChungA2KhangNguyenBO> result = new List<SoTiemChungA2KhangNguyenBO>();
            // Groups the flat rows by every child column at once; an anonymous-type key compares
            // all its members by value, nulls included, so rows share a group only when every one
            // of them matches. LINQ GroupBy yields groups in order of first appearance, which
            // keeps the youngest child first.
            var temp = this.Query<SoTiemChungA2KhangNguyenBO>(query,
            dynamicParameters).ToList()
            .GroupBy(z => new
            {
                z.HO_TEN,
                z.MA_DOI_TUONG,
                z.NGAY_SINH,
                z.GIOI_TINH,
                z.HO_TEN_ME,
                z.HO_TEN_BO,
                z.HO_TEN_NGUOI_BAO_HO,
                z.DIEN_THOAI_ME,
                z.DIEN_THOAI_BO,
                z.DIEN_THOAI_NGUOI_BAO_HO,
                z.NGUOI_CHAM_SOC,
                z.DIA_CHI,
                z.TEN_TINH,
                z.TEN_HUYEN,
                z.TEN_XA,
                z.TEN_THON_AP,
                z.TEN_DAN_TOC,
                z.DIA_CHI_DANG_KY,
                z.TEN_TINH_DANG_KY,
                z.TEN_HUYEN_DANG_KY,
                z.TEN_XA_DANG_KY,
                z.TEN_THON_AP_DANG_KY,
                z.TCDD,
                z.DU_MUI_BAI_LIET,
                z.SO_MUI_UV_ME_TIEM,
            });
            // Each group becomes one result object: the key supplies the child-level fields and
            // the group's rows supply the doses.
            foreach (var g in temp)
            {
                // Only key fields are copied here, so every dose field starts unset and is filled
                // solely by the loop below.
                var tmp = new SoTiemChungA2KhangNguyenBO
                {
                    HO_TEN = g.Key.HO_TEN,
                    MA_DOI_TUONG = g.Key.MA_DOI_TUONG,
                    NGAY_SINH = g.Key.NGAY_SINH,
                    GIOI_TINH = g.Key.GIOI_TINH,
                    HO_TEN_ME = g.Key.HO_TEN_ME,
                    HO_TEN_BO = g.Key.HO_TEN_BO,
                    HO_TEN_NGUOI_BAO_HO = g.Key.HO_TEN_NGUOI_BAO_HO,
                    DIEN_THOAI_NGUOI_BAO_HO = g.Key.DIEN_THOAI_NGUOI_BAO_HO,
                    DIEN_THOAI_ME = g.Key.DIEN_THOAI_ME,
                    DIEN_THOAI_BO = g.Key.DIEN_THOAI_BO,
                    NGUOI_CHAM_SOC = g.Key.NGUOI_CHAM_SOC,
                    DIA_CHI = g.Key.DIA_CHI,
                    TEN_TINH = g.Key.TEN_TINH,
                    TEN_HUYEN = g.Key.TEN_HUYEN,
                    TEN_XA = g.Key.TEN_XA,
                    TEN_THON_AP = g.Key.TEN_THON_AP,
                    TEN_DAN_TOC = g.Key.TEN_DAN_TOC,
                    DIA_CHI_DANG_KY = g.Key.DIA_CHI_DANG_KY,
                    TEN_TINH_DANG_KY = g.Key.TEN_TINH_DANG_KY,
                    TEN_HUYEN_DANG_KY = g.Key.TEN_HUYEN_DANG_KY,
                    TEN_XA_DANG_KY = g.Key.TEN_XA_DANG_KY,
                    TEN_THON_AP_DANG_KY = g.Key.TEN_THON_AP_DANG_KY,
                    SO_MUI_UV_ME_TIEM = g.Key.SO_MUI_UV_ME_TIEM,
                    TCDD = g.Key.TCDD,
                    DU_MUI_BAI_LIET = g.Key.DU_MUI_BAI_LIET,
                };
                // Walks every dose row of the child. When two rows land in the same slot, the
                // later one overwrites the earlier, and since the query does not order rows within
                // a child, which one wins is not fixed.
                foreach (var item in g)
                {
                    // A null antigen id is the placeholder row the left join produces for a child
                    // with no dose history; it is skipped, leaving that child with no dates.
                    if (item.KHANG_NGUYEN_ID.HasValue)
                    {
                        // Antigen ids that match none of the cases fall through the switch and are
                        // ignored.
                        switch (item.KHANG_NGUYEN_ID.Value)
                        {
                            // The minimum is recomputed for every hepatitis B row of the child and
                            // comes out the same each time; with doses on 2 January and 30 January
                            // it is 2 January.
                            case (int)TYPE_OF_KHANG_NGUYEN.VGBSS_VIEM_GAN_B:
                                // VGBSS takes the child's earliest hepatitis B dose, the birth dose.
                                tmp.VGBSS = g.Where(k => k.KHANG_NGUYEN_ID == item.KHANG_NGUYEN_ID).Min(k => k.NGAY_TIEM);
                                // VGBSS_24H picks the timing slot: 0 fills VGBSS_TRUOC_24H, 1
                                // fills VGBSS_SAU_24H, and any other value, null included, fills
                                // neither. This test is independent of the STT test below, so one
                                // row can set both a timing slot and a numbered slot.
                                if (item.VGBSS_24H == 0)
                                {
                                    tmp.VGBSS_TRUOC_24H = item.NGAY_TIEM;
                                }
                                else if (item.VGBSS_24H == 1)
                                {
                                    tmp.VGBSS_SAU_24H = item.NGAY_TIEM;
                                }
                                // The numbered hepatitis B slots compare STT with the literals 1
                                // to 3. A null STT becomes 0 and lands in no numbered slot, and
                                // any number above 3, say 5, goes to VGB_4_PLUS.
                                if ((item.STT ?? 0) == 1)
                                {
                                    tmp.VGB_1 = item.NGAY_TIEM;
                                }
                                else if ((item.STT ?? 0) == 2)
                                {
                                    tmp.VGB_2 = item.NGAY_TIEM;
                                }
                                else if ((item.STT ?? 0) == 3)
                                {
                                    tmp.VGB_3 = item.NGAY_TIEM;
                                }
                                else if ((item.STT ?? 0) > 3)
                                {
                                    tmp.VGB_4_PLUS = item.NGAY_TIEM;
                                }
                                break;
                            // Only the first dose is kept for LAO; rows with any other STT are
                            // read and dropped.
                            case (int)TYPE_OF_KHANG_NGUYEN.LAO:
                                if ((item.STT ?? 0) == (int)TYPE_OF_STT_MUI.Mui_1)
                                {
                                    tmp.LAO = item.NGAY_TIEM;
                                }
                                break;
                            // BACH_HAU has four slots: doses one to three by number, and
                            // everything past Mui_3 in BACH_HAU_4, where several later doses
                            // overwrite one another.
                            case (int)TYPE_OF_KHANG_NGUYEN.BACH_HAU:
                                if ((item.STT ?? 0) == (int)TYPE_OF_STT_MUI.Mui_1)
                                {
                                    tmp.BACH_HAU_1 = item.NGAY_TIEM;
                                }
                                else if ((item.STT ?? 0) == (int)TYPE_OF_STT_MUI.Mui_2)
                                {
                                    tmp.BACH_HAU_2 = item.NGAY_TIEM;
                                }
                                else if ((item.STT ?? 0) == (int)TYPE_OF_STT_MUI.Mui_3)
                                {
                                    tmp.BACH_HAU_3 = item.NGAY_TIEM;
                                }
                                else if ((item.STT ?? 0) > (int)TYPE_OF_STT_MUI.Mui_3)
                                {
                                    tmp.BACH_HAU_4 = item.NGAY_TIEM;
                                }
                                break;
                            // HO_GA uses the same four-slot layout as BACH_HAU, with later doses
                            // sharing HO_GA_4.
                            case (int)TYPE_OF_KHANG_NGUYEN.HO_GA:
                                if ((item.STT ?? 0) == (int)TYPE_OF_STT_MUI.Mui_1)
                                {
                                    tmp.HO_GA_1 = item.NGAY_TIEM;
                                }
                                else if ((item.STT ?? 0) == (int)TYPE_OF_STT_MUI.Mui_2)
                                {
                                    tmp.HO_GA_2 = item.NGAY_TIEM;
                                }
                                else if ((item.STT ?? 0) == (int)TYPE_OF_STT_MUI.Mui_3)
                                {
                                    tmp.HO_GA_3 = item.NGAY_TIEM;
                                }
                                else if ((item.STT ?? 0) > (int)TYPE_OF_STT_MUI.Mui_3)
                                {
                                    tmp.HO_GA_4 = item.NGAY_TIEM;
                                }
                                break;
                            // The last UON_VAN slot takes any STT of Mui_4 or more; a null STT,
                            // read as 0, matches none of the branches.
                            case (int)TYPE_OF_KHANG_NGUYEN.UON_VAN:
                                if ((item.STT ?? 0) == (int)TYPE_OF_STT_MUI.Mui_1)
                                {
                                    tmp.UON_VAN_1 = item.NGAY_TIEM;
                                }
                                else if ((item.STT ?? 0) == (int)TYPE_OF_STT_MUI.Mui_2)
                                {
                                    tmp.UON_VAN_2 = item.NGAY_TIEM;
                                }
                                else if ((item.STT ?? 0) == (int)TYPE_OF_STT_MUI.Mui_3)
                                {
                                    tmp.UON_VAN_3 = item.NGAY_TIEM;
                                }
                                else if ((item.STT ?? 0) >= (int)TYPE_OF_STT_MUI.Mui_4)
                                {
                                    tmp.UON_VAN_4 = item.NGAY_TIEM;
                                }
                                break;
                            // HIB has three slots, the third taking Mui_3 and every later dose.
                            case (int)TYPE_OF_KHANG_NGUYEN.HIB:
                                if ((item.STT ?? 0) == (int)TYPE_OF_STT_MUI.Mui_1)
                                {
                                    tmp.HIB_1 = item.NGAY_TIEM;
                                }
                                else if ((item.STT ?? 0) == (int)TYPE_OF_STT_MUI.Mui_2)
                                {
                                    tmp.HIB_2 = item.NGAY_TIEM;
                                }
                                else if ((item.STT ?? 0) >= (int)TYPE_OF_STT_MUI.Mui_3)
                                {
                                    tmp.HIB_3 = item.NGAY_TIEM;
                                }
                                break;
                            // BAI_LIET keeps doses one to three only; a fourth or later dose
                            // matches no branch and is not recorded, while the DU_MUI_BAI_LIET
                            // flag comes straight from the query.
                            case (int)TYPE_OF_KHANG_NGUYEN.BAI_LIET:
                                if ((item.STT ?? 0) == (int)TYPE_OF_STT_MUI.Mui_1)
                                {
                                    tmp.BAI_LIET_1 = item.NGAY_TIEM;
                                }
                                else if ((item.STT ?? 0) == (int)TYPE_OF_STT_MUI.Mui_2)
                                {
                                    tmp.BAI_LIET_2 = item.NGAY_TIEM;
                                }
                                else if ((item.STT ?? 0) == (int)TYPE_OF_STT_MUI.Mui_3)
                                {
                                    tmp.BAI_LIET_3 = item.NGAY_TIEM;
                                }
                                break;
                            // SOI splits into the first dose and everything after it, so with
                            // doses numbered 1, 2 and 3 both later doses write SOI_2 and the one
                            // read last stays.
                            case (int)TYPE_OF_KHANG_NGUYEN.SOI:
                                if ((item.STT ?? 0) == (int)TYPE_OF_STT_MUI.Mui_1)
                                {
                                    tmp.SOI_1 = item.NGAY_TIEM;
                                }
                                else if ((item.STT ?? 0) > (int)TYPE_OF_STT_MUI.Mui_1)
                                {
                                    tmp.SOI_2 = item.NGAY_TIEM;
                                }
                                break;
                            // RUBELLA follows the SOI pattern: the first dose in RUBELLA, any
                            // later dose in RUBELLA_2.
                            case (int)TYPE_OF_KHANG_NGUYEN.RUBELLA:
                                if ((item.STT ?? 0) == (int)TYPE_OF_STT_MUI.Mui_1)
                                {
                                    tmp.RUBELLA = item.NGAY_TIEM;
                                }
                                else if ((item.STT ?? 0) > (int)TYPE_OF_STT_MUI.Mui_1)
                                {
                                    tmp.RUBELLA_2 = item.NGAY_TIEM;
                                }
                                break;
                            case (int)TYPE_OF_KHANG_NGUYEN.VIEM_NAO_NHAT_BAN:
                                // Japanese encephalitis fills the VNNB_1 to VNNB_3 fields, and doses
                                // above the second all go to VNNB_3.
                                if ((item.STT ?? 0) == (int)TYPE_OF_STT_MUI.Mui_1)
                                {
                                    tmp.VNNB_1 = item.NGAY_TIEM;
                                }
                                else if ((item.STT ?? 0) == (int)TYPE_OF_STT_MUI.Mui_2)
                                {
                                    tmp.VNNB_2 = item.NGAY_TIEM;
                                }
                                else if ((item.STT ?? 0) > (int)TYPE_OF_STT_MUI.Mui_2)
                                {
                                    tmp.VNNB_3 = item.NGAY_TIEM;
                                }
                                break;

                        }
                    }
                }
                // Objects are added in group order, so the list keeps the query's birth-date
                // order.
                result.Add(tmp);
            }
            // When the query returns no rows there are no groups, and the list comes back empty
            // rather than null.
            return result;
        }

        /// <summary>
        /// Returns one SoTiemChungOPVIPV per child code, each of the eight OPV and IPV columns
        /// holding a dd/MM/yyyy string or null. The pivot happens in Oracle: each history row
        /// writes its date into one column by dose order, and the outer GROUP BY with MAX folds a
        /// child's rows into one.
        /// </summary>
        public List<SoTiemChungOPVIPV> LayDanhSachTiemChungOPVIPVTreTrenDiaBan(SearchDoiTuongBO searchBO, UserInfoBO userInfo)
        {
            DynamicParameters dynamicParameters = new DynamicParameters();
            // First branch of the UNION ALL, reading LICH_SU_TIEM_2. A dose with thu_tu_mui_tiem 2
            // on 15 March 2020 becomes OPV2 = '15/03/2020', and order 5 goes to OPV4. The WHERE
            // tests columns of the left-joined lst, so a child with no record passing those
            // filters yields no row from this branch. In Oracle the '' literals are NULL, which is
            // what lets MAX in the outer query skip them and keep the real date.
            var query = @" SELECT x.MA_DOI_TUONG,
                                          MAX(OPV1) as OPV_1,
                                          MAX(OPV2) as OPV_2,
                                          MAX(OPV3) as OPV_3,
                                          MAX(OPV4) as OPV_4,
                                          MAX(IPV1) as IPV_1,
                                          MAX(IPV2) as IPV_2,
                                          MAX(IPV3) as IPV_3,
                                          MAX(IPV4) as IPV_4
                                        FROM
                                          (SELECT d.MA_DOI_TUONG,
                                            (
                                            CASE
                                              WHEN lst.thu_tu_mui_tiem = 1
                                              THEN TO_CHAR(lst.ngay_tiem, 'dd/MM/yyyy')
                                              ELSE ''
                                            END) AS OPV1,
                                            (
                                            CASE
                                              WHEN lst.thu_tu_mui_tiem = 2
                                              THEN TO_CHAR(lst.ngay_tiem, 'dd/MM/yyyy')
                                              ELSE ''
                                            END) AS OPV2,
                                            (
                                            CASE
                                              WHEN lst.thu_tu_mui_tiem = 3
                                              THEN TO_CHAR(lst.ngay_tiem, 'dd/MM/yyyy')
                                              ELSE ''
                                            END) AS OPV3,
                                            (
                                            CASE
                                              WHEN lst.thu_tu_mui_tiem > 3
                                              THEN TO_CHAR(lst.ngay_tiem, 'dd/MM/yyyy')
                                              ELSE ''
                                            END) AS OPV4,
                                            ''   AS IPV1,
                                            ''   AS IPV2,
                                            ''   AS IPV3,
                                            ''   AS IPV4
                                          FROM DOI_TUONG_2 d
                                          LEFT JOIN LICH_SU_TIEM_2 lst
                                          ON d.DOI_TUONG_2_ID = lst.DOI_TUONG_ID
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
                                          ON d.DAN_TOC_ID   = dtoc.DAN_TOC_ID
                                          WHERE d.IS_ACTIVE = 0
                                          AND lst.IS_ACTIVE = 0
                                          AND lst.TRANG_THAI_MUI_TIEM = 2
                                          AND lst.VACXIN_ID = 4 ";
            // The search clause is appended after this branch's own filters, so it restricts only
            // this branch; the trailing space before it keeps the SQL tokens apart.
            query += BuildQueryBySearchCondition(searchBO, dynamicParameters, userInfo);
            // Second branch, reading LICH_SU_IPV with the OPV columns blanked. Its WHERE filters
            // only the child, so every child that passes yields at least one row here, all NULL
            // when it has no IPV history; that keeps children without any OPV record in the final
            // list.
            query += @" UNION ALL
                                          SELECT d.MA_DOI_TUONG,
                                            '' AS OPV1,
                                            '' AS OPV2,
                                            '' AS OPV3,
                                            '' AS OPV4,
                                            (
                                            CASE
                                              WHEN lst.thu_tu_mui_tiem = 1
                                              THEN TO_CHAR(lst.ngay_tiem, 'dd/MM/yyyy')
                                              ELSE ''
                                            END) AS IPV1,
                                            (
                                            CASE
                                              WHEN lst.thu_tu_mui_tiem = 2
                                              THEN TO_CHAR(lst.ngay_tiem, 'dd/MM/yyyy')
                                              ELSE ''
                                            END) AS IPV2,
                                            (
                                            CASE
                                              WHEN lst.thu_tu_mui_tiem = 3
                                              THEN TO_CHAR(lst.ngay_tiem, 'dd/MM/yyyy')
                                              ELSE ''
                                            END) AS IPV3,
                                            (
                                            CASE
                                              WHEN lst.thu_tu_mui_tiem > 3
                                              THEN TO_CHAR(lst.ngay_tiem, 'dd/MM/yyyy')
                                              ELSE ''
                                            END) AS IPV4
                                          FROM DOI_TUONG_2 d
                                          LEFT JOIN LICH_SU_IPV lst
                                          ON d.DOI_TUONG_2_ID = lst.DOI_TUONG_ID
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
                                          ON d.DAN_TOC_ID   = dtoc.DAN_TOC_ID
                                          WHERE d.IS_ACTIVE = 0 ";
            // Called a second time with the same parameter object, so this branch gets its own
            // copy of the search text while both branches share one set of bound values.
            query += BuildQueryBySearchCondition(searchBO, dynamicParameters, userInfo);

            // Closes the derived table, naming it x even though x inside the branches is the XA
            // join; the scopes are separate. MAX compares strings, so if a child has two rows for
            // one slot the larger text wins: '20/12/2020' beats '05/01/2021' because the day comes
            // first.
            query += @" )x
                                        GROUP BY x.MA_DOI_TUONG
                                        ORDER BY x.MA_DOI_TUONG ";
            
            // Dapper maps MA_DOI_TUONG and OPV_1 through IPV_4 onto SoTiemChungOPVIPV by column
            // name, and the list follows the ORDER BY on the child code.
            return Query<SoTiemChungOPVIPV>(query, dynamicParameters).ToList();
        }
    }
}
