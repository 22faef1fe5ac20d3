/*
 * Manages country records in QUOC_GIA: lookups, keyword search, paging, uniqueness checks, insert,
 * edit and soft delete, all on top of the generic business and repository base. Every query treats
 * IS_ACTIVE "0" as a live row, and deleting sets it to "1" instead of removing the row. The Check
 * methods return 1 when no other live row has the same trimmed, lower-cased name or code, and 0
 * otherwise. SaveNewQuocGia and SaveEditQuocGia do no such checking themselves, so callers run the
 * checks first. Writes go through the inherited Insert or Update, followed by Save.
 */
using System.Collections.Generic;
using System.Linq;
using Business.CommonBusiness;
using System;
using DAL.Repository;
using Model.TCMR;
using DAL;
using Business.DTO;
using Dapper;

namespace Business.Business
{
    public class QuocGiaBusiness : GenericBussiness<QUOC_GIA>
    {
        /// <summary>
        /// The base receives null. The repository is built on the context passed in, or on a new
        /// Entities instance when none is given.
        /// </summary>
        public QuocGiaBusiness(Model.TCMR.Entities context = null)
           : base((Model.TCMR.Entities)null)
        {
            if (context == null)
                context = new Model.TCMR.Entities();
            repository = new GenericRepository<QUOC_GIA>(context);
        }

        public QuocGiaBusiness(string connectionString)
           : base(connectionString)
        {
            // This runs after the base constructor, so it reuses the context the base built from
            // the connection string.
            repository = new GenericRepository<QUOC_GIA>(this.context);
        }
        /// <summary>
        /// Lay ra quoc gia bang quocGiaID
        /// </summary>
        /// <param name="QuocGiaID"></param>
        /// <returns></returns>
        public QUOC_GIA GetByID(decimal QuocGiaID)
        {
            // Casting (short)0 to a string gives "0", which matches the string literal used
            // elsewhere. Returns null when the ID is missing or the row is soft-deleted.
            return All.Where(o => o.IS_ACTIVE == ((short)0).ToString() && o.QUOC_GIA_ID == QuocGiaID).FirstOrDefault();
        }
        /// <summary>
        /// Lấy ra tất cả quocj gia den module quan ly quoc gia
        /// </summary>
        /// <returns></returns>
        public List<QUOC_GIA> GetAllQuocGia()
        {
            return All.Where(o => o.IS_ACTIVE == ((short)0).ToString()).ToList();
        }

        public List<QuanLyQuocGiaBO> GetAllQuocGiaBO()
        {
            List<QuanLyQuocGiaBO> result = new List<QuanLyQuocGiaBO>();
            var list = All.Where(o => o.IS_ACTIVE == ((short)0).ToString()).ToList();
            foreach (var item in list)
            {
                QuanLyQuocGiaBO rs = new QuanLyQuocGiaBO();
                rs.QUOC_GIA_ID = item.QUOC_GIA_ID;
                rs.TEN_QUOC_GIA = item.TEN_QUOC_GIA;
                rs.MA_QUOC_GIA = item.MA_QUOC_GIA;
                result.Add(rs);
            }
            return result;
        }

        public List<QuanLyQuocGiaBO> SearchQuocGia(string keyword)
        {

            // Matches the keyword as a case-insensitive substring of either the name or the code.
            // The projection runs inside the query, and the ID is cast to decimal? to fit the BO
            // property.
            var result = context.QUOC_GIA.Where(qg => qg.IS_ACTIVE == "0" && (qg.TEN_QUOC_GIA.ToLower().Contains(keyword.ToLower()) || qg.MA_QUOC_GIA.ToLower().Contains(keyword.ToLower()))).Select(qg => new QuanLyQuocGiaBO { QUOC_GIA_ID = (decimal?)qg.QUOC_GIA_ID, TEN_QUOC_GIA = qg.TEN_QUOC_GIA, MA_QUOC_GIA = qg.MA_QUOC_GIA }).ToList();
            return result;
        }

        /// <summary>
        /// Lay ra danh sách quốc gia
        /// </summary>
        /// <param name="PageNumber"></param>
        /// <param name="PageSize"></param>
        /// <returns></returns>
        public PagedList<QuanLyQuocGiaBO> GetAllQQuocGia(int? PageNumber = 1, int? PageSize = 20)
        {
            string sql = @"
                                select *
                                from QUOC_GIA 
                                where IS_ACTIVE = 0";

            // Raw SQL rows are mapped onto QuanLyQuocGiaBO by column name and then grouped in
            // memory by name and code. Two live rows "A"/"X" collapse into one entry, and the
            // entries keep no ID.
            var list = context.Database.SqlQuery<QuanLyQuocGiaBO>(sql).GroupBy(x => new { x.TEN_QUOC_GIA, x.MA_QUOC_GIA });
            List<QuanLyQuocGiaBO> result = new List<QuanLyQuocGiaBO>();
            foreach (var item in list)
            {
                QuanLyQuocGiaBO rs = new QuanLyQuocGiaBO
                {
                    TEN_QUOC_GIA = item.Key.TEN_QUOC_GIA,
                    MA_QUOC_GIA = item.Key.MA_QUOC_GIA,
                };
                result.Add(rs);
            }
            PagedList<QuanLyQuocGiaBO> list_test = new PagedList<QuanLyQuocGiaBO>();
            // Passing null explicitly for either argument makes .Value throw. Only omitted
            // arguments fall back to 1 and 20.
            list_test.PageNumber = PageNumber.Value;
            list_test.PageSize = PageSize.Value;
            var items = result.OrderBy(i => i.TEN_QUOC_GIA);

            // TotalItem counts distinct name/code pairs before paging.
            list_test.TotalItem = items.Count();
            // For PageNumber 2 and PageSize 20, this skips 20 and takes 20, which returns items 21
            // to 40 in name order.
            var res = items.Skip((PageNumber.Value - 1) * PageSize.Value).Take(PageSize.Value);
            list_test.DataList = res.ToList();

            return list_test;
        }

