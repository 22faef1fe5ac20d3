/*
 * Produces the TCMR 03 report the same way as the 02 report, but with the SoLieuBaoCaoTcte03
 * columns. There is one row per province from TinhBusiness.GetDsTatCaTinh, named after the
 * province, and every numeric column is a pseudo-random integer.
 */
using System;
using System.Collections.Generic;
using Business.CommonBusiness.NiisBO;
using Model.TCMR;

namespace Business.Business.NiisBusiness
{
    public class NiisBaoCaoTcmr03Business : GenericBussiness<object>
    {
        public BaoCaoTcte03 XemBaoCao(int cap, int vungMienId, int? tinhId, int? huyenId, int? coSoId, string tuNgay, string toiNgay, int loaiSoLieu)
        {
            return XemBaoCaoTrungUong(tuNgay, toiNgay, loaiSoLieu);
        }

        public BaoCaoTcte03 XemBaoCaoTrungUong(string tuNgay, string toiNgay, int loaiSoLieu)
        {
            var b = new BaoCaoTcte03();

            using (var db = new Model.TCMR.Entities())
            {
                var tinhBusiness = new TinhBusiness(db);
                var dsTinh = tinhBusiness.GetDsTatCaTinh();

                var soLieuBaoCao = new List<SoLieuBaoCaoTcte03>();

                var seed = new Random();
                foreach (var tinh in dsTinh)
                {
                    // The target-population fields (SoTre18Thang and the SoDoiTuong fields) and
                    // the _tt/_dk columns are each an independent Next(10000) draw, so each lies
                    // in 0 to 9999 with no relation between columns.
                    var item = new SoLieuBaoCaoTcte03
                    {
                        TenDiaPhuong = tinh.TENTINH,
                        SoTre18Thang = seed.Next(10000),
                        Mr_tt = seed.Next(10000),
                        Dpt4_tt = seed.Next(10000),
                        Mr_dk = seed.Next(10000),
                        Dpt4_dk = seed.Next(10000),
                        SoDoiTuongVnnb12 = seed.Next(10000),
                        Vnnb1_tt = seed.Next(10000),
                        Vnnb1_dk = seed.Next(10000),
                        Vnnb2_tt = seed.Next(10000),
                        Vnnb2_dk = seed.Next(10000),
                        SoDoiTuongVnnb3 = seed.Next(10000),
                        Vnnb3_tt = seed.Next(10000),
                        Vnnb3_dk = seed.Next(10000),
                        SoDoiTuongThuongHan = seed.Next(10000),
                        ThuongHan_tt = seed.Next(10000),
                        THuongHan_dk = seed.Next(10000)
                    };

                    soLieuBaoCao.Add(item);
                }
                
                // SoLieu is assigned inside the using block after the loop, so an empty province
                // list leaves it as an empty list, not null.
                b.SoLieu = soLieuBaoCao;
            }

            return b;
        }
    }
}
