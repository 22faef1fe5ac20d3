/*
 * Lists, reads, inserts, updates and deletes rows of the yeucau_donvi table using Dapper queries
 * with Oracle-style colon bind parameters, on connections from the inherited GetDbConnection. The
 * list and single-row reads join each row to dm_nguoidung and cosotiemchung to add the handler's
 * login name and the facility name. Dates move as dd/mm/yyyy strings that the SQL converts with
 * to_date, while creation, update and send times come from sysdate. Each method opens its own
 * connection. Insert, update and delete swallow any exception and return false, while the two
 * reads let exceptions reach the caller.
 */
using Business.CommonBusiness.DanhMuc;
using DAL.Repository;
using Dapper;
using Model.TCMR;
using System.Collections.Generic;
using System.Linq;

namespace Business.Business.DanhMuc
{
    public class YeuCauDonViBusiness : GenericBussiness<YEUCAU_DONVI>
    {
        /// <summary>
        /// Passing the same context to the base and to YeuCauDonViRepository lets the inherited
        /// repository members work alongside the raw SQL methods below.
        /// </summary>
        public YeuCauDonViBusiness(Entities context = null) : base(context)
        {
            repository = new YeuCauDonViRepository(context);
        }
        /// <summary>
        /// Returns requests the user created, plus requests handed to the user whose trangthai is
        /// not 1, created within the date range and newest first. A trangThai of 0, or a null or -1
        /// area id, means no filter on that field. Paging is 1-based and is turned off when either
        /// pageNumber or pageSize is -1.
        /// </summary>
        public List<YeuCauDonViBO> GetDanhSachYCDV(string tuNgay, string toiNgay, int pageNumber,
            int pageSize, int? tinhId, int? huyenId, int? xaId, int userId, int trangThai = 0)
        {
            using (var conn = GetDbConnection())
            {
                conn.Open();
                string sqlString = string.Empty;
                string sqlEnd = string.Empty;
                string sqlEnd1 = string.Empty;
                List<YeuCauDonViBO> danhSachYCDV = new List<YeuCauDonViBO>();
                var p = new DynamicParameters();
                p.Add("tuNgay", tuNgay);
                p.Add("toiNgay", toiNgay);
                p.Add("userId", userId);
                // The comma joins are inner joins, so a request whose nguoi_xuly or donvixuly has
                // no matching user or facility row is left out of the list. The between bounds are
                // midnight values, so the SQL comment relies on the caller passing the day after
                // the last wanted date.
                sqlString = @"SELECT 
                                yc.yeucau_donvi_id,
                                yc.ma_yeu_cau,
                                yc.tieu_de,
                                yc.nguoi_tao,
                                yc.trangthai,
                                yc.ngaygui,
                                yc.ngaybatdau,
                                yc.ngayketthuc,
                                yc.ngaycapnhat,
                                yc.nguoi_xuly,
                                yc.donvixuly,
                                nd.tendangnhap as nguoi_xuly_string,
                                cs.tencoso as donvixuly_string
                            from
                                yeucau_donvi yc,
                                dm_nguoidung nd,
                                cosotiemchung cs
                            where
                                yc.nguoi_xuly = nd.dm_nguoidung_id
                                and yc.donvixuly = cs.coso_id
                                and (yc.nguoi_tao = :userId or (yc.nguoi_xuly = :userId and yc.trangthai != 1))
                                and yc.ngay_tao between to_date(:tuNgay, 'dd/mm/yyyy') and to_date(:toiNgay, 'dd/mm/yyyy')  -- tính cả ngày hiện tại nên toiNgay được cộng thêm 1
                        ";
                // The status clause is appended only when a real status is given, and its
                // parameter is bound only then, so the SQL text and the parameters stay in step.
                if (trangThai != 0)
                {
                    p.Add("trangThai", trangThai);
                    sqlString += " and yc.trangthai = :trangThai";
                }
                // Each area filter narrows the result on its own. Passing xaId without tinhId
                // still filters by commune alone.
                if (tinhId != null && tinhId != -1)
                {
                    p.Add("tinhId", tinhId);
                    sqlString += " and yc.tinh_id = :tinhId";
                }
                if (huyenId != null && huyenId != -1)
                {
                    p.Add("huyenId", huyenId);
                    sqlString += " and yc.huyen_id = :huyenId";
                }
                if (xaId != null && xaId != -1)
                {
                    p.Add("xaId", xaId);
                    sqlString += " and yc.xa_id = :xaId";
                }
                // The ORDER BY has to stay inside the innermost query. Oracle assigns rownum
                // before sorting at the same level, so the paging wrappers must read an
                // already-sorted result to get newest-first pages.
                sqlString += " ORDER BY yc.ngay_tao desc ";
                if (pageNumber != -1 && pageSize != -1)
                {
                    // Example: pageNumber 3 and pageSize 10 give high_limit 30 and low_limit 20,
                    // so rows 21 to 30 are returned. A pageNumber of 0 gives high_limit 0 and an
                    // empty list.
                    var high_limit = pageNumber * pageSize;
                    var low_limit = (pageNumber - 1) * pageSize;
                    p.Add("high_limit", high_limit);
                    p.Add("low_limit", low_limit);
                    // The middle layer caps the sorted rows at high_limit and stores rownum as r.
                    // A direct "rownum > low_limit" would never match, because rownum is only
                    // given to rows already returned, so the lower bound must test the stored
                    // alias instead.
                    sqlEnd = sqlEnd + @"select
                                yeucau_donvi_id,
                                ma_yeu_cau,
                                tieu_de,
                                nguoi_tao,
                                trangthai,
                                ngaygui,
                                ngaybatdau,
                                ngayketthuc,
                                ngaycapnhat,
                                nguoi_xuly,
                                donvixuly,
                                nguoi_xuly_string,
                                donvixuly_string,
                                rownum as r
                            from (" + sqlString + @" )
                            where rownum <= :high_limit
                            ";
                    // The outermost layer applies the lower bound on r and leaves r out of the
                    // result. It returns the same columns as the unpaged query, only in a
                    // different order, which does not matter because Dapper maps columns by name.
                    sqlEnd1 = sqlEnd1 + @"select
                                yeucau_donvi_id,
                                ma_yeu_cau,
                                tieu_de,
                                nguoi_tao,
                                trangthai,
                                ngaygui,
                                ngaybatdau,
                                ngayketthuc,
                                ngaycapnhat,
                                nguoi_xuly,
                                nguoi_xuly_string,
                                donvixuly,
                                donvixuly_string
                            from (" + sqlEnd + @" )
                            where r > :low_limit
                            ";
                    // Dapper maps each column name onto the matching YeuCauDonViBO property.
                    // Columns without a matching property, such as the *_string aliases if the
                    // type lacks them, are ignored.
                    danhSachYCDV = conn.Query<YeuCauDonViBO>(sqlEnd1, p).ToList();
                }
                else
                {
                    // With paging off, the full filtered and sorted list is returned in one query.
                    danhSachYCDV = conn.Query<YeuCauDonViBO>(sqlString, p).ToList();
                }
                conn.Close();
                return danhSachYCDV;
            }
        }
        /// <summary>
        /// Records a new request with ngay_tao set to sysdate. Returns true only when the insert
        /// raised no exception. On failure the exception is discarded, so callers learn nothing
        /// beyond false.
        /// </summary>
        public bool InsertNewYCDV(string maYeuCau, string tieuDe, string noiDung, int nguoiTao,
            int trangThai, int nguoiXuLy, int donViXuLy, string ngayBatDau, string ngayKetThuc, int nhomDichVu,
            int? tinhId, int? huyenId, int? xaId, int cosoId)
        {
            try
            {
                using (var conn = GetDbConnection())
                {
                    conn.Open();
                    string sqlInsert = string.Empty;
                    var p = new DynamicParameters();
                    p.Add("maYeuCau", maYeuCau);
                    p.Add("tieuDe", tieuDe);
                    p.Add("noiDung", noiDung);
                    p.Add("nguoiTao", nguoiTao);
                    p.Add("trangThai", trangThai);
                    p.Add("nguoiXuLy", nguoiXuLy);
                    p.Add("donViXuLy", donViXuLy);
                    p.Add("ngayBatDau", ngayBatDau);
                    p.Add("ngayKetThuc", ngayKetThuc);
                    p.Add("nhomDichVu", nhomDichVu);
                    p.Add("tinhId", tinhId);
                    p.Add("huyenId", huyenId);
                    p.Add("xaId", xaId);
                    p.Add("cosoId", cosoId);
                    // Status 2 also stamps ngaygui with sysdate at creation. For any other status
                    // the column is left out of the insert, so it takes whatever the table default
                    // is.
                    if (trangThai == 2)
                    {
                        sqlInsert = @"insert into yeucau_donvi(ma_yeu_cau, tieu_de, noi_dung, ngay_tao, nguoi_tao, trangthai, nguoi_xuly, donvixuly, ngaygui, ngaybatdau, ngayketthuc, nhom_dich_vu, tinh_id, huyen_id, xa_id, coso_id)
                                 values (:maYeuCau, :tieuDe, :noiDung, sysdate, :nguoiTao, :trangThai, :nguoiXuLy, :donViXuLy, sysdate, to_date(:ngayBatDau, 'dd/mm/yyyy'), to_date(:ngayKetThuc, 'dd/mm/yyyy'), :nhomDichVu, :tinhId, :huyenId, :xaId, :cosoId)";
                    }
                    else
                    {
                        sqlInsert = @"insert into yeucau_donvi(ma_yeu_cau, tieu_de, noi_dung, ngay_tao, nguoi_tao, trangthai, nguoi_xuly, donvixuly, ngaybatdau, ngayketthuc, nhom_dich_vu, tinh_id, huyen_id, xa_id, coso_id)
                                 values (:maYeuCau, :tieuDe, :noiDung, sysdate, :nguoiTao, :trangThai, :nguoiXuLy, :donViXuLy, to_date(:ngayBatDau, 'dd/mm/yyyy'), to_date(:ngayKetThuc, 'dd/mm/yyyy'), :nhomDichVu, :tinhId, :huyenId, :xaId, :cosoId)";
                    }
                    // The affected-row count is ignored. A bad date string fails in to_date, is
                    // caught and turns into false.
                    conn.Execute(sqlInsert, p);
                    conn.Close();
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Returns true whenever the delete runs without error, even if no row had that id, because
        /// the affected count is not checked.
        /// </summary>
        public bool DeleteById(int yeucau_donvi_id)
        {
            try
            {
                using (var conn = GetDbConnection())
                {
                    conn.Open();
                    string sqlDelete = @"delete from yeucau_donvi where yeucau_donvi_id = :yeucau_donvi_id";
                    var p = new DynamicParameters();
                    p.Add("yeucau_donvi_id", yeucau_donvi_id);
                    conn.Execute(sqlDelete, p);
                    conn.Close();
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Unlike the list query, this one also returns noi_dung and ketqua. It returns null when
        /// the id does not exist, and also when the row's handler or facility has no match in the
        /// joined tables.
        /// </summary>
        public YeuCauDonViBO GetYCDVById(int yeucau_donvi_id)
        {
            using (var conn = GetDbConnection())
            {
                conn.Open();
                string sqlString = @"SELECT 
                                yc.yeucau_donvi_id,
                                yc.ma_yeu_cau,
                                yc.noi_dung,
                                yc.ketqua,
                                yc.tieu_de,
                                yc.nguoi_tao,
                                yc.trangthai,
                                yc.ngaygui,
                                yc.ngaybatdau,
                                yc.ngayketthuc,
                                yc.ngaycapnhat,
                                yc.nguoi_xuly,
                                yc.donvixuly,
                                nd.tendangnhap as nguoi_xuly_string,
                                cs.tencoso as donvixuly_string
                            from
                                yeucau_donvi yc,
                                dm_nguoidung nd,
                                cosotiemchung cs
                            where
                                yc.nguoi_xuly = nd.dm_nguoidung_id
                                and yc.donvixuly = cs.coso_id
                                and yc.yeucau_donvi_id = :yeucau_donvi_id";
                var p = new DynamicParameters();
                p.Add("yeucau_donvi_id", yeucau_donvi_id);
                var yeuCauDonVi = conn.Query<YeuCauDonViBO>(sqlString, p).FirstOrDefault();
                conn.Close();
                return yeuCauDonVi;
            }
        }
        /// <summary>
        /// Overwrites every editable field with the given values, so a null ketQua or noiDung
        /// clears the stored value. ngaycapnhat is always set to sysdate. ngayGui is never written;
        /// it only decides whether the send time is stamped.
        /// </summary>
        public bool UpdateYCDV(string tieuDe, string noiDung, int trangThai, int nguoiXuLy, int donViXuLy,
            string ngayBatDau, string ngayKetThuc, int yeucau_donvi_id, string ngayGui, string ketQua)
        {
            try
            {
                using (var conn = GetDbConnection())
                {
                    conn.Open();
                    string sqlUpdate = string.Empty;
                    var p = new DynamicParameters();
                    p.Add("tieuDe", tieuDe);
                    p.Add("noiDung", noiDung);
                    p.Add("ketQua", ketQua);
                    p.Add("trangThai", trangThai);
                    p.Add("nguoiXuLy", nguoiXuLy);
                    p.Add("donViXuLy", donViXuLy);
                    p.Add("ngayBatDau", ngayBatDau);
                    p.Add("ngayKetThuc", ngayKetThuc);
                    p.Add("yeucau_donvi_id", yeucau_donvi_id);
                    // ngaygui is stamped only when moving to status 2 and the caller reports no
                    // existing send date. A request that was already sent therefore keeps its
                    // first send time through later edits.
                    if (trangThai == 2 && string.IsNullOrEmpty(ngayGui))
                    {
                        sqlUpdate = @"update
                                    yeucau_donvi
                                set
                                    tieu_de = :tieuDe,
                                    noi_dung = :noiDung,
                                    ketqua = :ketQua,
                                    trangthai = :trangThai,
                                    nguoi_xuly = :nguoiXuLy,
                                    donvixuly = :donViXuLy,
                                    ngaybatdau = to_date(:ngayBatDau, 'dd/mm/yyyy'),
                                    ngayketthuc = to_date(:ngayKetThuc, 'dd/mm/yyyy'),
                                    ngaycapnhat = sysdate,
                                    ngaygui = sysdate
                                where
                                    yeucau_donvi_id = :yeucau_donvi_id
                            ";
                    }
                    else
                    {
                        sqlUpdate = @"update
                                    yeucau_donvi
                                set
                                    tieu_de = :tieuDe,
                                    noi_dung = :noiDung,
                                    ketqua = :ketQua,
                                    trangthai = :trangThai,
                                    nguoi_xuly = :nguoiXuLy,
                                    donvixuly = :donViXuLy,
                                    ngaybatdau = to_date(:ngayBatDau, 'dd/mm/yyyy'),
                                    ngayketthuc = to_date(:ngayKetThuc, 'dd/mm/yyyy'),
                                    ngaycapnhat = sysdate
                                where
                                    yeucau_donvi_id = :yeucau_donvi_id
                            ";
                    }
                    // A missing yeucau_donvi_id updates zero rows but still returns true, since
                    // only an exception leads to false.
                    conn.Execute(sqlUpdate, p);
                    conn.Close();
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
