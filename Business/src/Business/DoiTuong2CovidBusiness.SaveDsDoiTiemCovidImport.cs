/*
 * Saves a batch of DoiTuongBO records as DOI_TUONG_2_COVID rows. Each record is matched to a
 * COSOTIEMCHUNG site by its province, district and commune IDs, and a THONG_BAO notice is queued
 * for a matched site that differs from the importing user's own. The matching happens in memory
 * first. Then one Oracle transaction runs an array-bound insert of all records, followed by an
 * array-bound insert of all notices, so each table costs one round trip. The transaction commits
 * only when both affected-row counts equal the list sizes, and a MongoDB DATA_AUDIT entry per
 * record is written after the commit.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Data;
using DAL;
using Model.TCMR;
using Business.CommonBusiness;
using Oracle.ManagedDataAccess.Client;
using System.Configuration;
using AutoMapper;
using DAL.Mongo;
using DATA_AUDIT = DAL.Mongo.DATA_AUDIT;

namespace Business.Business
{
    public partial class DoiTuong2CovidBusiness : GenericBussiness<DOI_TUONG_2_COVID>
    {

        /// <summary>
        /// Returns true only when both inserts affect exactly as many rows as were prepared and the
        /// transaction commits. Database errors caught below turn into false rather than an
        /// exception. Exceptions of any other type still reach the caller.
        /// </summary>
        public async Task<bool> SaveDsDoiTiemCovidImport(List<DoiTuongBO> lstDoiTuongBO,UserInfoBO userInfo)
        {
            // Stays false on every path except the commit branch, so a rollback or a caught
            // database error both return false without further assignment.
            bool isSuccess = false;
            // The inserts run on a fresh Oracle connection built from this configured string, not
            // on the context handed to the site business object, so they live in their own
            // transaction.
            string connectionString = ConfigurationManager.ConnectionStrings["DapperContext"].ConnectionString;
            // Only used to load the site list; it shares this object's context.
            CosotiemchungBusiness _cosotiemBuss = new CosotiemchungBusiness(context);
            // Loaded once for the whole batch, so the per-record lookup below is a dictionary hit
            // instead of a query per row.
            List<COSOTIEMCHUNG> lstCoso = _cosotiemBuss.GetAllCoSoXa();
            // Maps a site's location key to its COSO_ID. The key is the three IDs written out as
            // text and joined with no separator.
            Dictionary<string, decimal> diccoso = new Dictionary<string, decimal>();
            string code;
            foreach (var c in lstCoso)
            {
                // Example: TINH_ID 1, HUYEN_ID 2 and XA_ID 34 produce the key "1234". Records are
                // keyed the same way below, so both sides must keep this exact format for lookups
                // to match.
                code = c.TINH_ID.ToString() + c.HUYEN_ID.ToString() + c.XA_ID.ToString();
                // When two sites produce the same key, the first one in list order is kept and
                // later ones are ignored, since Add would throw on a duplicate key.
                if (!diccoso.ContainsKey(code))
                {
                    diccoso.Add(code, c.COSO_ID);
                }
            }
            // Notices and records are collected in separate lists because each list feeds its own
            // array-bound insert, with its own ArrayBindCount.
            List<THONG_BAO> lstThongBao = new List<THONG_BAO>();
            List<DOI_TUONG_2_COVID> lstDoiTuong = new List<DOI_TUONG_2_COVID>();
            // Indexed loop over the input; the output list keeps the input order, and each array
            // built from it later follows that same order.
            for (int i = 0; i < lstDoiTuongBO.Count; i++)
            {
                // The mapping from business object to entity, including any use of the user info,
                // happens in ConvertTo_DOI_TUONG_2_COVID; the rest of this method works only on
                // the returned entity.
                var dotuong = ConvertTo_DOI_TUONG_2_COVID(lstDoiTuongBO[i], userInfo);
                // Same concatenation as the site keys above, so a record whose three IDs equal a
                // site's three IDs finds that site.
                code = dotuong.TINH_ID.ToString() + dotuong.HUYEN_ID.ToString() + dotuong.XA_ID.ToString();
                // A record with no matching site is still saved below. Its CO_SO_ID is whatever
                // the conversion set, and it gets no notice.
                if (diccoso.ContainsKey(code))
                {
                    // The matched site overrides any CO_SO_ID the conversion produced.
                    dotuong.CO_SO_ID = diccoso[code];
                    // Notices go only to sites other than the importing user's own; a user without
                    // a site sends none.
                    if(userInfo.CoSoTiemID.HasValue && diccoso[code] != userInfo.CoSoTiemID)
                    {
                        // The sender is the user's site and the receiver is the record's matched
                        // site. The title is the sender's site name and the body carries the
                        // record's name and code. The notice starts with IS_ACTIVE 0, TRANG_THAI 0
                        // and IS_NEW 1.
                        lstThongBao.Add(new THONG_BAO()
                        {
                            IS_ACTIVE = 0,
                            LOAI_THONG_BAO = 8,
                            THOI_GIAN_GUI = DateTime.Now,
                            CO_SO_GUI = userInfo.CoSoTiemID.Value,
                            CO_SO_NHAN = (int)(dotuong.CO_SO_ID),
                            TIEU_DE = userInfo.TenCoSo,
                            NOI_DUNG = string.Format("đã tạo đối tượng {0}({1})", dotuong.HO_TEN, dotuong.MA_DOI_TUONG),
                            NGUOI_TAO = userInfo.UserID,
                            TRANG_THAI = 0,
                            IS_NEW = 1
                        });
                    }
                }
                // Added whether or not a site matched, so the insert count checked later equals
                // the input count.
                lstDoiTuong.Add(dotuong);
            }
            // Connection, command and transaction are nested in using blocks, so they are disposed
            // when the method leaves by any path, including an exception that the catch below does
            // not take.
            using (var connection = new OracleConnection(connectionString))
            {
                connection.Open();
                // A single command object is reused for both inserts; its parameters are cleared
                // between them.
                using (var command = connection.CreateCommand())
                {
                    // Both inserts share this transaction, so either the records and their notices
                    // are committed together or neither is.
                    using (var transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted))
                    {
                        // Assigned before any execute so that both statements run inside the
                        // transaction rather than outside it.
                        command.Transaction = transaction;
                        try
                        {
                            // These hold the affected-row totals returned by the two array
                            // executes. They stay 0 when their list is empty.
                            int result = 0;
                            int resultTb = 0;                            
                            // With an empty input no insert runs and result stays 0. That still
                            // equals the list count of 0 in the commit check, so an empty batch
                            // commits and returns true.
                            if (lstDoiTuong != null && lstDoiTuong.Count > 0)
                            {
                                // Each :NAME placeholder is filled from the parameter of the same
                                // name, without the colon, added below. A column added here needs
                                // both a placeholder and a parameter whose array has one element
                                // per record.
                                var sql = @"insert into DOI_TUONG_2_COVID (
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
                                        quoc_gia_id
                                    ) values 
                                    (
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
                                    :QUOC_GIA_ID
                                    )                                ";
                                // Plain SQL text, not a stored procedure, executed once for the
                                // whole array.
                                command.CommandText = sql;
                                command.CommandType = CommandType.Text;
                                // The parameters are added in a different order from the
                                // placeholders in the SQL. Binding by name is what lines them up,
                                // whereas positional binding would put values in the wrong
                                // columns.
                                command.BindByName = true;
                                // Array binding: each parameter's Value is an array of this
                                // length. One execute inserts one row per element, with element i
                                // of every array forming row i. Example: 3 records give arrays of
                                // length 3 and a single statement inserting 3 rows.
                                command.ArrayBindCount = lstDoiTuong.Count;
                                OracleParameter HO_TEN = new OracleParameter("HO_TEN", OracleDbType.NVarchar2, ParameterDirection.Input);
                                HO_TEN.IsNullable = false;
                                // Every parameter is projected from the same list in the same
                                // order, which keeps each row's values aligned across the arrays.
                                HO_TEN.Value = (from c in lstDoiTuong select c.HO_TEN).ToArray();
                                command.Parameters.Add(HO_TEN);
                                OracleParameter HO_TEN_EN = new OracleParameter("HO_TEN_EN", OracleDbType.NVarchar2, ParameterDirection.Input);
                                HO_TEN_EN.IsNullable = true;
                                HO_TEN_EN.Value = (from c in lstDoiTuong select c.HO_TEN_EN).ToArray();
                                command.Parameters.Add(HO_TEN_EN);
                                OracleParameter NGAY_SINH = new OracleParameter("NGAY_SINH", OracleDbType.Date, ParameterDirection.Input);
                                NGAY_SINH.IsNullable = true;
                                NGAY_SINH.Value = (from c in lstDoiTuong select c.NGAY_SINH).ToArray();
                                command.Parameters.Add(NGAY_SINH);
                                OracleParameter MA_DOI_TUONG = new OracleParameter("MA_DOI_TUONG", OracleDbType.Varchar2, ParameterDirection.Input);
                                MA_DOI_TUONG.IsNullable = true;
                                MA_DOI_TUONG.Value = (from c in lstDoiTuong select c.MA_DOI_TUONG).ToArray();
                                command.Parameters.Add(MA_DOI_TUONG);
                                OracleParameter SO_DIEN_THOAI = new OracleParameter("SO_DIEN_THOAI", OracleDbType.Varchar2, ParameterDirection.Input);
                                SO_DIEN_THOAI.IsNullable = true;
                                SO_DIEN_THOAI.Value = (from c in lstDoiTuong select c.SO_DIEN_THOAI).ToArray();
                                command.Parameters.Add(SO_DIEN_THOAI);
                                OracleParameter MA_DINH_DANH = new OracleParameter("MA_DINH_DANH", OracleDbType.NVarchar2, ParameterDirection.Input);
                                MA_DINH_DANH.IsNullable = true;
                                MA_DINH_DANH.Value = (from c in lstDoiTuong select c.MA_DINH_DANH).ToArray();
                                command.Parameters.Add(MA_DINH_DANH);
                                OracleParameter DAN_TOC_ID = new OracleParameter("DAN_TOC_ID", OracleDbType.Int16, ParameterDirection.Input);
                                DAN_TOC_ID.IsNullable = true;
                                // The OracleDbType chosen here, for example Int16 for DAN_TOC_ID
                                // and GIOI_TINH or Decimal for the registration IDs, is how the
                                // provider converts each array element. It must be able to hold
                                // every value in the list.
                                DAN_TOC_ID.Value = (from c in lstDoiTuong select c.DAN_TOC_ID).ToArray();
                                command.Parameters.Add(DAN_TOC_ID);
                                OracleParameter TINH_ID = new OracleParameter("TINH_ID", OracleDbType.Int32, ParameterDirection.Input);
                                TINH_ID.IsNullable = false;
                                // TINH_ID, HUYEN_ID and XA_ID are the same three values used for
                                // the site key above, now stored as the row's own location.
                                TINH_ID.Value = (from c in lstDoiTuong select c.TINH_ID).ToArray();
                                command.Parameters.Add(TINH_ID);
                                OracleParameter HUYEN_ID = new OracleParameter("HUYEN_ID", OracleDbType.Int32, ParameterDirection.Input);
                                HUYEN_ID.IsNullable = false;
                                HUYEN_ID.Value = (from c in lstDoiTuong select c.HUYEN_ID).ToArray();
                                command.Parameters.Add(HUYEN_ID);
                                OracleParameter XA_ID = new OracleParameter("XA_ID", OracleDbType.Int32, ParameterDirection.Input);
                                XA_ID.IsNullable = false;
                                XA_ID.Value = (from c in lstDoiTuong select c.XA_ID).ToArray();
                                command.Parameters.Add(XA_ID);
                                OracleParameter DIA_CHI = new OracleParameter("DIA_CHI", OracleDbType.NVarchar2, ParameterDirection.Input);
                                DIA_CHI.IsNullable = true;
                                DIA_CHI.Value = (from c in lstDoiTuong select c.DIA_CHI).ToArray();
                                command.Parameters.Add(DIA_CHI);
                                OracleParameter TINH_DANG_KY_ID = new OracleParameter("TINH_DANG_KY_ID", OracleDbType.Decimal, ParameterDirection.Input);
                                TINH_DANG_KY_ID.IsNullable = true;
                                TINH_DANG_KY_ID.Value = (from c in lstDoiTuong select c.TINH_DANG_KY_ID).ToArray();
                                command.Parameters.Add(TINH_DANG_KY_ID);
                                OracleParameter HUYEN_DANG_KY_ID = new OracleParameter("HUYEN_DANG_KY_ID", OracleDbType.Decimal, ParameterDirection.Input);
                                HUYEN_DANG_KY_ID.IsNullable = true;
                                HUYEN_DANG_KY_ID.Value = (from c in lstDoiTuong select c.HUYEN_DANG_KY_ID).ToArray();
                                command.Parameters.Add(HUYEN_DANG_KY_ID);
                                OracleParameter XA_DANG_KY_ID = new OracleParameter("XA_DANG_KY_ID", OracleDbType.Decimal, ParameterDirection.Input);
                                XA_DANG_KY_ID.IsNullable = true;
                                XA_DANG_KY_ID.Value = (from c in lstDoiTuong select c.XA_DANG_KY_ID).ToArray();
                                command.Parameters.Add(XA_DANG_KY_ID);
                                OracleParameter DIA_CHI_DANG_KY = new OracleParameter("DIA_CHI_DANG_KY", OracleDbType.NVarchar2, ParameterDirection.Input);
                                DIA_CHI_DANG_KY.IsNullable = true;
                                DIA_CHI_DANG_KY.Value = (from c in lstDoiTuong select c.DIA_CHI_DANG_KY).ToArray();
                                command.Parameters.Add(DIA_CHI_DANG_KY);
                                OracleParameter MA_DD_YTE = new OracleParameter("MA_DD_YTE", OracleDbType.NVarchar2, ParameterDirection.Input);
                                MA_DD_YTE.IsNullable = true;
                                MA_DD_YTE.Value = (from c in lstDoiTuong select c.MA_DD_YTE).ToArray();
                                command.Parameters.Add(MA_DD_YTE);
                                OracleParameter CO_SO_ID = new OracleParameter("CO_SO_ID", OracleDbType.Decimal, ParameterDirection.Input);
                                CO_SO_ID.IsNullable = true;
                                // Carries the site resolved from the dictionary, or the converted
                                // value for records that had no match.
                                CO_SO_ID.Value = (from c in lstDoiTuong select c.CO_SO_ID).ToArray();
                                command.Parameters.Add(CO_SO_ID);
                                OracleParameter GHI_CHU = new OracleParameter("GHI_CHU", OracleDbType.NVarchar2, ParameterDirection.Input);
                                GHI_CHU.IsNullable = true;
                                GHI_CHU.Value = (from c in lstDoiTuong select c.GHI_CHU).ToArray();
                                command.Parameters.Add(GHI_CHU);
                                OracleParameter GIOI_TINH = new OracleParameter("GIOI_TINH", OracleDbType.Int16, ParameterDirection.Input);
                                GIOI_TINH.IsNullable = true;
                                GIOI_TINH.Value = (from c in lstDoiTuong select c.GIOI_TINH).ToArray();
                                command.Parameters.Add(GIOI_TINH);
                                OracleParameter IS_ACTIVE = new OracleParameter("IS_ACTIVE", OracleDbType.Int16, ParameterDirection.Input);
                                IS_ACTIVE.IsNullable = true;
                                IS_ACTIVE.Value = (from c in lstDoiTuong select c.IS_ACTIVE).ToArray();
                                command.Parameters.Add(IS_ACTIVE);
                                OracleParameter NGAY_TAO = new OracleParameter("NGAY_TAO", OracleDbType.Date, ParameterDirection.Input);
                                NGAY_TAO.IsNullable = true;
                                // Creation date and creator come from the converted entity, not
                                // from this method.
                                NGAY_TAO.Value = (from c in lstDoiTuong select c.NGAY_TAO).ToArray();
                                command.Parameters.Add(NGAY_TAO);
                                OracleParameter NGUOI_TAO = new OracleParameter("NGUOI_TAO", OracleDbType.Decimal, ParameterDirection.Input);
                                NGUOI_TAO.IsNullable = true;
                                NGUOI_TAO.Value = (from c in lstDoiTuong select c.NGUOI_TAO).ToArray();
                                command.Parameters.Add(NGUOI_TAO);
                                OracleParameter MA_COSO_DUYET = new OracleParameter("MA_COSO_DUYET", OracleDbType.NVarchar2, ParameterDirection.Input);
                                MA_COSO_DUYET.IsNullable = true;
                                MA_COSO_DUYET.Value = (from c in lstDoiTuong select c.MA_COSO_DUYET).ToArray();
                                command.Parameters.Add(MA_COSO_DUYET);
                                OracleParameter THE_BHYT = new OracleParameter("THE_BHYT", OracleDbType.NVarchar2, ParameterDirection.Input);
                                THE_BHYT.IsNullable = true;
                                THE_BHYT.Value = (from c in lstDoiTuong select c.THE_BHYT).ToArray();
                                command.Parameters.Add(THE_BHYT);
                                OracleParameter NGHE_NGHIEP = new OracleParameter("NGHE_NGHIEP", OracleDbType.NVarchar2, ParameterDirection.Input);
                                NGHE_NGHIEP.IsNullable = true;
                                NGHE_NGHIEP.Value = (from c in lstDoiTuong select c.NGHE_NGHIEP).ToArray();
                                command.Parameters.Add(NGHE_NGHIEP);
                                OracleParameter NOI_CONG_TAC = new OracleParameter("NOI_CONG_TAC", OracleDbType.NVarchar2, ParameterDirection.Input);
                                NOI_CONG_TAC.IsNullable = true;
                                NOI_CONG_TAC.Value = (from c in lstDoiTuong select c.NOI_CONG_TAC).ToArray();
                                command.Parameters.Add(NOI_CONG_TAC);
                                OracleParameter NOI_QUAN_LY = new OracleParameter("NOI_QUAN_LY", OracleDbType.Decimal, ParameterDirection.Input);
                                NOI_QUAN_LY.IsNullable = true;
                                NOI_QUAN_LY.Value = (from c in lstDoiTuong select c.NOI_QUAN_LY).ToArray();
                                command.Parameters.Add(NOI_QUAN_LY);
                                OracleParameter DT_T_COVID = new OracleParameter("DT_T_COVID", OracleDbType.Decimal, ParameterDirection.Input);
                                DT_T_COVID.IsNullable = true;
                                DT_T_COVID.Value = (from c in lstDoiTuong select c.DT_T_COVID).ToArray();
                                command.Parameters.Add(DT_T_COVID);
                                OracleParameter EMAIL = new OracleParameter("EMAIL", OracleDbType.NVarchar2, ParameterDirection.Input);
                                EMAIL.IsNullable = true;
                                EMAIL.Value = (from c in lstDoiTuong select c.EMAIL).ToArray();
                                command.Parameters.Add(EMAIL);
                                OracleParameter QUOC_GIA_ID = new OracleParameter("QUOC_GIA_ID", OracleDbType.Decimal, ParameterDirection.Input);
                                QUOC_GIA_ID.IsNullable = true;
                                QUOC_GIA_ID.Value = (from c in lstDoiTuong select c.QUOC_GIA_ID).ToArray();
                                command.Parameters.Add(QUOC_GIA_ID);
                                // Returns the total rows affected across all array elements, which
                                // the commit check compares with the record count.
                                result = await command.ExecuteNonQueryAsync();
                            }
                            // Skipped when no record matched a site other than the user's own, or
                            // when the user has no site. In that case resultTb stays 0 and equals
                            // the empty notice count.
                            if (lstThongBao != null && lstThongBao.Count > 0)
                            {
                                // Same array-binding pattern as the record insert, here with
                                // lower-case names matching lower-case placeholders.
                                var sql = @"INSERT INTO thong_bao (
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
                                // Removes the record parameters from the shared command. Otherwise
                                // they would stay bound alongside the notice parameters and
                                // conflict with the new ArrayBindCount.
                                command.Parameters.Clear();
                                command.CommandText = sql;
                                command.CommandType = CommandType.Text;
                                command.BindByName = true;
                                // Must be reset to the notice count, because the command still
                                // holds the record count from the first insert.
                                command.ArrayBindCount = lstThongBao.Count;
                                // tieu_de
                                OracleParameter TIEU_DE = new OracleParameter("tieu_de", OracleDbType.Varchar2, ParameterDirection.Input);
                                TIEU_DE.IsNullable = true;
                                TIEU_DE.Value = (from c in lstThongBao select c.TIEU_DE).ToArray();
                                command.Parameters.Add(TIEU_DE);
                                // noi_dung
                                OracleParameter NOI_DUNG = new OracleParameter("noi_dung", OracleDbType.Varchar2, ParameterDirection.Input);
                                NOI_DUNG.IsNullable = false;
                                NOI_DUNG.Value = (from c in lstThongBao select c.NOI_DUNG).ToArray();
                                command.Parameters.Add(NOI_DUNG);
                                // Int32 here matches the int values produced by the cast when the
                                // notices were built.
                                OracleParameter CO_SO_GUI = new OracleParameter("co_so_gui", OracleDbType.Int32, ParameterDirection.Input);
                                CO_SO_GUI.IsNullable = false;
                                CO_SO_GUI.Value = (from c in lstThongBao select c.CO_SO_GUI).ToArray();
                                command.Parameters.Add(CO_SO_GUI);
                                OracleParameter CO_SO_NHAN = new OracleParameter("co_so_nhan", OracleDbType.Int32, ParameterDirection.Input);
                                CO_SO_NHAN.IsNullable = false;
                                CO_SO_NHAN.Value = (from c in lstThongBao select c.CO_SO_NHAN).ToArray();
                                command.Parameters.Add(CO_SO_NHAN);
                                OracleParameter LOAI_THONG_BAO = new OracleParameter("loai_thong_bao", OracleDbType.Int16, ParameterDirection.Input);
                                LOAI_THONG_BAO.IsNullable = false;
                                LOAI_THONG_BAO.Value = (from c in lstThongBao select c.LOAI_THONG_BAO).ToArray();
                                command.Parameters.Add(LOAI_THONG_BAO);
                                OracleParameter TRANG_THAI = new OracleParameter("trang_thai", OracleDbType.Int16, ParameterDirection.Input);
                                TRANG_THAI.IsNullable = true;
                                TRANG_THAI.Value = (from c in lstThongBao select c.TRANG_THAI).ToArray();
                                command.Parameters.Add(TRANG_THAI);
                                OracleParameter THOI_GIAN_GUI = new OracleParameter("thoi_gian_gui", OracleDbType.Date, ParameterDirection.Input);
                                THOI_GIAN_GUI.IsNullable = false;
                                // Every notice in one batch carries its own DateTime.Now taken
                                // while the list was built, not a single shared time stamp.
                                THOI_GIAN_GUI.Value = (from c in lstThongBao select c.THOI_GIAN_GUI).ToArray();
                                command.Parameters.Add(THOI_GIAN_GUI);
                                OracleParameter IS_ACTIVE = new OracleParameter("is_active", OracleDbType.Int16, ParameterDirection.Input);
                                IS_ACTIVE.IsNullable = true;
                                IS_ACTIVE.Value = (from c in lstThongBao select c.IS_ACTIVE).ToArray();
                                command.Parameters.Add(IS_ACTIVE);
                                // ACTION_URL is never set when the notices are built above, so
                                // every element is left at its default.
                                OracleParameter ACTION_URL = new OracleParameter("action_url", OracleDbType.Decimal, ParameterDirection.Input);
                                ACTION_URL.IsNullable = true;
                                ACTION_URL.Value = (from c in lstThongBao select c.ACTION_URL).ToArray();
                                command.Parameters.Add(ACTION_URL);
                                OracleParameter NGUOI_TAO = new OracleParameter("nguoi_tao", OracleDbType.Decimal, ParameterDirection.Input);
                                NGUOI_TAO.IsNullable = true;
                                NGUOI_TAO.Value = (from c in lstThongBao select c.NGUOI_TAO).ToArray();
                                command.Parameters.Add(NGUOI_TAO);
                                OracleParameter IS_NEW = new OracleParameter("is_new", OracleDbType.Int16, ParameterDirection.Input);
                                IS_NEW.IsNullable = true;
                                IS_NEW.Value = (from c in lstThongBao select c.IS_NEW).ToArray();
                                command.Parameters.Add(IS_NEW);
                                // Returns the notice row total, which must equal the notice count
                                // for the commit to happen.
                                resultTb = await command.ExecuteNonQueryAsync();
                            }
                            // Worked example: 5 records of which 2 matched other sites give result
                            // 5 and resultTb 2. The check 5 == 5 and 2 == 2 commits. Had either
                            // execute reported a different count, the whole batch, including the
                            // records, is rolled back.
                            if (result == lstDoiTuong.Count && resultTb == lstThongBao.Count)
                            {
                                // Committed before any audit work, so audit entries are only
                                // created for rows that are already stored. The audit step is not
                                // part of this transaction, so it cannot be rolled back with it.
                                transaction.Commit();
                                connection.Close();
                                // One audit entry per saved record, built only after the commit.
                                List<DATA_AUDIT> lst = new List<DATA_AUDIT>();
                                MongoDbRepository<DATA_AUDIT> _auditBuss = new MongoDbRepository<DATA_AUDIT>();
                                foreach (var dt in lstDoiTuong)
                                {
                                    // Marks a whole-row creation: the changed column is the full
                                    // row, OLD_VALUE is empty and NEW_VALUE marks a new record.
                                    // ROW_ID is MA_DOI_TUONG converted to a decimal.
                                    var au = new DATA_AUDIT
                                    {
                                        ROW_ID = Convert.ToDecimal(dt.MA_DOI_TUONG),
                                        CHANGED_BY_USER = userInfo.Username,
                                        CHANGED_BY_ORG = userInfo.TenCoSo,
                                        CHANGED_COLUMN = "Toàn bộ",
                                        CHANGED_COLUMN_DISPLAY_NAME = "Toàn bộ",
                                        CHANGED_DATE = DateTime.Now,
                                        CHANGED_TABLE = "DOI_TUONG_2_COVID",
                                        OLD_VALUE = "",
                                        NEW_VALUE = "Tạo mới",
                                    };
                                    lst.Add(au);
                                }
                                // The whole audit list is sent to the repository's collection in
                                // one InsertManyAsync call.
                                _auditBuss.Collection.InsertManyAsync(lst);
                                // Set after the commit and the audit call, so true means the
                                // Oracle rows were committed.
                                isSuccess = true;
                            }
                            else
                            {
                                // Reached when either row total differs from its list size;
                                // neither table keeps any row from this batch.
                                transaction.Rollback();
                                isSuccess = false;
                                connection.Close();
                            }
                        }
                        catch (Exception ex) when (ex is DataException || ex is System.Data.Common.DbException)
                        {
                            // Undoes both inserts, including a record insert that had already
                            // succeeded before a failing notice insert.
                            transaction.Rollback();
                            isSuccess = false;
                            // Only the exception message is logged, not the stack trace or the
                            // batch contents.
                            log.ErrorFormat("Có lỗi xảy ra. Chi tiết: {0}", ex.Message);
                            connection.Close();
                        }
                    }
                }
            }
            // Callers get false for a rollback or a caught database error, and true only after a
            // commit.
            return isSuccess;
        }


    }
}
