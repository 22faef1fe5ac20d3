/*
 * Marks a vaccination plan as done or not done and returns its summary. The update looks up an
 * active plan by id within the caller's facility, stamps who changed it and when, saves, and then
 * reloads the plan through the detail query. The detail query reads the plan's fields, counts its
 * listed children and how many of them are in status 3 or 4, and joins the names of its active
 * vaccines into one string.
 */
using Business.CommonBusiness.NiisBO;
using Dapper;
using System;
using System.Data;
using System.Linq;

namespace Business.Business.NiisBusiness
{
    public partial class NiisKeHoachTiemBusiness : GenericBussiness<Model.TCMR.KE_HOACH_TIEM>
    {
        /// <summary>
        /// Returns null when no active plan with that id belongs to cosoId, and nothing is written
        /// in that case. It can also return null after a successful save, because the detail query
        /// finds no row when the plan has no active child entries.
        /// </summary>
        public KeHoachTiemBO CapNhatKeHoachTiem(KeHoachTiemBO input, long userId, int cosoId)
        {
            var khtDb = context.KE_HOACH_TIEM
                .Where(x => x.IS_ACTIVE == 0 &&
                    x.KE_HOACH_TIEM_ID == input.KeHoachTiemId &&
                    x.CO_SO_ID == cosoId)
                .FirstOrDefault();
            if (khtDb != null)
            {
                khtDb.DONE = input.HoanThanh;
                khtDb.NGUOI_SUA = userId;
                // Uses the server's local clock, not UTC.
                khtDb.NGAY_SUA = DateTime.Now;
            }
            if (khtDb == null)
                return null;
            this.Update(khtDb);
            this.Save();
            // Re-reads from the database so the caller gets the computed counts and vaccine list,
            // not just the edited entity.
            var result = ThongTinChiTietKeHoachTiem((long)khtDb.KE_HOACH_TIEM_ID);
            return result;
        }
        /// <summary>
        /// Returns null if the plan is inactive or has no active detail, child-list and child rows,
        /// because the inner query uses inner joins.
        /// </summary>
        public KeHoachTiemBO ThongTinChiTietKeHoachTiem(long keHoachTiemId)
        {
            // The aliases match KeHoachTiemBO property names so Dapper can map the columns. The
            // child counts are aggregated in the subquery before the vaccine join. Joining
            // vaccines first would repeat each child row once per vaccine and inflate both counts.
            // For example, a plan with 5 children, two in status 3 and one in status 4, gives
            // tongdoituongdatiem 3 and tongdoituong 5. Active vaccines "B" and "A" give "A, B". A
            // plan with no vaccines still returns a row, with vacxin null, because of the left
            // joins. The date is returned as dd/mm/yyyy text, and a null done becomes 0.
            string sql = @"SELECT
                                k2.ke_hoach_tiem_id         AS kehoachtiemid,
                                TO_CHAR(k2.ngay_bat_dau, 'dd/mm/yyyy') AS ngaybatdau,
                                k2.so_ngay_tiem             AS songaytiem,
                                k2.loai_ke_hoach            AS loaikehoach,
                                k2.hinh_thuc_tiem_chung     AS hinhthuctiemchung,
                                k2.dia_diem_tiem            AS diadiemtiem,
                                k2.done                     AS hoanthanh,
                                k2.tong_doi_tuong_da_tiem   AS tongdoituongdatiem,
                                k2.tong_doi_tuong           AS tongdoituong,
                                LISTAGG(TO_CHAR(v.ten_vacxin), ', ') WITHIN GROUP(
                                    ORDER BY
                                        v.ten_vacxin
                                ) AS vacxin
                            FROM (
                                    SELECT
                                        k.ke_hoach_tiem_id,
                                        k.ngay_bat_dau,
                                        k.so_ngay_tiem,
                                        k.loai_ke_hoach,
                                        k.hinh_thuc_tiem_chung,
                                                             k.dia_diem_tiem,
                                        nvl(k.done, 0) AS done,
                                        SUM(
                                            CASE
                                                WHEN(dstt.trang_thai = 3
                                                     OR dstt.trang_thai = 4) THEN
                                                    1
                                                ELSE
                                                    0
                                            END
                                        ) AS tong_doi_tuong_da_tiem,
                                        COUNT(1) AS tong_doi_tuong
                                    FROM
                                        ke_hoach_tiem            k
                                        JOIN ke_hoach_tiem_chi_tiet   kct ON k.ke_hoach_tiem_id = kct.ke_hoach_tiem_id
                                        JOIN danh_sach_tre_tiem       dstt ON dstt.ke_hoach_tiem_chi_tiet_id = kct.ke_hoach_tiem_chi_tiet_id
                                        JOIN doi_tuong_2              d ON dstt.doi_tuong_id = d.doi_tuong_2_id
                                    WHERE
                                        k.is_active = 0
                                        AND kct.is_active = 0
                                        AND dstt.is_active = 0
                                        AND d.is_active = 0
                                        AND k.ke_hoach_tiem_id = :kehoachtiemid
                                    GROUP BY
                                        k.ke_hoach_tiem_id,
                                        k.ngay_bat_dau,
                                        k.so_ngay_tiem,
                                        k.loai_ke_hoach,
                                        k.hinh_thuc_tiem_chung,
                                        k.dia_diem_tiem,
                                        k.done
                                ) k2
                                LEFT JOIN ke_hoach_tiem_vacxin   kv ON k2.ke_hoach_tiem_id = kv.ke_hoach_tiem_id
                                                                     AND kv.is_active = 0
                                LEFT JOIN vacxin_2               v ON kv.vacxin_id = v.vacxin_id
                                                        AND v.is_active = 0
                            GROUP BY
                                k2.ke_hoach_tiem_id,
                                k2.ngay_bat_dau,
                                k2.so_ngay_tiem,
                                k2.loai_ke_hoach,
                                k2.hinh_thuc_tiem_chung,
                                k2.dia_diem_tiem,
                                k2.done,
                                k2.tong_doi_tuong_da_tiem,
                                k2.tong_doi_tuong";
            DynamicParameters parram = new DynamicParameters();
            parram.Add("kehoachtiemid", keHoachTiemId);
            // The outer GROUP BY keeps the query to at most one row, so FirstOrDefault yields that
            // row or null.
            var result = this.Query<KeHoachTiemBO>(sql, parram, commandType: CommandType.Text).FirstOrDefault();

            return result;
        }
    }
}
