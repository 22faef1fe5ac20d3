/*
 * Reads vaccine-to-antigen links and works out, for one subject (DoiTuongID), which vaccines are
 * candidates for a next dose and what that dose number is. A row only counts when its IS_ACTIVE
 * column is 0. Most methods set the next dose number to the highest THU_TU_MUI_TIEM in
 * LICH_SU_TIEM_2 for the subject with status 2, or 0 when there is none, plus one. Some methods
 * use LINQ over the entity context, some send raw Oracle SQL through context.Database.SqlQuery,
 * and one runs Dapper on a connection of its own. GetListVacXinChuaKhangNguyenUonVan calls
 * GetListKhangNguyenIDinVacxinId once per result row, while GetAllVacXinChuaKhangNguyenUonVan and
 * KiemTraVacXinChuaDuyNhatUonVan do their single-antigen filtering in SQL with fixed ids 40 and
 * 291.
 */
using Business.CommonBusiness;
using Dapper;
using DAL.Repository;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Z.EntityFramework.Plus;

namespace Business.Business
{
    public class VacxinKhangNguyenBusiness : GenericBussiness<Model.TCMR.VACXIN_KHANG_NGUYEN>
    {
        /// <summary>
        /// Passes the optional context to the base class and replaces repository with a
        /// VacXinKhangNguyenRepository built on that same context.
        /// </summary>
        public VacxinKhangNguyenBusiness(Model.TCMR.Entities context = null) : base(context)
        {
            repository = new VacXinKhangNguyenRepository(context);
        }

        /// <summary>
        /// Returns one (vaccine, antigen) pair for each active link of each active vaccine whose
        /// TCMR is 2.
        /// </summary>
        public List<VacxinKhangNguyenBO> GetListVacXinKhangNguyenTCDV()
        {
            // The two from clauses act as a join on VACXIN_ID. A vaccine with three active links
            // gives three pairs, and one with no active links gives none.
            return (from vx in context.VACXIN_2
                    where (vx.TCMR == 2 && vx.IS_ACTIVE == 0)
                    from kn in context.VACXIN_KHANG_NGUYEN
                    where kn.VACXIN_ID == vx.VACXIN_ID && kn.IS_ACTIVE == 0 && vx.IS_ACTIVE == 0
                    select new VacxinKhangNguyenBO()
                    {
                        VACXIN_ID = kn.VACXIN_ID,
                        KHANG_NGUYEN_ID = kn.KHANG_NGUYEN_ID
                    }).ToList();
        }

        /// <summary>
        /// Returns the antigen ids of the given vaccine's active links, in the order the query
        /// yields them. It returns an empty list when there are none, and it hits the database on
        /// every call.
        /// </summary>
        public List<int> GetListKhangNguyenIDinVacxinId(Int16 Vacxin_id)
        {
            List<int> list = new List<int>();
            List<VacxinKhangNguyenBO> VacxinKhangNguyenBO = (from kn in context.VACXIN_KHANG_NGUYEN
                                                             where kn.VACXIN_ID == Vacxin_id && kn.IS_ACTIVE == 0
                                                             select new VacxinKhangNguyenBO()
                                                             {
                                                                 VACXIN_ID = kn.VACXIN_ID,
                                                                 KHANG_NGUYEN_ID = kn.KHANG_NGUYEN_ID
                                                             }).ToList();
            if (VacxinKhangNguyenBO != null && VacxinKhangNguyenBO.Count() > 0)
            {
                foreach (VacxinKhangNguyenBO vacxin in VacxinKhangNguyenBO)
                {
                    list.Add(vacxin.KHANG_NGUYEN_ID);
                }
            }
            return list;
        }

