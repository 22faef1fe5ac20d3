/*
 * Reads stored BC_TIEM_CHUNG values and shapes them into per-name result lists. Each value query
 * builds a diaphuong CTE of COSOTIEMCHUNG rows chosen by the search object's XA_ID, CAP_ID,
 * CO_SO_ID or PHAN_LOAI. It LEFT JOINs the BC_TIEM_CHUNG rows whose THANG and NAM fall in the
 * TU_THANG to TOI_THANG window and returns one row per name, MA_TIEU_CHI and VALUE. The
 * LaySoLieuBaoCao methods group those rows by TEN_DIA_PHUONG and add each known code into a
 * property, some then deriving percentages. The LayDSDaGuiBaoCao methods page the BC_TIEM_CHUNG
 * rows themselves, and ThayDoiTrangThaiBaoCao sets TRANG_THAI 2, which the value queries exclude.
 */
using AutoMapper;
using Business.CommonBusiness.BaoCao;
using Dapper;
using DAL.Repository;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;


namespace Business.Business
{
    /// <summary>
    /// Every method builds SQL text and a DynamicParameters set locally, then runs them through
    /// query helpers inherited from GenericBussiness. No instance state is read or written by these
    /// methods, so calls do not affect one another except through the rows ThayDoiTrangThaiBaoCao
    /// updates. Most methods come in pairs. One overload takes a TCMR_TYPE and hands its NIIS_VALUE
    /// to the base helper. The other omits that argument. The SQL texts of each pair are identical,
    /// so a change to one must be repeated in its twin.
    /// </summary>
    public class BaoCaoLuuTruBussiness : GenericBussiness<CommonBusiness.BaoCao.BC_TIEM_CHUNG_LUU_TRU>
    {
        /// <summary>
        /// The optional context lets a caller hand in an existing Entities instance. When it is
        /// omitted, the constructor creates its own, and the repository is then built on a context
        /// no other object was given.
        /// </summary>
        public BaoCaoLuuTruBussiness(Entities context = null) : base()
        {
            // A null argument, which is the default, is replaced rather than passed on, so the
            // repository below always receives a non-null context.
            if (context == null)
                context = new Entities();
            // repository is an inherited member. It is assigned here, after base() has already
            // run, so nothing in the base constructor can see it yet. Its type argument matches
            // the class's own generic argument.
            repository = new GenericRepository<CommonBusiness.BaoCao.BC_TIEM_CHUNG_LUU_TRU>(context);
        }
        #region export

