/*
 * Builds and runs one Oracle report query. For a parent facility given by CoSoId, it returns a row
 * for each direct child facility whose is_active is 0, with a count of subjects and counts of
 * vaccination history rows split into dose columns. The query is a chain of WITH blocks: cs_temp
 * lists the direct children, and cs_temp_all maps every facility below a child back to that child.
 * so_dt counts subjects and so_lieu counts dose rows per child, and the final SELECT left joins
 * both onto cs_temp. Flags in the search parameters pick SQL fragments and add the matching Dapper
 * binds, and the second method differs only in gating the birth-date filter on LoaiNgaySinh.
 */
using AutoMapper;
using Business.Business;
using Business.CommonBusiness.BaoCao;
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Z.EntityFramework.Plus;

namespace Business.CommonBusiness
{

    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Returns one KetQuaTiemVGBBO per direct child facility of SearchParam.CoSoId, with
        /// subject and dose counts rolled up from that child and every facility reached below it.
        /// TuNgay and ToiNgay always limit subjects by birth date, in both the subject count and
        /// the dose counts. ThucHienTuNgay and ThucHienToiNgay limit dose rows by vaccination date
        /// only when LoaiSoLieu is 1. LoaiDoiTuong picks whether a dose row is credited to the
        /// facility of the user who created the subject or to the facility recorded on the history
        /// row.
        /// </summary>
        public List<KetQuaTiemVGBBO> GetSoLieuBaoCaoKetQuaTiemVGBCapTinh(GetKetQuaTiemVGBViewBO SearchParam)
        {
            // Any failure, whether a bad date string, an SQL error or a mapping error, is passed
            // on to the caller, so an error is not mistaken for a province with no child
            // facilities.
            try
            {
                /*--load co so tiem chung theo so lieu*/
                DynamicParameters dynamicParameters = new DynamicParameters();
                // cs_temp holds the facilities whose parent is :p_co_so_id, and these are the
                // report rows. cs_temp_all pairs each child with itself, then walks down from its
                // children with CONNECT BY; CONNECT_BY_ROOT keeps the parent of the first step,
                // which is the child in cs_temp, as COSO_ID_CHA. Example: A in cs_temp, B under A,
                // C under B gives (A,A), (B,A), (C,A), so data at C lands in A's row. Oracle
                // applies this WHERE after walking the tree, so a facility with is_active other
                // than 0 is dropped, but its descendants still roll up.
                string query = " WITH cs_temp AS " +
                "                          ( SELECT cs.coso_id , " +
                "                              cs.tencoso, " +
                "                              cs.PHANLOAI, " +
                "                              t.TENTINH, " +
                "                              h.TENHUYEN, " +
                "                              x.TENXA " +
                "                            FROM cosotiemchung cs " +
                "                            LEFT JOIN Tinh t on t.TINH_ID = cs.TINH_ID " +
                "                            LEFT JOIN Huyen h on h.HUYEN_ID = cs.HUYEN_ID " +
                "                            LEFT JOIN Xa x on x.XA_ID = cs.XA_ID " +
                "                            WHERE cs.coso_id_cha = :p_co_so_id " +
                "                            AND cs.is_active = 0 " +
                "                          )," +
                "                        cs_temp_all as ( " +
                "                                    SELECT coso_id, coso_id COSO_ID_CHA, TENTINH, TENHUYEN, TENXA  from cs_temp " +
                "                                        UNION ALL " +
                "                                    SELECT c.coso_id, CONNECT_BY_ROOT c.COSO_ID_CHA COSO_ID_CHA, t.TENTINH, h.TENHUYEN, x.TENXA " +
                "                                         FROM COSOTIEMCHUNG c " +
                "                                             LEFT JOIN Tinh t on t.TINH_ID = c.TINH_ID " +
                "                                             LEFT JOIN Huyen h on h.HUYEN_ID = c.HUYEN_ID " +
                "                                             LEFT JOIN Xa x on x.XA_ID = c.XA_ID " +
                "                                         WHERE c.IS_ACTIVE            = 0 " +
                "                                           CONNECT BY PRIOR c.COSO_ID = c.COSO_ID_CHA " +
                "                                           START WITH c.COSO_ID_CHA  IN " +
                "                                           (SELECT coso_id FROM cs_temp " +
                "                        ))," +
                "                        so_dt AS( " +
                "                            select dt.COSO_ID_CHA, SUM(dt.SO_DOI_TUONG) SO_DOI_TUONG from( " +
                "                            SELECT " +
                "                               count(*) so_doi_tuong, nd.coso_id, cs.COSO_ID_CHA " +
                "                            FROM " +
                "                               doi_tuong_2 dt JOIN DM_NGUOIDUNG nd on nd.DM_NGUOIDUNG_ID=dt.NGUOI_TAO " +
                "                               join cs_temp_all cs on cs.COSO_ID = nd.COSO_ID " +
                "                            WHERE " +
                "                               dt.is_active = 0 " +
                "                            AND trunc(dt.ngay_sinh) between TO_DATE(:p_tu_ngay,'DD/MM/YYYY') AND TO_DATE(:p_den_ngay,'DD/MM/YYYY') " +
                "                            group by  nd.coso_id, cs.COSO_ID_CHA) dt GROUP BY dt.COSO_ID_CHA " +
                "                             )," +
                "                             so_lieu AS " +
                "                             ( " +
                "                             select sl.COSO_ID_CHA, " +
                "                            SUM(sl.vgbss_truoc_24) vgbss_truoc_24 ," +
                "                             SUM(sl.vgbss_sau_24) vgbss_sau_24 ," +
                "                             SUM(sl.bcg) bcg ," +
                "                             SUM(sl.DPT1) DPT1," +
                "                            SUM(sl.DPT2) DPT2," +
                "                            SUM(sl.DPT3) DPT3," +
                "                            SUM(sl.OPV1) OPV1," +
                "                            SUM(sl.OPV2) OPV2," +
                "                            SUM(sl.OPV3) OPV3," +
                "                            SUM(sl.IPV) IPV," +
                "                            SUM(sl.SOI1) SOI1," +
                "                            SUM(sl.RUBELA) RUBELA," +
                "                            SUM(sl.DPT4) DPT4," +
                "                            SUM(sl.VNNB1) VNNB1," +
                "                            SUM(sl.VNNB2) VNNB2," +
                "                            SUM(sl.VNNB3) VNNB3" +
                "                             from( " +
                "                             SELECT ";
                // By this point so_dt is complete: it counts doi_tuong_2 rows per creating user's
                // facility, then sums them per root. The subject count therefore always follows
                // the creator's facility, whatever LoaiDoiTuong is. so_lieu's inner SELECT list
                // starts here, and the column chosen below must be the same expression as the
                // first GROUP BY key appended later, or Oracle rejects the query as not a GROUP BY
                // expression.
                if (SearchParam.LoaiDoiTuong == 1)
                {   //Theo đối tượng thì lấy coso_id của người tạo đối tượng
                    // Needs the nd alias, which only the LoaiDoiTuong == 1 FROM clause below joins
                    // in.
                    query += " nd.coso_id, ";
                }
                else {  //Theo cơ sở tiêm thì lấy trường coso_id ở lịch sử tiêm
                    // ls.CO_SO_ID is also the column the else branch of the FROM clause joins
                    // cs_temp_all on, so the facility credited and the facility used to find the
                    // root are the same.
                    query += " ls.CO_SO_ID as coso_id, ";
                }
                // Each column counts distinct lich_su_tiem_id values of rows matching its CASE;
                // other rows give NULL, which COUNT skips, and DISTINCT stops a row repeated by
                // the joins from counting twice. Example: history rows 10 and 11 with VACXIN_ID 3,
                // dose 1, and row 12 with VACXIN_ID 3, dose 2, give DPT1 = 2 and DPT2 = 1. The
                // first two columns split VACXIN_ID 1 by VGBSS_24H being 0 or 1 and ignore the
                // dose number. A row with any other VGBSS_24H falls in neither. IPV likewise takes
                // any dose of VACXIN_ID 52.
                query += " cs.COSO_ID_CHA," +
                "                                              nvl(COUNT(DISTINCT " +
                "                                                CASE " +
                "                                                WHEN ls.VACXIN_ID = 1 AND ls.VGBSS_24H = 0 THEN ls.lich_su_tiem_id " +
                "                                                ELSE NULL " +
                "                                                END " +
                "                                                ),0) vgbss_truoc_24," +
                "                                                nvl(COUNT(DISTINCT " +
                "                                                        CASE " +
                "                                                            WHEN ls.VACXIN_ID = 1 AND ls.VGBSS_24H = 1 THEN ls.lich_su_tiem_id " +
                "                                                            ELSE NULL " +
                "                                                        END " +
                "                                                ),0) vgbss_sau_24," +
                "                                                nvl(COUNT(DISTINCT " +
                "                                                        CASE " +
                "                                                            WHEN ls.VACXIN_ID = 2 and ls.THU_TU_MUI_TIEM = 1 THEN ls.lich_su_tiem_id " +
                "                                                        ELSE NULL " +
                "                                                    END " +
                "                                                ),0) bcg," +
                "                                                nvl(COUNT(DISTINCT " +
                "                                                        CASE " +
                "                                                            WHEN ls.VACXIN_ID = 3 and ls.THU_TU_MUI_TIEM = 1 THEN ls.lich_su_tiem_id " +
                "                                                        ELSE NULL " +
                "                                                    END " +
                "                                                ),0) DPT1," +
                "                                                nvl(COUNT(DISTINCT " +
                "                                                        CASE " +
                "                                                            WHEN ls.VACXIN_ID = 3 and ls.THU_TU_MUI_TIEM = 2 THEN ls.lich_su_tiem_id " +
                "                                                        ELSE NULL " +
                "                                                    END " +
                "                                                ),0) DPT2," +
                "                                                nvl(COUNT(DISTINCT " +
                "                                                        CASE " +
                "                                                            WHEN ls.VACXIN_ID = 3 and ls.THU_TU_MUI_TIEM = 3 THEN ls.lich_su_tiem_id " +
                "                                                        ELSE NULL " +
                "                                                    END " +
                "                                                ),0) DPT3," +
                "                                                nvl(COUNT(DISTINCT " +
                "                                                        CASE " +
                "                                                            WHEN ls.VACXIN_ID = 4 and ls.THU_TU_MUI_TIEM = 1 THEN ls.lich_su_tiem_id " +
                "                                                        ELSE NULL " +
                "                                                    END " +
                "                                                ),0) OPV1," +
                "                                                nvl(COUNT(DISTINCT " +
                "                                                        CASE " +
                "                                                            WHEN ls.VACXIN_ID = 4 and ls.THU_TU_MUI_TIEM = 2 THEN ls.lich_su_tiem_id " +
                "                                                        ELSE NULL " +
                "                                                    END " +
                "                                                ),0) OPV2," +
                "                                                nvl(COUNT(DISTINCT " +
                "                                                        CASE " +
                "                                                            WHEN ls.VACXIN_ID = 4 and ls.THU_TU_MUI_TIEM = 3 THEN ls.lich_su_tiem_id " +
                "                                                        ELSE NULL " +
                "                                                    END " +
                "                                                ),0) OPV3," +
                "                                                nvl(COUNT(DISTINCT " +
                "                                                        CASE " +
                "                                                            WHEN ls.VACXIN_ID = 52 THEN ls.lich_su_tiem_id " +
                "                                                        ELSE NULL " +
                "                                                    END " +
                "                                                ),0) IPV," +
                "                                                nvl(COUNT(DISTINCT " +
                "                                                        CASE " +
                "                                                            WHEN ls.VACXIN_ID = 6 and ls.THU_TU_MUI_TIEM = 1 THEN ls.lich_su_tiem_id " +
                "                                                        ELSE NULL " +
                "                                                    END " +
                "                                                ),0) SOI1," +
                "                                                nvl(COUNT(DISTINCT " +
                "                                                        CASE " +
                "                                                            WHEN ls.VACXIN_ID = 10 and ls.THU_TU_MUI_TIEM = 1 THEN ls.lich_su_tiem_id " +
                "                                                        ELSE NULL " +
                "                                                    END " +
                "                                                ),0) RUBELA," +
                "                                                nvl(COUNT(DISTINCT " +
                "                                                        CASE " +
                "                                                            WHEN ls.VACXIN_ID = 5 and ls.THU_TU_MUI_TIEM = 4 THEN ls.lich_su_tiem_id " +
                "                                                        ELSE NULL " +
                "                                                    END " +
                "                                                ),0) DPT4," +
                "                                                nvl(COUNT(DISTINCT " +
                "                                                        CASE " +
                "                                                            WHEN ls.VACXIN_ID = 7 and ls.THU_TU_MUI_TIEM = 1 THEN ls.lich_su_tiem_id " +
                "                                                        ELSE NULL " +
                "                                                    END " +
                "                                                ),0) VNNB1," +
                "                                                nvl(COUNT(DISTINCT " +
                "                                                        CASE " +
                "                                                            WHEN ls.VACXIN_ID = 7 and ls.THU_TU_MUI_TIEM = 2 THEN ls.lich_su_tiem_id " +
                "                                                        ELSE NULL " +
                "                                                    END " +
                "                                                ),0) VNNB2," +
                "                                                nvl(COUNT(DISTINCT " +
                "                                                        CASE " +
                "                                                            WHEN ls.VACXIN_ID = 7 and ls.THU_TU_MUI_TIEM = 3 THEN ls.lich_su_tiem_id " +
                "                                                        ELSE NULL " +
                "                                                    END " +
                "                                                ),0) VNNB3" +
                "                            FROM ";
                // The two FROM clauses decide which root a dose row counts under. Example: take a
                // subject created by a user at facility B under root A and vaccinated at facility
                // D under root E. It adds to A's columns when LoaiDoiTuong is 1 and to E's
                // otherwise. All joins are inner, so a row whose facility is not in cs_temp_all
                // drops out of the counts.
                if (SearchParam.LoaiDoiTuong == 1)
                {   //Loai hien thị theo đối tượng thì inner joint với bảng đối tượng bên sổ sức khỏe để lọc ra theo đối tượng 
                    // History is reached through the subject, so every history row of a subject
                    // created inside the tree is counted, wherever ls.CO_SO_ID points.
                    query += " doi_tuong_2 dt JOIN DM_NGUOIDUNG nd on nd.DM_NGUOIDUNG_ID=dt.NGUOI_TAO " +
                              "                               join cs_temp_all cs on cs.COSO_ID = nd.COSO_ID " +
                              "                               join LICH_SU_TIEM_2 ls on dt.DOI_TUONG_2_ID=ls.DOI_TUONG_ID " +
                              "  " +
                      "                      ";
                }
                else
                { //Loại hiển thị theo cơ sở tiêm thì lấy theo lịch sử 
                    // DM_NGUOIDUNG is not joined here, which is why this mode must select and
                    // group on ls.CO_SO_ID rather than nd.coso_id.
                    query += "  doi_tuong_2 dt " +
                              "                               join LICH_SU_TIEM_2 ls on dt.DOI_TUONG_2_ID=ls.DOI_TUONG_ID " +
                              "                               join cs_temp_all cs on cs.COSO_ID = ls.CO_SO_ID " +
                        "                         ";
                }
                // This WHERE belongs to so_lieu's inner query and repeats so_dt's birth-date
                // window. trunc drops the time of day, so a subject born in the afternoon of the
                // last day still falls inside. BETWEEN includes both end days. TO_DATE with
                // 'DD/MM/YYYY' expects day, month and four-digit year separated by slashes;
                // another layout makes Oracle raise a conversion error.
                query += "   WHERE " +
                 "                               dt.is_active = 0 and ls.IS_ACTIVE=0 " +
                 "                            AND trunc(dt.ngay_sinh) between TO_DATE(:p_tu_ngay,'DD/MM/YYYY') AND TO_DATE(:p_den_ngay,'DD/MM/YYYY')";
                // These names have no colon, and Dapper binds them to the :name placeholders in
                // the SQL. Every placeholder in the final text needs a matching Add, or Oracle
                // raises a missing-bind error.
                dynamicParameters.Add("p_co_so_id", SearchParam.CoSoId);
                // :p_tu_ngay and :p_den_ngay each appear twice in the text, once in so_dt and once
                // in so_lieu. These single Adds serve both, so the subject count and the dose
                // counts share one birth-date window.
                dynamicParameters.Add("p_tu_ngay", SearchParam.TuNgay);
                dynamicParameters.Add("p_den_ngay", SearchParam.ToiNgay);
                // LoaiSoLieu == 1 narrows only so_lieu, by the vaccination date on the history
                // row; so_dt has no such filter, so so_doi_tuong does not change with it. For any
                // other value, neither the :p_tu_ngay3 text nor its binds are added, which keeps
                // placeholders and Adds in step.
                if (SearchParam.LoaiSoLieu == 1)
                {   //loại số liệu nhập thì lấy theo ngày thực hiện 
                    // The 3 suffix keeps these placeholders apart from the birth-date pair, which
                    // carry different values.
                    query += " AND trunc(ls.NGAY_TIEM)between TO_DATE(:p_tu_ngay3,'DD/MM/YYYY') AND TO_DATE(:p_den_ngay3,'DD/MM/YYYY') ";
                    dynamicParameters.Add("p_tu_ngay3", SearchParam.ThucHienTuNgay);
                    dynamicParameters.Add("p_den_ngay3", SearchParam.ThucHienToiNgay);
                }
                //hiển thị theo đối tượng thì lấy co sở id của người tạo đối tượng
                if (SearchParam.LoaiDoiTuong == 1)
                {
                    // Closes so_lieu's inner query, grouped per crediting facility and root, and
                    // then sums those rows per root. Example: if facility A has DPT1 = 4 and
                    // facility B under root A has DPT1 = 3, so_lieu gives A a DPT1 of 7. The first
                    // key must match the nd.coso_id column selected for this mode.
                    query += " group by nd.coso_id, cs.COSO_ID_CHA) sl GROUP BY sl.COSO_ID_CHA ";
                }
                else { // hiển thị theo lịch sử tiêm thì lấy co so id ở lịch sử tiêm
                    // Matches the ls.CO_SO_ID column selected above for this mode.
                    query += " group by ls.CO_SO_ID, cs.COSO_ID_CHA) sl GROUP BY sl.COSO_ID_CHA ";
                }
                // Rows come from cs_temp, so a direct child appears even with no subjects or
                // doses. For such a child the left joins leave so_doi_tuong and the dose columns
                // NULL, not 0. COSO_ID_CHA in so_dt and so_lieu already holds the root child's id,
                // which is why both join on cs.coso_id. Ordering by PHANLOAI, then NLSSORT with
                // the Vietnamese collation, sorts names in Vietnamese alphabetical order rather
                // than by raw character codes.
                query += "   " +
                "                             ) " +
                "                             SELECT cs.tencoso TEN_DIA_PHUONG, d.so_doi_tuong, cs.TENTINH, " +
                "                                  cs.TENHUYEN, cs.TENXA, cs.coso_id," +
                "                                  sl.vgbss_truoc_24," +
                "                                  sl.vgbss_sau_24," +
                "                                  sl.bcg," +
                "                                  sl.DPT1," +
                "                                  sl.DPT2," +
                "                                  sl.DPT3," +
                "                                  sl.OPV1," +
                "                                  sl.OPV2," +
                "                                  sl.OPV3," +
                "                                  sl.IPV," +
                "                                  sl.SOI1," +
                "                                  sl.RUBELA," +
                "                                  sl.DPT4," +
                "                                  sl.VNNB1," +
                "                                  sl.VNNB2," +
                "                                  sl.VNNB3 " +
                "                             FROM cs_temp cs   " +
                "                             left join so_dt d on d.COSO_ID_CHA = cs.coso_id " +
                "                            LEFT JOIN so_lieu sl ON sl.COSO_ID_CHA = cs.coso_id" +
                "                            order by cs.PHANLOAI, NLSSORT(cs.tencoso, 'NLS_SORT=vietnamese')";

                // Result columns carry the aliases of the final SELECT, such as TEN_DIA_PHUONG and
                // vgbss_truoc_24. Renaming an alias changes the column name handed to the mapping
                // into KetQuaTiemVGBBO.
                return Query<KetQuaTiemVGBBO>(query, dynamicParameters, null, true, null, CommandType.Text).ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the same report as GetSoLieuBaoCaoKetQuaTiemVGBCapTinh, with one difference: the
        /// TuNgay–ToiNgay birth-date window applies only when LoaiNgaySinh is 1, and then to both
        /// so_dt and so_lieu. For any other LoaiNgaySinh, so_doi_tuong counts every subject with
        /// is_active 0 under each child. The dose counts are then limited only by the
        /// vaccination-date window, when LoaiSoLieu is 1.
        /// </summary>
        public List<KetQuaTiemVGBBO> GetSoLieuBaoCaoKetQuaTiemVGBCapTinhThemNgaySinh(GetKetQuaTiemVGBViewBO SearchParam)
        {
            // Any failure is passed on to the caller.
            try
            {
                /*--load co so tiem chung theo so lieu*/
                DynamicParameters dynamicParameters = new DynamicParameters();
                // The blocks up to so_dt's WHERE match the other method: cs_temp lists the
                // children of :p_co_so_id, and cs_temp_all maps each facility below them to its
                // child through CONNECT_BY_ROOT. The text stops after dt.is_active = 0 so the
                // birth-date condition can be appended or left out.
                string query = " WITH cs_temp AS " +
                "                          ( SELECT cs.coso_id , " +
                "                              cs.tencoso, " +
                "                              cs.PHANLOAI, " +
                "                              t.TENTINH, " +
                "                              h.TENHUYEN, " +
                "                              x.TENXA " +
                "                            FROM cosotiemchung cs " +
                "                            LEFT JOIN Tinh t on t.TINH_ID = cs.TINH_ID " +
                "                            LEFT JOIN Huyen h on h.HUYEN_ID = cs.HUYEN_ID " +
                "                            LEFT JOIN Xa x on x.XA_ID = cs.XA_ID " +
                "                            WHERE cs.coso_id_cha = :p_co_so_id " +
                "                            AND cs.is_active = 0 " +
                "                          )," +
                "                        cs_temp_all as ( " +
                "                                    SELECT coso_id, coso_id COSO_ID_CHA, TENTINH, TENHUYEN, TENXA  from cs_temp " +
                "                                        UNION ALL " +
                "                                    SELECT c.coso_id, CONNECT_BY_ROOT c.COSO_ID_CHA COSO_ID_CHA, t.TENTINH, h.TENHUYEN, x.TENXA " +
                "                                         FROM COSOTIEMCHUNG c " +
                "                                             LEFT JOIN Tinh t on t.TINH_ID = c.TINH_ID " +
                "                                             LEFT JOIN Huyen h on h.HUYEN_ID = c.HUYEN_ID " +
                "                                             LEFT JOIN Xa x on x.XA_ID = c.XA_ID " +
                "                                         WHERE c.IS_ACTIVE            = 0 " +
                "                                           CONNECT BY PRIOR c.COSO_ID = c.COSO_ID_CHA " +
                "                                           START WITH c.COSO_ID_CHA  IN " +
                "                                           (SELECT coso_id FROM cs_temp " +
                "                        ))," +
                "                        so_dt AS( " +
                "                            select dt.COSO_ID_CHA, SUM(dt.SO_DOI_TUONG) SO_DOI_TUONG from( " +
                "                            SELECT " +
                "                               count(*) so_doi_tuong, nd.coso_id, cs.COSO_ID_CHA " +
                "                            FROM " +
                "                               doi_tuong_2 dt JOIN DM_NGUOIDUNG nd on nd.DM_NGUOIDUNG_ID=dt.NGUOI_TAO " +
                "                               join cs_temp_all cs on cs.COSO_ID = nd.COSO_ID " +
                "                            WHERE " +
                "                               dt.is_active = 0 " +
                "                             ";
                // When LoaiNgaySinh is not 1, no :p_tu_ngay placeholder enters so_dt. This matches
                // the birth-date binds, which are added only under the same condition further
                // down.
                if (SearchParam.LoaiNgaySinh == 1) {    //LOẠI ngày sinh theo đối tượng lúc nhập mới lọc theo nãy sinh đối tượng, còn theo ngày sinh lịch sử thì không ảnh hưởng 
                    query += "  AND trunc(dt.ngay_sinh) between TO_DATE(:p_tu_ngay,'DD/MM/YYYY') AND TO_DATE(:p_den_ngay,'DD/MM/YYYY') ";
                }
                // Closes so_dt with a two-level count: subjects per creating user's facility and
                // root, then summed per root. so_lieu's inner SELECT list starts after it.
                query += "  group by  nd.coso_id, cs.COSO_ID_CHA) dt GROUP BY dt.COSO_ID_CHA " +
                "                             )," +
                "                             so_lieu AS " +
                "                             ( " +
                "                             select sl.COSO_ID_CHA, " +
                "                            SUM(sl.vgbss_truoc_24) vgbss_truoc_24 ," +
                "                             SUM(sl.vgbss_sau_24) vgbss_sau_24 ," +
                "                             SUM(sl.bcg) bcg ," +
                "                             SUM(sl.DPT1) DPT1," +
                "                            SUM(sl.DPT2) DPT2," +
                "                            SUM(sl.DPT3) DPT3," +
                "                            SUM(sl.OPV1) OPV1," +
                "                            SUM(sl.OPV2) OPV2," +
                "                            SUM(sl.OPV3) OPV3," +
                "                            SUM(sl.IPV) IPV," +
                "                            SUM(sl.SOI1) SOI1," +
                "                            SUM(sl.RUBELA) RUBELA," +
                "                            SUM(sl.DPT4) DPT4," +
                "                            SUM(sl.VNNB1) VNNB1," +
                "                            SUM(sl.VNNB2) VNNB2," +
                "                            SUM(sl.VNNB3) VNNB3" +
                "                             from( " +
                "                             SELECT ";
                // As in the other method, this column and the first GROUP BY key appended later
                // must be the same expression.
                if (SearchParam.LoaiDoiTuong == 1)
                {   //Theo đối tượng thì lấy coso_id của người tạo đối tượng
                    query += " nd.coso_id, ";
                }
                else
                {  //Theo cơ sở tiêm thì lấy trường coso_id ở lịch sử tiêm
                    query += " ls.CO_SO_ID as coso_id, ";
                }
                // Same dose columns as the other method: distinct lich_su_tiem_id per matching
                // VACXIN_ID and THU_TU_MUI_TIEM, with the CASE giving NULL for rows outside a
                // column so COUNT skips them.
                query += " cs.COSO_ID_CHA," +
                "                                              nvl(COUNT(DISTINCT " +
                "                                                CASE " +
                "                                                WHEN ls.VACXIN_ID = 1 AND ls.VGBSS_24H = 0 THEN ls.lich_su_tiem_id " +
                "                                                ELSE NULL " +
                "                                                END " +
                "                                                ),0) vgbss_truoc_24," +
                "                                                nvl(COUNT(DISTINCT " +
                "                                                        CASE " +
                "                                                            WHEN ls.VACXIN_ID = 1 AND ls.VGBSS_24H = 1 THEN ls.lich_su_tiem_id " +
                "                                                            ELSE NULL " +
                "                                                        END " +
                "                                                ),0) vgbss_sau_24," +
                "                                                nvl(COUNT(DISTINCT " +
                "                                                        CASE " +
                "                                                            WHEN ls.VACXIN_ID = 2 and ls.THU_TU_MUI_TIEM = 1 THEN ls.lich_su_tiem_id " +
                "                                                        ELSE NULL " +
                "                                                    END " +
                "                                                ),0) bcg," +
                "                                                nvl(COUNT(DISTINCT " +
                "                                                        CASE " +
                "                                                            WHEN ls.VACXIN_ID = 3 and ls.THU_TU_MUI_TIEM = 1 THEN ls.lich_su_tiem_id " +
                "                                                        ELSE NULL " +
                "                                                    END " +
                "                                                ),0) DPT1," +
                "                                                nvl(COUNT(DISTINCT " +
                "                                                        CASE " +
                "                                                            WHEN ls.VACXIN_ID = 3 and ls.THU_TU_MUI_TIEM = 2 THEN ls.lich_su_tiem_id " +
                "                                                        ELSE NULL " +
                "                                                    END " +
                "                                                ),0) DPT2," +
                "                                                nvl(COUNT(DISTINCT " +
                "                                                        CASE " +
                "                                                            WHEN ls.VACXIN_ID = 3 and ls.THU_TU_MUI_TIEM = 3 THEN ls.lich_su_tiem_id " +
                "                                                        ELSE NULL " +
                "                                                    END " +
                "                                                ),0) DPT3," +
                "                                                nvl(COUNT(DISTINCT " +
                "                                                        CASE " +
                "                                                            WHEN ls.VACXIN_ID = 4 and ls.THU_TU_MUI_TIEM = 1 THEN ls.lich_su_tiem_id " +
                "                                                        ELSE NULL " +
                "                                                    END " +
                "                                                ),0) OPV1," +
                "                                                nvl(COUNT(DISTINCT " +
                "                                                        CASE " +
                "                                                            WHEN ls.VACXIN_ID = 4 and ls.THU_TU_MUI_TIEM = 2 THEN ls.lich_su_tiem_id " +
                "                                                        ELSE NULL " +
                "                                                    END " +
                "                                                ),0) OPV2," +
                "                                                nvl(COUNT(DISTINCT " +
                "                                                        CASE " +
                "                                                            WHEN ls.VACXIN_ID = 4 and ls.THU_TU_MUI_TIEM = 3 THEN ls.lich_su_tiem_id " +
                "                                                        ELSE NULL " +
                "                                                    END " +
                "                                                ),0) OPV3," +
                "                                                nvl(COUNT(DISTINCT " +
                "                                                        CASE " +
                "                                                            WHEN ls.VACXIN_ID = 52 THEN ls.lich_su_tiem_id " +
                "                                                        ELSE NULL " +
                "                                                    END " +
                "                                                ),0) IPV," +
                "                                                nvl(COUNT(DISTINCT " +
                "                                                        CASE " +
                "                                                            WHEN ls.VACXIN_ID = 6 and ls.THU_TU_MUI_TIEM = 1 THEN ls.lich_su_tiem_id " +
                "                                                        ELSE NULL " +
                "                                                    END " +
                "                                                ),0) SOI1," +
                "                                                nvl(COUNT(DISTINCT " +
                "                                                        CASE " +
                "                                                            WHEN ls.VACXIN_ID = 10 and ls.THU_TU_MUI_TIEM = 1 THEN ls.lich_su_tiem_id " +
                "                                                        ELSE NULL " +
                "                                                    END " +
                "                                                ),0) RUBELA," +
                "                                                nvl(COUNT(DISTINCT " +
                "                                                        CASE " +
                "                                                            WHEN ls.VACXIN_ID = 5 and ls.THU_TU_MUI_TIEM = 4 THEN ls.lich_su_tiem_id " +
                "                                                        ELSE NULL " +
                "                                                    END " +
                "                                                ),0) DPT4," +
                "                                                nvl(COUNT(DISTINCT " +
                "                                                        CASE " +
                "                                                            WHEN ls.VACXIN_ID = 7 and ls.THU_TU_MUI_TIEM = 1 THEN ls.lich_su_tiem_id " +
                "                                                        ELSE NULL " +
                "                                                    END " +
                "                                                ),0) VNNB1," +
                "                                                nvl(COUNT(DISTINCT " +
                "                                                        CASE " +
                "                                                            WHEN ls.VACXIN_ID = 7 and ls.THU_TU_MUI_TIEM = 2 THEN ls.lich_su_tiem_id " +
                "                                                        ELSE NULL " +
                "                                                    END " +
                "                                                ),0) VNNB2," +
                "                                                nvl(COUNT(DISTINCT " +
                "                                                        CASE " +
                "                                                            WHEN ls.VACXIN_ID = 7 and ls.THU_TU_MUI_TIEM = 3 THEN ls.lich_su_tiem_id " +
                "                                                        ELSE NULL " +
                "                                                    END " +
                "                                                ),0) VNNB3" +
                "                            FROM ";
                // Mode 1 reaches history through the subject's creator and credits the creator's
                // facility. The else branch credits the facility on the history row and does not
                // join DM_NGUOIDUNG.
                if (SearchParam.LoaiDoiTuong == 1)
                {   //Loai hien thị theo đối tượng thì inner joint với bảng đối tượng bên sổ sức khỏe để lọc ra theo đối tượng 
                    query += " doi_tuong_2 dt JOIN DM_NGUOIDUNG nd on nd.DM_NGUOIDUNG_ID=dt.NGUOI_TAO " +
                              "                               join cs_temp_all cs on cs.COSO_ID = nd.COSO_ID " +
                              "                               join LICH_SU_TIEM_2 ls on dt.DOI_TUONG_2_ID=ls.DOI_TUONG_ID " +
                              "  " +
                      "                      ";
                }
                else
                { //Loại hiển thị theo cơ sở tiêm thì lấy theo lịch sử 
                    // Because nd is absent in this branch, the selected column and the GROUP BY
                    // key for this mode use ls.CO_SO_ID.
                    query += "  doi_tuong_2 dt " +
                              "                               join LICH_SU_TIEM_2 ls on dt.DOI_TUONG_2_ID=ls.DOI_TUONG_ID " +
                              "                               join cs_temp_all cs on cs.COSO_ID = ls.CO_SO_ID " +
                        "                         ";
                }
                // The WHERE always starts with the two is_active conditions, so each optional
                // condition below can be appended with a leading AND.
                query += "   WHERE " +
                 "                               dt.is_active = 0 and ls.IS_ACTIVE=0 " +
                 "                           ";
                // These Adds cover both :p_tu_ngay occurrences, the one in so_dt and this one,
                // because both are gated by LoaiNgaySinh == 1. Changing the condition on only one
                // of them puts the text and the binds out of step.
                if (SearchParam.LoaiNgaySinh == 1)
                {
                    query += "  AND trunc(dt.ngay_sinh) between TO_DATE(:p_tu_ngay,'DD/MM/YYYY') AND TO_DATE(:p_den_ngay,'DD/MM/YYYY') ";
                    dynamicParameters.Add("p_tu_ngay", SearchParam.TuNgay);
                    dynamicParameters.Add("p_den_ngay", SearchParam.ToiNgay);
                }
                // Added whatever the flags are, because cs_temp always contains :p_co_so_id.
                dynamicParameters.Add("p_co_so_id", SearchParam.CoSoId);
                // The vaccination-date window narrows dose rows only; so_doi_tuong is unaffected.
                // For other values of LoaiSoLieu, neither the text nor the two binds are added.
                if (SearchParam.LoaiSoLieu == 1)
                {   
                    query += " AND trunc(ls.NGAY_TIEM)between TO_DATE(:p_tu_ngay3,'DD/MM/YYYY') AND TO_DATE(:p_den_ngay3,'DD/MM/YYYY') ";
                    dynamicParameters.Add("p_tu_ngay3", SearchParam.ThucHienTuNgay);
                    dynamicParameters.Add("p_den_ngay3", SearchParam.ThucHienToiNgay);
                }
                //hiển thị theo đối tượng thì lấy co sở id của người tạo đối tượng
                if (SearchParam.LoaiDoiTuong == 1)
                {
                    // Closes so_lieu's inner query per crediting facility and root, then sums per
                    // root, as in the other method.
                    query += " group by nd.coso_id, cs.COSO_ID_CHA) sl GROUP BY sl.COSO_ID_CHA ";
                }
                else
                { // hiển thị theo lịch sử tiêm thì lấy co so id ở lịch sử tiêm
                    // Matches the ls.CO_SO_ID column selected above for this mode.
                    query += " group by ls.CO_SO_ID, cs.COSO_ID_CHA) sl GROUP BY sl.COSO_ID_CHA ";
                }
                // Same final SELECT as the other method: one row per direct child, NULL counts
                // where a child has no matching data, and rows ordered by PHANLOAI and then by
                // Vietnamese name order.
                query += "   " +
                "                             ) " +
                "                             SELECT cs.tencoso TEN_DIA_PHUONG, d.so_doi_tuong, cs.TENTINH, " +
                "                                  cs.TENHUYEN, cs.TENXA, cs.coso_id," +
                "                                  sl.vgbss_truoc_24," +
                "                                  sl.vgbss_sau_24," +
                "                                  sl.bcg," +
                "                                  sl.DPT1," +
                "                                  sl.DPT2," +
                "                                  sl.DPT3," +
                "                                  sl.OPV1," +
                "                                  sl.OPV2," +
                "                                  sl.OPV3," +
                "                                  sl.IPV," +
                "                                  sl.SOI1," +
                "                                  sl.RUBELA," +
                "                                  sl.DPT4," +
                "                                  sl.VNNB1," +
                "                                  sl.VNNB2," +
                "                                  sl.VNNB3 " +
                "                             FROM cs_temp cs   " +
                "                             left join so_dt d on d.COSO_ID_CHA = cs.coso_id " +
                "                            LEFT JOIN so_lieu sl ON sl.COSO_ID_CHA = cs.coso_id" +
                "                            order by cs.PHANLOAI, NLSSORT(cs.tencoso, 'NLS_SORT=vietnamese')";

                // Runs the text with the binds collected above. Which Adds are present depends on
                // LoaiNgaySinh and LoaiSoLieu, and the same flags decide which placeholders the
                // text holds.
                return Query<KetQuaTiemVGBBO>(query, dynamicParameters, null, true, null, CommandType.Text).ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
