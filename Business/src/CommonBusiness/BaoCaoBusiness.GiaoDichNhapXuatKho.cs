/*
 * Builds the daily receipt and issue report for one warehouse and one item, and exports it through
 * an Excel template, in a vaccine form and a supplies ("DungCu") form. The list methods search the
 * Elasticsearch transaction indexes over the yearly types that LoaiTheoNam names, and project each
 * hit into a GiaoDichNhapKhoVatTu row. The export methods call the receipt and issue lists, sort
 * their rows into one block per calendar day, and pass the model to the template writer. Supplier
 * and item names come from MongoDB repositories, and parallel Entity Framework queries return the
 * raw GIAO_DICH entities. Each method opens and disposes its own TCMR context, so no state is kept
 * between calls.
 */
using DAL.Mongo;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using IMongoDatabase = DAL.Mongo.IMongoDatabase;
using Business.Business;
using Business.CommonBusiness.Elasticsearch;
using log4net;
using Model.TCMR;
using MongoDB.Driver;
using Nest;
using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Returns receipt rows for the warehouse's KHO_IMPORT and the item in [tuNgay, toiNgay).
        /// It runs two searches, one with the status filter and one without, and joins their
        /// projected rows into one list.
        /// </summary>
        public List<GiaoDichNhapKhoVatTu> getListGiaoDichNhapKho(DateTime tuNgay, DateTime toiNgay, KHO kho, VAT_TU vatTu, List<Int32> trangThai, bool? tenHangSanXuat)
        {
            using (var db = new DAL.DataContext.TCMR())
            {
                // With proxies and lazy loading off, nothing read through this context can try to
                // load related data after the context is disposed at the end of the using block.
                db.Configuration.ProxyCreationEnabled = false;
                db.Configuration.LazyLoadingEnabled = false;

                var group = ConstantLog.GiaoDich;
                var subgroup = ConstantLog.Nhap;
                // The index name comes from the log group and the receipt subgroup. The type name
                // lists every year from the year of tuNgay up to the current year.
                string index = "sso_" + group + "_" + subgroup;
                string type = LoaiTheoNam(tuNgay, group);

                // The client is bound to the same index name that the search below names
                // explicitly.
                var client = db.GetElasticOriginClient(index);

                // The bool query needs every clause to match. The date range includes tuNgay and
                // excludes toiNgay, and the Terms clause keeps only hits whose TRANG_THAI_ID is in
                // trangThai.
                var gds2 = client.Search<GiaoDichElasticBO>(s => s
                .Index(Indices.Index(index))
                .Type(Types.Type(type))
                .Size(100)
                .Query(q =>
                       q.DateRange(c => c.Field(p => p.NGAY_GIAO_DICH).GreaterThanOrEquals(tuNgay))
                       && q.DateRange(c => c.Field(p => p.NGAY_GIAO_DICH).LessThan(toiNgay))
                       && q.Term(c => c.Field("KHO_IMPORT").Value(kho.KHO_ID))
                       && q.Term(c => c.Field("DANH_SACH_GIAO_DICH_VAT_TU.VAT_TU_ID").Value(vatTu.VAT_TU_ID))
                       && q.Terms(c => c.Field("TRANG_THAI_ID").Terms(trangThai))
                ));
                // Documents holds only the returned hits, so at most 100 even when more
                // transactions match.
                var gds = gds2.Documents.ToList();
                // The item record is read once, and its unit fills DON_VI_TINH on every row from
                // both searches; a missing record gives an empty unit.
                var ten = VATTU_GetByDMC_ID(vatTu.DMC_ID);


                // The row date is the payment date when present, otherwise the creation date. A
                // supplier id triggers one MongoDB name lookup for each row that has one.
                var gdctrvts = gds
                    .Select(p => new GiaoDichNhapKhoVatTu
                    {
                        NGAY_NHAP = p.NGAY_THANH_TOAN != null ? p.NGAY_THANH_TOAN.GetValueOrDefault() : p.NGAY_TAO.GetValueOrDefault(),
                        SO_CHUNG_TU_NHAP = p.SO_THAU,
                        TU_NHA_CUNG_CAP = (p.NCC_NHAN_CHUYEN_ID != null) ? NHACUNGCAP_GetById(p.NCC_NHAN_CHUYEN_ID.Value) : "",
                        NDD = p.TEN_NGUOI_NHAN,

                        TON = p.TON.GetValueOrDefault(),
                        SL_KE_HOACH = p.SO_LUONG != null ? p.SO_LUONG.GetValueOrDefault() : 0,
                        SL_NHAP = p.SO_LUONG_THUC_TE != null ? p.SO_LUONG_THUC_TE.GetValueOrDefault() : 0,
                        DON_VI_TINH = ten != null ? ten.DON_VI_TINH : ""
                    })
                    .ToList();

                // Same index, types, size and filters as the first search, with the status clause
                // left out.
                var gdSearchCDM2 = client.Search<GiaoDichElasticBO>(s => s
                .Index(Indices.Index(index))
                .Type(Types.Type(type))
                .Size(100)
                .Query(q =>
                       q.DateRange(c => c.Field(p => p.NGAY_GIAO_DICH).GreaterThanOrEquals(tuNgay))
                       && q.DateRange(c => c.Field(p => p.NGAY_GIAO_DICH).LessThan(toiNgay))
                       && q.Term(c => c.Field("KHO_IMPORT").Value(kho.KHO_ID))
                       && q.Term(c => c.Field("DANH_SACH_GIAO_DICH_VAT_TU.VAT_TU_ID").Value(vatTu.VAT_TU_ID))
                ));
                var gdSearchCDM = gdSearchCDM2.Documents.ToList();



                // When NGAY_THANH_TOAN is set it is used. When it is null, GetValueOrDefault gives
                // DateTime.MinValue, so the comparison picks NGAY_TAO, or 1 Jan 1900 if that is
                // also null. For example, a null payment date with a creation date of 5 Mar gives
                // 5 Mar.
                var baoCaoCoDanhMuc = gdSearchCDM
                    .Select(p => new GiaoDichNhapKhoVatTu
                    {
                        NGAY_NHAP = p.NGAY_THANH_TOAN == null ? (p.NGAY_TAO == null ? new DateTime(1900,01,01,0,0,0) : p.NGAY_TAO.GetValueOrDefault()) >  p.NGAY_THANH_TOAN.GetValueOrDefault() ? (p.NGAY_TAO == null ? new DateTime(1900, 01, 01, 0, 0, 0) : p.NGAY_TAO.GetValueOrDefault()) : p.NGAY_THANH_TOAN.GetValueOrDefault() : p.NGAY_THANH_TOAN.GetValueOrDefault(),
                        SO_CHUNG_TU_NHAP = p.SO_THAU,
                        TU_NHA_CUNG_CAP = (p.NCC_NHAN_CHUYEN_ID != null) ? NHACUNGCAP_GetById(p.NCC_NHAN_CHUYEN_ID.Value) : "",
                        NDD = p.TEN_NGUOI_NHAN,

                        TON = p.TON.GetValueOrDefault(),
                        SL_KE_HOACH = p.SO_LUONG != null ? p.SO_LUONG.GetValueOrDefault() : 0,
                        SL_NHAP = p.SO_LUONG_THUC_TE != null ? p.SO_LUONG_THUC_TE.GetValueOrDefault() : 0,
                        DON_VI_TINH = ten != null ? ten.DON_VI_TINH : ""
                    })
                    .ToList();

                // Rows from the unfiltered search come after the filtered ones in the returned
                // list. No de-duplication is done.
                gdctrvts.AddRange(baoCaoCoDanhMuc);

                return gdctrvts;
            }
        }

        /// <summary>
        /// Reads receipts directly from the database. Unlike the search, both date bounds are
        /// inclusive and the test is on NGAY_TAO. Soft-deleted rows are excluded, and the line
        /// items are loaded eagerly so they are present after the context closes.
        /// </summary>
        public List<GIAO_DICH> getGiaoDichNhapKhoVatTu(DateTime tuNgay, DateTime toiNgay, KHO kho, VAT_TU vatTu, List<Int32> TRANG_THAI_ID, bool? tenHangSanXuat)
        {
            using (var db = new DAL.DataContext.TCMR())
            {
                db.Configuration.ProxyCreationEnabled = false;
                return db.GIAO_DICH.Include("DANH_SACH_GIAO_DICH_VAT_TU").Where(x => !x.IS_DELETED && x.NGAY_TAO >= tuNgay && x.NGAY_TAO <= toiNgay
                    && x.KHO_IMPORT == kho.KHO_ID
                    && x.DANH_SACH_GIAO_DICH_VAT_TU.Any(vt => vt.VAT_TU_ID == vatTu.VAT_TU_ID)
                    && TRANG_THAI_ID.Contains(x.TRANG_THAI_ID)).ToList();
            }
        }

        /// <summary>
        /// Builds issue rows from the issue index, keyed on KHO_EXPORT. The search does not filter
        /// on status, so trangThai is not used. The supplier column is always blank for issues.
        /// </summary>
        public List<GiaoDichNhapKhoVatTu> getListGiaoDichXuatKho(DateTime tuNgay, DateTime toiNgay, KHO kho, VAT_TU vatTu, List<APP_DANH_MUC> trangThai)
        {
            // This context only supplies the Elasticsearch client; no entity query runs on it.
            using (var db = new DAL.DataContext.TCMR())
            {
                var group = ConstantLog.GiaoDich;
                var subgroup = ConstantLog.Xuat;
                string index = "sso_" + group + "_" + subgroup;
                // As with receipts, the type lists every year from the year of tuNgay up to the
                // current year.
                string type = LoaiTheoNam(tuNgay, group);

                // Issues come from the index built with the Xuat subgroup, and the query matches
                // the warehouse on KHO_EXPORT instead of KHO_IMPORT.
                var client = db.GetElasticOriginClient(index);

                var gds2 = client.Search<GiaoDichElasticBO>(s => s
                .Index(Indices.Index(index))
                .Type(Types.Type(type))
                .Size(100)
                .Query(q =>
                       q.DateRange(c => c.Field(p => p.NGAY_GIAO_DICH).GreaterThanOrEquals(tuNgay))
                       && q.DateRange(c => c.Field(p => p.NGAY_GIAO_DICH).LessThan(toiNgay))
                       && q.Term(c => c.Field("KHO_EXPORT").Value(kho.KHO_ID))
                       && q.Term(c => c.Field("DANH_SACH_GIAO_DICH_VAT_TU.VAT_TU_ID").Value(vatTu.VAT_TU_ID))
                ));
                var gds = gds2.Documents.ToList();

                // As with receipts, one item lookup supplies the unit for every row.
                var ten = VATTU_GetByDMC_ID(vatTu.DMC_ID);

                // Uses the same date rule as the first receipt search: payment date, else creation
                // date.
                var gdctrvts = gds
                    .Select(p => new GiaoDichNhapKhoVatTu
                    {
                        NGAY_NHAP = p.NGAY_THANH_TOAN != null ? p.NGAY_THANH_TOAN.GetValueOrDefault() : p.NGAY_TAO.GetValueOrDefault(),
                        SO_CHUNG_TU_NHAP = p.SO_THAU,
                        TU_NHA_CUNG_CAP = "",
                        NDD = p.TEN_NGUOI_NHAN,

                        TON = p.TON.GetValueOrDefault(),
                        SL_KE_HOACH = p.SO_LUONG != null ? p.SO_LUONG.GetValueOrDefault() : 0,
                        SL_NHAP = p.SO_LUONG_THUC_TE != null ? p.SO_LUONG_THUC_TE.GetValueOrDefault() : 0,
                        DON_VI_TINH = ten != null ? ten.DON_VI_TINH : ""
                    })
                    .ToList();

                return gdctrvts;
            }
        }

        /// <summary>
        /// Returns issued transactions whose lots came from the supplier in nhaCungCapId. The
        /// status list is reduced to its APP_DANH_MUC_ID values for the IN test.
        /// </summary>
        public List<GIAO_DICH> getGiaoDichXuatKhoVatTu(DateTime tuNgay, DateTime toiNgay, KHO kho, KHO nhaCungCapId, VAT_TU vatTu, List<APP_DANH_MUC> trangThai)
        {
            using (var db = new DAL.DataContext.TCMR())
            {
                // The first ToList runs the SQL. The lot lookup and the supplier filter that
                // follow run in memory, before the context is disposed by the final ToList.
                var gDChuyenKhoCostGiaoDiches = db.GIAO_DICH.Include("DANH_SACH_LO.LO").Where(x => !x.IS_DELETED && x.NGAY_TAO >= tuNgay && x.NGAY_TAO <= toiNgay
                    && x.KHO_EXPORT == kho.KHO_ID
                     && trangThai.Select(y => y.APP_DANH_MUC_ID).Contains(x.TRANG_THAI_ID)).ToList().Select(x =>
                    {
                        // The inner ToList is needed. Without it the lazy Select would never run,
                        // and no LO would be loaded.
                        x.DANH_SACH_LO.Select(l =>
                        {
                            // Loads each lot with a separate untracked query, one round trip per
                            // lot, and replaces whatever the Include put there.
                            l.LO = db.TCMR_LO.AsNoTracking().Where(y => y.LO_ID == l.LO_ID).FirstOrDefault();
                            return l;
                        }).ToList();
                        return x;
                    }).Where(y => y.DANH_SACH_LO.Where(a => null != a.LO && a.LO.NHA_CUNG_CAP_ID == nhaCungCapId.NHA_CUNG_CAP_ID).Any()).ToList();
                return gDChuyenKhoCostGiaoDiches;
            }
        }

        /// <summary>
        /// Builds the vaccine report. Receipt rows and issue rows are both matched to a day through
        /// NGAY_NHAP, which holds the transaction date for both kinds.
        /// </summary>
        public byte[] ExportKeHoachXuatNhap(DateTime tuNgay, DateTime toiNgay, KHO kho, VAT_TU vatTu, string templatePath,
                                                List<Int32> trangThaiNhap, List<APP_DANH_MUC> trangThaiXuat)
        {
            // Receipts use the integer status list; issues take the APP_DANH_MUC list, but their
            // search ignores it.
            var nhapKhoDates = getListGiaoDichNhapKho(tuNgay, toiNgay, kho, vatTu, trangThaiNhap, false);
            var xuatKhoDates = getListGiaoDichXuatKho(tuNgay, toiNgay, kho, vatTu, trangThaiXuat);

            var model = new KeHoachXuatNhapModel();
            // The title comes from the item found through DMC_ID, and is empty when no record is
            // found.
            var ten = VATTU_GetByDMC_ID(vatTu.DMC_ID);
            model.Ten = ten != null ? ten.TEN_THUOC_VAT_TU : "";
            model.NhaCungCap = "";
            model.BaoCao = new List<KHXNInfo>();

            // Time of day counts toward the span. From 1 Mar 08:00 to 3 Mar 07:00 is 1 day 23
            // hours, so Days is 1 and only the 1 Mar block is made. A toiNgay on or before tuNgay
            // makes no blocks.
            TimeSpan ts = toiNgay - tuNgay;
            int soNgay = ts.Days;
            for (int i = 0; i < soNgay; i++)
            {
                var info = new KHXNInfo();
                info.Ngay = tuNgay.AddDays(i);
                info.VatTuBHXH = "";
                info.Nhap = new List<BaoCaoNhapKho>();
                info.Xuat = new List<BaoCaoXuatKho>();

                // Compares only the calendar date. Rows dated on or after the last generated day
                // never appear in any block.
                var nhap = nhapKhoDates.Where(x => x.NGAY_NHAP.Date == tuNgay.AddDays(i).Date).ToList();
                var xuat = xuatKhoDates.Where(x => x.NGAY_NHAP.Date == tuNgay.AddDays(i).Date).ToList();

                if (nhap != null)
                {
                    foreach (var dao in nhap)
                    {
                        // The receipt's planned quantity, actual quantity and stock level fill the
                        // plan, received and stock-before-receipt columns.
                        info.Nhap.Add(new BaoCaoNhapKho
                        {
                            SO_PHIEU_NHAP_KHO = dao.SO_CHUNG_TU_NHAP,
                            NHAP_KHO_TU = dao.TU_NHA_CUNG_CAP,
                            NGUOI_CHUYEN_TRA = dao.NDD,
                            TON_KHO_TRUOC_NHAP = dao.TON,
                            KE_HOACH = dao.SL_KE_HOACH,
                            NHAP_KHO = dao.SL_NHAP
                        });
                    }
                }

                if (xuat != null)
                {
                    foreach (var pxk in xuat)
                    {
                        // The issue row's TU_NHA_CUNG_CAP is always empty, so XUAT_DEN is blank.
                        // SL_NHAP fills the issued quantity.
                        info.Xuat.Add(new BaoCaoXuatKho
                        {
                            SO_PHIEU_XUAT_KHO = pxk.SO_CHUNG_TU_NHAP,
                            XUAT_DEN = pxk.TU_NHA_CUNG_CAP,
                            NGUOI_NHAN = pxk.NDD,
                            TON_KHO_TRUOC_XUAT = pxk.TON,
                            KE_HOACH = pxk.SL_KE_HOACH,
                            XUAT_KHO = pxk.SL_NHAP
                        });
                    }
                }

                model.BaoCao.Add(info);
            }

            // The template writer takes the filled model and the template path and returns the
            // workbook bytes.
            KeHoachXuatNhapExcel npoiExcel = new KeHoachXuatNhapExcel();

            return npoiExcel.Export(model, templatePath);
        }


        /// <summary>
        /// Loads a warehouse from MongoDB by id, then fills its related records from the database.
        /// new Guid throws FormatException when id is not a valid GUID string, and a null is
        /// returned when no warehouse matches.
        /// </summary>
        public KHO GetKhoTuyenById(string id)
        {
            Guid Maid = new Guid(id);
 
            using (var db = new DAL.DataContext.TCMR())
            {
                var guild = new MongoDbGuidIdGeneratorEx();
                // Each call builds its own repository over this context with a new GUID id
                // generator.
                var collection = new DAL.Mongo.MongoDBRepository<KHO, Guid, TCMR>(db, guild, new ConfigurationManagerForSSO());
                var kho = collection.FindOne((DAL.Mongo.IMongoQueryable<KHO>)collection.AsQueryableExtension().Where(a => a.KHO_ID == Maid)) as KHO;
                if (kho != null)
                {
                    // First throws when the category is missing or soft-deleted. The category must
                    // be set before the next line, which reads its DM_KHO_LOAI_ID.
                    kho.DM_KHO = db.Set<DM_KHO>().First(x => x.DM_KHO_ID == kho.DM_KHO_ID  && !x.IS_DELETED);
                    kho.DM_KHO.DM_KHO_LOAI = db.Set<DM_KHO_LOAI>().First(x => x.DM_KHO_LOAI_ID == kho.DM_KHO.DM_KHO_LOAI_ID
                        && !x.IS_DELETED);
                    // The manager must exist and not be deleted, or First throws.
                    kho.NGUOI_QUAN_LY = db.Set<APP_NGUOI_DUNG>().First(x => x.APP_NGUOI_DUNG_ID == kho.NGUOI_QUAN_LY_ID
                        && !x.IS_DELETED);
                    // The TOKHO record is optional and stays null when not found. Its IS_DELETED
                    // flag is not checked here.
                    kho.TOKHO = db.TCMR_TOKHO.FirstOrDefault(x => x.TOKHO_ID == kho.TOKHO_ID);

                }
                return kho;
            }
        }
        
        /// <summary>
        /// Returns the category's TEN, or an empty string when no row has that id. Deleted rows are
        /// not filtered out.
        /// </summary>
        public string getNameDmKho(Guid DM_KHO_ID)
        {
            using (var db = new DAL.DataContext.TCMR())
            {
                var dmKho = db.DM_KHO.FirstOrDefault(x => x.DM_KHO_ID == DM_KHO_ID);
                return dmKho != null ? dmKho.TEN : "";
            }
        }
        /// <summary>
        /// Returns the TOKHO entity with that id, or null.
        /// </summary>
        public TOKHO getNameDmToKho(Guid TOKHO_ID)
        {
            using (var db = new DAL.DataContext.TCMR())
            {
                var dmTokho = db.TCMR_TOKHO.FirstOrDefault(x => x.TOKHO_ID == TOKHO_ID);
                return dmTokho != null ? dmTokho : null;
                
            }
        }
        /// <summary>
        /// Inserts one TOKHO row with MA set to makho and TEN set to tuyen, and returns true once
        /// it is saved. Any exception from parsing or saving propagates.
        /// </summary>
        public bool SaveTokho(string makho,string tuyen, string nguoi)
        {
            using (var db = new DAL.DataContext.TCMR())
            {
                TOKHO obj =new TOKHO();
                obj.MA = makho;
                obj.TEN = tuyen;
      
                // A null or empty nguoi is replaced by a random Guid, and a non-empty string that
                // is not a GUID makes Guid.Parse throw.
                obj.NGUOI_TAO = nguoi != null ? nguoi != "" ? Guid.Parse(nguoi) : Guid.NewGuid() : Guid.NewGuid();
                obj.NGAY_TAO = System.DateTime.Now;
                Guid Tokho = Guid.NewGuid();
                 
                // Required joins an ambient transaction if one exists. Read-uncommitted isolation
                // lets reads inside this scope see rows other transactions have not committed.
                using (var Scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required, new System.Transactions.TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadUncommitted }))
                {
                        obj.LAST_MODIFIED_DATE = System.DateTime.Now;
                        obj.TOKHO_ID = Tokho;
                        obj.IS_DELETED = false;

                        db.TCMR_TOKHO.Add(obj);
                        // SaveChanges runs inside the scope, so the insert commits only after
                        // Complete is called and the scope is disposed.
                        db.SaveChanges();

                    // AcceptAllChanges comes after Complete and marks the tracked insert as saved
                    // in the context.
                    Scope.Complete();
                    ((System.Data.Entity.Infrastructure.IObjectContextAdapter)db).ObjectContext.AcceptAllChanges();
                     
                }
                  return true;
            }
        }

        /// <summary>
        /// Reads the supplier from MongoDB and returns its TEN. Receipt projections call it once
        /// per row with a supplier id.
        /// </summary>
        public string NHACUNGCAP_GetById(Guid id)
        {
            using (var db = new DAL.DataContext.TCMR())
            {
                var dmtt = new DAL.Mongo.MongoDBRepository<TCMR_NHA_CUNG_CAP, Guid, TCMR>(db, new MongoDbGuidIdGeneratorEx(), new ConfigurationManagerForSSO());
                return dmtt.FindOne(dmtt.AsQueryableExtension().Where(x => x.NHA_CUNG_CAP_ID == id)).TEN;
            }
        }

        /// <summary>
        /// Reads the item through VatTuBusiness and returns its name. The supplies export passes
        /// vatTu.DMC_ID here.
        /// </summary>
        public string VATTU_getById(Guid id)
        {
            var _vatTu = new Business.CommonBusiness.VatTuBusiness().GetById(id);
            return _vatTu.TEN;
        }



        /// <summary>
        /// Returns the whole item record whose DM_VAT_TU_ID equals id, or whatever FindOne gives
        /// when none matches. Callers test the result for null.
        /// </summary>
        public TCMR_VAT_TU VATTU_GetByDMC_ID(Guid id)
        {
            using (var db = new DAL.DataContext.TCMR())
            {
                var dmtt = new DAL.Mongo.MongoDBRepository<TCMR_VAT_TU, Guid, TCMR>(db, new MongoDbGuidIdGeneratorEx(), new ConfigurationManagerForSSO());
                return dmtt.FindOne(dmtt.AsQueryableExtension().Where(x => x.DM_VAT_TU_ID == id));
            }
        }


        #region Bao cao ke hoach xuat nhap dung cu
        /// <summary>
        /// Receipt rows for the supplies report: the same two searches and joined lists as
        /// getListGiaoDichNhapKho, but the rows carry no DON_VI_TINH and no item lookup is made.
        /// </summary>
        public List<GiaoDichNhapKhoVatTu> getListGiaoDichNhapKhoDungCu(DateTime tuNgay, DateTime toiNgay, KHO kho, VAT_TU vatTu, List<Int32> trangThai, bool? tenHangSanXuat)
        {
            using (var db = new DAL.DataContext.TCMR())
            {


                var group = ConstantLog.GiaoDich;
                var subgroup = ConstantLog.Nhap;
                string index = "sso_" + group + "_" + subgroup;
                string type = LoaiTheoNam(tuNgay, group);

                var client = db.GetElasticOriginClient(index);

                // Same cap of 100 hits, the same years of types, and the same half-open date
                // range.
                var gds2 = client.Search<GiaoDichElasticBO>(s => s
                .Index(Indices.Index(index))
                .Type(Types.Type(type))
                .Size(100)
                .Query(q =>
                        q.DateRange(c => c.Field(p => p.NGAY_GIAO_DICH).GreaterThanOrEquals( tuNgay))
                       && q.DateRange(c => c.Field(p => p.NGAY_GIAO_DICH).LessThan(toiNgay))
                       && q.Term(c => c.Field("KHO_IMPORT").Value(kho.KHO_ID))
                       && q.Term(c => c.Field("DANH_SACH_GIAO_DICH_VAT_TU.VAT_TU_ID").Value(vatTu.VAT_TU_ID))
                       && q.Terms(c => c.Field("TRANG_THAI_ID").Terms(trangThai))
                ));
                var gds = gds2.Documents.ToList();

      
                // The row date is the payment date when present, otherwise the creation date.
                var gdctrvts = gds
                    .Select(p => new GiaoDichNhapKhoVatTu
                    {
                        NGAY_NHAP = p.NGAY_THANH_TOAN != null ? p.NGAY_THANH_TOAN.GetValueOrDefault() : p.NGAY_TAO.GetValueOrDefault(),
                        SO_CHUNG_TU_NHAP = p.SO_THAU,
                        TU_NHA_CUNG_CAP = (p.NCC_NHAN_CHUYEN_ID != null) ? NHACUNGCAP_GetById(p.NCC_NHAN_CHUYEN_ID.Value) : "",
                        NDD = p.TEN_NGUOI_NHAN,

                        TON = p.TON.GetValueOrDefault(),
                        SL_KE_HOACH = p.SO_LUONG != null ? p.SO_LUONG.GetValueOrDefault() : 0,
                        SL_NHAP =  p.SO_LUONG_THUC_TE != null ? p.SO_LUONG_THUC_TE.GetValueOrDefault() : 0
                    })
                    .ToList();


                // The second search again drops the status clause, and its rows are appended after
                // the first list at the end.
                var gdSearchCDM2 = client.Search<GiaoDichElasticBO>(s => s
                .Index(Indices.Index(index))
                .Type(Types.Type(type))
                .Size(100)
                .Query(q =>
                   q.DateRange(c => c.Field(p => p.NGAY_GIAO_DICH).GreaterThanOrEquals(tuNgay))
                       && q.DateRange(c => c.Field(p => p.NGAY_GIAO_DICH).LessThan(toiNgay))
                       && q.Term(c => c.Field("KHO_IMPORT").Value(kho.KHO_ID))
                       && q.Term(c => c.Field("DANH_SACH_GIAO_DICH_VAT_TU.VAT_TU_ID").Value(vatTu.VAT_TU_ID))

                ));
                var gdSearchCDM = gdSearchCDM2.Documents.ToList();

                // Same date rule as in the vaccine method: the payment date if set, otherwise
                // NGAY_TAO, or 1 Jan 1900 when both are null.
                var baoCaoCoDanhMuc = gdSearchCDM
                    .Select(p => new GiaoDichNhapKhoVatTu
                    {
                        NGAY_NHAP = p.NGAY_THANH_TOAN == null ? (p.NGAY_TAO == null ? new DateTime(1900, 01, 01, 0, 0, 0) : p.NGAY_TAO.GetValueOrDefault()) > p.NGAY_THANH_TOAN.GetValueOrDefault() ? (p.NGAY_TAO == null ? new DateTime(1900, 01, 01, 0, 0, 0) : p.NGAY_TAO.GetValueOrDefault()) : p.NGAY_THANH_TOAN.GetValueOrDefault() : p.NGAY_THANH_TOAN.GetValueOrDefault(),
                        SO_CHUNG_TU_NHAP = p.SO_THAU,
                        TU_NHA_CUNG_CAP = (p.NCC_NHAN_CHUYEN_ID != null) ? NHACUNGCAP_GetById(p.NCC_NHAN_CHUYEN_ID.Value) : "",
                        NDD = p.TEN_NGUOI_NHAN,

                        TON = p.TON.GetValueOrDefault(),
                        SL_KE_HOACH = p.SO_LUONG != null ? p.SO_LUONG.GetValueOrDefault() : 0,
                        SL_NHAP = p.SO_LUONG_THUC_TE != null ? p.SO_LUONG_THUC_TE.GetValueOrDefault() : 0
                    })
                    .ToList();
                gdctrvts.AddRange(baoCaoCoDanhMuc);

                return gdctrvts;
            }
        }

        /// <summary>
        /// Same query as getGiaoDichNhapKhoVatTu: inclusive NGAY_TAO bounds, KHO_IMPORT, the status
        /// list, and at least one line item for the item.
        /// </summary>
        public List<GIAO_DICH> getGiaoDichNhapKhoDungCu(DateTime tuNgay, DateTime toiNgay, KHO kho, VAT_TU vatTu, List<Int32> TRANG_THAI_ID, bool? tenHangSanXuat)
        {
            using (var db = new DAL.DataContext.TCMR())
            {
                db.Configuration.ProxyCreationEnabled = false;
                return db.GIAO_DICH.Include("DANH_SACH_GIAO_DICH_VAT_TU").Where(x => !x.IS_DELETED && x.NGAY_TAO >= tuNgay && x.NGAY_TAO <= toiNgay
                    && x.KHO_IMPORT == kho.KHO_ID
                    && TRANG_THAI_ID.Contains(x.TRANG_THAI_ID) && x.DANH_SACH_GIAO_DICH_VAT_TU.Any(y => y.VAT_TU_ID == vatTu.VAT_TU_ID)).ToList();
            }
        }

        /// <summary>
        /// Issue rows for the supplies report, matched on KHO_EXPORT and the item. As in the
        /// vaccine version, the supplier column is blank and the search does not filter on status.
        /// </summary>
        public List<GiaoDichNhapKhoVatTu> getListGiaoDichXuatKhoDungCu(DateTime tuNgay, DateTime toiNgay, KHO kho, VAT_TU vatTu, List<APP_DANH_MUC> trangThai)
        {
            using (var db = new DAL.DataContext.TCMR())
            {


                var group = ConstantLog.GiaoDich;
                var subgroup = ConstantLog.Xuat;
                string index = "sso_" + group + "_" + subgroup;
                string type = LoaiTheoNam(tuNgay, group);

                var client = db.GetElasticOriginClient(index);

                var gds2 = client.Search<GiaoDichElasticBO>(s => s
                .Index(Indices.Index(index))
                .Type(Types.Type(type))
                .Size(100)
                .Query(q => 
                       q.DateRange(c => c.Field(p => p.NGAY_GIAO_DICH).GreaterThanOrEquals(tuNgay))
                       && q.DateRange(c => c.Field(p => p.NGAY_GIAO_DICH).LessThan(toiNgay))
                       && q.Term(c => c.Field("KHO_EXPORT").Value(kho.KHO_ID))
                       && q.Term(c =>  c.Field("DANH_SACH_GIAO_DICH_VAT_TU.VAT_TU_ID").Value(vatTu.VAT_TU_ID))

                ));
                var gds = gds2.Documents.ToList();


                var gdctrvts = gds
                   .Select(p => new GiaoDichNhapKhoVatTu
                   {
                       NGAY_NHAP = p.NGAY_THANH_TOAN != null ? p.NGAY_THANH_TOAN.GetValueOrDefault() : p.NGAY_TAO.GetValueOrDefault(),
                       SO_CHUNG_TU_NHAP = p.SO_THAU,
                       TU_NHA_CUNG_CAP = "",
                       NDD = p.TEN_NGUOI_NHAN,

                       TON = p.TON.GetValueOrDefault(),
                       SL_KE_HOACH = p.SO_LUONG != null ? p.SO_LUONG.GetValueOrDefault() : 0,
                       SL_NHAP = p.SO_LUONG_THUC_TE != null ? p.SO_LUONG_THUC_TE.GetValueOrDefault() : 0
                   })
                   .ToList();

                return gdctrvts;
            }
        }

        /// <summary>
        /// Returns issued transactions that are not deleted and have a status in trangThai and a
        /// line item for the item. Lots and their LO are loaded through the Include path, with no
        /// supplier filter.
        /// </summary>
        public List<GIAO_DICH> getGiaoDichXuatKhoDungCu(DateTime tuNgay, DateTime toiNgay, KHO kho, VAT_TU vatTu, List<APP_DANH_MUC> trangThai)
        {
            using (var db = new DAL.DataContext.TCMR())
            {
                db.Configuration.ProxyCreationEnabled = false;
                var gDChuyenKhoCostGiaoDiches = db.GIAO_DICH.Include("DANH_SACH_LO.LO").Where(x => !x.IS_DELETED && x.NGAY_TAO >= tuNgay && x.NGAY_TAO <= toiNgay
                    && x.KHO_EXPORT == kho.KHO_ID && trangThai.Select(y => y.APP_DANH_MUC_ID).Contains(x.TRANG_THAI_ID) && x.DANH_SACH_GIAO_DICH_VAT_TU.Any(y => y.VAT_TU_ID == vatTu.VAT_TU_ID)).ToList();
                return gDChuyenKhoCostGiaoDiches;
            }
        }
        /// <summary>
        /// Fills the supplies template. The day count matches the vaccine export.
        /// </summary>
        public byte[] ExportKeHoachXuatNhapDungCu(DateTime tuNgay, DateTime toiNgay, KHO kho, VAT_TU vatTu, string templatePath,
                                                List<Int32> trangThaiNhap, List<APP_DANH_MUC> trangThaiXuat)
        {
            var nhapKhoDates = getListGiaoDichNhapKhoDungCu(tuNgay, toiNgay, kho, vatTu, trangThaiNhap, false);
            var xuatKhoDates = getListGiaoDichXuatKhoDungCu(tuNgay, toiNgay, kho, vatTu, trangThaiXuat);

            var model = new KeHoachXuatNhapModel();
            // VATTU_getById reads the name through VatTuBusiness, while the vaccine export reads
            // it from the record found by DM_VAT_TU_ID.
            var ten = VATTU_getById(vatTu.DMC_ID);
            model.Ten = ten != null ? ten : "";
            model.NhaCungCap = "";
            model.BaoCao = new List<KHXNInfo>();

            // Days truncates partial days. From 1 Mar to 4 Mar gives 3, so rows are made for 1, 2
            // and 3 Mar.
            TimeSpan ts = toiNgay - tuNgay;
            int soNgay = ts.Days;
            for (int i = 0; i < soNgay; i++)
            {
                var info = new KHXNInfo();
                info.Ngay = tuNgay.AddDays(i);
       
                info.VatTuBHXH = "";
                info.Nhap = new List<BaoCaoNhapKho>();
                info.Xuat = new List<BaoCaoXuatKho>();

                // Rows are put into a day block by calendar date alone, so a row dated 2 Mar 23:59
                // falls in the 2 Mar block.
                var nhap = nhapKhoDates.Where(x => x.NGAY_NHAP.Date == tuNgay.AddDays(i).Date).ToList();
                var xuat = xuatKhoDates.Where(x => x.NGAY_NHAP.Date == tuNgay.AddDays(i).Date).ToList();

                if (nhap != null)
                {
                    foreach (var dao in nhap)
                    {
                        info.Nhap.Add(new BaoCaoNhapKho
                        {
                            SO_PHIEU_NHAP_KHO = dao.SO_CHUNG_TU_NHAP,
                            NHAP_KHO_TU = dao.TU_NHA_CUNG_CAP,
                            NGUOI_CHUYEN_TRA = dao.NDD,
                            TON_KHO_TRUOC_NHAP = dao.TON,
                            KE_HOACH = dao.SL_KE_HOACH,
                            NHAP_KHO = dao.SL_NHAP
                        });

                       
                    }
                }

                if (xuat != null)
                {
                    foreach (var pxk in xuat)
                    {
                        info.Xuat.Add(new BaoCaoXuatKho
                        {
                            SO_PHIEU_XUAT_KHO = pxk.SO_CHUNG_TU_NHAP,
                            XUAT_DEN = pxk.TU_NHA_CUNG_CAP,
                            NGUOI_NHAN = pxk.NDD,
                            TON_KHO_TRUOC_XUAT = pxk.TON,
                            KE_HOACH = pxk.SL_KE_HOACH,
                            XUAT_KHO = pxk.SL_NHAP
                        });
                       
                    }
                }

                // The day block is added once, after its receipt and issue lines, whether or not
                // any were found.
                model.BaoCao.Add(info);
            }

            // The supplies report uses its own template writer class, with the same model shape as
            // the vaccine report.
            KeHoachXuatNhapDungCuExcel npoiExcel = new KeHoachXuatNhapDungCuExcel();

            return npoiExcel.Export(model, templatePath);
        }
        #endregion

        /// <summary>
        /// The type names of every year from the year of tuNgay up to the current year, comma
        /// separated.
        /// </summary>
        private static string LoaiTheoNam(DateTime tuNgay, string group)
        {
            // Math.Min keeps the year count at one or more when tuNgay is later than the current
            // year, so the range always has at least one entry.
            int tuNam = Math.Min(tuNgay.Year, DateTime.Now.Year);
            // With tuNgay two years back, tuNam is the current year minus two and the count is 3,
            // giving the names for those two years and the current one, each followed by "_" and
            // the group.
            return string.Join(",", Enumerable.Range(tuNam, DateTime.Now.Year - tuNam + 1).Select(y => y + "_" + group));
        }
    }
}
