/*
 * Adds three operations for agents: topping up an agent balance with a scratch card, a paged
 * history of those top-ups, and a revenue overview report. NapTienDaiLy calls the payment
 * service's Topup with a generated transaction id and saves a history row through
 * LichSuNapTienDaiLyBusiness whether the top-up succeeds or fails. On success it raises the agent
 * balance with raw SQL and passes the history id to ThemMoiBangBienDongSoDu; on failure it throws
 * with the service's message. LichSuNapTien pages the history with ROW_NUMBER, and
 * GetDsBaoCaoDoanhThuTongQuan groups service revenue by location and pads each location with the
 * selected services that had no rows.
 */
using Business;
using Business.CommonBusiness;
using Business.CommonBusiness.DichVuVAS;
using Business.DTO;
using Business.NiisSmsGateway;
using Dapper;
using Model.TCMR;
using Newtonsoft.Json;
using Oracle.ManagedDataAccess.Client;
using Payment.Utility.Object;
using Payment.Utility.Object.LoaderObject;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace Business.Business
{
    public partial class DaiLyBusiness : GenericBussiness<DAI_LY>
    {
        /// <summary>
        /// sodutruockhinap is not used for any calculation here; it is only passed to
        /// ThemMoiBangBienDongSoDu after the balance update succeeds.
        /// </summary>
        public async Task NapTienDaiLy(string MaTheCao, string SoSeri, UserInfoBO userInfo, decimal sodutruockhinap)
        {
            // A new client is created for each call and closed in the finally block below, so it
            // is released even when Topup throws.
            var paymentServiceClient = new PaymentServiceClient();

            // All four settings are read from app settings on every call and passed straight to
            // Topup.
            var partnerID = System.Configuration.ConfigurationManager.AppSettings["PartnerID"];
            var passphase = System.Configuration.ConfigurationManager.AppSettings["Passphase"];
            var providerName = System.Configuration.ConfigurationManager.AppSettings["ProviderName"];
            var serviceName = System.Configuration.ConfigurationManager.AppSettings["ServiceName"];
            Random rnd = new Random();
            int randomNumber = rnd.Next(0, 1000);
            // The id is 12 digits of local time (yyMMddHHmmss), then the partner id, then the
            // random number padded to three digits, so 7 becomes "007".
            var tranId = string.Format("{0}{1}{2}", DateTime.Now.ToString("yyMMddHHmmss"), partnerID, randomNumber.ToString("000"));
            TopupLoaderResult rechargeResult;
            try
            {
                // The serial is passed before the card code. If Topup throws, the exception leaves
                // the method after the finally block, so no history row is saved and the balance
                // is unchanged.
                rechargeResult = paymentServiceClient.Topup(partnerID, passphase, SoSeri.Trim(), MaTheCao.Trim(), tranId, providerName, serviceName);
            }
            finally
            {
                // Close can throw on a faulted channel; Abort then drops the channel without the
                // graceful shutdown.
                try { paymentServiceClient.Close(); } catch { paymentServiceClient.Abort(); }
            }

            LichSuNapTienDaiLyBusiness LichSuNapTienBusiness = GetBusiness<LichSuNapTienDaiLyBusiness>();
            // "00" is the only code treated as success; any other code goes to the failure branch.
            if (rechargeResult.ErrorCode.Equals("00"))
            {
                //NAP TIEN THANH CONG
                //Write log
                log.Info(string.Format("Nap tien thanh cong. User = {0}, DaiLyId = {1}, Ma the cao = {2}, So Seri = {3}, Thoi gian = {4}, So Tien = {5}",
                    userInfo.Username, userInfo.DAI_LY_ID, MaskMaTheCao(MaTheCao), SoSeri, rechargeResult.TopupTime.ToString("dd/MM/yyyy HH:mm:ss"), rechargeResult.Amount));
                //Insert lich su nap tien dai ly
                var lichSuNapTienItem = new LICH_SU_NAP_TIEN_DAI_LY
                {
                    DAI_LY_ID = userInfo.DAI_LY_ID.Value,
                    TEN_DANG_NHAP = userInfo.Username,
                    MA_THE_CAO = MaTheCao.Trim(),
                    SO_SERI = SoSeri.Trim(),
                    NGAY_NAP = DateTime.Now,
                    CODE = rechargeResult.ErrorCode,
                    MESSAGE = rechargeResult.ErrorMessage,
                    SO_TIEN = rechargeResult.Amount,
                    TOP_UP_RESULT = JsonConvert.SerializeObject(rechargeResult),
                    MA_CONG_TAC_VIEN = userInfo.MA_CTV_DAI_LY
                };
                // The history row is saved before the balance update, so it remains even if the
                // update below throws. Its id is read afterwards for the balance-change record.
                LichSuNapTienBusiness.Insert(lichSuNapTienItem);
                LichSuNapTienBusiness.Save();

                //Update so du tai khoan
                decimal amount = rechargeResult.Amount;
                // The addition happens inside the UPDATE, so the new balance is computed from the
                // stored value rather than from one read earlier. Only a row whose IS_ACTIVE is 0
                // can match.
                string executeSql = @"UPDATE DAI_LY
                                                        SET SO_DU_TAI_KHOAN = SO_DU_TAI_KHOAN + :amount
                                                        WHERE IS_ACTIVE     = 0
                                                        AND DAI_LY_ID       = :daiLyId";
                // The list order matches the order of :amount and :daiLyId in the SQL, so the
                // values land in the right slots even if Oracle binds them by position.
                List<OracleParameter> parameters = new List<OracleParameter>
                {
                    new OracleParameter("amount", amount),
                    new OracleParameter("daiLyId", userInfo.DAI_LY_ID)
                };
                // The result is the number of rows the UPDATE changed.
                var result = await context.Database.ExecuteSqlCommandAsync(executeSql, parameters.ToArray());
                // A result of 0 means no agent row with that id and IS_ACTIVE 0 was found. In that
                // case a history row with code "00" has already been saved, but the balance is
                // unchanged.
                if (result != 1)
                {
                    throw new Exception("Không thể cộng tiền vào tài khoản đại lý. Vui lòng liên hệ với Norrodor để được hỗ trợ nếu mã thẻ là hợp lệ.");
                }
                // The balance-change record is written only once the balance was updated.
                ThemMoiBangBienDongSoDu(rechargeResult.Amount, sodutruockhinap, userInfo, lichSuNapTienItem.LICH_SU_NAP_TIEN_DAI_LY_ID);
            }
            else
            {
                //NAP TIEN THAT BAI
                //Write log
                log.Info(string.Format("Nap tien khong thanh cong. User = {0}, DaiLyId = {1}, Ma the cao = {2}, So Seri = {3}, Thoi gian = {4}",
                    userInfo.Username, userInfo.DAI_LY_ID, MaskMaTheCao(MaTheCao), SoSeri, rechargeResult.TopupTime.ToString("dd/MM/yyyy HH:mm:ss")));
                // The failure record has the same fields as the success record, including the raw
                // service result serialized to JSON.
                var lichSuNapTienItem = new LICH_SU_NAP_TIEN_DAI_LY
                {
                    DAI_LY_ID = userInfo.DAI_LY_ID.Value,
                    TEN_DANG_NHAP = userInfo.Username,
                    MA_THE_CAO = MaTheCao.Trim(),
                    SO_SERI = SoSeri.Trim(),
                    NGAY_NAP = DateTime.Now,
                    CODE = rechargeResult.ErrorCode,
                    MESSAGE = rechargeResult.ErrorMessage,
                    SO_TIEN = rechargeResult.Amount,
                    TOP_UP_RESULT = JsonConvert.SerializeObject(rechargeResult),
                    MA_CONG_TAC_VIEN = userInfo.MA_CTV_DAI_LY
                };
                // The row is saved before throwing so failed attempts stay in the history that
                // LichSuNapTien reads.
                LichSuNapTienBusiness.Insert(lichSuNapTienItem);
                LichSuNapTienBusiness.Save();
                // The caller receives the payment service's own error message.
                throw new Exception(rechargeResult.ErrorMessage);
            }


        }

        /// <summary>
        /// For example, "1234567890" becomes "******7890". Null, empty or short codes of four
        /// characters or fewer all become "****", so their digits and length stay hidden.
        /// </summary>
        private static string MaskMaTheCao(string maTheCao)
        {
            if (string.IsNullOrEmpty(maTheCao) || maTheCao.Length <= 4)
            {
                return "****";
            }
            return new string('*', maTheCao.Length - 4) + maTheCao.Substring(maTheCao.Length - 4);
        }

        /// <summary>
        /// Returns one page of top-up history for every agent whose facility is the user's
        /// CoSoTiemID, with optional date-range and code filters. Filtering is by facility, not by
        /// the user's own agent.
        /// </summary>
        public async Task<PagedList<LichSuNapTienBO>> LichSuNapTien(string tuNgay, string toiNgay, string trangThai, UserInfoBO userInfo, int pageNumber, int pageSize)
        {
            // Rn uses the same ordering as the outer query, newest top-up first and id as
            // tie-breaker, so page boundaries stay stable between calls.
            string sqlQuery = @"SELECT TO_CHAR(lsntdl.ngay_nap, 'dd/MM/yyyy hh24:mi:ss') as NGAY_NAP_STR, lsntdl.*, ROW_NUMBER() OVER(ORDER BY lsntdl.ngay_nap DESC, lich_su_nap_tien_dai_ly_id ASC) as Rn
                            FROM dai_ly dl
                            JOIN lich_su_nap_tien_dai_ly lsntdl
                            ON dl.dai_ly_id       = lsntdl.dai_ly_id
                            WHERE dl.co_so_id = :CoSoId";

            // The count query repeats the joins and every filter added below, so TotalItem matches
            // the filtered rows, not just the current page.
            string countQuery = @"SELECT count(*)
                            FROM dai_ly dl
                            JOIN lich_su_nap_tien_dai_ly lsntdl
                            ON dl.dai_ly_id       = lsntdl.dai_ly_id
                            WHERE dl.co_so_id = :CoSoId";

            // Two parameter sets are kept because only the data query receives the paging
            // parameters.
            DynamicParameters parameters = new DynamicParameters();
            DynamicParameters countParameters = new DynamicParameters();
            parameters.Add("CoSoId", userInfo.CoSoTiemID);
            countParameters.Add("CoSoId", userInfo.CoSoTiemID);
            if (!String.IsNullOrWhiteSpace(tuNgay))
            {
                // The start date is inclusive from midnight of that day.
                sqlQuery += " AND lsntdl.ngay_nap   >= to_date(:TuNgay,'dd/mm/yyyy')";
                countQuery += " AND lsntdl.ngay_nap   >= to_date(:TuNgay,'dd/mm/yyyy')";
                parameters.Add("TuNgay", tuNgay);
                countParameters.Add("TuNgay", tuNgay);
            }
            if (!String.IsNullOrWhiteSpace(toiNgay))
            {
                // Adding 1 to the end date compares against the next midnight, so every top-up
                // during the whole end day is included.
                sqlQuery += " AND lsntdl.ngay_nap   < to_date(:ToiNgay,'dd/mm/yyyy') + 1";
                countQuery += " AND lsntdl.ngay_nap   < to_date(:ToiNgay,'dd/mm/yyyy') + 1";
                parameters.Add("ToiNgay", toiNgay);
                countParameters.Add("ToiNgay", toiNgay);
            }
            if (!String.IsNullOrWhiteSpace(trangThai))
            {
                // The status filter is an exact match on the stored result code, such as "00" for
                // successful top-ups.
                sqlQuery += " AND lsntdl.code = :TrangThai";
                countQuery += " AND lsntdl.code = :TrangThai";
                parameters.Add("TrangThai", trangThai);
                countParameters.Add("TrangThai", trangThai);
            }

            // Pages start at 1. For pageNumber 2 and pageSize 10, the condition keeps Rn from 11
            // through 20.
            sqlQuery = @"SELECT p.* FROM (" + sqlQuery + " ORDER BY lsntdl.ngay_nap DESC, lsntdl.lich_su_nap_tien_dai_ly_id ASC) p WHERE p.Rn > (:PageNumber -1) * :PageSize AND p.Rn <= :PageNumber * :PageSize";
            parameters.Add("PageNumber", pageNumber);
            parameters.Add("PageSize", pageSize);

            using (IDbConnection connection = GetDbConnection())
            {
                // Both queries run one after the other on this single open connection.
                connection.Open();
                var dataList = await connection.QueryAsync<LichSuNapTienBO>(sqlQuery, parameters);
                var totalItem = await connection.QueryFirstOrDefaultAsync<int>(countQuery, countParameters);
                connection.Close();
                return new PagedList<LichSuNapTienBO>
                {
                    DataList = dataList.ToList(),
                    PageNumber = pageNumber,
                    PageSize = pageSize,
                    TotalItem = totalItem
                };
            }
        }





        #region Bao cao doanh thu tong quan
        /// <summary>
        /// Builds per-location revenue rows for the selected services over a date range. Each
        /// location gets one entry for every selected service, with zero rows for services that had
        /// no registrations.
        /// </summary>
        public List<BaoCaoKinhDoanhBO> GetDsBaoCaoDoanhThuTongQuan(BaoCaoSearchBO SearchParam, List<DichVuBO> dsDichVuDaChon)
        {
            StringBuilder sqlQuery = new StringBuilder();

            // TINH_ID -1 reports per province, HUYEN_ID -1 per district, and otherwise per
            // commune. The SELECT, GROUP BY and ORDER BY branches must keep the same columns, or
            // the grouping becomes invalid SQL.
            if (SearchParam.TINH_ID == -1)
            {
                sqlQuery.Append("SELECT t.tentinh TEN_TINH, t.ma_bccs AS MA_CHI_NHANH, ");
            }
            else if (SearchParam.HUYEN_ID == -1)
            {
                sqlQuery.Append("SELECT t.tentinh TEN_TINH, t.ma_bccs AS MA_CHI_NHANH, ");
                sqlQuery.Append("  h.tenhuyen TEN_HUYEN, ");
            }
            else
            {
                sqlQuery.Append("SELECT t.tentinh TEN_TINH, t.ma_bccs AS MA_CHI_NHANH, ");
                sqlQuery.Append("  h.tenhuyen TEN_HUYEN, ");
                sqlQuery.Append("  x.tenxa TEN_XA, ");
            }
            sqlQuery.Append("  dv.DICH_VU_ID, ");
            sqlQuery.Append("  dv.TEN_DICH_VU, ");
            // Within a group, DICH_VU_ID comes from an inner join, so it is set and NVL2 yields
            // the registration count.
            sqlQuery.Append(" NVL2(dv.DICH_VU_ID, COUNT(dv.DICH_VU_ID),0) SO_LUONG, ");
            sqlQuery.Append(" dv.PHI_DICH_VU DON_GIA, ");
            // The amount is count times fee. For example, 3 registrations at a fee of 50000 give
            // 150000.
            sqlQuery.Append(" NVL2(dv.DICH_VU_ID, COUNT(dv.DICH_VU_ID),0) * dv.PHI_DICH_VU AS THANH_TIEN ");
            sqlQuery.Append("FROM DICH_VU dv ");
            sqlQuery.Append("JOIN DICH_VU_DANG_KY dvdk ");
            sqlQuery.Append("ON dv.DICH_VU_ID = dvdk.DICH_VU_ID ");
            sqlQuery.Append("JOIN DOI_TUONG_2 d ");
            sqlQuery.Append("ON dvdk.DOI_TUONG_ID = d.DOI_TUONG_2_ID ");
            sqlQuery.Append("JOIN DM_NGUOIDUNG u ");
            sqlQuery.Append("ON u.DM_NGUOIDUNG_ID = dvdk.NGUOI_TAO ");
            sqlQuery.Append("JOIN COSOTIEMCHUNG c ");
            sqlQuery.Append("ON c.COSO_ID = u.COSO_ID ");
            // Distinct facility ids, so a facility with several active agents still counts each
            // registration once; the LEFT JOIN keeps facilities that have no active agent.
            sqlQuery.Append("LEFT JOIN (SELECT DISTINCT CO_SO_ID FROM DAI_LY WHERE IS_ACTIVE = 0) dl ");
            sqlQuery.Append("ON c.COSO_ID = dl.CO_SO_ID ");
            sqlQuery.Append("JOIN TINH t  ON c.TINH_ID = t.TINH_ID ");
            // District and commune are left joins, so facilities without them are still counted,
            // with null names.
            sqlQuery.Append("LEFT JOIN HUYEN h  ON c.HUYEN_ID = h.HUYEN_ID ");
            sqlQuery.Append("LEFT JOIN XA x  ON c.XA_ID = x.XA_ID ");
            // Service, registration, user and facility rows are counted only when their IS_ACTIVE
            // is 0.
            sqlQuery.Append("WHERE  dv.IS_ACTIVE              = 0 ");
            sqlQuery.Append("AND dvdk.IS_ACTIVE            = 0 ");
            sqlQuery.Append("AND u.IS_ACTIVE               = 0 ");
            sqlQuery.Append("AND c.IS_ACTIVE               = 0 ");
            sqlQuery.Append("  AND dv.DICH_VU_ID in (  ");
            // Only tokens made entirely of digits go into the IN list. For example, "3, 5,x,,7"
            // becomes "3,5,7".
            var dsDichVuId = (SearchParam.STRING_DS_DICH_VU_ID ?? string.Empty).Split(',')
                .Select(s => s.Trim())
                .Where(s => s.Length > 0 && s.All(ch => ch >= '0' && ch <= '9'));
            sqlQuery.Append(string.Join(",", dsDichVuId));
            sqlQuery.Append("    )");
            // TRUNC on both sides compares whole days, so both the start day and the end day are
            // included.
            sqlQuery.Append("AND TRUNC(dvdk.NGAY_BAT_DAU) >= TRUNC(TO_DATE(:TU_NGAY,'DD/MM/YYYY')) ");
            sqlQuery.Append("AND TRUNC(dvdk.NGAY_BAT_DAU) <= TRUNC(TO_DATE(:TOI_NGAY,'DD/MM/YYYY')) ");

            // The location clause is appended after the date filter. PARENTID is bound below only
            // when TINH_ID is not -1.
            sqlQuery.Append(BuildLocationBaoCaoKinhDoanh(SearchParam));

            // The GROUP BY columns mirror the location columns chosen in the SELECT above.
            if (SearchParam.TINH_ID == -1)
            {
                sqlQuery.Append("GROUP BY t.tentinh, t.ma_bccs, ");
            }
            else if (SearchParam.HUYEN_ID == -1)
            {
                sqlQuery.Append("GROUP BY t.tentinh, t.ma_bccs, ");
                sqlQuery.Append("  h.tenhuyen, ");
            }
            else
            {
                sqlQuery.Append("GROUP BY t.tentinh, t.ma_bccs, ");
                sqlQuery.Append("  h.tenhuyen, ");
                sqlQuery.Append("  x.tenxa, ");
            }

            sqlQuery.Append("  dv.DICH_VU_ID, ");
            sqlQuery.Append("  dv.TEN_DICH_VU, ");
            sqlQuery.Append("  dv.PHI_DICH_VU ");
            // Rows are ordered by location names and then service name.
            if (SearchParam.TINH_ID == -1)
            {
                sqlQuery.Append("ORDER BY t.TENTINH, ");
            }
            else if (SearchParam.HUYEN_ID == -1)
            {
                sqlQuery.Append("ORDER BY t.TENTINH, ");
                sqlQuery.Append("  h.TENHUYEN, ");
            }
            else
            {
                sqlQuery.Append("ORDER BY t.TENTINH, ");
                sqlQuery.Append("  h.TENHUYEN, ");
                sqlQuery.Append("  x.TENXA, ");
            }

            sqlQuery.Append("  dv.TEN_DICH_VU");

            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("TU_NGAY", SearchParam.TU_NGAY);
            parameters.Add("TOI_NGAY", SearchParam.TOI_NGAY);

            if (SearchParam.TINH_ID != -1)
            {
                parameters.Add("PARENTID", GetParentIdBaoCaoKinhDoanh(SearchParam));
            }

            //Execute query
            List<BaoCaoKinhDoanhBO> dsDoanhThu = Query<BaoCaoKinhDoanhBO>(sqlQuery.ToString(), parameters, commandType: CommandType.Text).ToList();

            //Gom cum theo tinh
            var tinhGroupList = dsDoanhThu.GroupBy(z => new { z.TEN_TINH, z.MA_CHI_NHANH, z.TEN_HUYEN, z.TEN_XA });
            // There is one summary per location key. At province level TEN_HUYEN and TEN_XA are
            // null, so the key reduces to province name and branch code.
            List<BaoCaoKinhDoanhBO> dsBaoCaoTongHop = new List<BaoCaoKinhDoanhBO>();
            foreach (var item in tinhGroupList)
            {
                //Bao cao tong hop chung
                BaoCaoKinhDoanhBO baoCaoTongHop = new BaoCaoKinhDoanhBO
                {
                    TEN_TINH = item.Key.TEN_TINH,
                    MA_CHI_NHANH = item.Key.MA_CHI_NHANH,
                    TEN_HUYEN = item.Key.TEN_HUYEN,
                    TEN_XA = item.Key.TEN_XA
                };

                //Bao cao tong hop cho tung dich vu
                List<BC_DOANH_THU_DICH_VU> dsBaoCaoDoanhThuDichVu = new List<BC_DOANH_THU_DICH_VU>();
                // A fresh copy is made for each location, so removing services here does not
                // affect other locations or the caller's list.
                List<DichVuBO> dsDichVuDaChonTemp = new List<DichVuBO>(dsDichVuDaChon);
                foreach (var baoCaoKinhDoanh in item)
                {
                    BC_DOANH_THU_DICH_VU baoCaoTheoDichVu = new BC_DOANH_THU_DICH_VU
                    {
                        DICH_VU_ID = baoCaoKinhDoanh.DICH_VU_ID,
                        TEN_DICH_VU = baoCaoKinhDoanh.TEN_DICH_VU,
                        SO_LUONG = baoCaoKinhDoanh.SO_LUONG,
                        DON_GIA = baoCaoKinhDoanh.DON_GIA,
                        THANH_TIEN = baoCaoKinhDoanh.THANH_TIEN
                    };
                    dsBaoCaoDoanhThuDichVu.Add(baoCaoTheoDichVu);

                    // Each service found in the query rows is removed from the copy. Whatever
                    // remains was selected but had no registrations at this location.
                    if (dsDichVuDaChonTemp.Find(o => o.DICH_VU_ID == baoCaoKinhDoanh.DICH_VU_ID) != null)
                    {
                        dsDichVuDaChonTemp.RemoveAll(x => x.DICH_VU_ID == baoCaoKinhDoanh.DICH_VU_ID);
                    }
                }

                //Dien cac item con thieu 
                foreach (var chuaThongKe in dsDichVuDaChonTemp)
                {
                    // Padding rows carry the service fee, or 0 if it is null. Their name, count
                    // and amount keep their default values.
                    dsBaoCaoDoanhThuDichVu.Add(new BC_DOANH_THU_DICH_VU
                    {
                        DICH_VU_ID = chuaThongKe.DICH_VU_ID,
                        DON_GIA = chuaThongKe.PHI_DICH_VU ?? 0,
                    });
                }

                //them vao cho bao cao
                baoCaoTongHop.DS_DOANH_THU_DICH_VU = dsBaoCaoDoanhThuDichVu.OrderBy(z => z.DICH_VU_ID).ToList();
                // Services are sorted by id, so every location lists them in the same order.
                dsBaoCaoTongHop.Add(baoCaoTongHop);
            }
            // Locations stay in the query's name order because GroupBy keeps the order in which
            // each key first appears.
            return dsBaoCaoTongHop;
        }
        #endregion
    }
}
