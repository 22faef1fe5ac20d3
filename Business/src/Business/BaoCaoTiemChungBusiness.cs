/*
 * Reads and writes the Oracle tables behind immunization reporting: monthly report headers with
 * one value row per criterion, daily per-commune coverage in BC_02_01 with roll-ups by
 * administrative level, target-group counts and account-usage rows. Each write draws its key from
 * GetNextSEQValue where it needs one, then clears and rebinds the caller's command. The header key
 * returned by ThemMoiBangBC_TIEMCHUNG becomes the parent id for ThemMoiBang_BC_TIEMCHUNG_VALUE.
 * The three GetBC_02_01_New variants assemble their SQL from four private helpers keyed on CAP_ID,
 * and these helpers must agree level by level. The submission checks and UpdateBC_TIEMCHUNG share
 * one WHERE filter on month, year, facility and report type.
 */
using Business.CommonBusiness;
using Dapper;
using ThongKe = Business.CommonBusiness.ThongKe;
using TaoBaoCaoTheoNgay = Business.CommonBusiness.TaoBaoCaoTheoNgay;
using Model;
using Newtonsoft.Json;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Business.Business
{
    /// <summary>
    /// Data access for the monthly immunization reports (BC_TIEM_CHUNG and its values), the daily
    /// coverage table BC_02_01, the target-group statistics and the account-usage summary. Insert
    /// methods take the caller's OracleCommand, so they run on the caller's connection and any
    /// transaction it holds. Read methods go through the base class Query helpers.
    /// </summary>
    public class BaoCaoTiemChungBusiness : GenericBussiness<object>
    {
        /// <summary>
        /// The base class receives default(Entities), so this class does not hand it a model
        /// context.
        /// </summary>
        public BaoCaoTiemChungBusiness() : base(default(Model.TCMR.Entities))
        {
        }

        /// <summary>
        /// Inserts one report header and returns its new BC_TIEM_CHUNG_ID. GHI_CHU is always stored
        /// as null and NGAY_GUI is the database clock. Exceptions are not caught here, so a failure
        /// reaches the caller.
        /// </summary>
        public decimal ThemMoiBangBC_TIEMCHUNG(BC_TIEMCHUNGBO BC_TIEMCHUNG, OracleCommand command)
        {
            
            // The key is drawn from the sequence before the insert so that it can be returned. The
            // caller passes it to ThemMoiBang_BC_TIEMCHUNG_VALUE as the parent id of the value
            // rows.
            decimal BC_TIEM_CHUNG_ID = GetNextSEQValue("BC_TIEM_CHUNG_SEQ");

            // The statement has twelve placeholders because GHI_CHU and NGAY_GUI are filled inside
            // the SQL itself. Adding a column means adding both its placeholder and its Add call
            // at the same position in each list.
            command.CommandText = @"INSERT
                                    INTO BC_TIEM_CHUNG
                                      (
                                        BC_TIEM_CHUNG_ID,
                                        LOAI_BAO_CAO,
                                        THANG,
                                        NAM,
                                        TINH_ID,
                                        HUYEN_ID,
                                        XA_ID,
                                        CO_SO_ID,
                                        TRANG_THAI,
                                        GHI_CHU,
                                        IS_ACTIVE,
                                        CAP,
                                        PHAN_LOAI,
                                        NGAY_GUI
                                      )
                                      VALUES
                                      (
                                       :P_BC_TIEM_CHUNG_ID, 
                                        :P_LOAI_BAO_CAO, 
                                        :P_THANG, 
                                        :P_NAM, 
                                        :P_TINH_ID, 
                                        :P_HUYEN_ID, 
                                        :P_XA_ID, 
                                        :P_CO_SO_ID, 
                                        :P_TRANG_THAI, 
                                        Null, 
                                        :P_IS_ACTIVE, 
                                        :P_CAP,
                                        :P_PHAN_LOAI,
                                        SYSDATE
                                      )";
            // The caller reuses one command across several inserts. Clearing first stops
            // parameters from the previous statement from staying bound. ODP.NET binds by position
            // unless BindByName is set, so the Add order below must follow the placeholder order
            // in the SQL.
            command.Parameters.Clear();
            // The key bound here is the value drawn above. If ExecuteNonQuery then fails, that
            // sequence number is already used up and will not be handed out again, so header ids
            // can have gaps.
            command.Parameters.Add(new OracleParameter("P_BC_TIEM_CHUNG_ID", BC_TIEM_CHUNG_ID));
            command.Parameters.Add(new OracleParameter("P_LOAI_BAO_CAO", BC_TIEMCHUNG.LOAI_BAO_CAO));
            // THANG and NAM, together with CO_SO_ID and LOAI_BAO_CAO, form the key that
            // KiemTraDaGuiTuyenTren, UpdateBC_TIEMCHUNG and GetTrangThaiGuiTuyenTren use to find
            // earlier headers of the same report.
            command.Parameters.Add(new OracleParameter("P_THANG", BC_TIEMCHUNG.THANG));
            command.Parameters.Add(new OracleParameter("P_NAM", BC_TIEMCHUNG.NAM));
            // TINH_ID, HUYEN_ID, XA_ID and CO_SO_ID are stored as given and nothing here checks
            // that they belong together. Of these four, the later checks match on CO_SO_ID alone.
            command.Parameters.Add(new OracleParameter("P_TINH_ID", BC_TIEMCHUNG.TINH_ID));
            command.Parameters.Add(new OracleParameter("P_HUYEN_ID", BC_TIEMCHUNG.HUYEN_ID));
            command.Parameters.Add(new OracleParameter("P_XA_ID", BC_TIEMCHUNG.XA_ID));
            command.Parameters.Add(new OracleParameter("P_CO_SO_ID", BC_TIEMCHUNG.CO_SO_ID));
            // TRANG_THAI and IS_ACTIVE decide whether the later checks see this header. Those
            // checks look only at IS_ACTIVE = 0 with TRANG_THAI other than 2, so a header saved
            // with TRANG_THAI 2 is never matched by them.
            command.Parameters.Add(new OracleParameter("P_TRANG_THAI", BC_TIEMCHUNG.TRANG_THAI));
            command.Parameters.Add(new OracleParameter("P_IS_ACTIVE", BC_TIEMCHUNG.IS_ACTIVE));
            command.Parameters.Add(new OracleParameter("P_CAP", BC_TIEMCHUNG.CAP));
            command.Parameters.Add(new OracleParameter("P_PHAN_LOAI", BC_TIEMCHUNG.PHAN_LOAI));

            // The insert runs on whatever connection and transaction the command already carries.
            // Nothing in this method commits, so committing or rolling back is left to the caller.
            command.ExecuteNonQuery();

            // No other method in this class returns a header id, so the caller must keep this
            // value to write the header's value rows.
            return BC_TIEM_CHUNG_ID;
        }

        /// <summary>
        /// Always returns 1, whether or not a row changed.
        /// </summary>
        public decimal UpdateBC_TIEMCHUNG(BC_TIEMCHUNGBO BC_TIEMCHUNG, OracleCommand command)
        {
            // Sets IS_ACTIVE to 1 on every row for the same month, year, facility and report type
            // that has IS_ACTIVE = 0 and TRANG_THAI other than 2. These are the rows that
            // KiemTraDaGuiTuyenTren counts. Matching no row is not an error.
            command.CommandText = @"update BC_TIEM_CHUNG set IS_ACTIVE = 1
                            where THANG = :THANG
                            and NAM = :NAM
                            and CO_SO_ID = :CO_SO_ID
                            and LOAI_BAO_CAO = :LOAI_BAO_CAO
                            and IS_ACTIVE = 0 
                            and TRANG_THAI != 2 ";
            // Binding is positional here too, so these four values must stay in the order THANG,
            // NAM, CO_SO_ID, LOAI_BAO_CAO to match the SQL.
            command.Parameters.Clear();
            // The four values match the four placeholders in the WHERE clause. The SET part has no
            // placeholder, because the new IS_ACTIVE value 1 is written into the SQL.
            command.Parameters.Add(new OracleParameter("THANG", BC_TIEMCHUNG.THANG));
            command.Parameters.Add(new OracleParameter("NAM", BC_TIEMCHUNG.NAM));
            command.Parameters.Add(new OracleParameter("CO_SO_ID", BC_TIEMCHUNG.CO_SO_ID));
            command.Parameters.Add(new OracleParameter("LOAI_BAO_CAO", BC_TIEMCHUNG.LOAI_BAO_CAO));

            // The filter asks for IS_ACTIVE = 0 and the update sets it to 1. A second call with
            // the same arguments therefore changes nothing, and KiemTraDaGuiTuyenTren returns
            // false for that key until another matching header exists. A header inserted earlier
            // in the same transaction by ThemMoiBangBC_TIEMCHUNG, with IS_ACTIVE 0 and TRANG_THAI
            // other than 2, is caught by this update too.
            command.ExecuteNonQuery();

            return 1;
        }

        /// <summary>
        /// Inserts one BC_TIEM_CHUNG_VALUE row per list item under the given parent id. An empty
        /// list inserts nothing.
        /// </summary>
        public void ThemMoiBang_BC_TIEMCHUNG_VALUE(List<BC_TIEM_CHUNG_VALUE_BO> lst_BC_TC, decimal BC_TIEM_CHUNG_ID, OracleCommand command)
        {
            // Count() is evaluated before every pass. A null list throws from Count() here,
            // outside the try, so that case is not logged.
            for (int i = 0; i < lst_BC_TC.Count(); i++)
            {
                // Each row has its own try. When one insert fails, its message is logged and the
                // exception is passed on to the caller, so the remaining rows are not written.
                try
                {
                    // Every value row takes a fresh key from its own sequence, one database call
                    // per item.
                    decimal BC_TIEM_CHUNG_VALUE_ID = GetNextSEQValue("BC_TIEM_CHUNG_VALUE_SEQ");

                    // The command text is reassigned on every pass, so each value row costs its
                    // own round trip. Rows inserted before a failure stay in the caller's
                    // transaction, and undoing them is up to the caller.
                    command.CommandText = @"INSERT
                                    INTO BC_TIEM_CHUNG_VALUE
                                      (
                                        BC_TIEM_CHUNG_VALUE_ID,
                                        BC_TIEM_CHUNG_ID,
                                        ATTRIBUTE_ID,
                                        VALUE
                                      )
                                      VALUES
                                      (
                                       :P_BC_TIEM_CHUNG_VALUE_ID, 
                                        :P_BC_TIEM_CHUNG_ID, 
                                        :P_ATTRIBUTE_ID, 
                                        :P_VALUE
                                      )";
                    // Clearing is needed on every pass, not only the first. Without it the four
                    // values of the previous row would still be bound ahead of the new ones.
                    command.Parameters.Clear();
                    // The value id comes from BC_TIEM_CHUNG_VALUE_SEQ, which is separate from the
                    // header sequence, so value ids and header ids are independent number series.
                    command.Parameters.Add(new OracleParameter("P_BC_TIEM_CHUNG_VALUE_ID", BC_TIEM_CHUNG_VALUE_ID));
                    // Every item of the list gets the same parent id, so one call writes all
                    // criteria of a single header.
                    command.Parameters.Add(new OracleParameter("P_BC_TIEM_CHUNG_ID", BC_TIEM_CHUNG_ID));
                    // A null item in the list fails here with a NullReferenceException, which the
                    // catch below logs and rethrows.
                    command.Parameters.Add(new OracleParameter("P_ATTRIBUTE_ID", lst_BC_TC[i].ATTRIBUTE_ID));
                    command.Parameters.Add(new OracleParameter("P_VALUE", lst_BC_TC[i].VALUE));
                    command.ExecuteNonQuery();
                }
                catch (Exception ex) {
                    // Only the message text is logged, without the stack trace or the item index,
                    // so the log alone does not show which row failed.
                    log.Error(ex.Message.ToString());
                    // The bare throw rethrows the same exception with its original stack trace
                    // instead of starting a new trace here.
                    throw;
                }
            }
        }

        /// <summary>
        /// Lists the criteria (ATTRIBUTE_ID, MA_TIEU_CHI) for one report type, ordered by
        /// ATTRIBUTE_ID so callers get a stable order.
        /// </summary>
        public List<BC_TIEM_CHUNG_ATTRIBUTE_BO> GetBC_TiemChung_Attribute(int LoaiBaoCao )
        {
            // An unknown LOAI_BAO_CAO matches nothing. Callers then get an empty list rather than
            // null.
            string query = @" SELECT ATTRIBUTE_ID, MA_TIEU_CHI FROM BC_TIEM_CHUNG_ATTRIBUTE where LOAI_BAO_CAO = :P_LOAI_BAO_CAO ORDER BY ATTRIBUTE_ID ";
            DynamicParameters objParam = new DynamicParameters();
            objParam.Add("P_LOAI_BAO_CAO", LoaiBaoCao);

            // The arguments after objParam follow the null, true, null, CommandType.Text pattern
            // that most Query calls in this class use, so the text runs as plain SQL.
            return Query<BC_TIEM_CHUNG_ATTRIBUTE_BO>(query, objParam, null, true, null, CommandType.Text).ToList();
        }

        /// <summary>
        /// Returns true when at least one row exists for the same month, year, facility and type
        /// with IS_ACTIVE = 0 and TRANG_THAI other than 2. This is the same filter
        /// UpdateBC_TIEMCHUNG uses.
        /// </summary>
        public bool KiemTraDaGuiTuyenTren(BC_TIEMCHUNGBO tiemchung)
        {
            // COUNT(*) always yields exactly one row, so QueryFirst has a value to read even when
            // no header matches, and a count of zero gives false.
            string query = @" SELECT COUNT(*) FROM BC_TIEM_CHUNG
                            where THANG = :THANG
                            and NAM = :NAM
                            and CO_SO_ID = :CO_SO_ID
                            and LOAI_BAO_CAO = :LOAI_BAO_CAO
                            and IS_ACTIVE = 0 
                            and TRANG_THAI != 2 ";

            // The same four properties drive UpdateBC_TIEMCHUNG and GetTrangThaiGuiTuyenTren, so
            // all three look at the same headers. The one difference is that
            // GetTrangThaiGuiTuyenTren does not exclude TRANG_THAI 2.
            DynamicParameters objParam = new DynamicParameters();
            objParam.Add("THANG", tiemchung.THANG);
            objParam.Add("NAM", tiemchung.NAM);
            objParam.Add("CO_SO_ID", tiemchung.CO_SO_ID);
            objParam.Add("LOAI_BAO_CAO", tiemchung.LOAI_BAO_CAO);

            // Any count above zero gives true. For example, two matching headers give a count of 2
            // and the same true as one header.
            if (QueryFirst<int>(query, objParam) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Uses the same filter as KiemTraDaGuiTuyenTren, but selects BC_TIEM_CHUNG_ID and reads
        /// the first value through QueryFirst&lt;int&gt;. The result is true only when that id is
        /// greater than zero.
        /// </summary>
        public bool KiemTraDaGuiTuyenTren_BCID(BC_TIEMCHUNGBO tiemchung)
        {
            // Unlike the count above, this query can return several rows, one per matching header.
            // QueryFirst reads only the first, and without an ORDER BY it is not fixed which
            // header comes first.
            string query = @" SELECT BC_TIEM_CHUNG_ID FROM BC_TIEM_CHUNG
                            where THANG = :THANG
                            and NAM = :NAM
                            and CO_SO_ID = :CO_SO_ID
                            and LOAI_BAO_CAO = :LOAI_BAO_CAO
                            and IS_ACTIVE = 0 
                            and TRANG_THAI != 2 ";

            // These entries are the same as in KiemTraDaGuiTuyenTren, so for a given object both
            // methods consider the same headers.
            DynamicParameters objParam = new DynamicParameters();
            objParam.Add("THANG", tiemchung.THANG);
            objParam.Add("NAM", tiemchung.NAM);
            objParam.Add("CO_SO_ID", tiemchung.CO_SO_ID);
            objParam.Add("LOAI_BAO_CAO", tiemchung.LOAI_BAO_CAO);

            // Only the first returned id is tested. The number of matching headers does not change
            // the result, only whether that first id is above zero.
            if (QueryFirst<int>(query, objParam) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Writes one row of target-group statistics. Any exception is swallowed and reported only
        /// as false, so callers must check the return value.
        /// </summary>
        public bool InsertThongKeTinhHinhQLDoiTuongTheoCS(ThongKe.BaoCaoTinhHinhQuanLyDoiTuongBO data, OracleCommand command)
        {
            // The try covers building, binding and running the insert. A bad value in any of the
            // 24 fields ends in false, and no log entry is written.
            try
            {
                // The counts come in three groups, DUOI_1_TUOI, TU_1_DEN_5_TUOI and
                // PHU_NU_CO_THAI, each with TL, TL_DA_XOA, NGT, BI_XOA and TONG_SO. The insert
                // stores them exactly as given and computes no totals.
                command.CommandText = @"INSERT
                                    INTO BC_TINH_HINH_QL_DOI_TUONG
                                      (
                                       KHU_VUC,
                                       LOAI_CO_SO,
                                       TINH_ID,
                                       HUYEN_ID,
                                       CO_SO_ID,
                                       LOAI_DOI_TUONG,
                                       NGAY_TAO,
                                       BC_DIA_PHUONG,
                                       DUOI_1_TUOI_TL ,
                                       DUOI_1_TUOI_TL_DA_XOA,
                                       DUOI_1_TUOI_SO_NGT,
                                       DUOI_1_TUOI_BI_XOA,
                                       DUOI_1_TUOI_TONG_SO,
                                       TU_1_DEN_5_TUOI_TL ,
                                       TU_1_DEN_5_TUOI_TL_DA_XOA,
                                       TU_1_DEN_5_TUOI_NGT ,
                                       TU_1_DEN_5_TUOI_BI_XOA ,
                                       TU_1_DEN_5_TUOI_TONG_SO,
                                       PHU_NU_CO_THAI_TL,
                                       PHU_NU_CO_THAI_TL_DA_XOA,
                                       PHU_NU_CO_THAI_NGT,
                                       PHU_NU_CO_THAI_BI_XOA,
                                       PHU_NU_CO_THAI_TONG_SO,
                                       HINHTHUC
                                      )
                                      VALUES
                                      (
                                       :P_KHU_VUC,
                                       :P_LOAI_CO_SO,
                                       :P_TINH_ID,
                                       :P_HUYEN_ID,
                                       :P_CO_SO_ID,
                                       :P_LOAI_DOI_TUONG,
                                       :P_NGAY_TAO,
                                       :P_BC_DIA_PHUONG,
                                       :P_DUOI_1_TUOI_TL ,
                                       :P_DUOI_1_TUOI_TL_DA_XOA ,
                                       :P_DUOI_1_TUOI_SO_NGT,
                                       :P_DUOI_1_TUOI_BI_XOA,
                                       :P_DUOI_1_TUOI_TONG_SO,
                                       :P_TU_1_DEN_5_TUOI_TL ,
                                       :P_TU_1_DEN_5_TUOI_TL_DA_XOA ,
                                       :P_DUOI_1_TUOI_SO_NGT ,
                                       :P_TU_1_DEN_5_TUOI_BI_XOA ,
                                       :P_TU_1_DEN_5_TUOI_TONG_SO,
                                       :P_PHU_NU_CO_THAI_TL,
                                       :P_PHU_NU_CO_THAI_TL_DA_XOA,
                                       :P_PHU_NU_CO_THAI_NGT,
                                       :P_PHU_NU_CO_THAI_BI_XOA,
                                       :P_PHU_NU_CO_THAI_TONG_SO,
                                       :P_HINHTHUC
                                       )";
                // With positional binding, the 24 parameters fill the 24 placeholders in their
                // written order, not by name. Reordering either list shifts values into the wrong
                // columns.
                command.Parameters.Clear();
                // The first eight values, KHU_VUC through BC_DIA_PHUONG, identify the row. The
                // fifteen count values and HINHTHUC follow them in the same order as the column
                // list.
                command.Parameters.Add(new OracleParameter("P_KHU_VUC", data.KHU_VUC));
                command.Parameters.Add(new OracleParameter("P_LOAI_CO_SO", data.LOAI_CO_SO));
                command.Parameters.Add(new OracleParameter("P_TINH_ID", data.TINH_ID));
                command.Parameters.Add(new OracleParameter("P_HUYEN_ID", data.HUYEN_ID));
                command.Parameters.Add(new OracleParameter("P_CO_SO_ID", data.CO_SO_ID));
                command.Parameters.Add(new OracleParameter("P_LOAI_DOI_TUONG", data.LOAI_DOI_TUONG));
                // NGAY_TAO is taken from data as it is, not from SYSDATE as in
                // ThemMoiBangBC_TIEMCHUNG, so the stored date is whatever the caller put in the
                // object.
                command.Parameters.Add(new OracleParameter("P_NGAY_TAO", data.NGAY_TAO));
                command.Parameters.Add(new OracleParameter("P_BC_DIA_PHUONG", data.BC_DIA_PHUONG));
                command.Parameters.Add(new OracleParameter("P_DUOI_1_TUOI_TL", data.DUOI_1_TUOI_TL));
                command.Parameters.Add(new OracleParameter("P_DUOI_1_TUOI_TL_DA_XOA", data.DUOI_1_TUOI_TL_DA_XOA));
                command.Parameters.Add(new OracleParameter("P_DUOI_1_TUOI_SO_NGT", data.DUOI_1_TUOI_SO_NGT));
                command.Parameters.Add(new OracleParameter("P_DUOI_1_TUOI_BI_XOA", data.DUOI_1_TUOI_BI_XOA));
                command.Parameters.Add(new OracleParameter("P_DUOI_1_TUOI_TONG_SO", data.DUOI_1_TUOI_TONG_SO));
                command.Parameters.Add(new OracleParameter("P_TU_1_DEN_5_TUOI_TL", data.TU_1_DEN_5_TUOI_TL));
                command.Parameters.Add(new OracleParameter("P_TU_1_DEN_5_TUOI_TL_DA_XOA", data.TU_1_DEN_5_TUOI_TL_DA_XOA));
                command.Parameters.Add(new OracleParameter("P_TU_1_DEN_5_TUOI_NGT", data.TU_1_DEN_5_TUOI_NGT));
                command.Parameters.Add(new OracleParameter("P_TU_1_DEN_5_TUOI_BI_XOA", data.TU_1_DEN_5_TUOI_BI_XOA));
                command.Parameters.Add(new OracleParameter("P_TU_1_DEN_5_TUOI_TONG_SO", data.TU_1_DEN_5_TUOI_TONG_SO));
                command.Parameters.Add(new OracleParameter("P_PHU_NU_CO_THAI_TL", data.PHU_NU_CO_THAI_TL));
                command.Parameters.Add(new OracleParameter("P_PHU_NU_CO_THAI_TL_DA_XOA", data.PHU_NU_CO_THAI_TL_DA_XOA));
                command.Parameters.Add(new OracleParameter("P_PHU_NU_CO_THAI_NGT", data.PHU_NU_CO_THAI_NGT));
                command.Parameters.Add(new OracleParameter("P_PHU_NU_CO_THAI_BI_XOA", data.PHU_NU_CO_THAI_BI_XOA));
                command.Parameters.Add(new OracleParameter("P_PHU_NU_CO_THAI_TONG_SO", data.PHU_NU_CO_THAI_TONG_SO));
                command.Parameters.Add(new OracleParameter("P_HINHTHUC", data.HINHTHUC));
                // On success the row sits in the caller's transaction, because this method does
                // not commit.
                command.ExecuteNonQuery();

                // true only means that ExecuteNonQuery returned without an exception. The affected
                // row count is not checked.
                return true;
            }
            catch (Exception)
            {
                // A false result carries no detail. The parameters bound above stay on the command
                // until the next call clears them.
                return false;
            }
        }

        /// <summary>
        /// Returns true when BC_02_01 already holds any row for this commune on the given day.
        /// NGAY_TAO must be a dd/MM/yyyy string. Errors are rethrown to the caller unchanged.
        /// </summary>
        public bool KiemTraDaLuuTheoNgay(TaoBaoCaoTheoNgay.BC_02_01BO tiemchung)
        {
            try
            {
                // The day comes from the NGAY_TAO property but is compared with the NGAY_TIEM
                // column. TRUNC drops the time of day, so a row saved at any hour of that day
                // matches.
                string query = @"SELECT COUNT(*) FROM BC_02_01
                            where TRUNC(NGAY_TIEM) = TO_DATE(:NGAY_TAO, 'DD/MM/YYYY') 
                            and XA_ID = :XA_ID";

                DynamicParameters objParam = new DynamicParameters();
                // A NGAY_TAO string that is not in DD/MM/YYYY form makes TO_DATE fail in the
                // database, and that error is the one passed on to the caller.
                objParam.Add("NGAY_TAO", tiemchung.NGAY_TAO);
                // Only XA_ID and the day are checked. A commune therefore counts as saved no
                // matter which province or district its row names.
                objParam.Add("XA_ID", tiemchung.XA_ID);

                // COUNT(*) always returns one row, so no match gives 0 and false rather than an
                // error.
                if (QueryFirst<int>(query, objParam) > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                throw;
            }
           
        }

        /// <summary>
        /// Sums the daily coverage columns of BC_02_01 over a date range for every location at the
        /// level in CAP_ID. The dp subquery lists all active locations of that level. The left join
        /// keeps locations that have no vaccination rows, and their sums come back null.
        /// </summary>
        public List<TaoBaoCaoTheoNgay.BC_02_01BO> GetBC_02_01_New(BaoCaoSearchBO SearchParam, bool isCongDon)
        {
            // The statement has three parts. dp lists the locations of the level, a sums BC_02_01
            // over the date range grouped by the level's columns, and the left join attaches each
            // sum row to its location. The a subquery has no location filter, so it sums every
            // location in the range and the join keeps only those listed in dp. select * returns
            // dp's LocationId and TEN_DIA_PHUONG followed by a's columns.
            string query = @"select * from ( select
                          " + BuildQueryAllLocations(SearchParam.CAP_ID) + @"
                        ) dp 
                         left join ( select
                             sum(bc.BCG ) as BCG,
                             sum(bc.TY_LE_BCG ) as TY_LE_BCG,
                             sum(bc.VGBSS_TRUOC_24 ) as VGBSS_TRUOC_24,
                             sum(bc.TY_LE_TRUOC_24 ) as TY_LE_TRUOC_24,
                             sum(bc.VGBSS_SAU_24 ) as VGBSS_SAU_24,
                             sum(bc.VGB1 ) as VGB1,
                             sum(bc.VGB2 ) as VGB2,
                             sum(bc.VGB3 ) as VGB3,
                             sum(bc.TY_LE_VGB3 ) as TY_LE_VGB3,
                             sum(bc.VGB4_PLUS ) as VGB4,
                             sum(bc.DPT1 ) as BACHHAU1,
                             sum(bc.DPT2 ) as BACHHAU2,
                             sum(bc.DPT3 ) as BACHHAU3,
                             sum(bc.TY_LE_DPT3 ) as TY_LE_BH3,
                             sum(bc.HIB1 ) as HIB1,
                             sum(bc.HIB2 ) as HIB2,
                             sum(bc.HIB3 ) as HIB3,
                             sum(bc.TY_LE_HIB3 ) as TY_LE_HIB3,
                             sum(bc.OPV1 ) as OPV1,
                             sum(bc.OPV2 ) as OPV2,
                             sum(bc.OPV3_PLUS ) as OPV3_PLUS,
                             sum(bc.IPV1 ) as IPV1,
                             sum(bc.IPV2 ) as IPV2,
                             sum(bc.IPV3_PLUS ) as IPV3_PLUS,
                             sum(bc.DU_MUI_BL ) as DU_BL,
                             sum(bc.TY_LE_DU_MUI_BL ) as TY_LE_DU_BL,
                             sum(bc.SOI1 ) as SOI,
                             sum(bc.TY_LE_SOI1 ) as TY_LE_SOI,
                             sum(bc.TCDD ) as TCDD,
                             sum(bc.TY_LE_TCDD ) as TY_LE_TCDD,
                             sum(bc.BVUVSS ) as PHONG_UVSS,
                             sum(bc.TY_LE_BVUVSS ) as TY_LE_PHONG_UVSS,
                             " + QuerySelectByLocations(SearchParam.CAP_ID) + @"
                           
                             from BC_02_01 bc  
                             where (TRUNC(bc.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') )
                             group by  
                             " + QuerySelectByLocations(SearchParam.CAP_ID) + @"
                            
                             ) a
                             on " + QueryOrderByLocations(SearchParam.CAP_ID);

            // The text can hold only :PARENTID from BuildQueryAllLocations and :TU_NGAY and
            // :TOI_NGAY from the date filter. The entries added below must match that set.
            DynamicParameters objParam = new DynamicParameters();

            // Only levels 1 to 4 put :PARENTID into the location subquery. Level 0 lists every
            // province without a parent filter, so nothing is bound for it.
            if (SearchParam.CAP_ID > 0)
            {
                // For example, CAP_ID 2 with TINH_ID 7 binds PARENTID 7. dp then lists the active
                // districts of province 7, and each of them gets its own row of sums.
                objParam.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }

            // When isCongDon is true, the range starts at the start of SearchParam.YEAR and runs
            // to TOI_NGAY. Otherwise it runs from TU_NGAY to TOI_NGAY. Both ends are parsed as
            // DD/MM/YYYY and compared against TRUNC(NGAY_TIEM), so both end days are included.
            if (!isCongDon) objParam.Add("TU_NGAY", SearchParam.TU_NGAY);
            else objParam.Add("TU_NGAY", "01/01"+SearchParam.YEAR.ToString());
            // TOI_NGAY is passed through unchanged. A value not in DD/MM/YYYY form makes TO_DATE
            // fail in the database.
            objParam.Add("TOI_NGAY", SearchParam.TOI_NGAY);

            // A CAP_ID outside 0 to 4 makes all three builders return empty strings. The resulting
            // text is not valid SQL, and the database rejects it.
            return Query<TaoBaoCaoTheoNgay.BC_02_01BO>(query, objParam, null, true, null, CommandType.Text).ToList();
        }

        /// <summary>
        /// Same query and parameters as the overload above, but it runs on the connection selected
        /// by cnn.NIIS_VALUE. The location lists must match between the two versions.
        /// </summary>
        public List<TaoBaoCaoTheoNgay.BC_02_01BO> GetBC_02_01_New(Model.TCMR.TCMR_TYPE cnn, BaoCaoSearchBO SearchParam, bool isCongDon)
        {
            // Any change to the SUM list must be made in all three copies. BC_02_01BO is filled by
            // the column aliases, for example DPT1 arrives as BACHHAU1 and SOI1 as SOI.
            string query = @"select * from ( select
                          " + BuildQueryAllLocations(SearchParam.CAP_ID) + @"
                        ) dp 
                         left join ( select
                             sum(bc.BCG ) as BCG,
                             sum(bc.TY_LE_BCG ) as TY_LE_BCG,
                             sum(bc.VGBSS_TRUOC_24 ) as VGBSS_TRUOC_24,
                             sum(bc.TY_LE_TRUOC_24 ) as TY_LE_TRUOC_24,
                             sum(bc.VGBSS_SAU_24 ) as VGBSS_SAU_24,
                             sum(bc.VGB1 ) as VGB1,
                             sum(bc.VGB2 ) as VGB2,
                             sum(bc.VGB3 ) as VGB3,
                             sum(bc.TY_LE_VGB3 ) as TY_LE_VGB3,
                             sum(bc.VGB4_PLUS ) as VGB4,
                             sum(bc.DPT1 ) as BACHHAU1,
                             sum(bc.DPT2 ) as BACHHAU2,
                             sum(bc.DPT3 ) as BACHHAU3,
                             sum(bc.TY_LE_DPT3 ) as TY_LE_BH3,
                             sum(bc.HIB1 ) as HIB1,
                             sum(bc.HIB2 ) as HIB2,
                             sum(bc.HIB3 ) as HIB3,
                             sum(bc.TY_LE_HIB3 ) as TY_LE_HIB3,
                             sum(bc.OPV1 ) as OPV1,
                             sum(bc.OPV2 ) as OPV2,
                             sum(bc.OPV3_PLUS ) as OPV3_PLUS,
                             sum(bc.IPV1 ) as IPV1,
                             sum(bc.IPV2 ) as IPV2,
                             sum(bc.IPV3_PLUS ) as IPV3_PLUS,
                             sum(bc.DU_MUI_BL ) as DU_BL,
                             sum(bc.TY_LE_DU_MUI_BL ) as TY_LE_DU_BL,
                             sum(bc.SOI1 ) as SOI,
                             sum(bc.TY_LE_SOI1 ) as TY_LE_SOI,
                             sum(bc.TCDD ) as TCDD,
                             sum(bc.TY_LE_TCDD ) as TY_LE_TCDD,
                             sum(bc.BVUVSS ) as PHONG_UVSS,
                             sum(bc.TY_LE_BVUVSS ) as TY_LE_PHONG_UVSS,
                             " + QuerySelectByLocations(SearchParam.CAP_ID) + @"
                           
                             from BC_02_01 bc  
                             where (TRUNC(bc.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') )
                             group by  
                             " + QuerySelectByLocations(SearchParam.CAP_ID) + @"
                            
                             ) a
                             on " + QueryOrderByLocations(SearchParam.CAP_ID);

            DynamicParameters objParam = new DynamicParameters();

            // As above, :PARENTID is bound only for levels 1 to 4.
            if (SearchParam.CAP_ID > 0)
            {
                // At level 4 PARENTID is the commune's own XA_ID. dp then holds that single
                // commune, or no row if its XA row has IS_ACTIVE other than 0.
                objParam.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }

            // isCongDon switches the start of the range to the start of YEAR. The end is always
            // TOI_NGAY.
            if (!isCongDon) objParam.Add("TU_NGAY", SearchParam.TU_NGAY);
            else objParam.Add("TU_NGAY", "01/01" + SearchParam.YEAR.ToString());
            // For a cumulative call only the start is replaced, and SearchParam.TU_NGAY is
            // ignored.
            objParam.Add("TOI_NGAY", SearchParam.TOI_NGAY);

            // The result follows whatever row order the database returns, because the statement
            // has no ORDER BY.
            return Query<TaoBaoCaoTheoNgay.BC_02_01BO>(query, cnn.NIIS_VALUE, objParam, null, true, null, CommandType.Text).ToList();
        }

        /// <summary>
        /// Same as the cnn overload of GetBC_02_01_New and runs on cnn.NIIS_VALUE.
        /// </summary>
        public List<TaoBaoCaoTheoNgay.BC_02_01BO> GetBC_02_01_New_Conn(Model.TCMR.TCMR_TYPE cnn, BaoCaoSearchBO SearchParam, bool isCongDon)
        {
            // Levels 0 and 1 both group a by VUNG_MIEN_ID and TINH_ID but join on TINH_ID alone.
            // Level 1 narrows dp to the provinces of one region, while level 0 keeps every active
            // province.
            string query = @"select * from ( select
                          " + BuildQueryAllLocations(SearchParam.CAP_ID) + @"
                        ) dp 
                         left join ( select
                             sum(bc.BCG ) as BCG,
                             sum(bc.TY_LE_BCG ) as TY_LE_BCG,
                             sum(bc.VGBSS_TRUOC_24 ) as VGBSS_TRUOC_24,
                             sum(bc.TY_LE_TRUOC_24 ) as TY_LE_TRUOC_24,
                             sum(bc.VGBSS_SAU_24 ) as VGBSS_SAU_24,
                             sum(bc.VGB1 ) as VGB1,
                             sum(bc.VGB2 ) as VGB2,
                             sum(bc.VGB3 ) as VGB3,
                             sum(bc.TY_LE_VGB3 ) as TY_LE_VGB3,
                             sum(bc.VGB4_PLUS ) as VGB4,
                             sum(bc.DPT1 ) as BACHHAU1,
                             sum(bc.DPT2 ) as BACHHAU2,
                             sum(bc.DPT3 ) as BACHHAU3,
                             sum(bc.TY_LE_DPT3 ) as TY_LE_BH3,
                             sum(bc.HIB1 ) as HIB1,
                             sum(bc.HIB2 ) as HIB2,
                             sum(bc.HIB3 ) as HIB3,
                             sum(bc.TY_LE_HIB3 ) as TY_LE_HIB3,
                             sum(bc.OPV1 ) as OPV1,
                             sum(bc.OPV2 ) as OPV2,
                             sum(bc.OPV3_PLUS ) as OPV3_PLUS,
                             sum(bc.IPV1 ) as IPV1,
                             sum(bc.IPV2 ) as IPV2,
                             sum(bc.IPV3_PLUS ) as IPV3_PLUS,
                             sum(bc.DU_MUI_BL ) as DU_BL,
                             sum(bc.TY_LE_DU_MUI_BL ) as TY_LE_DU_BL,
                             sum(bc.SOI1 ) as SOI,
                             sum(bc.TY_LE_SOI1 ) as TY_LE_SOI,
                             sum(bc.TCDD ) as TCDD,
                             sum(bc.TY_LE_TCDD ) as TY_LE_TCDD,
                             sum(bc.BVUVSS ) as PHONG_UVSS,
                             sum(bc.TY_LE_BVUVSS ) as TY_LE_PHONG_UVSS,
                             " + QuerySelectByLocations(SearchParam.CAP_ID) + @"
                           
                             from BC_02_01 bc  
                             where (TRUNC(bc.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') )
                             group by  
                             " + QuerySelectByLocations(SearchParam.CAP_ID) + @"
                            
                             ) a
                             on " + QueryOrderByLocations(SearchParam.CAP_ID);

            DynamicParameters objParam = new DynamicParameters();

            // :PARENTID is bound only when the level SQL contains it, which is levels 1 to 4.
            if (SearchParam.CAP_ID > 0)
            {
                // Level 3 binds HUYEN_ID. dp is then the active communes of that district, and a's
                // rows for communes of other districts find no partner in the join.
                objParam.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }

            // The same cumulative-start rule as the other two versions.
            if (!isCongDon) objParam.Add("TU_NGAY", SearchParam.TU_NGAY);
            else objParam.Add("TU_NGAY", "01/01" + SearchParam.YEAR.ToString());
            objParam.Add("TOI_NGAY", SearchParam.TOI_NGAY);

            // Two cumulative calls with the same TOI_NGAY and YEAR but different TU_NGAY return
            // the same sums, because isCongDon replaces the start.
            return Query<TaoBaoCaoTheoNgay.BC_02_01BO>(query, cnn.NIIS_VALUE, objParam, null, true, null, CommandType.Text).ToList();
        }

        /// <summary>
        /// Returns the target count of children under one year (SO_DOI_TUONG) per commune at the
        /// level in CAP_ID. A CAP_ID outside 0 to 4 leaves the query empty.
        /// </summary>
        public List<TaoBaoCaoTheoNgay.BC_02_01BO> GetSoDoiTuong_BC0201New(int CAP_ID, int VUNG_MIEN_ID, int TINH_ID, int HUYEN_ID, int LOCATIONID, int YEAR)
        {
            string query = "";
            // The year filter depends on the database clock. When YEAR equals the current year, it
            // reads NGAY_TIEM rows from YEAR - 1. For any other YEAR, it reads rows from YEAR
            // itself. For example, with current year Y, YEAR = Y uses the rows of Y - 1, and YEAR
            // = Y - 2 uses the rows of Y - 2.
            if (CAP_ID == 0)
            {
                // Level 0 has no location filter. It returns one row per distinct combination of
                // SO_DOI_TUONG and the location columns across all of BC_02_01. Because
                // SO_DOI_TUONG is part of the grouping, a commune whose stored count changed
                // during the year appears once for each distinct value.
                query = @"select distinct(so_doi_tuong) as SO_TRE_DUOI_1_TUOI,
                         XA_ID, ten_xa,huyen_id, ten_huyen,TINH_id, ten_tinh, vung_mien_id, ten_vung_mien
                        from BC_02_01
                        where (  ( EXTRACT (YEAR FROM sysdate) = :YEAR  AND extract ( Year from NGAY_TIEM) = :YEAR -1 )
                        OR  ( EXTRACT (YEAR FROM sysdate) != :YEAR  AND extract ( Year from NGAY_TIEM) = :YEAR ))
                        group by
                        so_doi_tuong, XA_ID, ten_xa,huyen_id, ten_huyen, TINH_id, ten_tinh, vung_mien_id, ten_vung_mien
                        order by
                        TINH_ID";
            }
            else if (CAP_ID == 1)
            {
                // At the province level, an explicit TINH_ID wins. When TINH_ID is 0 or less,
                // LOCATIONID stands in as the province.
                var tinh = TINH_ID > 0 ? TINH_ID : LOCATIONID;
                // VUNG_MIEN_ID is written in as given, with no fallback, so the region must match
                // too, and a region id of 0 finds only rows stored with VUNG_MIEN_ID 0. For
                // example, TINH_ID 0 with LOCATIONID 12 gives a province filter of 12.
                query = @"select distinct(so_doi_tuong) as SO_TRE_DUOI_1_TUOI,
                        XA_ID, ten_xa,huyen_id, ten_huyen,TINH_id, ten_tinh, vung_mien_id, ten_vung_mien
                        from BC_02_01
                        where (  ( EXTRACT (YEAR FROM sysdate) = :YEAR  AND extract ( Year from NGAY_TIEM) = :YEAR -1 )
                        OR  ( EXTRACT (YEAR FROM sysdate) != :YEAR  AND extract ( Year from NGAY_TIEM) = :YEAR ))
                        and VUNG_MIEN_ID = " + VUNG_MIEN_ID + @" 
                        and TINH_ID = " + tinh + @"
                        group by
                        so_doi_tuong, XA_ID, ten_xa,huyen_id, ten_huyen, TINH_id, ten_tinh, vung_mien_id, ten_vung_mien
                        order by 
                        TINH_ID
                         ";

            } else if (CAP_ID == 2)
            {
                // At the district level, HUYEN_ID wins when it is positive. Otherwise LOCATIONID
                // is used as the district.
                var huyen = HUYEN_ID > 0 ? HUYEN_ID : LOCATIONID;
                // Only the district has a fallback here, and TINH_ID is always used as passed. For
                // example, TINH_ID 0 and HUYEN_ID 0 filter on province 0 and on district
                // LOCATIONID.
                query = @"select distinct(so_doi_tuong) as SO_TRE_DUOI_1_TUOI,
                            XA_ID, ten_xa,huyen_id, ten_huyen, TINH_id, ten_tinh
                            from BC_02_01
                            where (  ( EXTRACT (YEAR FROM sysdate) = :YEAR  AND extract ( Year from NGAY_TIEM) = :YEAR -1 )
                            OR  ( EXTRACT (YEAR FROM sysdate) != :YEAR  AND extract ( Year from NGAY_TIEM) = :YEAR ))
                            and TINH_ID =  " + TINH_ID + @" 
                            and HUYEN_ID = " + huyen + @"
                            group by
                            so_doi_tuong, XA_ID, ten_xa, so_doi_tuong, huyen_id, ten_huyen, TINH_id, ten_tinh
                            order by 
                            HUYEN_ID
                         ";
                
            }
            else if (CAP_ID == 3)
            {
                // Level 3 uses HUYEN_ID and LOCATIONID without fallbacks. LOCATIONID is matched
                // against XA_ID, so the result covers one commune of one district.
                query = @"select distinct(so_doi_tuong) as SO_TRE_DUOI_1_TUOI,
                        XA_ID, ten_xa, huyen_id, ten_huyen
                        from BC_02_01
                        where (  ( EXTRACT (YEAR FROM sysdate) = :YEAR  AND extract ( Year from NGAY_TIEM) = :YEAR -1 )
                        OR  ( EXTRACT (YEAR FROM sysdate) != :YEAR  AND extract ( Year from NGAY_TIEM) = :YEAR ))
                        and HUYEN_ID =  " + HUYEN_ID + @" 
                        and XA_ID = " + LOCATIONID + @"
                        group by 
                        so_doi_tuong, XA_ID, ten_xa, huyen_id, ten_huyen
                        order by 
                        XA_ID";
            }
            else if (CAP_ID == 4)
            {
                // Level 4 filters on the commune alone and selects only the count and the commune
                // columns. The district and province properties of the result objects therefore
                // keep their default values.
                query = @"select distinct So_doi_tuong  as SO_TRE_DUOI_1_TUOI, 
                        XA_ID, ten_xa
                        from BC_02_01
                        where (  ( EXTRACT (YEAR FROM sysdate) = :YEAR  AND extract ( Year from NGAY_TIEM) = :YEAR -1 )
                        OR  ( EXTRACT (YEAR FROM sysdate) != :YEAR  AND extract ( Year from NGAY_TIEM) = :YEAR ))
                        and  XA_ID = " + LOCATIONID + @" 
                        group by
                        So_doi_tuong, XA_ID, ten_xa
                        order by
                        XA_ID";
            }

            // Only :YEAR is bound. The location ids above are written into the SQL text as
            // integers.
            DynamicParameters objParam = new DynamicParameters();
            // One YEAR entry is supplied for all four :YEAR occurrences in the chosen branch, and
            // the database computes :YEAR -1 itself.
            objParam.Add("YEAR", YEAR);

            // The year is the only filter on NGAY_TIEM, so rows from every day of that year
            // contribute their SO_DOI_TUONG values.
            return Query<TaoBaoCaoTheoNgay.BC_02_01BO>(query, objParam, null, true, null, CommandType.Text).ToList();
        }

        /*Khởi tạo các biến tham số để truyền vào bên trong câu truy vấn connect từ xa*/
        public List<TaoBaoCaoTheoNgay.BC_02_01BO> GetSoDoiTuong_BC0201New(Model.TCMR.TCMR_TYPE cnn, int CAP_ID, int VUNG_MIEN_ID, int TINH_ID, int HUYEN_ID, int LOCATIONID, int YEAR)
        {
            // This overload repeats the five branches of the first one, with the same fallbacks
            // and year rule, and differs only in passing cnn.NIIS_VALUE to Query. A branch changed
            // in one copy must be changed in the other.
            string query = "";
            // The same year rule as the first overload applies. When YEAR is the current year,
            // rows from YEAR - 1 are read. For any other YEAR, rows from YEAR are read.
            if (CAP_ID == 0)
            {
                // As in the first overload, level 0 reads every commune with no location filter.
                query = @"select distinct(so_doi_tuong) as SO_TRE_DUOI_1_TUOI,
                         XA_ID, ten_xa,huyen_id, ten_huyen,TINH_id, ten_tinh, vung_mien_id, ten_vung_mien
                        from BC_02_01
                        where (  ( EXTRACT (YEAR FROM sysdate) = :YEAR  AND extract ( Year from NGAY_TIEM) = :YEAR -1 )
                        OR  ( EXTRACT (YEAR FROM sysdate) != :YEAR  AND extract ( Year from NGAY_TIEM) = :YEAR ))
                        group by
                        so_doi_tuong, XA_ID, ten_xa,huyen_id, ten_huyen, TINH_id, ten_tinh, vung_mien_id, ten_vung_mien
                        order by
                        TINH_ID";
            }
            else if (CAP_ID == 1)
            {
                // A positive TINH_ID is used. Otherwise LOCATIONID is taken as the province.
                var tinh = TINH_ID > 0 ? TINH_ID : LOCATIONID;
                // TINH_ID 0 with LOCATIONID 12 gives a province filter of 12, while VUNG_MIEN_ID
                // is written in unchanged.
                query = @"select distinct(so_doi_tuong) as SO_TRE_DUOI_1_TUOI,
                        XA_ID, ten_xa,huyen_id, ten_huyen,TINH_id, ten_tinh, vung_mien_id, ten_vung_mien
                        from BC_02_01
                        where (  ( EXTRACT (YEAR FROM sysdate) = :YEAR  AND extract ( Year from NGAY_TIEM) = :YEAR -1 )
                        OR  ( EXTRACT (YEAR FROM sysdate) != :YEAR  AND extract ( Year from NGAY_TIEM) = :YEAR ))
                        and VUNG_MIEN_ID = " + VUNG_MIEN_ID + @" 
                        and TINH_ID = " + tinh + @"
                        group by
                        so_doi_tuong, XA_ID, ten_xa,huyen_id, ten_huyen, TINH_id, ten_tinh, vung_mien_id, ten_vung_mien
                        order by 
                        TINH_ID
                         ";

            }
            else if (CAP_ID == 2)
            {
                // A positive HUYEN_ID is used. Otherwise LOCATIONID is taken as the district.
                var huyen = HUYEN_ID > 0 ? HUYEN_ID : LOCATIONID;
                // The province filter takes TINH_ID exactly as passed. Only the district falls
                // back to LOCATIONID.
                query = @"select distinct(so_doi_tuong) as SO_TRE_DUOI_1_TUOI,
                            XA_ID, ten_xa,huyen_id, ten_huyen, TINH_id, ten_tinh
                            from BC_02_01
                            where (  ( EXTRACT (YEAR FROM sysdate) = :YEAR  AND extract ( Year from NGAY_TIEM) = :YEAR -1 )
                            OR  ( EXTRACT (YEAR FROM sysdate) != :YEAR  AND extract ( Year from NGAY_TIEM) = :YEAR ))
                            and TINH_ID =  " + TINH_ID + @" 
                            and HUYEN_ID = " + huyen + @"
                            group by
                            so_doi_tuong, XA_ID, ten_xa, so_doi_tuong, huyen_id, ten_huyen, TINH_id, ten_tinh
                            order by 
                            HUYEN_ID
                         ";

            }
            else if (CAP_ID == 3)
            {
                // LOCATIONID is the commune id at this level, and it must lie in district HUYEN_ID
                // for any row to match.
                query = @"select distinct(so_doi_tuong) as SO_TRE_DUOI_1_TUOI,
                        XA_ID, ten_xa, huyen_id, ten_huyen
                        from BC_02_01
                        where (  ( EXTRACT (YEAR FROM sysdate) = :YEAR  AND extract ( Year from NGAY_TIEM) = :YEAR -1 )
                        OR  ( EXTRACT (YEAR FROM sysdate) != :YEAR  AND extract ( Year from NGAY_TIEM) = :YEAR ))
                        and HUYEN_ID =  " + HUYEN_ID + @" 
                        and XA_ID = " + LOCATIONID + @"
                        group by 
                        so_doi_tuong, XA_ID, ten_xa, huyen_id, ten_huyen
                        order by 
                        XA_ID";
            }
            else if (CAP_ID == 4)
            {
                // Only the commune filter applies, so the result columns are just the count, XA_ID
                // and ten_xa.
                query = @"select distinct So_doi_tuong  as SO_TRE_DUOI_1_TUOI, 
                        XA_ID, ten_xa
                        from BC_02_01
                        where (  ( EXTRACT (YEAR FROM sysdate) = :YEAR  AND extract ( Year from NGAY_TIEM) = :YEAR -1 )
                        OR  ( EXTRACT (YEAR FROM sysdate) != :YEAR  AND extract ( Year from NGAY_TIEM) = :YEAR ))
                        and  XA_ID = " + LOCATIONID + @" 
                        group by
                        So_doi_tuong, XA_ID, ten_xa
                        order by
                        XA_ID";
            }

            DynamicParameters objParam = new DynamicParameters();
            objParam.Add("YEAR", YEAR);

            // Rows come back sorted by the ORDER BY of the chosen branch: TINH_ID for levels 0 and
            // 1, HUYEN_ID for level 2, and XA_ID for levels 3 and 4.
            return Query<TaoBaoCaoTheoNgay.BC_02_01BO>(query, cnn.NIIS_VALUE, objParam, null, true, null, CommandType.Text).ToList();
        }


        /// <summary>
        /// Returns the column list that GetBC_02_01_New uses both in the SELECT and in the GROUP
        /// BY. It must therefore stay a plain list of columns, with no aliases or expressions.
        /// Levels 0 and 1 both group by province, so the join key is TINH_ID. A level outside 0 to
        /// 4 gives an empty string.
        /// </summary>
        private string QuerySelectByLocations(int capID)
        {
            string result = "";

            // Levels 0 and 1 share one branch because both roll up to provinces. VUNG_MIEN_ID is
            // grouped as well, so it can appear in a's select list without an aggregate.
            if (capID == 0 || capID == 1) {
                result += " bc.VUNG_MIEN_ID,  bc.TINH_ID  ";
            }
            else if (capID == 2)
            {
                // Level 2 also carries TEN_HUYEN and TEN_TINH. Because these names are grouped,
                // two stored rows with the same HUYEN_ID but different names give two sum rows.
                result += " bc.HUYEN_ID, BC.TEN_HUYEN, bc.TINH_ID, bc.TEN_TINH ";
            }
            else if (capID == 3)
            {
                // Oracle folds unquoted identifiers to upper case. Xa_ID here is therefore the
                // same column as XA_ID in QueryOrderByLocations, and BC is the same alias as bc.
                result += " bc.Xa_ID, bc.TEN_XA , bc.HUYEN_ID, BC.TEN_HUYEN ";
            }
            else if (capID == 4 )
            {
                // Level 4 groups by commune only. Since dp holds a single commune, the join picks
                // that commune's row out of all the commune sums.
                result += "  bc.Xa_ID, bc.TEN_XA ";
            }

            return result;
        }


        /// <summary>
        /// Chooses the value bound to :PARENTID: the region for level 1, the province for 2, the
        /// district for 3 and the commune itself for 4. Any other level gives 0.
        /// </summary>
        private int BuildQueryGetParentId(BaoCaoSearchBO SearchParam)
        {
            if (SearchParam.CAP_ID == 1)
            {
                return SearchParam.VUNG_MIEN_ID;
            }
            else if (SearchParam.CAP_ID == 2)
            {
                return SearchParam.TINH_ID;
            }
            else if (SearchParam.CAP_ID == 3)
            {
                return SearchParam.HUYEN_ID;
            }
            else if (SearchParam.CAP_ID == 4 )
            {
                return SearchParam.XA_ID;
            }
            // Level 0 also yields 0 here. The GetBC_02_01_New variants call this only when CAP_ID
            // is above 0, so that value is never bound.
            return 0;
        }

        /// <summary>
        /// Builds the dp subquery that lists every location of a level with IS_ACTIVE = 0 as
        /// LocationId and TEN_DIA_PHUONG. Level 4 returns only the commune given by PARENTID. A
        /// level outside 0 to 4 gives an empty string.
        /// </summary>
        private string BuildQueryAllLocations(int capID)
        {
            string result = "";

            // The returned text starts at the column list, and the caller supplies the leading
            // select.
            if (capID == 0)
            {
                result += "l.TINH_ID AS LocationId, l.TENTINH AS TEN_DIA_PHUONG   FROM TINH l WHERE l.IS_ACTIVE=0  ";
            }
            else if (capID == 1)
            {
                // Level 1 matches TINH.VUNG_MIEN against PARENTID, which BuildQueryGetParentId
                // fills from SearchParam.VUNG_MIEN_ID.
                result += "l.TINH_ID AS LocationId, l.TENTINH AS TEN_DIA_PHUONG   FROM TINH l WHERE l.IS_ACTIVE=0  AND l.VUNG_MIEN=:PARENTID ";
            }
            else if (capID == 2)
            {
                // Level 2 lists the districts of one province. Its LocationId values are
                // HUYEN_IDs, which QueryOrderByLocations joins to a.HUYEN_ID.
                result += "l.HUYEN_ID AS LocationId, l.TENHUYEN AS TEN_DIA_PHUONG   FROM HUYEN l WHERE l.IS_ACTIVE=0  AND l.TINH_ID=:PARENTID ";
            }
            else if (capID == 3)
            {
                // Level 3 lists the communes of one district, keyed by XA_ID.
                result += "l.XA_ID AS LocationId, l.TENXA AS TEN_DIA_PHUONG   FROM XA l WHERE l.IS_ACTIVE=0  AND l.HUYEN_ID=:PARENTID ";
            }
            else if (capID == 4 )
            {
                // Level 4 reads the same XA table as level 3 but by the commune's own id, so dp
                // has one row or none.
                result += "l.XA_ID AS LocationId, l.TENXA AS TEN_DIA_PHUONG   FROM XA l WHERE l.IS_ACTIVE=0  AND l.XA_ID=:PARENTID ";
            }
            return result;
        }

        /// <summary>
        /// Builds the join condition between the sums (a) and the location list (dp). The column
        /// must be one of those grouped in QuerySelectByLocations for the same level.
        /// </summary>
        private string QueryOrderByLocations(int capID)
        {
            string result = "";

            if (capID == 0 || capID == 1)
            {
                // Both province levels compare TINH_ID only. VUNG_MIEN_ID from a is carried along
                // but plays no part in the join.
                result += "a.TINH_ID = dp.LocationId ";
            }
            else if (capID == 2)
            {
                result += "a.HUYEN_ID = dp.LocationId ";
            }
            else if (capID == 3 )
            {
                // Levels 3 and 4 both join on XA_ID. They differ only in which communes dp lists.
                result += " a.XA_ID = dp.LocationId ";
            }
            else if (capID == 4 )
            {
                result += " a.XA_ID = dp.LocationId ";
            }
            // An unknown level leaves the ON clause empty, which also makes the assembled
            // statement invalid.
            return result;
        }
        /// <summary>
        /// Kiểm tra báo cáo đã gửi đến tuyến trên hay chưa
        /// Đã gửi: All trạng thái trừ submit 
        /// Chưa gửi: All trạng thái của phần nhật báo
        /// </summary>
        public IEnumerable<Int32?> GetTrangThaiGuiTuyenTren(BC_TIEMCHUNGBO tiemchung)
        {
            // Unlike KiemTraDaGuiTuyenTren, this query keeps headers with TRANG_THAI 2. It returns
            // the status of every header for the key that still has IS_ACTIVE = 0.
            string query = @" SELECT trang_Thai FROM BC_TIEM_CHUNG
                            where THANG = :THANG
                            and NAM = :NAM
                            and CO_SO_ID = :CO_SO_ID
                            and LOAI_BAO_CAO = :LOAI_BAO_CAO
                            and IS_ACTIVE = 0 ";

            DynamicParameters objParam = new DynamicParameters();
            objParam.Add("THANG", tiemchung.THANG);
            objParam.Add("NAM", tiemchung.NAM);
            objParam.Add("CO_SO_ID", tiemchung.CO_SO_ID);
            objParam.Add("LOAI_BAO_CAO", tiemchung.LOAI_BAO_CAO);

            // Int32? lets a header whose TRANG_THAI is null come back as null instead of failing
            // the conversion.
            var result = Query<Int32?>(query, objParam).ToList();

            // An empty result becomes null rather than an empty sequence, so callers must check
            // for null before iterating. One matching header gives a list with a single status.
            if (result != null && result.Count()>0)
            {
                return result;
            }
            return null;
           
        }

        /// <summary>
        /// Inserts one day of coverage for a commune. Any failure is swallowed and reported only as
        /// false. NGAY_TIEM, NGAY_TAO and NGAY_SUA must be dd/MM/yyyy strings, because TO_DATE
        /// parses them with that mask.
        /// </summary>
        public bool ThemMoiBangBC_02_01(TaoBaoCaoTheoNgay.BC_02_01BO BC_TIEMCHUNG, OracleCommand command)
        {
            // The try also covers GetNextSEQValue, so a failure to draw the key also returns
            // false.
            try
            {
                // The key is drawn before the insert, so a failed insert still uses up one
                // BC_02_01_SEQ value.
                decimal BC_02_01_ID = GetNextSEQValue("BC_02_01_SEQ");

                // NGAY_TIEM, NGAY_TAO and NGAY_SUA are converted by TO_DATE inside the SQL, and a
                // string of another shape fails there so the method returns false. NGAY_TIEM is
                // the day that KiemTraDaLuuTheoNgay and the GetBC_02_01_New range filters compare
                // against.
                command.CommandText = @"INSERT
                                    INTO BC_02_01
                                      (
                                      ID,
                                       SO_DOI_TUONG,
                                       BCG,
                                       TY_LE_BCG,
                                       VGBSS_TRUOC_24,
                                       TY_LE_TRUOC_24,
                                       VGBSS_SAU_24,
                                       VGB1,
                                       VGB2,
                                       VGB3 ,
                                       TY_LE_VGB3,
                                       VGB4_PLUS,
                                       DPT1,
                                       DPT2 ,
                                       DPT3 ,
                                       TY_LE_DPT3 ,
                                       HIB1,
                                       HIB2,
                                       HIB3,
                                       TY_LE_HIB3,
                                       OPV1,
                                       OPV2,
                                       OPV3_PLUS,
                                       IPV1,
                                       IPV2,
                                       IPV3_PLUS,
                                       DU_MUI_BL,
                                       TY_LE_DU_MUI_BL,
                                       SOI1 ,
                                       TY_LE_SOI1,
                                       TCDD,
                                       TY_LE_TCDD,
                                       BVUVSS,
                                       TY_LE_BVUVSS ,
                                       VUNG_MIEN_ID,
                                       TINH_ID ,
                                       HUYEN_ID,
                                       XA_ID,
                                       TEN_VUNG_MIEN,
                                       TEN_TINH,
                                       TEN_HUYEN,
                                       TEN_XA,
                                      NGAY_TIEM,
                                       NGAY_TAO,
                                      NGAY_SUA
                                      )
                                      VALUES
                                      (
                                       :P_ID,
                                       :P_SO_DOI_TUONG,
                                       :P_BCG,
                                       :P_TY_LE_BCG,
                                       :P_VGBSS_TRUOC_24,
                                       :P_TY_LE_TRUOC_24,
                                       :P_VGBSS_SAU_24,
                                       :P_VGB1,
                                       :P_VGB2,
                                       :P_VGB3 ,
                                       :P_TY_LE_VGB3,
                                       :P_VGB4_PLUS,
                                       :P_DPT1,
                                       :P_DPT2 ,
                                       :P_DPT3 ,
                                       :P_TY_LE_DPT3 ,
                                       :P_HIB1,
                                       :P_HIB2,
                                       :P_HIB3,
                                       :P_TY_LE_HIB3,
                                       :P_OPV1,
                                       :P_OPV2,
                                       :P_OPV3_PLUS,
                                       :P_IPV1,
                                       :P_IPV2,
                                       :P_IPV3_PLUS,
                                       :P_DU_MUI_BL,
                                       :P_TY_LE_DU_MUI_BL,
                                       :P_SOI1 ,
                                       :P_TY_LE_SOI1,
                                       :P_TCDD,
                                       :P_TY_LE_TCDD,
                                       :P_BVUVSS,
                                       :P_TY_LE_BVUVSS ,
                                       :P_VUNG_MIEN_ID,
                                       :P_TINH_ID ,
                                       :P_HUYEN_ID,
                                       :P_XA_ID,
                                       :P_TEN_VUNG_MIEN,
                                       :P_TEN_TINH,
                                       :P_TEN_HUYEN,
                                       :P_TEN_XA,
                                       TO_DATE( :P_NGAY_TIEM, 'dd/MM/yyyy'),
                                       TO_DATE( :P_NGAY_TAO, 'dd/MM/yyyy'),
                                       TO_DATE( :P_NGAY_SUA, 'dd/MM/yyyy')
                                       )";
                // Positional binding applies here as well. The 45 values must follow the column
                // order of the INSERT even where the object's property names differ, for example
                // BACHHAU1 goes into DPT1 and SOI goes into SOI1.
                command.Parameters.Clear();
                command.Parameters.Add(new OracleParameter("P_ID", BC_02_01_ID));
                // SO_DOI_TUONG is filled from SO_TRE_DUOI_1_TUOI, the same property that
                // GetSoDoiTuong_BC0201New fills back from this column.
                command.Parameters.Add(new OracleParameter("P_SO_DOI_TUONG", BC_TIEMCHUNG.SO_TRE_DUOI_1_TUOI));
                command.Parameters.Add(new OracleParameter("P_BCG", BC_TIEMCHUNG.BCG));
                command.Parameters.Add(new OracleParameter("P_TY_LE_BCG", BC_TIEMCHUNG.TY_LE_BCG));
                command.Parameters.Add(new OracleParameter("P_VGBSS_TRUOC_24", BC_TIEMCHUNG.VGBSS_TRUOC_24));
                command.Parameters.Add(new OracleParameter("P_TY_LE_TRUOC_24", BC_TIEMCHUNG.TY_LE_TRUOC_24));
                command.Parameters.Add(new OracleParameter("P_VGBSS_SAU_24", BC_TIEMCHUNG.VGBSS_SAU_24));
                command.Parameters.Add(new OracleParameter("P_VGB1", BC_TIEMCHUNG.VGB1));
                command.Parameters.Add(new OracleParameter("P_VGB2", BC_TIEMCHUNG.VGB2));
                command.Parameters.Add(new OracleParameter("P_VGB3", BC_TIEMCHUNG.VGB3));
                command.Parameters.Add(new OracleParameter("P_TY_LE_VGB3", BC_TIEMCHUNG.TY_LE_VGB3));
                // VGB4 goes into VGB4_PLUS, and GetBC_02_01_New sums VGB4_PLUS back under the
                // alias VGB4, so a round trip lands in the same property.
                command.Parameters.Add(new OracleParameter("P_VGB4_PLUS", BC_TIEMCHUNG.VGB4));
                // BACHHAU1 to BACHHAU3 and TY_LE_BH3 go into DPT1 to DPT3 and TY_LE_DPT3. The read
                // query aliases these columns back to the same property names.
                command.Parameters.Add(new OracleParameter("P_DPT1", BC_TIEMCHUNG.BACHHAU1));
                command.Parameters.Add(new OracleParameter("P_DPT2", BC_TIEMCHUNG.BACHHAU2));
                command.Parameters.Add(new OracleParameter("P_DPT3", BC_TIEMCHUNG.BACHHAU3));
                command.Parameters.Add(new OracleParameter("P_TY_LE_DPT3", BC_TIEMCHUNG.TY_LE_BH3));
                command.Parameters.Add(new OracleParameter("P_HIB1", BC_TIEMCHUNG.HIB1));
                command.Parameters.Add(new OracleParameter("P_HIB2", BC_TIEMCHUNG.HIB2));
                command.Parameters.Add(new OracleParameter("P_HIB3", BC_TIEMCHUNG.HIB3));
                command.Parameters.Add(new OracleParameter("P_TY_LE_HIB3", BC_TIEMCHUNG.TY_LE_HIB3));
                command.Parameters.Add(new OracleParameter("P_OPV1", BC_TIEMCHUNG.OPV1));
                command.Parameters.Add(new OracleParameter("P_OPV2", BC_TIEMCHUNG.OPV2));
                command.Parameters.Add(new OracleParameter("P_OPV3_PLUS", BC_TIEMCHUNG.OPV3_PLUS));
                command.Parameters.Add(new OracleParameter("P_IPV1", BC_TIEMCHUNG.IPV1));
                command.Parameters.Add(new OracleParameter("P_IPV2", BC_TIEMCHUNG.IPV2));
                command.Parameters.Add(new OracleParameter("P_IPV3_PLUS", BC_TIEMCHUNG.IPV3_PLUS));
                // DU_BL and TY_LE_DU_BL fill DU_MUI_BL and TY_LE_DU_MUI_BL, matching the DU_BL and
                // TY_LE_DU_BL aliases used when the rows are read back.
                command.Parameters.Add(new OracleParameter("P_DU_MUI_BL", BC_TIEMCHUNG.DU_BL));
                command.Parameters.Add(new OracleParameter("P_TY_LE_DU_MUI_BL", BC_TIEMCHUNG.TY_LE_DU_BL));
                command.Parameters.Add(new OracleParameter("P_SOI1", BC_TIEMCHUNG.SOI));
                command.Parameters.Add(new OracleParameter("P_TY_LE_SOI1", BC_TIEMCHUNG.TY_LE_SOI));
                command.Parameters.Add(new OracleParameter("P_TCDD", BC_TIEMCHUNG.TCDD));
                command.Parameters.Add(new OracleParameter("P_TY_LE_TCDD", BC_TIEMCHUNG.TY_LE_TCDD));
                // PHONG_UVSS and TY_LE_PHONG_UVSS fill BVUVSS and TY_LE_BVUVSS, again matching the
                // aliases in GetBC_02_01_New.
                command.Parameters.Add(new OracleParameter("P_BVUVSS", BC_TIEMCHUNG.PHONG_UVSS));
                command.Parameters.Add(new OracleParameter("P_TY_LE_BVUVSS", BC_TIEMCHUNG.TY_LE_PHONG_UVSS));
                // The region, province, district and commune ids and names are stored on every
                // row. The a subquery and GetSoDoiTuong_BC0201New therefore read locations from
                // BC_02_01 itself without joining the location tables.
                command.Parameters.Add(new OracleParameter("P_VUNG_MIEN_ID", BC_TIEMCHUNG.VUNG_MIEN_ID));
                command.Parameters.Add(new OracleParameter("P_TINH_ID", BC_TIEMCHUNG.TINH_ID));
                command.Parameters.Add(new OracleParameter("P_HUYEN_ID", BC_TIEMCHUNG.HUYEN_ID));
                command.Parameters.Add(new OracleParameter("P_XA_ID", BC_TIEMCHUNG.XA_ID));
                command.Parameters.Add(new OracleParameter("P_TEN_VUNG_MIEN", BC_TIEMCHUNG.TEN_VUNG_MIEN));
                command.Parameters.Add(new OracleParameter("P_TEN_TINH", BC_TIEMCHUNG.TEN_TINH));
                command.Parameters.Add(new OracleParameter("P_TEN_HUYEN", BC_TIEMCHUNG.TEN_HUYEN));
                command.Parameters.Add(new OracleParameter("P_TEN_XA", BC_TIEMCHUNG.TEN_XA));
                // The three date strings come last, matching the three TO_DATE calls at the end of
                // VALUES.
                command.Parameters.Add(new OracleParameter("P_NGAY_TIEM", BC_TIEMCHUNG.NGAY_TIEM));
                command.Parameters.Add(new OracleParameter("P_NGAY_TAO", BC_TIEMCHUNG.NGAY_TAO));
                command.Parameters.Add(new OracleParameter("P_NGAY_SUA", BC_TIEMCHUNG.NGAY_SUA));

                command.ExecuteNonQuery();

                // true is returned once ExecuteNonQuery completes. The affected row count is not
                // checked.
                return true;
            }
            catch (Exception)
            {
                // Any error from the sequence, a date string or the insert ends here as false
                // without logging. ThemMoiBang_BC_TIEMCHUNG_VALUE behaves differently, because it
                // logs and rethrows.
                return false;
            }
        }

        /// <summary>
        /// Builds the account-usage row for one facility. The total subquery counts the facility's
        /// users by login name (TONGSO_TAIKHOAN) and those with IS_ACTIVE = 0
        /// (TONGSO_TAIKHOAN_ACTIVE). The outer query left-joins only the logins made on the current
        /// database day, from TRUNC(sysdate) up to the next midnight. NGAY_TONG_HOP is that day as
        /// an eight-digit yyyyMMdd number, or null when no login matched.
        /// </summary>
        public List<TaoBaoCaoTheoNgay.BC_TINH_HINH_SU_DUNG_TAI_KHOAN> GetDuLieuBaoCaoTHSDTK(int COSO_ID)
        {
            // The total block yields one row for the facility with its location names, user count
            // and active count, and the outer query then adds today's logins. TONGSO_TAIKHOAN
            // counts joined user rows that have a login name. A facility with no users still gives
            // one row with 0, because the left join produces a single null user row. All of
            // today's logins fall into one TRUNC group, so the outer query returns one row per
            // total row.
            string query = @"WITH total AS
                              (SELECT VUNG_MIEN_ID,
                                TEN_VUNG_MIEN,
                                TINH_ID,
                                TENTINH,
                                HUYEN_ID,
                                TENHUYEN,
                                XA_ID,
                                TENXA,
                                TONGSO_TAIKHOAN,
                                TONGSO_TAIKHOAN_ACTIVE,
                                COSO_ID,
                                LOAI_CO_SO
                              FROM
                                (SELECT a.VUNG_MIEN_ID,
                                  b.TEN_VUNG_MIEN,
                                  a.TINH_ID,
                                  c.TENTINH,
                                  a.HUYEN_ID,
                                  d.TENHUYEN,
                                  a.XA_ID,
                                  e.TENXA,
                                  a.COSO_ID ,
                                  a.PHANLOAI LOAI_CO_SO,
                                  SUM(
                                  CASE
                                    WHEN f.TENDANGNHAP IS NOT NULL
                                    THEN 1
                                    ELSE 0
                                  END ) TONGSO_TAIKHOAN,
                                  SUM(
                                  CASE
                                    WHEN f.IS_ACTIVE = 0
                                    THEN 1
                                    ELSE 0
                                  END ) TONGSO_TAIKHOAN_ACTIVE
                                FROM COSOTIEMCHUNG a
                                LEFT JOIN VUNG_MIEN b
                                ON a.VUNG_MIEN_ID = b.VUNG_MIEN_ID
                                LEFT JOIN tinh c
                                ON c.TINH_ID = a.TINH_ID
                                LEFT JOIN huyen d
                                ON d.HUYEN_ID = a.HUYEN_ID
                                LEFT JOIN xa e
                                ON e.XA_ID = a.XA_ID
                                LEFT JOIN DM_NGUOIDUNG f
                                ON f.COSO_ID    = a.COSO_ID
                                WHERE a.COSO_ID = :COSO_ID
                                GROUP BY a.VUNG_MIEN_ID,
                                  b.TEN_VUNG_MIEN,
                                  a.TINH_ID,
                                  c.TENTINH,
                                  a.HUYEN_ID,
                                  d.TENHUYEN,
                                  a.XA_ID,
                                  e.TENXA,
                                  a.PHANLOAI,
                                  a.COSO_ID
                                )
                              )
                            SELECT COUNT(*) TONGSO_DN,
                              TRUNC(a.NGAY_DANG_NHAP) NGAY_DANG_NHAP,
                              b.VUNG_MIEN_ID,
                              b.TEN_VUNG_MIEN,
                              b.TINH_ID,
                              b.TENTINH,
                              b.HUYEN_ID,
                              b.TENHUYEN,
                              b.XA_ID,
                              b.TENXA,
                              b.TONGSO_TAIKHOAN,
                              b.TONGSO_TAIKHOAN_ACTIVE,
                              (CASE
                                    WHEN a.NGAY_DANG_NHAP IS NOT NULL
                                    THEN to_number(TO_CHAR(a.NGAY_DANG_NHAP,'yyyyMMdd'))
                                    ELSE null
                              END) NGAY_TONG_HOP,
                              b.LOAI_CO_SO,
                              b.COSO_ID
                            FROM total b
                            LEFT JOIN LICH_SU_DANG_NHAP_2 a
                            ON a.COSO_ID           = b.COSO_ID 
                            AND (a.NGAY_DANG_NHAP >= TRUNC(sysdate)AND a.NGAY_DANG_NHAP   < TRUNC(sysdate) + 1)
                            WHERE b.COSO_ID        = :COSO_ID
                            GROUP BY TRUNC(a.NGAY_DANG_NHAP),
                              b.VUNG_MIEN_ID,
                              b.TEN_VUNG_MIEN,
                              b.TINH_ID,
                              b.TENTINH,
                              b.HUYEN_ID,
                              b.TENHUYEN,
                              b.XA_ID,
                              b.TENXA,
                              b.TONGSO_TAIKHOAN,
                              b.TONGSO_TAIKHOAN_ACTIVE,
                              (CASE
                                    WHEN a.NGAY_DANG_NHAP IS NOT NULL
                                    THEN to_number(TO_CHAR(a.NGAY_DANG_NHAP,'yyyyMMdd'))
                                    ELSE null
                              END),
                              b.LOAI_CO_SO,
                              b.COSO_ID
                            ";

            // :COSO_ID appears twice, once in the total block and once in the outer WHERE, and
            // this one entry supplies both. NGAY_TONG_HOP works out as year times 10000 plus month
            // times 100 plus day, so as a plain number it sorts in date order.
            DynamicParameters objParam = new DynamicParameters();
            objParam.Add("COSO_ID", COSO_ID);

            // Columns map to BC_TINH_HINH_SU_DUNG_TAI_KHOAN by name, so TENTINH, TENHUYEN and
            // TENXA keep those spellings. ThemMoiBang_BC_TH_SD_TK reads them back from the same
            // properties.
            return Query<TaoBaoCaoTheoNgay.BC_TINH_HINH_SU_DUNG_TAI_KHOAN>(query, objParam, null, true, null, CommandType.Text).ToList();
        }

        /// <summary>
        /// Writes one account-usage row. NGAY_TAO and NGAY_SUA come from the database clock.
        /// NGAY_DN_GANNHAT takes NGAY_DANG_NHAP from the row. Always returns 1, and exceptions
        /// reach the caller.
        /// </summary>
        public decimal ThemMoiBang_BC_TH_SD_TK(TaoBaoCaoTheoNgay.BC_TINH_HINH_SU_DUNG_TAI_KHOAN BC_TIEMCHUNG, OracleCommand command)
        {
            decimal result = 1;

            // NGAY_TAO and NGAY_SUA both take SYSDATE, so a new row starts with equal creation and
            // change times. The other fifteen columns have placeholders.
            command.CommandText = @"INSERT
                                    INTO BC_TH_SD_TK
                                      (
                                        VUNGMIEN_ID,
                                        TENVUNGMIEN,
                                        TINH_ID,
                                        TENTINH,
                                        HUYEN_ID,
                                        TENHUYEN,
                                        XA_ID,
                                        TENXA,
                                        TONGSO_TAIKHOAN,
                                        TONGSO_TAIKHOAN_ACTIVE,
                                        TONGSO_DN,
                                        NGAY_DN_GANNHAT,
                                        NGAY_TONG_HOP,
                                        NGAY_TAO,
                                        NGAY_SUA,
                                        CO_SO_ID,
                                        LOAI_CO_SO
                                      )
                                      VALUES
                                      (
                                        :VUNGMIEN_ID,
                                        :TENVUNGMIEN,
                                        :TINH_ID,
                                        :TENTINH,
                                        :HUYEN_ID,
                                        :TENHUYEN,
                                        :XA_ID,
                                        :TENXA,
                                        :TONGSO_TAIKHOAN,
                                        :TONGSO_TAIKHOAN_ACTIVE,
                                        :TONGSO_DN,
                                        :NGAY_DN_GANNHAT,
                                        :NGAY_TONG_HOP,
                                        sysdate,
                                        sysdate,
                                        :CO_SO_ID,
                                        :LOAI_CO_SO
                                      )";
            // Binding is positional, so the Add order must match the placeholder order in VALUES,
            // skipping the two sysdate columns.
            command.Parameters.Clear();
            // The table spells some columns differently from the properties: VUNG_MIEN_ID goes
            // into VUNGMIEN_ID, TEN_VUNG_MIEN into TENVUNGMIEN and COSO_ID into CO_SO_ID.
            command.Parameters.Add(new OracleParameter("VUNGMIEN_ID", BC_TIEMCHUNG.VUNG_MIEN_ID));
            command.Parameters.Add(new OracleParameter("TENVUNGMIEN", BC_TIEMCHUNG.TEN_VUNG_MIEN));
            command.Parameters.Add(new OracleParameter("TINH_ID", BC_TIEMCHUNG.TINH_ID));
            command.Parameters.Add(new OracleParameter("TENTINH", BC_TIEMCHUNG.TENTINH));
            command.Parameters.Add(new OracleParameter("HUYEN_ID", BC_TIEMCHUNG.HUYEN_ID));
            command.Parameters.Add(new OracleParameter("TENHUYEN", BC_TIEMCHUNG.TENHUYEN));
            command.Parameters.Add(new OracleParameter("XA_ID", BC_TIEMCHUNG.XA_ID));
            command.Parameters.Add(new OracleParameter("TENXA", BC_TIEMCHUNG.TENXA));
            command.Parameters.Add(new OracleParameter("TONGSO_TAIKHOAN", BC_TIEMCHUNG.TONGSO_TAIKHOAN));
            command.Parameters.Add(new OracleParameter("TONGSO_TAIKHOAN_ACTIVE", BC_TIEMCHUNG.TONGSO_TAIKHOAN_ACTIVE));
            command.Parameters.Add(new OracleParameter("TONGSO_DN", BC_TIEMCHUNG.TONGSO_DN));
            // When the object comes from GetDuLieuBaoCaoTHSDTK, NGAY_DANG_NHAP is TRUNC of the
            // login time. NGAY_DN_GANNHAT then holds midnight of that day, or null when no login
            // matched.
            command.Parameters.Add(new OracleParameter("NGAY_DN_GANNHAT", BC_TIEMCHUNG.NGAY_DANG_NHAP));
            // NGAY_TONG_HOP is stored as the yyyyMMdd number built by the read query, or null for
            // a day with no login.
            command.Parameters.Add(new OracleParameter("NGAY_TONG_HOP", BC_TIEMCHUNG.NGAY_TONG_HOP));
            command.Parameters.Add(new OracleParameter("CO_SO_ID", BC_TIEMCHUNG.COSO_ID));
            command.Parameters.Add(new OracleParameter("LOAI_CO_SO", BC_TIEMCHUNG.LOAI_CO_SO));

            // The row joins the caller's transaction, like the other inserts that take a command,
            // and this method commits nothing.
            command.ExecuteNonQuery();

            return result;
        }

    }
}
