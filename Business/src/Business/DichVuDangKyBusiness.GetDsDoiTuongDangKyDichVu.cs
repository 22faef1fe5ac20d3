/*
 * Reads registration and subscription data for a vaccination plan from Oracle with raw SQL.
 * GetDsDoiTuongDangKyDichVu builds one long SELECT in a StringBuilder and runs it through the
 * Dapper-style Query helper. That SELECT lists each subject on the plan's child lists with a
 * caregiver name and phone, a service code, a tiem-status value and a composed address, filtered
 * by exportType and ordered by SORT_NAME and SORT_TYPE. Two async methods fetch a facility name
 * and phone for one registration through context.Database.SqlQuery, and another method counts live
 * registrations for a phone number. Every query keeps only rows whose IS_ACTIVE is 0, and the
 * private GetTCMRThueBaoSMS opens and closes its own connection.
 */
using Business.CommonBusiness;
using Dapper;
using Oracle.ManagedDataAccess.Client;
using Model;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Business.Business
{
    public partial class DichVuDangKyBusiness : GenericBussiness<DICH_VU_DANG_KY>
    {
        #region [Common]
        /// <summary>
        /// exportType 2 keeps only subjects that have an active DICH_VU_DANG_KY row, 3 keeps only
        /// those without one, and any other value applies no such filter. SORT_NAME 0 to 4 picks
        /// the sort column. SORT_TYPE 0 means ascending and any other value means descending. Only
        /// keHoachTiemId is bound as a parameter; the other arguments merely choose between fixed
        /// SQL fragments.
        /// </summary>
        public List<DichVuDangKyBO> GetDsDoiTuongDangKyDichVu(decimal keHoachTiemId, Int16 exportType,
            int SORT_NAME, int SORT_TYPE)
        {
            var sb = new StringBuilder();
            sb.Append($@"SELECT dt.HO_TEN, ");
            sb.Append($@"  dt.HO_TEN_EN, ");
            sb.Append($@"  dt.NGAY_SINH, ");
            sb.Append($@"  dt.GIOI_TINH, ");
            sb.Append($@"  dt.MA_DOI_TUONG, ");
            sb.Append($@"  dt.NGUOI_CHAM_SOC, ");
            // Picks the caregiver name by NGUOI_CHAM_SOC: 3 gives TEN_NGUOI_BAO_HO, 2 gives TEN_BO
            // and 1 gives TEN_ME. There is no ELSE, so any other value, including NULL, yields a
            // NULL TEN_NGUOI_CHAM_SOC.
            sb.Append($@"  CASE ");
            sb.Append($@"    WHEN dt.NGUOI_CHAM_SOC = 3 ");
            sb.Append($@"    THEN dt.TEN_NGUOI_BAO_HO ");
            sb.Append($@"    WHEN dt.NGUOI_CHAM_SOC = 2 ");
            sb.Append($@"    THEN dt.TEN_BO ");
            sb.Append($@"    WHEN dt.NGUOI_CHAM_SOC = 1 ");
            sb.Append($@"    THEN dt.TEN_ME ");
            sb.Append($@"  END AS TEN_NGUOI_CHAM_SOC, ");
            // Uses the same 1/2/3 mapping as the name, but the ELSE falls back to the subject's
            // own SO_DIEN_THOAI. A subject with NGUOI_CHAM_SOC 0 therefore gets a phone number but
            // no caregiver name.
            sb.Append($@"  CASE ");
            sb.Append($@"    WHEN dt.NGUOI_CHAM_SOC = 1 ");
            sb.Append($@"    THEN dt.DIEN_THOAI_ME ");
            sb.Append($@"    WHEN dt.NGUOI_CHAM_SOC = 2 ");
            sb.Append($@"    THEN dt.DIEN_THOAI_BO ");
            sb.Append($@"    WHEN dt.NGUOI_CHAM_SOC = 3 ");
            sb.Append($@"    THEN dt.DIEN_THOAI_NGUOI_BAO_HO ");
            sb.Append($@"    ELSE dt.SO_DIEN_THOAI ");
            sb.Append($@"  END AS SO_DIEN_THOAI, ");
            sb.Append($@"  dvdk.DIEN_THOAI_NHAN_TIN, ");
            // The DANH_SACH_TRE_TIEM row always exists because of the inner join, so NVL only
            // replaces a NULL TRANG_THAI column, turning it into 0. Sort case 3 relies on this
            // alias.
            sb.Append($@"  NVL (dstt.TRANG_THAI, 0) TRANG_THAI_TIEM_ID, ");
            sb.Append($@"  dt.HO_TEN_EN, ");
            sb.Append($@"  dv.MA_DICH_VU, ");
            // Builds DIA_CHI from DIA_CHI_DANG_KY, TEN_THON_AP, TENXA, TENHUYEN and TENTINH in
            // that order, joined with ', ' and skipping NULL parts. Oracle treats NULL as an empty
            // string in ||, so a NULL inner CASE leaves the prefix intact. Example:
            // DIA_CHI_DANG_KY 'A', no village, TENXA 'B', no district, TENTINH 'C' runs through
            // the branches that start at 111 and 128 and gives 'A, B, C'.
            sb.Append($@"  CASE ");
            sb.Append($@"    WHEN dt.DIA_CHI_DANG_KY IS NOT NULL ");
            sb.Append($@"    THEN dt.DIA_CHI_DANG_KY ");
            sb.Append($@"      || ( ");
            sb.Append($@"      CASE ");
            sb.Append($@"        WHEN ta.TEN_THON_AP IS NOT NULL ");
            sb.Append($@"        THEN ', ' ");
            sb.Append($@"          || ta.TEN_THON_AP ");
            sb.Append($@"          || ( ");
            sb.Append($@"          CASE ");
            sb.Append($@"            WHEN x.TENXA IS NOT NULL ");
            sb.Append($@"            THEN ', ' ");
            sb.Append($@"              || x.TENXA ");
            sb.Append($@"              || ( ");
            sb.Append($@"              CASE ");
            sb.Append($@"                WHEN h.TENHUYEN IS NOT NULL ");
            sb.Append($@"                THEN ', ' ");
            sb.Append($@"                  || h.TENHUYEN ");
            sb.Append($@"                  || ( ");
            sb.Append($@"                  CASE ");
            sb.Append($@"                    WHEN t.TENTINH IS NOT NULL ");
            sb.Append($@"                    THEN ', ' ");
            sb.Append($@"                      || t.TENTINH ");
            sb.Append($@"                    ELSE NULL ");
            sb.Append($@"                  END) ");
            sb.Append($@"                ELSE ( ");
            sb.Append($@"                  CASE ");
            sb.Append($@"                    WHEN t.TENTINH IS NOT NULL ");
            sb.Append($@"                    THEN ', ' ");
            sb.Append($@"                      || t.TENTINH ");
            sb.Append($@"                    ELSE NULL ");
            sb.Append($@"                  END) ");
            sb.Append($@"              END) ");
            sb.Append($@"            ELSE ( ");
            sb.Append($@"              CASE ");
            sb.Append($@"                WHEN h.TENHUYEN IS NOT NULL ");
            sb.Append($@"                THEN ', ' ");
            sb.Append($@"                  || h.TENHUYEN ");
            sb.Append($@"                  || ( ");
            sb.Append($@"                  CASE ");
            sb.Append($@"                    WHEN t.TENTINH IS NOT NULL ");
            sb.Append($@"                    THEN ', ' ");
            sb.Append($@"                      || t.TENTINH ");
            sb.Append($@"                    ELSE ( ");
            sb.Append($@"                      CASE ");
            sb.Append($@"                        WHEN t.TENTINH IS NOT NULL ");
            sb.Append($@"                        THEN ', ' ");
            sb.Append($@"                          || t.TENTINH ");
            sb.Append($@"                        ELSE NULL ");
            sb.Append($@"                      END) ");
            sb.Append($@"                  END) ");
            sb.Append($@"                ELSE ( ");
            sb.Append($@"                  CASE ");
            sb.Append($@"                    WHEN t.TENTINH IS NOT NULL ");
            sb.Append($@"                    THEN ', ' ");
            sb.Append($@"                      || t.TENTINH ");
            sb.Append($@"                    ELSE NULL ");
            sb.Append($@"                  END) ");
            sb.Append($@"              END) ");
            sb.Append($@"          END) ");
            sb.Append($@"        ELSE ( ");
            sb.Append($@"          CASE ");
            sb.Append($@"            WHEN x.TENXA IS NOT NULL ");
            sb.Append($@"            THEN ', ' ");
            sb.Append($@"              || x.TENXA ");
            sb.Append($@"              || ( ");
            sb.Append($@"              CASE ");
            sb.Append($@"                WHEN h.TENHUYEN IS NOT NULL ");
            sb.Append($@"                THEN ', ' ");
            sb.Append($@"                  || h.TENHUYEN ");
            sb.Append($@"                  || ( ");
            sb.Append($@"                  CASE ");
            sb.Append($@"                    WHEN t.TENTINH IS NOT NULL ");
            sb.Append($@"                    THEN ', ' ");
            sb.Append($@"                      || t.TENTINH ");
            sb.Append($@"                    ELSE NULL ");
            sb.Append($@"                  END) ");
            sb.Append($@"                ELSE ( ");
            sb.Append($@"                  CASE ");
            sb.Append($@"                    WHEN t.TENTINH IS NOT NULL ");
            sb.Append($@"                    THEN ', ' ");
            sb.Append($@"                      || t.TENTINH ");
            sb.Append($@"                    ELSE NULL ");
            sb.Append($@"                  END) ");
            sb.Append($@"              END) ");
            sb.Append($@"            ELSE ( ");
            sb.Append($@"              CASE ");
            sb.Append($@"                WHEN h.TENHUYEN IS NOT NULL ");
            sb.Append($@"                THEN ', ' ");
            sb.Append($@"                  || h.TENHUYEN ");
            sb.Append($@"                  || ( ");
            sb.Append($@"                  CASE ");
            sb.Append($@"                    WHEN t.TENTINH IS NOT NULL ");
            sb.Append($@"                    THEN ', ' ");
            sb.Append($@"                      || t.TENTINH ");
            sb.Append($@"                    ELSE ( ");
            sb.Append($@"                      CASE ");
            sb.Append($@"                        WHEN t.TENTINH IS NOT NULL ");
            sb.Append($@"                        THEN ', ' ");
            sb.Append($@"                          || t.TENTINH ");
            sb.Append($@"                        ELSE NULL ");
            sb.Append($@"                      END) ");
            sb.Append($@"                  END) ");
            sb.Append($@"                ELSE ( ");
            sb.Append($@"                  CASE ");
            sb.Append($@"                    WHEN t.TENTINH IS NOT NULL ");
            sb.Append($@"                    THEN ', ' ");
            sb.Append($@"                      || t.TENTINH ");
            sb.Append($@"                    ELSE NULL ");
            sb.Append($@"                  END) ");
            sb.Append($@"              END) ");
            sb.Append($@"          END) ");
            sb.Append($@"      END) ");
            // When DIA_CHI_DANG_KY is NULL, the first non-null part among the village or commune
            // is written without a leading comma, and each later part gets one. Example: village
            // 'V', commune 'X' and province 'T' give 'V, X, T'.
            sb.Append($@"    ELSE ( ");
            sb.Append($@"      CASE ");
            sb.Append($@"        WHEN ta.TEN_THON_AP IS NOT NULL ");
            sb.Append($@"        THEN ta.TEN_THON_AP ");
            sb.Append($@"          || ( ");
            sb.Append($@"          CASE ");
            sb.Append($@"            WHEN x.TENXA IS NOT NULL ");
            sb.Append($@"            THEN ', ' ");
            sb.Append($@"              || x.TENXA ");
            sb.Append($@"              || ( ");
            sb.Append($@"              CASE ");
            sb.Append($@"                WHEN h.TENHUYEN IS NOT NULL ");
            sb.Append($@"                THEN ', ' ");
            sb.Append($@"                  || h.TENHUYEN ");
            sb.Append($@"                  || ( ");
            sb.Append($@"                  CASE ");
            sb.Append($@"                    WHEN t.TENTINH IS NOT NULL ");
            sb.Append($@"                    THEN ', ' ");
            sb.Append($@"                      || t.TENTINH ");
            sb.Append($@"                    ELSE NULL ");
            sb.Append($@"                  END) ");
            sb.Append($@"                ELSE ( ");
            sb.Append($@"                  CASE ");
            sb.Append($@"                    WHEN t.TENTINH IS NOT NULL ");
            sb.Append($@"                    THEN ', ' ");
            sb.Append($@"                      || t.TENTINH ");
            sb.Append($@"                    ELSE NULL ");
            sb.Append($@"                  END) ");
            sb.Append($@"              END) ");
            sb.Append($@"            ELSE ( ");
            sb.Append($@"              CASE ");
            sb.Append($@"                WHEN h.TENHUYEN IS NOT NULL ");
            sb.Append($@"                THEN ', ' ");
            sb.Append($@"                  || h.TENHUYEN ");
            sb.Append($@"                  || ( ");
            sb.Append($@"                  CASE ");
            sb.Append($@"                    WHEN t.TENTINH IS NOT NULL ");
            sb.Append($@"                    THEN ', ' ");
            sb.Append($@"                      || t.TENTINH ");
            sb.Append($@"                    ELSE ( ");
            sb.Append($@"                      CASE ");
            sb.Append($@"                        WHEN t.TENTINH IS NOT NULL ");
            sb.Append($@"                        THEN ', ' ");
            sb.Append($@"                          || t.TENTINH ");
            sb.Append($@"                        ELSE NULL ");
            sb.Append($@"                      END) ");
            sb.Append($@"                  END) ");
            sb.Append($@"                ELSE ( ");
            sb.Append($@"                  CASE ");
            sb.Append($@"                    WHEN t.TENTINH IS NOT NULL ");
            sb.Append($@"                    THEN ', ' ");
            sb.Append($@"                      || t.TENTINH ");
            sb.Append($@"                    ELSE NULL ");
            sb.Append($@"                  END) ");
            sb.Append($@"              END) ");
            sb.Append($@"          END) ");
            sb.Append($@"        ELSE ( ");
            sb.Append($@"          CASE ");
            sb.Append($@"            WHEN x.TENXA IS NOT NULL ");
            sb.Append($@"            THEN x.TENXA ");
            sb.Append($@"              || ( ");
            sb.Append($@"              CASE ");
            sb.Append($@"                WHEN h.TENHUYEN IS NOT NULL ");
            sb.Append($@"                THEN ', ' ");
            sb.Append($@"                  || h.TENHUYEN ");
            sb.Append($@"                  || ( ");
            sb.Append($@"                  CASE ");
            sb.Append($@"                    WHEN t.TENTINH IS NOT NULL ");
            sb.Append($@"                    THEN ', ' ");
            sb.Append($@"                      || t.TENTINH ");
            sb.Append($@"                    ELSE NULL ");
            sb.Append($@"                  END) ");
            sb.Append($@"                ELSE ( ");
            sb.Append($@"                  CASE ");
            sb.Append($@"                    WHEN t.TENTINH IS NOT NULL ");
            sb.Append($@"                    THEN ', ' ");
            sb.Append($@"                      || t.TENTINH ");
            sb.Append($@"                    ELSE NULL ");
            sb.Append($@"                  END) ");
            sb.Append($@"              END) ");
            // When the registered address, village and commune are all NULL, the district or
            // province still gets the ', ' prefix. For example, TENTINH 'C' alone yields ', C',
            // and all five parts NULL yields NULL.
            sb.Append($@"            ELSE ( ");
            sb.Append($@"              CASE ");
            sb.Append($@"                WHEN h.TENHUYEN IS NOT NULL ");
            sb.Append($@"                THEN ', ' ");
            sb.Append($@"                  || h.TENHUYEN ");
            sb.Append($@"                  || ( ");
            sb.Append($@"                  CASE ");
            sb.Append($@"                    WHEN t.TENTINH IS NOT NULL ");
            sb.Append($@"                    THEN ', ' ");
            sb.Append($@"                      || t.TENTINH ");
            sb.Append($@"                    ELSE ( ");
            sb.Append($@"                      CASE ");
            sb.Append($@"                        WHEN t.TENTINH IS NOT NULL ");
            sb.Append($@"                        THEN ', ' ");
            sb.Append($@"                          || t.TENTINH ");
            sb.Append($@"                        ELSE NULL ");
            sb.Append($@"                      END) ");
            sb.Append($@"                  END) ");
            sb.Append($@"                ELSE ( ");
            sb.Append($@"                  CASE ");
            sb.Append($@"                    WHEN t.TENTINH IS NOT NULL ");
            sb.Append($@"                    THEN ', ' ");
            sb.Append($@"                      || t.TENTINH ");
            sb.Append($@"                    ELSE NULL ");
            sb.Append($@"                  END) ");
            sb.Append($@"              END) ");
            sb.Append($@"          END) ");
            sb.Append($@"      END) ");
            sb.Append($@"  END AS DIA_CHI ");
            // The inner joins limit rows to subjects listed in DANH_SACH_TRE_TIEM under a detail
            // row of the plan. A subject linked through several detail rows, or holding several
            // active DICH_VU_DANG_KY rows, appears once per combination. The location tables are
            // left-joined, so a missing or unmatched id only blanks that address part.
            sb.Append($@"FROM DOI_TUONG_2 dt ");
            sb.Append($@"JOIN DANH_SACH_TRE_TIEM dstt ");
            sb.Append($@"ON dt.DOI_TUONG_2_ID = dstt.DOI_TUONG_ID ");
            sb.Append($@"JOIN KE_HOACH_TIEM_CHI_TIET khtct ");
            sb.Append($@"ON dstt.KE_HOACH_TIEM_CHI_TIET_ID = khtct.KE_HOACH_TIEM_CHI_TIET_ID ");
            sb.Append($@"JOIN KE_HOACH_TIEM kht ");
            sb.Append($@"ON khtct.KE_HOACH_TIEM_ID = kht.KE_HOACH_TIEM_ID ");
            sb.Append($@"LEFT JOIN THON_AP ta ");
            sb.Append($@"ON dt.THON_AP_DANG_KY_ID = ta.THON_AP_ID ");
            sb.Append($@"LEFT JOIN XA x ");
            sb.Append($@"ON dt.XA_DANG_KY_ID = x.XA_ID ");
            sb.Append($@"LEFT JOIN HUYEN h ");
            sb.Append($@"ON dt.HUYEN_DANG_KY_ID = h.HUYEN_ID ");
            sb.Append($@"LEFT JOIN TINH t ");
            sb.Append($@"ON dt.TINH_DANG_KY_ID = t.TINH_ID ");
            // The IS_ACTIVE = 0 test sits in the ON clause rather than in WHERE. This keeps
            // subjects that have no active registration, with NULL dvdk columns, and exportType 3
            // depends on that to select them with DOI_TUONG_ID IS NULL.
            sb.Append($@"LEFT JOIN DICH_VU_DANG_KY dvdk ");
            sb.Append($@"ON dt.DOI_TUONG_2_ID = dvdk.DOI_TUONG_ID ");
            sb.Append($@"AND dvdk.IS_ACTIVE   = 0 ");
            sb.Append($@"LEFT JOIN DICH_VU dv ");
            sb.Append($@"ON dvdk.DICH_VU_ID = dv.DICH_VU_ID ");
            sb.Append($@"AND dv.IS_ACTIVE   = 0 ");
            sb.Append($@"WHERE dt.IS_ACTIVE = 0 ");
            // Each optional fragment starts with a space and the preceding text ends with one, so
            // tokens never run together. Because every condition is joined by AND, placing this
            // fragment before the remaining filters does not change the result.
            if (exportType == 2)
            {
                sb.Append($@" and dvdk.DOI_TUONG_ID is not null ");
            }
            else if (exportType == 3)
            {
                sb.Append($@" and dvdk.DOI_TUONG_ID is null ");
            }

            sb.Append($@"AND dstt.IS_ACTIVE       = 0 ");
            sb.Append($@"AND khtct.IS_ACTIVE      = 0 ");
            sb.Append($@"AND kht.IS_ACTIVE        = 0 ");
            // The bind name :pKE_HOACH_TIEM_ID must match the "pKE_HOACH_TIEM_ID" key added to
            // dynamicParameters below. Dapper adds the colon prefix when it binds the value.
            sb.Append($@"AND kht.KE_HOACH_TIEM_ID = :pKE_HOACH_TIEM_ID ");
            // The default is a single space. A SORT_NAME outside 0 to 4 therefore appends no ORDER
            // BY, and Oracle returns the rows in no guaranteed order.
            string order_by = " ";
            switch (SORT_NAME)
            {
                // Cases 0 and 1 sort on one column only, so rows with an equal HO_TEN_EN or
                // MA_DOI_TUONG come back in no fixed relative order.
                case 0:
                    if (SORT_TYPE == 0)
                    {
                        order_by = $@" ORDER BY   dt.HO_TEN_EN ";
                    }
                    else
                    {
                        order_by = $@" ORDER BY   dt.HO_TEN_EN DESC";
                    }

                    break;
                case 1:
                    if (SORT_TYPE == 0)
                    {
                        order_by = $@" ORDER BY  dt.MA_DOI_TUONG ";
                    }
                    else
                    {
                        order_by = $@" ORDER BY   dt.MA_DOI_TUONG DESC";
                    }

                    break;
                case 2:
                    if (SORT_TYPE == 0)
                    {
                        // HO_TEN_EN is the tie-breaker and stays ascending even when SORT_TYPE
                        // asks for descending birth dates. Cases 3 and 4 follow the same pattern.
                        order_by = $@" ORDER BY  dt.NGAY_SINH, dt.HO_TEN_EN ";
                    }
                    else
                    {
                        order_by = $@" ORDER BY   dt.NGAY_SINH  DESC, dt.HO_TEN_EN ";
                    }

                    break;
                case 3:
                    if (SORT_TYPE == 0)
                    {
                        // Orders by the select-list alias TRANG_THAI_TIEM_ID, which Oracle accepts
                        // in ORDER BY. Missing statuses have already been turned into 0, so they
                        // sort with status 0 instead of at the NULL end.
                        order_by = $@" ORDER BY  TRANG_THAI_TIEM_ID, dt.HO_TEN_EN ";
                    }
                    else
                    {
                        order_by = $@" ORDER BY   TRANG_THAI_TIEM_ID DESC, dt.HO_TEN_EN ";
                    }

                    break;
                case 4:
                    if (SORT_TYPE == 0)
                    {
                        // Sorts the computed DIA_CHI alias by its NLSSORT key under the Vietnamese
                        // linguistic sort, so letters with diacritics fall into alphabetical
                        // positions instead of binary code-point order. A NULL DIA_CHI gives a
                        // NULL key and lands at Oracle's NULL position: last when ascending, first
                        // when descending.
                        order_by = $@" ORDER BY  NLSSORT(DIA_CHI, 'NLS_SORT=vietnamese'), dt.HO_TEN_EN ";
                    }
                    else
                    {
                        order_by = $@" ORDER BY   NLSSORT(DIA_CHI, 'NLS_SORT=vietnamese') DESC, dt.HO_TEN_EN ";
                    }

                    break;
            }
            sb.Append(order_by);

            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("pKE_HOACH_TIEM_ID", keHoachTiemId);
            // Columns are mapped onto DichVuDangKyBO properties by their names or aliases. ToList
            // materialises the rows before returning, and an empty plan gives an empty list rather
            // than null.
            var dt = Query<DichVuDangKyBO>(sb.ToString(), dynamicParameters);
            return dt.ToList();
        }

        /// <summary>
        /// Finds the facility of the subject who owns the registration through
        /// DICH_VU_DANG_KY.DOI_TUONG_ID, then DOI_TUONG_2.CO_SO_ID, then COSOTIEMCHUNG. The aliases
        /// TEN_CO_SO and SO_DIEN_THOAI match the result properties, and a NULL facility phone comes
        /// back as '0'. The method returns null when any join finds no match or the id does not
        /// exist.
        /// </summary>
        public async Task<DichVuDangKyBO> GetCoSoDangKyVaSoDienThoai(decimal dICH_VU_DANG_KY_ID)
        {
            var sb = $@"select b.TENCOSO TEN_CO_SO, nvl(b.DIENTHOAI,'0') SO_DIEN_THOAI from DICH_VU_DANG_KY c
                                        join DOI_TUONG_2 a on c.DOI_TUONG_ID = a.DOI_TUONG_2_ID
                                        join COSOTIEMCHUNG b on a.CO_SO_ID = b.COSO_ID 
                                        WHERE c.DICH_VU_DANG_KY_ID = :DICH_VU_DANG_KY_ID";
            // ODP.NET binds OracleParameter values by position unless BindByName is set. With a
            // single placeholder that still binds correctly, but adding a second parameter would
            // make the list order significant.
            var pram = new List<OracleParameter> { new OracleParameter ("DICH_VU_DANG_KY_ID", dICH_VU_DANG_KY_ID) };
            return await context.Database.SqlQuery<DichVuDangKyBO>(sb, pram.ToArray()).FirstOrDefaultAsync(); 
        }
        /// <summary>
        /// Same query and result shape as GetCoSoDangKyVaSoDienThoai, but the facility is reached
        /// through the registration's DAI_LY_ID and DAI_LY.CO_SO_ID instead of through the subject.
        /// A registration with a NULL DAI_LY_ID therefore returns null.
        /// </summary>
        public async Task<DichVuDangKyBO> GetCoSoDangKyVaSoDienThoaiHCM(decimal dICH_VU_DANG_KY_ID)
        {
            var sb = $@"select b.TENCOSO TEN_CO_SO, nvl(b.DIENTHOAI,'0') SO_DIEN_THOAI from DICH_VU_DANG_KY c
                                        join DAI_LY a on c.DAI_LY_ID = a.DAI_LY_ID
                                        join COSOTIEMCHUNG b on a.CO_SO_ID = b.COSO_ID 
                                        WHERE c.DICH_VU_DANG_KY_ID = :DICH_VU_DANG_KY_ID";
            var pram = new List<OracleParameter> { new OracleParameter("DICH_VU_DANG_KY_ID", dICH_VU_DANG_KY_ID) };
            return await context.Database.SqlQuery<DichVuDangKyBO>(sb, pram.ToArray()).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Counts active registrations for the phone number whose NGAY_HET_HAN is not before the
        /// current date and time. SYSDATE includes the time of day, so an expiry stored as a
        /// midnight date stops counting once that day has started. A null sdtnhantin matches no row
        /// because = NULL is never true, so the result is 0.
        /// </summary>
        public int KiemTraSoDienThoaiDangKyBaoNhieuLan(string sdtnhantin)
        {
            var sb = $@"SELECT COUNT (*)
                                                     FROM DICH_VU_DANG_KY
                                                    WHERE   IS_ACTIVE = 0
                                                        AND NGAY_HET_HAN >= SYSDATE
                                                        AND DIEN_THOAI_NHAN_TIN = :soDienThoai ";
            var parameter = new DynamicParameters();
            parameter.Add("soDienThoai", sdtnhantin);

            // COUNT(*) always returns exactly one row, so QueryFirst does not fail on an empty
            // table; it just gets 0.
            var dt = QueryFirst<int>(sb, parameter);
            return dt;
        }
        #endregion

        /// <summary>
        /// Looks up an active TCMR_THUE_BAO row that matches the subject, phone number and
        /// DAI_LY_ID together. It returns null when none matches. The SQL has no ORDER BY, so when
        /// several rows match, which one comes back is not defined.
        /// </summary>
        private TCMR_THUE_BAO_BO GetTCMRThueBaoSMS(decimal DoiTuongId, string soDienThoai, decimal daiLyId)
        {
            string sql = $@" SELECT TCMR_THUE_BAO_ID,
                                  DOI_TUONG_ID,
                                  DICH_VU_ID,
                                  NGAY_BAT_DAU,
                                  NGAY_HET_HAN,
                                  SO_DIEN_THOAI,
                                  DAI_LY_ID
                            FROM TCMR_THUE_BAO
                            WHERE IS_ACTIVE      = 0
                            AND DOI_TUONG_ID     = :DOI_TUONG_ID
                            AND SO_DIEN_THOAI    = :SO_DIEN_THOAI 
                            AND DAI_LY_ID = :DAI_LY_ID";

            var parameter = new DynamicParameters();
            parameter.Add("DOI_TUONG_ID", DoiTuongId);
            parameter.Add("SO_DIEN_THOAI", soDienThoai);
            parameter.Add("DAI_LY_ID", daiLyId);

            // Uses a connection of its own from GetDbConnection rather than the shared context.
            // The using block disposes it even when the query throws, and in that case the
            // explicit Close below is skipped.
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();

                // QueryFirstOrDefault returns null for this reference type when the query yields
                // no rows, and it reads only the first row when there are several.
                TCMR_THUE_BAO_BO result = conn.QueryFirstOrDefault<TCMR_THUE_BAO_BO>(sql, parameter);

                conn.Close();

                return result;
            }
        }
    }
}
