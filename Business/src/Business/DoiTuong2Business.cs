/*
 * Reads, saves and cross-checks DOI_TUONG_2 rows and the matching DOI_TUONG_2_COVID rows through
 * three data paths: the repository and the All query for tracked loading and saving, Dapper-style
 * queries through GetDbConnection and the inherited Query helpers, and context.Database.SqlQuery
 * for reads the EF context does not track. The untracked id lookups first look for an active row
 * and, failing that, fall back to the merge history table. LocTrungDoiTuongCovid lists COVID rows
 * filtered by address that have no active DOI_TUONG_2 row with the same id. KiemTraDoiTuongXoa
 * rebuilds a record's criteria as SQL fragments and compares its creation time with the first row
 * returned by LocXoaDoiTuongTrung. Every constructor sets the repository that Save relies on.
 */
using DAL.Repository;
using Dapper;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Transactions;
using Business.CommonBusiness;
using Business.CommonHelper;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        ThonApBusiness thonApBusiness;
        KeHoachTiemChiTietBusiness keHoachTiemChiTietBusiness;
        TiepDonBusiness tiepDonBusiness;
        KhamSangLocBusiness khamSangLocBusiness;
        ThucHienTiemBusiness thucHienTiemBusiness;
        TheoDoiSauTiemBusiness theoDoiSauTiemBusiness;

        /// <summary>
        /// The context may be left null here; the base constructor receives it first, and the
        /// repository is then built from the same argument.
        /// </summary>
        public DoiTuong2Business(Entities context = null): base(context)
        {
            this.repository = new DoiTuong2Repository(context);

        }

        /// <summary>
        /// In this overload, context is a member rather than a parameter, so the repository shares
        /// whatever context the base constructor set up from the connection string.
        /// </summary>
        public DoiTuong2Business(string connectionString) : base(connectionString)
        {
            this.repository = new DoiTuong2Repository(context);
        }

        /// <summary>
        /// Goes through the LINQ All query, so only a row that is both matching and active is
        /// returned; with no such row the result is null.
        /// </summary>
        public DOI_TUONG_2 GetDoiTuongByID(decimal DoiTuongID)
        {
            var results = this.All.Where(o => o.DOI_TUONG_2_ID == DoiTuongID && o.IS_ACTIVE == Constant.IS_ACTIVE);
            return results.FirstOrDefault();
        }

        /// <summary>
        /// Opens its own connection, which the using block disposes; QueryFirstOrDefaultAsync gives
        /// null when no active row has this code, and the code is bound as a parameter rather than
        /// joined into the SQL.
        /// </summary>
        public async Task<DOI_TUONG_2> GetDoiTuongByMaDoiTuong(string maDoiTuong)
        {
            string sql = @"SELECT * FROM DOI_TUONG_2 WHERE IS_ACTIVE = 0 AND MA_DOI_TUONG = :MaDoiTuong";

            using (var connection = GetDbConnection())
            {
                connection.Open();
                var results = await connection.QueryFirstOrDefaultAsync<DOI_TUONG_2>(sql, new { MaDoiTuong = maDoiTuong });
                connection.Close();
                return results;
            }
        }

        /// <summary>
        /// Selects only the id column, so no full entity is built; the nullable return type lets
        /// the id be read without loading the record.
        /// </summary>
        public async Task<decimal?> GetDoiTuongIdByMaDoiTuong(string maDoiTuong)
        {
            string sql = @"SELECT DOI_TUONG_2_ID FROM DOI_TUONG_2 WHERE IS_ACTIVE = 0 AND MA_DOI_TUONG = :maDoiTuong";

            var parameters = new DynamicParameters();
            parameters.Add("maDoiTuong", maDoiTuong);
            var doituongId = await this.QueryFirstAsync<decimal?>(sql, parameters);

            return doituongId;
        }

        /// <summary>
        /// Results of Database.SqlQuery are not attached to the EF context, so the returned object
        /// can be read or changed without affecting tracked entities.
        /// </summary>
        public async Task<DOI_TUONG_2> GetDoiTuongByIdNonTrackingState(decimal DoiTuongID)
        {
            // The active flag is formatted into the SQL text from Constant.IS_ACTIVE, while the id
            // itself is bound as an Oracle parameter.
            string sql = string.Format(@"SELECT * FROM DOI_TUONG_2 WHERE IS_ACTIVE = {0} AND DOI_TUONG_2_ID = :DoiTuongID", Constant.IS_ACTIVE);

            List<OracleParameter> lstParams = new List<OracleParameter>();
            lstParams.Add(new OracleParameter("DoiTuongID", DoiTuongID));

            var doituong = await context.Database.SqlQuery<DOI_TUONG_2>(sql, lstParams.ToArray()).FirstOrDefaultAsync();

            // Neu khong tim thay tren bang DOI_TUONG_2 thi tim tim tren bang LICH_SU_GOP_DOI_TUONG
            if (doituong == null)
            {
                // A row whose DOI_TUONG_2_ID appears as DOI_TUONG_ID_NGUON in the merge history is
                // looked up again without the IS_ACTIVE filter, so an inactive record is returned
                // only if it has a merge entry and otherwise the result stays null.
                var strQuerry = "SELECT * from LICH_SU_GOP_DOI_TUONG where DOI_TUONG_ID_NGUON = :DoiTuongID";

                var listLichsu = this.Query<LICH_SU_GOP_DOI_TUONG>(strQuerry, new { DoiTuongID = DoiTuongID });

                if (listLichsu != null && listLichsu.Count() > 0)
                {
                    strQuerry = "SELECT * FROM DOI_TUONG_2 WHERE DOI_TUONG_2_ID = :DoiTuongID";
                    List<OracleParameter> lstParams1 = new List<OracleParameter>();
                    lstParams1.Add(new OracleParameter("DoiTuongID", DoiTuongID));

                    doituong = await context.Database.SqlQuery<DOI_TUONG_2>(strQuerry, lstParams1.ToArray()).FirstOrDefaultAsync();
                }

            }

            return doituong;
        }

        /// <summary>
        /// Works the same way as GetDoiTuongByIdNonTrackingState but reads DOI_TUONG_2_COVID, and
        /// checks the same LICH_SU_GOP_DOI_TUONG table for merge entries.
        /// </summary>
        public async Task<DOI_TUONG_2_COVID> GetDoiTuongByIdNonTrackingStateCovid(decimal DoiTuongID)
        {
            string sql = string.Format(@"SELECT * FROM DOI_TUONG_2_COVID WHERE IS_ACTIVE = {0} AND DOI_TUONG_2_ID = :DoiTuongID", Constant.IS_ACTIVE);

            List<OracleParameter> lstParams = new List<OracleParameter>();
            lstParams.Add(new OracleParameter("DoiTuongID", DoiTuongID));

            var doituong = await context.Database.SqlQuery<DOI_TUONG_2_COVID>(sql, lstParams.ToArray()).FirstOrDefaultAsync();

            // Neu khong tim thay tren bang DOI_TUONG_2_COVID thi tim tim tren bang LICH_SU_GOP_DOI_TUONG
            if (doituong == null)
            {
                var strQuerry = "SELECT * from LICH_SU_GOP_DOI_TUONG where DOI_TUONG_ID_NGUON = :DoiTuongID";

                var listLichsu = this.Query<LICH_SU_GOP_DOI_TUONG>(strQuerry, new { DoiTuongID = DoiTuongID });

                if (listLichsu != null && listLichsu.Count() > 0)
                {
                    strQuerry = "SELECT * FROM DOI_TUONG_2_COVID WHERE DOI_TUONG_2_ID = :DoiTuongID";
                    List<OracleParameter> lstParams1 = new List<OracleParameter>();
                    lstParams1.Add(new OracleParameter("DoiTuongID", DoiTuongID));

                    doituong = await context.Database.SqlQuery<DOI_TUONG_2_COVID>(strQuerry, lstParams1.ToArray()).FirstOrDefaultAsync();
                }

            }

            return doituong;
        }

        /// <summary>
        /// An id of 0 marks a new record: it gets the creator, the creation time and the active
        /// flag, then is inserted; any other id gets the modifier and modification time, then is
        /// updated. The user is optional, so the creator or modifier is left as is when no user is
        /// given.
        /// </summary>
        public decimal Save(DOI_TUONG_2 doituong, CommonBusiness.UserInfoBO user = null)
        {
            try
            {
                if (doituong.DOI_TUONG_2_ID == 0)
                {
                    if (user != null)
                    {
                        doituong.NGUOI_TAO = user.UserID;

                    }
                    doituong.NGAY_TAO = DateTime.Now;
                    doituong.IS_ACTIVE = Constant.IS_ACTIVE;
                    this.repository.Insert(doituong);
                }
                else
                {
                    if (user != null)
                    {
                        doituong.NGUOI_SUA = user.UserID;
                    }
                    doituong.NGAY_SUA = DateTime.Now;
                    this.repository.Update(doituong);
                }
                // Nothing reaches the database until this Save call; the returned id is the one
                // held on the object after saving.
                this.repository.Save();
                return doituong.DOI_TUONG_2_ID;
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception that carries only the original message; the
                // original exception is not attached to it.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// LOAI_DIA_CHI 0 filters and names the registered address (the *_dang_ky_id columns); any
        /// other value, null included, uses tinh_id, huyen_id and xa_id. Inner joins drop rows that
        /// lack a matching province, district, commune, creating user or facility.
        /// </summary>
        public List<LocTrungDoiTuongBO> LocTrungDoiTuongCovid(
          decimal? KHU_VUC, decimal? TINH_ID, decimal? HUYEN_ID, decimal? XA_ID, decimal? LOAI_DIA_CHI)
        {
            var parameters = new DynamicParameters();

            if (LOAI_DIA_CHI == 0)
            {
                // Gender is returned as text (1 gives 'Nữ', 0 gives 'Nam', anything else gives
                // null), and the birth date is returned as a dd/mm/yyyy string.
                var strQuery = "SELECT d.doi_tuong_2_id, d.ho_ten,to_char(d.ngay_sinh, 'dd/mm/yyyy') as ngay_sinh," +
                "(case when d.gioi_tinh = 1 then 'Nữ' when d.gioi_tinh = 0 then 'Nam' end) as gioi_tinh," +
                "d.ma_doi_tuong," +
                "ttTinh.tentinh as tentinh_dang_ky,ttHuyen.tenhuyen as tenhuyen_dang_ky,ttXa.tenxa as tenxa_dang_ky, cs.TENCOSO as TENCOSO" +
                " FROM doi_tuong_2_covid d\r\n            JOIN tinh ttTinh on d.tinh_dang_ky_id = ttTinh.tinh_id" +
                " join huyen ttHuyen on d.huyen_dang_ky_id = ttHuyen.huyen_id\r\n                            join xa ttXa on d.xa_dang_ky_id = ttXa.xa_id " +
                " join DM_NGUOIDUNG u on d.NGUOI_TAO = u.DM_NGUOIDUNG_ID join COSOTIEMCHUNG cs on u.COSO_ID = cs.COSO_ID" +
                " WHERE ";

                string shuttle = "";

                // The filters narrow in steps: district counts only when a province is given, and
                // commune only when a district is given. Because null != 0 is true for decimal?, a
                // null TINH_ID still takes this branch and binds a null parameter, which matches
                // no rows.
                if (TINH_ID != 0)
                {
                    shuttle = "d.tinh_dang_ky_id = :tinhID";
                    parameters.Add("tinhID", TINH_ID);

                    if (HUYEN_ID != 0)
                    {
                        shuttle += " AND d.huyen_dang_ky_id = :huyenID";
                        parameters.Add("huyenID", HUYEN_ID);

                        if (XA_ID != 0)
                        {
                            shuttle += " AND d.xa_dang_ky_id = :xaID";
                            parameters.Add("xaID", XA_ID);
                        }
                    }
                }
                else if (KHU_VUC != 0)
                {
                    // When no province is given, a nonzero region limits the rows to provinces
                    // whose VUNG_MIEN equals it and whose IS_ACTIVE is 0.
                    shuttle =
                        " d.tinh_dang_ky_id in (SELECT TINH_ID FROM TINH where VUNG_MIEN = :KHU_VUC AND IS_ACTIVE = 0)";
                    parameters.Add("KHU_VUC", KHU_VUC);
                }

                // With no filter at all, "1 = 1" completes the WHERE clause, so every COVID row is
                // read.
                strQuery = strQuery + (shuttle == "" ? "1 = 1" : shuttle);

                var list = new List<LocTrungDoiTuongBO>();

                var listResult = new List<LocTrungDoiTuongBO>();
                try
                {
                    list = this.Query<LocTrungDoiTuongBO>(strQuery, parameters, commandTimeout: 20).ToList();
                    foreach (var r in list)
                    {
                        // Runs one query per row and keeps only the COVID records that have no
                        // active DOI_TUONG_2 row with the same id.
                        if (this.All.Where(o => o.DOI_TUONG_2_ID == r.DOI_TUONG_2_ID && o.IS_ACTIVE == 0).FirstOrDefault() == null)
                        {
                            listResult.Add(r);
                        }
                    }

                }
                catch (Exception ex)
                {

                    Console.WriteLine("Got expected SqlException due to command timeout ");
                    Console.WriteLine(ex);
                }

                return listResult;
            }
            else
            {
                // Same as the branch above, except that it filters on and returns the names of the
                // tinh_id, huyen_id and xa_id address, in columns without the _dang_ky suffix.
                var strQuery =
                "SELECT d.doi_tuong_2_id, d.ho_ten,to_char(d.ngay_sinh, 'dd/mm/yyyy') as ngay_sinh,(case when d.gioi_tinh = 1 then 'Nữ' when d.gioi_tinh = 0 then 'Nam' end) as gioi_tinh,\r\nd.ma_doi_tuong,hkTinh.tentinh as tentinh,hkHuyen.tenhuyen as tenhuyen,hkXa.tenxa as tenxa, cs.TENCOSO as TENCOSO" +
                " FROM doi_tuong_2_covid d\r\n            JOIN tinh hkTinh on d.tinh_id = hkTinh.tinh_id" +
                " join huyen hkHuyen on d.huyen_id = hkHuyen.huyen_id\r\n                            join xa hkXa on d.xa_id = hkXa.xa_id " +
                " join DM_NGUOIDUNG u on d.NGUOI_TAO = u.DM_NGUOIDUNG_ID join COSOTIEMCHUNG cs on u.COSO_ID = cs.COSO_ID" +
                " WHERE ";
                string shuttle = "";

                if (TINH_ID != 0)
                {
                    shuttle = "d.tinh_id = :tinhID";
                    parameters.Add("tinhID", TINH_ID);

                    if (HUYEN_ID != 0)
                    {
                        shuttle += " AND d.huyen_id = :huyenID";
                        parameters.Add("huyenID", HUYEN_ID);

                        if (XA_ID != 0)
                        {
                            shuttle += " AND d.xa_id = :xaID";
                            parameters.Add("xaID", XA_ID);
                        }
                    }
                }
                else if (KHU_VUC != 0)
                {
                    shuttle =
                        " d.tinh_id in (SELECT TINH_ID FROM TINH where VUNG_MIEN = :KHU_VUC AND IS_ACTIVE = 0)";
                    parameters.Add("KHU_VUC", KHU_VUC);
                }

                strQuery = strQuery + (shuttle == "" ? "1 = 1" : shuttle);

                var list = new List<LocTrungDoiTuongBO>();

                var listResult = new List<LocTrungDoiTuongBO>();
                try
                {
                    list = this.Query<LocTrungDoiTuongBO>(strQuery, parameters, commandTimeout: 20).ToList();
                    foreach (var r in list)
                    {
                        if (this.All.Where(o => o.DOI_TUONG_2_ID == r.DOI_TUONG_2_ID && o.IS_ACTIVE == 0).FirstOrDefault() == null)
                        {
                            listResult.Add(r);
                        }
                    }

                }
                catch (Exception ex)
                {

                    Console.WriteLine("Got expected SqlException due to command timeout ");
                    Console.WriteLine(ex);
                }

                return listResult;
            }

        }

        /// <summary>
        /// Returns true only when the record's formatted creation time differs from the NGAY_TAO of
        /// the first row from LocXoaDoiTuongTrung. A bad criterion, an exception, or a matching
        /// time all return false.
        /// </summary>
        public bool KiemTraDoiTuongXoa(decimal dDoiTuongID, decimal? KHU_VUC, decimal? TINH_ID, decimal? HUYEN_ID, decimal? XA_ID, string TU_NGAY, string TOI_NGAY, List<string> LIST_TIEU_CHI_LOC, List<string> LIST_TRUONG_HIEN_THI)
        {
            try
            {
                using (var connection = GetDbConnection())
                {
                    // Each criterion must name a DOI_TUONG_2 property once upper-cased, because
                    // the criteria are placed straight into the column list of the next query; a
                    // null or unknown name stops the check with false.
                    if (LIST_TIEU_CHI_LOC.Any(t => t == null || typeof(DOI_TUONG_2).GetProperty(t.ToUpper()) == null))
                    {
                        return false;
                    }

                    string tieuchiLocString = string.Join(",", LIST_TIEU_CHI_LOC);
                    string sqlQuery = string.Format(@"SELECT DOI_TUONG_2_ID, {0}, NGAY_TAO FROM DOI_TUONG_2 WHERE DOI_TUONG_2_ID = :doiTuongId", tieuchiLocString);

                    // Loads only the id, the chosen criteria columns and NGAY_TAO; if the id does
                    // not exist, entity is null, the next line throws, and the catch returns
                    // false.
                    var entity = this.Query<DOI_TUONG_2>(sqlQuery, new { doiTuongId = dDoiTuongID }).FirstOrDefault();

                    // NGAY_TAO gio prixit
                    var ngayTaoPrivxiString = string.Format("{0:dd/MM/yyyy h:mm:ss tt}", entity.NGAY_TAO.Value);

                    // tieu chi loc
                    List<string> searchParams = new List<string>();

                    Type doiTuongObj = entity.GetType();

                    foreach (var tieuchi in LIST_TIEU_CHI_LOC)
                    {
                        string propertyName = tieuchi.ToUpper();
                        var propertyValue = doiTuongObj.GetProperty(propertyName);

                        // The birth date becomes a TO_DATE expression, while other values become
                        // quoted literals with single quotes doubled and null turned into an empty
                        // string; for example, ho_ten holding a'b gives ho_ten='a''b'.
                        if (propertyName == "NGAY_SINH")
                        {
                            string ngaySinh = string.Format("{0:dd/MM/yyyy}", propertyValue.GetValue(entity));
                            searchParams.Add(tieuchi.ToLower() + "=" + "TO_DATE('" + ngaySinh + "','DD/MM/YYYY')");
                        }
                        else
                        {
                            string giaTri = (propertyValue.GetValue(entity)?.ToString() ?? "").Replace("'", "''");
                            searchParams.Add(tieuchi.ToLower() + "=" + "'" + giaTri + "'");
                        }
                    }

                    // Only the NGAY_TAO string of the first returned element is used; an empty
                    // result makes FirstOrDefault return null, which throws and ends in false.
                    var lstLocTrungBO = LocXoaDoiTuongTrung(KHU_VUC, TINH_ID, HUYEN_ID, XA_ID, TU_NGAY, TOI_NGAY, LIST_TIEU_CHI_LOC, LIST_TRUONG_HIEN_THI, searchParams);

                    // NGAY_TAO gio soft
                    var ngayTaoGioSoftString = lstLocTrungBO.FirstOrDefault().NGAY_TAO;

                    // This is an exact string comparison, so any difference in format counts as a
                    // different time and gives true.
                    if (ngayTaoPrivxiString == ngayTaoGioSoftString)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }

                }

            }
            catch (Exception ex)
            {
                // A null criteria list, a missing record or an empty match list all end up here,
                // and each one returns false.
                return false;
            }
        }


    }
}
