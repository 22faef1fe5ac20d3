/*
 * Builds filtered queries over active DOI_TUONG_2 rows (IS_ACTIVE equal to 0) and looks up
 * caregiver names for a single row. The search method starts from this.All and adds one Where per
 * supplied criterion, so every given criterion must hold. It returns the query unexecuted, sorted
 * by NGAY_SINH descending. The lookups take the first active row with the given id and pick a name
 * by NGUOI_CHAM_SOC.
 */
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {

        /// <summary>
        /// An id of 0 or less, a null or empty string, or a GIOI_TINH below 0 leaves that criterion
        /// out. The query runs only when the caller enumerates it.
        /// </summary>
        public IQueryable<DOI_TUONG_2> GetDanhsachDoiTuongTheoDieuKienSearch(int TINH_ID, int HUYEN_ID, int XA_ID, int THON_ID,
            string NGAY_SINH_TU_NGAY, string NGAY_SINH_TOI_NGAY,
            string TEN_TRE, string TEN_TRE_NEW, string TEN_ME, string MA_TRE, int GIOI_TINH, string TEN_BO, string TEN_NGUOI_BAO_HO)
        {
            IQueryable<DOI_TUONG_2> dic = this.All;
            dic = dic.Where(o => o.IS_ACTIVE == (short)0);

            if (TINH_ID > 0)
            {
                // A row matches if either its own province column or its registration province
                // column equals the id. The registration column is compared as decimal.
                dic = dic.Where(o => o.TINH_ID == TINH_ID || o.TINH_DANG_KY_ID == (decimal)TINH_ID);
            }

            if (HUYEN_ID > 0)
            {
                dic = dic.Where(o => o.HUYEN_ID == HUYEN_ID || o.HUYEN_DANG_KY_ID == (decimal)HUYEN_ID);
            }

            if (XA_ID > 0)
            {
                dic = dic.Where(o => o.XA_ID == XA_ID || o.XA_DANG_KY_ID == (decimal)XA_ID);
            }

            if (THON_ID > 0)
            {
                // The village filter checks only THON_AP_ID and has no registration alternative.
                dic = dic.Where(o => o.THON_AP_ID == THON_ID);
            }

            // Both dates must be in dd/MM/yyyy form, or ParseExact throws FormatException. The
            // null provider means the current culture's date separator is used.
            if (!string.IsNullOrEmpty(NGAY_SINH_TU_NGAY) && !string.IsNullOrEmpty(NGAY_SINH_TOI_NGAY))
            {
                DateTime NgaySinhTuNgay = DateTime.ParseExact(NGAY_SINH_TU_NGAY, "dd/MM/yyyy", null);
                DateTime _NgaySinhToiNgay = DateTime.ParseExact(NGAY_SINH_TOI_NGAY, "dd/MM/yyyy", null);
                // The end day is made an exclusive upper bound on the following midnight so that
                // the whole end day is included. For example, 31/12/2020 becomes less than
                // 01/01/2021, so a birth time of 31/12/2020 15:00 is kept.
                _NgaySinhToiNgay = _NgaySinhToiNgay.AddDays(1);
                string NEWNGAY_SINH = _NgaySinhToiNgay.ToString("dd/MM/yyyy");
                DateTime NgaySinhToiNgay = DateTime.ParseExact(NEWNGAY_SINH, "dd/MM/yyyy", null);
                dic = dic.Where(o => o.NGAY_SINH >= NgaySinhTuNgay && o.NGAY_SINH < NgaySinhToiNgay);
            }
            else
            {
                // With only one bound given, that bound alone is applied, using the same inclusive
                // start and exclusive next-day end.
                if (!string.IsNullOrEmpty(NGAY_SINH_TU_NGAY))
                {
                    DateTime NgaySinhTuNgay = DateTime.ParseExact(NGAY_SINH_TU_NGAY, "dd/MM/yyyy", null);
                    dic = dic.Where(o => o.NGAY_SINH >= NgaySinhTuNgay);
                }

                if (!string.IsNullOrEmpty(NGAY_SINH_TOI_NGAY))
                {
                    DateTime _NgaySinhToiNgay = DateTime.ParseExact(NGAY_SINH_TOI_NGAY, "dd/MM/yyyy", null);
                    _NgaySinhToiNgay = _NgaySinhToiNgay.AddDays(1);
                    string NEWNGAY_SINH = _NgaySinhToiNgay.ToString("dd/MM/yyyy");
                    DateTime NgaySinhToiNgay = DateTime.ParseExact(NEWNGAY_SINH, "dd/MM/yyyy", null);
                    dic = dic.Where(o => o.NGAY_SINH < NgaySinhToiNgay);
                }
            }
            if (!string.IsNullOrEmpty(TEN_TRE))
            {
                TEN_TRE = TEN_TRE.Trim();
                // This general text matches the code, the child's name and the mother, father and
                // guardian names, each in both the plain and _EN columns. Both sides are
                // lowercased, so the match ignores case.
                dic = dic.Where(o => o.MA_DOI_TUONG.ToLower().Contains(TEN_TRE.ToLower()) || o.HO_TEN.ToLower().Contains(TEN_TRE.ToLower()) || o.HO_TEN_EN.ToLower().Contains(TEN_TRE.ToLower()) || o.TEN_ME.ToLower().Contains(TEN_TRE.ToLower()) || o.TEN_ME_EN.ToLower().Contains(TEN_TRE.ToLower()) || o.TEN_BO.ToLower().Contains(TEN_TRE.ToLower()) || o.TEN_BO_EN.ToLower().Contains(TEN_TRE.ToLower()) || o.TEN_NGUOI_BAO_HO.ToLower().Contains(TEN_TRE.ToLower()) || o.TEN_NGUOI_BAO_HO_EN.ToLower().Contains(TEN_TRE.ToLower()));
            }

            if (!string.IsNullOrEmpty(TEN_TRE_NEW))
            {
                TEN_TRE_NEW = TEN_TRE_NEW.Trim();
                // Unlike TEN_TRE, this matches only the child's own name columns.
                dic = dic.Where(o => o.HO_TEN.ToLower().Contains(TEN_TRE_NEW.ToLower()) || o.HO_TEN_EN.ToLower().Contains(TEN_TRE_NEW.ToLower()));
            }

            if (!string.IsNullOrEmpty(TEN_ME))
            {
                TEN_ME = TEN_ME.Trim();
                dic = dic.Where(o => o.TEN_ME.ToLower().Contains(TEN_ME.ToLower()) || o.TEN_ME_EN.ToLower().Contains(TEN_ME.ToLower()));
            }

            if (!string.IsNullOrEmpty(TEN_BO))
            {
                TEN_BO = TEN_BO.Trim();
                dic = dic.Where(o => o.TEN_BO.ToLower().Contains(TEN_BO.ToLower()) || o.TEN_BO_EN.ToLower().Contains(TEN_BO.ToLower()));
            }

            if (!string.IsNullOrEmpty(TEN_NGUOI_BAO_HO))
            {
                TEN_NGUOI_BAO_HO = TEN_NGUOI_BAO_HO.Trim();
                dic = dic.Where(o => o.TEN_NGUOI_BAO_HO.ToLower().Contains(TEN_NGUOI_BAO_HO.ToLower()) || o.TEN_NGUOI_BAO_HO_EN.ToLower().Contains(TEN_NGUOI_BAO_HO.ToLower()));
            }

            if (!string.IsNullOrEmpty(MA_TRE))
            {
                // MA_TRE is not trimmed, unlike the name inputs, so surrounding spaces stay part
                // of the search text.
                dic = dic.Where(o => o.MA_DOI_TUONG.ToLower().Contains(MA_TRE.ToLower()));
            }
            // 0 is a real value here, so a caller skips this filter by passing a negative number.
            if (GIOI_TINH >= 0)
            {
                dic = dic.Where(o => o.GIOI_TINH == GIOI_TINH);
            }
            // Ordering is applied after all filters, so the returned query is sorted by birth
            // date, newest first.
            dic = dic.OrderByDescending(o => o.NGAY_SINH);
            return dic;

        }


        public List<DOI_TUONG_2> GetThongTinCoBanDoiTuongTiemByID(int DOI_TUONG_2_ID)
        {
            // Returns an empty list when no active row has this id.
            return this.All.Where(o => o.IS_ACTIVE == (short)0 && o.DOI_TUONG_2_ID == DOI_TUONG_2_ID).ToList();
        }
        /// <summary>
        /// Returns "" when no active row exists or NGUOI_CHAM_SOC is not 1, 2 or 3. The values 1
        /// and 2 get a "(Mẹ) " or "(Bố) " prefix, while 3 returns the guardian name unprefixed.
        /// </summary>
        public string GetTenNguoiChamSocByID(decimal DOI_TUONG_2_ID)
        {
            var data = this.All.Where(o => o.IS_ACTIVE == (short)0 && o.DOI_TUONG_2_ID == DOI_TUONG_2_ID).FirstOrDefault();
            string ten = "";
            if (data != null)
            {
                if (data.NGUOI_CHAM_SOC == 1)
                {
                    ten = "(Mẹ) " + data.TEN_ME;
                }
                else if (data.NGUOI_CHAM_SOC == 2)
                {
                    ten = "(Bố) " + data.TEN_BO;
                }
                else if (data.NGUOI_CHAM_SOC == 3)
                {
                    ten = data.TEN_NGUOI_BAO_HO;
                }
            }
            return ten;
        }
        /// <summary>
        /// Same selection as GetTenNguoiChamSocByID, but returns the mother's or father's name
        /// without a prefix.
        /// </summary>
        public string GetTenNguoiChamSocByIDNew(decimal DOI_TUONG_2_ID)
        {
            var data = this.All.Where(o => o.IS_ACTIVE == (short)0 && o.DOI_TUONG_2_ID == DOI_TUONG_2_ID).FirstOrDefault();
            string ten = "";
            if (data != null)
            {
                if (data.NGUOI_CHAM_SOC == 1)
                {
                    ten = data.TEN_ME ;
                }
                else if (data.NGUOI_CHAM_SOC == 2)
                {
                    ten = data.TEN_BO;
                }
                else if (data.NGUOI_CHAM_SOC == 3)
                {
                    ten = data.TEN_NGUOI_BAO_HO;
                }
            }
            return ten;
        }
    }
}
