/*
 * Builds vaccination-plan reports from KE_HOACH_TIEM joined to COSOTIEMCHUNG, running SQL through
 * the inherited Query method with Dapper DynamicParameters and Oracle-style :name placeholders.
 * Three lookups return the non-deleted facilities of a commune, district or province. The summary
 * report counts plans per administrative unit and pages the result in memory. The detail report
 * lists single plans, pages them inside the SQL with ROW_NUMBER and runs a separate count query.
 * The export runs the same detail query without paging. Each report builds its filter text and its
 * parameters together from the same date, plan type and status arguments.
 */
using AutoMapper;
using Business.CommonBusiness;
using Business.DTO;
using DAL;
using DAL.Repository;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;

namespace Business.Business
{
    /// <summary>
    /// Typed on object so that each Query call picks its own result type.
    /// </summary>
    public class BaoCaoTinhHinhKeHoachTiemChungBusiness : GenericBussiness<object>
    {
        /// <summary>
        /// The base always receives null here; the Entities argument goes only to the repository,
        /// and when it is omitted the repository is built with null.
        /// </summary>
        public BaoCaoTinhHinhKeHoachTiemChungBusiness(Entities context = null) : base((Entities)null)
        {
            this.repository = new GenericRepository<object>(context);
        }
        public BaoCaoTinhHinhKeHoachTiemChungBusiness(string connectionString) : base(connectionString)
        {
            // context is not a parameter of this constructor, so it resolves to a member inherited
            // from the base, read after the base constructor has run with the connection string.
            this.repository = new GenericRepository<object>(context);
        }

        /// <summary>
        /// IS_ACTIVE = 0 marks rows that are not deleted: the report methods below count IS_ACTIVE
        /// = 1 as deleted. Returns an empty list when no such facility exists.
        /// </summary>
        public List<COSOTIEMCHUNG> getCoSoByXaId(int Xa)
        {
            string query = "SELECT * FROM COSOTIEMCHUNG WHERE XA_ID = :xaId AND IS_ACTIVE = 0";
            var param = new DynamicParameters();
            param.Add("xaId", Xa);
            return this.Query<COSOTIEMCHUNG>(query, param: param).ToList(); ;
        }

        public List<COSOTIEMCHUNG> getCoSoByHuyenId(int HuyenId)
        {
            string query = "SELECT * FROM COSOTIEMCHUNG WHERE HUYEN_ID = :HuyenId AND IS_ACTIVE = 0";
            var param = new DynamicParameters();
            param.Add("HuyenId", HuyenId);
            return this.Query<COSOTIEMCHUNG>(query, param: param).ToList(); ;
        }

        /// <summary>
        /// The argument named HuyenId is bound as :TinhId and compared with TINH_ID, so it is used
        /// as a province id.
        /// </summary>
        public List<COSOTIEMCHUNG> getCoSoByTinhId(int HuyenId)
        {
            string query = "SELECT * FROM COSOTIEMCHUNG WHERE TINH_ID = :TinhId AND IS_ACTIVE = 0";
            var param = new DynamicParameters();
            param.Add("TinhId", HuyenId);
            return this.Query<COSOTIEMCHUNG>(query, param: param).ToList(); ;
        }

