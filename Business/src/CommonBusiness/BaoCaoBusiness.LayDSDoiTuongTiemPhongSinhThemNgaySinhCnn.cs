/*
 * Builds a child vaccination roster report: one Oracle query selects the recorded, active shots of
 * children tied to a chosen set of vaccination facilities, and the rows are folded into one record
 * per child with a date column per vaccine dose. The SQL is assembled in stages that share one
 * string and one DynamicParameters bag. First a cs_temp facility set is chosen by the search
 * scope, then a lstiem block applies the birth-date and injection-date filters, and an outer
 * select joins lstiem back to fetch the children's full histories. The rows come through the
 * inherited Query helper, are grouped by child in memory, and each group is mapped onto the report
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Business.Business;
using Model;
using Model.TCMR;
using Business.CommonBusiness.BaoCao;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using Oracle.ManagedDataAccess.Client;
using System.Data;
using Dapper;

namespace Business.CommonBusiness
{
	public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
	{
			
	    /// <summary>
	    /// Returns one DSTRETIEMCHUNGTAIBENHVIEN per child. The facility scope comes from XaId,
	    /// PhanLoai, HuyenId, TinhId, VungMienId and CoSoId, the date filters come from
	    /// LoaiNgaySinh and LoaiSoLieu, and LoaiDoiTuong picks how a child is tied to a facility.
	    /// </summary>
	    public List<DSTRETIEMCHUNGTAIBENHVIEN> LayDSDoiTuongTiemPhongSinhThemNgaySinh(TCMR_TYPE cnn, BaoCao.GetKetQuaTiemVGBViewBO SearchParam)
	    {

	        // These ids are compared with VACXIN_ID in the mapping loop; a shot whose vaccine id
	        // matches none of them is read from the database but leaves no trace in the result.
	        const int vgbId = 1;
	        const int bcgId = 2;
	        const int dptId = 3;
	        const int opvId = 4;
	        const int ipvId = 52;
	        const int intestonId = 6;
	        const int rubelaId = 10;
	        const int vnnbId = 7;
	        try
	        {

	            // A parameter is added only in the branch that puts its bind variable into the
	            // SQL, so each :name in the final text gets exactly one value.
	            var param = new DynamicParameters();
	            var q2 = "";
	            // The checks run in order, so a commune id or PhanLoai 2 wins over a district id,
	            // which wins over a province id; this branch limits cs_temp to the single facility
	            // CoSoId.
	            if (SearchParam.XaId > 0 || SearchParam.PhanLoai == 2)
	            {
	                q2 = @" WITH cs_temp AS 
                            (  SELECT 
                              cs.coso_id ,
                              cs.tencoso,
                              cs.PHANLOAI,
                              t.TENTINH,
                              h.TENHUYEN,
                              x.TENXA
                            FROM cosotiemchung cs
                            LEFT JOIN Tinh t on t.TINH_ID = cs.TINH_ID
                            LEFT JOIN Huyen h on h.HUYEN_ID = cs.HUYEN_ID
                            LEFT JOIN Xa x on x.XA_ID = cs.XA_ID
                            WHERE cs.coso_id = :p_co_so_id
                            AND cs.is_active = 0 ) ";
	                param.Add("p_co_so_id", SearchParam.CoSoId);
	            }
	            else if (SearchParam.HuyenId > 0)
	            {
	                // District scope: cs_temp holds only the direct children of CoSoId, neither
	                // the facility itself nor its grandchildren.
	                q2 = @" WITH cs_temp AS 
                            ( SELECT cs.coso_id ,
                              cs.tencoso,
                              cs.PHANLOAI,
                              t.TENTINH,
                              h.TENHUYEN,
                              x.TENXA
                            FROM cosotiemchung cs
                            LEFT JOIN Tinh t on t.TINH_ID = cs.TINH_ID
                            LEFT JOIN Huyen h on h.HUYEN_ID = cs.HUYEN_ID
                            LEFT JOIN Xa x on x.XA_ID = cs.XA_ID
                            WHERE cs.coso_id_cha = :p_co_so_id
                            AND cs.is_active = 0 )
                        ";
	                param.Add("p_co_so_id", SearchParam.CoSoId);
	            }
	            else if (SearchParam.TinhId > 0)
	            {
	                // Province scope: cs_temp_a holds the direct children of CoSoId, and cs_temp
	                // adds every descendant reached by walking COSO_ID_CHA downward from them.
	                // Oracle applies the WHERE after the CONNECT BY walk, so an inactive facility
	                // is dropped while its active descendants are still reached.
	                q2 = @" WITH cs_temp_a AS 
                          ( SELECT cs.coso_id ,
                              cs.tencoso,
                              cs.PHANLOAI,
                              t.TENTINH,
                              h.TENHUYEN,
                              x.TENXA
                            FROM cosotiemchung cs
                            LEFT JOIN Tinh t on t.TINH_ID = cs.TINH_ID
                            LEFT JOIN Huyen h on h.HUYEN_ID = cs.HUYEN_ID
                            LEFT JOIN Xa x on x.XA_ID = cs.XA_ID
                            WHERE cs.coso_id_cha = :p_co_so_id
                            AND cs.is_active = 0 
                          ),
                        cs_temp as (
                                    SELECT coso_id, coso_id COSO_ID_CHA, TENTINH, TENHUYEN, TENXA  from cs_temp_a
                                        UNION ALL
                                    SELECT c.coso_id, c.COSO_ID_CHA, t.TENTINH, h.TENHUYEN, x.TENXA
                                         FROM COSOTIEMCHUNG c
                                             LEFT JOIN Tinh t on t.TINH_ID = c.TINH_ID
                                             LEFT JOIN Huyen h on h.HUYEN_ID = c.HUYEN_ID
                                             LEFT JOIN Xa x on x.XA_ID = c.XA_ID
                                         WHERE c.IS_ACTIVE            = 0
                                           CONNECT BY PRIOR c.COSO_ID = c.COSO_ID_CHA
                                           START WITH c.COSO_ID_CHA  IN
                                           (SELECT coso_id FROM cs_temp_a
                        ))
                        ";
	                param.Add("p_co_so_id", SearchParam.CoSoId);
	            }
	            else
	            {

	                // National scope: starts from every active facility with hinhthuc 2, does not
	                // use CoSoId, and, like the province branch, later adds all their descendants.
	                q2 = @" WITH cs_temp_a AS (SELECT cs.coso_id,
                             cs.tencoso,
                             cs.PHANLOAI,
                             cs.TINH_ID,
                             t.TENTINH,
                             h.TENHUYEN,
                             x.TENXA
                           FROM cosotiemchung cs
                           LEFT JOIN Tinh t on t.TINH_ID = cs.TINH_ID
                           LEFT JOIN Huyen h on h.HUYEN_ID = cs.HUYEN_ID
                           LEFT JOIN Xa x on x.XA_ID = cs.XA_ID
                           WHERE  cs.hinhthuc = 2
                           AND cs.is_active = 0 ";

	                // Optional region filter. Its text lands inside cs_temp_a because the CTE is
	                // only closed by the next statement, so this append must stay ahead of it.
	                if (SearchParam.VungMienId > 0)
	                {
	                    q2 = q2 + " AND cs.vung_mien_id =:p_vung_mien_id";
	                    param.Add("p_vung_mien_id", SearchParam.VungMienId);
	                }
	                // Closes cs_temp_a and defines cs_temp as those facilities plus their
	                // descendants. The WITH list is left open here, which the leading comma of the
	                // lstiem block depends on.
	                q2 = q2 + " ), cs_temp AS (" +
	                         @" 
                                    SELECT coso_id,
                                        tinh_id  , TENTINH, TENHUYEN, TENXA
                                        from cs_temp_a
                                        UNION ALL
                                     SELECT c.coso_id, c.tinh_id, t.TENTINH, h.TENHUYEN, x.TENXA
                                         FROM COSOTIEMCHUNG c
                                             LEFT JOIN Tinh t on t.TINH_ID = c.TINH_ID
                                             LEFT JOIN Huyen h on h.HUYEN_ID = c.HUYEN_ID
                                             LEFT JOIN Xa x on x.XA_ID = c.XA_ID
                                         WHERE c.IS_ACTIVE            = 0 
                                           CONNECT BY PRIOR c.COSO_ID = c.COSO_ID_CHA
                                           START WITH c.COSO_ID_CHA  IN
                                           (SELECT coso_id FROM cs_temp_a )
                                )";

	            }

	            // lay full lich su tiem vaccine 

	            q2 = q2 + @" 
                  , lstiem as (
                  SELECT 
                  dt.DOI_TUONG_2_ID as DOI_TUONG_ID,
                  dt.MA_DOI_TUONG,
                  dt.HO_TEN,
                  dt.NGAY_SINH,
                  dt.GIOI_TINH,
                  (
                  CASE
                    WHEN dt.nguoi_cham_soc = 1
                    THEN dt.ten_me
                    WHEN dt.nguoi_cham_soc = 2
                    THEN dt.ten_bo
                    ELSE dt.ten_nguoi_bao_ho
                  END) AS HO_TEN_BO_ME,
                  t.TENTINH as TEN_TINH,
                  h.TENHUYEN as TEN_HUYEN,
                  x.TENXA as TEN_XA,
                  ta.TEN_THON_AP,
                  lst.VACXIN_ID,
                  lst.VGBSS_24H,
                  lst.THU_TU_MUI_TIEM,
                  lst.NGAY_TIEM
                FROM DOI_TUONG_2 dt
                JOIN LICH_SU_TIEM_2 lst
                ON dt.DOI_TUONG_2_ID = lst.DOI_TUONG_ID ";
	            // LoaiDoiTuong 1 ties a child to the facility of the user who created the child's
	            // record, through DM_NGUOIDUNG and NGUOI_TAO. Any other value ties each shot to
	            // the facility where it was recorded, so a child may then qualify through only
	            // some of their shots.
	            if (SearchParam.LoaiDoiTuong == 1)
	            {
	                q2 = q2 + @" JOIN DM_NGUOIDUNG nd
                    ON nd.DM_NGUOIDUNG_ID=dt.NGUOI_TAO
                    JOIN cs_temp cs ON cs.COSO_ID = nd.COSO_ID ";
	            }
	            else
	            {
	                q2 = q2 + @" JOIN cs_temp cs ON cs.COSO_ID = lst.CO_SO_ID ";
	            }

	            // Address names come from the child's registered province, district, commune and
	            // hamlet, not from the facility; the LEFT JOINs keep a child whose registered
	            // place is missing, with null names. Only active children and active shots with
	            // TRANG_THAI_MUI_TIEM 2 pass.
	            q2 = q2 + @" 

                LEFT JOIN TINH t
                ON dt.TINH_DANG_KY_ID = t.TINH_ID
                LEFT JOIN HUYEN h
                ON dt.HUYEN_DANG_KY_ID = h.HUYEN_ID
                LEFT JOIN XA x
                ON dt.XA_DANG_KY_ID = x.XA_ID
                LEFT JOIN THON_AP ta
                ON dt.THON_AP_DANG_KY_ID = ta.THON_AP_ID
                WHERE dt.IS_ACTIVE       = 0
                AND lst.IS_ACTIVE        = 0
             
                AND lst.TRANG_THAI_MUI_TIEM = 2
                ";
	            // Birth-date filter, inclusive at both ends. TO_DATE reads the values as
	            // day/month/year, so "01/02/2020" means 1 February 2020, and a birth date holding
	            // a time after midnight on the end day falls outside the range.
	            if (SearchParam.LoaiNgaySinh == 1)
	            {
	                q2 = q2 + @"   AND dt.ngay_sinh between TO_DATE(:p_tu_ngay,'DD/MM/YYYY') AND (TO_DATE(:p_den_ngay,'DD/MM/YYYY')) ";
	                param.Add("p_tu_ngay", SearchParam.TuNgay);
	                param.Add("p_den_ngay", SearchParam.ToiNgay);
	            }


	            // Injection-date filter with its own parameter names, so both filters can be on at
	            // once. trunc drops the time of day, so a shot given at 15:00 on ThucHienToiNgay
	            // still counts.
	            if (SearchParam.LoaiSoLieu == 1)
	            {
	                q2 = q2 + @" AND trunc(lst.NGAY_TIEM)between TO_DATE(:p_tu_ngay2,'DD/MM/YYYY') AND TO_DATE(:p_den_ngay2,'DD/MM/YYYY')
                        
                    ";
	                param.Add("p_tu_ngay2", SearchParam.ThucHienTuNgay);
	                param.Add("p_den_ngay2", SearchParam.ThucHienToiNgay);
	            }
	            // Closes lstiem and begins the outer select, which repeats lstiem's columns and
	            // joins but carries no date filter of its own.
	            q2 = q2 + @"
                    )
                  SELECT 
                  dt.DOI_TUONG_2_ID as DOI_TUONG_ID,
                  dt.MA_DOI_TUONG,
                  dt.HO_TEN,
                  dt.NGAY_SINH,
                  dt.GIOI_TINH,
                  (
                  CASE
                    WHEN dt.nguoi_cham_soc = 1
                    THEN dt.ten_me
                    WHEN dt.nguoi_cham_soc = 2
                    THEN dt.ten_bo
                    ELSE dt.ten_nguoi_bao_ho
                  END) AS HO_TEN_BO_ME,
                  t.TENTINH as TEN_TINH,
                  h.TENHUYEN as TEN_HUYEN,
                  x.TENXA as TEN_XA,
                  ta.TEN_THON_AP,
                  lst.VACXIN_ID,
                  lst.VGBSS_24H,
                  lst.THU_TU_MUI_TIEM,
                  lst.NGAY_TIEM
                FROM DOI_TUONG_2 dt
                JOIN LICH_SU_TIEM_2 lst
                ON dt.DOI_TUONG_2_ID = lst.DOI_TUONG_ID
                 ";
	            // Uses the same facility link as the lstiem block, so both halves apply one rule
	            // for which shots belong to the scope.
	            if (SearchParam.LoaiDoiTuong == 1)
	            {
	                q2 = q2 + @" JOIN DM_NGUOIDUNG nd
                    ON nd.DM_NGUOIDUNG_ID=dt.NGUOI_TAO
                    JOIN cs_temp cs ON cs.COSO_ID = nd.COSO_ID ";
	            }
	            else
	            {
	                q2 = q2 + @" JOIN cs_temp cs ON cs.COSO_ID = lst.CO_SO_ID ";
	            }

	            // The join to lstiem keeps only children with at least one shot that passes the
	            // date filters, then returns all their active shots with status 2. A date range
	            // therefore selects children, while dose columns may hold dates outside it. Each
	            // outer row repeats once per matching lstiem row, but the mapping overwrites
	            // fields with identical dates, so the repeats do not change the output.
	            q2 = q2 + @" 

                LEFT JOIN TINH t
                ON dt.TINH_DANG_KY_ID = t.TINH_ID
                LEFT JOIN HUYEN h
                ON dt.HUYEN_DANG_KY_ID = h.HUYEN_ID
                LEFT JOIN XA x
                ON dt.XA_DANG_KY_ID = x.XA_ID
                LEFT JOIN THON_AP ta
                ON dt.THON_AP_DANG_KY_ID = ta.THON_AP_ID
                JOIN lstiem ltm ON dt.DOI_TUONG_2_ID = ltm.DOI_TUONG_ID
                WHERE dt.IS_ACTIVE       = 0
                AND lst.IS_ACTIVE        = 0
             
                AND lst.TRANG_THAI_MUI_TIEM = 2
                ";


	            var data = new List<DSTRETIEMCHUNGTAIBENHVIEN>();

	            // ToList runs the query and buffers all rows before GroupBy works in memory. The
	            // key holds every child-level column, and these all come from the same DOI_TUONG_2
	            // row, so one child's rows fall into one group.
	            var query = Query<DSTRETIEMCHUNGTAIBENHVIEN>(q2, cnn.NIIS_VALUE, param, null, true, null, CommandType.Text).ToList().GroupBy(z => new
	                {
	                    z.DOI_TUONG_ID,
	                    z.HO_TEN, 
	                    z.MA_DOI_TUONG,
	                    z.NGAY_SINH,
	                    z.GIOI_TINH,
	                    z.HO_TEN_BO_ME,
	                    z.TEN_TINH,
	                    z.TEN_HUYEN,
	                    z.TEN_XA,
	                    z.TEN_THON_AP
	                });



	            // One output record per group, in the order the groups first appear in the
	            // returned rows.
	            foreach (var item in query)
	            {
	                // ngay tiem gan voi ngay nhat vaccine

	                var obj = new DSTRETIEMCHUNGTAIBENHVIEN()
	                {
	                    DOI_TUONG_ID = item.Key.DOI_TUONG_ID,
                        HO_TEN =  item.Key.HO_TEN,
                        MA_DOI_TUONG = item.Key.MA_DOI_TUONG,
                        NGAY_SINH = item.Key.NGAY_SINH,
                        GIOI_TINH = item.Key.GIOI_TINH,
                        HO_TEN_BO_ME = item.Key.HO_TEN_BO_ME,
                        TEN_TINH = item.Key.TEN_TINH,
                        TEN_HUYEN= item.Key.TEN_HUYEN,
                        TEN_XA = item.Key.TEN_XA,
                        TEN_THON_AP = item.Key.TEN_THON_AP
	                };

	                // Each shot fills at most one dose field. When two rows target the same field
	                // the later one in the group wins, and with no ORDER BY in the SQL that order
	                // is whatever the database returns.
	                foreach (var lstItem in item)
	                {
	                    
	                    if (lstItem.VACXIN_ID == vgbId)
	                    {
	                        // VGBSS_24H 0 fills VGBSS_TRUOC_24H and 1 fills VGBSS_SAU_24H; any
	                        // other value leaves both untouched.
	                        if (lstItem.VGBSS_24H == 0)
	                        {
	                            obj.VGBSS_TRUOC_24H = lstItem.NGAY_TIEM;
	                        }
	                        else if (lstItem.VGBSS_24H == 1)
	                        {
	                            obj.VGBSS_SAU_24H = lstItem.NGAY_TIEM;
	                        }
	                    }
	                    else if (lstItem.VACXIN_ID == bcgId)
	                    {
	                        // The shot number is not checked here, nor for IPV, SOI1 and RUBELA,
	                        // so any dose of these vaccines fills the single column.
	                        obj.BCG = lstItem.NGAY_TIEM;
	                    }
	                    else if (lstItem.VACXIN_ID == dptId)
	                    {
	                        // Only shot numbers 1 to 4 are mapped; for example, a fifth DPT shot
	                        // is dropped.
	                        if (lstItem.THU_TU_MUI_TIEM == 1)
	                        {
	                            obj.DPT1 = lstItem.NGAY_TIEM;
	                        }
	                        else if (lstItem.THU_TU_MUI_TIEM == 2)
	                        {
	                            obj.DPT2 = lstItem.NGAY_TIEM;
	                        }
	                        else if (lstItem.THU_TU_MUI_TIEM == 3)
	                        {
	                            obj.DPT3 = lstItem.NGAY_TIEM;
	                        }
	                        else if (lstItem.THU_TU_MUI_TIEM == 4)
	                        {
	                            obj.DPT4 = lstItem.NGAY_TIEM;
	                        }
	                    }
	                    else if (lstItem.VACXIN_ID == opvId)
	                    {
	                        // Only shots 1 to 3 are kept for this vaccine; a fourth is ignored.
	                        if (lstItem.THU_TU_MUI_TIEM == 1)
	                        {
	                            obj.OPV1 = lstItem.NGAY_TIEM;
	                        }
	                        else if (lstItem.THU_TU_MUI_TIEM == 2)
	                        {
	                            obj.OPV2 = lstItem.NGAY_TIEM;
	                        }
	                        else if (lstItem.THU_TU_MUI_TIEM == 3)
	                        {
	                            obj.OPV3 = lstItem.NGAY_TIEM;
	                        }
	                    }
	                    else if (lstItem.VACXIN_ID == ipvId)
	                    {
	                        obj.IPV = lstItem.NGAY_TIEM;
	                    }
	                    else if (lstItem.VACXIN_ID == intestonId)
	                    {
	                        obj.SOI1 = lstItem.NGAY_TIEM;
	                    }
	                    else if (lstItem.VACXIN_ID == rubelaId)
	                    {
	                        obj.RUBELA = lstItem.NGAY_TIEM;
	                    }
	                    else if (lstItem.VACXIN_ID == vnnbId)
	                    {
	                        // As with OPV, only shots 1 to 3 are mapped.
	                        if (lstItem.THU_TU_MUI_TIEM == 1)
	                        {
	                            obj.VNNB1 = lstItem.NGAY_TIEM;
	                        }
	                        else if (lstItem.THU_TU_MUI_TIEM == 2)
	                        {
	                            obj.VNNB2 = lstItem.NGAY_TIEM;
	                        }
	                        else if (lstItem.THU_TU_MUI_TIEM == 3)
	                        {
	                            obj.VNNB3 = lstItem.NGAY_TIEM;
	                        }
	                    }
	                }

                    
	                // A child none of whose shots maps to a dose field is still added, with only
	                // the identity and address fields set.
	                data.Add(obj);
	            }
	            // An empty list is returned when no shot matches the scope and filters.
	            return data;
	        }
	        catch (Exception ex)
	        {
	            // Any failure, whether in building the SQL, the database call or the mapping,
	            // is logged and passed on to the caller.
	            log4net.LogManager.GetLogger(typeof(BaoCaoBusiness)).Error("LayDSDoiTuongTiemPhongSinhThemNgaySinh failed", ex);
	            // A bare throw passes on the same exception with its original stack trace.
	            throw;
	        }
	    }
	}
}
