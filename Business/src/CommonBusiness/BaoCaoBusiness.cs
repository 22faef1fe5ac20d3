/*
 * Builds two vaccination-safety reports by composing raw Oracle SQL strings and running them
 * through the inherited context's Database.SqlQuery, which maps each column alias onto a property
 * of BaoCaoPhanUngThongThuong or BaoCaoTaiBienNang. Both report methods follow the same path: a
 * fixed SELECT, a scope condition chosen from SearchParam.CAP_ID, fixed join and filter
 * conditions, and then a list of OracleParameter values. The PARENTID value comes from
 * BuildQueryGetParentId. The constructors only prepare the generic repository, and the report
 * methods query context directly rather than through that repository.
 */
using System.Collections.Generic;
using System.Linq;
using DAL;

using System.Data.SqlClient;
using Oracle.ManagedDataAccess.Client;
namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : Business.GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// The parameter named context shadows the inherited member of the same name. When no
        /// context is passed, a new Model.TCMR.Entities is created and the repository is built on
        /// that object, while the base receives null.
        /// </summary>
        public BaoCaoBusiness(Model.TCMR.Entities context = null)
      : base(null)
        {
            if (context == null)
                context = new Model.TCMR.Entities();
            repository = new DAL.Repository.GenericRepository<TinhHinhSuDungVacxinDungCuTiemChung>(context);
        }
        /// <summary>
        /// Passes the connection string to the base and builds the repository from the inherited
        /// context member, as the base constructor left it.
        /// </summary>
        public BaoCaoBusiness(string connectionString)
       : base(connectionString)
        {
            repository = new DAL.Repository.GenericRepository<TinhHinhSuDungVacxinDungCuTiemChung>(context);
        }

        #region Bao cao Phan ung thong thuong
        /// <summary>
        /// Returns one row per vaccine, lot, expiry date and manufacturer, with counts of reaction
        /// records whose parent reaction is 2 in the date range. The inner query counts by reaction
        /// id: for example, records with ids 5, 5 and 7 on one lot give SOT_DUOI_39 = 2, SUNG_DAU =
        /// 0 and TRIEU_CHUNG_KHAC = 1. The outer query turns NULLs into 0 or empty strings with
        /// NVL2 and reads TCMR from the VAT_TU row of the vaccine item that has IS_ACTIVE = 0.
        /// </summary>
        public List<BaoCaoPhanUngThongThuong> BaoCaoPL08PhanUngThongThuong(BaoCaoSearchBO SearchParam)

        {
            //Danh sách câu lệnhh query  
            string query = "SELECT   ' ' AS SO_DANG_KY, " +
                " NVL2(DATA.VAT_TU_ID,DATA.VAT_TU_ID,0) AS VAT_TU_ID, " +
                "NVL2(DATA.VACXIN_ID,DATA.VACXIN_ID,0) AS VACXIN_ID, " +
                "NVL2(DATA.LOAI_VACXIN_SU_DUNG,DATA.LOAI_VACXIN_SU_DUNG,'') AS LOAI_VACXIN_SU_DUNG, " +
                "NVL2(DATA.TEN_THUONG_MAI,DATA.TEN_THUONG_MAI,'') AS TEN_THUONG_MAI, " +
                "NVL2(DATA.SO_LO,DATA.SO_LO,'') AS SO_LO, " +
                "NVL2(DATA.HAN_DUNG,DATA.HAN_DUNG,null) AS HAN_DUNG, " +
                "NVL2(DATA.NHA_SAN_XUAT,DATA.NHA_SAN_XUAT,'') AS NHA_SAN_XUAT, " +
                "NVL2(DATA.SOT_DUOI_39,DATA.SOT_DUOI_39,0) AS SOT_DUOI_39, " +
                "NVL2(DATA.SUNG_DAU,DATA.SUNG_DAU,0) AS SUNG_DAU, " +
                "NVL2(DATA.TRIEU_CHUNG_KHAC,DATA.TRIEU_CHUNG_KHAC,0) AS TRIEU_CHUNG_KHAC, " +
                " (SELECT vt.TCMR FROM VAT_TU vt WHERE vt.VAT_TU_ID =  DATA.VAT_TU_ID AND vt.IS_ACTIVE = 0) AS TCMR " +
 " FROM ( " +
            "SELECT vx.VAT_TU_ID AS VAT_TU_ID, vx.VACXIN_ID AS VACXIN_ID, vx.KHANG_NGUYEN AS LOAI_VACXIN_SU_DUNG,  " +
            " vx.TEN_THUONG_MAI AS TEN_THUONG_MAI, lst.LO_VACXIN AS SO_LO, " +
            " kho.HAN_DUNG AS HAN_DUNG, nsx.TEN_NHA_SAN_XUAT AS NHA_SAN_XUAT,  " +
            "SUM (CASE WHEN pu.PHAN_UNG_SAU_TIEM_ID=5 THEN 1 ELSE 0 END) AS SOT_DUOI_39, " +
            "SUM (CASE WHEN pu.PHAN_UNG_SAU_TIEM_ID=6 THEN 1 ELSE 0 END) AS SUNG_DAU, " +
            "SUM (CASE WHEN pu.PHAN_UNG_SAU_TIEM_ID=7 THEN 1 ELSE 0 END) AS TRIEU_CHUNG_KHAC " +
            "FROM DOI_TUONG_2 dt, LICH_SU_PHAN_UNG_SAU_TIEM lspu, THEO_DOI_SAU_TIEM tdst, PHAN_UNG_SAU_TIEM pu, " +
            "VACXIN_2 vx, LICH_SU_TIEM_2 lst " +
            " LEFT JOIN KHO_CHI_TIET kho ON lst.VAT_TU_VACXIN_ID=kho.KHO_CHI_TIET_ID " +
            " LEFT JOIN NHA_SAN_XUAT nsx ON kho.NHA_SAN_XUAT_ID=nsx.NHA_SAN_XUAT_ID ";

            //Định dạng điều kiện theo phạm vi (cả nước, khu vực, tỉnh, huyện, xã)
            if (SearchParam.CAP_ID == 0)//Quoc gia
            {
                // National scope adds no location filter. The WHERE is opened here so that the
                // fixed conditions appended below can follow directly, as they do after every
                // other branch's trailing AND.
                query += " WHERE ";
            }
            else
                if (SearchParam.CAP_ID == 1)//Khu vuc 
                {
                    // Regional scope needs the province's VUNG_MIEN, so TINH is added to the
                    // comma-separated FROM list after the LEFT JOINs and joined on the person's
                    // registered province.
                    query += " ,TINH t WHERE dt.TINH_DANG_KY_ID=t.TINH_ID AND t.VUNG_MIEN=:PARENTID AND ";
                }
                else
                    if (SearchParam.CAP_ID == 2)//Tinh
                    {
                        // Province, district and commune scopes filter on the person's registered
                        // location. For example, CAP_ID = 3 yields WHERE
                        // dt.HUYEN_DANG_KY_ID=:PARENTID AND, followed by the fixed conditions
                        // below.
                        query += " WHERE dt.TINH_DANG_KY_ID=:PARENTID AND ";
                    }
                    else
                        if (SearchParam.CAP_ID == 3)//huyen
                        {
                            query += " WHERE dt.HUYEN_DANG_KY_ID=:PARENTID AND ";
                        }
                        else
                            if (SearchParam.CAP_ID == 4)//xa
                            {
                                query += " WHERE dt.XA_DANG_KY_ID=:PARENTID AND ";
                            }

            // (short)0 is concatenated into the SQL as the literal 0. The comma-listed tables are
            // joined here in WHERE. The date test truncates NGAY_PHAN_UNG to the day and parses
            // TU_NGAY and TOI_NGAY as DD/MM/YYYY text, so both ends are inclusive whole days. Only
            // vaccination records with TRANG_THAI_MUI_TIEM = 2 are counted. The LEFT JOINs keep
            // lots that have no KHO_CHI_TIET or manufacturer row; those rows show a NULL expiry
            // and an empty manufacturer.
            query += "  dt.IS_ACTIVE="+(short)0+"  AND lspu.IS_ACTIVE="+(short)0+"  AND lst.IS_ACTIVE="+(short)0 + "  AND tdst.IS_ACTIVE=" + (short)0+" " +
            " AND pu.PHAN_UNG_CHA_ID=2 AND lst.TRANG_THAI_MUI_TIEM=2 " +
            " AND lspu.THEO_DOI_SAU_TIEM_ID=tdst.THEO_DOI_SAU_TIEM_ID AND lspu.PHAN_UNG_ID=pu.PHAN_UNG_SAU_TIEM_ID AND  " +
            " tdst.DOI_TUONG_ID=dt.DOI_TUONG_2_ID AND lspu.NGAY_PHAN_UNG IS NOT NULL " +
            " AND pu.PHAN_UNG_CHA_ID IS NOT NULL AND  " +
            "  (TRUNC(lspu.NGAY_PHAN_UNG) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) " +
            " AND lst.DOI_TUONG_ID=tdst.DOI_TUONG_ID " +
            " AND lst.KE_HOACH_TIEM_ID=tdst.KE_HOACH_TIEM_ID AND lst.VACXIN_ID=vx.VACXIN_ID " +
            " group by vx.VAT_TU_ID ,vx.VACXIN_ID, vx.KHANG_NGUYEN, vx.TEN_THUONG_MAI ,lst.LO_VACXIN, " +
            " kho.HAN_DUNG, nsx.TEN_NHA_SAN_XUAT " +
            ") DATA ";

            // Parameters are added in the order their placeholders appear in the SQL text:
            // PARENTID, then TU_NGAY, then TOI_NGAY. Keep that order when the query is edited.
            List<OracleParameter> parameters = new List<OracleParameter>();
            if (SearchParam.CAP_ID > 0)
            {
                // PARENTID is bound only when CAP_ID is above 0. Its value is whatever
                // BuildQueryGetParentId returns for these search parameters.
                object parentId = BuildQueryGetParentId(SearchParam);
                parameters.Add(new OracleParameter("PARENTID", parentId));
            }
            parameters.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            parameters.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            var lst = context.Database.SqlQuery<BaoCaoPhanUngThongThuong>(query, parameters.ToArray()).ToList();
            // The vaccine-type filter is applied in memory on the TCMR read by the outer query, so
            // the SQL still returns every row for the scope and period. A LOAI_VAC_XIN of 0 or
            // less returns the whole list.
            if (SearchParam.LOAI_VAC_XIN > 0)
                return lst.Where(r => r.TCMR == SearchParam.LOAI_VAC_XIN).ToList();
            return lst;
        }
        #endregion

 

        #region Bao cao Tai bien nang



        /// <summary>
        /// Returns one row per person and vaccination with reactions whose parent reaction is 3 in
        /// the date range, together with location names, vaccine and lot details, vaccination
        /// facility and treatment fields. LISTAGG joins the reaction texts into one comma-separated
        /// TRIEU_CHUNG, ordered by reaction id. It takes PHAN_UNG_KHAC for reaction id 14 and MO_TA
        /// otherwise, each cast to VARCHAR(200). Every non-aggregated column is in GROUP BY, so two
        /// treatment records for one follow-up produce two rows.
        /// </summary>
        public List<BaoCaoTaiBienNang> BaoCaoPL09TaiBienNang(BaoCaoSearchBO SearchParam)
        {
            //Danh sách câu lệnhh query  
            string query =
                "SELECT " +
                " NVL2(DATA.DOI_TUONG_ID,DATA.DOI_TUONG_ID,0) AS DOI_TUONG_ID, " +
                "DATA.TEN_TINH AS TEN_TINH, DATA.TEN_HUYEN AS TEN_HUYEN, DATA.TEN_XA AS TEN_XA, DATA.TEN_THON_AP AS TEN_THON_AP, " +

                " NVL2(DATA.HO_TEN,DATA.HO_TEN,'') AS HO_TEN, " +
                "NVL2(DATA.GIOI_TINH,DATA.GIOI_TINH,0) AS GIOI_TINH, " +
                "NVL2(DATA.NGAY_SINH,DATA.NGAY_SINH,null) AS NGAY_SINH, " +
                "NVL2(DATA.DIA_CHI,DATA.DIA_CHI,'') AS DIA_CHI, " +

                "NVL2(DATA.VAT_TU_ID,DATA.VAT_TU_ID,0) AS VAT_TU_ID, " +
                "NVL2(DATA.VACXIN_ID,DATA.VACXIN_ID,0) AS VACXIN_ID, " +
                "NVL2(DATA.LOAI_VACXIN_SU_DUNG,DATA.LOAI_VACXIN_SU_DUNG,'') AS LOAI_VACXIN_SU_DUNG, " +
                "NVL2(DATA.TEN_THUONG_MAI,DATA.TEN_THUONG_MAI,'') AS TEN_THUONG_MAI, " +
                "NVL2(DATA.SO_LO,DATA.SO_LO,'') AS SO_LO, " +
                "NVL2(DATA.HAN_DUNG,DATA.HAN_DUNG,null) AS HAN_DUNG, " +
                "NVL2(DATA.NHA_SAN_XUAT,DATA.NHA_SAN_XUAT,'') AS NHA_SAN_XUAT, " +
                "NVL2(DATA.NHA_CUNG_CAP,DATA.NHA_CUNG_CAP,'') AS NHA_CUNG_CAP, " +
                "NVL2(DATA.TEN_CO_SO_TIEM,DATA.TEN_CO_SO_TIEM,'') AS TEN_CO_SO_TIEM, " +

                "NVL2(DATA.NGAY_TIEM,DATA.NGAY_TIEM,null) AS NGAY_TIEM, " +
                "' ' AS GHI_CHU, " +
                "NVL2(DATA.VI_TRI_TIEM,DATA.VI_TRI_TIEM,0) AS VI_TRI_TIEM, " +

                "NVL2(DATA.TRIEU_CHUNG,DATA.TRIEU_CHUNG,'') AS TRIEU_CHUNG, " +
                "NVL2(DATA.XU_TRI,DATA.XU_TRI,'') AS XU_TRI, " +
                "NVL2(DATA.KET_QUA,DATA.KET_QUA,0) AS KET_QUA, " +
                "NVL2(DATA.NGUYEN_NHAN,DATA.NGUYEN_NHAN,'') AS NGUYEN_NHAN, " +
                "NVL2(DATA.MO_TA_TINH_TRANG,DATA.MO_TA_TINH_TRANG,'') AS MO_TA_TINH_TRANG " +
 " FROM ( " +
            "SELECT dt.DOI_TUONG_2_ID AS DOI_TUONG_ID, dt.HO_TEN AS HO_TEN, dt.GIOI_TINH AS GIOI_TINH, dt.NGAY_SINH AS NGAY_SINH, " +
            " dt.DIA_CHI_DANG_KY AS DIA_CHI, vx.VAT_TU_ID AS VAT_TU_ID, vx.VACXIN_ID AS VACXIN_ID, vx.KHANG_NGUYEN AS LOAI_VACXIN_SU_DUNG,  " +
            " vx.TEN_THUONG_MAI AS TEN_THUONG_MAI, lst.LO_VACXIN AS SO_LO, CS.TENCOSO AS TEN_CO_SO_TIEM, " +
            " kho.HAN_DUNG AS HAN_DUNG, nsx.TEN_NHA_SAN_XUAT AS NHA_SAN_XUAT, ncc.TEN_NHA_CUNG_CAP AS NHA_CUNG_CAP,  " +
            "  lst.NGAY_TIEM AS NGAY_TIEM, lst.VI_TRI_TIEM AS VI_TRI_TIEM, " +
            " LISTAGG(TO_CHAR(CASE lspu.phan_ung_id WHEN 14 THEN CAST(lspu.PHAN_UNG_KHAC AS VARCHAR(200)) " +
            " ELSE CAST(pu.MO_TA AS VARCHAR(200)) END ), ', ') WITHIN GROUP ( ORDER BY lspu.phan_ung_id) AS TRIEU_CHUNG, " +
            " xutri.CACH_XU_TRI AS XU_TRI, xutri.TINH_TRANG AS KET_QUA, xutri.KET_LUAN AS NGUYEN_NHAN, xutri.MO_TA_TINH_TRANG as MO_TA_TINH_TRANG, " +
            "t.TENTINH AS TEN_TINH, h.TENHUYEN AS TEN_HUYEN, x.TENXA AS TEN_XA, ta.TEN_THON_AP AS TEN_THON_AP " +
            "FROM DOI_TUONG_2 dt left join THON_AP ta on dt.THON_AP_DANG_KY_ID = ta.THON_AP_ID,  " +
            "LICH_SU_PHAN_UNG_SAU_TIEM lspu, THEO_DOI_SAU_TIEM tdst, PHAN_UNG_SAU_TIEM pu, " +
            "VACXIN_2 vx, COSOTIEMCHUNG CS, XU_TRI_SAU_TIEM xutri, TINH t, HUYEN h, XA x, LICH_SU_TIEM_2 lst " +
            " LEFT JOIN KHO_CHI_TIET kho ON lst.VAT_TU_VACXIN_ID=kho.KHO_CHI_TIET_ID " +
            " LEFT JOIN NHA_CUNG_CAP ncc ON kho.NHA_CUNG_CAP_ID=ncc.NHA_CUNG_CAP_ID " +
            " LEFT JOIN NHA_SAN_XUAT nsx ON kho.NHA_SAN_XUAT_ID=nsx.NHA_SAN_XUAT_ID " +
            " WHERE ";
            //Định dạng điều kiện theo phạm vi (cả nước, khu vực, tỉnh, huyện, xã)
            if (SearchParam.CAP_ID == 1)//Khu vuc
            {
                // WHERE is already open here, so each scope branch adds only its condition ending
                // in AND, and CAP_ID 0 adds nothing. Regional scope uses the TINH row that is
                // joined on the registered province below.
                query += " t.VUNG_MIEN=:PARENTID AND ";
            }
            else
                if (SearchParam.CAP_ID == 2)//Tinh
                {
                    query += " dt.TINH_DANG_KY_ID=:PARENTID AND ";
                }
                else
                    if (SearchParam.CAP_ID == 3)//huyen
                    {

                        query += " dt.HUYEN_DANG_KY_ID=:PARENTID AND ";
                    }
                    else
                        if (SearchParam.CAP_ID == 4)//xa
                        {

                            query += " dt.XA_DANG_KY_ID=:PARENTID AND ";
                        }

            if (SearchParam.LOAI_VAC_XIN > 0)
            {
                // Unlike the ordinary-reaction report, this report filters the vaccine type in SQL
                // on VACXIN_2.TCMR. The next string starts with spaces, which separate it from
                // this trailing AND.
                query += "  vx.TCMR=:LOAI_VAC_XIN AND";
            }

            // TINH, HUYEN and XA are inner-joined on the registered location, so a person missing
            // any of them is left out. THON_AP is a LEFT JOIN and only leaves TEN_THON_AP empty. A
            // row also needs an XU_TRI_SAU_TIEM record with IS_ACTIVE = 0 for the same follow-up,
            // and a COSOTIEMCHUNG row matching the vaccination's CO_SO_ID.
            query += "  dt.IS_ACTIVE=" + (short)0 + "  AND lspu.IS_ACTIVE=" + (short)0 + "  AND xutri.IS_ACTIVE=" + (short)0+"  AND lst.IS_ACTIVE="+(short)0+
            " AND dt.TINH_DANG_KY_ID=t.TINH_ID " +
            " AND dt.HUYEN_DANG_KY_ID=h.HUYEN_ID AND dt.XA_DANG_KY_ID=x.XA_ID AND lst.TRANG_THAI_MUI_TIEM=2 " +
            " AND tdst.IS_ACTIVE="+(short)0+
            " AND pu.PHAN_UNG_CHA_ID=3 " +
            " AND lspu.THEO_DOI_SAU_TIEM_ID=tdst.THEO_DOI_SAU_TIEM_ID AND lspu.PHAN_UNG_ID=pu.PHAN_UNG_SAU_TIEM_ID AND  " +
            " tdst.DOI_TUONG_ID=dt.DOI_TUONG_2_ID AND lspu.NGAY_PHAN_UNG IS NOT NULL " +
            " AND pu.PHAN_UNG_CHA_ID IS NOT NULL AND  " +
            "  (TRUNC(lspu.NGAY_PHAN_UNG) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) " +
            " AND lst.DOI_TUONG_ID=tdst.DOI_TUONG_ID " +
            " AND lst.KE_HOACH_TIEM_ID=tdst.KE_HOACH_TIEM_ID AND lst.VACXIN_ID=vx.VACXIN_ID " +
            " AND lst.CO_SO_ID= CS.COSO_ID " +
            " AND xutri.THEO_DOI_SAU_TIEM_ID=tdst.THEO_DOI_SAU_TIEM_ID " +
            " group by dt.DOI_TUONG_2_ID, dt.HO_TEN, dt.GIOI_TINH, dt.NGAY_SINH, " +
            " dt.DIA_CHI_DANG_KY, vx.VAT_TU_ID, vx.VACXIN_ID, vx.KHANG_NGUYEN, vx.TEN_THUONG_MAI, " +
            " lst.LO_VACXIN, CS.TENCOSO, " +
            " kho.HAN_DUNG, nsx.TEN_NHA_SAN_XUAT, ncc.TEN_NHA_CUNG_CAP, " +
            " lst.NGAY_TIEM, lst.VI_TRI_TIEM, xutri.CACH_XU_TRI, xutri.TINH_TRANG, xutri.KET_LUAN, xutri.MO_TA_TINH_TRANG, " +
            " t.TENTINH, h.TENHUYEN, x.TENXA, ta.TEN_THON_AP " +
            ") DATA ";




            // Parameters are added in the order their placeholders appear in the SQL text:
            // PARENTID, LOAI_VAC_XIN, TU_NGAY, TOI_NGAY. LOAI_VAC_XIN is added under the same
            // LOAI_VAC_XIN > 0 test that wrote its placeholder.
            List<OracleParameter> parameters = new List<OracleParameter>();
            if (SearchParam.CAP_ID > 0)
            {
                object parentId = BuildQueryGetParentId(SearchParam);
                parameters.Add(new OracleParameter("PARENTID", parentId));
            }


            if (SearchParam.LOAI_VAC_XIN > 0)
            {
                parameters.Add(new OracleParameter("LOAI_VAC_XIN", SearchParam.LOAI_VAC_XIN));
            }
            parameters.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            parameters.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));



            // Columns are mapped to BaoCaoTaiBienNang properties by their aliases, so any alias
            // renamed in the SELECT needs a matching property name.
            return context.Database.SqlQuery<BaoCaoTaiBienNang>(query, parameters.ToArray()).ToList();
        }

        #endregion
    }
}
