/*
 * Reads and changes VAT_TU rows and the warehouse lot, producer, unit and supplier rows linked to
 * them, through three routes: the generic repository bound in the constructors (All, Insert,
 * Update, Save), raw Oracle SQL run on the Entity Framework context, and Dapper queries on a
 * connection from GetDbConnection. Rows with IS_ACTIVE 0 count as live, and DelVatTuByID marks a
 * row with 1 rather than removing it. The name checks are separate calls returning 1 on a clash
 * and 0 otherwise, so a caller runs them before SaveNewVatTu or SaveEditVatTu.
 */
using Dapper;
using Business.CommonBusiness;
using DAL.Repository;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DbType = System.Data.DbType;
using System.Data.Entity;
using Business.DTO;

namespace Business.Business
{
    /// <summary>
    /// Nghiệp vụ bảng Đăng.ký Vắc xin (Vaccine) [VAT_TU]
    /// </summary>
    public class VatTuBusiness : GenericBussiness<Model.TCMR.VAT_TU>
    {
        public string VAT_TU_NEWTEN_VAT_TU { get; private set; }

        /// <summary>
        /// Hàm khởi tạo thong thường
        /// </summary>
        public VatTuBusiness(Entities context = null)
            : base()
        {
            // Without a passed context a new Entities is created, and the repository is bound to
            // that object, so All, Insert, Update and Save all work through it.
            if (context == null)
                context = new Entities();
            this.repository = new GenericRepository<Model.TCMR.VAT_TU>(context);
        }

        /// <summary>
        /// Hàm khởi tạo theo tham số kết nối database
        /// </summary>
        /// <param name="connectionString">Thông số kết nối</param>
        public VatTuBusiness(string connectionString)
            : base(connectionString)
        {
            // Here context is not a parameter but the inherited member, so the repository binds to
            // whatever context the base class holds once base(connectionString) has run.
            this.repository = new GenericRepository<Model.TCMR.VAT_TU>(context);
        }
              
        /// <summary>
        /// Hàm lấy thông tin vắc xin theo VAT_TU_ID
        /// </summary>
        public Model.TCMR.VAT_TU GetByID(decimal VatTuID)
        {
            // Returns null when no live row has this id, including when the row exists but
            // IS_ACTIVE is not 0.
            return All.Where(o => o.IS_ACTIVE == (short)0 && o.VAT_TU_ID == VatTuID).FirstOrDefault();
        }

        /// <summary>
        /// Hàm lấy danh sách Loại vacxcin
        /// </summary>
        public List<Model.TCMR.VAT_TU> GetAllVacxin()
        {
            // Keeps live rows with LOAI_VAT_TU_ID 1 or 2 only, and ToList loads the whole result
            // into memory.
            return All.Where(o => o.IS_ACTIVE == 0 && (o.LOAI_VAT_TU_ID == 1 || o.LOAI_VAT_TU_ID == 2)).ToList();
        }

        /// <summary>
        /// Hàm lấy danh sách vắc xin (bao gồm cả sinh phẩm y tế)
        /// </summary>
        /// <returns></returns>
        public List<Model.TCMR.VAT_TU> GetAllVatTu()
        {
            // Unlike GetAllVacxin there is no type filter: every row with IS_ACTIVE 0 is returned.
            return All.Where(o => o.IS_ACTIVE == 0).ToList();
        }

