/*
 * Manages the NHA_PHAT_TRIEN table with hand-written Oracle SQL run through the inherited context.
 * It covers lookups, creation with generated access and secret keys, edits, status changes,
 * secret-key resets, and a paged, filtered listing with a matching count. Rows are never removed:
 * deletion sets IS_ACTIVE to 1, and every read here keeps only rows with IS_ACTIVE = 0. Company
 * and software names are stored twice, once as entered and once as a trimmed, lower-cased,
 * unaccented copy in the *_EN columns. Searches match against that copy after the search text is
 * normalized the same way.
 */
using Business.CommonBusiness.DanhMuc;
using Business.CommonHelper;
using DAL.Repository;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Oracle.ManagedDataAccess.Client;

using Business.Business.Security;

namespace Business.Business.DanhMuc
{
	public class NhaPhatTrienBusiness : GenericBussiness<NHA_PHAT_TRIEN>
	{
		/// <summary>
		/// Passes null to the base and builds its own repository over the given context, which may
		/// itself be null.
		/// </summary>
		public NhaPhatTrienBusiness(Model.TCMR.Entities context = null) : base(null)
        {
            this.repository = new GenericRepository<NHA_PHAT_TRIEN>(context);
        }
		
		/// <summary>
		/// Returns the active row with this ID, or null when none exists or the row has been
		/// deleted with IS_ACTIVE = 1.
		/// </summary>
		public NHA_PHAT_TRIEN GetByID(decimal NhaPhatTrienID)
        {
            List<OracleParameter> parameterList = new List<OracleParameter>();
            string query = @"SELECT * FROM NHA_PHAT_TRIEN 
                        WHERE IS_ACTIVE = 0
                        AND NHA_PHAT_TRIEN_ID = :NHA_PHAT_TRIEN_ID";
            parameterList.Add(new OracleParameter("NHA_PHAT_TRIEN_ID", NhaPhatTrienID));

            return context.Database.SqlQuery<NHA_PHAT_TRIEN>(query, parameterList.ToArray()).FirstOrDefault();
        }
		
		/// <summary>
		/// Returns the active row holding the given access key ID, or null when no active row has
		/// it; deleted rows are not considered.
		/// </summary>
		public NHA_PHAT_TRIEN KiemTraTrung(string AccesskeyID)
        {
            List<OracleParameter> parameterList = new List<OracleParameter>();
            string query = @"SELECT * FROM NHA_PHAT_TRIEN 
                        WHERE IS_ACTIVE = 0
                        AND ACCESS_KEY_ID = :ACCESS_KEY_ID";
            parameterList.Add(new OracleParameter("ACCESS_KEY_ID", AccesskeyID));

            return context.Database.SqlQuery<NHA_PHAT_TRIEN>(query, parameterList.ToArray()).FirstOrDefault();
        }

