/*
 * Finds citizen records (DOI_TUONG_2) that share the same values in caller-chosen columns, and
 * computes nutrition-related headcounts and subject lists for an area. LocTrungDoiTuong turns two
 * lists of column names into SQL fragments via ConvertItem and runs one Oracle query. That query
 * counts rows per group of filter values with an analytic COUNT and keeps only the groups that
 * have more than one row. The other methods each run one parameterised query through the inherited
 * Query helper. GetAllTieuChiDinhDuong merges three of these counts into one
 * TieuChiDinhDuongBatBuocBO.
 */
using AutoMapper;
using Business.CommonBusiness;
using Dapper;
using DAL;
using Oracle;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<Model.TCMR.DOI_TUONG_2>
    {
        
        //#10562
        public List<LocTrungDoiTuongBO> LocTrungDoiTuong(decimal? KHU_VUC, decimal? TINH_ID, decimal? HUYEN_ID, decimal? XA_ID, string TU_NGAY, string TOI_NGAY, List<string> LIST_TIEU_CHI_LOC, List<string> LIST_TRUONG_HIEN_THI)
        {
            // Column names are pasted into the SQL text, so entries that are null, empty or hold
            // anything other than ASCII letters, digits and underscores are dropped silently here
            // rather than rejected. Both lists must still have at least one entry after this step:
            // the display list fills the SELECT lists and the filter list fills the PARTITION BY
            // and ORDER BY clauses.
            LIST_TIEU_CHI_LOC = LIST_TIEU_CHI_LOC.Where(IsSafeColumnName).ToList();
            LIST_TRUONG_HIEN_THI = LIST_TRUONG_HIEN_THI.Where(IsSafeColumnName).ToList();
            // One parameter bag collects every bind variable added by the area and date conditions
            // below and is passed to the final query.
            var parameters = new DynamicParameters();
            var baseAlias = "tbl1.";
            // Builds the outer SELECT columns against the inline view tbl1. Location id columns
            // are swapped for the name columns that the inner query returns under those names, so
            // the outer query shows names instead of ids. ConvertItem matches exactly and is
            // case-sensitive, so only lower-case names such as "tinh_id" get swapped.
            var LIST_TRUONG_HIEN_THI_NEW = LIST_TRUONG_HIEN_THI.Select(x => baseAlias + x).ToList();
            ConvertItem(LIST_TRUONG_HIEN_THI_NEW, baseAlias + "tinh_id", baseAlias + "tentinh");
            ConvertItem(LIST_TRUONG_HIEN_THI_NEW, baseAlias + "huyen_id", baseAlias + "tenhuyen");
            ConvertItem(LIST_TRUONG_HIEN_THI_NEW, baseAlias + "xa_id", baseAlias + "tenxa");
            ConvertItem(LIST_TRUONG_HIEN_THI_NEW, baseAlias + "tinh_dang_ky_id", baseAlias + "tentinh_dang_ky");
            ConvertItem(LIST_TRUONG_HIEN_THI_NEW, baseAlias + "huyen_dang_ky_id", baseAlias + "tenhuyen_dang_ky");
            ConvertItem(LIST_TRUONG_HIEN_THI_NEW, baseAlias + "xa_dang_ky_id", baseAlias + "tenxa_dang_ky");
            var TRUONG_HIEN_THI = string.Join(",", LIST_TRUONG_HIEN_THI_NEW);

            baseAlias = "d.";
            // Builds the inner SELECT columns from doi_tuong_2 (alias d). Each special column
            // becomes an expression with an alias that matches the tbl1 name used in the outer
            // list: the date formatted as dd/mm/yyyy, gender 1/0 shown as Nữ/Nam, and location ids
            // resolved through the hk* (id) or tt* (dang_ky_id) joined tables.
            var LIST_TRUONG_HIEN_THI_NEW_GROUP = LIST_TRUONG_HIEN_THI.Select(x => baseAlias + x).ToList();
            ConvertItem(LIST_TRUONG_HIEN_THI_NEW_GROUP, baseAlias + "ngay_sinh", "to_char(" + baseAlias + "ngay_sinh, 'dd/mm/yyyy') as ngay_sinh");
            ConvertItem(LIST_TRUONG_HIEN_THI_NEW_GROUP, baseAlias + "gioi_tinh", "(case when " + baseAlias + "gioi_tinh = 1 then 'Nữ' when " + baseAlias + "gioi_tinh = 0 then 'Nam' end) as gioi_tinh");
            ConvertItem(LIST_TRUONG_HIEN_THI_NEW_GROUP, baseAlias + "tinh_id", "hkTinh.tentinh");
            ConvertItem(LIST_TRUONG_HIEN_THI_NEW_GROUP, baseAlias + "huyen_id", "hkHuyen.tenhuyen");
            ConvertItem(LIST_TRUONG_HIEN_THI_NEW_GROUP, baseAlias + "xa_id", "hkXa.tenxa");

            ConvertItem(LIST_TRUONG_HIEN_THI_NEW_GROUP, baseAlias + "tinh_dang_ky_id", "ttTinh.tentinh as tentinh_dang_ky");
            ConvertItem(LIST_TRUONG_HIEN_THI_NEW_GROUP, baseAlias + "huyen_dang_ky_id", "ttHuyen.tenhuyen as tenhuyen_dang_ky");
            ConvertItem(LIST_TRUONG_HIEN_THI_NEW_GROUP, baseAlias + "xa_dang_ky_id", "ttXa.tenxa as tenxa_dang_ky");

            ConvertItem(LIST_TRUONG_HIEN_THI_NEW_GROUP, baseAlias + "ngay_cap_nhat_cuoi", "to_char(" + baseAlias + "ngay_sua, 'dd/mm/yyyy') as ngay_cap_nhat_cuoi");
            // Correlated subquery that builds the creator's facility address as "commune -
            // district - province". It goes from d.nguoi_tao to the user, then the user's
            // facility, then that facility's location tables.
            ConvertItem(LIST_TRUONG_HIEN_THI_NEW_GROUP, baseAlias + "dia_chi_nguoi_tao", " (select x.tenxa || ' - ' || h.tenhuyen || ' - ' || t.tentinh as dia_chi_nguoi_tao from dm_nguoidung nd left join cosotiemchung cs on cs.coso_id = nd.coso_id left join xa x on x.xa_id = cs.xa_id left join huyen h on h.huyen_id = cs.huyen_id left join tinh t on t.tinh_id = cs.tinh_id where nd.dm_nguoidung_id = d.nguoi_tao) as dia_chi_nguoi_tao ");
            // Picks the caregiver's phone by NGUOI_CHAM_SOC: 1 gives the mother's, 2 the father's,
            // 3 the guardian's. Any other value gives NULL.
            ConvertItem(LIST_TRUONG_HIEN_THI_NEW_GROUP, baseAlias + "so_dien_thoai_cham_soc", "(case when " + baseAlias + "NGUOI_CHAM_SOC = 1 then " + baseAlias + "DIEN_THOAI_ME when " + baseAlias + "NGUOI_CHAM_SOC = 2 then " + baseAlias + "DIEN_THOAI_BO " +
                                                                           " when " + baseAlias + "NGUOI_CHAM_SOC = 3 then " + baseAlias + "DIEN_THOAI_NGUOI_BAO_HO " +
                                                                           " end) as so_dien_thoai_cham_soc");
            var DT_TIU_CHI_GROUP = string.Join(",", LIST_TRUONG_HIEN_THI_NEW_GROUP);

            baseAlias = "d.";
            // Filter columns that are already display columns are left out here. Each name then
            // appears only once in the inline view, and tbl1.<name> in the outer query refers to a
            // single column.
            var LIST_TIU_CHI = LIST_TIEU_CHI_LOC.Where(x => !LIST_TRUONG_HIEN_THI.Contains(x)).Select(x => baseAlias + x).ToList();
            ConvertItem(LIST_TIU_CHI, baseAlias + "ngay_sinh", "to_char(" + baseAlias + "ngay_sinh, 'dd/mm/yyyy') as ngay_sinh");
            ConvertItem(LIST_TIU_CHI, baseAlias + "gioi_tinh", "(case when " + baseAlias + "gioi_tinh = 1 then 'Nữ' when " + baseAlias + "gioi_tinh = 0 then 'Nam' end) as gioi_tinh");
            ConvertItem(LIST_TIU_CHI, baseAlias + "tinh_id", "hkTinh.tentinh");
            ConvertItem(LIST_TIU_CHI, baseAlias + "huyen_id", "hkHuyen.tenhuyen");
            ConvertItem(LIST_TIU_CHI, baseAlias + "xa_id", "hkXa.tenxa");

            ConvertItem(LIST_TIU_CHI, baseAlias + "tinh_dang_ky_id", "ttTinh.tentinh as tentinh_dang_ky");
            ConvertItem(LIST_TIU_CHI, baseAlias + "huyen_dang_ky_id", "ttHuyen.tenhuyen as tenhuyen_dang_ky");
            ConvertItem(LIST_TIU_CHI, baseAlias + "xa_dang_ky_id", "ttXa.tenxa as tenxa_dang_ky");

            ConvertItem(LIST_TIU_CHI, baseAlias + "ngay_cap_nhat_cuoi", "to_char(" + baseAlias + "ngay_sua, 'dd/mm/yyyy') as ngay_cap_nhat_cuoi");
            ConvertItem(LIST_TIU_CHI, baseAlias + "dia_chi_nguoi_tao", " (select x.tenxa || ' - ' || h.tenhuyen || ' - ' || t.tentinh as dia_chi_nguoi_tao from dm_nguoidung nd left join cosotiemchung cs on cs.coso_id = nd.coso_id left join xa x on x.xa_id = cs.xa_id left join huyen h on h.huyen_id = cs.huyen_id left join tinh t on t.tinh_id = cs.tinh_id where nd.dm_nguoidung_id = d.nguoi_tao) as dia_chi_nguoi_tao ");
            ConvertItem(LIST_TIU_CHI, baseAlias + "so_dien_thoai_cham_soc", "(case when " + baseAlias + "NGUOI_CHAM_SOC = 1 then " + baseAlias + "DIEN_THOAI_ME when " + baseAlias + "NGUOI_CHAM_SOC = 2 then " + baseAlias + "DIEN_THOAI_BO " +
                                                                           " when " + baseAlias + "NGUOI_CHAM_SOC = 3 then " + baseAlias + "DIEN_THOAI_NGUOI_BAO_HO " +
                                                                           " end) as so_dien_thoai_cham_soc");
            var DT_TIU_CHI_DEFAULT = string.Join(",", LIST_TIU_CHI);
            // The leading comma is added only when there are extra columns, because the fragment
            // is placed right after "as sl" in the inner SELECT. An empty list must add nothing
            // there.
            if (!string.IsNullOrEmpty(DT_TIU_CHI_DEFAULT))
            {
                DT_TIU_CHI_DEFAULT = "," + DT_TIU_CHI_DEFAULT;
            }

            baseAlias = "tbl1.";
            // Outer-query counterparts of the extra filter columns above. They use the same tbl1
            // names and the same location-name swaps, and get the same leading comma when the list
            // is not empty.
            var DT_TIU_CHI_JOIN = LIST_TIEU_CHI_LOC.Where(x => !LIST_TRUONG_HIEN_THI.Contains(x)).Select(x => baseAlias + x).ToList();
            ConvertItem(DT_TIU_CHI_JOIN, baseAlias + "tinh_id", baseAlias + "tentinh");
            ConvertItem(DT_TIU_CHI_JOIN, baseAlias + "huyen_id", baseAlias + "tenhuyen");
            ConvertItem(DT_TIU_CHI_JOIN, baseAlias + "xa_id", baseAlias + "tenxa");

            ConvertItem(DT_TIU_CHI_JOIN, baseAlias + "tinh_dang_ky_id", baseAlias + "tentinh_dang_ky");
            ConvertItem(DT_TIU_CHI_JOIN, baseAlias + "huyen_dang_ky_id", baseAlias + "tenhuyen_dang_ky");
            ConvertItem(DT_TIU_CHI_JOIN, baseAlias + "xa_dang_ky_id", baseAlias + "tenxa_dang_ky");
            var DT_TIU_CHI_JOIN_VALUE = string.Join(",", DT_TIU_CHI_JOIN);
            if (!string.IsNullOrEmpty(DT_TIU_CHI_JOIN_VALUE))
            {
                DT_TIU_CHI_JOIN_VALUE = "," + DT_TIU_CHI_JOIN_VALUE;
            }

            baseAlias = "d.";
            // Expressions for PARTITION BY: every filter column, converted the same way but
            // without "as" aliases, which are not allowed inside an analytic clause. Gender is not
            // converted, so grouping uses the raw value. Example: filters ["ho_ten","ngay_sinh"]
            // give "d.ho_ten,to_char(d.ngay_sinh, 'dd/mm/yyyy')".
            var DIA_CHI_DON_VI = LIST_TIEU_CHI_LOC.Select(x => baseAlias + x).ToList();
            ConvertItem(DIA_CHI_DON_VI, baseAlias + "ngay_sinh", "to_char(" + baseAlias + "ngay_sinh, 'dd/mm/yyyy')");
            ConvertItem(DIA_CHI_DON_VI, baseAlias + "tinh_id", "hkTinh.tentinh");
            ConvertItem(DIA_CHI_DON_VI, baseAlias + "huyen_id", "hkHuyen.tenhuyen");
            ConvertItem(DIA_CHI_DON_VI, baseAlias + "xa_id", "hkXa.tenxa");

            ConvertItem(DIA_CHI_DON_VI, baseAlias + "tinh_dang_ky_id", "ttTinh.tentinh");
            ConvertItem(DIA_CHI_DON_VI, baseAlias + "huyen_dang_ky_id", "ttHuyen.tenhuyen");
            ConvertItem(DIA_CHI_DON_VI, baseAlias + "xa_dang_ky_id", "ttXa.tenxa");

            ConvertItem(DIA_CHI_DON_VI, baseAlias + "ngay_cap_nhat_cuoi", "to_char(" + baseAlias + "ngay_sua, 'dd/mm/yyyy')");
            ConvertItem(DIA_CHI_DON_VI, baseAlias + "dia_chi_nguoi_tao", " (select x.tenxa || ' - ' || h.tenhuyen || ' - ' || t.tentinh from dm_nguoidung nd left join cosotiemchung cs on cs.coso_id = nd.coso_id left join xa x on x.xa_id = cs.xa_id left join huyen h on h.huyen_id = cs.huyen_id left join tinh t on t.tinh_id = cs.tinh_id where nd.dm_nguoidung_id = d.nguoi_tao) ");
            ConvertItem(DIA_CHI_DON_VI, baseAlias + "so_dien_thoai_cham_soc", "(case when " + baseAlias + "NGUOI_CHAM_SOC = 1 then " + baseAlias + "DIEN_THOAI_ME when " + baseAlias + "NGUOI_CHAM_SOC = 2 then " + baseAlias + "DIEN_THOAI_BO " +
                                                                           " when " + baseAlias + "NGUOI_CHAM_SOC = 3 then " + baseAlias + "DIEN_THOAI_NGUOI_BAO_HO " +
                                                                           " end)");

            var DIA_CHI_HIEN_THI = string.Join(",", DIA_CHI_DON_VI);

            baseAlias = "tbl1.";
            // ORDER BY list for the outer query. Ordering by every filter column places rows of
            // the same duplicate group next to each other, using the tbl1 names from the inner
            // aliases.
            var DIA_CHI_HIEN_THI_JOIN = LIST_TIEU_CHI_LOC.Select(x => baseAlias + x).ToList();

            ConvertItem(DIA_CHI_HIEN_THI_JOIN, baseAlias + "tinh_id", baseAlias + "tentinh");
            ConvertItem(DIA_CHI_HIEN_THI_JOIN, baseAlias + "huyen_id", baseAlias + "tenhuyen");
            ConvertItem(DIA_CHI_HIEN_THI_JOIN, baseAlias + "xa_id", baseAlias + "tenxa");

            ConvertItem(DIA_CHI_HIEN_THI_JOIN, baseAlias + "tinh_dang_ky_id", baseAlias + "tentinh_dang_ky");
            ConvertItem(DIA_CHI_HIEN_THI_JOIN, baseAlias + "huyen_dang_ky_id", baseAlias + "tenhuyen_dang_ky");
            ConvertItem(DIA_CHI_HIEN_THI_JOIN, baseAlias + "xa_dang_ky_id", baseAlias + "tenxa_dang_ky");
            var DIA_CHI_HIEN_THI_JOIN_VALUE = string.Join(",", DIA_CHI_HIEN_THI_JOIN);

            // " 1 = 1" lets the date clause below always start with "And", even when no area
            // filter is chosen.
            var condition = " 1 = 1";
            // A value of 0 means "no filter at this level". TINH_ID must not be null, and neither
            // may KHU_VUC when TINH_ID is 0, HUYEN_ID when TINH_ID is set, or XA_ID when HUYEN_ID
            // is set, because .Value is read on each. Province takes precedence over region.
            // Example: TINH_ID=5, HUYEN_ID=0 yields "d.tinh_dang_ky_id = :tinhID" only.
            if (TINH_ID.Value != 0)
            {
                condition = "d.tinh_dang_ky_id = :tinhID";
                parameters.Add("tinhID", TINH_ID);
                if (HUYEN_ID.Value != 0)
                {
                    condition += " AND d.huyen_dang_ky_id = :huyenID";
                    parameters.Add("huyenID", HUYEN_ID.Value);
                    if (XA_ID.Value != 0)
                    {
                        condition += " AND d.xa_dang_ky_id = :xaID";
                        parameters.Add("xaID", XA_ID.Value);
                    }
                }
            }
            else if (KHU_VUC.Value != 0)
            {
                // Region filter: registered province must be one of the TINH rows whose VUNG_MIEN
                // equals the region and whose IS_ACTIVE is 0.
                condition = " d.tinh_dang_ky_id in (SELECT TINH_ID FROM TINH where VUNG_MIEN = :KHU_VUC AND IS_ACTIVE = 0)";
                parameters.Add("KHU_VUC", KHU_VUC);
            }
            // Birth-date range applies only when both bounds are given; one bound alone is
            // ignored. BETWEEN includes both ends, and the strings must be in DD/MM/YYYY form for
            // TO_DATE.
            if (!string.IsNullOrEmpty(TU_NGAY) && !string.IsNullOrEmpty(TOI_NGAY))
            {
                condition += " And d.ngay_sinh BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')  ";
                parameters.Add("TU_NGAY", TU_NGAY);
                parameters.Add("TOI_NGAY", TOI_NGAY);
            }

            // The inner query tags each row with sl, the number of rows sharing its filter-column
            // values. The outer query keeps rows with sl > 1, so only duplicates come back, and
            // adds the creator's facility name. The inner JOINs on all six location tables and the
            // outer JOINs on user and facility drop any row whose matching id finds no row.
            var sql = $@"
                            select {TRUONG_HIEN_THI} , tbl1.doi_tuong_2_id, cs.TENCOSO {DT_TIU_CHI_JOIN_VALUE}

                            from (select {DT_TIU_CHI_GROUP}, d.doi_tuong_2_id, d.NGUOI_TAO ,

                            count(*) over (partition by  {DIA_CHI_HIEN_THI}) as sl {DT_TIU_CHI_DEFAULT}

                            from doi_tuong_2 d

                            join tinh ttTinh on d.tinh_dang_ky_id = ttTinh.tinh_id

                            join huyen ttHuyen on d.huyen_dang_ky_id = ttHuyen.huyen_id

                            join xa ttXa on d.xa_dang_ky_id = ttXa.xa_id

                            join tinh hkTinh on d.tinh_id = hkTinh.tinh_id

                            join huyen hkHuyen on d.huyen_id = hkHuyen.huyen_id

                            join xa hkXa on d.xa_id = hkXa.xa_id

                            where d.is_active = 0 and {condition}) tbl1
                                
                            join DM_NGUOIDUNG u on tbl1.NGUOI_TAO = u.DM_NGUOIDUNG_ID

                            join COSOTIEMCHUNG cs on u.COSO_ID = cs.COSO_ID

                            where tbl1.sl > 1 order by {DIA_CHI_HIEN_THI_JOIN_VALUE}, tbl1.doi_tuong_2_id";

            var result = new List<LocTrungDoiTuongBO>();
            try
            {
                // This query has a 20-second command timeout; on any exception the error is
                // written to the console and passed on to the caller.
                result = (Query<LocTrungDoiTuongBO>(sql, parameters, null, true, 20, System.Data.CommandType.Text)).ToList();
            }
            catch (Exception e)
            {
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(e);
                // A bare throw rethrows the same exception with its original stack trace after
                // logging.
                throw;
            }

            return result;
        }
        /// <summary>
        /// Accepts only non-empty names made entirely of ASCII letters, digits and underscores;
        /// anything else returns false.
        /// </summary>
        private static bool IsSafeColumnName(string columnName)
        {
            return !string.IsNullOrEmpty(columnName) && Regex.IsMatch(columnName, "^[A-Za-z0-9_]+$");
        }
        /// <summary>
        /// Replaces, in place, the first entry exactly equal to oldValue (case-sensitive). If none
        /// matches, the list is unchanged. Duplicate entries after the first are left as they were.
        /// </summary>
        private void ConvertItem(List<string> OriginalList, string oldValue, string newValue)
        {

            var index = OriginalList.FindIndex(i => i.Equals(oldValue));
            if (index != -1)
            {
                OriginalList[index] = newValue;
            }
        }
        /// <summary>
        /// Runs three separate queries for the same commune: the child counts, the count of women
        /// of childbearing age and the count of pregnant women. It copies the child counts onto a
        /// new object together with the two women counts.
        /// </summary>
        public CommonBusiness.TieuChiDinhDuongBatBuocBO GetAllTieuChiDinhDuong(decimal? XA_ID)
        {
            var result = this.GetListTieuChiDinhDuongChoTreEm(XA_ID);

            var cachThuc2 = GetSoPhuNuTuoiSinhDe(XA_ID);
            var cachThuc3 = GetSoPhuNuDangMangThai(XA_ID);

            return new CommonBusiness.TieuChiDinhDuongBatBuocBO
            {
                SO_PHU_NU_DANG_MANG_THAI = cachThuc3,
                SO_PHU_NU_TUOI_SINH_DE = cachThuc2,
                TRE_SO_SINH_SONG = result.TRE_SO_SINH_SONG,
                TRE_DUOI_2_TUOI = result.TRE_DUOI_2_TUOI,
                TRE_DUOI_6_THANG = result.TRE_DUOI_6_THANG,
                TRE_GAI_DUOI_5_TUOI = result.TRE_GAI_DUOI_5_TUOI,
                TRE_TRAI_DUOI_5_TUOI = result.TRE_TRAI_DUOI_5_TUOI
            };
        }
        /// <summary>
        /// Lấy tổng số trẻ đang được quản lí ở địa bàn 
        /// </summary>
        /// <param name="XA_ID"></param>
        /// <returns></returns>
        private CommonBusiness.TieuChiDinhDuongBatBuocBO GetListTieuChiDinhDuongChoTreEm(decimal? XA_ID)
        {
            // Age in days is Round(Sysdate - Ngay_Sinh). COUNT skips the NULLs that CASE gives
            // when its test fails, so each column counts the rows meeting its test. The cut-offs
            // are under 730 days, under 1825 days split by gender 0/1, at most 180 days, and at
            // most 30 days. Example: a girl aged 200 days counts in TRE_DUOI_2_TUOI and
            // TRE_GAI_DUOI_5_TUOI only. Filtering is on Xa_Id, whatever the row's is_active value.
            var sql = @"
                            Select 
                                Count(Case When Round(Sysdate - Ngay_Sinh) < 2 * 365 Then Round(Sysdate - Ngay_Sinh) End) As TRE_DUOI_2_TUOI,
                                Count(Case When Round(Sysdate - Ngay_Sinh) < 5 * 365 And Gioi_Tinh = 0 Then Round(Sysdate - Ngay_Sinh) End) As TRE_TRAI_DUOI_5_TUOI,
                                Count(Case When Round(Sysdate - Ngay_Sinh) < 5 * 365 And Gioi_Tinh = 1 Then Round(Sysdate - Ngay_Sinh) End) As TRE_GAI_DUOI_5_TUOI,
                                Count(Case When Round(Sysdate - Ngay_Sinh) <= 6 * 30 Then Round(Sysdate - Ngay_Sinh) End) As TRE_DUOI_6_THANG,
                                Count(Case When Round(Sysdate - Ngay_Sinh) <= 30 Then Round(Sysdate - Ngay_Sinh) End) As TRE_SO_SINH_SONG
                            From Doi_Tuong_2 Where Xa_Id = :xaID";

            var parameters = new DynamicParameters();
            parameters.Add("xaID", XA_ID);

            // An aggregate query with no GROUP BY returns exactly one row, even with no matching
            // rows, so a successful query yields an object with zero counts rather than null.
            var result = Query<CommonBusiness.TieuChiDinhDuongBatBuocBO>(sql, parameters).FirstOrDefault();

            return result;
        }

        /// <summary>
        /// Lấy số số lượng phụ nữ 15 đến 49 đang sinh con
        /// </summary>
        /// <param name="XA_ID"></param>
        /// <returns></returns>
        private Int64 GetSoPhuNuTuoiSinhDe(decimal? XA_ID)
        {
            // Counts distinct female (gioi_tinh = 1) subjects registered in the commune whose
            // birth date is within (today − 588 months, today − 180 months], i.e. 15 to under 49
            // years. A woman turning 15 today is counted, and one turning 49 today is not.
            string sql = @"
                                select count(distinct d.doi_tuong_2_id)
                                from doi_tuong_2 d
                                where d.is_active = 0 and d.gioi_tinh = 1 and trunc(d.ngay_sinh) > add_months(trunc(sysdate),-588) and trunc(d.ngay_sinh) <= add_months(trunc(sysdate),-180) and d.xa_dang_ky_id = :xaID
                                order by NLSSORT('NLS_SORT=vietnamese')";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("xaID", XA_ID);
            // The single COUNT row is read as Int32 and widened to the Int64 return type.
            return (Int32)Query<Int32>(sql, parameters).FirstOrDefault();
        }
        public Int64 GetSoPhuNuDangMangThai(decimal? XA_ID = 0)
        {
            // Counts women with at least one pregnancy-history row that has is_active 0 and
            // trang_thai 1 and whose ngay_mang_thai plus 10 months is still after now. DISTINCT
            // counts a woman with several such rows once. XA_ID defaults to 0 when omitted.
            string sql = @"
                           select count(distinct d.doi_tuong_2_id)
                            from doi_tuong_2 d
                            join lich_su_mang_thai lsmt
                            on d.doi_tuong_2_id = lsmt.doi_tuong_id
                            where d.is_active = 0 and lsmt.is_active = 0 and lsmt.trang_thai = 1 and add_months(lsmt.ngay_mang_thai,10) > sysdate and d.gioi_tinh = 1 and d.xa_dang_ky_id = :xaID
                            order by NLSSORT('NLS_SORT=vietnamese')";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("xaID", XA_ID);
            var result = Query<Int32>(sql, parameters).ToList();
            return (Int32)result.FirstOrDefault();
        }
        #region Modify #TCTT
        /// <summary>
        /// Lây danh sách đối tượng đăng ký trong năm trong tỉnh
        /// </summary>
        /// <param name="TinhId"></param>
        /// <returns></returns>
        public List<Model.TCMR.DOI_TUONG_2> GetDsDoiTuongTrongTinh(decimal TinhId)
        {
            // Returns every doi_tuong_2 row with IS_ACTIVE 0 registered in the given province,
            // with no date condition.
            string sql = "SELECT * FROM DOI_TUONG_2 WHERE IS_ACTIVE = 0 AND TINH_DANG_KY_ID = :TinhId";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("TinhId", TinhId);
            return Query<Model.TCMR.DOI_TUONG_2>(sql, parameters).ToList();
        }

        /// <summary>
        /// Lây danh sách đối tượng đăng ký trong năm trong huyện
        /// </summary>
        /// <param name="HuyenId"></param>
        /// <returns></returns>
        public List<Model.TCMR.DOI_TUONG_2> GetDsDoiTuongTrongHuyen(decimal HuyenId)
        {
            // Same as the province version, keyed on the registered district.
            string sql = "SELECT * FROM DOI_TUONG_2 WHERE IS_ACTIVE = 0 AND HUYEN_DANG_KY_ID = :HuyenId";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("HuyenId", HuyenId);
            return Query<Model.TCMR.DOI_TUONG_2>(sql, parameters).ToList();
        }

        /// <summary>
        /// Lây danh sách đối tượng đăng ký trong năm trong xã
        /// </summary>
        /// <param name="XaId"></param>
        /// <returns></returns>
        public List<Model.TCMR.DOI_TUONG_2> GetDsDoiTuongTrongXa(decimal XaId)
        {
            // Same as the province version, keyed on the registered commune.
            string sql = "SELECT * FROM DOI_TUONG_2 WHERE IS_ACTIVE = 0 AND XA_DANG_KY_ID = :XaId";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("XaId", XaId);
            return Query<Model.TCMR.DOI_TUONG_2>(sql, parameters).ToList();
        }

        /// <summary>
        /// Lấy ds đối tượng trong năm của tỉnh theo ngày.
        /// </summary>
        /// <param name="TinhId"></param>
        /// <param name="TuNgay"></param>
        /// <param name="DenNgay"></param>
        /// <returns></returns>
        public List<Model.TCMR.DOI_TUONG_2> GetDsDoiTuongTrongTinhTheoNgay(decimal TinhId, string TuNgay, string DenNgay)
        {
            // The WHERE clause tests the vaccination row's IS_ACTIVE and ngay_tiem, so subjects
            // with no vaccination dated inside the inclusive DD/MM/YYYY range are excluded.
            // DISTINCT returns a subject with several such vaccinations only once.
            string sql = "SELECT DISTINCT d.* FROM DOI_TUONG_2 d " +
                " LEFT JOIN lich_su_tiem_2 l on d.doi_tuong_2_id = l.doi_tuong_id " +
                " WHERE l.IS_ACTIVE = 0 And d.IS_ACTIVE = 0 AND D.TINH_DANG_KY_ID = :TinhId " +
                " AND L.ngay_tiem BETWEEN to_date(:TU_NGAY,'DD/MM/YYYY') And to_date(:DEN_NGAY,'DD/MM/YYYY')";

            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("TinhId", TinhId);
            parameters.Add("TU_NGAY", TuNgay);
            parameters.Add("DEN_NGAY", DenNgay);
            
            return Query<Model.TCMR.DOI_TUONG_2>(sql, parameters).ToList();
        }

        /// <summary>
        /// Lấy ds đối tượng trong năm của huyện theo ngày.
        /// </summary>
        /// <param name="HuyenId"></param>
        /// <param name="TuNgay"></param>
        /// <param name="DenNgay"></param>
        /// <returns></returns>
        public List<Model.TCMR.DOI_TUONG_2> GetDsDoiTuongTrongHuyenTheoNgay(decimal HuyenId, string TuNgay, string DenNgay)
        {
            // Same query as the province version, keyed on the registered district.
            string sql = "SELECT DISTINCT d.* FROM DOI_TUONG_2 d " +
                " LEFT JOIN lich_su_tiem_2 l on d.doi_tuong_2_id = l.doi_tuong_id " +
                " WHERE l.IS_ACTIVE = 0 And d.IS_ACTIVE = 0 AND D.HUYEN_DANG_KY_ID = :HuyenId " +
                "AND L.ngay_tiem BETWEEN to_date(:TU_NGAY,'DD/MM/YYYY') And to_date(:DEN_NGAY,'DD/MM/YYYY')";

            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("HuyenId", HuyenId);
            parameters.Add("TU_NGAY", TuNgay);
            parameters.Add("DEN_NGAY", DenNgay);
            return Query<Model.TCMR.DOI_TUONG_2>(sql, parameters).ToList();
        }


        /// <summary>
        /// Lấy ds đối tượng trong năm của xã theo ngày.
        /// </summary>
        /// <param name="XaId"></param>
        /// <param name="TuNgay"></param>
        /// <param name="DenNgay"></param>
        /// <returns></returns>
        public List<Model.TCMR.DOI_TUONG_2> GetDsDoiTuongTrongXaTheoNgay(decimal XaId, string TuNgay, string DenNgay)
        {
            // Same query as the province version, keyed on the registered commune.
            string sql = "SELECT DISTINCT d.* FROM DOI_TUONG_2 d " +
                " LEFT JOIN lich_su_tiem_2 l on d.doi_tuong_2_id = l.doi_tuong_id " +
                " WHERE l.IS_ACTIVE = 0 And d.IS_ACTIVE = 0 AND D.XA_DANG_KY_ID = :XaId " +
                "AND L.ngay_tiem BETWEEN to_date(:TU_NGAY,'DD/MM/YYYY') And to_date(:DEN_NGAY,'DD/MM/YYYY')";

            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("XaId", XaId);
            parameters.Add("TU_NGAY", TuNgay);
            parameters.Add("DEN_NGAY", DenNgay);
            return Query<Model.TCMR.DOI_TUONG_2>(sql, parameters).ToList();
        }

        public List<Model.TCMR.DOI_TUONG_2> GetDsDoiTuongTCDDTrongCoSo(decimal CoSoId)
        {
            // Returns rows with IS_ACTIVE 0 and TIEM_CHUNG_DAY_DU = 1 whose CO_SO_ID is the given
            // facility.
            string sql = "select * from DOI_TUONG_2 where TIEM_CHUNG_DAY_DU = 1 and IS_ACTIVE = 0 and CO_SO_ID = :coSoId";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("coSoId", CoSoId);
            return Query<Model.TCMR.DOI_TUONG_2>(sql, parameters).ToList();
        }
        #endregion
    }
}
