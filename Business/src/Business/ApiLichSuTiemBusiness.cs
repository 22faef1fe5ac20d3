/*
 * Reads and writes vaccination-dose records of LICH_SU_TIEM_2. Save goes through the generic
 * repository. The read methods run hand-written Oracle SQL through this.context.Database.SqlQuery,
 * with the subject or dose id bound as an OracleParameter. The two dose-history queries share one
 * shape: an inner SELECT joins each dose to its follow-up, reaction, catalogue, vaccine and
 * facility rows, groups per dose, reaction date and top-level reaction category, and aggregates
 * symptom text with LISTAGG. C# then copies each draft row into an output model and turns codes
 * into display values. The tablet variant returns symptoms as a JSON array string, which Json.NET
 * parses back.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Text;
using Oracle.ManagedDataAccess;
using DAL.Repository;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using Business.CommonBusiness.API;
using Newtonsoft.Json;
using AutoMapper;
using System.Data.Entity;

namespace Business.Business
{
    /// <summary>
    /// Typed business layer for LICH_SU_TIEM_2. The repository and context members used below are
    /// not declared here, so they come from the generic base class.
    /// </summary>
    public class ApiLichSuTiemBusiness : GenericBussiness<Model.TCMR.LICH_SU_TIEM_2>
    {
        /// <summary>
        /// The base is built with null, and the repository is then replaced by one over the given
        /// context, so Insert, Update and Save act on that context. The context argument defaults
        /// to null and is passed on unchanged.
        /// </summary>
        public ApiLichSuTiemBusiness(Model.TCMR.Entities context = null) : base(null)
        {
            this.repository = new GenericRepository<Model.TCMR.LICH_SU_TIEM_2>(context);
        }

        /// <summary>
        /// Chooses insert or update from the key alone. A LICH_SU_TIEM_ID of 0 marks a new record;
        /// any other value is treated as an existing row. repository.Save() runs after either
        /// branch, so each call ends by saving the pending change.
        /// </summary>
        public void Save(LICH_SU_TIEM_2 lst)
        {
            try
            {
                // A caller that puts a nonzero id on a record that does not exist yet is sent down
                // the Update path, not Insert.
                if (lst.LICH_SU_TIEM_ID ==0)
                {
                    repository.Insert(lst);
                }
                else
                {
                    repository.Update(lst);
                }
                repository.Save();

            }
            catch (Exception ex)
            {
                // Any failure in Insert, Update or Save reaches the caller as a new plain
                // Exception that carries only the original message text.
                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// Returns the visible dose history of one subject tracked in DOI_TUONG_THEO_DOI, newest
        /// dose first. A dose can appear on more than one row, because the grouping splits it per
        /// reaction date and per top-level reaction category. A caller that expects one row per
        /// LICH_SU_TIEM_ID has to merge or choose between them.
        /// </summary>
        public List<LichSuTiemVacxin> GetLichSuTiemVacXinByDoiTuongID(decimal DOI_TUONG_ID)
        {
            List<OracleParameter> lstParams = new List<OracleParameter>();
            // The SQL is assembled fragment by fragment, and the fragments end in a space so
            // adjacent keywords do not run together. Keep that trailing space when editing or
            // adding a fragment.
            StringBuilder builder = new StringBuilder();


            // The outer SELECT gives columns the lower-case names of LichSuTiemVacxinDraft,
            // because SqlQuery fills properties by matching column names. Dates are turned into
            // 'HH24:MI dd/MM/yyyy' strings here, so the draft receives text rather than DateTime
            // values.
            builder.Append("SELECT DATA.LICH_SU_TIEM_ID lich_su_tiem_id, ");
            builder.Append("  DATA.DOI_TUONG_ID doi_tuong_id, ");
            builder.Append("  DATA.VACXIN_ID vacxin_id, ");
            builder.Append("  DATA.TEN_VACXIN ten_vacxin, ");
            builder.Append("  DATA.KHANG_NGUYEN, ");
            builder.Append("  DATA.TRANG_THAI_MUI_TIEM trang_thai, ");
            builder.Append("  TO_CHAR(DATA.NGAY_TIEM, 'HH24:MI dd/MM/yyyy') ngay_tiem, ");
            builder.Append("  DATA.THU_TU_MUI_TIEM thu_tu_mui_tiem, ");
            builder.Append("  DATA.TENCOSO co_so_tiem_chung, ");
            builder.Append("  DATA.LOAI_CO_SO_TIEM loai_co_so_tiem, ");
            builder.Append("  DATA.DIA_DIEM_TIEM_KHAC dia_diem_tiem_khac, ");
            builder.Append("  DATA.SEO seo, ");
            builder.Append("  DATA.VGBSS_24H truoc_24h, ");
            builder.Append("  DATA.LO_VACXIN lo_vacxin, ");
            builder.Append("  TO_CHAR(DATA.NGAY_PHAN_UNG, 'HH24:MI dd/MM/yyyy') ngay_phan_ung, ");
            builder.Append("  DATA.LOAI_PHAN_UNG_ID loai_phan_ung_id, ");
            builder.Append("  DATA.TRIEU_CHUNG ket_qua ");
            builder.Append("FROM ");
            // The inner query does the joins and the aggregation. The outer ORDER BY uses the raw
            // NGAY_TIEM date from this subquery, not the formatted string, so the sort is
            // chronological.
            builder.Append("  (SELECT lst.LICH_SU_TIEM_ID, ");
            builder.Append("    lst.DOI_TUONG_ID, ");
            builder.Append("    vx.VACXIN_ID, ");
            builder.Append("    vx.TEN_VACXIN, ");
            builder.Append("    vx.KHANG_NGUYEN, ");
            builder.Append("    lst.TRANG_THAI_MUI_TIEM, ");
            builder.Append("    lst.NGAY_TIEM, ");
            builder.Append("    lst.THU_TU_MUI_TIEM, ");
            builder.Append("    cstc.TENCOSO, ");
            builder.Append("    lst.LOAI_CO_SO_TIEM, ");
            builder.Append("    lst.DIA_DIEM_TIEM_KHAC, ");
            builder.Append("    lst.SEO, ");
            builder.Append("    lst.VGBSS_24H, ");
            builder.Append("    lst.LO_VACXIN, ");
            builder.Append("    lspu.NGAY_PHAN_UNG, ");
            // Rolls reactions up to their top-level category. A catalogue row that has a parent
            // reports PHAN_UNG_CHA_ID; a root row reports its own id. This value is what the C#
            // side compares with Constants.LOAI_PHAN_UNG_ID, and it is repeated in GROUP BY.
            builder.Append("    CASE ");
            builder.Append("      WHEN pust.PHAN_UNG_CHA_ID IS NULL ");
            builder.Append("      THEN pust.PHAN_UNG_SAU_TIEM_ID ");
            builder.Append("      ELSE pust.PHAN_UNG_CHA_ID ");
            builder.Append("    END AS LOAI_PHAN_UNG_ID, ");
            // Joins one text per reaction with ', ', ordered by reaction id. Ids 14 and 7 use the
            // free text stored on the reaction record, id 4 uses its note, id 1 contributes no
            // description text, and every other id uses the catalogue description. Each piece is
            // cut to VARCHAR(200). Example: reactions 3 and 9 under one category on one date give
            // "desc3, desc9" on a single row.
            builder.Append("    LISTAGG(TO_CHAR( ");
            builder.Append("    CASE lspu.phan_ung_id ");
            builder.Append("      WHEN 1 ");
            builder.Append("      THEN '' ");
            builder.Append("      WHEN 14 ");
            builder.Append("      THEN CAST(lspu.PHAN_UNG_KHAC AS VARCHAR(200)) ");
            builder.Append("      WHEN 7 ");
            builder.Append("      THEN CAST(lspu.PHAN_UNG_KHAC AS VARCHAR(200)) ");
            builder.Append("      WHEN 4 ");
            builder.Append("      THEN CAST(lspu.GHI_CHU AS VARCHAR(200)) ");
            builder.Append("      ELSE CAST(pust.MO_TA AS   VARCHAR(200)) ");
            builder.Append("    END ), ', ') WITHIN GROUP ( ");
            builder.Append("  ORDER BY lspu.phan_ung_id) AS TRIEU_CHUNG ");
            // The dose must belong to a subject in DOI_TUONG_THEO_DOI and to a vaccine in
            // VACXIN_2, through inner joins. Follow-up, reaction, catalogue and facility are
            // optional left joins. Their IS_ACTIVE = 0 tests sit in ON rather than WHERE, so a
            // dose without active rows there is still returned, with nulls in those columns.
            builder.Append("  FROM LICH_SU_TIEM_2 lst ");
            builder.Append("  JOIN DOI_TUONG_THEO_DOI dt ");
            builder.Append("  ON lst.DOI_TUONG_ID = dt.DOI_TUONG_ID ");
            // The follow-up is matched on both the subject and KE_HOACH_TIEM_ID, so reactions
            // attach only to the dose from the same plan entry, not to every dose of the subject.
            builder.Append("  LEFT JOIN THEO_DOI_SAU_TIEM tdst ");
            builder.Append("  ON dt.DOI_TUONG_ID       = tdst.DOI_TUONG_ID ");
            builder.Append("  AND lst.DOI_TUONG_ID     = tdst.DOI_TUONG_ID ");
            builder.Append("  AND lst.KE_HOACH_TIEM_ID = tdst.KE_HOACH_TIEM_ID ");
            builder.Append("  AND tdst.IS_ACTIVE       = 0 ");
            builder.Append("  LEFT JOIN LICH_SU_PHAN_UNG_SAU_TIEM lspu ");
            builder.Append("  ON tdst.THEO_DOI_SAU_TIEM_ID = lspu.THEO_DOI_SAU_TIEM_ID ");
            builder.Append("  AND lspu.IS_ACTIVE           = 0 ");
            builder.Append("  LEFT JOIN PHAN_UNG_SAU_TIEM pust ");
            builder.Append("  ON lspu.PHAN_UNG_ID = pust.PHAN_UNG_SAU_TIEM_ID ");
            builder.Append("  AND pust.IS_ACTIVE  = 0 ");
            builder.Append("  JOIN VACXIN_2 vx ");
            builder.Append("  ON lst.VACXIN_ID = vx.VACXIN_ID ");
            builder.Append("  LEFT JOIN COSOTIEMCHUNG cstc ");
            builder.Append("  ON lst.CO_SO_ID              = cstc.COSO_ID ");
            builder.Append("  AND cstc.IS_ACTIVE           = 0 ");
            // Dose, subject and vaccine rows are kept only when IS_ACTIVE = 0. Doses with
            // TRANG_THAI_MUI_TIEM = 1 are dropped. Because != is never true against NULL, doses
            // with a null status are dropped too.
            builder.Append("  WHERE lst.IS_ACTIVE          = 0 ");
            builder.Append("  AND dt.IS_ACTIVE             = 0 ");
            builder.Append("  AND vx.IS_ACTIVE             = 0 ");
            builder.Append("  AND lst.TRANG_THAI_MUI_TIEM != 1 ");
            builder.Append("  AND dt.DOI_TUONG_ID          = :pDOI_TUONG_ID ");
            // GROUP BY must list every non-aggregated column of the inner SELECT, including the
            // same CASE expression, or Oracle rejects the query. Adding a per-reaction column here
            // would split one category's symptoms into several rows.
            builder.Append("  GROUP BY lst.LICH_SU_TIEM_ID, ");
            builder.Append("    lst.DOI_TUONG_ID, ");
            builder.Append("    vx.VACXIN_ID, ");
            builder.Append("    vx.TEN_VACXIN, ");
            builder.Append("    vx.KHANG_NGUYEN, ");
            builder.Append("    lst.TRANG_THAI_MUI_TIEM, ");
            builder.Append("    lst.NGAY_TIEM, ");
            builder.Append("    lst.THU_TU_MUI_TIEM, ");
            builder.Append("    cstc.TENCOSO, ");
            builder.Append("    lst.LOAI_CO_SO_TIEM, ");
            builder.Append("    lst.DIA_DIEM_TIEM_KHAC, ");
            builder.Append("    lst.SEO, ");
            builder.Append("    lst.VGBSS_24H, ");
            builder.Append("    lst.LO_VACXIN, ");
            builder.Append("    lspu.NGAY_PHAN_UNG, ");
            builder.Append("    CASE ");
            builder.Append("      WHEN pust.PHAN_UNG_CHA_ID IS NULL ");
            builder.Append("      THEN pust.PHAN_UNG_SAU_TIEM_ID ");
            builder.Append("      ELSE pust.PHAN_UNG_CHA_ID ");
            builder.Append("    END ");
            builder.Append("  ) DATA ");
            // Newest dose first. Rows belonging to the same dose share NGAY_TIEM, so their order
            // relative to each other is not fixed.
            builder.Append("ORDER BY DATA.NGAY_TIEM DESC");

            // The parameter name matches the :pDOI_TUONG_ID placeholder in the query text.
            lstParams.Add(new OracleParameter("pDOI_TUONG_ID", DOI_TUONG_ID));



            // SqlQuery maps each result row to a LichSuTiemVacxinDraft by column name, and ToList
            // runs the query immediately.
            List<LichSuTiemVacxinDraft> draft = this.context.Database.SqlQuery<LichSuTiemVacxinDraft>(builder.ToString(), lstParams.ToArray()).ToList();

            List<LichSuTiemVacxin> model = new List<LichSuTiemVacxin>();
            
            // Draft rows map one to one onto output rows, in the order the query returned them.
            foreach(var item in draft)
            {

                LichSuTiemVacxin temp = new LichSuTiemVacxin();
                temp.lich_su_tiem_id = item.lich_su_tiem_id;
                temp.doi_tuong_id = item.doi_tuong_id;
                temp.vacxin_id = item.vacxin_id;
                temp.ten_vacxin = item.ten_vacxin;
                temp.khang_nguyen = item.khang_nguyen;
                temp.trang_thai = item.trang_thai;
                temp.ngay_tiem = item.ngay_tiem;
                temp.thu_tu_mui_tiem = item.thu_tu_mui_tiem;
                // For COSO_CU_TRU doses, the displayed place is the free-text DIA_DIEM_TIEM_KHAC.
                // Otherwise it is the facility name from COSOTIEMCHUNG, which is null when no
                // active facility matched. Example: a COSO_CU_TRU dose shows its free text even if
                // CO_SO_ID also points at a facility.
                if (item.loai_co_so_tiem == (int)Constants.LOAI_COSO_TIEM.COSO_CU_TRU)
                {
                    temp.co_so_tiem_chung = item.dia_diem_tiem_khac;
                }
                else
                {
                    temp.co_so_tiem_chung = item.co_so_tiem_chung;
                }
                temp.seo = item.seo;
                temp.truoc_24h = item.truoc_24h;
                temp.lo_vacxin = item.lo_vacxin;
                // A reaction object is created for every dose, even one without reaction rows, so
                // phan_ung_sau_tiem is never null in this output; only its fields may be.
                temp.phan_ung_sau_tiem = new PhanUngSauTiem();
                //Loại phản ứng
                if (item.loai_phan_ung_id == (int)Constants.LOAI_PHAN_UNG_ID.KO_CO_PHAN_UNG)
                {
                    // The four categories tested here map to fixed display labels. Any other
                    // category value leaves loai_phan_ung unset, while the reaction date and
                    // symptom text are still copied below.
                    temp.phan_ung_sau_tiem.loai_phan_ung = "Không có phản ứng";
                }
                else if (item.loai_phan_ung_id == (int)Constants.LOAI_PHAN_UNG_ID.PHAN_UNG_KHONG_NGHIEM_TRONG_TAI_TRAM)
                {
                    temp.phan_ung_sau_tiem.loai_phan_ung = "Phản ứng thông thường";
                }
                else if (item.loai_phan_ung_id == (int)Constants.LOAI_PHAN_UNG_ID.PHAN_UNG_KHONG_NGHIEM_TRONG_TAI_BENH_VIEN)
                {
                    temp.phan_ung_sau_tiem.loai_phan_ung = "Tai biến nặng";
                }
                else if (item.loai_phan_ung_id == (int)Constants.LOAI_PHAN_UNG_ID.PHAN_UNG_KHAC)
                {
                    temp.phan_ung_sau_tiem.loai_phan_ung = "Phản ứng khác";
                }
                temp.phan_ung_sau_tiem.ngay_phan_ung = item.ngay_phan_ung;
                // ket_qua receives the whole comma-joined symptom string from the query,
                // unchanged.
                temp.phan_ung_sau_tiem.ket_qua = item.ket_qua;

                model.Add(temp);
            };
           

            return model;
        }

        /// <summary>
        /// Builds the richer history the tablet model needs. The dose filters are those of
        /// GetLichSuTiemVacXinByDoiTuongID, but the subject is matched directly on LICH_SU_TIEM_2
        /// with no DOI_TUONG_THEO_DOI row required. Doses come oldest first, and treatment data
        /// from XU_TRI_SAU_TIEM is added. Reaction details are split into typed sub-objects per
        /// top-level category instead of one label and one text.
        /// </summary>
        public List<LichSuTiemVacxinTablet> GetLichSuTiemVacXinByDoiTuongIDTablet(decimal DOI_TUONG_ID)
        {
            List<OracleParameter> lstParams = new List<OracleParameter>();
            StringBuilder builder = new StringBuilder();

            builder.Append("SELECT DATA.LICH_SU_TIEM_ID lich_su_tiem_id, ");
            builder.Append("  DATA.DOI_TUONG_ID doi_tuong_id, ");
            builder.Append("  DATA.VACXIN_ID vacxin_id, ");
            builder.Append("  DATA.TEN_VACXIN ten_vacxin, ");
            builder.Append("  DATA.TRANG_THAI_MUI_TIEM trang_thai, ");
            builder.Append("  TO_CHAR(DATA.NGAY_TIEM, 'HH24:MI dd/MM/yyyy') ngay_tiem, ");
            builder.Append("  DATA.THU_TU_MUI_TIEM thu_tu_mui_tiem, ");
            // The facility id is returned as well as its name, so the tablet model can carry
            // co_so_id.
            builder.Append("  DATA.COSO_ID co_so_id, ");
            builder.Append("  DATA.TENCOSO co_so_tiem_chung, ");
            builder.Append("  DATA.LOAI_CO_SO_TIEM loai_co_so_tiem, ");
            builder.Append("  DATA.DIA_DIEM_TIEM_KHAC dia_diem_tiem_khac, ");
            builder.Append("  DATA.SEO seo, ");
            builder.Append("  DATA.VGBSS_24H truoc_24h, ");
            builder.Append("  DATA.LO_VACXIN lo_vacxin, ");
            // The reaction date is formatted day first ('dd/MM/yyyy HH24:MI'), unlike the dose
            // date above, and the death date below keeps only the date.
            builder.Append("  TO_CHAR(DATA.NGAY_PHAN_UNG, 'dd/MM/yyyy HH24:MI') ngay_phan_ung, ");
            builder.Append("  DATA.LOAI_PHAN_UNG_ID loai_phan_ung, ");
            builder.Append("  DATA.TRIEU_CHUNG ID_TRIEU_CHUNG, ");
            builder.Append("  DATA.PHAN_UNG_KHAC ket_qua_khac, ");
            builder.Append("  DATA.TIEN_SU tien_su_benh_tat, ");
            builder.Append("  DATA.CACH_XU_TRI cach_xu_tri, ");
            builder.Append("  DATA.TINH_TRANG tinh_trang_hien_tai, ");
            builder.Append("  DATA.MO_TA_TINH_TRANG ghi_chu_tinh_trang_hien_tai, ");
            builder.Append("  TO_CHAR(DATA.NGAY_TU_VONG, 'dd/MM/yyyy') ngay_tu_vong, ");
            builder.Append("  DATA.GHI_CHU ghi_chu ");
            builder.Append("FROM ");
            builder.Append("  (SELECT lst.LICH_SU_TIEM_ID, ");
            builder.Append("    lst.DOI_TUONG_ID, ");
            builder.Append("    vx.VACXIN_ID, ");
            builder.Append("    vx.TEN_VACXIN, ");
            builder.Append("    lst.TRANG_THAI_MUI_TIEM, ");
            builder.Append("    lst.NGAY_TIEM, ");
            builder.Append("    lst.THU_TU_MUI_TIEM, ");
            builder.Append("    cstc.COSO_ID, ");
            builder.Append("    cstc.TENCOSO, ");
            builder.Append("    lst.LOAI_CO_SO_TIEM, ");
            builder.Append("    lst.DIA_DIEM_TIEM_KHAC, ");
            builder.Append("    lst.SEO, ");
            builder.Append("    lst.VGBSS_24H, ");
            builder.Append("    lst.LO_VACXIN, ");
            builder.Append("    lspu.NGAY_PHAN_UNG, ");
            builder.Append("    CASE ");
            builder.Append("      WHEN pust.PHAN_UNG_CHA_ID IS NULL ");
            builder.Append("      THEN pust.PHAN_UNG_SAU_TIEM_ID ");
            builder.Append("      ELSE pust.PHAN_UNG_CHA_ID ");
            builder.Append("    END AS LOAI_PHAN_UNG_ID, ");
            // TRIEU_CHUNG is built in SQL as JSON array text: '[' then objects joined with ','
            // then ']'. Each object holds string-valued PHAN_UNG_ID and MO_TA_PHAN_UNG fields,
            // matching what List<TRIEU_CHUNG_OBJ> is deserialized from later. Example: reactions 3
            // and 9 with descriptions a and b give [{"PHAN_UNG_ID":"3",
            // "MO_TA_PHAN_UNG":"a"},{"PHAN_UNG_ID":"9", "MO_TA_PHAN_UNG":"b"}].
            builder.Append("    '[' ");
            builder.Append("    || LISTAGG(TO_CHAR( ");
            builder.Append("    CASE lspu.phan_ung_id ");
            builder.Append("      WHEN 1 ");
            builder.Append("      THEN '' ");
            // For id 4 the description comes from the recorded note (GHI_CHU) rather than the
            // catalogue text. Every description is cut to VARCHAR(200) and escaped for JSON.
            builder.Append("      WHEN 4 ");
            builder.Append("      THEN ('{\"PHAN_UNG_ID\":\"' ");
            builder.Append("        || lspu.phan_ung_id ");
            builder.Append("        ||'\", \"MO_TA_PHAN_UNG\":\"' ");
            // The order of the two REPLACE calls matters. Backslashes (CHR(92)) are doubled first,
            // and then each double quote gets a backslash in front. The other order would double
            // the backslashes just added. Example: a"b\c becomes a\"b\\c, which Json.NET reads
            // back as a"b\c.
            builder.Append("        || REPLACE(REPLACE(CAST(lspu.GHI_CHU AS VARCHAR(200)), CHR(92), CHR(92) || CHR(92)), '\"', CHR(92) || '\"') ");
            builder.Append("        || '\"}') ");
            builder.Append("      ELSE ('{\"PHAN_UNG_ID\":\"' ");
            builder.Append("        || lspu.phan_ung_id ");
            builder.Append("        ||'\", \"MO_TA_PHAN_UNG\":\"' ");
            builder.Append("        || REPLACE(REPLACE(CAST(pust.MO_TA AS VARCHAR(200)), CHR(92), CHR(92) || CHR(92)), '\"', CHR(92) || '\"') ");
            builder.Append("        || '\"}') ");
            builder.Append("    END ), ',') WITHIN GROUP ( ");
            builder.Append("  ORDER BY lspu.phan_ung_id) ");
            builder.Append("    || ']' AS TRIEU_CHUNG, ");
            // The free-text reactions of the group are gathered separately, joined with ';' and
            // sorted by the text itself. They come back as ket_qua_khac.
            builder.Append("    LISTAGG(TO_CHAR(lspu.PHAN_UNG_KHAC), ';') WITHIN GROUP ( ");
            builder.Append("  ORDER BY lspu.PHAN_UNG_KHAC) AS PHAN_UNG_KHAC, ");
            // Treatment columns come from the follow-up's XU_TRI_SAU_TIEM row. CACH_XU_TRI is
            // parsed on the C# side as a JSON array of CachXuTriBO items.
            builder.Append("    xtst.TIEN_SU, ");
            builder.Append("    xtst.CACH_XU_TRI, ");
            builder.Append("    xtst.TINH_TRANG, ");
            builder.Append("    xtst.MO_TA_TINH_TRANG, ");
            builder.Append("    xtst.NGAY_TU_VONG, ");
            builder.Append("    lspu.GHI_CHU ");
            // There is no DOI_TUONG_THEO_DOI join in this query, so the follow-up is matched on
            // the dose's subject and plan entry alone.
            builder.Append("  FROM LICH_SU_TIEM_2 lst ");
            builder.Append("  LEFT JOIN THEO_DOI_SAU_TIEM tdst ");
            builder.Append("  ON lst.DOI_TUONG_ID      = tdst.DOI_TUONG_ID ");
            builder.Append("  AND lst.KE_HOACH_TIEM_ID = tdst.KE_HOACH_TIEM_ID ");
            builder.Append("  AND tdst.IS_ACTIVE       = 0 ");
            builder.Append("  LEFT JOIN LICH_SU_PHAN_UNG_SAU_TIEM lspu ");
            builder.Append("  ON tdst.THEO_DOI_SAU_TIEM_ID = lspu.THEO_DOI_SAU_TIEM_ID ");
            builder.Append("  AND lspu.IS_ACTIVE           = 0 ");
            builder.Append("  LEFT JOIN PHAN_UNG_SAU_TIEM pust ");
            builder.Append("  ON lspu.PHAN_UNG_ID = pust.PHAN_UNG_SAU_TIEM_ID ");
            builder.Append("  AND pust.IS_ACTIVE  = 0 ");
            builder.Append("  JOIN VACXIN_2 vx ");
            builder.Append("  ON lst.VACXIN_ID = vx.VACXIN_ID ");
            builder.Append("  AND vx.IS_ACTIVE = 0 ");
            builder.Append("  LEFT JOIN COSOTIEMCHUNG cstc ");
            builder.Append("  ON lst.CO_SO_ID    = cstc.COSO_ID ");
            builder.Append("  AND cstc.IS_ACTIVE = 0 ");
            // Treatment is optional. Because its columns are grouped on, a follow-up with several
            // active XU_TRI_SAU_TIEM rows yields one output row per treatment row.
            builder.Append("  LEFT JOIN XU_TRI_SAU_TIEM xtst ");
            builder.Append("  ON xtst.THEO_DOI_SAU_TIEM_ID = tdst.THEO_DOI_SAU_TIEM_ID ");
            builder.Append("  AND xtst.IS_ACTIVE           = 0 ");
            builder.Append("  WHERE lst.IS_ACTIVE          = 0 ");
            builder.Append("  AND vx.IS_ACTIVE             = 0 ");
            builder.Append("  AND lst.TRANG_THAI_MUI_TIEM != 1 ");
            builder.Append("  AND lst.DOI_TUONG_ID         = :pDOI_TUONG_ID ");
            // GROUP BY repeats the non-aggregated SELECT columns, now including the treatment
            // fields and lspu.GHI_CHU. GHI_CHU belongs to each reaction record, so reactions with
            // different notes fall into separate rows even within one category and date.
            builder.Append("  GROUP BY lst.LICH_SU_TIEM_ID, ");
            builder.Append("    lst.DOI_TUONG_ID, ");
            builder.Append("    vx.VACXIN_ID, ");
            builder.Append("    vx.TEN_VACXIN, ");
            builder.Append("    lst.TRANG_THAI_MUI_TIEM, ");
            builder.Append("    lst.NGAY_TIEM, ");
            builder.Append("    lst.THU_TU_MUI_TIEM, ");
            builder.Append("    cstc.COSO_ID, ");
            builder.Append("    cstc.TENCOSO, ");
            builder.Append("    lst.LOAI_CO_SO_TIEM, ");
            builder.Append("    lst.DIA_DIEM_TIEM_KHAC, ");
            builder.Append("    lst.SEO, ");
            builder.Append("    lst.VGBSS_24H, ");
            builder.Append("    lst.LO_VACXIN, ");
            builder.Append("    lspu.NGAY_PHAN_UNG, ");
            builder.Append("    CASE ");
            builder.Append("      WHEN pust.PHAN_UNG_CHA_ID IS NULL ");
            builder.Append("      THEN pust.PHAN_UNG_SAU_TIEM_ID ");
            builder.Append("      ELSE pust.PHAN_UNG_CHA_ID ");
            builder.Append("    END, ");
            builder.Append("    xtst.TIEN_SU, ");
            builder.Append("    xtst.CACH_XU_TRI, ");
            builder.Append("    xtst.TINH_TRANG, ");
            builder.Append("    xtst.MO_TA_TINH_TRANG, ");
            builder.Append("    xtst.NGAY_TU_VONG, ");
            builder.Append("    lspu.GHI_CHU ");
            builder.Append("  ) DATA ");
            // Oldest dose first. This is the opposite of the non-tablet history list.
            builder.Append("ORDER BY DATA.NGAY_TIEM ASC");


            // The parameter name matches the :pDOI_TUONG_ID placeholder in the query text.
            lstParams.Add(new OracleParameter("pDOI_TUONG_ID", DOI_TUONG_ID));



            // Rows map to LichSuTiemVacxinTabletDraft by column name. The JSON symptom array
            // arrives under the alias ID_TRIEU_CHUNG, and treatment JSON under cach_xu_tri.
            List<LichSuTiemVacxinTabletDraft> draft = this.context.Database.SqlQuery<LichSuTiemVacxinTabletDraft>(builder.ToString(), lstParams.ToArray()).ToList();

            // Lookup from NOIXUTRIID to a display name for the place of treatment. It is rebuilt
            // on every call and covers keys 1 to 6 only.
            Dictionary<int, string> noi_xu_tri = new Dictionary<int, string>();
            noi_xu_tri.Add(1, "Tại nhà");
            noi_xu_tri.Add(2, "Trạm y tế");
            noi_xu_tri.Add(3, "Bệnh viện tuyến huyện");
            noi_xu_tri.Add(4, "Bệnh viện tuyến tỉnh, trung ương");
            noi_xu_tri.Add(5, "Y tế tư nhân");
            noi_xu_tri.Add(6, "Khác");

            List<LichSuTiemVacxinTablet> model = new List<LichSuTiemVacxinTablet>();

            // Draft rows map one to one onto output rows, keeping the ascending date order of the
            // query.
            foreach (var item in draft)
            {

                LichSuTiemVacxinTablet temp = new LichSuTiemVacxinTablet();
                temp.lich_su_tiem_id = item.lich_su_tiem_id;
                temp.doi_tuong_id = item.doi_tuong_id;                
                temp.vacxin_id = item.vacxin_id;
                temp.ten_vacxin = item.ten_vacxin;
                temp.trang_thai = item.trang_thai;
                temp.ngay_tiem = item.ngay_tiem;
                temp.thu_tu_mui_tiem = item.thu_tu_mui_tiem;
                temp.co_so_id = item.co_so_id;
                temp.loai_co_so_tiem = item.loai_co_so_tiem;

                // Only one of the two place fields is filled: the free-text place for COSO_CU_TRU
                // doses, the facility name otherwise. The other field stays at its default.
                // loai_co_so_tiem is copied so the client can tell which field to read.
                if (item.loai_co_so_tiem == (int)Constants.LOAI_COSO_TIEM.COSO_CU_TRU)
                {
                    temp.dia_diem_tiem_khac = item.dia_diem_tiem_khac;
                }
                else
                {
                    temp.co_so_tiem_chung = item.co_so_tiem_chung;
                }
                temp.seo = item.seo;
                temp.truoc_24h = item.truoc_24h;
                temp.lo_vacxin = item.lo_vacxin;

                PhanUngSauTiemTablet phanung = new PhanUngSauTiemTablet();
                // The raw category id is kept, and at most one of phan_ung_thong_thuong,
                // phan_ung_nang and phan_ung_khac is filled. KO_CO_PHAN_UNG and any category not
                // listed here leave all three unset.
                phanung.loai_phan_ung = item.loai_phan_ung;
                if (item.loai_phan_ung == (int)Constants.LOAI_PHAN_UNG_ID.PHAN_UNG_KHONG_NGHIEM_TRONG_TAI_TRAM)
                {
                    PhanUngThongThuong t = new PhanUngThongThuong();
                    t.ngay_phan_ung = item.ngay_phan_ung;
                    t.ket_qua_khac = item.ket_qua_khac;
                    t.ket_qua = new List<KetQuaPhanUng>();
                    // id_trieu_chung holds the JSON array built by the query. Each element becomes
                    // a KetQuaPhanUng, with the reaction id as its code and the description as its
                    // name.
                    List<TRIEU_CHUNG_OBJ> objt = JsonConvert.DeserializeObject<List<TRIEU_CHUNG_OBJ>>(item.id_trieu_chung);
                    foreach (var d in objt)
                    {
                        KetQuaPhanUng kqt = new KetQuaPhanUng();
                        kqt.ma_ket_qua = d.PHAN_UNG_ID;
                        kqt.ten_ket_qua = d.MO_TA_PHAN_UNG;
                        t.ket_qua.Add(kqt);
                    }
                    phanung.phan_ung_thong_thuong = t;
                }
                else if (item.loai_phan_ung == (int)Constants.LOAI_PHAN_UNG_ID.PHAN_UNG_KHONG_NGHIEM_TRONG_TAI_BENH_VIEN)
                {
                    PhanUngNang pun = new PhanUngNang();
                    pun.ngay_phan_ung = item.ngay_phan_ung;
                    pun.ket_qua_khac = item.ket_qua_khac;
                    pun.tien_su_benh_tat = item.tien_su_benh_tat;
                    pun.tinh_trang_hien_tai = item.tinh_trang_hien_tai;
                    // Fields depend on the health status: the death date only for TU_VONG, the
                    // status note only for THEO_DOI. Any other status carries neither field.
                    if (item.tinh_trang_hien_tai == (int)Constants.TINH_TRANG_SK.TU_VONG)
                    {
                        pun.ngay_tu_vong = item.ngay_tu_vong;
                    }
                    else if (item.tinh_trang_hien_tai == (int)Constants.TINH_TRANG_SK.THEO_DOI)
                    {
                        pun.ghi_chu_tinh_trang_hien_tai = item.ghi_chu_tinh_trang_hien_tai;
                    }

                    // A non-empty CACH_XU_TRI sets xu_tri_sau_tiem to 1 and lists each place of
                    // treatment. A null or empty value sets it to 0 and leaves noi_xu_tri null.
                    if (!string.IsNullOrEmpty(item.cach_xu_tri))
                    {
                        pun.xu_tri_sau_tiem = (short)1;
                        pun.noi_xu_tri = new List<NoiXuTri>();
                        List<CachXuTriBO> objnxt = JsonConvert.DeserializeObject<List<CachXuTriBO>>(item.cach_xu_tri);
                        foreach (var d in objnxt)
                        {
                            NoiXuTri nxt = new NoiXuTri();
                            // NOIXUTRIID arrives as a string and is parsed twice: to Int16 for the
                            // id and to Int32 for the lookup. A non-numeric value throws
                            // FormatException, and a number outside 1 to 6 throws
                            // KeyNotFoundException, which fails the whole call. Example: "3" gives
                            // noi_xu_tri_id 3 and the name stored under key 3.
                            nxt.noi_xu_tri_id = Int16.Parse(d.NOIXUTRIID);
                            nxt.cach_xu_tri = d.CACHXUTRI;
                            nxt.ten_noi_xu_tri = noi_xu_tri[Int32.Parse(d.NOIXUTRIID)];
                            pun.noi_xu_tri.Add(nxt);
                        }
                    }
                    else
                    {
                        pun.xu_tri_sau_tiem = (short)0;
                    }
                    // Heavy reactions also carry the symptom list, parsed from the same JSON array
                    // format as the ordinary case.
                    List<TRIEU_CHUNG_OBJ> obj = JsonConvert.DeserializeObject<List<TRIEU_CHUNG_OBJ>>(item.id_trieu_chung);
                    pun.ket_qua = new List<KetQuaPhanUng>();

                    foreach (var d in obj)
                    {
                        KetQuaPhanUng kq = new KetQuaPhanUng();
                        kq.ma_ket_qua = d.PHAN_UNG_ID;
                        kq.ten_ket_qua = d.MO_TA_PHAN_UNG;
                        pun.ket_qua.Add(kq);
                    }
                    phanung.phan_ung_nang = pun;
                }
                else if (item.loai_phan_ung == (int)Constants.LOAI_PHAN_UNG_ID.PHAN_UNG_KHAC)
                {
                    // For the other-reaction category, only the reaction date and the reaction
                    // note GHI_CHU are passed on. The symptom JSON and the free text are not used.
                    PhanUngKhac pu = new PhanUngKhac();
                    pu.ngay_phan_ung = item.ngay_phan_ung;
                    pu.ghi_chu = item.ghi_chu;
                    phanung.phan_ung_khac = pu;

                }
                temp.phan_ung_sau_tiem = phanung;
                model.Add(temp);
            };


            return model;
        }

        /// <summary>
        /// Lists a subject's antigen doses against the reduced schedule. There is one row per
        /// scheduled dose, filled from a recorded dose where one matches, plus rows for recorded
        /// doses that the schedule does not contain. Results go straight from SqlQuery into
        /// LichSuTiemKhangNguyen, with no mapping step.
        /// </summary>
        public List<LichSuTiemKhangNguyen> GetLichSuTiemKhangNguyen(decimal DOI_TUONG_ID)
        {
            try
            {
                // The CTE lst collects the subject's recorded antigen doses whose LICH_SU_TIEM_2
                // dose is active. The first branch pairs the subject's doi_tuong_2 row with every
                // schedule row and left-joins lst on antigen and dose number (stt = thu_tu). NVL2
                // keeps a recorded status, or puts 1 with a null date where nothing matched. The
                // second branch adds recorded doses missing from the schedule, with status 2, for
                // an active doi_tuong_2 row only.
                string sql = @"--- lay ra cac mui tiem theo phac do
                                WITH lst AS
                                  (SELECT lstkn.LICH_SU_TIEM_ID,
                                  lstkn.doi_tuong_id,
                                    lstkn.khang_nguyen_id,
                                    lstkn.stt,
                                    l.trang_thai_mui_tiem AS trang_thai,
                                    lstkn.ngay_tiem
                                  FROM lich_su_tiem_khang_nguyen lstkn
                                  JOIN lich_su_tiem_2 l
                                  ON lstkn.lich_su_tiem_id = l.lich_su_tiem_id
                                  WHERE l.is_active        = 0
                                  AND l.doi_tuong_id       = :pDOI_TUONG_ID1
                                  AND lstkn.doi_tuong_id   = :pDOI_TUONG_ID2
                                  )
                                SELECT lst.LICH_SU_TIEM_ID, d.doi_tuong_id AS doi_tuong_id,
                                  d.khang_nguyen_id,
                                  d.ten_khang_nguyen,
                                  d.thu_tu                                     AS thu_tu_mui_tiem,
                                  NVL2(lst.trang_thai,lst.trang_thai, 1)       AS trang_thai,
                                  TO_CHAR(lst.ngay_tiem, 'HH24:MI dd/MM/yyyy') AS ngay_tiem,
                                  d.thu_tu_hien_thi
                                FROM
                                  (SELECT doi_tuong_2_id AS doi_tuong_id,
                                    p.khang_nguyen_id,
                                    k.tenkhangnguyen AS ten_khang_nguyen,
                                    p.thu_tu,
                                    k.thu_tu_hien_thi
                                  FROM doi_tuong_2,
                                    phac_do_tiem_chung_rut_gon p,
                                    khangnguyen k
                                  WHERE doi_tuong_2_id  = :pDOI_TUONG_ID3
                                  AND p.khang_nguyen_id = k.khangnguyen_id
                                  ) d
                                LEFT JOIN lst
                                ON (d.doi_tuong_id    = lst.doi_tuong_id
                                AND d.khang_nguyen_id = lst.khang_nguyen_id
                                AND lst.stt           = d.thu_tu)
                                UNION
                                SELECT lstkn2.LICH_SU_TIEM_ID, lstkn2.doi_tuong_id,
                                  lstkn2.khang_nguyen_id,
                                  k.tenkhangnguyen                               AS ten_khang_nguyen,
                                  lstkn2.stt                                     AS thu_tu_mui_tiem,
                                  2                                              AS trang_thai,
                                  TO_CHAR(lstkn2.NGAY_TIEM,'HH24:MI dd/MM/yyyy') AS ngay_tiem,
                                  k.thu_tu_hien_thi
                                FROM doi_tuong_2 d2
                                JOIN lich_su_tiem_khang_nguyen lstkn2
                                ON d2.doi_tuong_2_id = lstkn2.doi_tuong_id
                                JOIN khangnguyen k
                                ON lstkn2.khang_nguyen_id = k.khangnguyen_id
                                WHERE d2.is_active        = 0
                                AND d2.doi_tuong_2_id     = :pDOI_TUONG_ID4
                                AND NOT EXISTS
                                  (SELECT *
                                  FROM phac_do_tiem_chung_rut_gon
                                  WHERE khang_nguyen_id = lstkn2.khang_nguyen_id
                                  AND thu_tu            = lstkn2.stt
                                  )
                                ORDER BY thu_tu_hien_thi, thu_tu_mui_tiem";


                // The statement has four placeholders that all take the subject id. Each gets its
                // own OracleParameter, added in the order the placeholders appear in the text.
                List<OracleParameter> lstParams = new List<OracleParameter>();
                lstParams.Add(new OracleParameter("pDOI_TUONG_ID1", DOI_TUONG_ID));
                lstParams.Add(new OracleParameter("pDOI_TUONG_ID2", DOI_TUONG_ID));
                lstParams.Add(new OracleParameter("pDOI_TUONG_ID3", DOI_TUONG_ID));
                lstParams.Add(new OracleParameter("pDOI_TUONG_ID4", DOI_TUONG_ID));

                // Example: schedule A:1 and A:2 with records A:1 and A:3 give A:1 with its
                // recorded status, A:2 with status 1, and A:3 with status 2. UNION drops rows
                // identical in every column, and the final ORDER BY sorts both branches together
                // by thu_tu_hien_thi, then by thu_tu_mui_tiem.
                return context.Database.SqlQuery<LichSuTiemKhangNguyen>(sql, lstParams.ToArray()).ToList();

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns one dose by LICH_SU_TIEM_ID, using the query and mapping of
        /// GetLichSuTiemVacXinByDoiTuongID with the same filters. A dose that is inactive, has
        /// status 1 or a null status, or whose subject or vaccine is inactive therefore also yields
        /// null.
        /// </summary>
        public LichSuTiemVacxin GetLichSuTiemVacXinByLichSuTiemID(decimal? lich_su_tiem_id)
        {
            List<OracleParameter> lstParams = new List<OracleParameter>();
            StringBuilder builder = new StringBuilder();


            builder.Append("SELECT DATA.LICH_SU_TIEM_ID lich_su_tiem_id, ");
            builder.Append("  DATA.DOI_TUONG_ID doi_tuong_id, ");
            builder.Append("  DATA.VACXIN_ID vacxin_id, ");
            builder.Append("  DATA.TEN_VACXIN ten_vacxin, ");
            // The column list matches the subject-level query, so both methods fill
            // LichSuTiemVacxinDraft; here KHANG_NGUYEN has an explicit lower-case alias.
            builder.Append("  DATA.KHANG_NGUYEN khang_nguyen, ");
            builder.Append("  DATA.TRANG_THAI_MUI_TIEM trang_thai, ");
            builder.Append("  TO_CHAR(DATA.NGAY_TIEM, 'HH24:MI dd/MM/yyyy') ngay_tiem, ");
            builder.Append("  DATA.THU_TU_MUI_TIEM thu_tu_mui_tiem, ");
            builder.Append("  DATA.TENCOSO co_so_tiem_chung, ");
            builder.Append("  DATA.LOAI_CO_SO_TIEM loai_co_so_tiem, ");
            builder.Append("  DATA.DIA_DIEM_TIEM_KHAC dia_diem_tiem_khac, ");
            builder.Append("  DATA.SEO seo, ");
            builder.Append("  DATA.VGBSS_24H truoc_24h, ");
            builder.Append("  DATA.LO_VACXIN lo_vacxin, ");
            builder.Append("  TO_CHAR(DATA.NGAY_PHAN_UNG, 'HH24:MI dd/MM/yyyy') ngay_phan_ung, ");
            builder.Append("  DATA.LOAI_PHAN_UNG_ID loai_phan_ung_id, ");
            builder.Append("  DATA.TRIEU_CHUNG ket_qua ");
            builder.Append("FROM ");
            builder.Append("  (SELECT lst.LICH_SU_TIEM_ID, ");
            builder.Append("    lst.DOI_TUONG_ID, ");
            builder.Append("    vx.VACXIN_ID, ");
            builder.Append("    vx.TEN_VACXIN, ");
            builder.Append("    vx.KHANG_NGUYEN, ");
            builder.Append("    lst.TRANG_THAI_MUI_TIEM, ");
            builder.Append("    lst.NGAY_TIEM, ");
            builder.Append("    lst.THU_TU_MUI_TIEM, ");
            builder.Append("    cstc.TENCOSO, ");
            builder.Append("    lst.LOAI_CO_SO_TIEM, ");
            builder.Append("    lst.DIA_DIEM_TIEM_KHAC, ");
            builder.Append("    lst.SEO, ");
            builder.Append("    lst.VGBSS_24H, ");
            builder.Append("    lst.LO_VACXIN, ");
            builder.Append("    lspu.NGAY_PHAN_UNG, ");
            builder.Append("    CASE ");
            builder.Append("      WHEN pust.PHAN_UNG_CHA_ID IS NULL ");
            builder.Append("      THEN pust.PHAN_UNG_SAU_TIEM_ID ");
            builder.Append("      ELSE pust.PHAN_UNG_CHA_ID ");
            builder.Append("    END AS LOAI_PHAN_UNG_ID, ");
            builder.Append("    LISTAGG(TO_CHAR( ");
            builder.Append("    CASE lspu.phan_ung_id ");
            builder.Append("      WHEN 1 ");
            builder.Append("      THEN '' ");
            builder.Append("      WHEN 14 ");
            builder.Append("      THEN CAST(lspu.PHAN_UNG_KHAC AS VARCHAR(200)) ");
            builder.Append("      WHEN 7 ");
            builder.Append("      THEN CAST(lspu.PHAN_UNG_KHAC AS VARCHAR(200)) ");
            builder.Append("      WHEN 4 ");
            builder.Append("      THEN CAST(lspu.GHI_CHU AS VARCHAR(200)) ");
            builder.Append("      ELSE CAST(pust.MO_TA AS   VARCHAR(200)) ");
            builder.Append("    END ), ', ') WITHIN GROUP ( ");
            builder.Append("  ORDER BY lspu.phan_ung_id) AS TRIEU_CHUNG ");
            builder.Append("  FROM LICH_SU_TIEM_2 lst ");
            builder.Append("  JOIN DOI_TUONG_THEO_DOI dt ");
            builder.Append("  ON lst.DOI_TUONG_ID = dt.DOI_TUONG_ID ");
            builder.Append("  LEFT JOIN THEO_DOI_SAU_TIEM tdst ");
            builder.Append("  ON dt.DOI_TUONG_ID       = tdst.DOI_TUONG_ID ");
            builder.Append("  AND lst.DOI_TUONG_ID     = tdst.DOI_TUONG_ID ");
            builder.Append("  AND lst.KE_HOACH_TIEM_ID = tdst.KE_HOACH_TIEM_ID ");
            builder.Append("  AND tdst.IS_ACTIVE       = 0 ");
            builder.Append("  LEFT JOIN LICH_SU_PHAN_UNG_SAU_TIEM lspu ");
            builder.Append("  ON tdst.THEO_DOI_SAU_TIEM_ID = lspu.THEO_DOI_SAU_TIEM_ID ");
            builder.Append("  AND lspu.IS_ACTIVE           = 0 ");
            builder.Append("  LEFT JOIN PHAN_UNG_SAU_TIEM pust ");
            builder.Append("  ON lspu.PHAN_UNG_ID = pust.PHAN_UNG_SAU_TIEM_ID ");
            builder.Append("  AND pust.IS_ACTIVE  = 0 ");
            builder.Append("  JOIN VACXIN_2 vx ");
            builder.Append("  ON lst.VACXIN_ID = vx.VACXIN_ID ");
            builder.Append("  LEFT JOIN COSOTIEMCHUNG cstc ");
            builder.Append("  ON lst.CO_SO_ID    = cstc.COSO_ID ");
            builder.Append("  AND cstc.IS_ACTIVE = 0 ");
            builder.Append("  WHERE lst.IS_ACTIVE          = 0 ");
            builder.Append("  AND dt.IS_ACTIVE             = 0 ");
            builder.Append("  AND vx.IS_ACTIVE             = 0 ");
            builder.Append("  AND lst.TRANG_THAI_MUI_TIEM != 1 ");
            // Filters on the dose id instead of the subject. The DOI_TUONG_THEO_DOI join still
            // requires an active tracked subject.
            builder.Append("  AND lst.LICH_SU_TIEM_ID          = :pLICH_SU_TIEM_ID ");
            builder.Append("  GROUP BY lst.LICH_SU_TIEM_ID, ");
            builder.Append("    lst.DOI_TUONG_ID, ");
            builder.Append("    vx.VACXIN_ID, ");
            builder.Append("    vx.TEN_VACXIN, ");
            builder.Append("    vx.KHANG_NGUYEN, ");
            builder.Append("    lst.TRANG_THAI_MUI_TIEM, ");
            builder.Append("    lst.NGAY_TIEM, ");
            builder.Append("    lst.THU_TU_MUI_TIEM, ");
            builder.Append("    cstc.TENCOSO, ");
            builder.Append("    lst.LOAI_CO_SO_TIEM, ");
            builder.Append("    lst.DIA_DIEM_TIEM_KHAC, ");
            builder.Append("    lst.SEO, ");
            builder.Append("    lst.VGBSS_24H, ");
            builder.Append("    lst.LO_VACXIN, ");
            builder.Append("    lspu.NGAY_PHAN_UNG, ");
            builder.Append("    CASE ");
            builder.Append("      WHEN pust.PHAN_UNG_CHA_ID IS NULL ");
            builder.Append("      THEN pust.PHAN_UNG_SAU_TIEM_ID ");
            builder.Append("      ELSE pust.PHAN_UNG_CHA_ID ");
            builder.Append("    END ");
            builder.Append("  ) DATA ");
            builder.Append("ORDER BY DATA.NGAY_TIEM ASC");

            // The parameter name matches the :pLICH_SU_TIEM_ID placeholder in the query text.
            lstParams.Add(new OracleParameter("pLICH_SU_TIEM_ID", lich_su_tiem_id));



            // If the dose has several reaction groups, only the earliest row by NGAY_TIEM order is
            // used. When no row matches, null is returned.
            LichSuTiemVacxinDraft draft = this.context.Database.SqlQuery<LichSuTiemVacxinDraft>(builder.ToString(), lstParams.ToArray()).FirstOrDefault();
            if (draft == null)
            {
                return null;
            }

            LichSuTiemVacxin model = new LichSuTiemVacxin();
            model.lich_su_tiem_id = draft.lich_su_tiem_id;
            model.doi_tuong_id = draft.doi_tuong_id;
            model.vacxin_id = draft.vacxin_id;
            model.ten_vacxin = draft.ten_vacxin;
            model.khang_nguyen = draft.khang_nguyen;
            model.trang_thai = draft.trang_thai;
            model.ngay_tiem = draft.ngay_tiem;
            model.thu_tu_mui_tiem = draft.thu_tu_mui_tiem;
            // Same place choice as in the list method: the free-text place for COSO_CU_TRU doses,
            // the facility name otherwise.
            if (draft.loai_co_so_tiem == (int)Constants.LOAI_COSO_TIEM.COSO_CU_TRU)
            {
                model.co_so_tiem_chung = draft.dia_diem_tiem_khac;
            }
            else
            {
                model.co_so_tiem_chung = draft.co_so_tiem_chung;
            }
            model.seo = draft.seo;
            model.truoc_24h = draft.truoc_24h;
            model.lo_vacxin = draft.lo_vacxin;
            // The category labels below repeat those in GetLichSuTiemVacXinByDoiTuongID, so a
            // change to a label has to be made in both places to keep the outputs consistent.
            model.phan_ung_sau_tiem = new PhanUngSauTiem();
            //Loại phản ứng
            if (draft.loai_phan_ung_id == (int)Constants.LOAI_PHAN_UNG_ID.KO_CO_PHAN_UNG)
            {
                model.phan_ung_sau_tiem.loai_phan_ung = "Không có phản ứng";
            }
            else if (draft.loai_phan_ung_id == (int)Constants.LOAI_PHAN_UNG_ID.PHAN_UNG_KHONG_NGHIEM_TRONG_TAI_TRAM)
            {
                model.phan_ung_sau_tiem.loai_phan_ung = "Phản ứng thông thường";
            }
            else if (draft.loai_phan_ung_id == (int)Constants.LOAI_PHAN_UNG_ID.PHAN_UNG_KHONG_NGHIEM_TRONG_TAI_BENH_VIEN)
            {
                model.phan_ung_sau_tiem.loai_phan_ung = "Tai biến nặng";
            }
            else if (draft.loai_phan_ung_id == (int)Constants.LOAI_PHAN_UNG_ID.PHAN_UNG_KHAC)
            {
                model.phan_ung_sau_tiem.loai_phan_ung = "Phản ứng khác";
            }
            model.phan_ung_sau_tiem.ngay_phan_ung = draft.ngay_phan_ung;
            // Symptom text comes from the chosen row only, so symptoms grouped into other rows of
            // the same dose are not included.
            model.phan_ung_sau_tiem.ket_qua = draft.ket_qua;

            return model;
        }

    }
}