        /// <summary>
        /// Returns one row per administrative unit under the chosen scope, with plan counts split
        /// by plan type (1–3) and vaccination form (1 or 2), plus totals per status. A null or
        /// non-positive Xa, Huyen, Tinh or KhuVuc is skipped, because a comparison with a null int?
        /// is false. The first positive value, checked in that order, sets the scope.
        /// </summary>
        public PagedList<BaoCaoTinhHinhKetQuaTiemChungBO> getBC_TinhHInhKetQuaTiemChung(string TuNgay, string DenNgay, int LoaiKeHoach, int TinhTrang, int pageNumber, int pageSize, int? KhuVuc, int? Tinh , int? Huyen , int? Xa, bool paging = true)
        {
            var data = new PagedList<BaoCaoTinhHinhKetQuaTiemChungBO>();
            var param = new DynamicParameters();
            String where = "";
            String setDonVi = "";
            String tendonVi = "";
            String dkNoiDung = "";

            // Xa gives that one commune; Huyen lists its communes; Tinh lists its districts;
            // KhuVuc lists its provinces; with none set, every province is listed. tendonVi is the
            // label column, setDonVi the unit table aliased d, dkNoiDung joins facilities c to it,
            // and where filters d.
            if (Xa > 0)
            {
                tendonVi = "d.TENXA";
                setDonVi = " XA d";
                dkNoiDung = " d.XA_ID = c.XA_ID";
                where = "d.XA_ID = :ID";
                // The branches exclude each other, so at most one :ID is added.
                param.Add("ID", Xa);
            }
            else if (Huyen > 0)
            {
                tendonVi = " d.TENXA";
                setDonVi = " XA d ";
                dkNoiDung = " d.XA_ID = c.XA_ID";
                where = " d.HUYEN_ID = :ID";
                param.Add("ID", Huyen);
            }
            else if (Tinh > 0)
            {
                tendonVi = "d.TENHUYEN";
                setDonVi = "HUYEN d ";
                dkNoiDung = "d.HUYEN_ID = c.HUYEN_ID";
                where = "d.TINH_ID = :ID";
                param.Add("ID", Tinh);
            }
            else if (KhuVuc > 0)
            {
                tendonVi = "d.TENTINH";
                setDonVi = "TINH d ";
                dkNoiDung = "d.TINH_ID = c.TINH_ID";
                where = "d.KHU_VUC_ID = :ID";
                param.Add("ID", KhuVuc);
            }
            else {
                // With no scope, where becomes 1 = 1 so that the AND clauses that follow it stay
                // valid.
                tendonVi = "d.TENTINH";
                setDonVi = "TINH d ";
                dkNoiDung= "d.TINH_ID = c.TINH_ID";
                where = "1 = 1";
            }

                


            // These plan filters go inside every CASE WHEN, not the outer WHERE, so they limit
            // which plans are counted without changing which units are grouped. Each fragment
            // starts with AND so that it extends the CASE condition.
            string whereTrucTiep = "";
            if (TuNgay != null)
            {
                // TRUNC drops the time of NGAY_TAO, so both bounds cover whole days: a plan
                // created late on the DenNgay day still matches. The strings must be in dd-MM-yyyy
                // form for TO_DATE.
                whereTrucTiep += " AND TRUNC(k.NGAY_TAO) >=  TO_DATE(:TuNgay,'dd-MM-yyyy')";
                param.Add("TuNgay", TuNgay);
            }

            if (DenNgay != null)
            {
                whereTrucTiep += " AND TRUNC(k.NGAY_TAO) <= TO_DATE(:DenNgay,'dd-MM-yyyy')";
                param.Add("DenNgay", DenNgay);
            }

            if (LoaiKeHoach > 0)
            {
                whereTrucTiep += " AND k.LOAI_KE_HOACH = :LoaiKeHoach ";
                param.Add("LoaiKeHoach", LoaiKeHoach);
            }

            // TinhTrang 1 keeps open plans, 2 finished plans and 3 deleted plans; any other value
            // adds no status filter. Because every column also carries these filters, TinhTrang 1
            // turns TONG_DA_XOA and TONG_DA_KET_THUC into zero. Likewise, LoaiKeHoach 1 zeroes
            // every PHU_NU and PHAT_SINH column.
            if (TinhTrang == 1)
            {
                whereTrucTiep += " AND k.DONE = 0 AND k.IS_ACTIVE = 0";
            }
            else if (TinhTrang == 2)
            {
                whereTrucTiep += " AND k.DONE = 1 AND k.IS_ACTIVE = 0";
            }
            else if (TinhTrang == 3)
            {
                whereTrucTiep += " AND k.IS_ACTIVE = 1";
            }

            // COUNT skips the NULL that an unmatched CASE yields. A unit row from the LEFT JOIN
            // that has no plan has NULL k columns, which match no CASE. THU_TU sets RowNo, so it
            // must also appear in GROUP BY.
            string query = @"SELECT 
                            ROW_NUMBER () OVER (ORDER BY d.THU_TU ASC) AS RowNo,
                            " + tendonVi + @" AS TEN_CO_SO,
                            COUNT(CASE  WHEN k.LOAI_KE_HOACH = 1 AND k.HINH_THUC_TIEM_CHUNG = 1 " + whereTrucTiep + @" THEN 1 END) AS TRE_EM_THUONG_XUYEN,
                            COUNT(CASE  WHEN k.LOAI_KE_HOACH = 1 AND k.HINH_THUC_TIEM_CHUNG = 2 " + whereTrucTiep + @" THEN 1 END) AS TRE_EM_CHIEN_DICH,
                            COUNT(CASE  WHEN k.LOAI_KE_HOACH = 2 AND k.HINH_THUC_TIEM_CHUNG = 1 " + whereTrucTiep + @" THEN 1 END) AS PHU_NU_THUONG_XUYEN,
                            COUNT(CASE  WHEN k.LOAI_KE_HOACH = 2 AND k.HINH_THUC_TIEM_CHUNG = 2 " + whereTrucTiep + @" THEN 1 END) AS PHU_NU_CHIEN_DICH,
                            COUNT(CASE  WHEN k.LOAI_KE_HOACH = 3 AND k.HINH_THUC_TIEM_CHUNG = 1 " + whereTrucTiep + @" THEN 1 END) AS PHAT_SINH_THUONG_XUYEN,
                            COUNT(CASE  WHEN k.LOAI_KE_HOACH = 3 AND k.HINH_THUC_TIEM_CHUNG = 2 " + whereTrucTiep + @" THEN 1 END) AS PHAT_SINH_CHIEN_DICH,
                            COUNT(CASE  WHEN k.IS_ACTIVE = 1 " + whereTrucTiep + @" THEN 1 END) AS TONG_DA_XOA,
                            COUNT(CASE  WHEN k.IS_ACTIVE = 0 AND k.DONE = 1 " + whereTrucTiep + @" THEN 1 END) AS TONG_DA_KET_THUC,
                            COUNT(CASE  WHEN k.IS_ACTIVE = 0 AND k.DONE = 0 " + whereTrucTiep + @" THEN 1 END) AS TONG_CHUA_KET_THUC
                            FROM " + setDonVi + @"   
                            LEFT JOIN COSOTIEMCHUNG c ON "+ dkNoiDung + @"
                            LEFT JOIN KE_HOACH_TIEM k ON k.CO_SO_ID = c.COSO_ID
                            WHERE "+ where + @" AND d.IS_ACTIVE = 0  and c.IS_ACTIVE = 0 
                            GROUP BY " + tendonVi + @",d.THU_TU";

            List<BaoCaoTinhHinhKetQuaTiemChungBO> all = this.Query<BaoCaoTinhHinhKetQuaTiemChungBO>(query, param: param).ToList();
            var target = all;
            // Every group is fetched first and then paged in memory: pageNumber 2 with pageSize 10
            // skips 10 rows and returns rows 11–20. With paging false, all rows are returned, but
            // PageSize and PageNumber still echo the arguments.
            if (paging)
            {
                target = all.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToList();
            }

            data.DataList = target;
            data.PageSize = pageSize;
            data.PageNumber = pageNumber;
            // TotalItem counts every group, not only the returned page.
            data.TotalItem = all.Count();
            return data;
        }