        /// <summary>
        /// Returns the raw rows behind the Mau02_01, Mau02_03, Mau03_1, Mau03_3 and Mau04_1
        /// aggregators: one row per locality name, MA_TIEU_CHI and VALUE, for BC_TIEM_CHUNG rows of
        /// the requested LOAI_BAO_CAO inside the month window. TRANG_THAI 2 rows are excluded. The
        /// SQL adds nothing up. A name matched by three monthly BC_TIEM_CHUNG rows therefore
        /// returns three rows per MA_TIEU_CHI, and the summing happens in C#.
        /// </summary>
        public async Task<List<ValueBCLuuTru>> LayGiaTriBaoCaoLuuTru(CommonBusiness.BaoCaoLuuTru SearchParam)
        {
            // Stays empty when no branch below applies, that is when XA_ID is not positive and
            // CAP_ID is not 0, 1, 2 or 3. The diaphuong CTE then has no body, so callers must
            // supply one of these cases.
            string strCondition = "";
            // A positive XA_ID is tested first and overrides CAP_ID. The set becomes the
            // COSOTIEMCHUNG rows on that one XA, all named by its TENXA, whatever level CAP_ID
            // asks for.
            if (SearchParam.XA_ID > 0)
            {
                strCondition = @"  SELECT CS.COSO_ID,
                        X.TENXA AS TEN_DIA_PHUONG,
                        X.XA_ID ID
                      FROM COSOTIEMCHUNG CS, XA X
                      WHERE
                      CS.XA_ID = X.XA_ID
                      AND CS.IS_ACTIVE         =0
                      AND X.IS_ACTIVE = 0
                      AND CS.XA_ID = :P_XA_ID ";

            }
            else if (SearchParam.CAP_ID == 3)
            {
                // CAP_ID 3 selects COSOTIEMCHUNG rows inside the given HUYEN_ID and TINH_ID, with
                // PHANLOAI 0 and HINHTHUC 4, each named by the TENXA of its XA. Several
                // COSOTIEMCHUNG rows on one XA share that name, so the aggregators later add their
                // values together.
                strCondition = @"SELECT CS.COSO_ID,
                                 X.TENXA AS TEN_DIA_PHUONG,   
                                 X.XA_ID ID
                              FROM COSOTIEMCHUNG CS, XA X
                              WHERE 
                              CS.XA_ID           =  X.XA_ID
                              AND CS.IS_ACTIVE   = 0
                              AND X.IS_ACTIVE    = 0
                              AND CS.HUYEN_ID    = :P_HUYEN_ID
                              AND CS.TINH_ID     = :P_TINH_ID
                              AND CS.PHANLOAI    = 0
                              AND CS.HINHTHUC    = 4
                            ";

            }
            else if (SearchParam.CAP_ID == 2)
            {
                // CAP_ID 2 names rows by TENHUYEN for each HUYEN of TINH_ID. The join matches on
                // both HUYEN_ID and TINH_ID, so a COSOTIEMCHUNG row is attributed only to a HUYEN
                // of its own TINH. Only PHANLOAI 0 rows are taken.
                strCondition = @"SELECT COSOTIEMCHUNG.COSO_ID,
                                HUYEN.TENHUYEN TEN_DIA_PHUONG,   
                                HUYEN.HUYEN_ID ID
                              FROM COSOTIEMCHUNG, HUYEN
                              WHERE COSOTIEMCHUNG.HUYEN_ID    = HUYEN.HUYEN_ID
                              AND COSOTIEMCHUNG.TINH_ID    = HUYEN.TINH_ID
                              AND COSOTIEMCHUNG.IS_ACTIVE =0
                              AND HUYEN.IS_ACTIVE =0
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                              AND HUYEN.TINH_ID    = :P_TINH_ID";

            }
            else if (SearchParam.CAP_ID == 1)
            {
                // CAP_ID 1 names rows by TENTINH for every TINH whose VUNG_MIEN equals
                // VUNG_MIEN_ID and takes all of their PHANLOAI 0 COSOTIEMCHUNG rows. This is an
                // inner join, so a TINH without any such row does not appear at all.
                strCondition = @"SELECT COSOTIEMCHUNG.COSO_ID, 
                            TINH.TENTINH TEN_DIA_PHUONG, 
                            TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                                and TINH.IS_ACTIVE = 0
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                                AND TINH.VUNG_MIEN = :P_VUNG_MIEN_ID";

            }
            else if (SearchParam.CAP_ID == 0)
            {
                // CAP_ID 0 matches the CAP_ID 1 query without the VUNG_MIEN filter. It uses none
                // of the locality parameters bound below.
                strCondition = @"SELECT COSOTIEMCHUNG.COSO_ID, 
                            TINH.TENTINH TEN_DIA_PHUONG, 
                            TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                                and TINH.IS_ACTIVE = 0";

            }
            // BC_TIEM_CHUNG is LEFT JOINed, so every diaphuong row survives. A name with no
            // matching data comes back once with null MA_TIEU_CHI and VALUE. Each BC_TIEM_CHUNG
            // row becomes a date: THANG is zero-padded, so THANG 7 of year Y becomes day 15 of
            // month 07 of Y. That date must lie between day 1 of TU_THANG and day 25 of TOI_THANG.
            // Because 15 is between 1 and 25, both the first and the last month of the window are
            // included.
            string sql = @" WITH diaphuong AS
                            (" + strCondition + @"
                            )

                            SELECT
                            dp.TEN_DIA_PHUONG,
                            at.MA_TIEU_CHI,
                            vl.VALUE
                            FROM diaphuong dp
                            LEFT JOIN BC_TIEM_CHUNG tc ON dp.COSO_ID = tc.CO_SO_ID and tc.IS_ACTIVE = 0 AND tc.LOAI_BAO_CAO = :P_LOAI_BAO_CAO and tc.TRANG_THAI != 2
                            AND TO_DATE('15/'
                                              || (
                                              CASE
                                                WHEN tc.THANG > 9
                                                THEN TO_CHAR(tc.THANG)
                                                ELSE
                                                ('0'
                                                  || TO_CHAR(tc.THANG))
                                              END)
                                              || '/'
                                              || TO_CHAR(tc.NAM) , 'dd/MM/yyyy') 
                                              BETWEEN TO_DATE ('01/'
                                              || :P_TU_THANG, 'dd/MM/yyyy')
                                            AND TO_DATE ('25/'
                                              || :P_TOI_THANG, 'dd/MM/yyyy')
                            LEFT JOIN BC_TIEM_CHUNG_VALUE vl on tc.BC_TIEM_CHUNG_ID = vl.BC_TIEM_CHUNG_ID
                            LEFT JOIN BC_TIEM_CHUNG_ATTRIBUTE at on at.ATTRIBUTE_ID = vl.ATTRIBUTE_ID
      
                            Order by dp.TEN_DIA_PHUONG
            ";
            // All seven values are bound whichever branch was chosen. Each branch's SQL names only
            // some of them: CAP_ID 2 uses P_TINH_ID, and CAP_ID 0 uses no locality parameter at
            // all. The last three are used by every branch.
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("P_XA_ID", SearchParam.XA_ID);
            parameters.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
            parameters.Add("P_TINH_ID", SearchParam.TINH_ID);
            parameters.Add("P_VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID);
            parameters.Add("P_LOAI_BAO_CAO", SearchParam.LOAI_BAO_CAO);
            // The SQL prepends '01/' or '25/' to these strings and parses the result with
            // 'dd/MM/yyyy'. TU_THANG and TOI_THANG must therefore be a two-digit month, a slash
            // and a four-digit year. Any other shape makes TO_DATE fail inside the database.
            parameters.Add("P_TU_THANG", SearchParam.TU_THANG);
            parameters.Add("P_TOI_THANG", SearchParam.TOI_THANG);
            // The only ORDER BY key is TEN_DIA_PHUONG. Names arrive sorted, but rows sharing a
            // name come back in no guaranteed order, which matters to the callers that keep only
            // one denominator row.
            var result = await QueryAsync<ValueBCLuuTru>(sql, parameters, commandType: CommandType.Text);
            return result.ToList();
        }
        /// <summary>
        /// Same SQL and parameters as the overload above. The only difference is that
        /// cnn.NIIS_VALUE is handed to the base QueryAsync call.
        /// </summary>
        public async Task<List<ValueBCLuuTru>> LayGiaTriBaoCaoLuuTru(TCMR_TYPE cnn, CommonBusiness.BaoCaoLuuTru SearchParam)
        {
            string strCondition = "";
            // Branch order is the same as above: a positive XA_ID is tested before any CAP_ID
            // value.
            if (SearchParam.XA_ID > 0)
            {
                strCondition = @"  SELECT CS.COSO_ID,
                        X.TENXA AS TEN_DIA_PHUONG,
                        X.XA_ID ID
                      FROM COSOTIEMCHUNG CS, XA X
                      WHERE
                      CS.XA_ID = X.XA_ID
                      AND CS.IS_ACTIVE         =0
                      AND X.IS_ACTIVE = 0
                      AND CS.XA_ID = :P_XA_ID ";

            }
            else if (SearchParam.CAP_ID == 3)
            {
                strCondition = @"SELECT CS.COSO_ID,
                                 X.TENXA AS TEN_DIA_PHUONG,   
                                 X.XA_ID ID
                              FROM COSOTIEMCHUNG CS, XA X
                              WHERE 
                              CS.XA_ID           =  X.XA_ID
                              AND CS.IS_ACTIVE   = 0
                              AND X.IS_ACTIVE    = 0
                              AND CS.HUYEN_ID    = :P_HUYEN_ID
                              AND CS.TINH_ID     = :P_TINH_ID
                              AND CS.PHANLOAI    = 0
                              AND CS.HINHTHUC    = 4
                            ";

            }
            else if (SearchParam.CAP_ID == 2)
            {
                strCondition = @"SELECT COSOTIEMCHUNG.COSO_ID,
                                HUYEN.TENHUYEN TEN_DIA_PHUONG,   
                                HUYEN.HUYEN_ID ID
                              FROM COSOTIEMCHUNG, HUYEN
                              WHERE COSOTIEMCHUNG.HUYEN_ID    = HUYEN.HUYEN_ID
                              AND COSOTIEMCHUNG.TINH_ID    = HUYEN.TINH_ID
                              AND COSOTIEMCHUNG.IS_ACTIVE =0
                              AND HUYEN.IS_ACTIVE =0
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                              AND HUYEN.TINH_ID    = :P_TINH_ID";

            }
            else if (SearchParam.CAP_ID == 1)
            {
                strCondition = @"SELECT COSOTIEMCHUNG.COSO_ID, 
                            TINH.TENTINH TEN_DIA_PHUONG, 
                            TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                                and TINH.IS_ACTIVE = 0
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                                AND TINH.VUNG_MIEN = :P_VUNG_MIEN_ID";

            }
            else if (SearchParam.CAP_ID == 0)
            {
                strCondition = @"SELECT COSOTIEMCHUNG.COSO_ID, 
                            TINH.TENTINH TEN_DIA_PHUONG, 
                            TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                                and TINH.IS_ACTIVE = 0";

            }
            // The text is identical to the other overload's, including the TRANG_THAI 2 exclusion
            // and the month window built from day 15 against day 1 and day 25.
            string sql = @" WITH diaphuong AS
                            (" + strCondition + @"
                            )

                            SELECT
                            dp.TEN_DIA_PHUONG,
                            at.MA_TIEU_CHI,
                            vl.VALUE
                            FROM diaphuong dp
                            LEFT JOIN BC_TIEM_CHUNG tc ON dp.COSO_ID = tc.CO_SO_ID and tc.IS_ACTIVE = 0 AND tc.LOAI_BAO_CAO = :P_LOAI_BAO_CAO and tc.TRANG_THAI != 2
                            AND TO_DATE('15/'
                                              || (
                                              CASE
                                                WHEN tc.THANG > 9
                                                THEN TO_CHAR(tc.THANG)
                                                ELSE
                                                ('0'
                                                  || TO_CHAR(tc.THANG))
                                              END)
                                              || '/'
                                              || TO_CHAR(tc.NAM) , 'dd/MM/yyyy') 
                                              BETWEEN TO_DATE ('01/'
                                              || :P_TU_THANG, 'dd/MM/yyyy')
                                            AND TO_DATE ('25/'
                                              || :P_TOI_THANG, 'dd/MM/yyyy')
                            LEFT JOIN BC_TIEM_CHUNG_VALUE vl on tc.BC_TIEM_CHUNG_ID = vl.BC_TIEM_CHUNG_ID
                            LEFT JOIN BC_TIEM_CHUNG_ATTRIBUTE at on at.ATTRIBUTE_ID = vl.ATTRIBUTE_ID
      
                            Order by dp.TEN_DIA_PHUONG
            ";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("P_XA_ID", SearchParam.XA_ID);
            parameters.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
            parameters.Add("P_TINH_ID", SearchParam.TINH_ID);
            parameters.Add("P_VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID);
            parameters.Add("P_LOAI_BAO_CAO", SearchParam.LOAI_BAO_CAO);
            parameters.Add("P_TU_THANG", SearchParam.TU_THANG);
            parameters.Add("P_TOI_THANG", SearchParam.TOI_THANG);
            // This call is the only line that differs from the parameterless overload. The result
            // is again turned into a list before returning.
            var result = await QueryAsync<ValueBCLuuTru>(sql, cnn.NIIS_VALUE, parameters, commandType: CommandType.Text);
            return result.ToList();
        }
        /// <summary>
        /// Builds one TCTEVacXinCoBanTheoKhangNguyen per name by adding every matching VALUE per
        /// MA_TIEU_CHI, then derives percentages against SO_TRE_DUOI_1_TUOI. In this overload the
        /// denominator is itself summed across rows, so three monthly rows of 100 give 300. The
        /// TCMR_TYPE overload below keeps a single value instead.
        /// </summary>
        public async Task<List<TCTEVacXinCoBanTheoKhangNguyen>> LaySoLieuBaoCao_Mau02_01_LuuTru(CommonBusiness.BaoCaoLuuTru SearchParam)
        {

            List<TCTEVacXinCoBanTheoKhangNguyen> dsVacXin = new List<TCTEVacXinCoBanTheoKhangNguyen>();
            // The full list is loaded before grouping, so all grouping and parsing below happen in
            // memory.
            var valueList = await LayGiaTriBaoCaoLuuTru(SearchParam);
            // Enumerable.GroupBy yields groups in order of the first row of each key, so the
            // output keeps the database's name order. The key is the name alone, so any two
            // localities returned under the same TEN_DIA_PHUONG are merged into one result.
            foreach (var Group in valueList.GroupBy(z => new { z.TEN_DIA_PHUONG }))
            {
                TCTEVacXinCoBanTheoKhangNguyen vacXin = new TCTEVacXinCoBanTheoKhangNguyen
                {
                    TEN_DIA_PHUONG = Group.Key.TEN_DIA_PHUONG,
                };
                foreach (var field in Group)
                {
                    // Empty codes come from names with no matching BC_TIEM_CHUNG row, because of
                    // the LEFT JOIN, or from values whose ATTRIBUTE_ID finds no attribute row.
                    // They are skipped, so such a name still gets a result carrying only its name
                    // and no added counts.
                    if (!string.IsNullOrEmpty(field.MA_TIEU_CHI))
                    {
                        // Codes are compared with ordinal, case-sensitive equality. A code that
                        // appears nowhere in this chain is ignored without any error.
                        if (field.MA_TIEU_CHI == "SO_TRE_DUOI_1_TUOI")
                        {
                            // int.Parse throws FormatException on text that is not an integer and
                            // ArgumentNullException on a null VALUE. Either one aborts the whole
                            // report, not just this name.
                            vacXin.SO_TRE_DUOI_1_TUOI += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "BCG")
                        {
                            vacXin.BCG += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "VGBSS_TRUOC_24")
                        {
                            vacXin.VGBSS_TRUOC_24 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "VGBSS_SAU_24")
                        {
                            vacXin.VGBSS_SAU_24 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "VGB1")
                        {
                            vacXin.VGB1 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "VGB2")
                        {
                            vacXin.VGB2 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "VGB3")
                        {
                            vacXin.VGB3 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "VGB4")
                        {
                            vacXin.VGB4 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "BACHHAU1")
                        {
                            vacXin.BACHHAU1 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "BACHHAU2")
                        {
                            vacXin.BACHHAU2 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "BACHHAU3")
                        {
                            vacXin.BACHHAU3 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "HIB1")
                        {
                            vacXin.HIB1 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "HIB2")
                        {
                            vacXin.HIB2 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "HIB3")
                        {
                            vacXin.HIB3 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "OPV1")
                        {
                            vacXin.OPV1 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "OPV2")
                        {
                            vacXin.OPV2 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "OPV3_PLUS")
                        {
                            vacXin.OPV3_PLUS += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "IPV1")
                        {
                            vacXin.IPV1 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "IPV2")
                        {
                            vacXin.IPV2 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "IPV3_PLUS")
                        {
                            vacXin.IPV3_PLUS += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "DU_BL")
                        {
                            vacXin.DU_BL += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "SOI")
                        {
                            vacXin.SOI += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "TCDD")
                        {
                            vacXin.TCDD += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "PHONG_UVSS")
                        {
                            vacXin.PHONG_UVSS += int.Parse(field.VALUE);
                        }

                    }

                }
                // Percentages are only computed with a positive denominator. The division uses
                // double arithmetic because of 100.0, so a zero denominator would produce infinity
                // or NaN instead of throwing. The else branch stores 0 for that case.
                if (vacXin.SO_TRE_DUOI_1_TUOI > 0)
                {
                    // Each percentage is count times 100.0 divided by SO_TRE_DUOI_1_TUOI, rounded
                    // to one decimal with midpoints away from zero. For example, BCG 1 over 16
                    // gives 6.25, which is stored as 6.3, where banker's rounding would give 6.2.
                    // Multiplying by 100.0 first forces double division, so no integer truncation
                    // happens.
                    vacXin.TY_LE_BCG = Math.Round(vacXin.BCG * 100.0 / vacXin.SO_TRE_DUOI_1_TUOI, 1, MidpointRounding.AwayFromZero);
                    vacXin.TY_LE_TRUOC_24 = Math.Round(vacXin.VGBSS_TRUOC_24 * 100.0 / vacXin.SO_TRE_DUOI_1_TUOI, 1, MidpointRounding.AwayFromZero);
                    vacXin.TY_LE_VGB3 = Math.Round(vacXin.VGB3 * 100.0 / vacXin.SO_TRE_DUOI_1_TUOI, 1, MidpointRounding.AwayFromZero);
                    vacXin.TY_LE_DU_BL = Math.Round(vacXin.DU_BL * 100.0 / vacXin.SO_TRE_DUOI_1_TUOI, 1, MidpointRounding.AwayFromZero);
                    vacXin.TY_LE_BH3 = Math.Round(vacXin.BACHHAU3 * 100.0 / vacXin.SO_TRE_DUOI_1_TUOI, 1, MidpointRounding.AwayFromZero);
                    vacXin.TY_LE_HG3 = Math.Round(vacXin.HOGA3 * 100.0 / vacXin.SO_TRE_DUOI_1_TUOI, 1, MidpointRounding.AwayFromZero);
                    vacXin.TY_LE_UV3 = Math.Round(vacXin.UONVAN3 * 100.0 / vacXin.SO_TRE_DUOI_1_TUOI, 1, MidpointRounding.AwayFromZero);
                    vacXin.TY_LE_HIB3 = Math.Round(vacXin.HIB3 * 100.0 / vacXin.SO_TRE_DUOI_1_TUOI, 1, MidpointRounding.AwayFromZero);
                    vacXin.TY_LE_SOI = Math.Round(vacXin.SOI * 100.0 / vacXin.SO_TRE_DUOI_1_TUOI, 1, MidpointRounding.AwayFromZero);
                    vacXin.TY_LE_TCDD = Math.Round(vacXin.TCDD * 100.0 / vacXin.SO_TRE_DUOI_1_TUOI, 1, MidpointRounding.AwayFromZero);
                    vacXin.TY_LE_PHONG_UVSS = Math.Round(vacXin.PHONG_UVSS * 100.0 / vacXin.SO_TRE_DUOI_1_TUOI, 1, MidpointRounding.AwayFromZero);
                }
                else
                {
                    // With a zero or negative denominator, every percentage is set to 0
                    // explicitly.
                    vacXin.TY_LE_BCG = 0;
                    vacXin.TY_LE_TRUOC_24 = 0;
                    vacXin.TY_LE_VGB3 = 0;
                    vacXin.TY_LE_DU_BL = 0;
                    vacXin.TY_LE_BH3 = 0;
                    vacXin.TY_LE_HG3 = 0;
                    vacXin.TY_LE_UV3 = 0;
                    vacXin.TY_LE_HIB3 = 0;
                    vacXin.TY_LE_SOI = 0;
                    vacXin.TY_LE_TCDD = 0;
                    vacXin.TY_LE_PHONG_UVSS = 0;
                }
                // Results are added in group order, one entry per distinct name.
                dsVacXin.Add(vacXin);
            }
            return dsVacXin;
        }
        /// <summary>
        /// Maps the same codes as the overload above, with two differences: rows come from the
        /// TCMR_TYPE query, and SO_TRE_DUOI_1_TUOI is not added up across rows.
        /// </summary>
        public async Task<List<TCTEVacXinCoBanTheoKhangNguyen>> LaySoLieuBaoCao_Mau02_01_LuuTru(TCMR_TYPE cnn, CommonBusiness.BaoCaoLuuTru SearchParam)
        {

            List<TCTEVacXinCoBanTheoKhangNguyen> dsVacXin = new List<TCTEVacXinCoBanTheoKhangNguyen>();
            // This reads through the TCMR_TYPE overload of the value query, so cnn decides which
            // source is used.
            var valueList = await LayGiaTriBaoCaoLuuTru(cnn, SearchParam);
            foreach (var Group in valueList.GroupBy(z => new { z.TEN_DIA_PHUONG }))
            {
                TCTEVacXinCoBanTheoKhangNguyen vacXin = new TCTEVacXinCoBanTheoKhangNguyen
                {
                    TEN_DIA_PHUONG = Group.Key.TEN_DIA_PHUONG,
                };
                foreach (var field in Group)
                {
                    if (!string.IsNullOrEmpty(field.MA_TIEU_CHI))
                    {
                        if (field.MA_TIEU_CHI == "SO_TRE_DUOI_1_TUOI")
                        {
                            // Only the first nonzero SO_TRE_DUOI_1_TUOI is kept, so rows of 100,
                            // 100 and 100 give 100, not 300. With BCG summing to 90 the ratio is
                            // then 90.0, where the other overload gives 30.0. A row that parses to
                            // 0 leaves the guard open for the next row. Which row counts as first
                            // depends on the unordered rows within a name.
                            if (vacXin.SO_TRE_DUOI_1_TUOI == 0)
                            {
                                vacXin.SO_TRE_DUOI_1_TUOI = int.Parse(field.VALUE);
                            }
                        }
                        else if (field.MA_TIEU_CHI == "BCG")
                        {
                            vacXin.BCG += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "VGBSS_TRUOC_24")
                        {
                            vacXin.VGBSS_TRUOC_24 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "VGBSS_SAU_24")
                        {
                            vacXin.VGBSS_SAU_24 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "VGB1")
                        {
                            vacXin.VGB1 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "VGB2")
                        {
                            vacXin.VGB2 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "VGB3")
                        {
                            vacXin.VGB3 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "VGB4")
                        {
                            vacXin.VGB4 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "BACHHAU1")
                        {
                            vacXin.BACHHAU1 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "BACHHAU2")
                        {
                            vacXin.BACHHAU2 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "BACHHAU3")
                        {
                            vacXin.BACHHAU3 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "HIB1")
                        {
                            vacXin.HIB1 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "HIB2")
                        {
                            vacXin.HIB2 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "HIB3")
                        {
                            vacXin.HIB3 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "OPV1")
                        {
                            vacXin.OPV1 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "OPV2")
                        {
                            vacXin.OPV2 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "OPV3_PLUS")
                        {
                            vacXin.OPV3_PLUS += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "IPV1")
                        {
                            vacXin.IPV1 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "IPV2")
                        {
                            vacXin.IPV2 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "IPV3_PLUS")
                        {
                            vacXin.IPV3_PLUS += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "DU_BL")
                        {
                            vacXin.DU_BL += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "SOI")
                        {
                            vacXin.SOI += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "TCDD")
                        {
                            vacXin.TCDD += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "PHONG_UVSS")
                        {
                            vacXin.PHONG_UVSS += int.Parse(field.VALUE);
                        }
                    }
                }
                // The formula and rounding match the other overload. Only the denominator can
                // differ.
                if (vacXin.SO_TRE_DUOI_1_TUOI > 0)
                {
                    vacXin.TY_LE_BCG = Math.Round(vacXin.BCG * 100.0 / vacXin.SO_TRE_DUOI_1_TUOI, 1, MidpointRounding.AwayFromZero);
                    vacXin.TY_LE_TRUOC_24 = Math.Round(vacXin.VGBSS_TRUOC_24 * 100.0 / vacXin.SO_TRE_DUOI_1_TUOI, 1, MidpointRounding.AwayFromZero);
                    vacXin.TY_LE_VGB3 = Math.Round(vacXin.VGB3 * 100.0 / vacXin.SO_TRE_DUOI_1_TUOI, 1, MidpointRounding.AwayFromZero);
                    vacXin.TY_LE_DU_BL = Math.Round(vacXin.DU_BL * 100.0 / vacXin.SO_TRE_DUOI_1_TUOI, 1, MidpointRounding.AwayFromZero);
                    vacXin.TY_LE_BH3 = Math.Round(vacXin.BACHHAU3 * 100.0 / vacXin.SO_TRE_DUOI_1_TUOI, 1, MidpointRounding.AwayFromZero);
                    vacXin.TY_LE_HG3 = Math.Round(vacXin.HOGA3 * 100.0 / vacXin.SO_TRE_DUOI_1_TUOI, 1, MidpointRounding.AwayFromZero);
                    vacXin.TY_LE_UV3 = Math.Round(vacXin.UONVAN3 * 100.0 / vacXin.SO_TRE_DUOI_1_TUOI, 1, MidpointRounding.AwayFromZero);
                    vacXin.TY_LE_HIB3 = Math.Round(vacXin.HIB3 * 100.0 / vacXin.SO_TRE_DUOI_1_TUOI, 1, MidpointRounding.AwayFromZero);
                    vacXin.TY_LE_SOI = Math.Round(vacXin.SOI * 100.0 / vacXin.SO_TRE_DUOI_1_TUOI, 1, MidpointRounding.AwayFromZero);
                    vacXin.TY_LE_TCDD = Math.Round(vacXin.TCDD * 100.0 / vacXin.SO_TRE_DUOI_1_TUOI, 1, MidpointRounding.AwayFromZero);
                    vacXin.TY_LE_PHONG_UVSS = Math.Round(vacXin.PHONG_UVSS * 100.0 / vacXin.SO_TRE_DUOI_1_TUOI, 1, MidpointRounding.AwayFromZero);
                }
                else
                {
                    vacXin.TY_LE_BCG = 0;
                    vacXin.TY_LE_TRUOC_24 = 0;
                    vacXin.TY_LE_VGB3 = 0;
                    vacXin.TY_LE_DU_BL = 0;
                    vacXin.TY_LE_BH3 = 0;
                    vacXin.TY_LE_HG3 = 0;
                    vacXin.TY_LE_UV3 = 0;
                    vacXin.TY_LE_HIB3 = 0;
                    vacXin.TY_LE_SOI = 0;
                    vacXin.TY_LE_TCDD = 0;
                    vacXin.TY_LE_PHONG_UVSS = 0;
                }
                dsVacXin.Add(vacXin);
            }
            return dsVacXin;
        }

        /// <summary>
        /// Lists BC_TIEM_CHUNG rows per name for one page and returns the total row count through
        /// tong. Localities are chosen exactly as in LayGiaTriBaoCaoLuuTru, but rows are not
        /// expanded into values and TRANG_THAI 2 rows are not excluded. A row updated by
        /// ThayDoiTrangThaiBaoCao therefore still appears here, while its values no longer reach
        /// the aggregates.
        /// </summary>
        public List<BaoCaoDaGui> LayDSDaGuiBaoCao(CommonBusiness.BaoCaoLuuTru SearchParam, Int32 page_number, Int32 page_size, out decimal tong)
        {
            // The branches repeat those of LayGiaTriBaoCaoLuuTru word for word, including the rule
            // that a positive XA_ID wins over CAP_ID.
            string strCondition = "";
            if (SearchParam.XA_ID > 0)
            {
                strCondition = @"  SELECT CS.COSO_ID,
                        X.TENXA AS TEN_DIA_PHUONG,
                        X.XA_ID ID
                      FROM COSOTIEMCHUNG CS, XA X
                      WHERE
                      CS.XA_ID = X.XA_ID
                      AND CS.IS_ACTIVE         =0
                      AND X.IS_ACTIVE = 0
                      AND CS.XA_ID = :P_XA_ID ";

            }
            else if (SearchParam.CAP_ID == 3)
            {
                strCondition = @"SELECT CS.COSO_ID,
                                 X.TENXA AS TEN_DIA_PHUONG,   
                                 X.XA_ID ID
                              FROM COSOTIEMCHUNG CS, XA X
                              WHERE 
                              CS.XA_ID           =  X.XA_ID
                              AND CS.IS_ACTIVE   = 0
                              AND X.IS_ACTIVE    = 0
                              AND CS.HUYEN_ID    = :P_HUYEN_ID
                              AND CS.TINH_ID     = :P_TINH_ID
                              AND CS.PHANLOAI    = 0
                              AND CS.HINHTHUC    = 4
                            ";

            }
            else if (SearchParam.CAP_ID == 2)
            {
                strCondition = @"SELECT COSOTIEMCHUNG.COSO_ID,
                                HUYEN.TENHUYEN TEN_DIA_PHUONG,   
                                HUYEN.HUYEN_ID ID
                              FROM COSOTIEMCHUNG, HUYEN
                              WHERE COSOTIEMCHUNG.HUYEN_ID    = HUYEN.HUYEN_ID
                              AND COSOTIEMCHUNG.TINH_ID    = HUYEN.TINH_ID
                              AND COSOTIEMCHUNG.IS_ACTIVE =0
                              AND HUYEN.IS_ACTIVE =0
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                              AND HUYEN.TINH_ID    = :P_TINH_ID";

            }
            else if (SearchParam.CAP_ID == 1)
            {
                strCondition = @"SELECT COSOTIEMCHUNG.COSO_ID, 
                            TINH.TENTINH TEN_DIA_PHUONG, 
                            TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                                and TINH.IS_ACTIVE = 0
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                                AND TINH.VUNG_MIEN = :P_VUNG_MIEN_ID";

            }
            else if (SearchParam.CAP_ID == 0)
            {
                strCondition = @"SELECT COSOTIEMCHUNG.COSO_ID, 
                            TINH.TENTINH TEN_DIA_PHUONG, 
                            TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                                and TINH.IS_ACTIVE = 0";

            }
            // solieu numbers rows with row_number, ordered by name under Vietnamese collation,
            // then NGAY_GUI, then THANG. Paging uses rn alone, so that ordering defines what each
            // page contains. A name with no BC_TIEM_CHUNG row in range still gives one row with
            // null tc columns. The unqualified thang resolves to tc.THANG, so the CASE turns such
            // a row's TRANG_THAI into 0. NGAY_GUI and GIO_GUI come back as formatted strings.
            string sql = @" WITH diaphuong AS
                            (" + strCondition + @"
                            ),
                        solieu as (
                            SELECT dp.TEN_DIA_PHUONG,
                              tc.BC_TIEM_CHUNG_ID,
                              tc.THANG,
                              tc.NAM,
                              (Case when thang is null then 0 else tc.TRANG_THAI end) TRANG_THAI,
                              TO_CHAR(tc.NGAY_GUI, 'dd/MM/yyyy') as NGAY_GUI,
                              TO_CHAR(tc.NGAY_GUI, 'hh24: mi') as GIO_GUI,
                              row_number() over (order by NLSSORT(dp.TEN_DIA_PHUONG, 'nls_sort = Vietnamese'), TC.NGAY_GUI, TC.THANG) as rn
                            FROM diaphuong dp
                            LEFT JOIN BC_TIEM_CHUNG tc 
                            ON dp.COSO_ID = tc.CO_SO_ID
                            AND tc.IS_ACTIVE  = 0
                            AND tc.LOAI_BAO_CAO = :P_LOAI_BAO_CAO
                            AND TO_DATE('15/'
                              || (
                              CASE
                                WHEN tc.THANG > 9
                                THEN TO_CHAR(tc.THANG)
                                ELSE ('0'
                                  || TO_CHAR(tc.THANG))
                              END)
                              || '/'
                              || TO_CHAR(tc.NAM) , 'dd/MM/yyyy') BETWEEN TO_DATE ('01/'
                              || :P_TU_THANG, 'dd/MM/yyyy')
                            AND TO_DATE ('25/'
                              || :P_TOI_THANG, 'dd/MM/yyyy')
                            order by NLSSORT(dp.TEN_DIA_PHUONG, 'nls_sort = Vietnamese'), TC.NGAY_GUI, TC.THANG
                             )
            ";
            // The count query and the page query share the same CTE text. tong therefore counts
            // exactly the rows that paging slices, including the placeholder row of a name without
            // data.
            string sqlSel1 = sql + @"  SELECT COUNT(*) FROM solieu ";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("P_XA_ID", SearchParam.XA_ID);
            parameters.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
            parameters.Add("P_TINH_ID", SearchParam.TINH_ID);
            parameters.Add("P_VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID);
            parameters.Add("P_LOAI_BAO_CAO", SearchParam.LOAI_BAO_CAO);
            parameters.Add("P_TU_THANG", SearchParam.TU_THANG);
            parameters.Add("P_TOI_THANG", SearchParam.TOI_THANG);
            // Runs synchronously before the page query. The count is read as decimal to match the
            // out parameter.
            tong = QueryFirst<decimal>(sqlSel1, parameters, null, null, CommandType.Text);

            // The page is the slice of solieu with rn greater than P_From and at most P_To, sorted
            // by rn.
            string sqlSel2 = sql + @"  SELECT *  FROM solieu  where solieu.rn > :P_From and solieu.rn <= :P_To  order by rn";
            // These are added only after the count query has run; that query never names them.
            // page_number is 1-based: page 2 with page_size 10 gives P_From 10 and P_To 20, which
            // selects rn 11 to 20. page_number 0 gives -10 and 0 and returns no rows.
            parameters.Add("P_From", (page_size * (page_number - 1)));
            parameters.Add("P_To", (page_size * page_number));
            // The page is loaded synchronously and returned as a list.
            var result = Query<BaoCaoDaGui>(sqlSel2, parameters, commandType: CommandType.Text);
            
            return result.ToList();
        }
        /// <summary>
        /// Same as LayDSDaGuiBaoCao, except that cnn.NIIS_VALUE is passed to both the count call
        /// and the page call.
        /// </summary>
        public List<BaoCaoDaGui> LayDSDaGuiBaoCao(TCMR_TYPE cnn, CommonBusiness.BaoCaoLuuTru SearchParam, Int32 page_number, Int32 page_size, out decimal tong)
        {
            string strCondition = "";
            if (SearchParam.XA_ID > 0)
            {
                strCondition = @"  SELECT CS.COSO_ID,
                        X.TENXA AS TEN_DIA_PHUONG,
                        X.XA_ID ID
                      FROM COSOTIEMCHUNG CS, XA X
                      WHERE
                      CS.XA_ID = X.XA_ID
                      AND CS.IS_ACTIVE         =0
                      AND X.IS_ACTIVE = 0
                      AND CS.XA_ID = :P_XA_ID ";

            }
            else if (SearchParam.CAP_ID == 3)
            {
                strCondition = @"SELECT CS.COSO_ID,
                                 X.TENXA AS TEN_DIA_PHUONG,   
                                 X.XA_ID ID
                              FROM COSOTIEMCHUNG CS, XA X
                              WHERE 
                              CS.XA_ID           =  X.XA_ID
                              AND CS.IS_ACTIVE   = 0
                              AND X.IS_ACTIVE    = 0
                              AND CS.HUYEN_ID    = :P_HUYEN_ID
                              AND CS.TINH_ID     = :P_TINH_ID
                              AND CS.PHANLOAI    = 0
                              AND CS.HINHTHUC    = 4
                            ";

            }
            else if (SearchParam.CAP_ID == 2)
            {
                strCondition = @"SELECT COSOTIEMCHUNG.COSO_ID,
                                HUYEN.TENHUYEN TEN_DIA_PHUONG,   
                                HUYEN.HUYEN_ID ID
                              FROM COSOTIEMCHUNG, HUYEN
                              WHERE COSOTIEMCHUNG.HUYEN_ID    = HUYEN.HUYEN_ID
                              AND COSOTIEMCHUNG.TINH_ID    = HUYEN.TINH_ID
                              AND COSOTIEMCHUNG.IS_ACTIVE =0
                              AND HUYEN.IS_ACTIVE =0
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                              AND HUYEN.TINH_ID    = :P_TINH_ID";

            }
            else if (SearchParam.CAP_ID == 1)
            {
                strCondition = @"SELECT COSOTIEMCHUNG.COSO_ID, 
                            TINH.TENTINH TEN_DIA_PHUONG, 
                            TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                                and TINH.IS_ACTIVE = 0
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                                AND TINH.VUNG_MIEN = :P_VUNG_MIEN_ID";

            }
            else if (SearchParam.CAP_ID == 0)
            {
                strCondition = @"SELECT COSOTIEMCHUNG.COSO_ID, 
                            TINH.TENTINH TEN_DIA_PHUONG, 
                            TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                                and TINH.IS_ACTIVE = 0";

            }
            // Same solieu definition as the parameterless overload: no TRANG_THAI filter, rn
            // ordered by collated name, NGAY_GUI and THANG.
            string sql = @" WITH diaphuong AS
                            (" + strCondition + @"
                            ),
                        solieu as (
                            SELECT dp.TEN_DIA_PHUONG,
                              tc.BC_TIEM_CHUNG_ID,
                              tc.THANG,
                              tc.NAM,
                              (Case when thang is null then 0 else tc.TRANG_THAI end) TRANG_THAI,
                              TO_CHAR(tc.NGAY_GUI, 'dd/MM/yyyy') as NGAY_GUI,
                              TO_CHAR(tc.NGAY_GUI, 'hh24: mi') as GIO_GUI,
                              row_number() over (order by NLSSORT(dp.TEN_DIA_PHUONG, 'nls_sort = Vietnamese'), TC.NGAY_GUI, TC.THANG) as rn
                            FROM diaphuong dp
                            LEFT JOIN BC_TIEM_CHUNG tc 
                            ON dp.COSO_ID = tc.CO_SO_ID
                            AND tc.IS_ACTIVE  = 0
                            AND tc.LOAI_BAO_CAO = :P_LOAI_BAO_CAO
                            AND TO_DATE('15/'
                              || (
                              CASE
                                WHEN tc.THANG > 9
                                THEN TO_CHAR(tc.THANG)
                                ELSE ('0'
                                  || TO_CHAR(tc.THANG))
                              END)
                              || '/'
                              || TO_CHAR(tc.NAM) , 'dd/MM/yyyy') BETWEEN TO_DATE ('01/'
                              || :P_TU_THANG, 'dd/MM/yyyy')
                            AND TO_DATE ('25/'
                              || :P_TOI_THANG, 'dd/MM/yyyy')
                            order by NLSSORT(dp.TEN_DIA_PHUONG, 'nls_sort = Vietnamese'), TC.NGAY_GUI, TC.THANG
                             )
            ";
            string sqlSel1 = sql + @"  SELECT COUNT(*) FROM solieu ";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("P_XA_ID", SearchParam.XA_ID);
            parameters.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
            parameters.Add("P_TINH_ID", SearchParam.TINH_ID);
            parameters.Add("P_VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID);
            parameters.Add("P_LOAI_BAO_CAO", SearchParam.LOAI_BAO_CAO);
            parameters.Add("P_TU_THANG", SearchParam.TU_THANG);
            parameters.Add("P_TOI_THANG", SearchParam.TOI_THANG);
            // The count runs first and fills tong, against the source selected by cnn.
            tong = QueryFirst<decimal>(sqlSel1, cnn.NIIS_VALUE, parameters, null, null, CommandType.Text);

            string sqlSel2 = sql + @"  SELECT *  FROM solieu  where solieu.rn > :P_From and solieu.rn <= :P_To  order by rn";
            // Same paging arithmetic: P_From is page_size*(page_number-1) and P_To is
            // page_size*page_number.
            parameters.Add("P_From", (page_size * (page_number - 1)));
            parameters.Add("P_To", (page_size * page_number));
            var result = Query<BaoCaoDaGui>(sqlSel2, cnn.NIIS_VALUE, parameters, commandType: CommandType.Text);

            return result.ToList();
        }
        /// <summary>
        /// A paged listing like LayDSDaGuiBaoCao, except that the diaphuong rows are COSOTIEMCHUNG
        /// rows themselves, named by TENCOSO, not by XA, HUYEN or TINH names. CO_SO_ID 0 selects
        /// PHANLOAI 2 rows narrowed by CAP_ID. Any other CO_SO_ID, negative ones included, goes to
        /// the else branch and selects that single row.
        /// </summary>
        public List<BaoCaoDaGui> LayDSDaGuiBaoCao_0502(CommonBusiness.BaoCaoLuuTru SearchParam, Int32 page_number, Int32 page_size, out decimal tong)
        {
            string strCondition = "";
            if (SearchParam.CO_SO_ID == 0)
            {
                // This is the base filter, and the CAP_ID clauses below are appended to it, so
                // each clause must start with AND. CAP_ID 0, or any value other than 1, 2 or 3,
                // appends nothing and lists every IS_ACTIVE 0, PHANLOAI 2 row.
                strCondition = @"SELECT CS.COSO_ID,
                              CS.TENCOSO AS TEN_DIA_PHUONG
                              FROM COSOTIEMCHUNG CS
                              WHERE CS.IS_ACTIVE = 0
                              AND CS.PHANLOAI = 2";
                if (SearchParam.CAP_ID == 3)
                {
                    // CAP_ID 3 needs both TINH_ID and HUYEN_ID to match.
                    strCondition += " AND CS.TINH_ID  = :P_TINH_ID AND CS.HUYEN_ID  = :P_HUYEN_ID ";
                }
                else if (SearchParam.CAP_ID == 2)
                {
                    // CAP_ID 2 filters on TINH_ID only.
                    strCondition += " AND CS.TINH_ID = :P_TINH_ID ";
                }
                else if (SearchParam.CAP_ID == 1)
                {
                    // CAP_ID 1 filters on the COSOTIEMCHUNG row's own VUNG_MIEN_ID column, whereas
                    // LayDSDaGuiBaoCao joins through TINH.VUNG_MIEN.
                    strCondition += " AND CS.VUNG_MIEN_ID = :P_VUNG_MIEN_ID ";
                }
            }
            else
            {
                // This branch has no IS_ACTIVE or PHANLOAI filter, so the requested row is listed
                // whatever those columns hold.
                strCondition = @"SELECT CS.COSO_ID, 
                            CS.TENCOSO AS TEN_DIA_PHUONG 
                            FROM COSOTIEMCHUNG CS
                            WHERE CS.COSO_ID = :P_CO_SO_ID ";
            }
            // The solieu definition matches LayDSDaGuiBaoCao. Status 2 rows are listed, and rn is
            // built the same way.
            string sql = @" WITH diaphuong AS
                            (" + strCondition + @"
                            ),
                        solieu as (
                            SELECT dp.TEN_DIA_PHUONG,
                              tc.BC_TIEM_CHUNG_ID,
                              tc.THANG,
                              tc.NAM,
                              (Case when thang is null then 0 else tc.TRANG_THAI end) TRANG_THAI,
                              TO_CHAR(tc.NGAY_GUI, 'dd/MM/yyyy') as NGAY_GUI,
                              TO_CHAR(tc.NGAY_GUI, 'hh24: mi') as GIO_GUI,
                              row_number() over (order by NLSSORT(dp.TEN_DIA_PHUONG, 'nls_sort = Vietnamese'), TC.NGAY_GUI, TC.THANG) as rn
                            FROM diaphuong dp
                            LEFT JOIN BC_TIEM_CHUNG tc 
                            ON dp.COSO_ID = tc.CO_SO_ID
                            AND tc.IS_ACTIVE  = 0
                            AND tc.LOAI_BAO_CAO = :P_LOAI_BAO_CAO
                            AND TO_DATE('15/'
                              || (
                              CASE
                                WHEN tc.THANG > 9
                                THEN TO_CHAR(tc.THANG)
                                ELSE ('0'
                                  || TO_CHAR(tc.THANG))
                              END)
                              || '/'
                              || TO_CHAR(tc.NAM) , 'dd/MM/yyyy') BETWEEN TO_DATE ('01/'
                              || :P_TU_THANG, 'dd/MM/yyyy')
                            AND TO_DATE ('25/'
                              || :P_TOI_THANG, 'dd/MM/yyyy')
                            order by NLSSORT(dp.TEN_DIA_PHUONG, 'nls_sort = Vietnamese'), TC.NGAY_GUI, TC.THANG
                             )
            ";
            string sqlSel1 = sql + @"  SELECT COUNT(*) FROM solieu ";
            DynamicParameters parameters = new DynamicParameters();
            // P_CO_SO_ID takes the place of P_XA_ID because this CTE never filters by XA.
            parameters.Add("P_CO_SO_ID", SearchParam.CO_SO_ID);
            parameters.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
            parameters.Add("P_TINH_ID", SearchParam.TINH_ID);
            parameters.Add("P_VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID);
            parameters.Add("P_LOAI_BAO_CAO", SearchParam.LOAI_BAO_CAO);
            parameters.Add("P_TU_THANG", SearchParam.TU_THANG);
            parameters.Add("P_TOI_THANG", SearchParam.TOI_THANG);
            // The count comes first and sets tong. The page query below reuses the same parameter
            // object.
            tong = QueryFirst<decimal>(sqlSel1, parameters, null, null, CommandType.Text);

            string sqlSel2 = sql + @"  SELECT *  FROM solieu  where solieu.rn > :P_From and solieu.rn <= :P_To  order by rn";
            // Same bounds as the other listings: page_number 3 with page_size 20 gives rn 41 to
            // 60.
            parameters.Add("P_From", (page_size * (page_number - 1)));
            parameters.Add("P_To", (page_size * page_number));
            var result = Query<BaoCaoDaGui>(sqlSel2, parameters, commandType: CommandType.Text);

            return result.ToList();
        }
        /// <summary>
        /// Same as LayDSDaGuiBaoCao_0502, except that cnn.NIIS_VALUE is passed to both base calls.
        /// </summary>
        public List<BaoCaoDaGui> LayDSDaGuiBaoCao_0502(TCMR_TYPE cnn, CommonBusiness.BaoCaoLuuTru SearchParam, Int32 page_number, Int32 page_size, out decimal tong)
        {
            string strCondition = "";
            // Branching matches the other overload: 0 means a CAP_ID-filtered set, and anything
            // else means a single row.
            if (SearchParam.CO_SO_ID == 0)
            {
                strCondition = @"SELECT CS.COSO_ID,
                              CS.TENCOSO AS TEN_DIA_PHUONG
                              FROM COSOTIEMCHUNG CS
                              WHERE CS.IS_ACTIVE = 0
                              AND CS.PHANLOAI = 2";
                if (SearchParam.CAP_ID == 3)
                {
                    strCondition += " AND CS.TINH_ID  = :P_TINH_ID AND CS.HUYEN_ID  = :P_HUYEN_ID ";
                }
                else if (SearchParam.CAP_ID == 2)
                {
                    strCondition += " AND CS.TINH_ID = :P_TINH_ID ";
                }
                else if (SearchParam.CAP_ID == 1)
                {
                    strCondition += " AND CS.VUNG_MIEN_ID = :P_VUNG_MIEN_ID ";
                }
            }
            else
            {
                strCondition = @"SELECT CS.COSO_ID, 
                            CS.TENCOSO AS TEN_DIA_PHUONG 
                            FROM COSOTIEMCHUNG CS
                            WHERE CS.COSO_ID = :P_CO_SO_ID ";
            }
            string sql = @" WITH diaphuong AS
                            (" + strCondition + @"
                            ),
                        solieu as (
                            SELECT dp.TEN_DIA_PHUONG,
                              tc.BC_TIEM_CHUNG_ID,
                              tc.THANG,
                              tc.NAM,
                              (Case when thang is null then 0 else tc.TRANG_THAI end) TRANG_THAI,
                              TO_CHAR(tc.NGAY_GUI, 'dd/MM/yyyy') as NGAY_GUI,
                              TO_CHAR(tc.NGAY_GUI, 'hh24: mi') as GIO_GUI,
                              row_number() over (order by NLSSORT(dp.TEN_DIA_PHUONG, 'nls_sort = Vietnamese'), TC.NGAY_GUI, TC.THANG) as rn
                            FROM diaphuong dp
                            LEFT JOIN BC_TIEM_CHUNG tc 
                            ON dp.COSO_ID = tc.CO_SO_ID
                            AND tc.IS_ACTIVE  = 0
                            AND tc.LOAI_BAO_CAO = :P_LOAI_BAO_CAO
                            AND TO_DATE('15/'
                              || (
                              CASE
                                WHEN tc.THANG > 9
                                THEN TO_CHAR(tc.THANG)
                                ELSE ('0'
                                  || TO_CHAR(tc.THANG))
                              END)
                              || '/'
                              || TO_CHAR(tc.NAM) , 'dd/MM/yyyy') BETWEEN TO_DATE ('01/'
                              || :P_TU_THANG, 'dd/MM/yyyy')
                            AND TO_DATE ('25/'
                              || :P_TOI_THANG, 'dd/MM/yyyy')
                            order by NLSSORT(dp.TEN_DIA_PHUONG, 'nls_sort = Vietnamese'), TC.NGAY_GUI, TC.THANG
                             )
            ";
            string sqlSel1 = sql + @"  SELECT COUNT(*) FROM solieu ";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("P_CO_SO_ID", SearchParam.CO_SO_ID);
            parameters.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
            parameters.Add("P_TINH_ID", SearchParam.TINH_ID);
            parameters.Add("P_VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID);
            parameters.Add("P_LOAI_BAO_CAO", SearchParam.LOAI_BAO_CAO);
            parameters.Add("P_TU_THANG", SearchParam.TU_THANG);
            parameters.Add("P_TOI_THANG", SearchParam.TOI_THANG);
            // The count against the cnn source, taken before the page query.
            tong = QueryFirst<decimal>(sqlSel1, cnn.NIIS_VALUE, parameters, null, null, CommandType.Text);

            string sqlSel2 = sql + @"  SELECT *  FROM solieu  where solieu.rn > :P_From and solieu.rn <= :P_To  order by rn";
            parameters.Add("P_From", (page_size * (page_number - 1)));
            parameters.Add("P_To", (page_size * page_number));
            // The page query runs against the same cnn source as the count, so tong and the page
            // describe the same rows.
            var result = Query<BaoCaoDaGui>(sqlSel2, cnn.NIIS_VALUE, parameters, commandType: CommandType.Text);

            return result.ToList();
        }
        /// <summary>
        /// Marks one BC_TIEM_CHUNG row with TRANG_THAI 2 and stores UserID in NGUOI_TU_CHOI. From
        /// then on, the value queries in this class, which all require TRANG_THAI != 2, stop
        /// counting that row. The LayDSDaGuiBaoCao listings keep showing it with status 2. An ID
        /// that matches no row changes nothing.
        /// </summary>
        public void ThayDoiTrangThaiBaoCao(decimal bc_tiem_chung_id, decimal UserID)
        {
            // Both values are bound as parameters rather than concatenated into the text.
            string sql = " Update BC_TIEM_CHUNG SET TRANG_THAI = 2, NGUOI_TU_CHOI = :P_USER_ID WHERE BC_TIEM_CHUNG_ID = :P_BC_TIEM_CHUNG_ID ";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("P_USER_ID", UserID);
            parameters.Add("P_BC_TIEM_CHUNG_ID", bc_tiem_chung_id);
            // Sent through the inherited Query helper as a text command. Nothing is returned to
            // the caller.
            this.Query(sql, parameters, null, true, null, CommandType.Text);
        }
        /// <summary>
        /// Adds values per name into TCTEMau02TCMR using a different code set from Mau02_01: DPT1
        /// to DPT3, OPV1 to OPV3, IPV, SO_DU_BL, SOI1, SO_TCDD, SO_TRE_DUOC_BAO_VE_UVSS, PU_NHE and
        /// PU_NANG. No percentages are computed. There is only this overload, and it reads through
        /// the parameterless LayGiaTriBaoCaoLuuTru.
        /// </summary>
        public async Task<List<CommonBusiness.TCTEMau02TCMR>> LaySoLieuBaoCao_Mau02_03_LuuTru(CommonBusiness.BaoCaoLuuTru SearchParam)
        {

            List<CommonBusiness.TCTEMau02TCMR> dsVacXin = new List<CommonBusiness.TCTEMau02TCMR>();
            var valueList = await LayGiaTriBaoCaoLuuTru(SearchParam);
            // One result per distinct name, in the order the names first appear in the query
            // output.
            foreach (var Group in valueList.GroupBy(z => new { z.TEN_DIA_PHUONG }))
            {
                CommonBusiness.TCTEMau02TCMR vacXin = new CommonBusiness.TCTEMau02TCMR
                {
                    TEN_DIA_PHUONG = Group.Key.TEN_DIA_PHUONG,
                };
                foreach (var field in Group)
                {
                    if (!string.IsNullOrEmpty(field.MA_TIEU_CHI))
                    {
                        if (field.MA_TIEU_CHI == "SO_TRE_DUOI_1_TUOI")
                        {
                            // Keeps the first nonzero denominator, as the TCMR_TYPE Mau02_01
                            // overload does. Rows of 150 then 160 leave 150.
                            if (vacXin.SO_TRE_DUOI_1_TUOI == 0)
                            {
                                vacXin.SO_TRE_DUOI_1_TUOI = int.Parse(field.VALUE);
                            }

                        }
                        else if (field.MA_TIEU_CHI == "BCG")
                        {
                            // Every other code in this chain is added across all rows of the name,
                            // so a three-month window gives a three-month total.
                            vacXin.BCG += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "VGBSS_TRUOC_24")
                        {
                            vacXin.VGBSS_TRUOC_24 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "VGBSS_SAU_24")
                        {
                            vacXin.VGBSS_SAU_24 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "DPT1")
                        {
                            vacXin.DPT1 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "DPT2")
                        {
                            vacXin.DPT2 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "DPT3")
                        {
                            vacXin.DPT3 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "OPV1")
                        {
                            vacXin.OPV1 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "OPV2")
                        {
                            vacXin.OPV2 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "OPV3")
                        {
                            vacXin.OPV3 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "IPV")
                        {
                            vacXin.IPV += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "SO_DU_BL")
                        {
                            vacXin.SO_DU_BL += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "SOI1")
                        {
                            vacXin.SOI1 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "SO_TCDD")
                        {
                            vacXin.SO_TCDD += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "SO_TRE_DUOC_BAO_VE_UVSS")
                        {
                            vacXin.SO_TRE_DUOC_BAO_VE_UVSS += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "PU_NHE")
                        {
                            vacXin.PU_NHE += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "PU_NANG")
                        {
                            vacXin.PU_NANG += int.Parse(field.VALUE);
                        }

                    }

                }
                // Added as filled in. No derived fields are set in this method.
                dsVacXin.Add(vacXin);
            }
            return dsVacXin;
        }
        /// <summary>
        /// Builds TCTETren1Tuoi per name from SOI2, RUBELLA, BH4 and the VNNB codes. It then
        /// derives percentages against three different denominators, each guarded on its own. Only
        /// this overload exists, and it reads through the parameterless value query.
        /// </summary>
        public async Task<List<CommonBusiness.TCTETren1Tuoi>> LaySoLieuBaoCao_Mau03_1_LuuTru(CommonBusiness.BaoCaoLuuTru SearchParam)
        {

            List<CommonBusiness.TCTETren1Tuoi> dsVacXin = new List<CommonBusiness.TCTETren1Tuoi>();
            var valueList = await LayGiaTriBaoCaoLuuTru(SearchParam);
            foreach (var Group in valueList.GroupBy(z => new { z.TEN_DIA_PHUONG }))
            {
                CommonBusiness.TCTETren1Tuoi vacXin = new CommonBusiness.TCTETren1Tuoi
                {
                    TEN_DIA_PHUONG = Group.Key.TEN_DIA_PHUONG,
                };
                foreach (var field in Group)
                {
                    if (!string.IsNullOrEmpty(field.MA_TIEU_CHI))
                    {
                        if (field.MA_TIEU_CHI == "SO_TRE_18_THANG")
                        {
                            // Denominator codes are assigned, not added, so the last row read
                            // wins: rows of 120 then 130 leave 130. Which row comes last depends
                            // on the unordered rows within a name, because the query sorts by name
                            // only.
                            vacXin.SO_TRE_18_THANG = int.Parse(field.VALUE);

                        }
                        else if (field.MA_TIEU_CHI == "SOI2")
                        {
                            // Dose codes are added across all rows of the name.
                            vacXin.SOI2 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "RUBELLA")
                        {
                            vacXin.RUBELLA += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "BH4")
                        {
                            vacXin.BH4 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "SO_DOI_TUONG_TIEM_VNNB_1_2")
                        {
                            // Same last-wins rule. VNNB1 and VNNB2 share
                            // SO_DOI_TUONG_TIEM_VNNB_1_2 as their denominator, while VNNB3 has its
                            // own.
                            vacXin.SO_DOI_TUONG_TIEM_VNNB_1_2 = int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "VNNB1")
                        {
                            vacXin.VNNB1 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "VNNB2")
                        {
                            vacXin.VNNB2 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "SO_DOI_TUONG_TIEM_VNNB_3")
                        {
                            vacXin.SO_DOI_TUONG_TIEM_VNNB_3 = int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "VNNB3")
                        {
                            vacXin.VNNB3 += int.Parse(field.VALUE);
                        }

                    }

                }
                // Three separate guards, one per denominator, so a missing value in one group does
                // not zero the others. For example, SO_TRE_18_THANG 200 with SOI2 187 gives 93.5.
                if (vacXin.SO_TRE_18_THANG > 0)
                {
                    // These three ratios use the same rounding as Mau02_01: one decimal, midpoints
                    // away from zero.
                    vacXin.TY_LE_SOI2 = Math.Round(vacXin.SOI2 * 100.0 / vacXin.SO_TRE_18_THANG, 1, MidpointRounding.AwayFromZero);
                    vacXin.TY_LE_RUBELLA = Math.Round(vacXin.RUBELLA * 100.0 / vacXin.SO_TRE_18_THANG, 1, MidpointRounding.AwayFromZero);
                    vacXin.TY_LE_BH4 = Math.Round(vacXin.BH4 * 100.0 / vacXin.SO_TRE_18_THANG, 1, MidpointRounding.AwayFromZero);
                }
                else
                {
                    vacXin.TY_LE_SOI2 = 0;
                    vacXin.TY_LE_RUBELLA = 0;
                    vacXin.TY_LE_BH4 = 0;
                }
                // VNNB1 45 and VNNB2 40 over 48 give 93.75 and 83.33…, which are stored as 93.8
                // and 83.3.
                if (vacXin.SO_DOI_TUONG_TIEM_VNNB_1_2 > 0)
                {
                    vacXin.TY_LE_VNNB1 = Math.Round(vacXin.VNNB1 * 100.0 / vacXin.SO_DOI_TUONG_TIEM_VNNB_1_2, 1, MidpointRounding.AwayFromZero);
                    vacXin.TY_LE_VNNB2 = Math.Round(vacXin.VNNB2 * 100.0 / vacXin.SO_DOI_TUONG_TIEM_VNNB_1_2, 1, MidpointRounding.AwayFromZero);
                }
                else
                {
                    vacXin.TY_LE_VNNB1 = 0;
                    vacXin.TY_LE_VNNB2 = 0;
                }
                // A zero or negative SO_DOI_TUONG_TIEM_VNNB_3 leaves TY_LE_VNNB3 at 0.
                if (vacXin.SO_DOI_TUONG_TIEM_VNNB_3 > 0)
                {
                    vacXin.TY_LE_VNNB3 = Math.Round(vacXin.VNNB3 * 100.0 / vacXin.SO_DOI_TUONG_TIEM_VNNB_3, 1, MidpointRounding.AwayFromZero);
                }
                else
                {
                    vacXin.TY_LE_VNNB3 = 0;
                }
                dsVacXin.Add(vacXin);
            }
            return dsVacXin;
        }
        /// <summary>
        /// Same grouping and last-wins denominators as Mau03_1, but with the _CS codes and
        /// TCTEMau03TCMR as the result type. No percentages are computed.
        /// </summary>
        public async Task<List<CommonBusiness.TCTEMau03TCMR>> LaySoLieuBaoCao_Mau03_3_LuuTru(CommonBusiness.BaoCaoLuuTru SearchParam)
        {

            List<CommonBusiness.TCTEMau03TCMR> dsVacXin = new List<CommonBusiness.TCTEMau03TCMR>();
            var valueList = await LayGiaTriBaoCaoLuuTru(SearchParam);
            foreach (var Group in valueList.GroupBy(z => new { z.TEN_DIA_PHUONG }))
            {
                CommonBusiness.TCTEMau03TCMR vacXin = new CommonBusiness.TCTEMau03TCMR
                {
                    TEN_DIA_PHUONG = Group.Key.TEN_DIA_PHUONG,
                };
                foreach (var field in Group)
                {
                    if (!string.IsNullOrEmpty(field.MA_TIEU_CHI))
                    {
                        if (field.MA_TIEU_CHI == "SO_TRE_18_THANG")
                        {
                            // Assigned, so the last row of the name wins, as in Mau03_1.
                            vacXin.SO_TRE_18_THANG = int.Parse(field.VALUE);

                        }
                        else if (field.MA_TIEU_CHI == "MR_CS")
                        {
                            // The _CS dose codes are added across all rows of the name.
                            vacXin.MR_CS += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "DPT4_CS")
                        {
                            vacXin.DPT4_CS += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "SO_DOI_TUONG_TIEM_VNNB_1_2")
                        {
                            vacXin.SO_DOI_TUONG_TIEM_VNNB_1_2 = int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "VNNB1_CS")
                        {
                            vacXin.VNNB1_CS += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "VNNB2_CS")
                        {
                            vacXin.VNNB2_CS += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "SO_DOI_TUONG_TIEM_VNNB_3")
                        {
                            vacXin.SO_DOI_TUONG_TIEM_VNNB_3 = int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "VNNB3_CS")
                        {
                            vacXin.VNNB3_CS += int.Parse(field.VALUE);
                        }

                    }

                }

                // Added without any derived fields.
                dsVacXin.Add(vacXin);
            }
            return dsVacXin;
        }

        /// <summary>
        /// Adds sixteen codes per name into UonVanPhuNu, reading through the TCMR_TYPE value query.
        /// Every code is added across rows, including SO_PHU_NU_CO_THAI and SO_PHU_NU_15_35, so a
        /// three-month window sums three monthly figures for those as well. No percentages are
        /// computed.
        /// </summary>
        public async Task<List<UonVanPhuNu>> LaySoLieuBaoCao_Mau04_1_LuuTru(TCMR_TYPE cnn, CommonBusiness.BaoCaoLuuTru SearchParam)
        {
            List<UonVanPhuNu> dsVacXin = new List<UonVanPhuNu>();
            var valueList = await LayGiaTriBaoCaoLuuTru(cnn, SearchParam);
            foreach (var Group in valueList.GroupBy(z => new { z.TEN_DIA_PHUONG }))
            {
                UonVanPhuNu vacXin = new UonVanPhuNu
                {
                    TEN_DIA_PHUONG = Group.Key.TEN_DIA_PHUONG,
                };
                foreach (var field in Group)
                {
                    if (!string.IsNullOrEmpty(field.MA_TIEU_CHI))
                    {
                        // No code in this chain is assigned or guarded; all of them accumulate
                        // with +=.
                        if (field.MA_TIEU_CHI == "SO_PHU_NU_CO_THAI")
                        {
                            vacXin.SO_PHU_NU_CO_THAI += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "SO_PNCT_UV1")
                        {
                            vacXin.SO_PNCT_UV1 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "SO_PNCT_UV2")
                        {
                            vacXin.SO_PNCT_UV2 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "SO_PNCT_UV3")
                        {
                            vacXin.SO_PNCT_UV3 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "SO_PNCT_UV4")
                        {
                            vacXin.SO_PNCT_UV4 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "SO_PNCT_UV5")
                        {
                            vacXin.SO_PNCT_UV5 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "SO_PNCT_UV2_PLUS")
                        {
                            vacXin.SO_PNCT_UV2_PLUS += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "SO_PHU_NU_15_35")
                        {
                            vacXin.SO_PHU_NU_15_35 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "SO_PN1535_UV1")
                        {
                            vacXin.SO_PN1535_UV1 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "SO_PN1535_UV2")
                        {
                            vacXin.SO_PN1535_UV2 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "SO_PN1535_UV3")
                        {
                            vacXin.SO_PN1535_UV3 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "CHET_SO_SINH_TONG")
                        {
                            vacXin.CHET_SO_SINH_TONG += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "CHET_SO_SINH_DIEU_TRA")
                        {
                            vacXin.CHET_SO_SINH_DIEU_TRA += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "UVSS_MAC")
                        {
                            vacXin.UVSS_MAC += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "UVSS_DIEU_TRA")
                        {
                            vacXin.UVSS_DIEU_TRA += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "UVSS_CHET")
                        {
                            vacXin.UVSS_CHET += int.Parse(field.VALUE);
                        }
                    }
                }
                // One entry per distinct name, in the query's name order.
                dsVacXin.Add(vacXin);
            }
            return dsVacXin;
        }
        /// <summary>
        /// Same mapping as the TCMR_TYPE overload, reading through the parameterless value query.
        /// </summary>
        public async Task<List<UonVanPhuNu>> LaySoLieuBaoCao_Mau04_1_LuuTru(CommonBusiness.BaoCaoLuuTru SearchParam)
        {

            List<UonVanPhuNu> dsVacXin = new List<UonVanPhuNu>();
            var valueList = await LayGiaTriBaoCaoLuuTru(SearchParam);
            foreach (var Group in valueList.GroupBy(z => new { z.TEN_DIA_PHUONG }))
            {
                UonVanPhuNu vacXin = new UonVanPhuNu
                {
                    TEN_DIA_PHUONG = Group.Key.TEN_DIA_PHUONG,
                };
                foreach (var field in Group)
                {
                    if (!string.IsNullOrEmpty(field.MA_TIEU_CHI))
                    {
                        if (field.MA_TIEU_CHI == "SO_PHU_NU_CO_THAI")
                        {
                            vacXin.SO_PHU_NU_CO_THAI += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "SO_PNCT_UV1")
                        {
                            vacXin.SO_PNCT_UV1 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "SO_PNCT_UV2")
                        {
                            vacXin.SO_PNCT_UV2 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "SO_PNCT_UV3")
                        {
                            vacXin.SO_PNCT_UV3 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "SO_PNCT_UV4")
                        {
                            vacXin.SO_PNCT_UV4 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "SO_PNCT_UV5")
                        {
                            vacXin.SO_PNCT_UV5 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "SO_PNCT_UV2_PLUS")
                        {
                            vacXin.SO_PNCT_UV2_PLUS += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "SO_PHU_NU_15_35")
                        {
                            vacXin.SO_PHU_NU_15_35 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "SO_PN1535_UV1")
                        {
                            vacXin.SO_PN1535_UV1 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "SO_PN1535_UV2")
                        {
                            vacXin.SO_PN1535_UV2 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "SO_PN1535_UV3")
                        {
                            vacXin.SO_PN1535_UV3 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "CHET_SO_SINH_TONG")
                        {
                            vacXin.CHET_SO_SINH_TONG += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "CHET_SO_SINH_DIEU_TRA")
                        {
                            vacXin.CHET_SO_SINH_DIEU_TRA += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "UVSS_MAC")
                        {
                            vacXin.UVSS_MAC += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "UVSS_DIEU_TRA")
                        {
                            vacXin.UVSS_DIEU_TRA += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "UVSS_CHET")
                        {
                            vacXin.UVSS_CHET += int.Parse(field.VALUE);
                        }
                    }
                }
                dsVacXin.Add(vacXin);
            }
            return dsVacXin;
        }

        /// <summary>
        /// Synchronous. Reads rows from LayGiaTriBaoCaoLuuTru_Mau05, whose set for CAP_ID 0 to 2
        /// also walks the COSO_ID_CHA tree. Seventeen codes, SO_DOI_TUONG included, are added per
        /// name into KetQuaTiemVGBBO, with no percentages.
        /// </summary>
        public List<KetQuaTiemVGBBO> LaySoLieuBaoCao_Mau05_1_LuuTru(CommonBusiness.BaoCaoLuuTru SearchParam)
        {

            List<KetQuaTiemVGBBO> dsVacXin = new List<KetQuaTiemVGBBO>();
            // The source query is synchronous, so this method is not async and returns the list
            // directly.
            var valueList = LayGiaTriBaoCaoLuuTru_Mau05(SearchParam);
            // Grouping by name is what merges a subtree. A descendant gets the TINH or HUYEN name
            // of its own row, so descendants in the same TINH or HUYEN as their cs_temp root land
            // in the root's entry. Groups follow the query's PHANLOAI-then-name order.
            foreach (var Group in valueList.GroupBy(z => new { z.TEN_DIA_PHUONG }))
            {
                KetQuaTiemVGBBO vacXin = new KetQuaTiemVGBBO
                {
                    TEN_DIA_PHUONG = Group.Key.TEN_DIA_PHUONG,
                };
                foreach (var field in Group)
                {
                    if (!string.IsNullOrEmpty(field.MA_TIEU_CHI))
                    {
                        if (field.MA_TIEU_CHI == "SO_DOI_TUONG")
                        {
                            // SO_DOI_TUONG is added like the dose codes, so it grows with every
                            // row of the name.
                            vacXin.SO_DOI_TUONG += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "BCG")
                        {
                            vacXin.BCG += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "VGBSS_TRUOC_24")
                        {
                            vacXin.VGBSS_TRUOC_24 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "VGBSS_SAU_24")
                        {
                            vacXin.VGBSS_SAU_24 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "DPT1")
                        {
                            vacXin.DPT1 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "DPT2")
                        {
                            vacXin.DPT2 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "DPT3")
                        {
                            vacXin.DPT3 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "OPV1")
                        {
                            vacXin.OPV1 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "OPV2")
                        {
                            vacXin.OPV2 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "OPV3")
                        {
                            vacXin.OPV3 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "IPV")
                        {
                            vacXin.IPV += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "SOI1")
                        {
                            vacXin.SOI1 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "RUBELA")
                        {
                            vacXin.RUBELA += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "DPT4")
                        {
                            vacXin.DPT4 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "VNNB1")
                        {
                            vacXin.VNNB1 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "VNNB2")
                        {
                            vacXin.VNNB2 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "VNNB3")
                        {
                            vacXin.VNNB3 += int.Parse(field.VALUE);
                        }
                    }
                }
                dsVacXin.Add(vacXin);
            }
            return dsVacXin;
        }
        /// <summary>
        /// Same mapping as the parameterless overload, reading through the TCMR_TYPE variant of the
        /// Mau05 query.
        /// </summary>
        public List<KetQuaTiemVGBBO> LaySoLieuBaoCao_Mau05_1_LuuTru(TCMR_TYPE cnn, CommonBusiness.BaoCaoLuuTru SearchParam)
        {

            List<KetQuaTiemVGBBO> dsVacXin = new List<KetQuaTiemVGBBO>();
            // cnn is passed on to the value query unchanged.
            var valueList = LayGiaTriBaoCaoLuuTru_Mau05(cnn, SearchParam);
            foreach (var Group in valueList.GroupBy(z => new { z.TEN_DIA_PHUONG }))
            {
                KetQuaTiemVGBBO vacXin = new KetQuaTiemVGBBO
                {
                    TEN_DIA_PHUONG = Group.Key.TEN_DIA_PHUONG,
                };
                foreach (var field in Group)
                {
                    if (!string.IsNullOrEmpty(field.MA_TIEU_CHI))
                    {
                        if (field.MA_TIEU_CHI == "SO_DOI_TUONG")
                        {
                            vacXin.SO_DOI_TUONG += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "BCG")
                        {
                            vacXin.BCG += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "VGBSS_TRUOC_24")
                        {
                            vacXin.VGBSS_TRUOC_24 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "VGBSS_SAU_24")
                        {
                            vacXin.VGBSS_SAU_24 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "DPT1")
                        {
                            vacXin.DPT1 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "DPT2")
                        {
                            vacXin.DPT2 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "DPT3")
                        {
                            vacXin.DPT3 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "OPV1")
                        {
                            vacXin.OPV1 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "OPV2")
                        {
                            vacXin.OPV2 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "OPV3")
                        {
                            vacXin.OPV3 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "IPV")
                        {
                            vacXin.IPV += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "SOI1")
                        {
                            vacXin.SOI1 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "RUBELA")
                        {
                            vacXin.RUBELA += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "DPT4")
                        {
                            vacXin.DPT4 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "VNNB1")
                        {
                            vacXin.VNNB1 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "VNNB2")
                        {
                            vacXin.VNNB2 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "VNNB3")
                        {
                            vacXin.VNNB3 += int.Parse(field.VALUE);
                        }
                    }
                }
                dsVacXin.Add(vacXin);
            }
            return dsVacXin;
        }

        /// <summary>
        /// Synchronous. Adds nine codes per name, SO_DOI_TUONG, UV1 to UV5, UV5_PLUS, PU_NHE and
        /// PU_NGHIEMTRONG, into TCUVPNMau0502KetQuaBO from LayBaoCaoLuuTru_Mau05_02. No percentages
        /// are computed.
        /// </summary>
        public List<CommonBusiness.TCUVPNMau0502KetQuaBO> LaySoLieuBaoCao_Mau05_2_LuuTru(CommonBusiness.BaoCaoLuuTru SearchParam)
        {

            List<CommonBusiness.TCUVPNMau0502KetQuaBO> dsVacXin = new List<CommonBusiness.TCUVPNMau0502KetQuaBO>();
            // In the CAP_ID 0, 1 and 2 sets several COSOTIEMCHUNG rows can share one TENTINH or
            // TENHUYEN, so their values are added into a single entry here.
            var valueList = LayBaoCaoLuuTru_Mau05_02(SearchParam);
            foreach (var Group in valueList.GroupBy(z => new { z.TEN_DIA_PHUONG }))
            {
                CommonBusiness.TCUVPNMau0502KetQuaBO vacXin = new CommonBusiness.TCUVPNMau0502KetQuaBO
                {
                    TEN_DIA_PHUONG = Group.Key.TEN_DIA_PHUONG,
                };
                foreach (var field in Group)
                {
                    if (!string.IsNullOrEmpty(field.MA_TIEU_CHI))
                    {
                        if (field.MA_TIEU_CHI == "SO_DOI_TUONG")
                        {
                            vacXin.SO_DOI_TUONG += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "UV1")
                        {
                            vacXin.UV1 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "UV2")
                        {
                            vacXin.UV2 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "UV3")
                        {
                            vacXin.UV3 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "UV4")
                        {
                            vacXin.UV4 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "UV5")
                        {
                            vacXin.UV5 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "UV5_PLUS")
                        {
                            vacXin.UV5_PLUS += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "PU_NHE")
                        {
                            vacXin.PU_NHE += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "PU_NGHIEMTRONG")
                        {
                            vacXin.PU_NGHIEMTRONG += int.Parse(field.VALUE);
                        }

                    }

                }

                dsVacXin.Add(vacXin);
            }
            return dsVacXin;
        }
        /// <summary>
        /// Same mapping, reading through the TCMR_TYPE variant of LayBaoCaoLuuTru_Mau05_02.
        /// </summary>
        public List<CommonBusiness.TCUVPNMau0502KetQuaBO> LaySoLieuBaoCao_Mau05_2_LuuTru(TCMR_TYPE cnn, CommonBusiness.BaoCaoLuuTru SearchParam)
        {

            List<CommonBusiness.TCUVPNMau0502KetQuaBO> dsVacXin = new List<CommonBusiness.TCUVPNMau0502KetQuaBO>();
            // cnn chooses the source; the grouping below is identical to the other overload.
            var valueList = LayBaoCaoLuuTru_Mau05_02(cnn, SearchParam);
            foreach (var Group in valueList.GroupBy(z => new { z.TEN_DIA_PHUONG }))
            {
                CommonBusiness.TCUVPNMau0502KetQuaBO vacXin = new CommonBusiness.TCUVPNMau0502KetQuaBO
                {
                    TEN_DIA_PHUONG = Group.Key.TEN_DIA_PHUONG,
                };
                foreach (var field in Group)
                {
                    if (!string.IsNullOrEmpty(field.MA_TIEU_CHI))
                    {
                        if (field.MA_TIEU_CHI == "SO_DOI_TUONG")
                        {
                            vacXin.SO_DOI_TUONG += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "UV1")
                        {
                            vacXin.UV1 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "UV2")
                        {
                            vacXin.UV2 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "UV3")
                        {
                            vacXin.UV3 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "UV4")
                        {
                            vacXin.UV4 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "UV5")
                        {
                            vacXin.UV5 += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "UV5_PLUS")
                        {
                            vacXin.UV5_PLUS += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "PU_NHE")
                        {
                            vacXin.PU_NHE += int.Parse(field.VALUE);
                        }
                        else if (field.MA_TIEU_CHI == "PU_NGHIEMTRONG")
                        {
                            vacXin.PU_NGHIEMTRONG += int.Parse(field.VALUE);
                        }

                    }

                }

                dsVacXin.Add(vacXin);
            }
            return dsVacXin;
        }

        /// <summary>
        /// A variant of LayGiaTriBaoCaoLuuTru whose set starts from COSOTIEMCHUNG rows and, for
        /// CAP_ID 2, 1 and 0, adds every descendant reachable through COSO_ID_CHA. Each branch
        /// writes the whole WITH clause itself, and its rows carry PHANLOAI for the final sort.
        /// Descendant rows get PHANLOAI 0. As in the other value queries, no branch match leaves
        /// strCondition empty.
        /// </summary>
        public List<ValueBCLuuTru> LayGiaTriBaoCaoLuuTru_Mau05(CommonBusiness.BaoCaoLuuTru SearchParam)
        {
            string strCondition = "";
            // A positive XA_ID or PHAN_LOAI 2 reduces the set to the single row CO_SO_ID, named by
            // TENCOSO. XA_ID is only tested here; its value is bound but not referenced by this
            // SQL.
            if (SearchParam.XA_ID > 0 || SearchParam.PHAN_LOAI == 2)
            {
                strCondition = @" WITH diaphuong as 
                            ( SELECT 
                              cs.coso_id ,
                              cs.tencoso as TEN_DIA_PHUONG,
                              cs.PHANLOAI
                            FROM cosotiemchung cs
                            WHERE cs.coso_id = :p_co_so_id
                            AND cs.is_active = 0 )
            ";
            }
            else if (SearchParam.CAP_ID == 3)
            {
                // CAP_ID 3 takes only the direct children of CO_SO_ID, each under its own TENCOSO.
                // There is no CONNECT BY, so grandchildren are not included.
                strCondition = @" WITH diaphuong as 
                           ( SELECT cs.coso_id ,
                              cs.tencoso as TEN_DIA_PHUONG,
                              cs.PHANLOAI
                            FROM cosotiemchung cs
                            WHERE cs.coso_id_cha = :p_co_so_id
                            AND cs.is_active = 0 )
                            ";
            }
            else if (SearchParam.CAP_ID == 2)
            {
                // CAP_ID 2: cs_temp holds the direct children of CO_SO_ID, named by their HUYEN or
                // by TENCOSO when no HUYEN matches. diaphuong adds every descendant of those
                // children through CONNECT BY, named by its own HUYEN and given PHANLOAI 0. The
                // first arm repeats coso_id as COSO_ID_CHA so that both UNION ALL arms have four
                // columns. Example: a child in HUYEN H with two grandchildren in H yields three
                // rows named H, which the caller adds together.
                strCondition = @" WITH cs_temp AS
                         (SELECT cs.coso_id,
                              t.TENTINH,
                              NVL(h.TENHUYEN, cs.tencoso) as TEN_DIA_PHUONG,
                             cs.PHANLOAI
                           FROM cosotiemchung cs  
                            LEFT JOIN Tinh t on t.TINH_ID = cs.TINH_ID
                            LEFT JOIN Huyen h on h.HUYEN_ID = cs.HUYEN_ID
                           WHERE cs.coso_id_cha = :p_co_so_id
                           AND cs.is_active = 0
                         ),
                        diaphuong as (
                                    SELECT coso_id, coso_id COSO_ID_CHA, TEN_DIA_PHUONG, PHANLOAI from cs_temp
                                        UNION ALL
                                    SELECT c.coso_id, c.COSO_ID_CHA, h.TENHUYEN as TEN_DIA_PHUONG, 0
                                         FROM COSOTIEMCHUNG c
                                            LEFT JOIN Tinh t on t.TINH_ID = c.TINH_ID
                                            LEFT JOIN Huyen h on h.HUYEN_ID = c.HUYEN_ID
                                         WHERE c.IS_ACTIVE = 0
                                           CONNECT BY PRIOR c.COSO_ID = c.COSO_ID_CHA
                                           START WITH c.COSO_ID_CHA IN
                                           (SELECT coso_id FROM cs_temp
                        )) ";
            }
            else if (SearchParam.CAP_ID == 1)
            {
                // CAP_ID 1: cs_temp holds the HINHTHUC 2 rows of VUNG_MIEN_ID, named by their TINH
                // or by TENCOSO. CONNECT BY descendants are named by their own TINH and get
                // PHANLOAI 0. CO_SO_ID plays no part in this branch.
                strCondition = @"  WITH cs_temp AS ( SELECT cs.coso_id ,
                              cs.PHANLOAI,
                              NVL(t.TENTINH, cs.tencoso) as TEN_DIA_PHUONG
                            FROM cosotiemchung cs
                            LEFT JOIN Tinh t on t.TINH_ID = cs.TINH_ID
                            WHERE  cs.hinhthuc = 2
                            AND cs.is_active = 0
                            AND cs.vung_mien_id = :P_VUNG_MIEN_ID
                            ), 
                            diaphuong AS (
                            SELECT coso_id, TEN_DIA_PHUONG, PHANLOAI
                                from cs_temp
                                UNION ALL
                                SELECT c.coso_id, t.TENTINH as TEN_DIA_PHUONG, 0
                                    FROM COSOTIEMCHUNG c
                                        LEFT JOIN Tinh t on t.TINH_ID = c.TINH_ID
                                    WHERE c.IS_ACTIVE            = 0 
                                    CONNECT BY PRIOR c.COSO_ID = c.COSO_ID_CHA
                                    START WITH c.COSO_ID_CHA  IN
                                    (SELECT coso_id FROM cs_temp )
                        )
                
                    ";
            }
            else if (SearchParam.CAP_ID == 0)
            {
                // CAP_ID 0 is the CAP_ID 1 query without the vung_mien_id filter, so every
                // HINHTHUC 2 root and its descendants are taken.
                strCondition = @"  WITH cs_temp AS ( SELECT cs.coso_id ,
                              cs.PHANLOAI,
                              NVL(t.TENTINH, cs.tencoso) as TEN_DIA_PHUONG
                            FROM cosotiemchung cs
                            LEFT JOIN Tinh t on t.TINH_ID = cs.TINH_ID
                            WHERE  cs.hinhthuc = 2
                            AND cs.is_active = 0
                            ), 
                            diaphuong AS (
                            SELECT coso_id, TEN_DIA_PHUONG, PHANLOAI
                                from cs_temp
                                UNION ALL
                                SELECT c.coso_id, t.TENTINH as TEN_DIA_PHUONG, 0
                                    FROM COSOTIEMCHUNG c
                                        LEFT JOIN Tinh t on t.TINH_ID = c.TINH_ID
                                    WHERE c.IS_ACTIVE            = 0 
                                    CONNECT BY PRIOR c.COSO_ID = c.COSO_ID_CHA
                                    START WITH c.COSO_ID_CHA  IN
                                    (SELECT coso_id FROM cs_temp )
                        )
                
                    ";


            }
            // The per-value SELECT and the month window match LayGiaTriBaoCaoLuuTru. Only the sort
            // differs: PHANLOAI comes first, so rows of each PHANLOAI value form their own block,
            // sorted by name. The caller's groups follow the first row of each name.
            string sql = strCondition + @" 
                            SELECT
                            dp.TEN_DIA_PHUONG,
                            at.MA_TIEU_CHI,
                            vl.VALUE
                            FROM diaphuong dp
                            LEFT JOIN BC_TIEM_CHUNG tc ON dp.COSO_ID = tc.CO_SO_ID and tc.IS_ACTIVE = 0 AND tc.LOAI_BAO_CAO = :P_LOAI_BAO_CAO and tc.TRANG_THAI != 2
                            AND TO_DATE('15/'
                                              || (
                                              CASE
                                                WHEN tc.THANG > 9
                                                THEN TO_CHAR(tc.THANG)
                                                ELSE
                                                ('0'
                                                  || TO_CHAR(tc.THANG))
                                              END)
                                              || '/'
                                              || TO_CHAR(tc.NAM) , 'dd/MM/yyyy') 
                                              BETWEEN TO_DATE ('01/'
                                              || :P_TU_THANG, 'dd/MM/yyyy')
                                            AND TO_DATE ('25/'
                                              || :P_TOI_THANG, 'dd/MM/yyyy')
                            LEFT JOIN BC_TIEM_CHUNG_VALUE vl on tc.BC_TIEM_CHUNG_ID = vl.BC_TIEM_CHUNG_ID
                            LEFT JOIN BC_TIEM_CHUNG_ATTRIBUTE at on at.ATTRIBUTE_ID = vl.ATTRIBUTE_ID
      
                            Order by dp.PHANLOAI, dp.TEN_DIA_PHUONG
            ";
            // Eight values are bound. CO_SO_ID drives most branches, and VUNG_MIEN_ID is needed
            // only by CAP_ID 1.
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("P_CO_SO_ID", SearchParam.CO_SO_ID);
            parameters.Add("P_XA_ID", SearchParam.XA_ID);
            parameters.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
            parameters.Add("P_TINH_ID", SearchParam.TINH_ID);
            parameters.Add("P_VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID);
            parameters.Add("P_LOAI_BAO_CAO", SearchParam.LOAI_BAO_CAO);
            parameters.Add("P_TU_THANG", SearchParam.TU_THANG);
            parameters.Add("P_TOI_THANG", SearchParam.TOI_THANG);
            // Runs synchronously with buffered: true and returns a fully loaded list.
            return this.Query<ValueBCLuuTru>(sql, parameters, commandTimeout: null, commandType: CommandType.Text, buffered: true).ToList();
        }
        /// <summary>
        /// Same SQL as the overload above, run against the source named by cnn.NIIS_VALUE.
        /// </summary>
        public List<ValueBCLuuTru> LayGiaTriBaoCaoLuuTru_Mau05(TCMR_TYPE cnn, CommonBusiness.BaoCaoLuuTru SearchParam)
        {
            string strCondition = "";
            // Same branch order: the single-row case is tested before any CAP_ID value.
            if (SearchParam.XA_ID > 0 || SearchParam.PHAN_LOAI == 2)
            {
                strCondition = @" WITH diaphuong as 
                            ( SELECT 
                              cs.coso_id ,
                              cs.tencoso as TEN_DIA_PHUONG,
                              cs.PHANLOAI
                            FROM cosotiemchung cs
                            WHERE cs.coso_id = :p_co_so_id
                            AND cs.is_active = 0 )
            ";
            }
            else if (SearchParam.CAP_ID == 3)
            {
                strCondition = @" WITH diaphuong as 
                           ( SELECT cs.coso_id ,
                              cs.tencoso as TEN_DIA_PHUONG,
                              cs.PHANLOAI
                            FROM cosotiemchung cs
                            WHERE cs.coso_id_cha = :p_co_so_id
                            AND cs.is_active = 0 )
                            ";
            }
            else if (SearchParam.CAP_ID == 2)
            {
                strCondition = @" WITH cs_temp AS
                         (SELECT cs.coso_id,
                              t.TENTINH,
                              NVL(h.TENHUYEN, cs.tencoso) as TEN_DIA_PHUONG,
                             cs.PHANLOAI
                           FROM cosotiemchung cs  
                            LEFT JOIN Tinh t on t.TINH_ID = cs.TINH_ID
                            LEFT JOIN Huyen h on h.HUYEN_ID = cs.HUYEN_ID
                           WHERE cs.coso_id_cha = :p_co_so_id
                           AND cs.is_active = 0
                         ),
                        diaphuong as (
                                    SELECT coso_id, coso_id COSO_ID_CHA, TEN_DIA_PHUONG, PHANLOAI from cs_temp
                                        UNION ALL
                                    SELECT c.coso_id, c.COSO_ID_CHA, h.TENHUYEN as TEN_DIA_PHUONG, 0
                                         FROM COSOTIEMCHUNG c
                                            LEFT JOIN Tinh t on t.TINH_ID = c.TINH_ID
                                            LEFT JOIN Huyen h on h.HUYEN_ID = c.HUYEN_ID
                                         WHERE c.IS_ACTIVE = 0
                                           CONNECT BY PRIOR c.COSO_ID = c.COSO_ID_CHA
                                           START WITH c.COSO_ID_CHA IN
                                           (SELECT coso_id FROM cs_temp
                        )) ";
            }
            else if (SearchParam.CAP_ID == 1)
            {
                strCondition = @"  WITH cs_temp AS ( SELECT cs.coso_id ,
                              cs.PHANLOAI,
                              NVL(t.TENTINH, cs.tencoso) as TEN_DIA_PHUONG
                            FROM cosotiemchung cs
                            LEFT JOIN Tinh t on t.TINH_ID = cs.TINH_ID
                            WHERE  cs.hinhthuc = 2
                            AND cs.is_active = 0
                            AND cs.vung_mien_id = :P_VUNG_MIEN_ID
                            ), 
                            diaphuong AS (
                            SELECT coso_id, TEN_DIA_PHUONG, PHANLOAI
                                from cs_temp
                                UNION ALL
                                SELECT c.coso_id, t.TENTINH as TEN_DIA_PHUONG, 0
                                    FROM COSOTIEMCHUNG c
                                        LEFT JOIN Tinh t on t.TINH_ID = c.TINH_ID
                                    WHERE c.IS_ACTIVE            = 0 
                                    CONNECT BY PRIOR c.COSO_ID = c.COSO_ID_CHA
                                    START WITH c.COSO_ID_CHA  IN
                                    (SELECT coso_id FROM cs_temp )
                        )
                
                    ";
            }
            else if (SearchParam.CAP_ID == 0)
            {
                strCondition = @"  WITH cs_temp AS ( SELECT cs.coso_id ,
                              cs.PHANLOAI,
                              NVL(t.TENTINH, cs.tencoso) as TEN_DIA_PHUONG
                            FROM cosotiemchung cs
                            LEFT JOIN Tinh t on t.TINH_ID = cs.TINH_ID
                            WHERE  cs.hinhthuc = 2
                            AND cs.is_active = 0
                            ), 
                            diaphuong AS (
                            SELECT coso_id, TEN_DIA_PHUONG, PHANLOAI
                                from cs_temp
                                UNION ALL
                                SELECT c.coso_id, t.TENTINH as TEN_DIA_PHUONG, 0
                                    FROM COSOTIEMCHUNG c
                                        LEFT JOIN Tinh t on t.TINH_ID = c.TINH_ID
                                    WHERE c.IS_ACTIVE            = 0 
                                    CONNECT BY PRIOR c.COSO_ID = c.COSO_ID_CHA
                                    START WITH c.COSO_ID_CHA  IN
                                    (SELECT coso_id FROM cs_temp )
                        )
                
                    ";


            }
            // Identical value SELECT, month window and PHANLOAI-then-name sort.
            string sql = strCondition + @" 
                            SELECT
                            dp.TEN_DIA_PHUONG,
                            at.MA_TIEU_CHI,
                            vl.VALUE
                            FROM diaphuong dp
                            LEFT JOIN BC_TIEM_CHUNG tc ON dp.COSO_ID = tc.CO_SO_ID and tc.IS_ACTIVE = 0 AND tc.LOAI_BAO_CAO = :P_LOAI_BAO_CAO and tc.TRANG_THAI != 2
                            AND TO_DATE('15/'
                                              || (
                                              CASE
                                                WHEN tc.THANG > 9
                                                THEN TO_CHAR(tc.THANG)
                                                ELSE
                                                ('0'
                                                  || TO_CHAR(tc.THANG))
                                              END)
                                              || '/'
                                              || TO_CHAR(tc.NAM) , 'dd/MM/yyyy') 
                                              BETWEEN TO_DATE ('01/'
                                              || :P_TU_THANG, 'dd/MM/yyyy')
                                            AND TO_DATE ('25/'
                                              || :P_TOI_THANG, 'dd/MM/yyyy')
                            LEFT JOIN BC_TIEM_CHUNG_VALUE vl on tc.BC_TIEM_CHUNG_ID = vl.BC_TIEM_CHUNG_ID
                            LEFT JOIN BC_TIEM_CHUNG_ATTRIBUTE at on at.ATTRIBUTE_ID = vl.ATTRIBUTE_ID
      
                            Order by dp.PHANLOAI, dp.TEN_DIA_PHUONG
            ";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("P_CO_SO_ID", SearchParam.CO_SO_ID);
            parameters.Add("P_XA_ID", SearchParam.XA_ID);
            parameters.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
            parameters.Add("P_TINH_ID", SearchParam.TINH_ID);
            parameters.Add("P_VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID);
            parameters.Add("P_LOAI_BAO_CAO", SearchParam.LOAI_BAO_CAO);
            parameters.Add("P_TU_THANG", SearchParam.TU_THANG);
            parameters.Add("P_TOI_THANG", SearchParam.TOI_THANG);
            // The only line that differs from the parameterless overload.
            return this.Query<ValueBCLuuTru>(sql, cnn.NIIS_VALUE, parameters, commandTimeout: null, commandType: CommandType.Text, buffered: true).ToList();
        }
        /// <summary>
        /// The value query for Mau05_2. Its diaphuong rows carry LocationId, the COSOTIEMCHUNG ID
        /// joined to BC_TIEM_CHUNG, and dpID, the sort key, alongside TEN_DIA_PHUONG. CO_SO_ID 0
        /// picks the set by CAP_ID, and a positive CO_SO_ID picks that one row. A negative
        /// CO_SO_ID, or a CAP_ID whose required ID is not positive, leaves strCondition empty.
        /// </summary>
        public List<ValueBCLuuTru> LayBaoCaoLuuTru_Mau05_02(CommonBusiness.BaoCaoLuuTru SearchParam)
        {
            string strCondition = "";
            if (SearchParam.CO_SO_ID == 0)
            {
                // With no CO_SO_ID, CAP_ID decides the set. Branches 1 to 3 also require their own
                // ID to be positive.
                if (SearchParam.CAP_ID == 0)
                {
                    // Every TINH with IS_ACTIVE 0 appears, and the LEFT JOIN attaches its PHANLOAI
                    // 2 COSOTIEMCHUNG rows. A TINH with none still gives one row with a null
                    // LocationId, which matches no BC_TIEM_CHUNG row, so the caller lists it with
                    // no added counts. A TINH with two such rows gives two rows under one TENTINH,
                    // which the caller merges.
                    strCondition += @"select cs.COSO_ID as LocationId, t.tinh_id as dpID, cs.TENCOSO, t.TENTINH  as TEN_DIA_PHUONG, cs.HINHTHUC, cs.PHANLOAI
                            FROM TINH t
                            left join (select  TENCOSO, COSO_ID, HINHTHUC,PHANLOAI, TINH_ID from COSOTIEMCHUNG 
                            where  is_active = 0  and phanloai = 2
                             ) cs  
                            on t.TINH_ID = cs.TINH_ID 
                            where t.is_active = 0 ";
                }
                else if (SearchParam.CAP_ID == 1 && SearchParam.VUNG_MIEN_ID > 0)
                {
                    // CAP_ID 1 has the same shape, restricted to TINH rows whose VUNG_MIEN equals
                    // VUNG_MIEN_ID and to COSOTIEMCHUNG rows with that vung_mien_id.
                    strCondition += @"select cs.COSO_ID as LocationId, t.tinh_id as dpID, cs.TENCOSO, t.TENTINH  as TEN_DIA_PHUONG,  cs.HINHTHUC , cs.PHANLOAI
                            FROM TINH t
                            left join (select  TENCOSO, COSO_ID, HINHTHUC,PHANLOAI, TINH_ID from COSOTIEMCHUNG 
                            where vung_mien_id = :P_VUNG_MIEN_ID and is_active = 0  and phanloai = 2
                             ) cs  
                            on t.TINH_ID = cs.TINH_ID 
                            where t.is_active = 0  AND VUNG_MIEN = :P_VUNG_MIEN_ID";
                }
                else if (SearchParam.CAP_ID == 2 && SearchParam.TINH_ID > 0)
                {
                    // CAP_ID 2 with a positive TINH_ID. The first arm takes the PHANLOAI 2,
                    // HINHTHUC 2 rows of the TINH with no XA_ID, under their TENCOSO. The second
                    // arm takes every IS_ACTIVE 0 row of the TINH with no XA_ID, of any PHANLOAI,
                    // under its TENHUYEN. UNION drops only rows identical in all six columns, so
                    // one COSOTIEMCHUNG row can appear under both names and feed two entries.
                    strCondition += @"select cs.COSO_ID AS LocationId, cs.huyen_id as dpID, cs.TENCOSO AS TEN_DIA_PHUONG , cs.tencoso  as tenBV, cs.phanloai, cs.hinhthuc
                            FROM COSOTIEMCHUNG cs
                            WHERE cs.IS_ACTIVE= 0 AND cs.PHANLOAI = 2 AND cs.HINHTHUC = 2 
                            AND cs.TINH_ID = :P_TINH_ID and cs.XA_ID is null 
                            union 
                            select  cs.LocationId, h.huyen_id as dpID, h.tenhuyen as TEN_DIA_PHUONG ,   cs.tencoso  as tenBV, cs.phanloai, cs.hinhthuc
                            from HUYEN h
                            join  (  select COSO_ID AS LocationId, tinh_id, huyen_id, tencoso ,phanloai, hinhthuc
                            FROM COSOTIEMCHUNG  
                            WHERE   IS_ACTIVE= 0  AND TINH_ID = :P_TINH_ID and XA_ID is null )
                            cs on cs.huyen_id = h.huyen_id
                             ";
                }
                else if (SearchParam.CAP_ID == 3 && SearchParam.HUYEN_ID > 0)
                {
                    // CAP_ID 3 with a positive HUYEN_ID: the PHANLOAI 2, HINHTHUC 3 rows of that
                    // HUYEN, each under its TENCOSO, with dpID equal to its own COSO_ID.
                    strCondition += @" select cs.COSO_ID AS LocationId,  cs.COSO_ID as dpID, cs.TENCOSO AS TEN_DIA_PHUONG, cs.tencoso as tenBV, cs.phanloai, cs.hinhthuc
                            FROM COSOTIEMCHUNG cs 
                            WHERE cs.IS_ACTIVE= 0 AND cs.PHANLOAI = 2 AND  cs.HINHTHUC = 3 AND cs.HUYEN_ID= :P_HUYEN_ID";

                }
            }
            else if (SearchParam.CO_SO_ID > 0)
            {
                // The single-row case still requires IS_ACTIVE 0 and PHANLOAI 2, so a CO_SO_ID
                // that fails either yields no rows and an empty result list.
                strCondition += @"select cs.COSO_ID AS LocationId, cs.COSO_ID as dpID, cs.TENCOSO AS TEN_DIA_PHUONG, cs.tencoso as tenBV, cs.phanloai, cs.hinhthuc
                       FROM COSOTIEMCHUNG cs WHERE cs.IS_ACTIVE= 0 AND cs.PHANLOAI = 2 AND cs.coso_id = :P_CO_SO_ID";
            }
            // The join uses diaphuong's LocationId column, and the sort is PHANLOAI then dpID, so
            // entries follow IDs rather than names. The month window and the TRANG_THAI 2
            // exclusion match the other value queries.
            string sql = @" WITH diaphuong AS
                            (" + strCondition + @"
                            )
                            SELECT
                            dp.TEN_DIA_PHUONG,
                            at.MA_TIEU_CHI,
                            vl.VALUE
                            FROM diaphuong dp
                            LEFT JOIN BC_TIEM_CHUNG tc ON tc.CO_SO_ID  = LocationId and tc.IS_ACTIVE = 0 AND tc.LOAI_BAO_CAO = :P_LOAI_BAO_CAO and tc.TRANG_THAI != 2
                            AND TO_DATE('15/'
                                              || (
                                              CASE
                                                WHEN tc.THANG > 9
                                                THEN TO_CHAR(tc.THANG)
                                                ELSE
                                                ('0'
                                                  || TO_CHAR(tc.THANG))
                                              END)
                                              || '/'
                                              || TO_CHAR(tc.NAM) , 'dd/MM/yyyy') 
                                              BETWEEN TO_DATE ('01/'
                                              || :P_TU_THANG, 'dd/MM/yyyy')
                                            AND TO_DATE ('25/'
                                              || :P_TOI_THANG, 'dd/MM/yyyy')
                            LEFT JOIN BC_TIEM_CHUNG_VALUE vl on tc.BC_TIEM_CHUNG_ID = vl.BC_TIEM_CHUNG_ID
                            LEFT JOIN BC_TIEM_CHUNG_ATTRIBUTE at on at.ATTRIBUTE_ID = vl.ATTRIBUTE_ID
      
                            Order by dp.PHANLOAI, dp.dpID
            ";
            // All eight values are bound whatever branch ran. CAP_ID 0 uses only the report and
            // month parameters.
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("P_CO_SO_ID", SearchParam.CO_SO_ID);
            parameters.Add("P_XA_ID", SearchParam.XA_ID);
            parameters.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
            parameters.Add("P_TINH_ID", SearchParam.TINH_ID);
            parameters.Add("P_VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID);
            parameters.Add("P_LOAI_BAO_CAO", SearchParam.LOAI_BAO_CAO);
            parameters.Add("P_TU_THANG", SearchParam.TU_THANG);
            parameters.Add("P_TOI_THANG", SearchParam.TOI_THANG);
            // Synchronous and buffered; returns a loaded list.
            return this.Query<ValueBCLuuTru>(sql, parameters, commandTimeout: null, commandType: CommandType.Text, buffered: true).ToList();
        }
        /// <summary>
        /// Same SQL as the overload above, run with cnn.NIIS_VALUE.
        /// </summary>
        public List<ValueBCLuuTru> LayBaoCaoLuuTru_Mau05_02(TCMR_TYPE cnn, CommonBusiness.BaoCaoLuuTru SearchParam)
        {
            string strCondition = "";
            // The branch order and the positivity requirements are the same as in the
            // parameterless overload.
            if (SearchParam.CO_SO_ID == 0)
            {
                if (SearchParam.CAP_ID == 0)
                {
                    strCondition += @"select cs.COSO_ID as LocationId, t.tinh_id as dpID, cs.TENCOSO, t.TENTINH  as TEN_DIA_PHUONG, cs.HINHTHUC, cs.PHANLOAI
                            FROM TINH t
                            left join (select  TENCOSO, COSO_ID, HINHTHUC,PHANLOAI, TINH_ID from COSOTIEMCHUNG 
                            where  is_active = 0  and phanloai = 2
                             ) cs  
                            on t.TINH_ID = cs.TINH_ID 
                            where t.is_active = 0 ";
                }
                else if (SearchParam.CAP_ID == 1 && SearchParam.VUNG_MIEN_ID > 0)
                {
                    strCondition += @"select cs.COSO_ID as LocationId, t.tinh_id as dpID, cs.TENCOSO, t.TENTINH  as TEN_DIA_PHUONG,  cs.HINHTHUC , cs.PHANLOAI
                            FROM TINH t
                            left join (select  TENCOSO, COSO_ID, HINHTHUC,PHANLOAI, TINH_ID from COSOTIEMCHUNG 
                            where vung_mien_id = :P_VUNG_MIEN_ID and is_active = 0  and phanloai = 2
                             ) cs  
                            on t.TINH_ID = cs.TINH_ID 
                            where t.is_active = 0  AND VUNG_MIEN = :P_VUNG_MIEN_ID";
                }
                else if (SearchParam.CAP_ID == 2 && SearchParam.TINH_ID > 0)
                {
                    strCondition += @"select cs.COSO_ID AS LocationId, cs.huyen_id as dpID, cs.TENCOSO AS TEN_DIA_PHUONG , cs.tencoso  as tenBV, cs.phanloai, cs.hinhthuc
                            FROM COSOTIEMCHUNG cs
                            WHERE cs.IS_ACTIVE= 0 AND cs.PHANLOAI = 2 AND cs.HINHTHUC = 2 
                            AND cs.TINH_ID = :P_TINH_ID and cs.XA_ID is null 
                            union 
                            select  cs.LocationId, h.huyen_id as dpID, h.tenhuyen as TEN_DIA_PHUONG ,   cs.tencoso  as tenBV, cs.phanloai, cs.hinhthuc
                            from HUYEN h
                            join  (  select COSO_ID AS LocationId, tinh_id, huyen_id, tencoso ,phanloai, hinhthuc
                            FROM COSOTIEMCHUNG  
                            WHERE   IS_ACTIVE= 0  AND TINH_ID = :P_TINH_ID and XA_ID is null )
                            cs on cs.huyen_id = h.huyen_id
                             ";
                }
                else if (SearchParam.CAP_ID == 3 && SearchParam.HUYEN_ID > 0)
                {
                    strCondition += @" select cs.COSO_ID AS LocationId,  cs.COSO_ID as dpID, cs.TENCOSO AS TEN_DIA_PHUONG, cs.tencoso as tenBV, cs.phanloai, cs.hinhthuc
                            FROM COSOTIEMCHUNG cs 
                            WHERE cs.IS_ACTIVE= 0 AND cs.PHANLOAI = 2 AND  cs.HINHTHUC = 3 AND cs.HUYEN_ID= :P_HUYEN_ID";

                }
            }
            else if (SearchParam.CO_SO_ID > 0)
            {
                strCondition += @"select cs.COSO_ID AS LocationId, cs.COSO_ID as dpID, cs.TENCOSO AS TEN_DIA_PHUONG, cs.tencoso as tenBV, cs.phanloai, cs.hinhthuc
                       FROM COSOTIEMCHUNG cs WHERE cs.IS_ACTIVE= 0 AND cs.PHANLOAI = 2 AND cs.coso_id = :P_CO_SO_ID";
            }
            // Identical outer query: LocationId join, month window, TRANG_THAI 2 exclusion,
            // PHANLOAI-then-dpID sort.
            string sql = @" WITH diaphuong AS
                            (" + strCondition + @"
                            )
                            SELECT
                            dp.TEN_DIA_PHUONG,
                            at.MA_TIEU_CHI,
                            vl.VALUE
                            FROM diaphuong dp
                            LEFT JOIN BC_TIEM_CHUNG tc ON tc.CO_SO_ID  = LocationId and tc.IS_ACTIVE = 0 AND tc.LOAI_BAO_CAO = :P_LOAI_BAO_CAO and tc.TRANG_THAI != 2
                            AND TO_DATE('15/'
                                              || (
                                              CASE
                                                WHEN tc.THANG > 9
                                                THEN TO_CHAR(tc.THANG)
                                                ELSE
                                                ('0'
                                                  || TO_CHAR(tc.THANG))
                                              END)
                                              || '/'
                                              || TO_CHAR(tc.NAM) , 'dd/MM/yyyy') 
                                              BETWEEN TO_DATE ('01/'
                                              || :P_TU_THANG, 'dd/MM/yyyy')
                                            AND TO_DATE ('25/'
                                              || :P_TOI_THANG, 'dd/MM/yyyy')
                            LEFT JOIN BC_TIEM_CHUNG_VALUE vl on tc.BC_TIEM_CHUNG_ID = vl.BC_TIEM_CHUNG_ID
                            LEFT JOIN BC_TIEM_CHUNG_ATTRIBUTE at on at.ATTRIBUTE_ID = vl.ATTRIBUTE_ID
      
                            Order by dp.PHANLOAI, dp.dpID
            ";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("P_CO_SO_ID", SearchParam.CO_SO_ID);
            parameters.Add("P_XA_ID", SearchParam.XA_ID);
            parameters.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
            parameters.Add("P_TINH_ID", SearchParam.TINH_ID);
            parameters.Add("P_VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID);
            parameters.Add("P_LOAI_BAO_CAO", SearchParam.LOAI_BAO_CAO);
            parameters.Add("P_TU_THANG", SearchParam.TU_THANG);
            parameters.Add("P_TOI_THANG", SearchParam.TOI_THANG);
            // The only line that differs from the parameterless overload.
            return this.Query<ValueBCLuuTru>(sql, cnn.NIIS_VALUE, parameters, commandTimeout: null, commandType: CommandType.Text, buffered: true).ToList();
        }
        #endregion
    }
}
