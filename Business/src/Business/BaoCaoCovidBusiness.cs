using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Dapper;
using Business.CommonBusiness;
using Business.CommonBusiness.BaoCaoCovid;
using Model.TCMR;

namespace Business.Business
{
    public class BaoCaoCovidBusiness : GenericBussiness<Object>
    {
        public List<BC_COVID_VACXIN> GetBC_Covid_Vacxin(BaoCaoSearchBO SearchParam, bool isCongDon)
        {
            // Lists every location at the requested level and left-joins the per-lot usage
            // figures, so a location with no matching injections still appears, with null figures.
            // The inner query keeps only transactions of type 2, Covid-19 vaccines, and injections
            // whose date falls in the inclusive TU_NGAY–DEN_NGAY range. Each injection is matched
            // to its lot by vaccine and lot number. Each transaction line of the lot repeats once
            // per joined injection and reaction row, so the quantity sum is scaled back to count
            // each line once.
            string sql = @$"select * from ( select
                          { BuildQueryAllLocations(SearchParam.CAP_ID)}
                        ) dp 
                         left join ( select
                             VX.TEN_VACXIN TEN_VAC_XIN,
	NSX.TEN_NHA_SAN_XUAT NHA_SAN_XUAT ,
	GDVT.SO_LO SO_LO,
	to_char(GDVT.HAN_DUNG,'dd/mm/yyyy') HAN_DUNG,
	COUNT(DISTINCT (CASE LST.TRANG_THAI_MUI_TIEM WHEN 2 THEN LST.DOI_TUONG_ID ELSE NULL END)) SO_DOI_TUONG,
	COUNT(DISTINCT (CASE LST.TRANG_THAI_MUI_TIEM WHEN 3 THEN LST.LICH_SU_TIEM_ID ELSE NULL END)) SO_CHONG_CHI_DINH,
	COUNT(DISTINCT (CASE WHEN PU.PHAN_UNG_ID IN ( 5, 6, 7) THEN LST.LICH_SU_TIEM_ID ELSE NULL END)) SO_PU_THUONG,
	COUNT(DISTINCT (CASE WHEN PU.PHAN_UNG_ID IN ( 8, 9, 10, 11, 12, 13, 14) THEN LST.LICH_SU_TIEM_ID ELSE NULL END)) SO_TB_NANG,
	COUNT(DISTINCT (CASE LST.TRANG_THAI_MUI_TIEM WHEN 2 THEN LST.LICH_SU_TIEM_ID ELSE NULL END)) TONG_LIEU_SD,
	(SUM(GDVT.SO_LUONG) * COUNT(DISTINCT GDVT.GIAO_DICH_VAT_TU_ID) / COUNT(*)- COUNT(DISTINCT (CASE LST.TRANG_THAI_MUI_TIEM WHEN 2 THEN LST.LICH_SU_TIEM_ID ELSE NULL END))) SO_VACXIN_CONLAI ,
                             { QuerySelectByLocations(SearchParam.CAP_ID)}
                           
                             FROM
	GIAO_DICH GD
JOIN GIAO_DICH_VAT_TU GDVT ON
	GD.GIAO_DICH_ID = GDVT.GIAO_DICH_ID
JOIN VAT_TU VT ON
	GDVT.VAT_TU_ID = VT.VAT_TU_ID
JOIN VACXIN_2 VX ON
	VT.VAT_TU_ID = VX.VAT_TU_ID
JOIN NHA_SAN_XUAT NSX ON
	GDVT.NHA_SAN_XUAT_ID = NSX.NHA_SAN_XUAT_ID
JOIN LICH_SU_TIEM_2_COVID LST ON
	VX.VACXIN_ID = LST.VACXIN_ID
	AND LST.LO_VACXIN = GDVT.SO_LO
LEFT JOIN LICH_SU_PHAN_UNG_SAU_TIEM PU ON
	LST.THEO_DOI_SAU_TIEM_ID = PU.THEO_DOI_SAU_TIEM_ID
	LEFT JOIN COSOTIEMCHUNG cs ON cs.COSO_ID =lst.CO_SO_ID 
WHERE
	GD.LOAI_GIAO_DICH = 2
	AND TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:DEN_NGAY,'DD/MM/YYYY')
	AND VX.KHANG_NGUYEN ='Covid-19'
GROUP BY
                             { QuerySelectByLocations(SearchParam.CAP_ID)}
                            ,VX.TEN_VACXIN ,
	NSX.TEN_NHA_SAN_XUAT ,
	GDVT.SO_LO ,
	GDVT.HAN_DUNG
                             ) a
                             on { QueryOrderByLocations(SearchParam.CAP_ID, "a")}";
            var p = new DynamicParameters();
            // PARENTID is bound only above level 0, because only those location queries contain
            // the :PARENTID placeholder.
            if (SearchParam.CAP_ID > 0)
            {
                p.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }

            // In cumulative mode (isCongDon) the start date comes from the year and not from the
            // requested start date, so the totals run from the start of the year up to TOI_NGAY.
            if (!isCongDon)
            {
                p.Add("TU_NGAY", SearchParam.TU_NGAY);
            }
            else
            {
                p.Add("TU_NGAY", "01/01" + SearchParam.YEAR);
            }
            p.Add("DEN_NGAY", SearchParam.TOI_NGAY);

            // One row per location, or per location and lot where a location has data in the
            // range.
            return this.Query<BC_COVID_VACXIN>(sql, p).ToList();
        }

        public List<BC_COVID_HANGNGAY> GetBC_Covid_HangNgay(BaoCaoSearchBO SearchParam, bool isCongDon)
        {
            // The daily progress report combines several subqueries, each joined on the location
            // key. The first is the planned number of subjects from plans of type 4. It uses an
            // inner JOIN, so locations without such a plan are dropped. The next counts injection
            // outcomes by status. After that come stock received (types 1 and 2) and stock issued
            // (5 is used, 6 is discarded, 5 to 8 is total issued) within the date range. The last
            // two are all receipts and all issues up to and including DEN_NGAY, which feed the
            // balance.
            string sql = @$"select * from ( select
                          { BuildQueryAllLocations(SearchParam.CAP_ID)}
                        ) dp 
-- tinh tong so doi tuong trong ke hoach tiem 
    JOIN (
        SELECT
            cs.xa_id   AS locationid,
            SUM(khtct.tong_so_tre) AS so_dt
        FROM
            ke_hoach_tiem kht
            JOIN ke_hoach_tiem_chi_tiet khtct ON khtct.ke_hoach_tiem_id = kht.ke_hoach_tiem_id
            JOIN cosotiemchung cs ON cs.coso_id = kht.co_so_id
        WHERE
            kht.ngay_bat_dau >= TO_DATE('01/03/2021','dd/MM/yyyy')
            AND ( kht.ngay_bat_dau + ( khtct.thu_tu_ngay_tiem - 1 ) ) <= TO_DATE('01/04/2021','dd/MM/yyyy')
            AND kht.loai_ke_hoach = 4
            AND kht.is_active = 0
        GROUP BY { QuerySelectByLocations(SearchParam.CAP_ID)}
    ) lkh ON dp.locationid = lkh.locationid
-- tinh theo trang thai tiem
                         left join (
                             SELECT
COUNT (DISTINCT(CASE WHEN LST.TRANG_THAI_MUI_TIEM=5 THEN LST.LICH_SU_TIEM_ID ELSE null END)) SO_HOAN
,COUNT (DISTINCT(CASE WHEN LST.TRANG_THAI_MUI_TIEM=3 THEN LST.LICH_SU_TIEM_ID ELSE null END)) SO_CHONGCD
,COUNT (DISTINCT(CASE WHEN LST.TRANG_THAI_MUI_TIEM=4 THEN LST.LICH_SU_TIEM_ID ELSE null END)) SO_KHONGDY
,0 SO_VANGMAT
,COUNT (DISTINCT(CASE WHEN LST.TRANG_THAI_MUI_TIEM=2 THEN LST.LICH_SU_TIEM_ID ELSE null END)) SO_TIEMDUOC
,COUNT(DISTINCT (CASE WHEN PU.PHAN_UNG_ID IN (2, 5, 6, 7) THEN LST.LICH_SU_TIEM_ID ELSE NULL END)) SO_PU_TT
,COUNT(DISTINCT (CASE WHEN PU.PHAN_UNG_ID IN (3, 8, 9, 10, 11, 12, 13, 14) THEN LST.LICH_SU_TIEM_ID ELSE NULL END)) SO_PU_TB,
                             { QuerySelectByLocations(SearchParam.CAP_ID)}
                           
                             FROM
	lich_su_tiem_2 lst
            JOIN ke_hoach_tiem kht ON lst.ke_hoach_tiem_id = kht.ke_hoach_tiem_id
            JOIN ke_hoach_tiem_chi_tiet khtct ON khtct.ke_hoach_tiem_id = kht.ke_hoach_tiem_id
            JOIN cosotiemchung cs ON cs.coso_id = kht.co_so_id
            LEFT JOIN lich_su_phan_ung_sau_tiem pu ON lst.theo_doi_sau_tiem_id = pu.theo_doi_sau_tiem_id
WHERE kht.ngay_bat_dau >= TO_DATE('01/03/2021','dd/MM/yyyy')
            AND ( kht.ngay_bat_dau + ( khtct.thu_tu_ngay_tiem - 1 ) ) <= TO_DATE('01/08/2021','dd/MM/yyyy')
            AND kht.loai_ke_hoach = 4
            AND lst.is_active = 0
            AND kht.is_active = 0
	GROUP BY  { QuerySelectByLocations(SearchParam.CAP_ID)})a ON 
{ QueryOrderByLocations(SearchParam.CAP_ID, "a")}
    LEFT JOIN 
	(SELECT sum(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2) THEN gdvt.SO_LUONG ELSE 0 end) SO_NHAN
,{ QuerySelectByLocations(SearchParam.CAP_ID)} 
FROM GIAO_DICH gd 
LEFT JOIN GIAO_DICH_VAT_TU gdvt ON gd.GIAO_DICH_ID =gdvt.GIAO_DICH_ID 
LEFT JOIN VACXIN_2 Vx ON gdvt.VAT_TU_ID =vx.VAT_TU_ID 
LEFT JOIN KHO kn ON gd.KHO_NHAP =kn.KHO_ID
LEFT JOIN COSOTIEMCHUNG cs ON kn.CO_SO_QUAN_LY =cs.COSO_ID 
WHERE vx.KHANG_NGUYEN ='Covid-19' AND 
TRUNC(Gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'dd/mm/yyyy')  AND  TO_DATE(:DEN_NGAY,'dd/mm/yyyy')
GROUP BY 
{ QuerySelectByLocations(SearchParam.CAP_ID)}
)n ON { QueryOrderByLocations(SearchParam.CAP_ID, "n")}  left JOIN 
(
select
sum(CASE WHEN gd.LOAI_GIAO_DICH IN (5) THEN gdvt.SO_LUONG ELSE 0 end) SO_SD
,sum(CASE WHEN gd.LOAI_GIAO_DICH IN (6) THEN gdvt.SO_LUONG ELSE 0 end) SO_HUY
,sum(CASE WHEN gd.LOAI_GIAO_DICH IN (5,6,7,8) THEN gdvt.SO_LUONG ELSE 0 end)SO_XUAT
,{ QuerySelectByLocations(SearchParam.CAP_ID)}
FROM GIAO_DICH gd 
LEFT JOIN GIAO_DICH_VAT_TU gdvt ON gd.GIAO_DICH_ID =gdvt.GIAO_DICH_ID 
LEFT JOIN VACXIN_2 Vx ON gdvt.VAT_TU_ID =vx.VAT_TU_ID 
LEFT JOIN KHO k ON gd.KHO_XUAT=k.KHO_ID
LEFT JOIN COSOTIEMCHUNG cs ON k.CO_SO_QUAN_LY =cs.COSO_ID 
WHERE vx.KHANG_NGUYEN ='Covid-19' AND 
TRUNC(Gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'dd/mm/yyyy')  AND  TO_DATE(:DEN_NGAY,'dd/mm/yyyy')
GROUP BY 
{ QuerySelectByLocations(SearchParam.CAP_ID)}
)x ON { QueryOrderByLocations(SearchParam.CAP_ID, "x")}
    LEFT JOIN 
	(SELECT sum(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2) THEN gdvt.SO_LUONG ELSE 0 end) TONG_NHAN
