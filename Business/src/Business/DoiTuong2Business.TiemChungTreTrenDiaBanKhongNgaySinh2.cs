/*
 * Builds and runs an Oracle query that lists children from DOI_TUONG_2 with their recorded doses
 * for a fixed set of KHANG_NGUYEN_ID and STT pairs, filtered by birth date and registered area. It
 * then pivots the result, which has one row per dose, into one object per child with a date field
 * for each dose. When LOAI_SO_LIEU is 1, a CTE first picks the children who had such a dose
 * between TU_NGAY and TOI_NGAY, and the main query joins to it. Otherwise no vaccination-date
 * range applies. The SQL text and the DynamicParameters grow in step, each filter appending a
 * clause and its bound values, before the finished text goes to the inherited Query method.
 */
using System.Collections.Generic;
using System.Linq;
using Business.CommonBusiness;
using Model.TCMR;
using Dapper;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// searchBO supplies every filter: LOAI_SO_LIEU decides whether the CTE is built,
        /// LOAI_NGAY_SINH picks the birth-date test, and CAP_ID picks the area level. The date
        /// fields are parsed by TO_DATE with a day/month/year mask, so their text must follow that
        /// form.
        /// </summary>
        public List<SoTiemChungA2KhangNguyenBO> LayDanhSachTiemChungTreTrenDiaBanKhongNgaySinh_2(BaoCaoSearchBO searchBO, UserInfoBO userInfo)
        {
            // All bound values go into this one parameter set. Each clause below appends its
            // placeholders to sql and adds their values here in the same step.
            DynamicParameters param = new DynamicParameters();
            // Starts empty so that, when LOAI_SO_LIEU is not 1, the text begins directly with the
            // main SELECT further down.
            string sql = "";
            // With LOAI_SO_LIEU == 1 the query is prefixed by a CTE named lstdt that chooses which
            // children appear. Its closing parenthesis is appended at the end of this block, after
            // the CTE's own filters.
            if (searchBO.LOAI_SO_LIEU == 1)
            {
                // The CTE repeats the joins and base conditions of the main query but returns only
                // child ids. The inner joins to the registered province, district and commune drop
                // any child whose registered ids find no match. A child id is listed once for each
                // qualifying dose row, so it can appear several times.
                sql = $@"
                            with lstdt as (
                                SELECT d.DOI_TUONG_2_ID
                                  
                                FROM DOI_TUONG_2 d
                                JOIN LICH_SU_TIEM_2 lst
                                ON d.DOI_TUONG_2_ID = lst.DOI_TUONG_ID
                                JOIN LICH_SU_TIEM_KHANG_NGUYEN lstkn
                                ON lst.LICH_SU_TIEM_ID = lstkn.LICH_SU_TIEM_ID
                                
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

                                WHERE lst.IS_ACTIVE = 0 AND d.IS_ACTIVE          =0  AND x2.IS_ACTIVE             =0
                                AND lst.TRANG_THAI_MUI_TIEM = 2  AND lst.NGAY_TIEM IS NOT NULL
                                AND ((lstkn.KHANG_NGUYEN_ID=8
                                      AND lstkn.STT             =2) or 
                                    (lstkn.KHANG_NGUYEN_ID=176
                                      AND lstkn.STT             =1) or
                                    ( lstkn.KHANG_NGUYEN_ID=5
                                      AND lstkn.STT             =4) or
                                    (lstkn.KHANG_NGUYEN_ID=290
                                          AND lstkn.STT             =4) or 
                                    (lstkn.KHANG_NGUYEN_ID=291
                                          AND lstkn.STT             =4) or 
                                    (lstkn.KHANG_NGUYEN_ID=9
                                          AND lstkn.STT             =1) or
                                    (lstkn.KHANG_NGUYEN_ID=9
                                          AND lstkn.STT             =2) or
                                    (lstkn.KHANG_NGUYEN_ID=9
                                          AND lstkn.STT             =3) or
                                    (lstkn.KHANG_NGUYEN_ID=13
                                          AND lstkn.STT             =1)
                                )
                         ";
                // The CTE applies its own birth-date test, so only children inside the birth range
                // can enter lstdt.
                if (searchBO.LOAI_NGAY_SINH == 1)
                {
                    // The upper bound is TO_DATE of the end day plus one, taken exclusively. A
                    // NGAY_SINH with any time on the end day is therefore included, up to its last
                    // second.
                    sql += " AND d.NGAY_SINH  >= TO_DATE(:NGAYSINH_TU_NGAY, 'dd/MM/yyyy') AND d.NGAY_SINH  < TO_DATE(:NGAYSINH_TOI_NGAY, 'dd/MM/yyyy') + 1";
                    param.Add("NGAYSINH_TU_NGAY", searchBO.NGAYSINH_TU_NGAY);
                    param.Add("NGAYSINH_TOI_NGAY", searchBO.NGAYSINH_TOI_NGAY);
                }
                else
                {
                    // When LOAI_NGAY_SINH is not 1, only a lower bound applies. With YEAR = N,
                    // children born in year N - 1 or later pass, and there is no upper year limit.
                    sql += " AND EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1 ";
                    param.Add("P_NAM", searchBO.YEAR);
                }
                //4: Xa -> lấy theo xã đăng ký
                if (searchBO.CAP_ID == 4)
                {
                    // CAP_ID 4 filters by the registered commune XA_DANG_KY_ID, not the
                    // current-address XA_ID. A CAP_ID other than 4, 3 or 2 adds no area filter at
                    // all, so every registered area is covered.
                    sql += " AND d.XA_DANG_KY_ID = :P_XA_ID ";
                    param.Add("P_XA_ID", searchBO.XA_ID);
                }
                //3: Huyện
                else if (searchBO.CAP_ID == 3)
                {
                    // Level 3 compares the registered district id with searchBO.HUYEN_ID.
                    sql += " AND d.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";
                    param.Add("P_HUYEN_ID", searchBO.HUYEN_ID);
                }
                //2: tỉnh
                else if (searchBO.CAP_ID == 2)
                {
                    // Level 2 compares the registered province id with searchBO.TINH_ID.
                    sql += " AND d.TINH_DANG_KY_ID = :P_TINH_ID ";
                    param.Add("P_TINH_ID", searchBO.TINH_ID);
                }
                // This NGAY_TIEM range is applied only inside lstdt, so it decides which children
                // appear. The main query has no such range, so each chosen child's qualifying
                // doses are returned whatever their date.
                if (searchBO.LOAI_SO_LIEU == 1)
                {
                    // The upper bound is the day after TOI_NGAY, taken exclusively, so a NGAY_TIEM
                    // at any time on the last day counts, like the birth-date bound above.
                    sql += " AND (lst.NGAY_TIEM >= TO_DATE(:TU_NGAY, 'DD/MM/YYYY') AND lst.NGAY_TIEM < TO_DATE(:TOI_NGAY, 'DD/MM/YYYY') + 1) ";
                    param.Add("TU_NGAY", searchBO.TU_NGAY);
                    param.Add("TOI_NGAY", searchBO.TOI_NGAY);
                }
                // Closes the CTE body opened by "with lstdt as (" after all of its filters have
                // been appended. The main SELECT is concatenated directly after it.
                sql += $@"    ) ";

            }

            // The main query returns one row per dose record: the child columns repeat on each row
            // and the lstkn columns carry the dose. INITCAP normalises the case of the names, and
            // NVL turns a null NGUNG_THEO_DOI into 0. The aliases match the
            // SoTiemChungA2KhangNguyenBO property names used for mapping. Left joins keep a child
            // whose current-address or ethnicity ids have no match, leaving those names null.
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
                                  d.TIEM_CHUNG_DAY_DU   AS TCDD,
                                  d.DU_MUI_BAI_LIET,
                                  d.SO_MUI_UVSS_ME_TIEM AS SO_MUI_UV_ME_TIEM,
                                  lstkn.NGAY_TIEM,
                                  lstkn.KHANG_NGUYEN_ID,
                                  lstkn.STT,
                                  lstkn.VGBSS_24H,
                                  lstkn.STT_VGB,
                                  d.IS_ACTIVE as DA_XOA,
                                  NVL(d.NGUNG_THEO_DOI,0) as NGUNG_THEO_DOI
                                  
                                FROM DOI_TUONG_2 d
                                JOIN LICH_SU_TIEM_2 lst
                                ON d.DOI_TUONG_2_ID = lst.DOI_TUONG_ID
                                JOIN LICH_SU_TIEM_KHANG_NGUYEN lstkn
                                ON lst.LICH_SU_TIEM_ID = lstkn.LICH_SU_TIEM_ID
                               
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

                    ";
            // Joining to lstdt limits the rows to the children the CTE picked. Because lstdt can
            // list a child once per qualifying dose, this join can repeat that child's rows. The
            // repeats land in the same group below and write the same dates again.
            if (searchBO.LOAI_SO_LIEU == 1)
            {
                sql += $@"  JOIN lstdt dtls ON dtls.DOI_TUONG_2_ID = d.DOI_TUONG_2_ID ";
            }
            // These are the same base conditions and KHANG_NGUYEN_ID/STT pairs as in lstdt. Here
            // they restrict which dose rows are returned, not only which children.
            sql += $@"  WHERE lst.IS_ACTIVE = 0 AND d.IS_ACTIVE          =0  AND x2.IS_ACTIVE             =0
                                AND lst.TRANG_THAI_MUI_TIEM = 2  AND lst.NGAY_TIEM IS NOT NULL
                               AND ((lstkn.KHANG_NGUYEN_ID=8
                                      AND lstkn.STT             =2) or 
                                    (lstkn.KHANG_NGUYEN_ID=176
                                      AND lstkn.STT             =1) or
                                    ( lstkn.KHANG_NGUYEN_ID=5
                                      AND lstkn.STT             =4) or
                                    (lstkn.KHANG_NGUYEN_ID=290
                                          AND lstkn.STT             =4) or 
                                    (lstkn.KHANG_NGUYEN_ID=291
                                          AND lstkn.STT             =4) or 
                                    (lstkn.KHANG_NGUYEN_ID=9
                                          AND lstkn.STT             =1) or
                                    (lstkn.KHANG_NGUYEN_ID=9
                                          AND lstkn.STT             =2) or
                                    (lstkn.KHANG_NGUYEN_ID=9
                                          AND lstkn.STT             =3) or
                                    (lstkn.KHANG_NGUYEN_ID=13
                                          AND lstkn.STT             =1)
                                )
                    ";
            // The main query gets the birth-date filter whether or not the CTE was built. When the
            // CTE was built, NGAYSINH_TU_NGAY and NGAYSINH_TOI_NGAY are added again under the same
            // names with the same values.
            if (searchBO.LOAI_NGAY_SINH == 1)
            {
                sql += " AND d.NGAY_SINH  >= TO_DATE(:NGAYSINH_TU_NGAY, 'dd/MM/yyyy') AND d.NGAY_SINH  < TO_DATE(:NGAYSINH_TOI_NGAY, 'dd/MM/yyyy') + 1";
                param.Add("NGAYSINH_TU_NGAY", searchBO.NGAYSINH_TU_NGAY);
                param.Add("NGAYSINH_TOI_NGAY", searchBO.NGAYSINH_TOI_NGAY);
            }
            else
            {
                // This is the same year rule as above: with YEAR = N, births in year N - 1 or
                // later pass.
                sql += " AND EXTRACT (YEAR FROM d.NGAY_SINH) >= :P_NAM - 1 ";
                param.Add("P_NAM", searchBO.YEAR);
            }

            //4: Xa
            if (searchBO.CAP_ID == 4)
            {
                // The area filter is applied again at the main level on the registered ids, using
                // the same parameter names as in the CTE.
                sql += " AND d.XA_DANG_KY_ID = :P_XA_ID ";
                param.Add("P_XA_ID", searchBO.XA_ID);
            }
            //3: Huyện
            else if (searchBO.CAP_ID == 3)
            {
                sql += " AND d.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";
                param.Add("P_HUYEN_ID", searchBO.HUYEN_ID);
            }
            //2: tỉnh
            else if (searchBO.CAP_ID == 2)
            {
                sql += " AND d.TINH_DANG_KY_ID = :P_TINH_ID ";
                param.Add("P_TINH_ID", searchBO.TINH_ID);
            }
            // Rows come back newest birth date first. The ORDER BY sorts by nothing else, so the
            // order of one child's dose rows is not fixed by the query.
            sql += " order by d.NGAY_SINH DESC";
            // Collects one result object per group, in the order the groups are produced.
            List<SoTiemChungA2KhangNguyenBO> lst = new List<SoTiemChungA2KhangNguyenBO>();
            // GroupBy on the child columns gives one group per distinct combination of those
            // values, with that combination's dose rows as elements. Enumerable.GroupBy yields
            // groups in the order of each key's first row, so lst keeps the descending birth-date
            // order. NGAY_TIEM, KHANG_NGUYEN_ID, STT, VGBSS_24H and STT_VGB stay out of the key so
            // they can vary within a group.
            foreach (var group in this.Query<SoTiemChungA2KhangNguyenBO>(sql, param).ToList().GroupBy(z => new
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
                z.DA_XOA,
                z.NGUNG_THEO_DOI


            }))
            {
                // The new object copies only the key columns. Each dose field keeps its default
                // unless a row in the loop below writes to it.
                SoTiemChungA2KhangNguyenBO BO = new SoTiemChungA2KhangNguyenBO
                {
                    HO_TEN = group.Key.HO_TEN,
                    MA_DOI_TUONG = group.Key.MA_DOI_TUONG,
                    NGAY_SINH = group.Key.NGAY_SINH,
                    GIOI_TINH = group.Key.GIOI_TINH,
                    HO_TEN_ME = group.Key.HO_TEN_ME,
                    HO_TEN_BO = group.Key.HO_TEN_BO,
                    HO_TEN_NGUOI_BAO_HO = group.Key.HO_TEN_NGUOI_BAO_HO,
                    DIEN_THOAI_NGUOI_BAO_HO = group.Key.DIEN_THOAI_NGUOI_BAO_HO,
                    DIEN_THOAI_ME = group.Key.DIEN_THOAI_ME,
                    DIEN_THOAI_BO = group.Key.DIEN_THOAI_BO,
                    NGUOI_CHAM_SOC = group.Key.NGUOI_CHAM_SOC,
                    DIA_CHI = group.Key.DIA_CHI,
                    TEN_TINH = group.Key.TEN_TINH,
                    TEN_HUYEN = group.Key.TEN_HUYEN,
                    TEN_XA = group.Key.TEN_XA,
                    TEN_THON_AP = group.Key.TEN_THON_AP,
                    TEN_DAN_TOC = group.Key.TEN_DAN_TOC,
                    DIA_CHI_DANG_KY = group.Key.DIA_CHI_DANG_KY,
                    TEN_TINH_DANG_KY = group.Key.TEN_TINH_DANG_KY,
                    TEN_HUYEN_DANG_KY = group.Key.TEN_HUYEN_DANG_KY,
                    TEN_XA_DANG_KY = group.Key.TEN_XA_DANG_KY,
                    TEN_THON_AP_DANG_KY = group.Key.TEN_THON_AP_DANG_KY,
                    SO_MUI_UV_ME_TIEM = group.Key.SO_MUI_UV_ME_TIEM,
                    TCDD = group.Key.TCDD,
                    DU_MUI_BAI_LIET = group.Key.DU_MUI_BAI_LIET,
                    DA_XOA = group.Key.DA_XOA,
                    NGUNG_THEO_DOI = group.Key.NGUNG_THEO_DOI
                };

                // Each row writes its NGAY_TIEM into the fields chosen by KHANG_NGUYEN_ID and STT,
                // and a KHANG_NGUYEN_ID with no branch is ignored. When two rows reach the same
                // field, the later one overwrites the earlier. Row order within a group is not
                // fixed by the SQL, so in that case which date stays is not fixed either.
                foreach (var bo in group)
                {

                    // For KHANG_NGUYEN_ID 3 one row can set several fields. VGBSS is always set,
                    // the 24-hour fields depend on VGBSS_24H, and one of VGB_1 to VGB_4_PLUS is
                    // chosen by STT.
                    if (bo.KHANG_NGUYEN_ID == 3)
                    {
                        // VGBSS takes the date of every such row, so after the loop it holds the
                        // last one processed.
                        BO.VGBSS = bo.NGAY_TIEM;
                        // VGBSS_24H 0 fills the before-24h field and 1 fills the after-24h field.
                        // Any other value fills neither.
                        if (bo.VGBSS_24H == 0)
                        {
                            BO.VGBSS_TRUOC_24H = bo.NGAY_TIEM;
                        }
                        else if (bo.VGBSS_24H == 1)
                        {
                            BO.VGBSS_SAU_24H = bo.NGAY_TIEM;
                        }
                        // STT 1, 2 and 3 map to their own fields, and any STT above 3 goes to
                        // VGB_4_PLUS. For example, STT 4 and STT 5 both write there and the later
                        // row wins. STT 0 or less sets nothing.
                        if (bo.STT == 1)
                        {
                            BO.VGB_1 = bo.NGAY_TIEM;
                        }
                        else if (bo.STT == 2)
                        {
                            BO.VGB_2 = bo.NGAY_TIEM;
                        }
                        else if (bo.STT == 3)
                        {
                            BO.VGB_3 = bo.NGAY_TIEM;
                        }
                        else if (bo.STT > 3)
                        {
                            BO.VGB_4_PLUS = bo.NGAY_TIEM;
                        }


                    }
                    else if (bo.KHANG_NGUYEN_ID == 270)
                    {
                        // Only dose STT 1 of KHANG_NGUYEN_ID 270 is kept, in LAO; other STT values
                        // are ignored.
                        if (bo.STT == 1)
                        {
                            BO.LAO = bo.NGAY_TIEM;
                        }
                    }
                    else if (bo.KHANG_NGUYEN_ID == 5)
                    {
                        // Doses 1 to 3 of KHANG_NGUYEN_ID 5 fill their own fields, and STT 4 and
                        // above share BACH_HAU_4.
                        if (bo.STT == 1)
                        {
                            BO.BACH_HAU_1 = bo.NGAY_TIEM;
                        }
                        else if (bo.STT == 2)
                        {
                            BO.BACH_HAU_2 = bo.NGAY_TIEM;
                        }
                        else if (bo.STT == 3)
                        {
                            BO.BACH_HAU_3 = bo.NGAY_TIEM;
                        }
                        else if (bo.STT > 3)
                        {
                            BO.BACH_HAU_4 = bo.NGAY_TIEM;
                        }

                    }
                    else if (bo.KHANG_NGUYEN_ID == 290)
                    {
                        // KHANG_NGUYEN_ID 290 follows the same scheme: STT 1 to 3 go to HO_GA_1 to
                        // HO_GA_3, and anything above 3 goes to HO_GA_4.
                        if (bo.STT == 1)
                        {
                            BO.HO_GA_1 = bo.NGAY_TIEM;
                        }
                        else if (bo.STT == 2)
                        {
                            BO.HO_GA_2 = bo.NGAY_TIEM;
                        }
                        else if (bo.STT == 3)
                        {
                            BO.HO_GA_3 = bo.NGAY_TIEM;
                        }
                        else if (bo.STT > 3)
                        {
                            BO.HO_GA_4 = bo.NGAY_TIEM;
                        }
                    }
                    else if(bo.KHANG_NGUYEN_ID == 291)
                    {
                        // KHANG_NGUYEN_ID 291 maps STT 1 to 3 to UON_VAN_1 to UON_VAN_3.
                        if(bo.STT == 1)
                        {
                            BO.UON_VAN_1 = bo.NGAY_TIEM;
                        }
                        else if(bo.STT == 2)
                        {
                            BO.UON_VAN_2 = bo.NGAY_TIEM;
                        }
                        else if(bo.STT == 3)
                        {
                            BO.UON_VAN_3 = bo.NGAY_TIEM;
                        }
                        else if (bo.STT >= 4)
                        {
                            // UON_VAN_4 collects STT 4 and above, so with both STT 4 and 5 present
                            // it ends with the later row.
                            BO.UON_VAN_4 = bo.NGAY_TIEM;
                        }
                    }
                    else if (bo.KHANG_NGUYEN_ID == 172)
                    {
                        // KHANG_NGUYEN_ID 172 has three slots: STT 1, STT 2, and HIB_3 for STT 3
                        // or higher.
                        if(bo.STT == 1)
                        {
                            BO.HIB_1 = bo.NGAY_TIEM;
                        }
                        else if(bo.STT == 2)
                        {
                            BO.HIB_2 = bo.NGAY_TIEM;
                        }
                        else if(bo.STT >= 3)
                        {
                            BO.HIB_3 = bo.NGAY_TIEM;
                        }
                    }
                    else if(bo.KHANG_NGUYEN_ID == 2)
                    {
                        // KHANG_NGUYEN_ID 2 fills BAI_LIET_1 to BAI_LIET_3 for STT 1 to 3 only. A
                        // row with a higher STT leaves all three unchanged.
                        if(bo.STT == 1)
                        {
                            BO.BAI_LIET_1 = bo.NGAY_TIEM;
                        }
                        else if (bo.STT == 2)
                        {
                            BO.BAI_LIET_2 = bo.NGAY_TIEM;
                        }
                        else if (bo.STT == 3)
                        {
                            BO.BAI_LIET_3 = bo.NGAY_TIEM;
                        }
                    }
                    else if(bo.KHANG_NGUYEN_ID == 8)
                    {
                        // For KHANG_NGUYEN_ID 8, STT 1 fills SOI_1 and every later dose shares
                        // SOI_2. With STT 2 and 3 both present, SOI_2 ends with whichever row
                        // comes last.
                        if(bo.STT == 1)
                        {
                            BO.SOI_1 = bo.NGAY_TIEM;
                        }
                        else if(bo.STT > 1) 
                        {
                            BO.SOI_2 = bo.NGAY_TIEM;
                        }
                    }
                    else if(bo.KHANG_NGUYEN_ID == 176)
                    {
                        // KHANG_NGUYEN_ID 176 uses the same two-slot scheme: RUBELLA for STT 1 and
                        // RUBELLA_2 for any later dose.
                        if(bo.STT == 1)
                        {
                            BO.RUBELLA = bo.NGAY_TIEM;
                        }
                        else if(bo.STT > 1)
                        {
                            BO.RUBELLA_2 = bo.NGAY_TIEM;
                        }
                    }
                    else if (bo.KHANG_NGUYEN_ID == 9)
                    {
                        // For KHANG_NGUYEN_ID 9, STT 1 and 2 each have a field, and STT 3 or above
                        // goes to VNNB_3.
                        if(bo.STT == 1)
                        {
                            BO.VNNB_1 = bo.NGAY_TIEM;
                        }
                        else if(bo.STT == 2)
                        {
                            BO.VNNB_2 = bo.NGAY_TIEM;
                        }
                        else if(bo.STT > 2) 
                        {
                            BO.VNNB_3 = bo.NGAY_TIEM;
                        }
                    }
                }
                // Each object is added once per group, after all of its rows are applied, so it
                // holds the final dates.
                lst.Add(BO);
            }

            // Returns the children in descending birth-date order, as the groups were produced.
            // The list is empty when the query matched nothing.
            return lst;
        }
    }
}
