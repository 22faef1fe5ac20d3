/*
 * Lists the warehouse stock batches used by a vaccination plan, with how much of each batch
 * recorded shots have consumed and how much remains. A single Oracle query does the work. It joins
 * warehouse detail rows to the plan's finished shot records and rounds shot counts up to whole
 * packs. It also computes each batch's balance as of a transaction date from the warehouse's
 * transaction history and flags expired or near-expiry batches. Dapper maps the rows to
 * GiaoDichVatTuDto, and the list passes through the inherited SapXepVatTuKemTheoDungMoi before it
 * is returned.
 */
using Business.CommonBusiness.KhoVatTu;
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Business.Business.KhoVatTu
{
    /// <summary>
    /// Extends KhoBusiness, from which it takes GetDbConnection and SapXepVatTuKemTheoDungMoi. It
    /// keeps no state of its own, so each call opens and uses its own connection.
    /// </summary>
    public class XuatSuDungBusiness : KhoBusiness
    {
        /// <param name="HanDungKho">Đây là hạn sử dụng trong kho</param>
        public List<GiaoDichVatTuDto> GetDsVatTuDaTiemTrongKeHoach(decimal KeHoachTiemId, short LoaiVatTuId, decimal KhoId, decimal HanDungKho, string NgayGiaoDich = "")
        {
            // The using block disposes the connection even if the query throws, so the explicit
            // Close further down only matters on the success path.
            using (var conn = GetDbConnection())
            {
                conn.Open();
                // Each placeholder in the SQL gets its own numbered name, so the same date,
                // warehouse id and plan id are added several times under different names.
                var npara = new DynamicParameters();
                // Shots come from LICH_SU_TIEM_2 rows of the plan with IS_ACTIVE = 0 and
                // TRANG_THAI_MUI_TIEM = 2. They are matched to a batch by lot, where a null lot
                // matches a null lot, and by KHO_CHI_TIET_ID when the shot names one. For items
                // other than VAT_TU_ID 8, usage is the shot count rounded up to a multiple of
                // SO_LUONG_QUY_DOI: 7 shots at 10 per pack gives ceil(0.7)*10 = 10. For item 8,
                // each shot weighs 0.5 when the shot date is under 1096 days after the birth date
                // and 1 when it is later. The sum is then rounded the same way: 0.5+0.5+1 = 2, and
                // ceil(0.2)*10 = 10. A shot without a birth date adds nothing, and NVL turns no
                // usage into 0.
                var sql = @"
                                SELECT vtvx.VAT_TU_ID VatTuId,
                                  vtvx.TEN_VAT_TU TenVatTu,
                                  kvt.SO_LO SoLo,
                                  nsx.TEN_NHA_SAN_XUAT NhaSanXuat,
                                  vtvx.LOAI_VAT_TU_ID LoaiVatTuId,
                                  kvt.KHO_CHI_TIET_ID KhoChiTietId,TonLucXuat.SO_LUONG SoLuongTonLucGiaoDich,
                                  kvt.so_luong - NVL(
                                  CASE
                                    WHEN vtvx.VAT_TU_ID != 8
                                    THEN ceil(COUNT(lst.LICH_SU_TIEM_ID)/vtnsx.SO_LUONG_QUY_DOI)*vtnsx.SO_LUONG_QUY_DOI
                                    ELSE ceil((SUM(
                                      CASE
                                        WHEN TRUNC(lst.ngay_tiem)-(dt.ngay_sinh) < (365*3) + 1
                                        THEN 0.5
                                        WHEN TRUNC(lst.ngay_tiem)-(dt.ngay_sinh) > 365*3
                                        THEN 1
                                      END))/vtnsx.SO_LUONG_QUY_DOI)*vtnsx.SO_LUONG_QUY_DOI
                                  END,0) SoLuongTon,
                                  NVL(
                                  CASE
                                    WHEN vtvx.VAT_TU_ID != 8
                                    THEN ceil(COUNT(lst.LICH_SU_TIEM_ID)/vtnsx.SO_LUONG_QUY_DOI)*vtnsx.SO_LUONG_QUY_DOI
                                    ELSE ceil((SUM(
                                      CASE
                                        WHEN TRUNC(lst.ngay_tiem)-(dt.ngay_sinh) < (365*3) + 1
                                        THEN 0.5
                                        WHEN TRUNC(lst.ngay_tiem)-(dt.ngay_sinh) > 365*3
                                        THEN 1
                                      END))/vtnsx.SO_LUONG_QUY_DOI)*vtnsx.SO_LUONG_QUY_DOI
                                  END,0) SoLuongGoc,
                                  NVL(
                                  CASE
                                    WHEN vtvx.VAT_TU_ID != 8
                                    THEN ceil(COUNT(lst.LICH_SU_TIEM_ID)/vtnsx.SO_LUONG_QUY_DOI)*vtnsx.SO_LUONG_QUY_DOI
                                    ELSE ceil(( SUM(
                                      CASE
                                        WHEN TRUNC(lst.ngay_tiem)-(dt.ngay_sinh) < (365*3) + 1
                                        THEN 0.5
                                        WHEN TRUNC(lst.ngay_tiem)-(dt.ngay_sinh) > 365*3
                                        THEN 1
                                      END)) /vtnsx.SO_LUONG_QUY_DOI)*vtnsx.SO_LUONG_QUY_DOI
                                  END,0) SoLuong,
                                  vtnsx.QUY_CACH_DONG_GOI QuyCachDongGoi, vtnsx.SO_LUONG_QUY_DOI SoLuongQuyDoi,
                                  dvt.MO_TA MoTaDonViTinh,
                                  kvt.HAN_DUNG HanSuDung, kvt.DON_GIA DonGia,
                                  CASE WHEN TRUNC(to_date(:ngayGiaoDich1, 'DD/MM/YYYY HH24:MI')) > kvt.HAN_DUNG THEN 1
                                 WHEN (kvt.HAN_DUNG - TRUNC(to_date(:ngayGiaoDich2, 'DD/MM/YYYY HH24:MI')) BETWEEN 0 AND :hanSuDungKho1) THEN 2
                                 ELSE 0 END AS TinhTrangSuDung
                                FROM KHO_CHI_TIET kvt
                                JOIN (SELECT LICH_SU_TIEM_ID,
                                        NGAY_TIEM,
                                        VAT_TU_VACXIN_ID,
                                        LO_VACXIN,
                                        DOI_TUONG_ID
                                      FROM LICH_SU_TIEM_2
                                      WHERE KE_HOACH_TIEM_ID =:keHoachTiemId1
                                      AND IS_ACTIVE          =0
                                      AND TRANG_THAI_MUI_TIEM=2
                                )
                                lst ON (lst.VAT_TU_VACXIN_ID  IS NULL OR(lst.VAT_TU_VACXIN_ID   IS NOT NULL
                                AND kvt.KHO_CHI_TIET_ID      = lst.VAT_TU_VACXIN_ID))  AND ((lst.LO_VACXIN       IS NOT NULL
                                AND kvt.SO_LO             IS NOT NULL AND lst.LO_VACXIN          = kvt.SO_LO)
                                OR (lst.LO_VACXIN         IS NULL AND kvt.SO_LO             IS NULL ) )                          
                                LEFT JOIN doi_tuong_2 dt
                                ON dt.doi_tuong_2_id=lst.doi_tuong_id
                                JOIN VAT_TU vtvx ON vtvx.VAT_TU_ID = kvt.VAT_TU_ID
                                JOIN VAT_TU_NHA_SAN_XUAT vtnsx ON vtnsx.VAT_TU_ID       =kvt.VAT_TU_ID
                                AND vtnsx.NHA_SAN_XUAT_ID=kvt.NHA_SAN_XUAT_ID
                                JOIN DON_VI_TINH dvt   ON dvt.DON_VI_TINH_ID=vtnsx.DON_VI_TINH
                                JOIN NHA_SAN_XUAT nsx     ON nsx.NHA_SAN_XUAT_ID= kvt.NHA_SAN_XUAT_ID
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
                                        AND k.KHO_ID        = :khoId1
                                        ) TongNhapXuat    
                                        GROUP BY TongNhapXuat.VAT_TU_ID,
                                        TongNhapXuat.SO_LO,TongNhapXuat.DON_GIA,
                                        TongNhapXuat.HAN_SU_DUNG,
                                        TongNhapXuat.NHA_SAN_XUAT_ID) TonLucXuat ON TonLucXuat.VAT_TU_ID        = kvt.VAT_TU_ID                                
                                                                  AND NVL(kvt.DON_GIA, 9999999999999) = NVL(TonLucXuat.DON_GIA, 9999999999999)
                                                                   AND NVL(kvt.SO_LO, '9999999999999') = NVL(TonLucXuat.SO_LO, '9999999999999')
                                                                   AND NVL(kvt.HAN_DUNG, to_date('01/01/9999', 'dd/mm/yyyy')) = NVL(TonLucXuat.HAN_DUNG, to_date('01/01/9999', 'dd/mm/yyyy'))
                                                                   AND NVL(kvt.NHA_SAN_XUAT_ID, 9999999999999) = NVL(TonLucXuat.NHA_SAN_XUAT_ID, 9999999999999)

                                WHERE kvt.KHO_ID      = :khoId2
                                AND kvt.so_luong      > 0
                                AND kvt.VAT_TU_ID    IN
                                  (SELECT kvt.VAT_TU_ID
                                  FROM KHO_CHI_TIET kvt
                                  JOIN VACXIN_2 vx ON (vx.vat_tu_id = kvt.vat_tu_id OR vx.dung_moi_id= kvt.vat_tu_id)
                                  JOIN KE_HOACH_TIEM_VACXIN khtvx ON khtvx.vacxin_id           = vx.vacxin_id
                                  WHERE khtvx.KE_HOACH_TIEM_ID =:keHoachTiemId2
                                  AND kvt.KHO_ID               =:khoId3
                                  AND khtvx.is_active          =0
                                  AND vx.is_active             =0
                                  )
                                AND vtnsx.IS_ACTIVE=0
                                AND vtvx.IS_ACTIVE =0 ";

                // A null or empty NgayGiaoDich falls back to the current local time. The SQL
                // parses this text with 'DD/MM/YYYY HH24:MI', so a date supplied by a caller needs
                // the same layout or to_date raises an error. One value serves both as the expiry
                // reference and as the cutoff for the balance.
                var giaoDich = string.IsNullOrEmpty(NgayGiaoDich) ? DateTime.Now.ToString("dd/MM/yyyy HH:mm") : NgayGiaoDich;
                npara.Add("ngayGiaoDich1", giaoDich);
                npara.Add("ngayGiaoDich2", giaoDich);
                npara.Add("ngayGiaoDich3", giaoDich);
                // TinhTrangSuDung is 1 when the truncated transaction date is after HAN_DUNG. It
                // is 2 when HAN_DUNG falls 0 to HanDungKho days after that date, and 0 otherwise.
                // For example, with HanDungKho 30, an expiry 10 days away gives 2 and one 40 days
                // away gives 0. A null HAN_DUNG also yields 0, because both comparisons are
                // unknown.
                npara.Add("hanSuDungKho1", HanDungKho);
                npara.Add("keHoachTiemId1", KeHoachTiemId);
                // TonLucXuat is the batch balance at the transaction date. It takes the quantities
                // of types 1, 2 and 3 where KHO_NHAP is this warehouse and subtracts types 4 to 8
                // where KHO_XUAT is, counting only active rows dated at or before the cutoff. It
                // joins to a batch on item, price, lot, expiry and manufacturer, using NVL
                // sentinels so that two nulls compare equal. A batch with no history gets a null
                // SoLuongTonLucGiaoDich.
                npara.Add("toiNgay1", giaoDich);
                npara.Add("toiNgay2", giaoDich);
                // khoId1 limits the balance history to this warehouse and khoId2 limits the
                // batches returned. khoId3 limits the subquery that picks the plan's items, which
                // counts an item as a vaccine or as a diluent through dung_moi_id, using only
                // active plan-vaccine and vaccine rows.
                npara.Add("khoId1", KhoId);
                npara.Add("khoId2", KhoId);
                npara.Add("keHoachTiemId2", KeHoachTiemId);
                npara.Add("khoId3", KhoId);

                npara.Add("ngayGiaoDich4", giaoDich);
                npara.Add("ngayGiaoDich5", giaoDich);
                npara.Add("ngayGiaoDich6", giaoDich);
                npara.Add("hanSuDungKho2", HanDungKho);

                // A zero or negative LoaiVatTuId applies no item-type filter. The condition is
                // appended before GROUP BY because it extends the WHERE clause.
                if (LoaiVatTuId > 0)
                {
                    sql += " and vtvx.LOAI_VAT_TU_ID = :loaiVatTuId ";
                    npara.Add("loaiVatTuId", LoaiVatTuId);
                }
                // GROUP BY lists every non-aggregated column, including kvt.so_luong and
                // TonLucXuat.SO_LUONG. It repeats the TinhTrangSuDung expression with its own
                // binds, so the shot COUNT and SUM aggregate per batch. Rows are ordered by expiry
                // date, earliest first with null expiry last, then by item name.
                sql += @" GROUP BY vtvx.VAT_TU_ID,
                                  vtvx.TEN_VAT_TU,
                                  kvt.SO_LO,kvt.so_luong,TonLucXuat.SO_LUONG,
                                  nsx.TEN_NHA_SAN_XUAT,
                                  vtvx.LOAI_VAT_TU_ID,
                                  kvt.KHO_CHI_TIET_ID,
                                  vtnsx.QUY_CACH_DONG_GOI, vtnsx.SO_LUONG_QUY_DOI,
                                  dvt.MO_TA,
                                  kvt.HAN_DUNG, kvt.DON_GIA,
                                   CASE WHEN TRUNC(to_date(:ngayGiaoDich4, 'DD/MM/YYYY HH24:MI')) > kvt.HAN_DUNG THEN 1
                                 WHEN (kvt.HAN_DUNG - TRUNC(to_date(:ngayGiaoDich5, 'DD/MM/YYYY HH24:MI')) BETWEEN 0 AND :hanSuDungKho2) THEN 2
                                 ELSE 0 END
                                ORDER BY kvt.HAN_DUNG, vtvx.TEN_VAT_TU";
                // Dapper fills each GiaoDichVatTuDto property from the column alias of the same
                // name, for example SoLuongTon or TinhTrangSuDung.
                var lstVatTu = conn.Query<GiaoDichVatTuDto>(sql, npara).ToList();
                conn.Close();
                // Callers receive the result of SapXepVatTuKemTheoDungMoi, not the list in raw
                // query order.
                return SapXepVatTuKemTheoDungMoi(lstVatTu);
            }
        }
    }
}
