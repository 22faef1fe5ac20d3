/*
 * Builds one vaccination-register row per active DOI_TUONG_2 subject. A single SQL query joins
 * each subject to its antigen history rows and to place-name lookups. The flat result is then
 * grouped back into one object per subject. Each history row's NGAY_TIEM is copied into a
 * dose-specific property, chosen by KHANG_NGUYEN_ID and a dose number. Search filters come from
 * BuildQueryBySearchCondition, which appends SQL text and fills the DynamicParameters that the
 * same query later binds. The output keeps the query's NGAY_SINH descending order, because GroupBy
 * yields groups in the order their keys first appear.
 */
using System.Collections.Generic;
using System.Linq;
using Business.CommonBusiness;
using Dapper;
using Model.TCMR;

namespace Business.Business
{
    public partial class DoiTuong2Business: GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Returns one SoTiemChungA2KhangNguyenBO per distinct set of subject fields. Because the
        /// history table is LEFT JOINed, a subject with no history rows still appears, with every
        /// dose property left at its default. An empty list is returned when nothing matches.
        /// </summary>
        public List<SoTiemChungA2KhangNguyenBO> GetAllDoiTuongA21KhangNguyen(SearchDoiTuongBO searchBO, UserInfoBO userInfo)
        {
            // The LEFT JOIN to LICH_SU_TIEM_KHANG_NGUYEN produces one row per history record, or a
            // single row with null history columns. Residence lookups are LEFT JOINs, so missing
            // residence ids only leave names null. The registration province, district and commune
            // use inner JOINs, so a subject whose TINH_DANG_KY_ID, HUYEN_DANG_KY_ID or
            // XA_DANG_KY_ID is null or unmatched is excluded from the result. The (short)0
            // concatenates as "0", and the trailing space separates the appended search
            // conditions.
            string queryString = @"SELECT INITCAP(d.HO_TEN) AS HO_TEN,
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
                                  d.TIEM_CHUNG_DAY_DU   AS TCDD,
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

                                WHERE d.IS_ACTIVE       =" + (short) 0 + " ";

            // The parameter object must exist before BuildQueryBySearchCondition runs, because
            // that method adds values to it. The same instance is then passed to Query so the
            // placeholders it wrote are bound.
            DynamicParameters parameter = new DynamicParameters();
            queryString += this.BuildQueryBySearchCondition(searchBO, parameter, userInfo);
            // Appended after the search conditions because ORDER BY must be the last clause. It
            // sorts subjects only; rows within one subject have no fixed order.
            queryString += " order by d.NGAY_SINH DESC";


            var result = new List<SoTiemChungA2KhangNguyenBO>();

            // Materialised so that GroupBy works over the complete flat row set in memory.
            var lstData = Query<SoTiemChungA2KhangNguyenBO>(queryString, parameter).ToList();

            // Rows fall into one group only when all 23 listed fields are equal, since anonymous
            // types compare by every property. The subject id is not part of the key. Example: a
            // subject with three history rows gives three query rows with identical key fields, so
            // they form one group of three items.
            foreach (var item in lstData.GroupBy(z => new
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
                z.DIA_CHI_DANG_KY,
                z.TEN_TINH_DANG_KY,
                z.TEN_HUYEN_DANG_KY,
                z.TEN_XA_DANG_KY,
                z.TEN_THON_AP_DANG_KY,
                z.TCDD,
                z.SO_MUI_UV_ME_TIEM
                
            }))
            {
                // Only the identity and address fields come from the key. All dose-date properties
                // start unset and are filled by the loop below.
                var obje = new SoTiemChungA2KhangNguyenBO()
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
                    DIA_CHI_DANG_KY = item.Key.DIA_CHI_DANG_KY,
                    TEN_TINH_DANG_KY = item.Key.TEN_TINH_DANG_KY,
                    TEN_HUYEN_DANG_KY = item.Key.TEN_HUYEN_DANG_KY,
                    TEN_XA_DANG_KY = item.Key.TEN_XA_DANG_KY,
                    TEN_THON_AP_DANG_KY = item.Key.TEN_THON_AP_DANG_KY,
                    SO_MUI_UV_ME_TIEM = item.Key.SO_MUI_UV_ME_TIEM,
                    TCDD = item.Key.TCDD
                };