        /// <summary>
        /// Hàm lấy danh sách đăng ký vắc xin theo loại
        /// </summary>
        /// <param name="LOAI_VAT_TU_ID">Loại vắc xin</param>
        /// <returns></returns>
        public List<CommonBusiness.DanhSachVatTuBO> GetListVTByLoaiVatTuId(long LOAI_VAT_TU_ID, decimal KHO_ID)
        {
            // Builds one result row per warehouse lot (KHO_VAT_TU) of KHO_ID. Parameters are added
            // in the same order as their placeholders appear in the text, which matters because
            // ODP.NET binds by position unless BindByName is set.
            List<OracleParameter> lstParam = new List<OracleParameter>();
            StringBuilder sqlQuery = new StringBuilder();
            sqlQuery.Append("SELECT vt.VAT_TU_ID, ");
            sqlQuery.Append("  vt.LOAI_VAT_TU_ID, ");
            sqlQuery.Append("  vt.TEN_VAT_TU, ");
            // Both stock fields start equal to the lot's SO_LUONG.
            sqlQuery.Append("  khovt.SO_LUONG SO_LUONG_TON_TRONG_KHO, ");
            sqlQuery.Append("  khovt.SO_LUONG SO_LUONG_TON_GOC, ");
            sqlQuery.Append("  khovt.SO_LO, ");
            sqlQuery.Append("  nsx.TEN_NHA_SAN_XUAT, ");
            sqlQuery.Append("  khovt.NGAY_SAN_XUAT, ");
            sqlQuery.Append("  khovt.HAN_DUNG HAN_SU_DUNG, ");
            sqlQuery.Append("  khovt.DON_GIA GIA_DON_VI, ");
            sqlQuery.Append("  khovt.CHI_THI_DONG_BANG, ");
            sqlQuery.Append("  khovt.CHI_THI_NHIET_DO, ");
            sqlQuery.Append("  vtnsx.QUY_CACH_DONG_GOI, ");
            sqlQuery.Append("  vtnsx.SO_LUONG_QUY_DOI, ");
            sqlQuery.Append("  dvt.MO_TA DON_VI_TINH, ");
            // Constant zeros fill SO_LUONG_DA_XUAT and SO_LIEU_XUAT so those DanhSachVatTuBO
            // fields arrive as 0.
            sqlQuery.Append("  0 SO_LUONG_DA_XUAT, ");
            sqlQuery.Append("  0 SO_LIEU_XUAT, ");
            sqlQuery.Append("  khovt.KHO_VAT_TU_ID, ");
            sqlQuery.Append("  vtnsx.NHA_SAN_XUAT_ID, vt.TCMR ");
            sqlQuery.Append("FROM VAT_TU vt ");
            sqlQuery.Append("JOIN KHO_VAT_TU khovt  ON vt.VAT_TU_ID = khovt.VAT_TU_ID ");
            // This join matches on NHA_SAN_XUAT_ID alone; the WHERE clause adds vtnsx.VAT_TU_ID =
            // khovt.VAT_TU_ID so the item-producer row must match both the lot's producer and its
            // item.
            sqlQuery.Append("JOIN VAT_TU_NHA_SAN_XUAT vtnsx  ON khovt.NHA_SAN_XUAT_ID = vtnsx.NHA_SAN_XUAT_ID ");
            // No column of LOAI_VAT_TU is selected. The three LEFT JOINs keep lots whose joined
            // row is missing or inactive, and the producer name and unit text then come back null.
            sqlQuery.Append("LEFT JOIN LOAI_VAT_TU loaivt  ON vt.LOAI_VAT_TU_ID = loaivt.LOAI_VAT_TU_ID AND loaivt.IS_ACTIVE = 0 ");
            sqlQuery.Append("LEFT JOIN NHA_SAN_XUAT nsx  ON vtnsx.NHA_SAN_XUAT_ID = nsx.NHA_SAN_XUAT_ID AND nsx.IS_ACTIVE        = 0 ");
            sqlQuery.Append("LEFT JOIN DON_VI_TINH dvt  ON dvt.DON_VI_TINH_ID = vtnsx.DON_VI_TINH  AND dvt.IS_ACTIVE     = 0 ");
            sqlQuery.Append("WHERE khovt.KHO_ID    = :pKHO_ID ");
            lstParam.Add(new OracleParameter("pKHO_ID", KHO_ID));
            sqlQuery.Append("AND vtnsx.VAT_TU_ID   = khovt.VAT_TU_ID ");
            sqlQuery.Append("AND vt.IS_ACTIVE      = 0 ");
            sqlQuery.Append("AND vtnsx.IS_ACTIVE   = 0 ");
            sqlQuery.Append("AND khovt.IS_ACTIVE   = 0 ");
            // -1 means no type filter: the clause and its parameter are both left out, which keeps
            // the parameter list in step with the placeholders.
            if (LOAI_VAT_TU_ID != -1)
            {
                sqlQuery.Append(" and vt.LOAI_VAT_TU_ID = :pLOAI_VAT_TU_ID ");
                lstParam.Add(new OracleParameter("pLOAI_VAT_TU_ID", LOAI_VAT_TU_ID));
            }
            // Earliest expiry first, then name; Oracle places null HAN_DUNG last in ascending
            // order.
            sqlQuery.Append("ORDER BY khovt.HAN_DUNG, vt.TEN_VAT_TU");
            // SqlQuery maps result columns to DanhSachVatTuBO properties by name, so the aliases
            // in the SELECT must match those property names.
            return context.Database.SqlQuery<CommonBusiness.DanhSachVatTuBO>(sqlQuery.ToString(), lstParam.ToArray()).ToList();
        }

