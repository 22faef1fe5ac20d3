/*
 * Saves a batch of people for COVID vaccination in one Oracle transaction and returns the saved
 * entities. It first builds a lookup from province, district and commune IDs to a facility ID.
 * Each input record is then mapped, given a sequence-based ID and assigned the facility found for
 * its location; when that facility differs from the user's own, a notification to it is queued.
 * One creation audit record per person is also built. People and notifications are inserted with
 * array binding and committed only if the affected row counts match the list sizes, and the audit
 * records go to MongoDB only after that commit.
 */
using Business.CommonBusiness;
using DAL.Mongo;
using DATA_AUDIT = DAL.Mongo.DATA_AUDIT;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Business.Business
{
    public partial class DoiTuong2CovidBusiness : GenericBussiness<DOI_TUONG_2_COVID>
    {
        /// <summary>
        /// Returns the mapped entities, now carrying their new DOI_TUONG_2_ID and any CO_SO_ID
        /// found, only when the whole batch committed. A rollback or a caught database error
        /// returns a new empty list, so a caller cannot tell a failure from an empty input by the
        /// result alone. Exceptions thrown before the transaction starts, and exceptions inside it
        /// that are neither DataException nor DbException, propagate to the caller. userInfo
        /// supplies the user ID, username, facility name and optional facility ID used for
        /// notifications and audit entries.
        /// </summary>
        public async Task<List<DOI_TUONG_2_COVID>> SaveDanhSachDoiTiemCovid(List<DoiTuongCovidBO> lstDoiTuongBO, UserInfoBO userInfo)
        {
            // Becomes true only after the commit and the MongoDB audit insert have both finished;
            // the return at the end depends only on this flag.
            bool isSuccess = false;
            // Connection string named DapperContext. The method opens its own Oracle connection
            // with it, so the transaction below covers only the statements run on that connection.
            string connectionStr = ConfigurationManager.ConnectionStrings["DapperContext"].ConnectionString;

            #region  Lưu đối tượng

            // The facility lookup goes through the shared context, and GetAllCoSoXa runs on every
            // call, even when the input list is empty.
            CosotiemchungBusiness cosotiemchungBusiness = new CosotiemchungBusiness(context);
            List<COSOTIEMCHUNG> lstCoSoTCs = cosotiemchungBusiness.GetAllCoSoXa();

            // Maps a location key to a facility ID. The key is the province, district and commune
            // IDs turned into strings and joined with no separator. For example, TINH_ID 1,
            // HUYEN_ID 23 and XA_ID 456 give "123456". The entity key in the loop below is built
            // the same way, so both places must keep exactly this format.
            Dictionary<string, decimal> dicCoSo = new Dictionary<string, decimal>();

            foreach (var item in lstCoSoTCs)
            {
                string key = "";
                key += item.TINH_ID.ToString();
                key += item.HUYEN_ID.ToString();
                key += item.XA_ID.ToString();

                // When several facilities share one location key, the first one returned by
                // GetAllCoSoXa is kept and later ones are ignored. The order of that list
                // therefore decides which facility a person is assigned to.
                if (!dicCoSo.ContainsKey(key))
                {
                    dicCoSo.Add(key, item.COSO_ID);
                }
            }

            // Notifications to other facilities. They are filled in the loop and inserted in the
            // same transaction as the people.
            List<THONG_BAO> lstThongBao = new List<THONG_BAO>();

            // Entities in input order. They are both the rows to insert and the list returned on
            // success.
            var lstDoiTuong = new List<DOI_TUONG_2_COVID>();
            // One audit record per person, kept in memory and written to MongoDB only after the
            // Oracle commit.
            List<DATA_AUDIT> lstLogs = new List<DATA_AUDIT>();
            // Work in this loop happens before any connection is opened. An exception here
            // therefore leaves no rows inserted and no audit records written.
            for (int i = 0; i < lstDoiTuongBO.Count; i++)
            {
                // The sequence name is read from the appSettings key DOI_TUONG_2_COVID_SEQ on
                // every pass. A missing key returns null, and calling ToString on it throws before
                // any insert.
                string seqDoiTuong = ConfigurationManager.AppSettings["DOI_TUONG_2_COVID_SEQ"].ToString();
                var objDoiTuong = MapperDoiTuong2Covid(lstDoiTuongBO[i], userInfo);
                // Each record gets its primary key from the sequence before the batch insert. The
                // IDs are therefore known on the client, and they are the values the caller sees
                // on success.
                objDoiTuong.DOI_TUONG_2_ID = GetNextSEQValue(seqDoiTuong);

                // Built in the same format as the dictionary keys above. Any difference in how the
                // IDs are turned into strings would make every lookup miss.
                string key = "";
                key += objDoiTuong.TINH_ID.ToString();
                key += objDoiTuong.HUYEN_ID.ToString();
                key += objDoiTuong.XA_ID.ToString();

                // When nothing matches, CO_SO_ID keeps whatever MapperDoiTuong2Covid set and no
                // notification is queued for this person.
                if (dicCoSo.ContainsKey(key))
                {
                    objDoiTuong.CO_SO_ID = dicCoSo[key];

                    // A notification is queued only when the user has a facility and the person's
                    // location maps to a different one. For example, a user at facility 10
                    // creating a person in a commune owned by facility 25 queues one notification
                    // from 10 to 25. Users with no CoSoTiemID never queue any.
                    if (userInfo.CoSoTiemID.HasValue && dicCoSo[key] != userInfo.CoSoTiemID)
                    {
                        // Notification type 8, created with IS_ACTIVE 0, TRANG_THAI 0 and IS_NEW
                        // 1. The title is the sender's facility name and the body names the person
                        // and their code. The (int) cast of the decimal facility ID throws
                        // OverflowException if the value is outside the int range.
                        lstThongBao.Add(new THONG_BAO()
                        {
                            IS_ACTIVE = 0,
                            LOAI_THONG_BAO = 8,
                            THOI_GIAN_GUI = DateTime.Now,
                            CO_SO_GUI = userInfo.CoSoTiemID.Value,
                            CO_SO_NHAN = (int)objDoiTuong.CO_SO_ID.Value,
                            TIEU_DE = userInfo.TenCoSo,
                            NOI_DUNG = $"đã tạo đối tượng {objDoiTuong.HO_TEN}({objDoiTuong.MA_DOI_TUONG})",
                            NGUOI_TAO = userInfo.UserID,
                            TRANG_THAI = 0,
                            IS_NEW = 1
                        });
                    }                    
                }

                // Added whether or not a facility matched, so lstDoiTuong always has one entry per
                // input record.
                lstDoiTuong.Add(objDoiTuong);

                // ROW_ID is MA_DOI_TUONG passed through Convert.ToDecimal, so a code that cannot
                // be converted throws here, before the connection opens. The entry describes a
                // whole-row creation: changed column "Toàn bộ", an empty old value and "Tạo mới"
                // as the new value.
                DATA_AUDIT audit = new DATA_AUDIT()
                {
                    ROW_ID = Convert.ToDecimal(objDoiTuong.MA_DOI_TUONG),
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_COLUMN = "Toàn bộ",
                    CHANGED_COLUMN_DISPLAY_NAME = "Toàn bộ",
                    CHANGED_DATE = DateTime.Now,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = "",
                    NEW_VALUE = "Tạo mới"
                };

                lstLogs.Add(audit);
            }

            // One dedicated connection and one transaction wrap both inserts, so both sets of rows
            // commit together or roll back together.
            using (OracleConnection connection = new OracleConnection(connectionStr))
            {
                connection.Open();
                // A single command is reused for both statements. The transaction is attached to
                // it once and stays attached.
                using (var command = connection.CreateCommand())
                {
                    // ReadCommitted is Oracle's default isolation level. Other sessions do not see
                    // these rows until the commit.
                    using (var transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted))
                    {
                        // Attaching the transaction here is what makes both ExecuteNonQueryAsync
                        // calls part of it.
                        command.Transaction = transaction;
                        try
                        {
                            // Rows affected by each array-bound insert. Each stays 0 when its list
                            // is empty, which then matches a count of 0 in the commit check.
                            int result = 0;
                            int resultTb = 0;

                            // lstDoiTuong is created above, so the null test always passes. An
                            // empty input skips the insert and leaves result at 0.
                            if (lstDoiTuong != null && lstDoiTuong.Count > 0)
                            {
                                // The named placeholders here must match the parameter names added
                                // below. The column list and the values list must stay in the same
                                // order as each other.
                                string insertDoiTuongQuery = @"insert into DOI_TUONG_2_COVID (
                                        doi_tuong_2_id,
                                        ma_doi_tuong,
                                        ho_ten,
                                        ngay_sinh,
                                        gioi_tinh,
                                        dia_chi,
                                        xa_id,
                                        huyen_id,
                                        tinh_id,
                                        co_so_id,
                                        dan_toc_id,
                                        so_dien_thoai,
                                        ma_dinh_danh,
                                        ngay_tao,
                                        nguoi_tao,
                                        tinh_dang_ky_id,
                                        huyen_dang_ky_id,
                                        xa_dang_ky_id,
                                        is_active,
                                        ho_ten_en,
                                        dia_chi_dang_ky,
                                        ghi_chu,
                                        dt_t_covid,
                                        the_bhyt,
                                        ma_dd_yte,
                                        ma_coso_duyet,
                                        nghe_nghiep,
                                        noi_cong_tac,
                                        noi_quan_ly,
                                        email,
                                        quoc_gia_id,
                                        hssk_id
                                    ) values 
                                    (
                                    :DOI_TUONG_2_ID,
                                    :MA_DOI_TUONG,
                                    :HO_TEN,
                                    :NGAY_SINH,
                                    :GIOI_TINH,
                                    :DIA_CHI,
                                    :XA_ID,
                                    :HUYEN_ID,
                                    :TINH_ID,
                                    :CO_SO_ID,
                                    :DAN_TOC_ID,
                                    :SO_DIEN_THOAI,
                                    :MA_DINH_DANH,
                                    :NGAY_TAO,
                                    :NGUOI_TAO,
                                    :TINH_DANG_KY_ID,
                                    :HUYEN_DANG_KY_ID,
                                    :XA_DANG_KY_ID,
                                    :IS_ACTIVE,
                                    :HO_TEN_EN,
                                    :DIA_CHI_DANG_KY,
                                    :GHI_CHU,
                                    :DT_T_COVID,
                                    :THE_BHYT,
                                    :MA_DD_YTE,
                                    :MA_COSO_DUYET,
                                    :NGHE_NGHIEP,
                                    :NOI_CONG_TAC,
                                    :NOI_QUAN_LY,
                                    :EMAIL,
                                    :QUOC_GIA_ID,
                                    :HSSK_ID    
                                    )								
                                    ";

                                command.CommandText = insertDoiTuongQuery;
                                command.CommandType = CommandType.Text;
                                // Parameters are added in a different order from the placeholders
                                // in the SQL; for example, HO_TEN is added second while
                                // MA_DOI_TUONG is second in the SQL. ODP.NET binds by position
                                // unless BindByName is set, so this line is required.
                                command.BindByName = true;
                                // Array binding runs the statement once per element. Every
                                // parameter Value must be an array of exactly lstDoiTuong.Count
                                // items in list order, so element i of each array describes the
                                // same person. ExecuteNonQueryAsync then reports the total number
                                // of rows inserted across all elements.
                                command.ArrayBindCount = lstDoiTuong.Count;

                                // Each parameter projects one property across the list with
                                // Select(...).ToArray(). Adding a column means adding it to both
                                // SQL lists and adding a parameter built the same way.
                                var DOI_TUONG_2_ID = new OracleParameter("DOI_TUONG_2_ID", OracleDbType.Decimal, ParameterDirection.Input)
                                {
                                    IsNullable = false,
                                    Value = lstDoiTuong.Select(c => c.DOI_TUONG_2_ID).ToArray()
                                };
                                command.Parameters.Add(DOI_TUONG_2_ID);

                                var HO_TEN = new OracleParameter("HO_TEN", OracleDbType.NVarchar2, ParameterDirection.Input)
                                {
                                    IsNullable = false,
                                    Value = lstDoiTuong.Select(c => c.HO_TEN).ToArray()
                                };
                                command.Parameters.Add(HO_TEN);

                                var HO_TEN_EN = new OracleParameter("HO_TEN_EN", OracleDbType.NVarchar2, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuong.Select(c => c.HO_TEN_EN).ToArray()
                                };
                                command.Parameters.Add(HO_TEN_EN);

                                // NGAY_SINH and NGAY_TAO are bound as Oracle DATE, which keeps
                                // date and time to the second but drops fractional seconds.
                                var NGAY_SINH = new OracleParameter("NGAY_SINH", OracleDbType.Date, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuong.Select(c => c.NGAY_SINH).ToArray()
                                };
                                command.Parameters.Add(NGAY_SINH);

                                // MA_DOI_TUONG is bound as VARCHAR2 here, while the audit entries
                                // above convert the same value to a decimal.
                                var MA_DOI_TUONG = new OracleParameter("MA_DOI_TUONG", OracleDbType.Varchar2, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuong.Select(c => c.MA_DOI_TUONG).ToArray()
                                };
                                command.Parameters.Add(MA_DOI_TUONG);

                                var SO_DIEN_THOAI = new OracleParameter("SO_DIEN_THOAI", OracleDbType.Varchar2, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuong.Select(c => c.SO_DIEN_THOAI).ToArray()
                                };
                                command.Parameters.Add(SO_DIEN_THOAI);

                                var MA_DINH_DANH = new OracleParameter("MA_DINH_DANH", OracleDbType.NVarchar2, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuong.Select(c => c.MA_DINH_DANH).ToArray()
                                };
                                command.Parameters.Add(MA_DINH_DANH);

                                var DAN_TOC_ID = new OracleParameter("DAN_TOC_ID", OracleDbType.Int16, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuong.Select(c => c.DAN_TOC_ID).ToArray()
                                };
                                command.Parameters.Add(DAN_TOC_ID);

                                // These location IDs are the same values that built the facility
                                // lookup key in the loop.
                                var TINH_ID = new OracleParameter("TINH_ID", OracleDbType.Int32, ParameterDirection.Input)
                                {
                                    IsNullable = false,
                                    Value = lstDoiTuong.Select(c => c.TINH_ID).ToArray()
                                };
                                command.Parameters.Add(TINH_ID);

                                var HUYEN_ID = new OracleParameter("HUYEN_ID", OracleDbType.Int32, ParameterDirection.Input)
                                {
                                    IsNullable = false,
                                    Value = lstDoiTuong.Select(c => c.HUYEN_ID).ToArray()
                                };
                                command.Parameters.Add(HUYEN_ID);

                                var XA_ID = new OracleParameter("XA_ID", OracleDbType.Int32, ParameterDirection.Input)
                                {
                                    IsNullable = false,
                                    Value = lstDoiTuong.Select(c => c.XA_ID).ToArray()
                                };
                                command.Parameters.Add(XA_ID);

                                var DIA_CHI = new OracleParameter("DIA_CHI", OracleDbType.NVarchar2, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuong.Select(c => c.DIA_CHI).ToArray()
                                };
                                command.Parameters.Add(DIA_CHI);

                                var TINH_DANG_KY_ID = new OracleParameter("TINH_DANG_KY_ID", OracleDbType.Decimal, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuong.Select(c => c.TINH_DANG_KY_ID).ToArray()
                                };
                                command.Parameters.Add(TINH_DANG_KY_ID);

                                var HUYEN_DANG_KY_ID = new OracleParameter("HUYEN_DANG_KY_ID", OracleDbType.Decimal, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuong.Select(c => c.HUYEN_DANG_KY_ID).ToArray()
                                };
                                command.Parameters.Add(HUYEN_DANG_KY_ID);

                                var XA_DANG_KY_ID = new OracleParameter("XA_DANG_KY_ID", OracleDbType.Decimal, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuong.Select(c => c.XA_DANG_KY_ID).ToArray()
                                };
                                command.Parameters.Add(XA_DANG_KY_ID);

                                var DIA_CHI_DANG_KY = new OracleParameter("DIA_CHI_DANG_KY", OracleDbType.NVarchar2, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuong.Select(c => c.DIA_CHI_DANG_KY).ToArray()
                                };
                                command.Parameters.Add(DIA_CHI_DANG_KY);
                              
                                var MA_DD_YTE = new OracleParameter("MA_DD_YTE", OracleDbType.NVarchar2, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuong.Select(c => c.MA_DD_YTE).ToArray()
                                };
                                command.Parameters.Add(MA_DD_YTE);

                                // CO_SO_ID holds the facility found from the location key, or the
                                // mapper's value for people whose location matched no facility.
                                var CO_SO_ID = new OracleParameter("CO_SO_ID", OracleDbType.Decimal, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuong.Select(c => c.CO_SO_ID).ToArray()
                                };
                                command.Parameters.Add(CO_SO_ID);

                                var GHI_CHU = new OracleParameter("GHI_CHU", OracleDbType.NVarchar2, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuong.Select(c => c.GHI_CHU).ToArray()
                                };
                                command.Parameters.Add(GHI_CHU);

                                var GIOI_TINH = new OracleParameter("GIOI_TINH", OracleDbType.Int16, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuong.Select(c => c.GIOI_TINH).ToArray()
                                };
                                command.Parameters.Add(GIOI_TINH);

                                var IS_ACTIVE = new OracleParameter("IS_ACTIVE", OracleDbType.Int16, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuong.Select(c => c.IS_ACTIVE).ToArray()
                                };
                                command.Parameters.Add(IS_ACTIVE);

                                var NGAY_TAO = new OracleParameter("NGAY_TAO", OracleDbType.Date, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuong.Select(c => c.NGAY_TAO).ToArray()
                                };
                                command.Parameters.Add(NGAY_TAO);

                                var NGUOI_TAO = new OracleParameter("NGUOI_TAO", OracleDbType.Decimal, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuong.Select(c => c.NGUOI_TAO).ToArray()
                                };
                                command.Parameters.Add(NGUOI_TAO);

                                var MA_COSO_DUYET = new OracleParameter("MA_COSO_DUYET", OracleDbType.NVarchar2, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuong.Select(c => c.MA_COSO_DUYET).ToArray()
                                };
                                command.Parameters.Add(MA_COSO_DUYET);

                                var THE_BHYT = new OracleParameter("THE_BHYT", OracleDbType.NVarchar2, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuong.Select(c => c.THE_BHYT).ToArray()
                                };
                                command.Parameters.Add(THE_BHYT);

                                var NGHE_NGHIEP = new OracleParameter("NGHE_NGHIEP", OracleDbType.NVarchar2, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuong.Select(c => c.NGHE_NGHIEP).ToArray()
                                };
                                command.Parameters.Add(NGHE_NGHIEP);

                                var NOI_CONG_TAC = new OracleParameter("NOI_CONG_TAC", OracleDbType.NVarchar2, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuong.Select(c => c.NOI_CONG_TAC).ToArray()
                                };
                                command.Parameters.Add(NOI_CONG_TAC);

                                var NOI_QUAN_LY = new OracleParameter("NOI_QUAN_LY", OracleDbType.Decimal, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuong.Select(c => c.NOI_QUAN_LY).ToArray()
                                };
                                command.Parameters.Add(NOI_QUAN_LY);

                                var DT_T_COVID = new OracleParameter("DT_T_COVID", OracleDbType.Decimal, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuong.Select(c => c.DT_T_COVID).ToArray()
                                };
                                command.Parameters.Add(DT_T_COVID);

                                var EMAIL = new OracleParameter("EMAIL", OracleDbType.NVarchar2, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuong.Select(c => c.EMAIL).ToArray()
                                };
                                command.Parameters.Add(EMAIL);

                                var QUOC_GIA_ID = new OracleParameter("QUOC_GIA_ID", OracleDbType.Decimal, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuong.Select(c => c.QUOC_GIA_ID).ToArray()
                                };
                                command.Parameters.Add(QUOC_GIA_ID);

                                var HSSK_ID = new OracleParameter("HSSK_ID", OracleDbType.Decimal, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstDoiTuong.Select(c => c.HSSK_ID).ToArray()
                                };
                                command.Parameters.Add(HSSK_ID);

                                // A single call inserts every person. If any element fails,
                                // ODP.NET raises an OracleException, which is a DbException and is
                                // handled by the catch below.
                                result = await command.ExecuteNonQueryAsync();
                            }

                            // With no cross-facility people this list is empty, the insert is
                            // skipped and resultTb stays 0.
                            if(lstThongBao != null && lstThongBao.Count > 0)
                            {
                                string insertThongBaoQuery = @"INSERT INTO thong_bao (
                                                tieu_de,
                                                noi_dung,
                                                co_so_gui,
                                                co_so_nhan,
                                                loai_thong_bao,
                                                trang_thai,
                                                thoi_gian_gui,
                                                is_active,
                                                action_url,
                                                nguoi_tao,
                                                is_new
                                            ) VALUES (
                                                :tieu_de,
                                                :noi_dung,
                                                :co_so_gui,
                                                :co_so_nhan,
                                                :loai_thong_bao,
                                                :trang_thai,
                                                :thoi_gian_gui,
                                                :is_active,
                                                :action_url,
                                                :nguoi_tao,
                                                :is_new
                                            )";

                                // Clearing removes the person parameters so that only the
                                // notification placeholders are bound. ArrayBindCount is reset
                                // because every notification array must have exactly
                                // lstThongBao.Count items.
                                command.Parameters.Clear();
                                command.CommandText = insertThongBaoQuery;
                                command.CommandType = CommandType.Text;
                                command.BindByName = true;
                                command.ArrayBindCount = lstThongBao.Count;

                                // The notification text columns are bound as VARCHAR2, while the
                                // person's name above uses NVARCHAR2.
                                var tieu_de = new OracleParameter("tieu_de", OracleDbType.Varchar2, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstThongBao.Select(c => c.TIEU_DE).ToArray()
                                };
                                command.Parameters.Add(tieu_de);

                                var noi_dung = new OracleParameter("noi_dung", OracleDbType.Varchar2, ParameterDirection.Input)
                                {
                                    IsNullable = false,
                                    Value = lstThongBao.Select(c => c.NOI_DUNG).ToArray()
                                };
                                command.Parameters.Add(noi_dung);

                                // co_so_gui comes from userInfo.CoSoTiemID and co_so_nhan from the
                                // facility ID cast to int in the loop.
                                var co_so_gui = new OracleParameter("co_so_gui", OracleDbType.Int32, ParameterDirection.Input)
                                {
                                    IsNullable = false,
                                    Value = lstThongBao.Select(c => c.CO_SO_GUI).ToArray()
                                };
                                command.Parameters.Add(co_so_gui);

                                var co_so_nhan = new OracleParameter("co_so_nhan", OracleDbType.Int32, ParameterDirection.Input)
                                {
                                    IsNullable = false,
                                    Value = lstThongBao.Select(c => c.CO_SO_NHAN).ToArray()
                                };
                                command.Parameters.Add(co_so_nhan);

                                var loai_thong_bao = new OracleParameter("loai_thong_bao", OracleDbType.Int16, ParameterDirection.Input)
                                {
                                    IsNullable = false,
                                    Value = lstThongBao.Select(c => c.LOAI_THONG_BAO).ToArray()
                                };
                                command.Parameters.Add(loai_thong_bao);

                                var trang_thai = new OracleParameter("trang_thai", OracleDbType.Int16, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstThongBao.Select(c => c.TRANG_THAI).ToArray()
                                };
                                command.Parameters.Add(trang_thai);

                                // Each THOI_GIAN_GUI was taken from DateTime.Now when its
                                // notification was built in the loop, so times within one batch
                                // can differ slightly.
                                var thoi_gian_gui = new OracleParameter("thoi_gian_gui", OracleDbType.Date, ParameterDirection.Input)
                                {
                                    IsNullable = false,
                                    Value = lstThongBao.Select(c => c.THOI_GIAN_GUI).ToArray()
                                };
                                command.Parameters.Add(thoi_gian_gui);

                                var is_active = new OracleParameter("is_active", OracleDbType.Int16, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstThongBao.Select(c => c.IS_ACTIVE).ToArray()
                                };
                                command.Parameters.Add(is_active);

                                // ACTION_URL is never set when the notifications are built above,
                                // so each element carries the THONG_BAO default for that property.
                                var action_url = new OracleParameter("action_url", OracleDbType.Decimal, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstThongBao.Select(c => c.ACTION_URL).ToArray()
                                };
                                command.Parameters.Add(action_url);

                                var nguoi_tao = new OracleParameter("nguoi_tao", OracleDbType.Decimal, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstThongBao.Select(c => c.NGUOI_TAO).ToArray()
                                };
                                command.Parameters.Add(nguoi_tao);

                                var is_new = new OracleParameter("is_new", OracleDbType.Int16, ParameterDirection.Input)
                                {
                                    IsNullable = true,
                                    Value = lstThongBao.Select(c => c.IS_NEW).ToArray()
                                };
                                command.Parameters.Add(is_new);

                                // Runs inside the same transaction as the person insert, after it.
                                resultTb = await command.ExecuteNonQueryAsync();
                            }

                            // Commits only when every person row and every notification row was
                            // reported as inserted. For example, 5 people and 2 notifications need
                            // result 5 and resultTb 2; any shortfall rolls back both inserts.
                            if (result == lstDoiTuong.Count && resultTb == lstThongBao.Count)
                            {
                                transaction.Commit();
                                // Closed right after the commit, because the MongoDB write below
                                // does not use this connection.
                                connection.Close();

                                #region Update data audit to mongo
                                // Audit records are written after the commit, outside the Oracle
                                // transaction, so a MongoDB failure here cannot undo the saved
                                // rows. Such an exception is neither a DataException nor a
                                // DbException, so the catch filter skips it and it leaves the
                                // method with isSuccess still false.
                                var mongo = new MongoDbRepository<DATA_AUDIT>();
                                // lstLogs has one entry per input record, so it is empty only when
                                // the input list is empty.
                                if (lstLogs.Count > 0)
                                {
                                    // This is a synchronous call, so it blocks the async method
                                    // until MongoDB replies.
                                    mongo.Collection.InsertMany(lstLogs);
                                }
                                #endregion

                                isSuccess = true;
                            }
                            else
                            {
                                // Rolls back both inserts. The method then writes no audit records
                                // and returns an empty list.
                                transaction.Rollback();
                                isSuccess = false;
                                connection.Close();
                            }
                        }
                        catch (Exception ex) when (ex is DataException || ex is System.Data.Common.DbException)
                        {
                            // The filter catches only DataException and DbException, which
                            // includes OracleException. Any other exception skips this block, and
                            // the using block then disposes the transaction without a commit.
                            transaction.Rollback();
                            isSuccess = false;
                            // Only the exception message is logged, not its stack trace.
                            log.ErrorFormat("Có lỗi xảy ra. Chi tiết: {0}", ex.Message);
                            connection.Close();
                        }
                    }
                }
            }
            #endregion
        
            // On success the method returns the same entity instances that were inserted, carrying
            // their sequence IDs and facility IDs.
            if (isSuccess)
            {
                return lstDoiTuong;
            }
            // Returned after a rollback or a caught database error. An empty input instead commits
            // without inserting anything and returns the empty lstDoiTuong above.
            return new List<DOI_TUONG_2_COVID>();
        }
    }
}