        /// <summary>
        /// Finds active vaccines that share at least one antigen with VacXinID, each with its next
        /// dose number for the subject. It keeps only those vaccines that have exactly one active
        /// antigen link.
        /// </summary>
        public List<VacXinTheoKeHoach> GetListVacXinChuaKhangNguyenUonVan(Int32 VacXinID, decimal DoiTuongID)
        {
            List<VacXinTheoKeHoach> ListVacXin = new List<VacXinTheoKeHoach>();
            System.Text.StringBuilder _StringBuilder = new System.Text.StringBuilder();
            // DISTINCT is needed because the join gives one row per shared antigen. Every selected
            // column is per vaccine, so a vaccine that shares two antigens collapses to one row.
            _StringBuilder.Append("SELECT DISTINCT vx2.VACXIN_ID as VacxinID, ");
            _StringBuilder.Append("  vx2.TEN_VACXIN as TenVacXin, ");
            // Example: if the subject has status-2 doses 1 and 2 of a vaccine, MAX is 2 and
            // ThuTuMuiTiem is 3. With no such doses, MAX is NULL, NVL turns it into 0, and the
            // result is 1.
            _StringBuilder.Append("  (NVL( ");
            _StringBuilder.Append("  (SELECT MAX(lst.THU_TU_MUI_TIEM)");
            _StringBuilder.Append("  FROM LICH_SU_TIEM_2 lst ");
            _StringBuilder.Append("  WHERE vx2.VACXIN_ID         = lst.VACXIN_ID ");
            _StringBuilder.Append("  AND lst.DOI_TUONG_ID        = :pDOI_TUONG_ID ");
            _StringBuilder.Append("  AND lst.TRANG_THAI_MUI_TIEM = :pTRANG_THAI_MUI_TIEM ");
            _StringBuilder.Append("  AND lst.IS_ACTIVE           = 0 ");
            _StringBuilder.Append("  ), 0) + 1) AS ThuTuMuiTiem, 1 as isSelectedVacXin ");
            _StringBuilder.Append("FROM VACXIN_2 vx2 ");
            _StringBuilder.Append("JOIN VACXIN_KHANG_NGUYEN vxkn ");
            _StringBuilder.Append("ON vx2.VACXIN_ID = vxkn.VACXIN_ID ");
            _StringBuilder.Append("JOIN KHANGNGUYEN kn ");
            _StringBuilder.Append("ON vxkn.KHANG_NGUYEN_ID   = kn.KHANGNGUYEN_ID ");
            _StringBuilder.Append("WHERE vx2.IS_ACTIVE       = 0 ");
            _StringBuilder.Append("AND vxkn.IS_ACTIVE        = 0 ");
            _StringBuilder.Append("AND kn.IS_ACTIVE          = 0 ");
            _StringBuilder.Append("AND vxkn.KHANG_NGUYEN_ID IN ");
            _StringBuilder.Append("  (SELECT KHANG_NGUYEN_ID FROM VACXIN_KHANG_NGUYEN WHERE VACXIN_ID = :pVacXinID ");
            _StringBuilder.Append("  )");
            // The parameters are added in the same order as their placeholders appear in the SQL
            // text: subject, status, then vaccine.
            List<Oracle.ManagedDataAccess.Client.OracleParameter> param = new List<Oracle.ManagedDataAccess.Client.OracleParameter>();
            param.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pDOI_TUONG_ID", DoiTuongID));
            param.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pTRANG_THAI_MUI_TIEM", (short)2));
            param.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pVacXinID", VacXinID));
            var list = context.Database.SqlQuery<VacXinTheoKeHoach>(_StringBuilder.ToString(), param.ToArray()).ToList();
            // Each row costs one more query. A vaccine whose id lists two antigens, for example,
            // is dropped, and only single-antigen vaccines pass through.
            foreach (VacXinTheoKeHoach item in list)
            {
                // VacxinID is narrowed to short to match the method's Int16 parameter.
                if (GetListKhangNguyenIDinVacxinId((short)item.VacxinID).Count == 1)
                {
                    ListVacXin.Add(item);
                }
            }

            return ListVacXin;
        }

