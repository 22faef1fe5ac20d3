/*
 * Supplies an Entity Framework 6 context over a mapped model, with one DbSet per mapped entity
 * set, and works out the connection string each context opens with. The parameterless and named
 * constructors both go through GetConnString, which caches one result per name in the shared
 * static CnnStr dictionary. When the EncryptConnectionString app setting is "true", GetConnString
 * reads the named connectionStrings entry and passes it through Decrypt. Otherwise it hands EF a
 * "name=" reference so EF resolves the entry itself. The DbConnection constructor skips that
 * lookup, and OnModelCreating refuses Code First model building, so the model must come from
 * mapping metadata carried by the connection.
 */
namespace Model.TCMR
{
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Data.Common;
    
    /// <summary>
    /// DbContext instances are not thread-safe, so create one per unit of work; only the static
    /// connection-string cache is shared between instances.
    /// </summary>
    public class Entities : DbContext
    {
        /// <summary>
        /// Uses the config entry named "Entities": with encryption off, GetConnString("Entities")
        /// returns "name=Entities", and EF looks that entry up.
        /// </summary>
        public Entities()
            : base(GetConnString("Entities"))
        {
        }
    
        /// <summary>
        /// Passing true for contextOwnsConnection makes disposing the context also dispose conn, so
        /// callers should neither reuse nor dispose it themselves; no caching or decryption happens
        /// on this path.
        /// </summary>
        public Entities(DbConnection conn)
            : base(conn,true)
        {
        }
    
        /// <summary>
        /// Selects another config entry by name, and each distinct name gets its own slot in
        /// CnnStr, so two names can reach two databases in one process.
        /// </summary>
        public Entities(string EntitiesName)
            : base(GetConnString(EntitiesName))
        {
        }
        /// <summary>
        /// Returns either a decrypted connection string or a "name=" reference, computed once per
        /// name and cached in CnnStr, so later changes to the config file are not seen for the life
        /// of the process.
        /// </summary>
        public static string GetConnString(string entitiesName = "Entities")
        {
            // The lock covers the whole if/else that follows, making the check and the insert one
            // atomic step, so concurrent first callers for a name decrypt it only once and the
            // rest read the cached value.
            lock (CnnStr)
            if (CnnStr.ContainsKey(entitiesName) && CnnStr[entitiesName] != null)
                return CnnStr[entitiesName];
            else
            {
                // AppSettings yields null when the key is absent, and the coalesce on the next
                // line turns that into "false"; the comparison is ordinal and case-sensitive, so
                // "True" or "TRUE" take the plain branch.
                var dbConfig = System.Configuration.ConfigurationManager.AppSettings["EncryptConnectionString"];
                if ((dbConfig ?? "false") == "true")
                {
                    // The collection indexer returns null for an unknown name, so a missing entry
                    // throws here; the stored text must be Base64 ciphertext whose plaintext is a
                    // connection string DbContext can open.
                    var encryptCnnStr = System.Configuration.ConfigurationManager.ConnectionStrings[entitiesName].ConnectionString;

                    // If Decrypt throws (bad Base64, wrong key, bad padding), the exception
                    // propagates before this assignment, nothing is cached, and the next call
                    // tries again.
                    CnnStr[entitiesName] = Entities.Decrypt(encryptCnnStr);
                }
                else
                {
                    // The "name=" prefix makes EF resolve the named config entry itself and throw
                    // if it is absent, instead of treating the text as a database name or a raw
                    // connection string.
                    CnnStr[entitiesName] = "name=" + entitiesName;
                }

                return CnnStr[entitiesName];
            }
        }