        /// <summary>
        /// Hàm lấy danh sách Vaccine còn tồn trong kho theo loại vaccine
        /// </summary>
        /// <param name="LOAI_VAT_TU_ID">Loại vắc xin</param>
        /// <param name="KHO_ID">Kho</param>
        /// <param name="LAY_HET_HAN_SU_DUNG">Lấy cả vắc xin đã hết hạn sử dụng</param>
        /// <returns>Danh sách vaccine trong kho</returns>
        public List<CommonBusiness.DanhSachVatTuBO> GetListVTConTrongKhoByLoaiVatTuId(long LOAI_VAT_TU_ID, decimal KHO_ID, bool LAY_HET_HAN_SU_DUNG = false)
        {
            // Same query as GetListVTByLoaiVatTuId with two extra filters, positive stock and by
            // default unexpired lots, and a different sort.
            List<OracleParameter> lstParam = new List<OracleParameter>();
            StringBuilder sqlQuery = new StringBuilder();
            sqlQuery.Append("SELECT vt.VAT_TU_ID, ");
            sqlQuery.Append("  vt.LOAI_VAT_TU_ID, ");
            sqlQuery.Append("  vt.TEN_VAT_TU, ");
            sqlQuery.Append("  khovt.SO_LUONG SO_LUONG_TON_TRONG_KHO, ");
            sqlQuery.Append("  khovt.SO_LUONG SO_LUONG_TON_GOC, ");
            sqlQuery.Append("  khovt.SO_LO, ");
            sqlQuery.Append("  nsx.TEN_NHA_SAN_XUAT, ");
            sqlQuery.Append("  khovt.NGAY_SAN_XUAT, ");
            sqlQuery.Append("  khovt.HAN_DUNG HAN_SU_DUNG, ");
            sqlQuery.Append("  khovt.DON_GIA GIA_DON_VI, ");
            sqlQuery.Append("  khovt.CHI_THI_DONG_BANG, ");
            sqlQuery.Append("  khovt.CHI_THI_NHIET_DO, ");
            sqlQuery.Append("  vtnsx.QUY_CACH_DONG_GOI, ");
            sqlQuery.Append("  vtnsx.SO_LUONG_QUY_DOI, ");
            sqlQuery.Append("  dvt.MO_TA DON_VI_TINH, ");
            sqlQuery.Append("  0 SO_LUONG_DA_XUAT, ");
            sqlQuery.Append("  0 SO_LIEU_XUAT, ");
            sqlQuery.Append("  khovt.KHO_VAT_TU_ID, ");
            sqlQuery.Append("  vtnsx.NHA_SAN_XUAT_ID, vt.TCMR ");
            sqlQuery.Append("FROM VAT_TU vt ");
            sqlQuery.Append("JOIN KHO_VAT_TU khovt  ON vt.VAT_TU_ID = khovt.VAT_TU_ID ");
            sqlQuery.Append("JOIN VAT_TU_NHA_SAN_XUAT vtnsx  ON khovt.NHA_SAN_XUAT_ID = vtnsx.NHA_SAN_XUAT_ID ");
            sqlQuery.Append("LEFT JOIN LOAI_VAT_TU loaivt  ON vt.LOAI_VAT_TU_ID = loaivt.LOAI_VAT_TU_ID AND loaivt.IS_ACTIVE = 0 ");
            sqlQuery.Append("LEFT JOIN NHA_SAN_XUAT nsx  ON vtnsx.NHA_SAN_XUAT_ID = nsx.NHA_SAN_XUAT_ID AND nsx.IS_ACTIVE        = 0 ");
            sqlQuery.Append("LEFT JOIN DON_VI_TINH dvt  ON dvt.DON_VI_TINH_ID = vtnsx.DON_VI_TINH  AND dvt.IS_ACTIVE     = 0 ");
            sqlQuery.Append("WHERE khovt.KHO_ID    = :pKHO_ID ");
            lstParam.Add(new OracleParameter("pKHO_ID", KHO_ID));
            // Lots with SO_LUONG 0 or less are dropped; a null SO_LUONG fails this test too.
            sqlQuery.Append("AND khovt.SO_LUONG    > 0 ");
            sqlQuery.Append("AND vtnsx.VAT_TU_ID   = khovt.VAT_TU_ID ");
            sqlQuery.Append("AND vt.IS_ACTIVE      = 0 ");
            sqlQuery.Append("AND vtnsx.IS_ACTIVE   = 0 ");
            sqlQuery.Append("AND khovt.IS_ACTIVE   = 0 ");
            if (LOAI_VAT_TU_ID != -1)
            {
                sqlQuery.Append(" and vt.LOAI_VAT_TU_ID = :pLOAI_VAT_TU_ID ");
                lstParam.Add(new OracleParameter("pLOAI_VAT_TU_ID", LOAI_VAT_TU_ID));
            }
            // Unless expired lots are asked for, a lot passes when it has no HAN_DUNG or SYSDATE
            // is not after it. SYSDATE carries the time of day from the database server, so a
            // HAN_DUNG stored as a bare date fails once that day has begun.
            if (!LAY_HET_HAN_SU_DUNG)
            {
                sqlQuery.Append(" AND (khovt.HAN_DUNG IS NULL OR SYSDATE <= khovt.HAN_DUNG) ");
            }
            // Sorted by name first and by expiry within each name, the reverse of
            // GetListVTByLoaiVatTuId.
            sqlQuery.Append("ORDER BY vt.TEN_VAT_TU, khovt.HAN_DUNG");
            return context.Database.SqlQuery<CommonBusiness.DanhSachVatTuBO>(sqlQuery.ToString(), lstParam.ToArray()).ToList();
        }

