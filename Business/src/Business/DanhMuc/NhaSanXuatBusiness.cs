/*
 * Reads and maintains the manufacturer catalogue through the context inherited from
 * GenericBussiness. The search, list and single lookups run raw SQL that joins each maker to its
 * country. Update goes through the tracked entity, while Delete runs a direct UPDATE. Reads
 * include only rows whose is_active is 0, and Delete sets it to 1, so a deleted maker disappears
 * from every query here while its row stays in the table.
 */
using Business.CommonBusiness.DanhMuc;
using Business.DTO;
using DAL.Repository;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Business.Business.DanhMuc
{
    public class NhaSanXuatBusiness : GenericBussiness<NHA_SAN_XUAT>
    {
        public NhaSanXuatBusiness(Entities context = null) : base(context)
        {
            this.repository = new NhaSanXuatRepository(context);
        }

        /// <summary>
        /// Pages are 1-based with inclusive bounds: page 3 with size 20 gives startIndex 41 and
        /// endIndex 60, compared against ROW_NO. keyword must not be null, because ToLower is
        /// called on it. It is lower-cased and wrapped in %, so it matches anywhere in the maker
        /// name, country name or note.
        /// </summary>
        public PagedList<NhaSanXuatBO> TimKiem(string keyword, int pageNumber, int pageSize)
        {
            //lay chi so bat dau va chi so ket thuc
            int startIndex = (pageNumber - 1) * pageSize + 1;
            int endIndex = pageNumber * pageSize;

            // Uses the same join and filter as the page query but no row window, so TotalItem
            // counts every match rather than just the current page.
            string sqlCount = @" SELECT count(1) as TONG_SO
                                FROM nha_san_xuat nsx
                                LEFT JOIN quoc_gia q
                                ON nsx.quoc_gia_id  = q.quoc_gia_id
                                WHERE nsx.is_active = 0
                                AND q.is_active     = 0
                                AND (lower(nsx.ten_nha_san_xuat) LIKE :keyword1
                                OR lower(q.ten_quoc_gia) LIKE :keyword2 
                                OR lower(nsx.ghi_chu) LIKE :keyword3)";

            // The inner query numbers rows with ROW_NUMBER ordered by name, so the page window
            // follows the name order.
            string sql = @" SELECT *
                                FROM
                                    (SELECT nsx.*,
                                        q.ten_quoc_gia,
                                        ROW_NUMBER() OVER (ORDER BY nsx.TEN_NHA_SAN_XUAT, nsx.NHA_SAN_XUAT_ID) AS ROW_NO
                                    FROM nha_san_xuat nsx
                                    LEFT JOIN quoc_gia q
                                    ON nsx.quoc_gia_id  = q.quoc_gia_id
                                    WHERE nsx.is_active = 0
                                    AND q.is_active     = 0
                                    AND (lower(nsx.ten_nha_san_xuat) LIKE :keyword1
                                    OR lower(q.ten_quoc_gia) LIKE :keyword2
                                    OR lower(nsx.ghi_chu) LIKE :keyword3)
                                    ORDER BY nsx.TEN_NHA_SAN_XUAT) t
                                WHERE t.ROW_NO >= :startIndex
                                AND t.ROW_NO   <= :endIndex";

            // The three keyword parameters must stay first. The count query takes only them
            // through Take(3), because it has no startIndex or endIndex placeholder.
            List<OracleParameter> parameters = new List<OracleParameter>();
            parameters.Add(new OracleParameter("keyword1", string.Format("%{0}%", keyword.ToLower())));
            parameters.Add(new OracleParameter("keyword2", string.Format("%{0}%", keyword.ToLower())));
            parameters.Add(new OracleParameter("keyword3", string.Format("%{0}%", keyword.ToLower())));
            parameters.Add(new OracleParameter("startIndex", startIndex));
            parameters.Add(new OracleParameter("endIndex", endIndex));

            List<NhaSanXuatBO> result = context.Database.SqlQuery<NhaSanXuatBO>(sql, parameters.ToArray()).ToList();
            int total = context.Database.SqlQuery<int>(sqlCount, parameters.Take(3).ToArray()).FirstOrDefault();
            return new PagedList<NhaSanXuatBO>()
            {
                DataList = result,
                PageNumber = pageNumber,
                PageSize = pageSize,
                TotalItem = total
            };
        }

        public List<NhaSanXuatBO> GetAllNsx()
        {
            string sql = @"  SELECT nsx.*, q.ten_quoc_gia
                            FROM nha_san_xuat nsx
                            LEFT JOIN quoc_gia q
                            ON nsx.quoc_gia_id  = q.quoc_gia_id
                            WHERE nsx.is_active = 0
                            AND q.is_active     = 0";

            List<OracleParameter> parameters = new List<OracleParameter>();
            List<NhaSanXuatBO> result = new List<NhaSanXuatBO>();
            result = context.Database.SqlQuery<NhaSanXuatBO>(sql, parameters.ToArray()).ToList();
            return result;
        }

        /// <summary>
        /// Returns null when no row has this id, or when the maker or its country has is_active
        /// other than 0.
        /// </summary>
        public NhaSanXuatBO GetNhaSanXuatById(int nsxId)
        {
            string sql = @"  SELECT nsx.*, q.ten_quoc_gia
                            FROM nha_san_xuat nsx
                            LEFT JOIN quoc_gia q
                            ON nsx.quoc_gia_id  = q.quoc_gia_id
                            WHERE nsx.is_active = 0
                            AND q.is_active     = 0
                            AND nsx.nha_san_xuat_id = :nsxId";

            List<OracleParameter> parameters = new List<OracleParameter>();
            parameters.Add(new OracleParameter("nsxId", nsxId));
            NhaSanXuatBO result = context.Database.SqlQuery<NhaSanXuatBO>(sql, parameters.ToArray()).FirstOrDefault();
            return result;
        }

        /// <summary>
        /// Loads the tracked entity by id and copies only name, note, country, change date and
        /// change user, leaving every other column as stored. The id must exist, since a missing
        /// row leaves nsx null before the first assignment. Save runs at once, so each call writes
        /// to the database immediately.
        /// </summary>
        public void Update(NhaSanXuatBO nsxBO)
        {
            NHA_SAN_XUAT nsx = context.NHA_SAN_XUAT.Where(x => x.NHA_SAN_XUAT_ID == nsxBO.NHA_SAN_XUAT_ID).FirstOrDefault();
            nsx.TEN_NHA_SAN_XUAT = nsxBO.TEN_NHA_SAN_XUAT;
            nsx.GHI_CHU = nsxBO.GHI_CHU;
            nsx.QUOC_GIA_ID = nsxBO.QUOC_GIA_ID;
            nsx.NGAY_SUA = nsxBO.NGAY_SUA;
            nsx.NGUOI_SUA = nsxBO.NGUOI_SUA;
            base.Update(nsx);
            this.Save();
        }

        /// <summary>
        /// Marks the row deleted by setting IS_ACTIVE to 1 instead of removing it.
        /// ExecuteSqlCommand runs immediately, so no Save is needed. An id with no row updates
        /// nothing.
        /// </summary>
        public void Delete(int NHA_SAN_XUAT_ID)
        {
            string sql = "UPDATE NHA_SAN_XUAT SET IS_ACTIVE = " + (short)1 + " WHERE NHA_SAN_XUAT_ID = :nsxId";
            List<OracleParameter> parameters = new List<OracleParameter>();
            parameters.Add(new OracleParameter("nsxId", NHA_SAN_XUAT_ID));
            context.Database.ExecuteSqlCommand(sql, parameters.ToArray());
        }
    }
}