,{ QuerySelectByLocations(SearchParam.CAP_ID)} 
FROM GIAO_DICH gd 
LEFT JOIN GIAO_DICH_VAT_TU gdvt ON gd.GIAO_DICH_ID =gdvt.GIAO_DICH_ID 
LEFT JOIN VACXIN_2 Vx ON gdvt.VAT_TU_ID =vx.VAT_TU_ID 
LEFT JOIN KHO kn ON gd.KHO_NHAP =kn.KHO_ID
LEFT JOIN COSOTIEMCHUNG cs ON kn.CO_SO_QUAN_LY =cs.COSO_ID 
WHERE vx.KHANG_NGUYEN ='Covid-19' AND 
TRUNC(Gd.NGAY_GIAO_DICH) < TO_DATE(:DEN_NGAY,'dd/mm/yyyy') + INTERVAL '1' DAY
GROUP BY 
{ QuerySelectByLocations(SearchParam.CAP_ID)}
)tn ON { QueryOrderByLocations(SearchParam.CAP_ID, "tn")}  left JOIN 
(
select
sum(CASE WHEN gd.LOAI_GIAO_DICH IN (5,6,7,8) THEN gdvt.SO_LUONG ELSE 0 end) TONG_XUAT
,{ QuerySelectByLocations(SearchParam.CAP_ID)}
FROM GIAO_DICH gd 
LEFT JOIN GIAO_DICH_VAT_TU gdvt ON gd.GIAO_DICH_ID =gdvt.GIAO_DICH_ID 
LEFT JOIN VACXIN_2 Vx ON gdvt.VAT_TU_ID =vx.VAT_TU_ID 
LEFT JOIN KHO k ON gd.KHO_XUAT=k.KHO_ID
LEFT JOIN COSOTIEMCHUNG cs ON k.CO_SO_QUAN_LY =cs.COSO_ID 
WHERE vx.KHANG_NGUYEN ='Covid-19' AND 
TRUNC(Gd.NGAY_GIAO_DICH)< TO_DATE(:DEN_NGAY,'dd/mm/yyyy') + INTERVAL '1' DAY
GROUP BY 
{ QuerySelectByLocations(SearchParam.CAP_ID)}
)tx ON { QueryOrderByLocations(SearchParam.CAP_ID, "tx")}";
            var p = new DynamicParameters();
            if (SearchParam.CAP_ID > 0)
            {
                p.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }
            if (!isCongDon)
            {
                p.Add("TU_NGAY", SearchParam.TU_NGAY);
            }
            else
            {
                p.Add("TU_NGAY", "01/01" + SearchParam.YEAR);
            }
            p.Add("DEN_NGAY", SearchParam.TOI_NGAY);
            // Any location kept by the plan join comes back even when the stock subqueries had no
            // rows, and then their columns arrive as null.
            List<BC_COVID_HANGNGAY> items = this.Query<BC_COVID_HANGNGAY>(sql, p).ToList();
            foreach (BC_COVID_HANGNGAY item in items)
            {
                // The balance is the running total received minus the running total issued up to
                // DEN_NGAY. It ignores TU_NGAY, so it is the stock on hand at the end of the
                // period, not the movement within it. For example, 500 doses received and 320
                // issued gives 180.
                item.SO_TON = (item.TONG_NHAN - item.TONG_XUAT);
            }
            return items;
        }

        public List<BC_COVID_DOITUONG> GetBC_Covid_DOITUONG(BaoCaoSearchBO SearchParam, bool isCongDon)
        {

            // Builds a paged list of vaccinated people. total_row is computed with count(*) over
            // () before any rownum filter, so every row carries the size of the whole unpaged
            // result. This lets the caller build a pager from a single page.
            // The lot join gives one row per transaction line of the lot, so DISTINCT keeps one row
            // per injection.
            string sql = @$"
SELECT * FROM
(
    SELECT s.*, rownum r__
    FROM
    (
select count(*) over () as total_row, dp.*,a.* from ( select
                          { BuildQueryAllLocations(SearchParam.CAP_ID)}
                        ) dp 
                         left join (SELECT DISTINCT dt.HO_TEN ,TO_CHAR(dt.NGAY_SINH,'dd/mm/yyyy') NGAY_SINH
,CASE WHEN dt.GIOI_TINH=1 THEN 'Nam'
ELSE 'Nu'END GIOI_TINH
,dtoc.TEN_DAN_TOC DAN_TOC
,dt.SO_DIEN_THOAI DIEN_THOAI
,DT.MA_DINH_DANH CMT
,DT.THE_BHYT BHYT
,XA.TENXA 
,HUYEN.TENHUYEN 
,TINH.TENTINH 
,DT.DIA_CHI DIACHI
,VX.TEN_VACXIN 
,TO_CHAR(LST.NGAY_TIEM ,'DD/MM/YYYY') NGAY_TIEM 
,LST.LO_VACXIN SO_LO
,TO_CHAR(gdvt.HAN_DUNG,'DD/MM/YYYY') HAN_DUNG
,lst.TRANG_THAI_MUI_TIEM TRANG_THAI,
cs.COSO_ID,
                             { QuerySelectByLocations(SearchParam.CAP_ID)}
                           
                             FROM
LICH_SU_TIEM_2_COVID lst 
JOIN DOI_TUONG_2_COVID dt ON lst.DOI_TUONG_ID =dt.DOI_TUONG_2_ID 
LEFT JOIN DAN_TOC DToc ON dtoc.DAN_TOC_ID =dt.DAN_TOC_ID 
LEFT JOIN XA ON XA.XA_ID = DT.XA_ID 
LEFT JOIN HUYEN ON HUYEN.HUYEN_ID  = DT.HUYEN_ID 
LEFT JOIN TINH ON TINH.TINH_ID  = DT.TINH_ID 
LEFT JOIN VACXIN_2 VX ON LST.VACXIN_ID = VX.VACXIN_ID
LEFT JOIN GIAO_DICH_VAT_TU GDVT ON gdvt.VAT_TU_ID = vx.VAT_TU_ID AND lst.LO_VACXIN =gdvt.SO_LO 
LEFT JOIN COSOTIEMCHUNG cs ON cs.COSO_ID =lst.CO_SO_ID 
WHERE 
TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'dd/mm/yyyy') AND to_date(:DEN_NGAY,'dd/mm/yyyy') 
)a ON 
{ QueryOrderByLocations(SearchParam.CAP_ID, "a")}";

            var p = new DynamicParameters();
            if (SearchParam.CAP_ID > 0)
            {
                p.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }
            if (!isCongDon)
            {
                p.Add("TU_NGAY", SearchParam.TU_NGAY);
            }
            else
            {
                p.Add("TU_NGAY", "01/01" + SearchParam.YEAR);
            }
            p.Add("DEN_NGAY", SearchParam.TOI_NGAY);
            // The facility filter is appended while the SQL still ends in the ON clause of the "a"
            // join. It therefore becomes part of that join condition, and it must be added before
            // the ORDER BY and paging text below.
            if(SearchParam.CO_SO_ID> 0)
            {
                sql += " and a.COSO_ID =:CO_SO_ID";
                p.Add("CO_SO_ID", SearchParam.CO_SO_ID);
            }
            // Rows are numbered only after they are sorted, so the inner rownum cut and the outer
            // r__ cut together return rows (pageNumber-1)*pageSize+1 through pageNumber*pageSize.
            // For example, page 3 with size 20 returns rows 41 to 60. A pageNumber of 0 or less
            // returns nothing.
            sql += @$" ORDER BY a.NGAY_TIEM ASC
    ) s
    WHERE rownum < ((:pageNumber * :pageSize) + 1 )
)
WHERE r__ >= (((:pageNumber-1) * :pageSize) + 1)";
            // The paging values are bound after the SQL text is complete, since the :pageNumber
            // and :pageSize placeholders only exist once the suffix above has been appended.
            p.Add("pageNumber", SearchParam.PageNumber);
            p.Add("pageSize", SearchParam.PageSize);
            return this.Query<BC_COVID_DOITUONG>(sql, p).ToList();
        }

        public List<BC_COVID_PUSTC> GetBC_Covid_PUSTC(BaoCaoSearchBO SearchParam, bool isCongDon)
        {
            // Counts adverse reactions by type for each facility. The reaction join keeps only
            // active reaction records (IS_ACTIVE = 0), so an injection whose reactions are all
            // inactive counts toward DOI_TUONG but not toward PUSTC. Each reaction column counts
            // distinct injections, so one injection with two reactions of the same type is counted
            // once in that column.
            string sql = @$"select * from ( select
                          { BuildQueryAllLocations(SearchParam.CAP_ID)}
                        ) dp 
LEFT JOIN COSOTIEMCHUNG cs ON { QueryOrderByLocations(SearchParam.CAP_ID, "cs")}
                         left join ( SELECT
		cs.TENCOSO,
		COUNT(DISTINCT(lst.DOI_TUONG_ID)) DOI_TUONG,
		COUNT(DISTINCT(CASE WHEN PU.PHAN_UNG_ID IS NOT NULL THEN LST.LICH_SU_TIEM_ID ELSE NULL END)) PUSTC,
		COUNT(DISTINCT(CASE WHEN PU.PHAN_UNG_ID = 6 THEN LST.LICH_SU_TIEM_ID ELSE NULL END)) DAU_SUNG,
		COUNT(DISTINCT(CASE WHEN PU.PHAN_UNG_ID = 15 THEN LST.LICH_SU_TIEM_ID ELSE NULL END)) NON,
		COUNT(DISTINCT(CASE WHEN PU.PHAN_UNG_ID = 16 THEN LST.LICH_SU_TIEM_ID ELSE NULL END)) TIEU_CHAY,
		COUNT(DISTINCT(CASE WHEN PU.PHAN_UNG_ID = 17 THEN LST.LICH_SU_TIEM_ID ELSE NULL END)) SOT,
		COUNT(DISTINCT(CASE WHEN PU.PHAN_UNG_ID = 18 THEN LST.LICH_SU_TIEM_ID ELSE NULL END)) DAU_HONG,
		COUNT(DISTINCT(CASE WHEN PU.PHAN_UNG_ID = 19 THEN LST.LICH_SU_TIEM_ID ELSE NULL END)) CHAY_MUI,
		COUNT(DISTINCT(CASE WHEN PU.PHAN_UNG_ID = 20 THEN LST.LICH_SU_TIEM_ID ELSE NULL END)) ON_LANH,
		COUNT(DISTINCT(CASE WHEN PU.PHAN_UNG_ID = 21 THEN LST.LICH_SU_TIEM_ID ELSE NULL END)) CHONG_MAT,
		COUNT(DISTINCT(CASE WHEN PU.PHAN_UNG_ID = 22 THEN LST.LICH_SU_TIEM_ID ELSE NULL END)) NOI_HACH,
		COUNT(DISTINCT(CASE WHEN PU.PHAN_UNG_ID = 23 THEN LST.LICH_SU_TIEM_ID ELSE NULL END)) PHAT_BAN_NGUA,
		COUNT(DISTINCT(CASE WHEN PU.PHAN_UNG_ID = 24 THEN LST.LICH_SU_TIEM_ID ELSE NULL END)) KHO_THO,
		COUNT(DISTINCT(CASE WHEN PU.PHAN_UNG_ID = 25 THEN LST.LICH_SU_TIEM_ID ELSE NULL END)) DAU_DAU ,
		COUNT(DISTINCT(CASE WHEN PU.PHAN_UNG_ID = 26 THEN LST.LICH_SU_TIEM_ID ELSE NULL END)) DAU_CO ,
		COUNT(DISTINCT(CASE WHEN PU.PHAN_UNG_ID = 27 THEN LST.LICH_SU_TIEM_ID ELSE NULL END)) DAU_KHOP ,
		COUNT(DISTINCT(CASE WHEN PU.PHAN_UNG_ID = 28 THEN LST.LICH_SU_TIEM_ID ELSE NULL END)) BON_CHON ,
		COUNT(DISTINCT(CASE WHEN PU.PHAN_UNG_ID = 29 THEN LST.LICH_SU_TIEM_ID ELSE NULL END)) KHAC ,{ QuerySelectByLocations(SearchParam.CAP_ID)}
                           
                             FROM
	LICH_SU_TIEM_2_COVID Lst
	LEFT JOIN DOI_TUONG_2_COVID dt ON
		lst.DOI_TUONG_ID = dt.DOI_TUONG_2_ID
	LEFT JOIN LICH_SU_PHAN_UNG_SAU_TIEM PU ON
		LST.THEO_DOI_SAU_TIEM_ID = PU.THEO_DOI_SAU_TIEM_ID
		AND PU.IS_ACTIVE = 0
	LEFT JOIN COSOTIEMCHUNG cs ON
		lst.CO_SO_ID = cs.COSO_ID
	WHERE
		TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY, 'dd/mm/yyyy') AND TO_DATE(:DEN_NGAY, 'dd/mm/yyyy')
	GROUP BY
		cs.TENCOSO ,{ QuerySelectByLocations(SearchParam.CAP_ID)}
                            ) a
                             on { QueryOrderByLocations(SearchParam.CAP_ID, "a")}";
            var p = new DynamicParameters();
            if (SearchParam.CAP_ID > 0)
            {
                p.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }
            if (!isCongDon)
            {
                p.Add("TU_NGAY", SearchParam.TU_NGAY);
            }
            else
            {
                p.Add("TU_NGAY", "01/01" + SearchParam.YEAR);
            }
            p.Add("DEN_NGAY", SearchParam.TOI_NGAY);
            return this.Query<BC_COVID_PUSTC>(sql, p).ToList();
        }
        /// <summary>
        /// The provincial report is assembled from three independent queries over the same search
        /// parameters: details, mild reactions and serious events.
        /// </summary>
        public BC_COVID_TUYENTINH GetBC_TuyenTinh(BaoCaoSearchBO SearchParam)
        {
            return new BC_COVID_TUYENTINH()
            {
                BaoCaoChiTiet = GetBC_TuyenTinh_ChiTiet(SearchParam),
                BaoCaoPUTT = GetBC_TuyenTinh_PUTT(SearchParam),
                BaoCaoTaiBien = GetBC_TuyenTinh_PUTB(SearchParam)
            };
        }
        /// <summary>
        /// The facility report pairs the facility detail query with the same mild reaction and
        /// serious event queries that the provincial report uses.
        /// </summary>
        public BC_COVID_COSOTIEMCHUNG GetBC_CoSo(BaoCaoSearchBO SearchParam)
        {
            return new BC_COVID_COSOTIEMCHUNG()
            {
                BaoCaoChiTiet = GetBC_CoSo_ChiTiet(SearchParam),
                BaoCaoPUTT = GetBC_TuyenTinh_PUTT(SearchParam),
                BaoCaoTaiBien = GetBC_TuyenTinh_PUTB(SearchParam)
            };
        }

        private List<BC_COVID_TT_CHITIET> GetBC_TuyenTinh_ChiTiet(BaoCaoSearchBO SearchParam)
        {
            // Provincial detail, one row per facility within each location. The inner JOIN to "a"
            // drops locations with no injections in the range. SO_CONLAI is the facility's running
            // total received minus its running total issued up to and including DEN_NGAY. It is
            // null when the facility has no receipt or no issue rows.
            string sql = @$"select dp.*,a.*,n.*,x.*,(tn.TONG_NHAN - tx.TONG_XUAT) AS SO_CONLAI from ( select
                          { BuildQueryAllLocations(SearchParam.CAP_ID)}
                        ) dp 
 JOIN ( SELECT
		COUNT(DISTINCT(lst.DOI_TUONG_ID)) SO_DOITUONG ,
		COUNT(DISTINCT(CASE WHEN LST.TRANG_THAI_MUI_TIEM = 5 THEN LST.LICH_SU_TIEM_ID ELSE NULL END)) SO_HOAN ,
		COUNT(DISTINCT(CASE WHEN LPU.PHAN_UNG_ID IN(6, 7, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29,30) THEN LST.LICH_SU_TIEM_ID ELSE NULL END)) SO_TT ,
		COUNT(DISTINCT(CASE WHEN pu.PHAN_UNG_CHA_ID = 3 THEN LST.LICH_SU_TIEM_ID ELSE NULL END)) SO_TB ,
		cs.COSO_ID ,
		cs.TENCOSO TEN_CO_SO,{ QuerySelectByLocations(SearchParam.CAP_ID)}
                           
                             FROM
	LICH_SU_TIEM_2_COVID lst
	LEFT JOIN COSOTIEMCHUNG cs ON
		lst.CO_SO_ID = cs.COSO_ID
	LEFT JOIN LICH_SU_PHAN_UNG_SAU_TIEM LPU ON LPU.THEO_DOI_SAU_TIEM_ID  = LST.THEO_DOI_SAU_TIEM_ID 
LEFT JOIN PHAN_UNG_SAU_TIEM PU ON LPU.PHAN_UNG_ID  = pu.PHAN_UNG_SAU_TIEM_ID  
	LEFT JOIN VACXIN_2 vx ON
		vx.VACXIN_ID = lst.VACXIN_ID
	WHERE
	--	vx.KHANG_NGUYEN = 'Covid-19' AND
		 TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY, 'dd/mm/yyyy') AND TO_DATE(:DEN_NGAY, 'dd/mm/yyyy')
	GROUP BY
		{ QuerySelectByLocations(SearchParam.CAP_ID)}
                            ,cs.COSO_ID,cs.TENCOSO) a
                             on { QueryOrderByLocations(SearchParam.CAP_ID, "a")}LEFT JOIN (
	SELECT
		sum(CASE WHEN gd.LOAI_GIAO_DICH IN (1, 2) THEN gdvt.SO_LUONG ELSE 0 END) SO_NHAN ,
		cs.COSO_ID
	FROM
		GIAO_DICH gd
	LEFT JOIN GIAO_DICH_VAT_TU gdvt ON
		gd.GIAO_DICH_ID = gdvt.GIAO_DICH_ID
	LEFT JOIN VACXIN_2 Vx ON
		gdvt.VAT_TU_ID = vx.VAT_TU_ID
	LEFT JOIN KHO kn ON
		gd.KHO_NHAP = kn.KHO_ID
	LEFT JOIN COSOTIEMCHUNG cs ON
		kn.CO_SO_QUAN_LY = cs.COSO_ID
	WHERE
		vx.KHANG_NGUYEN = 'Covid-19' AND 
		TRUNC(Gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY, 'dd/mm/yyyy') AND TO_DATE(:DEN_NGAY, 'dd/mm/yyyy')
	GROUP BY
		cs.COSO_ID )n ON
	n.COSO_ID = a.COSO_ID
	LEFT JOIN 
	(
	select
sum(CASE WHEN gd.LOAI_GIAO_DICH IN (5) THEN gdvt.SO_LUONG ELSE 0 end) SO_SUDUNG
,sum(CASE WHEN gd.LOAI_GIAO_DICH IN (6) THEN gdvt.SO_LUONG ELSE 0 end) SO_HUY
,cs.COSO_ID
FROM GIAO_DICH gd 
LEFT JOIN GIAO_DICH_VAT_TU gdvt ON gd.GIAO_DICH_ID =gdvt.GIAO_DICH_ID 
LEFT JOIN VACXIN_2 Vx ON gdvt.VAT_TU_ID =vx.VAT_TU_ID 
LEFT JOIN KHO k ON gd.KHO_XUAT=k.KHO_ID
LEFT JOIN COSOTIEMCHUNG cs ON k.CO_SO_QUAN_LY =cs.COSO_ID 
WHERE vx.KHANG_NGUYEN ='Covid-19' AND 
TRUNC(Gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'dd/mm/yyyy')  AND  TO_DATE(:DEN_NGAY,'dd/mm/yyyy')
GROUP BY 
cs.COSO_ID
	)x ON x.COSO_ID = a.COSO_ID
	LEFT JOIN (
	SELECT sum(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2) THEN gdvt.SO_LUONG ELSE 0 end) TONG_NHAN
