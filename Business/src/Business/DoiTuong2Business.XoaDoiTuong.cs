/*
 * Finds groups of duplicate subject records, and soft-deletes a subject either on its own or when
 * merging it into another. The duplicate search builds one SQL statement from caller-supplied
 * column names. It keeps only identifier-like names and prefixes them with a table alias. A window
 * count over the chosen filter columns then keeps the rows whose group has more than one member.
 * Each delete marks a still-available DOI_TUONG_2 row as deleted and then deletes or reassigns its
 * vaccination history. Only when the subject row actually changed does it resync Elasticsearch,
 * logging any sync failure instead of throwing.
 */
using Business.Business.Elasticsearch;
using Business.CommonBusiness;
using Dapper;
using log4net.Appender;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Lọc trùng đối tượng
        /// </summary>
        public List<LocTrungDoiTuongBO> LocXoaDoiTuongTrung(decimal? KHU_VUC,decimal? TINH_ID, decimal? HUYEN_ID, decimal? XA_ID, string TU_NGAY, string TOI_NGAY,
            List<string> LIST_TIEU_CHI_LOC, List<string> LIST_TRUONG_HIEN_THI,List<string> lsCondition)
        {
            var dynamicParameters = new DynamicParameters();
            var fieldcho5 = "tbl1.";
            // Names that fail the identifier pattern are dropped without error, and a null entry
            // becomes "" and is dropped too. For example, "ho_ten" becomes "tbl1.ho_ten". These
            // columns form the outer select list, read from the inner subquery aliased tbl1.
            var listTruongCanSelect = LIST_TRUONG_HIEN_THI.Where(x => Regex.IsMatch(x ?? "", "^[A-Za-z_][A-Za-z0-9_]*$")).Select(x => fieldcho5 + x).ToList();

            // The id columns are paired with the name columns that the inner select exposes. For
            // example, hkTinh.tentinh surfaces as tentinh and is read here as tbl1.tentinh, so
            // both lists must be changed together.
            ConvertItem(listTruongCanSelect, fieldcho5 + "tinh_id", fieldcho5+"tentinh");
            ConvertItem(listTruongCanSelect, fieldcho5 + "huyen_id", fieldcho5 + "tenhuyen");
            ConvertItem(listTruongCanSelect, fieldcho5 + "xa_id", fieldcho5 + "tenxa");
            ConvertItem(listTruongCanSelect, fieldcho5 + "tinh_dang_ky_id", fieldcho5 + "tentinh_dang_ky");
            ConvertItem(listTruongCanSelect, fieldcho5 + "huyen_dang_ky_id", fieldcho5 + "tenhuyen_dang_ky");
            ConvertItem(listTruongCanSelect, fieldcho5 + "xa_dang_ky_id", fieldcho5 + "tenxa_dang_ky");

            var headerColumn = string.Join(",", listTruongCanSelect);


            fieldcho5 = "d.";
            // This second list, on alias d., becomes the inner select list, so it must yield every
            // column name the outer list reads from tbl1.
            var listNhanSticky = LIST_TRUONG_HIEN_THI.Where(x => Regex.IsMatch(x ?? "", "^[A-Za-z_][A-Za-z0-9_]*$")).Select(x => fieldcho5 + x).ToList();

            ConvertItem(listNhanSticky, fieldcho5 + "ngay_sinh", "to_char(" + fieldcho5 + "ngay_sinh, 'dd/mm/yyyy') as ngay_sinh");

            // Gender code 1 is shown as 'Nữ' and 0 as 'Nam'; any other value yields null.
            ConvertItem(listNhanSticky, fieldcho5 + "gioi_tinh", "(case when " + fieldcho5 + "gioi_tinh = 1 then 'Nữ' when " + fieldcho5 + "gioi_tinh = 0 then 'Nam' end) as gioi_tinh");
            ConvertItem(listNhanSticky, fieldcho5 + "tinh_id", "hkTinh.tentinh");
            ConvertItem(listNhanSticky, fieldcho5 + "huyen_id", "hkHuyen.tenhuyen");
            ConvertItem(listNhanSticky, fieldcho5 + "xa_id", "hkXa.tenxa");
            ConvertItem(listNhanSticky, fieldcho5 + "tinh_dang_ky_id", "ttTinh.tentinh as tentinh_dang_ky");
            ConvertItem(listNhanSticky, fieldcho5 + "huyen_dang_ky_id", "ttHuyen.tenhuyen as tenhuyen_dang_ky");
            ConvertItem(listNhanSticky, fieldcho5 + "xa_dang_ky_id", "ttXa.tenxa as tenxa_dang_ky");

            var stickyColumn = string.Join(",", listNhanSticky);

            fieldcho5 = "d.";
            // These columns form the PARTITION BY key, so they carry no "as" aliases. Location ids
            // are compared by joined name and the birth date by its dd/mm/yyyy text.
            var listTieuChiLoc = LIST_TIEU_CHI_LOC.Where(x => Regex.IsMatch(x ?? "", "^[A-Za-z_][A-Za-z0-9_]*$")).Select(x => fieldcho5 + x).ToList();

            ConvertItem(listTieuChiLoc, fieldcho5 + "ngay_sinh", "to_char(" + fieldcho5 + "ngay_sinh, 'dd/mm/yyyy')");
            ConvertItem(listTieuChiLoc, fieldcho5 + "tinh_id", "hkTinh.tentinh");
            ConvertItem(listTieuChiLoc, fieldcho5 + "huyen_id", "hkHuyen.tenhuyen");
            ConvertItem(listTieuChiLoc, fieldcho5 + "xa_id", "hkXa.tenxa");
            ConvertItem(listTieuChiLoc, fieldcho5 + "tinh_dang_ky_id", "ttTinh.tentinh");
            ConvertItem(listTieuChiLoc, fieldcho5 + "huyen_dang_ky_id", "ttHuyen.tenhuyen");
            ConvertItem(listTieuChiLoc, fieldcho5 + "xa_dang_ky_id", "ttXa.tenxa");
            var partitionColumn = string.Join(",", listTieuChiLoc);
            // The location filter narrows step by step, and null counts as 0. The district is used
            // only when a province is given, and the commune only when a district is given. The
            // region applies only when no province is set. For example, TINH_ID=5, HUYEN_ID=0,
            // XA_ID=9 filters by province alone.
            var whereCondition = " 1 = 1 ";
            if (TINH_ID.GetValueOrDefault() != 0)
            {
                whereCondition = "d.tinh_dang_ky_id = :tinhID";
                dynamicParameters.Add("tinhID", TINH_ID);
                if (HUYEN_ID.GetValueOrDefault() != 0)
                {
                    whereCondition += " AND d.huyen_dang_ky_id = :huyenID";
                    dynamicParameters.Add("huyenID", HUYEN_ID.Value);
                    if (XA_ID.GetValueOrDefault() != 0)
                    {
                        whereCondition += " AND d.xa_dang_ky_id = :xaID";
                        dynamicParameters.Add("xaID", XA_ID.Value);
                    }
                }
            }
            else
            {
                if (KHU_VUC.GetValueOrDefault() != 0)
                {
                    // The region filter selects every province whose VUNG_MIEN matches and whose
                    // IS_ACTIVE is 0.
                    whereCondition = " d.tinh_dang_ky_id in (SELECT TINH_ID FROM TINH where VUNG_MIEN = :KHU_VUC AND IS_ACTIVE = 0)";
                    dynamicParameters.Add("KHU_VUC", KHU_VUC);
                }

            }

            //add from date to date
            if (!string.IsNullOrEmpty(TU_NGAY) && !string.IsNullOrEmpty(TOI_NGAY))
            {
                // The date filter is added only when both bounds are present. Both strings must be
                // dd/mm/yyyy for TO_DATE, and BETWEEN includes both end dates.
                whereCondition += " And d.ngay_sinh BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')  ";
                dynamicParameters.Add("TU_NGAY", TU_NGAY);
                dynamicParameters.Add("TOI_NGAY", TOI_NGAY);
            }


            fieldcho5 = "d.";
            // Each extra condition is prefixed with the d. alias and joined with AND into the
            // inner where clause, after the location and date filters.
            var listConditon = lsCondition.Select(x => fieldcho5 + x).ToList();
            var joinCondition = string.Join(" AND ", listConditon);
            // The inner query counts rows that share the same partition values (sl); the outer
            // query keeps groups with sl > 1. The outer query adds the creating user's facility
            // name and orders by creation date, then id. All joins are inner, so subjects whose
            // location ids, creator or facility have no matching row are left out.
            var sql = string.Format(@"
                            select {0} , tbl1.doi_tuong_2_id, cs.TENCOSO, tbl1.NGAY_TAO

                            from (select {1}, d.doi_tuong_2_id, d.NGUOI_TAO, d.NGAY_TAO,

                            count(*) over (partition by  {2}) as sl 

                            from doi_tuong_2 d

                            join tinh ttTinh on d.tinh_dang_ky_id = ttTinh.tinh_id

                            join huyen ttHuyen on d.huyen_dang_ky_id = ttHuyen.huyen_id

                            join xa ttXa on d.xa_dang_ky_id = ttXa.xa_id

                            join tinh hkTinh on d.tinh_id = hkTinh.tinh_id

                            join huyen hkHuyen on d.huyen_id = hkHuyen.huyen_id

                            join xa hkXa on d.xa_id = hkXa.xa_id

                            where d.is_active = 0 and {3} And {4}) tbl1
                                
                            join DM_NGUOIDUNG u on tbl1.NGUOI_TAO = u.DM_NGUOIDUNG_ID

                            join COSOTIEMCHUNG cs on u.COSO_ID = cs.COSO_ID

                            where tbl1.sl > 1 order by tbl1.NGAY_TAO, tbl1.doi_tuong_2_id", headerColumn, stickyColumn,
                            partitionColumn, whereCondition, joinCondition);
            return Query<LocTrungDoiTuongBO>(sql, dynamicParameters).ToList();
        }

        /// <summary>
        /// Người sửa xóa đối tượng ko được khởi tạo trên hệ thống TCMR
        /// </summary>
        public async Task<int> XoaDoiTuong(decimal DoiTuongID, decimal NguoiSua)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // Requiring IS_ACTIVE = AVAILABLE makes a repeated call affect 0 rows. That count
                // later decides whether Elasticsearch is synced and is the method's return value.
                string strCommand = $@"UPDATE DOI_TUONG_2 SET IS_ACTIVE = {(short)IS_ACTIVE.DA_XOA} , NGUOI_SUA = :NguoiSua , NGAY_SUA = sysdate WHERE DOI_TUONG_2_ID = :DoiTuongID AND IS_ACTIVE = {(short)IS_ACTIVE.AVAILABLE}";
                var parameters = new DynamicParameters();
                parameters.Add("NguoiSua", NguoiSua);
                parameters.Add("DoiTuongID", DoiTuongID);
                int soDoiTuongXoaThanhCong = await connection.ExecuteAsync(strCommand, parameters);

                // All history rows of the subject are marked deleted, reusing the same parameters.
                // This runs whether or not the subject update changed a row.
                string query = $@"UPDATE LICH_SU_TIEM_2 SET IS_ACTIVE = {(short)IS_ACTIVE.DA_XOA}, NGUOI_SUA = :NguoiSua, NGAY_SUA = sysdate WHERE DOI_TUONG_ID = :DoiTuongID";
                await connection.ExecuteAsync(query, parameters);
                connection.Close();
                // The sync runs only after a real change and after the connection is closed. Its
                // exceptions are logged and swallowed, so the database changes and the returned
                // count stand.
                if (soDoiTuongXoaThanhCong > 0)
                {
                    try
                    {
                        var esBusi = new ElasticsearchBusiness();
                        await esBusi.DongBoTheoDoiTuong(DoiTuongID).ConfigureAwait(false);
                        await esBusi.DongBoLichSuTiemTheoDoiTuong(DoiTuongID, 0).ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        log.Error(e);
                    }
                }
                // Returns 0 when the subject does not exist or was already deleted.
                return soDoiTuongXoaThanhCong;
            }
        }

        /// <summary>
        /// xóa đối tượng trong TH gộp trùng
        /// </summary>
        public async Task<int> XoaDoiTuongKhiGopTrung(decimal DoiTuongID, decimal NguoiSua, decimal DoiTuongGopTrungID)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // Like the plain delete, this only affects a subject that is still available, so
                // its count gates the sync below.
                string strCommand = $@"UPDATE DOI_TUONG_2 SET IS_ACTIVE = {(short)IS_ACTIVE.DA_XOA} , NGUOI_SUA = :NguoiSua , NGAY_SUA = sysdate WHERE DOI_TUONG_2_ID = :DoiTuongID AND IS_ACTIVE = {(short)IS_ACTIVE.AVAILABLE}";
                var parameters = new DynamicParameters();
                parameters.Add("NguoiSua", NguoiSua);
                parameters.Add("DoiTuongID", DoiTuongID);
                int soDoiTuongXoaThanhCong = await connection.ExecuteAsync(strCommand, parameters);

                // The merge target id is added to the same parameter bag, so both reassignment
                // statements can bind it together with NguoiSua and DoiTuongID.
                parameters.Add("DoiTuongGopTrungID", DoiTuongGopTrungID);
                // Instead of being deleted, the history is moved to the merge target so the
                // surviving subject keeps it. This runs even if the subject update affected 0
                // rows.
                string query = @"UPDATE LICH_SU_TIEM_2 SET DOI_TUONG_ID = :DoiTuongGopTrungID, NGUOI_SUA = :NguoiSua, NGAY_SUA = sysdate WHERE DOI_TUONG_ID = :DoiTuongID";  
                await connection.ExecuteAsync(query, parameters);
                // Antigen history is reassigned the same way but without setting NGUOI_SUA or
                // NGAY_SUA.
                query = "UPDATE LICH_SU_TIEM_KHANG_NGUYEN SET DOI_TUONG_ID = :DoiTuongGopTrungID WHERE DOI_TUONG_ID = :DoiTuongID";
                await connection.ExecuteAsync(query, parameters);
                connection.Close();
                if (soDoiTuongXoaThanhCong > 0)
                {
                    try
                    {
                        var esBusi = new ElasticsearchBusiness();
                        // Only the deleted subject's id is passed to the sync calls here.
                        await esBusi.DongBoTheoDoiTuong(DoiTuongID).ConfigureAwait(false);
                        await esBusi.DongBoLichSuTiemTheoDoiTuong(DoiTuongID, 0).ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        log.Error(e);
                    }
                }
                return soDoiTuongXoaThanhCong;
            }
        }
    }
}