        public async Task<NHA_PHAT_TRIEN> ThemMoi(NHA_PHAT_TRIEN NhaPhatTrien, decimal userId)
        {
			HMACAuthencationBusiness HMAC = new HMACAuthencationBusiness();
            // The access key ID is generated before the insert, so the same value is both stored
            // and returned on the entity.
            NhaPhatTrien.ACCESS_KEY_ID = HMAC.GenerateAccessKeyId();
            
			
			// A fresh 6-character salt is stored alongside the key; ResetSecretKey later reuses
			// this salt from the entity, so it has to stay in the row.
			NhaPhatTrien.SECRET_KEY_SALT = MaHoaMatKhau.GenerateRandomString(6);
            // The stored SECRET_KEY is the "sha256" encoding of a newly generated key followed by
            // the salt; the generated key itself is not kept on the entity or returned.
            NhaPhatTrien.SECRET_KEY = MaHoaMatKhau.Encode_Data(HMAC.GenerateSecretKey() + NhaPhatTrien.SECRET_KEY_SALT, "sha256");
           
		   // Trim is called on TEN_CONG_TY and TEN_PHAN_MEM, so both must be non-null, or a
		   // NullReferenceException is thrown before anything is written.
		   NhaPhatTrien.TEN_CONG_TY_EN = CommonConvert.ConvertToUnSign(NhaPhatTrien.TEN_CONG_TY.Trim().ToLower());
            NhaPhatTrien.TEN_PHAN_MEM_EN = CommonConvert.ConvertToUnSign(NhaPhatTrien.TEN_PHAN_MEM.Trim().ToLower());
          

            List<OracleParameter> parameterList = new List<OracleParameter>();
            // NHA_PHAT_TRIEN_ID is not in the column list and is not read back, so the returned
            // entity keeps whatever ID the caller passed. NGAY_TAO comes from the database clock,
            // and IS_ACTIVE starts at 0 so the row is visible to the reads above.
            string query = @"Insert into NHA_PHAT_TRIEN 
                        (   TEN_CONG_TY,TEN_PHAN_MEM,GIAY_PHEP_KINH_DOANH,
                            TEN_NGUOI_DAI_DIEN,SO_DIEN_THOAI_NGUOI_DAI_DIEN,
                            TEN_NGUOI_LIEN_HE,SO_DIEN_THOAI_NGUOI_LIEN_HE,
                            SECRET_KEY,ACCESS_KEY_ID,
                            TEN_CONG_TY_EN,TEN_PHAN_MEM_EN,
                            SECRET_KEY_SALT,
                            NGAY_TAO,NGUOI_TAO,
                            IS_ACTIVE,TRANG_THAI
                        ) 
                        values (
                            :TEN_CONG_TY, :TEN_PHAN_MEM, :GIAY_PHEP_KINH_DOANH, 
                            :TEN_NGUOI_DAI_DIEN, :SO_DIEN_THOAI_NGUOI_DAI_DIEN, 
                            :TEN_NGUOI_LIEN_HE, :SO_DIEN_THOAI_NGUOI_LIEN_HE, 
                            :SECRET_KEY, :ACCESS_KEY_ID, 
                            :TEN_CONG_TY_EN, :TEN_PHAN_MEM_EN, 
                            :SECRET_KEY_SALT, 
                            SYSDATE, :NGUOI_TAO, 
                            0, :TRANG_THAI
                        )";
            // Parameters are added in the same order as their placeholders appear in the SQL. Keep
            // that order when editing, since an OracleCommand binds by position unless BindByName
            // is set.
            parameterList.Add(new OracleParameter("TEN_CONG_TY", NhaPhatTrien.TEN_CONG_TY));
            parameterList.Add(new OracleParameter("TEN_PHAN_MEM", NhaPhatTrien.TEN_PHAN_MEM));
            parameterList.Add(new OracleParameter("GIAY_PHEP_KINH_DOANH", NhaPhatTrien.GIAY_PHEP_KINH_DOANH));
            parameterList.Add(new OracleParameter("TEN_NGUOI_DAI_DIEN", NhaPhatTrien.TEN_NGUOI_DAI_DIEN));
            parameterList.Add(new OracleParameter("SO_DIEN_THOAI_NGUOI_DAI_DIEN", NhaPhatTrien.SO_DIEN_THOAI_NGUOI_DAI_DIEN));
            parameterList.Add(new OracleParameter("TEN_NGUOI_LIEN_HE", NhaPhatTrien.TEN_NGUOI_LIEN_HE));
            parameterList.Add(new OracleParameter("SO_DIEN_THOAI_NGUOI_LIEN_HE", NhaPhatTrien.SO_DIEN_THOAI_NGUOI_LIEN_HE));
            parameterList.Add(new OracleParameter("SECRET_KEY", NhaPhatTrien.SECRET_KEY));
            parameterList.Add(new OracleParameter("ACCESS_KEY_ID", NhaPhatTrien.ACCESS_KEY_ID));
            parameterList.Add(new OracleParameter("TEN_CONG_TY_EN", NhaPhatTrien.TEN_CONG_TY_EN));
            parameterList.Add(new OracleParameter("TEN_PHAN_MEM_EN", NhaPhatTrien.TEN_PHAN_MEM_EN));
            parameterList.Add(new OracleParameter("SECRET_KEY_SALT", NhaPhatTrien.SECRET_KEY_SALT));
            parameterList.Add(new OracleParameter("NGUOI_TAO", userId));
            parameterList.Add(new OracleParameter("TRANG_THAI", NhaPhatTrien.TRANG_THAI));

            // The caller gets back its own entity instance, now carrying the generated
            // ACCESS_KEY_ID, SECRET_KEY, SECRET_KEY_SALT and normalized names.
            await context.Database.ExecuteSqlCommandAsync(query, parameterList.ToArray());
            return NhaPhatTrien;
        }

