/*
 * Counts, for each commune in a chosen region and province, the subjects created by users of
 * qualifying facilities. GetAllDoiTuong builds and runs the grouped query with Dapper parameters.
 * GetDuLieuDoiTuong pages that full result in memory.
 */
using System;
using System.Linq;
using System.Transactions;
using DAL.Repository;
using Model.TCMR;
using System.Collections.Generic;
using Newtonsoft.Json;
using Business.DTO;
using Dapper;
using Business.CommonBusiness;

namespace Business.Business
{
    public class TrienKhaiNhapLieuBusiness : GenericBussiness<object>
    {
        public PagedList<TrienKhaiNhapLieuBO> GetDuLieuDoiTuong(decimal VUNG_ID, decimal TINH_ID, decimal HUYEN_ID, decimal XA_ID,
            int? PageNumber = 0, int? PageSize = 20)
        {
            var GetData = GetAllDoiTuong(VUNG_ID, TINH_ID, HUYEN_ID, XA_ID);

            // Page 3 with size 20 skips 40 and takes 20, giving rows 41 to 60. The default page 0
            // gives a skip of -20, which LINQ treats as skipping none, so it returns the first
            // page. A null page number or size throws on .Value.
            var _data = GetData.Skip((PageNumber.Value - 1) * PageSize.Value).Take(PageSize.Value).ToList();

            return new PagedList<TrienKhaiNhapLieuBO>()
            {
                DataList = _data,
                PageNumber = PageNumber.Value,
                PageSize = PageSize.Value,
                TotalItem = GetData.Count()
            };
        }

        public List<TrienKhaiNhapLieuBO> GetAllDoiTuong(decimal VUNG_ID, decimal TINH_ID, decimal HUYEN_ID, decimal XA_ID)
        {
            DynamicParameters dyParam = new DynamicParameters();
            string strWhere = "\n Where t.vung_mien = :vungID and t.tinh_id = :tinhID";
            dyParam.Add("vungID", VUNG_ID);
            dyParam.Add("tinhID", TINH_ID);
            // The commune filter only applies together with a district. If HUYEN_ID is 0, any
            // XA_ID is ignored and the whole province is returned.
            if(HUYEN_ID != 0 && XA_ID != 0) {
                strWhere += " and h.huyen_id = :huyenID and x.xa_id = :xaID";
                dyParam.Add("huyenID", HUYEN_ID);
                dyParam.Add("xaID", XA_ID);
            }

            if(HUYEN_ID != 0 && XA_ID == 0)
            {
                strWhere += " and h.huyen_id = :huyenID";
                dyParam.Add("huyenID", HUYEN_ID);
            }
            // The left join keeps communes with no matching subjects. Counting doi_tuong_2_id
            // skips the nulls this leaves, so those communes show 0.
            string sql = @"
                            select t.tentinh, h.tenhuyen, x.tenxa, count(cd.doi_tuong_2_id) as so_luong from tinh t

                            join huyen h on h.tinh_id = t.tinh_id

                            join xa x on x.huyen_id = h.huyen_id

                            left join (

                             select c.xa_id, d.doi_tuong_2_id from dm_nguoidung dm

                             join cosotiemchung c on dm.coso_id = c.coso_id

                             join doi_tuong_2 d on dm.dm_nguoidung_id = d.nguoi_tao

                             where d.is_active = 0 and dm.is_active = 0 and c.is_active = 0

                             and c.phanloai = 0 and c.hinhthuc = 4

                            ) cd on cd.xa_id = x.xa_id " + strWhere +
"\n group by t.tentinh, h.tenhuyen, x.tenxa" +
"\n order by t.tentinh, h.tenhuyen, x.tenxa";

            return this.Query<TrienKhaiNhapLieuBO>(sql, dyParam).ToList();
        }

    }
}