        /// <summary>
        /// Lists single plans of the given facilities, with coded fields turned into display labels
        /// and paging done in SQL. The filters match the summary report's filters but sit in the
        /// outer WHERE clause.
        /// </summary>
        public PagedList<BaoCaoTinhHinhKetQuaTiemChungChiTietBO> getBC_TinhHInhKetQuaTiemChung_ChiTiet(List<int> CoSoId, string TuNgay, string DenNgay, int LoaiKeHoach, int TinhTrang, int pageNumber, int pageSize)
        {
            PagedList<BaoCaoTinhHinhKetQuaTiemChungChiTietBO> data = new PagedList<BaoCaoTinhHinhKetQuaTiemChungChiTietBO>();

            var param = new DynamicParameters();
            

            string where = "";
            

            if (TuNgay != null)
            {
                where += " AND  TRUNC(NGAY_TAO) >=  TO_DATE(:TuNgay,'dd-MM-yyyy')";

                param.Add("TuNgay", TuNgay);
            }

            if (DenNgay != null)
            {
                where += " AND TRUNC(NGAY_TAO) <= TO_DATE(:DenNgay,'dd-MM-yyyy')";

                param.Add("DenNgay", DenNgay);
            }

            if (LoaiKeHoach > 0)
            {
                where += " AND LOAI_KE_HOACH = :LoaiKeHoach";

                param.Add("LoaiKeHoach", LoaiKeHoach);
            }

            // The status columns are qualified with KE_HOACH_TIEM because the joined COSOTIEMCHUNG
            // also has an IS_ACTIVE column.
            if (TinhTrang == 1)
            {
                where += " AND KE_HOACH_TIEM.DONE = 0 AND KE_HOACH_TIEM.IS_ACTIVE = 0";
            }
            else if (TinhTrang == 2)
            {
                where += " AND KE_HOACH_TIEM.DONE = 1 AND KE_HOACH_TIEM.IS_ACTIVE = 0";
            }
            else if (TinhTrang == 3)
            {
                where += " AND KE_HOACH_TIEM.IS_ACTIVE = 1";
            }

            // Codes 1–3 for plan type and 1–2 for form become labels, and any other code gets the
            // fallback label. Status shows the deleted label whenever IS_ACTIVE = 1, whatever DONE
            // holds. Otherwise DONE 0 or 1 picks the label, and any other DONE gives NULL, since
            // the inner CASE has no ELSE. The end-time and delete-time columns both carry
            // NGAY_SUA.
            string query = @"SELECT 
                                ROW_NUMBER () OVER (ORDER BY COSOTIEMCHUNG.MACOSO,NGAY_BAT_DAU ASC) AS RowNo,
                                COSOTIEMCHUNG.TENCOSO AS TEN_CO_SO,
                                TO_CHAR(NGAY_BAT_DAU,'DD/MM/YYYY') AS DOT_TIEM,
                                (CASE LOAI_KE_HOACH
                                WHEN 1 THEN N'Trẻ em'
                                WHEN 2 THEN N'Phụ Nữ'
                                WHEN 3 THEN N'Phát sinh'
                                ELSE
                                N'Không xác định'
                                END
                                ) LOAI_KE_HOACH,
                                (CASE HINH_THUC_TIEM_CHUNG
                                WHEN 1 THEN N'Thường xuyên'
                                WHEN 2 THEN N'Chiến dịch'
                                ELSE
                                N'Không xác định'
                                END
                                ) HINH_THUC_TIEM,
                                (
                                    CASE KE_HOACH_TIEM.IS_ACTIVE
                                    WHEN 1 THEN N'Đã xóa'
                                    ELSE
                                        CASE KE_HOACH_TIEM.DONE
                                        WHEN 0 THEN N'Chưa kết thúc'
                                        WHEN 1 THEN N'Đã kết thúc'
                                        END
                                    END

                                ) AS TRANG_THAI,
                                TO_CHAR(NGAY_TAO,'DD/MM/YYYY HH24:MI:SS') AS THOI_GIAN_LAP_KE_HOACH,
                                TO_CHAR(NGAY_SUA,'DD/MM/YYYY HH24:MI:SS') AS THOI_GIAN_KET_THUC_KE_HOACH,
                                TO_CHAR(NGAY_SUA,'DD/MM/YYYY HH24:MI:SS') AS THOI_GIAN_XOA_KE_HOACH
                                FROM KE_HOACH_TIEM
                                JOIN COSOTIEMCHUNG ON KE_HOACH_TIEM.CO_SO_ID = COSOTIEMCHUNG.COSO_ID AND COSOTIEMCHUNG.IS_ACTIVE = 0
                                WHERE CO_SO_ID  IN :CoSoId " + where;

            // The count repeats the joins and filters without ROW_NUMBER, so TotalItem covers
            // every matching plan, not just the page.
            string queryCount = @"SELECT  COUNT(*) FROM KE_HOACH_TIEM
                                JOIN COSOTIEMCHUNG ON KE_HOACH_TIEM.CO_SO_ID = COSOTIEMCHUNG.COSO_ID AND COSOTIEMCHUNG.IS_ACTIVE = 0
                                WHERE CO_SO_ID  IN :CoSoId " + where;

            // Dapper expands a list bound to IN :CoSoId into one parameter per id.
            param.Add("CoSoId", CoSoId);

            // RowNo starts at 1, so pageNumber 3 with pageSize 20 gives rows 41 to 60. The window
            // sits in an outer SELECT because RowNo cannot be filtered in the same query that
            // computes it.
            int fromRow = pageSize * (pageNumber - 1) + 1;
            int toRow = pageSize * pageNumber;
            query = @"SELECT * FROM (" + query + @") p WHERE p.RowNo >= :fromRn AND p.RowNo <= :toRn";
            param.Add("fromRn", fromRow);
            param.Add("toRn", toRow);

            List<BaoCaoTinhHinhKetQuaTiemChungChiTietBO> all = this.Query<BaoCaoTinhHinhKetQuaTiemChungChiTietBO>(query, param: param).ToList();
            // The count reuses the same parameter set, and SingleOrDefault yields 0 only if no row
            // comes back.
            int totalItem = this.Query<int>(queryCount, param: param).SingleOrDefault();
            data.DataList = all;
            data.PageSize = pageSize;
            data.PageNumber = pageNumber;
            data.TotalItem = totalItem;
            return data;
        }