        /// <summary>
        /// Reverses Base64-encoded Rijndael ciphertext using a key and IV derived from a fixed
        /// password, and returns the plaintext decoded as UTF-16. The ciphertext must have been
        /// produced with the same password, salt rule, key and IV sizes and text encoding;
        /// otherwise this either throws a CryptographicException on padding or returns meaningless
        /// text.
        /// </summary>
        public static string Decrypt(string TextToBeDecrypted)
        {
            // RijndaelManaged defaults to a 128-bit block, CBC mode and PKCS7 padding, and the
            // decryptor created below inherits all three.
            System.Security.Cryptography.RijndaelManaged RijndaelCipher = new System.Security.Cryptography.RijndaelManaged();

            string Password = "PLACEHOLDER_PASSWORD";

            // Input that is not valid Base64 throws FormatException here, before any cipher work.
            byte[] EncryptedData = Convert.FromBase64String(TextToBeDecrypted);
            // The salt is the ASCII bytes of the password's length written as decimal digits, so
            // it changes only when the length of the password changes.
            byte[] Salt = System.Text.Encoding.ASCII.GetBytes(Password.Length.ToString());


            // PasswordDeriveBytes uses its default hash and iteration count. Each GetBytes call
            // continues the same derived output rather than restarting it.
            using (System.Security.Cryptography.PasswordDeriveBytes SecretKey = new System.Security.Cryptography.PasswordDeriveBytes(Password, Salt))
            {
                // The first 32 derived bytes become the 256-bit key and the next 16 the 128-bit
                // IV, matching the block size. Swapping the two calls or changing either size
                // changes both values and breaks decryption of existing ciphertext.
                System.Security.Cryptography.ICryptoTransform Decryptor = RijndaelCipher.CreateDecryptor(SecretKey.GetBytes(32), SecretKey.GetBytes(16));

                using (var memoryStream = new System.IO.MemoryStream(EncryptedData))
                using (var cryptoStream = new System.Security.Cryptography.CryptoStream((System.IO.Stream)memoryStream, Decryptor, System.Security.Cryptography.CryptoStreamMode.Read))
                {
                    // The buffer is sized to the ciphertext because PKCS7 plaintext is always
                    // shorter. For example, 64 bytes of ciphertext yield at most 63 bytes of
                    // plaintext.
                    byte[] PlainText = new byte[EncryptedData.Length];

                    // DecryptedCount is the number of bytes actually written after padding
                    // removal, and only that prefix of PlainText is decoded below.
                    int DecryptedCount = cryptoStream.Read(PlainText, 0, PlainText.Length);

                    memoryStream.Close();
                    cryptoStream.Close();

                    // Encoding.Unicode is UTF-16 little-endian, two bytes per character here, so
                    // for example 40 decrypted bytes become a 20-character string.
                    string DecryptedData = System.Text.Encoding.Unicode.GetString(PlainText, 0, DecryptedCount);
                    RijndaelCipher.Dispose();
                    return DecryptedData;
                }
            }

        }

        /// <summary>
        /// The model has to come from mapping metadata named in the connection string. If EF falls
        /// back to building the model by Code First, for instance when the DbConnection constructor
        /// receives a plain store connection, this throws rather than inferring a model from the
        /// classes.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }

