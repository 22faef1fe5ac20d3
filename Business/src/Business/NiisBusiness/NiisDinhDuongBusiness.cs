/*
 * Turns a child's recorded body measurements into growth z-scores and labels. GetDsChiSoDinhDuong
 * looks the subject up by code, then one Oracle query pulls each measurement together with the L,
 * M and S reference values for the child's sex and age in months. Each row is scored by
 * TinhChiSoChieuCaoTheoTuoi and TinhChiSoCanNangTheoTuoi with the LMS formula, then labelled by
 * HfaStatus and WfaStatus. GetZScore separately returns the whole reference table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Caching;
using System.Threading.Tasks;
using Business.CommonBusiness.NiisBO;
using Dapper;
using Model.TCMR;

namespace Business.Business.NiisBusiness
{
    public class NiisDinhDuongBusiness : GenericBussiness<object>
    {
        public async Task<List<ChiSoDinhDuongBO>> GetDsChiSoDinhDuong(string ma_doi_tuong)
        {
            NiisDoiTuongBusiness doiTuongBus = new NiisDoiTuongBusiness();
            // The subject is loaded first because its id, birth date and sex all feed the query as
            // parameters.
            var doiTuong = await doiTuongBus.GetDoiTuongByMaDoiTuong(ma_doi_tuong);
            
            // A missing subject ends the call with an exception instead of an empty list.
            if (doiTuong == null)
            {
                throw new Exception("Đối tượng không tồn tại hoặc đã bị xóa");
            }
            
            // The connection comes from the inherited GetDbConnection and is disposed when the
            // using block ends, even if the query throws.
            using (IDbConnection dbConnection = GetDbConnection())
            {
                dbConnection.Open();

                // Age in months is the day count from birth to the truncated measurement date,
                // divided by 30 and rounded; 100 days gives 3.33, so the month 3 reference rows
                // are used. Left joins keep a measurement even when no reference row exists for
                // that month and sex, leaving its L, M and S null. Weight unit code 1 is divided
                // by 1000 and height unit code 2 is multiplied by 100, so each column ends on one
                // scale; any other code yields null. ngaySinh must be in dd/mm/yyyy form for
                // to_date.
                string query = @"SELECT :ngaySinh AS NgaySinh,
                                            :gioiTinh      AS GioiTinh,
                                            (
                                            CASE sdct.don_vi_can_nang
                                            WHEN 1
                                            THEN sdct.can_nang / 1000
                                            WHEN 2
                                            THEN sdct.can_nang
                                            END) AS CanNang,
                                            (
                                            CASE sdct.don_vi_chieu_cao
                                            WHEN 1
                                            THEN sdct.chieu_cao
                                            WHEN 2
                                            THEN sdct.chieu_cao * 100
                                            END)                AS ChieuCao,
                                            sdct.uong_vitamin_a AS UongVitaminA,
                                            sdct.bu_sua_me      AS BuSuaMe,
                                            sdct.ngay_do        AS NgayDo,
                                            csdd_w.L            AS Lwfa,
                                            csdd_w.M            AS Mwfa,
                                            csdd_w.S            AS Swfa,
                                            csdd_h.L            AS Lhfa,
                                            csdd_h.M            AS Mhfa,
                                            csdd_h.S            AS Shfa
                                        FROM SO_DO_CO_THE sdct
                                        LEFT JOIN CHI_SO_DINH_DUONG csdd_h
                                        ON (ROUND ( (TRUNC (sdct.ngay_do) - to_date(:ngaySinh,'dd/mm/yyyy')) / 30) = csdd_h.thang
                                        AND csdd_h.loai_chi_so                                                     = 1
                                        AND csdd_h.gioi_tinh                                                       = :gioiTinh )
                                        LEFT JOIN CHI_SO_DINH_DUONG csdd_w
                                        ON (ROUND ( (TRUNC (sdct.ngay_do) - to_date(:ngaySinh,'dd/mm/yyyy')) / 30) = csdd_w.thang
                                        AND csdd_w.loai_chi_so                                                     = 2
                                        AND csdd_w.gioi_tinh                                                       = :gioiTinh )
                                        WHERE sdct.IS_ACTIVE                                                       = 0
                                        AND sdct.DOI_TUONG_ID                                                      = :DoiTuongId
                                        ORDER BY sdct.NGAY_DO DESC";
                var dsChiSo = dbConnection.Query<ChiSoDinhDuongBO>(query, new
                {
                    DoiTuongId = doiTuong.DOI_TUONG_ID,
                    ngaySinh = doiTuong.NGAY_SINH,
                    gioiTinh = doiTuong.GIOI_TINH
                });
                dbConnection.Close();

                // Each row is rebuilt with its two scores and two labels; the new object copies
                // the measurement and LMS fields but not NgaySinh or GioiTinh. The newest-first
                // order from ORDER BY is kept.
                return dsChiSo?.Select(x =>
                {
                    // Height is scored against the loai_chi_so 1 reference values (Lhfa, Mhfa,
                    // Shfa) and weight against the loai_chi_so 2 values.
                    var hfaScore = TinhChiSoChieuCaoTheoTuoi(x);
                    var wfaScore = TinhChiSoCanNangTheoTuoi(x);

                    return new ChiSoDinhDuongBO
                    {
                        NgayDo = x.NgayDo,
                        BuSuaMe = x.BuSuaMe,
                        CanNang = x.CanNang,
                        ChieuCao = x.ChieuCao,
                        UongVitaminA = x.UongVitaminA,
                        Lhfa = x.Lhfa,
                        Mhfa = x.Mhfa,
                        Shfa = x.Shfa,
                        Lwfa = x.Lwfa,
                        Mwfa = x.Mwfa,
                        Swfa = x.Swfa,
                        HfaScore = hfaScore,
                        WfaScore = wfaScore,

                        HfaStatus = HfaStatus(hfaScore),
                        WfaStatus = WfaStatus(wfaScore)
                    };
                }).ToList();
            }
        }

        /// <summary>
        /// Reads every row of CHI_SO_DINH_DUONG, across all sexes, index types and months, with its
        /// band limits and LMS values, and copies each into a fresh ZScoreBO. A null query result
        /// is passed on as null.
        /// </summary>
        public List<ZScoreBO> GetZScore()
        {
            
                using (IDbConnection dbConnection = GetDbConnection())
                {
                    dbConnection.Open();
                    string query = @"
                    SELECT GIOI_TINH, LOAI_CHI_SO, THANG, LOW_1, LOW_2, LOW_3, MEDIAN, HIGH_1, HIGH_2, HIGH_3, L, M, S FROM CHI_SO_DINH_DUONG
                ";

                    var zScore = dbConnection.Query<ZScoreBO>(query);
                    dbConnection.Close();
                    return zScore != null ? zScore.Select(x => new ZScoreBO
                    {
                        GIOI_TINH = x.GIOI_TINH,
                        LOAI_CHI_SO = x.LOAI_CHI_SO,
                        THANG = x.THANG,

                        LOW_1 = x.LOW_1,
                        LOW_2 = x.LOW_2,
                        LOW_3 = x.LOW_3,
                        MEDIAN = x.MEDIAN,
                        HIGH_1 = x.HIGH_1,
                        HIGH_2 = x.HIGH_2,
                        HIGH_3 = x.HIGH_3,
                        L = x.L,
                        M = x.M,
                        S = x.S
                    }).ToList() : null;
                }
        }

        /// <summary>
        /// Tính toán thể cân nặng theo tuổi
        /// </summary>
        /// <param name="chiSoDinhDuong"></param>
        /// <returns></returns>
        public double TinhChiSoCanNangTheoTuoi(ChiSoDinhDuongBO chiSoDinhDuong)
        {
            // A missing L, M or S, as left by an unmatched join, is read as 0.
            var l = chiSoDinhDuong.Lwfa ?? 0;
            var m = chiSoDinhDuong.Mwfa ?? 0;
            var s = chiSoDinhDuong.Swfa ?? 0;

            // LMS z-score is ((weight / M)^L − 1) / (S·L). For example, L = 1, M = 10, S = 0.1 and
            // weight 12 give (1.2 − 1) / 0.1 = 2.
            double wfa = (Math.Pow(chiSoDinhDuong.CanNang / m, l) - 1) / (s * l);
            // Beyond ±3 the score is extended linearly instead, using the gap between the 2 SD and
            // 3 SD weights as one unit.
            if (wfa > 3)
            {
                // sd3pos is the weight at +3 SD and sd23pos is the gap from +2 to +3 SD. With L =
                // 0.5, M = 10, S = 0.1 and weight 16, the first score is 5.30. The +3 SD weight is
                // 10·1.15² = 13.225, the +2 SD weight is 12.1 and the gap is 1.125, so the result
                // is 3 + (16 − 13.225)/1.125 ≈ 5.47.
                var sd3pos = m * Math.Pow(1 + (l * s * 3), 1 / l);
                var sd23pos = (m * Math.Pow(1 + (l * s * 3), 1 / l)) - (m * Math.Pow(1 + (l * s * 2), 1 / l));

                wfa = 3 + (chiSoDinhDuong.CanNang - sd3pos) / sd23pos;
            }
            else if (wfa < -3)
            {
                // This mirrors the case below −3: sd3neg is the −3 SD weight and sd23neg is the
                // gap from −3 up to −2 SD, so each gap's worth of weight below sd3neg lowers the
                // score by one.
                var sd3neg = m * Math.Pow(1 + (l * s * -3), 1 / l);
                var sd23neg = m * Math.Pow(1 + (l * s * -2), 1 / l) - m * Math.Pow(1 + (l * s * -3), 1 / l);

                wfa = -3 + (chiSoDinhDuong.CanNang - sd3neg) / sd23neg;
            }
            return wfa;
        }

        /// <summary>
        /// Tính thể chiều cao theo tuổi
        /// </summary>
        /// <param name="chiSoDinhDuong"></param>
        /// <returns></returns>
        public double TinhChiSoChieuCaoTheoTuoi(ChiSoDinhDuongBO chiSoDinhDuong)
        {
            // Same LMS computation and ±3 linear extension as TinhChiSoCanNangTheoTuoi, but using
            // height with the height-for-age L, M and S; missing values are read as 0.
            var l = chiSoDinhDuong.Lhfa ?? 0;
            var m = chiSoDinhDuong.Mhfa ?? 0;
            var s = chiSoDinhDuong.Shfa ?? 0;

            double hfa = (Math.Pow(chiSoDinhDuong.ChieuCao / m, l) - 1) / (s * l);
            if (hfa > 3)
            {
                // sd3pos is the +3 SD height and sd23pos is the gap from +2 to +3 SD; the score
                // past +3 grows by one per gap.
                var sd3pos = m * Math.Pow(1 + (l * s * 3), 1 / l);
                var sd23pos = (m * Math.Pow(1 + (l * s * 3), 1 / l)) - (m * Math.Pow(1 + (l * s * 2), 1 / l));

                hfa = 3 + (chiSoDinhDuong.ChieuCao - sd3pos) / sd23pos;
            }
            else if (hfa < -3)
            {
                // sd3neg is the −3 SD height and sd23neg is the gap from −3 up to −2 SD.
                var sd3neg = m * Math.Pow(1 + (l * s * -3), 1 / l);
                var sd23neg = m * Math.Pow(1 + (l * s * -2), 1 / l) - m * Math.Pow(1 + (l * s * -3), 1 / l);

                hfa = -3 + (chiSoDinhDuong.ChieuCao - sd3neg) / sd23neg;
            }
            return hfa;
        }

        /// <summary>
        /// Tình trạng thể cân nặng theo tuổi
        /// </summary>
        /// <param name="wfaScore"></param>
        /// <returns></returns>
        private string WfaStatus(double wfaScore)
        {
            // The bands are ≤ −6, (−6, −3), [−3, −2), [−2, 2], (2, 3], (3, 5], and above 5 for the
            // final label. For example, −2.5 falls in [−3, −2) and gets "SDD thể nhẹ cân", while
            // exactly −2 and exactly 2 both get "Cân nặng bình thường".
            if (wfaScore <= -6)
            {
                return "Quá nhẹ";
            }
            else if (wfaScore > -6 && wfaScore < -3)
            {
                return "SDD thể nhẹ cân nặng";
            }
            else if (wfaScore >= -3 && wfaScore < -2)
            {
                return "SDD thể nhẹ cân";
            }
            else if (wfaScore >= -2 && wfaScore <= 2)
            {
                return "Cân nặng bình thường";
            }

            else if (wfaScore > 2 && wfaScore <= 3)
            {
                return "Thừa cân";
            }
            else if (wfaScore > 3 && wfaScore <= 5)
            {
                return "Béo phì";
            }
            else
            {
                return "Quá nặng";
            }
        }

        /// <summary>
        /// Tình trạng thể chiều cao theo tuổi
        /// </summary>
        /// <param name="hfaScore"></param>
        /// <returns></returns>
        private string HfaStatus(double hfaScore)
        {
            // Same bands as WfaStatus up to 2. Above that, one band covers (2, 6] and anything
            // beyond 6 takes the last label, so there is no cutoff at 3 or 5 here.
            if (hfaScore <= -6)
            {
                return "Quá ngắn/thấp";
            }
            else if (hfaScore > -6 && hfaScore < -3)
            {
                return "SDD thể thấp còi nặng";
            }
            else if (hfaScore >= -3 && hfaScore < -2)
            {
                return "SDD thể thấp còi";
            }
            else if (hfaScore >= -2 && hfaScore <= 2)
            {
                return "Chiều dài/cao bình thường";
            }
            else if (hfaScore > 2 && hfaScore <= 6)
            {
                return "Dài/Cao hơn bình thường";
            }
            else
            {
                return "Quá dài/cao";
            }
        }
    }
}
