/*
 * Generates per-commune, per-birth-year codes for DOI_TUONG_2 records and searches those records.
 * SinhMaDoiTuong keeps the last issued code in a MA_DOI_TUONG row keyed by xa_id and nam. It
 * advances that row with a compare-and-set update and retries when another writer changed it
 * first. ThemDoiTuong calls it before inserting a new record. GetDanhsachDoiTuongByParams adds
 * optional filters to one query that runs only at its final ToList, and GetDsMaDoiTuongSai lists
 * active records whose code is shorter than 15 characters.
 */
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using Oracle.ManagedDataAccess.Client;
using System.Linq;
using System.Web;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Method tạo mã đối tượng
        /// 
        /// </summary>
        /// <param name="xaId"></param>
        /// <param name="namSinh"></param>
        /// <returns></returns>
        public string SinhMaDoiTuong(int xaId, int namSinh)
        {
            // Each pass rereads the counter row and tries one write; a write that affects no row
            // means another caller changed the row first, so the loop starts over with fresh data.
            while (true)
            {
                string query = string.Format("select * from MA_DOI_TUONG where xa_id = {0} and nam = {1} and is_active = {2}", xaId, namSinh, 0);

                // AsNoTracking makes each pass take the row's current values from the database
                // rather than an entity the context kept from an earlier pass.
                var model = context.MA_DOI_TUONG.AsNoTracking().Where(m => m.XA_ID == xaId && m.IS_ACTIVE == 0 && m.NAM == namSinh).FirstOrDefault();
                List<OracleParameter> LstPara = new List<OracleParameter>();

                // When a counter row exists, the part of MA_DOI_TUONG_MAX after the xaId+namSinh
                // prefix is parsed and incremented. For example, xaId 123, namSinh 2020 and max
                // "12320200041" give a prefix of length 7, suffix 41 and new code "12320200042".
                // D4 only pads to at least four digits, so 10000 prints as five.
                if (model != null)
                {
                    //Update id
                    var newMaID = string.Format("{0}{1}{2:D4}", xaId, namSinh, int.Parse(model.MA_DOI_TUONG_MAX.Substring(string.Format("{0}{1}", xaId, namSinh).Length)) + 1);

                    // The WHERE clause matches only while the row still holds the code and
                    // timestamp that were read, so two callers cannot both issue the same next
                    // code; systimestamp gives the row a new timestamp for the next comparison.
                    query = @"update ma_doi_tuong 
                                                        set ma_doi_tuong_max = :maDoiTuongMax1
                                                        , ngay_cap_nhat = systimestamp
                                                        where ma_doi_tuong_max = :maDoiTuongMax2 and ngay_cap_nhat = :ngayCapNhatCu and is_active = 0";
                    LstPara.Clear();
                    LstPara.Add(new OracleParameter("maDoiTuongMax1", newMaID));
                    LstPara.Add(new OracleParameter("maDoiTuongMax2", model.MA_DOI_TUONG_MAX));
                    // Bound as a TimeStamp so it is compared as a timestamp against the stored
                    // ngay_cap_nhat.
                    LstPara.Add(new OracleParameter("ngayCapNhatCu", OracleDbType.TimeStamp, model.NGAY_CAP_NHAT, System.Data.ParameterDirection.Input));
                    var executeResult = context.Database.ExecuteSqlCommand(query, LstPara.ToArray());

                    // One row means this caller won the update and owns the code; a count above
                    // one is raised as an error instead of returning a code.
                    if (executeResult == 0)          //rows affected == 0, => concurrency issue
                        continue;
                    else if (executeResult == 1)
                        return newMaID;
                    else
                        throw new Exception(string.Format("Không thể sinh mã đối tượng. Code = {0}", executeResult));
                }
                else
                {
                    // With no counter row for this commune and year, numbering starts at 0001,
                    // e.g. "12320200001" for xaId 123 and namSinh 2020.
                    var newMaDoiTuong = string.Format("{0}{1}0001", xaId, namSinh);

                    query = @"insert into MA_DOI_TUONG(ma_doi_tuong_max, xa_id, nam, ngay_cap_nhat, is_active) 
                                                    values (:maDoiTuongMax, :xaId, :nam, systimestamp, 0)";
                    LstPara.Clear();
                    LstPara.Add(new OracleParameter("maDoiTuongMax", newMaDoiTuong));
                    LstPara.Add(new OracleParameter("xaId", xaId));
                    LstPara.Add(new OracleParameter("nam", namSinh));

                    try
                    {
                        var executeResult = context.Database.ExecuteSqlCommand(query, LstPara.ToArray());

                        if (executeResult == 0)          //rows affected == 0, => concurrency issue
                            continue;
                        else if (executeResult == 1)
                            return newMaDoiTuong;
                        else
                            throw new Exception(string.Format("Không thể sinh mã đối tượng. Code = {0}", executeResult));
                    }
                    catch (SqlException ex)
                    {
                        var i = ex.Number;
                    }
                }
            }
        }

        /// <summary>
        /// Method lấy ds mã đối tượng sai
        /// </summary>
        /// <returns></returns>
        public List<DOI_TUONG_2> GetDsMaDoiTuongSai()
        {
            // Runs in the database and returns only active rows (IS_ACTIVE 0) whose MA_DOI_TUONG
            // has fewer than 15 characters.
            return this.context.DOI_TUONG_2.Where(d => d.IS_ACTIVE == 0 && d.MA_DOI_TUONG.Length < 15).ToList();
        }

        /// <summary>
        /// Method thêm đối tượng
        /// </summary>
        /// <param name="doituong"></param>
        public void ThemDoiTuong(DOI_TUONG_2 doituong)
        {
            // XA_DANG_KY_ID and NGAY_SINH must be set, because the cast and .Value throw on null.
            // The code comes from the registration commune and the birth year, and it is reserved
            // in MA_DOI_TUONG before the record is inserted.
            doituong.MA_DOI_TUONG = SinhMaDoiTuong((int)doituong.XA_DANG_KY_ID, doituong.NGAY_SINH.Value.Year);

            repository.Insert(doituong);
            repository.Save();
        }

        /// <summary>
        /// Method getDanhsachDoiTuong
        /// </summary>
        /// <returns></returns>
        public List<DOI_TUONG_2> GetDanhsachDoiTuongByParams(
            string MA_TRE,
            string TEN_TRE,

            int? TINH_ID, int? HUYEN_ID, int? XA_ID, int? THON_ID,
            string NGAY_SINH_TU_NGAY, string NGAY_SINH_TOI_NGAY,

            string TEN_NGUOI_THAN,
            string SO_DIEN_THOAI
            )
        {
            // Gathers the filter values that the lambdas below read.
            var searchDTO = new
            {
                TINH_ID = TINH_ID,
                HUYEN_ID = HUYEN_ID,
                XA_ID = XA_ID,
                THON_ID = THON_ID,

                TEN_TRE = TEN_TRE,
                MA_TRE = MA_TRE,
                TEN_NGUOI_THAN = TEN_NGUOI_THAN,
                SO_DIEN_THOAI = SO_DIEN_THOAI,
            };
            // Each Where below only adds to the IQueryable; nothing runs until ToList at the end.
            // Only active records that are not stopped (NGUNG_THEO_DOI 0) are searched.
            var queryData = All;
            queryData = queryData.Where(o => o.IS_ACTIVE == 0 && o.NGUNG_THEO_DOI == 0);
            // A null or zero id fails the > 0 test, so that level is not filtered. Province,
            // district and commune match either the residence id or the registration id.
            if (searchDTO.TINH_ID > 0)
            {
                queryData = queryData.Where(o => (o.TINH_ID == searchDTO.TINH_ID || o.TINH_DANG_KY_ID == searchDTO.TINH_ID));
            }
            if (searchDTO.HUYEN_ID > 0)
            {
                queryData = queryData.Where(o => o.HUYEN_ID == searchDTO.HUYEN_ID || o.HUYEN_DANG_KY_ID == searchDTO.HUYEN_ID);
            }
            if (searchDTO.XA_ID > 0)
            {
                queryData = queryData.Where(o => (o.XA_ID == searchDTO.XA_ID || o.XA_DANG_KY_ID == searchDTO.XA_ID));
            }
            if (searchDTO.THON_ID > 0)
            {
                // The hamlet filter checks only THON_AP_ID and has no registration alternative.
                queryData = queryData.Where(o => o.THON_AP_ID == searchDTO.THON_ID);
            }
            // Dates are read as dd/MM/yyyy, and ParseExact throws FormatException on other input.
            // The upper bound is the start of the next day and is exclusive, so births at any time
            // on the end date are kept. For example, 05/03/2021 to 10/03/2021 gives NGAY_SINH >= 5
            // Mar 00:00 and < 11 Mar 00:00.
            if (!string.IsNullOrEmpty(NGAY_SINH_TU_NGAY) && !string.IsNullOrEmpty(NGAY_SINH_TOI_NGAY))
            {
                DateTime NgaySinhTuNgay = DateTime.ParseExact(NGAY_SINH_TU_NGAY, "dd/MM/yyyy", null);
                // Formatting the next day and parsing it again yields the same midnight value that
                // AddDays(1) alone would give.
                DateTime NgaySinhToiNgay = DateTime.ParseExact(DateTime.ParseExact(NGAY_SINH_TOI_NGAY, "dd/MM/yyyy", null).AddDays(1).ToString("dd/MM/yyyy"), "dd/MM/yyyy", null);

                queryData = queryData.Where(o => o.NGAY_SINH >= NgaySinhTuNgay && o.NGAY_SINH < NgaySinhToiNgay);
            }
            else
            {
                // When only one bound is given, the range is open on the other side.
                if (!string.IsNullOrEmpty(NGAY_SINH_TU_NGAY))
                {
                    var NgaySinhTuNgay = DateTime.ParseExact(NGAY_SINH_TU_NGAY, "dd/MM/yyyy", null);
                    queryData = queryData.Where(o => o.NGAY_SINH >= NgaySinhTuNgay);
                }
                if (!string.IsNullOrEmpty(NGAY_SINH_TOI_NGAY))
                {
                    DateTime NgaySinhToiNgay = DateTime.ParseExact(NGAY_SINH_TOI_NGAY, "dd/MM/yyyy", null).AddDays(1);

                    queryData = queryData.Where(o => o.NGAY_SINH < NgaySinhToiNgay);
                }
            }
            if (!string.IsNullOrEmpty(searchDTO.TEN_TRE))
            {
                // A record matches on the lowercased input within the lowercased HO_TEN, or on its
                // ConvertToUnSign form within HO_TEN_EN.
                var TEN_TRE_EN = CommonHelper.CommonConvert.ConvertToUnSign(searchDTO.TEN_TRE.ToLower());
                queryData = queryData.Where(o => o.HO_TEN.ToLower().Contains(searchDTO.TEN_TRE.ToLower()) || (o.HO_TEN_EN.Contains(TEN_TRE_EN)));
            }
            if (!string.IsNullOrEmpty(searchDTO.MA_TRE))
            {
                // The code is matched case-insensitively as a substring.
                queryData = queryData.Where(o => o.MA_DOI_TUONG.ToLower().Contains(searchDTO.MA_TRE.ToLower()) || o.MA_DOI_TUONG.ToLower() == searchDTO.MA_TRE.ToLower());
            }
            if (!string.IsNullOrEmpty(searchDTO.TEN_NGUOI_THAN))
            {
                var tenNguoiThan = searchDTO.TEN_NGUOI_THAN.ToLower();
                // The lowercased and ConvertToUnSign forms are checked against the mother's,
                // father's and guardian's names and their _EN columns, and a hit on any one keeps
                // the record.
                var TEN_NGUOI_THAN_EN = CommonHelper.CommonConvert.ConvertToUnSign(tenNguoiThan.ToLower());

                queryData = queryData.Where(o => o.TEN_ME.ToLower().Contains(tenNguoiThan) || (o.TEN_ME_EN.Contains(TEN_NGUOI_THAN_EN)) ||
                o.TEN_BO.ToLower().Contains(tenNguoiThan) || (o.TEN_BO_EN.Contains(TEN_NGUOI_THAN_EN)) ||
                o.TEN_NGUOI_BAO_HO.ToLower().Contains(tenNguoiThan) || (o.TEN_NGUOI_BAO_HO_EN.Contains(TEN_NGUOI_THAN_EN)));
            }
            if (!string.IsNullOrEmpty(searchDTO.SO_DIEN_THOAI))
            {
                // The trimmed number is matched as a substring of any of the four phone columns.
                var soDienThoai = searchDTO.SO_DIEN_THOAI.Trim();
                queryData = queryData.Where(o => o.SO_DIEN_THOAI.Contains(soDienThoai) || o.DIEN_THOAI_BO.Contains(soDienThoai) || o.DIEN_THOAI_ME.Contains(soDienThoai) || o.DIEN_THOAI_NGUOI_BAO_HO.Contains(soDienThoai));
            }
            // Results are ordered by birth date, oldest first.
            queryData = queryData.OrderBy(o => o.NGAY_SINH);
            return queryData.ToList();
        }
    }
}