        /// <summary>
        /// Kiem tra ten quoc gia moi
        /// </summary>
        /// <param name="TEN_QUOC_GIA"></param>
        /// <returns></returns>
        public Byte CheckNewTenQuocGia(string TEN_QUOC_GIA)
        {
            // Only the argument is trimmed, so " lao " matches a stored "Lao", but a stored name
            // with spaces would not match.
            if (context.QUOC_GIA.Where(i => i.TEN_QUOC_GIA.ToLower().Equals(TEN_QUOC_GIA.Trim().ToLower())).Where(w => w.IS_ACTIVE == "0").Count() == 0)
                return 1;
            return 0;
        }

        /// <summary>
        /// Kiem tra ma quoc gia moi
        /// </summary>
        /// <param name="MA_QUOC_GIA"></param>
        /// <returns></returns>
        public Byte CheckNewMaQuocGia(string MA_QUOC_GIA)
        {
            if (context.QUOC_GIA.Where(i => i.MA_QUOC_GIA.ToLower().Equals(MA_QUOC_GIA.Trim().ToLower())).Where(w => w.IS_ACTIVE == "0").Count() == 0)
                return 1;
            return 0;
        }
        /// <summary>
        /// Them moi quoc gia
        /// </summary>
        /// <param name="QUOC_GIA_NEW"></param>
        public void SaveNewQuocGia(QUOC_GIA QUOC_GIA_NEW)
        {
            // New rows always start live, whatever IS_ACTIVE the caller set.
            QUOC_GIA_NEW.IS_ACTIVE = ((short)0).ToString();
            Insert(QUOC_GIA_NEW);
            Save();
        }

        /// <summary>
        /// Kiem tra ten quoc gia khi edit
        /// </summary>
        /// <param name="QUOC_GIA_NEW"></param>
        /// <returns></returns>
        public Byte CheckEditTenQuocGia(QUOC_GIA QUOC_GIA_NEW)
        {
            // Excludes the record's own ID, so saving an unchanged name still returns 1.
            if (context.QUOC_GIA.Where(i => i.QUOC_GIA_ID != QUOC_GIA_NEW.QUOC_GIA_ID).Where(i => i.TEN_QUOC_GIA.ToLower().Equals(QUOC_GIA_NEW.TEN_QUOC_GIA.ToLower().Trim())).Where(w => w.IS_ACTIVE == "0").Count() == 0)
                return 1;
            return 0;
        }
        /// <summary>
        /// Kiem tra ma khi edit
        /// </summary>
        /// <param name="QUOC_GIA_NEW"></param>
        /// <returns></returns>
        public Byte CheckEditMaQuocGia(QUOC_GIA QUOC_GIA_NEW)
        {
            if (context.QUOC_GIA.Where(i => i.QUOC_GIA_ID != QUOC_GIA_NEW.QUOC_GIA_ID).Where(i => i.MA_QUOC_GIA.ToLower().Equals(QUOC_GIA_NEW.MA_QUOC_GIA.ToLower().Trim())).Where(w => w.IS_ACTIVE == "0").Count() == 0)
                return 1;
            return 0;
        }
        /// <summary>
        /// Luu thong tin sua
        /// </summary>
        /// <param name="QUOC_GIA_ITEM"></param>
        public void SaveEditQuocGia(QUOC_GIA QUOC_GIA_ITEM)
        {
            // Only the name and code are copied onto the tracked entity. A missing or deleted ID
            // makes the method do nothing, without any signal to the caller.
            QUOC_GIA item = context.QUOC_GIA.Where(i => i.QUOC_GIA_ID == QUOC_GIA_ITEM.QUOC_GIA_ID).Where(w => w.IS_ACTIVE == "0").FirstOrDefault();
            if (item != null)
            {
                item.TEN_QUOC_GIA = QUOC_GIA_ITEM.TEN_QUOC_GIA;
                item.MA_QUOC_GIA = QUOC_GIA_ITEM.MA_QUOC_GIA;               
                Update(item);
                Save();
            }
        }
        /// <summary>
        /// Delete
        /// </summary>
        /// <param name="QUOC_GIA_ID"></param>
        /// <returns></returns>
        public Byte DelQuocGiaByID(decimal QUOC_GIA_ID)
        {
            // Returns 1 after marking a live row deleted, and 0 when no live row has that ID.
            if (context.QUOC_GIA.Where(i => i.QUOC_GIA_ID == QUOC_GIA_ID).Where(w => w.IS_ACTIVE == "0").Count() != 0)
            {
                var item = context.QUOC_GIA.Where(i => i.QUOC_GIA_ID == QUOC_GIA_ID).Where(w => w.IS_ACTIVE == "0").FirstOrDefault();
                item.IS_ACTIVE = ((short)1).ToString();                
                Update(item);
                Save();
                return 1;
            }
            return 0;
        }

        public QUOC_GIA getQuocGiaByMa(string maQuocGia)
        {
            // The code is bound as a named parameter and compared exactly, unlike the
            // case-insensitive checks. Returns null when no live row matches.
            string sql = "SELECT * from quoc_gia where ma_quoc_gia = :maQuocGia and is_active = 0";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("maQuocGia", maQuocGia);

            return this.Query<QUOC_GIA>(sql, parameters).FirstOrDefault();

        }
    }
}
