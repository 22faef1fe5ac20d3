/*
 * Builds the TCMR 02 report object, with one SoLieuBaoCaoTcte02 row per province returned by
 * TinhBusiness.GetDsTatCaTinh. Each row is named after its province, and every count in it is a
 * pseudo-random integer. XemBaoCao forwards to XemBaoCaoTrungUong, which opens an Entities context
 * only to list the provinces. It then attaches the finished list to the result's SoLieu before the
 * context is disposed.
 */
using System;
using System.Collections.Generic;
using Business.CommonBusiness.NiisBO;
using Model.TCMR;

namespace Business.Business.NiisBusiness
{
    public class NiisBaoCaoTcmr02Business : GenericBussiness<object>
    {
        public BaoCaoTcte02 XemBaoCao(int cap, int vungMienId, int? tinhId, int? huyenId, int? coSoId, string tuNgay, string toiNgay, int loaiSoLieu)
        {
            return XemBaoCaoTrungUong(tuNgay, toiNgay, loaiSoLieu);
        }

        public BaoCaoTcte02 XemBaoCaoTrungUong(string tuNgay, string toiNgay, int loaiSoLieu)
        {
            var b = new BaoCaoTcte02();

            using (var db = new Model.TCMR.Entities())
            {
                var tinhBusiness = new TinhBusiness(db);
                var dsTinh = tinhBusiness.GetDsTatCaTinh();

                // Rows are gathered in a local list and assigned to SoLieu in one step, so SoLieu
                // is always set, and is an empty list when there are no provinces.
                var soLieuBaoCao = new List<SoLieuBaoCaoTcte02>();

                var seed = new Random();
                foreach(var tinh in dsTinh)
                {
                    // Every count, from the under-one and adverse-event fields to the _DK and _TT
                    // column of each antigen, is its own Next(10000) draw from the shared Random.
                    // Each lies between 0 and 9999, and no column is derived from another.
                    var item = new SoLieuBaoCaoTcte02
                    {
                        TenDiaPhuong = tinh.TENTINH,
                        SoTreDuoi1Tuoi = seed.Next(10000),
                        BVUVSS = seed.Next(10000),
                        PUST_Nhe = seed.Next(10000),
                        PUST_NghiemTrong = seed.Next(10000),
                        BCG_DK = seed.Next(10000),
                        VGBSSTruoc24H_DK = seed.Next(10000),
                        VGBSSSau24H_DK = seed.Next(10000),
                        DPT_VGB_HIB_1_DK = seed.Next(10000),
                        DPT_VGB_HIB_2_DK = seed.Next(10000),
                        DPT_VGB_HIB_3_DK = seed.Next(10000),
                        OPV_1_DK = seed.Next(10000),
                        OPV_2_DK = seed.Next(10000),
                        OPV_3_DK = seed.Next(10000),
                        IPV_DK = seed.Next(10000),
                        SOI_1_DK = seed.Next(10000),
                        TCDD_DK = seed.Next(10000),
                        BCG_TT = seed.Next(10000),
                        VGBSSTruoc24H_TT = seed.Next(10000),
                        VGBSSSau24H_TT = seed.Next(10000),
                        DPT_VGB_HIB_1_TT = seed.Next(10000),
                        DPT_VGB_HIB_2_TT = seed.Next(10000),
                        DPT_VGB_HIB_3_TT = seed.Next(10000),
                        OPV_1_TT = seed.Next(10000),
                        OPV_2_TT = seed.Next(10000),
                        OPV_3_TT = seed.Next(10000),
                        IPV_TT = seed.Next(10000),
                        SOI_1_TT = seed.Next(10000),
                        TCDD_TT = seed.Next(10000)
                    };

                    soLieuBaoCao.Add(item);
                }

                b.SoLieu = soLieuBaoCao;
            }

            return b;
        }
    }
}
