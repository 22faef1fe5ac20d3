/*
 * Lists the stock rows of one warehouse, each with the balance its lot had as of a given
 * transaction date and an expiry status. The single method builds an Oracle query over
 * KHO_CHI_TIET and joins a subquery that replays the warehouse's receipt and issue transactions up
 * to that date. It appends the optional filters, runs the query through Dapper on a connection
 * from GetDbConnection, and returns whatever SapXepVatTuKemTheoDungMoi makes of the mapped rows.
 */
using System;
using Model.TCMR;
using Z.EntityFramework.Plus;
using System.Linq;
using System.Collections.Generic;
using AutoMapper;
using Dapper;
using Business.CommonBusiness.KhoVatTu;

namespace Business.Business.KhoVatTu
{
    public partial class KhoBusiness : GenericBussiness<Model.TCMR.KHO_VAT_TU>
    {
        /// <summary>
        /// LoaiVatTuId and LoaiVacXinId filter only when set, HanDungKho is the near-expiry window
        /// in days, and an empty NgayGiaoDich means the current time.
        /// </summary>
        public List<GiaoDichVatTuDto> GetDsVatTuConTrongKho(short LoaiVatTuId, decimal KhoId, decimal HanDungKho, string NgayGiaoDich = "", short? LoaiVacXinId = 0)
        {
            using (var conn = GetDbConnection())
            {
                conn.Open();
                #region string_query
                // SoLuongTonLucGiaoDich comes from TonLucXuat. Per lot key (item, lot number, unit
                // price, expiry, producer), it adds types 1–3 received into this warehouse and
                // subtracts types 4–8 issued from it, counting only transactions dated up to the
                // given date. For example, receipts of 100 and 30 and an issue of 40 give 90. NVL
                // puts the same substitute on both sides of each key column, so a null matches a
                // null. Because the join is a LEFT JOIN, a lot with no transactions still appears,
                // with a null balance.
                var selectStringCoMaDm = @"SELECT vt.VAT_TU_ID VatTuId, vt.LOAI_VAT_TU_ID LoaiVatTuId,
                                  vt.TEN_VAT_TU TenVatTu, TonLucXuat.SO_LUONG SoLuongTonLucGiaoDich, kct.SO_LUONG SoLuongTon,
                                  kct.SO_LO SoLo, nsx.TEN_NHA_SAN_XUAT NhaSanXuat,
                                  kct.HAN_DUNG HanSuDung, kct.DON_GIA DonGia,
                                  vtnsx.QUY_CACH_DONG_GOI QuyCachDongGoi, vtnsx.SO_LUONG_QUY_DOI SoLuongQuyDoi,
                                  dvt.MO_TA MoTaDonViTinh,
                                  kct.KHO_CHI_TIET_ID KhoChiTietId, vt.TCMR LoaiVatTu,
                                  kct.solonhap_id solonhap_id,
                                  CASE WHEN TRUNC(to_date(:ngayGiaoDich1, 'DD/MM/YYYY HH24:MI')) > kct.HAN_DUNG THEN 1
                                  WHEN (kct.HAN_DUNG - TRUNC(to_date(:ngayGiaoDich2, 'DD/MM/YYYY HH24:MI')) >= 0 AND kct.HAN_DUNG - TRUNC(to_date(:ngayGiaoDich3, 'DD/MM/YYYY HH24:MI')) <= :hanSuDungKho) THEN 2
                                  ELSE 0 END AS TinhTrangSuDung
                                FROM  KHO_CHI_TIET kct
                                JOIN VAT_TU vt ON vt.VAT_TU_ID = kct.VAT_TU_ID
                                JOIN VAT_TU_NHA_SAN_XUAT vtnsx ON kct.NHA_SAN_XUAT_ID = vtnsx.NHA_SAN_XUAT_ID AND vtnsx.IS_ACTIVE = 0
                                LEFT JOIN LOAI_VAT_TU loaivt ON vt.LOAI_VAT_TU_ID = loaivt.LOAI_VAT_TU_ID AND loaivt.IS_ACTIVE = 0
                                LEFT JOIN NHA_SAN_XUAT nsx ON vtnsx.NHA_SAN_XUAT_ID = nsx.NHA_SAN_XUAT_ID AND nsx.IS_ACTIVE  = 0
                                LEFT JOIN DON_VI_TINH dvt ON dvt.DON_VI_TINH_ID = vtnsx.DON_VI_TINH AND dvt.IS_ACTIVE = 0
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
                                        TongNhapXuat.NHA_SAN_XUAT_ID) TonLucXuat ON TonLucXuat.VAT_TU_ID        = kct.VAT_TU_ID                                
                                                                   AND NVL(kct.DON_GIA, 9999999999999) = NVL(TonLucXuat.DON_GIA, 9999999999999)
                                                                   AND NVL(kct.SO_LO, '9999999999999') = NVL(TonLucXuat.SO_LO, '9999999999999')
                                                                   AND NVL(kct.HAN_DUNG, to_date('01/01/9999', 'dd/mm/yyyy')) = NVL(TonLucXuat.HAN_DUNG, to_date('01/01/9999', 'dd/mm/yyyy'))
                                                                   
                                                                   AND NVL(kct.NHA_SAN_XUAT_ID, 9999999999999) = NVL(TonLucXuat.NHA_SAN_XUAT_ID, 9999999999999)
                                WHERE kct.KHO_ID    = :khoId2";
                #endregion
                // The fallback format matches the 'DD/MM/YYYY HH24:MI' mask used by to_date in the
                // query, so a supplied NgayGiaoDich needs that same pattern.
                var ngay = !string.IsNullOrEmpty(NgayGiaoDich) ? NgayGiaoDich : DateTime.Now.ToString("dd/MM/yyyy HH:mm");
                // The same date string is bound under five names, one for each placeholder in the
                // query text.
                var parameters = new DynamicParameters();
                parameters.Add("ngayGiaoDich1", ngay);
                parameters.Add("ngayGiaoDich2", ngay);
                parameters.Add("ngayGiaoDich3", ngay);
                parameters.Add("toiNgay1", ngay);
                parameters.Add("toiNgay2", ngay);
                // TinhTrangSuDung counts days against the date with its time cut off. It is 1 when
                // the date is past HAN_DUNG, 2 when HAN_DUNG is 0 to HanDungKho days ahead, and 0
                // otherwise. With 30 and a date of 10/03, an expiry of 15/03 gives 2, 05/03 gives
                // 1 and 30/06 gives 0.
                parameters.Add("hanSuDungKho", HanDungKho);
                // khoId1 limits the ledger subquery and khoId2 limits the stock rows, so both take
                // KhoId.
                parameters.Add("khoId1", KhoId);
                parameters.Add("khoId2", KhoId);
                // Filters start with AND because the base text ends in the WHERE on kct.KHO_ID.
                // They must come before the ORDER BY appended below, and zero or less skips this
                // one.
                if (LoaiVatTuId > 0)
                {
                    selectStringCoMaDm += " and vt.LOAI_VAT_TU_ID = :loaiVatTuId ";
                    parameters.Add("loaiVatTuId", LoaiVatTuId);
                }
                // Null and the default 0 both skip the vt.TCMR filter.
                if (LoaiVacXinId.HasValue && LoaiVacXinId != 0)
                {
                    selectStringCoMaDm += " and vt.TCMR = :pLoaiVacXin";
                    parameters.Add("pLoaiVacXin", LoaiVacXinId);
                }
                // A lot is kept if its current quantity or its balance at the date is positive, so
                // a lot emptied after the date still shows. The VAT_TU_ID check is needed because
                // the earlier join to VAT_TU_NHA_SAN_XUAT matched on producer only.
                selectStringCoMaDm += @" AND (kct.SO_LUONG > 0 OR TonLucXuat.SO_LUONG > 0) AND vtnsx.VAT_TU_ID = kct.VAT_TU_ID AND vt.IS_ACTIVE = 0 
                    ORDER BY vt.TEN_VAT_TU, kct.HAN_DUNG";
                // Dapper maps columns to GiaoDichVatTuDto by alias, so renaming an alias leaves
                // that property unset.
                var rs = conn.Query<GiaoDichVatTuDto>(selectStringCoMaDm, parameters).ToList();
                conn.Close();
                return SapXepVatTuKemTheoDungMoi(rs);
            }
        }
    }
}
