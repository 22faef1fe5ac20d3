/*
 * Creates person records in DOI_TUONG_2_COVID and finds duplicates among them. ThemMoiPhuNu and
 * ThemMoiDoiTuongKhac fill an entity from a DoiTuongBO, generate its code, attach the YTTN
 * facility of the registration address, and save it. ThemMoiPhuNu also saves pregnancy history.
 * Both then write a creation audit document to Mongo and trigger an Elasticsearch sync.
 * LocXoaDoiTuongTrung builds an Oracle query that counts active rows sharing the chosen criteria
 * columns and returns every row whose group has more than one member, oldest first.
 * KiemTraDoiTuongXoa uses that query, narrowed to one record's own values, to decide whether that
 * record is a later copy rather than the earliest.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Business.Business.Elasticsearch;
using Business.CommonBusiness;
using Business.CommonHelper;
using Dapper;
using DAL;
using DAL.Mongo;
using DATA_AUDIT = DAL.Mongo.DATA_AUDIT;
using DAL.Repository;
using Model.TCMR;
using MongoDB.Bson;
using MongoDB.Driver;
using Oracle.ManagedDataAccess.Client;

namespace Business.Business
{
    public partial class DoiTuong2CovidBusiness : GenericBussiness<DOI_TUONG_2_COVID>
    {
        /// <summary>
        /// Thêm mới phụ nữ
        /// </summary>
        /// <param name="doiTuongBO"></param>
        /// <param name="userInfo"></param>
        /// <returns></returns>
        public async Task<DOI_TUONG_2_COVID> ThemMoiPhuNu(DoiTuongBO doiTuongBO, UserInfoBO userInfo)
        {
            // The facility business shares this object's context and is used below to find the
            // facility for the registration address.
            CosotiemchungBusiness coSoTiemChungBusiness = new CosotiemchungBusiness(context);
            // TenDoiTuong must not be null, because Trim is called on it. HO_TEN_EN is built from
            // the trimmed, lower-cased name.
            var doiTuong = new DOI_TUONG_2_COVID
            {
                HO_TEN = doiTuongBO.TenDoiTuong.Trim(),
                HO_TEN_EN = CommonConvert.ConvertToUnSign(doiTuongBO.TenDoiTuong.Trim().ToLower())
            };
            // The birth date is optional here, but the code generation below reads NGAY_SINH.Value
            // and XaDangKyId.Value. If either is missing, an InvalidOperationException is thrown,
            // so both are required in practice.
            if (!string.IsNullOrEmpty(doiTuongBO.NgaySinh))
            {
                // Only dd/MM/yyyy is accepted, so "05/03/1990" becomes 5 March 1990 and any other
                // shape throws FormatException. The "/" in the format stands for the
                // CurrentCulture date separator.
                doiTuong.NGAY_SINH = DateTime.ParseExact(doiTuongBO.NgaySinh, "dd/MM/yyyy",
                    CultureInfo.CurrentCulture);
            }
            // The code is generated from the registration commune id and the birth year, so a
            // person born 05/03/1990 passes 1990.
            doiTuong.MA_DOI_TUONG = SinhMaDoiTuong(doiTuongBO.XaDangKyId.Value, doiTuong.NGAY_SINH.Value.Year);
            doiTuong.NGUNG_THEO_DOI = doiTuongBO.NgungTheoDoi;
            doiTuong.SO_DIEN_THOAI = doiTuongBO.DienThoai;
            doiTuong.MA_DINH_DANH = doiTuongBO.CMT;
            doiTuong.DAN_TOC_ID = doiTuongBO.DanTocId;

            doiTuong.TINH_ID = doiTuongBO.TinhId;
            doiTuong.HUYEN_ID = doiTuongBO.HuyenId;
            doiTuong.XA_ID = doiTuongBO.XaId;
            doiTuong.THON_AP_ID = doiTuongBO.ThonApId;
            doiTuong.DIA_CHI = doiTuongBO.DiaChiChiTiet;

            // The registration ids are nullable: null stays null, and any other value goes through
            // Convert.ToDecimal.
            doiTuong.TINH_DANG_KY_ID = doiTuongBO.TinhDangKyId == null ? (decimal?)null : Convert.ToDecimal(doiTuongBO.TinhDangKyId);
            doiTuong.HUYEN_DANG_KY_ID = doiTuongBO.HuyenDangKyId == null ? (decimal?)null : Convert.ToDecimal(doiTuongBO.HuyenDangKyId);
            doiTuong.XA_DANG_KY_ID = doiTuongBO.XaDangKyId == null ? (decimal?)null : Convert.ToDecimal(doiTuongBO.XaDangKyId);
            doiTuong.THON_AP_DANG_KY_ID = doiTuongBO.ThonApDangKyId;
            doiTuong.DIA_CHI_DANG_KY = doiTuongBO.DiaChiDangKyChiTiet;
            doiTuong.SO_MUI_UV_DA_TIEM = doiTuongBO.SoMuiUVDaTiem;
            
            // The facility is matched on registration province, district and commune with type
            // YTTN. When none is found, CO_SO_ID stays unset and no notification is sent.
            var coSo = coSoTiemChungBusiness.GetCoSoByParams(doiTuongBO.TinhDangKyId, doiTuongBO.HuyenDangKyId, doiTuongBO.XaDangKyId, (int)CommonHelper.EnumHelper.LOAI_HINH_COSOTIEMCHUNG.YTTN, null, 0);
            if (coSo != null)
            {
                doiTuong.CO_SO_ID = coSo.COSO_ID;
                // A notification is created only when the user belongs to a facility and that
                // facility differs from the one found. The found facility id is cast to int for
                // the call.
                if (userInfo.CoSoTiemID.HasValue && coSo.COSO_ID != userInfo.CoSoTiemID)
                {
                    ThongBaoBusiness tbBLL = new ThongBaoBusiness(context);
                    
                    //Thông báo cho điểm yêu cầu
                    tbBLL.TaoThongBaoTaoMoiDoiTuong(userInfo.UserID, userInfo.CoSoTiemID.Value, (int)doiTuong.CO_SO_ID.Value, userInfo.TenCoSo, doiTuong.HO_TEN, doiTuong.MA_DOI_TUONG);
                }
            }
            doiTuong.GHI_CHU = doiTuongBO.GhiChu;
            // LocXoaDoiTuongTrung only considers rows with is_active = 0, so setting 0 here lets
            // the new record take part in duplicate checks.
            doiTuong.IS_ACTIVE = 0;
            doiTuong.NGAY_TAO = DateTime.Now;
            doiTuong.NGUOI_TAO = userInfo.UserID;
            // Gender is fixed at 1, which the duplicate listing displays as 'Nữ'.
            doiTuong.GIOI_TINH = 1;
            doiTuong.MA_COSO_DUYET = userInfo.Username;
            doiTuong.THE_BHYT = doiTuongBO.TheBHYT;
            doiTuong.NGHE_NGHIEP = doiTuongBO.NgheNghiep;
            doiTuong.NOI_CONG_TAC = doiTuongBO.NoiCongTac;
            doiTuong.NOI_QUAN_LY = doiTuongBO.NoiQuanLyId == null ? (decimal?)null : Convert.ToDecimal(doiTuongBO.NoiQuanLyId);
            if(doiTuongBO.DtTCovid != null)
            {
                doiTuong.DT_T_COVID = Convert.ToDecimal(doiTuongBO.DtTCovid);
            }
            doiTuong.EMAIL = doiTuongBO.Email;
            doiTuong.QUOC_GIA_ID = doiTuongBO.QuocGiaId == null ? (decimal?)null : Convert.ToDecimal(doiTuongBO.QuocGiaId);
            // The record is inserted and saved before anything else. DOI_TUONG_2_ID is read only
            // after Save, for the history rows, the audit and the sync.
            repository.Insert(doiTuong);
            repository.Save();
            // History is written only when both arrays are non-null and non-empty. The loop runs
            // over LanMangThai and indexes NgayMangThai, TrangThai and NgaySinhEmBe with the same
            // i. Each of those must be at least as long as LanMangThai, or an
            // IndexOutOfRangeException is thrown after the person is already saved.
            if(doiTuongBO.LanMangThai != null && doiTuongBO.NgayMangThai != null && doiTuongBO.LanMangThai.Length > 0 && doiTuongBO.NgayMangThai.Length > 0)
            {
                LichSuMangThaiRepository _repoLichSu = new LichSuMangThaiRepository(context);
                for (var i = 0; i < doiTuongBO.LanMangThai.Length; i++)
                {
                    LICH_SU_MANG_THAI lichSu = new LICH_SU_MANG_THAI();
                    lichSu.DOI_TUONG_ID = doiTuong.DOI_TUONG_2_ID;
                    lichSu.LAN_MANG_THAI = (short)doiTuongBO.LanMangThai[i];
                    // Each pregnancy date uses the same dd/MM/yyyy rule as the birth date.
                    lichSu.NGAY_MANG_THAI = DateTime.ParseExact(doiTuongBO.NgayMangThai[i],
                    "dd/MM/yyyy",
                       CultureInfo.CurrentCulture);
                    lichSu.IS_ACTIVE = (short)0;
                    lichSu.NGAY_TAO = DateTime.Now;
                    lichSu.NGUOI_TAO = userInfo.UserID;
                    lichSu.TRANG_THAI = (short)doiTuongBO.TrangThai[i];
                    // The baby's birth date is optional per entry. An empty or null string leaves
                    // NGAY_SINH_EM_BE unset.
                    if (!String.IsNullOrEmpty(doiTuongBO.NgaySinhEmBe[i]))
                    {
                        lichSu.NGAY_SINH_EM_BE = DateTime.ParseExact(doiTuongBO.NgaySinhEmBe[i],
                        "dd/MM/yyyy",
                           CultureInfo.CurrentCulture);
                    }
                    // Save is called once per history row, inside the loop.
                    _repoLichSu.Insert(lichSu);
                    _repoLichSu.Save();
                }               
            }
            // The audit document records a whole-row creation: the column is "Toàn bộ", the old
            // value is empty, and the new value is "Tạo mới". It is keyed by the new row id and
            // carries the user's name and facility name.
            DATA_AUDIT _audit = new DATA_AUDIT();
            _audit.ROW_ID = doiTuong.DOI_TUONG_2_ID;
            _audit.CHANGED_BY_USER = userInfo.Username;
            _audit.CHANGED_BY_ORG = userInfo.TenCoSo;
            _audit.CHANGED_COLUMN = "Toàn bộ";
            _audit.CHANGED_COLUMN_DISPLAY_NAME = "Toàn bộ";
            _audit.CHANGED_DATE = System.DateTime.Now;
            _audit.CHANGED_TABLE = "DOI_TUONG_2";
            _audit.OLD_VALUE = "";
            _audit.NEW_VALUE = "Tạo mới";
            MongoDbRepository<DATA_AUDIT> _repoMongoAudit = new MongoDbRepository<DATA_AUDIT>();
            // The task from InsertOneAsync is not awaited. The method moves on to indexing without
            // waiting for the audit write, and an error from that write does not reach this
            // method.
            _repoMongoAudit.Collection.InsertOneAsync(_audit);
            
            // Indexing errors are only logged, so the saved record is still returned when the
            // Elasticsearch sync fails.
            try
            {
                ElasticsearchBusiness elasticsearchBusiness = new ElasticsearchBusiness();
                await elasticsearchBusiness.CovidDongBoTheoDoiTuong(doiTuong.DOI_TUONG_2_ID);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            return doiTuong;
        }

        /// <summary>
        /// Kiểm tra đối tượng xóa
        /// </summary>
        /// <param name="dDoiTuongID"></param>
        /// <param name="TU_NGAY"></param>
        /// <param name="TOI_NGAY"></param>
        /// <param name="LIST_TIEU_CHI_LOC"></param>
        /// <param name="LIST_TRUONG_HIEN_THI"></param>
        /// <returns></returns>
        public bool KiemTraDoiTuongXoa(decimal dDoiTuongID, decimal? KHU_VUC, decimal? TINH_ID, decimal? HUYEN_ID, decimal? XA_ID, string TU_NGAY, string TOI_NGAY,
            List<string> LIST_TIEU_CHI_LOC, List<string> LIST_TRUONG_HIEN_THI)
        {
            // Any exception inside, including a missing record or an empty duplicate result, makes
            // the method return false.
            try
            {
                using (var connection = GetDbConnection())
                {
                    // Each criterion, upper-cased, must match a property of DOI_TUONG_2_COVID,
                    // otherwise the result is false. This also limits which names reach the SQL
                    // text below.
                    if (LIST_TIEU_CHI_LOC.Any(x => typeof(DOI_TUONG_2_COVID).GetProperty(x.ToUpper()) == null))
                    {
                        return false;
                    }

                    var lsNotTrungColumnSelect = string.Join(",", LIST_TIEU_CHI_LOC);

                    // Only the id, the criteria columns and NGAY_TAO are loaded for the record
                    // being checked.
                    var querySingleDT = $@"SELECT DOI_TUONG_2_ID, {lsNotTrungColumnSelect}, NGAY_TAO FROM DOI_TUONG_2_COVID WHERE DOI_TUONG_2_ID = {dDoiTuongID}";
                    var doiTuongModel = Query<DOI_TUONG_2_COVID>(querySingleDT, null, null, true, null, CommandType.Text).FirstOrDefault();
                    // The creation time is kept as text with second precision. The later equality
                    // test therefore compares times to the second.
                    string ngayTao = string.Format("{0:dd/MM/yyyy h:mm:ss tt}", doiTuongModel.NGAY_TAO.Value);
                    ///Where
                    var lsCondition = new List<string>();
                    var myType = doiTuongModel.GetType();
                    // Each criterion becomes an equality on this record's own value. A birth date
                    // of 5 March 1990 gives ngay_sinh=TO_DATE('05/03/1990','DD/MM/YYYY'). Any
                    // other column gives col='value', with single quotes doubled, so a phone value
                    // 0123 gives so_dien_thoai='0123'.
                    foreach (var item in LIST_TIEU_CHI_LOC)
                    {
                        var title = item.ToUpper();
                        PropertyInfo prop = myType.GetProperty(title);
                        if (title == "NGAY_SINH")
                        {
                            var dateString = string.Format("{0:dd/MM/yyyy}", prop.GetValue(doiTuongModel));

                            lsCondition.Add($"{item.ToLower()}=TO_DATE('{dateString}','DD/MM/YYYY')");
                        }
                        else
                        {
                            lsCondition.Add($"{item.ToLower()}='{prop.GetValue(doiTuongModel)?.ToString().Replace("'", "''")}'");

                        }
                    }
                    // The conditions narrow the duplicate query to rows sharing this record's
                    // values. Because results are ordered by NGAY_TAO and then id, the first row
                    // is the earliest of the group. If its creation time equals this record's,
                    // this record is the one to keep and the answer is false; otherwise it is a
                    // later copy and the answer is true.
                    var ngayTaoNew = string.Format("{0:dd/MM/yyyy h:mm:ss tt}", LocXoaDoiTuongTrung(KHU_VUC, TINH_ID, HUYEN_ID, XA_ID, TU_NGAY, TOI_NGAY, LIST_TIEU_CHI_LOC, LIST_TRUONG_HIEN_THI, lsCondition).FirstOrDefault().NGAY_TAO);
                    if (ngayTaoNew == ngayTao)
                    {
                        return false;
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// gerenic các trường lọc trùng
        /// </summary>
        /// <param name="TU_NGAY"></param>
        /// <param name="TOI_NGAY"></param>
        /// <param name="LIST_TIEU_CHI_LOC"></param>
        /// <param name="LIST_TRUONG_HIEN_THI"></param>
        /// <returns></returns>
        public List<LocTrungDoiTuongBO> LocXoaDoiTuongTrung(decimal? KHU_VUC, decimal? TINH_ID, decimal? HUYEN_ID, decimal? XA_ID, string TU_NGAY, string TOI_NGAY,
            List<string> LIST_TIEU_CHI_LOC, List<string> LIST_TRUONG_HIEN_THI, List<string> lsCondition)
        {
            DynamicParameters dyParam = new DynamicParameters();
            // Every display and criteria name must be a plain identifier, such as ho_ten, because
            // they are pasted into the SQL. A null or a name like "ho_ten desc" makes the method
            // return an empty list. Strings in lsCondition are not checked here.
            if (LIST_TIEU_CHI_LOC.Concat(LIST_TRUONG_HIEN_THI).Any(x => x == null || !Regex.IsMatch(x, "^[A-Za-z_][A-Za-z0-9_]*$")))
            {
                return new List<LocTrungDoiTuongBO>();
            }
            // Three column lists are built from the same names: the outer select with the tbl1
            // prefix, the inner select with joined place names, and the partition key that defines
            // what counts as a duplicate.
            var prefix = "tbl1.";
            // The outer select reads from the inner result tbl1, so each renamed item here must
            // match the column name or alias the inner select produces. For example, inner
            // "ttTinh.tentinh as tentinh_dang_ky" is read as tbl1.tentinh_dang_ky.
            var lsNotTrungTruongHienThi = LIST_TRUONG_HIEN_THI.Select(x => prefix + x).ToList();

            ConvertItem(lsNotTrungTruongHienThi, prefix + "tinh_id", prefix + "tentinh");
            ConvertItem(lsNotTrungTruongHienThi, prefix + "huyen_id", prefix + "tenhuyen");
            ConvertItem(lsNotTrungTruongHienThi, prefix + "xa_id", prefix + "tenxa");
            ConvertItem(lsNotTrungTruongHienThi, prefix + "tinh_dang_ky_id", prefix + "tentinh_dang_ky");
            ConvertItem(lsNotTrungTruongHienThi, prefix + "huyen_dang_ky_id", prefix + "tenhuyen_dang_ky");
            ConvertItem(lsNotTrungTruongHienThi, prefix + "xa_dang_ky_id", prefix + "tenxa_dang_ky");
            var lsNotTrungColumnSelect = string.Join(",", lsNotTrungTruongHienThi);

            prefix = "d.";
            var lsTruongHienThi = LIST_TRUONG_HIEN_THI.Select(x => prefix + x).ToList();

            // In the inner select the birth date and gender columns are turned into display text,
            // and place ids are replaced by the names from the joined TINH, HUYEN and XA tables.
            ConvertItem(lsTruongHienThi, prefix + "ngay_sinh", "to_char(" + prefix + "ngay_sinh, 'dd/mm/yyyy') as ngay_sinh");
            ConvertItem(lsTruongHienThi, prefix + "gioi_tinh", "(case when " + prefix + "gioi_tinh = 1 then 'Nữ' when " + prefix + "gioi_tinh = 0 then 'Nam' end) as gioi_tinh");
            ConvertItem(lsTruongHienThi, prefix + "tinh_id", "hkTinh.tentinh");
            ConvertItem(lsTruongHienThi, prefix + "huyen_id", "hkHuyen.tenhuyen");
            ConvertItem(lsTruongHienThi, prefix + "xa_id", "hkXa.tenxa");
            ConvertItem(lsTruongHienThi, prefix + "tinh_dang_ky_id", "ttTinh.tentinh as tentinh_dang_ky");
            ConvertItem(lsTruongHienThi, prefix + "huyen_dang_ky_id", "ttHuyen.tenhuyen as tenhuyen_dang_ky");
            ConvertItem(lsTruongHienThi, prefix + "xa_dang_ky_id", "ttXa.tenxa as tenxa_dang_ky");
            var lsTruongHienThiSelect = string.Join(",", lsTruongHienThi);

            prefix = "d.";
            // The partition key defines a duplicate. Birth date is compared as dd/mm/yyyy text and
            // place ids as place names. Criteria [ho_ten, ngay_sinh] give
            // "d.ho_ten,to_char(d.ngay_sinh, 'dd/mm/yyyy')", so two active rows with the same name
            // and birth date each get sl = 2.
            var lsRequest = LIST_TIEU_CHI_LOC.Select(x => prefix + x).ToList();

            ConvertItem(lsRequest, prefix + "ngay_sinh", "to_char(" + prefix + "ngay_sinh, 'dd/mm/yyyy')");
            ConvertItem(lsRequest, prefix + "tinh_id", "hkTinh.tentinh");
            ConvertItem(lsRequest, prefix + "huyen_id", "hkHuyen.tenhuyen");
            ConvertItem(lsRequest, prefix + "xa_id", "hkXa.tenxa");
            ConvertItem(lsRequest, prefix + "tinh_dang_ky_id", "ttTinh.tentinh");
            ConvertItem(lsRequest, prefix + "huyen_dang_ky_id", "ttHuyen.tenhuyen");
            ConvertItem(lsRequest, prefix + "xa_dang_ky_id", "ttXa.tenxa");
            var lsRequestSelect = string.Join(",", lsRequest);

            string whereNS = " 1 = 1";
            // A null or 0 TINH_ID, HUYEN_ID, XA_ID or KHU_VUC means "no filter" at that level.
            // District is checked only inside a province, and commune only inside a district.
            // Region applies only when no province is given.
            if (TINH_ID.GetValueOrDefault() != 0)
            {
                // A province filter replaces the default "1 = 1". For example, TINH_ID 5, HUYEN_ID
                // 0 and XA_ID 7 filter by province only, since the commune is checked only inside
                // a district.
                whereNS = "d.tinh_dang_ky_id = :tinhID";
                dyParam.Add("tinhID", TINH_ID);
                if (HUYEN_ID.GetValueOrDefault() != 0)
                {
                    whereNS += " AND d.huyen_dang_ky_id = :huyenID";
                    dyParam.Add("huyenID", HUYEN_ID.Value);
                    if (XA_ID.GetValueOrDefault() != 0)
                    {
                        whereNS += " AND d.xa_dang_ky_id = :xaID";
                        dyParam.Add("xaID", XA_ID.Value);
                    }
                }
            }
            else if (KHU_VUC.GetValueOrDefault() != 0)
            {
                // The region filter takes the active provinces whose VUNG_MIEN equals KHU_VUC.
                whereNS = " d.tinh_dang_ky_id in (SELECT TINH_ID FROM TINH where VUNG_MIEN = :KHU_VUC AND IS_ACTIVE = 0)";
                dyParam.Add("KHU_VUC", KHU_VUC);
            }
            
            // The birth-date range applies only when both bounds are given. The bounds are bound
            // as strings and parsed by Oracle as DD/MM/YYYY, with both ends included by BETWEEN.
            if (!string.IsNullOrEmpty(TU_NGAY) && !string.IsNullOrEmpty(TOI_NGAY))
            {
                whereNS += " And d.ngay_sinh BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY')  ";
                dyParam.Add("TU_NGAY", TU_NGAY);
                dyParam.Add("TOI_NGAY", TOI_NGAY);
            }

            prefix = "d.";
            // Each condition gets the d. prefix and they are joined with AND. The query places
            // whereTbl2 after a fixed "And", so lsCondition must hold at least one condition.
            var lsConditionSelect = lsCondition.Select(x => prefix + x).ToList();
            var whereTbl2 = string.Join(" AND ", lsConditionSelect);

            // The inner query computes sl over rows that are active and already pass the place,
            // date and extra conditions, so counts are within that narrowed set. The six inner
            // joins drop rows lacking any matching registration or residence place. The outer
            // query keeps groups with sl > 1, adds the creator's facility name through
            // DM_NGUOIDUNG, and sorts by creation time, then id.
            string myquery = $@"
                            select {lsNotTrungColumnSelect} , tbl1.doi_tuong_2_id, cs.TENCOSO, tbl1.NGAY_TAO

                            from (select {lsTruongHienThiSelect}, d.doi_tuong_2_id, d.NGUOI_TAO, d.NGAY_TAO,

                            count(*) over (partition by  {lsRequestSelect}) as sl 

                            from doi_tuong_2_covid d

                            join tinh ttTinh on d.tinh_dang_ky_id = ttTinh.tinh_id

                            join huyen ttHuyen on d.huyen_dang_ky_id = ttHuyen.huyen_id

                            join xa ttXa on d.xa_dang_ky_id = ttXa.xa_id

                            join tinh hkTinh on d.tinh_id = hkTinh.tinh_id

                            join huyen hkHuyen on d.huyen_id = hkHuyen.huyen_id

                            join xa hkXa on d.xa_id = hkXa.xa_id

                            where d.is_active = 0 and {whereNS} And {whereTbl2}) tbl1
                                
                            join DM_NGUOIDUNG u on tbl1.NGUOI_TAO = u.DM_NGUOIDUNG_ID

                            join COSOTIEMCHUNG cs on u.COSO_ID = cs.COSO_ID

                            where tbl1.sl > 1 order by tbl1.NGAY_TAO, tbl1.doi_tuong_2_id";

            var lsNotTrung = Query<LocTrungDoiTuongBO>(myquery, param: dyParam, commandType: CommandType.Text).ToList();

            return lsNotTrung;
        }
        /// <summary>
        /// Thêm mới đối tượng khác
        /// </summary>
        /// <param name="doiTuongBO"></param>
        /// <param name="userInfo"></param>
        /// <returns></returns>
        public async Task<DOI_TUONG_2_COVID> ThemMoiDoiTuongKhac(DoiTuongBO doiTuongBO, UserInfoBO userInfo)
        {
            // This follows the same steps as ThemMoiPhuNu, with gender and vaccination appointment
            // taken from the request and no pregnancy history.
            CosotiemchungBusiness coSoTiemChungBusiness = new CosotiemchungBusiness(context);
            var doiTuong = new DOI_TUONG_2_COVID
            {
                HO_TEN = doiTuongBO.TenDoiTuong.Trim(),
                HO_TEN_EN = CommonConvert.ConvertToUnSign(doiTuongBO.TenDoiTuong.Trim().ToLower())
            };
            if (!string.IsNullOrEmpty(doiTuongBO.NgaySinh))
            {
                doiTuong.NGAY_SINH = DateTime.ParseExact(doiTuongBO.NgaySinh, "dd/MM/yyyy",
                    CultureInfo.CurrentCulture);
            }
            // As in ThemMoiPhuNu, XaDangKyId and a birth date must be present, or .Value throws.
            doiTuong.MA_DOI_TUONG = SinhMaDoiTuong(doiTuongBO.XaDangKyId.Value, doiTuong.NGAY_SINH.Value.Year);
            doiTuong.NGUNG_THEO_DOI = doiTuongBO.NgungTheoDoi;
            doiTuong.SO_DIEN_THOAI = doiTuongBO.DienThoai;
            doiTuong.MA_DINH_DANH = doiTuongBO.CMT;
            doiTuong.DAN_TOC_ID = doiTuongBO.DanTocId;

            doiTuong.TINH_ID = doiTuongBO.TinhId;
            doiTuong.HUYEN_ID = doiTuongBO.HuyenId;
            doiTuong.XA_ID = doiTuongBO.XaId;
            doiTuong.THON_AP_ID = doiTuongBO.ThonApId;
            doiTuong.DIA_CHI = doiTuongBO.DiaChiChiTiet;

            doiTuong.TINH_DANG_KY_ID = doiTuongBO.TinhDangKyId == null ? (decimal?)null : Convert.ToDecimal(doiTuongBO.TinhDangKyId);
            doiTuong.HUYEN_DANG_KY_ID = doiTuongBO.HuyenDangKyId == null ? (decimal?)null : Convert.ToDecimal(doiTuongBO.HuyenDangKyId);
            doiTuong.XA_DANG_KY_ID = doiTuongBO.XaDangKyId == null ? (decimal?)null : Convert.ToDecimal(doiTuongBO.XaDangKyId);
            doiTuong.THON_AP_DANG_KY_ID = doiTuongBO.ThonApDangKyId;
            doiTuong.DIA_CHI_DANG_KY = doiTuongBO.DiaChiDangKyChiTiet;

            // Facility lookup and notification follow the same rule as in ThemMoiPhuNu: notify
            // only when the user's facility exists and differs.
            var coSo = coSoTiemChungBusiness.GetCoSoByParams(doiTuongBO.TinhDangKyId, doiTuongBO.HuyenDangKyId, doiTuongBO.XaDangKyId, (int)CommonHelper.EnumHelper.LOAI_HINH_COSOTIEMCHUNG.YTTN, null, 0);
            if (coSo != null)
            {
                doiTuong.CO_SO_ID = coSo.COSO_ID;
                if (userInfo.CoSoTiemID.HasValue && coSo.COSO_ID != userInfo.CoSoTiemID)
                {
                    ThongBaoBusiness tbBLL = new ThongBaoBusiness(context);

                    //Thông báo cho điểm yêu cầu
                    tbBLL.TaoThongBaoTaoMoiDoiTuong(userInfo.UserID, userInfo.CoSoTiemID.Value, (int)doiTuong.CO_SO_ID.Value, userInfo.TenCoSo, doiTuong.HO_TEN, doiTuong.MA_DOI_TUONG);
                }
            }
            doiTuong.GHI_CHU = doiTuongBO.GhiChu;
            // Gender comes from the request. The duplicate listing shows 1 as 'Nữ', 0 as 'Nam',
            // and anything else as null.
            doiTuong.GIOI_TINH = doiTuongBO.GioiTinh;
            doiTuong.IS_ACTIVE = 0;
            doiTuong.NGAY_TAO = DateTime.Now;
            doiTuong.NGUOI_TAO = userInfo.UserID;
            doiTuong.MA_COSO_DUYET = userInfo.Username;
            doiTuong.THE_BHYT = doiTuongBO.TheBHYT;
            doiTuong.NGHE_NGHIEP = doiTuongBO.NgheNghiep;
            doiTuong.NOI_CONG_TAC = doiTuongBO.NoiCongTac;
            doiTuong.NOI_QUAN_LY = doiTuongBO.NoiQuanLyId == null ? (decimal?)null : Convert.ToDecimal(doiTuongBO.NoiQuanLyId);
            if (doiTuongBO.DtTCovid != null)
            {
                doiTuong.DT_T_COVID = Convert.ToDecimal(doiTuongBO.DtTCovid);
            }
            doiTuong.EMAIL = doiTuongBO.Email;
            doiTuong.QUOC_GIA_ID = doiTuongBO.QuocGiaId == null ? (decimal?)null : Convert.ToDecimal(doiTuongBO.QuocGiaId);
            // HEN_TIEM is set only in this method, and SO_MUI_UV_DA_TIEM is not set here.
            doiTuong.HEN_TIEM = doiTuongBO.HenTiem;
            // Save comes before the audit and the sync, which both read DOI_TUONG_2_ID.
            repository.Insert(doiTuong);
            repository.Save();

            DATA_AUDIT _audit = new DATA_AUDIT();
            _audit.ROW_ID = doiTuong.DOI_TUONG_2_ID;
            _audit.CHANGED_BY_USER = userInfo.Username;
            _audit.CHANGED_BY_ORG = userInfo.TenCoSo;
            _audit.CHANGED_COLUMN = "Toàn bộ";
            _audit.CHANGED_COLUMN_DISPLAY_NAME = "Toàn bộ";
            _audit.CHANGED_DATE = System.DateTime.Now;
            _audit.CHANGED_TABLE = "DOI_TUONG_2";
            _audit.OLD_VALUE = "";
            _audit.NEW_VALUE = "Tạo mới";
            MongoDbRepository<DATA_AUDIT> _repoMongoAudit = new MongoDbRepository<DATA_AUDIT>();
            // As above, the audit insert is not awaited.
            _repoMongoAudit.Collection.InsertOneAsync(_audit);
            
            // Sync failures are logged and the saved record is returned anyway.
            try
            {
                ElasticsearchBusiness elasticsearchBusiness = new ElasticsearchBusiness();
                await elasticsearchBusiness.CovidDongBoTheoDoiTuong(doiTuong.DOI_TUONG_2_ID);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            return doiTuong;
        }
    }
}