,cs.COSO_ID
FROM GIAO_DICH gd 
LEFT JOIN GIAO_DICH_VAT_TU gdvt ON gd.GIAO_DICH_ID =gdvt.GIAO_DICH_ID 
LEFT JOIN VACXIN_2 Vx ON gdvt.VAT_TU_ID =vx.VAT_TU_ID 
LEFT JOIN KHO kn ON gd.KHO_NHAP =kn.KHO_ID
LEFT JOIN COSOTIEMCHUNG cs ON kn.CO_SO_QUAN_LY =cs.COSO_ID 
WHERE vx.KHANG_NGUYEN ='Covid-19' AND 
TRUNC(Gd.NGAY_GIAO_DICH) < TO_DATE(:DEN_NGAY,'dd/mm/yyyy') + INTERVAL '1' DAY
GROUP BY cs.XA_ID,cs.COSO_ID
	)tn ON tn.COSO_ID = a.COSO_ID
	LEFT JOIN (
	select
sum(CASE WHEN gd.LOAI_GIAO_DICH IN (5,6,7,8) THEN gdvt.SO_LUONG ELSE 0 end) TONG_XUAT
,cs.COSO_ID
FROM GIAO_DICH gd 
LEFT JOIN GIAO_DICH_VAT_TU gdvt ON gd.GIAO_DICH_ID =gdvt.GIAO_DICH_ID 
LEFT JOIN VACXIN_2 Vx ON gdvt.VAT_TU_ID =vx.VAT_TU_ID 
LEFT JOIN KHO k ON gd.KHO_XUAT=k.KHO_ID
LEFT JOIN COSOTIEMCHUNG cs ON k.CO_SO_QUAN_LY =cs.COSO_ID 
WHERE vx.KHANG_NGUYEN ='Covid-19' AND 
TRUNC(Gd.NGAY_GIAO_DICH)< TO_DATE(:DEN_NGAY,'dd/mm/yyyy') + INTERVAL '1' DAY
GROUP BY 
cs.COSO_ID
	)tx ON tx.COSO_ID = a.COSO_ID
	";
            var p = new DynamicParameters();
            if (SearchParam.CAP_ID > 0)
            {
                p.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }
            // Every search binds TU_NGAY to the period start, because this report has no
            // cumulative mode.
            p.Add("TU_NGAY", SearchParam.TU_NGAY);
            p.Add("DEN_NGAY", SearchParam.TOI_NGAY);
            return this.Query<BC_COVID_TT_CHITIET>(sql, p).ToList();
        }

        /// <summary>
        /// Mild reactions grouped by location and by the DON_VI value from screening. SOT counts
        /// reaction 30, SUNG counts reaction 6, and KHAC counts other reactions whose parent is 2.
        /// Each is counted once per injection.
        /// </summary>
        private List<BC_COVID_TT> GetBC_TuyenTinh_PUTT(BaoCaoSearchBO SearchParam)
        {
            string sql = @$"select * from ( select
                          { BuildQueryAllLocations(SearchParam.CAP_ID)}
                        ) dp 
 JOIN ( SELECT 
KSL.DON_VI ,
COUNT(DISTINCT(CASE WHEN LPU.PHAN_UNG_ID = 30 THEN LST.LICH_SU_TIEM_ID ELSE NULL END)) SOT,
COUNT(DISTINCT(CASE WHEN LPU.PHAN_UNG_ID = 6 THEN LST.LICH_SU_TIEM_ID ELSE NULL END)) SUNG,
COUNT(DISTINCT(CASE WHEN LPU.PHAN_UNG_ID NOT IN (6,30) AND pu.PHAN_UNG_CHA_ID = 2 THEN LST.LICH_SU_TIEM_ID ELSE NULL END)) KHAC,{ QuerySelectByLocations(SearchParam.CAP_ID)}                  
                             FROM LICH_SU_TIEM_2_COVID Lst
LEFT JOIN KE_HOACH_TIEM KHT ON LST.KE_HOACH_TIEM_ID  = KHT.KE_HOACH_TIEM_ID 
LEFT JOIN KHAM_SANG_LOC KSL ON KHT.KE_HOACH_TIEM_ID =KSL.KE_HOACH_TIEM_ID 
LEFT JOIN LICH_SU_PHAN_UNG_SAU_TIEM LPU ON LPU.THEO_DOI_SAU_TIEM_ID  = LST.THEO_DOI_SAU_TIEM_ID 
LEFT JOIN PHAN_UNG_SAU_TIEM PU ON LPU.PHAN_UNG_ID  = pu.PHAN_UNG_SAU_TIEM_ID  
LEFT JOIN VACXIN_2 VX ON LST.VACXIN_ID =VX.VACXIN_ID 
LEFT JOIN COSOTIEMCHUNG CS ON LST.CO_SO_ID =CS.COSO_ID 
	WHERE
		vx.KHANG_NGUYEN = 'Covid-19' AND
	TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY, 'dd/mm/yyyy') AND TO_DATE(:DEN_NGAY, 'dd/mm/yyyy')
	GROUP BY
		{ QuerySelectByLocations(SearchParam.CAP_ID)},KSL.DON_VI
                            ) a
                             on { QueryOrderByLocations(SearchParam.CAP_ID, "a")}";
            var p = new DynamicParameters();
            if (SearchParam.CAP_ID > 0)
            {
                p.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }

            p.Add("TU_NGAY", SearchParam.TU_NGAY);
            p.Add("DEN_NGAY", SearchParam.TOI_NGAY);

            return this.Query<BC_COVID_TT>(sql, p).ToList();
        }

        /// <summary>
        /// Serious events, one row per injection whose reaction parent is 3. The listagg joins all
        /// such reaction descriptions for that injection into one comma-separated MO_TA.
        /// </summary>
        private List<BC_COVID_TB> GetBC_TuyenTinh_PUTB(BaoCaoSearchBO SearchParam)
        {
            string sql = @$"select * from ( select
                          { BuildQueryAllLocations(SearchParam.CAP_ID)}
                        ) dp 
 JOIN ( SELECT 
KSL.DON_VI ,
DT.HO_TEN ,
TO_CHAR(DT.NGAY_SINH,'DD/MM/YYYY') NGAY_SINH,
listagg(pu.MO_TA ,',') WITHIN GROUP (ORDER BY pu.MO_TA) MO_TA,
{ QuerySelectByLocations(SearchParam.CAP_ID)}                
 FROM LICH_SU_TIEM_2_COVID Lst
LEFT JOIN DOI_TUONG_2_COVID DT ON DT.DOI_TUONG_2_ID =LST.DOI_TUONG_ID 
LEFT JOIN KE_HOACH_TIEM KHT ON LST.KE_HOACH_TIEM_ID  = KHT.KE_HOACH_TIEM_ID 
LEFT JOIN KHAM_SANG_LOC KSL ON KHT.KE_HOACH_TIEM_ID =KSL.KE_HOACH_TIEM_ID 
LEFT JOIN LICH_SU_PHAN_UNG_SAU_TIEM LPU ON LPU.THEO_DOI_SAU_TIEM_ID  = LST.THEO_DOI_SAU_TIEM_ID 
LEFT JOIN PHAN_UNG_SAU_TIEM PU ON LPU.PHAN_UNG_ID  = pu.PHAN_UNG_SAU_TIEM_ID  
LEFT JOIN VACXIN_2 VX ON LST.VACXIN_ID =VX.VACXIN_ID 
LEFT JOIN COSOTIEMCHUNG CS ON LST.CO_SO_ID =CS.COSO_ID 
	WHERE
		vx.KHANG_NGUYEN = 'Covid-19' AND
TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:DEN_NGAY,'DD/MM/YYYY')
AND PU.PHAN_UNG_CHA_ID =3
GROUP BY{ QuerySelectByLocations(SearchParam.CAP_ID)} ,lst.LICH_SU_TIEM_ID,KSL.DON_VI ,DT.HO_TEN,DT.NGAY_SINH) a
                             on { QueryOrderByLocations(SearchParam.CAP_ID, "a")}";
            var p = new DynamicParameters();
            if (SearchParam.CAP_ID > 0)
            {
                p.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }

            p.Add("TU_NGAY", SearchParam.TU_NGAY);
            p.Add("DEN_NGAY", SearchParam.TOI_NGAY);
            return this.Query<BC_COVID_TB>(sql, p).ToList();
        }

        /// <summary>
        /// Facility detail, broken down by lot. Every stock subquery joins on both facility and lot
        /// number, so received, used, discarded and remaining figures are per lot at this facility.
        /// :COSO_ID is always bound and filters the injections, so a missing CO_SO_ID yields no
        /// rows.
        /// </summary>
        private List<BC_COVID_CS_CHITIET> GetBC_CoSo_ChiTiet(BaoCaoSearchBO SearchParam)
        {
            string sql = @$"select dp.*,a.*,n.*,x.*,(tn.TONG_NHAN - tx.TONG_XUAT) AS SO_CONLAI from ( select
                          { BuildQueryAllLocations(SearchParam.CAP_ID)}
                        ) dp 
 JOIN ( SELECT
		COUNT(DISTINCT(lst.DOI_TUONG_ID)) SO_DOITUONG ,
		COUNT(DISTINCT(CASE WHEN LST.TRANG_THAI_MUI_TIEM = 5 THEN LST.LICH_SU_TIEM_ID ELSE NULL END)) SO_HOAN ,
		COUNT(DISTINCT(CASE WHEN PU.PHAN_UNG_ID IN(6, 7, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29,30) THEN LST.LICH_SU_TIEM_ID ELSE NULL END)) SO_TT ,
		COUNT(DISTINCT(CASE WHEN PU.PHAN_UNG_ID IN(8, 9, 10, 11, 12, 13, 14) THEN LST.LICH_SU_TIEM_ID ELSE NULL END)) SO_TB ,
		ksl.DON_VI,
		Lst.LO_VACXIN ,
		cs.COSO_ID,cs.TENCOSO,{ QuerySelectByLocations(SearchParam.CAP_ID)}
                           
                             FROM
	LICH_SU_TIEM_2_COVID lst
	LEFT JOIN COSOTIEMCHUNG cs ON
		lst.CO_SO_ID = cs.COSO_ID
	LEFT JOIN LICH_SU_PHAN_UNG_SAU_TIEM pu ON
		lst.THEO_DOI_SAU_TIEM_ID = pu.THEO_DOI_SAU_TIEM_ID
	LEFT JOIN VACXIN_2 vx ON
		vx.VACXIN_ID = lst.VACXIN_ID
	LEFT JOIN KE_HOACH_TIEM KHT ON LST.KE_HOACH_TIEM_ID  = KHT.KE_HOACH_TIEM_ID 
LEFT JOIN KHAM_SANG_LOC KSL ON KHT.KE_HOACH_TIEM_ID =KSL.KE_HOACH_TIEM_ID 
	WHERE
		vx.KHANG_NGUYEN = 'Covid-19' AND
		 TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY, 'dd/mm/yyyy') AND TO_DATE(:DEN_NGAY, 'dd/mm/yyyy')
		AND cs.COSO_ID =:COSO_ID
	GROUP BY
		cs.COSO_ID,cs.TENCOSO,ksl.DON_VI,Lst.LO_VACXIN,
		{ QuerySelectByLocations(SearchParam.CAP_ID)}
                            ,cs.COSO_ID,cs.TENCOSO) a
                             on { QueryOrderByLocations(SearchParam.CAP_ID, "a")}LEFT JOIN (
	SELECT
		sum(CASE WHEN gd.LOAI_GIAO_DICH IN (1, 2) THEN gdvt.SO_LUONG ELSE 0 END) SO_NHAN ,
		GDVT.SO_LO ,
		cs.COSO_ID
	FROM
		GIAO_DICH gd
	LEFT JOIN GIAO_DICH_VAT_TU gdvt ON
		gd.GIAO_DICH_ID = gdvt.GIAO_DICH_ID
	LEFT JOIN VACXIN_2 Vx ON
		gdvt.VAT_TU_ID = vx.VAT_TU_ID
	LEFT JOIN KHO kn ON
		gd.KHO_NHAP = kn.KHO_ID
	LEFT JOIN COSOTIEMCHUNG cs ON
		kn.CO_SO_QUAN_LY = cs.COSO_ID
	WHERE
		vx.KHANG_NGUYEN = 'Covid-19' AND 
		TRUNC(Gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY, 'dd/mm/yyyy') AND TO_DATE(:DEN_NGAY, 'dd/mm/yyyy')
	GROUP BY 
		cs.COSO_ID ,GDVT.SO_LO )n ON
	n.COSO_ID = a.COSO_ID AND  n.SO_LO = a.LO_VACXIN
	LEFT JOIN 
	(
	select
sum(CASE WHEN gd.LOAI_GIAO_DICH IN (5) THEN gdvt.SO_LUONG ELSE 0 end) SO_SUDUNG
,sum(CASE WHEN gd.LOAI_GIAO_DICH IN (6) THEN gdvt.SO_LUONG ELSE 0 end) SO_HUY
,gdvt.SO_LO 
,cs.COSO_ID
FROM GIAO_DICH gd 
LEFT JOIN GIAO_DICH_VAT_TU gdvt ON gd.GIAO_DICH_ID =gdvt.GIAO_DICH_ID 
LEFT JOIN VACXIN_2 Vx ON gdvt.VAT_TU_ID =vx.VAT_TU_ID 
LEFT JOIN KHO k ON gd.KHO_XUAT=k.KHO_ID
LEFT JOIN COSOTIEMCHUNG cs ON k.CO_SO_QUAN_LY =cs.COSO_ID 
WHERE vx.KHANG_NGUYEN ='Covid-19' AND 
TRUNC(Gd.NGAY_GIAO_DICH) BETWEEN TO_DATE(:TU_NGAY,'dd/mm/yyyy')  AND  TO_DATE(:DEN_NGAY,'dd/mm/yyyy')
GROUP BY 
cs.COSO_ID,gdvt.SO_LO 
	)x ON x.COSO_ID = a.COSO_ID AND x.SO_LO = a.LO_VACXIN
	LEFT JOIN (
	SELECT sum(CASE WHEN gd.LOAI_GIAO_DICH IN (1,2) THEN gdvt.SO_LUONG ELSE 0 end) TONG_NHAN
,cs.COSO_ID,gdvt.SO_LO
FROM GIAO_DICH gd 
LEFT JOIN GIAO_DICH_VAT_TU gdvt ON gd.GIAO_DICH_ID =gdvt.GIAO_DICH_ID 
LEFT JOIN VACXIN_2 Vx ON gdvt.VAT_TU_ID =vx.VAT_TU_ID 
LEFT JOIN KHO kn ON gd.KHO_NHAP =kn.KHO_ID
LEFT JOIN COSOTIEMCHUNG cs ON kn.CO_SO_QUAN_LY =cs.COSO_ID 
WHERE vx.KHANG_NGUYEN ='Covid-19' AND 
TRUNC(Gd.NGAY_GIAO_DICH) < TO_DATE(:DEN_NGAY,'dd/mm/yyyy') + INTERVAL '1' DAY
GROUP BY cs.COSO_ID ,gdvt.SO_LO 
	)tn ON tn.COSO_ID = a.COSO_ID AND tn.SO_LO = a.LO_VACXIN
	LEFT JOIN (
	select
sum(CASE WHEN gd.LOAI_GIAO_DICH IN (5,6,7,8) THEN gdvt.SO_LUONG ELSE 0 end) TONG_XUAT
,cs.COSO_ID,gdvt.SO_LO 
FROM GIAO_DICH gd 
LEFT JOIN GIAO_DICH_VAT_TU gdvt ON gd.GIAO_DICH_ID =gdvt.GIAO_DICH_ID 
LEFT JOIN VACXIN_2 Vx ON gdvt.VAT_TU_ID =vx.VAT_TU_ID 
LEFT JOIN KHO k ON gd.KHO_XUAT=k.KHO_ID
LEFT JOIN COSOTIEMCHUNG cs ON k.CO_SO_QUAN_LY =cs.COSO_ID 
WHERE vx.KHANG_NGUYEN ='Covid-19' AND 
TRUNC(Gd.NGAY_GIAO_DICH)< TO_DATE(:DEN_NGAY,'dd/mm/yyyy') + INTERVAL '1' DAY
GROUP BY 
cs.COSO_ID,gdvt.SO_LO 
	)tx ON tx.COSO_ID = a.COSO_ID AND tx.SO_LO = a.LO_VACXIN
	";
            var p = new DynamicParameters();
            if (SearchParam.CAP_ID > 0)
            {
                p.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }

            // COSO_ID is always bound, because the facility filter in the SQL is unconditional.
            p.Add("COSO_ID", SearchParam.CO_SO_ID);
            p.Add("TU_NGAY", SearchParam.TU_NGAY);
            p.Add("DEN_NGAY", SearchParam.TOI_NGAY);

            return this.Query<BC_COVID_CS_CHITIET>(sql, p).ToList();
        }

        /// <summary>
        /// Facility-level mild reactions, filtered to one facility in the join condition. This
        /// overload runs against the connection taken from cnn.NIIS_VALUE.
        /// </summary>
        private List<BC_COVID_TT> GetBC_CoSo_PUTT(Model.TCMR.TCMR_TYPE cnn, BaoCaoSearchBO SearchParam)
        {
            string sql = @$"select * from ( select
                          { BuildQueryAllLocations(SearchParam.CAP_ID)}
                        ) dp 
 JOIN ( SELECT 
KSL.DON_VI ,
COUNT(DISTINCT(CASE WHEN LPU.PHAN_UNG_ID = 30 THEN LST.LICH_SU_TIEM_ID ELSE NULL END)) SOT,
COUNT(DISTINCT(CASE WHEN LPU.PHAN_UNG_ID = 6 THEN LST.LICH_SU_TIEM_ID ELSE NULL END)) SUNG,
COUNT(DISTINCT(CASE WHEN LPU.PHAN_UNG_ID NOT IN (6,30) AND pu.PHAN_UNG_CHA_ID = 2 THEN LST.LICH_SU_TIEM_ID ELSE NULL END)) KHAC,{ QuerySelectByLocations(SearchParam.CAP_ID)}
,CS.COSO_ID
                             FROM LICH_SU_TIEM_2_COVID Lst
LEFT JOIN KE_HOACH_TIEM KHT ON LST.KE_HOACH_TIEM_ID  = KHT.KE_HOACH_TIEM_ID 
LEFT JOIN KHAM_SANG_LOC KSL ON KHT.KE_HOACH_TIEM_ID =KSL.KE_HOACH_TIEM_ID 
LEFT JOIN LICH_SU_PHAN_UNG_SAU_TIEM LPU ON LPU.THEO_DOI_SAU_TIEM_ID  = LST.THEO_DOI_SAU_TIEM_ID 
LEFT JOIN PHAN_UNG_SAU_TIEM PU ON LPU.PHAN_UNG_ID  = pu.PHAN_UNG_SAU_TIEM_ID  
LEFT JOIN VACXIN_2 VX ON LST.VACXIN_ID =VX.VACXIN_ID 
LEFT JOIN COSOTIEMCHUNG CS ON LST.CO_SO_ID =CS.COSO_ID 
	WHERE
		vx.KHANG_NGUYEN = 'Covid-19' AND
	TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY, 'dd/mm/yyyy') AND TO_DATE(:DEN_NGAY, 'dd/mm/yyyy')
	GROUP BY
		{ QuerySelectByLocations(SearchParam.CAP_ID)},CS.COSO_ID,KSL.DON_VI
                            ) a
                             on { QueryOrderByLocations(SearchParam.CAP_ID, "a")} and a.COSO_ID = :COSO_ID";
            var p = new DynamicParameters();
            if (SearchParam.CAP_ID > 0)
            {
                p.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }

            p.Add("TU_NGAY", SearchParam.TU_NGAY);
            p.Add("COSO_ID", SearchParam.CO_SO_ID);
            p.Add("DEN_NGAY", SearchParam.TOI_NGAY);
            return this.Query<BC_COVID_TT>(sql, cnn.NIIS_VALUE, p).ToList();
        }

        /// <summary>
        /// Facility-level serious events, one row per injection with a parent-3 reaction. It is
        /// filtered to one facility and run on the connection from cnn.NIIS_VALUE.
        /// </summary>
        private List<BC_COVID_TB> GetBC_CoSo_PUTB(Model.TCMR.TCMR_TYPE cnn, BaoCaoSearchBO SearchParam)
        {
            string sql = @$"select * from ( select
                          { BuildQueryAllLocations(SearchParam.CAP_ID)}
                        ) dp 
 JOIN ( SELECT 
KSL.DON_VI ,
DT.HO_TEN ,
TO_CHAR(DT.NGAY_SINH,'DD/MM/YYYY') NGAY_SINH,
listagg(pu.MO_TA ,',') WITHIN GROUP (ORDER BY pu.MO_TA) MO_TA,
{ QuerySelectByLocations(SearchParam.CAP_ID)} ,CS.COSO_ID              
 FROM LICH_SU_TIEM_2_COVID Lst
LEFT JOIN DOI_TUONG_2_COVID DT ON DT.DOI_TUONG_2_ID =LST.DOI_TUONG_ID 
LEFT JOIN KE_HOACH_TIEM KHT ON LST.KE_HOACH_TIEM_ID  = KHT.KE_HOACH_TIEM_ID 
LEFT JOIN KHAM_SANG_LOC KSL ON KHT.KE_HOACH_TIEM_ID =KSL.KE_HOACH_TIEM_ID 
LEFT JOIN LICH_SU_PHAN_UNG_SAU_TIEM LPU ON LPU.THEO_DOI_SAU_TIEM_ID  = LST.THEO_DOI_SAU_TIEM_ID 
LEFT JOIN PHAN_UNG_SAU_TIEM PU ON LPU.PHAN_UNG_ID  = pu.PHAN_UNG_SAU_TIEM_ID  
LEFT JOIN VACXIN_2 VX ON LST.VACXIN_ID =VX.VACXIN_ID 
LEFT JOIN COSOTIEMCHUNG CS ON LST.CO_SO_ID =CS.COSO_ID 
	WHERE
		vx.KHANG_NGUYEN = 'Covid-19' AND
TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:DEN_NGAY,'DD/MM/YYYY')
AND PU.PHAN_UNG_CHA_ID =3
GROUP BY{ QuerySelectByLocations(SearchParam.CAP_ID)} ,lst.LICH_SU_TIEM_ID,KSL.DON_VI ,DT.HO_TEN,DT.NGAY_SINH,cs.COSO_ID) a
                             on { QueryOrderByLocations(SearchParam.CAP_ID, "a")} and a.COSO_ID = :COSO_ID";
            var p = new DynamicParameters();
            if (SearchParam.CAP_ID > 0)
            {
                p.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }
            p.Add("COSO_ID", SearchParam.CO_SO_ID);
            p.Add("TU_NGAY", SearchParam.TU_NGAY);
            p.Add("DEN_NGAY", SearchParam.TOI_NGAY);
            return this.Query<BC_COVID_TB>(sql, cnn.NIIS_VALUE, p).ToList();
        }

        /// <summary>
        /// Builds the location list that every report keys on. It returns the select list and FROM
        /// clause of the inner "dp" subquery, and the caller supplies the leading "select". Level 0
        /// returns all active provinces, 1 the provinces of one region, 2 the districts of one
        /// province, 3 the communes of one district, and 4 a single commune. Any other level
        /// returns an empty string, so callers must pass a value from 0 to 4.
        /// </summary>
        private string BuildQueryAllLocations(int capID)
        {
            string sql = "";
            if (capID == 0)
            {
                sql += @$"l.TINH_ID AS LocationId, l.TENTINH AS TEN_DIA_PHUONG   FROM TINH l WHERE l.IS_ACTIVE=0  ";
            }
            else if (capID == 1)
            {
                sql += @$"l.TINH_ID AS LocationId, l.TENTINH AS TEN_DIA_PHUONG   FROM TINH l WHERE l.IS_ACTIVE=0  AND l.VUNG_MIEN=:PARENTID ";
            }
            else if (capID == 2)
            {
                sql += @$"l.HUYEN_ID AS LocationId, l.TENHUYEN AS TEN_DIA_PHUONG   FROM HUYEN l WHERE l.IS_ACTIVE=0  AND l.TINH_ID=:PARENTID ";
            }
            else if (capID == 3)
            {
                sql += @$"l.XA_ID AS LocationId, l.TENXA AS TEN_DIA_PHUONG   FROM XA l WHERE l.IS_ACTIVE=0  AND l.HUYEN_ID=:PARENTID ";
            }
            else if (capID == 4)
            {
                sql += @$"l.XA_ID AS LocationId, l.TENXA AS TEN_DIA_PHUONG   FROM XA l WHERE l.IS_ACTIVE=0  AND l.XA_ID=:PARENTID ";
            }
            return sql;
        }

        /// <summary>
        /// Returns the facility columns that the aggregate subqueries both select and group by. The
        /// list must always contain the column that QueryOrderByLocations joins on for the same
        /// level (TINH_ID for 0 and 1, HUYEN_ID for 2, XA_ID for 3 and 4). Without it, the
        /// "a.TINH_ID = dp.LocationId" style join refers to a column the subquery never exposes.
        /// </summary>
        private string QuerySelectByLocations(int capID)
        {
            string sql = "";
            if ((capID == 0) || (capID == 1))
            {
                sql += @$" CS.VUNG_MIEN_ID,  CS.TINH_ID  ";
            }
            else if (capID == 2)
            {
                sql += @$" CS.HUYEN_ID, CS.TINH_ID ";
            }
            else if (capID == 3)
            {
                sql += @$" CS.Xa_ID , CS.HUYEN_ID ";
            }
            else if (capID == 4)
            {
                sql += @$"  CS.Xa_ID ";
            }
            return sql;
        }

        /// <summary>
        /// Picks the value bound to :PARENTID, which is the parent of the rows listed by
        /// BuildQueryAllLocations. Level 1 uses the region, 2 the province, 3 the district and 4
        /// the commune itself. Level 0 returns 0, but callers never bind it, because the level 0
        /// location query has no :PARENTID placeholder.
        /// </summary>
        private int BuildQueryGetParentId(BaoCaoSearchBO SearchParam)
        {
            if (SearchParam.CAP_ID == 1)
            {
                return SearchParam.VUNG_MIEN_ID;

            }
            else if (SearchParam.CAP_ID == 2)
            {
                return SearchParam.TINH_ID;
            }
            else if (SearchParam.CAP_ID == 3)
            {
                return SearchParam.HUYEN_ID;
            }
            else if (SearchParam.CAP_ID == 4)
            {
                return SearchParam.XA_ID;
            }
            return 0;
        }

        /// <summary>
        /// Builds the join condition from a subquery alias to dp.LocationId. The column chosen here
        /// has to match both the level of BuildQueryAllLocations and the columns from
        /// QuerySelectByLocations. For example, level 2 yields "x.HUYEN_ID = dp.LocationId", which
        /// works only because level 2 groups by CS.HUYEN_ID.
        /// </summary>
        private string QueryOrderByLocations(int capID, string pre)
        {
            string sql = "";
            if ((capID == 0) || (capID == 1))
            {
                sql += pre + ".TINH_ID = dp.LocationId ";
            }
            else if (capID == 2)
            {
                sql += pre + ".HUYEN_ID = dp.LocationId ";
            }
            else if (capID == 3)
            {
                sql += pre + " .XA_ID = dp.LocationId ";
            }
            else if (capID == 4)
            {
                sql += pre + " .XA_ID = dp.LocationId ";
            }
            return sql;
        }


        #region BAO CAO TIEN DO TRIEN KHAI

        /// <summary>
        /// Vaccination and feedback figures per facility, read from pre-aggregated tables. Daily
        /// periods (KY_BAO_CAO 1) read the detail table, and every other period reads the summary
        /// table. A commune id, when set, takes precedence over CAP_ID. With no commune and a
        /// CAP_ID other than 1, 2 or 3, no location filter is applied.
        /// </summary>
        public List<BC_COVID_THEODOITIENDOPHANHOI> GetBC_TD_TD_PHANHOI(BaoCaoCovidTheoDoiTienDoPhanHoiSearch searchParams)
        {
            var parameters = new DynamicParameters();
            string dieuKienTimDiaDiem = "";

            // Đia bàn là xã 
            if (searchParams.XA_ID > 0)
            {
                dieuKienTimDiaDiem = " AND bc.XA_ID = :P_XA_ID ";
                parameters.Add("P_XA_ID", searchParams.XA_ID);
            }
            else
            {
                // tìm theo huyện 
                if (searchParams.CAP_ID == 3)
                {
                    dieuKienTimDiaDiem = " AND bc.HUYEN_ID = :P_HUYEN_ID ";
                    parameters.Add("P_HUYEN_ID", searchParams.HUYEN_ID);
                }
                // tìm theo tỉnh 
                else if (searchParams.CAP_ID == 2)
                {
                    dieuKienTimDiaDiem = " AND bc.TINH_ID = :P_TINH_ID ";
                    parameters.Add("P_TINH_ID", searchParams.TINH_ID);
                }
                // tìm theo Khu vực/Vùng miền 
                else if (searchParams.CAP_ID == 1)
                {
                    dieuKienTimDiaDiem = " AND bc.KHU_VUC = :P_VUNG_MIEN_ID ";
                    parameters.Add("P_VUNG_MIEN_ID", searchParams.VUNG_MIEN_ID);
                }
            }

            // Feedback rates are responses per 100 people injected, rounded to 2 places, and 0
            // when nobody of that sex was injected. For example, 45 responses out of 60 men gives
            // 75.
            string sql = $@"select 
                TEN_CO_SO TEN_CO_SO_Y_TE,
                sum(TONG_SO_NAM_TIEM)+sum(TONG_SO_NU_TIEM) TONG_SO_NGUOI_TIEM,
                sum(TONG_SO_NAM_TIEM) TONG_SO_NGUOI_TIEM_NAM,
                sum(TONG_SO_NU_TIEM) TONG_SO_NGUOI_TIEM_NU,
                sum(TONG_SO_NAM_PHAN_HOI)+sum(TONG_SO_NU_PHAN_HOI) TONG_SO_NGUOI_PHAN_HOI, 
                sum(TONG_SO_NAM_PHAN_HOI) TONG_SO_NGUOI_PHAN_HOI_NAM,
                sum(TONG_SO_NU_PHAN_HOI) TONG_SO_NGUOI_PHAN_HOI_NU,
                sum(TONG_SO_NGUOI_PHAN_UNG) TONG_SO_PHAN_UNG,
                case when sum(TONG_SO_NAM_TIEM) !=0 then round(sum(TONG_SO_NAM_PHAN_HOI)*100/sum(TONG_SO_NAM_TIEM),2) else 0 end TI_LE_PHAN_HOI_NAM,
                case when sum(TONG_SO_NU_TIEM) !=0 then round(sum(TONG_SO_NU_PHAN_HOI)*100/sum(TONG_SO_NU_TIEM),2) else 0 end TI_LE_PHAN_HOI_NU                
            from bc_td_td_phanhoi_{ (searchParams.KY_BAO_CAO == 1 ? "chitiet" : "tonghop") } bc
            where 1=1 ";
            string dieuKienTimTheoBaoCao = "";

            switch (searchParams.KY_BAO_CAO)
            {
                // Hàng ngày 
                case 1:
                    // Dates are turned into numbers of the form yyyyMMdd so they can be compared
                    // with NGAY_TOHOP as plain numbers. For example, 15/03/2021 becomes 20210315.
                    // Convert.ToDateTime reads the text using the current culture. If the
                    // formatted text does not parse, the bound value stays 0.
                    decimal tuNgay;
                    decimal.TryParse(Convert.ToDateTime(searchParams.TU_NGAY).ToString("yyyyMMdd"), out tuNgay);

                    decimal denNgay;
                    decimal.TryParse(Convert.ToDateTime(searchParams.DEN_NGAY).ToString("yyyyMMdd"), out denNgay);

                    dieuKienTimTheoBaoCao =
                        " AND bc.NGAY_TONG_HOP >= :TU_NGAY AND bc.NGAY_TONG_HOP <= :DEN_NGAY ";

                    parameters.Add("TU_NGAY", tuNgay);
                    parameters.Add("DEN_NGAY", denNgay);
                    break;
                // Theo tháng 
                case 2:
                    dieuKienTimTheoBaoCao = " AND bc.THANG = :P_THANG ";
                    parameters.Add("P_THANG", searchParams.THANG_QUY);
                    break;
                // Theo quý 
                case 3:
                    dieuKienTimTheoBaoCao = " AND bc.QUY = :P_QUY ";
                    parameters.Add("P_QUY", searchParams.THANG_QUY);
                    break;
                // Theo năn 
                case 4:
                    dieuKienTimTheoBaoCao = " AND bc.NAM = :P_NAM ";
                    parameters.Add("P_NAM", searchParams.NAM);
                    break;
                // Any other period code adds no time filter, so all periods in the table are
                // summed.
                default:
                    break;
            }


            if (searchParams.VACXIN.HasValue)
            {
                dieuKienTimTheoBaoCao += " AND bc.VAC_XIN_ID = :P_VAC_XIN_ID ";
                parameters.Add("P_VAC_XIN_ID", searchParams.VACXIN);
            }


            // A MUI_TIEM of 0 means all doses, so no dose filter is added.
            if (searchParams.MUI_TIEM != 0)
            {
                dieuKienTimTheoBaoCao += " AND bc.SO_MUI = :P_MUI_TIEM ";
                parameters.Add("P_MUI_TIEM", searchParams.MUI_TIEM);
            }

            if (searchParams.CO_SO_Y_TE.HasValue)
            {
                dieuKienTimTheoBaoCao += " AND bc.CO_SO_ID = :P_CO_SO_Y_TE ";
                parameters.Add("P_CO_SO_Y_TE", searchParams.CO_SO_Y_TE);
            }

            // Figures are grouped by facility name, so two facilities with the same name are
            // merged into one row.
            sql += $@"{dieuKienTimDiaDiem} {dieuKienTimTheoBaoCao} GROUP BY bc.ten_co_so ";

            var data = this.Query<BC_COVID_THEODOITIENDOPHANHOI>(sql, parameters).ToList();

            return data;
        }
        /// <summary>
        /// Counts subjects that each facility's user accounts entered on the given day. A subject
        /// is tied to a facility through MA_COSO_DUYET, which must equal the account's login name.
        /// Only active facilities, accounts and subjects in the province are counted.
        /// </summary>
        public List<BC_COVID_KETQUATIEMTHEONGAY_DT> GetDataBaoCaoKetQuaTiemTheoNgayDT(BaoCaoCovidKetQuaTrienKhaiSearch searchParams, string ngayxem)
        {
            var parameters = new DynamicParameters();

            var sql = @$"select a.TENCOSO as TENCOSO, count(*) as SO_DOI_TUONG 
                from COSOTIEMCHUNG a
                join DM_NGUOIDUNG b on a.COSO_ID = b.COSO_ID
                join DOI_TUONG_2_COVID c on c.MA_COSO_DUYET = b.TENDANGNHAP
                --join LICH_SU_TIEM_2 d on d.DOI_TUONG_ID = c.DOI_TUONG_2_ID
                where a.TINH_ID = :TinhID
                and a.IS_ACTIVE = 0
                and b.IS_ACTIVE =0
                and c.IS_ACTIVE =0
                --and trunc(d.NGAY_TAO) = trunc(d.NGAY_TIEM) 
                and trunc(c.NGAY_TAO) = to_date(:ngayxem,'dd/mm/yyyy')
                group by a.TENCOSO";
            parameters.Add("TinhID", searchParams.TINH_ID);
            parameters.Add("ngayxem", ngayxem);

            return this.Query<BC_COVID_KETQUATIEMTHEONGAY_DT>(sql, parameters).ToList();
        }

        /// <summary>
        /// Counts injection records of subjects entered on the given day, where the injection was
        /// recorded on the same day it was given.
        /// </summary>
        public List<BC_COVID_KETQUATIEMTHEONGAY_MT> GetDataBaoCaoKetQuaTiemTheoNgayMuiTiem(BaoCaoCovidKetQuaTrienKhaiSearch searchParams, string ngayxem)
        {
            var parameters = new DynamicParameters();

            var sql = @$"select a.TENCOSO, count(*) as SO_MUI_TIEM_NHAP_MOI from COSOTIEMCHUNG a
                join DM_NGUOIDUNG b on a.COSO_ID = b.COSO_ID
                join DOI_TUONG_2_COVID c on c.MA_COSO_DUYET = b.TENDANGNHAP
                join LICH_SU_TIEM_2 d on d.DOI_TUONG_ID = c.DOI_TUONG_2_ID
                where a.TINH_ID = :TinhID
                and a.IS_ACTIVE = 0
                and b.IS_ACTIVE =0
                and c.IS_ACTIVE =0
                and trunc(d.NGAY_TAO) = trunc(d.NGAY_TIEM) 
                and trunc(c.NGAY_TAO) = to_date(:ngayxem,'dd/mm/yyyy')
                group by a.TENCOSO";
            parameters.Add("TinhID", searchParams.TINH_ID);
            parameters.Add("ngayxem", ngayxem);

            return this.Query<BC_COVID_KETQUATIEMTHEONGAY_MT>(sql, parameters).ToList();
        }

        /// <summary>
        /// Counts injection records created on the given day for an injection given on a different
        /// day, which is recorded here as BACK_DATE.
        /// </summary>
        public List<BC_COVID_KETQUATIEMTHEONGAY_BD> GetDataBaoCaoKetQuaTiemTheoNgayBackdate(BaoCaoCovidKetQuaTrienKhaiSearch searchParams, string ngayxem)
        {
            var parameters = new DynamicParameters();

            var sql = @$"select a.TENCOSO, count(*) as BACK_DATE from COSOTIEMCHUNG a
                join DM_NGUOIDUNG b on a.COSO_ID = b.COSO_ID
                join DOI_TUONG_2_COVID c on c.MA_COSO_DUYET = b.TENDANGNHAP
                join LICH_SU_TIEM_2 d on d.DOI_TUONG_ID = c.DOI_TUONG_2_ID
                where a.TINH_ID = :TinhID
                and a.IS_ACTIVE = 0
                and b.IS_ACTIVE =0
                and c.IS_ACTIVE =0
                and trunc(d.NGAY_TAO) <> trunc(d.NGAY_TIEM) 
                and trunc(d.NGAY_TAO) = to_date(:ngayxem,'dd/mm/yyyy')
                group by a.TENCOSO";
            parameters.Add("TinhID", searchParams.TINH_ID);
            parameters.Add("ngayxem", ngayxem);

            return this.Query<BC_COVID_KETQUATIEMTHEONGAY_BD>(sql, parameters).ToList();
        }

        /// <summary>
        /// Vaccinated counts per area, for the period and cumulatively. DiaBanTemp lists the areas.
        /// CoSoTemp maps each facility to the id of the area it belongs to, so both must be built
        /// for the same level. A commune id, when set, takes precedence over CAP_ID.
        /// </summary>
        public List<BC_COVID_KETQUATRIENKHAI> GetDataBaoCaoKetQuaTrienKhai(BaoCaoCovidKetQuaTrienKhaiSearch searchParams)
        {
            var p = new DynamicParameters();

            string danhSachDiaDiem = "";
            string danhSachDiaDiem_CoSo = "";

            // Đia bàn là xã 
            if (searchParams.XA_ID > 0)
            {
                // danh sách địa phương trong đơn vị 
                danhSachDiaDiem = @$" SELECT
                                xa.tenxa diaban,   
                                xa.xa_id ID
                              FROM XA
                              WHERE xa.IS_ACTIVE =0
                              AND XA.XA_ID = :P_XA_ID ";

                danhSachDiaDiem_CoSo = @$"SELECT COSO_ID,
                            TENCOSO,   
                            XA_ID ID
                          FROM COSOTIEMCHUNG
                          WHERE IS_ACTIVE =0
                          AND COSOTIEMCHUNG.XA_ID = :P_XA_ID ";
                p.Add("P_XA_ID", searchParams.XA_ID);


            }
            else
            {


                // tim theo huyen 
                if (searchParams.CAP_ID == (int)DiaBanEnum.Huyen)
                {
                    // danh sách địa phương trong đơn vị 
                    danhSachDiaDiem = @$" SELECT
                                xa.tenxa diaban,   
                                xa.xa_id ID
                              FROM XA
                              JOIN HUYEN huyen on xa.HUYEN_ID = huyen.HUYEN_ID
                              WHERE xa.IS_ACTIVE =0
                              AND xa.HUYEN_ID    = :P_HUYEN_ID ";

                    // At district level only facilities with PHANLOAI 0 and HINHTHUC 4 are
                    // counted. The other levels do not filter by HINHTHUC.
                    danhSachDiaDiem_CoSo = @$"SELECT COSO_ID,
                                TENCOSO,   
                                XA_ID ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              AND HUYEN_ID    = :P_HUYEN_ID
                              AND TINH_ID = :P_TINH_ID
                              AND PHANLOAI    = 0
                              AND HINHTHUC = 4 ";


                    p.Add("P_HUYEN_ID", searchParams.HUYEN_ID);
                    p.Add("P_TINH_ID", searchParams.TINH_ID);
                }
                // tim theo Tinh 
                else if (searchParams.CAP_ID == (int)DiaBanEnum.Tinh)
                {
                    // danh sách địa phương trong đơn vị 
                    danhSachDiaDiem = @$" SELECT
                                huyen.tenhuyen diaban,   
                                huyen.huyen_id ID
                              FROM huyen
                              WHERE huyen.IS_ACTIVE =0
                              AND TINH_ID = :P_TINH_ID ";

                    danhSachDiaDiem_CoSo = @$"SELECT a.COSO_ID,
                              b.TENHUYEN TENCOSO,
                              b.HUYEN_ID ID
                            FROM COSOTIEMCHUNG a
                            JOIN  HUYEN b on a.HUYEN_ID = b.HUYEN_ID
                            WHERE 
                            a.TINH_ID    = b.TINH_ID
                            AND a.IS_ACTIVE  =0
                            AND b.IS_ACTIVE          =0
                            AND a.PHANLOAI   = 0
                            AND b.TINH_ID            = :P_TINH_ID ";

                    p.Add("P_TINH_ID", searchParams.TINH_ID);

                }
                //tim theo Khu vực 
                else if (searchParams.CAP_ID == (int)DiaBanEnum.Vung_Mien)
                {
                    // danh sách địa phương trong đơn vị 
                    danhSachDiaDiem = @$" SELECT
                                tinh.tentinh diaban,   
                                tinh.tinh_id ID
                              FROM tinh
                              WHERE tinh.IS_ACTIVE =0
                              AND tinh.VUNG_MIEN            = :P_VUNG_MIEN_ID ";

                    danhSachDiaDiem_CoSo = @$"SELECT a.COSO_ID,
                              b.TENTINH TENCOSO,
                              b.TINH_ID ID
                            FROM COSOTIEMCHUNG a
                              JOIN TINH b on a.TINH_ID     = b.TINH_ID
                            WHERE a.IS_ACTIVE =0
                            AND b.IS_ACTIVE            = 0
                            AND a.PHANLOAI    = 0
                            AND b.VUNG_MIEN            = :P_VUNG_MIEN_ID ";
                    p.Add("P_VUNG_MIEN_ID", searchParams.VUNG_MIEN_ID);

                }
                else if (searchParams.CAP_ID == (int)DiaBanEnum.Tat_Ca)
                {
                    // danh sách địa phương trong đơn vị 
                    danhSachDiaDiem = @$" SELECT
                                tinh.tentinh diaban,   
                                tinh.tinh_id ID
                              FROM tinh
                              WHERE tinh.IS_ACTIVE =0 ";


                    danhSachDiaDiem_CoSo = @$"SELECT a.COSO_ID,
                              b.TENTINH TENCOSO,
                              b.TINH_ID ID
                            FROM COSOTIEMCHUNG a
                            JOIN TINH b on a.TINH_ID     = b.TINH_ID
                            WHERE a.IS_ACTIVE =0
                            AND a.PHANLOAI    = 0
                            AND b.IS_ACTIVE            = 0 ";
                }
            }

            var queryChungDoiTuong = "";
            var queryChungLuyKeDoiTuong = "";
            // The parsed value is the end date, and its year sets where the cumulative range
            // starts. ParseExact throws unless DEN_NGAY is exactly in dd/MM/yyyy form.
            var tuNgay = DateTime.ParseExact(searchParams.DEN_NGAY, "dd/MM/yyyy", CultureInfo.CurrentCulture);
            var queryChung = "";

            // vacxin 
            if (searchParams.VACXIN.HasValue)
            {
                queryChung += " AND lst.vacxin_id = :P_VAC_XIN_ID  ";
                p.Add("P_VAC_XIN_ID", searchParams.VACXIN);
            }

            // theo dõi
            if (searchParams.MUI_TIEM.HasValue && searchParams.MUI_TIEM == (int)MuiTiemEnum.TheoDoi)
            {
                queryChungDoiTuong = @" AND TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY, 'dd/mm/yyyy') AND TO_DATE(:DEN_NGAY, 'dd/mm/yyyy') ";
                p.Add("TU_NGAY", searchParams.TU_NGAY);
                p.Add("DEN_NGAY", searchParams.DEN_NGAY);

                queryChungLuyKeDoiTuong = " AND TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY_LUY_KE, 'dd/mm/yyyy') AND TO_DATE(:DEN_NGAY, 'dd/mm/yyyy') ";
                p.Add("TU_NGAY_LUY_KE", $"01/01/{tuNgay.Year}");


            }
            // tiêm chủng 
            else if (searchParams.MUI_TIEM.HasValue && searchParams.MUI_TIEM == (int)MuiTiemEnum.TiemChung)
            {

                queryChungDoiTuong = @" AND TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY, 'dd/mm/yyyy') AND TO_DATE(:DEN_NGAY, 'dd/mm/yyyy') ";
                p.Add("TU_NGAY", searchParams.TU_NGAY);
                p.Add("DEN_NGAY", searchParams.DEN_NGAY);

                queryChungLuyKeDoiTuong = " AND TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY_LUY_KE, 'dd/mm/yyyy') AND TO_DATE(:DEN_NGAY, 'dd/mm/yyyy') ";
                p.Add("TU_NGAY_LUY_KE", $"01/01/{tuNgay.Year}");

                queryChung += " AND lst.thu_tu_mui_tiem = :P_MUI_TIEM ";
                p.Add("P_MUI_TIEM", searchParams.MUI_TIEM);
            }
            // đủ mũi covid 
            else if (searchParams.MUI_TIEM.HasValue && searchParams.MUI_TIEM == (int)MuiTiemEnum.DuMui)
            {
                // For full-course counts, the date tested is the date the subject completed the
                // course, not the injection date. Only subjects flagged du_mui_covid = 1 are
                // counted.
                queryChungDoiTuong = " AND TRUNC(dt.ngay_du_mui_covid) BETWEEN TO_DATE(:TU_NGAY, 'dd/mm/yyyy') AND TO_DATE(:DEN_NGAY, 'dd/mm/yyyy') ";
                p.Add("TU_NGAY", searchParams.TU_NGAY);
                p.Add("DEN_NGAY", searchParams.DEN_NGAY);

                queryChungLuyKeDoiTuong = " AND TRUNC(dt.ngay_du_mui_covid) BETWEEN TO_DATE(:TU_NGAY_LUY_KE, 'dd/mm/yyyy') AND TO_DATE(:DEN_NGAY, 'dd/mm/yyyy') ";
                p.Add("TU_NGAY_LUY_KE", $"01/01/{tuNgay.Year}");

                queryChung += " AND dt.du_mui_covid = 1 ";

            }

            // đã được tiêm 
            var sqlKetQua = @$"WITH DiaBanTemp AS
                                  ( {danhSachDiaDiem} ),
                    CoSoTemp AS 
                        ( {danhSachDiaDiem_CoSo} )
                    select 
                        bc.diaban DIA_DIEM
                        ,sum(bc.so_doi_tuong_da_tiem) as SO_DOI_TUONG_DA_TIEM_CHUNG
                        ,sum(bc.so_doi_tuong_da_tiem_luy_ke) as LUY_KE_SO_DT_DA_TIEM_CHUNG
                    from
                    (
                    select 
                        diaban.diaban                       diaban
                        , count(distinct doi_tuong_id)      so_doi_tuong_da_tiem
                        , 0                                 so_doi_tuong_da_tiem_luy_ke
                    from lich_su_tiem_2 lst
                    join CoSoTemp cs on lst.co_so_id = cs.coso_id    
                    JOIN DiaBanTemp diaban ON cs.id = diaban.id
                    join doi_tuong_2_covid dt on lst.doi_tuong_id = dt.doi_tuong_2_id
                    where lst.is_active = 0 and dt.is_active = 0
                    and lst.vacxin_id in (select vacxin_id from vacxin_2 where is_active = 0 and covid = 1)
                    and lst.trang_thai_mui_tiem = 2
                    {queryChungDoiTuong}{queryChung}
                    group by diaban.diaban
                    UNION ALL
                    select 
                        diaban.diaban                       diaban
                        ,0                                  so_doi_tuong_da_tiem
                        , count(distinct doi_tuong_id)      so_doi_tuong_da_tiem_luy_ke
                    from lich_su_tiem_2 lst
                    join CoSoTemp cs on lst.co_so_id = cs.coso_id    
                    JOIN DiaBanTemp diaban ON cs.id = diaban.id
                    join doi_tuong_2_covid dt on lst.doi_tuong_id = dt.doi_tuong_2_id
                    where lst.is_active = 0 and dt.is_active = 0
                    and lst.vacxin_id in (select vacxin_id from vacxin_2 where is_active = 0 and covid = 1)                    
                    and lst.trang_thai_mui_tiem = 2
                    {queryChungLuyKeDoiTuong}{queryChung}
                    group by diaban.diaban
                    ) bc
                    group by bc.diaban";


            return this.Query<BC_COVID_KETQUATRIENKHAI>(sqlKetQua, p).ToList();


        }

        /// <summary>
        /// Adverse reactions per facility group. TONG_SO_NGUOI_PHAN_UNG counts distinct people,
        /// while TONG_SO_PHAN_UNG and the columns per reaction count reaction records. The
        /// is_active tests on the left-joined reaction tables sit in the WHERE clause, so only
        /// injections that have an active reaction record with parent 5 are counted. Reaction id 1
        /// is always excluded.
        /// </summary>
        public List<BC_COVID_PHANUNGSAUTIEM> GetDataBaoCaoPhanUngSauTiem(BaoCaoCovidPhanUngSauTiemSearch searchParams)
        {
            var p = new DynamicParameters();

            var dieuKienTimDiaDiem = "";

            // Đia bàn là xã 
            if (searchParams.XA_ID > 0)
            {
                // danh sách địa phương trong đơn vị 
                dieuKienTimDiaDiem = @$"SELECT COSO_ID,
                            TENCOSO,   
                            XA_ID ID
                          FROM COSOTIEMCHUNG
                          WHERE IS_ACTIVE =0
                          AND COSOTIEMCHUNG.XA_ID = :P_XA_ID ";
                p.Add("P_XA_ID", searchParams.XA_ID);


            }
            else
            {


                // tim theo huyen 
                if (searchParams.CAP_ID == (int)DiaBanEnum.Huyen)
                {
                    // danh sách địa phương trong đơn vị 
                    dieuKienTimDiaDiem = @$"SELECT COSO_ID,
                                TENCOSO,   
                                XA_ID ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              AND HUYEN_ID    = :P_HUYEN_ID
                              AND TINH_ID = :P_TINH_ID
                              AND PHANLOAI    = 0
                              AND HINHTHUC = 4 ";


                    p.Add("P_HUYEN_ID", searchParams.HUYEN_ID);
                    p.Add("P_TINH_ID", searchParams.TINH_ID);
                }
                // tim theo Tinh 
                else if (searchParams.CAP_ID == (int)DiaBanEnum.Tinh)
                {
                    // danh sách địa phương trong đơn vị 
                    dieuKienTimDiaDiem = @$"SELECT a.COSO_ID,
                              b.TENHUYEN TENCOSO,
                              b.HUYEN_ID ID
                            FROM COSOTIEMCHUNG a
                            JOIN  HUYEN b on a.HUYEN_ID = b.HUYEN_ID
                            WHERE 
                            a.TINH_ID    = b.TINH_ID
                            AND a.IS_ACTIVE  =0
                            AND b.IS_ACTIVE          =0
                            AND a.PHANLOAI   = 0
                            AND b.TINH_ID            = :P_TINH_ID ";

                    p.Add("P_TINH_ID", searchParams.TINH_ID);

                }
                //tim theo Khu vực 
                else if (searchParams.CAP_ID == (int)DiaBanEnum.Vung_Mien)
                {
                    // danh sách địa phương trong đơn vị 
                    dieuKienTimDiaDiem = @$"SELECT a.COSO_ID,
                              b.TENTINH TENCOSO,
                              b.TINH_ID ID
                            FROM COSOTIEMCHUNG a
                              JOIN TINH b on a.TINH_ID     = b.TINH_ID
                            WHERE a.IS_ACTIVE =0
                            AND b.IS_ACTIVE            = 0
                            AND a.PHANLOAI    = 0
                            AND b.VUNG_MIEN            = :P_VUNG_MIEN_ID ";
                    p.Add("P_VUNG_MIEN_ID", searchParams.VUNG_MIEN_ID);

                }
                else if (searchParams.CAP_ID == (int)DiaBanEnum.Tat_Ca)
                {
                    // danh sách địa phương trong đơn vị 
                    dieuKienTimDiaDiem = @$"SELECT a.COSO_ID,
                              b.TENTINH TENCOSO,
                              b.TINH_ID ID
                            FROM COSOTIEMCHUNG a
                            JOIN TINH b on a.TINH_ID     = b.TINH_ID
                            WHERE a.IS_ACTIVE =0
                            AND a.PHANLOAI    = 0
                            AND b.IS_ACTIVE            = 0 ";

                }
            }
            var queryChung = @$" AND TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY, 'dd/mm/yyyy') AND TO_DATE(:DEN_NGAY, 'dd/mm/yyyy') ";
            p.Add("TU_NGAY", searchParams.TU_NGAY);
            p.Add("DEN_NGAY", searchParams.DEN_NGAY);

            // vacxin 
            if (searchParams.VACXIN.HasValue)
            {
                queryChung += @$" AND lst.vacxin_id = :P_VAC_XIN_ID  ";
                p.Add("P_VAC_XIN_ID", searchParams.VACXIN);
            }

            // đối tượng tiêm chủng  - đã tiêm
            if (searchParams.DOI_TUONG_TIEM_CHUNG.HasValue && searchParams.DOI_TUONG_TIEM_CHUNG != 0)
            {
                queryChung += @$" AND dt.dt_t_covid = :P_DOI_TUONG_TIEM_CHUNG  ";
                p.Add("P_DOI_TUONG_TIEM_CHUNG", searchParams.DOI_TUONG_TIEM_CHUNG);

            }



            // phân ứng 
            var sqlKetQua = @$"WITH CoSoTemp AS 
                        ( {dieuKienTimDiaDiem} )
                    select 
                        cs.TENCOSO as CO_SO_Y_TE
                        , count(distinct lst.doi_tuong_id) as TONG_SO_NGUOI_PHAN_UNG
                        , count(*) as TONG_SO_PHAN_UNG
                        , sum(case when lspust.phan_ung_id = 31 then 1 else 0 end) as DAUSUNG_TAI_CHO_TIEM
                        , sum(case when lspust.phan_ung_id = 32 then 1 else 0 end) as NON_BUON_NON
                        , sum(case when lspust.phan_ung_id = 33 then 1 else 0 end) as TIEU_CHAY_DAU_BUNG
                        , sum(case when lspust.phan_ung_id = 34 then 1 else 0 end) as SOT_TREN_375_DO_C
                        , sum(case when lspust.phan_ung_id = 35 then 1 else 0 end) as DAU_HONG
                        , sum(case when lspust.phan_ung_id = 36 then 1 else 0 end) as CHAY_NUOC_MUI_HO
                        , sum(case when lspust.phan_ung_id = 37 then 1 else 0 end) as ON_LANH
                        , sum(case when lspust.phan_ung_id = 38 then 1 else 0 end) as CHONG_MAT
                        , sum(case when lspust.phan_ung_id = 39 then 1 else 0 end) as NOI_HACH
                        , sum(case when lspust.phan_ung_id = 40 then 1 else 0 end) as PHAT_BAN_NOI_MAN_NGUA_NGOAI_DA
                        , sum(case when lspust.phan_ung_id = 41 then 1 else 0 end) as KHO_THO_THO_KHO_KHE
                        , sum(case when lspust.phan_ung_id = 42 then 1 else 0 end) as DAU_DAU
                        , sum(case when lspust.phan_ung_id = 43 then 1 else 0 end) as DAU_CO
                        , sum(case when lspust.phan_ung_id = 44 then 1 else 0 end) as DAU_KHOP
                        , sum(case when lspust.phan_ung_id = 45 then 1 else 0 end) as BON_CHON_KHO_CHIU
                        , sum(case when lspust.phan_ung_id = 46 then 1 else 0 end) as CAC_TRIEU_TRUNG_KHAC
                    from lich_su_tiem_2 lst
                    join CoSoTemp cs on lst.co_so_id = cs.coso_id    
                    join doi_tuong_2_covid dt on lst.doi_tuong_id = dt.doi_tuong_2_id
                    left join theo_doi_sau_tiem tdst on lst.theo_doi_sau_tiem_id = tdst.theo_doi_sau_tiem_id
                    left join lich_su_phan_ung_sau_tiem lspust on lspust.theo_doi_sau_tiem_id = tdst.theo_doi_sau_tiem_id
                    left join phan_ung_sau_tiem pust on lspust.phan_ung_id = pust.phan_ung_sau_tiem_id
                    where lst.is_active = 0 and dt.is_active = 0 and tdst.is_active = 0 and lspust.is_active = 0 and pust.is_active = 0
                    and lst.vacxin_id in (select vacxin_id from vacxin_2 where is_active = 0 and covid = 1)
                    and lst.trang_thai_mui_tiem = 2                    
                    AND nvl(lspust.phan_ung_id,1) != 1
                    AND pust.phan_ung_cha_id = 5
                    {queryChung}
                    group by 
                        cs.TENCOSO";

            return this.Query<BC_COVID_PHANUNGSAUTIEM>(sqlKetQua, p).ToList();


        }

        /// <summary>
        /// Looks up an already submitted daily report for one unit, date and filter set. It returns
        /// the first match, or null. The result is also null when the query throws, so null does
        /// not prove that no report exists.
        /// </summary>
        public BC_TCCOVID_HN CheckDSKetQuaTrienKhaiTiemCovidHangNgay(
            BaoCaoCovidKetQuaTrienKhaiTiemCovidHangNgaySearch searchParams,
            COSOTIEMCHUNG coso)
        {
            DateTime ngayBaoCao;
            // If NGAY_BAO_CAO does not parse, ngayBaoCao stays DateTime.MinValue, and the query
            // then looks for day 1, month 1, year 1.
            DateTime.TryParseExact(searchParams.NGAY_BAO_CAO, "dd/MM/yyyy", null
                , System.Globalization.DateTimeStyles.None, out ngayBaoCao);


            var parameters = new DynamicParameters();
            string dieuKienTimDiaDiem = "";

            dieuKienTimDiaDiem = @$" SELECT *
                     FROM BC_TCCOVID_HN bccovid
                     WHERE   bccovid.IS_ACTIVE =0 AND bccovid.CAP = :idCap ";
            int idCap = searchParams.CAP_ID;
            parameters.Add("idCap", idCap);

            if (idCap == (int)DiaBanEnum.Tinh)
            {
                dieuKienTimDiaDiem += " AND bccovid.TINH_ID =:idLocation ";
                parameters.Add("idLocation", searchParams.TINH_ID);
            }
            else if (idCap == (int)DiaBanEnum.Huyen)
            {
                dieuKienTimDiaDiem += " AND bccovid.HUYEN_ID =:idLocation ";
                parameters.Add("idLocation", searchParams.HUYEN_ID);
            }
            else if (idCap == (int)DiaBanEnum.Xa_Phuong)
            {
                // At commune level the location comes from the facility passed in, not from the
                // search parameters. That facility must therefore be non-null here.
                dieuKienTimDiaDiem += " AND bccovid.XA_ID =:idLocation ";
                parameters.Add("idLocation", coso.XA_ID);
            }

            dieuKienTimDiaDiem += " AND bccovid.NGAY =:ngay AND bccovid.THANG =:thang AND bccovid.NAM =:nam ";
            // Day, month and year are bound as text without leading zeros. For example, 5 March
            // 2021 binds "5", "3" and "2021".
            parameters.Add("ngay", ngayBaoCao.Day.ToString());
            parameters.Add("thang", ngayBaoCao.Month.ToString());
            parameters.Add("nam", ngayBaoCao.Year.ToString());

            if (searchParams.VACXIN_ID > 0)
            {
                dieuKienTimDiaDiem += " AND bccovid.VACXIN_ID = :vacxin_id ";
                parameters.Add("vacxin_id", searchParams.VACXIN_ID);
            }

            if (searchParams.DOT > 0)
            {
                dieuKienTimDiaDiem += " AND bccovid.DOT = :dot ";
                parameters.Add("dot", searchParams.DOT);
            }

            if (searchParams.NHOM_CSTC > 0)
            {
                dieuKienTimDiaDiem += " AND bccovid.NHOM_COSOTIEMCHUNG = :nhom_cstc ";
                parameters.Add("nhom_cstc", searchParams.NHOM_CSTC);
            }

            if (searchParams.LOAI_DICH_VU > 0)
            {
                dieuKienTimDiaDiem += " AND bccovid.LOAI_DICH_VU = :loai_dich_vu ";
                parameters.Add("loai_dich_vu", searchParams.LOAI_DICH_VU);
            }

            try
            {
                var data = this.Query<BC_TCCOVID_HN>(dieuKienTimDiaDiem, parameters).ToList();
                return data.FirstOrDefault();
            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// Lists every unit at the requested level with the figures from that day's reports, using
        /// 0 for units that did not report. Rows that have no facility id are appended after them
        /// with a null COSO_ID, so entries typed in by name are still listed.
        /// </summary>
        public List<KetQuaTrienKhaiTiemCovidHangNgaySaveBO> GetDSKetQuaTrienKhaiTiemCovidHangNgay(
            BaoCaoCovidKetQuaTrienKhaiTiemCovidHangNgaySearch searchParams,
            COSOTIEMCHUNG coso)
        {
            var parameters = new DynamicParameters();
            string dieuKienTimDiaDiem = "";

            // Đia bàn là xã 
            if (searchParams.CAP_ID == (int)DiaBanEnum.Xa_Phuong &&
                coso != null && coso.COSO_ID > 0)
            {
                // danh sách địa phương trong đơn vị 
                dieuKienTimDiaDiem = @$" SELECT TENCOSO diaban,   
                                COSO_ID ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              AND COSOTIEMCHUNG.COSO_ID = :COSO_ID ";
                parameters.Add("COSO_ID", coso.COSO_ID);


            }
            else
            {

                // tim theo huyen 
                if (searchParams.CAP_ID == (int)DiaBanEnum.Huyen)
                {
                    // danh sách địa phương trong đơn vị 
                    dieuKienTimDiaDiem = @$" SELECT
                                xa.tenxa diaban,   
                                xa.xa_id ID
                              FROM XA
                              JOIN HUYEN huyen on xa.HUYEN_ID = huyen.HUYEN_ID
                              WHERE xa.IS_ACTIVE =0
                              AND xa.HUYEN_ID    = :P_HUYEN_ID ";

                    parameters.Add("P_HUYEN_ID", searchParams.HUYEN_ID);
                    parameters.Add("P_TINH_ID", searchParams.TINH_ID);



                }
                // tim theo Tinh 
                else if (searchParams.CAP_ID == (int)DiaBanEnum.Tinh)
                {
                    // danh sách địa phương trong đơn vị 
                    dieuKienTimDiaDiem = @$" SELECT
                                huyen.tenhuyen diaban,   
                                huyen.huyen_id ID
                              FROM huyen
                              WHERE huyen.IS_ACTIVE =0
                              AND TINH_ID = :P_TINH_ID ";
                    parameters.Add("P_TINH_ID", searchParams.TINH_ID);

                }
                //tim theo Khu vực 
                else if (searchParams.CAP_ID == (int)DiaBanEnum.Vung_Mien)
                {
                    // danh sách địa phương trong đơn vị 
                    dieuKienTimDiaDiem = @$" SELECT
                                tinh.tentinh diaban,   
                                tinh.tinh_id ID
                              FROM tinh
                              WHERE tinh.IS_ACTIVE =0
                              AND tinh.VUNG_MIEN            = :P_VUNG_MIEN_ID ";
                    parameters.Add("P_VUNG_MIEN_ID", searchParams.VUNG_MIEN_ID);

                }
                else if (searchParams.CAP_ID == (int)DiaBanEnum.Tat_Ca)
                {
                    // danh sách địa phương trong đơn vị 
                    dieuKienTimDiaDiem = @$" SELECT
                                tinh.tentinh diaban,   
                                tinh.tinh_id ID
                              FROM tinh
                              WHERE tinh.IS_ACTIVE =0 ";

                }
            }

            parameters.Add("NGAY", searchParams.NGAY);
            parameters.Add("THANG", searchParams.THANG);
            parameters.Add("NAM", searchParams.NAM);
            parameters.Add("CAP", searchParams.CAP_ID);

            string queryChungBaoCao = "";


            if (searchParams.VACXIN_ID > 0)
            {
                queryChungBaoCao += " AND bchn.VACXIN_ID = :vacxin_id ";
                parameters.Add("vacxin_id", searchParams.VACXIN_ID);
            }

            if (searchParams.DOT > 0)
            {
                queryChungBaoCao += " AND bchn.DOT = :dot ";
                parameters.Add("dot", searchParams.DOT);
            }

            if (searchParams.NHOM_CSTC > 0)
            {
                queryChungBaoCao += " AND bchn.NHOM_COSOTIEMCHUNG = :nhom_cstc ";
                parameters.Add("nhom_cstc", searchParams.NHOM_CSTC);
            }

            if (searchParams.LOAI_DICH_VU > 0)
            {
                queryChungBaoCao += " AND bchn.LOAI_DICH_VU = :loai_dich_vu ";
                parameters.Add("loai_dich_vu", searchParams.LOAI_DICH_VU);
            }

            var sqlKetQua = @$"WITH DiaBanTemp AS
                                  ( {dieuKienTimDiaDiem} )
                    select
                        db.id COSO_ID
                        , db.diaban TEN_CO_SO
                        , nvl(bccovid.SDT_TN,0) SDT_TN
                        , nvl(bccovid.SDT_K_DYT,0) SDT_K_DYT
                        , nvl(bccovid.SDT_HT,0) SDT_HT
                        , nvl(bccovid.SDT_CCD,0) SDT_CCD
                        , nvl(bccovid.SDT_T_M1,0) SDT_T_M1
                        , nvl(bccovid.SDT_T_M2,0) SDT_T_M2
                        , nvl(bccovid.SO_VX_SUDUNG,0) SO_VX_SUDUNG
                        , nvl(bccovid.SO_VX_HUY,0) SO_VX_HUY
                        , nvl(bccovid.SDT_PU_NHE,0) SDT_PU_NHE
                        , nvl(bccovid.SDT_PU_DAU_SUNG_TCT,0) SDT_PU_DAU_SUNG_TCT
                        , nvl(bccovid.SDT_PU_NON,0) SDT_PU_NON
                        , nvl(bccovid.SDT_PU_TC_DAUBUNG,0) SDT_PU_TC_DAUBUNG
                        , nvl(bccovid.SDT_PU_SOT_TREN_39,0) SDT_PU_SOT_TREN_39
                        , nvl(bccovid.SDT_PU_SOT_DUOI_39,0) SDT_PU_SOT_DUOI_39
                        , nvl(bccovid.SDT_PU_DAUHONG,0) SDT_PU_DAUHONG
                        , nvl(bccovid.SDT_PU_ONLANH,0) SDT_PU_ONLANH
                        , nvl(bccovid.SDT_PU_DAUDAU,0) SDT_PU_DAUDAU
                        , nvl(bccovid.SDT_PU_PHATBAN,0) SDT_PU_PHATBAN
                        , nvl(bccovid.SDT_PU_TC_KHAC,0) SDT_PU_TC_KHAC
                        , nvl(bccovid.SDT_PU_TAI_BIEN_NANG,0) SDT_PU_TAI_BIEN_NANG
                        , nvl(bccovid.ghi_chu,'') ghi_chu
                    from DiaBanTemp db
                    left join   
                        (select bcct.coso_id id
                            , bcct.SDT_TN
                            , bcct.SDT_K_DYT
                            , bcct.SDT_HT
                            , bcct.SDT_CCD
                            , bcct.SDT_T_M1
                            , bcct.SDT_T_M2
                            , bcct.SO_VX_SUDUNG
                            , bcct.SO_VX_HUY
                            , bcct.SDT_PU_NHE
                            , bcct.SDT_PU_DAU_SUNG_TCT
                            , bcct.SDT_PU_NON
                            , bcct.SDT_PU_TC_DAUBUNG
                            , bcct.SDT_PU_SOT_TREN_39
                            , bcct.SDT_PU_SOT_DUOI_39
                            , bcct.SDT_PU_DAUHONG
                            , bcct.SDT_PU_ONLANH
                            , bcct.SDT_PU_DAUDAU
                            , bcct.SDT_PU_PHATBAN
                            , bcct.SDT_PU_TC_KHAC
                            , bcct.SDT_PU_TAI_BIEN_NANG
                            , bcct.GHI_CHU
                        from BC_TCCOVID_HN_CHI_TIET bcct
                        where bcct.is_active = 0 
                        and bcct.bao_cao_id in (select bchn.bao_cao_id from bc_tccovid_hn bchn where bchn.is_active = 0 and bchn.ngay = :ngay and bchn.thang = :thang and bchn.nam = :nam and bchn.cap = :cap {queryChungBaoCao})
                        ) bccovid on bccovid.id = db.id
                    union all
                    select null COSO_ID
                        , bcct.TEN_CO_SO TEN_CO_SO
                        , bcct.SDT_TN
                        , bcct.SDT_K_DYT
                        , bcct.SDT_HT
                        , bcct.SDT_CCD
                        , bcct.SDT_T_M1
                        , bcct.SDT_T_M2
                        , bcct.SO_VX_SUDUNG
                        , bcct.SO_VX_HUY
                        , bcct.SDT_PU_NHE
                        , bcct.SDT_PU_DAU_SUNG_TCT
                        , bcct.SDT_PU_NON
                        , bcct.SDT_PU_TC_DAUBUNG
                        , bcct.SDT_PU_SOT_TREN_39
                        , bcct.SDT_PU_SOT_DUOI_39
                        , bcct.SDT_PU_DAUHONG
                        , bcct.SDT_PU_ONLANH
                        , bcct.SDT_PU_DAUDAU
                        , bcct.SDT_PU_PHATBAN
                        , bcct.SDT_PU_TC_KHAC
                        , bcct.SDT_PU_TAI_BIEN_NANG
                        , bcct.GHI_CHU
                    from BC_TCCOVID_HN_CHI_TIET bcct
                    where bcct.is_active = 0 
                    and bcct.bao_cao_id in (select bchn.bao_cao_id from bc_tccovid_hn bchn where bchn.is_active = 0 and bchn.ngay = :NGAY and bchn.thang = :THANG and bchn.nam = :NAM and bchn.cap = :CAP {queryChungBaoCao})
                    and bcct.coso_id is null
                        
                    ";
            return this.Query<KetQuaTrienKhaiTiemCovidHangNgaySaveBO>(sqlKetQua, parameters).ToList();

        }

        /// <summary>
        /// Totals all earlier daily reports of the same year for the units in scope. It includes
        /// days before the given day in the same month, and every day of earlier months. The given
        /// day itself is excluded. For example, 10/03 sums 1–9 March plus January and February.
        /// Rows with no facility id are always included.
        /// </summary>
        public KetQuaTrienKhaiTiemCovidHangNgaySaveBO GetCongDonKetQuaTrienKhaiTiemCovidHangNgay(
            BaoCaoCovidKetQuaTrienKhaiTiemCovidHangNgaySearch searchParams,
            COSOTIEMCHUNG coso)
        {
            var parameters = new DynamicParameters();
            string dieuKienTimDiaDiem = "";

            // Đia bàn là xã 
            if (searchParams.CAP_ID == (int)DiaBanEnum.Xa_Phuong &&
                coso != null && coso.COSO_ID > 0)
            {
                // danh sách địa phương trong đơn vị 
                dieuKienTimDiaDiem = @$" SELECT TENCOSO diaban,   
                                COSO_ID ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              AND COSOTIEMCHUNG.COSO_ID = :COSO_ID ";
                parameters.Add("COSO_ID", coso.COSO_ID);


            }
            else
            {

                // tim theo huyen 
                if (searchParams.CAP_ID == (int)DiaBanEnum.Huyen)
                {
                    // danh sách địa phương trong đơn vị 
                    dieuKienTimDiaDiem = @$" SELECT
                                xa.tenxa diaban,   
                                xa.xa_id ID
                              FROM XA
                              JOIN HUYEN huyen on xa.HUYEN_ID = huyen.HUYEN_ID
                              WHERE xa.IS_ACTIVE =0
                              AND xa.HUYEN_ID    = :P_HUYEN_ID ";

                    parameters.Add("P_HUYEN_ID", searchParams.HUYEN_ID);
                    parameters.Add("P_TINH_ID", searchParams.TINH_ID);



                }
                // tim theo Tinh 
                else if (searchParams.CAP_ID == (int)DiaBanEnum.Tinh)
                {
                    // danh sách địa phương trong đơn vị 
                    dieuKienTimDiaDiem = @$" SELECT
                                huyen.tenhuyen diaban,   
                                huyen.huyen_id ID
                              FROM huyen
                              WHERE huyen.IS_ACTIVE =0
                              AND TINH_ID = :P_TINH_ID ";
                    parameters.Add("P_TINH_ID", searchParams.TINH_ID);

                }
                //tim theo Khu vực 
                else if (searchParams.CAP_ID == (int)DiaBanEnum.Vung_Mien)
                {
                    // danh sách địa phương trong đơn vị 
                    dieuKienTimDiaDiem = @$" SELECT
                                tinh.tentinh diaban,   
                                tinh.tinh_id ID
                              FROM tinh
                              WHERE tinh.IS_ACTIVE =0
                              AND tinh.VUNG_MIEN            = :P_VUNG_MIEN_ID ";
                    parameters.Add("P_VUNG_MIEN_ID", searchParams.VUNG_MIEN_ID);

                }
                else if (searchParams.CAP_ID == (int)DiaBanEnum.Tat_Ca)
                {
                    // danh sách địa phương trong đơn vị 
                    dieuKienTimDiaDiem = @$" SELECT
                                tinh.tentinh diaban,   
                                tinh.tinh_id ID
                              FROM tinh
                              WHERE tinh.IS_ACTIVE =0 ";

                }
            }

            parameters.Add("NGAY", searchParams.NGAY);
            parameters.Add("THANG", searchParams.THANG);
            parameters.Add("NAM", searchParams.NAM);
            parameters.Add("CAP", searchParams.CAP_ID);

            string queryChungBaoCao = "";


            if (searchParams.VACXIN_ID > 0)
            {
                queryChungBaoCao += " AND bchn.VACXIN_ID = :vacxin_id ";
                parameters.Add("vacxin_id", searchParams.VACXIN_ID);
            }

            if (searchParams.DOT > 0)
            {
                queryChungBaoCao += " AND bchn.DOT = :dot ";
                parameters.Add("dot", searchParams.DOT);
            }

            if (searchParams.NHOM_CSTC > 0)
            {
                queryChungBaoCao += " AND bchn.NHOM_COSOTIEMCHUNG = :nhom_cstc ";
                parameters.Add("nhom_cstc", searchParams.NHOM_CSTC);
            }

            if (searchParams.LOAI_DICH_VU > 0)
            {
                queryChungBaoCao += " AND bchn.LOAI_DICH_VU = :loai_dich_vu ";
                parameters.Add("loai_dich_vu", searchParams.LOAI_DICH_VU);
            }

            var sqlKetQua = @$"WITH DiaBanTemp AS
                                  ( {dieuKienTimDiaDiem} )
                    select sum(nvl(bcct.SDT_TN,0)) SDT_TN
                        , sum(nvl(bcct.SDT_K_DYT,0)) SDT_K_DYT
                        , sum(nvl(bcct.SDT_HT,0)) SDT_HT
                        , sum(nvl(bcct.SDT_CCD,0)) SDT_CCD
                        , sum(nvl(bcct.SDT_T_M1,0)) SDT_T_M1
                        , sum(nvl(bcct.SDT_T_M2,0)) SDT_T_M2
                        , sum(nvl(bcct.SO_VX_SUDUNG,0)) SO_VX_SUDUNG
                        , sum(nvl(bcct.SO_VX_HUY,0)) SO_VX_HUY
                        , sum(nvl(bcct.SDT_PU_NHE,0)) SDT_PU_NHE
                        , sum(nvl(bcct.SDT_PU_DAU_SUNG_TCT,0)) SDT_PU_DAU_SUNG_TCT
                        , sum(nvl(bcct.SDT_PU_NON,0)) SDT_PU_NON
                        , sum(nvl(bcct.SDT_PU_TC_DAUBUNG,0)) SDT_PU_TC_DAUBUNG
                        , sum(nvl(bcct.SDT_PU_SOT_TREN_39,0)) SDT_PU_SOT_TREN_39
                        , sum(nvl(bcct.SDT_PU_SOT_DUOI_39,0)) SDT_PU_SOT_DUOI_39
                        , sum(nvl(bcct.SDT_PU_DAUHONG,0)) SDT_PU_DAUHONG
                        , sum(nvl(bcct.SDT_PU_ONLANH,0)) SDT_PU_ONLANH
                        , sum(nvl(bcct.SDT_PU_DAUDAU,0)) SDT_PU_DAUDAU
                        , sum(nvl(bcct.SDT_PU_PHATBAN,0)) SDT_PU_PHATBAN
                        , sum(nvl(bcct.SDT_PU_TC_KHAC,0)) SDT_PU_TC_KHAC
                        , sum(nvl(bcct.SDT_PU_TAI_BIEN_NANG,0)) SDT_PU_TAI_BIEN_NANG
                        from BC_TCCOVID_HN_CHI_TIET bcct
                        where bcct.is_active = 0 
                        and bcct.bao_cao_id in (select bchn.bao_cao_id from bc_tccovid_hn bchn where bchn.is_active = 0 {queryChungBaoCao}
                        and (((bchn.ngay < :ngay and bchn.thang = :thang) or bchn.thang < :thang) and bchn.nam = :nam and bchn.cap = :cap))
                        and (bcct.coso_id in (select id from DiaBanTemp) or bcct.coso_id is null)
                    ";
            var data = this.Query<KetQuaTrienKhaiTiemCovidHangNgaySaveBO>(sqlKetQua, parameters).ToList();
            // Always one row, because the aggregate query has no GROUP BY.
            return data.FirstOrDefault();
        }
        /// <summary>
        /// The same listing as GetDSKetQuaTrienKhaiTiemCovidHangNgay, without the appended rows
        /// that have no facility id.
        /// </summary>
        public List<KetQuaTrienKhaiTiemCovidHangNgaySaveBO> GetDSKetQuaTrienKhaiTiemCovidHangNgay_Tao(
            BaoCaoCovidKetQuaTrienKhaiTiemCovidHangNgaySearch searchParams,
            COSOTIEMCHUNG coso)
        {
            var parameters = new DynamicParameters();
            string dieuKienTimDiaDiem = "";

            // Đia bàn là xã 
            if (searchParams.CAP_ID == (int)DiaBanEnum.Xa_Phuong &&
                coso != null && coso.COSO_ID > 0)
            {
                // danh sách địa phương trong đơn vị 
                dieuKienTimDiaDiem = @$" SELECT TENCOSO diaban,   
                                COSO_ID ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              AND COSOTIEMCHUNG.COSO_ID = :COSO_ID ";
                parameters.Add("COSO_ID", coso.COSO_ID);


            }
            else
            {

                // tim theo huyen 
                if (searchParams.CAP_ID == (int)DiaBanEnum.Huyen)
                {
                    // danh sách địa phương trong đơn vị 
                    dieuKienTimDiaDiem = @$" SELECT
                                xa.tenxa diaban,   
                                xa.xa_id ID
                              FROM XA
                              JOIN HUYEN huyen on xa.HUYEN_ID = huyen.HUYEN_ID
                              WHERE xa.IS_ACTIVE =0
                              AND xa.HUYEN_ID    = :P_HUYEN_ID ";

                    parameters.Add("P_HUYEN_ID", searchParams.HUYEN_ID);
                    parameters.Add("P_TINH_ID", searchParams.TINH_ID);



                }
                // tim theo Tinh 
                else if (searchParams.CAP_ID == (int)DiaBanEnum.Tinh)
                {
                    // danh sách địa phương trong đơn vị 
                    dieuKienTimDiaDiem = @$" SELECT
                                huyen.tenhuyen diaban,   
                                huyen.huyen_id ID
                              FROM huyen
                              WHERE huyen.IS_ACTIVE =0
                              AND TINH_ID = :P_TINH_ID ";
                    parameters.Add("P_TINH_ID", searchParams.TINH_ID);

                }
                //tim theo Khu vực 
                else if (searchParams.CAP_ID == (int)DiaBanEnum.Vung_Mien)
                {
                    // danh sách địa phương trong đơn vị 
                    dieuKienTimDiaDiem = @$" SELECT
                                tinh.tentinh diaban,   
                                tinh.tinh_id ID
                              FROM tinh
                              WHERE tinh.IS_ACTIVE =0
                              AND tinh.VUNG_MIEN            = :P_VUNG_MIEN_ID ";
                    parameters.Add("P_VUNG_MIEN_ID", searchParams.VUNG_MIEN_ID);

                }
                else if (searchParams.CAP_ID == (int)DiaBanEnum.Tat_Ca)
                {
                    // danh sách địa phương trong đơn vị 
                    dieuKienTimDiaDiem = @$" SELECT
                                tinh.tentinh diaban,   
                                tinh.tinh_id ID
                              FROM tinh
                              WHERE tinh.IS_ACTIVE =0 ";

                }
            }

            parameters.Add("NGAY", searchParams.NGAY);
            parameters.Add("THANG", searchParams.THANG);
            parameters.Add("NAM", searchParams.NAM);
            parameters.Add("CAP", searchParams.CAP_ID);

            string queryChungBaoCao = "";


            if (searchParams.VACXIN_ID > 0)
            {
                queryChungBaoCao += " AND bchn.VACXIN_ID = :vacxin_id ";
                parameters.Add("vacxin_id", searchParams.VACXIN_ID);
            }

            if (searchParams.DOT > 0)
            {
                queryChungBaoCao += " AND bchn.DOT = :dot ";
                parameters.Add("dot", searchParams.DOT);
            }

            if (searchParams.NHOM_CSTC > 0)
            {
                queryChungBaoCao += " AND bchn.NHOM_COSOTIEMCHUNG = :nhom_cstc ";
                parameters.Add("nhom_cstc", searchParams.NHOM_CSTC);
            }

            if (searchParams.LOAI_DICH_VU > 0)
            {
                queryChungBaoCao += " AND bchn.LOAI_DICH_VU = :loai_dich_vu ";
                parameters.Add("loai_dich_vu", searchParams.LOAI_DICH_VU);
            }

            var sqlKetQua = @$"WITH DiaBanTemp AS
                                  ( {dieuKienTimDiaDiem} )
                    select
                        db.id COSO_ID
                        , db.diaban TEN_CO_SO
                        , nvl(bccovid.SDT_TN,0) SDT_TN
                        , nvl(bccovid.SDT_K_DYT,0) SDT_K_DYT
                        , nvl(bccovid.SDT_HT,0) SDT_HT
                        , nvl(bccovid.SDT_CCD,0) SDT_CCD
                        , nvl(bccovid.SDT_T_M1,0) SDT_T_M1
                        , nvl(bccovid.SDT_T_M2,0) SDT_T_M2
                        , nvl(bccovid.SO_VX_SUDUNG,0) SO_VX_SUDUNG
                        , nvl(bccovid.SO_VX_HUY,0) SO_VX_HUY
                        , nvl(bccovid.SDT_PU_NHE,0) SDT_PU_NHE
                        , nvl(bccovid.SDT_PU_DAU_SUNG_TCT,0) SDT_PU_DAU_SUNG_TCT
                        , nvl(bccovid.SDT_PU_NON,0) SDT_PU_NON
                        , nvl(bccovid.SDT_PU_TC_DAUBUNG,0) SDT_PU_TC_DAUBUNG
                        , nvl(bccovid.SDT_PU_SOT_TREN_39,0) SDT_PU_SOT_TREN_39
                        , nvl(bccovid.SDT_PU_SOT_DUOI_39,0) SDT_PU_SOT_DUOI_39
                        , nvl(bccovid.SDT_PU_DAUHONG,0) SDT_PU_DAUHONG
                        , nvl(bccovid.SDT_PU_ONLANH,0) SDT_PU_ONLANH
                        , nvl(bccovid.SDT_PU_DAUDAU,0) SDT_PU_DAUDAU
                        , nvl(bccovid.SDT_PU_PHATBAN,0) SDT_PU_PHATBAN
                        , nvl(bccovid.SDT_PU_TC_KHAC,0) SDT_PU_TC_KHAC
                        , nvl(bccovid.SDT_PU_TAI_BIEN_NANG,0) SDT_PU_TAI_BIEN_NANG
                        , nvl(bccovid.ghi_chu,'') ghi_chu
                    from DiaBanTemp db
                    left join   
                        (select bcct.coso_id id
                            , bcct.SDT_TN
                            , bcct.SDT_K_DYT
                            , bcct.SDT_HT
                            , bcct.SDT_CCD
                            , bcct.SDT_T_M1
                            , bcct.SDT_T_M2
                            , bcct.SO_VX_SUDUNG
                            , bcct.SO_VX_HUY
                            , bcct.SDT_PU_NHE
                            , bcct.SDT_PU_DAU_SUNG_TCT
                            , bcct.SDT_PU_NON
                            , bcct.SDT_PU_TC_DAUBUNG
                            , bcct.SDT_PU_SOT_TREN_39
                            , bcct.SDT_PU_SOT_DUOI_39
                            , bcct.SDT_PU_DAUHONG
                            , bcct.SDT_PU_ONLANH
                            , bcct.SDT_PU_DAUDAU
                            , bcct.SDT_PU_PHATBAN
                            , bcct.SDT_PU_TC_KHAC
                            , bcct.SDT_PU_TAI_BIEN_NANG
                            , bcct.GHI_CHU
                        from BC_TCCOVID_HN_CHI_TIET bcct
                        where bcct.is_active = 0 
                        and bcct.bao_cao_id in (select bchn.bao_cao_id from bc_tccovid_hn bchn where bchn.is_active = 0 and bchn.ngay = :ngay and bchn.thang = :thang and bchn.nam = :nam and bchn.cap = :cap {queryChungBaoCao})
                        ) bccovid on bccovid.id = db.id
                        
                    ";
            return this.Query<KetQuaTrienKhaiTiemCovidHangNgaySaveBO>(sqlKetQua, parameters).ToList();

        }
        /// <summary>
        /// Rolls up approved reports (TRANG_THAI 1) from the level below into one row per unit.
        /// Role 3 lists communes and reads level 4 reports, role 2 lists districts and reads level
        /// 3 reports, and roles 0 and 1 list provinces and read level 2 reports. Any other role
        /// leaves the area query empty.
        /// </summary>
        public List<KetQuaTrienKhaiTiemCovidHangNgaySaveBO> GetTongHopKetQuaTrienKhaiTiemCovidHangNgay(
            string THANG_BAO_CAO,
            string NGAY,
            string THANG,
            string NAM,
            int RoleID,
            int? TinhID,
            int? HuyenID,
            int VACXIN_ID,
            int DOT,
            int NHOM_CSTC,
            int LOAI_DICH_VU)
        {
            var parameters = new DynamicParameters();
            string dieuKienTimDiaDiem = "";
            string dieuKienGroupBy = "";

            switch (RoleID)
            {
                case 3:
                    // danh sách địa phương trong đơn vị 
                    dieuKienTimDiaDiem = @$" SELECT
                                xa.tenxa diaban,   
                                xa.xa_id ID
                              FROM XA
                              JOIN HUYEN huyen on xa.HUYEN_ID = huyen.HUYEN_ID
                              WHERE xa.IS_ACTIVE =0
                              AND xa.HUYEN_ID    = :P_HUYEN_ID ";

                    // The group-by column is placed directly into the SQL text. It only ever takes
                    // one of the three fixed column names set in this switch.
                    dieuKienGroupBy = "xa_id";

                    parameters.Add("P_HUYEN_ID", HuyenID);
                    parameters.Add("P_TINH_ID", TinhID);
                    parameters.Add("CAP", RoleID + 1);

                    break;

                case 2:
                    // danh sách địa phương trong đơn vị 
                    dieuKienTimDiaDiem = @$" SELECT
                                huyen.tenhuyen diaban,   
                                huyen.huyen_id ID
                              FROM huyen
                              WHERE huyen.IS_ACTIVE =0
                              AND TINH_ID = :P_TINH_ID ";
                    dieuKienGroupBy = "huyen_id";

                    parameters.Add("P_TINH_ID", TinhID);
                    parameters.Add("CAP", RoleID + 1);
                    break;
                case 1:
                case 0:
                    // danh sách địa phương trong đơn vị 
                    dieuKienTimDiaDiem = @$" SELECT
                                tinh.tentinh diaban,   
                                tinh.tinh_id ID
                              FROM tinh
                              WHERE tinh.IS_ACTIVE =0 ";

                    dieuKienGroupBy = "tinh_id";

                    // Roles 0 and 1 both read level 2 reports, rather than the role number plus
                    // one.
                    parameters.Add("CAP", 2);
                    break;
            }

            parameters.Add("NGAY", NGAY);
            parameters.Add("THANG", THANG);
            parameters.Add("NAM", NAM);

            string queryChungBaoCao = "";


            if (VACXIN_ID > 0)
            {
                queryChungBaoCao += " AND bchn.VACXIN_ID = :vacxin_id ";
                parameters.Add("vacxin_id", VACXIN_ID);
            }

            if (DOT > 0)
            {
                queryChungBaoCao += " AND bchn.DOT = :dot ";
                parameters.Add("dot", DOT);
            }

            if (NHOM_CSTC > 0)
            {
                queryChungBaoCao += " AND bchn.NHOM_COSOTIEMCHUNG = :nhom_cstc ";
                parameters.Add("nhom_cstc", NHOM_CSTC);
            }

            if (LOAI_DICH_VU > 0)
            {
                queryChungBaoCao += " AND bchn.LOAI_DICH_VU = :loai_dich_vu ";
                parameters.Add("loai_dich_vu", LOAI_DICH_VU);
            }
            var sqlKetQua = @$"WITH DiaBanTemp AS
                                  ( {dieuKienTimDiaDiem} )
                    select
                        db.id COSO_ID
                        , db.diaban TEN_CO_SO
                        , nvl(bccovid.SDT_TN,0) SDT_TN
                        , nvl(bccovid.SDT_K_DYT,0) SDT_K_DYT
                        , nvl(bccovid.SDT_HT,0) SDT_HT
                        , nvl(bccovid.SDT_CCD,0) SDT_CCD
                        , nvl(bccovid.SDT_T_M1,0) SDT_T_M1
                        , nvl(bccovid.SDT_T_M2,0) SDT_T_M2
                        , nvl(bccovid.SO_VX_SUDUNG,0) SO_VX_SUDUNG
                        , nvl(bccovid.SO_VX_HUY,0) SO_VX_HUY
                        , nvl(bccovid.SDT_PU_NHE,0) SDT_PU_NHE
                        , nvl(bccovid.SDT_PU_DAU_SUNG_TCT,0) SDT_PU_DAU_SUNG_TCT
                        , nvl(bccovid.SDT_PU_NON,0) SDT_PU_NON
                        , nvl(bccovid.SDT_PU_TC_DAUBUNG,0) SDT_PU_TC_DAUBUNG
                        , nvl(bccovid.SDT_PU_SOT_TREN_39,0) SDT_PU_SOT_TREN_39
                        , nvl(bccovid.SDT_PU_SOT_DUOI_39,0) SDT_PU_SOT_DUOI_39
                        , nvl(bccovid.SDT_PU_DAUHONG,0) SDT_PU_DAUHONG
                        , nvl(bccovid.SDT_PU_ONLANH,0) SDT_PU_ONLANH
                        , nvl(bccovid.SDT_PU_DAUDAU,0) SDT_PU_DAUDAU
                        , nvl(bccovid.SDT_PU_PHATBAN,0) SDT_PU_PHATBAN
                        , nvl(bccovid.SDT_PU_TC_KHAC,0) SDT_PU_TC_KHAC
                        , nvl(bccovid.SDT_PU_TAI_BIEN_NANG,0) SDT_PU_TAI_BIEN_NANG
                        , '' ghi_chu
                    from DiaBanTemp db
                    left join   
                        (select bchn.{dieuKienGroupBy} id
                            , sum(bcct.SDT_TN) SDT_TN
                            , sum(bcct.SDT_K_DYT) SDT_K_DYT
                            , sum(bcct.SDT_HT) SDT_HT
                            , sum(bcct.SDT_CCD) SDT_CCD
                            , sum(bcct.SDT_T_M1) SDT_T_M1
                            , sum(bcct.SDT_T_M2) SDT_T_M2
                            , sum(bcct.SO_VX_SUDUNG) SO_VX_SUDUNG
                            , sum(bcct.SO_VX_HUY) SO_VX_HUY
                            , sum(bcct.SDT_PU_NHE) SDT_PU_NHE
                            , sum(bcct.SDT_PU_DAU_SUNG_TCT) SDT_PU_DAU_SUNG_TCT
                            , sum(bcct.SDT_PU_NON) SDT_PU_NON
                            , sum(bcct.SDT_PU_TC_DAUBUNG) SDT_PU_TC_DAUBUNG
                            , sum(bcct.SDT_PU_SOT_TREN_39) SDT_PU_SOT_TREN_39
                            , sum(bcct.SDT_PU_SOT_DUOI_39) SDT_PU_SOT_DUOI_39
                            , sum(bcct.SDT_PU_DAUHONG) SDT_PU_DAUHONG
                            , sum(bcct.SDT_PU_ONLANH) SDT_PU_ONLANH
                            , sum(bcct.SDT_PU_DAUDAU) SDT_PU_DAUDAU
                            , sum(bcct.SDT_PU_PHATBAN) SDT_PU_PHATBAN
                            , sum(bcct.SDT_PU_TC_KHAC) SDT_PU_TC_KHAC
                            , sum(bcct.SDT_PU_TAI_BIEN_NANG) SDT_PU_TAI_BIEN_NANG
                        from BC_TCCOVID_HN_CHI_TIET bcct
                        JOIN bc_tccovid_hn bchn ON bcct.bao_cao_id = bchn.bao_cao_id
                        where bcct.is_active = 0 and bchn.is_active = 0 
                        and bchn.TRANG_THAI = 1 
                        and bchn.ngay = :ngay and bchn.thang = :thang and bchn.nam = :nam and bchn.cap = :cap
                        and bchn.{dieuKienGroupBy} in (select id from DiaBanTemp)
                        {queryChungBaoCao}
                        group by bchn.{dieuKienGroupBy}
                        ) bccovid on bccovid.id = db.id
                        
                    ";
            return this.Query<KetQuaTrienKhaiTiemCovidHangNgaySaveBO>(sqlKetQua, parameters).ToList();

        }



        #endregion

    }
}