        public async Task CapNhat(NHA_PHAT_TRIEN NhaPhatTrien, decimal userId)
        {
            List<OracleParameter> parameterList = new List<OracleParameter>();
            // Overwrites all editable text fields and the status in one statement, leaving
            // SECRET_KEY, ACCESS_KEY_ID, SECRET_KEY_SALT, IS_ACTIVE and the creation columns
            // unchanged. The WHERE clause does not test IS_ACTIVE, so a deleted row is updated
            // too.
            string query = @"UPDATE NHA_PHAT_TRIEN 
                        SET TEN_CONG_TY = :TEN_CONG_TY,
                            TEN_PHAN_MEM = :TEN_PHAN_MEM,
                            GIAY_PHEP_KINH_DOANH = :GIAY_PHEP_KINH_DOANH,
                            TEN_NGUOI_DAI_DIEN = :TEN_NGUOI_DAI_DIEN,
                            SO_DIEN_THOAI_NGUOI_DAI_DIEN = :SO_DIEN_THOAI_NGUOI_DAI_DIEN,
                            TEN_NGUOI_LIEN_HE = :TEN_NGUOI_LIEN_HE,
                            SO_DIEN_THOAI_NGUOI_LIEN_HE = :SO_DIEN_THOAI_NGUOI_LIEN_HE,
                            TEN_CONG_TY_EN = :TEN_CONG_TY_EN,
                            TEN_PHAN_MEM_EN = :TEN_PHAN_MEM_EN,
                            NGAY_SUA = SYSDATE,
                            NGUOI_SUA = :NGUOI_SUA,
                            TRANG_THAI = :TRANG_THAI
                        WHERE NHA_PHAT_TRIEN_ID = :NHA_PHAT_TRIEN_ID";
            parameterList.Add(new OracleParameter("TEN_CONG_TY", NhaPhatTrien.TEN_CONG_TY));
            parameterList.Add(new OracleParameter("TEN_PHAN_MEM", NhaPhatTrien.TEN_PHAN_MEM));
            parameterList.Add(new OracleParameter("GIAY_PHEP_KINH_DOANH", NhaPhatTrien.GIAY_PHEP_KINH_DOANH));
            parameterList.Add(new OracleParameter("TEN_NGUOI_DAI_DIEN", NhaPhatTrien.TEN_NGUOI_DAI_DIEN));
            parameterList.Add(new OracleParameter("SO_DIEN_THOAI_NGUOI_DAI_DIEN", NhaPhatTrien.SO_DIEN_THOAI_NGUOI_DAI_DIEN));
            parameterList.Add(new OracleParameter("TEN_NGUOI_LIEN_HE", NhaPhatTrien.TEN_NGUOI_LIEN_HE));
            parameterList.Add(new OracleParameter("SO_DIEN_THOAI_NGUOI_LIEN_HE", NhaPhatTrien.SO_DIEN_THOAI_NGUOI_LIEN_HE));
            // The *_EN values are recomputed from the incoming names rather than taken from the
            // entity, which keeps them in step with TEN_CONG_TY and TEN_PHAN_MEM; both names must
            // be non-null.
            parameterList.Add(new OracleParameter("TEN_CONG_TY_EN", CommonConvert.ConvertToUnSign(NhaPhatTrien.TEN_CONG_TY.Trim().ToLower())));
            parameterList.Add(new OracleParameter("TEN_PHAN_MEM_EN", CommonConvert.ConvertToUnSign(NhaPhatTrien.TEN_PHAN_MEM.Trim().ToLower())));
            parameterList.Add(new OracleParameter("NGUOI_SUA", userId));
            parameterList.Add(new OracleParameter("TRANG_THAI", NhaPhatTrien.TRANG_THAI));
            parameterList.Add(new OracleParameter("NHA_PHAT_TRIEN_ID", NhaPhatTrien.NHA_PHAT_TRIEN_ID));

            // The affected-row count is not checked, so an ID that matches nothing completes
            // without error.
            await context.Database.ExecuteSqlCommandAsync(query, parameterList.ToArray());
        }

        /// <summary>
        /// Soft delete: only IS_ACTIVE and the audit columns change, and NHA_PHAT_TRIEN_ID is the
        /// only value read from the entity.
        /// </summary>
        public async Task Xoa(NHA_PHAT_TRIEN NhaPhatTrien, decimal userId)
        {
            List<OracleParameter> parameterList = new List<OracleParameter>();
            string query = @"UPDATE NHA_PHAT_TRIEN 
                        SET IS_ACTIVE = 1,
                            NGAY_SUA = SYSDATE,
                            NGUOI_SUA = :NGUOI_SUA
                        WHERE NHA_PHAT_TRIEN_ID = :NHA_PHAT_TRIEN_ID";
            parameterList.Add(new OracleParameter("NGUOI_SUA", userId));
            parameterList.Add(new OracleParameter("NHA_PHAT_TRIEN_ID", NhaPhatTrien.NHA_PHAT_TRIEN_ID));

            await context.Database.ExecuteSqlCommandAsync(query, parameterList.ToArray());
        }