        /// <summary>
        /// Runs the same SQL as GetListVacXinChuaKhangNguyenUonVan plus the TCMR column, but
        /// without the single-antigen filter. Every active vaccine sharing an antigen with VacXinID
        /// is returned with its next dose number.
        /// </summary>
        public List<VacXinTheoKeHoach> GetListVacXinChuaDuyNhatUonVan(Int32 VacXinID, decimal DoiTuongID)
        {
            //KHAI BÁO BIẾN LÀM VIỆC
            List<VacXinTheoKeHoach> ListVacXin = new List<VacXinTheoKeHoach>();
            //KẾT THÚC KHAI BÁO BIẾN LÀM VIỆC

            //KHỞI TẠO CÂU QUERY
            System.Text.StringBuilder _StringBuilder = new System.Text.StringBuilder();
            _StringBuilder.Append("SELECT DISTINCT vx2.VACXIN_ID as VacxinID, ");
            _StringBuilder.Append("  vx2.TEN_VACXIN as TenVacXin, ");
            _StringBuilder.Append("  (NVL( ");
            _StringBuilder.Append("  (SELECT MAX(lst.THU_TU_MUI_TIEM)");
            _StringBuilder.Append("  FROM LICH_SU_TIEM_2 lst ");
            _StringBuilder.Append("  WHERE vx2.VACXIN_ID         = lst.VACXIN_ID ");
            _StringBuilder.Append("  AND lst.DOI_TUONG_ID        = :pDOI_TUONG_ID ");
            _StringBuilder.Append("  AND lst.TRANG_THAI_MUI_TIEM = :pTRANG_THAI_MUI_TIEM ");
            _StringBuilder.Append("  AND lst.IS_ACTIVE           = 0 ");
            _StringBuilder.Append("  ), 0) + 1) AS ThuTuMuiTiem, 1 as isSelectedVacXin, vx2.TCMR TCMR ");
            _StringBuilder.Append("FROM VACXIN_2 vx2 ");
            _StringBuilder.Append("JOIN VACXIN_KHANG_NGUYEN vxkn ");
            _StringBuilder.Append("ON vx2.VACXIN_ID = vxkn.VACXIN_ID ");
            _StringBuilder.Append("JOIN KHANGNGUYEN kn ");
            _StringBuilder.Append("ON vxkn.KHANG_NGUYEN_ID   = kn.KHANGNGUYEN_ID ");
            _StringBuilder.Append("WHERE vx2.IS_ACTIVE       = 0 ");
            _StringBuilder.Append("AND vxkn.IS_ACTIVE        = 0 ");
            _StringBuilder.Append("AND kn.IS_ACTIVE          = 0 ");
            _StringBuilder.Append("AND vxkn.KHANG_NGUYEN_ID IN ");
            _StringBuilder.Append("  (SELECT KHANG_NGUYEN_ID FROM VACXIN_KHANG_NGUYEN WHERE VACXIN_ID = :pVacXinID ");
            _StringBuilder.Append("  )");
            //KẾT THÚC KHỞI TẠO CÂU QUERY

            //THÊM CÁC THAM SỐ CHO CÂU QUERY
            List<Oracle.ManagedDataAccess.Client.OracleParameter> param = new List<Oracle.ManagedDataAccess.Client.OracleParameter>();
            param.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pDOI_TUONG_ID", DoiTuongID));
            param.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pTRANG_THAI_MUI_TIEM", (short)2));
            param.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pVacXinID", VacXinID));
            //KẾT THÚC THÊM CÁC THAM SỐ CHO CÂU QUERY

            var list = context.Database.SqlQuery<VacXinTheoKeHoach>(_StringBuilder.ToString(), param.ToArray()).ToList();

            return list;
        }

