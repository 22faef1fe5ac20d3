/*
 * Stores and reads notifications sent between vaccination facilities in the THONG_BAO table. Each
 * creation method builds one THONG_BAO entity, inserts it through the repository and saves at
 * once. The read methods run raw Oracle SQL through the inherited context. They join the sender
 * and receiver facility rows and keep only rows whose IS_ACTIVE equals EnumTrangThai.NGUNG_SU_DUNG
 * on all three tables. That is the value the creation methods write, so new notifications show up
 * as long as both facilities carry it too. The update methods change TRANG_THAI or IS_NEW with
 * direct UPDATE statements, and most of them turn any exception into a result of 0.
 */
using Business.CommonBusiness;
using Business.DTO;
using DAL.Repository;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Business.Business
{
    public class ThongBaoBusiness : GenericBussiness<THONG_BAO>
    {
        /// <summary>
        /// Only the repository receives the caller's context; the base constructor is always given
        /// null.
        /// </summary>
        public ThongBaoBusiness(Entities context = null) : base((Entities)null)
        {
            repository = new ThongBaoRepository(context);
        }

        /// <summary>
        /// The base constructor takes the connection string, and the repository is then built over
        /// the inherited context member, not over a parameter.
        /// </summary>
        public ThongBaoBusiness(string connectionString) : base(connectionString)
        {
            repository = new ThongBaoRepository(context);
        }

        /// <summary>
        /// Returns one page of the notifications received by CoSoID, newest first, together with
        /// the total count that the UI needs to build a pager.
        /// </summary>
        public async Task<PagedList<ThongBaoBO>> GetDsThongBaoByCoSoID(int CoSoID, int PageSize, int PageNumber)
        {
            var parameter = new List<OracleParameter>();
            // NVL maps a NULL TRANG_THAI to 0 in the result, so the mapped status is never null.
            var textCode = @"SELECT tb.THONG_BAO_ID, tb.LOAI_THONG_BAO, tb.TIEU_DE, 
                         tb.NOI_DUNG, tb.NGUOI_TAO, tb.THOI_GIAN_GUI, NVL(tb.TRANG_THAI, 0) TRANG_THAI, tb.ACTION_URL
                        FROM THONG_BAO tb 
                        JOIN COSOTIEMCHUNG csn ON tb.CO_SO_NHAN = csn.COSO_ID 
                        JOIN COSOTIEMCHUNG csg ON tb.CO_SO_GUI    = csg.COSO_ID 
                        WHERE tb.IS_ACTIVE = " + EnumTrangThai.NGUNG_SU_DUNG + @" AND csn.IS_ACTIVE  = " + EnumTrangThai.NGUNG_SU_DUNG + @" AND csg.IS_ACTIVE  = " + EnumTrangThai.NGUNG_SU_DUNG + @" AND tb.CO_SO_NHAN  = :pCO_SO_ID ORDER BY tb.THOI_GIAN_GUI DESC";
            // ROWNUM is assigned over the already ordered inner query, so RowNo follows
            // THOI_GIAN_GUI descending. For example, PageNumber 3 and PageSize 10 keep RowNo 21 to
            // 30, and PageNumber 1 keeps rows 1 to PageSize.
            var query = "SELECT * FROM (SELECT p.*, ROWNUM AS RowNo FROM (" + textCode + ") p) p1 WHERE RowNo >= " + ((PageNumber - 1) * PageSize + 1) + " AND RowNo <= " + PageSize * PageNumber;
            parameter.Add(new OracleParameter("pCO_SO_ID", CoSoID));
            var dsThongBao = await context.Database.SqlQuery<ThongBaoBO>(query, parameter.ToArray()).ToListAsync();

            // The count repeats the page query's joins and filters without ORDER BY, so TotalItem
            // matches the set being paged.
            textCode = @"SELECT count(1)
                        FROM THONG_BAO tb 
                        JOIN COSOTIEMCHUNG csn ON tb.CO_SO_NHAN = csn.COSO_ID 
                        JOIN COSOTIEMCHUNG csg ON tb.CO_SO_GUI    = csg.COSO_ID 
                        WHERE tb.IS_ACTIVE = " + EnumTrangThai.NGUNG_SU_DUNG + @" AND csn.IS_ACTIVE  = " + EnumTrangThai.NGUNG_SU_DUNG + @" AND csg.IS_ACTIVE  = " + EnumTrangThai.NGUNG_SU_DUNG + @" AND tb.CO_SO_NHAN  = :pCO_SO_ID ";
            // A fresh parameter list is built for this second command instead of reusing the first
            // one's OracleParameter objects.
            var parameterAlt = new List<OracleParameter>();
            parameterAlt.Add(new OracleParameter("pCO_SO_ID", CoSoID));
            // COUNT always yields one row, so FirstOrDefaultAsync returns the count itself and
            // gives 0 when nothing matches.
            var totalItem = await context.Database.SqlQuery<int>(textCode, parameterAlt.ToArray()).FirstOrDefaultAsync();
            return new PagedList<ThongBaoBO>() {
                TotalItem = totalItem,
                PageSize = PageSize,
                PageNumber = PageNumber,
                DataList = dsThongBao
            };
        }

        /// <summary>
        /// Like the other Tao methods, it builds one unread notification from coSoGuiId to
        /// coSoNhanId, stamped with the local server time. TIEU_DE holds the sender's name and
        /// NOI_DUNG holds the action text that follows it.
        /// </summary>
        public void TaoThongBaoThayDoiDiaDiemTiem(decimal userId, int coSoGuiId, int coSoNhanId, string tenCoSoGui, string tenDoiTuong, string maDoiTuong)
        {
            var thongBao = new THONG_BAO();
            // This IS_ACTIVE value is the one every read query filters on. Writing anything else
            // would hide the row from the lists and the counts.
            thongBao.IS_ACTIVE = (short)EnumTrangThai.NGUNG_SU_DUNG;
            thongBao.LOAI_THONG_BAO = (short)EnumLoaiThongBao.THAY_DOI_DIA_DIEM_TIEM;
            thongBao.THOI_GIAN_GUI = DateTime.Now;
            thongBao.CO_SO_GUI = coSoGuiId;
            thongBao.CO_SO_NHAN = coSoNhanId;
            thongBao.TIEU_DE = tenCoSoGui;
            // For example, tenDoiTuong "A" and maDoiTuong "X1" give "đã thay đổi địa điểm đăng ký
            // tiêm của đối tượng A(X1)", with no space before the parenthesis.
            thongBao.NOI_DUNG = string.Format("đã thay đổi địa điểm đăng ký tiêm của đối tượng {0}({1})", tenDoiTuong, maDoiTuong);
            thongBao.NGUOI_TAO = userId;
            // TRANG_THAI starts at NGUNG_SU_DUNG. This is the exact state BoQuaTatCaThongBao later
            // moves to DOC.
            thongBao.TRANG_THAI = EnumTrangThai.NGUNG_SU_DUNG;
            // IS_NEW starts at HOAT_DONG, so GetSoThongBaoMoi counts the row when the caller
            // passes that value.
            thongBao.IS_NEW = EnumTrangThai.HOAT_DONG;
            // Insert is followed at once by Save, so each call commits its own row with no shared
            // transaction across calls.
            repository.Insert(thongBao);
            repository.Save();
        }
        /// <summary>
        /// The title here is fixed, and the caller's noiDung is stored verbatim with no formatting.
        /// </summary>
        public void TaoThongBaoChenhLechPhieuNhapXuat(decimal userId, int coSoGuiId, int coSoNhanId, string noiDung)
        {
            var thongBao = new THONG_BAO();
            thongBao.IS_ACTIVE = (short)EnumTrangThai.NGUNG_SU_DUNG;
            thongBao.LOAI_THONG_BAO = (short)EnumLoaiThongBao.CHENH_LECH_PHIEU_NHAP_XUAT;
            thongBao.THOI_GIAN_GUI = DateTime.Now;
            thongBao.CO_SO_GUI = coSoGuiId;
            thongBao.CO_SO_NHAN = coSoNhanId;
            thongBao.TIEU_DE = "Chênh lệch phiếu xuất và phiếu nhập";
            thongBao.NOI_DUNG = noiDung;
            thongBao.NGUOI_TAO = userId;
            thongBao.TRANG_THAI = EnumTrangThai.NGUNG_SU_DUNG;
            thongBao.IS_NEW = EnumTrangThai.HOAT_DONG;
            repository.Insert(thongBao);
            repository.Save();
        }

        public void TaoThongBaoTaoMoiDoiTuong(decimal userId, int coSoGuiId, int coSoNhanId, string tenCoSoGui, string tenDoiTuong, string maDoiTuong)
        {
            var thongBao = new THONG_BAO();
            thongBao.IS_ACTIVE = (short)EnumTrangThai.NGUNG_SU_DUNG;
            thongBao.LOAI_THONG_BAO = (short)EnumLoaiThongBao.TAO_MOI_DOI_TUONG_TIEM;
            thongBao.THOI_GIAN_GUI = DateTime.Now;
            thongBao.CO_SO_GUI = coSoGuiId;
            thongBao.CO_SO_NHAN = coSoNhanId;
            thongBao.TIEU_DE = tenCoSoGui;
            thongBao.NOI_DUNG = string.Format("đã tạo đối tượng {0}({1})", tenDoiTuong, maDoiTuong);
            thongBao.NGUOI_TAO = userId;
            thongBao.TRANG_THAI = EnumTrangThai.NGUNG_SU_DUNG;
            thongBao.IS_NEW = EnumTrangThai.HOAT_DONG;
            repository.Insert(thongBao);
            repository.Save();
        }
        public void TaoThongBaoThayDoiThongTinDoiTuong(decimal userId, int coSoGuiId, int coSoNhanId, string tenCoSoGui, string tenDoiTuong, string maDoiTuong)
        {
            var thongBao = new THONG_BAO();
            thongBao.IS_ACTIVE = (short)EnumTrangThai.NGUNG_SU_DUNG;
            thongBao.LOAI_THONG_BAO = (short)EnumLoaiThongBao.THAY_DOI_THONG_TIN_DOI_TUONG;
            thongBao.THOI_GIAN_GUI = DateTime.Now;
            thongBao.CO_SO_GUI = coSoGuiId;
            thongBao.CO_SO_NHAN = coSoNhanId;
            thongBao.TIEU_DE = tenCoSoGui;
            thongBao.NOI_DUNG = string.Format("đã thay đổi thông tin của đối tượng {0}({1})", tenDoiTuong, maDoiTuong);
            thongBao.NGUOI_TAO = userId;
            thongBao.TRANG_THAI = EnumTrangThai.NGUNG_SU_DUNG;
            thongBao.IS_NEW = EnumTrangThai.HOAT_DONG;
            repository.Insert(thongBao);
            repository.Save();
        }
        /// <summary>
        /// Both this method and the next one use the type THEO_DOI_DOI_TUONG_TIEM and the same
        /// fixed title. Only NOI_DUNG tells following apart from stopping.
        /// </summary>
        public void TaoThongBaoTheoDoiDoiTuong(decimal userId, int coSoGuiId, int coSoNhanId, string tenCoSoGui, string tenDoiTuong, string maDoiTuong)
        {
            var thongBao = new THONG_BAO();
            thongBao.IS_ACTIVE = (short)EnumTrangThai.NGUNG_SU_DUNG;
            thongBao.LOAI_THONG_BAO = (short)EnumLoaiThongBao.THEO_DOI_DOI_TUONG_TIEM;
            thongBao.THOI_GIAN_GUI = DateTime.Now;
            thongBao.CO_SO_GUI = coSoGuiId;
            thongBao.CO_SO_NHAN = coSoNhanId;
            thongBao.TIEU_DE = "Theo dõi đối tượng tiêm";
            // Here the sender name is moved into the content, for example "B đang theo dõi đối
            // tượng A(X1)".
            thongBao.NOI_DUNG = string.Format("{0} đang theo dõi đối tượng {1}({2})", tenCoSoGui, tenDoiTuong, maDoiTuong);
            thongBao.NGUOI_TAO = userId;
            thongBao.TRANG_THAI = EnumTrangThai.NGUNG_SU_DUNG;
            thongBao.IS_NEW = EnumTrangThai.HOAT_DONG;
            repository.Insert(thongBao);
            repository.Save();
        }
        public void TaoThongBaoNgungTheoDoiDoiTuong(decimal userId, int coSoGuiId, int coSoNhanId, string tenCoSoGui, string tenDoiTuong, string maDoiTuong)
        {
            var thongBao = new THONG_BAO();
            thongBao.IS_ACTIVE = (short)EnumTrangThai.NGUNG_SU_DUNG;
            thongBao.LOAI_THONG_BAO = (short)EnumLoaiThongBao.THEO_DOI_DOI_TUONG_TIEM;
            thongBao.THOI_GIAN_GUI = DateTime.Now;
            thongBao.CO_SO_GUI = coSoGuiId;
            thongBao.CO_SO_NHAN = coSoNhanId;
            thongBao.TIEU_DE = "Theo dõi đối tượng tiêm";
            thongBao.NOI_DUNG = string.Format("{0} đã ngừng theo dõi đối tượng {1}({2})", tenCoSoGui, tenDoiTuong, maDoiTuong);
            thongBao.NGUOI_TAO = userId;
            thongBao.TRANG_THAI = EnumTrangThai.NGUNG_SU_DUNG;
            thongBao.IS_NEW = EnumTrangThai.HOAT_DONG;
            repository.Insert(thongBao);
            repository.Save();
        }

        /// <summary>
        /// Follows the same pattern with type XOA_DOI_TUONG, for example producing "đã xóa đối
        /// tượng A(X1)".
        /// </summary>
        public void TaoThongBaoXoaDoiTuong(decimal userId, int coSoGuiId, int coSoNhanId, string tenCoSoGui, string tenDoiTuong, string maDoiTuong)
        {
            var thongBao = new THONG_BAO();
            thongBao.IS_ACTIVE = (short)EnumTrangThai.NGUNG_SU_DUNG;
            thongBao.LOAI_THONG_BAO = (short)EnumLoaiThongBao.XOA_DOI_TUONG;
            thongBao.THOI_GIAN_GUI = DateTime.Now;
            thongBao.CO_SO_GUI = coSoGuiId;
            thongBao.CO_SO_NHAN = coSoNhanId;
            thongBao.TIEU_DE = tenCoSoGui;
            thongBao.NOI_DUNG = string.Format("đã xóa đối tượng {0}({1})", tenDoiTuong, maDoiTuong);
            thongBao.NGUOI_TAO = userId;
            thongBao.TRANG_THAI = EnumTrangThai.NGUNG_SU_DUNG;
            thongBao.IS_NEW = EnumTrangThai.HOAT_DONG;
            repository.Insert(thongBao);
            repository.Save();
        }

        /// <summary>
        /// Returns the newest soThongBaoCanLay notifications received by CoSoID, with no total
        /// count.
        /// </summary>
        public async Task<List<ThongBaoBO>> GetDsTopThongBaoByCoSoID(int CoSoID, int soThongBaoCanLay)
        {
            var parameter = new List<OracleParameter>();
            var textCode = @"SELECT tb.THONG_BAO_ID, tb.LOAI_THONG_BAO, tb.TIEU_DE, 
                         tb.NOI_DUNG, tb.NGUOI_TAO, tb.THOI_GIAN_GUI, NVL(tb.TRANG_THAI, 0) TRANG_THAI, tb.ACTION_URL, 
                        ROW_NUMBER() OVER (ORDER BY tb.THOI_GIAN_GUI DESC) as rn
                        FROM THONG_BAO tb 
                        JOIN COSOTIEMCHUNG csn ON tb.CO_SO_NHAN = csn.COSO_ID 
                        JOIN COSOTIEMCHUNG csg ON tb.CO_SO_GUI    = csg.COSO_ID 
                        WHERE tb.IS_ACTIVE = " + EnumTrangThai.NGUNG_SU_DUNG + @" AND csn.IS_ACTIVE  = " + EnumTrangThai.NGUNG_SU_DUNG + @" AND csg.IS_ACTIVE  = " + EnumTrangThai.NGUNG_SU_DUNG + @" AND tb.CO_SO_NHAN  = :pCO_SO_ID ORDER BY tb.THOI_GIAN_GUI DESC";
            // ROW_NUMBER numbers the rows by send time descending. With soThongBaoCanLay 5, the
            // rows with rn 1 to 5 are kept. A value of 0 or below returns an empty list.
            var query = string.Format("select p.* from ({0}) p where p.rn <= {1}", textCode, soThongBaoCanLay);
            parameter.Add(new OracleParameter("pCO_SO_ID", CoSoID));
            return await context.Database.SqlQuery<ThongBaoBO>(query, parameter.ToArray()).ToListAsync();
        }

        /// <summary>
        /// Counts notifications received by CoSoID whose IS_NEW equals the given value and that
        /// were sent within the last 24 hours.
        /// </summary>
        public async Task<int> GetSoThongBaoMoi(int CoSoID, int IsNew)
        {
            var parameter = new List<OracleParameter>();
            // In Oracle, sysdate - 1 subtracts one day, so older notifications never count as new,
            // whatever their IS_NEW.
            var textCode = @"SELECT count(1)
                        FROM THONG_BAO tb 
                        JOIN COSOTIEMCHUNG csn ON tb.CO_SO_NHAN = csn.COSO_ID 
                        JOIN COSOTIEMCHUNG csg ON tb.CO_SO_GUI    = csg.COSO_ID 
                        WHERE tb.IS_ACTIVE = " + EnumTrangThai.NGUNG_SU_DUNG + @" AND csn.IS_ACTIVE  = " + EnumTrangThai.NGUNG_SU_DUNG + @" AND csg.IS_ACTIVE  = " + EnumTrangThai.NGUNG_SU_DUNG + @" AND tb.CO_SO_NHAN  = :pCO_SO_ID AND tb.IS_NEW = :pIS_NEW and tb.THOI_GIAN_GUI > sysdate - 1 ";
            parameter.Add(new OracleParameter("pCO_SO_ID", CoSoID));
            parameter.Add(new OracleParameter("pIS_NEW", IsNew));
            return await context.Database.SqlQuery<int>(textCode, parameter.ToArray()).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Counts all notifications received by CoSoID in a given TRANG_THAI, with no time limit.
        /// </summary>
        public async Task<int> GetSoThongBaoTheoTrangThai(int CoSoID, int trangThai)
        {
            var parameter = new List<OracleParameter>();
            // Rows whose TRANG_THAI is NULL are not matched here, even when trangThai is 0,
            // although the list queries show them as 0 through NVL.
            var textCode = @"SELECT count(*)
                        FROM THONG_BAO tb 
                        JOIN COSOTIEMCHUNG csn ON tb.CO_SO_NHAN = csn.COSO_ID 
                        JOIN COSOTIEMCHUNG csg ON tb.CO_SO_GUI    = csg.COSO_ID 
                        WHERE tb.IS_ACTIVE = " + EnumTrangThai.NGUNG_SU_DUNG + @" AND csn.IS_ACTIVE  = " + EnumTrangThai.NGUNG_SU_DUNG + @" AND csg.IS_ACTIVE  = " + EnumTrangThai.NGUNG_SU_DUNG + @" AND tb.CO_SO_NHAN  = :pCO_SO_ID AND tb.TRANG_THAI = :trangThai";
            parameter.Add(new OracleParameter("pCO_SO_ID", CoSoID));
            parameter.Add(new OracleParameter("trangThai", trangThai));
            return await context.Database.SqlQuery<int>(textCode, parameter.ToArray()).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Sets TRANG_THAI on one notification by id and returns the number of rows changed. The
        /// result is 0 when the id does not exist or any exception occurs.
        /// </summary>
        public int CapNhatTrangThaiThongBao(decimal ThongBaoID, short TrangThai)
        {
            try
            {
                // Both values are written into the SQL text through ToString instead of being
                // bound as parameters.
                string sql = "UPDATE THONG_BAO" +
                    " SET TRANG_THAI" + " = " + TrangThai.ToString() +
                    " WHERE THONG_BAO_ID" + " = " + ThongBaoID.ToString();
                var result = context.Database.ExecuteSqlCommand(sql);
                return result;
            }
            catch (Exception)
            {
                return 0;
            }

        }
        
        /// <summary>
        /// Sets TRANG_THAI on every notification received by coSoId, whatever its current state and
        /// without the IS_ACTIVE filters used by the reads.
        /// </summary>
        public async Task<int> CapNhatTrangThaiToanBo(long coSoId, short trangThai)
        {
            try
            {
                string query = "UPDATE THONG_BAO " +
                                "SET TRANG_THAI =  :trangThai " +
                                    "WHERE CO_SO_NHAN = :coSoId";

                // The anonymous object's property names match the :coSoId and :trangThai
                // placeholders. The result is whatever ExecuteAsync returns, or 0 when it throws.
                return await ExecuteAsync(query, new { coSoId, trangThai });
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Sets TRANG_THAI on the listed notifications. It is the async, batch counterpart of the
        /// single-id overload above.
        /// </summary>
        public async Task<int> CapNhatTrangThaiThongBao(long[] thongBaoIds, short trangThai)
        {
            try
            {
                string query = "UPDATE THONG_BAO " +
                                "SET TRANG_THAI =  :trangThai " +
                                    "WHERE THONG_BAO_ID IN :thongBaoIds";

                // The whole array is passed as the one named value for IN :thongBaoIds, and
                // ExecuteAsync decides how it is bound. Any exception yields 0.
                return await ExecuteAsync(query, new { thongBaoIds, trangThai });
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Marks as DOC every notification received by CoSoId that is still in the initial
        /// NGUNG_SU_DUNG state. Rows already in another state are left as they are.
        /// </summary>
        public void BoQuaTatCaThongBao(decimal CoSoId)
        {
            var parameter = new List<OracleParameter>();
            // The new state is bound as :TrangThai, but the state being matched is written into
            // the text.
            string sql = "UPDATE THONG_BAO " +
                            " SET TRANG_THAI" + " =  :TrangThai " +
                                "WHERE CO_SO_NHAN " + " = :CoSoId AND TRANG_THAI" + " = " + EnumTrangThai.NGUNG_SU_DUNG;
            parameter.Add(new OracleParameter("TrangThai", EnumTrangThai.DOC));
            parameter.Add(new OracleParameter("CoSoId", CoSoId));
            // This method has no try/catch, so a database error reaches the caller, and the number
            // of rows changed is thrown away.
            context.Database.ExecuteSqlCommand(sql, parameter.ToArray());
        }

        /// <summary>
        /// Sets IS_NEW on every notification received by the facility CoSoId, whatever its
        /// state. Returns the rows changed, or 0 on any exception.
        /// </summary>
        public int CapNhatTrangThaiIsNew(decimal CoSoId, short IsNew)
        {
            try
            {
                // IsNew is written into the text as a number, while CoSoId is bound as :CoSoId.
                string sql = "UPDATE THONG_BAO" +
                    " SET IS_NEW" + " = " + IsNew.ToString() +
                    " WHERE CO_SO_NHAN = :CoSoId";
                var result = context.Database.ExecuteSqlCommand(sql, new OracleParameter("CoSoId", CoSoId));
                return result;
            }
            catch (Exception)
            {
                return 0;
            }

        }
        /// <summary>
        /// Counts the rows in DOI_TUONG_NGAY_TIEM that are linked to DOI_TUONG_2_COVID records
        /// approved by maCoSoDuyet, where both rows have IS_ACTIVE 0 and TRANG_THAI is 0.
        /// </summary>
        public int LaySoDoiTuongChuaDuocLapKeHoach(string maCoSoDuyet)
        {
            try
            {
                var parameter = new List<OracleParameter>();
                // The WHERE conditions on dt drop every row that has no match, so this LEFT JOIN
                // returns only matched rows, like an inner join.
                var textCode = @"SELECT dtnt.* FROM DOI_TUONG_NGAY_TIEM dtnt LEFT JOIN DOI_TUONG_2_COVID dt ON dtnt.DOI_TUONG_2_ID = dt.DOI_TUONG_2_ID
                    WHERE dt.MA_COSO_DUYET = :macosoduyet AND dt.IS_ACTIVE = 0 AND dtnt.IS_ACTIVE =  0 AND TRANG_THAI = 0";
                parameter.Add(new OracleParameter("macosoduyet", maCoSoDuyet));
                // Count() enumerates the returned entities in memory instead of counting in SQL,
                // so every matching row is read and mapped first.
                return context.Database.SqlQuery<DOI_TUONG_NGAY_TIEM>(textCode, parameter.ToArray()).Count();
            }
            catch (Exception)
            {
                // Any failure, including a database error, is reported as a count of 0, which
                // callers cannot tell apart from having no matching rows.
                return 0;
            }
        }
    }
}
