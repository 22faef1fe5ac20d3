/*
 * Reads the goods lines of an issue transaction from Oracle with one parameterised SQL query over
 * the inherited Entities context, and EF maps each row to DanhSachVatTuXuatBO by column name. Each
 * line is joined to its material, its producer data, its unit and two indicator names. The result
 * is sorted by expiry date and then by material name.
 */
using Business.CommonBusiness;
using DAL.Repository;
using Model;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Business.Business
{
    public class ChiTietPhieuXuatBusiness : GenericBussiness<GIAO_DICH>
    {
        public ChiTietPhieuXuatBusiness(Entities context = null)
            : base(null)
        {
            // The repository wraps the context held by the base class; the query below uses that
            // context directly.
            repository = new GiaoDichRepository(this.context);
        }

        /// <summary>
        /// Business danh sách vật tư xuất
        /// </summary>
        /// <param name="GiaoDichId"></param>
        /// <returns></returns>
        public List<DanhSachVatTuXuatBO> GetListVatTuTrongPhieuXuat(decimal? GiaoDichId)
        {
            StringBuilder sqlQueryBuilder = new StringBuilder();
            List<OracleParameter> listParam = new List<OracleParameter>();
            sqlQueryBuilder.Append($@"SELECT vt.VAT_TU_ID, vt.LOAI_VAT_TU_ID, ");
            sqlQueryBuilder.Append($"  vt.TEN_VAT_TU, ");
            // SO_LUONG is read under both SO_LUONG_XUAT and SO_LUONG_XUAT_GOC, so the model
            // carries the stored quantity twice; SO_LUONG_DA_NHAP and SO_LIEU_XUAT further down
            // are constant 0.
            sqlQueryBuilder.Append($"  gdvt.SO_LUONG SO_LUONG_XUAT, ");
            sqlQueryBuilder.Append($"  gdvt.SO_LUONG SO_LUONG_XUAT_GOC, ");
            sqlQueryBuilder.Append($"  gdvt.SO_LO, ");
            sqlQueryBuilder.Append($"  nsx.TEN_NHA_SAN_XUAT, ");
            sqlQueryBuilder.Append($"  gdvt.NGAY_SAN_XUAT, ");
            sqlQueryBuilder.Append($"  gdvt.HAN_DUNG HAN_SU_DUNG, ");
            sqlQueryBuilder.Append($"  gdvt.DON_GIA GIA_DON_VI, ");
            sqlQueryBuilder.Append($"  gdvt.NHA_CUNG_CAP_ID, ");
            sqlQueryBuilder.Append($"  gdvt.NGUON_CUNG_CAP_ID, ");
            sqlQueryBuilder.Append($"  gdvt.CHI_THI_DONG_BANG_ID CHI_THI_DONG_BANG, ");
            sqlQueryBuilder.Append($"  gdvt.CHI_THI_NHIET_DO_ID CHI_THI_NHIET_DO, ");
            sqlQueryBuilder.Append($"  ctnd.TEN CHI_THI_NHIET_DO_STR, ");
            sqlQueryBuilder.Append($"  ctdb.TEN CHI_THI_DONG_BANG_STR , ");
            sqlQueryBuilder.Append($"  vtnsx.QUY_CACH_DONG_GOI, ");
            sqlQueryBuilder.Append($"  vtnsx.SO_LUONG_QUY_DOI, ");
            sqlQueryBuilder.Append($"  dvt.MO_TA DON_VI_TINH, ");
            sqlQueryBuilder.Append($"  0 AS SO_LUONG_DA_NHAP, ");
            sqlQueryBuilder.Append($"  0 AS SO_LIEU_XUAT, ");
            sqlQueryBuilder.Append($"  vtnsx.NHA_SAN_XUAT_ID ");
            sqlQueryBuilder.Append($"FROM GIAO_DICH gd ");
            sqlQueryBuilder.Append($"JOIN GIAO_DICH_VAT_TU gdvt  ON gd.GIAO_DICH_ID = gdvt.GIAO_DICH_ID ");
            sqlQueryBuilder.Append($"JOIN VAT_TU vt  ON gdvt.VAT_TU_ID = vt.VAT_TU_ID ");
            // This join matches only on producer id. The material match is in the WHERE clause
            // (vtnsx.VAT_TU_ID = gdvt.VAT_TU_ID), and the two together keep one row per line for
            // its material and producer pair.
            sqlQueryBuilder.Append($"JOIN VAT_TU_NHA_SAN_XUAT vtnsx  ON gdvt.NHA_SAN_XUAT_ID = vtnsx.NHA_SAN_XUAT_ID ");
            // Producer, unit and both indicators are left joins with their IS_ACTIVE test inside
            // the ON clause, so a missing or inactive record leaves the name null without dropping
            // the line.
            sqlQueryBuilder.Append($"LEFT JOIN NHA_SAN_XUAT nsx  ON vtnsx.NHA_SAN_XUAT_ID = nsx.NHA_SAN_XUAT_ID AND nsx.IS_ACTIVE        =0 ");
            sqlQueryBuilder.Append($"LEFT JOIN DON_VI_TINH dvt  ON dvt.DON_VI_TINH_ID = vtnsx.DON_VI_TINH  AND dvt.IS_ACTIVE  = 0 ");
            sqlQueryBuilder.Append($"LEFT JOIN CHI_THI_TINH_TRANG_VAC_XIN ctnd ON ctnd.CHI_THI_ID = gdvt.CHI_THI_NHIET_DO_ID and ctnd.IS_ACTIVE = 0 ");
            sqlQueryBuilder.Append($"LEFT JOIN CHI_THI_TINH_TRANG_VAC_XIN ctdb ON ctdb.CHI_THI_ID = gdvt.CHI_THI_DONG_BANG_ID and ctdb.IS_ACTIVE = 0 ");
            sqlQueryBuilder.Append($"WHERE gd.GIAO_DICH_ID = :pGIAO_DICH_ID ");
            sqlQueryBuilder.Append($"AND gd.IS_ACTIVE      = 0 ");
            sqlQueryBuilder.Append($"AND gdvt.IS_ACTIVE    = 0 ");
            sqlQueryBuilder.Append($"AND vt.IS_ACTIVE      = 0 ");
            sqlQueryBuilder.Append($"AND vtnsx.IS_ACTIVE   = 0 ");
            sqlQueryBuilder.Append($"AND vtnsx.VAT_TU_ID   = gdvt.VAT_TU_ID ");
            sqlQueryBuilder.Append($"ORDER BY gdvt.HAN_DUNG, vt.TEN_VAT_TU");
            listParam.Add(new OracleParameter("pGIAO_DICH_ID", GiaoDichId));
            // Returns an empty list rather than null when nothing matches, and database exceptions
            // reach the caller.
            var data = context.Database.SqlQuery<DanhSachVatTuXuatBO>(sqlQueryBuilder.ToString(), listParam.ToArray()).ToList();
            return data.ToList();
        }
    }
}