        /// <summary>
        /// Changes TRANG_THAI plus the audit columns, leaving names, keys and IS_ACTIVE untouched.
        /// </summary>
        public async Task SetTrangThai(NHA_PHAT_TRIEN NhaPhatTrien, decimal userId)
        {
            List<OracleParameter> parameterList = new List<OracleParameter>();
            string query = @"UPDATE NHA_PHAT_TRIEN 
                        SET TRANG_THAI = :TRANG_THAI,
                            NGAY_SUA = SYSDATE,
                            NGUOI_SUA = :NGUOI_SUA
                        WHERE NHA_PHAT_TRIEN_ID = :NHA_PHAT_TRIEN_ID";
            parameterList.Add(new OracleParameter("TRANG_THAI", NhaPhatTrien.TRANG_THAI));
            parameterList.Add(new OracleParameter("NGUOI_SUA", userId));
            parameterList.Add(new OracleParameter("NHA_PHAT_TRIEN_ID", NhaPhatTrien.NHA_PHAT_TRIEN_ID));

            await context.Database.ExecuteSqlCommandAsync(query, parameterList.ToArray());
        }
		
		/// <summary>
		/// Replaces SECRET_KEY with a new encoded key while keeping the salt and access key ID. The
		/// salt is read from the passed entity, not from the database, so the caller must supply
		/// the row's current SECRET_KEY_SALT; a null salt adds nothing to the concatenated string.
		/// </summary>
		public async Task<NHA_PHAT_TRIEN> ResetSecretKey(NHA_PHAT_TRIEN NhaPhatTrien, decimal userId)
        {
            HMACAuthencationBusiness HMAC = new HMACAuthencationBusiness();
            NhaPhatTrien.SECRET_KEY = MaHoaMatKhau.Encode_Data(HMAC.GenerateSecretKey() + NhaPhatTrien.SECRET_KEY_SALT, "sha256");
            
            List<OracleParameter> parameterList = new List<OracleParameter>();
            string query = @"UPDATE NHA_PHAT_TRIEN 
                        SET SECRET_KEY = :SECRET_KEY,
                            NGAY_SUA = SYSDATE,
                            NGUOI_SUA = :NGUOI_SUA
                        WHERE NHA_PHAT_TRIEN_ID = :NHA_PHAT_TRIEN_ID";
            parameterList.Add(new OracleParameter("SECRET_KEY", NhaPhatTrien.SECRET_KEY));
            parameterList.Add(new OracleParameter("NGUOI_SUA", userId));
            parameterList.Add(new OracleParameter("NHA_PHAT_TRIEN_ID", NhaPhatTrien.NHA_PHAT_TRIEN_ID));

            await context.Database.ExecuteSqlCommandAsync(query, parameterList.ToArray());
            // The returned entity holds the new encoded value, not the generated key it was made
            // from.
            return NhaPhatTrien;
        }
		
		/// <summary>
		/// Returns one page of active rows matching the optional name and status filters, ordered
		/// by TEN_CONG_TY; empty or null name filters are skipped.
		/// </summary>
		public List<NHA_PHAT_TRIEN> GetDsNhaPhatTrienByParams(NhaPhatTrienSearchBO SearchParams)
        {
            List<OracleParameter> parameterList = new List<OracleParameter>();
            StringBuilder queryBuilder = new System.Text.StringBuilder();

            queryBuilder.Append(@"SELECT * FROM NHA_PHAT_TRIEN ");

            queryBuilder.Append(@" WHERE IS_ACTIVE = " + 0);

            if (!string.IsNullOrEmpty(SearchParams.TEN_CONG_TY))
            {
                // Substring match against the normalized column. The search term is trimmed,
                // lower-cased and unaccented the same way as the stored text.
                queryBuilder.Append(@" AND INSTR(TEN_CONG_TY_EN,:pTEN_CONG_TY) > 0 ");
                parameterList.Add(new OracleParameter("pTEN_CONG_TY", CommonConvert.ConvertToUnSign(SearchParams.TEN_CONG_TY.Trim().ToLower())));
            }

            if (!string.IsNullOrEmpty(SearchParams.TEN_PHAN_MEM))
            {
                queryBuilder.Append(@" AND INSTR(TEN_PHAN_MEM_EN,:pTEN_PHAN_MEM) > 0 ");
                parameterList.Add(new OracleParameter("pTEN_PHAN_MEM", CommonConvert.ConvertToUnSign(SearchParams.TEN_PHAN_MEM.Trim().ToLower())));
            }

            // A TRANG_THAI of -1 means no status filter; any other value, including 0, must match
            // exactly.
            if (SearchParams.TRANG_THAI != -1)
            {
                queryBuilder.Append(@" AND TRANG_THAI    = :pTRANG_THAI ");
                parameterList.Add(new OracleParameter("pTRANG_THAI", SearchParams.TRANG_THAI));
            }

            // This ORDER BY sits inside the subquery that ROWNUM is taken over below, so row
            // numbers follow the name order. ROWNUM assigned at the same level as the ORDER BY
            // would number rows before sorting.
            queryBuilder.Append(@" ORDER BY TEN_CONG_TY ");

            // Pages are 1-based and both bounds are inclusive. For example, PAGE_NUMBER 3 and
            // PAGE_SIZE 10 give RowNo from (3-1)*10+1 = 21 to 10*3 = 30.
            string query = @"SELECT * FROM (SELECT DL2.*, ROWNUM AS RowNo FROM (" + queryBuilder.ToString() + ") DL2) DL3 WHERE RowNo >= " + ((SearchParams.PAGE_NUMBER - 1) * SearchParams.PAGE_SIZE + 1)
                  + " AND RowNo <= " + (SearchParams.PAGE_SIZE * SearchParams.PAGE_NUMBER);

            return context.Database.SqlQuery<NHA_PHAT_TRIEN>(query, parameterList.ToArray()).ToList();
        }