        /// <summary>
        /// DbContext finds and fills these public DbSet properties at construction. Each entity
        /// type must exist in the mapping metadata, or the first query against that set fails.
        /// </summary>
        public DbSet<BAO_CAO_SO_DOI_TUONG> BAO_CAO_SO_DOI_TUONG { get; set; }
        public DbSet<BC_TCMR04_TIEM_UV> BC_TCMR04_TIEM_UV { get; set; }
        public DbSet<BC_TCMR04_TIEM_UV_CHI_TIET> BC_TCMR04_TIEM_UV_CHI_TIET { get; set; }
        public DbSet<BC_TCMR05_BTN> BC_TCMR05_BTN { get; set; }
        public DbSet<BC_TCMR05_BTN_CHI_TIET> BC_TCMR05_BTN_CHI_TIET { get; set; }
        public DbSet<BC_TCMR06_UVSS> BC_TCMR06_UVSS { get; set; }
        public DbSet<BC_TCMR06_UVSS_CHI_TIET> BC_TCMR06_UVSS_CHI_TIET { get; set; }
        public DbSet<BC_TCMR07_VU_DICH> BC_TCMR07_VU_DICH { get; set; }
        public DbSet<BC_TCMR07_VU_DICH_CHI_TIET> BC_TCMR07_VU_DICH_CHI_TIET { get; set; }
        public DbSet<BENH_TRUYEN_NHIEM> BENH_TRUYEN_NHIEM { get; set; }
        public DbSet<CAN_BO> CAN_BO { get; set; }
        public DbSet<CAU_HINH_KHO> CAU_HINH_KHO { get; set; }
        public DbSet<CAUHINH_HETHONG> CAUHINH_HETHONG { get; set; }
        public DbSet<CHI_THI_TINH_TRANG_VAC_XIN> CHI_THI_TINH_TRANG_VAC_XIN { get; set; }
        public DbSet<CHUC_VU> CHUC_VU { get; set; }
        public DbSet<DAI_LY> DAI_LY { get; set; }
        public DbSet<DAN_TOC> DAN_TOC { get; set; }
        public DbSet<DANH_SACH_VACXIN_TIEM> DANH_SACH_VACXIN_TIEM { get; set; }
        public DbSet<DATA_AUDIT> DATA_AUDIT { get; set; }
        public DbSet<DICH_VU> DICH_VU { get; set; }
        public DbSet<DICH_VU_CHI_TIET> DICH_VU_CHI_TIET { get; set; }
        public DbSet<DICH_VU_DANG_KY> DICH_VU_DANG_KY { get; set; }
        public DbSet<DICH_VU_LOAI_DOI_TUONG> DICH_VU_LOAI_DOI_TUONG { get; set; }
        public DbSet<DM_NGUOIDUNG> DM_NGUOIDUNG { get; set; }
        public DbSet<DM_VAITRO> DM_VAITRO { get; set; }
        public DbSet<DM_XUTRI> DM_XUTRI { get; set; }
        public DbSet<DOI_TUONG_THEO_DOI> DOI_TUONG_THEO_DOI { get; set; }
        public DbSet<DON_VI_TINH> DON_VI_TINH { get; set; }
        public DbSet<GIAO_DICH> GIAO_DICH { get; set; }
        public DbSet<GIAO_DICH_VAT_TU> GIAO_DICH_VAT_TU { get; set; }
        public DbSet<HINH_THUC_TIEM> HINH_THUC_TIEM { get; set; }
        public DbSet<KE_HOACH_TIEM_CHI_TIET> KE_HOACH_TIEM_CHI_TIET { get; set; }
        public DbSet<KE_HOACH_TIEM_VACXIN> KE_HOACH_TIEM_VACXIN { get; set; }
        public DbSet<KHANGNGUYEN> KHANGNGUYEN { get; set; }
        public DbSet<KHO> KHO { get; set; }
        public DbSet<KHO_VAT_TU> KHO_VAT_TU { get; set; }
        public DbSet<LICH_SU_DANG_KY> LICH_SU_DANG_KY { get; set; }
        public DbSet<LICH_SU_DANG_NHAP> LICH_SU_DANG_NHAP { get; set; }
        public DbSet<LICH_SU_GIAO_DICH> LICH_SU_GIAO_DICH { get; set; }
        public DbSet<LICH_SU_GIAO_DICH_VAS> LICH_SU_GIAO_DICH_VAS { get; set; }
        public DbSet<LICH_SU_MANG_THAI> LICH_SU_MANG_THAI { get; set; }
        public DbSet<LICH_SU_NAP_TIEN> LICH_SU_NAP_TIEN { get; set; }
        public DbSet<LICH_SU_PHAN_UNG_SAU_TIEM> LICH_SU_PHAN_UNG_SAU_TIEM { get; set; }
        public DbSet<LICH_SU_TIEM_2> LICH_SU_TIEM_2 { get; set; }
        public DbSet<LOAI_DOI_TUONG> LOAI_DOI_TUONG { get; set; }
        public DbSet<LOAI_GIAO_DICH> LOAI_GIAO_DICH { get; set; }
        public DbSet<LOAI_TIN_NHAN> LOAI_TIN_NHAN { get; set; }
        public DbSet<LOAI_VAT_TU> LOAI_VAT_TU { get; set; }
        public DbSet<MA_DOI_TUONG> MA_DOI_TUONG { get; set; }
        public DbSet<MUI_TIEM_2> MUI_TIEM_2 { get; set; }
        public DbSet<NGUON_CUNG_CAP> NGUON_CUNG_CAP { get; set; }
        public DbSet<NHA_CUNG_CAP> NHA_CUNG_CAP { get; set; }
        public DbSet<NHA_SAN_XUAT> NHA_SAN_XUAT { get; set; }
        public DbSet<NIIS_IP_LOCK> NIIS_IP_LOCK { get; set; }
        public DbSet<NIIS_LICH_SU_DANG_NHAP> NIIS_LICH_SU_DANG_NHAP { get; set; }
        public DbSet<PHAC_DO_KHANG_NGUYEN> PHAC_DO_KHANG_NGUYEN { get; set; }
        public DbSet<PHAC_DO_TIEM_CHUNG_RUT_GON> PHAC_DO_TIEM_CHUNG_RUT_GON { get; set; }
        public DbSet<PHAN_UNG_SAU_TIEM> PHAN_UNG_SAU_TIEM { get; set; }
        public DbSet<QUOC_GIA> QUOC_GIA { get; set; }
        public DbSet<SO_DO_CO_THE> SO_DO_CO_THE { get; set; }
        public DbSet<STC_DOI_TUONG_TAM> STC_DOI_TUONG_TAM { get; set; }
        public DbSet<STC_IP_LOCK> STC_IP_LOCK { get; set; }
        public DbSet<SU_KIEN> SU_KIEN { get; set; }
        public DbSet<THANH_PHAN_BUOI_TIEM> THANH_PHAN_BUOI_TIEM { get; set; }
        public DbSet<THEO_DOI_SAU_TIEM> THEO_DOI_SAU_TIEM { get; set; }
        public DbSet<THIET_BI_DANG_NHAP> THIET_BI_DANG_NHAP { get; set; }
        public DbSet<THON_AP> THON_AP { get; set; }
        public DbSet<THUC_HIEN_TIEM> THUC_HIEN_TIEM { get; set; }
        public DbSet<THUE_BAO> THUE_BAO { get; set; }
        public DbSet<THUE_BAO_CAU_HINH> THUE_BAO_CAU_HINH { get; set; }
        public DbSet<TIEP_DON> TIEP_DON { get; set; }
        public DbSet<TINH> TINH { get; set; }
        public DbSet<TON_GIAO> TON_GIAO { get; set; }
        public DbSet<TRINH_DO_CHUYEN_MON> TRINH_DO_CHUYEN_MON { get; set; }
        public DbSet<VACXIN_2> VACXIN_2 { get; set; }
        public DbSet<VACXIN_KHANG_NGUYEN> VACXIN_KHANG_NGUYEN { get; set; }
        public DbSet<VAITRO_CHUCNANG> VAITRO_CHUCNANG { get; set; }
        public DbSet<VAITRO_THAOTAC> VAITRO_THAOTAC { get; set; }
        public DbSet<VAT_TU_NHA_CUNG_CAP> VAT_TU_NHA_CUNG_CAP { get; set; }
        public DbSet<VAT_TU_NHA_SAN_XUAT> VAT_TU_NHA_SAN_XUAT { get; set; }
        public DbSet<VI_TIEM_CHUNG> VI_TIEM_CHUNG { get; set; }
        public DbSet<VUNG_MIEN> VUNG_MIEN { get; set; }
        public DbSet<XU_TRI_SAU_TIEM> XU_TRI_SAU_TIEM { get; set; }
        public DbSet<CAUHINH_THOIGIAN> CAUHINH_THOIGIAN { get; set; }
        public DbSet<DOI_TUONG_2> DOI_TUONG_2 { get; set; }
        public DbSet<HUYEN> HUYEN { get; set; }
        public DbSet<VAT_TU> VAT_TU { get; set; }
        public DbSet<XA> XA { get; set; }
        public DbSet<THONG_BAO> THONG_BAO { get; set; }
        public DbSet<DOI_TUONG_DANG_KY_DICH_VU> DOI_TUONG_DANG_KY_DICH_VU { get; set; }
        public DbSet<NHA_PHAT_TRIEN> NHA_PHAT_TRIEN { get; set; }
        public DbSet<DANH_SACH_TRE_TIEM> DANH_SACH_TRE_TIEM { get; set; }
        public DbSet<BC_DINH_DUONG_ATTRIBUTE> BC_DINH_DUONG_ATTRIBUTE { get; set; }
        public DbSet<BC_DINH_DUONG_ENTITY> BC_DINH_DUONG_ENTITY { get; set; }
        public DbSet<BC_DINH_DUONG_VALUE> BC_DINH_DUONG_VALUE { get; set; }
        public DbSet<EHEALTH_CAU_HINH_DONG_BO> EHEALTH_CAU_HINH_DONG_BO { get; set; }
        public DbSet<DM_CHUCNANG> DM_CHUCNANG { get; set; }
        public DbSet<DM_THAOTAC> DM_THAOTAC { get; set; }
        public DbSet<CHI_SO_DINH_DUONG> CHI_SO_DINH_DUONG { get; set; }
        public DbSet<DIA_DIEM_TIEM> DIA_DIEM_TIEM { get; set; }
        public DbSet<LICH_SU_NAP_TIEN_DAI_LY> LICH_SU_NAP_TIEN_DAI_LY { get; set; }
        public DbSet<LOG_TIN_NHAN> LOG_TIN_NHAN { get; set; }
        public DbSet<COSOTIEMCHUNG> COSOTIEMCHUNG { get; set; }
        public DbSet<KE_HOACH_TIEM> KE_HOACH_TIEM { get; set; }
        public DbSet<KHO_CHI_TIET> KHO_CHI_TIET { get; set; }
        public DbSet<TCDV_DAI_LY> TCDV_DAI_LY { get; set; }
        public DbSet<TCDV_DICH_VU_DANG_KY> TCDV_DICH_VU_DANG_KY { get; set; }
        public DbSet<TCDV_LICH_SU_GUI_TIN> TCDV_LICH_SU_GUI_TIN { get; set; }
        public DbSet<TCDV_LICH_SU_NAP_TIEN> TCDV_LICH_SU_NAP_TIEN { get; set; }
        public DbSet<TON_DAU_KY> TON_DAU_KY { get; set; }
        public DbSet<TON_DAU_KY_CHI_TIET> TON_DAU_KY_CHI_TIET { get; set; }
        public DbSet<LICH_SU_TIEM_KHANG_NGUYEN> LICH_SU_TIEM_KHANG_NGUYEN { get; set; }
        public DbSet<TCMR_MAU_TIN_NHAN> TCMR_MAU_TIN_NHAN { get; set; }
        public DbSet<DANH_SACH_TRE_DINH_DUONG> DANH_SACH_TRE_DINH_DUONG { get; set; }
        public DbSet<DIA_DIEM_DINH_DUONG> DIA_DIEM_DINH_DUONG { get; set; }
        public DbSet<KE_HOACH_DINH_DUONG> KE_HOACH_DINH_DUONG { get; set; }
        public DbSet<TCMR_CAU_HINH_DICH_VU> TCMR_CAU_HINH_DICH_VU { get; set; }
        public DbSet<KE_HOACH_DU_TRU> KE_HOACH_DU_TRU { get; set; }
        public DbSet<KE_HOACH_DU_TRU_CHI_TIET> KE_HOACH_DU_TRU_CHI_TIET { get; set; }
        public DbSet<CAU_HINH_DAI_LY> CAU_HINH_DAI_LY { get; set; }
        public DbSet<CAU_HINH_DAI_LY_ATTRIBUTE> CAU_HINH_DAI_LY_ATTRIBUTE { get; set; }
        public DbSet<CAU_HINH_DAI_LY_VALUE> CAU_HINH_DAI_LY_VALUE { get; set; }
        public DbSet<KE_HOACH_VAC_XIN> KE_HOACH_VAC_XIN { get; set; }
        public DbSet<KE_HOACH_VAC_XIN_CHI_TIET> KE_HOACH_VAC_XIN_CHI_TIET { get; set; }
        public DbSet<LICH_NHAN_TIN> LICH_NHAN_TIN { get; set; }
        public DbSet<TAI_LIEU_DINH_KEM> TAI_LIEU_DINH_KEM { get; set; }
        public DbSet<TCDV_BIEN_DONG_SO_DU> TCDV_BIEN_DONG_SO_DU { get; set; }
        public DbSet<TCDV_CAU_HINH_DICH_VU> TCDV_CAU_HINH_DICH_VU { get; set; }
        public DbSet<TCDV_CH_DV_PHAN_MEM> TCDV_CH_DV_PHAN_MEM { get; set; }
        public DbSet<TCDV_DANG_KY_PHAN_MEM> TCDV_DANG_KY_PHAN_MEM { get; set; }
        public DbSet<TCDV_DICH_VU_PHAN_MEM> TCDV_DICH_VU_PHAN_MEM { get; set; }
        public DbSet<TCDV_DL_TL_DINH_KEM> TCDV_DL_TL_DINH_KEM { get; set; }
        public DbSet<TCDV_IP_WHITE_LIST> TCDV_IP_WHITE_LIST { get; set; }
        public DbSet<TCDV_THUE_BAO_PHAN_MEM> TCDV_THUE_BAO_PHAN_MEM { get; set; }
        public DbSet<TCMR_BIEN_DONG_SO_DU> TCMR_BIEN_DONG_SO_DU { get; set; }
        public DbSet<TIN_NHAN_MOI_TIEM> TIN_NHAN_MOI_TIEM { get; set; }
        public DbSet<CHI_SO_DINH_DUONG_LMS> CHI_SO_DINH_DUONG_LMS { get; set; }
        public DbSet<BC_TIEM_CHUNG> BC_TIEM_CHUNG { get; set; }
        public DbSet<BC_TIEM_CHUNG_ATTRIBUTE> BC_TIEM_CHUNG_ATTRIBUTE { get; set; }
        public DbSet<BC_TIEM_CHUNG_VALUE> BC_TIEM_CHUNG_VALUE { get; set; }
        public DbSet<ELASTIC_SYNC> ELASTIC_SYNC { get; set; }
        public DbSet<KHANG_NGUYEN_MO_TA> KHANG_NGUYEN_MO_TA { get; set; }
        public DbSet<KHUNG_THOI_GIAN_DAT_TIEM> KHUNG_THOI_GIAN_DAT_TIEM { get; set; }
        public DbSet<KIEN_THUC> KIEN_THUC { get; set; }
        public DbSet<LICH_DAT_TIEM> LICH_DAT_TIEM { get; set; }
        public DbSet<LICH_DAT_TIEM_VACXIN> LICH_DAT_TIEM_VACXIN { get; set; }
        public DbSet<NGAY_LE> NGAY_LE { get; set; }
        public DbSet<STC_THONG_BAO> STC_THONG_BAO { get; set; }
        public DbSet<SYSTEM_PARAMETER> SYSTEM_PARAMETER { get; set; }
        public DbSet<TCDV_LICH_SU_NAP_TIEN_VTPAY> TCDV_LICH_SU_NAP_TIEN_VTPAY { get; set; }
        public DbSet<DOI_TUONG_ELASTICSEARCH_SYNC> DOI_TUONG_ELASTICSEARCH_SYNC { get; set; }
        public DbSet<LICH_SU_TIEM_SYNC> LICH_SU_TIEM_SYNC { get; set; }
        public DbSet<TIN_NHAN_MOI_UONG_VTM_A> TIN_NHAN_MOI_UONG_VTM_A { get; set; }
        public DbSet<TCDV_THUE_BAO_SMS> TCDV_THUE_BAO_SMS { get; set; }
        public DbSet<TCMR_THUE_BAO> TCMR_THUE_BAO { get; set; }
        public DbSet<LICH_SU_DPT_VGB_HIB> LICH_SU_DPT_VGB_HIB { get; set; }
        public DbSet<TCMR_LICH_SU_NAP_TIEN_VTPAY> TCMR_LICH_SU_NAP_TIEN_VTPAY { get; set; }
        public DbSet<LY_DO_NGUNG_THEO_DOI> LY_DO_NGUNG_THEO_DOI { get; set; }
        public DbSet<TCDV_QUY_MO_PHAN_MEM> TCDV_QUY_MO_PHAN_MEM { get; set; }
        public DbSet<TCMR_LICH_SU_DB_BCCS_NT_VTPAY> TCMR_LICH_SU_DB_BCCS_NT_VTPAY { get; set; }
        public DbSet<DOI_TUONG_NGUNG_THEO_DOI> DOI_TUONG_NGUNG_THEO_DOI { get; set; }
        public DbSet<TCDV_LICH_SU_DB_BCCS_NT_VTPAY> TCDV_LICH_SU_DB_BCCS_NT_VTPAY { get; set; }
        public DbSet<LICH_SU_GOP_DOI_TUONG> LICH_SU_GOP_DOI_TUONG { get; set; }
        public DbSet<THUE_BAO_XAC_ZALTEBEX> THUE_BAO_XAC_ZALTEBEX { get; set; }
        public DbSet<THUE_BAO_XAC_ZALTEBEX_IMAGE> THUE_BAO_XAC_ZALTEBEX_IMAGE { get; set; }
        public DbSet<BC_02_01> BC_02_01 { get; set; }
        public DbSet<REPORT_CONTROLLER> REPORT_CONTROLLER { get; set; }
        public DbSet<TCMR_TYPE> TCMR_TYPE { get; set; }
        public DbSet<BINARY_OBJECT> BINARY_OBJECT { get; set; }
        public DbSet<LICH_SU_DOISOAT_VTPAY> LICH_SU_DOISOAT_VTPAY { get; set; }
        public DbSet<TCDV_LICH_SU_DB_VTPAY_TC> TCDV_LICH_SU_DB_VTPAY_TC { get; set; }
        public DbSet<TCMR_LICH_SU_DB_VTPAY_TC> TCMR_LICH_SU_DB_VTPAY_TC { get; set; }
        public DbSet<TCDV_LICH_SU_NHAN_TIEN_VTPAY> TCDV_LICH_SU_NHAN_TIEN_VTPAY { get; set; }
        public DbSet<DM_API> DM_API { get; set; }
        public DbSet<DM_NGUOIDUNG_API> DM_NGUOIDUNG_API { get; set; }
        public DbSet<DM_NHOM_API> DM_NHOM_API { get; set; }
        public DbSet<GIAO_DICH_NHAP_SOLO> GIAO_DICH_NHAP_SOLO { get; set; }
        public DbSet<YEUCAU_DONVI> YEUCAU_DONVI { get; set; }
        public DbSet<BC_TH_QL_DT> BC_TH_QL_DT { get; set; }
        public DbSet<BC_TH_QL_DT_VALUE> BC_TH_QL_DT_VALUE { get; set; }
        public DbSet<TCMR_LICH_SU_NHAN_TIEN_VTPAY> TCMR_LICH_SU_NHAN_TIEN_VTPAY { get; set; }
        public DbSet<TCDV_LICH_SU_CHUYEN_TIEN_VTPAY> TCDV_LICH_SU_CHUYEN_TIEN_VTPAY { get; set; }
        public DbSet<TCMR_LICH_SU_CHUYEN_TIEN_VTPAY> TCMR_LICH_SU_CHUYEN_TIEN_VTPAY { get; set; }
        public DbSet<GIAO_DICH_SYNC> GIAO_DICH_SYNC { get; set; }
        public DbSet<THONG_BAO_HE_THONG> THONG_BAO_HE_THONG { get; set; }
        public DbSet<DOI_TUONG_2_COVID> DOI_TUONG_2_COVID { get; set; }
        public DbSet<DOI_TUONG_ES_CV_SYNC> DOI_TUONG_ES_CV_SYNC { get; set; }
        public DbSet<KHAM_SANG_LOC> KHAM_SANG_LOC { get; set; }
        public DbSet<DM_NGHENGHIEP> DM_NGHENGHIEP { get; set; }
        public DbSet<BC_TD_TD_PHANHOI_TONGHOP> BC_TD_TD_PHANHOI_TONGHOP { get; set; }
        public DbSet<BC_TD_TD_PHANHOI_CHITIET> BC_TD_TD_PHANHOI_CHITIET { get; set; }
        public DbSet<BC_TCCOVID_HN> BC_TCCOVID_HN { get; set; }
        public DbSet<LICH_SU_TIEM_CV_SYNC_HSSK> LICH_SU_TIEM_CV_SYNC_HSSK { get; set; }
        public DbSet<BC_TCCOVID_HN_CHI_TIET> BC_TCCOVID_HN_CHI_TIET { get; set; }
        public DbSet<DOI_TUONG_NGAY_TIEM> DOI_TUONG_NGAY_TIEM { get; set; }
        public DbSet<VAITRO_CHUCNANG_COVID> VAITRO_CHUCNANG_COVID { get; set; }
        public DbSet<VAITRO_THAOTAC_COVID> VAITRO_THAOTAC_COVID { get; set; }
        public DbSet<DM_DONVI> DM_DONVI { get; set; }
        /// <summary>
        /// The cache is shared by every context and thread in the process and is keyed by
        /// entity-container name. Each value is either a decrypted connection string or a "name="
        /// reference. GetConnString reads and writes it under a lock on the dictionary itself, so
        /// any other code that touches it should take the same lock.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, string> CnnStr = new System.Collections.Generic.Dictionary<string, string>();
    }
}
