/*
 * Reads and changes KHO_VAT_TU rows through the inherited All query and repository, and runs
 * hand-built Oracle SQL through the shared Entity Framework context to produce listings. The
 * simple lookups filter All on IS_ACTIVE 0 plus ids. Save writes one row through the repository,
 * while UpdateWithRawQuery and DeleteWithRawQuery run direct SQL on a single key. The listing
 * methods build SQL with StringBuilder and add each OracleParameter where its placeholder is
 * written, then map rows onto CommonBusiness objects with SqlQuery. GetDanhSachVatTuTonKho merges
 * opening balances with movements since the start of the month in memory. XoaKhoVatTuTheoVatTuId
 * applies a transaction's lines to matching KHO_VAT_TU quantities and saves once at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Model.TCMR;
using DAL.Repository;
using Oracle.ManagedDataAccess.Client;
using System.Data.Entity;
using System.Data;

namespace Business.Business
{
  /// <summary>
  /// Access to KHO_VAT_TU built on GenericBussiness; repository, context and All are inherited from
  /// the base class and used throughout the methods below.
  /// </summary>
  public class KhoVatTuBusiness : GenericBussiness<KHO_VAT_TU>
  {
    /// <summary>
    /// The same context argument goes to the base constructor and to KhoVatTuRepository, so raw-SQL
    /// calls on context and repository calls come from one argument. GetDanhSachVatTuTonKho passes
    /// its context on to GiaoDichVatTuBusiness in the same way.
    /// </summary>
    public KhoVatTuBusiness(Entities context = null) : base(context)
    {
      this.repository = new KhoVatTuRepository(context);
    }

    /// <summary>
    /// Returns the first row with this VAT_TU_ID and IS_ACTIVE 0, or null when there is none. The
    /// query has no ordering, so when several rows match, the database decides which one comes
    /// back.
    /// </summary>
    public KHO_VAT_TU GetKhoVatTuByVatTuId(decimal VAT_TU_ID)
    {
      var item = All.Where(t => t.VAT_TU_ID == VAT_TU_ID
                             && t.IS_ACTIVE == 0).FirstOrDefault();
      return item;
    }

    /// <summary>
    /// Same lookup keyed on KHO_VAT_TU_ID. Because of the IS_ACTIVE 0 filter, an existing id whose
    /// IS_ACTIVE has any other value still gives null.
    /// </summary>
    public KHO_VAT_TU GetKhoVatTuByKhoVatTuId(decimal KHO_VAT_TU_ID)
    {
      var item = All.Where(t => t.KHO_VAT_TU_ID == KHO_VAT_TU_ID
                             && t.IS_ACTIVE == 0).FirstOrDefault();
      return item;
    }

    /// <summary>
    /// Returns every IS_ACTIVE 0 row for one item in one KHO_ID. When nothing matches, the result
    /// is an empty list, not null.
    /// </summary>
    public List<KHO_VAT_TU> GetListKhoVatTuByKhoVaVatTuId(decimal VAT_TU_ID, decimal KHO_ID)
    {
      var item = All.Where(t => t.VAT_TU_ID == VAT_TU_ID
                             && t.KHO_ID == KHO_ID
                             && t.IS_ACTIVE == 0).ToList();
      return item;
    }

    /// <summary>
    /// Inserts when KHO_VAT_TU_ID is 0 and updates otherwise, then saves through the repository
    /// straight away.
    /// </summary>
    public decimal Save(KHO_VAT_TU khoVatTu)
    {
      try
      {
        if (khoVatTu.KHO_VAT_TU_ID == 0)
        {
          repository.Insert(khoVatTu);
        }
        else
        {
          repository.Update(khoVatTu);
        }
        repository.Save();
        // The id is read after Save, so the caller receives any key value the save writes back to
        // the entity.
        return khoVatTu.KHO_VAT_TU_ID;
      }
      catch (Exception ex)
      {
        // Any failure is rethrown as a plain Exception that carries only the message; the original
        // exception type and stack trace are not passed on.
        throw new Exception(ex.Message);
      }
    }

    /// <summary>
    /// Overwrites every listed column of the row with the entity's KHO_VAT_TU_ID, using the
    /// entity's values. The SQL goes straight to the database, so tracked copies of that row in the
    /// context keep their old values.
    /// </summary>
    public decimal UpdateWithRawQuery(KHO_VAT_TU khoVatTu)
    {
      try
      {
        string sql = @"UPDATE KHO_VAT_TU SET
                                KHO_ID = :pKHO_ID,
                                VAT_TU_ID = :pVAT_TU_ID,
                                SO_LUONG= :pSO_LUONG,
                                DON_GIA = :pDON_GIA,
                                SO_LO = :pSO_LO,
                                NGAY_SAN_XUAT = :pNGAY_SAN_XUAT,
                                HAN_DUNG = :pHAN_DUNG,
                                NGUOI_SUA = :pNGUOI_SUA,
                                NGAY_SUA = :pNGAY_SUA,
                                IS_ACTIVE = :pIS_ACTIVE,
                                CHI_THI_DONG_BANG = :pCHI_THI_DONG_BANG,
                                CHI_THI_NHIET_DO = :pCHI_THI_NHIET_DO,
                                NGAY_NHAP_KHO = :pNGAY_NHAP_KHO,
                                NGAY_XUAT_KHO = :pNGAY_XUAT_KHO,
                                NHA_SAN_XUAT_ID = :pNHA_SAN_XUAT_ID,
                                NHA_CUNG_CAP_ID = :pNHA_CUNG_CAP_ID,
                                NGUON_CUNG_CAP_ID = :pNGUON_CUNG_CAP_ID,
                                GHI_CHU = :pGHI_CHU
                                WHERE KHO_VAT_TU_ID = :pKHO_VAT_TU_ID";

        // The list follows the order of the placeholders in the SQL and ends with the key used by
        // the WHERE clause. Adding or moving a column means changing the SQL and this list
        // together.
        List<OracleParameter> parammeters = new List<OracleParameter>();
        parammeters.Add(new OracleParameter("pKHO_ID", khoVatTu.KHO_ID));
        parammeters.Add(new OracleParameter("pVAT_TU_ID", khoVatTu.VAT_TU_ID));
        parammeters.Add(new OracleParameter("pSO_LUONG", khoVatTu.SO_LUONG));
        parammeters.Add(new OracleParameter("pDON_GIA", khoVatTu.DON_GIA));
        parammeters.Add(new OracleParameter("pSO_LO", khoVatTu.SO_LO));
        parammeters.Add(new OracleParameter("pNGAY_SAN_XUAT", khoVatTu.NGAY_SAN_XUAT));
        parammeters.Add(new OracleParameter("pHAN_DUNG", khoVatTu.HAN_DUNG));
        parammeters.Add(new OracleParameter("pNGUOI_SUA", khoVatTu.NGUOI_SUA));
        parammeters.Add(new OracleParameter("pNGAY_SUA", khoVatTu.NGAY_SUA));
        parammeters.Add(new OracleParameter("pIS_ACTIVE", khoVatTu.IS_ACTIVE));
        parammeters.Add(new OracleParameter("pCHI_THI_DONG_BANG", khoVatTu.CHI_THI_DONG_BANG));
        parammeters.Add(new OracleParameter("pCHI_THI_NHIET_DO", khoVatTu.CHI_THI_NHIET_DO));
        parammeters.Add(new OracleParameter("pNGAY_NHAP_KHO", khoVatTu.NGAY_NHAP_KHO));
        parammeters.Add(new OracleParameter("pNGAY_XUAT_KHO", khoVatTu.NGAY_XUAT_KHO));
        parammeters.Add(new OracleParameter("pNHA_SAN_XUAT_ID", khoVatTu.NHA_SAN_XUAT_ID));
        parammeters.Add(new OracleParameter("pNHA_CUNG_CAP_ID", khoVatTu.NHA_CUNG_CAP_ID));
        parammeters.Add(new OracleParameter("pNGUON_CUNG_CAP_ID", khoVatTu.NGUON_CUNG_CAP_ID));
        parammeters.Add(new OracleParameter("pGHI_CHU", khoVatTu.GHI_CHU));
        parammeters.Add(new OracleParameter("pKHO_VAT_TU_ID", khoVatTu.KHO_VAT_TU_ID));

        // Returns the ExecuteSqlCommand result, which for this UPDATE is 0 when no row has the
        // given KHO_VAT_TU_ID.
        return context.Database.ExecuteSqlCommand(sql, parammeters.ToArray());
      }
      catch (Exception ex)
      {
        // Any exception is caught and reported as 0, the same value an update that matched no row
        // returns.
        return 0;
      }
    }
    /// <summary>
    /// Removes the row whose KHO_VAT_TU_ID matches the argument's; only the key is read from the
    /// entity. Returns the ExecuteSqlCommand result, which is 0 when nothing matched.
    /// </summary>
    public decimal DeleteWithRawQuery(KHO_VAT_TU khoVatTu)
    {
      try
      {
        string sql = @"DELETE FROM KHO_VAT_TU  WHERE KHO_VAT_TU_ID = :pKHO_VAT_TU_ID";

        List<OracleParameter> parammeters = new List<OracleParameter>();

        parammeters.Add(new OracleParameter("pKHO_VAT_TU_ID", khoVatTu.KHO_VAT_TU_ID));

        return context.Database.ExecuteSqlCommand(sql, parammeters.ToArray());
      }
      catch (Exception ex)
      {
        // Exceptions are caught here as well and give 0.
        return 0;
      }
    }

    /// <summary>
    /// Like GetListKhoVatTuByKhoVaVatTuId, but keeps only rows whose SO_LUONG is above 0, so rows
    /// at zero or below are left out.
    /// </summary>
    public List<KHO_VAT_TU> GetListKhoVatTuTonKho(decimal VAT_TU_ID, decimal KHO_ID)
    {
      var item = All.Where(t => t.VAT_TU_ID == VAT_TU_ID
                             && t.KHO_ID == KHO_ID
                             && t.SO_LUONG > 0
                             && t.IS_ACTIVE == 0).ToList();
      return item;
    }

    // Lấy danh sách số lô vacxin trong kho(Dùng cho giao dịch)
    public List<CommonBusiness.VatTuBO> GetDanhSachSoLoVacXin(decimal CO_SO_ID, int VACXIN_ID)
    {
      // Lists KHO_CHI_TIET lots for the VAT_TU_ID that VACXIN_2 links to this VACXIN_ID, in every
      // IS_ACTIVE 0 KHO whose CO_SO_QUAN_LY is CO_SO_ID. This SQL reads KHO_CHI_TIET, not the
      // KHO_VAT_TU table this class maps.
      StringBuilder esql = new StringBuilder();
      esql.Append("SELECT kvt.KHO_CHI_TIET_ID AS VatTuID, ");
      esql.Append("  kvt.SO_LO          AS SoLo ");
      esql.Append("FROM KHO k ");
      esql.Append("JOIN KHO_CHI_TIET kvt ");
      esql.Append("ON kvt.KHO_ID = k.KHO_ID ");
      esql.Append("JOIN VACXIN_2 vx ");
      esql.Append("ON vx.VAT_TU_ID     = kvt.VAT_TU_ID ");
      esql.Append("WHERE  vx.is_active    = 0 ");
      esql.Append("AND k.is_active     = 0 ");
      esql.Append("AND k.CO_SO_QUAN_LY = :pCO_SO_ID ");
      esql.Append("AND vx.VACXIN_ID    = :pVACXIN_ID ");
      // Keeps lots with positive SO_LUONG whose HAN_DUNG is today or later. trunc(sysdate) drops
      // the time of day, so a HAN_DUNG of today at 00:00 still passes when run at 15:00. Rows with
      // the soonest HAN_DUNG come first.
      esql.Append("AND kvt.SO_LUONG > 0 AND kvt.HAN_DUNG >= trunc(sysdate) ORDER BY kvt.HAN_DUNG");

      List<OracleParameter> paraList = new List<OracleParameter>();
      paraList.Add(new OracleParameter("pCO_SO_ID", CO_SO_ID));
      paraList.Add(new OracleParameter("pVACXIN_ID", VACXIN_ID));

      object[] paramsArr = paraList.ToArray();

      // SqlQuery fills VatTuBO by matching the column aliases VatTuID and SoLo to property names,
      // so the aliases and the property names must stay the same.
      return context.Database.SqlQuery<CommonBusiness.VatTuBO>(esql.ToString(), paramsArr).ToList();
    }

    // Lấy danh sách số lô vacxin trong kho(Dùng cho giao dịch)
    public List<CommonBusiness.VacxinSoLoBO> GetDanhSachSoLoVacXin(decimal KE_HOACH_TIEM_ID)
    {
      // Uses the same lot filter, but takes the KHO and the VACXIN_ID values from the
      // KE_HOACH_TIEM row. The KHO is the one whose co_so_quan_ly is the plan's co_so_id. Each
      // vacxin_id listed in ke_hoach_tiem_vacxin adds its lots, so one call can return lots for
      // several VacXinID values.
      StringBuilder esql = new StringBuilder();
      esql.Append("SELECT kvt.KHO_CHI_TIET_ID AS VatTuID, ");
      esql.Append("    kvt.SO_LO          AS SoLo, ");
      esql.Append("    vx.vacxin_id       AS VacXinID, ");
      esql.Append("    vx.ten_vacxin      AS VacXinName ");
      esql.Append("FROM ke_hoach_tiem kht ");
      esql.Append("JOIN ke_hoach_tiem_vacxin khtvx on khtvx.ke_hoach_tiem_id = kht.ke_hoach_tiem_id ");
      esql.Append("JOIN vacxin_2 vx on vx.vacxin_id = khtvx.vacxin_id ");
      esql.Append("JOIN kho k on k.co_so_quan_ly = kht.co_so_id ");
      esql.Append("JOIN kho_chi_tiet kvt on kvt.kho_id = k.kho_id and kvt.vat_tu_id = vx.vat_tu_id ");
      esql.Append("where kht.ke_hoach_tiem_id = :pKE_HOACH_TIEM_ID ");
      esql.Append("AND kht.is_active = 0 AND k.is_active = 0 AND  vx.is_active = 0 ");
      // Rows for different VacXinID values are ordered only by HAN_DUNG and are mixed together,
      // not grouped by VacXinID.
      esql.Append("AND kvt.SO_LUONG > 0 AND kvt.HAN_DUNG >= trunc(sysdate) ORDER BY kvt.HAN_DUNG");

      List<OracleParameter> paraList = new List<OracleParameter>();
      paraList.Add(new OracleParameter("pKE_HOACH_TIEM_ID", KE_HOACH_TIEM_ID));

      object[] paramsArr = paraList.ToArray();

      // VacxinSoLoBO receives the aliases VatTuID, SoLo, VacXinID and VacXinName.
      return context.Database.SqlQuery<CommonBusiness.VacxinSoLoBO>(esql.ToString(), paramsArr).ToList();
    }

    // Lấy danh sách số lô dung mới vacxin trong kho(Dùng cho giao dịch)
    public List<CommonBusiness.VatTuBO> GetDanhSachSoLoDungMoi(decimal CO_SO_ID, int VACXIN_ID)
    {
      StringBuilder esql = new StringBuilder();
      esql.Append("SELECT kvt.KHO_CHI_TIET_ID AS VatTuID, ");
      esql.Append("  kvt.SO_LO          AS SoLo ");
      esql.Append("FROM KHO k ");
      esql.Append("JOIN KHO_CHI_TIET kvt ");
      esql.Append("ON kvt.KHO_ID = k.KHO_ID ");
      esql.Append("JOIN VACXIN_2 vx ");
      // The only difference from GetDanhSachSoLoVacXin is this join. It matches kvt.VAT_TU_ID to
      // vx.DUNG_MOI_ID instead of vx.VAT_TU_ID, so it lists lots of the item stored in DUNG_MOI_ID
      // for that VACXIN_ID.
      esql.Append("ON vx.DUNG_MOI_ID     = kvt.VAT_TU_ID ");
      esql.Append("WHERE vx.is_active    = 0 ");
      esql.Append("AND k.is_active     = 0 ");
      esql.Append("AND k.CO_SO_QUAN_LY = :pCO_SO_ID ");
      esql.Append("AND vx.VACXIN_ID    = :pVACXIN_ID ");
      esql.Append("AND kvt.SO_LUONG > 0 AND kvt.HAN_DUNG >= trunc(sysdate) ORDER BY kvt.HAN_DUNG");

      List<OracleParameter> paraList = new List<OracleParameter>();
      paraList.Add(new OracleParameter("pCO_SO_ID", CO_SO_ID));
      paraList.Add(new OracleParameter("pVACXIN_ID", VACXIN_ID));

      object[] paramsArr = paraList.ToArray();

      return context.Database.SqlQuery<CommonBusiness.VatTuBO>(esql.ToString(), paramsArr).ToList();
    }
    /// <summary>
    /// Totals the GIAO_DICH_VAT_TU quantities per item for transactions issued from KhoID
    /// (gd.KHO_XUAT) that pass the LOAI_GIAO_DICH and status filters below. The two threshold
    /// arguments are sent back as constant columns on each row.
    /// </summary>
    public List<CommonBusiness.KhoVatTuBO> GetDanhSachVacXinXuatChuaNhapSoluongRawQuery(int LOAI_VAT_TU, decimal KhoID,decimal MUCTOITHIEU_KHO , decimal MUCTOIDA_KHO )
    {
      List<OracleParameter> paraList = new List<OracleParameter>();
      StringBuilder eSql = new StringBuilder(); 
      //lấy vac xin xuat kho chua nhap se dựa trên giao_dich 
      eSql.Append("SELECT gdvt.VAT_TU_ID, ");
      eSql.Append("  vt.TEN_VAT_TU,vt.LOAI_VAT_TU_ID, ");
      eSql.Append(":pMUC_TOI_THIEU  MUC_TOI_THIEU, ");
      // Each OracleParameter is added right after its placeholder is written, so the list stays in
      // placeholder order whether or not the optional TCMR filter is added.
      paraList.Add(new OracleParameter("pMUC_TOI_THIEU", MUCTOITHIEU_KHO));
      eSql.Append(":pMUC_TOI_DA MUC_TOI_DA, ");
      paraList.Add(new OracleParameter("pMUC_TOI_DA", MUCTOIDA_KHO));
      eSql.Append("  TO_CHAR(SUM(gdvt.SO_LUONG)) SO_LIEU_STRING ");
      eSql.Append("FROM GIAO_DICH gd ");
      eSql.Append("JOIN GIAO_DICH_VAT_TU gdvt ");
      eSql.Append("ON gd.GIAO_DICH_ID = gdvt.GIAO_DICH_ID ");
      eSql.Append("LEFT JOIN VAT_TU_NHA_SAN_XUAT vtnsx ");
      eSql.Append("ON gdvt.VAT_TU_ID        = vtnsx.VAT_TU_ID ");
      eSql.Append("AND gdvt.NHA_SAN_XUAT_ID = vtnsx.NHA_SAN_XUAT_ID ");
      eSql.Append("JOIN VAT_TU vt ");
      eSql.Append("ON gdvt.VAT_TU_ID = vt.VAT_TU_ID ");
      eSql.Append("JOIN LOAI_GIAO_DICH lgd ");
      eSql.Append("ON gd.LOAI_GIAO_DICH           = lgd.LOAI_GIAO_DICH_ID ");

      eSql.Append("WHERE gd.KHO_XUAT              = :pKHO_ID ");
      paraList.Add(new OracleParameter("pKHO_ID", KhoID));
      // A LOAI_VAT_TU of 0 means no filter on vt.TCMR; any other value must equal it.
      if (LOAI_VAT_TU != 0)
      {
        eSql.Append(" AND vt.TCMR = :pLOAI_VAT_TU ");
        paraList.Add(new OracleParameter("pLOAI_VAT_TU", LOAI_VAT_TU));
      }
      eSql.Append("AND gd.IS_ACTIVE = 0 ");
      // vtnsx is a LEFT JOIN, but this condition drops lines with no matching VAT_TU_NHA_SAN_XUAT,
      // because their vtnsx.IS_ACTIVE is NULL.
      eSql.Append("AND vtnsx.IS_ACTIVE = 0 ");
      eSql.Append("AND gdvt.IS_ACTIVE = 0 ");
      eSql.Append("AND vt.IS_ACTIVE  = 0 ");
      eSql.Append("AND lgd.HINH_THUC  = 1");
      // This fragment starts with a space because the HINH_THUC fragment has none at its end. Only
      // transactions whose LOAI_GIAO_DICH has HINH_THUC 1 and code X_CAP or X_TRA, and whose
      // TRANG_THAI_GIAO_DICH_ID is 1, are counted.
      eSql.Append(" AND (lgd.MA_LOAI_GIAO_DICH = 'X_CAP' OR lgd.MA_LOAI_GIAO_DICH ='X_TRA' ) ");
      eSql.Append(" AND gd.TRANG_THAI_GIAO_DICH_ID = 1 ");
      // The grouped SUM reaches the caller as text in SO_LIEU_STRING through TO_CHAR.
      eSql.Append("GROUP BY gdvt.VAT_TU_ID, vt.TEN_VAT_TU,vt.LOAI_VAT_TU_ID");


      object[] paramsArr = paraList.ToArray();
      return context.Database.SqlQuery<CommonBusiness.KhoVatTuBO>(eSql.ToString(), paramsArr).ToList();
    }

    /// <summary>
    /// Totals KHO_VAT_TU.SO_LUONG per item in KhoID over IS_ACTIVE 0 rows whose quantity is not 0;
    /// negative quantities count in the sum. Example: rows of 40, -5 and 0 for one item give
    /// SO_LIEU_STRING '35'.
    /// </summary>
    public List<CommonBusiness.KhoVatTuBO> GetDanhSachVacXinTonKhoTheoSoLuongRawQuery(int LOAI_VAT_TU, decimal KhoID ,decimal MUCTOITHIEU_KHO , decimal MUCTOIDA_KHO )
    {
      List<OracleParameter> paraList = new List<OracleParameter>();
      StringBuilder eSql = new StringBuilder();
      eSql.Append("SELECT kvt.VAT_TU_ID, vt.TEN_VAT_TU, ");
      eSql.Append(":pMUC_TOI_THIEU  MUC_TOI_THIEU, ");
      paraList.Add(new OracleParameter("pMUC_TOI_THIEU", MUCTOITHIEU_KHO));
      eSql.Append(":pMUC_TOI_DA MUC_TOI_DA, ");
      paraList.Add(new OracleParameter("pMUC_TOI_DA", MUCTOIDA_KHO));
      eSql.Append("  vt.LOAI_VAT_TU_ID, ");
      eSql.Append("  TO_CHAR(SUM(kvt.SO_LUONG)) SO_LIEU_STRING ");
      eSql.Append("FROM KHO_VAT_TU kvt ");
      eSql.Append("LEFT JOIN VAT_TU_NHA_SAN_XUAT vtnsx ");
      eSql.Append("ON kvt.VAT_TU_ID        = vtnsx.VAT_TU_ID ");
      eSql.Append("AND kvt.NHA_SAN_XUAT_ID = vtnsx.NHA_SAN_XUAT_ID ");
      eSql.Append("JOIN VAT_TU vt ");
      eSql.Append("ON kvt.VAT_TU_ID    = vt.VAT_TU_ID ");
      eSql.Append("WHERE kvt.KHO_ID    =:pKHO_ID ");
      paraList.Add(new OracleParameter("pKHO_ID", KhoID));
      if (LOAI_VAT_TU != 0)
      {
        eSql.Append(" AND vt.TCMR = :pLOAI_VAT_TU ");
        paraList.Add(new OracleParameter("pLOAI_VAT_TU", LOAI_VAT_TU));
      }
      eSql.Append("AND kvt.SO_LUONG <> 0 ");
      eSql.Append("AND kvt.IS_ACTIVE   = 0 ");
      eSql.Append("AND vt.IS_ACTIVE    = 0 ");
      // As in the query above, this condition removes rows that have no active VAT_TU_NHA_SAN_XUAT
      // match, even though the join is a LEFT JOIN.
      eSql.Append("AND vtnsx.IS_ACTIVE = 0 ");
      eSql.Append("GROUP BY kvt.VAT_TU_ID, vt.TEN_VAT_TU,vt.LOAI_VAT_TU_ID");

      object[] paramsArr = paraList.ToArray();
      return context.Database.SqlQuery<CommonBusiness.KhoVatTuBO>(eSql.ToString(), paramsArr).ToList();
    }
    /// <summary>
    /// One row per stock record, ordered by item name and then by expiry. SO_LUONG_LO divides the
    /// quantity by the conversion factor; for example, 50 with a factor of 10 gives 5. The database
    /// returns NULL when the factor is NULL or 0, and NVL turns that into 0.
    /// </summary>
    public List<CommonBusiness.KhoVatTuBO> GetDanhSachVacXinTonKhoRawQuery(int LOAI_VAT_TU, decimal KhoID, decimal HANSUDUNG_KHO , decimal MUCTOITHIEU_KHO , decimal MUCTOIDA_KHO  )
    {
      // Row-level counterpart of GetDanhSachVacXinTonKhoTheoSoLuongRawQuery: one row per
      // KHO_VAT_TU entry, with lot, dates, price and CHI_THI details.
      List<OracleParameter> paraList = new List<OracleParameter>();
      StringBuilder eSql = new StringBuilder();
      eSql.Append("SELECT vt.VAT_TU_ID,vt.LOAI_VAT_TU_ID, ");
      eSql.Append("  kvt.KHO_VAT_TU_ID, ");
      eSql.Append("  kvt.KHO_ID, ");
      eSql.Append("  vt.TEN_VAT_TU, ");
      eSql.Append("  kvt.SO_LO,kvt.DON_GIA, ");
      eSql.Append("  TO_CHAR(NVL(kvt.SO_LUONG,0)) SO_LIEU_STRING, ");
      eSql.Append("  vtnsx.SO_LUONG_QUY_DOI, ");
      eSql.Append("  TO_CHAR(NVL((kvt.SO_LUONG / NULLIF(vtnsx.SO_LUONG_QUY_DOI, 0)), 0)) SO_LUONG_LO, ");
      eSql.Append("  kvt.NGAY_SAN_XUAT, ");
      eSql.Append("  kvt.HAN_DUNG, ");
      eSql.Append("  vtnsx.DON_VI_TINH_QUY_DOI, ");
      eSql.Append("  vtnsx.DON_VI_TINH DON_VI_TINH_ID, ");
      eSql.Append(":pHAN_SU_DUNG   HAN_SU_DUNG, ");
      // HAN_SU_DUNG and the two MUC_TOI values play no part in filtering; they are returned as
      // constants on every row.
      paraList.Add(new OracleParameter("pHAN_SU_DUNG", HANSUDUNG_KHO));
      eSql.Append(":pMUC_TOI_THIEU  MUC_TOI_THIEU, ");
      paraList.Add(new OracleParameter("pMUC_TOI_THIEU", MUCTOITHIEU_KHO));
      eSql.Append(":pMUC_TOI_DA MUC_TOI_DA, ");
      paraList.Add(new OracleParameter("pMUC_TOI_DA", MUCTOIDA_KHO));
      eSql.Append("  kvt.GHI_CHU, ");
      eSql.Append("  kvt.CHI_THI_DONG_BANG CHI_THI_DONG_BANG_ID, ");
      eSql.Append("  kvt.CHI_THI_NHIET_DO CHI_THI_NHIET_DO_ID, ");
      eSql.Append("  ctnd.TEN CHI_THI_NHIET_DO, ");
      eSql.Append("  ctdb.TEN CHI_THI_DONG_BANG  ");
      eSql.Append("FROM KHO_VAT_TU kvt ");
      eSql.Append("LEFT JOIN VAT_TU_NHA_SAN_XUAT vtnsx  ON kvt.VAT_TU_ID = vtnsx.VAT_TU_ID ");
      eSql.Append("AND kvt.NHA_SAN_XUAT_ID = vtnsx.NHA_SAN_XUAT_ID ");
      // CHI_THI_TINH_TRANG_VAC_XIN is joined twice under two aliases, one for the CHI_THI_NHIET_DO
      // id and one for CHI_THI_DONG_BANG. A missing or inactive entry leaves that name column NULL
      // without dropping the row.
      eSql.Append("LEFT JOIN CHI_THI_TINH_TRANG_VAC_XIN ctnd ON ctnd.CHI_THI_ID = kvt.CHI_THI_NHIET_DO and ctnd.IS_ACTIVE = 0 ");
      eSql.Append("LEFT JOIN CHI_THI_TINH_TRANG_VAC_XIN ctdb ON ctdb.CHI_THI_ID = kvt.CHI_THI_DONG_BANG and ctdb.IS_ACTIVE = 0 ");
      eSql.Append("JOIN VAT_TU vt  ON kvt.VAT_TU_ID = vt.VAT_TU_ID ");
      eSql.Append("WHERE kvt.KHO_ID = :pKHO_ID ");
      paraList.Add(new OracleParameter("pKHO_ID", KhoID));
      if (LOAI_VAT_TU != 0)
      {
        eSql.Append(" AND vt.TCMR = :pLOAI_VAT_TU ");
        paraList.Add(new OracleParameter("pLOAI_VAT_TU", LOAI_VAT_TU));
      }
      // Rows whose SO_LUONG is exactly 0 are hidden; negative quantities still appear.
      eSql.Append("AND kvt.SO_LUONG <> 0 ");
      eSql.Append("AND kvt.IS_ACTIVE   = 0 ");
      eSql.Append("AND vt.IS_ACTIVE    = 0 ");
      eSql.Append("AND vtnsx.IS_ACTIVE = 0 ");
      eSql.Append("ORDER BY vt.TEN_VAT_TU, kvt.HAN_DUNG");

      object[] paramsArr = paraList.ToArray();
      return context.Database.SqlQuery<CommonBusiness.KhoVatTuBO>(eSql.ToString(), paramsArr).ToList();
    }
    /// <summary>
    /// Builds a balance per lot for KHO_ID as of NGAY_GIAO_DICH. It starts from TON_DAU_KY opening
    /// rows for that month and year, adds GIAO_DICH movements from the first of the month, and
    /// merges the two in memory.
    /// </summary>
    public List<CommonBusiness.KhoVatTuBO> GetDanhSachVatTuTonKho(long LOAI_VAT_TU_ID, decimal KHO_ID, DateTime NGAY_GIAO_DICH, decimal HANSUDUNG_KHO ,decimal  MUCTOITHIEU_KHO ,decimal  MUCTOIDA_KHO )
    {
        // The first day of the transaction's month at 00:00. Example: the 17th at 14:30 gives the
        // 1st of the same month at 00:00 as TU_NGAY.
        DateTime tuDenotheperiod = new DateTime(NGAY_GIAO_DICH.Year, NGAY_GIAO_DICH.Month, 1 );
        // Both bounds are passed as text and parsed in SQL with to_date and the mask 'DD/MM/YYYY
        // HH24:MI', so this format and that mask must stay in step. Minutes are kept and seconds
        // are dropped.
        string TOI_NGAY = NGAY_GIAO_DICH.ToString("dd/MM/yyyy HH:mm");

        string TU_NGAY = tuDenotheperiod.ToString("dd/MM/yyyy HH:mm");
        // One GiaoDichVatTuBusiness on the same context is reused for every lookup in the loop
        // below.
        GiaoDichVatTuBusiness GIAO_DICH_VAT_TU_BO = new GiaoDichVatTuBusiness(context);

        List<OracleParameter> paraListKhoChiTiet = new List<OracleParameter>();
        StringBuilder eSqlKhoChiTiet = new StringBuilder();
        eSqlKhoChiTiet.Append("SELECT vt.VAT_TU_ID, ");
        eSqlKhoChiTiet.Append("  vt.LOAI_VAT_TU_ID, ");
        // The opening-balance detail id is aliased as KHO_VAT_TU_ID, so these rows carry a
        // TON_DAU_KY_CHI_TIET_ID in that property.
        eSqlKhoChiTiet.Append("  tdkct.TON_DAU_KY_CHI_TIET_ID KHO_VAT_TU_ID, ");
        eSqlKhoChiTiet.Append("  tdkct.KHO_ID, ");
        eSqlKhoChiTiet.Append("  vt.TEN_VAT_TU, ");
        eSqlKhoChiTiet.Append("  tdkct.SO_LO, ");
        // SO_LIEU and SO_LIEU_HIEN_CON both start at the opening quantity; movement totals are
        // added to each during the merge.
        eSqlKhoChiTiet.Append("  NVL(tdkct.SO_LUONG, 0) SO_LIEU, ");
        eSqlKhoChiTiet.Append("  NVL(tdkct.SO_LUONG, 0) SO_LIEU_HIEN_CON, ");
        eSqlKhoChiTiet.Append("  TO_CHAR(NVL(tdkct.SO_LUONG, 0)) SO_LIEU_STRING, ");
        eSqlKhoChiTiet.Append("  vtnsx.SO_LUONG_QUY_DOI, ");
        eSqlKhoChiTiet.Append("  TO_CHAR(NVL((tdkct.SO_LUONG / NULLIF(vtnsx.SO_LUONG_QUY_DOI, 0)), 0)) SO_LUONG_LO, ");
        eSqlKhoChiTiet.Append("  tdkct.NGAY_SAN_XUAT, ");
        eSqlKhoChiTiet.Append("  tdkct.HAN_DUNG, ");
        eSqlKhoChiTiet.Append("  vtnsx.DON_VI_TINH_QUY_DOI, ");
        eSqlKhoChiTiet.Append("  vtnsx.DON_VI_TINH DON_VI_TINH_ID, ");
        eSqlKhoChiTiet.Append(":pHAN_SU_DUNG   HAN_SU_DUNG, ");
        paraListKhoChiTiet.Add(new OracleParameter("pHAN_SU_DUNG", HANSUDUNG_KHO));
        eSqlKhoChiTiet.Append(":pMUC_TOI_THIEU  MUC_TOI_THIEU, ");
        paraListKhoChiTiet.Add(new OracleParameter("pMUC_TOI_THIEU", MUCTOITHIEU_KHO));
        eSqlKhoChiTiet.Append(":pMUC_TOI_DA MUC_TOI_DA, ");
        paraListKhoChiTiet.Add(new OracleParameter("pMUC_TOI_DA", MUCTOIDA_KHO));
        eSqlKhoChiTiet.Append("  tdkct.GHI_CHU, ");
        eSqlKhoChiTiet.Append("  tdkct.CHI_THI_DONG_BANG CHI_THI_DONG_BANG_ID, ");
        eSqlKhoChiTiet.Append("  tdkct.CHI_THI_NHIET_DO CHI_THI_NHIET_DO_ID ");
        eSqlKhoChiTiet.Append("FROM TON_DAU_KY tdk ");
        eSqlKhoChiTiet.Append("JOIN TON_DAU_KY_CHI_TIET tdkct  ON tdk.TON_DAU_KY_ID = tdkct.TON_DAU_KY_ID ");
        eSqlKhoChiTiet.Append("JOIN VAT_TU vt ON tdkct.VAT_TU_ID = vt.VAT_TU_ID  AND vt.IS_ACTIVE   = 0 ");
        eSqlKhoChiTiet.Append("JOIN KHO k  ON tdkct.KHO_ID = k.KHO_ID  AND k.IS_ACTIVE = 0 ");
        // Unlike the listing queries, VAT_TU_NHA_SAN_XUAT is an inner join here, so opening rows
        // without an active match on both NHA_SAN_XUAT_ID and VAT_TU_ID are not returned.
        eSqlKhoChiTiet.Append("JOIN VAT_TU_NHA_SAN_XUAT vtnsx  ON tdkct.NHA_SAN_XUAT_ID = vtnsx.NHA_SAN_XUAT_ID ");
        eSqlKhoChiTiet.Append("AND vtnsx.VAT_TU_ID      = tdkct.VAT_TU_ID  AND vtnsx.IS_ACTIVE      = 0 ");
        eSqlKhoChiTiet.Append("LEFT JOIN LOAI_VAT_TU loaivt ON vt.LOAI_VAT_TU_ID = loaivt.LOAI_VAT_TU_ID  AND loaivt.IS_ACTIVE = 0 ");
        eSqlKhoChiTiet.Append("LEFT JOIN NHA_SAN_XUAT nsx  ON vtnsx.NHA_SAN_XUAT_ID = nsx.NHA_SAN_XUAT_ID  AND nsx.IS_ACTIVE        = 0 ");
        eSqlKhoChiTiet.Append("LEFT JOIN DON_VI_TINH dvt  ON dvt.DON_VI_TINH_ID = vtnsx.DON_VI_TINH  AND dvt.IS_ACTIVE     = 0 ");
        eSqlKhoChiTiet.Append("WHERE tdk.IS_ACTIVE   = 0 ");
        eSqlKhoChiTiet.Append("AND tdkct.IS_ACTIVE   = 0 ");
        if (LOAI_VAT_TU_ID != 0)
        {
          eSqlKhoChiTiet.Append(" AND vt.TCMR = :pLOAI_VAT_TU ");
          paraListKhoChiTiet.Add(new OracleParameter("pLOAI_VAT_TU", LOAI_VAT_TU_ID));
        }
        // The month and year of NGAY_GIAO_DICH pick the TON_DAU_KY period that supplies the
        // opening balance.
        eSqlKhoChiTiet.Append("AND tdk.THANG         = :pTHANG ");
        eSqlKhoChiTiet.Append("AND tdk.NAM           = :pNAM ");
        eSqlKhoChiTiet.Append("AND tdkct.KHO_ID      = :pKHO_XUAT1");
        // These three are added after the optional pLOAI_VAT_TU, in the same order their
        // placeholders appear in the SQL.
        paraListKhoChiTiet.Add(new OracleParameter("pTHANG", NGAY_GIAO_DICH.Month));
        paraListKhoChiTiet.Add(new OracleParameter("pNAM", NGAY_GIAO_DICH.Year));
        paraListKhoChiTiet.Add(new OracleParameter("pKHO_XUAT1", KHO_ID));
        // The opening rows are loaded into a list that the loop below updates in place and
        // extends.
        List<CommonBusiness.KhoVatTuBO> KHO_VAT_TU =  context.Database.SqlQuery<CommonBusiness.KhoVatTuBO>(eSqlKhoChiTiet.ToString(), paraListKhoChiTiet.ToArray()).ToList();

        //tìm kiếm phát sinh cd ngày tháng này
        List<OracleParameter> paraListPHATSINH = new List<OracleParameter>();
        StringBuilder eSqlPHATSINH = new StringBuilder();
        eSqlPHATSINH.Append("SELECT tbl.VAT_TU_ID, ");
        eSqlPHATSINH.Append("  tbl.LOAI_VAT_TU_ID, ");
        eSqlPHATSINH.Append("  tbl.KHO_ID, ");
        eSqlPHATSINH.Append("  tbl.TEN_VAT_TU, ");
        eSqlPHATSINH.Append("  tbl.SO_LO,tbl.NHA_SAN_XUAT_ID, ");
        // SO_LIEU_HIEN_CON is the net of every movement from TU_NGAY on, with no upper date.
        // LOAI_GIAO_DICH 1, 2 and 3 add when the warehouse is KHO_NHAP, and 4 to 8 subtract when
        // it is KHO_XUAT.
        eSqlPHATSINH.Append("  SUM( ");
        eSqlPHATSINH.Append("      CASE ");
        eSqlPHATSINH.Append("        WHEN (tbl.LOAI_GIAO_DICH IN (1, 2, 3) ");
        eSqlPHATSINH.Append("        AND tbl.KHO_NHAP          = tbl.KHO_ID) ");
        eSqlPHATSINH.Append("        THEN tbl.SO_LUONG ");
        eSqlPHATSINH.Append("        ELSE 0 ");
        eSqlPHATSINH.Append("      END) - SUM( ");
        eSqlPHATSINH.Append("      CASE ");
        eSqlPHATSINH.Append("        WHEN (tbl.LOAI_GIAO_DICH IN (4, 5, 6, 7, 8) ");
        eSqlPHATSINH.Append("        AND tbl.KHO_XUAT          = tbl.KHO_ID) ");
        eSqlPHATSINH.Append("        THEN tbl.SO_LUONG ");
        eSqlPHATSINH.Append("        ELSE 0 ");
        eSqlPHATSINH.Append("      END) AS SO_LIEU_HIEN_CON, ");
        // SO_LIEU is the same net, cut off at TOI_NGAY. Example: opening 100, +30 on the 5th, -20
        // on the 10th, asked for the 8th: this query gives SO_LIEU 30 and SO_LIEU_HIEN_CON 10.
        // After the merge the row reads 130 and 110.
        eSqlPHATSINH.Append("  SUM( ");
        eSqlPHATSINH.Append("  CASE ");
        eSqlPHATSINH.Append("    WHEN (tbl.LOAI_GIAO_DICH IN (1, 2, 3) ");
        eSqlPHATSINH.Append("    AND tbl.NGAY_GIAO_DICH   <= to_date(:pTOI_NGAY1, 'DD/MM/YYYY HH24:MI') ");
        eSqlPHATSINH.Append("    AND tbl.KHO_NHAP          = tbl.KHO_ID) ");
        eSqlPHATSINH.Append("    THEN tbl.SO_LUONG ");
        eSqlPHATSINH.Append("    ELSE 0 ");
        eSqlPHATSINH.Append("  END) - SUM( ");
        eSqlPHATSINH.Append("  CASE ");
        eSqlPHATSINH.Append("    WHEN (tbl.LOAI_GIAO_DICH IN (4, 5, 6, 7, 8) ");
        eSqlPHATSINH.Append("    AND tbl.NGAY_GIAO_DICH   <= to_date(:pTOI_NGAY2, 'DD/MM/YYYY HH24:MI') ");
        eSqlPHATSINH.Append("    AND tbl.KHO_XUAT          = tbl.KHO_ID) ");
        eSqlPHATSINH.Append("    THEN tbl.SO_LUONG ");
        eSqlPHATSINH.Append("    ELSE 0 ");
        eSqlPHATSINH.Append("  END) AS SO_LIEU, ");
        
        // The same TOI_NGAY string is bound twice under two names, one for each placeholder.
        paraListPHATSINH.Add(new OracleParameter("pTOI_NGAY1", TOI_NGAY));
        paraListPHATSINH.Add(new OracleParameter("pTOI_NGAY2", TOI_NGAY));

        eSqlPHATSINH.Append("  tbl.SO_LUONG_QUY_DOI, ");
        eSqlPHATSINH.Append("  tbl.NGAY_SAN_XUAT, ");
        eSqlPHATSINH.Append("  tbl.HAN_DUNG, ");
        eSqlPHATSINH.Append("  tbl.DON_VI_TINH_QUY_DOI, ");
        eSqlPHATSINH.Append("  tbl.DON_VI_TINH_ID, ");
        eSqlPHATSINH.Append("  tbl.HAN_SU_DUNG, ");
        eSqlPHATSINH.Append("  tbl.MUC_TOI_THIEU, ");
        eSqlPHATSINH.Append("  tbl.MUC_TOI_DA, ");
        eSqlPHATSINH.Append("  tbl.GHI_CHU, ");
        eSqlPHATSINH.Append("  tbl.CHI_THI_DONG_BANG_ID, ");
        eSqlPHATSINH.Append("  tbl.CHI_THI_NHIET_DO_ID ");
        eSqlPHATSINH.Append("FROM ");
        eSqlPHATSINH.Append("  (SELECT vt.VAT_TU_ID, ");
        eSqlPHATSINH.Append("    vt.LOAI_VAT_TU_ID, ");
        eSqlPHATSINH.Append("    gdvt.GIAO_DICH_VAT_TU_ID KHO_VAT_TU_ID, ");
        eSqlPHATSINH.Append("    k.KHO_ID, ");
        eSqlPHATSINH.Append("    vt.TEN_VAT_TU, ");
        eSqlPHATSINH.Append("    gdvt.SO_LO, ");
        eSqlPHATSINH.Append("    gdvt.SO_LUONG, ");
        eSqlPHATSINH.Append("    vtnsx.SO_LUONG_QUY_DOI, ");
        eSqlPHATSINH.Append("    gdvt.NGAY_SAN_XUAT, ");
        eSqlPHATSINH.Append("    gdvt.HAN_DUNG, ");
        eSqlPHATSINH.Append("    vtnsx.DON_VI_TINH_QUY_DOI, ");
        eSqlPHATSINH.Append("    vtnsx.DON_VI_TINH DON_VI_TINH_ID, ");
        eSqlPHATSINH.Append(":pHAN_SU_DUNG   HAN_SU_DUNG, ");
        paraListPHATSINH.Add(new OracleParameter("pHAN_SU_DUNG", HANSUDUNG_KHO));
        eSqlPHATSINH.Append(":pMUC_TOI_THIEU  MUC_TOI_THIEU, ");
        paraListPHATSINH.Add(new OracleParameter("pMUC_TOI_THIEU", MUCTOITHIEU_KHO));
        eSqlPHATSINH.Append(":pMUC_TOI_DA MUC_TOI_DA, ");
        paraListPHATSINH.Add(new OracleParameter("pMUC_TOI_DA", MUCTOIDA_KHO));
        eSqlPHATSINH.Append("    '' GHI_CHU, ");
        eSqlPHATSINH.Append("    gdvt.CHI_THI_DONG_BANG_ID, ");
        eSqlPHATSINH.Append("    gdvt.CHI_THI_NHIET_DO_ID, ");
        eSqlPHATSINH.Append("    gd.LOAI_GIAO_DICH, ");
        eSqlPHATSINH.Append("    gd.KHO_NHAP, ");
        eSqlPHATSINH.Append("    gd.KHO_XUAT,vtnsx.NHA_SAN_XUAT_ID, ");
        eSqlPHATSINH.Append("    gd.NGAY_GIAO_DICH ");
        eSqlPHATSINH.Append("  FROM GIAO_DICH gd ");
        eSqlPHATSINH.Append("  JOIN GIAO_DICH_VAT_TU gdvt ");
        eSqlPHATSINH.Append("  ON gdvt.GIAO_DICH_ID = gd.GIAO_DICH_ID ");
        eSqlPHATSINH.Append("  JOIN VAT_TU vt ");
        eSqlPHATSINH.Append("  ON gdvt.VAT_TU_ID = vt.VAT_TU_ID ");
        eSqlPHATSINH.Append("  JOIN KHO k ");
        // KHO joins on the receiving warehouse for types 1 to 3 and on the issuing warehouse for
        // types 4 to 8. Each movement line therefore yields a row only for the warehouse it
        // affects, and a type outside 1 to 8 yields no row.
        eSqlPHATSINH.Append("  ON k.IS_ACTIVE         = 0 ");
        eSqlPHATSINH.Append("  AND ((k.KHO_ID         = gd.KHO_NHAP ");
        eSqlPHATSINH.Append("  AND gd.loai_giao_dich IN (1, 2, 3)) ");
        eSqlPHATSINH.Append("  OR (k.KHO_ID           = gd.KHO_XUAT ");
        eSqlPHATSINH.Append("  AND gd.loai_giao_dich IN (4, 5, 6, 7, 8 )) ) ");
        eSqlPHATSINH.Append("  JOIN VAT_TU_NHA_SAN_XUAT vtnsx ");
        eSqlPHATSINH.Append("  ON gdvt.NHA_SAN_XUAT_ID = vtnsx.NHA_SAN_XUAT_ID ");
        eSqlPHATSINH.Append("  AND vtnsx.VAT_TU_ID     = vt.VAT_TU_ID ");
        eSqlPHATSINH.Append("  LEFT JOIN LOAI_VAT_TU loaivt ");
        eSqlPHATSINH.Append("  ON vt.LOAI_VAT_TU_ID = loaivt.LOAI_VAT_TU_ID ");
        eSqlPHATSINH.Append("  AND loaivt.IS_ACTIVE = 0 ");
        eSqlPHATSINH.Append("  LEFT JOIN NHA_SAN_XUAT nsx ");
        eSqlPHATSINH.Append("  ON vtnsx.NHA_SAN_XUAT_ID = nsx.NHA_SAN_XUAT_ID ");
        eSqlPHATSINH.Append("  AND nsx.IS_ACTIVE        = 0 ");
        eSqlPHATSINH.Append("  LEFT JOIN DON_VI_TINH dvt ");
        eSqlPHATSINH.Append("  ON dvt.DON_VI_TINH_ID = vtnsx.DON_VI_TINH ");
        eSqlPHATSINH.Append("  AND dvt.IS_ACTIVE     = 0 ");
        eSqlPHATSINH.Append("  WHERE gd.IS_ACTIVE    = 0 ");
        eSqlPHATSINH.Append("  AND gdvt.IS_ACTIVE    =0 ");
        eSqlPHATSINH.Append("  AND vt.IS_ACTIVE      = 0 ");
        eSqlPHATSINH.Append("  AND vtnsx.IS_ACTIVE   = 0 ");

        if (LOAI_VAT_TU_ID != 0)
        {
            eSqlPHATSINH.Append(" AND vt.TCMR = :pLOAI_VAT_TU ");
            paraListPHATSINH.Add(new OracleParameter("pLOAI_VAT_TU", LOAI_VAT_TU_ID));
        }

        eSqlPHATSINH.Append("  )tbl ");
        // Limits the inner rows to KHO_ID and to movements on or after the first of the month.
        // This lower bound applies to both sums; the upper bound applies only to SO_LIEU.
        eSqlPHATSINH.Append("WHERE tbl.KHO_ID        = :pKHO_XUAT2 ");
        eSqlPHATSINH.Append("AND tbl.NGAY_GIAO_DICH >= to_date(:pTU_NGAY1, 'DD/MM/YYYY HH24:MI') ");
        paraListPHATSINH.Add(new OracleParameter("pKHO_XUAT2", KHO_ID));
        paraListPHATSINH.Add(new OracleParameter("pTU_NGAY1", TU_NGAY));
        // The grouping includes lot, NHA_SAN_XUAT_ID, dates and the CHI_THI ids, so lines of one
        // lot that differ in any of these come back as separate rows.
        eSqlPHATSINH.Append("GROUP BY tbl.VAT_TU_ID, ");
        eSqlPHATSINH.Append("  tbl.LOAI_VAT_TU_ID, ");
        eSqlPHATSINH.Append("  tbl.KHO_ID, ");
        eSqlPHATSINH.Append("  tbl.TEN_VAT_TU, ");
        eSqlPHATSINH.Append("  tbl.SO_LO,tbl.NHA_SAN_XUAT_ID, ");
        eSqlPHATSINH.Append("  tbl.SO_LUONG_QUY_DOI, ");
        eSqlPHATSINH.Append("  tbl.NGAY_SAN_XUAT, ");
        eSqlPHATSINH.Append("  tbl.HAN_DUNG, ");
        eSqlPHATSINH.Append("  tbl.DON_VI_TINH_QUY_DOI, ");
        eSqlPHATSINH.Append("  tbl.DON_VI_TINH_ID, ");
        eSqlPHATSINH.Append("  tbl.HAN_SU_DUNG, ");
        eSqlPHATSINH.Append("  tbl.MUC_TOI_THIEU, ");
        eSqlPHATSINH.Append("  tbl.MUC_TOI_DA, ");
        eSqlPHATSINH.Append("  tbl.GHI_CHU, ");
        eSqlPHATSINH.Append("  tbl.CHI_THI_DONG_BANG_ID, ");
        eSqlPHATSINH.Append("  tbl.CHI_THI_NHIET_DO_ID");


        var listPHATSINH = context.Database.SqlQuery<CommonBusiness.KhoVatTuBO>(eSqlPHATSINH.ToString(), paraListPHATSINH.ToArray()).ToList();
        foreach (CommonBusiness.KhoVatTuBO vtnx in listPHATSINH)
        {
          GiaoDichVatTuBusiness bs = GIAO_DICH_VAT_TU_BO;
          decimal? nhaSanXuatId = vtnx.NHA_SAN_XUAT_ID;
          // Replaces the row's CHI_THI ids with those of the GIAO_DICH_VAT_TU that
          // GetGDVTGanNhatByParams returns for this warehouse, item, lot, HAN_DUNG and
          // NHA_SAN_XUAT_ID. When it returns null, the grouped values stay.
          GIAO_DICH_VAT_TU vattuSDungCuoi = bs.GetGDVTGanNhatByParams(KHO_ID, vtnx.VAT_TU_ID, vtnx.SO_LO, vtnx.HAN_DUNG, nhaSanXuatId);
          if (vattuSDungCuoi != null)
          {
            vtnx.CHI_THI_DONG_BANG_ID = vattuSDungCuoi.CHI_THI_DONG_BANG_ID;
            vtnx.CHI_THI_NHIET_DO_ID = vattuSDungCuoi.CHI_THI_NHIET_DO_ID;
          }

          // SO_LIEU_STRING and SO_LUONG_LO come from this row's own SO_LIEU, before any merge.
          // Example: SO_LIEU 50 with SO_LUONG_QUY_DOI 10 gives SO_LUONG_LO '5'.
          vtnx.SO_LIEU_STRING = vtnx.SO_LIEU.ToString();
          // When the item has no conversion factor, or a factor of 0, the lot count is 0.
          vtnx.SO_LUONG_LO = (vtnx.SO_LUONG_QUY_DOI.GetValueOrDefault() == 0 ? 0 : vtnx.SO_LIEU.GetValueOrDefault() / vtnx.SO_LUONG_QUY_DOI.Value).ToString();
          if (KHO_VAT_TU != null)
          {
            // Takes the first opening row with the same VAT_TU_ID whose SO_LO equals this lot or
            // is null, and whose HAN_DUNG equals this one or is null. NHA_SAN_XUAT_ID is not
            // compared. An empty lot here matches only an opening row whose lot is null.
            CommonBusiness.KhoVatTuBO khovatu = KHO_VAT_TU.Find(x => x.VAT_TU_ID == vtnx.VAT_TU_ID
                                                                  && ((!string.IsNullOrEmpty(vtnx.SO_LO) && x.SO_LO == vtnx.SO_LO) || x.SO_LO == null)
                                                                  && ((vtnx.HAN_DUNG.HasValue && x.HAN_DUNG == vtnx.HAN_DUNG) || !x.HAN_DUNG.HasValue));
            if (khovatu != null)
            {
              // Both movement totals are added into the matched opening row, and its CHI_THI ids
              // are overwritten with the movement row's.
              int index = KHO_VAT_TU.IndexOf(khovatu);
              KHO_VAT_TU[index].SO_LIEU = KHO_VAT_TU[index].SO_LIEU + vtnx.SO_LIEU;
              KHO_VAT_TU[index].SO_LIEU_HIEN_CON = KHO_VAT_TU[index].SO_LIEU_HIEN_CON + vtnx.SO_LIEU_HIEN_CON;
              KHO_VAT_TU[index].CHI_THI_DONG_BANG_ID = vtnx.CHI_THI_DONG_BANG_ID;
              KHO_VAT_TU[index].CHI_THI_NHIET_DO_ID = vtnx.CHI_THI_NHIET_DO_ID;
            }
            else
              KHO_VAT_TU.Add(vtnx);
          }
        }
        // Keeps rows whose SO_LIEU is above 0. Rows with a HAN_DUNG sort ahead of rows without one
        // (false sorts before true), then by HAN_DUNG ascending and then by TEN_VAT_TU.
        return

          KHO_VAT_TU.Where(o => o.SO_LIEU > 0 && o.SO_LIEU.HasValue).OrderBy(p => !p.HAN_DUNG.HasValue).ThenBy(y => y.HAN_DUNG).ThenBy(x => x.TEN_VAT_TU).ToList();
    }

    /// <summary>
    /// Row-level form of GetDanhSachVacXinXuatChuaNhapSoluongRawQuery: one row per matching
    /// GIAO_DICH_VAT_TU line issued from KhoID, ordered by HAN_DUNG and then TEN_VAT_TU.
    /// </summary>
    public List<CommonBusiness.KhoVatTuBO> GetDanhSachVacXinXuatChuaNhapRawQuery(int LOAI_VAT_TU, decimal KhoID, decimal HANSUDUNG_KHO , decimal MUCTOITHIEU_KHO , decimal MUCTOIDA_KHO )
    {
      List<OracleParameter> paraList = new List<OracleParameter>();
      StringBuilder eSql = new StringBuilder();
      //lấy vac xin xuat kho chua nhap se dựa trên giao_dich
      eSql.Append("SELECT gdvt.GIAO_DICH_VAT_TU_ID, ");
      eSql.Append("  vt.VAT_TU_ID,vt.LOAI_VAT_TU_ID, ");
      eSql.Append("  vt.TEN_VAT_TU, ");
      eSql.Append("  gdvt.SO_LO, ");
      eSql.Append("  TO_CHAR(NVL(gdvt.SO_LUONG,0)) SO_LIEU_STRING, ");
      eSql.Append("  vtnsx.SO_LUONG_QUY_DOI, ");
      eSql.Append("  TO_CHAR(NVL((gdvt.SO_LUONG / NULLIF(vtnsx.SO_LUONG_QUY_DOI, 0)), 0)) SO_LUONG_LO, ");
      eSql.Append("  gdvt.NGAY_SAN_XUAT, ");
      eSql.Append("  gdvt.HAN_DUNG, ");
      eSql.Append("  vtnsx.DON_VI_TINH_QUY_DOI, ");
      eSql.Append("  vtnsx.DON_VI_TINH DON_VI_TINH_ID, ");
      eSql.Append(":pHAN_SU_DUNG   HAN_SU_DUNG, ");
      paraList.Add(new OracleParameter("pHAN_SU_DUNG", HANSUDUNG_KHO));
      eSql.Append(":pMUC_TOI_THIEU  MUC_TOI_THIEU, ");
      paraList.Add(new OracleParameter("pMUC_TOI_THIEU", MUCTOITHIEU_KHO));
      eSql.Append(":pMUC_TOI_DA MUC_TOI_DA, ");
      paraList.Add(new OracleParameter("pMUC_TOI_DA", MUCTOIDA_KHO));
      eSql.Append("  gdvt.CHI_THI_DONG_BANG_ID, ");
      eSql.Append("  gdvt.CHI_THI_NHIET_DO_ID, ");
      eSql.Append("  ctnd.TEN CHI_THI_NHIET_DO, ");
      eSql.Append("  ctdb.TEN CHI_THI_DONG_BANG  ");
      eSql.Append("FROM GIAO_DICH gd ");
      eSql.Append("JOIN GIAO_DICH_VAT_TU gdvt  ON gd.GIAO_DICH_ID = gdvt.GIAO_DICH_ID ");
      eSql.Append("LEFT JOIN VAT_TU_NHA_SAN_XUAT vtnsx ON gdvt.VAT_TU_ID  = vtnsx.VAT_TU_ID ");
      eSql.Append("AND gdvt.NHA_SAN_XUAT_ID = vtnsx.NHA_SAN_XUAT_ID ");
      eSql.Append("JOIN VAT_TU vt ON gdvt.VAT_TU_ID = vt.VAT_TU_ID ");
      eSql.Append("JOIN LOAI_GIAO_DICH lgd  ON gd.LOAI_GIAO_DICH   = lgd.LOAI_GIAO_DICH_ID ");
      // The CHI_THI names come from the transaction line's own CHI_THI ids, not from any
      // KHO_VAT_TU row.
      eSql.Append("LEFT JOIN CHI_THI_TINH_TRANG_VAC_XIN ctnd ON ctnd.CHI_THI_ID = gdvt.CHI_THI_NHIET_DO_ID and ctnd.IS_ACTIVE = 0 ");
      eSql.Append("LEFT JOIN CHI_THI_TINH_TRANG_VAC_XIN ctdb ON ctdb.CHI_THI_ID = gdvt.CHI_THI_DONG_BANG_ID and ctdb.IS_ACTIVE = 0 ");

      eSql.Append("WHERE gd.KHO_XUAT              = :pKHO_ID ");
      paraList.Add(new OracleParameter("pKHO_ID", KhoID));
      if (LOAI_VAT_TU != 0)
      {
        eSql.Append(" AND vt.TCMR = :pLOAI_VAT_TU ");
        paraList.Add(new OracleParameter("pLOAI_VAT_TU", LOAI_VAT_TU));
      }
      eSql.Append("AND gd.IS_ACTIVE               = 0 ");
      eSql.Append("AND vtnsx.IS_ACTIVE            = 0 ");
      eSql.Append("AND gdvt.IS_ACTIVE             = 0 ");
      eSql.Append("AND vt.IS_ACTIVE               = 0 ");
      eSql.Append("AND lgd.HINH_THUC  = 1");
      eSql.Append(" AND (lgd.MA_LOAI_GIAO_DICH = 'X_CAP' OR lgd.MA_LOAI_GIAO_DICH ='X_TRA' ) ");
      eSql.Append(" AND gd.TRANG_THAI_GIAO_DICH_ID = 1 ");
      eSql.Append("ORDER BY gdvt.HAN_DUNG , vt.TEN_VAT_TU");

      object[] paramsArr = paraList.ToArray();
      return context.Database.SqlQuery<CommonBusiness.KhoVatTuBO>(eSql.ToString(), paramsArr).ToList();
    }



    /// <summary>
    /// Applies every active GIAO_DICH_VAT_TU line of GiaoDichId to the matching active KHO_VAT_TU
    /// rows of KhoId. Type 1 adds each line's SO_LUONG, any other Type subtracts it, and NGUOI_SUA
    /// and NGAY_SUA are stamped. Returns 0 after saving and 1 when anything throws.
    /// </summary>
    public int XoaKhoVatTuTheoVatTuId(decimal GiaoDichId, decimal user, decimal? KhoId, int Type)
    {
      
      try
      {
        var lstGDVT = context.GIAO_DICH_VAT_TU.Where( gdvt => gdvt.GIAO_DICH_ID == GiaoDichId && gdvt.IS_ACTIVE == 0).ToList();
        // The stock rows are loaded with ToList first, so the multi-field match against lstGDVT
        // runs in memory. A row matches a line on VAT_TU_ID, NHA_SAN_XUAT_ID and DON_GIA (equal
        // and nonzero, or both null or 0). It must also match on SO_LO (equal, or the line's lot
        // is empty and the stock lot is null) and on HAN_DUNG (equal, or both null).
        var item = context.KHO_VAT_TU.Where(kvt => kvt.KHO_ID == (KhoId) && kvt.IS_ACTIVE == 0).ToList().Where(p =>
        lstGDVT.Any(x => x.VAT_TU_ID == p.VAT_TU_ID
                      && (x.DON_GIA != null && x.DON_GIA != 0 && x.DON_GIA == p.DON_GIA || (x.DON_GIA == null || x.DON_GIA == 0) && (p.DON_GIA == null || p.DON_GIA == 0)) && ((!string.IsNullOrEmpty(x.SO_LO) && x.SO_LO == p.SO_LO || string.IsNullOrEmpty(x.SO_LO) && p.SO_LO == null) && (x.HAN_DUNG != null && x.HAN_DUNG == p.HAN_DUNG || x.HAN_DUNG == null && p.HAN_DUNG == null) && x.NHA_SAN_XUAT_ID == p.NHA_SAN_XUAT_ID)))
          .ToList();

        if (item != null)
        {
          if (Type == 1)
          {
            foreach (KHO_VAT_TU khoVatTu in item)
            {
              khoVatTu.NGUOI_SUA = user;
              khoVatTu.NGAY_SUA = DateTime.Now;
              // Finds the first line that matches this stock row, so when two lines fit the same
              // row, only the first line's quantity is applied.
              GIAO_DICH_VAT_TU vatTu = lstGDVT.Where(x => x.VAT_TU_ID == khoVatTu.VAT_TU_ID
                                                      && (x.DON_GIA != null && khoVatTu.DON_GIA != 0 && x.DON_GIA == khoVatTu.DON_GIA || (x.DON_GIA == null || x.DON_GIA == 0) && (khoVatTu.DON_GIA == null || khoVatTu.DON_GIA == 0)) && ((!string.IsNullOrEmpty(x.SO_LO) && x.SO_LO == khoVatTu.SO_LO || string.IsNullOrEmpty(x.SO_LO) && khoVatTu.SO_LO == null) && (x.HAN_DUNG != null && x.HAN_DUNG == khoVatTu.HAN_DUNG || x.HAN_DUNG == null && khoVatTu.HAN_DUNG == null) && x.NHA_SAN_XUAT_ID == khoVatTu.NHA_SAN_XUAT_ID)).FirstOrDefault();

              // Example: a stock quantity of 50 and a line of 20 give 70 under Type 1.
              khoVatTu.SO_LUONG = khoVatTu.SO_LUONG + vatTu.SO_LUONG;
              this.repository.Update(khoVatTu);
            }
          }
          else
          {
            foreach (KHO_VAT_TU khoVatTu in item)
            {
              khoVatTu.NGUOI_SUA = user;
              khoVatTu.NGAY_SUA = DateTime.Now;
              GIAO_DICH_VAT_TU vatTu = lstGDVT.Where(x => x.VAT_TU_ID == khoVatTu.VAT_TU_ID
                                                      && (x.DON_GIA != null && khoVatTu.DON_GIA != 0 && x.DON_GIA == khoVatTu.DON_GIA || (x.DON_GIA == null || x.DON_GIA == 0) && (khoVatTu.DON_GIA == null || khoVatTu.DON_GIA == 0)) && ((!string.IsNullOrEmpty(x.SO_LO) && x.SO_LO == khoVatTu.SO_LO || string.IsNullOrEmpty(x.SO_LO) && khoVatTu.SO_LO == null) && (x.HAN_DUNG != null && x.HAN_DUNG == khoVatTu.HAN_DUNG || x.HAN_DUNG == null && khoVatTu.HAN_DUNG == null) && x.NHA_SAN_XUAT_ID == khoVatTu.NHA_SAN_XUAT_ID)).FirstOrDefault();

              // Example: a stock quantity of 50 and a line of 20 give 30 for any Type other than
              // 1.
              khoVatTu.SO_LUONG = khoVatTu.SO_LUONG - vatTu.SO_LUONG;
              this.repository.Update(khoVatTu);
            }
          }
        }
        // One Save after the loops writes the changes made to every matched row.
        this.repository.Save();
        return 0;
      }
      catch (Exception ex)
      {
        return 1;
      }
    }

    /// <summary>
    /// Finds the first active KHO_VAT_TU row for one exact mix of warehouse, item, lot, HAN_DUNG,
    /// NHA_SAN_XUAT_ID and DON_GIA, or returns null. An empty or null SO_LO matches only a null
    /// lot. A DON_GIA of null or 0 matches a stored null or 0; for example, DON_GIA 0 finds a row
    /// whose price is null.
    /// </summary>
    public KHO_VAT_TU GetListKhoVatTuByParams(decimal KHO_ID, decimal VAT_TU_ID, string SO_LO, DateTime? HAN_DUNG, decimal? NHA_SAN_XUAT_ID, decimal? DON_GIA)
    {
      var item = context.KHO_VAT_TU.Where(x => x.IS_ACTIVE == 0 && x.KHO_ID == KHO_ID
      && ((!string.IsNullOrEmpty(SO_LO) && x.SO_LO == SO_LO) || (string.IsNullOrEmpty(SO_LO) && x.SO_LO == null))
      && ((HAN_DUNG != null && x.HAN_DUNG == HAN_DUNG) || (x.HAN_DUNG == null && HAN_DUNG == null))
      && ((x.DON_GIA != null && x.DON_GIA != 0 && x.DON_GIA == DON_GIA)
      || ((x.DON_GIA == null || x.DON_GIA == 0) && (DON_GIA == null || DON_GIA == 0)))
      && x.VAT_TU_ID == VAT_TU_ID
      && x.NHA_SAN_XUAT_ID == NHA_SAN_XUAT_ID).FirstOrDefault();
      return item;
    }

    /// <summary>
    /// Removes the given entity through the repository and saves straight away.
    /// </summary>
    public void DeleteKhoVatTuSoLuongBangKhong(KHO_VAT_TU khoVatTu)
    {
      repository.Delete(khoVatTu);
      repository.Save();
    }
  }
}