        /// <summary>
        /// Runs two unpaged queries, merges their rows in memory into one entry per live item with
        /// its producer and supplier lists, then filters by a name fragment, counts and pages.
        /// </summary>
        public PagedList<QuanLyVatTuBO> GetAllQLyVatTu(string TEN_VAT_TU, int? PageNumber = 1, int? PageSize = 20)
        {
            //get lst vat tu/ loai vat tu
            string sql = @"
                                select vt.TEN_VAT_TU, vt.VAT_TU_ID, lvt.TEN_LOAI_TU, lvt.LOAI_VAT_TU_ID, nsx.TEN_NHA_SAN_XUAT, nsx.NHA_SAN_XUAT_ID, vtnsx.VAT_TU_NHA_SAN_XUAT_ID, vtnsx.QUY_CACH_DONG_GOI, vtnsx.SO_LUONG_QUY_DOI, vtnsx.DON_VI_TINH, vtnsx.DON_VI_TINH_QUY_DOI, dvt.MO_TA, dvtqd.MO_TA as MO_TA_DON_VI_QUY_DOI, vt.TCMR
                                from VAT_TU vt
                                left join (select * from VAT_TU_NHA_SAN_XUAT where is_active = 0) vtnsx on vtnsx.VAT_TU_ID = vt.VAT_TU_ID
                                left join DON_VI_TINH dvt on vtnsx.DON_VI_TINH = dvt.DON_VI_TINH_ID
                                left join DON_VI_TINH dvtqd on vtnsx.DON_VI_TINH_QUY_DOI = dvtqd.DON_VI_TINH_ID
                                left join NHA_SAN_XUAT nsx on nsx.NHA_SAN_XUAT_ID = vtnsx.NHA_SAN_XUAT_ID
                                left join LOAI_VAT_TU lvt on vt.LOAI_VAT_TU_ID = lvt.LOAI_VAT_TU_ID
                                where vt.IS_ACTIVE = " + (short)0;
            // The first query gives one row per item-producer pair, and the LEFT JOIN gives an
            // item with no live producer one row whose producer fields are null. Grouping by the
            // item fields folds these back into one entry per item; that null row still becomes
            // one entry in LIST_VAT_TU_NHA_SAN_XUAT.
            var dataGroup1 = context.Database.SqlQuery<QuanLyVatTuBO>(sql).ToList().GroupBy(x => new { x.TEN_VAT_TU, x.VAT_TU_ID, x.TEN_LOAI_TU, x.LOAI_VAT_TU_ID, x.TCMR });
            List<QuanLyVatTuBO> lstVatTu = new List<QuanLyVatTuBO>();
            foreach (var group in dataGroup1)
            {
                // All key fields come from the same VAT_TU row, so the groups line up one to one
                // with VAT_TU_ID.
                QuanLyVatTuBO vatTu = new QuanLyVatTuBO { TEN_VAT_TU = group.Key.TEN_VAT_TU, VAT_TU_ID = group.Key.VAT_TU_ID, TEN_LOAI_TU = group.Key.TEN_LOAI_TU, LOAI_VAT_TU_ID = group.Key.LOAI_VAT_TU_ID, TCMR = group.Key.TCMR };
                vatTu.LIST_VAT_TU_NHA_SAN_XUAT = new List<VatTuNhaSanXuatBO>();
                foreach (var vatTuNsx in group)
                    vatTu.LIST_VAT_TU_NHA_SAN_XUAT.Add(new VatTuNhaSanXuatBO { NHA_SAN_XUAT_ID = vatTuNsx.NHA_SAN_XUAT_ID, TEN_NHA_SAN_XUAT = vatTuNsx.TEN_NHA_SAN_XUAT, VAT_TU_NHA_SAN_XUAT_ID = vatTuNsx.VAT_TU_NHA_SAN_XUAT_ID, QUY_CACH_DONG_GOI = vatTuNsx.QUY_CACH_DONG_GOI, DON_VI_TINH = vatTuNsx.DON_VI_TINH, MO_TA = vatTuNsx.MO_TA, DON_VI_TINH_QUY_DOI = vatTuNsx.DON_VI_TINH_QUY_DOI, MO_TA_DON_VI_QUY_DOI = vatTuNsx.MO_TA_DON_VI_QUY_DOI, SO_LUONG_QUY_DOI = vatTuNsx.SO_LUONG_QUY_DOI });

                lstVatTu.Add(vatTu);
            }
            //get lst vt ncc
            string sql2 = @"
                                select vt.VAT_TU_ID, ncc.TEN_NHA_CUNG_CAP, ncc.NHA_CUNG_CAP_ID, vtncc.VAT_TU_NHA_CUNG_CAP_ID
                                from VAT_TU vt
                                left join VAT_TU_NHA_CUNG_CAP vtncc on vt.VAT_TU_ID = vtncc.VAT_TU_ID
                                left join NHA_CUNG_CAP ncc on vtncc.NHA_CUNG_CAP_ID = ncc.NHA_CUNG_CAP_ID
                                where vt.IS_ACTIVE = " + (short)0 + " AND vtncc.IS_ACTIVE = " + (short)0;
            // The WHERE test on vtncc.IS_ACTIVE discards the null rows the LEFT JOIN would add, so
            // only items with a live supplier link appear. Grouping by VAT_TU_ID and flattening
            // again yields the same rows, of which only those with a supplier id are kept.
            var dataGroup2 = context.Database.SqlQuery<QuanLyVatTuBO>(sql2).ToList().GroupBy(x => new { x.VAT_TU_ID });
            List<QuanLyVatTuBO> lstVatTuViewMode2 = new List<QuanLyVatTuBO>();
            foreach (var group in dataGroup2)
                foreach (var vatTu2 in group)
                    if (vatTu2.NHA_CUNG_CAP_ID != null)
                        lstVatTuViewMode2.Add(new QuanLyVatTuBO { VAT_TU_ID = vatTu2.VAT_TU_ID, TEN_NHA_CUNG_CAP = vatTu2.TEN_NHA_CUNG_CAP, NHA_CUNG_CAP_ID = vatTu2.NHA_CUNG_CAP_ID, VAT_TU_NHA_CUNG_CAP_ID = vatTu2.VAT_TU_NHA_CUNG_CAP_ID });
            foreach (var item in lstVatTu)
            {
                // Each item scans the full supplier list. An item without suppliers is left with
                // LIST_VAT_TU_NHA_CUNG_CAP not assigned here, rather than given an empty list.
                List<QuanLyVatTuBO> list = lstVatTuViewMode2.Where(i => i.VAT_TU_ID == item.VAT_TU_ID).ToList();
                if (list.Count > 0)
                {
                    item.LIST_VAT_TU_NHA_CUNG_CAP = new List<NhaCungCapVatTuBO>();
                    foreach (var i in list)
                        item.LIST_VAT_TU_NHA_CUNG_CAP.Add(new NhaCungCapVatTuBO { TEN_NHA_CUNG_CAP = i.TEN_NHA_CUNG_CAP, VAT_TU_NHA_CUNG_CAP_ID = i.VAT_TU_NHA_CUNG_CAP_ID, NHA_CUNG_CAP_ID = i.NHA_CUNG_CAP_ID.Value });
                }
            }
            // PageNumber and PageSize are read with .Value, so callers must pass non-null values,
            // since .Value on null throws InvalidOperationException; the defaults 1 and 20 apply
            // only when an argument is omitted.
            var result = new PagedList<QuanLyVatTuBO>()
            {
                PageNumber = PageNumber.Value,
                PageSize = PageSize.Value
            };
            // Case-insensitive substring match on the trimmed search text; a null or empty search
            // keeps every item. lst is deferred, so Count and the page below each rerun the sort
            // and filter over the in-memory list.
            var lst = lstVatTu.OrderBy(i => i.TEN_VAT_TU).Where(i => String.IsNullOrEmpty(TEN_VAT_TU) || i.TEN_VAT_TU.ToLower().Contains(TEN_VAT_TU.ToLower().Trim()));
            result.TotalItem = lst.Count();
            // Example: PageNumber 3 and PageSize 20 skip 40 items and take items 41 to 60; a page
            // past the end gives an empty DataList while TotalItem still holds the full count.
            var temp = lst.Skip((PageNumber.Value - 1) * PageSize.Value).Take(PageSize.Value);
            result.DataList = temp.ToList();
            return result;
        }

