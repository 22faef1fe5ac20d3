/*
 * Reads and updates one subscriber's notification rows in STC_THONG_BAO using parameterized SQL
 * run through the inherited Query and QueryFirst helpers. The list method returns one newest-first
 * page, a total count and shortened text. The detail method returns one full row. The count method
 * counts rows with DA_DOC = 1. The marking method sets DA_DOC to 2 for one row or for all of the
 * user's rows, which takes them out of that count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Business.CommonBusiness.API;



using Dapper;

namespace Business.Business
{
    public class ApiThongBaoBusiness: GenericBussiness<object> {
        public ApiThongBaoBusiness() : base(null) { }

        /// <summary>
        /// Pages start at 1: page_number 2 with page_size 10 returns rows 11 to 20 of the user's
        /// notifications, ordered by NGAY_TAO with the newest first.
        /// </summary>
        public Thong_Bao_BO DanhSachThongBaoHeThong(string userId, int page_size, int page_number) {
            string SqlCommand = @"   SELECT
                            tb.STC_THONG_BAO_ID as THONG_BAO_ID,
                            tb.NOI_DUNG,
                            TO_CHAR(tb.NGAY_TAO,'dd/MM/yyyy') as NGAY_TAO,
                            tb.DA_DOC as trang_thai_doc
                            FROM STC_THONG_BAO tb
                            WHERE tb.THUE_BAO_ID = :P_THUE_BAO_ID ";
            DynamicParameters param = new DynamicParameters();
            param.Add("P_THUE_BAO_ID", userId);

            // The count runs before the row-range parameters are added to the shared param object.
            // It wraps the base query with no range filter, so it counts every matching row, not
            // just the page.
            string Sql_Count = " SELECT COUNT(*) FROM ( " + SqlCommand + " )";
            int total_items = this.QueryFirst<int>(Sql_Count, param);
            // ORDER BY sits in the inner subquery so that ROWNUM is assigned after sorting, and
            // RowNo is filtered one level out. Numbering and filtering at the same level would
            // number the rows before they are sorted.
            string sql = "SELECT * FROM (SELECT TB1.*, ROWNUM AS RowNo FROM (" + SqlCommand + " ORDER BY tb.NGAY_TAO DESC ) TB1) TB2 WHERE TB2.RowNo >= :pFromRn AND TB2.RowNo <= :pToRn";
            param.Add("pFromRn", ((page_number - 1) * page_size) + 1);
            param.Add("pToRn", (page_number * page_size));
            List<STC_THONG_BAO> to_chuc_array_obj = this.Query<STC_THONG_BAO>(sql, param).ToList();
            List<STC_THONG_BAO> results_array_obj = new List<STC_THONG_BAO>();
            for (int i = 0; i < to_chuc_array_obj.Count(); i++)
            {
                // to_chuc_obj is the same object as the list element, so the shortened text
                // replaces the original in place.
                STC_THONG_BAO to_chuc_obj = to_chuc_array_obj[i];
                // Text longer than 200 characters is cut at the last space within its first 200,
                // then "....." is added. A last space at index 195 gives 195 characters plus five
                // dots. If there is no space after index 0, all 200 characters are kept, giving
                // 205.
                if (to_chuc_array_obj[i].noi_dung != null && to_chuc_array_obj[i].noi_dung.Length > 200)
                {
                    string not =to_chuc_array_obj[i].noi_dung.Substring(0, 200);
                    int cut = not.LastIndexOf(" ");
                    to_chuc_obj.noi_dung = (cut > 0 ? not.Substring(0, cut) : not) + ".....";
                }
                results_array_obj.Add(to_chuc_obj);
            }
            return new Thong_Bao_BO { 
               items= results_array_obj,
               page_number = page_number,
               page_size= page_size,
               total_items = total_items
            };
        }


        // Đếm số Thông báo
        public decimal TongSoThongBaoChuaDoc(string userId)
        {
            string SqlCommand = @"   SELECT
                            COUNT(*)
                            FROM STC_THONG_BAO tb
                            WHERE tb.THUE_BAO_ID = :P_THUE_BAO_ID 
                            AND DA_DOC = 1 ";
            DynamicParameters param = new DynamicParameters();
            param.Add("P_THUE_BAO_ID", userId);

            return this.QueryFirst<decimal>(SqlCommand, param);
        }

        // Lấy thông tin chi tiết của Thông báo
        public STC_THONG_BAO ThongTinThongBaoChiTiet(string userId, decimal thong_bao_id)
        {
            string SqlCommand = @"   SELECT
                            tb.STC_THONG_BAO_ID as THONG_BAO_ID,
                            tb.NOI_DUNG,
                            TO_CHAR(tb.NGAY_TAO,'dd/MM/yyyy') as NGAY_TAO,
                            tb.DA_DOC as trang_thai_doc
                            FROM STC_THONG_BAO tb
                            WHERE tb.THUE_BAO_ID = :P_THUE_BAO_ID 
                            and tb.STC_THONG_BAO_ID = :P_THONG_BAO_ID
            ";
            // Both the subscriber id and the notification id must match, so an id that belongs to
            // another subscriber matches no row.
            DynamicParameters param = new DynamicParameters();
            param.Add("P_THUE_BAO_ID", userId);
            param.Add("P_THONG_BAO_ID", thong_bao_id);
            
            return this.QueryFirst<STC_THONG_BAO>(SqlCommand, param);
        }

        // Đánh dấu đã đọc thông báo
        public void DanhDauDocThongBao(string userId, decimal thong_bao_id = 0)
        {
            // NVL treats a NULL DA_DOC as 0, so rows with no status are updated too, while rows
            // already at 2 are skipped.
            string SqlCommand = @"   UPDATE STC_THONG_BAO SET DA_DOC = 2 WHERE NVL(DA_DOC,0) != 2 AND THUE_BAO_ID = :P_THUE_BAO_ID 
                           
            ";
            DynamicParameters param = new DynamicParameters();
            param.Add("P_THUE_BAO_ID", userId);
            // The default thong_bao_id of 0, or any value that is not positive, leaves out the id
            // filter and marks every notification of the user.
            if (thong_bao_id > 0)
            {
                SqlCommand += " AND STC_THONG_BAO_ID = :P_THONG_BAO_ID ";
                param.Add("P_THONG_BAO_ID", thong_bao_id);
            }
            this.Query<int>(SqlCommand, param);
        }

    }
}
