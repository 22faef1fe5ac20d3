/*
 * Finds groups of active COVID vaccination subjects that share the same values in caller-chosen
 * columns. It also reads one vaccination record with its vaccine, facility and antigen details,
 * and tells whether a facility may delete a subject or whether the subject holds service
 * registrations. It soft-deletes a subject as well. LocTrungDoiTuong turns two lists of column
 * names into several SQL fragments, one for each place they appear in a nested Oracle query, and
 * sends only user-supplied values as bound parameters. The other methods run fixed SQL through the
 * same Dapper helpers, and XoaDoiTuong issues three statements on one connection before asking the
 * search index to resynchronize the subject.
 */
using AutoMapper;
using AutoMapper.Configuration;
using AutoMapper.Internal;
using Business.Business.Elasticsearch;
using Business.CommonBusiness;
using Dapper;
using log4net;
using log4net.Util;
using Model;
using Model.TCMR;
using Newtonsoft.Json;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Business.Business
{
    public partial class DoiTuong2CovidBusiness : GenericBussiness<DOI_TUONG_2_COVID>
    {

        /// <summary>
        /// Người dùng lọc trùng đối tượng
        /// </summary>
        /// <param name="KHU_VUC">khu vực=="" nếu người dùng tỉnh</param>
        /// <param name="TINH_ID">tinh_id=="" nếu ngưởi dùng ko phải tỉnh</param>
        /// <param name="HUYEN_ID">huyến_id==0 nếu người dùng =='Tỉnh'</param>
        /// <param name="XA_ID">xa_id==0 nếu người dùng =='Tỉnh' || huyen hoặc người dùng là 'cơ sở tiêm chủng' </param>
        /// <param name="TU_NGAY">từ ngày lọc đối tượng</param>
        /// <param name="TOI_NGAY">đến ngày lọc đối tượng</param>
        /// <param name="LIST_TIEU_CHI_LOC">danh sách tiêu chí lọc</param>
        /// <returns></returns>
        public List<LocTrungDoiTuongBO> LocTrungDoiTuong(
            decimal? KHU_VUC,
            decimal? TINH_ID, decimal? HUYEN_ID, decimal? XA_ID,
            string TU_NGAY, string TOI_NGAY,
            List<string> LIST_TIEU_CHI_LOC,
            List<string> LIST_TRUONG_HIEN_THI)
        {
            // Parameters holds only the values bound into the query. The column names chosen by
            // the caller are spliced into the SQL text instead, after the regex filtering below.
            // Result rows are mapped by column name onto LocTrungDoiTuongBO.
            var parameters = new DynamicParameters();

            // Only names made purely of letters, digits and underscores are kept, and nulls are
            // dropped, so the names that reach the SQL text are bare identifiers. A name such as
            // "ho_ten" passes, while "ho_ten desc" or "x;y" is silently removed rather than
            // rejected. At least one criterion has to remain, because this list alone fills the
            // PARTITION BY and the outer ORDER BY.
            LIST_TIEU_CHI_LOC = LIST_TIEU_CHI_LOC.Where(x => x != null && Regex.IsMatch(x, "^[A-Za-z0-9_]+$")).ToList();
            // Display names pass through the same filter. Cleaning both lists here also matters
            // for the Contains checks below, which compare the two cleaned lists with each other.
            LIST_TRUONG_HIEN_THI = LIST_TRUONG_HIEN_THI.Where(x => x != null && Regex.IsMatch(x, "^[A-Za-z0-9_]+$")).ToList();

            #region nhóm theo 1 tiêu chí

            // The query has two layers: the inner select reads doi_tuong_2_covid as d, and the
            // outer select reads the inner result as tbl1. Each list of names is therefore
            // rendered twice, once with each prefix, and the two renderings must agree on column
            // names.
            var prefixLICH_SU = "tbl1.";
            // Display fields are read from the inner result under the tbl1 alias, in the caller's
            // order.
            var listTruong = LIST_TRUONG_HIEN_THI.Select(x => prefixLICH_SU + x).ToList();

            // Each ConvertItem call receives the list, a prefixed plain field name and the SQL
            // text meant to stand for that field. For tbl1 the replacement is the name column that
            // the inner select takes from the joined tinh, huyen and xa tables, because the inner
            // select does not expose the raw id columns under these names.
            ConvertItem(listTruong, $"{prefixLICH_SU}tinh_id", $"{prefixLICH_SU}tentinh");
            ConvertItem(listTruong, $"{prefixLICH_SU}huyen_id", $"{prefixLICH_SU}tenhuyen");
            ConvertItem(listTruong, $"{prefixLICH_SU}xa_id", $"{prefixLICH_SU}tenxa");

            // The registration location columns follow the same pattern but use the _dang_ky
            // aliases given in the inner select. Both tinh joins expose tentinh, and the aliases
            // keep them apart.
            ConvertItem(listTruong, $"{prefixLICH_SU}tinh_dang_ky_id", $"{prefixLICH_SU}tentinh_dang_ky");
            ConvertItem(listTruong, $"{prefixLICH_SU}huyen_dang_ky_id", $"{prefixLICH_SU}tenhuyen_dang_ky");
            ConvertItem(listTruong, $"{prefixLICH_SU}xa_dang_ky_id", $"{prefixLICH_SU}tenxa_dang_ky");

            // This becomes the outer select list of the displayed columns. The id columns are
            // swapped for their tbl1 name columns so the list matches the names exposed by the
            // inner select.
            var listTruongHienThi = string.Join(",", listTruong);



            // Setting prefixLICH_SU to "d." makes every entry below refer to the inner alias of
            // doi_tuong_2_covid.
            prefixLICH_SU = "d.";
            // The d prefix builds the inner select list. It includes expressions such as to_char
            // and case, so every entry needs a trailing alias. That keeps the returned column
            // names equal to the plain field names that LocTrungDoiTuongBO is mapped from.
            var selectTruong = LIST_TRUONG_HIEN_THI.Select(x => prefixLICH_SU + x).ToList();


            // Birth date is returned as dd/mm/yyyy text; for example, 5 March 2021 becomes
            // 05/03/2021.
            ConvertItem(selectTruong, $"{prefixLICH_SU}ngay_sinh", $"to_char({prefixLICH_SU}ngay_sinh, 'dd/mm/yyyy') as ngay_sinh");
            // Gender code 1 becomes 'Nữ' and 0 becomes 'Nam'. Any other value, including null,
            // yields null.
            ConvertItem(selectTruong, $"{prefixLICH_SU}gioi_tinh", $"(case when {prefixLICH_SU}gioi_tinh = 1 then 'Nữ' when {prefixLICH_SU}gioi_tinh = 0 then 'Nam' end) as gioi_tinh");

            // Household address ids are replaced by names from the hkTinh, hkHuyen and hkXa joins.
            // With no alias, the result columns are tentinh, tenhuyen and tenxa, which is what the
            // tbl1 rendering above expects.
            ConvertItem(selectTruong, $"{prefixLICH_SU}tinh_id", $"hkTinh.tentinh");
            ConvertItem(selectTruong, $"{prefixLICH_SU}huyen_id", $"hkHuyen.tenhuyen");
            ConvertItem(selectTruong, $"{prefixLICH_SU}xa_id", $"hkXa.tenxa");

            // Registration location names get explicit aliases so they do not collide with the
            // household name columns read from the same tables.
            ConvertItem(selectTruong, $"{prefixLICH_SU}tinh_dang_ky_id", "ttTinh.tentinh as tentinh_dang_ky");
            ConvertItem(selectTruong, $"{prefixLICH_SU}huyen_dang_ky_id", "ttHuyen.tenhuyen as tenhuyen_dang_ky");
            ConvertItem(selectTruong, $"{prefixLICH_SU}xa_dang_ky_id", "ttXa.tenxa as tenxa_dang_ky");

            // ngay_cap_nhat_cuoi is not read as a stored column; it is derived from d.ngay_sua as
            // dd/mm/yyyy text.
            ConvertItem(selectTruong, $"{prefixLICH_SU}ngay_cap_nhat_cuoi", $"to_char({prefixLICH_SU}ngay_sua, 'dd/mm/yyyy') as ngay_cap_nhat_cuoi");
            // The creator's address is a scalar subquery run per row. It joins the commune,
            // district and province names of the creating user's facility with " - ", for example
            // "Xa A - Huyen B - Tinh C". The left joins keep the row when a piece is missing, and
            // Oracle's || treats a null operand as empty, so only the separators remain.
            ConvertItem(selectTruong, $"{prefixLICH_SU}dia_chi_nguoi_tao", $" (select x.tenxa || ' - ' || h.tenhuyen || ' - ' || t.tentinh as dia_chi_nguoi_tao " +
                $"from dm_nguoidung nd left join cosotiemchung cs on cs.coso_id = nd.coso_id " +
                $"left join xa x on x.xa_id = cs.xa_id left join huyen h on h.huyen_id = cs.huyen_id left join tinh t on t.tinh_id = cs.tinh_id where nd.dm_nguoidung_id = d.nguoi_tao) as dia_chi_nguoi_tao ");

            // The phone is picked by NGUOI_CHAM_SOC: 1 takes DIEN_THOAI_ME, 2 takes DIEN_THOAI_BO
            // and 3 takes DIEN_THOAI_NGUOI_BAO_HO. Any other value gives null.
            ConvertItem(selectTruong, $"{prefixLICH_SU}so_dien_thoai_cham_soc", $"(case when " +
                $"{prefixLICH_SU}NGUOI_CHAM_SOC = 1 then {prefixLICH_SU}DIEN_THOAI_ME when {prefixLICH_SU}NGUOI_CHAM_SOC = 2 " +
                $"then {prefixLICH_SU}DIEN_THOAI_BO  when {prefixLICH_SU}NGUOI_CHAM_SOC = 3 " +
                $"then {prefixLICH_SU}DIEN_THOAI_NGUOI_BAO_HO  end) as so_dien_thoai_cham_soc");



            // Joined with commas, this list opens the inner select, ahead of d.doi_tuong_2_id,
            // d.NGUOI_TAO and the count.
            var selectTruongHienThi = string.Join(",", selectTruong);


            prefixLICH_SU = "d.";
            // Criteria that are also display fields are skipped here, because the display list
            // already selects them and a second copy would give the inner result two columns with
            // the same name. For example, display [ho_ten, ngay_sinh] and criteria [ho_ten,
            // gioi_tinh] leave only d.gioi_tinh, which the case expression below turns into the
            // gender text.
            var selectTieuChi = LIST_TIEU_CHI_LOC.Where(x => !LIST_TRUONG_HIEN_THI.Contains(x)).Select(x => prefixLICH_SU + x).ToList();

            // These replacements repeat the display-list ones, so a criterion column reaches tbl1
            // under the same alias whether it is displayed or not.
            ConvertItem(selectTieuChi, $"{prefixLICH_SU}ngay_sinh", $"to_char({prefixLICH_SU}ngay_sinh, 'dd/mm/yyyy') as ngay_sinh");
            ConvertItem(selectTieuChi, $"{prefixLICH_SU}gioi_tinh", $"(case when {prefixLICH_SU}gioi_tinh = 1 then 'Nữ' when {prefixLICH_SU}gioi_tinh = 0 then 'Nam' end) as gioi_tinh");

            ConvertItem(selectTieuChi, $"{prefixLICH_SU}tinh_id", $"hkTinh.tentinh");
            ConvertItem(selectTieuChi, $"{prefixLICH_SU}huyen_id", $"hkHuyen.tenhuyen");
            ConvertItem(selectTieuChi, $"{prefixLICH_SU}xa_id", $"hkXa.tenxa");


            ConvertItem(selectTieuChi, $"{prefixLICH_SU}tinh_dang_ky_id", "ttTinh.tentinh as tentinh_dang_ky");
            ConvertItem(selectTieuChi, $"{prefixLICH_SU}huyen_dang_ky_id", "ttHuyen.tenhuyen as tenhuyen_dang_ky");
            ConvertItem(selectTieuChi, $"{prefixLICH_SU}xa_dang_ky_id", "ttXa.tenxa as tenxa_dang_ky");
            ConvertItem(selectTieuChi, $"{prefixLICH_SU}ngay_cap_nhat_cuoi", $"to_char({prefixLICH_SU}ngay_sua, 'dd/mm/yyyy') as ngay_cap_nhat_cuoi");
            ConvertItem(selectTieuChi, $"{prefixLICH_SU}dia_chi_nguoi_tao", $" (select x.tenxa || ' - ' || h.tenhuyen || ' - ' || t.tentinh as dia_chi_nguoi_tao " +
                $"from dm_nguoidung nd left join cosotiemchung cs on cs.coso_id = nd.coso_id " +
                $"left join xa x on x.xa_id = cs.xa_id left join huyen h on h.huyen_id = cs.huyen_id left join tinh t on t.tinh_id = cs.tinh_id where nd.dm_nguoidung_id = d.nguoi_tao) as dia_chi_nguoi_tao ");

            ConvertItem(selectTieuChi, $"{prefixLICH_SU}so_dien_thoai_cham_soc", $"(case when " +
                $"{prefixLICH_SU}NGUOI_CHAM_SOC = 1 then {prefixLICH_SU}DIEN_THOAI_ME when {prefixLICH_SU}NGUOI_CHAM_SOC = 2 " +
                $"then {prefixLICH_SU}DIEN_THOAI_BO  when {prefixLICH_SU}NGUOI_CHAM_SOC = 3 " +
                $"then {prefixLICH_SU}DIEN_THOAI_NGUOI_BAO_HO  end) as so_dien_thoai_cham_soc");

            var selectTieuChiHienThi = string.Join(",", selectTieuChi);
            // This fragment follows "as sl" in the inner select, so it takes a leading comma only
            // when it has content. In the example above it becomes ",(case when d.gioi_tinh = 1
            // ... end) as gioi_tinh", and an empty list adds nothing.
            if (!string.IsNullOrEmpty(selectTieuChiHienThi))
            {
                selectTieuChiHienThi = "," + selectTieuChiHienThi;
            }

            prefixLICH_SU = "tbl1.";
            // This tbl1 counterpart of selectTieuChi carries the extra criteria into the outer
            // select after cs.TENCOSO. Birth date and gender need no conversion here, because the
            // inner select already aliased them to their plain names.
            var selectTieuChi2 = LIST_TIEU_CHI_LOC.Where(x => !LIST_TRUONG_HIEN_THI.Contains(x)).Select(x => prefixLICH_SU + x).ToList();

            ConvertItem(selectTieuChi2, $"{prefixLICH_SU}tinh_id", $"{prefixLICH_SU}tentinh");
            ConvertItem(selectTieuChi2, $"{prefixLICH_SU}huyen_id", $"{prefixLICH_SU}tenhuyen");
            ConvertItem(selectTieuChi2, $"{prefixLICH_SU}xa_id", $"{prefixLICH_SU}tenxa");

            ConvertItem(selectTieuChi2, $"{prefixLICH_SU}tinh_dang_ky_id", $"{prefixLICH_SU}tentinh_dang_ky");
            ConvertItem(selectTieuChi2, $"{prefixLICH_SU}huyen_dang_ky_id", $"{prefixLICH_SU}tenhuyen_dang_ky");
            ConvertItem(selectTieuChi2, $"{prefixLICH_SU}xa_dang_ky_id", $"{prefixLICH_SU}tenxa_dang_ky");
            var selectTieuChiHienThi2 = string.Join(",", selectTieuChi2);
            // The same leading-comma rule applies here, for the position after cs.TENCOSO.
            if (!string.IsNullOrEmpty(selectTieuChiHienThi2))
            {
                selectTieuChiHienThi2 = "," + selectTieuChiHienThi2;
            }

            prefixLICH_SU = "d.";
            // Unlike the select lists, these entries carry no aliases. That keeps
            // to_char(d.ngay_sinh, ...) usable as a PARTITION BY expression. Gender is left as the
            // raw numeric code.
            var listTieuChi = LIST_TIEU_CHI_LOC.Select(x => prefixLICH_SU + x).ToList();

            // Birth dates are compared as dd/mm/yyyy text, which groups them by calendar day and
            // ignores any time part of ngay_sinh.
            ConvertItem(listTieuChi, $"{prefixLICH_SU}ngay_sinh", $"to_char({prefixLICH_SU}ngay_sinh, 'dd/mm/yyyy')");
            // Places are compared by name, not by id. If xa_id is a criterion, two communes with
            // different ids but the same name fall into one partition.
            ConvertItem(listTieuChi, $"{prefixLICH_SU}tinh_id", $"hkTinh.tentinh");
            ConvertItem(listTieuChi, $"{prefixLICH_SU}huyen_id", $"hkHuyen.tenhuyen");
            ConvertItem(listTieuChi, $"{prefixLICH_SU}xa_id", $"hkXa.tenxa");

            // bổ xung filter đối tượng theo cơ sở đăng ký tiêm
            ConvertItem(listTieuChi, $"{prefixLICH_SU}tinh_dang_ky_id", $"ttTinh.tentinh");
            ConvertItem(listTieuChi, $"{prefixLICH_SU}huyen_dang_ky_id", $"ttHuyen.tenhuyen");
            ConvertItem(listTieuChi, $"{prefixLICH_SU}xa_dang_ky_id", $"ttXa.tenxa");

            // Unlike the select fragments, this one has no leading comma, because it is the whole
            // PARTITION BY list.
            var listTieuChiHienThi = string.Join(",", listTieuChi);




            prefixLICH_SU = "tbl1.";
            // This is the outer ORDER BY list. Birth date and gender stay as tbl1.ngay_sinh and
            // tbl1.gioi_tinh, which hold the text values from the inner select, so birth dates
            // sort as dd/mm/yyyy text rather than as dates.
            var listTieuChi2 = LIST_TIEU_CHI_LOC.Select(x => prefixLICH_SU + x).ToList();


            ConvertItem(listTieuChi2, $"{prefixLICH_SU}tinh_id", $"{prefixLICH_SU}tentinh");
            ConvertItem(listTieuChi2, $"{prefixLICH_SU}huyen_id", $"{prefixLICH_SU}tenhuyen");
            ConvertItem(listTieuChi2, $"{prefixLICH_SU}xa_id", $"{prefixLICH_SU}tenxa");

            // bổ xung filter đối tượng theo cơ sở đăng ký tiêm
            ConvertItem(listTieuChi2, $"{prefixLICH_SU}tinh_dang_ky_id", $"{prefixLICH_SU}tentinh_dang_ky");
            ConvertItem(listTieuChi2, $"{prefixLICH_SU}huyen_dang_ky_id", $"{prefixLICH_SU}tenhuyen_dang_ky");
            ConvertItem(listTieuChi2, $"{prefixLICH_SU}xa_dang_ky_id", $"{prefixLICH_SU}tenxa_dang_ky");

            // Ordering by the criteria places the members of each duplicate group next to each
            // other. tbl1.doi_tuong_2_id then fixes the order inside a group.
            var listTieuChiHienThi2 = string.Join(",", listTieuChi2);



            // Scope rules: a non-zero province narrows by registration province, then district,
            // then commune, each only when the level above is set. If the province is 0, a
            // non-zero region selects its active provinces. If both are 0, the predicate stays
            // 1 = 1.
            string whereroot = " 1 = 1 ";

            if (TINH_ID.Value != 0)
            {
                whereroot = $"d.tinh_dang_ky_id = :tinhID";
                parameters.Add("tinhID", TINH_ID);
                if (HUYEN_ID.Value != 0)
                {
                    whereroot += $" AND d.huyen_dang_ky_id = :huyenID";
                    parameters.Add("huyenID", HUYEN_ID.Value);
                    if (XA_ID.Value != 0)
                    {
                        whereroot += $" AND d.xa_dang_ky_id = :xaID";
                        parameters.Add("xaID", XA_ID.Value);
                    }

                }
            }
            else if (KHU_VUC.Value != 0)
            {
                // When TINH_ID is non-zero, KHU_VUC is ignored. Otherwise the region value is
                // bound, not spliced, and provinces are taken from TINH rows with that VUNG_MIEN
                // and IS_ACTIVE = 0.
                whereroot = $" d.tinh_dang_ky_id in (SELECT TINH_ID FROM TINH where VUNG_MIEN = :KHU_VUC AND IS_ACTIVE = 0)";
                parameters.Add("KHU_VUC", KHU_VUC);
            }

            // Both ends must be given for the range to apply; if only one is present, no
            // birth-date limit is added. TO_DATE yields midnight, so BETWEEN includes a TOI_NGAY
            // birth date only when its stored time is exactly midnight.
            if (!string.IsNullOrEmpty(TU_NGAY) && !string.IsNullOrEmpty(TOI_NGAY))
            {
                whereroot += $@" And d.ngay_sinh BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')  ";
                parameters.Add("TU_NGAY", TU_NGAY);
                parameters.Add("TOI_NGAY", TOI_NGAY);
            }

            // The inner query counts rows that share the same values in every filter criterion (the
            // partition key). The outer filter sl > 1 keeps only rows whose combination occurs at
            // least twice. For example, two people with the same name and birth date each get sl =
            // 2 and are both returned.
            string QUERY_SUPPER_glu = $@"
                            select {listTruongHienThi} , tbl1.doi_tuong_2_id, cs.TENCOSO {selectTieuChiHienThi2}

                            from (select {selectTruongHienThi}, d.doi_tuong_2_id, d.NGUOI_TAO ,

                            count(*) over (partition by  {listTieuChiHienThi}) as sl {selectTieuChiHienThi}

                            from doi_tuong_2_covid d

                            join tinh ttTinh on d.tinh_dang_ky_id = ttTinh.tinh_id

                            join huyen ttHuyen on d.huyen_dang_ky_id = ttHuyen.huyen_id

                            join xa ttXa on d.xa_dang_ky_id = ttXa.xa_id

                            join tinh hkTinh on d.tinh_id = hkTinh.tinh_id

                            join huyen hkHuyen on d.huyen_id = hkHuyen.huyen_id

                            join xa hkXa on d.xa_id = hkXa.xa_id

                            where d.is_active = 0 and {whereroot}) tbl1
                                
                            join DM_NGUOIDUNG u on tbl1.NGUOI_TAO = u.DM_NGUOIDUNG_ID

                            join COSOTIEMCHUNG cs on u.COSO_ID = cs.COSO_ID

                            where tbl1.sl > 1 order by {listTieuChiHienThi2}, tbl1.doi_tuong_2_id";
            // The inner joins drop subjects that lack a match for any of the six location ids, and
            // they do so before counting. The outer joins to DM_NGUOIDUNG and COSOTIEMCHUNG drop
            // rows after counting, so a group counted as 2 can come back as a single row.
            List<LocTrungDoiTuongBO> listData = new List<LocTrungDoiTuongBO>();
            try
            {
                // The command is limited to 20 seconds. On any failure, including a timeout, the
                // exception is written to the console and passed on to the caller.
                listData = this.Query<LocTrungDoiTuongBO>(QUERY_SUPPER_glu, parameters, commandTimeout: 20, commandType: System.Data.CommandType.Text).ToList();
                #endregion
            }
            catch (Exception ex)
            {
                // The same fixed text is printed for every exception type, followed by the
                // exception itself. The bare throw keeps the original stack trace.
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(ex);
                throw;
            }

            return listData;

        }

        /// <summary>
        /// Lấy 1 lần tiêm chủng và danh sách kháng nguyên đi kèm
        /// </summary>
        /// <param name="doiTuongId"></param>
        /// <param name="lichSuTiemId"></param>
        /// <param name="viewMode"></param>
        /// <returns></returns>
        public List<LichSuTiemKhangNguyenBO> GetTopLichSuTiemChung(decimal doiTuongId, decimal lichSuTiemId, bool viewMode)
        {
            // The subject is looked up by primary key. is_actiive becomes "1" only when the
            // subject exists and IS_ACTIVE is 1; a missing subject, or any other value including
            // null, leaves it at "0". Both queries splice this string in and therefore match only
            // a subject whose stored flag equals it.
            DOI_TUONG_2_COVID dt = context.DOI_TUONG_2_COVID.Find(doiTuongId);
            string is_actiive = "0";
            if (dt != null)
            {
                int? is_actiive_int = dt.IS_ACTIVE;
                if (is_actiive_int == 1)
                {
                    is_actiive = "1";
                }
            }
            // In view mode the result has one row per dose, or more if lich_su_dpt_vgb_hib holds
            // several rows for it, with vaccine details, KHANG_NGUYEN as text, the dose facility
            // and the facility of the user who created the record. Otherwise the result has one
            // row per antigen recorded for the dose. Both branches are limited to a single
            // lich_su_tiem_id of this subject and to vacxin_2 rows with is_active = 0.
            if (viewMode)
            {
                // Facilities come through left joins on active-only subqueries, so a dose at an
                // inactive or unknown facility is still returned, with null facility names.
                string query = $@"SELECT l.lich_su_tiem_id,
                                             l.trang_thai_mui_tiem,
                                             l.vacxin_id,
                                             l.ngay_tiem,
                                             v.ten_vacxin,
                                             v.KHANG_NGUYEN AS DS_KHANG_NGUYEN,
                                             v.tcmr,
                                             v.DUONG_DUNG,
                                             l.thu_tu_mui_tiem,
                                             l.so_mui_uv,
                                             l.loai_co_so_tiem,
                                             l.co_so_id,
                                             c2.tencoso AS TEN_CO_SO_CAP_NHAT,
                                             c1.tencoso AS TEN_CO_SO,
                                             c1.TINH_ID,
                                             c1.HUYEN_ID,
                                             c1.XA_ID,
                                             c1.TENTINH AS TEN_TINH,
                                             c1.TENHUYEN AS TEN_HUYEN,
                                             c1.TENXA AS TEN_XA,
                                             l.DIA_DIEM_TIEM_KHAC,
                                             lsp.thu_tu_mui_tiem AS STT_DPT_VGB_HIB
                                        FROM doi_tuong_2_covid d
                                             JOIN lich_su_tiem_2 l ON d.doi_tuong_2_id = l.doi_tuong_id
                                             JOIN vacxin_2 v ON l.vacxin_id = v.vacxin_id
                                             LEFT JOIN (SELECT c.coso_id,
                                                               c.tencoso,
                                                               c.tinh_id,
                                                               c.huyen_id,
                                                               c.xa_id,
                                                               t.tentinh,
                                                               h.tenhuyen,
                                                               x.tenxa
                                                          FROM cosotiemchung c
                                                               LEFT JOIN tinh t ON c.tinh_id = t.tinh_id
                                                               LEFT JOIN huyen h ON c.huyen_id = h.huyen_id
                                                               LEFT JOIN xa x ON c.xa_id = x.xa_id
                                                         WHERE c.is_active = 0) c1
                                                ON l.co_so_id = c1.coso_id
                                             LEFT JOIN dm_nguoidung nd on l.nguoi_tao = nd.dm_nguoidung_id

                                             LEFT JOIN (SELECT c.coso_id,
                                                               c.tencoso,
                                                               c.tinh_id,
                                                               c.huyen_id,
                                                               c.xa_id,
                                                               t.tentinh,
                                                               h.tenhuyen,
                                                               x.tenxa
                                                          FROM cosotiemchung c
                                                               LEFT JOIN tinh t ON c.tinh_id = t.tinh_id
                                                               LEFT JOIN huyen h ON c.huyen_id = h.huyen_id
                                                               LEFT JOIN xa x ON c.xa_id = x.xa_id
                                                         WHERE c.is_active = 0) c2
                                                ON nd.coso_id = c2.coso_id

                                             LEFT JOIN lich_su_dpt_vgb_hib lsp
                                                ON l.lich_su_tiem_id = lsp.lich_su_tiem_id
                                       WHERE     d.is_active = {is_actiive}
                                             AND v.is_active = 0
                                             AND d.doi_tuong_2_id = :doiTuongId
                                             AND l.lich_su_tiem_id = :lichSuTiemId
                                    ORDER BY l.ngay_tiem DESC";
                var parameters = new DynamicParameters();
                parameters.Add("doiTuongId", doiTuongId);
                parameters.Add("lichSuTiemId", lichSuTiemId);
                return this.Query<LichSuTiemKhangNguyenBO>(query, parameters, commandType: CommandType.Text).ToList();
            }
            else
            {
                // Rows come from lich_su_tiem_khang_nguyen, so a dose with no antigen rows, or
                // whose antigens all have kn.is_active other than 0, returns an empty list. Rows
                // are ordered by the antigen record's date, then by display order and id, then by
                // stt.
                string query = $@"SELECT l.lich_su_tiem_id,
                                                 l.trang_thai_mui_tiem,
                                                 l.vacxin_id,
                                                 kn.khangnguyen_id AS KHANG_NGUYEN_ID,
                                                 kn.tenkhangnguyen AS TEN_KHANG_NGUYEN,
                                                 lstkn.stt,
                                                 v.tcmr,v.DUONG_DUNG,
                                                 lstkn.ngay_tiem,
                                                 v.ten_vacxin,
                                                 l.loai_co_so_tiem,
                                                 l.co_so_id,
                                                 c1.tencoso AS TEN_CO_SO,
                                                 c1.TINH_ID,
                                                 c1.HUYEN_ID,
                                                 c1.XA_ID,
                                                 c1.TENTINH AS TEN_TINH,
                                                 c1.TENHUYEN AS TEN_HUYEN,
                                                 c1.TENXA AS TEN_XA,
                                                 l.DIA_DIEM_TIEM_KHAC
                                            FROM doi_tuong_2_covid d
                                                 JOIN lich_su_tiem_khang_nguyen lstkn
                                                    ON d.doi_tuong_2_id = lstkn.doi_tuong_id
                                                 JOIN khangnguyen kn ON lstkn.khang_nguyen_id = kn.khangnguyen_id
                                                 JOIN lich_su_tiem_2 l ON lstkn.lich_su_tiem_id = l.lich_su_tiem_id
                                                 JOIN vacxin_2 v ON l.vacxin_id = v.vacxin_id
                                                 LEFT JOIN (SELECT c.coso_id,
                                                                   c.tencoso,
                                                                   c.tinh_id,
                                                                   c.huyen_id,
                                                                   c.xa_id,
                                                                   t.tentinh,
                                                                   h.tenhuyen,
                                                                   x.tenxa
                                                              FROM cosotiemchung c
                                                                   LEFT JOIN tinh t ON c.tinh_id = t.tinh_id
                                                                   LEFT JOIN huyen h ON c.huyen_id = h.huyen_id
                                                                   LEFT JOIN xa x ON c.xa_id = x.xa_id
                                                             WHERE c.is_active = 0) c1
                                                    ON l.co_so_id = c1.coso_id
                                           WHERE     d.is_active = {is_actiive}
                                                 AND v.is_active = 0
                                                 AND d.doi_tuong_2_id = :doiTuongId
                                                 AND l.lich_su_tiem_id = :lichSuTiemId
                                                 AND kn.is_active = 0
                                        ORDER BY lstkn.ngay_tiem,
                                                 kn.thu_tu_hien_thi,
                                                 kn.khangnguyen_id,
                                                 kn.tenkhangnguyen,
                                                 lstkn.stt";
                var parameters = new DynamicParameters();
                parameters.Add("doiTuongId", doiTuongId);
                parameters.Add("lichSuTiemId", lichSuTiemId);
                return this.Query<LichSuTiemKhangNguyenBO>(query, parameters, commandType: CommandType.Text).ToList();
            }
        }

        /// <summary>
        /// Returns true only when an active subject with this id has co_so_id equal to the user's
        /// CoSoTiemID. A subject owned by another facility, a deleted subject or an unknown id all
        /// give false, and a null facility id never satisfies the equality.
        /// </summary>
        public bool HasDeletePermission(UserInfoBO userInfo, decimal doiTuongId)//lấy quyền xóa của đối tượng
        {

            var sql = @"SELECT COUNT (*)
                              FROM doi_tuong_2_covid
                             WHERE     doi_tuong_2_id = :doiTuongId
                                   AND (co_so_id = :cosoId)
                                   AND is_active = 0";

            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("doiTuongId", doiTuongId);
            parameters.Add("cosoId", userInfo.CoSoTiemID);
            return this.QueryFirst<int>(sql, parameters, commandType: CommandType.Text) > 0;
        }


        /// <summary>
        /// Returns true when the id has at least one registration in either source. One source is
        /// active dich_vu_dang_ky rows with KHOA null or 0, joined to an active doi_tuong_2_covid;
        /// the other is active TCDV_DICH_VU_DANG_KY rows, joined to an active doi_tuong_2. UNION
        /// ALL keeps duplicates, so the count is the sum of both sides, for example 1 + 2 = 3, and
        /// only whether it exceeds 0 matters.
        /// </summary>
        public bool KiemTraDoiTuongDangKyDichVu(decimal doiTuongId)
        {
            var sql = @" SELECT COUNT(*) FROM (

                        SELECT d.doi_tuong_2_id
                        FROM doi_tuong_2_covid d
                        JOIN dich_vu_dang_ky dvdk
                        ON d.doi_tuong_2_id    = dvdk.doi_tuong_id
                        WHERE d.doi_tuong_2_id = :doiTuongId
                        AND d.is_active        = 0
                        AND dvdk.is_active     = 0
                        AND NVL(dvdk.KHOA,0)     = 0

                        UNION ALL

                        SELECT d.doi_tuong_2_id
                        FROM doi_tuong_2 d
                        JOIN TCDV_DICH_VU_DANG_KY dvdk
                        ON d.doi_tuong_2_id    = dvdk.doi_tuong_id
                        WHERE d.doi_tuong_2_id = :doiTuongId
                        AND d.is_active        = 0
                        AND dvdk.is_active     = 0
                        ) ";

            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("doiTuongId", doiTuongId);
            return this.QueryFirst<int>(sql, parameters, commandType: CommandType.Text) > 0;
        }


        /// <summary>
        /// Soft-deletes a subject and returns how many subject rows changed, which is 0 when no
        /// active row had this id. The three statements run one after another on the same
        /// connection without a transaction, so a failure in a later statement leaves the earlier
        /// ones applied.
        /// </summary>
        public async Task<int> XoaDoiTuong(decimal DoiTuongID, decimal NguoiSua)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // Only a row still at IS_ACTIVE.ACTIVE is updated, so a second delete of the same
                // subject returns 0. NGAY_SUA takes the database clock.
                var sql = $"UPDATE DOI_TUONG_2_COVID SET IS_ACTIVE = {(short)IS_ACTIVE.DA_XOA} , NGUOI_SUA = :NguoiSua , NGAY_SUA = sysdate WHERE DOI_TUONG_2_ID = :DoiTuongID AND IS_ACTIVE = {(short)IS_ACTIVE.ACTIVE}";
                var parameters = new DynamicParameters();
                parameters.Add("NguoiSua", NguoiSua);
                parameters.Add("DoiTuongID", DoiTuongID);
                int soDoiTuongXoaThanhCong = await connection.ExecuteAsync(sql, parameters);

                // Dose history is marked deleted whatever its current flag, even when the
                // statement above changed no row. It reuses the same parameter set, and this
                // statement uses both of its values.
                sql = $"UPDATE LICH_SU_TIEM_2 SET IS_ACTIVE = {(short)IS_ACTIVE.DA_XOA}, NGUOI_SUA = :NguoiSua, NGAY_SUA = sysdate WHERE DOI_TUONG_ID = :DoiTuongID";
                await connection.ExecuteAsync(sql, parameters);

                // Rows in lich_su_tiem_cv_sync_hssk are removed outright rather than flagged. This
                // statement gets its own parameter set, which carries only the id it uses.
                sql = $@"delete from lich_su_tiem_cv_sync_hssk where doi_tuong_2_id = :DoiTuongID";
                DynamicParameters p = new DynamicParameters();
                p.Add("DoiTuongID", DoiTuongID);
                await connection.ExecuteAsync(sql, p);

                // Closing here releases the connection before the index call; the using block
                // would dispose of it anyway.
                connection.Close();
                // The search index is refreshed only when the subject row actually changed. Any
                // exception from the refresh is logged and not rethrown, so the database changes
                // stand and the caller still receives the count.
                if (soDoiTuongXoaThanhCong > 0)
                {
                    try
                    {
                        ElasticsearchBusiness business = new ElasticsearchBusiness();
                        business.CovidDongBoTheoDoiTuong(DoiTuongID);
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex);
                    }
                }
                return soDoiTuongXoaThanhCong;
            }
        }
    }
}