        /// <summary>
        /// Works without a vaccine argument. It lists vaccines with exactly one antigen link that
        /// share an antigen with vaccine 40, together with the subject's next dose number for each.
        /// </summary>
        public List<VacXinTheoKeHoach> GetAllVacXinChuaKhangNguyenUonVan(decimal DoiTuongID)
        {
            //KHAI BÁO BIẾN LÀM VIỆC
            List<VacXinTheoKeHoach> ListVacXin = new List<VacXinTheoKeHoach>();
            //KẾT THÚC KHAI BÁO BIẾN LÀM VIỆC

            //KHỞI TẠO CÂU QUERY
            string _StringBuilder = @"select tb1.VACXIN_ID VacxinID, tb1.TEN_VACXIN TenVacXin, 
                        NVL(tb2.max_da_tiem,0) +1 ThuTuMuiTiem, 1 as isSelectedVacXin from 
                        (select vx.VACXIN_ID, vx.TEN_VACXIN from VACXIN_2 vx  
                        join Vacxin_Khang_Nguyen vxkn on Vx.Vacxin_Id=Vxkn.Vacxin_Id
                        where vx.vacxin_id in
                        (select distinct vx.vacxin_id from Vacxin_2 vx
                        join Vacxin_Khang_Nguyen vxkn on Vx.Vacxin_Id=Vxkn.Vacxin_Id
                        JOIN KHANGNGUYEN KN ON KN.KHANGNGUYEN_ID=vxkn.KHANG_NGUYEN_ID
                        where Vxkn.Khang_Nguyen_Id in (select Khang_nguyen_id
                        from Vacxin_Khang_Nguyen where Vacxin_Id =40 AND Vacxin_Khang_Nguyen.IS_ACTIVE=0)
                        AND vx.IS_ACTIVE=0 AND vxkn.IS_ACTIVE=0 AND KN.IS_ACTIVE=0)
                        and vx.is_active=0
                        group by vx.VACXIN_ID,vx.TEN_VACXIN
                        having count(vxkn.KHANG_NGUYEN_ID)=1) tb1
                        left join 
                        (select vx.vacxin_id, max(lst.THU_TU_MUI_TIEM) max_da_tiem  
                        from LICH_SU_TIEM_2 lst
                        join VACXIN_2 vx on vx.VACXIN_ID=lst.VACXIN_ID
                        where vx.VACXIN_ID in (select vx.VACXIN_ID from VACXIN_2 vx  
                        join Vacxin_Khang_Nguyen vxkn on Vx.Vacxin_Id=Vxkn.Vacxin_Id
                        where vx.vacxin_id in
                        (select distinct vx.vacxin_id from Vacxin_2 vx
                        join Vacxin_Khang_Nguyen vxkn on Vx.Vacxin_Id=Vxkn.Vacxin_Id
                        JOIN KHANGNGUYEN KN ON KN.KHANGNGUYEN_ID=vxkn.KHANG_NGUYEN_ID
                        where Vxkn.Khang_Nguyen_Id in (:pKhangNguyenUonVan)
                        AND vx.IS_ACTIVE=0 AND vxkn.IS_ACTIVE=0 AND KN.IS_ACTIVE=0
                        )
                        and vx.is_active=0
                        group by vx.VACXIN_ID,vx.TEN_VACXIN
                        having count(vxkn.KHANG_NGUYEN_ID)=1)
                        and lst.DOI_TUONG_ID= :pDOI_TUONG_ID 
                        and lst.trang_thai_mui_tiem= :pTRANG_THAI_MUI_TIEM
                        and lst.IS_ACTIVE=0 and vx.IS_ACTIVE=0
                        group by vx.vacxin_id
                        order by max_da_tiem desc)
                        tb2 on tb1.VACXIN_ID= tb2.vacxin_id";
            //KẾT THÚC KHỞI TẠO CÂU QUERY

            //THÊM CÁC THAM SỐ CHO CÂU QUERY
            List<Oracle.ManagedDataAccess.Client.OracleParameter> param = new List<Oracle.ManagedDataAccess.Client.OracleParameter>();
            // The driver binds by position, so the parameters follow the order in which the
            // placeholders appear in the SQL text; pKhangNguyenUonVan appears first.
            // Bound into the IN list as one value, so the second subquery looks at vaccines
            // carrying antigen 291 only, while the first uses vaccine 40's antigens written into
            // the SQL.
            param.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pKhangNguyenUonVan", (short)291));
            // Supplies the subject for lst.DOI_TUONG_ID, which is the second placeholder in the
            // text.
            param.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pDOI_TUONG_ID", DoiTuongID));
            // Status 2 is the same history status the other dose-number queries use.
            param.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pTRANG_THAI_MUI_TIEM", (short)2));
            //KẾT THÚC THÊM CÁC THAM SỐ CHO CÂU QUERY

            var list = context.Database.SqlQuery<VacXinTheoKeHoach>(_StringBuilder, param.ToArray()).ToList();

            // Returns the query result. The list created at the top is replaced and never filled.
            return ListVacXin = list;
        }

