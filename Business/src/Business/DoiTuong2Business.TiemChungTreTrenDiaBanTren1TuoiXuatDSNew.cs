/*
 * Builds a per-child list of selected vaccination dates for the DoiTuong2Business partial class by
 * running one dynamically assembled SQL query through Dapper and pivoting its rows in memory. The
 * SQL first picks, in a DISTINCT subquery, the children with at least one qualifying dose that
 * passes the date and area filters. It then joins those children back to every recorded dose of
 * the six listed antigen ids, plus their address and ethnicity names. The C# side groups the flat
 * rows by child and copies each dose date into a fixed property chosen by antigen id and dose
 * number.
 */
using Business.CommonBusiness;
using Dapper;
using DAL;
using Model.TCMR;
using System.Collections.Generic;
using System.Linq;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Returns one SoTiemChungA2KhangNguyenBO per child; loaiBC defaults to 2, and any other
        /// value forces the injection-date filter regardless of the search flags.
        /// </summary>
        public List<SoTiemChungA2KhangNguyenBO> LayDanhSachTiemChungTreTrenDiaBan_Tren1Tuoi_XuatDS_New(BaoCaoSearchBO searchBO, int loaiBC = 2)
        {
            var param = new DynamicParameters();

            // The DISTINCT subquery yields each child id once, so joining it to doi_tuong_2 cannot
            // multiply rows; the string is left open so filters can be appended before it is
            // closed.
            var query = @" SELECT
                                        d.doi_tuong_2_id        AS doi_tuong_id,
                                        initcap(d.ho_ten) AS ho_ten,
                                        d.ma_doi_tuong,
                                        d.ngay_sinh,
                                        d.gioi_tinh,
                                        initcap(d.ten_me) AS ho_ten_me,
                                        initcap(d.ten_bo) AS ho_ten_bo,
                                        initcap(d.ten_nguoi_bao_ho) AS ho_ten_nguoi_bao_ho,
                                        d.dien_thoai_me,
                                        d.dien_thoai_bo,
                                        d.dien_thoai_nguoi_bao_ho,
                                        d.nguoi_cham_soc,
                                        d.dia_chi,
                                        t.tentinh               AS ten_tinh,
                                        h.tenhuyen              AS ten_huyen,
                                        x.tenxa                 AS ten_xa,
                                        ta.ten_thon_ap,
                                        d.dia_chi_dang_ky,
                                        t_dk.tentinh            AS ten_tinh_dang_ky,
                                        h2.tenhuyen             AS ten_huyen_dang_ky,
                                        x2.tenxa                AS ten_xa_dang_ky,
                                        ta2.ten_thon_ap         AS ten_thon_ap_dang_ky,
                                        dtoc.ten_dan_toc,
                                        kn.ngay_tiem,
                                        kn.khang_nguyen_id,
                                        kn.stt,
                                        kn.vgbss_24h,
                                        kn.stt_vgb,
                                        nvl(d.ngung_theo_doi, 0) AS ngung_theo_doi
                                    FROM
                                        doi_tuong_2                 d 
                                        JOIN (SELECT DISTINCT
                                                k.doi_tuong_id
                                            FROM
                                                lich_su_tiem_khang_nguyen k
                                            WHERE ((k.khang_nguyen_id = 8 and k.stt = 2) 
                                                        or (k.khang_nguyen_id = 176 and k.stt = 1) 
                                                        or (k.khang_nguyen_id = 5 and k.stt = 4) 
                                                        or (k.khang_nguyen_id = 290 and k.stt = 4) 
                                                        or (k.khang_nguyen_id = 291 and k.stt = 4) 
                                                        or (k.khang_nguyen_id = 9 and (k.stt = 1 or k.stt = 2 or k.stt = 3))) 
                                                AND k.ngay_tiem is not null";

            // With loaiBC 2 each date filter is optional: the injection-date range applies only
            // when LOAI_SO_LIEU is 1 and the birth-date range only when LOAI_NGAY_SINH is 1, so
            // both flags off means no date restriction at all.
            if (loaiBC == 2)
            {
                if (searchBO.LOAI_SO_LIEU == 1)
                {
                    // Adding 1 to the end date makes the range cover the whole last day; for
                    // toi_ngay 31/12 the bound is "before 01/01", so a dose recorded at 15:00 on
                    // 31/12 still counts.
                    query += " AND k.ngay_tiem >= to_date(:tu_ngay, 'DD/MM/YYYY') AND k.ngay_tiem < to_date(:toi_ngay, 'DD/MM/YYYY') + 1 ";

                }
                if (searchBO.LOAI_NGAY_SINH == 1)
                {
                    query += " AND k.ngay_sinh >= to_date(:tu_ngay_sinh, 'DD/MM/YYYY') AND k.ngay_sinh < to_date(:toi_ngay_sinh, 'DD/MM/YYYY') + 1 ";

                }


            }
            else
            {
                query += " AND k.ngay_tiem >= to_date(:tu_ngay, 'DD/MM/YYYY') AND k.ngay_tiem < to_date(:toi_ngay, 'DD/MM/YYYY') + 1 ";
            }

            // Area filters narrow the subquery by the registered ids on the dose history rows;
            // CAP_ID 4 checks commune, district and province, 3 checks district and province, 2
            // checks province, and any other value adds no area filter.
            if (searchBO.CAP_ID == 4) // Xa
            {
                query += " AND k.XA_DANG_KY_ID = :P_XA_ID1 ";
                param.Add("P_XA_ID1", searchBO.XA_ID);

                query += " AND k.HUYEN_DANG_KY_ID = :P_HUYEN_ID1 ";
                param.Add("P_HUYEN_ID1", searchBO.HUYEN_ID);

                query += " AND k.TINH_DANG_KY_ID = :P_TINH_ID1 ";
                param.Add("P_TINH_ID1", searchBO.TINH_ID);
            }

            else if (searchBO.CAP_ID == 3) //quan huyen
            {
                query += " AND k.HUYEN_DANG_KY_ID = :P_HUYEN_ID1 ";
                param.Add("P_HUYEN_ID1", searchBO.HUYEN_ID);

                query += " AND k.TINH_DANG_KY_ID = :P_TINH_ID1 ";
                param.Add("P_TINH_ID1", searchBO.TINH_ID);

            }
            else if (searchBO.CAP_ID == 2) //tinh
            {
                query += " AND k.TINH_DANG_KY_ID = :P_TINH_ID1 ";
                param.Add("P_TINH_ID1", searchBO.TINH_ID);
            }

            // Closes the subquery as k2; from here on, the filters above only decide which
            // children appear, not which of their doses are returned.
            query += " ) k2 ON k2.doi_tuong_id = d.doi_tuong_2_id ";
            // The outer join brings back every dose of the six antigen ids for each selected
            // child, including doses outside the date range. Registered province, district and
            // commune use inner joins, so a child whose registered ids have no matching row is
            // dropped; current address, hamlets and ethnicity use left joins and may come back
            // null.
            query += @" JOIN lich_su_tiem_khang_nguyen   kn ON kn.doi_tuong_id = d.doi_tuong_2_id
                                        JOIN tinh                        t_dk ON d.tinh_dang_ky_id = t_dk.tinh_id
                                        JOIN huyen                       h2 ON d.huyen_dang_ky_id = h2.huyen_id
                                        JOIN xa                          x2 ON d.xa_dang_ky_id = x2.xa_id
                                        LEFT JOIN tinh                        t ON d.tinh_id = t.tinh_id
                                        LEFT JOIN huyen                       h ON d.huyen_id = h.huyen_id
                                        LEFT JOIN xa                          x ON d.xa_id = x.xa_id
                                        LEFT JOIN thon_ap                     ta ON d.thon_ap_id = ta.thon_ap_id                                        
                                        LEFT JOIN thon_ap                     ta2 ON d.thon_ap_dang_ky_id = ta2.thon_ap_id
                                        LEFT JOIN dan_toc                     dtoc ON d.dan_toc_id = dtoc.dan_toc_id
                                    WHERE
                                        d.is_active = 0 and nvl(d.ngung_theo_doi, 0) <> 1                                        
                                        AND kn.ngay_tiem IS NOT NULL AND kn.khang_nguyen_id IN (5, 290,291,8,176,9)";
            // Both date pairs are always bound, even when the matching filter was not appended
            // above.
            param.Add("TU_NGAY", searchBO.TU_NGAY);
            param.Add("TOI_NGAY", searchBO.TOI_NGAY);

            param.Add("tu_ngay_sinh", searchBO.NGAYSINH_TU_NGAY);
            param.Add("toi_ngay_sinh", searchBO.NGAYSINH_TOI_NGAY);

            param.Add("P_NAM", searchBO.YEAR);

            // A second set of area filters on the outer rows, using separate parameter names from
            // the subquery's P_*1 ones; for CAP_ID 3 and 2 the district and province come from the
            // child record d, while commune level uses the dose rows kn.
            if (searchBO.CAP_ID == 4) //xa
            {
                query += " AND kn.XA_DANG_KY_ID = :P_XA_ID ";
                param.Add("P_XA_ID", searchBO.XA_ID);

                query += " AND kn.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";
                param.Add("P_HUYEN_ID", searchBO.HUYEN_ID);

                query += " AND kn.TINH_DANG_KY_ID = :P_TINH_ID ";
                param.Add("P_TINH_ID", searchBO.TINH_ID);
            }
            else if (searchBO.CAP_ID == 3) //quan huyen
            {
                query += " AND d.HUYEN_DANG_KY_ID = :P_HUYEN_ID ";
                param.Add("P_HUYEN_ID", searchBO.HUYEN_ID);

                query += " AND kn.TINH_DANG_KY_ID = :P_TINH_ID ";
                param.Add("P_TINH_ID", searchBO.TINH_ID);
            }
            else if (searchBO.CAP_ID == 2) // tinh
            {
                query += " AND d.TINH_DANG_KY_ID = :P_TINH_ID ";
                param.Add("P_TINH_ID", searchBO.TINH_ID);
            }

            // Sorting by birth date descending fixes the output order, since LINQ GroupBy emits
            // groups in the order each key first appears, so the youngest children come first.
            query += " order by d.NGAY_SINH DESC";

            var dsAll = new List<SoTiemChungA2KhangNguyenBO>();

            // One row per dose: a child with three matching doses arrives as three rows carrying
            // identical personal and address columns.
            var obj_1 = Query<SoTiemChungA2KhangNguyenBO>(query, param).ToList();

            // The key holds every personal and address column, so each child's dose rows collapse
            // into one group as long as those columns agree across the rows.
            var dsObj = obj_1.GroupBy(x => new { x.DOI_TUONG_ID, x.HO_TEN, x.MA_DOI_TUONG, x.NGAY_SINH, x.GIOI_TINH, x.HO_TEN_ME, x.HO_TEN_BO, x.HO_TEN_NGUOI_BAO_HO, x.DIEN_THOAI_ME, x.DIEN_THOAI_BO, x.DIEN_THOAI_NGUOI_BAO_HO, x.NGUOI_CHAM_SOC, x.DIA_CHI, x.TEN_TINH, x.TEN_HUYEN, x.TEN_XA, x.TEN_THON_AP, x.TEN_DAN_TOC, x.DIA_CHI_DANG_KY, x.TEN_TINH_DANG_KY, x.TEN_HUYEN_DANG_KY, x.TEN_XA_DANG_KY, x.TEN_THON_AP_DANG_KY, x.NGUNG_THEO_DOI });

            foreach (var findOject in dsObj)
            {
                // The output object copies the key fields; all dose date properties start unset
                // and stay so when the child has no matching dose.
                var findGroup = new SoTiemChungA2KhangNguyenBO()
                {

                    DOI_TUONG_ID = findOject.Key.DOI_TUONG_ID,
                    HO_TEN = findOject.Key.HO_TEN,
                    MA_DOI_TUONG = findOject.Key.MA_DOI_TUONG,
                    NGAY_SINH = findOject.Key.NGAY_SINH,
                    GIOI_TINH = findOject.Key.GIOI_TINH,
                    HO_TEN_ME = findOject.Key.HO_TEN_ME,
                    HO_TEN_BO = findOject.Key.HO_TEN_BO,
                    HO_TEN_NGUOI_BAO_HO = findOject.Key.HO_TEN_NGUOI_BAO_HO,
                    DIEN_THOAI_NGUOI_BAO_HO = findOject.Key.DIEN_THOAI_NGUOI_BAO_HO,
                    DIEN_THOAI_ME = findOject.Key.DIEN_THOAI_ME,
                    DIEN_THOAI_BO = findOject.Key.DIEN_THOAI_BO,
                    NGUOI_CHAM_SOC = findOject.Key.NGUOI_CHAM_SOC,
                    DIA_CHI = findOject.Key.DIA_CHI,
                    TEN_TINH = findOject.Key.TEN_TINH,
                    TEN_HUYEN = findOject.Key.TEN_HUYEN,
                    TEN_XA = findOject.Key.TEN_XA,
                    TEN_THON_AP = findOject.Key.TEN_THON_AP,
                    TEN_DAN_TOC = findOject.Key.TEN_DAN_TOC,
                    DIA_CHI_DANG_KY = findOject.Key.DIA_CHI_DANG_KY,
                    TEN_TINH_DANG_KY = findOject.Key.TEN_TINH_DANG_KY,
                    TEN_HUYEN_DANG_KY = findOject.Key.TEN_HUYEN_DANG_KY,
                    TEN_XA_DANG_KY = findOject.Key.TEN_XA_DANG_KY,
                    TEN_THON_AP_DANG_KY = findOject.Key.TEN_THON_AP_DANG_KY,
                    NGUNG_THEO_DOI = findOject.Key.NGUNG_THEO_DOI,

                };
                // Rows in a group keep query order, which the SQL fixes only by birth date, so if
                // a child has two rows with the same antigen id and dose number the one read last
                // overwrites the earlier date.
                foreach (var obj in findOject)
                {
                    // Value is safe here because the SQL keeps only rows whose khang_nguyen_id is
                    // in the IN list, so the id is never null.
                    switch (obj.KHANG_NGUYEN_ID.Value)
                    {

                        // Each case writes a date only for the dose number listed in the subquery
                        // for that id; other dose numbers of the same antigen are read but
                        // ignored, for example antigen 5 with STT 1 sets nothing.
                        case 5:
                            {
                                if (obj.STT == 4)
                                {
                                    findGroup.BACH_HAU_4 = obj.NGAY_TIEM;

                                }
                                break;
                            }
                        case 290:
                            {
                                if (obj.STT == 4)
                                {
                                    findGroup.HO_GA_4 = obj.NGAY_TIEM;
                                }
                                break;
                            }
                        case 291:
                            {
                                if (obj.STT == 4)
                                {
                                    findGroup.UON_VAN_4 = obj.NGAY_TIEM;
                                }
                                break;
                            }
                        // For id 8 only the second dose is kept, matching the subquery condition
                        // stt = 2.
                        case 8:
                            {
                                if (obj.STT == 2)
                                {
                                    findGroup.SOI_2 = obj.NGAY_TIEM;
                                }
                                break;
                            }



                        // For id 176 only the first dose is mapped, into RUBELLA.
                        case 176:
                            {
                                if (obj.STT == 1)
                                {
                                    findGroup.RUBELLA = obj.NGAY_TIEM;
                                }
                                break;
                            }
                        // Id 9 is the only antigen with three tracked doses, each STT value going
                        // to its own property; a STT outside 1 to 3 is skipped.
                        case 9:
                            {
                                if (obj.STT == 1)
                                {
                                    findGroup.VNNB_1 = obj.NGAY_TIEM;
                                }
                                else if (obj.STT == 2)
                                {
                                    findGroup.VNNB_2 = obj.NGAY_TIEM;
                                }
                                else if (obj.STT == 3)
                                {
                                    findGroup.VNNB_3 = obj.NGAY_TIEM;
                                }
                                break;
                            }


                    }
                }
                // Every group adds exactly one entry, so a child whose rows set no property still
                // appears with all dose dates empty.
                dsAll.Add(findGroup);
            }
            // An empty query result gives an empty list, not null.
            return dsAll;
        }


    }

}
