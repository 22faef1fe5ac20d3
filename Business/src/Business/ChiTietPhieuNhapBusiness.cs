/*
 * Reads the detail of a goods-receipt transaction from Oracle through parameterised raw SQL run on
 * the inherited Entities context. It returns a header row for the receipt, the name of its
 * supplying source, the goods lines with their packaging and conversion data, and the suppliers
 * linked to a material. Each method builds its own SQL text and bind list, and EF maps the result
 * columns onto a model type by name. It then returns the first row or the whole list. The methods
 * share only the context and need no call order, though the header and line queries are all keyed
 * by GIAO_DICH_ID.
 */
using Business.Business;
using Business.CommonBusiness;
using DAL;
using DAL.Repository;
using Model;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Business.Business
{
    /// <summary>
    /// Bound to GIAO_DICH as its generic entity, but every query below goes straight to the context
    /// instead of through the repository.
    /// </summary>
    public class ChiTietPhieuNhapBusiness : GenericBussiness<GIAO_DICH>
    {
        public ChiTietPhieuNhapBusiness(Entities context = null)
            : base(null)
        {
            // The repository is built over the context the base class already holds, so it works
            // on the same context instance as the raw queries.
            repository = new GiaoDichRepository(this.context);
        }
        /// <summary>
        /// Business lấy thông tin chi tiết phiếu nhập từ nhà cung cấp
        /// </summary>
        /// <param name="GiaoDichId"></param>
        /// <returns></returns>
        public ChiTietPhieuNhapNhaCungCapBO GetCTPhieuNhapTuNhaCungCapNew(decimal GiaoDichId)
        {
            // The join yields one row per GIAO_DICH_VAT_TU line, so a receipt with three goods
            // lines gives three rows. Only the first is kept below, so SO_LUONG and DON_GIA
            // describe a single line. TONG_SO_LUONG and TONG_TIEN come back as constant 0. A
            // receipt with no goods line, or whose receiving warehouse has IS_ACTIVE other than 0,
            // gives no row. The source name is not selected here and is read with
            // GetTenNguonCungCap.
            string sqlQuery = @"SELECT gd.NGAY_GIAO_DICH,gdvt.SO_LUONG,gdvt.DON_GIA,cstc.TENCOSO AS TEN_KHO_NHAP,gd.MA_GIAO_DICH, lgd.MA_LOAI_GIAO_DICH MA_LOAI_GIAO_DICH, 
                               gd.NGUON_GIAO_DICH_ID,gd.KHO_NHAP, gd.KHO_XUAT,gd.GHI_CHU,gd.GIAO_DICH_ID,gd.NHA_CUNG_CAP_ID,gd.CAN_BO_NHAP, 
                               --CASE WHEN gd.NHA_CUNG_CAP_ID IS NOT NULL THEN (SELECT ncc.TEN_NGUON_CUNG_CAP
                                                    --FROM NGUON_CUNG_CAP ncc 
                                                    --WHERE ncc.IS_ACTIVE = 0 AND ncc.NGUON_CUNG_CAP_ID = gd.NHA_CUNG_CAP_ID)
                                    --ELSE NULL END AS TEN_NGUON_CUNG_CAP, 
                               0 AS TONG_SO_LUONG , 0 AS TONG_TIEN
                        FROM GIAO_DICH gd 
                        JOIN LOAI_GIAO_DICH lgd  ON gd.LOAI_GIAO_DICH = lgd.LOAI_GIAO_DICH_ID 
                        JOIN KHO kn ON gd.KHO_NHAP = kn.KHO_ID
                        JOIN COSOTIEMCHUNG cstc ON kn.CO_SO_QUAN_LY = cstc.COSO_ID
                        JOIN GIAO_DICH_VAT_TU gdvt ON gd.GIAO_DICH_ID = gdvt.GIAO_DICH_ID                       
                        WHERE gd.GIAO_DICH_ID = :GIAO_DICH_ID 
                        AND kn.IS_ACTIVE = 0";
            List<OracleParameter> listParam = new List<OracleParameter>();
            listParam.Add(new OracleParameter("GIAO_DICH_ID", GiaoDichId));
            // FirstOrDefault gives null when no row matches, so the branches below return either
            // the row or null.
            var data = context.Database.SqlQuery<ChiTietPhieuNhapNhaCungCapBO>(sqlQuery, listParam.ToArray()).FirstOrDefault();
            if (data != null)
            {
                return data;
            }
            else
            {
                return null;
            }

        }
        /// <summary>
        /// Business lấy thông tin tên nguồn cung cấp
        /// </summary>
        /// <param name="NguonCungCapID"></param>
        /// <returns></returns>
        public string GetTenNguonCungCap(decimal NguonCungCapID)
        {
            // Only a source row with IS_ACTIVE = 0 counts, so an unknown id or a row with another
            // IS_ACTIVE value gives no result.
            string sqlQuery = @"SELECT ncc.TEN_NGUON_CUNG_CAP
                            FROM NGUON_CUNG_CAP ncc 
                            WHERE ncc.IS_ACTIVE = 0
                            AND ncc.NGUON_CUNG_CAP_ID = :NGUON_CUNG_CAP_ID";
            List<OracleParameter> listParam = new List<OracleParameter>();
            listParam.Add(new OracleParameter("NGUON_CUNG_CAP_ID", NguonCungCapID));
            string data = context.Database.SqlQuery<string>(sqlQuery, listParam.ToArray()).FirstOrDefault();
            // No row, a null name and an empty name all collapse to string.Empty, so this method
            // never returns null.
            if (string.IsNullOrEmpty(data))
            {
                return string.Empty;
            }
            else
            {
                return data;
            }

        }
        /// <summary>
        /// Business lấy thông tin chi tiết phiếu nhập
        /// </summary>
        /// <param name="GiaoDichId"></param>
        /// <returns></returns>
        public ChiTietPhieuNhapBO GetChiTietPhieuNhapByGiaoDichID(decimal GiaoDichID)
        {
            // The receipt is joined to its receiving warehouse and that warehouse's facility with
            // inner joins, so it disappears if either is missing or has IS_ACTIVE other than 0.
            // The sending warehouse name (ttxuat) and the source transaction (gdxuat, matched on
            // NGUON_GIAO_DICH_ID) are left joins. For a receipt with no source transaction,
            // NGAY_XUAT, MA_GIAO_DICH_XUAT and TEN_NGUOI_XUAT come back null while the receipt
            // fields are still filled.
            string sqlQuery = @"select gd.MA_GIAO_DICH, gd.GIAO_DICH_ID, gd.GHI_CHU, cstc.TENCOSO  TEN_KHO_NHAP,
                            gd.CAN_BO_NHAP TEN_NGUOI_NHAP, gd.NGAY_GIAO_DICH NGAY_NHAP, gd.KHO_XUAT KHO_XUAT_ID, gdxuat.NGAY_GIAO_DICH NGAY_XUAT,
                            gdxuat.MA_GIAO_DICH MA_GIAO_DICH_XUAT, ttxuat.TENCOSO TEN_KHO_XUAT,gdxuat.CAN_BO_XUAT TEN_NGUOI_XUAT, gd.KHO_NHAP KHO_NHAP_ID
                            from GIAO_DICH gd
                            join KHO kx on gd.KHO_NHAP = kx.KHO_ID
                            join COSOTIEMCHUNG cstc on kx.CO_SO_QUAN_LY = cstc.COSO_ID
                            left join 
                            ( select k.KHO_ID, cstc.TENCOSO from KHO k
                                join COSOTIEMCHUNG cstc on k.CO_SO_QUAN_LY = cstc.COSO_ID
                                WHERE cstc.IS_ACTIVE =0 AND  k.IS_ACTIVE = 0
                            )ttxuat on ttxuat.KHO_ID = gd.KHO_XUAT

                            left join 
                            ( select gd.CAN_BO_XUAT, gd.GIAO_DICH_ID, gd.NGAY_GIAO_DICH, gd.MA_GIAO_DICH
                                from GIAO_DICH gd WHERE gd.IS_ACTIVE = 0 
                            )gdxuat on gdxuat.GIAO_DICH_ID = gd.NGUON_GIAO_DICH_ID
                            where gd.GIAO_DICH_ID = :pGIAO_DICH_ID 
                            and kx.IS_ACTIVE = 0
                            and gd.IS_ACTIVE = 0 and  cstc.IS_ACTIVE =0";
            List<OracleParameter> listParam = new List<OracleParameter>();
            listParam.Add(new OracleParameter("pGIAO_DICH_ID", GiaoDichID));
            // Null when no row passes the filters; there is no try/catch here, so database errors
            // reach the caller.
            var data = context.Database.SqlQuery<ChiTietPhieuNhapBO>(sqlQuery, listParam.ToArray()).FirstOrDefault();
            return data;
        }
        /// <summary>
        /// Business lay danh sach nha cung cap theo vat tu Id
        /// </summary>
        /// <param name="VatTuID"></param>
        /// <returns></returns>
        public List<NHA_CUNG_CAP> GetDSNhaCungCapByVatTuID(int VatTuID)
        {
            // Returns all NHA_CUNG_CAP columns for suppliers linked to the material through
            // VAT_TU_NHA_CUNG_CAP; only the link row's IS_ACTIVE is tested, not the supplier's
            // own.
            string sqlQuery = @"SELECT ncc.*
                            FROM VAT_TU_NHA_CUNG_CAP vtncc 
                            JOIN NHA_CUNG_CAP ncc ON vtncc.NHA_CUNG_CAP_ID = ncc.NHA_CUNG_CAP_ID
                            WHERE vtncc.VAT_TU_ID = :VAT_TU_ID 
                            AND vtncc.IS_ACTIVE = 0";
            List<OracleParameter> listParam = new List<OracleParameter>();
            listParam.Add(new OracleParameter("VAT_TU_ID", VatTuID));
            var data = context.Database.SqlQuery<NHA_CUNG_CAP>(sqlQuery, listParam.ToArray()).ToList();
            // An empty result is turned into null rather than an empty list, so callers must check
            // for null before iterating.
            if (data != null && data.Count > 0)
            {
                return data.ToList();
            }
            else
            {
                return null;
            }
        }
        /// <summary>
         /// Business danh sách vật tư nhập
         /// </summary>
         /// <param name="GiaoDichId"></param>
         /// <returns></returns>
        public List<DanhSachVatTuNhapTuNCCBO> GetListChiTietPhieuNhapTuNhaCungCap(decimal GiaoDichId)
        {
            try
            {
                // Inner joins to VAT_TU_NHA_SAN_XUAT, DON_VI_TINH and NHA_SAN_XUAT drop a goods
                // line entirely when its material has no active producer row for the line's
                // NHA_SAN_XUAT_ID. Rows are sorted by expiry date and then by material name, so
                // two lines expiring on the same day come out alphabetically.
                string sqlQuery = @"SELECT vt.VAT_TU_ID, vt.LOAI_VAT_TU_ID, 
                                   vt.TEN_VAT_TU,
                                   gdvt.SO_LUONG,
                                   dvt.MO_TA AS DON_VI_TINH,
                                   vattuNSX.QUY_CACH_DONG_GOI,
                                   gdvt.DON_GIA,
                                   gdvt.SO_LO,
                                   gdvt.HAN_DUNG AS HAN_SU_DUNG,
                                   gdvt.CHI_THI_DONG_BANG_ID,
                                   gdvt.CHI_THI_NHIET_DO_ID,
                                   gdvt.GIAO_DICH_VAT_TU_ID AS GIAO_DICH_VAT_TU,
                                   gdvt.NHA_SAN_XUAT_ID,
                                   vattuNSX.SO_LUONG_QUY_DOI,
                                   nsx.TEN_NHA_SAN_XUAT AS NHA_SAN_XUAT,
                                   gdvt.NHA_CUNG_CAP_ID,
                                   gdvt.NGUON_CUNG_CAP_ID,
                                   vt.TCMR
                            FROM GIAO_DICH gd JOIN GIAO_DICH_VAT_TU gdvt on gd.GIAO_DICH_ID = gdvt.GIAO_DICH_ID
                                              JOIN VAT_TU vt ON gdvt.VAT_TU_ID = vt.VAT_TU_ID
                                              JOIN VAT_TU_NHA_SAN_XUAT vattuNSX ON vattuNSX.VAT_TU_ID = vt.VAT_TU_ID AND gdvt.NHA_SAN_XUAT_ID = vattuNSX.NHA_SAN_XUAT_ID
                                              JOIN DON_VI_TINH dvt ON vattuNSX.DON_VI_TINH = dvt.DON_VI_TINH_ID
                                              JOIN NHA_SAN_XUAT nsx ON gdvt.NHA_SAN_XUAT_ID = nsx.NHA_SAN_XUAT_ID
                            WHERE gd.GIAO_DICH_ID = :GIAO_DICH_ID 
                                  AND vt.IS_ACTIVE = 0 
                                  AND gdvt.IS_ACTIVE = 0 
                                  AND vattuNSX.IS_ACTIVE = 0
                            ORDER BY gdvt.HAN_DUNG, vt.TEN_VAT_TU";
                List<OracleParameter> listParam = new List<OracleParameter>();
                listParam.Add(new OracleParameter("GIAO_DICH_ID", GiaoDichId));
                var data = context.Database.SqlQuery<DanhSachVatTuNhapTuNCCBO>(sqlQuery, listParam.ToArray()).ToList();
                // As in GetDSNhaCungCapByVatTuID, an empty result is returned as null.
                if (data != null && data.Count > 0)
                {
                    return data.ToList();
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a failed query or a column that cannot be mapped, is
                // swallowed and returned as null, the same value as an empty receipt.
                return null;
            }
        }

        /// <summary>
        /// Looks up the packaging description, conversion quantity and unit name for one material
        /// and producer pair; both the pair row and its unit must have IS_ACTIVE = 0, and null
        /// comes back when none exists or the query throws.
        /// </summary>
        public NHAP_KHO_NCC_OBJ getQuyCachDongGoiAndSoLuongQuyDoiByVatTuIdAndNhaSXId(decimal VatTuID, decimal NhaSanXuatID)
        {
            try
            {
                string sqlQuery = @"SELECT vtnsx.QUY_CACH_DONG_GOI, vtnsx.SO_LUONG_QUY_DOI, dvt.MO_TA DON_VI_TINH
                            FROM VAT_TU_NHA_SAN_XUAT vtnsx
                            JOIN DON_VI_TINH dvt on vtnsx.DON_VI_TINH = dvt.DON_VI_TINH_ID
                            WHERE vtnsx.IS_ACTIVE = 0 
                            AND dvt.IS_ACTIVE = 0
                            AND vtnsx.VAT_TU_ID = :VAT_TU_ID 
                            AND vtnsx.NHA_SAN_XUAT_ID = :NHA_SAN_XUAT_ID";
                List<OracleParameter> listParam = new List<OracleParameter>();
                listParam.Add(new OracleParameter("VAT_TU_ID", VatTuID));
                // VAT_TU_ID is added before NHA_SAN_XUAT_ID, in the order their placeholders
                // appear in the SQL; ODP.NET binds by position unless BindByName is set, so
                // swapping these two lines would swap the values.
                listParam.Add(new OracleParameter("NHA_SAN_XUAT_ID", NhaSanXuatID));
                var data = context.Database.SqlQuery<NHAP_KHO_NCC_OBJ>(sqlQuery, listParam.ToArray()).FirstOrDefault();
                if (data != null)
                {
                    return data;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Lấy danh sách vật tư trong giao dịch nhập
        /// </summary>
        /// <param name="GiaoDichID"></param>
        /// <returns></returns>
        public List<ChiTietPhieuNhapBO> GetDsVatTuTrongGiaoDich(decimal GiaoDichID)
        {
            // Lists the same goods lines as GetListChiTietPhieuNhapTuNhaCungCap, but with left
            // joins to producer data and indicator names. Lines with no matching
            // VAT_TU_NHA_SAN_XUAT row or indicator are therefore kept, with those columns null,
            // instead of dropped.
            List<OracleParameter> listParam = new List<OracleParameter>();
            StringBuilder sqlQuery = new StringBuilder();
            sqlQuery.Append($@"SELECT vt.VAT_TU_ID, ");
            sqlQuery.Append($"  vt.TEN_VAT_TU, ");
            // SO_LUONG is read twice, so the model gets both SO_LUONG and SO_LUONG_NHAP_CU holding
            // the quantity as stored.
            sqlQuery.Append($"  gdvt.SO_LUONG SO_LUONG, gdvt.SO_LUONG SO_LUONG_NHAP_CU, ");
            sqlQuery.Append($"  CT.MO_TA DON_VI_TINH, ");
            sqlQuery.Append($"  CT.QUY_CACH_DONG_GOI, ");
            sqlQuery.Append($"  gdvt.DON_GIA, ");
            sqlQuery.Append($"  gdvt.SO_LO, ");
            sqlQuery.Append($"  gdvt.NGAY_SAN_XUAT, ");
            sqlQuery.Append($"  gdvt.HAN_DUNG HAN_SU_DUNG, ");
            sqlQuery.Append($"  gdvt.CHI_THI_DONG_BANG_ID , ");
            sqlQuery.Append($"  gdvt.CHI_THI_NHIET_DO_ID, ");
            sqlQuery.Append($"  gdvt.GIAO_DICH_VAT_TU_ID GIAO_DICH_VAT_TU, ");
            sqlQuery.Append($"  gdvt.NHA_SAN_XUAT_ID, ");
            sqlQuery.Append($"  CT.SO_LUONG_QUY_DOI, ");
            sqlQuery.Append($"  vt.LOAI_VAT_TU_ID, ");
            sqlQuery.Append($"  nsx.TEN_NHA_SAN_XUAT NHA_SAN_XUAT, ");
            sqlQuery.Append($"  gdvt.NHA_CUNG_CAP_ID, ");
            sqlQuery.Append($"  gdvt.NGUON_CUNG_CAP_ID, ");
            sqlQuery.Append($"  CTND.TEN CHI_THI_NHIET_DO, ");
            sqlQuery.Append($"  CTDB.TEN CHI_THI_DONG_BANG ");
            sqlQuery.Append($"FROM GIAO_DICH gd ");
            sqlQuery.Append($"JOIN GIAO_DICH_VAT_TU gdvt ");
            sqlQuery.Append($"ON gd.GIAO_DICH_ID = gdvt.GIAO_DICH_ID ");
            sqlQuery.Append($"JOIN VAT_TU vt ");
            sqlQuery.Append($"ON gdvt.VAT_TU_ID = vt.VAT_TU_ID ");
            sqlQuery.Append($"JOIN NHA_SAN_XUAT nsx ");
            sqlQuery.Append($"ON gdvt.NHA_SAN_XUAT_ID = nsx.NHA_SAN_XUAT_ID ");
            sqlQuery.Append($"LEFT JOIN ");
            sqlQuery.Append($"  (SELECT vattuNSX.VAT_TU_ID, ");
            sqlQuery.Append($"    vattuNSX.NHA_SAN_XUAT_ID, ");
            sqlQuery.Append($"    vattuNSX.QUY_CACH_DONG_GOI, ");
            sqlQuery.Append($"    vattuNSX.SO_LUONG_QUY_DOI, ");
            sqlQuery.Append($"    dvt.MO_TA ");
            sqlQuery.Append($"  FROM VAT_TU_NHA_SAN_XUAT vattuNSX ");
            sqlQuery.Append($"  JOIN DON_VI_TINH dvt ");
            sqlQuery.Append($"  ON vattuNSX.DON_VI_TINH  = dvt.DON_VI_TINH_ID ");
            sqlQuery.Append($"  WHERE vattuNSX.IS_ACTIVE =0 ");
            sqlQuery.Append($"  ) CT ON CT.VAT_TU_ID     = vt.VAT_TU_ID ");
            // The derived table is matched on both material and producer, so a material with
            // several producers contributes only the row for this line's producer.
            sqlQuery.Append($"AND gdvt.NHA_SAN_XUAT_ID   = CT.NHA_SAN_XUAT_ID ");
            // CHI_THI_TINH_TRANG_VAC_XIN is joined twice under separate aliases because each line
            // points to two indicators, CHI_THI_NHIET_DO_ID and CHI_THI_DONG_BANG_ID, and each
            // needs its own name column.
            sqlQuery.Append($"LEFT JOIN ");
            sqlQuery.Append($"  (SELECT tt.TEN, ");
            sqlQuery.Append($"    tt.CHI_THI_ID ");
            sqlQuery.Append($"  FROM CHI_THI_TINH_TRANG_VAC_XIN tt ");
            sqlQuery.Append($"  WHERE tt.IS_ACTIVE = 0 ");
            sqlQuery.Append($"  ) CTND ");
            sqlQuery.Append($"ON CTND.CHI_THI_ID = gdvt.CHI_THI_NHIET_DO_ID ");
            sqlQuery.Append($"LEFT JOIN ");
            sqlQuery.Append($"  (SELECT tt.TEN, ");
            sqlQuery.Append($"    tt.CHI_THI_ID ");
            sqlQuery.Append($"  FROM CHI_THI_TINH_TRANG_VAC_XIN tt ");
            sqlQuery.Append($"  WHERE tt.IS_ACTIVE = 0 ");
            sqlQuery.Append($"  ) CTDB ");
            sqlQuery.Append($"ON CTDB.CHI_THI_ID    = gdvt.CHI_THI_DONG_BANG_ID ");
            sqlQuery.Append($"WHERE gd.GIAO_DICH_ID = :pGIAO_DICH_ID ");
            sqlQuery.Append($"AND vt.IS_ACTIVE      = 0 ");
            sqlQuery.Append($"AND gdvt.IS_ACTIVE    =0 ");
            sqlQuery.Append($"ORDER BY gdvt.HAN_DUNG ASC, ");
            sqlQuery.Append($"  vt.TEN_VAT_TU");
            listParam.Add(new OracleParameter("pGIAO_DICH_ID", GiaoDichID));
            // ToList gives an empty list, not null, when the receipt has no active lines;
            // exceptions are not caught.
            var data = context.Database.SqlQuery<ChiTietPhieuNhapBO>(sqlQuery.ToString(), listParam.ToArray()).ToList();
            return data.ToList();

        }
    }
}