        /// <summary>
        /// Like GetListVacXinChuaDuyNhatUonVan, but the dose count can come from
        /// LICH_SU_DPT_VGB_HIB. This applies to vaccines flagged DPT_VGB_HIB = 1. The query runs
        /// through Dapper on a connection of its own instead of the entity context.
        /// </summary>
        public List<VacXinTheoKeHoach> GetListVacXinChuaKhangNguyen(Int32 VacXinID, decimal DoiTuongID)
        {
            //KHỞI TẠO CÂU QUERY
            string _StringBuilder = @"SELECT VacxinID,
                                    TenVacXin,
                                    (NVL2(STT_DPT_VGB_HIB, STT_DPT_VGB_HIB, ThuTuMuiTiem)) + 1 AS ThuTuMuiTiem,
                                    isSelectedVacxin,
                                    TCMR
                                FROM
                                    ( SELECT DISTINCT vx2.VACXIN_ID AS VacxinID,
                                    vx2.TEN_VACXIN                AS TenVacXin,
                                    NVL(
                                    (SELECT MAX(lst.THU_TU_MUI_TIEM)
                                    FROM LICH_SU_TIEM_2 lst
                                    WHERE vx2.VACXIN_ID         = lst.VACXIN_ID
                                    AND lst.DOI_TUONG_ID        = :pDOI_TUONG_ID
                                    AND lst.TRANG_THAI_MUI_TIEM = :pTRANG_THAI_MUI_TIEM
                                    AND lst.IS_ACTIVE           = 0
                                    ), 0) AS ThuTuMuiTiem,
                                    (SELECT MAX(dpt.THU_TU_MUI_TIEM)
                                    FROM LICH_SU_DPT_VGB_HIB dpt
                                    WHERE dpt.DOI_TUONG_ID = :pDOI_TUONG_ID
                                    AND vx2.DPT_VGB_HIB    = 1
                                    ) AS STT_DPT_VGB_HIB,
                                    1 AS isSelectedVacXin,
                                    vx2.TCMR TCMR
                                    FROM VACXIN_2 vx2
                                    JOIN VACXIN_KHANG_NGUYEN vxkn
                                    ON vx2.VACXIN_ID = vxkn.VACXIN_ID
                                    JOIN KHANGNGUYEN kn
                                    ON vxkn.KHANG_NGUYEN_ID   = kn.KHANGNGUYEN_ID
                                    WHERE vx2.IS_ACTIVE       = 0
                                    AND vxkn.IS_ACTIVE        = 0
                                    AND kn.IS_ACTIVE          = 0
                                    AND vxkn.KHANG_NGUYEN_ID IN
                                    (SELECT KHANG_NGUYEN_ID
                                    FROM VACXIN_KHANG_NGUYEN
                                    WHERE VACXIN_ID = :pVacXinID
                                    )
                                    )";
            // The using block disposes the connection even when the query throws. GetDbConnection
            // comes from the base class.
            using (var connection = GetDbConnection())
            {
                connection.Open();
                // Dapper fills the placeholders from the anonymous object's property names.
                // pDOI_TUONG_ID appears twice in the text and is supplied once. Dapper's default
                // buffered Query has already read every row before the connection closes below.
                var list = connection.Query<VacXinTheoKeHoach>(_StringBuilder, new { pDOI_TUONG_ID = DoiTuongID, pTRANG_THAI_MUI_TIEM = (short)2, pVacXinID = VacXinID });
                connection.Close();
                return list.ToList();
            }
        }
        /// <summary>
        /// Returns true only when the given vaccine is active, has exactly one active antigen link,
        /// and that link's antigen is the bound value 291.
        /// </summary>
        public bool KiemTraVacXinChuaDuyNhatUonVan(Int32 VacXinID)
        {
            System.Text.StringBuilder _StringBuilder = new System.Text.StringBuilder();
            // tb1 holds the vaccine's id only if, counting active links, it has exactly one. Any
            // other count leaves tb1 empty and the method returns false.
            _StringBuilder.Append("select tb1.VACXIN_ID from (select vx.VACXIN_ID from VACXIN_2 vx    ");
            _StringBuilder.Append(" join Vacxin_Khang_Nguyen vxkn on Vx.Vacxin_Id=Vxkn.Vacxin_Id where vx.vacxin_id = :pVacXinID  ");
            _StringBuilder.Append(" and vx.is_active=0 and vxkn.is_active=0 group by vx.VACXIN_ID  ");
            _StringBuilder.Append(" having count(vxkn.KHANG_NGUYEN_ID)=1)tb1 join VACXIN_2 vx on vx.VACXIN_ID=tb1.VACXIN_ID  ");
            _StringBuilder.Append(" join Vacxin_Khang_Nguyen vxkn on Vx.Vacxin_Id=Vxkn.Vacxin_Id and vx.is_active=0 and vxkn.is_active=0   ");
            // The join back to the link rows then checks that this single link is to the bound
            // antigen.
            _StringBuilder.Append(" where Vxkn.KHANG_NGUYEN_ID = :pKHANG_NGUYEN_ID  ");

            // The parameters follow the order of the placeholders in the text: vaccine first, then
            // antigen.
            List<Oracle.ManagedDataAccess.Client.OracleParameter> param = new List<Oracle.ManagedDataAccess.Client.OracleParameter>();
            param.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pVacXinID", VacXinID));
            param.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pKHANG_NGUYEN_ID", 291));
            List<int> listKetQua = context.Database.SqlQuery<int>(_StringBuilder.ToString(), param.ToArray()).ToList();
            // Any returned row means all three conditions held. An empty result, which covers an
            // inactive or unknown vaccine, gives false.
            if (listKetQua != null && listKetQua.Count() > 0)
                return true;
            return false;
        }
    }
}