        /// <summary>
        /// Runs the detail query with no row window and no count, returning every matching plan.
        /// Rows are ordered by facility code and then start date, as in the paged detail report.
        /// </summary>
        public List<BaoCaoTinhHinhKetQuaTiemChungChiTietBO> getBC_TinhHInhKetQuaTiemChung_ChiTiet_Export(List<int> CoSoId, string TuNgay, string DenNgay, int LoaiKeHoach, int TinhTrang)
        {

            var param = new DynamicParameters();


            string where = "";

            if (TuNgay != null)
            {
                where += " AND  TRUNC(NGAY_TAO) >=  TO_DATE(:TuNgay,'dd-MM-yyyy')";

                param.Add("TuNgay", TuNgay);
            }

            if (DenNgay != null)
            {
                where += " AND TRUNC(NGAY_TAO) <= TO_DATE(:DenNgay,'dd-MM-yyyy')";

                param.Add("DenNgay", DenNgay);
            }

            if (LoaiKeHoach > 0)
            {
                where += " AND LOAI_KE_HOACH = :LoaiKeHoach";

                param.Add("LoaiKeHoach", LoaiKeHoach);
            }

            if (TinhTrang == 1)
            {
                where += " AND KE_HOACH_TIEM.DONE = 0 AND KE_HOACH_TIEM.IS_ACTIVE = 0";
            }
            else if (TinhTrang == 2)
            {
                where += " AND KE_HOACH_TIEM.DONE = 1 AND KE_HOACH_TIEM.IS_ACTIVE = 0";
            }
            else if (TinhTrang == 3)
            {
                where += " AND KE_HOACH_TIEM.IS_ACTIVE = 1";
            }

            string query = @"SELECT 
                                ROW_NUMBER () OVER (ORDER BY MACOSO, NGAY_BAT_DAU ASC) AS RowNo,
                                COSOTIEMCHUNG.TENCOSO AS TEN_CO_SO,
                                TO_CHAR(NGAY_BAT_DAU,'DD/MM/YYYY') AS DOT_TIEM,
                                (CASE LOAI_KE_HOACH
                                WHEN 1 THEN N'Trẻ em'
                                WHEN 2 THEN N'Phụ Nữ'
                                WHEN 3 THEN N'Phát sinh'
                                ELSE
                                N'Không xác định'
                                END
                                ) LOAI_KE_HOACH,
                                (CASE HINH_THUC_TIEM_CHUNG
                                WHEN 1 THEN N'Thường xuyên'
                                WHEN 2 THEN N'Chiến dịch'
                                ELSE
                                N'Không xác định'
                                END
                                ) HINH_THUC_TIEM,
                                (
                                    CASE KE_HOACH_TIEM.IS_ACTIVE
                                    WHEN 1 THEN N'Đã xóa'
                                    ELSE
                                        CASE KE_HOACH_TIEM.DONE
                                        WHEN 0 THEN N'Chưa kết thúc'
                                        WHEN 1 THEN N'Đã kết thúc'
                                        END
                                    END

                                ) AS TRANG_THAI,
                                TO_CHAR(NGAY_TAO,'DD/MM/YYYY HH24:MI:SS') AS THOI_GIAN_LAP_KE_HOACH,
                                TO_CHAR(NGAY_SUA,'DD/MM/YYYY HH24:MI:SS') AS THOI_GIAN_KET_THUC_KE_HOACH,
                                TO_CHAR(NGAY_SUA,'DD/MM/YYYY HH24:MI:SS') AS THOI_GIAN_XOA_KE_HOACH
                                FROM KE_HOACH_TIEM
                                JOIN COSOTIEMCHUNG ON KE_HOACH_TIEM.CO_SO_ID = COSOTIEMCHUNG.COSO_ID AND COSOTIEMCHUNG.IS_ACTIVE = 0
                                WHERE CO_SO_ID  IN :CoSoId  " + where;
            // As in the paged version, Dapper expands the id list into the IN clause.
            param.Add("CoSoId", CoSoId);
            List<BaoCaoTinhHinhKetQuaTiemChungChiTietBO> all = this.Query<BaoCaoTinhHinhKetQuaTiemChungChiTietBO>(query, param: param).ToList();
            return all;
        }
    }
}