        /// <summary>
        /// Returns 1 when a live row already has this name, comparing the lower-cased stored name
        /// with the trimmed, lower-cased input, else 0.
        /// </summary>
        public byte CheckNewTenVatTu(string TEN_VAT_TU)
        {
            var lst = context.VAT_TU.Where(i => i.TEN_VAT_TU.ToLower().Equals(TEN_VAT_TU.Trim().ToLower())).Where(i => i.IS_ACTIVE == 0);
            if (lst.Count() > 0)
                return 1;//tồn tại
            return 0;
        }

        //save new vat tu
        public void SaveNewVatTu(Model.TCMR.VAT_TU VAT_TU_NEW)
        {
            // New rows are stored as live whatever IS_ACTIVE the caller set.
            VAT_TU_NEW.IS_ACTIVE = (short)0;
            Insert(VAT_TU_NEW);
            Save();
        }

        /// <summary>
        /// Unlike CheckNewTenVatTu there is no IS_ACTIVE filter, so a name held by a row with
        /// IS_ACTIVE 1 also counts as taken; the row being edited is excluded by its id.
        /// </summary>
        public byte CheckEditTenVatTu(Model.TCMR.VAT_TU VAT_TU_NEW)
        {
            var lst = context.VAT_TU.Where(i => i.VAT_TU_ID != VAT_TU_NEW.VAT_TU_ID).Where(i => i.TEN_VAT_TU.ToLower().Equals(VAT_TU_NEW.TEN_VAT_TU.ToLower().Trim()));
            if (lst.Count() > 0)
                return 1;//tồn tại
            return 0;
        }

