/*
 * Reads and updates KHO rows and their per-item quantities in KHO_CHI_TIET. Simple lookups filter
 * the base class's All sequence in LINQ, and reports and updates run raw SQL through Entity
 * Framework's SqlQuery, Dapper on a fresh connection, or the base Query/Execute helpers. The
 * quantity on hand is rebuilt from active transaction lines: types 1–3 add to the KHO in KHO_NHAP
 * and types 4–8 subtract from the KHO in KHO_XUAT. GetDuLieuLechKho lists KHO_CHI_TIET rows whose
 * stored SO_LUONG differs from that figure, and CanBangLechKho overwrites one row with it. Other
 * methods page SO_LO lists, change a SOLONHAP's DON_GIA, and build a per-facility VACXIN_2 report.
 */
using Business.CommonBusiness;
using Business.CommonBusiness.QuanTri;
using Dapper;
using DAL.Repository;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace Business.Business
{
    /// <summary>
    /// Generic business class bound to KHO; every LINQ lookup here also requires IS_ACTIVE ==
    /// IS_ACTIVE.ACTIVE, so inactive rows are never returned by them.
    /// </summary>
    public class KhoBusiness : GenericBussiness<KHO>
    {
        /// <summary>
        /// Swaps the base repository for a KhoRepository built on the same context, so Save and the
        /// lookups go through it.
        /// </summary>
        public KhoBusiness(Entities context = null) : base(context)
        {
            repository = new KhoRepository(context);
        }

        /// <summary>
        /// Returns the first active KHO whose CO_SO_QUAN_LY equals COSO_ID, or null when none
        /// exists. There is no ordering, so if several match, which one comes back is not fixed.
        /// </summary>
        public KHO GetKhoByCoSoID(int COSO_ID)
        {
            return All.Where(o => o.CO_SO_QUAN_LY == COSO_ID && (o.IS_ACTIVE == IS_ACTIVE.ACTIVE)).FirstOrDefault();
        }

        /// <summary>
        /// Inserts or updates depending on the key and commits through repository.Save. It returns
        /// KHO_ID as read after the commit, so for an insert the value depends on what Save writes
        /// back into the entity.
        /// </summary>
        public decimal Save(KHO kho)
        {
            try
            {
                // A KHO_ID of 0 is treated as a new row. Any other value, negative included, is
                // sent to Update.
                if (kho.KHO_ID == 0)
                {
                    repository.Insert(kho);
                }
                else
                {
                    repository.Update(kho);
                }
                // Nothing reaches the database until this call, so a failure in Insert or Update
                // is caught before any commit.
                repository.Save();
                return kho.KHO_ID;
            } catch (Exception ex)
            {
                // Callers get a plain Exception that carries only the original message text, not
                // the original exception type or inner exception.
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Same filter as GetKhoByCoSoID, but on the key. It gives null both for a missing id and
        /// for an inactive row.
        /// </summary>
        public KHO GetKhoById(int KHO_ID)
        {
            return All.Where(t => t.KHO_ID == KHO_ID && (t.IS_ACTIVE == IS_ACTIVE.ACTIVE)).FirstOrDefault();
        }

        /// <summary>
        /// Lists KHO rows, at SQL level, that are the receiving side (KHO_NHAP) of at least one
        /// transaction, with both sides filtered by IS_ACTIVE = 0.
        /// </summary>
        public List<KHO> GetDsKhoDaCoGiaoDich()
        {
            // DISTINCT is needed because the join yields one row per matching transaction; without
            // it, a KHO with five transactions would appear five times.
            string sqlSelectAllKho = @"Select DISTINCT k.* from Kho k
                            join GIAO_DICH gd on gd.IS_ACTIVE = 0 and gd.KHO_NHAP = k.KHO_ID
                            where k.IS_ACTIVE =0";
            return context.Database.SqlQuery<KHO>(sqlSelectAllKho).ToList();
        }

        /// <summary>
        /// Gives the KHO_ID of the first active KHO managed by CO_SO_ID. FirstOrDefault yields 0
        /// when nothing matches, and the check below also maps any non-positive id to 0, so callers
        /// only ever see a positive id or 0.
        /// </summary>
        public decimal GetKhoIDByCoSoId(decimal CO_SO_ID)
        {
            decimal KHO_ID = All.Where(t => t.CO_SO_QUAN_LY == CO_SO_ID && (t.IS_ACTIVE == IS_ACTIVE.ACTIVE)).Select(t => t.KHO_ID).FirstOrDefault();
            if (KHO_ID > 0)
            {
                return KHO_ID;
            }

            return 0;
        }

        /// <summary>
        /// Reports KHO_CHI_TIET rows whose stored SO_LUONG disagrees with the quantity recomputed
        /// from transactions. Each KhoVatTuBO carries both figures plus the KHO_CHI_TIET_ID that
        /// CanBangLechKho takes.
        /// </summary>
        public List<KhoVatTuBO> GetDuLieuLechKho()
        {
            // kho_tmp keeps active KHO ids; khovattu_tmp takes their stored detail rows;
            // tonthucte_tmp sums signed transaction quantities per KHO, item, SO_LO, producer,
            // supplier, expiry and price. UNION would drop identical rows, so each line's
            // GIAO_DICH_VAT_TU_ID is selected to keep two equal lines from collapsing into one.
            // The (+) outer join keeps detail rows with no transactions, which get TON_THUC_TE 0.
            // The NVL sentinels ('NULL', 0, a 9999 date) let a null key on one side match a null
            // on the other. Example: stored 10, receipts 12, issues 5 gives 7 ≠ 10, so the row is
            // listed. A fixed list of KHO_CHI_TIET_ID values is always left out.
            string sqlBuilder = @"
                                    WITH kho_tmp AS
  (SELECT kho_id
  FROM kho k
  WHERE k.IS_ACTIVE = 0
  AND k.kho_id BETWEEN 1 AND (SELECT MAX(kho_id) FROM kho)
  ) ,
  khovattu_tmp AS
  (SELECT kct.KHO_ID ,
    kct.VAT_TU_ID,
    kct.SO_LO,
    kct.HAN_DUNG,
    kct.NHA_SAN_XUAT_ID,
    kct.nha_cung_cap_id,
    kct.DON_GIA,
    kct.SO_LUONG,
    kct.KHO_CHI_TIET_ID
  FROM KHO_CHI_TIET kct,
    kho_tmp k
  WHERE kct.kho_id = k.kho_id
  ) ,
  tonthucte_tmp AS
  (SELECT kho_id,
    vat_tu_id,
    so_lo,
    nha_san_xuat_id,
    nha_cung_cap_id,
    han_dung,
    don_gia,
    SUM(so_luong) TON_THUC_TE
  FROM
    (SELECT k.kho_id,
      gdvt.vat_tu_id,
      gdvt.so_lo,
      gdvt.nha_san_xuat_id,
      gdvt.nha_cung_cap_id,
      gdvt.han_dung,
      gdvt.don_gia,
      NVL(gdvt.so_luong,0) so_luong,
      gdvt.GIAO_DICH_VAT_TU_ID
    FROM GIAO_DICH_VAT_TU gdvt,
      GIAO_DICH gd,
      kho_tmp k
    WHERE gdvt.is_active   = 0
    AND gd.is_active       = 0
    AND gd.GIAO_DICH_ID    = gdvt.GIAO_DICH_ID
    AND gd.loai_giao_dich IN (1,2,3)
    AND gd.kho_nhap        = k.kho_id
    UNION
    SELECT k.kho_id,
      gdvt.vat_tu_id,
      gdvt.so_lo,
      gdvt.nha_san_xuat_id,
      gdvt.nha_cung_cap_id,
      gdvt.han_dung,
      gdvt.don_gia,
      -NVL(gdvt.so_luong,0) so_luong ,
      gdvt.GIAO_DICH_VAT_TU_ID
    FROM GIAO_DICH_VAT_TU gdvt,
      GIAO_DICH gd,
      kho_tmp k
    WHERE gdvt.is_active   = 0
    AND gd.is_active       = 0
    AND gd.GIAO_DICH_ID    = gdvt.GIAO_DICH_ID
    AND gd.loai_giao_dich IN (4,5,6,7,8)
    AND gd.kho_xuat        = k.kho_id
    )
  GROUP BY kho_id,
    vat_tu_id,
    so_lo,
    nha_san_xuat_id,
    nha_cung_cap_id,
    han_dung,
    don_gia
  )
SELECT t1.kho_id,
  t1.vat_tu_id,
  t1.so_lo,
  t1.han_dung,
  t1.nha_san_xuat_id,
  t1.nha_cung_cap_id,
  t1.don_gia,
  t1.SO_LUONG,
  NVL(t2.TON_THUC_TE,0) TON_THUC_TE,
  t1.KHO_CHI_TIET_ID
FROM khovattu_tmp t1,
  tonthucte_tmp t2
WHERE t1.KHO_ID               = t2.kho_id(+)
AND t1.VAT_TU_ID              = t2.vat_tu_id(+)
AND NVL(t1.so_lo, 'NULL')     = NVL(t2.so_lo(+),'NULL')
AND t1.nha_san_xuat_id        = t2.nha_san_xuat_id(+)
AND NVL(t1.nha_cung_cap_id,0) = NVL(t2.nha_cung_cap_id(+),0)
AND NVL(t1.han_dung, to_date('01/01/9999', 'dd/mm/yyyy')) = NVL(t2.han_dung(+), to_date('01/01/9999', 'dd/mm/yyyy'))
AND NVL(t1.DON_GIA,0)         = NVL(t2.don_gia(+),0)
AND t1.SO_LUONG              != NVL(t2.TON_THUC_TE,0)
AND t1.KHO_CHI_TIET_ID NOT   IN (167762,167710,381184,41525,44883,266106,47796,381186,47797,381187,103209,381188,70877,328872,381189,46682,62834,381190,62832,381191 ,62831,381192,62836,227272,82333,381196,82335,205716,82340,205725,82331,381197,82341,205726,381201,59171,381202,59169,47179,253434 ,20435,381204,381205,20420,23178,205753,23176,381206,381207,20424,381208,31106,381209,109858,383996,109870,381210,109862,118682,381212 ,93064,247008,93062,381213,381215,35873,381216,35878,381217,110816,381218,110812,381219,141971,23383,381220,150200,278215,150204,278217 ,150198,278213,150206,381221,150202,278216,150196,381222,150197,381223,150199,278214,150207,381224,269767,113058,269768,113057,269771,113056 ,290906,134892,290908,134894,290907,134893,381225,115896,267974,115897,381226,115904,107662,254198,107663,254199,107668,381227,254979,123139 ,127060,381228,381229,132879,65746,381231,381232,9391,381233,9390,381234,10178,14216,238132,87660,87661,93272,93273,142729,257607 ,142723,381239,
  142726,257602,142727,257603,381246,101705,53281,381251,51689,291159,55247,240823,70872,381252,155209,381253,381254,48453 ,381255,48451,381256,48456,381257,48450 ,101458,381258,381259,85768,29727,381264,135928,381273,135935,264170,116436,381276,43053,381277,381278,43051,44199,384001,381280,68700 ,68517,381281,68055,207452,68058,381282,108377,342552,108370,381285,108378,248169,108374,381286,108380,381287,107066,248463 ,102111,246829,102115,246832,102107,381288,102113,381290,105763,247974,105766,247977,105765,381291,107114,381292,107121,249770 ,107112,384002,107124,249773,107118,381294,107132,248289,107129,381295,99737,248405,174913,140262,381296,130959,381297,123675,130799 ,381299,154013,250447,250451,154016,125434,249599,125439,249602,142559,255529,142558,347367,142561,255530,142565,381300,381301,114284 ,381302,149909,264524,130634,264522,130630,381303,130234,381304,82173,381305,94738,242315,101216,381306,101218,381307,101213,149539 ,275383,149545,275388,147490,381308,195687,63269,
  204841,53973,381315,59062,96268,234412,96264,234410,96274,234415,60928,200935,35187,256915 ,35482,219580,381318,35760,58376,381319,33887,381320,107906,381322,128303,261994,381324,139366,381325,143060,381326,143063,139817,381327 ,136274,280513,139045,381328,144257,384003,12096,381330,15826,381336,15825,381337,11903,381338,15824,381339,11901,381340,61314,381341 ,56531,381342,56526,224532,56518,224534,21669,216167,21668,381343,68903,381349,18435,381351,381353,34763,17090,381354,16693,381355 ,18905,381356,18906,381357,18904,381358,16979,381359,16980,381360,19610,381361,19608,381362,22790,381363,16971,381364,16839,381365 ,20037,381368,21294,381377,381378,101589,102615,381379,100230,381381,381383,70672,84251,384004,381385,81397,361835,155076,381386,82362 ,384005,82369,384006,82368,144336,272340,189829,61835,381389,61829,189827,61832,189830,61839,69466,381391,69469,245672,69461,381392 ,69471,245675,66402,381393,66397,381394,66398,381395,121196,215936,121192,381396,77044,381397,381398,
  67311,381399,67317,381400,67309 ,214670,67313,381404,28066,381405,25441,186624,10059,13327,381407,40325,339375,381408,35126,62884,384007,36153,381412,36149,381413 ,82200,186664,381416,42263,25032,381417,36789,381418,57024,324840,57022,381419,381420,35694,384008,66136,381422,66133,381423,66132 ,35619,381424,119168,381425,67222,381427,43920,381428,63771,207643,43851,381430,44531,381431,45415,381432,381446,126469,381447,126471)
ORDER BY t2.kho_id,
  t2.vat_tu_id,
  t2.so_lo,
  t2.han_dung,
  t2.nha_san_xuat_id,
  t2.nha_cung_cap_id,
  t2.don_gia";

            // Runs through the base Query helper with no parameters, since the SQL contains none.
            return Query<KhoVatTuBO>(sqlBuilder).ToList();
        }

        /// <summary>
        /// Sets one KHO_CHI_TIET row's SO_LUONG to the quantity recomputed from transactions, and
        /// stamps NGUOI_SUA with userId and NGAY_SUA with the database time. It uses the same
        /// transaction types, signs and null-tolerant key matching as GetDuLieuLechKho, so it can
        /// be called with an id that report returned.
        /// </summary>
        public void CanBangLechKho(decimal khoChiTietId, decimal userId)
        {
            // Both values are bound as named parameters; khoChiTietId is used twice, once in the
            // subquery and once in the outer WHERE.
            DynamicParameters param = new DynamicParameters();
            StringBuilder sqlBuilder = new StringBuilder();
            sqlBuilder.Append("UPDATE KHO_CHI_TIET kct ");
            sqlBuilder.Append("SET kct.SO_LUONG = NVL(");
            sqlBuilder.Append("  (SELECT TonThucTe ");
            sqlBuilder.Append("  FROM ");
            sqlBuilder.Append("    (SELECT kho_id, ");
            sqlBuilder.Append("      vat_tu_id, ");
            sqlBuilder.Append("      so_lo, ");
            sqlBuilder.Append("      nha_san_xuat_id, ");
            sqlBuilder.Append("      nha_cung_cap_id, ");
            sqlBuilder.Append("      han_dung, ");
            sqlBuilder.Append("      don_gia, ");
            sqlBuilder.Append("      SUM(NVL(so_luong,0)) TonThucTe ");
            sqlBuilder.Append("    FROM ");
            sqlBuilder.Append("      (SELECT k.kho_id, ");
            sqlBuilder.Append("        gdvt.vat_tu_id, ");
            sqlBuilder.Append("        gdvt.so_lo, ");
            sqlBuilder.Append("        gdvt.nha_san_xuat_id, ");
            sqlBuilder.Append("        gdvt.nha_cung_cap_id, ");
            sqlBuilder.Append("        gdvt.han_dung, ");
            sqlBuilder.Append("        gdvt.don_gia, ");
            sqlBuilder.Append("        NVL(gdvt.so_luong,0) so_luong, ");
            sqlBuilder.Append("        gdvt.GIAO_DICH_VAT_TU_ID ");
            sqlBuilder.Append("      FROM GIAO_DICH_VAT_TU gdvt, ");
            sqlBuilder.Append("        GIAO_DICH gd, ");
            sqlBuilder.Append("        kho k ");
            sqlBuilder.Append("      WHERE gdvt.is_active   = 0 ");
            sqlBuilder.Append("      AND gd.is_active       = 0 ");
            sqlBuilder.Append("      AND gd.GIAO_DICH_ID    = gdvt.GIAO_DICH_ID ");
            sqlBuilder.Append("      AND gd.loai_giao_dich IN (1,2,3) ");
            sqlBuilder.Append("      AND gd.kho_nhap        = k.kho_id ");
            sqlBuilder.Append("      UNION ");
            sqlBuilder.Append("      SELECT k.kho_id, ");
            sqlBuilder.Append("        gdvt.vat_tu_id, ");
            sqlBuilder.Append("        gdvt.so_lo, ");
            sqlBuilder.Append("        gdvt.nha_san_xuat_id, ");
            sqlBuilder.Append("        gdvt.nha_cung_cap_id, ");
            sqlBuilder.Append("        gdvt.han_dung, ");
            sqlBuilder.Append("        gdvt.don_gia, ");
            sqlBuilder.Append("        -NVL(gdvt.so_luong,0) so_luong , ");
            sqlBuilder.Append("        gdvt.GIAO_DICH_VAT_TU_ID ");
            sqlBuilder.Append("      FROM GIAO_DICH_VAT_TU gdvt, ");
            sqlBuilder.Append("        GIAO_DICH gd, ");
            sqlBuilder.Append("        kho k ");
            sqlBuilder.Append("      WHERE gdvt.is_active   = 0 ");
            sqlBuilder.Append("      AND gd.is_active       = 0 ");
            sqlBuilder.Append("      AND gd.GIAO_DICH_ID    = gdvt.GIAO_DICH_ID ");
            sqlBuilder.Append("      AND gd.loai_giao_dich IN (4,5,6,7,8) ");
            sqlBuilder.Append("      AND gd.kho_xuat        = k.kho_id ");
            sqlBuilder.Append("      ) ");
            sqlBuilder.Append("    GROUP BY kho_id, ");
            sqlBuilder.Append("      vat_tu_id, ");
            sqlBuilder.Append("      so_lo, ");
            sqlBuilder.Append("      nha_san_xuat_id, ");
            sqlBuilder.Append("      nha_cung_cap_id, ");
            sqlBuilder.Append("      han_dung, ");
            sqlBuilder.Append("      don_gia ");
            sqlBuilder.Append("    ) x ");
            // The grouped totals are joined back to KHO_CHI_TIET on all seven keys. Restricting k2
            // to the target id below leaves at most the single group that matches that row.
            sqlBuilder.Append("  JOIN KHO_CHI_TIET k2 ");
            sqlBuilder.Append("  ON k2.KHO_ID                                              = x.kho_id ");
            sqlBuilder.Append("  AND x.VAT_TU_ID                                           = k2.vat_tu_id ");
            sqlBuilder.Append("  AND NVL(x.so_lo, 'NULL')                                  = NVL(k2.so_lo,'NULL') ");
            sqlBuilder.Append("  AND x.nha_san_xuat_id                                     = k2.nha_san_xuat_id ");
            sqlBuilder.Append("  AND NVL(x.nha_cung_cap_id,0)                              = NVL(k2.nha_cung_cap_id,0) ");
            sqlBuilder.Append("  AND NVL(k2.HAN_DUNG, to_date('01/01/9999', 'dd/mm/yyyy')) = NVL(x.HAN_DUNG, to_date('01/01/9999', 'dd/mm/yyyy')) ");
            sqlBuilder.Append("  AND NVL(x.DON_GIA,0)                                      = NVL(k2.DON_GIA,0) ");
            // If no transaction group matches this row, the scalar subquery yields NULL, and
            // NVL turns it into 0.
            sqlBuilder.Append("  AND k2.KHO_CHI_TIET_ID                                    = :khoChiTietId ");
            sqlBuilder.Append("  ), 0), ");
            sqlBuilder.Append("  NGUOI_SUA               = :userId, ");
            sqlBuilder.Append("  NGAY_SUA                = sysdate ");
            // Only the one row with this id is updated; if the id does not exist, the statement
            // changes nothing and raises no error.
            sqlBuilder.Append("WHERE kct.KHO_CHI_TIET_ID = :khoChiTietId");

            param.Add("userId", userId);
            param.Add("khoChiTietId", khoChiTietId);

            // Executed without a transaction of its own, through the base Execute helper.
            Execute(sqlBuilder.ToString(), param);
        }
        /// <summary>
        /// Filters active KHO rows by area. -1 means "no filter" for XA_ID and HUYEN_ID. The most
        /// specific level that is not -1 decides which branch runs.
        /// </summary>
        public List<KHO> GetKhoByTinhHuyenXa(int TINH_ID, int HUYEN_ID, int XA_ID)
        {
            // XA_ID is checked first and also pins HUYEN_ID. For example, TINH 1, HUYEN -1, XA 5
            // takes this branch and requires HUYEN_ID == -1 as well.
            if(XA_ID != -1)
            {
                return All.Where(o => o.TINH_ID == TINH_ID
                                        && o.HUYEN_ID == HUYEN_ID
                                        && o.XA_ID == XA_ID
                                        && (o.IS_ACTIVE == IS_ACTIVE.ACTIVE)).ToList();
            } else if(HUYEN_ID != -1)
            {
                return All.Where(o => o.TINH_ID == TINH_ID
                                        && o.HUYEN_ID == HUYEN_ID
                                        && (o.IS_ACTIVE == IS_ACTIVE.ACTIVE)).ToList();
            } 
            // When both lower levels are -1, only the province is matched. TINH_ID has no -1
            // shortcut, so -1 here is compared literally.
            return All.Where(o => o.TINH_ID == TINH_ID
                                    && (o.IS_ACTIVE == IS_ACTIVE.ACTIVE)).ToList();

        }

        /// <summary>
        /// Returns SO_LO rows with DON_GIA, TEN_VAT_TU and NGAY_GIAO_DICH for one KHO within a date
        /// range, newest first. It pages with Oracle ROWNUM unless pageNumber or pageSize is -1.
        /// </summary>
        public List<LoVacxinBO> GetDanhSachLoVacxin(int khoId, int pageNumber, int pageSize, string tuNgay, string toiNgay)
        {
            List<LoVacxinBO> result = new List<LoVacxinBO>();
            // A separate connection from GetDbConnection is used and disposed here, apart from the
            // Entity Framework context.
            using (IDbConnection con = GetDbConnection())
            {
                con.Open();

                string sqlBuilder = string.Empty;
                string sqlFilterQuery = string.Empty;
                string sqlPagination = string.Empty;
                // tuNgay and toiNgay must be dd/mm/yyyy strings, since to_date parses them in that
                // format. BETWEEN makes both ends inclusive, and with no time part the end date
                // matches only midnight of that day.
                sqlBuilder = @"select gdnsl.solonhap_id, gdvt.don_gia, vt.ten_vat_tu, gd.ngay_giao_dich, gdnsl.so_lo
                                from
                                    giao_dich_nhap_solo gdnsl, giao_dich_vat_tu gdvt, vat_tu vt, giao_dich gd
                                where
                                    gdnsl.kho_id = :khoId
                                    and gdnsl.solonhap_id = gdvt.solonhap_id
                                    and gdvt.vat_tu_id = vt.vat_tu_id
                                    and gdnsl.is_active = 0
                                    and gd.giao_dich_id = gdvt.giao_dich_id
                                    and gd.ngay_giao_dich between to_date(:tuNgay,'dd/mm/yyyy') and to_date(:toiNgay, 'dd/mm/yyyy')
                                ";
                // The sort must sit inside the innermost query so that ROWNUM is assigned after
                // ordering; otherwise pages would cut an unsorted set.
                sqlBuilder += " order by gd.ngay_giao_dich desc ";

                var param = new DynamicParameters();
                param.Add("khoId", khoId);
                param.Add("tuNgay", tuNgay);
                param.Add("toiNgay", toiNgay);
                // Example: pageNumber 3, pageSize 10 gives high_limit 30 and low_limit 20, so rows
                // 21–30 are returned. The limits are computed even when paging is off, but then
                // the SQL does not reference them.
                int high_limit = pageNumber * pageSize;
                int low_limit = (pageNumber - 1) * pageSize;
                param.Add("high_limit", high_limit);
                param.Add("low_limit", low_limit);

                if (pageNumber != -1 && pageSize != -1)
                {
                    // ROWNUM can only be limited from above in the same query, so the upper cut is
                    // made here and the row number is exposed as r for the outer filter.
                    sqlFilterQuery += @"select
                                solonhap_id,
                                don_gia,
                                ngay_giao_dich,
                                so_lo,
                                ten_vat_tu,
                                rownum as r
                            from (" + sqlBuilder + @" )
                            where rownum <= :high_limit
                            ";
                    // The lower cut uses the materialised r; a condition like rownum > 20 directly
                    // would return no rows.
                    sqlPagination += @"select
                                solonhap_id,
                                don_gia,
                                ngay_giao_dich,
                                so_lo,
                                ten_vat_tu
                            from (" + sqlFilterQuery + @" )
                            where r > :low_limit
                            ";
                    result = con.Query<LoVacxinBO>(sqlPagination, param).ToList();
                }
                else
                {
                    // With either value at -1 the whole ordered list for the range is returned.
                    result = con.Query<LoVacxinBO>(sqlBuilder, param).ToList();
                }

                con.Close();
                return result;

            }
        }

        /// <summary>
        /// Sets DON_GIA for every GIAO_DICH_VAT_TU row and every KHO_CHI_TIET row with the given
        /// SOLONHAP_ID. It commits only if both updates touched at least one row, and otherwise
        /// rolls back and throws ArgumentException.
        /// </summary>
        public void SaveUpdateDonGia(int solonhapId, int donGia)
        {
            using (IDbConnection con = GetDbConnection())
            {
                con.Open();
                using (IDbTransaction tran = con.BeginTransaction())
                {
                    string sqlBuilder = string.Empty;
                    string sqlUpdate = string.Empty;
                    sqlBuilder = @"update giao_dich_vat_tu
                            set don_gia = :donGia
                            where solonhap_id =: solonhapId
                                ";
                    var param = new DynamicParameters();
                    param.Add("solonhapId", solonhapId);
                    param.Add("donGia", donGia);
                    // The row count is kept so that the check below can also reject the case where
                    // only KHO_CHI_TIET matched.
                    var gdvtCount = con.Execute(sqlBuilder, param);

                    sqlUpdate = @"update kho_chi_tiet
                            set don_gia = :donGia
                            where solonhap_id =: solonhapId
                                ";

                    // The KHO_CHI_TIET update is the left operand, so it always runs before
                    // gdvtCount is tested. Example: 3 GIAO_DICH_VAT_TU rows and 0 KHO_CHI_TIET
                    // rows lead to a rollback.
                    if (con.Execute(sqlUpdate, param) == 0 || gdvtCount == 0)
                    {
                        tran.Rollback();
                        throw new ArgumentException("Update đơn giá không thành công");
                    }

                    // Reached only when both statements reported changed rows.
                    tran.Commit();
                }

                con.Close();

                
            }
        }

        /// <summary>
        /// Returns KHO rows that appear as KHO_NHAP in some active GIAO_DICH and as KHO_XUAT in
        /// some active GIAO_DICH. Both transactions must fall strictly within 100 days before or
        /// after the database's current time.
        /// </summary>
        public List<KHO> GetDsKhoCoGiaoDichNhapTrongNgay()
        {
            // The two joins use the same CTE independently, so the two roles may come from
            // different transactions. DISTINCT folds the many row combinations into one row per
            // KHO.
            string sqlSelectKho = @" with gd as (
                            select KHO_NHAP, KHO_XUAT from GIAO_DICH 
                            where IS_ACTIVE = 0
                            and NGAY_GIAO_DICH > sysdate - 100
                            and NGAY_GIAO_DICH < sysdate + 100
                            )
                            select DISTINCT k.* from KHO k
                            join gd g on g.KHO_NHAP = k.kho_id
                            join gd g2 on g2.KHO_XUAT = k.kho_id
                             ";
            return context.Database.SqlQuery<KHO>(sqlSelectKho).ToList();
        }
        /// <summary>
        /// Builds per-facility totals of GIAO_DICH_VAT_TU quantities for one day, with one output
        /// column per name in lstTenBien. Column i counts VACXIN_2 items with covid = 1 whose
        /// TEN_VACXIN or TEN_THUONG_MAI contains lstTenVacxin[i], case-insensitively. The result is
        /// mapped to T by column name.
        /// </summary>
        public List<T> GetDuLieuPhanBoVacxin<T>(List<string> lstTenBien, string ngay, List<string> lstTenVacxin, bool theoCSYT, bool theoSoLo, bool nhapXuat)
        {
            try
            {
            DynamicParameters param = new DynamicParameters();
            // nhapXuat true counts transactions where the facility's KHO received (KHO_NHAP), and
            // false where it issued (KHO_XUAT).
            string so_luong_filter = nhapXuat ? "kho_nhap" : "kho_xuat";
                string fields_A = "";
                string fields_B = "";
                string fields_C = "";
                string fields_D = "";
                // theoCSYT groups by facility and returns its ids and names with the area names.
                // Otherwise it groups only by the GSO_ID of the province, district and ward, so
                // facilities in the same ward are summed together.
                if (theoCSYT)
                {
                    fields_A += @" cstc.coso_id as healthfacilities_id  
                                , tinh.tinh_id as province_id
                                , huyen.huyen_id as district_id
                                , xa.xa_id as ward_id
                                , cstc.tencoso as healthfacilities_name
                                , tinh.tentinh as province_name
                                , huyen.tenhuyen as district_name
                                , xa.tenxa as ward_name";
                    fields_B += @" cstc.coso_id   
                                , cstc.tencoso
                                , tinh.tinh_id
                                , huyen.huyen_id
                                , xa.xa_id
                                , tinh.tentinh
                                , huyen.tenhuyen
                                , xa.tenxa";
                }
                else
                {
                    // These area ids come from LEFT JOINs, so a facility whose area row is missing
                    // or inactive groups under null.
                    fields_A += @" tinh.gso_id as province_id
                                , huyen.gso_id as district_id
                                , xa.gso_id as ward_id ";
                    fields_B += @" tinh.gso_id, huyen.gso_id, xa.gso_id ";
                }
                // theoSoLo adds SO_LO both to the inner grouping (fields_C and fields_D) and to
                // the outer grouping (fields_A and fields_B), which splits every total by batch.
                if (theoSoLo)
                {
                    fields_A += ", pb.so_lo so_lo ";
                    fields_B += ", pb.so_lo ";
                    fields_C += ", gdct.so_lo so_lo ";
                    fields_D += ", gdct.so_lo ";
                }
                // Each UNION ALL branch must return the same columns in the same order. So branch
                // i carries the real sum under lstTenBien[i] and a literal 0 under every other
                // name. For example, with names A and B, branch 0 selects sum AS A, 0 AS B, and
                // branch 1 selects 0 AS A, sum AS B.
                List<string> lstField_Vacxin_A = new List<string>();
                for (int i = 0; i < lstTenBien.Count; i++)
                {
                    lstField_Vacxin_A.Add(fields_C);
                    for (int j = 0; j < lstTenBien.Count; j++)
                    {
                        if (i == j)
                        {
                            lstField_Vacxin_A[i] += ", nvl(sum(gdct.so_luong),0) " + lstTenBien[j];
                        }
                        else
                        {
                            lstField_Vacxin_A[i] += ", 0 " + lstTenBien[j];
                        }
                    }
                    // The outer query then adds the branches together per group, so each column
                    // ends up holding only its own branch's sum.
                    fields_A += ", nvl(sum(pb." + lstTenBien[i] + "),0) " + lstTenBien[i];
                }

                string squery_pb = "";

                // lstTenVacxin is indexed with the same i, so it needs at least as many entries as
                // lstTenBien. An empty lstTenBien leaves the CTE body empty. In both cases the
                // failure ends in the catch below.
                for (int i = 0; i < lstTenBien.Count; i++)
                {
                    if (i > 0)
                    {
                        squery_pb += " UNION ALL ";
                    }
                    // The names in lstTenBien and the chosen field lists are placed into the SQL
                    // text as they are. Only the day and the name patterns are bound as
                    // parameters. The day is compared as a dd/MM/yyyy string, so ngay must use
                    // that format.
                    squery_pb += @"select k.co_so_quan_ly coso_id
                                        , nvl(sum(gdct.so_luong),0) tong_so_mui_phan_bo 
                                        " + lstField_Vacxin_A[i] + @"
                                from kho k 
                                    left join giao_dich gd on gd." + so_luong_filter + @" = k.kho_id and gd.is_active = 0 
                                    left join giao_dich_vat_tu gdct on gdct.giao_dich_id = gd.giao_dich_id and gdct.is_active = 0
                                where k.is_active = 0
                                and to_char(gd.ngay_giao_dich,'dd/MM/yyyy') = :ngay 
                                and gdct.vat_tu_id in (select vx.vat_tu_id
                                                                        from vacxin_2 vx 
                                                                    where vx.is_active = 0 and vx.covid = 1
                                                                    and (lower(vx.ten_vacxin) like lower(:tenVacxin" + i + ") OR lower(vx.ten_thuong_mai) like lower(:tenVacxin" + i + @"))
                                                                    )
                                    group by k.co_so_quan_ly " + fields_D;
                    // Wrapping the value in % turns the LIKE into a "contains" match.
                    param.Add("tenVacxin" + i, "%" + lstTenVacxin[i] + "%");
                }

                // Starts from every active facility whose HINHTHUC is one of three
                // LoaiCoSoTiemChung values, so facilities with no matching transactions still
                // appear with zero totals. tong_so_mui_phan_bo sums the per-branch totals.
                string sqlBuilder = @"with phanbovacxin as (
                                    " + squery_pb + @" 
                                    )   
                                select " + fields_A + @"
                                    , nvl(sum(pb.tong_so_mui_phan_bo),0) tong_so_mui_phan_bo
                                    
                                from cosotiemchung cstc
                                left join phanbovacxin pb on pb.coso_id = cstc.coso_id
                                    left join tinh on tinh.tinh_id = cstc.tinh_id and tinh.is_active = 0
                                    left join huyen on huyen.huyen_id = cstc.huyen_id and huyen.is_active = 0
                                    left join xa on xa.xa_id = cstc.xa_id and xa.is_active = 0
                                where cstc.is_active = 0 
                                    -- and cstc.ma_cskcb is not null
                                    and (cstc.hinhthuc = " + (int)LoaiCoSoTiemChung.CSYT + " or cstc.hinhthuc = " + (int)LoaiCoSoTiemChung.UBNDXP + " or cstc.hinhthuc = " + (int)LoaiCoSoTiemChung.TXTC + @")
                                group by " + fields_B;
                
                // One :ngay value is shared by every UNION ALL branch.
                param.Add("ngay", ngay);

                var result = Query<T>(sqlBuilder, param).ToList();

                return result;
            }
            catch
            {
                // Any failure, including a bad list length or an SQL error, gives an empty list;
                // callers cannot tell it apart from a day with no data.
                return new List<T>();
            }
        }
    }
}
