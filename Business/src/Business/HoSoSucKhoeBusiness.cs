/*
 * Handles the EHEALTH_CAU_HINH_DONG_BO rows for listing and editing: a joined listing that
 * resolves each row to names from TINH, HUYEN and XA, an existence check, an insert and a delete
 * by id. The existence check and the insert take the same CAP and DIA_PHUONG_ID pair, so a caller
 * can test before inserting; the insert itself checks nothing. Each method builds one SQL
 * statement with DynamicParameters and runs it through the Query, QueryFirst or Execute helpers of
 * GenericBussiness.
 */
using Model.TCMR;
using DAL.Repository;
using System.Collections.Generic;
using Dapper;
using System.Linq;
using Business.CommonBusiness;

namespace Business.Business
{
    public class HoSoSucKhoeBusiness : GenericBussiness<object>
    {
        /// <summary>
        /// capId 1 returns every row, and capId 2, 3 or 4 filters on the matching derived id; any
        /// other capId returns nothing. Because the ids are derived from prefixes, capId 2 with
        /// tinhId 123 returns the CAP 2 row for 123 plus all CAP 3 and CAP 4 rows whose
        /// DIA_PHUONG_ID begins with the digits 123.
        /// </summary>
        public List<CauHinh_DongBo_HoSoSucKhoe_BO> LayDSCauHinh(int capId, decimal? tinhId, decimal? huyenId, decimal? xaId)
        {
            // The inner query derives three ids from each row. For CAP 3 and CAP 4, TINH_ID is the
            // first three characters of DIA_PHUONG_ID, and for CAP 4, HUYEN_ID is its first five.
            // For example, 12345678 at CAP 4 gives TINH_ID 123, HUYEN_ID 12345 and XA_ID 12345678.
            // Levels above the row's own get -1, and an unknown CAP gives 0, so the LEFT JOINs
            // return null names for them.
            var query = @"SELECT 
                                xx.EHEALTH_CAU_HINH_DONG_BO_ID,
                                xx.CAP,
                                t.TENTINH as TINH,
                                h.TENHUYEN as HUYEN,
                                x.TENXA as XA
                                FROM 
                                (SELECT db.EHEALTH_CAU_HINH_DONG_BO_ID,
                                  (
                                  CASE
                                    WHEN db.cap = 2
                                    THEN 'Tỉnh/TP'
                                    WHEN db.cap = 3
                                    THEN 'Quận/Huyện'
                                    WHEN db.cap = 4
                                    THEN 'Xã/Phường'
                                    ELSE ''
                                  END) AS CAP,
                                  (
                                  CASE
                                    WHEN db.cap = 2
                                    THEN db.DIA_PHUONG_ID
                                    ELSE TO_NUMBER(SUBSTR(db.DIA_PHUONG_ID,1,3), 999)
                                  END) AS TINH_ID,
                                  (
                                  CASE
                                    WHEN db.cap = 2
                                    THEN -1
                                    WHEN db.cap = 3
                                    THEN db.DIA_PHUONG_ID
                                    WHEN db.cap = 4
                                    THEN TO_NUMBER(SUBSTR(db.DIA_PHUONG_ID,1,5), 99999)
                                    ELSE 0
                                  END) AS HUYEN_ID,
                                  (
                                  CASE
                                    WHEN db.cap = 2
                                    THEN -1
                                    WHEN db.cap = 3
                                    THEN -1
                                    WHEN db.cap = 4
                                    THEN db.DIA_PHUONG_ID
                                    ELSE 0
                                  END) AS XA_ID
                                FROM EHEALTH_CAU_HINH_DONG_BO db
                                ) xx 
                                LEFT JOIN TINH t
                                ON xx.TINH_ID = t.TINH_ID
                                LEFT JOIN HUYEN h
                                ON xx.HUYEN_ID = h.HUYEN_ID
                                LEFT JOIN XA x
                                ON xx.XA_ID = x.XA_ID 
                                WHERE
                                (
                                (:P_CAP_ID = 2 and xx.TINH_ID = :P_TINH_ID)
                                OR (:P_CAP_ID = 3 and xx.HUYEN_ID = :P_HUYEN_ID)
                                OR (:P_CAP_ID = 4 and xx.XA_ID = :P_XA_ID)
                                OR :P_CAP_ID = 1)

                                ORDER BY xx.EHEALTH_CAU_HINH_DONG_BO_ID
                        ";

            var param = new DynamicParameters();
            param.Add("P_CAP_ID", capId);
            param.Add("P_TINH_ID", tinhId);
            param.Add("P_HUYEN_ID", huyenId);
            param.Add("P_XA_ID", xaId);

            return Query<CauHinh_DongBo_HoSoSucKhoe_BO>(query, param).ToList();
        }

        /// <summary>
        /// The new id comes from EHEALTH_CAU_HINH_DONG_BO_SEQ, and the method returns the affected
        /// row count, which is 1 when the insert succeeds.
        /// </summary>
        public int ThemMoiCauHinhDongBoHSSK(decimal CAP_ID, decimal DIA_PHUONG_ID)
        {
            var query = @" INSERT INTO EHEALTH_CAU_HINH_DONG_BO
                        (EHEALTH_CAU_HINH_DONG_BO_ID, CAP, DIA_PHUONG_ID )
                        VALUES
                        (EHEALTH_CAU_HINH_DONG_BO_SEQ.nextval, :P_CAP_ID, :P_DIA_PHUONG_ID )";
            var param = new DynamicParameters();
            param.Add("P_CAP_ID", CAP_ID);
            param.Add("P_DIA_PHUONG_ID", DIA_PHUONG_ID);

            int resultRowAffected = Execute(query, param);
            return resultRowAffected;
        }

        /// <summary>
        /// Matches only the exact CAP and DIA_PHUONG_ID pair. Rows at other levels that share a
        /// prefix with this DIA_PHUONG_ID are not counted.
        /// </summary>
        public bool KiemTraCauHinhDaTonTaiChua(decimal CAP_ID, decimal DIA_PHUONG_ID)
        {
            var query = @" SELECT count(*) FROM EHEALTH_CAU_HINH_DONG_BO where CAP = :P_CAP_ID and DIA_PHUONG_ID = :P_DIA_PHUONG_ID ";
            var param = new DynamicParameters();
            param.Add("P_CAP_ID", CAP_ID);
            param.Add("P_DIA_PHUONG_ID", DIA_PHUONG_ID);

            int resultRowAffected = QueryFirst<int>(query, param);
            if(resultRowAffected > 0)
            {
                return true; // da tồn tại cấu hình
            }
            return false; // chưa tồn tại cấu hình
        }

        /// <summary>
        /// Returns the number of rows deleted, which is 0 when no row has this id.
        /// </summary>
        public int XoaCauHinh(decimal EHEALTH_CAU_HINH_DONG_BO_ID)
        {
            var query = @" DELETE EHEALTH_CAU_HINH_DONG_BO where EHEALTH_CAU_HINH_DONG_BO_ID = :P_EHEALTH_CAU_HINH_DONG_BO_ID ";
            var param = new DynamicParameters();
            param.Add("P_EHEALTH_CAU_HINH_DONG_BO_ID", EHEALTH_CAU_HINH_DONG_BO_ID);
            int resultRowAffected = Execute(query, param);
            return resultRowAffected;
        }

    }
}