        public void SaveEditVatTu(Model.TCMR.VAT_TU VAT_TU_ITEM)
        {
            // Loads the tracked row and copies only name, type, note and TCMR onto it, stamping
            // NGAY_SUA with local time; other fields of the passed object are ignored. An unknown
            // id changes nothing and reports nothing.
            var vatTu = context.VAT_TU.FirstOrDefault(i => i.VAT_TU_ID == VAT_TU_ITEM.VAT_TU_ID);
            if (vatTu != null)
            {
                vatTu.TEN_VAT_TU = VAT_TU_ITEM.TEN_VAT_TU;
                vatTu.LOAI_VAT_TU_ID = VAT_TU_ITEM.LOAI_VAT_TU_ID;
                vatTu.NGAY_SUA = DateTime.Now;
                vatTu.GHI_CHU = VAT_TU_ITEM.GHI_CHU;
                vatTu.TCMR = VAT_TU_ITEM.TCMR;//edit TCMR
                Update(vatTu);
                Save();
            }
        }

        /// <summary>
        /// Returns 0 and leaves the row as it is when any GIAO_DICH_VAT_TU row references the item,
        /// whatever that row's state; otherwise it sets IS_ACTIVE to 1, saves and returns 1,
        /// leaving the row in the table.
        /// </summary>
        public byte DelVatTuByID(decimal VAT_TU_ID)
        {
            var lstGiaoDich = context.GIAO_DICH_VAT_TU.Where(i => i.VAT_TU_ID == VAT_TU_ID);
            if (lstGiaoDich.Count() >= 1)
            { return 0; }
            var vatTu = context.VAT_TU.FirstOrDefault(i => i.VAT_TU_ID == VAT_TU_ID);
            vatTu.IS_ACTIVE = (short)1;
            Update(vatTu);
            Save();
            return 1;
        }

