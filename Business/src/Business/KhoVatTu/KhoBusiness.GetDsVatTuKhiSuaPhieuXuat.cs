/*
 * Lists the stock lines of one warehouse for editing an issue slip, each with its current balance,
 * its balance at the slip date computed from every other transaction, the quantity already on the
 * slip being edited and an expiry status, then moves vaccine rows (item type 2) next to a linked
 * item. GetDsVatTuKhiSuaPhieuXuat builds one Oracle query through Dapper and passes the rows,
 * ordered by name and then expiry, to SapXepVatTuKemTheoDungMoi, which asks VacXin2Business for
 * each vaccine's link. SinhMaPhieu builds a slip code from enum descriptions, a facility code,
 * today's date and a daily sequence number that LayTongSoPhieuHomNay counts from today's
 * transactions. The two GetKhoChiTietById overloads read one stock line by id, either on a
 * caller's connection or through the inherited Query helper.
 */
using AutoMapper;
using Business.CommonBusiness.KhoVatTu;
using Dapper;
using Model;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace Business.Business.KhoVatTu
{
    public partial class KhoBusiness : GenericBussiness<Model.TCMR.KHO_VAT_TU>
    {
        /// <summary>
        ///     Lấy danh sách vắc xin trong kho (thời điểm xuất) + thông tin vắc xin trong giao dịch
        /// </summary>
        /// <param name="LoaiVatTuId"></param>
        /// <param name="GiaoDichId"></param>
        /// <param name="KhoId"></param>
        /// <param name="HanDungKho"></param>
        /// <param name="NgayGiaoDich"></param>
        /// <param name="LoaiVacXin"> Loại vắc xin (13: vắc xin trong chương trình, -1: Tất cả)</param>
        /// <returns></returns>
        public List<GiaoDichVatTuDto> GetDsVatTuKhiSuaPhieuXuat(short LoaiVatTuId, decimal GiaoDichId, decimal KhoId, decimal HanDungKho, string NgayGiaoDich = "", short? LoaiVacXin = 0)
        {
            // Mở kết nối
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();

                // The query starts from the warehouse's KHO_CHI_TIET rows and left joins two
                // derived sets on the same five-part key: item, unit price, lot, expiry and
                // manufacturer. Each key part is wrapped in NVL with the same placeholder on both
                // sides, so a null on the stock line matches a null on the other row; a plain
                // equality would drop such rows from the join. The first set is the active lines
                // of the slip being edited, giving SoLuong and SoLuongGoc (0 when absent). The
                // second is the balance at the slip date, giving SoLuongTonLucGiaoDich.
                DynamicParameters parameters = new DynamicParameters();

                // Cau lenh select
                string sql = @"SELECT vt.VAT_TU_ID VatTuId, vt.LOAI_VAT_TU_ID LoaiVatTuId,
                                 vt.TEN_VAT_TU TenVatTu, kct.SO_LUONG SoLuongTon, TonLucXuat.SO_LUONG   SoLuongTonLucGiaoDich,
                                 NVL(gdvt.SO_LUONG ,0) SoLuong,NVL(gdvt.SO_LUONG ,0) SoLuongGoc,
                                 kct.SO_LO SoLo, nsx.TEN_NHA_SAN_XUAT NhaSanXuat,
                                 kct.HAN_DUNG HanSuDung, kct.DON_GIA DonGia,
                                 vtnsx.QUY_CACH_DONG_GOI QuyCachDongGoi, vtnsx.SO_LUONG_QUY_DOI SoLuongQuyDoi,
                                 dvt.MO_TA MoTaDonViTinh,
                                 kct.KHO_CHI_TIET_ID KhoChiTietId, vt.TCMR LoaiVatTu,
                                 kct.solonhap_id,
                                 CASE WHEN TRUNC(to_date(:ngayGiaoDich1, 'DD/MM/YYYY HH24:MI')) > kct.HAN_DUNG THEN 1
                                 WHEN (kct.HAN_DUNG - TRUNC(to_date(:ngayGiaoDich2, 'DD/MM/YYYY HH24:MI')) >= 0 AND kct.HAN_DUNG - TRUNC(to_date(:ngayGiaoDich3, 'DD/MM/YYYY HH24:MI')) <= :hanSuDungKho) THEN 2
                                 ELSE 0 END AS TinhTrangSuDung,
                                 gdvt.CHI_THI_NHIET_DO_ID ChiThiNhietDoId, gdvt.CHI_THI_DONG_BANG_ID ChiThiDongBangId
                               FROM  KHO_CHI_TIET kct
                               JOIN VAT_TU vt ON vt.VAT_TU_ID = kct.VAT_TU_ID
                               JOIN VAT_TU_NHA_SAN_XUAT vtnsx ON kct.NHA_SAN_XUAT_ID = vtnsx.NHA_SAN_XUAT_ID AND vtnsx.IS_ACTIVE = 0
                               LEFT JOIN LOAI_VAT_TU loaivt ON vt.LOAI_VAT_TU_ID = loaivt.LOAI_VAT_TU_ID AND loaivt.IS_ACTIVE = 0
                               LEFT JOIN NHA_SAN_XUAT nsx ON vtnsx.NHA_SAN_XUAT_ID = nsx.NHA_SAN_XUAT_ID AND nsx.IS_ACTIVE  = 0
                               LEFT JOIN DON_VI_TINH dvt ON dvt.DON_VI_TINH_ID = vtnsx.DON_VI_TINH AND dvt.IS_ACTIVE     = 0
                               LEFT JOIN (
                                 select * FROM giao_dich_vat_tu gdvt WHERE gdvt.is_active  = 0  AND gdvt.giao_dich_id = :giaoDichId1
                               ) gdvt ON gdvt.VAT_TU_ID        = kct.VAT_TU_ID 
                                AND NVL(kct.DON_GIA, 9999999999999) = NVL(gdvt.DON_GIA, 9999999999999)
                                AND NVL(kct.SO_LO, '9999999999999') = NVL(gdvt.SO_LO, '9999999999999')
                                AND NVL(kct.HAN_DUNG, to_date('01/01/9999', 'dd/mm/yyyy')) = NVL(gdvt.HAN_DUNG, to_date('01/01/9999', 'dd/mm/yyyy'))
                               
                                AND NVL(kct.NHA_SAN_XUAT_ID, 9999999999999) = NVL(gdvt.NHA_SAN_XUAT_ID, 9999999999999)
                                LEFT JOIN (                              
                                    SELECT TongNhapXuat.VAT_TU_ID,
                                        TongNhapXuat.SO_LO,
                                        TongNhapXuat.DON_GIA,
                                        TongNhapXuat.HAN_SU_DUNG HAN_DUNG,
                                        TongNhapXuat.NHA_SAN_XUAT_ID,
                                        SUM(
                                        CASE
                                          WHEN (TongNhapXuat.LOAI_GIAO_DICH IN (1, 2, 3)
                                          AND TongNhapXuat.NGAY_GIAO_DICH   <= to_date(:toiNgay1, 'DD/MM/YYYY HH24:MI')
                                          AND TongNhapXuat.KHO_NHAP          = TongNhapXuat.KHO_ID)
                                          THEN TongNhapXuat.SO_LUONG
                                          ELSE 0
                                        END) - SUM(
                                        CASE
                                          WHEN (TongNhapXuat.LOAI_GIAO_DICH IN (4, 5, 6, 7, 8)
                                          AND TongNhapXuat.NGAY_GIAO_DICH   <= to_date(:toiNgay2, 'DD/MM/YYYY HH24:MI')
                                          AND TongNhapXuat.KHO_XUAT          = TongNhapXuat.KHO_ID)
                                          THEN TongNhapXuat.SO_LUONG
                                          ELSE 0
                                        END) AS SO_LUONG
                                      FROM
                                        (SELECT vt.VAT_TU_ID,
                                          gdvt.SO_LO,
                                          gdvt.DON_GIA, 
                                          gd.LOAI_GIAO_DICH,
                                          gd.KHO_NHAP,
                                          gd.KHO_XUAT,
                                          gdvt.SO_LUONG,
                                          k.KHO_ID,
                                          gdvt.HAN_DUNG HAN_SU_DUNG,
                                          vtnsx.NHA_SAN_XUAT_ID,
                                          gd.NGAY_GIAO_DICH
                                        FROM GIAO_DICH gd
                                        JOIN GIAO_DICH_VAT_TU gdvt ON gdvt.GIAO_DICH_ID = gd.GIAO_DICH_ID AND gdvt.IS_ACTIVE   =0
                                        JOIN VAT_TU vt ON gdvt.VAT_TU_ID = vt.VAT_TU_ID AND vt.IS_ACTIVE  = 0
                                        JOIN KHO k ON k.IS_ACTIVE         = 0 AND ((k.KHO_ID         = gd.KHO_NHAP AND gd.loai_giao_dich IN (1, 2, 3))
                                        OR (k.KHO_ID           = gd.KHO_XUAT AND gd.loai_giao_dich IN (4, 5, 6, 7, 8 )) )
                                        JOIN VAT_TU_NHA_SAN_XUAT vtnsx ON vtnsx.IS_ACTIVE       = 0
                                        AND gdvt.NHA_SAN_XUAT_ID = vtnsx.NHA_SAN_XUAT_ID
                                        AND vtnsx.VAT_TU_ID      = vt.VAT_TU_ID
                                        AND vt.VAT_TU_ID         = vtnsx.VAT_TU_ID
                                        LEFT JOIN NHA_SAN_XUAT nsx
                                        ON vtnsx.NHA_SAN_XUAT_ID = nsx.NHA_SAN_XUAT_ID
                                        AND nsx.IS_ACTIVE        = 0
                                        WHERE gd.IS_ACTIVE       = 0
                                        AND k.KHO_ID        = :khoId1 AND gd.giao_dich_id != :giaoDichId2
                                        ) TongNhapXuat    
                                        GROUP BY TongNhapXuat.VAT_TU_ID,
                                        TongNhapXuat.SO_LO,TongNhapXuat.DON_GIA,
                                        TongNhapXuat.HAN_SU_DUNG,
                                        TongNhapXuat.NHA_SAN_XUAT_ID) TonLucXuat ON TonLucXuat.VAT_TU_ID        = kct.VAT_TU_ID                                
                                                                   AND NVL(kct.DON_GIA, 9999999999999) = NVL(TonLucXuat.DON_GIA, 9999999999999)
                                                                   AND NVL(kct.SO_LO, '9999999999999') = NVL(TonLucXuat.SO_LO, '9999999999999')
                                                                   AND NVL(kct.HAN_DUNG, to_date('01/01/9999', 'dd/mm/yyyy')) = NVL(TonLucXuat.HAN_DUNG, to_date('01/01/9999', 'dd/mm/yyyy'))
                                                          
                                                                   AND NVL(kct.NHA_SAN_XUAT_ID, 9999999999999) = NVL(TonLucXuat.NHA_SAN_XUAT_ID, 9999999999999)
                               WHERE kct.KHO_ID    = :khoId2 ";

                // Lay ngay giao dich
                string ngayGiaoDich = !string.IsNullOrEmpty(NgayGiaoDich) ? NgayGiaoDich : DateTime.Now.ToString("dd/MM/yyyy HH:mm");

                // Every placeholder in the SQL has its own name, so the same date string is added
                // under each of them; dropping one leaves that placeholder unbound. The string
                // must be in dd/MM/yyyy HH:mm form for to_date to accept it; when none is given,
                // the current time in that form is used.
                parameters.Add("ngayGiaoDich1", ngayGiaoDich);
                parameters.Add("ngayGiaoDich2", ngayGiaoDich);
                parameters.Add("ngayGiaoDich3", ngayGiaoDich);

                // giaoDichId1 selects the lines already on the slip, so their quantities fill
                // SoLuong. giaoDichId2 (below) excludes the same slip from the balance sum, so the
                // balance at the slip date is what was available before this slip took anything.
                parameters.Add("giaoDichId1", GiaoDichId);

                // toiNgay caps the balance sum. Inbound types 1, 2 and 3 where the warehouse is
                // KHO_NHAP are added, and outbound types 4 to 8 where it is KHO_XUAT are
                // subtracted, both counted only up to the slip date and time. Example: if other
                // slips received 100 and issued 30 before that date, the balance is 70.
                parameters.Add("toiNgay1", ngayGiaoDich);
                parameters.Add("toiNgay2", ngayGiaoDich);

                // TinhTrangSuDung compares expiry with the slip date after TRUNC drops its time.
                // Example with HanDungKho 30 and a slip date of 01/03: expiry 28/02 gives 1;
                // expiry 20/03 is 19 days ahead, inside 0 to 30, so it gives 2; expiry 15/04 is 45
                // days ahead and gives 0.
                parameters.Add("hanSuDungKho", HanDungKho);

                // khoId1 limits the balance sum to this warehouse. khoId2 limits the stock lines
                // themselves in the base WHERE clause, which the optional filters below extend
                // with AND.
                parameters.Add("khoId1", KhoId);
                parameters.Add("giaoDichId2", GiaoDichId);
                parameters.Add("khoId2", KhoId);

                // Them tim kiem theo loai vat tu
                if (LoaiVatTuId > 0)
                {
                    // This filter applies only for a positive type id; zero or a negative id lists
                    // all item types.
                    sql += @" and vt.LOAI_VAT_TU_ID = :loaiVatTuId ";
                    parameters.Add("loaiVatTuId", LoaiVatTuId);
                }

                // Loại vắc xin (13: vắc xin trong chương trình, -1: Tất cả)
                if (LoaiVacXin > 0)
                {
                    // A null LoaiVacXin compares as false here, so null, 0 and -1 all skip this
                    // filter.
                    sql += @" and vt.TCMR = :pLoaiVacXin";
                    parameters.Add("pLoaiVacXin", LoaiVacXin);
                }

                // These conditions must come after the optional filters and before ORDER BY. The
                // VAT_TU_NHA_SAN_XUAT join matches only on manufacturer, so the VAT_TU_ID
                // condition keeps just the row for this item. A line is kept if it has a quantity
                // on the slip, current stock or stock at the slip date, so a lot whose current
                // stock is zero but which appears on the slip being edited still shows.
                sql += @" AND vtnsx.VAT_TU_ID = kct.VAT_TU_ID AND vt.IS_ACTIVE = 0 AND (gdvt.SO_LUONG > 0 OR kct.SO_LUONG > 0 OR TonLucXuat.SO_LUONG > 0)   
                    ORDER BY vt.TEN_VAT_TU, kct.HAN_DUNG";

                // Dapper maps columns to GiaoDichVatTuDto properties by the aliases in the select
                // list, so renaming an alias changes which property receives that value.
                List<GiaoDichVatTuDto> dsVatTu = connection.Query<GiaoDichVatTuDto>(sql, parameters).ToList();

                connection.Close();

                // Non-vaccine rows keep this name-then-expiry order in the result, and vaccine
                // rows are visited in the same order.
                return SapXepVatTuKemTheoDungMoi(dsVatTu);
            }
        }

        /// <summary>
        ///     Sắp xếp vắc xin tăng cường kèm theo đúng
        /// </summary>
        /// <param name="dsVatTuInput"></param>
        /// <returns></returns>
        public List<GiaoDichVatTuDto> SapXepVatTuKemTheoDungMoi(List<GiaoDichVatTuDto> dsVatTuInput)
        {
            // Null input gives an empty list, and an empty list comes back empty.
            if (dsVatTuInput == null)
            {
                return new List<GiaoDichVatTuDto>();
            }

            // One link lookup is made for each vaccine row, so the number of lookups grows with
            // the vaccine rows returned.
            VacXin2Business vacXin2Business = new VacXin2Business(context);

            // Rows of every other type form the base list in their incoming order. Vaccine rows
            // (type 2) are then inserted into it one at a time.
            List<GiaoDichVatTuDto> dsVatTuOutput = dsVatTuInput.Where(o => o.LoaiVatTuId != 2).ToList();

            if (dsVatTuOutput == null)
            {
                dsVatTuOutput = new List<GiaoDichVatTuDto>();
            }

            // Vaccine rows are visited in incoming order, so the earlier-expiring lots of one item
            // are placed first.
            dsVatTuInput = dsVatTuInput.Where(o => o.LoaiVatTuId == 2).ToList(); // Vaccine

            for (int i = 0; i <= dsVatTuInput.Count - 1; i++)
            {
                GiaoDichVatTuDto vatTu = dsVatTuInput[i];

                // Lấy danh sách tăng cường kèm theo đúng
                VACXIN_2 tangCuongKemTheoDung = vacXin2Business.GetVacXinByDungMoiID(vatTu.VatTuId);

                // A vaccine row without a link record goes to the end of the list.
                if (tangCuongKemTheoDung != null)
                {
                    // This finds the first row of the linked item, so only its first lot counts,
                    // even when that item has several lots.
                    int index = dsVatTuOutput.FindIndex(o => o.VatTuId == tangCuongKemTheoDung.VAT_TU_ID);

                    if (index >= 0)
                    {
                        // The loop steps past the linked row and over rows of this same vaccine
                        // placed earlier. It stops at the first row of another item, at the list
                        // end, at a missing expiry, or at a row expiring on or after this one.
                        // Example: with [A lot1, A lot2] and vaccine B linked to A, B expiring
                        // 10/05 stops at index 1, giving [A1, B, A2]. A second B expiring 20/05
                        // passes B(10/05), stops at index 2 and gives [A1, B10/05, B20/05, A2].
                        while (true)
                        {
                            index = index + 1;

                            if (index >= dsVatTuOutput.Count || dsVatTuOutput[index].VatTuId != vatTu.VatTuId)
                            {
                                break;
                            }

                            if (!dsVatTuOutput[index].HanSuDung.HasValue)
                            {
                                break;
                            }

                            if (!vatTu.HanSuDung.HasValue)
                            {
                                break;
                            }

                            // This compares whole dates. Zero or a negative value means this
                            // vaccine expires no later than the row, so it goes before that row.
                            if ((vatTu.HanSuDung.Value.Date - dsVatTuOutput[index].HanSuDung.Value.Date).TotalDays <= 0)
                            {
                                break;
                            }
                        }

                        // index can equal Count here, and Insert then appends.
                        dsVatTuOutput.Insert(index, vatTu);
                    }
                    else
                    {
                        // No linked row is in the list. The walk starts at the last index, or at 0
                        // for an empty list so that Insert(0) still works.
                        int tempVisitIndexIndex = dsVatTuOutput.Count > 0 ? dsVatTuOutput.Count - 1 : 0;

                        // The walk moves back over non-vaccine rows that expire later than this
                        // vaccine. It stops at a vaccine row, at a missing expiry on either side,
                        // at a row expiring on or before this one, or at index 0, which it never
                        // examines.
                        while (tempVisitIndexIndex > 0 && dsVatTuOutput[tempVisitIndexIndex].LoaiVatTuId != 2)
                        {
                            if (dsVatTuOutput[tempVisitIndexIndex].HanSuDung.HasValue && vatTu.HanSuDung.HasValue)
                            {
                                if ((dsVatTuOutput[tempVisitIndexIndex].HanSuDung.Value.Date - vatTu.HanSuDung.Value.Date).TotalDays > 0)
                                {
                                    tempVisitIndexIndex = tempVisitIndexIndex - 1;
                                }
                                else
                                {
                                    break;
                                }
                            }
                            else
                            {
                                break;
                            }
                        }

                        // The vaccine goes before the stopping row when the walk reached index 0
                        // or that row expires later, and just after it otherwise. Example: with [X
                        // 01/06, Y 01/07, Z 01/09] and a vaccine V expiring 01/08, Z expires later
                        // so the walk moves to Y, which expires earlier, and V is inserted at
                        // index 2, giving [X, Y, V, Z]. When the walk reaches index 0, the vaccine
                        // goes to the front whatever that row's expiry.
                        if (tempVisitIndexIndex == 0 || (dsVatTuOutput[tempVisitIndexIndex].HanSuDung.HasValue && vatTu.HanSuDung.HasValue && (dsVatTuOutput[tempVisitIndexIndex].HanSuDung.Value.Date - vatTu.HanSuDung.Value.Date).TotalDays > 0))
                        {
                            dsVatTuOutput.Insert(tempVisitIndexIndex, vatTu);
                        }
                        else
                        {
                            dsVatTuOutput.Insert(tempVisitIndexIndex + 1, vatTu);
                        }
                    }
                }
                else
                {
                    dsVatTuOutput.Add(vatTu);
                }
            }

            return dsVatTuOutput;
        }

        public static string GetEnumDescription(Enum value)
        {
            // The enum member's field is found by the name ToString returns, and its
            // DescriptionAttribute is read. The value must therefore be a single named member of
            // its enum.
            DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            // A member without a Description falls back to its name.
            return attributes != null && attributes.Length > 0 ? attributes[0].Description : value.ToString();
        }

        /// <summary>
        ///     Sinh mã phiếu gồm: [LoaiPhieu]_[LoaiNhapXuat]_[MaCoSo]_[YYMMDD]_[SoThuTu]
        /// </summary>
        /// <returns></returns>
        public string SinhMaPhieu(Enum LoaiPhieu, short LoaiGiaoDich, Enum LoaiNhapXuat, string MaCoSo, decimal KhoId)
        {
            // The placeholders are, in order: slip type description, in/out type description,
            // facility code, today as yyMMdd, and a three-digit sequence.
            string phieuFormat = "{0}_{1}_{2}_{3}_{4}";

            // Lấy số thứ tự
            int soThuTu = LayTongSoPhieuHomNay(LoaiGiaoDich, KhoId) + 1;

            // Example: with 4 matching slips today, the sequence is 5 and prints as 005. From 1000
            // on it prints every digit, since the 000 format only pads.
            return string.Format(phieuFormat, GetEnumDescription(LoaiPhieu), GetEnumDescription(LoaiNhapXuat), MaCoSo, DateTime.Now.ToString("yyMMdd"), soThuTu.ToString("000"));
        }

        /// <summary>
        ///     Lấy tổng số phiếu hôm nay
        /// </summary>
        /// <returns></returns>
        public int LayTongSoPhieuHomNay(short LoaiGiaoDich, decimal KhoId)
        {
            // Mở kết nối
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();

                DynamicParameters parameters = new DynamicParameters();

                // Cau lenh select
                string sql = @"select count(*) from GIAO_DICH where IS_ACTIVE = 0 and TRUNC(NGAY_GIAO_DICH) = TRUNC(SySDATE)
                                and ((:loaiGiaoDich IN (1,2,3) AND LOAI_GIAO_DICH IN (1,2,3) AND KHO_NHAP = :khoId1)
                                OR (:loaiGiaoDich2 IN (4,5,6,7,8) AND LOAI_GIAO_DICH IN (4,5,6,7,8)  AND KHO_XUAT = :khoId2))";

                // The SQL names the type and the warehouse twice each, once for the inbound branch
                // and once for the outbound branch, so both are added under two names.
                // LoaiGiaoDich 1 to 3 counts today's inbound slips into KhoId, 4 to 8 counts
                // today's outbound slips from it, and any other value matches neither branch and
                // gives 0. "Today" is the database date, with the time dropped by TRUNC on both
                // sides.
                parameters.Add("loaiGiaoDich", LoaiGiaoDich);
                parameters.Add("khoId1", KhoId);
                parameters.Add("loaiGiaoDich2", LoaiGiaoDich);
                parameters.Add("khoId2", KhoId);

                // count(*) always yields exactly one row, so QueryFirst always has a row to read.
                int tongSoPhieu = connection.QueryFirst<int>(sql, parameters);

                connection.Close();

                return tongSoPhieu;
            }
        }

        /// <summary>
        /// This overload runs on a connection the caller supplies and never closes or disposes it,
        /// so the caller keeps ownership. It returns null when no stock line has the id.
        /// </summary>
        public KhoChiTietDto GetKhoChiTietById(decimal khoChiTietId, IDbConnection connection)
        {
            string sql = @"SELECT KHO_CHI_TIET_ID KhoChiTietId, KHO_ID KhoId,
                                            VAT_TU_ID VatTuId,
                                            NHA_CUNG_CAP_ID NhaCungCapId,
                                            NHA_SAN_XUAT_ID NhaSanXuatId,
                                            NGUON_CUNG_CAP_ID NguonCungCapId,
                                            SO_LUONG SoLuong,
                                            DON_GIA DonGia,
                                            SO_LO SoLo,
                                            HAN_DUNG HanDung,
                                            NGUOI_TAO NguoiTao,
                                            NGAY_TAO NgayTao,
                                            CO_SO_ID CoSoId
                                        FROM KHO_CHI_TIET where KHO_CHI_TIET_ID =:khoChiTietId";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("khoChiTietId", khoChiTietId);
            return connection.Query<KhoChiTietDto>(sql, parameters).FirstOrDefault();
        }

        /// <summary>
        /// This overload runs the same select through the inherited Query helper instead of a
        /// caller's connection. It returns null when the id matches no row.
        /// </summary>
        public KhoChiTietDto GetKhoChiTietById(decimal khoChiTietId)
        {
            string sql = @"SELECT KHO_CHI_TIET_ID KhoChiTietId, KHO_ID KhoId,
                                            VAT_TU_ID VatTuId,
                                            NHA_CUNG_CAP_ID NhaCungCapId,
                                            NHA_SAN_XUAT_ID NhaSanXuatId,
                                            NGUON_CUNG_CAP_ID NguonCungCapId,
                                            SO_LUONG SoLuong,
                                            DON_GIA DonGia,
                                            SO_LO SoLo,
                                            HAN_DUNG HanDung,
                                            NGUOI_TAO NguoiTao,
                                            NGAY_TAO NgayTao,
                                            CO_SO_ID CoSoId
                                        FROM KHO_CHI_TIET where KHO_CHI_TIET_ID =:khoChiTietId";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("khoChiTietId", khoChiTietId);
            return this.Query<KhoChiTietDto>(sql, parameters, null, true, null, CommandType.Text).FirstOrDefault();
        }
    }
}
