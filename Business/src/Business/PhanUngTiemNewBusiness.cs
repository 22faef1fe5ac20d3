/*
 * Reads post-vaccination reaction records (PHAN_UNG_SAU_TIEM) and saves them through a
 * PhanUngSauTiemRepository. Catalogue lookups filter the entity set in LINQ, while the history
 * lookups run Oracle SQL through Dapper. That SQL walks from a follow-up (THEO_DOI_SAU_TIEM) or a
 * vaccination history row (lich_su_tiem_2), through the reaction history table, to the reaction
 * rows. Each of those joined tables must have IS_ACTIVE = 0. Reactions form a parent/child tree
 * through PHAN_UNG_CHA_ID.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DAL.Repository;
using Model.TCMR;

namespace Business.Business
{
    public class PhanUngTiemNewBusiness : GenericBussiness<PHAN_UNG_SAU_TIEM>
    {
        /// <summary>
        /// A null context is handed to the base class, and the same value builds the repository
        /// that Save writes through.
        /// </summary>
        public PhanUngTiemNewBusiness(Entities context = null)
            : base(context)
        {
            this.repository = new PhanUngSauTiemRepository(context);
        }
        /// <summary>
        /// Lay danh sach phan ung tiem
        /// </summary>
        public List<PHAN_UNG_SAU_TIEM> GetListPhanUngTiem()
        {
            // Queries the context's entity set directly, filtered on ModelConstant.IS_ACTIVE_INT,
            // with no ordering, unlike the two lookups below.
            return context.PHAN_UNG_SAU_TIEM.Where(phanungtiem => phanungtiem.IS_ACTIVE == ModelConstant.IS_ACTIVE_INT).ToList();
        }
        public List<PHAN_UNG_SAU_TIEM> GetListPhanUngCha()
        {
            // Root reactions are those with no parent; the result is sorted by id so its order is
            // stable.
            return All.Where(o => o.IS_ACTIVE == ModelConstant.IS_ACTIVE_INT && o.PHAN_UNG_CHA_ID == null).OrderBy(p => p.PHAN_UNG_SAU_TIEM_ID).ToList();
        }
        /// <summary>
        /// Lay danh sach phan ung
        /// </summary>
        public List<PHAN_UNG_SAU_TIEM> GetListPhanUngByPhanUngChaID(decimal? PhanUngChaID)
        {
            // Passing null matches rows whose PHAN_UNG_CHA_ID is null, so the result is the same
            // as GetListPhanUngCha.
            return All.Where(o => o.IS_ACTIVE == ModelConstant.IS_ACTIVE_INT && o.PHAN_UNG_CHA_ID == PhanUngChaID)
                      .OrderBy(p => p.PHAN_UNG_SAU_TIEM_ID).ToList();
        }
        /// <summary>
        /// Lấy phản ứng sau tiêm theo kế hoạch tiêm và đối tượng, và phản ứng cha hoặc phản ứng con
        /// </summary>
        public List<PHAN_UNG_SAU_TIEM> GetPhanUngSauTiemByKeHoachAndDoiTuongDapper(decimal KeHoachTiemID, decimal DoiTuongID, short LoaiPhanUng)
        {
            // The comment hint asks Oracle for a nested-loops join on the history table. The last
            // condition keeps both the reaction whose own id equals LoaiPhanUng and its direct
            // children. For example, LoaiPhanUng 5 matches reaction 5 and every reaction whose
            // PHAN_UNG_CHA_ID is 5, but not grandchildren.
            string nativeSql = @"select /*+ use_nl(lspust) */ pust.* from THEO_DOI_SAU_TIEM tdst
                            join LICH_SU_PHAN_UNG_SAU_TIEM lspust on tdst.THEO_DOI_SAU_TIEM_ID = lspust.THEO_DOI_SAU_TIEM_ID
                            join PHAN_UNG_SAU_TIEM  pust on lspust.PHAN_UNG_ID = pust.PHAN_UNG_SAU_TIEM_ID
                            where tdst.IS_ACTIVE = 0 and lspust.IS_ACTIVE = 0 and pust.IS_ACTIVE = 0
                            and tdst.KE_HOACH_TIEM_ID = :KeHoachTiemID
                            and tdst.DOI_TUONG_ID = :DoiTuongID 
                            AND ((pust.PHAN_UNG_CHA_ID   IS NOT NULL
                            AND pust.PHAN_UNG_CHA_ID      = :pLOAI_PHAN_UNG1)
                            OR (pust.PHAN_UNG_SAU_TIEM_ID = :pLOAI_PHAN_UNG2)) ";
            var dynamicParams = new DynamicParameters();
            dynamicParams.Add("KeHoachTiemID", KeHoachTiemID);
            dynamicParams.Add("DoiTuongID", DoiTuongID);
            // The same LoaiPhanUng value is bound under two names, one for each place it is used
            // in the SQL.
            dynamicParams.Add("pLOAI_PHAN_UNG1", LoaiPhanUng);
            dynamicParams.Add("pLOAI_PHAN_UNG2", LoaiPhanUng);
            return this.Query<PHAN_UNG_SAU_TIEM>(nativeSql, dynamicParams).ToList();
        }

        /// <summary>
        /// Lấy danh sách phản ứng sau tiêm theo kế hoạch , đối tượng , thời gian phản ứng, phản ứng cha hoặc phản ứng con
        /// </summary>
        /// <param name="thoigian">Thời gian phản ứng dạng DD/MM/YYYY HH24:MI:SS</param>
        public List<PHAN_UNG_SAU_TIEM> GetPhanUngSauTiemByKeHoachAndDoiTuongAndTimeDapper(decimal KeHoachTiemID, decimal DoiTuongID, short LoaiPhanUng, string thoigian)
        {
            // The reaction time is matched by formatting the stored date as text and comparing
            // strings. thoigian must therefore match that format exactly, including zero padding
            // and seconds, or no rows come back.
            string nativeSql = @"select  pust.* from THEO_DOI_SAU_TIEM tdst
                            join LICH_SU_PHAN_UNG_SAU_TIEM lspust on tdst.THEO_DOI_SAU_TIEM_ID = lspust.THEO_DOI_SAU_TIEM_ID
                            join PHAN_UNG_SAU_TIEM  pust on lspust.PHAN_UNG_ID = pust.PHAN_UNG_SAU_TIEM_ID
                            where tdst.IS_ACTIVE = 0 and lspust.IS_ACTIVE = 0 and pust.IS_ACTIVE = 0
                            and tdst.KE_HOACH_TIEM_ID = :KeHoachTiemID
                            AND TO_CHAR(lspust.ngay_phan_ung, 'DD/MM/YYYY HH24:MI:SS') = :ngayphanung
                            and tdst.DOI_TUONG_ID = :DoiTuongID 
                            AND ((pust.PHAN_UNG_CHA_ID   IS NOT NULL
                            AND pust.PHAN_UNG_CHA_ID      = :pLOAI_PHAN_UNG1)
                            OR (pust.PHAN_UNG_SAU_TIEM_ID = :pLOAI_PHAN_UNG2)) ";
            var dynamicParams = new DynamicParameters();
            dynamicParams.Add("KeHoachTiemID", KeHoachTiemID);
            dynamicParams.Add("DoiTuongID", DoiTuongID);
            dynamicParams.Add("ngayphanung", thoigian);
            dynamicParams.Add("pLOAI_PHAN_UNG1", LoaiPhanUng);
            dynamicParams.Add("pLOAI_PHAN_UNG2", LoaiPhanUng);
            return this.Query<PHAN_UNG_SAU_TIEM>(nativeSql, dynamicParams).ToList();
        }

        /// <summary>
        /// LAy phan ung sau tiem theo theo doi sau tiem
        /// </summary>
        public List<PHAN_UNG_SAU_TIEM> GetPhanUngSauTiemByTheoDoiSauTiemId(decimal? theoDoiSauTiemId, short LoaiPhanUng)
        {
            // Same parent-or-child rule as above, but keyed on a single follow-up id instead of a
            // plan and subject. A null theoDoiSauTiemId makes the equality unknown in SQL, so the
            // list comes back empty.
            string nativeSql = @"select  pust.* from THEO_DOI_SAU_TIEM tdst
                            join LICH_SU_PHAN_UNG_SAU_TIEM lspust on tdst.THEO_DOI_SAU_TIEM_ID = lspust.THEO_DOI_SAU_TIEM_ID
                            join PHAN_UNG_SAU_TIEM  pust on lspust.PHAN_UNG_ID = pust.PHAN_UNG_SAU_TIEM_ID
                            where tdst.IS_ACTIVE = 0 and lspust.IS_ACTIVE = 0 and pust.IS_ACTIVE = 0
                            and tdst.THEO_DOI_SAU_TIEM_ID = :theoDoiSauTiemId
                            AND ((pust.PHAN_UNG_CHA_ID   IS NOT NULL
                            AND pust.PHAN_UNG_CHA_ID      = :pLOAI_PHAN_UNG1)
                            OR (pust.PHAN_UNG_SAU_TIEM_ID = :pLOAI_PHAN_UNG2)) ";
            var dynamicParams = new DynamicParameters();
            dynamicParams.Add("pLOAI_PHAN_UNG1", LoaiPhanUng);
            dynamicParams.Add("pLOAI_PHAN_UNG2", LoaiPhanUng);
            dynamicParams.Add("theoDoiSauTiemId", theoDoiSauTiemId);
            return this.Query<PHAN_UNG_SAU_TIEM>(nativeSql, dynamicParams).ToList();
        }
        /// <summary>
        /// Decides between insert and update from the id alone. A new entity must therefore arrive
        /// with PHAN_UNG_SAU_TIEM_ID of 0.
        /// </summary>
        public void Save(PHAN_UNG_SAU_TIEM PhanUngTiem)
        {
            try
            {
                if (PhanUngTiem.PHAN_UNG_SAU_TIEM_ID == 0)
                {
                    repository.Insert(PhanUngTiem);
                }
                else
                {
                    repository.Update(PhanUngTiem);
                }
                // Writes the pending insert or update. Without this call the repository change
                // would not be persisted.
                repository.Save();
            }
            catch (Exception ex)
            {
                // Rethrows as a plain Exception that carries only the message. Callers lose the
                // original exception type and stack trace and can only catch Exception.
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// dua tren thong tin lich su tiem tim phan ung sau tiem
        /// </summary>
        public PHAN_UNG_SAU_TIEM GetPUSauTiemByLichSuTiemId(decimal lichSuTiemId)
        {
            // The history table is written as LEFT JOIN, but the WHERE clause also requires
            // lspu.is_active and pust.is_active to be 0. A history row with no reaction therefore
            // yields nothing rather than a null reaction.
            string sql = @"
                                SELECT
                                    pust.*
                                FROM
                                    lich_su_tiem_2 lst
                                    LEFT JOIN lich_su_phan_ung_sau_tiem lspu ON lst.theo_doi_sau_tiem_id = lspu.theo_doi_sau_tiem_id
                                    LEFT JOIN phan_ung_sau_tiem pust ON lspu.phan_ung_id = pust.phan_ung_sau_tiem_id
                                WHERE
                                    lst.lich_su_tiem_id = :lichSuTiemId
                                    AND lst.is_active = 0
                                    AND lspu.is_active = 0
                                    AND pust.is_active = 0
                                ";
            var dynamicParams = new DynamicParameters();
            dynamicParams.Add("lichSuTiemId", lichSuTiemId);
            // Returns null when nothing matches. With several matches it takes whichever row comes
            // first, and the SQL has no ORDER BY to fix that order.
            return this.Query<PHAN_UNG_SAU_TIEM>(sql, dynamicParams).FirstOrDefault();
        }

        /// <summary>
        /// Runs the same query as GetPUSauTiemByLichSuTiemId but returns every matching reaction
        /// for the history record, or an empty list.
        /// </summary>
        public List<PHAN_UNG_SAU_TIEM> GetListPUSauTiemByLichSuTiemId(decimal lichSuTiemId)
        {
            string sql = @"
                                SELECT
                                    pust.*
                                FROM
                                    lich_su_tiem_2 lst
                                    LEFT JOIN lich_su_phan_ung_sau_tiem lspu ON lst.theo_doi_sau_tiem_id = lspu.theo_doi_sau_tiem_id
                                    LEFT JOIN phan_ung_sau_tiem pust ON lspu.phan_ung_id = pust.phan_ung_sau_tiem_id
                                WHERE
                                    lst.lich_su_tiem_id = :lichSuTiemId
                                    AND lst.is_active = 0
                                    AND lspu.is_active = 0
                                    AND pust.is_active = 0
                                ";
            var dynamicParams = new DynamicParameters();
            dynamicParams.Add("lichSuTiemId", lichSuTiemId);
            return this.Query<PHAN_UNG_SAU_TIEM>(sql, dynamicParams).ToList();
        }
    }
}