        public List<VAT_TU> GetDsVatTuMoRong()
        {
            // Uses Dapper on its own connection instead of the Entity Framework context, and the
            // using block disposes it even if the query throws. Dapper's Query buffers rows by
            // default, so closing before ToList still leaves all rows in hand.
            using (System.Data.IDbConnection db = GetDbConnection())
            {
                // Only live rows with TCMR 1, ordered by STT_TCMR; SELECT * lets Dapper fill every
                // VAT_TU property whose name matches a column.
                string sql = @"SELECT * FROM VAT_TU WHERE IS_ACTIVE = 0 AND TCMR = 1 ORDER BY STT_TCMR";
                db.Open();
                var result = db.Query<VAT_TU>(sql);
                db.Close();
                return result.ToList();
            }
        }

        //danh sach loai vat tu 3,4 mo rong
        public List<VAT_TU> GetLoaiVatTu34MoRong()
        {
            using (System.Data.IDbConnection db = GetDbConnection())
            {
                // Only VAT_TU_ID and TEN_VAT_TU are selected, so the other VAT_TU properties keep
                // their defaults. Ties on STT_TCMR fall back to id order.
                string sql = @"SELECT vt.VAT_TU_ID,
                                vt.TEN_VAT_TU
                              FROM VAT_TU vt
                              WHERE vt.TCMR          = 1
                              AND vt.IS_ACTIVE       = 0
                              AND vt.LOAI_VAT_TU_ID IN (3,4)
                              order by vt.STT_TCMR, vt.VAT_TU_ID";
                db.Open();
                var result = db.Query<VAT_TU>(sql);
                db.Close();
                return result.ToList();
            }
        }

        //danh sach vac xin mo rong
        public List<VAT_TU> GetVacxinMoRong()
        {
            using (System.Data.IDbConnection db = GetDbConnection())
            {
                // Same shape as GetLoaiVatTu34MoRong, limited to LOAI_VAT_TU_ID 1.
                string sql = @"SELECT vt.VAT_TU_ID,
                                vt.TEN_VAT_TU
                              FROM VAT_TU vt
                              WHERE vt.TCMR          = 1
                              AND vt.IS_ACTIVE       = 0
                              AND vt.LOAI_VAT_TU_ID  = 1
                              order by vt.STT_TCMR, vt.VAT_TU_ID";
                db.Open();
                var result = db.Query<VAT_TU>(sql);
                db.Close();
                return result.ToList();
            }
        }
        //danh sach loai vat tu 1,2,3,4 mo rong
        public List<VAT_TU> GetLoaiVatTu134MoRong()
        {
            using (System.Data.IDbConnection db = GetDbConnection())
            {
                // Same shape as the other TCMR lists, with the type set widened to 1, 2, 3 and 4.
                string sql = @"SELECT vt.VAT_TU_ID,
                                vt.TEN_VAT_TU
                              FROM VAT_TU vt
                              WHERE vt.TCMR          = 1
                              AND vt.IS_ACTIVE       = 0
                              AND vt.LOAI_VAT_TU_ID IN (1,2,3,4)
                              order by vt.STT_TCMR, vt.VAT_TU_ID";
                db.Open();
                var result = db.Query<VAT_TU>(sql);
                db.Close();
                return result.ToList();
            }
        }
    }
}
