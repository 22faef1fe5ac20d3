/*
 * Reads and writes stock transactions (GIAO_DICH) and their line items for warehouses.
 * Receipt-side queries use HINH_THUC 0 and filter on KHO_NHAP, while issue-side queries use
 * HINH_THUC 1 and filter on KHO_XUAT. Simple lookups use LINQ on the shared Entities context.
 * Paged lists, totals, detail headers and lot checks build parameterized Oracle SQL in a
 * StringBuilder and run it with Database.SqlQuery, which maps column aliases onto business
 * objects. Writes go through the repository created in the constructor, except the supplier
 * reassignment, which runs two UPDATE statements inside one database transaction; each paged list
 * is paired with a count method built from the same filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Model;
using Model.TCMR;
using Business.CommonBusiness;
using Business.CommonHelper;
using System.Data.Entity.Core.Objects;
using System.Data.Entity;
using DAL.Repository;
using Oracle.ManagedDataAccess.Client;

namespace Business.Business
{
    /// <summary>
    /// Business layer for GIAO_DICH rows. It inherits generic CRUD from GenericBussiness and works
    /// both through the repository and directly on the context.
    /// </summary>
    public class GiaoDichBusiness : GenericBussiness<GIAO_DICH>
    {
        /// <summary>
        /// The same context argument is handed to the base class and to the new GiaoDichRepository,
        /// so LINQ queries here and repository writes are built from one context.
        /// </summary>
        public GiaoDichBusiness(Entities context = null)
            : base(context)
        {
            // Insert, Update and Save calls in this class all go through this repository.
            this.repository = new GiaoDichRepository(context);
        }

        /// <summary>
        /// Hàm tìm kiếm danh sách phiếu nhập kho
        /// </summary>
        /// <param name="KHO_ID">kho nhập</param>
        /// <param name="FROMDATE">ngày bắt đầu</param>
        /// <param name="ENDDATE">ngày kết thúc</param>
        /// <returns></returns>
        public List<PhieuNhapKhoBO> GetDanhSachNhapKho(decimal KHO_ID, string FROMDATE, string ENDDATE)
        {
            // Dates arrive as dd/MM/yyyy strings. Null or empty means no bound on that side, and
            // any other format makes ParseExact throw.
            DateTime? fromDate = null;
            DateTime? endDate = null;

            if (FROMDATE !=null && FROMDATE != "")
            {
                // FROMDATE becomes 23:59:59 on the day before. The later filter keeps days
                // strictly after that day, so the start day is inclusive: for start day D,
                // fromDate.Date is D-1 and NgayNhap.Date > D-1 keeps D onward.
                fromDate = DateTime.ParseExact(FROMDATE + " 23:59:59", "dd/MM/yyyy H:mm:ss", null).AddDays(-1);
            }
            if (ENDDATE != null && ENDDATE != "")
            {
                // ENDDATE becomes midnight of the next day, and the filter keeps days strictly
                // before it, so the whole end day is included: for end day E the cut-off is E+1.
                endDate = DateTime.ParseExact(ENDDATE, "dd/MM/yyyy", null).AddDays(1);
            }
            // Selects receipt-type transactions (HINH_THUC 0) received into KHO_ID, with the
            // transaction and its type both active. SelectMany with DefaultIfEmpty acts as a left
            // join, so a receipt without an active supplier still appears with NhaCungCap empty. A
            // null KHO_XUAT is mapped to 0.
            List<PhieuNhapKhoBO> list = (from gd in context.GIAO_DICH
                                         join lgd in context.LOAI_GIAO_DICH on gd.LOAI_GIAO_DICH equals lgd.LOAI_GIAO_DICH_ID
                                         where gd.IS_ACTIVE == CommonConstantIsActive.IsActive && lgd.IS_ACTIVE == CommonConstantIsActive.IsActive
                                         && gd.KHO_NHAP == KHO_ID
                                         && lgd.HINH_THUC == 0
                                         select new { gd, lgd}).SelectMany(x => context.NHA_CUNG_CAP.Where(ncc => ncc.NHA_CUNG_CAP_ID == x.gd.NHA_CUNG_CAP_ID && ncc.IS_ACTIVE == CommonConstantIsActive.IsActive).DefaultIfEmpty()
                            , (x, ncc) => new PhieuNhapKhoBO() { GiaoDichID = x.gd.GIAO_DICH_ID, MaPhieu = x.gd.MA_GIAO_DICH, NhaCungCap = ncc.TEN_NHA_CUNG_CAP, LoaiPhieuNhap = x.lgd.TEN_LOAI_GIAO_DICH, NgayNhap = x.gd.NGAY_GIAO_DICH.Value, GhiChu = x.gd.GHI_CHU, MaLoaiGiaoDich = x.lgd.MA_LOAI_GIAO_DICH, LoaiGiaoDichID = x.lgd.LOAI_GIAO_DICH_ID, KhoXuatID = x.gd.KHO_XUAT != null ? x.gd.KHO_XUAT.Value : 0 }).ToList();
            // The date bounds are applied in memory after the warehouse's whole list is loaded,
            // and they compare calendar days only.
            if (fromDate != null)
            {
                list = list.Where(o => o.NgayNhap.Date > fromDate.Value.Date).ToList();
            }
            if (endDate != null)
            {
                list = list.Where(o => o.NgayNhap.Date < endDate.Value.Date).ToList();
            }
            return list;
        }

        /// <summary>
        /// Hàm xóa phiếu nhập từ nhà cung cấp
        /// </summary>
        /// <param name="GiaoDichId">Id Giao Dịch</param>
        /// <param name="user">Người sửa</param>
        /// <returns></returns>
        public int XoaPhieuNhapTuNhaCungCap(decimal GiaoDichId, decimal user, int Type)
        {
            // Returns 0 when the loop finishes and changes are saved, 1 for a type-1 call on a row
            // not in HoanThanh status or for any exception, and 2 when the row's IS_ACTIVE equals
            // 1. An id with no rows skips the loop, calls Save and returns 0.
            try
            {
                List<GIAO_DICH> SoLo = context.GIAO_DICH.Where(gd => gd.GIAO_DICH_ID == GiaoDichId).ToList();
                if (SoLo != null)
                {
                    foreach (var item in SoLo)
                    {
                        if (item.IS_ACTIVE != 1)
                        {
                            if (Type == 0)
                            {
                                // Type 0 marks the row inactive whatever its status, stamping the
                                // editor and the time.
                                item.IS_ACTIVE = CommonConstantIsActive.IsNotActive;
                                item.NGUOI_SUA = user;
                                item.NGAY_SUA = DateTime.Now;
                                repository.Update(item);
                                continue;
                            }
                            else if (Type != 1)
                            {
                                // Types other than 0 and 1 leave the row untouched but still reach
                                // Save and return 0.
                                continue;
                            }
                            else if (item.TRANG_THAI_GIAO_DICH_ID == CommonConstantTrangThaiGiaoDich.HoanThanh)
                            {
                                // Type 1 deactivates only rows whose status is HoanThanh.
                                item.IS_ACTIVE = CommonConstantIsActive.IsNotActive;
                                item.NGUOI_SUA = user;
                                item.NGAY_SUA = DateTime.Now;
                                repository.Update(item);
                                continue;
                            }
                            else
                            {
                                // Returning here skips repository.Save, so updates staged earlier
                                // in this call are not saved by it.
                                return 1;
                            }
                        }
                        else
                        {
                            return 2;
                        }
                    }
                }
                // Save runs once after the loop, so all staged updates go out together; the early
                // returns above bypass it.
                repository.Save();
                return 0;
            }
            catch (Exception)
            {

                // Any exception, including one raised by Save, is reported as code 1 with no
                // detail.
                return 1;
            }
        }

        /// <summary>
        /// Returns a ChiTietPhieuNhapBO carrying only the transaction's type code. It is null when
        /// the id is unknown or the type is inactive; the transaction's own IS_ACTIVE is not
        /// checked.
        /// </summary>
        public ChiTietPhieuNhapBO GetLoaiGiaoDich(decimal GiaoDichId)
        {
            return (from gd in context.GIAO_DICH
                    join lgd in context.LOAI_GIAO_DICH on gd.LOAI_GIAO_DICH equals lgd.LOAI_GIAO_DICH_ID
                    where gd.GIAO_DICH_ID == GiaoDichId && lgd.IS_ACTIVE == CommonConstantIsActive.IsActive
                    select new ChiTietPhieuNhapBO()
                    {
                        MA_LOAI_GIAO_DICH = lgd.MA_LOAI_GIAO_DICH
                    }).FirstOrDefault();
        }

        /// <summary>
        /// Counts issue-type transactions (HINH_THUC 1) dated on or after the receipt day that
        /// share a lot number with this transaction's active line items. A result of 0 means no
        /// such transaction exists.
        /// </summary>
        public int CheckSoLoXuat(decimal GiaoDichId, DateTime NgayNhap)
        {
            // Holds the current id so that its own line items are left out of the lot match.
            List<decimal> lstGDId = new List<decimal> { GiaoDichId };
            var SoLo = context.GIAO_DICH_VAT_TU.Where(gdvt =>gdvt.GIAO_DICH_ID == GiaoDichId && gdvt.IS_ACTIVE == CommonConstantIsActive.IsActive).ToList();
            // Lot matching happens in memory. Every active line item is loaded, and one is kept
            // when its SO_LO equals one of this transaction's lots and it belongs to a different
            // transaction. Only SO_LO is compared, not the item or the expiry.
            var ListGiaoDichId = context.GIAO_DICH_VAT_TU.Where(g => g.IS_ACTIVE == CommonConstantIsActive.IsActive).ToList().Where(x => SoLo.Any(p => p.SO_LO == x.SO_LO) && !lstGDId.Any(p => p == x.GIAO_DICH_ID)).ToList();
            // Loads issue-type transactions from the day of NgayNhap onward, with the time of day
            // dropped, then narrows them in memory to those owning a matching line item. Each
            // transaction counts once however many of its lines match, and GIAO_DICH is not
            // filtered on IS_ACTIVE here.
            var listGiaoDich = context.GIAO_DICH
                                                .Join(context.LOAI_GIAO_DICH, gd => gd.LOAI_GIAO_DICH, lgd => (decimal?)lgd.LOAI_GIAO_DICH_ID, (gd, lgd) => new { gd, lgd })
                                                .Where(x => x.lgd.HINH_THUC == 1 && x.gd.NGAY_GIAO_DICH >= NgayNhap.Date)
                                                .Select(x => x.gd).ToList().Where(x => ListGiaoDichId.Any(p => p.GIAO_DICH_ID == x.GIAO_DICH_ID)).ToList();
            if (listGiaoDich != null)
            {
                return listGiaoDich.Count();
            }
            return 0;
        }


        /// <summary>
        /// Hàm lấy ra thông tin giao dịch theo GiaoDichId
        /// </summary>
        /// <param name="GiaoDichID"></param>
        /// <returns></returns>
        public GIAO_DICH GetGiaoDichByGDID(decimal GiaoDichID)
        {
            // Returns the active transaction with this id, or null; GetGiaoDichByGDIDAll also
            // returns inactive rows.
            return context.GIAO_DICH.Where(gd => gd.IS_ACTIVE == CommonConstantIsActive.IsActive && gd.GIAO_DICH_ID == GiaoDichID).FirstOrDefault();
        }
        /// <summary>
        /// Same lookup as GetGiaoDichByGDID without the IS_ACTIVE filter, so soft-deleted
        /// transactions are found too.
        /// </summary>
        public GIAO_DICH GetGiaoDichByGDIDAll(decimal GiaoDichID)
        {
            return context.GIAO_DICH.Where(gd => gd.GIAO_DICH_ID == GiaoDichID).FirstOrDefault();
        }
        /// <summary>
        /// Ghi dữ liệu vào bảng Giao_dich
        /// </summary>
        /// <param name="giaoDichItem"></param>
        /// <returns></returns>
        public decimal Save(GIAO_DICH giaoDichItem)
        {
            // A GIAO_DICH_ID of 0 marks a new row to insert, and any other value updates the
            // existing row. The id is read after Save, so callers get whatever key the entity
            // holds once the save completes.
            try
            {
                if (giaoDichItem.GIAO_DICH_ID == 0)
                {
                    this.repository.Insert(giaoDichItem);
                }
                else
                {
                    this.repository.Update(giaoDichItem);
                }
                this.repository.Save();
                return giaoDichItem.GIAO_DICH_ID;
            }
            catch (Exception ex)
            {
                // The rethrow keeps only the message, so callers receive a plain Exception without
                // the inner exception or the original type.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Kiểm tra trung mã giao dịch
        /// </summary>
        /// <param name="MaGiaoDich"></param>
        /// <param name="IdEditItem"></param>
        /// <returns></returns>
        public GIAO_DICH KiemTraTrungMaGiaoDich(string MaGiaoDich, decimal IdEditItem = -1)
        {
            // Returns an active transaction that already uses MaGiaoDich, or null if the code is
            // free. The default -1 means a new record, so any match counts. When editing, the row
            // being edited is excluded so that keeping its own code is not a duplicate.
            if (IdEditItem == -1)
            {
                return this.All.Where(t => t.MA_GIAO_DICH == MaGiaoDich && t.IS_ACTIVE == CommonConstantIsActive.IsActive).FirstOrDefault();
            }
            else
            {
                return this.All.Where(t => t.MA_GIAO_DICH == MaGiaoDich && t.GIAO_DICH_ID != IdEditItem && t.IS_ACTIVE == CommonConstantIsActive.IsActive).FirstOrDefault();
            }
        }

        /// <summary>
        /// Tìm kiếm giao dịch theo ID
        /// </summary>
        /// <param name="GiaoDichID"></param>
        /// <returns></returns>
        public GIAO_DICH GetGiaoDichByID(decimal GiaoDichID)
        {
            // Returns the active transaction with this id through the base All query, or null.
            return this.All.Where(t => t.GIAO_DICH_ID == GiaoDichID && t.IS_ACTIVE == CommonConstantIsActive.IsActive).FirstOrDefault();
        }

        /// <summary>
        /// Hàm lấy ra số lượng giao dịch đã phát sinh trong ngày
        /// </summary>
        /// <param name="LOAI_GIAO_DICH_ID"></param>
        /// <returns></returns>
        public int GetCountGiaoDichToDay(int LOAI_GIAO_DICH_ID, decimal KhoID)
        {
            // Counts transactions of this type created today for the warehouse, using NGAY_TAO
            // rather than NGAY_GIAO_DICH. TruncateTime is applied to both bounds in the database,
            // so NextDate becomes tomorrow's midnight and the window is exactly today: a row
            // created at 23:50 today counts, one created at 00:05 tomorrow does not.
            DateTime CurrentDate = DateTime.Now.Date;
            DateTime NextDate = DateTime.Now.AddDays(1);
            switch (LOAI_GIAO_DICH_ID)
            {
                // Types 1 to 3 belong to the warehouse through KHO_NHAP and types 4 to 8 through
                // KHO_XUAT; the supplier queries at the end of this class use the same split.
                case 1:
                case 2:
                case 3:
                    return context.GIAO_DICH.Where(t => t.LOAI_GIAO_DICH == LOAI_GIAO_DICH_ID && t.KHO_NHAP == KhoID && EntityFunctions.TruncateTime(t.NGAY_TAO) >= EntityFunctions.TruncateTime(CurrentDate) && EntityFunctions.TruncateTime(t.NGAY_TAO) < EntityFunctions.TruncateTime(NextDate)).Count();
                case 4:
                case 5:
                case 6:
                case 7:
                case 8:
                    return context.GIAO_DICH.Where(t => t.LOAI_GIAO_DICH == LOAI_GIAO_DICH_ID && t.KHO_XUAT == KhoID && EntityFunctions.TruncateTime(t.NGAY_TAO) >= EntityFunctions.TruncateTime(CurrentDate) && EntityFunctions.TruncateTime(t.NGAY_TAO) < EntityFunctions.TruncateTime(NextDate)).Count();
                // Any other type id yields 0, so SinhMaPhieu would number such a document 001.
                default:
                    return 0;
            }
        }

        /// <summary>
        ///Hàm lấy ra giá trị tiếp theo của sequence giao dịch
        /// </summary>
        /// <returns></returns>
        public decimal GetNextSEQValue()
        {
            // Delegates to the base overload, passing the transaction sequence name.
            return GetNextSEQValue("GIAO_DICH_SEQ");
        }

        /// <summary>
        /// Hàm kiểm tra so sánh số lượng giao dịch
        /// </summary>
        /// <param name="loai_gd_id">loại giao dịch</param>
        /// <returns></returns>
        public int countSoGiaoDich(decimal loai_gd_id)
        {
            // Returns the next ordinal for today among transactions of this type across all
            // warehouses, judged by NGAY_GIAO_DICH. With 3 such rows today it returns 4.
            var first = DateTime.Today;
            // This is the last tick of today, so the inclusive upper bound covers the whole day
            // without reaching tomorrow's midnight.
            var last = DateTime.Today.AddDays(1).AddTicks(-1);
            var countA = context.GIAO_DICH.OrderByDescending(n => n.NGAY_GIAO_DICH).Where(a => a.NGAY_GIAO_DICH >= first && a.NGAY_GIAO_DICH <= last && a.LOAI_GIAO_DICH == loai_gd_id).Select(c => new { }).Count() + 1;
            return countA;
        }

        /// <summary>
        /// Lấy danh sách phiếu xuất cấp phát
        /// </summary>
        /// <param name="KHO_ID"></param>
        /// <returns></returns>
        public List<PhieuXuatKhoBO> GetDanhSachXuatCapPhat(decimal KHO_ID)
        {
            // Lists completed, active type-4 transactions whose receiving warehouse is KHO_ID,
            // newest first; the sorting happens in memory after loading. NGAY_GIAO_DICH and the
            // status are read with .Value, so both must be non-null for every matching row.
            List<PhieuXuatKhoBO> list = (from gd in context.GIAO_DICH
                                         join lgd in context.LOAI_GIAO_DICH on gd.LOAI_GIAO_DICH equals lgd.LOAI_GIAO_DICH_ID
                                         where gd.IS_ACTIVE == CommonConstantIsActive.IsActive && lgd.IS_ACTIVE == CommonConstantIsActive.IsActive
                                         && gd.TRANG_THAI_GIAO_DICH_ID == CommonConstantTrangThaiGiaoDich.HoanThanh
                                         && lgd.LOAI_GIAO_DICH_ID == 4
                                         && gd.KHO_NHAP == KHO_ID
                                         select new PhieuXuatKhoBO()
                                         {
                                             GiaoDichID = gd.GIAO_DICH_ID,
                                             MaPhieu = gd.MA_GIAO_DICH,
                                             LoaiPhieuXuat = lgd.TEN_LOAI_GIAO_DICH,
                                             NgayXuat = gd.NGAY_GIAO_DICH.Value,
                                             MaLoaiGiaoDich = lgd.MA_LOAI_GIAO_DICH,
                                             TrangThai = gd.TRANG_THAI_GIAO_DICH_ID.Value,
                                         }).ToList().OrderByDescending(c=>c.NgayXuat).ToList();
            return list;
        }

        /// <summary>
        /// Hàm lấy ra phiếu xuất từ ID
        /// </summary>
        /// <param name="PHIEU_XUAT_ID"></param>
        /// <param name="TYPE"></param>
        /// <returns></returns>
        public GIAO_DICH GetPhieuXuatByGDID(decimal PHIEU_XUAT_ID, int TYPE)
        {
            // Returns the transaction only if it matches the id, is active and completed, and has
            // an active type equal to TYPE; otherwise it returns null.
            return (from gd in context.GIAO_DICH
                    join lgd in context.LOAI_GIAO_DICH on gd.LOAI_GIAO_DICH equals lgd.LOAI_GIAO_DICH_ID
                    where gd.IS_ACTIVE == CommonConstantIsActive.IsActive && lgd.IS_ACTIVE == CommonConstantIsActive.IsActive
                    && gd.TRANG_THAI_GIAO_DICH_ID == CommonConstantTrangThaiGiaoDich.HoanThanh
                    && lgd.LOAI_GIAO_DICH_ID == TYPE
                    && gd.GIAO_DICH_ID == PHIEU_XUAT_ID
                    select gd).FirstOrDefault();
        }

        /// <summary>
        /// Hàm lấy ra danh sách phiếu xuất trả lại
        /// </summary>
        /// <param name="KHO_ID"></param>
        /// <returns></returns>
        public List<PhieuXuatKhoBO> GetDanhSachXuatTraLai(decimal KHO_ID)
        {
            // Same shape as GetDanhSachXuatCapPhat but for type 7, again keyed on the receiving
            // warehouse KHO_NHAP.
            List<PhieuXuatKhoBO> list = (from gd in context.GIAO_DICH
                                         join lgd in context.LOAI_GIAO_DICH on gd.LOAI_GIAO_DICH equals lgd.LOAI_GIAO_DICH_ID
                                         where gd.IS_ACTIVE == CommonConstantIsActive.IsActive && lgd.IS_ACTIVE == CommonConstantIsActive.IsActive
                                         && gd.TRANG_THAI_GIAO_DICH_ID == CommonConstantTrangThaiGiaoDich.HoanThanh
                                         && lgd.LOAI_GIAO_DICH_ID == 7
                                         && gd.KHO_NHAP == KHO_ID
                                         select new PhieuXuatKhoBO()
                                         {
                                             GiaoDichID = gd.GIAO_DICH_ID,
                                             MaPhieu = gd.MA_GIAO_DICH,
                                             LoaiPhieuXuat = lgd.TEN_LOAI_GIAO_DICH,
                                             NgayXuat = gd.NGAY_GIAO_DICH.Value,
                                             MaLoaiGiaoDich = lgd.MA_LOAI_GIAO_DICH,
                                             TrangThai = gd.TRANG_THAI_GIAO_DICH_ID.Value,
                                         }).ToList().OrderByDescending(c => c.NgayXuat).ToList();
            return list;
        }

        /// <summary>
        /// Returns active transactions where the warehouse is either the receiver or the issuer.
        /// </summary>
        public List<GIAO_DICH> GetListGiaoDichByKhoID(decimal KhoID)
        {
            List<GIAO_DICH> lst = context.GIAO_DICH.Where(gd => gd.IS_ACTIVE == CommonConstantIsActive.IsActive
                                            && (gd.KHO_NHAP == KhoID || gd.KHO_XUAT == KhoID)
                ).ToList();

            // An empty result comes back as null rather than an empty list, so callers must check
            // for null.
            if (lst != null && lst.Count > 0) { return lst; }
            return null;
        }

        /// <summary>
        /// Lấy mô tả của kiểu enum (phục vụ in biểu mẫu)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string GetEnumDescription(Enum value)
        {
            // Reads the DescriptionAttribute on the enum member named by value.ToString(), falling
            // back to that name. The value must be a single named member: an undefined or combined
            // value gives a name with no matching field, GetField returns null and the call
            // throws.
            System.ComponentModel.DescriptionAttribute[] attributes = (System.ComponentModel.DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
            return attributes.Length > 0 ? attributes[0].Description : value.ToString();
        }

        /// <summary>
        /// Hàm sinh mã phiếu
        /// </summary>
        /// <param name="LoaiPhieu">CommonConstantLoaiPhieu(Nhập, Xuất)</param>
        /// <param name="LoaiGiaoDich">Mã loại giao dịch</param>
        /// <param name="LoaiNhapXuat">CommonConstantLoaiNhapXuat(Nhập từ nhà cung cấp, Xuất chuyển kho...)</param>
        /// <param name="Coso">Cơ sở tiêm chủng</param>
        /// <param name="KhoID">Kho thực hiện giao dịch</param>
        /// <returns></returns>
        public string SinhMaPhieu(Enum LoaiPhieu, string LoaiGiaoDich, Enum LoaiNhapXuat, COSOTIEMCHUNG Coso, decimal KhoID)
        {
            // Builds a document code from five underscore-separated parts: the descriptions of
            // LoaiPhieu and LoaiNhapXuat, the facility code, today as yyMMdd, and a three-digit
            // sequence. With 4 transactions of this type already created today for the warehouse,
            // the last part is 005. Past 999 it simply grows to four digits.
            string maPhieuFormat = "{0}_{1}_{2}_{3}_{4}";

            // Without a facility the third part is empty, which leaves two adjacent underscores in
            // the code.
            string maCoSo = (Coso != null) ? Coso.MACOSO : string.Empty;

            // The type lookup shares this context. Its result is dereferenced without a null
            // check, so LoaiGiaoDich must be a known type code.
            LoaiGiaoDichBusiness loaiGDBus = new LoaiGiaoDichBusiness(this.context);
            LOAI_GIAO_DICH loaiGD = loaiGDBus.getLoaiGiaoDichByMa(LoaiGiaoDich);
            // Counting rows created today makes the sequence restart at 001 each day and advance
            // only as new rows are saved.
            int countGDInDay = GetCountGiaoDichToDay((int)loaiGD.LOAI_GIAO_DICH_ID, KhoID) + 1;
            // The yyMMdd part comes from the server clock, not from the transaction's own date.
            return string.Format(maPhieuFormat, GetEnumDescription(LoaiPhieu), GetEnumDescription(LoaiNhapXuat), maCoSo, DateTime.Now.ToString("yyMMdd"), countGDInDay.ToString("000"));
        }
        
        /// <summary>
        /// Returns the first positive count from KiemTraPhieuNhapDaDuocXuatChua over the receipt's
        /// active line items. It returns 0 when none of its lot identities appears in another
        /// transaction issued from the warehouse.
        /// </summary>
        public int CheckDieuKienXoaSuaPhieuNhapNCC(decimal GiaoDichId, DateTime NgayNhap, decimal KhoID, decimal CoSoID)
        {
            List<GIAO_DICH_VAT_TU> listGDVT = context.GIAO_DICH_VAT_TU.Where(gdvt => gdvt.GIAO_DICH_ID == GiaoDichId && gdvt.IS_ACTIVE == CommonConstantIsActive.IsActive).ToList();
            if (listGDVT != null)
            {
                foreach (var item in listGDVT)
                {
                    // VAT_TU_ID is cast from a nullable value, so each line item needs one.
                    int check = KiemTraPhieuNhapDaDuocXuatChua(KhoID, item.SO_LO, item.HAN_DUNG, item.NHA_SAN_XUAT_ID, (decimal)item.VAT_TU_ID, GiaoDichId);
                    if (check >0)
                        return check;
                }
            }
            return 0;
        }

        /// <summary>
        /// Counts active line items in other transactions issued from KhoID that carry the same lot
        /// identity: lot number, expiry day, manufacturer and item. A positive result means stock
        /// from this lot has already left the warehouse in another transaction.
        /// </summary>
        public int KiemTraPhieuNhapDaDuocXuatChua(decimal KhoID, string SoLo, DateTime? HanDung, decimal? NhaSanXuatID, decimal VatTuID, decimal GiaoDichID)
        {

            var parameters = new List<OracleParameter>();
            
            StringBuilder recommandSql = new StringBuilder();
            recommandSql.Append("select count(*) from GIAO_DICH_VAT_TU gdvt join GIAO_DICH gd on gd.GIAO_DICH_ID= gdvt.GIAO_DICH_ID ");
            recommandSql.Append(" where gd.KHO_XUAT=:pKHO_ID ");
            parameters.Add(new OracleParameter("pKHO_ID", KhoID));
            // A null or empty lot is matched with IS NULL, because comparing with = NULL in SQL
            // never matches. Expiry and manufacturer below follow the same rule.
            if (!String.IsNullOrEmpty(SoLo))
            {
                recommandSql.Append(" AND gdvt.SO_LO=:pSO_LO ");
                parameters.Add(new OracleParameter("pSO_LO", SoLo));
            }
            else
            {
                recommandSql.Append(" AND gdvt.SO_LO IS NULL ");
            }
            if (HanDung != null)
            {
                // The expiry is passed as a dd/MM/yyyy string and compared with the truncated
                // column, so only the calendar day has to agree.
                recommandSql.Append(" and trunc(gdvt.HAN_DUNG)= to_date(:pHAN_DUNG,'dd/mm/yyyy') ");                
                parameters.Add(new OracleParameter("pHAN_DUNG", HanDung.Value.ToString("dd/MM/yyyy")));
            }
            else
            {
                recommandSql.Append("AND gdvt.HAN_DUNG IS NULL ");
            }
            if (NhaSanXuatID != null)
            {
                recommandSql.Append("and gdvt.NHA_SAN_XUAT_ID=:pNHA_SAN_XUAT_ID ");
            }
            else
            {
                recommandSql.Append("AND gdvt.NHA_SAN_XUAT_ID IS NULL ");
            }
            recommandSql.Append("and gdvt.VAT_TU_ID=:pVAT_TU_ID ");
            recommandSql.Append("and gdvt.IS_ACTIVE=0 and gd.IS_ACTIVE=0 and gdvt.GIAO_DICH_ID != :pGIAO_DICH_ID");
            // The manufacturer parameter is added only after the text is complete, so the list
            // follows placeholder order: kho, lot, expiry, manufacturer, item, transaction.
            // ODP.NET binds by position unless BindByName is set, so keep this order when adding
            // conditions.
            if (NhaSanXuatID != null)
            {
                parameters.Add(new OracleParameter("pNHA_SAN_XUAT_ID", NhaSanXuatID));
            }
            parameters.Add(new OracleParameter("pVAT_TU_ID", VatTuID));
            parameters.Add(new OracleParameter("pGIAO_DICH_ID", GiaoDichID));
            // count(*) always yields one row, so FirstOrDefault returns the count itself.
            return context.Database.SqlQuery<int>(recommandSql.ToString(), parameters.ToArray()).FirstOrDefault();
        }

        /// <summary>
        /// Counts LICH_SU_TIEM_2 rows with TRANG_THAI_MUI_TIEM 2 that reference a KHO_VAT_TU row of
        /// this warehouse, through either VAT_TU_VACXIN_ID or vat_tu_dung_moi_id. The row must
        /// match the lot, expiry day, manufacturer and item, and only rows whose DOI_TUONG_2
        /// subject is active are included.
        /// </summary>
        public int KiemTraSoLoNhapDaDuocTiemChua(decimal KhoID, string SoLo, DateTime? HanDung, decimal? NhaSanXuatID, decimal VatTuID)
        {

            var parameters = new List<OracleParameter>();
            StringBuilder recommandSql = new StringBuilder();
            recommandSql.Append("select count(*) from  KHO_VAT_TU kvt ");
            recommandSql.Append(" join LICH_SU_TIEM_2 lst on (lst.VAT_TU_VACXIN_ID=kvt.KHO_VAT_TU_ID or lst.vat_tu_dung_moi_id = kvt.KHO_VAT_TU_ID) ");
            recommandSql.Append(" join DOI_TUONG_2 dt on dt.DOI_TUONG_2_ID = lst.DOI_TUONG_ID and dt.IS_ACTIVE = 0 ");
            recommandSql.Append(" where kvt.KHO_ID=:pKHO_ID ");
            parameters.Add(new OracleParameter("pKHO_ID", KhoID));
            recommandSql.Append(" and lst.TRANG_THAI_MUI_TIEM = :pTRANG_THAI_TIEM ");
            parameters.Add(new OracleParameter("pTRANG_THAI_TIEM", (short)2));
            // A null lot, expiry or manufacturer is matched with IS NULL, as in
            // KiemTraPhieuNhapDaDuocXuatChua.
            if (!String.IsNullOrEmpty(SoLo))
            {
                recommandSql.Append(" AND kvt.SO_LO = :pSO_LO ");
                parameters.Add(new OracleParameter("pSO_LO", SoLo));
            }
            else
            {
                recommandSql.Append(" AND kvt.SO_LO IS NULL ");
            }
            if (HanDung != null)
            {
                recommandSql.Append(" and trunc(kvt.HAN_DUNG)= to_date(:pHAN_DUNG,'dd/mm/yyyy') ");
                parameters.Add(new OracleParameter("pHAN_DUNG", HanDung.Value.ToString("dd/MM/yyyy")));
            }
            else
            {
                recommandSql.Append("AND kvt.HAN_DUNG IS NULL ");
            }
            if (NhaSanXuatID != null)
            {
                recommandSql.Append("and kvt.NHA_SAN_XUAT_ID=:pNHA_SAN_XUAT_ID ");
            }
            else
            {
                recommandSql.Append("AND kvt.NHA_SAN_XUAT_ID IS NULL ");
            }
            recommandSql.Append("and kvt.VAT_TU_ID=:pVAT_TU_ID ");
            recommandSql.Append("and lst.IS_ACTIVE=0 and kvt.IS_ACTIVE = 0");
            // Added after the text so that positional binding follows placeholder order: kho,
            // status, lot, expiry, manufacturer, item.
            if (NhaSanXuatID != null)
            {
                parameters.Add(new OracleParameter("pNHA_SAN_XUAT_ID", NhaSanXuatID));
            }
            parameters.Add(new OracleParameter("pVAT_TU_ID", VatTuID));
            return context.Database.SqlQuery<int>(recommandSql.ToString(), parameters.ToArray()).FirstOrDefault();
        }
        /// <summary>
        /// Returns one page of receipt-type transactions (HINH_THUC 0) of the given type received
        /// into KhoNhap, newest first. The optional filters are TuNgay and DenNgay as dd/MM/yyyy
        /// strings, MaPhieu as a code fragment, and KhoXuat, where -1 means any source warehouse.
        /// GetTongPhieuNhapByLoaiGD applies the same filters to count the total.
        /// </summary>
        public List<GiaoDichBO> GetDSPhieuNhapByLoaiGD(short LoaiGiaoDich, decimal KhoNhap, string TuNgay, string DenNgay, int PageNumber, int PageSize, string MaPhieu = "", int KhoXuat=-1)
        {
            var parameters = new List<OracleParameter>();

            StringBuilder recommandSql = new StringBuilder();
            recommandSql.Append("SELECT gd.GIAO_DICH_ID GiaoDichID, ");
            recommandSql.Append("  gd.MA_GIAO_DICH MaPhieu, ");
            recommandSql.Append("  ncc.TEN_NHA_CUNG_CAP NhaCungCap, ");
            recommandSql.Append("  lgd.TEN_LOAI_GIAO_DICH LoaiPhieuNhap, ");
            recommandSql.Append("  gd.NGAY_GIAO_DICH NgayNhap, ");
            recommandSql.Append("  gd.CAN_BO_NHAP NguoiNhap, ");
            recommandSql.Append("  gd.GHI_CHU GhiChu, ");
            recommandSql.Append("  lgd.MA_LOAI_GIAO_DICH MaLoaiGiaoDich, ");
            recommandSql.Append("  gd.LOAI_GIAO_DICH LoaiGiaoDichID, ");
            recommandSql.Append("  cs.TENCOSO, ");
            // A null source warehouse comes back as 0.
            recommandSql.Append("  CASE WHEN gd.KHO_XUAT IS NOT NULL THEN gd.KHO_XUAT ELSE 0 END AS KhoXuatID ");
            recommandSql.Append("FROM GIAO_DICH gd ");
            recommandSql.Append("JOIN LOAI_GIAO_DICH lgd ");
            recommandSql.Append("ON gd.LOAI_GIAO_DICH = lgd.LOAI_GIAO_DICH_ID ");
            recommandSql.Append("LEFT JOIN NHA_CUNG_CAP ncc ");
            recommandSql.Append("ON ncc.NHA_CUNG_CAP_ID = gd.NHA_CUNG_CAP_ID ");
            recommandSql.Append("AND ncc.IS_ACTIVE      =0 ");
            // The left join to the facility that manages the source warehouse supplies TENCOSO.
            // Receipts without an active source warehouse still appear, with that name empty.
            recommandSql.Append("LEFT JOIN ");
            recommandSql.Append("  (SELECT cstc.TENCOSO, ");
            recommandSql.Append("    k.KHO_ID ");
            recommandSql.Append("  FROM COSOTIEMCHUNG cstc ");
            recommandSql.Append("  JOIN KHO k ");
            recommandSql.Append("  ON cstc.COSO_ID      = k.CO_SO_QUAN_LY ");
            recommandSql.Append("  WHERE cstc.IS_ACTIVE = 0 ");
            recommandSql.Append("  AND k.IS_ACTIVE      = 0 ");
            recommandSql.Append("  ) cs ON cs.KHO_ID    = gd.KHO_XUAT ");
            // The soft-delete flags in this SQL are compared with the literal 0.
            recommandSql.Append("WHERE gd.IS_ACTIVE     = 0 ");
            recommandSql.Append("AND lgd.IS_ACTIVE      =0 ");
            recommandSql.Append("AND gd.KHO_NHAP        = :pKHO_NHAP ");
            parameters.Add(new OracleParameter("pKHO_NHAP", KhoNhap));

            if (!String.IsNullOrEmpty(TuNgay))
            {
                // The start day is inclusive from midnight. The end bound below adds one day to
                // the truncated date and uses <, so the whole end day is included.
                recommandSql.Append("AND gd.NGAY_GIAO_DICH >= TRUNC(to_date(:pTU_NGAY, 'DD/MM/YYYY')) ");
                parameters.Add(new OracleParameter("pTU_NGAY", TuNgay));
            }
            if (!String.IsNullOrEmpty(DenNgay))
            {
                recommandSql.Append("AND gd.NGAY_GIAO_DICH < TRUNC(to_date(:pDEN_NGAY, 'DD/MM/YYYY'))  + 1 ");
                parameters.Add(new OracleParameter("pDEN_NGAY", DenNgay));
            }

            recommandSql.Append("AND lgd.HINH_THUC      = 0 ");
            recommandSql.Append("AND gd.LOAI_GIAO_DICH  = :pLOAI_GIAO_DICH ");
            parameters.Add(new OracleParameter("pLOAI_GIAO_DICH", LoaiGiaoDich));

            if (!String.IsNullOrEmpty(MaPhieu))
            {
                // The fragment is trimmed, upper-cased and searched in MA_GIAO_DICH_EN with INSTR,
                // a plain substring test with no wildcard handling.
                recommandSql.Append("AND INSTR(gd.MA_GIAO_DICH_EN, :pMA_PHIEU) > 0 ");
                parameters.Add(new OracleParameter("pMA_PHIEU", MaPhieu.Trim().ToUpper()));
            }
            if (KhoXuat != -1)
            {
                recommandSql.Append(" AND gd.KHO_XUAT = :pKHO_XUAT ");
                parameters.Add(new OracleParameter("pKHO_XUAT", KhoXuat));
            }
            // The wrapper's ROWNUM is assigned to rows already in this order, which is why the
            // ordering sits inside and the row filter outside.
            recommandSql.Append("ORDER BY gd.NGAY_GIAO_DICH DESC");

            //Phân trang
            string sql = "SELECT * FROM (SELECT GD2.*, ROWNUM AS RowNo FROM (" + recommandSql.ToString() + ") GD2) GD3 WHERE RowNo >= " + ((PageNumber - 1) * PageSize + 1) + " AND RowNo <= " + (PageSize * PageNumber);

            // Rows are numbered from 1, and page N of size S keeps RowNo from (N-1)*S+1 to N*S, so
            // page 3 of 20 returns rows 41 to 60. The page bounds are written into the text as
            // integers, not bound as parameters.
            var result = context.Database.SqlQuery<GiaoDichBO>(sql, parameters.ToArray()).ToList();
            return result;
        }

        /// <summary>
        /// Total count for GetDSPhieuNhapByLoaiGD. The inner query repeats its joins and filters,
        /// so a change to one must be made to both or the total will not match the pages.
        /// </summary>
        public int GetTongPhieuNhapByLoaiGD(short LoaiGiaoDich, decimal KhoNhap, string TuNgay, string DenNgay, string MaPhieu = "", int KhoXuat = -1)
        {
            var parameters = new List<OracleParameter>();

            StringBuilder recommandSql = new StringBuilder();
            recommandSql.Append("SELECT Count(*) ");
            recommandSql.Append("FROM  (SELECT gd.GIAO_DICH_ID GiaoDichID, ");
            recommandSql.Append("  gd.MA_GIAO_DICH MaPhieu, ");
            recommandSql.Append("  ncc.TEN_NHA_CUNG_CAP NhaCungCap, ");
            recommandSql.Append("  lgd.TEN_LOAI_GIAO_DICH LoaiPhieuNhap, ");
            recommandSql.Append("  gd.NGAY_GIAO_DICH NgayNhap, ");
            recommandSql.Append("  gd.CAN_BO_NHAP NguoiNhap, ");
            recommandSql.Append("  gd.GHI_CHU GhiChu, ");
            recommandSql.Append("  lgd.MA_LOAI_GIAO_DICH MaLoaiGiaoDich, ");
            recommandSql.Append("  gd.LOAI_GIAO_DICH LoaiGiaoDichID, ");
            recommandSql.Append("  cs.TENCOSO, ");
            recommandSql.Append("  CASE WHEN gd.KHO_XUAT IS NOT NULL THEN gd.KHO_XUAT ELSE 0 END AS KhoXuatID ");
            recommandSql.Append("FROM GIAO_DICH gd ");
            recommandSql.Append("JOIN LOAI_GIAO_DICH lgd ");
            recommandSql.Append("ON gd.LOAI_GIAO_DICH = lgd.LOAI_GIAO_DICH_ID ");
            recommandSql.Append("LEFT JOIN NHA_CUNG_CAP ncc ");
            recommandSql.Append("ON ncc.NHA_CUNG_CAP_ID = gd.NHA_CUNG_CAP_ID ");
            recommandSql.Append("AND ncc.IS_ACTIVE      =0 ");
            recommandSql.Append("LEFT JOIN ");
            recommandSql.Append("  (SELECT cstc.TENCOSO, ");
            recommandSql.Append("    k.KHO_ID ");
            recommandSql.Append("  FROM COSOTIEMCHUNG cstc ");
            recommandSql.Append("  JOIN KHO k ");
            recommandSql.Append("  ON cstc.COSO_ID      = k.CO_SO_QUAN_LY ");
            recommandSql.Append("  WHERE cstc.IS_ACTIVE = 0 ");
            recommandSql.Append("  AND k.IS_ACTIVE      = 0 ");
            recommandSql.Append("  ) cs ON cs.KHO_ID    = gd.KHO_XUAT ");
            recommandSql.Append("WHERE gd.IS_ACTIVE     = 0 ");
            recommandSql.Append("AND lgd.IS_ACTIVE      =0 ");
            recommandSql.Append("AND gd.KHO_NHAP        = :pKHO_NHAP ");
            parameters.Add(new OracleParameter("pKHO_NHAP", KhoNhap));

            if (!String.IsNullOrEmpty(TuNgay))
            {
                recommandSql.Append("AND gd.NGAY_GIAO_DICH >= TRUNC(to_date(:pTU_NGAY, 'DD/MM/YYYY')) ");
                parameters.Add(new OracleParameter("pTU_NGAY", TuNgay));
            }
            if (!String.IsNullOrEmpty(DenNgay))
            {
                recommandSql.Append("AND gd.NGAY_GIAO_DICH < TRUNC(to_date(:pDEN_NGAY, 'DD/MM/YYYY'))  + 1 ");
                parameters.Add(new OracleParameter("pDEN_NGAY", DenNgay));
            }

            recommandSql.Append("AND lgd.HINH_THUC      = 0 ");
            recommandSql.Append("AND gd.LOAI_GIAO_DICH  = :pLOAI_GIAO_DICH ");
            parameters.Add(new OracleParameter("pLOAI_GIAO_DICH", LoaiGiaoDich));

            if (!String.IsNullOrEmpty(MaPhieu))
            {
                recommandSql.Append("AND INSTR(gd.MA_GIAO_DICH_EN, :pMA_PHIEU) > 0 ");
                parameters.Add(new OracleParameter("pMA_PHIEU", MaPhieu.Trim().ToUpper()));
            }
            if (KhoXuat != -1)
            {
                recommandSql.Append(" AND gd.KHO_XUAT = :pKHO_XUAT ");
                parameters.Add(new OracleParameter("pKHO_XUAT", KhoXuat));
            }
            // Closes the derived table; the ORDER BY inside it does not change the count.
            recommandSql.Append("ORDER BY gd.NGAY_GIAO_DICH DESC) ");

            return context.Database.SqlQuery<int>(recommandSql.ToString(), parameters.ToArray()).FirstOrDefault();
        }

        /// <summary>
        /// Prepares text for an Oracle LIKE. Null becomes "%", which matches everything. Otherwise
        /// the backslash is escaped first, so the escapes added for %, _, [ and ] are not doubled;
        /// the result then goes through ConvertToUnSign and is wrapped in %. For input the
        /// conversion leaves unchanged, "a_b" gives "%a\_b%". The backslashes act as escapes only
        /// if the query declares ESCAPE '\'.
        /// </summary>
        public string toOracleSearchLikeNameText(string searchText)
        {
            if (searchText == null)
            {
                return "%";
            }
            else
            {
                searchText = searchText.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_").Replace("[", "\\[").Replace("]", "\\]");
                searchText = CommonConvert.ConvertToUnSign(searchText);
                searchText = "%" + searchText + "%";
            }
            return searchText;
        }

        /// <summary>
        /// Builds the detail header for a receipt. It takes the receiving facility name via
        /// KHO_NHAP and, through NGUON_GIAO_DICH_ID, the code, date, issuing officer and issuing
        /// facility of the transaction the receipt came from. The receipt, its warehouse and its
        /// facility must be active, or null is returned.
        /// </summary>
        public ChiTietPhieuNhapBO GetChiTietPhieuNhap(decimal GiaoDichID)
        {
            var parameters = new List<OracleParameter>();
            
            StringBuilder recommandSql = new StringBuilder();
            recommandSql.Append("SELECT cstc.TENCOSO TEN_KHO_NHAP, ");
            recommandSql.Append("  gd.CAN_BO_NHAP TEN_NGUOI_NHAP, ");
            recommandSql.Append("  gd.NGAY_GIAO_DICH NGAY_NHAP, ");
            recommandSql.Append("  gd.MA_GIAO_DICH MA_GIAO_DICH, ");
            recommandSql.Append("  gd.GHI_CHU GHI_CHU, ");
            recommandSql.Append("  gd.GIAO_DICH_ID GIAO_DICH_ID, gd.KHO_NHAP KHO_NHAP_ID, lgd.MA_LOAI_GIAO_DICH MA_LOAI_GIAO_DICH, ");
            recommandSql.Append("  gdxuat.TEN_KHO_XUAT, ");
            recommandSql.Append("  gdxuat.TEN_NGUOI_XUAT, ");
            recommandSql.Append("  gdxuat.NGAY_XUAT, ");
            recommandSql.Append("  gdxuat.MA_GIAO_DICH_XUAT ");
            recommandSql.Append("FROM GIAO_DICH gd ");
            recommandSql.Append("JOIN LOAI_GIAO_DICH lgd ");
            recommandSql.Append("ON gd.LOAI_GIAO_DICH = lgd.LOAI_GIAO_DICH_ID ");
            recommandSql.Append("JOIN KHO kx ");
            recommandSql.Append("ON gd.KHO_NHAP = kx.KHO_ID ");
            recommandSql.Append("JOIN COSOTIEMCHUNG cstc ");
            recommandSql.Append("ON kx.CO_SO_QUAN_LY = cstc.COSO_ID ");
            recommandSql.Append("LEFT JOIN ");
            recommandSql.Append("  (SELECT gd.GIAO_DICH_ID GIAO_DICH_ID, ");
            recommandSql.Append("    cstc.TENCOSO TEN_KHO_XUAT, ");
            recommandSql.Append("    gd.CAN_BO_XUAT TEN_NGUOI_XUAT, ");
            recommandSql.Append("    gd.NGAY_GIAO_DICH NGAY_XUAT, ");
            recommandSql.Append("    gd.MA_GIAO_DICH MA_GIAO_DICH_XUAT ");
            recommandSql.Append("  FROM GIAO_DICH gd ");
            recommandSql.Append("  JOIN KHO kx ");
            recommandSql.Append("  ON gd.KHO_XUAT = kx.KHO_ID ");
            recommandSql.Append("  JOIN COSOTIEMCHUNG cstc ");
            recommandSql.Append("  ON kx.CO_SO_QUAN_LY = cstc.COSO_ID ");
            // The subquery resolves the issuing facility of any transaction, and the join on
            // NGUON_GIAO_DICH_ID picks the source one. As a left join with no IS_ACTIVE filter, it
            // leaves the source fields empty when there is no source, and an inactive source still
            // shows.
            recommandSql.Append("  ) gdxuat ON gdxuat.GIAO_DICH_ID = gd.NGUON_GIAO_DICH_ID ");
            recommandSql.Append("WHERE gd.GIAO_DICH_ID             = :pGIAO_DICH_ID ");
            recommandSql.Append("AND kx.IS_ACTIVE                  =0 ");
            recommandSql.Append("AND gd.IS_ACTIVE                  =0 ");
            recommandSql.Append("AND cstc.IS_ACTIVE                =0");
            parameters.Add(new OracleParameter("pGIAO_DICH_ID", GiaoDichID));

            var result = context.Database.SqlQuery<ChiTietPhieuNhapBO>(recommandSql.ToString(), parameters.ToArray()).FirstOrDefault();
            return result;
        }

        /// <summary>
        /// Builds the detail header for an issue. It covers the issuing facility through KHO_XUAT,
        /// that facility's parent name, the receiving facility name through KHO_NHAP as
        /// DON_VI_NHAN, and the status, type code, officer, date and note. It returns null unless
        /// the transaction, its issuing warehouse and its facility are active.
        /// </summary>
        public ChiTietPhieuXuatBO GetChiTietPhieuXuat(decimal GiaoDichID)
        {
            var parameters = new List<OracleParameter>();

            StringBuilder recommandSql = new StringBuilder();
            recommandSql.Append("SELECT ");
            // A scalar subquery looks up the parent facility's name through COSO_ID_CHA; it yields
            // null for a facility with no parent.
            recommandSql.Append("  (SELECT TENCOSO FROM COSOTIEMCHUNG WHERE COSO_ID = cstc.COSO_ID_CHA ");
            recommandSql.Append("  ) TEN_DON_VI_CHA, ");
            recommandSql.Append("  cstc.TENCOSO TEN_KHO_XUAT, ");
            recommandSql.Append("  gdxuat.DON_VI_NHAN DON_VI_NHAN, ");
            recommandSql.Append("  gd.TRANG_THAI_GIAO_DICH_ID TRANG_THAI_ID, ");
            recommandSql.Append("  lgd.MA_LOAI_GIAO_DICH MA_LOAI_GIAO_DICH, ");
            recommandSql.Append("  gd.KHO_XUAT KHO_XUAT_ID, ");
            recommandSql.Append("  gd.CAN_BO_XUAT NGUOI_XUAT, ");
            recommandSql.Append("  gd.NGAY_GIAO_DICH NGAY_XUAT, ");
            recommandSql.Append("  gd.MA_GIAO_DICH MA_GIAO_DICH, ");
            recommandSql.Append("  gd.GHI_CHU GHI_CHU, ");
            recommandSql.Append("  gd.GIAO_DICH_ID GIAO_DICH_ID ");
            recommandSql.Append("FROM GIAO_DICH gd ");
            recommandSql.Append("JOIN LOAI_GIAO_DICH lgd ");
            recommandSql.Append("ON gd.LOAI_GIAO_DICH = lgd.LOAI_GIAO_DICH_ID ");
            recommandSql.Append("JOIN KHO kx ");
            recommandSql.Append("ON gd.KHO_XUAT = kx.KHO_ID ");
            recommandSql.Append("JOIN COSOTIEMCHUNG cstc ");
            recommandSql.Append("ON kx.CO_SO_QUAN_LY = cstc.COSO_ID ");
            // This is a left join, so issues without a matching receiving warehouse still return,
            // with DON_VI_NHAN empty. No IS_ACTIVE check is applied on the receiving side.
            recommandSql.Append("LEFT JOIN ");
            recommandSql.Append("  (SELECT cstc.TENCOSO DON_VI_NHAN, ");
            recommandSql.Append("    kn.KHO_ID ");
            recommandSql.Append("  FROM KHO kn ");
            recommandSql.Append("  JOIN COSOTIEMCHUNG cstc ");
            recommandSql.Append("  ON kn.CO_SO_QUAN_LY       = cstc.COSO_ID ");
            recommandSql.Append("  ) gdxuat ON gdxuat.KHO_ID = gd.KHO_NHAP ");
            recommandSql.Append("WHERE gd.GIAO_DICH_ID       = :pGIAO_DICH_ID ");
            recommandSql.Append("AND kx.IS_ACTIVE            =0 ");
            recommandSql.Append("AND gd.IS_ACTIVE            =0 ");
            recommandSql.Append("AND cstc.IS_ACTIVE          =0");
            parameters.Add(new OracleParameter("pGIAO_DICH_ID", GiaoDichID));

            var result = context.Database.SqlQuery<ChiTietPhieuXuatBO>(recommandSql.ToString(), parameters.ToArray()).FirstOrDefault();
            return result;
        }

        /// <summary>
        /// Issue-side counterpart of GetDSPhieuNhapByLoaiGD: returns HINH_THUC 1 transactions of
        /// the given type leaving KhoXuat, paged the same way, where KhoNhan -1 means any
        /// destination. MaPhieu has no default here, but null or empty still turns that filter off.
        /// </summary>
        public List<GiaoDichBO> GetDSPhieuXuatByLoaiGD(short LoaiGiaoDich, decimal KhoXuat, string TuNgay, string DenNgay, int PageNumber, int PageSize, string MaPhieu,int KhoNhan = -1)
        {
            var parameters = new List<OracleParameter>();

            StringBuilder recommandSql = new StringBuilder();
            recommandSql.Append("SELECT gd.GIAO_DICH_ID GiaoDichID, ");
            recommandSql.Append("  gd.MA_GIAO_DICH MaPhieu, ");
            recommandSql.Append("  ncc.TEN_NHA_CUNG_CAP NhaCungCap, ");
            recommandSql.Append("  lgd.TEN_LOAI_GIAO_DICH LoaiPhieuNhap, ");
            recommandSql.Append("  gd.NGAY_GIAO_DICH NgayXuat, ");
            recommandSql.Append("  gd.CAN_BO_XUAT NguoiXuat, ");
            recommandSql.Append("  gd.GHI_CHU GhiChu, ");
            recommandSql.Append("  lgd.MA_LOAI_GIAO_DICH MaLoaiGiaoDich, ");
            recommandSql.Append("  gd.LOAI_GIAO_DICH LoaiGiaoDichID, ");
            // TrangThai is selected here but not in the count query, which only needs the number
            // of rows.
            recommandSql.Append("  gd.TRANG_THAI_GIAO_DICH_ID TrangThai, ");
            recommandSql.Append("  CASE WHEN gd.KHO_XUAT IS NOT NULL THEN gd.KHO_XUAT ELSE 0 END AS KhoXuatID ");
            recommandSql.Append("FROM GIAO_DICH gd ");
            recommandSql.Append("JOIN LOAI_GIAO_DICH lgd  ON gd.LOAI_GIAO_DICH = lgd.LOAI_GIAO_DICH_ID ");
            recommandSql.Append("LEFT JOIN NHA_CUNG_CAP ncc  ON ncc.NHA_CUNG_CAP_ID = gd.NHA_CUNG_CAP_ID  AND ncc.IS_ACTIVE      = 0 ");
            recommandSql.Append("WHERE gd.IS_ACTIVE     = 0 ");
            recommandSql.Append("AND lgd.IS_ACTIVE      =0 ");
            recommandSql.Append("AND gd.KHO_XUAT        = :pKHO_XUAT ");
            parameters.Add(new OracleParameter("pKHO_XUAT", KhoXuat));

            if (!String.IsNullOrEmpty(TuNgay))
            {
                recommandSql.Append("AND gd.NGAY_GIAO_DICH >= TRUNC(to_date(:pTU_NGAY, 'DD/MM/YYYY')) ");
                parameters.Add(new OracleParameter("pTU_NGAY", TuNgay));
            }
            if (!String.IsNullOrEmpty(DenNgay))
            {
                recommandSql.Append("AND gd.NGAY_GIAO_DICH < TRUNC(to_date(:pDEN_NGAY, 'DD/MM/YYYY'))  + 1 ");
                parameters.Add(new OracleParameter("pDEN_NGAY", DenNgay));
            }

            recommandSql.Append("AND lgd.HINH_THUC      = 1 ");
            recommandSql.Append("AND gd.LOAI_GIAO_DICH  = :pLOAI_GIAO_DICH ");
            parameters.Add(new OracleParameter("pLOAI_GIAO_DICH", LoaiGiaoDich));

            if (!String.IsNullOrEmpty(MaPhieu))
            {
                recommandSql.Append("AND INSTR(gd.MA_GIAO_DICH_EN, :pMA_PHIEU) > 0 ");
                parameters.Add(new OracleParameter("pMA_PHIEU", MaPhieu.Trim().ToUpper()));
            }
            if (KhoNhan != -1)
            {
                recommandSql.Append(" AND gd.KHO_NHAP = :pKHO_NHAN ");
                parameters.Add(new OracleParameter("pKHO_NHAN", KhoNhan));
            }
            recommandSql.Append("ORDER BY gd.NGAY_GIAO_DICH DESC");

            //Phân trang
            string sql = "SELECT * FROM (SELECT GD2.*, ROWNUM AS RowNo FROM (" + recommandSql.ToString() + ") GD2) GD3 WHERE RowNo >= " + ((PageNumber - 1) * PageSize + 1) + " AND RowNo <= " + (PageSize * PageNumber);

            // Uses the same RowNo window as the receipt list: rows (PageNumber-1)*PageSize+1
            // through PageNumber*PageSize.
            var result = context.Database.SqlQuery<GiaoDichBO>(sql, parameters.ToArray()).ToList();
            return result;
        }

        /// <summary>
        /// Total count for GetDSPhieuXuatByLoaiGD with the same joins and filters; keep the two in
        /// step.
        /// </summary>
        public int GetTongPhieuXuatByLoaiGD(short LoaiGiaoDich, decimal KhoXuat, string TuNgay, string DenNgay, string MaPhieu,int KhoNhan = -1)
        {
            var parameters = new List<OracleParameter>();

            StringBuilder recommandSql = new StringBuilder();
            recommandSql.Append("SELECT Count(*) ");
            recommandSql.Append("FROM  (SELECT gd.GIAO_DICH_ID GiaoDichID, ");
            recommandSql.Append("  gd.MA_GIAO_DICH MaPhieu, ");
            recommandSql.Append("  ncc.TEN_NHA_CUNG_CAP NhaCungCap, ");
            recommandSql.Append("  lgd.TEN_LOAI_GIAO_DICH LoaiPhieuNhap, ");
            recommandSql.Append("  gd.NGAY_GIAO_DICH NgayXuat, ");
            recommandSql.Append("  gd.CAN_BO_XUAT NguoiXuat, ");
            recommandSql.Append("  gd.GHI_CHU GhiChu, ");
            recommandSql.Append("  lgd.MA_LOAI_GIAO_DICH MaLoaiGiaoDich, ");
            recommandSql.Append("  gd.LOAI_GIAO_DICH LoaiGiaoDichID, ");
            recommandSql.Append("  CASE WHEN gd.KHO_XUAT IS NOT NULL THEN gd.KHO_XUAT ELSE 0 END AS KhoXuatID ");
            recommandSql.Append("FROM GIAO_DICH gd ");
            recommandSql.Append("JOIN LOAI_GIAO_DICH lgd  ON gd.LOAI_GIAO_DICH = lgd.LOAI_GIAO_DICH_ID ");
            recommandSql.Append("LEFT JOIN NHA_CUNG_CAP ncc  ON ncc.NHA_CUNG_CAP_ID = gd.NHA_CUNG_CAP_ID  AND ncc.IS_ACTIVE      = 0 ");
            recommandSql.Append("WHERE gd.IS_ACTIVE     = 0 ");
            recommandSql.Append("AND lgd.IS_ACTIVE      =0 ");
            recommandSql.Append("AND gd.KHO_XUAT        = :pKHO_XUAT ");
            parameters.Add(new OracleParameter("pKHO_XUAT", KhoXuat));

            if (!String.IsNullOrEmpty(TuNgay))
            {
                recommandSql.Append("AND gd.NGAY_GIAO_DICH >= TRUNC(to_date(:pTU_NGAY, 'DD/MM/YYYY')) ");
                parameters.Add(new OracleParameter("pTU_NGAY", TuNgay));
            }
            if (!String.IsNullOrEmpty(DenNgay))
            {
                recommandSql.Append("AND gd.NGAY_GIAO_DICH < TRUNC(to_date(:pDEN_NGAY, 'DD/MM/YYYY'))  + 1 ");
                parameters.Add(new OracleParameter("pDEN_NGAY", DenNgay));
            }

            recommandSql.Append("AND lgd.HINH_THUC      = 1 ");
            recommandSql.Append("AND gd.LOAI_GIAO_DICH  = :pLOAI_GIAO_DICH ");
            parameters.Add(new OracleParameter("pLOAI_GIAO_DICH", LoaiGiaoDich));

            if (!String.IsNullOrEmpty(MaPhieu))
            {
                recommandSql.Append("AND INSTR(gd.MA_GIAO_DICH_EN, :pMA_PHIEU) > 0 ");
                parameters.Add(new OracleParameter("pMA_PHIEU", MaPhieu.Trim().ToUpper()));
            }
            if (KhoNhan != -1)
            {
                recommandSql.Append(" AND gd.KHO_NHAP = :pKHO_NHAN ");
                parameters.Add(new OracleParameter("pKHO_NHAN", KhoNhan));
            }
            recommandSql.Append("ORDER BY gd.NGAY_GIAO_DICH DESC) ");

            return context.Database.SqlQuery<int>(recommandSql.ToString(), parameters.ToArray()).FirstOrDefault();
        }

        /// <summary>
        /// Returns the basic header of an active transaction, with its type code, both warehouse
        /// ids and NGUON_GIAO_DICH_ID, or null. Unlike the list queries, it does not check the
        /// type's IS_ACTIVE.
        /// </summary>
        public ThongTinPhieuNhapXuatBO GetThongTinGiaoDich(decimal GiaoDichID)
        {
            var parameters = new List<OracleParameter>();

            StringBuilder recommandSql = new StringBuilder();
            recommandSql.Append("SELECT ");
            recommandSql.Append("  lgd.MA_LOAI_GIAO_DICH MA_LOAI_GIAO_DICH, ");
            recommandSql.Append("  gd.KHO_XUAT KHO_XUAT, gd.KHO_NHAP KHO_NHAP, ");
            recommandSql.Append("  gd.GIAO_DICH_ID GIAO_DICH_ID, gd.NGUOI_XUAT, gd.NGAY_GIAO_DICH, ");
            recommandSql.Append("  gd.MA_GIAO_DICH, gd.GHI_CHU, gd.CAN_BO_XUAT, gd.NGUON_GIAO_DICH_ID ");
            recommandSql.Append("FROM GIAO_DICH gd ");
            recommandSql.Append("JOIN LOAI_GIAO_DICH lgd ");
            recommandSql.Append("ON gd.LOAI_GIAO_DICH = lgd.LOAI_GIAO_DICH_ID ");
            recommandSql.Append("WHERE gd.GIAO_DICH_ID       = :pGIAO_DICH_ID ");
            recommandSql.Append("AND gd.IS_ACTIVE = 0 ");
            parameters.Add(new OracleParameter("pGIAO_DICH_ID", GiaoDichID));

            return context.Database.SqlQuery<ThongTinPhieuNhapXuatBO>(recommandSql.ToString(), parameters.ToArray()).FirstOrDefault();
        }

        /// <summary>
        /// Returns the earliest transaction date among active receipts (types 1 to 3) into the
        /// warehouse, skipping dates in years up to 2000. MIN over no rows returns one NULL row, so
        /// the result is null when the warehouse has no receipts.
        /// </summary>
        public DateTime? GetNgayGiaoDichNhoNhat(decimal KhoID)
        {
            var parameters = new List<OracleParameter>();

            string recommandSql = @"select MIN(NGAY_GIAO_DICH)
                        from GIAO_DICH 
                        where KHO_NHAP =:KHO_ID and  IS_ACTIVE = 0 AND  loai_giao_dich IN (1, 2, 3) and EXTRACT(YEAR FROM NGAY_GIAO_DICH) > 2000";
            parameters.Add(new OracleParameter("KHO_ID", KhoID));
            return context.Database.SqlQuery<DateTime?>(recommandSql, parameters.ToArray()).FirstOrDefault();
        }

        /// <summary>
        /// Lists the active line items of one lot and item that touch the warehouse: receipts into
        /// it (types 1 to 3) or issues out of it (types 4 to 8). Each line carries its supplier
        /// name from a left join and its date as a dd/MM/yyyy string. UpdateNhaCungCapCuaVatTu
        /// rewrites the supplier on exactly this set.
        /// </summary>
        public List<ThongTinNhaCungCapBO> KiemTraCacNhaCungCapCuaVatTu(decimal KhoId, string SoLo, int VatTuId)
        {
            var parameters = new List<OracleParameter>();

            string recommandSql = @"select gd.ma_giao_dich MaPhieu, TO_CHAR(gd.ngay_giao_dich, 'DD/MM/YYYY') NgayGiaoDich, gd.loai_giao_dich LoaiGiaoDich, gdvt.GIAO_DICH_VAT_TU_ID GiaoDichVatTuId, 
                        gdvt.so_lo SoLo, gdvt.so_luong SoLuong, gdvt.NHA_CUNG_CAP_ID NhaCungCapId, ncc.TEN_NHA_CUNG_CAP TenNhaCungCap
                        from giao_dich gd
                        join giao_dich_vat_tu gdvt on gd.giao_Dich_id = gdvt.giao_dich_id
                        left join NHA_CUNG_CAP ncc on ncc.NHA_CUNG_CAP_ID = gdvt.NHA_CUNG_CAP_ID
                        where 
                        so_lo = :soLo and vat_tu_id = :vatTuId and 
                        gd.is_Active = 0 and gdvt.is_Active = 0
                        and ((gd.kho_nhap = :khoId1 and gd.loai_giao_dich in (1, 2, 3)) or (gd.kho_xuat = :khoId2 and gd.loai_giao_dich in (4, 5, 6, 7, 8)))";
            parameters.Add(new OracleParameter("soLo", SoLo));
            parameters.Add(new OracleParameter("vatTuId", VatTuId));
            // The warehouse id is bound twice under two names because it appears twice in the
            // text; with positional binding each placeholder needs its own entry, in order.
            parameters.Add(new OracleParameter("khoId1", KhoId));
            parameters.Add(new OracleParameter("khoId2", KhoId));
            return context.Database.SqlQuery<ThongTinNhaCungCapBO>(recommandSql, parameters.ToArray()).ToList();
        }

        /// <summary>
        /// Reassigns the supplier of one lot and item in the warehouse, first on its KHO_CHI_TIET
        /// rows and then on the line items that KiemTraCacNhaCungCapCuaVatTu lists, both inside one
        /// transaction. Returns an empty string on success or a message on failure, and throws
        /// nothing.
        /// </summary>
        public string UpdateNhaCungCapCuaVatTu(decimal KhoId, string SoLo, int VatTuId, int? NhaCungCapId)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    var parameters = new List<OracleParameter>();

                    string recommandSql = @"update kho_chi_tiet set nha_cung_cap_id = :nhaCungCapId
                    where kho_id = :khoId and so_lo = :soLo and vat_tu_id = :vatTuId";
                    parameters.Add(new OracleParameter("nhaCungCapId", NhaCungCapId));
                    parameters.Add(new OracleParameter("khoId", KhoId));
                    parameters.Add(new OracleParameter("soLo", SoLo));
                    parameters.Add(new OracleParameter("vatTuId", VatTuId));
                    var result = context.Database.ExecuteSqlCommand(recommandSql, parameters.ToArray());
                    // If no stock rows were updated, the transaction is rolled back and the method
                    // stops before any line items are touched.
                    if (result == 0)
                    {
                        transaction.Rollback();
                        return "Không thể cập nhật nhà cung cấp Kho vật tư. Vui lòng thử lại sau.";
                    }

                    // The inner select repeats the KiemTraCacNhaCungCapCuaVatTu query, so the
                    // updated set is the same set that query lists.
                    recommandSql = @"update giao_dich_Vat_tu set nha_cung_cap_id = :nhaCungCapId where giao_dich_vat_tu_id in (select giao_dich_vat_tu_id from (
                    select gd.ma_giao_dich, gd.ngay_giao_dich, gd.loai_giao_dich, gdvt.GIAO_DICH_VAT_TU_ID, gdvt.so_lo, gdvt.so_luong, gdvt.NHA_CUNG_CAP_ID, ncc.TEN_NHA_CUNG_CAP
                    from giao_dich gd
                    join giao_dich_vat_tu gdvt on gd.giao_Dich_id = gdvt.giao_dich_id
                    left join NHA_CUNG_CAP ncc on ncc.NHA_CUNG_CAP_ID = gdvt.NHA_CUNG_CAP_ID
                    where 
                    so_lo = :soLo and vat_tu_id = :vatTuId and 
                    gd.is_Active = 0 and gdvt.is_Active = 0
                    and ((gd.kho_nhap = :khoId1 and gd.loai_giao_dich in (1, 2, 3)) or (gd.kho_xuat = :khoId2 and gd.loai_giao_dich in (4, 5, 6, 7, 8)))
                    ))";
                    // The list is rebuilt because this statement has different placeholders in a
                    // different order.
                    parameters.Clear();
                    parameters.Add(new OracleParameter("nhaCungCapId", NhaCungCapId));
                    parameters.Add(new OracleParameter("soLo", SoLo));
                    parameters.Add(new OracleParameter("vatTuId", VatTuId));
                    parameters.Add(new OracleParameter("khoId1", KhoId));
                    parameters.Add(new OracleParameter("khoId2", KhoId));
                    result = context.Database.ExecuteSqlCommand(recommandSql, parameters.ToArray());
                    // Rolling back here also undoes the KHO_CHI_TIET update, so the two tables
                    // stay consistent.
                    if (result == 0)
                    {
                        transaction.Rollback();
                        return "Không thể cập nhật nhà cung cấp giao dịch vật tư. Vui lòng thử lại sau.";
                    }
                    transaction.Commit();
                }
                catch (Exception exc)
                {
                    // Any error rolls back both updates and returns the exception's message to the
                    // caller.
                    transaction.Rollback();
                    return exc.Message;
                }
            }            
            // An empty string signals success.
            return string.Empty;
        }
    }
}