                // Each history row is routed to one property. If two rows share the same antigen
                // and dose number, the later one in the returned order overwrites the earlier one.
                // The SQL does not fix that order within a subject.
                foreach (var lichSu in item)
                {
                    // A null id means the LEFT JOIN found no history for this subject, so the row
                    // contributes only the key fields already copied.
                    if (lichSu.KHANG_NGUYEN_ID != null)
                    {
                        // An id with no matching case falls out of the switch and is ignored.
                        // Inside each case, a break placed within an if exits the whole switch, so
                        // at most one property is assigned per history row.
                        switch ((int)lichSu.KHANG_NGUYEN_ID)
                        {
                            //VGB
                            case 3:
                                // A non-null VGBSS_24H takes priority: the date goes to VGBSS and
                                // STT_VGB is not consulted. Example: VGBSS_24H set with STT_VGB =
                                // 1 fills only VGBSS, not VGB_1.
                                if (lichSu.VGBSS_24H != null)
                                {
                                    obje.VGBSS = lichSu.NGAY_TIEM;
                                    break;
                                }

                                // This case reads STT_VGB rather than STT. Only values 1 to 3 are
                                // placed; any other value sets nothing.
                                if (lichSu.STT_VGB == 1)
                                {
                                    obje.VGB_1 = lichSu.NGAY_TIEM;
                                    break;
                                }
                                if (lichSu.STT_VGB == 2)
                                {
                                    obje.VGB_2 = lichSu.NGAY_TIEM;
                                    break;
                                }
                                if (lichSu.STT_VGB == 3)
                                {
                                    obje.VGB_3 = lichSu.NGAY_TIEM;
                                    break;
                                }
                                break;
                            //Lao
                            case 270:
                                // Only dose 1 is recorded here; rows with any other STT are
                                // ignored.
                                if (lichSu.STT == 1)
                                    {
                                    obje.LAO = lichSu.NGAY_TIEM;
                                }
                                break;
                                //Bach hau
                            case 5:
                                // Doses 1 to 4 map to BACH_HAU_1 through BACH_HAU_4. An STT
                                // outside that range leaves every property unchanged.
                                if (lichSu.STT == 1)
                                {
                                    obje.BACH_HAU_1 = lichSu.NGAY_TIEM;
                                    break;
                                }
                                if (lichSu.STT == 2)
                                {
                                    obje.BACH_HAU_2 = lichSu.NGAY_TIEM;
                                    break;
                                }

                                if (lichSu.STT == 3)
                                {
                                    obje.BACH_HAU_3 = lichSu.NGAY_TIEM;
                                    break;
                                }

                                if (lichSu.STT == 4)
                                {
                                    obje.BACH_HAU_4 = lichSu.NGAY_TIEM;
                                    break;
                                }
                                break;
                                //Ho ga
                            case 290:
                                // Same four-dose mapping as the case above, into HO_GA_1 through
                                // HO_GA_4.
                                if (lichSu.STT == 1)
                                {
                                    obje.HO_GA_1 = lichSu.NGAY_TIEM;
                                    break;
                                }

                                if (lichSu.STT == 2)
                                {
                                    obje.HO_GA_2 = lichSu.NGAY_TIEM;
                                    break;
                                }

                                if (lichSu.STT == 3)
                                {
                                    obje.HO_GA_3 = lichSu.NGAY_TIEM;
                                    break;
                                }

                                if (lichSu.STT == 4)
                                {
                                    obje.HO_GA_4 = lichSu.NGAY_TIEM;
                                    break;
                                }
                                break;

                                //Uon van
                            case 291:
                                // Doses 1 to 4 map to UON_VAN_1 through UON_VAN_4; other STT
                                // values are dropped.
                                if (lichSu.STT == 1)
                                {
                                    obje.UON_VAN_1 = lichSu.NGAY_TIEM;
                                    break;
                                }

                                if (lichSu.STT == 2)
                                {
                                    obje.UON_VAN_2 = lichSu.NGAY_TIEM;
                                    break;
                                }

                                if (lichSu.STT == 3)
                                {
                                    obje.UON_VAN_3 = lichSu.NGAY_TIEM;
                                    break;
                                }

                                if (lichSu.STT == 4)
                                {
                                    obje.UON_VAN_4 = lichSu.NGAY_TIEM;
                                    break;
                                }
                                break;

                                //Bai liet
                            case 2:
                                // Only three doses have properties here, so a row with STT 4 or
                                // higher is not recorded.
                                if (lichSu.STT == 1)
                                {
                                    obje.BAI_LIET_1 = lichSu.NGAY_TIEM;
                                    break;
                                }
                                
                                if (lichSu.STT == 2)
                                {
                                    obje.BAI_LIET_2 = lichSu.NGAY_TIEM;
                                    break;
                                }
                                
                                if (lichSu.STT == 3)
                                {
                                    obje.BAI_LIET_3 = lichSu.NGAY_TIEM;
                                    break;
                                }

                                break;
                            // Doses 1 to 3 go to HIB_1 through HIB_3; any other STT sets nothing.
                            case 172:
                                if (lichSu.STT == 1)
                                {
                                    obje.HIB_1 = lichSu.NGAY_TIEM;
                                    break;
                                }
                                if (lichSu.STT == 2)
                                {
                                    obje.HIB_2 = lichSu.NGAY_TIEM;
                                    break;
                                }
                                if (lichSu.STT == 3)
                                {
                                    obje.HIB_3 = lichSu.NGAY_TIEM;
                                    break;
                                }

                                break;
                            //soi
                            case 8:
                                // Only two dose slots exist; a third or later dose row is
                                // discarded.
                                if (lichSu.STT == 1)
                                {
                                    obje.SOI_1 = lichSu.NGAY_TIEM;
                                    break;
                                }

                                if (lichSu.STT == 2)
                                {
                                    obje.SOI_2 = lichSu.NGAY_TIEM;
                                    break;
                                }

                                break;
                                //sởi - rubella
                            case 176:
                                // Only the first dose has a property; later doses are ignored.
                                if (lichSu.STT == 1)
                                {
                                    obje.RUBELLA = lichSu.NGAY_TIEM;
                                    break;
                                }

                                break;

                            //Viêm não nhật bản
                            case 9:
                                // Doses 1 to 3 map to VNNB_1 through VNNB_3; higher STT values are
                                // dropped.
                                if (lichSu.STT == 1)
                                {
                                    obje.VNNB_1 = lichSu.NGAY_TIEM;
                                    break;
                                }
                                if (lichSu.STT == 2)
                                {
                                    obje.VNNB_2 = lichSu.NGAY_TIEM;
                                    break;
                                }
                                if (lichSu.STT == 3)
                                {
                                    obje.VNNB_3 = lichSu.NGAY_TIEM;
                                    break;
                                }

                                break;
                            //TA
                            case 6:
                                // Two dose slots, TA_1 and TA_2; other STT values are not
                                // recorded.
                                if (lichSu.STT == 1)
                                {
                                    obje.TA_1 = lichSu.NGAY_TIEM;
                                    break;
                                }
                                if (lichSu.STT == 2)
                                {
                                    obje.TA_2 = lichSu.NGAY_TIEM;
                                    break;
                                }
                                break;
                                //Thương hàn
                            case 13:
                                // Only dose 1 is stored. Unlike most cases, it uses no inner
                                // break, so control simply reaches the case's closing break.
                                if (lichSu.STT == 1)
                                {
                                    obje.THUONG_HAN = lichSu.NGAY_TIEM;
                                }
                                break;
                        }
                    }
                }
                // Added once per group, after all of that group's history rows have been applied.
                result.Add(obje);
            }

            // The list follows the order in which groups first appeared, which is the query's
            // NGAY_SINH descending order.
            return result;
        }
    }
}
