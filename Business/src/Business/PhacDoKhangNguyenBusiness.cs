/*
 * Reads PHAC_DO_KHANG_NGUYEN rows through the inherited All set and a raw SQL query.
 * GetListKhangNguyenCoBan keeps rows whose IS_ACTIVE is 0 and GOI_TIEM is 1, using
 * checkPhacDoKhangNguyen to keep only the first row for each KHANG_NGUYEN_ID.
 * GetListVacXinTiemTheoKNCoBan joins KHANGNGUYEN with its PHAC_DO_KHANG_NGUYEN rows for a fixed id
 * list and returns labelled rows as KhangNguyenBO.
 */
using DAL;
using DAL.Repository;
using Model.TCMR;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Business.CommonBusiness;
using Oracle.ManagedDataAccess.Client;

namespace Business.Business
{
    public class PhacDoKhangNguyenBusiness : GenericBussiness<PHAC_DO_KHANG_NGUYEN>
    {
        public PhacDoKhangNguyenBusiness(Entities context = null)
        {
            this.repository = new PhacDoKhangNguyenRepository(context);
        }
        public List<PHAC_DO_KHANG_NGUYEN> GetListByKhangNguyenID(int KhangNguyenID)
        {
            // Filters the inherited All set in memory; the result is empty, not null, when nothing
            // matches.
            return All.Where(o => o.IS_ACTIVE == 0 && o.KHANG_NGUYEN_ID == KhangNguyenID).ToList();
        }
        public List<PHAC_DO_KHANG_NGUYEN> GetListKhangNguyenCoBan()
        {
            List<PHAC_DO_KHANG_NGUYEN> listTemp = new List<PHAC_DO_KHANG_NGUYEN>();
            // The first row in All's order wins for each KHANG_NGUYEN_ID. For example, rows A (id
            // 5), B (id 5) and C (id 7) give [A, C]. Each check scans the list built so far.
            foreach (var listPDKN in All.Where(o => o.IS_ACTIVE == 0 && o.GOI_TIEM == 1).ToList())
            {
                if (!checkPhacDoKhangNguyen(listTemp, listPDKN))
                {
                    listTemp.Add(listPDKN);
                }
            }
            return listTemp;
        }
        /// <summary>
        /// Returns true when any entry in the list has the same KHANG_NGUYEN_ID. An empty list
        /// gives false, and the loop keeps scanning after a match.
        /// </summary>
        public bool checkPhacDoKhangNguyen(List<PHAC_DO_KHANG_NGUYEN> listKNCoBan, PHAC_DO_KHANG_NGUYEN phacDoKhangNguyen)
        {
            bool flag = false;
            if (listKNCoBan.Count > 0)
            {
                foreach (var item in listKNCoBan)
                {
                    if (item.KHANG_NGUYEN_ID == phacDoKhangNguyen.KHANG_NGUYEN_ID)
                    {
                        flag = true;
                    }
                }
            }
            else
            {
                flag = false;
            }
            return flag;
        }

        public List<KhangNguyenBO> GetListVacXinTiemTheoKNCoBan()
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("SELECT KhangNguyenID,LanTiem, TenKhangNguyen ");
            sql.Append("FROM ");
            sql.Append("  (SELECT KN.KHANGNGUYEN_ID KhangNguyenID, ");
            // When LAN_TIEM is 0, the row gets a fixed literal label. Otherwise the label is the
            // antigen name, a space and the dose number: name X with dose 2 gives "X 2".
            sql.Append("    CASE WHEN PD.LAN_TIEM = 0 THEN TO_CHAR('VGBSS') ");
            sql.Append(" ELSE TO_CHAR(KN.TENKHANGNGUYEN || ' ' || PD.LAN_TIEM) ");
            sql.Append(" END as TenKhangNguyen, ");
            sql.Append("    KN.THU_TU_HIEN_THI thutu, ");
            sql.Append("    PD.LAN_TIEM LanTiem ");
            sql.Append("  FROM KHANGNGUYEN KN ");
            sql.Append("  JOIN PHAC_DO_KHANG_NGUYEN PD ");
            sql.Append("  ON PD.KHANG_NGUYEN_ID    = KN.KHANGNGUYEN_ID ");
            sql.Append("  WHERE KN.KHANGNGUYEN_ID IN (2,3,5,8,172,270,290,291) ");
            sql.Append("  AND KN.IS_ACTIVE         =0 ");
            sql.Append("  AND PD.IS_ACTIVE         =0 ");
            sql.Append("  AND PD.LAN_TIEM         IN (0,1,2,3) ");
            // MINUS removes the rows for KHANGNGUYEN_ID 8 with LAN_TIEM 2 from the first set. As a
            // set operation, it also drops duplicate rows.
            sql.Append("  MINUS ");
            sql.Append("  SELECT KN.KHANGNGUYEN_ID KhangNguyenID, ");
            sql.Append("    CASE WHEN PD.LAN_TIEM = 0 THEN TO_CHAR('VGBSS') ");
            sql.Append(" ELSE TO_CHAR(KN.TENKHANGNGUYEN || ' ' || PD.LAN_TIEM) ");
            sql.Append(" END as TenKhangNguyen, ");
            sql.Append("    KN.THU_TU_HIEN_THI thutu, ");
            sql.Append("    PD.LAN_TIEM LanTiem ");
            sql.Append("  FROM KHANGNGUYEN KN ");
            sql.Append("  JOIN PHAC_DO_KHANG_NGUYEN PD ");
            sql.Append("  ON PD.KHANG_NGUYEN_ID   = KN.KHANGNGUYEN_ID ");
            sql.Append("  WHERE KN.KHANGNGUYEN_ID = 8 ");
            sql.Append("  AND KN.IS_ACTIVE        =0 ");
            sql.Append("  AND PD.IS_ACTIVE        =0 ");
            sql.Append("  AND PD.LAN_TIEM        IN (2) ) ");
            // thutu exists only in the inline view. It sorts by THU_TU_HIEN_THI and then by dose,
            // but it is not returned.
            sql.Append("ORDER BY thutu, LanTiem");
            // The column aliases KhangNguyenID, LanTiem and TenKhangNguyen are what SqlQuery
            // matches to the properties of KhangNguyenBO.
            return context.Database.SqlQuery<KhangNguyenBO>(sql.ToString()).ToList();
        }
    }
}
