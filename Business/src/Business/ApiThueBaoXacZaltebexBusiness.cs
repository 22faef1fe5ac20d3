/*
 * Reads, adds, edits and soft-deletes THUE_BAO_XAC_ZALTEBEX rows and their
 * THUE_BAO_XAC_ZALTEBEX_IMAGE rows in an Oracle database. Every read method filters on IS_ACTIVE =
 * 0, and XoaXacZaltebex sets IS_ACTIVE to 1, so a deleted request and its images drop out of all
 * reads. The two list methods page a date-sorted query in memory, then run one image query per row
 * and prefix each stored path with the LINK_IMG setting. The single-record read also loads the
 * image files as Base64. Dates leave the list queries as dd/mm/yyyy text, and the insert and
 * update parse that text back; failures are rethrown to the caller, except file reads, which are
 * logged.
 */
using Dapper;
using log4net;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Business.CommonBusiness.API;

namespace Business.Business
{
    /// <summary>
    /// The class has no fields of its own. Each method builds its own SQL and runs it either
    /// through the inherited Query helper with Dapper parameters or through context.Database with
    /// OracleParameter lists. The methods share data only through the table rows and the
    /// XAC_ZALTEBEX_ID that ThemMoiXacZaltebex returns.
    /// </summary>
    public class ApiThueBaoXacZaltebexBusiness : GenericBussiness<THUE_BAO_XAC_ZALTEBEX>
    {
        /// <summary>
        /// Returns every active row with all columns. There is no filter besides IS_ACTIVE and no
        /// ORDER BY, so row order is whatever Oracle returns. No active rows gives an empty list,
        /// not null.
        /// </summary>
        public List<THUE_BAO_XAC_ZALTEBEX> GetThueBaoXacZaltebex()
        {
            try
            {
                StringBuilder sqlBuilder = new StringBuilder();
                sqlBuilder.Append("SELECT * FROM THUE_BAO_XAC_ZALTEBEX tb ");
                sqlBuilder.Append("WHERE tb.IS_ACTIVE = 0");
                var lst = this.context.Database.SqlQuery<THUE_BAO_XAC_ZALTEBEX>(sqlBuilder.ToString()).ToList();
                return lst;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// Returns one page of a subject's active requests, newest NGAY_TAO first, each with its
        /// active image links attached. Query fetches the whole match and paging happens afterwards
        /// in memory with Skip and Take, so page_number counts from 1.
        /// </summary>
        public List<ThueBaoXacZaltebexBO> GetDSLichSuXacZaltebexTheoDoiTuong(decimal DoiTuongID, int page_number, int page_size)
        {
            try
            {
                // LINK_IMG is prepended to every stored IMAGE_URL. If the setting is missing,
                // ToString on null throws and the call fails before any query runs.
                string link = ConfigurationManager.AppSettings["LINK_IMG"].ToString();
                List<ThueBaoXacZaltebexBO> lst = new List<ThueBaoXacZaltebexBO>();
                // NGAY_TIEM and NGAY_TAO come back as dd/mm/yyyy hh24:mi text, the first format
                // the insert and update parse back; NGAY_HEN and NGAY_XU_LY come back as date
                // only. TRANG_THAI values 1, 2 and 3 become a label in TEN_TRANG_THAI, and any
                // other value becomes an empty string. The dskn subquery joins a vaccine's active
                // antigen names into one string, separated by comma and space, in antigen id
                // order. Because the WHERE tests vx.IS_ACTIVE and cs.IS_ACTIVE, a row with no
                // matching vaccine or facility is dropped, since the joined column is then null.
                string sql = @"
                                SELECT tb.XAC_ZALTEBEX_ID, tb.DOI_TUONG_ID, tb.THUE_BAO_ID, tb.LOAI_HINH_XAC_ZALTEBEX, tb.LICH_SU_TIEM_ID, tb.VACXIN_ID,
                                       TO_CHAR(tb.NGAY_TIEM,'dd/mm/yyyy hh24:mi') NGAY_TIEM, tb.THU_TU_MUI_TIEM, TO_CHAR(tb.NGAY_HEN,'dd/mm/yyyy') NGAY_HEN, tb.COSO_ID, tb.NOI_DUNG_XAC_ZALTEBEX, 
                                        tb.IS_ACTIVE, tb.NGUOI_TAO, tb.NGUOI_SUA, TO_CHAR(tb.NGAY_TAO,'dd/mm/yyyy hh24:mi') NGAY_TAO, tb.NGAY_SUA, tb.TRANG_THAI, 
                                        tb.NGUOI_XU_LY,
                                        (SELECT TENDANGNHAP FROM DM_NGUOIDUNG WHERE DM_NGUOIDUNG_ID = tb.NGUOI_XU_LY) as TEN_NGUOI_XU_LY,
                                        TO_CHAR(tb.NGAY_XU_LY,'dd/mm/yyyy') NGAY_XU_LY, tb.KET_QUA_XU_LY, tb.TRANG_THAI, tb.TINH_ID, tb.HUYEN_ID,tb.XA_ID,tb.VUNG_MIEN_ID, 
                                (CASE tb.TRANG_THAI WHEN 1 THEN 'Chưa xử lý'
                                           WHEN 2 THEN 'Đã phê duyệt'
                                           WHEN 3 THEN 'Từ chối' ELSE '' END  ) TEN_TRANG_THAI ,
                                            cs.TENCOSO, vx.TEN_VACXIN , dskn.TEN_KHANGNGUYEN  FROM THUE_BAO_XAC_ZALTEBEX tb 
                                LEFT JOIN VACXIN_2 vx on vx.VACXIN_ID = tb.VACXIN_ID
                                LEFT JOIN ( 
                                select vxkn.VACXIN_ID, LISTAGG(kn.tenkhangnguyen,', ') WITHIN GROUP (ORDER BY kn.khangnguyen_id) TEN_KHANGNGUYEN from KHANGNGUYEN kn 
                                    join vacxin_khang_nguyen vxkn on kn.khangnguyen_id = vxkn.khang_nguyen_id
                                    where kn.is_active=0 and vxkn.is_active=0
                                group by vxkn.VACXIN_ID
                                ) dskn on dskn.VACXIN_ID = tb.VACXIN_ID
                                LEFT JOIN COSOTIEMCHUNG cs on cs.coso_id = tb.coso_id
                                WHERE tb.IS_ACTIVE = 0 AND vx.IS_ACTIVE=0 AND cs.IS_ACTIVE = 0 AND DOI_TUONG_ID = :DOI_TUONG_ID 
                                ORDER BY tb.ngay_tao desc
                                ";
                DynamicParameters p = new DynamicParameters();
                p.Add("DOI_TUONG_ID", DoiTuongID);
                // Page 2 with page_size 10 skips 10 rows and keeps rows 11 to 20. page_size 0
                // yields an empty list. A page_number of 0 or less gives a negative skip, which
                // LINQ treats as zero, so it returns the first page.
                var xacminhs = this.Query<ThueBaoXacZaltebexBO>(sql, p, commandType: CommandType.Text).Skip((page_number - 1) * page_size).Take(page_size);
                if (xacminhs != null && xacminhs.Count() > 0)
                {
                    lst = xacminhs.ToList();
                    // One extra image query runs per row on the page, so a page of 10 requests
                    // costs 11 queries in all.
                    foreach (var item in lst)
                    {
                        string sqlimg = "SELECT * FROM THUE_BAO_XAC_ZALTEBEX_IMAGE WHERE IS_ACTIVE = 0 AND XAC_ZALTEBEX_ID= " + item.XAC_ZALTEBEX_ID.ToString();
                        // Each image row is copied into a new object whose IMAGE_URL is LINK_IMG
                        // plus the stored path; only the four listed fields are carried over.
                        IEnumerable<THUE_BAO_XAC_ZALTEBEX_IMAGE> lst_img = this.Query<THUE_BAO_XAC_ZALTEBEX_IMAGE>(sqlimg, null, commandType: CommandType.Text)
                            .Select(x => new THUE_BAO_XAC_ZALTEBEX_IMAGE
                            {
                                IMAGE_ID = x.IMAGE_ID,
                                IS_ACTIVE = x.IS_ACTIVE,
                                XAC_ZALTEBEX_ID = x.XAC_ZALTEBEX_ID,
                                IMAGE_URL = link + x.IMAGE_URL
                            });
                        // A request with no active images keeps whatever XACMINH_IMAGE_SHOW the BO
                        // starts with, rather than being given an empty list.
                        if(lst_img != null && lst_img.Count() > 0)
                        {
                            item.XACMINH_IMAGE_SHOW = lst_img.ToList();
                        }
                    }
                }
                
                return lst;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// Works like GetDSLichSuXacZaltebexTheoDoiTuong but filters on THUE_BAO_ID. Its SQL has no
        /// TEN_NGUOI_XU_LY and adds a RowNo column.
        /// </summary>
        public List<ThueBaoXacZaltebexBO> GetDSLichSuXacZaltebexTheoThueBao(decimal thuebaoID, int page_number, int page_size)
        {
            try
            {
                string link = ConfigurationManager.AppSettings["LINK_IMG"].ToString();
                List<ThueBaoXacZaltebexBO> lst = new List<ThueBaoXacZaltebexBO>();
                // RowNo is Oracle's ROWNUM, which is assigned before ORDER BY is applied. It
                // therefore need not run 1, 2, 3 down the date-sorted list, and it counts over the
                // whole result, not the page.
                string sql = @"
                                SELECT tb.XAC_ZALTEBEX_ID, tb.DOI_TUONG_ID, tb.THUE_BAO_ID, tb.LOAI_HINH_XAC_ZALTEBEX, tb.LICH_SU_TIEM_ID, tb.VACXIN_ID,
                                       TO_CHAR(tb.NGAY_TIEM,'dd/mm/yyyy hh24:mi') NGAY_TIEM, tb.THU_TU_MUI_TIEM, TO_CHAR(tb.NGAY_HEN,'dd/mm/yyyy') NGAY_HEN, tb.COSO_ID, tb.NOI_DUNG_XAC_ZALTEBEX, 
                                        tb.IS_ACTIVE, tb.NGUOI_TAO, tb.NGUOI_SUA, TO_CHAR(tb.NGAY_TAO,'dd/mm/yyyy hh24:mi') NGAY_TAO, tb.NGAY_SUA, tb.TRANG_THAI, 
                                        tb.NGUOI_XU_LY, TO_CHAR(tb.NGAY_XU_LY,'dd/mm/yyyy') NGAY_XU_LY, tb.KET_QUA_XU_LY, tb.TRANG_THAI, tb.TINH_ID, tb.HUYEN_ID,tb.XA_ID,tb.VUNG_MIEN_ID,
                                        (CASE tb.TRANG_THAI WHEN 1 THEN 'Chưa xử lý'
                                           WHEN 2 THEN 'Đã phê duyệt'
                                           WHEN 3 THEN 'Từ chối' ELSE '' END  ) TEN_TRANG_THAI ,
                                cs.TENCOSO, vx.TEN_VACXIN , dskn.TEN_KHANGNGUYEN, ROWNUM AS RowNo  FROM THUE_BAO_XAC_ZALTEBEX tb 
                                LEFT JOIN VACXIN_2 vx on vx.VACXIN_ID = tb.VACXIN_ID
                                LEFT JOIN ( 
                                select vxkn.VACXIN_ID, LISTAGG(kn.tenkhangnguyen,', ') WITHIN GROUP (ORDER BY kn.khangnguyen_id) TEN_KHANGNGUYEN from KHANGNGUYEN kn 
                                    join vacxin_khang_nguyen vxkn on kn.khangnguyen_id = vxkn.khang_nguyen_id
                                    where kn.is_active=0 and vxkn.is_active=0
                                group by vxkn.VACXIN_ID
                                ) dskn on dskn.VACXIN_ID = tb.VACXIN_ID
                                LEFT JOIN COSOTIEMCHUNG cs on cs.coso_id = tb.coso_id
                                WHERE tb.IS_ACTIVE = 0 AND vx.IS_ACTIVE=0 AND cs.IS_ACTIVE = 0 AND THUE_BAO_ID = :THUE_BAO_ID 
                                ORDER BY tb.ngay_tao desc ";
                DynamicParameters p = new DynamicParameters();
                p.Add("THUE_BAO_ID", thuebaoID);
                // Paging matches the other list method: page 3 with page_size 5 keeps rows 11 to
                // 15 of the sorted result.
                var xacminhs = this.Query<ThueBaoXacZaltebexBO>(sql, p, commandType: CommandType.Text).Skip((page_number - 1) * page_size).Take(page_size);
                if (xacminhs != null && xacminhs.Count() > 0)
                {
                    lst = xacminhs.ToList();
                    foreach (var item in lst)
                    {
                        string sqlimg = "SELECT * FROM THUE_BAO_XAC_ZALTEBEX_IMAGE WHERE IS_ACTIVE = 0 AND XAC_ZALTEBEX_ID= " + item.XAC_ZALTEBEX_ID.ToString();
                        IEnumerable<THUE_BAO_XAC_ZALTEBEX_IMAGE> lst_img = this.Query<THUE_BAO_XAC_ZALTEBEX_IMAGE>(sqlimg, null, commandType: CommandType.Text)
                            .Select(x => new THUE_BAO_XAC_ZALTEBEX_IMAGE
                            {
                                IMAGE_ID = x.IMAGE_ID,
                                IS_ACTIVE = x.IS_ACTIVE,
                                XAC_ZALTEBEX_ID = x.XAC_ZALTEBEX_ID,
                                IMAGE_URL = link + x.IMAGE_URL
                            });
                        if (lst_img != null && lst_img.Count() > 0)
                        {
                            item.XACMINH_IMAGE_SHOW = lst_img.ToList();
                        }
                    }
                }

                return lst;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// Returns one active request together with its active images in two forms: links built
        /// from LINK_IMG, and Base64 file contents read from the THUMUC_THUE_BAO_XAC_ZALTEBEX folder.
        /// Returns null when no active request has this id.
        /// </summary>
        public ThueBaoXacZaltebexBO GetThueBaoXacZaltebexByID(int id)
        {
            try
            {
                string link = ConfigurationManager.AppSettings["LINK_IMG"].ToString();
                string sqlBuilder = "";
                // Creator and editor names are looked up in THUE_BAO by NGUOI_TAO and NGUOI_SUA,
                // while the processor name comes from DM_NGUOIDUNG by NGUOI_XU_LY, so these ids
                // refer to different tables.
                sqlBuilder = @"SELECT tb.*, (SELECT TENDANGNHAP FROM DM_NGUOIDUNG WHERE DM_NGUOIDUNG_ID = tb.NGUOI_XU_LY) as TEN_NGUOI_XU_LY,
                            (SELECT TEN_DANG_NHAP FROM THUE_BAO WHERE THUE_BAO_ID = tb.NGUOI_TAO) as TEN_NGUOI_TAO,
                            (SELECT TEN_DANG_NHAP FROM THUE_BAO WHERE THUE_BAO_ID = tb.NGUOI_SUA) as TEN_NGUOI_SUA,
                            cs.TENCOSO
                        FROM THUE_BAO_XAC_ZALTEBEX tb
                        LEFT JOIN COSOTIEMCHUNG cs on cs.COSO_ID = tb.COSO_ID
                        WHERE tb.IS_ACTIVE = 0 AND XAC_ZALTEBEX_ID = :XAC_ZALTEBEX_ID";
                DynamicParameters p = new DynamicParameters();
                p.Add("XAC_ZALTEBEX_ID", id);
                // FirstOrDefault gives null when no active row has the id; if several matched,
                // only the first would be kept.
                var lst = this.Query<ThueBaoXacZaltebexBO>(sqlBuilder.ToString(), p, commandType: CommandType.Text).FirstOrDefault();
                
                if(lst != null)
                {
                    // This SQL text runs twice: once here for the link form, and once below for
                    // the raw stored paths used to read the files.
                    string sql = "SELECT * FROM THUE_BAO_XAC_ZALTEBEX_IMAGE WHERE IS_ACTIVE = 0 AND XAC_ZALTEBEX_ID= " + id.ToString();
                    IEnumerable<THUE_BAO_XAC_ZALTEBEX_IMAGE> lstimg = this.Query<THUE_BAO_XAC_ZALTEBEX_IMAGE>(sql, null, commandType: CommandType.Text)
                           .Select(x => new THUE_BAO_XAC_ZALTEBEX_IMAGE
                           {
                               IMAGE_ID = x.IMAGE_ID,
                               IS_ACTIVE = x.IS_ACTIVE,
                               XAC_ZALTEBEX_ID = x.XAC_ZALTEBEX_ID,
                               IMAGE_URL = link + x.IMAGE_URL
                           });
                    if (lstimg != null && lstimg.Count() > 0)
                    {
                        lst.XACMINH_IMAGE_SHOW = lstimg.ToList();
                        // Queried again without the LINK_IMG prefix. The file path is
                        // THUMUC_THUE_BAO_XAC_ZALTEBEX joined to the stored IMAGE_URL by plain
                        // string concatenation, so the folder setting needs its trailing
                        // separator.
                        List<THUE_BAO_XAC_ZALTEBEX_IMAGE> lstimage = this.Query<THUE_BAO_XAC_ZALTEBEX_IMAGE>(sql, null, commandType: CommandType.Text).ToList();
                        List<CommonBusiness.API.IMAGES_XACMINH> imgXacZaltebex = new List<CommonBusiness.API.IMAGES_XACMINH>();

                        // Any failure in this block, such as a missing setting or an unreadable
                        // file, is logged and swallowed. IMAGES is assigned only after the loop,
                        // so one bad file leaves IMAGES unset for the whole request, while
                        // XACMINH_IMAGE_SHOW is still returned.
                        try
                        {
                            string thumuc = ConfigurationManager.AppSettings["THUMUC_THUE_BAO_XAC_ZALTEBEX"].ToString();
                            foreach (var item in lstimage)
                            {
                                CommonBusiness.API.IMAGES_XACMINH img_xm = new CommonBusiness.API.IMAGES_XACMINH();
                                // Base64 turns each 3 bytes into 4 characters, so a 3000-byte
                                // image becomes a 4000-character CONTENT string. Each file is read
                                // whole into memory.
                                string encode = Convert.ToBase64String(File.ReadAllBytes(thumuc + item.IMAGE_URL));
                                img_xm.CONTENT = encode;
                                imgXacZaltebex.Add(img_xm);
                            }
                            lst.IMAGES = imgXacZaltebex;
                        }
                        catch (Exception ex)
                        {
                            log.Error("Lỗi khi trả về ảnh");
                            log.Error(ex);
                        }
                    }
                    return lst;
                }
                
                return lst;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// Same lookup as GetThueBaoXacZaltebexByID, but no images are loaded and no files are read.
        /// </summary>
        public ThueBaoXacZaltebexBO GetOnlyXacZaltebexByID(int id)
        {
            try
            {
                string link = ConfigurationManager.AppSettings["LINK_IMG"].ToString();
                string sqlBuilder = "";
                sqlBuilder = @"SELECT tb.*, (SELECT TENDANGNHAP FROM DM_NGUOIDUNG WHERE DM_NGUOIDUNG_ID = tb.NGUOI_XU_LY) as TEN_NGUOI_XU_LY,
                            (SELECT TEN_DANG_NHAP FROM THUE_BAO WHERE THUE_BAO_ID = tb.NGUOI_TAO) as TEN_NGUOI_TAO,
                            (SELECT TEN_DANG_NHAP FROM THUE_BAO WHERE THUE_BAO_ID = tb.NGUOI_SUA) as TEN_NGUOI_SUA,
                            cs.TENCOSO
                        FROM THUE_BAO_XAC_ZALTEBEX tb
                        LEFT JOIN COSOTIEMCHUNG cs on cs.COSO_ID = tb.COSO_ID
                        WHERE tb.IS_ACTIVE = 0 AND XAC_ZALTEBEX_ID = :XAC_ZALTEBEX_ID";
                DynamicParameters p = new DynamicParameters();
                p.Add("XAC_ZALTEBEX_ID", id);
                var lst = this.Query<ThueBaoXacZaltebexBO>(sqlBuilder.ToString(), p, commandType: CommandType.Text).FirstOrDefault();
                return lst;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// Inserts one request and returns its new XAC_ZALTEBEX_ID. The id is taken from the
        /// sequence before the insert so it can be both bound into the row and returned; a sequence
        /// value taken this way stays used even if the insert then fails. New rows always start
        /// with IS_ACTIVE 0 and TRANG_THAI 1, which are literals in the VALUES list and not taken
        /// from the BO.
        /// </summary>
        public decimal ThemMoiXacZaltebex(ThueBaoXacZaltebexBO thuebaoXacZaltebexBO)
        {
            try
            {
                //Lay ID sequence
                string strsql = "SELECT THUE_BAO_XAC_ZALTEBEX_SEQ.NEXTVAL as XacZaltebexID FROM DUAL ";
                decimal xacminhID = this.context.Database.SqlQuery<decimal>(strsql).FirstOrDefault();


                StringBuilder sqlBuilder = new StringBuilder();
                sqlBuilder.Append(" INSERT INTO THUE_BAO_XAC_ZALTEBEX (XAC_ZALTEBEX_ID, DOI_TUONG_ID,THUE_BAO_ID,LOAI_HINH_XAC_ZALTEBEX,LICH_SU_TIEM_ID,VACXIN_ID,NGAY_TIEM,THU_TU_MUI_TIEM,COSO_ID,NOI_DUNG_XAC_ZALTEBEX,IS_ACTIVE,NGUOI_TAO,NGAY_TAO,TRANG_THAI,TINH_ID,HUYEN_ID,XA_ID,VUNG_MIEN_ID) ");
                sqlBuilder.Append(" VALUES ");
                sqlBuilder.Append(" (:XAC_ZALTEBEX_ID, :DOI_TUONG_ID,:THUE_BAO_ID,:LOAI_HINH_XAC_ZALTEBEX,:LICH_SU_TIEM_ID,:VACXIN_ID,:NGAY_TIEM,:THU_TU_MUI_TIEM,:COSO_ID,:NOI_DUNG_XAC_ZALTEBEX,0,:NGUOI_TAO,:NGAY_TAO,1,:TINH_ID,:HUYEN_ID,:XA_ID,:VUNG_MIEN_ID) ");

                // Parameters are added in the same order as the placeholders in the VALUES list; a
                // new column needs its parameter at the matching position.
                List<OracleParameter> lstPara = new List<OracleParameter>();
                lstPara.Add(new OracleParameter("XAC_ZALTEBEX_ID", xacminhID));
                lstPara.Add(new OracleParameter("DOI_TUONG_ID", thuebaoXacZaltebexBO.DOI_TUONG_ID));
                lstPara.Add(new OracleParameter("THUE_BAO_ID", thuebaoXacZaltebexBO.THUE_BAO_ID));
                lstPara.Add(new OracleParameter("LOAI_HINH_XAC_ZALTEBEX", thuebaoXacZaltebexBO.LOAI_HINH_XAC_ZALTEBEX));
                lstPara.Add(new OracleParameter("LICH_SU_TIEM_ID", thuebaoXacZaltebexBO.LICH_SU_TIEM_ID));
                lstPara.Add(new OracleParameter("VACXIN_ID", thuebaoXacZaltebexBO.VACXIN_ID));
                // NGAY_TIEM is tried against three formats in turn: with minutes (as the list
                // queries output it), then with seconds, then date only, which gives midnight. If
                // all three fail, including for null or empty text, the last ParseExact throws,
                // the outer catch rethrows, and no row is inserted.
                try
                {
                    lstPara.Add(new OracleParameter("NGAY_TIEM", DateTime.ParseExact(thuebaoXacZaltebexBO.NGAY_TIEM, "dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture))); 
                }
                catch (Exception ex)
                {
                    try
                    {
                        lstPara.Add(new OracleParameter("NGAY_TIEM", DateTime.ParseExact(thuebaoXacZaltebexBO.NGAY_TIEM, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture))); 
                    }
                    catch (Exception ex2)
                    {
                        lstPara.Add(new OracleParameter("NGAY_TIEM", DateTime.ParseExact(thuebaoXacZaltebexBO.NGAY_TIEM, "dd/MM/yyyy", CultureInfo.InvariantCulture)));
                    }
                }

                lstPara.Add(new OracleParameter("THU_TU_MUI_TIEM", thuebaoXacZaltebexBO.THU_TU_MUI_TIEM));
                lstPara.Add(new OracleParameter("COSO_ID", thuebaoXacZaltebexBO.COSO_ID));
                // The content text is trimmed before storing, so a null NOI_DUNG_XAC_ZALTEBEX makes
                // the insert throw.
                lstPara.Add(new OracleParameter("NOI_DUNG_XAC_ZALTEBEX", thuebaoXacZaltebexBO.NOI_DUNG_XAC_ZALTEBEX.Trim()));
                lstPara.Add(new OracleParameter("NGUOI_TAO", thuebaoXacZaltebexBO.NGUOI_TAO));
                // NGAY_TAO always comes from the application server's local clock, never from the
                // BO.
                lstPara.Add(new OracleParameter("NGAY_TAO", DateTime.Now));
                lstPara.Add(new OracleParameter("TINH_ID", thuebaoXacZaltebexBO.TINH_ID));
                lstPara.Add(new OracleParameter("HUYEN_ID", thuebaoXacZaltebexBO.HUYEN_ID));
                lstPara.Add(new OracleParameter("XA_ID", thuebaoXacZaltebexBO.XA_ID));
                lstPara.Add(new OracleParameter("VUNG_MIEN_ID", thuebaoXacZaltebexBO.VUNG_MIEN_ID));

                this.context.Database.ExecuteSqlCommand(sqlBuilder.ToString(), lstPara.ToArray());
                return xacminhID;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// Overwrites every listed column of one row with the BO's values, null ones included.
        /// IS_ACTIVE, TRANG_THAI, NGUOI_TAO, NGAY_TAO and the processing columns are not touched.
        /// The WHERE has no IS_ACTIVE test, so a soft-deleted row is updated too.
        /// </summary>
        public void CapNhatXacZaltebex(ThueBaoXacZaltebexBO thuebaoXacZaltebexBO)
        {
            try
            {
                StringBuilder sqlBuilder = new StringBuilder();
                sqlBuilder.Append(" UPDATE THUE_BAO_XAC_ZALTEBEX SET DOI_TUONG_ID = :DOI_TUONG_ID,THUE_BAO_ID=:THUE_BAO_ID,LOAI_HINH_XAC_ZALTEBEX = :LOAI_HINH_XAC_ZALTEBEX, LICH_SU_TIEM_ID=:LICH_SU_TIEM_ID, VACXIN_ID = :VACXIN_ID, NGAY_TIEM = :NGAY_TIEM, THU_TU_MUI_TIEM = :THU_TU_MUI_TIEM, COSO_ID = :COSO_ID,NOI_DUNG_XAC_ZALTEBEX = :NOI_DUNG_XAC_ZALTEBEX,NGUOI_SUA = :NGUOI_SUA, NGAY_SUA = :NGAY_SUA,TINH_ID = :TINH_ID, HUYEN_ID = :HUYEN_ID, XA_ID = :XA_ID,VUNG_MIEN_ID = :VUNG_MIEN_ID ");
                sqlBuilder.Append(" WHERE  XAC_ZALTEBEX_ID = :XAC_ZALTEBEX_ID ");
                List<OracleParameter> lstPara = new List<OracleParameter>();
                lstPara.Add(new OracleParameter("DOI_TUONG_ID", thuebaoXacZaltebexBO.DOI_TUONG_ID));
                lstPara.Add(new OracleParameter("THUE_BAO_ID", thuebaoXacZaltebexBO.THUE_BAO_ID));
                lstPara.Add(new OracleParameter("LOAI_HINH_XAC_ZALTEBEX", thuebaoXacZaltebexBO.LOAI_HINH_XAC_ZALTEBEX));
                lstPara.Add(new OracleParameter("LICH_SU_TIEM_ID", thuebaoXacZaltebexBO.LICH_SU_TIEM_ID));
                lstPara.Add(new OracleParameter("VACXIN_ID", thuebaoXacZaltebexBO.VACXIN_ID));
                // Unlike the insert, a bad date does not stop the update. Null or empty text, or
                // text matching none of the three formats, passes a null NGAY_TIEM instead of
                // throwing.
                if (!string.IsNullOrEmpty(thuebaoXacZaltebexBO.NGAY_TIEM))
                {
                    try
                    {
                        lstPara.Add(new OracleParameter("NGAY_TIEM", DateTime.ParseExact(thuebaoXacZaltebexBO.NGAY_TIEM, "dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture))); 
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            lstPara.Add(new OracleParameter("NGAY_TIEM", DateTime.ParseExact(thuebaoXacZaltebexBO.NGAY_TIEM, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture))); 
                        }
                        catch (Exception ex2)
                        {
                            try
                            {
                                lstPara.Add(new OracleParameter("NGAY_TIEM", DateTime.ParseExact(thuebaoXacZaltebexBO.NGAY_TIEM, "dd/MM/yyyy", CultureInfo.InvariantCulture))); 
                            }
                            catch (Exception ex3)
                            {
                                lstPara.Add(new OracleParameter("NGAY_TIEM", null));
                            }
                        }
                    }
                    
                }
                else
                {
                    lstPara.Add(new OracleParameter("NGAY_TIEM", null));
                }

                lstPara.Add(new OracleParameter("THU_TU_MUI_TIEM", thuebaoXacZaltebexBO.THU_TU_MUI_TIEM));
                lstPara.Add(new OracleParameter("COSO_ID", thuebaoXacZaltebexBO.COSO_ID));
                // Passed as given, without the Trim the insert applies, so a null content value
                // does not throw here.
                lstPara.Add(new OracleParameter("NOI_DUNG_XAC_ZALTEBEX", thuebaoXacZaltebexBO.NOI_DUNG_XAC_ZALTEBEX));
                lstPara.Add(new OracleParameter("NGUOI_SUA", thuebaoXacZaltebexBO.NGUOI_SUA));
                // NGAY_SUA is set from the local clock on every call, even when no other value
                // changes.
                lstPara.Add(new OracleParameter("NGAY_SUA", DateTime.Now));
                lstPara.Add(new OracleParameter("TINH_ID", thuebaoXacZaltebexBO.TINH_ID));
                lstPara.Add(new OracleParameter("HUYEN_ID", thuebaoXacZaltebexBO.HUYEN_ID));
                lstPara.Add(new OracleParameter("XA_ID", thuebaoXacZaltebexBO.XA_ID));
                lstPara.Add(new OracleParameter("VUNG_MIEN_ID", thuebaoXacZaltebexBO.VUNG_MIEN_ID));
                // XAC_ZALTEBEX_ID must stay last to match the WHERE placeholder. If the id matches no
                // row, nothing is updated and no error is raised.
                lstPara.Add(new OracleParameter("XAC_ZALTEBEX_ID", thuebaoXacZaltebexBO.XAC_ZALTEBEX_ID));

                this.context.Database.ExecuteSqlCommand(sqlBuilder.ToString(), lstPara.ToArray());
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// Soft-deletes a request by setting IS_ACTIVE to 1 on the row and then on its images,
        /// which hides them from every read in this class; nothing is physically removed. Only
        /// NGAY_SUA is recorded; NGUOI_SUA is left as it was.
        /// </summary>
        public void XoaXacZaltebex(int id)
        {
            try
            {
                StringBuilder sqlBuilder = new StringBuilder();
                sqlBuilder.Append(" UPDATE THUE_BAO_XAC_ZALTEBEX SET IS_ACTIVE = :IS_ACTIVE,  NGAY_SUA = :NGAY_SUA");
                sqlBuilder.Append(" WHERE  XAC_ZALTEBEX_ID = :XAC_ZALTEBEX_ID ");
                List<OracleParameter> lstPara = new List<OracleParameter>();
                lstPara.Add(new OracleParameter("IS_ACTIVE", (int)1));
                lstPara.Add(new OracleParameter("NGAY_SUA", DateTime.Now));
                lstPara.Add(new OracleParameter("XAC_ZALTEBEX_ID", id));
                this.context.Database.ExecuteSqlCommand(sqlBuilder.ToString(), lstPara.ToArray());

                // The image check reads the context's entity set with no IS_ACTIVE filter, so
                // images already set to 1 still count, and the update then sets all of the
                // request's images to 1. If the id matches nothing, both steps change no rows and
                // no error is raised.
                var lstimgdel = this.context.THUE_BAO_XAC_ZALTEBEX_IMAGE.Where(x => x.XAC_ZALTEBEX_ID == id);
                if( lstimgdel!= null && lstimgdel.Count() > 0)
                {
                    StringBuilder sqlBuilderimg = new StringBuilder();
                    sqlBuilderimg.Append(" UPDATE THUE_BAO_XAC_ZALTEBEX_IMAGE SET IS_ACTIVE = :IS_ACTIVE");
                    sqlBuilderimg.Append(" WHERE  XAC_ZALTEBEX_ID = :XAC_ZALTEBEX_ID ");
                    List<OracleParameter> lstPara1 = new List<OracleParameter>();
                    lstPara1.Add(new OracleParameter("IS_ACTIVE", (int)1));
                    lstPara1.Add(new OracleParameter("XAC_ZALTEBEX_ID", id));
                    this.context.Database.ExecuteSqlCommand(sqlBuilderimg.ToString(), lstPara1.ToArray()); 
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        public ApiThueBaoXacZaltebexBusiness() : base(null)
        {
        }
    }
}
