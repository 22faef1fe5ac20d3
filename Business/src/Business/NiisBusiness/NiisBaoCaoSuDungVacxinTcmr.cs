/*
 * Builds a vaccine-usage report with one row per supply item from VatTuBusiness.GetDsVatTuMoRong,
 * which is read through an Entities context that lasts only for the call. XemBaoCao hands off to
 * XemBaoCaoTrungUong. That method takes each row's name from the item and fills every other column
 * with a pseudo-random value, so two calls give different figures.
 */
using System;
using System.Collections.Generic;
using Business.CommonBusiness.NiisBO;
using Model.TCMR;

namespace Business.Business.NiisBusiness
{
    public class NiisBaoCaoSuDungVacxinTcmr : GenericBussiness<object>
    {
        public List<BaoCaoSuDungVacxinTcmr> XemBaoCao(int loaiCoSo, int vungMienId, int? tinhId, int? huyenId, int? coSoId, string tuNgay, string toiNgay)
        {
           return XemBaoCaoTrungUong(loaiCoSo, tuNgay, toiNgay);
        }
        
        public List<BaoCaoSuDungVacxinTcmr> XemBaoCaoTrungUong(int loaiCoSo, string tuNgay, string toiNgay)
        {
            var b = new List<BaoCaoSuDungVacxinTcmr>();

            using (var db = new Model.TCMR.Entities())
            {
                var vatTuBusiness = new VatTuBusiness(db);
                var dsVatTu = vatTuBusiness.GetDsVatTuMoRong();

                // One Random instance serves every row, and Next(10000) yields 0 to 9999 because
                // the upper bound is exclusive.
                var seed = new Random();
                foreach(var vatTu in dsVatTu)
                {
                    // The two date strings are built as day/month/year from Next(1, 30), Next(1,
                    // 12) and Next(2016, 2020), so the day runs 1–29, the month 1–11 and the year
                    // 2016–2019, for example 7/3/2018. GhiChu is always "N/A".
                    var item = new BaoCaoSuDungVacxinTcmr
                    {
                        TenVatTu = vatTu.TEN_VAT_TU,
                        SoDoiTuongDuocTiem = seed.Next(10000),
                        SoTonTaiKhoDonVi = seed.Next(10000),
                        SoTonTaiTuyenDuoi = seed.Next(10000),
                        SoMoiNhan = seed.Next(10000),
                        SoCapPhat = seed.Next(10000),
                        SoSuDung = seed.Next(10000),
                        SoHuyTaiKhoDonVi = seed.Next(10000),
                        SoHuyTaiTuyenDuoi = seed.Next(10000),
                        SoHienConTaiDonViSoLuong = seed.Next(10000),
                        SoHienConTaiDonViHanDungGanNhat = $"{seed.Next(1, 30)}/{seed.Next(1, 12)}/{seed.Next(2016, 2020)}",
                        SoHienConTaiTuyenDuoi = seed.Next(10000),
                        SoHienConHanSuDungGanNhat = $"{seed.Next(1, 30)}/{seed.Next(1, 12)}/{seed.Next(2016, 2020)}",
                        SoHienConSuDungTrongMayThang = seed.Next(10000),
                        HeSoSuDung = seed.Next(10000),
                        GhiChu = "N/A"
                    };

                    b.Add(item);
                }
            }

            // The list holds exactly one row per item returned, and is empty if there are no
            // items.
            return b;
        }
    }
}