        /// <summary>
        /// Counts the rows GetDsNhaPhatTrienByParams would return across all pages. Its filters
        /// repeat that method's conditions and must be kept identical so the total agrees with the
        /// pages.
        /// </summary>
        public int GetTongSoNhaPhatTrienByParams(NhaPhatTrienSearchBO SearchParams)
        {
            List<OracleParameter> parameterList = new List<OracleParameter>();
            StringBuilder queryBuilder = new System.Text.StringBuilder();

            queryBuilder.Append(@"SELECT COUNT(1) ");
            queryBuilder.Append(@"FROM NHA_PHAT_TRIEN ");
            queryBuilder.Append(@"WHERE IS_ACTIVE = " + 0);

            if (!string.IsNullOrEmpty(SearchParams.TEN_CONG_TY))
            {
                queryBuilder.Append(@" AND INSTR(TEN_CONG_TY_EN,:pTEN_CONG_TY) > 0 ");
                parameterList.Add(new OracleParameter("pTEN_CONG_TY", CommonConvert.ConvertToUnSign(SearchParams.TEN_CONG_TY.Trim().ToLower())));
            }
            if (!string.IsNullOrEmpty(SearchParams.TEN_PHAN_MEM))
            {
                queryBuilder.Append(@" AND INSTR(TEN_PHAN_MEM_EN,:pTEN_PHAN_MEM) > 0 ");
                parameterList.Add(new OracleParameter("pTEN_PHAN_MEM", CommonConvert.ConvertToUnSign(SearchParams.TEN_PHAN_MEM.Trim().ToLower())));
            }

            if (SearchParams.TRANG_THAI != -1)
            {
                queryBuilder.Append(@" AND TRANG_THAI    = :pTRANG_THAI ");
                parameterList.Add(new OracleParameter("pTRANG_THAI", SearchParams.TRANG_THAI));
            }

            // COUNT yields a single row even when nothing matches, so the result is 0 rather than
            // missing.
            return context.Database.SqlQuery<int>(queryBuilder.ToString(), parameterList.ToArray()).FirstOrDefault();
        }

        /// <summary>
        /// Turns free text into a LIKE pattern. Backslash, percent, underscore and bracket
        /// characters are escaped with a backslash, the text is unaccented, and it is wrapped in %
        /// so it matches anywhere. The LIKE that uses it must declare backslash as its ESCAPE
        /// character for the escapes to work.
        /// </summary>
        public static string toOracleSearchLikeNameText(String searchText)
        {
            if (searchText == null)
            {
                // A null search text becomes a pattern that matches any value.
                return "%";
            }
            // Backslashes are doubled first, because doing it later would double the escapes the
            // following replacements insert. For example, a_b% becomes %a\_b\%%.
            searchText = searchText.Replace("\\", "\\\\");
            searchText = searchText.Replace("%", "\\%");
            searchText = searchText.Replace("_", "\\_");
            searchText = searchText.Replace("[", "\\[");
            searchText = searchText.Replace("]", "\\]");
            // Unaccenting runs after escaping, and no ToLower is applied here, unlike the INSTR
            // searches above.
            searchText = CommonConvert.ConvertToUnSign(searchText);
            searchText = "%" + searchText + "%";
            return searchText;
        }
	}
}
