/*
 * Reads supply, lot and dose data tied to vaccination history records (LICH_SU_TIEM_2) with
 * hand-written Oracle SQL, and builds a per-person listing with a formatted address for a
 * vaccination report. Every method follows the same path: it composes the SQL text, puts each
 * input value in an OracleParameter whose name matches a placeholder, and runs the text through
 * the class's context with Database.SqlQuery, which maps result columns onto the target type by
 * the aliases in the select list. The methods share no state besides that context and can be
 * called in any order. Two of them grow their WHERE clause with one numbered placeholder per
 * element of a list of plan IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DAL;
using Business.CommonBusiness;
using Oracle.ManagedDataAccess.Client;


namespace Business.Business
{
    public partial class LichSuTiem2Business : GenericBussiness<Model.TCMR.LICH_SU_TIEM_2>
    {
        #region Get thông tin vật tư xuất kho

        /// <summary>
        /// Returns one row per stock record used for a person's injections within one plan, whether
        /// that record is the vaccine's or its diluent's. Rows come back in whatever order Oracle
        /// produces, since the query has no ORDER BY. The ThongTinVatTuBO property names must match
        /// the aliases TenLoaiVatTu, TenVatTu, TenNhaSanXuat, TenNhaCungCap, SoLo and HanDung.
        /// </summary>
        public List<ThongTinVatTuBO> GetThongTinVatTu(decimal DoiTuongID, decimal KeHoachTiemID)
        {
            // The OR in the KHO_VAT_TU join lets one history row match two stock rows, so a dose
            // given with a diluent yields two result rows. The supplier is a left join with its
            // IS_ACTIVE test in the ON clause. A missing supplier, or one whose IS_ACTIVE is not
            // 0, therefore keeps the row with a null TenNhaCungCap, while a failed inner join
            // drops the row. Only history rows with TRANG_THAI_MUI_TIEM 2 count.
            string sQLString = @"select lvt.TEN_LOAI_TU TenLoaiVatTu, vt.TEN_VAT_TU TenVatTu, nsx.TEN_NHA_SAN_XUAT TenNhaSanXuat, ncc.TEN_NHA_CUNG_CAP TenNhaCungCap, kvt.SO_LO SoLo, kvt.HAN_DUNG HanDung from LICH_SU_TIEM_2 lst
                    join KHO_VAT_TU kvt on (kvt.KHO_VAT_TU_ID=lst.VAT_TU_VACXIN_ID or kvt.KHO_VAT_TU_ID=lst.VAT_TU_DUNG_MOI_ID)
                    join VAT_TU vt on kvt.VAT_TU_ID = vt.VAT_TU_ID
                    join LOAI_VAT_TU lvt on vt.LOAI_VAT_TU_ID = lvt.LOAI_VAT_TU_ID
                    join NHA_SAN_XUAT nsx on kvt.NHA_SAN_XUAT_ID = nsx.NHA_SAN_XUAT_ID
                    left join NHA_CUNG_CAP ncc on kvt.NHA_CUNG_CAP_ID = ncc.NHA_CUNG_CAP_ID and ncc.IS_ACTIVE = 0
                    where lst.IS_ACTIVE = 0
                    and kvt.IS_ACTIVE = 0
                    and vt.IS_ACTIVE = 0
                    and lvt.IS_ACTIVE = 0
                    and nsx.IS_ACTIVE = 0
                    and lst.DOI_TUONG_ID = :doiTuongID
                    and lst.KE_HOACH_TIEM_ID = :keHoachTiemID
                    and lst.TRANG_THAI_MUI_TIEM = 2";
            List<OracleParameter> parameterList = new List<OracleParameter>();
            parameterList.Add(new OracleParameter("doiTuongID", DoiTuongID));
            parameterList.Add(new OracleParameter("keHoachTiemID", KeHoachTiemID));
            // ToList gives an empty list, not null, when nothing matches.
            return context.Database.SqlQuery<ThongTinVatTuBO>(sQLString, parameterList.ToArray()).ToList();
        }

        /// <summary>
        /// Returns the trade names of vaccines with COVID = 1 and IS_ACTIVE 0 that appear in the
        /// person's history as dose order 1 with status 2. An empty list means there is no such
        /// record. Because the history is read through IN, a vaccine recorded several times still
        /// yields its name once per matching VACXIN_2 row.
        /// </summary>
        public List<string> CheckDaTiemCovid(decimal DoiTuongID)
        {
            string sQLString = @"SELECT vx2.TEN_THUONG_MAI FROM VACXIN_2 vx2 WHERE vx2.VACXIN_ID IN
                    (SELECT
                      lich_su_tiem_2.vacxin_id
                        FROM
                            lich_su_tiem_2
                        WHERE
                            doi_tuong_id = :doiTuongID
                            AND is_active = 0
                            and thu_tu_mui_tiem = 1
                            and trang_thai_mui_tiem = 2)
                    AND vx2.IS_ACTIVE = 0
                    AND vx2.COVID = 1";
            List<OracleParameter> parameterList = new List<OracleParameter>();
            parameterList.Add(new OracleParameter("doiTuongID", DoiTuongID));
            return context.Database.SqlQuery<string>(sQLString, parameterList.ToArray()).ToList();
        }

        /// <summary>
        /// Returns the same rows as GetThongTinVatTu, but across several plans at once. The plan
        /// condition is a parenthesized OR chain with one numbered placeholder per list element.
        /// For IDs [5, 9] the loop appends "(lst.KE_HOACH_TIEM_ID = :keHoachTiemID0 ) OR " and then
        /// "(lst.KE_HOACH_TIEM_ID = :keHoachTiemID1 ))". The second closing parenthesis ends the
        /// "and (" opened before the loop.
        /// </summary>
        public List<ThongTinVatTuBO> GetThongTinVatTuDV(decimal DoiTuongID, List<decimal> ListKeHoachTiemID)
        {
            StringBuilder QuerySQL = new StringBuilder();
            QuerySQL.Append(@" select lvt.TEN_LOAI_TU TenLoaiVatTu, vt.TEN_VAT_TU TenVatTu, nsx.TEN_NHA_SAN_XUAT TenNhaSanXuat, ");
            QuerySQL.Append(@" ncc.TEN_NHA_CUNG_CAP TenNhaCungCap, KVT.SO_LO SoLo, kvt.HAN_DUNG HanDung from LICH_SU_TIEM_2 lst ");
            QuerySQL.Append(@" join KHO_VAT_TU kvt on (kvt.KHO_VAT_TU_ID=lst.VAT_TU_VACXIN_ID or kvt.KHO_VAT_TU_ID=lst.VAT_TU_DUNG_MOI_ID) ");
            QuerySQL.Append(@" join VAT_TU vt on kvt.VAT_TU_ID = vt.VAT_TU_ID ");
            QuerySQL.Append(@" join LOAI_VAT_TU lvt on vt.LOAI_VAT_TU_ID = lvt.LOAI_VAT_TU_ID ");
            QuerySQL.Append(@" join NHA_SAN_XUAT nsx on kvt.NHA_SAN_XUAT_ID = nsx.NHA_SAN_XUAT_ID ");
            QuerySQL.Append(@" left join NHA_CUNG_CAP ncc on kvt.NHA_CUNG_CAP_ID = ncc.NHA_CUNG_CAP_ID and ncc.IS_ACTIVE = 0 ");
            QuerySQL.Append(@" where lst.IS_ACTIVE = 0 ");
            QuerySQL.Append(@" and kvt.IS_ACTIVE = 0 ");
            QuerySQL.Append(@" and vt.IS_ACTIVE = 0 ");
            QuerySQL.Append(@" and lvt.IS_ACTIVE = 0 ");
            QuerySQL.Append(@" and nsx.IS_ACTIVE = 0 ");
            QuerySQL.Append(@" and lst.DOI_TUONG_ID = :doiTuongID ");
            QuerySQL.Append(@" and lst.TRANG_THAI_MUI_TIEM = 2 ");
            QuerySQL.Append(@" and (");
            List<OracleParameter> parameterList = new List<OracleParameter>();
            parameterList.Add(new OracleParameter("doiTuongID", DoiTuongID));
            // Each pass adds its parameter in the same order its placeholder enters the text,
            // after doiTuongID, so names and positions both line up. With a single ID the first
            // pass is also the last and closes both parentheses at once.
            for (int i = 0; i < ListKeHoachTiemID.Count; i++)
            {
                if (i < ListKeHoachTiemID.Count - 1)
                {

                    QuerySQL.Append("  (lst.KE_HOACH_TIEM_ID = :keHoachTiemID" + i + " ) OR ");
                }
                else
                {
                    QuerySQL.Append("  (lst.KE_HOACH_TIEM_ID = :keHoachTiemID" + i + " ))");
                }
                parameterList.Add(new OracleParameter("keHoachTiemID" + i, ListKeHoachTiemID[i]));
            }
            return context.Database.SqlQuery<ThongTinVatTuBO>(QuerySQL.ToString(), parameterList.ToArray()).ToList();
        }

          /// <summary>
          /// Returns the LICH_SU_TIEM_ID of a history record for this person, vaccine and plan
          /// whose status is 2 or 3. When none exists it returns 0, which is what FirstOrDefault
          /// gives for decimal, so a non-zero result means a hit. With several matches and no ORDER
          /// BY, which ID comes back is not fixed.
          /// </summary>
          public decimal KiemTraVXDaTiemHoacChongChiDinh(decimal DoiTuongID, int VacXinID, Int16 ThuTuMuiTiem, decimal KeHoachTiemID)
        {
            string sQLString = @"select lst.LICH_SU_TIEM_ID 
                        from LICH_SU_TIEM_2 lst
                        where lst.IS_ACTIVE = 0
                        and lst.DOI_TUONG_ID = :pDoiTuongID
                        and lst.VACXIN_ID = :pVacXinID
                        and (lst.TRANG_THAI_MUI_TIEM = 2 
                        or lst.TRANG_THAI_MUI_TIEM = 3)
                        and lst.KE_HOACH_TIEM_ID = :pKeHoachTiemID";
            List<OracleParameter> parameterList = new List<OracleParameter>();
            parameterList.Add(new OracleParameter(":pDoiTuongID", DoiTuongID));
            parameterList.Add(new OracleParameter(":pVacXinID", VacXinID));
            parameterList.Add(new OracleParameter(":pKeHoachTiemID", KeHoachTiemID));
            return context.Database.SqlQuery<decimal>(sQLString, parameterList.ToArray()).FirstOrDefault();
        }
        /// <summary>
        /// Works like KiemTraVXDaTiemHoacChongChiDinh, but also requires THU_TU_MUI_TIEM to equal
        /// ThuTuMuiTiem and accepts any of several plans. It again returns 0 when nothing matches.
        /// </summary>
        public decimal KiemTraVXDaTiemHoacChongChiDinhPS(decimal DoiTuongID, int VacXinID, Int16 ThuTuMuiTiem, List<decimal> ListKeHoachTiemID)
        {
            StringBuilder QuerySQL = new StringBuilder();
            QuerySQL.Append(@" select lst.LICH_SU_TIEM_ID ");
            QuerySQL.Append(@" from LICH_SU_TIEM_2 lst ");
            QuerySQL.Append(@" where lst.IS_ACTIVE = 0 ");
            QuerySQL.Append(@" and lst.DOI_TUONG_ID = :pDoiTuongID ");
            QuerySQL.Append(@" and lst.VACXIN_ID = :pVacXinID ");
            QuerySQL.Append(@" and lst.THU_TU_MUI_TIEM = :pThuTuMuiTiem ");
            QuerySQL.Append(@" and (lst.TRANG_THAI_MUI_TIEM = 2 ");
            QuerySQL.Append(@" or lst.TRANG_THAI_MUI_TIEM = 3) ");
            QuerySQL.Append(@" and ( ");
            List<OracleParameter> keHoachParameterList = new List<OracleParameter>();
            // Builds the same OR chain as GetThongTinVatTuDV; for IDs [5, 9] it uses
            // :pKeHoachTiemID0 and :pKeHoachTiemID1. These parameters are gathered separately and
            // appended after the three fixed ones, so the list follows the order in which the
            // placeholders appear in the text.
            for (int i = 0; i < ListKeHoachTiemID.Count; i++)
            {
                if (i < ListKeHoachTiemID.Count - 1)
                {

                    QuerySQL.Append("  (lst.KE_HOACH_TIEM_ID = :pKeHoachTiemID" + i + " ) OR ");
                }
                else
                {
                    QuerySQL.Append("  (lst.KE_HOACH_TIEM_ID = :pKeHoachTiemID" + i + " ))");
                }
                keHoachParameterList.Add(new OracleParameter(":pKeHoachTiemID" + i, ListKeHoachTiemID[i]));
            }
            List<OracleParameter> parameterList = new List<OracleParameter>();
            parameterList.Add(new OracleParameter(":pDoiTuongID", DoiTuongID));
            parameterList.Add(new OracleParameter(":pVacXinID", VacXinID));
            parameterList.Add(new OracleParameter(":pThuTuMuiTiem", ThuTuMuiTiem));
            parameterList.AddRange(keHoachParameterList);
            return context.Database.SqlQuery<decimal>(QuerySQL.ToString(), parameterList.ToArray()).FirstOrDefault();
        }
        #endregion
        #region Get List Vat Tu
        /// <summary>
        /// Lists, for one warehouse, the stock lots of supplies linked to a plan's vaccines. Each
        /// row carries the amount used by that plan's status-2 injections, rounded up to whole
        /// packages, and the stock that remains. Rows are sorted by expiry date, then by supply
        /// name. Only lots with positive SO_LUONG that at least one qualifying history record joins
        /// to are returned, because the history join is an inner join.
        /// </summary>
        public List<DanhSachVatTuBO> GetListVatTuDaTiem(decimal KeHoachTiemID, decimal KhoID)
        {
            StringBuilder QuerySQL = new StringBuilder();
            QuerySQL.Append("SELECT vtvx.VAT_TU_ID, ");
            QuerySQL.Append("  lst.VACXIN_ID, ");
            QuerySQL.Append("  vtvx.TEN_VAT_TU, ");
            QuerySQL.Append("  kvt.KHO_ID, ");
            QuerySQL.Append("  kvt.SO_LO, ");
            QuerySQL.Append("  kvt.NHA_SAN_XUAT_ID, ");
            QuerySQL.Append("  vtvx.LOAI_VAT_TU_ID, ");
            QuerySQL.Append("  kvt.KHO_VAT_TU_ID, ");
            QuerySQL.Append("  kvt.so_luong SO_LUONG_TON_GOC, ");
            QuerySQL.Append("  kvt.CHI_THI_DONG_BANG, ");
            QuerySQL.Append("  kvt.CHI_THI_NHIET_DO, ");
            // Remaining stock is SO_LUONG minus the used amount. For items other than VAT_TU_ID 8,
            // the used amount is the count of matching history records rounded up to a multiple of
            // SO_LUONG_QUY_DOI. For example, 7 records with SO_LUONG_QUY_DOI 10 give ceil(0.7)*10
            // = 10, so SO_LUONG 50 leaves 40. SO_LUONG_QUY_DOI must not be 0, as Oracle raises an
            // error on division by zero.
            QuerySQL.Append("  kvt.so_luong - NVL( ");
            QuerySQL.Append("  CASE ");
            QuerySQL.Append("    WHEN vtvx.VAT_TU_ID != 8 ");
            QuerySQL.Append("    THEN ceil(COUNT(lst.LICH_SU_TIEM_ID)/vtnsx.SO_LUONG_QUY_DOI)*vtnsx.SO_LUONG_QUY_DOI ");
            // For VAT_TU_ID 8, each record weighs 0.5 when the injection date is at most 365*3
            // days after the birth date, and 1 otherwise. Three records at 0.5 and two at 1 sum to
            // 3.5; with SO_LUONG_QUY_DOI 2 that gives ceil(1.75)*2 = 4. A record with no birth
            // date yields NULL, which SUM skips, and NVL turns an all-NULL sum into 0.
            QuerySQL.Append("    ELSE ceil((SUM( ");
            QuerySQL.Append("      CASE ");
            QuerySQL.Append("        WHEN TRUNC(lst.ngay_tiem)-(dt.ngay_sinh) <= 365*3 ");
            QuerySQL.Append("        THEN 0.5 ");
            QuerySQL.Append("        WHEN TRUNC(lst.ngay_tiem)-(dt.ngay_sinh) > 365*3 ");
            QuerySQL.Append("        THEN 1 ");
            QuerySQL.Append("      END))/vtnsx.SO_LUONG_QUY_DOI)*vtnsx.SO_LUONG_QUY_DOI ");
            QuerySQL.Append("  END,0) SO_LUONG_TON_TRONG_KHO, ");
            // SO_LIEU_XUAT repeats the used-amount expression above unchanged. A change to one
            // copy must be made to the other to keep SO_LUONG_TON_TRONG_KHO equal to
            // SO_LUONG_TON_GOC minus SO_LIEU_XUAT.
            QuerySQL.Append("  NVL( ");
            QuerySQL.Append("  CASE ");
            QuerySQL.Append("    WHEN vtvx.VAT_TU_ID != 8 ");
            QuerySQL.Append("    THEN ceil(COUNT(lst.LICH_SU_TIEM_ID)/vtnsx.SO_LUONG_QUY_DOI)*vtnsx.SO_LUONG_QUY_DOI ");
            QuerySQL.Append("    ELSE ceil(( SUM( ");
            QuerySQL.Append("      CASE ");
            QuerySQL.Append("        WHEN TRUNC(lst.ngay_tiem)-(dt.ngay_sinh) <= 365*3 ");
            QuerySQL.Append("        THEN 0.5 ");
            QuerySQL.Append("        WHEN TRUNC(lst.ngay_tiem)-(dt.ngay_sinh) > 365*3 ");
            QuerySQL.Append("        THEN 1 ");
            QuerySQL.Append("      END)) /vtnsx.SO_LUONG_QUY_DOI)*vtnsx.SO_LUONG_QUY_DOI ");
            QuerySQL.Append("  END,0) SO_LIEU_XUAT, ");
            QuerySQL.Append("  dvt.MO_TA DON_VI_TINH, ");
            QuerySQL.Append("  vtnsx.QUY_CACH_DONG_GOI, ");
            QuerySQL.Append("  vtnsx.SO_LUONG_QUY_DOI, ");
            QuerySQL.Append("  nsx.TEN_NHA_SAN_XUAT, ");
            QuerySQL.Append("  kvt.DON_GIA GIA_DON_VI, ");
            QuerySQL.Append("  kvt.HAN_DUNG HAN_SU_DUNG, ");
            // SO_LUONG_DA_XUAT is always 0 in this result.
            QuerySQL.Append("  0 SO_LUONG_DA_XUAT ");
            QuerySQL.Append("FROM KHO_VAT_TU kvt ");
            // A history row matches a stock row when its VAT_TU_VACXIN_ID is null or equals
            // KHO_VAT_TU_ID, and its lot equals SO_LO or both lots are null. A record without a
            // stock link therefore matches every stock row carrying the same lot. The plan,
            // IS_ACTIVE and status-2 tests sit in this ON clause, so they limit which history rows
            // count.
            QuerySQL.Append("JOIN LICH_SU_TIEM_2 lst ");
            QuerySQL.Append("ON (lst.VAT_TU_VACXIN_ID  IS NULL ");
            QuerySQL.Append("OR(lst.VAT_TU_VACXIN_ID   IS NOT NULL ");
            QuerySQL.Append("AND kvt.KHO_VAT_TU_ID      = lst.VAT_TU_VACXIN_ID)) ");
            QuerySQL.Append("AND ((lst.LO_VACXIN       IS NOT NULL ");
            QuerySQL.Append("AND kvt.SO_LO             IS NOT NULL ");
            QuerySQL.Append("AND lst.LO_VACXIN          = kvt.SO_LO) ");
            QuerySQL.Append("OR (lst.LO_VACXIN         IS NULL ");
            QuerySQL.Append("AND kvt.SO_LO             IS NULL ) ) ");
            QuerySQL.Append("AND lst.KE_HOACH_TIEM_ID   =:pKeHoachTiemID1 ");
            QuerySQL.Append("AND lst.IS_ACTIVE          =0 ");
            QuerySQL.Append("AND lst.TRANG_THAI_MUI_TIEM=2 ");
            // The person is left-joined, so a history record without a DOI_TUONG_2 row still
            // counts in COUNT; for VAT_TU_ID 8 it only loses its age-based weight.
            QuerySQL.Append("LEFT JOIN doi_tuong_2 dt ");
            QuerySQL.Append("ON dt.doi_tuong_2_id=lst.doi_tuong_id ");
            QuerySQL.Append("JOIN VAT_TU vtvx ");
            QuerySQL.Append("ON vtvx.VAT_TU_ID = kvt.VAT_TU_ID ");
            QuerySQL.Append("JOIN VAT_TU_NHA_SAN_XUAT vtnsx ");
            QuerySQL.Append("ON vtnsx.VAT_TU_ID       =kvt.VAT_TU_ID ");
            QuerySQL.Append("AND vtnsx.NHA_SAN_XUAT_ID=kvt.NHA_SAN_XUAT_ID ");
            QuerySQL.Append("JOIN DON_VI_TINH dvt ");
            QuerySQL.Append("ON dvt.DON_VI_TINH_ID=vtnsx.DON_VI_TINH ");
            QuerySQL.Append("JOIN NHA_SAN_XUAT nsx ");
            QuerySQL.Append("ON nsx.NHA_SAN_XUAT_ID= kvt.NHA_SAN_XUAT_ID ");
            QuerySQL.Append("WHERE kvt.KHO_ID      = :pKhoID1 ");
            QuerySQL.Append("AND kvt.so_luong      > 0 ");
            // Restricts stock to supplies that are the vaccine or the diluent (dung_moi_id) of a
            // vaccine in the plan, held in the same warehouse. Every table in the subquery must
            // have IS_ACTIVE 0.
            QuerySQL.Append("AND kvt.VAT_TU_ID    IN ");
            QuerySQL.Append("  (SELECT kvt.VAT_TU_ID ");
            QuerySQL.Append("  FROM KHO_VAT_TU kvt ");
            QuerySQL.Append("  JOIN VACXIN_2 vx ");
            QuerySQL.Append("  ON (vx.vat_tu_id = kvt.vat_tu_id ");
            QuerySQL.Append("  OR vx.dung_moi_id= kvt.vat_tu_id) ");
            QuerySQL.Append("  JOIN KE_HOACH_TIEM_VACXIN khtvx ");
            QuerySQL.Append("  ON khtvx.vacxin_id           = vx.vacxin_id ");
            QuerySQL.Append("  WHERE khtvx.KE_HOACH_TIEM_ID =:pKeHoachTiemID2 ");
            QuerySQL.Append("  AND kvt.KHO_ID               =:pKhoID2 ");
            QuerySQL.Append("  AND khtvx.is_active          =0 ");
            QuerySQL.Append("  AND vx.is_active             =0 ");
            QuerySQL.Append("  AND kvt.is_active            =0 ");
            QuerySQL.Append("  ) ");

            QuerySQL.Append("AND kvt.IS_ACTIVE  =0 ");
            QuerySQL.Append("AND vtnsx.IS_ACTIVE=0 ");
            QuerySQL.Append("AND vtvx.IS_ACTIVE =0 ");
            // Every non-aggregated column of the select list appears here; a new plain column in
            // the select needs a matching entry, or Oracle rejects the query. Grouping by
            // lst.VACXIN_ID splits one stock lot into one row per vaccine recorded against it,
            // each counting only its own records.
            QuerySQL.Append("GROUP BY kvt.kho_vat_tu_id, ");
            QuerySQL.Append("  vtvx.TEN_VAT_TU, ");
            QuerySQL.Append("  vtnsx.SO_LUONG_QUY_DOI, ");
            QuerySQL.Append("  vtnsx.QUY_CACH_DONG_GOI, ");
            QuerySQL.Append("  kvt.so_luong, ");
            QuerySQL.Append("  kvt.HAN_DUNG, ");
            QuerySQL.Append("  kvt.KHO_ID, ");
            QuerySQL.Append("  kvt.SO_LO, ");
            QuerySQL.Append("  nsx.TEN_NHA_SAN_XUAT, ");
            QuerySQL.Append("  dvt.MO_TA, ");
            QuerySQL.Append("  kvt.DON_GIA, ");
            QuerySQL.Append("  kvt.NHA_SAN_XUAT_ID, ");
            QuerySQL.Append("  vtvx.VAT_TU_ID, ");
            QuerySQL.Append("  kvt.CHI_THI_DONG_BANG, ");
            QuerySQL.Append("  kvt.CHI_THI_NHIET_DO, ");
            QuerySQL.Append("  vtvx.LOAI_VAT_TU_ID, ");
            QuerySQL.Append("  lst.VACXIN_ID ");
            QuerySQL.Append("ORDER BY kvt.HAN_DUNG, ");
            QuerySQL.Append("  vtvx.TEN_VAT_TU");


            // Each value appears twice under distinct names, one per placeholder. They are listed
            // in the order the placeholders occur in the text: plan, warehouse, plan, warehouse.
            // Keep the text and this list in step when editing.
            List<OracleParameter> parameterList = new List<OracleParameter>();
            parameterList.Add(new OracleParameter(":pKeHoachTiemID1", KeHoachTiemID));
            parameterList.Add(new OracleParameter(":pKhoID1", KhoID));
            parameterList.Add(new OracleParameter(":pKeHoachTiemID2", KeHoachTiemID));
            parameterList.Add(new OracleParameter(":pKhoID2", KhoID));

            return context.Database.SqlQuery<DanhSachVatTuBO>(QuerySQL.ToString(), parameterList.ToArray()).ToList();

        }

        #endregion

        #region TRUY VẤN TỔNG HỢP SỐ LIỆU TIÊM - Tra cứu kết quả tiêm chủng

        /// <summary>
        /// Lists people for the full-vaccination report with a formatted address. It passes on
        /// an error of the query, and returns a list (possibly empty) otherwise.
        /// </summary>
        public List<DoiTuong_TruyVanSoLieuTiemDayDu> GetDSDoiTuongTruyVanSoLieuTiem_DayDu_Old(int LOAI_DIA_CHI, decimal? KHU_VUC_ID, decimal? TINH_ID, decimal? HUYEN_ID, decimal? XA_ID, decimal? THON_AP_ID, string TU_NGAY, string DEN_NGAY, int GIOI_TINH, int TINH_TRANG)
        {
            List<OracleParameter> OracleParameter = new List<OracleParameter>();
            StringBuilder StrSQL = new StringBuilder();
            // The address starts with DIA_CHI_DANG_KY when present, then adds ", " and each
            // non-null name of hamlet, commune, district and province, in that order. Without
            // DIA_CHI_DANG_KY, the first non-null name starts the text with no leading comma. A
            // null address, null hamlet, commune "A", district "B" and province "C" give "A, B,
            // C". Address "12 X", hamlet "H", null commune, district "B" and null province give
            // "12 X, H, B". All five null gives NULL. Oracle's || treats NULL as an empty string,
            // which the nested CASEs depend on.
            string DIA_CHI_DANG_KY = @" CASE WHEN dt2.DIA_CHI_DANG_KY IS NOT NULL THEN dt2.DIA_CHI_DANG_KY ||
                                  ( CASE WHEN ta_tt.TEN_THON_AP IS NOT NULL THEN ', ' || ta_tt.TEN_THON_AP  
                                    || (CASE WHEN x_tt.TENXA IS NOT NULL THEN ', ' || x_tt.TENXA 
                                        || (CASE WHEN h_tt.TENHUYEN IS NOT NULL THEN ', ' || h_tt.TENHUYEN 
                                             || (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                 ELSE NULL END ) 
                                            ELSE (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                 ELSE NULL END )
                                            END ) 
                                    ELSE (CASE WHEN h_tt.TENHUYEN IS NOT NULL THEN ', ' || h_tt.TENHUYEN 
                                            || (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' ||  t_tt.TENTINH
                                                ELSE 
                                                 (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                  ELSE NULL END ) 
                                                END ) 
                                           ELSE (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                    ELSE NULL END )  END )
                                    END )
                              ELSE  (CASE WHEN x_tt.TENXA IS NOT NULL THEN ', ' ||  x_tt.TENXA 
                                       || (CASE WHEN h_tt.TENHUYEN IS NOT NULL THEN ', ' || h_tt.TENHUYEN 
                                           || (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                           ELSE NULL END ) 
                                       ELSE (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                  ELSE NULL END )  END ) 
                                    ELSE (CASE WHEN h_tt.TENHUYEN IS NOT NULL THEN ', ' || h_tt.TENHUYEN 
                                            || (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' ||  t_tt.TENTINH
                                                ELSE 
                                                 (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                  ELSE NULL END ) 
                                                END ) 
                                           ELSE (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                    ELSE NULL END )  END )
                                    END ) 
                              END ) 
  
 
                            ELSE 
   
                                ( CASE WHEN ta_tt.TEN_THON_AP IS NOT NULL THEN ta_tt.TEN_THON_AP  
                                        || (CASE WHEN x_tt.TENXA IS NOT NULL THEN ', ' || x_tt.TENXA 
                                            || (CASE WHEN h_tt.TENHUYEN IS NOT NULL THEN ', ' || h_tt.TENHUYEN 
                                                 || (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                     ELSE NULL END ) 
                                                ELSE (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                     ELSE NULL END )
                                                END ) 
                                        ELSE (CASE WHEN h_tt.TENHUYEN IS NOT NULL THEN ', ' || h_tt.TENHUYEN 
                                                || (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' ||  t_tt.TENTINH
                                                    ELSE 
                                                     (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                      ELSE NULL END ) 
                                                    END ) 
                                               ELSE (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                        ELSE NULL END )  END )
                                        END )
                                  ELSE  (CASE WHEN x_tt.TENXA IS NOT NULL THEN  x_tt.TENXA 
                                           || (CASE WHEN h_tt.TENHUYEN IS NOT NULL THEN ', ' || h_tt.TENHUYEN 
                                               || (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                               ELSE NULL END ) 
                                           ELSE (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                      ELSE NULL END )  END ) 
                                        ELSE (CASE WHEN h_tt.TENHUYEN IS NOT NULL THEN ', ' || h_tt.TENHUYEN 
                                                || (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' ||  t_tt.TENTINH
                                                    ELSE 
                                                     (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                      ELSE NULL END ) 
                                                    END ) 
                                               ELSE (CASE WHEN t_tt.TENTINH IS NOT NULL THEN ', ' || t_tt.TENTINH
                                                        ELSE NULL END )  END )
                                        END ) 
                                  END )
                              END AS DIA_CHI "; 
            // Codes, names and phone are passed through to_char, and NGAY_SINH is formatted as
            // dd/mm/yyyy text, so these columns arrive as strings.
            StrSQL.Append("SELECT to_char(dt2.MA_DOI_TUONG) MA_DOI_TUONG, to_char(dt2.HO_TEN) HO_TEN  ,dt2.GIOI_TINH, to_char(dt2.NGAY_SINH, 'dd/mm/yyyy') NGAY_SINH, to_char(dt2.SO_DIEN_THOAI) SO_DIEN_THOAI, ");
            StrSQL.Append(DIA_CHI_DANG_KY);
            StrSQL.Append(@" , dt2.TIEM_CHUNG_DAY_DU  ");
            // The text from GetStringBuilder_TruyVanSolieuTiem_DayDu follows the select list and
            // precedes ORDER BY. It must therefore supply the FROM clause that defines the aliases
            // dt2, ta_tt, x_tt, h_tt and t_tt used above, plus any filters.
            StrSQL.Append(GetStringBuilder_TruyVanSolieuTiem_DayDu(LOAI_DIA_CHI, KHU_VUC_ID, TINH_ID, HUYEN_ID, XA_ID, THON_AP_ID, TU_NGAY, DEN_NGAY, GIOI_TINH, TINH_TRANG).SQL.ToString());
            StrSQL.Append(" ORDER BY dt2.MA_DOI_TUONG   ");
            // The parameters come from a second call with the same arguments as the one that gave
            // the SQL text, and they replace the empty list created at the start. Both calls must
            // produce the same placeholders for binding to succeed.
            OracleParameter = GetStringBuilder_TruyVanSolieuTiem_DayDu(LOAI_DIA_CHI, KHU_VUC_ID, TINH_ID, HUYEN_ID, XA_ID, THON_AP_ID, TU_NGAY, DEN_NGAY, GIOI_TINH, TINH_TRANG).args;
            try
            {
                var rs = context.Database.SqlQuery<DoiTuong_TruyVanSoLieuTiemDayDu>(StrSQL.ToString(), OracleParameter.ToArray()).ToList();
                if (rs != null)
                {
                    return rs;
                }
                else
                {
                    return new List<DoiTuong_TruyVanSoLieuTiemDayDu>();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

    }
}
