/*
 * Builds and stores monthly opening-stock snapshots for each warehouse. A snapshot is one
 * TON_DAU_KY header, dated on day 1 of its month, plus TON_DAU_KY_CHI_TIET lines keyed by
 * material, manufacturer, lot and expiry. The update methods take the previous month's opening
 * lines and merge that month's transaction lines into them: matching lines have their quantities
 * added, and price, source and supplier are copied from the record GetGDVTGanNhatByParams returns.
 * The merged lines are then written as the lines of the requested month. Each writing method opens
 * a transaction on context.Database, saves the header before its lines because every line needs
 * the header ID, and then commits, or rolls back and rethrows.
 */
using DAL.Repository;
using Model.TCMR;
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using Z.EntityFramework.Plus;

namespace Business.Business
{
    /// <summary>
    /// The helper business objects used below are created on each call from the inherited context
    /// field, while queries through All and Save go through the repository set in the constructor.
    /// </summary>
    public class TonDauKyBusiness : GenericBussiness<TON_DAU_KY>
    {
        /// <param name="context"></param>
        public TonDauKyBusiness(Entities context = null) : base(null)
        {
            repository = new GenericRepository<TON_DAU_KY>(context);
        }

        /// <summary>
        /// Phương thức lưu dữ liệu
        /// </summary>
        /// <param name="TonDauKy">Dữ liệu đối tượng</param>
        /// <returns>ID của đối tượng (có bổ sung ID nếu là thêm mới)</returns>
        public decimal Save(TON_DAU_KY TonDauKy)
        {
            try
            {
                // An ID of 0 marks an entity not yet stored. The single repository.Save after
                // either branch persists the change, and the returned ID is read from the entity
                // afterwards.
                if (TonDauKy.TON_DAU_KY_ID == 0)
                {
                    this.repository.Insert(TonDauKy);
                }
                else
                {
                    this.repository.Update(TonDauKy);
                }
                this.repository.Save();
                return TonDauKy.TON_DAU_KY_ID;
            }
            catch (Exception ex)
            {
                // Rewrapping keeps only the message, so callers lose the original exception type,
                // inner exception and stack trace.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Lấy tồn đầu kỳ theo kho
        /// </summary>
        /// <param name="KhoID">Id kho</param>
        /// <param name="Thang">Tháng</param>
        /// <param name="Nam">Năm</param>
        /// <returns> Model.TCMR.TON_DAU_KY</returns>
        public TON_DAU_KY GetByParams(decimal KhoID, int Thang, int Nam)
        {
            // Only the month and year of NGAY_CHOT are compared, so any day in the month matches.
            // If several headers exist for one warehouse and month, the first one is returned, and
            // null is returned when there are none.
            return All.Where(o => o.KHO_ID == KhoID && o.NGAY_CHOT.Month == Thang && o.NGAY_CHOT.Year == Nam).FirstOrDefault();
        }

        public void CapNhatDuLieuTonDauKy(DateTime NgayGiaoDich, decimal NguoiCapNhat = -1)
        {
            // The month holding NgayGiaoDich is bounded by its first day here and its last day on
            // the next line. A date in month 2 gives day 1 of month 2, and day 1 of month 3 minus
            // one day, which is day 28 or 29.
            DateTime FromDate = new DateTime(NgayGiaoDich.Year, NgayGiaoDich.Month, 1);
            DateTime ToDate = FromDate.AddMonths(1).AddDays(-1);
            GiaoDichVatTuBusiness
                    gdvtBussiness = new GiaoDichVatTuBusiness(context);
            KhoBusiness
                    khoBusiness = new KhoBusiness(context);
            TonDauKyChiTietBusiness
                    tdkctBusiness = new TonDauKyChiTietBusiness
                        (context);

            // Only warehouses returned by GetDsKhoDaCoGiaoDich get a snapshot; others are left
            // untouched.
            List<KHO> dsKho = khoBusiness.GetDsKhoDaCoGiaoDich();
            // One transaction spans every warehouse, so a failure on any of them undoes the writes
            // made for all of them in this call.
            using (var dbContextTransaction = context.Database.BeginTransaction())
            {
                try
                {
                    foreach (KHO kho in dsKho)
                    {
                        // The header is reused if one already exists for this month, which makes a
                        // rerun update the same header instead of adding a second one.
                        TON_DAU_KY td = this.GetByParams(kho.KHO_ID, FromDate.Month, FromDate.Year);
                        if (td == null)
                        {
                            td = new TON_DAU_KY();
                            td.KHO_ID = kho.KHO_ID;
                            td.NGAY_CHOT = FromDate;
                            td.NGAY_TAO = DateTime.Now;
                            // A non-positive NguoiCapNhat, including the default -1, leaves the
                            // creator empty on the header.
                            td.NGUOI_TAO = NguoiCapNhat > 0 ? (decimal?)NguoiCapNhat : null;
                        }
                        else
                        {
                            td.NGAY_SUA = DateTime.Now;
                            td.NGUOI_SUA = NguoiCapNhat > 0 ? (decimal?)NguoiCapNhat : null;
                        }

                        // The header is saved first, because its ID is the foreign key for every
                        // detail line written below.
                        decimal TonDauKyID = this.Save(td);
                        // The previous period runs from day 1 to the last day of the month before.
                        // For month 1, AddMonths(-1) moves to month 12 of the prior year.
                        DateTime FromDateKyTruoc = FromDate.AddMonths(-1);
                        DateTime ToDateKyTruoc = FromDateKyTruoc.AddMonths(1).AddDays(-1);

                        // The previous month's opening lines are the starting balance, and that
                        // month's transaction lines are merged into them below.
                        List<TON_DAU_KY_CHI_TIET> dsTonDauKyChiTiet =
                            tdkctBusiness.LayDsVatTuTonChiTiet(kho.KHO_ID, FromDateKyTruoc);
                        List<TON_DAU_KY_CHI_TIET> dsGiaoDich =
                            tdkctBusiness.GetByGiaoDichTrongThang
                            (kho.KHO_ID, FromDateKyTruoc.ToString("dd/MM/yyyy"), ToDateKyTruoc.ToString("dd/MM/yyyy"));

                        if (dsGiaoDich != null && dsGiaoDich.Count > 0)
                        {
                            foreach (TON_DAU_KY_CHI_TIET vatTuGiaoDich in dsGiaoDich)
                            {
                                // Each transaction line is enriched with price, source and
                                // supplier from the record found for the same warehouse, material,
                                // lot, expiry and manufacturer. When nothing is found, the line
                                // keeps its own values.
                                GIAO_DICH_VAT_TU gdvtVatTu = gdvtBussiness.GetGDVTGanNhatByParams(kho.KHO_ID, vatTuGiaoDich.VAT_TU_ID, vatTuGiaoDich.SO_LO,
                                    vatTuGiaoDich.HAN_DUNG, vatTuGiaoDich.NHA_SAN_XUAT_ID.HasValue ? (decimal)vatTuGiaoDich.NHA_SAN_XUAT_ID : (decimal?)null);
                                if (gdvtVatTu != null)
                                {
                                    vatTuGiaoDich.DON_GIA = gdvtVatTu.DON_GIA;
                                    vatTuGiaoDich.NGUON_CUNG_CAP_ID = gdvtVatTu.NGUON_CUNG_CAP_ID;
                                    vatTuGiaoDich.NHA_CUNG_CAP_ID = gdvtVatTu.NHA_CUNG_CAP_ID != null ? (int?)gdvtVatTu.NHA_CUNG_CAP_ID : null;
                                }

                                // The merge only runs when a previous balance list exists.
                                // Otherwise the enriched transaction lines become the result at
                                // the null check below.
                                if (dsTonDauKyChiTiet != null)
                                {
                                    TON_DAU_KY_CHI_TIET tonDauKyChiTiet = dsTonDauKyChiTiet.Find(
                                        delegate(TON_DAU_KY_CHI_TIET x)
                                        {
                                            // The && binds tighter than ||, so the lot test is
                                            // (transaction lot non-empty and equal) or (balance
                                            // lot null), and a balance line with no lot or no
                                            // expiry matches any transaction lot or expiry. For
                                            // example, a transaction with lot "X" matches a
                                            // balance line with lot "X" or null, but not one with
                                            // lot "Y". A transaction with an empty lot matches
                                            // only balance lines with a null lot. Manufacturer
                                            // must be equal, with null equal to null.
                                            return x.VAT_TU_ID == vatTuGiaoDich.VAT_TU_ID && (!String.IsNullOrEmpty(vatTuGiaoDich.SO_LO) && x.SO_LO == vatTuGiaoDich.SO_LO || x.SO_LO == null) &&
                                            x.NHA_SAN_XUAT_ID == vatTuGiaoDich.NHA_SAN_XUAT_ID && ((x.HAN_DUNG != null && x.HAN_DUNG == vatTuGiaoDich.HAN_DUNG) || x.HAN_DUNG == null);
                                        });

                                    if (tonDauKyChiTiet != null)
                                    {
                                        int dsIndex = dsTonDauKyChiTiet.IndexOf(tonDauKyChiTiet);
                                        // The quantities are summed, for example a balance of 10
                                        // and a transaction quantity of 4 give 14. The price,
                                        // source and supplier are then taken from the transaction
                                        // line.
                                        dsTonDauKyChiTiet[dsIndex].SO_LUONG =
                                            vatTuGiaoDich.SO_LUONG
                                            +
                                            dsTonDauKyChiTiet[dsIndex].SO_LUONG;

                                        dsTonDauKyChiTiet[dsIndex].DON_GIA = vatTuGiaoDich.DON_GIA;

                                        dsTonDauKyChiTiet[dsIndex].NGUON_CUNG_CAP_ID = vatTuGiaoDich.NGUON_CUNG_CAP_ID;
                                        dsTonDauKyChiTiet[dsIndex].NHA_CUNG_CAP_ID = vatTuGiaoDich.NHA_CUNG_CAP_ID;
                                    }
                                    else
                                    {
                                        //Thêm chi tiết từ giao dịch
                                        dsTonDauKyChiTiet.Add(vatTuGiaoDich);
                                    }
                                }
                            }
                        }

                        // If no previous balance exists, the month's transaction lines stand alone
                        // as the new opening lines.
                        if (dsTonDauKyChiTiet == null)
                            dsTonDauKyChiTiet = dsGiaoDich;


                        foreach (TON_DAU_KY_CHI_TIET item in dsTonDauKyChiTiet)
                        {
                            // An existing detail line for the same header, warehouse, material,
                            // manufacturer, lot and expiry is reused. Its fields are overwritten,
                            // not added to, so a rerun for the same month rewrites the same rows
                            // rather than doubling quantities.
                            TON_DAU_KY_CHI_TIET ct =
                                tdkctBusiness.GetByParams(TonDauKyID, kho.KHO_ID, item.VAT_TU_ID, item.NHA_SAN_XUAT_ID.HasValue ? (decimal)item.NHA_SAN_XUAT_ID : (decimal?)null, item.SO_LO, item.HAN_DUNG);

                            if (ct == null)
                            {
                                ct = new TON_DAU_KY_CHI_TIET();
                                // Unlike the header, detail lines store NguoiCapNhat as given, so
                                // the default -1 is written as is.
                                ct.NGUOI_TAO = NguoiCapNhat;
                                ct.NGAY_TAO = DateTime.Now;
                            }
                            else
                            {
                                ct.NGUOI_SUA = NguoiCapNhat;
                                ct.NGAY_SUA = DateTime.Now;
                            }

                            ct.TON_DAU_KY_ID = TonDauKyID;
                            ct.VAT_TU_ID = item.VAT_TU_ID;
                            ct.SO_LUONG = item.SO_LUONG;
                            ct.SO_LO = item.SO_LO;
                            ct.NHA_SAN_XUAT_ID = item.NHA_SAN_XUAT_ID;
                            ct.KHO_ID = kho.KHO_ID;
                            ct.HAN_DUNG = item.HAN_DUNG;
                            ct.DON_GIA = item.DON_GIA;
                            // An ID still 0 means no stored line was found, so the line is added;
                            // otherwise the loaded line is saved.
                            if (ct.TON_DAU_KY_CHI_TIET_ID == 0)
                                tdkctBusiness.ThemMoi(ct);
                            else
                                tdkctBusiness.Save(ct);
                        }
                    }

                    dbContextTransaction.Commit();
                }
                catch (Exception ex)
                {
                    // Any error rolls back all work and is rethrown to the caller.
                    dbContextTransaction.Rollback();
                    // A bare throw rethrows the original exception with its stack trace, unlike
                    // the rewrapping in Save.
                    throw;
                }
            }
        }

        /// <summary>
        /// This method does the same as CapNhatDuLieuTonDauKy, but for one warehouse, whether or
        /// not it has transactions, and it delegates the merge to SoLieuTonTrongKhoangThoiGian.
        /// </summary>
        public void CapNhatDuLieuTonDauKyTaiKho(DateTime NgayGiaoDich, decimal KhoID, decimal NguoiCapNhat = -1)
        {
            DateTime FromDate = new DateTime(NgayGiaoDich.Year, NgayGiaoDich.Month, 1);
            DateTime ToDate = FromDate.AddMonths(1).AddDays(-1);
            GiaoDichVatTuBusiness
                    gdvtBussiness = new GiaoDichVatTuBusiness(context);
            TonDauKyChiTietBusiness
                    tdkctBusiness = new TonDauKyChiTietBusiness
                        (context);

            using (var dbContextTransaction = context.Database.BeginTransaction())
            {
                try
                {
                    TON_DAU_KY td = this.GetByParams(KhoID, FromDate.Month, FromDate.Year);
                    if (td == null)
                    {
                        td = new TON_DAU_KY();
                        td.KHO_ID = KhoID;
                        td.NGAY_CHOT = FromDate;
                        td.NGAY_TAO = DateTime.Now;
                        td.NGUOI_TAO = NguoiCapNhat > 0 ? (decimal?)NguoiCapNhat : null;
                    }
                    else
                    {
                        td.NGAY_SUA = DateTime.Now;
                        td.NGUOI_SUA = NguoiCapNhat > 0 ? (decimal?)NguoiCapNhat : null;
                    }

                    // The header is saved before FromDate and ToDate are moved back one month, so
                    // NGAY_CHOT stays on day 1 of the requested month.
                    decimal TonDauKyID = this.Save(td);
                    FromDate = FromDate.AddMonths(-1);
                    ToDate = FromDate.AddMonths(1).AddDays(-1);

                    // The merged list covers the previous month; its rows become this month's
                    // opening lines.
                    List<TON_DAU_KY_CHI_TIET> dsVatTuTon =
                        this.SoLieuTonTrongKhoangThoiGian(FromDate, ToDate, KhoID);


                    foreach (TON_DAU_KY_CHI_TIET item in dsVatTuTon)
                    {
                        // Lines are matched on the full key and overwritten, so running this twice
                        // for a month updates rows rather than duplicating them.
                        TON_DAU_KY_CHI_TIET ct =
                            tdkctBusiness.GetByParams(TonDauKyID, KhoID, item.VAT_TU_ID, item.NHA_SAN_XUAT_ID.HasValue ? (decimal)item.NHA_SAN_XUAT_ID : (decimal?)null, item.SO_LO, item.HAN_DUNG);

                        if (ct == null)
                        {
                            ct = new TON_DAU_KY_CHI_TIET();
                            ct.NGUOI_TAO = NguoiCapNhat;
                            ct.NGAY_TAO = DateTime.Now;
                        }
                        else
                        {
                            ct.NGUOI_SUA = NguoiCapNhat;
                            ct.NGAY_SUA = DateTime.Now;
                        }

                        ct.TON_DAU_KY_ID = TonDauKyID;
                        ct.VAT_TU_ID = item.VAT_TU_ID;
                        ct.SO_LUONG = item.SO_LUONG;
                        ct.SO_LO = item.SO_LO;
                        ct.NHA_SAN_XUAT_ID = item.NHA_SAN_XUAT_ID;
                        ct.KHO_ID = KhoID;
                        ct.HAN_DUNG = item.HAN_DUNG;
                        ct.DON_GIA = item.DON_GIA;
                        // New lines (ID 0) are added; found ones are saved with the overwritten
                        // values.
                        if (ct.TON_DAU_KY_CHI_TIET_ID == 0)
                            tdkctBusiness.ThemMoi(ct);
                        else
                            tdkctBusiness.Save(ct);

                    }

                    dbContextTransaction.Commit();
                }
                catch (Exception ex)
                {
                    // Errors are rethrown after rollback so the caller sees the failure.
                    dbContextTransaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// The merge is computed for one warehouse without writing anything. It starts from the
        /// opening lines for fromDate and folds in the transaction lines between fromDate and
        /// toDate, using the same matching and quantity addition as CapNhatDuLieuTonDauKy.
        /// </summary>
        public List<TON_DAU_KY_CHI_TIET> SoLieuTonTrongKhoangThoiGian(DateTime fromDate, DateTime toDate,
            decimal KhoID)
        {
            
            GiaoDichVatTuBusiness
                    gdvtBussiness = new GiaoDichVatTuBusiness(context);
            TonDauKyChiTietBusiness
                    tdkctBusiness = new TonDauKyChiTietBusiness
                        (context);
            // These are the opening lines of the period that starts at fromDate, so fromDate is
            // expected to be day 1 of a month.
            List<TON_DAU_KY_CHI_TIET> dsVatTuTon = tdkctBusiness.LayDsVatTuTonChiTiet(KhoID, fromDate);

            List<TON_DAU_KY_CHI_TIET> dsGiaoDich =
                tdkctBusiness.GetByGiaoDichTrongThang
                (KhoID, fromDate.ToString("dd/MM/yyyy"), toDate.ToString("dd/MM/yyyy"));

            if (dsGiaoDich != null && dsGiaoDich.Count > 0)
            {
                foreach (TON_DAU_KY_CHI_TIET vatTuGiaoDich in dsGiaoDich)
                {
                    // The enrichment runs on every transaction line, even when no balance list
                    // exists, so the lines returned in that case still carry looked-up prices.
                    GIAO_DICH_VAT_TU gdvtVatTu = gdvtBussiness.GetGDVTGanNhatByParams(KhoID, vatTuGiaoDich.VAT_TU_ID, vatTuGiaoDich.SO_LO,
                        vatTuGiaoDich.HAN_DUNG, vatTuGiaoDich.NHA_SAN_XUAT_ID.HasValue ? (decimal)vatTuGiaoDich.NHA_SAN_XUAT_ID : (decimal?)null);
                    if (gdvtVatTu != null)
                    {
                        vatTuGiaoDich.DON_GIA = gdvtVatTu.DON_GIA;
                        vatTuGiaoDich.NGUON_CUNG_CAP_ID = gdvtVatTu.NGUON_CUNG_CAP_ID;
                        vatTuGiaoDich.NHA_CUNG_CAP_ID = gdvtVatTu.NHA_CUNG_CAP_ID != null ? (int?)gdvtVatTu.NHA_CUNG_CAP_ID : null;
                    }

                    if (dsVatTuTon != null)
                    {
                        TON_DAU_KY_CHI_TIET tonDauKyChiTiet = dsVatTuTon.Find(
                            delegate(TON_DAU_KY_CHI_TIET x)
                            {
                                // A balance line with a null lot or null expiry matches any
                                // transaction value for that field. A transaction with an empty
                                // lot matches only balance lines whose lot is null.
                                return x.VAT_TU_ID == vatTuGiaoDich.VAT_TU_ID && (!String.IsNullOrEmpty(vatTuGiaoDich.SO_LO) && x.SO_LO == vatTuGiaoDich.SO_LO || x.SO_LO == null) &&
                                x.NHA_SAN_XUAT_ID == vatTuGiaoDich.NHA_SAN_XUAT_ID && ((x.HAN_DUNG != null && x.HAN_DUNG == vatTuGiaoDich.HAN_DUNG) || x.HAN_DUNG == null);

                            });

                        if (tonDauKyChiTiet != null)
                        {
                            int dsIndex = dsVatTuTon.IndexOf(tonDauKyChiTiet);
                            // Matching lines have their quantities summed and take the
                            // transaction's price, source and supplier. Unmatched transaction
                            // lines are appended as new balance lines.
                            dsVatTuTon[dsIndex].SO_LUONG =
                                vatTuGiaoDich.SO_LUONG
                                +
                                dsVatTuTon[dsIndex].SO_LUONG;

                            dsVatTuTon[dsIndex].DON_GIA = vatTuGiaoDich.DON_GIA;

                            dsVatTuTon[dsIndex].NGUON_CUNG_CAP_ID = vatTuGiaoDich.NGUON_CUNG_CAP_ID;
                            dsVatTuTon[dsIndex].NHA_CUNG_CAP_ID = vatTuGiaoDich.NHA_CUNG_CAP_ID;
                        }
                        else
                        {
                            //Thêm chi tiết từ giao dịch
                            dsVatTuTon.Add(vatTuGiaoDich);
                        }
                    }
                }
            }

            // With no earlier balance, the transaction lines alone are returned.
            if (dsVatTuTon == null)
                dsVatTuTon = dsGiaoDich;

            return dsVatTuTon;
        }

        /// <summary>
        /// Tính dữ liệu tồn đầu kỳ từ thời điểm đầu tiên
        /// </summary>
        /// <param name="MINNgayGiaoDich">Thời điểm Min giao dịch</param>
        /// <param name="NgayGiaoDich">Kì TĐK cần tính</param>
        /// <param name="KhoID">Kho</param>
        /// <param name="NguoiCapNhat">Nguời thực hiện</param>
        public void TinhDuLieuTonDauKyTheoThang(DateTime MINNgayGiaoDich, DateTime NgayGiaoDich, decimal KhoID, decimal? NguoiCapNhat = null)
        {
            // NgayGiaoDich picks the month whose snapshot is built; MINNgayGiaoDich is where the
            // transaction window starts.
            DateTime FromDate = new DateTime(NgayGiaoDich.Year, NgayGiaoDich.Month, 1);
            DateTime ToDate = FromDate.AddMonths(1).AddDays(-1);
            GiaoDichVatTuBusiness
                    gdvtBussiness = new GiaoDichVatTuBusiness(context);
            VatTuBusiness
                vtBussiness = new VatTuBusiness(context);
            TonDauKyChiTietBusiness
                    tdkctBusiness = new TonDauKyChiTietBusiness
                        (context);


            using (var dbContextTransaction = context.Database.BeginTransaction())
            {
                try
                {
                    // A new header is always built here, without looking for an existing one for
                    // this warehouse and month.
                    TON_DAU_KY td = new TON_DAU_KY();
                    td.KHO_ID = KhoID;
                    td.NGAY_CHOT = FromDate;
                    td.NGAY_TAO = DateTime.Now;
                    // A lifted comparison with null is false, so a null or non-positive
                    // NguoiCapNhat leaves NGUOI_TAO empty; a value of 5 is stored as 5.
                    td.NGUOI_TAO = NguoiCapNhat > 0 ? (decimal?)NguoiCapNhat : null;
                    // The window ends on the last day of the month before the snapshot. For a
                    // snapshot in month 5, transactions run from MINNgayGiaoDich through the last
                    // day of month 4.
                    FromDate = FromDate.AddMonths(-1);
                    ToDate = FromDate.AddMonths(1).AddDays(-1);

                    List<TON_DAU_KY_CHI_TIET> dsGiaoDich =
                        tdkctBusiness.GetByGiaoDichTrongThang
                        (KhoID, MINNgayGiaoDich.ToString("dd/MM/yyyy"), ToDate.ToString("dd/MM/yyyy"));

                    if (dsGiaoDich != null && dsGiaoDich.Count > 0)
                    {
                        // The header is saved only when transactions exist. With none, nothing is
                        // written and the commit has no effect on data.
                        decimal TonDauKyID = this.Save(td);
                        foreach (TON_DAU_KY_CHI_TIET vatTuGiaoDich in dsGiaoDich)
                        {
                            GIAO_DICH_VAT_TU gdvtVatTu = gdvtBussiness.GetGDVTGanNhatByParams(KhoID, vatTuGiaoDich.VAT_TU_ID, vatTuGiaoDich.SO_LO,
                                vatTuGiaoDich.HAN_DUNG, vatTuGiaoDich.NHA_SAN_XUAT_ID.HasValue ? (decimal)vatTuGiaoDich.NHA_SAN_XUAT_ID : (decimal?)null);
                            if (gdvtVatTu != null)
                            {
                                vatTuGiaoDich.DON_GIA = gdvtVatTu.DON_GIA;
                                vatTuGiaoDich.NGUON_CUNG_CAP_ID = gdvtVatTu.NGUON_CUNG_CAP_ID;
                                vatTuGiaoDich.NHA_CUNG_CAP_ID = gdvtVatTu.NHA_CUNG_CAP_ID != null ? (int?)gdvtVatTu.NHA_CUNG_CAP_ID : null;
                            }
                            // Each transaction line is inserted directly as a detail line of the
                            // new header, with no lookup for an existing line and no merge with
                            // earlier balances.
                            vatTuGiaoDich.TON_DAU_KY_ID = TonDauKyID;
                            vatTuGiaoDich.KHO_ID = KhoID;
                            vatTuGiaoDich.NGAY_TAO = DateTime.Now;
                            tdkctBusiness.ThemMoi(vatTuGiaoDich);
                        }
                    }
                    dbContextTransaction.Commit();
                }
                catch (Exception ex)
                {
                    // Errors roll back and are rethrown.
                    dbContextTransaction.Rollback();
                    throw;

                }
            }
        }

    }
}
