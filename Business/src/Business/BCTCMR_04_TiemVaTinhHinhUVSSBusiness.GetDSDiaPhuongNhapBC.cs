/*
 * Builds and runs one of three SQL queries, chosen by the search level in CAP_ID, that list the
 * localities or vaccination facilities for this report. The chosen SQL text and its named bind
 * parameters go together to the inherited Query helper, and its rows become the returned list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DAL.Mongo;
using DAL;
using MongoDB.Driver;
using MongoDB.Bson;
using Dapper;
using Business.CommonBusiness;

namespace Business.Business
{
    public partial class BCTCMR_04_TiemVaTinhHinhUVSSBusiness : GenericBussiness<Model.TCMR.BC_TCMR04_TIEM_UV>
    {
        public List<TiemVXUVvaTinhHinhBenhUVSSNew_BO> GetDSDiaPhuongNhapBC(BaoCaoSearchBO SearchParam)
        {
            List<TiemVXUVvaTinhHinhBenhUVSSNew_BO> _lstDiaPhuong = new List<TiemVXUVvaTinhHinhBenhUVSSNew_BO>();

            StringBuilder _sbSql = new StringBuilder();
            DynamicParameters _dy_params = new DynamicParameters();

            // CAP_ID picks the scope: 2 lists districts of a province, 3 lists facilities of a
            // district, and 4 returns one facility by its id.
            switch (SearchParam.CAP_ID)
            {
                case 2:
                    // Districts come through a join with COSOTIEMCHUNG, kept only where IS_ACTIVE
                    // is 0 in both tables and the facility has PHANLOAI 0 and HINHTHUC 3; this
                    // level returns HUYEN_ID, not XA_ID.
                    _sbSql.AppendLine(@" SELECT 
                                          HUYEN.TENHUYEN TEN_DIA_PHUONG,
                                          HUYEN.HUYEN_ID 
                                        FROM COSOTIEMCHUNG,
                                          HUYEN
                                        WHERE COSOTIEMCHUNG.HUYEN_ID = HUYEN.HUYEN_ID
                                        AND COSOTIEMCHUNG.TINH_ID    = HUYEN.TINH_ID
                                        AND COSOTIEMCHUNG.IS_ACTIVE  =0
                                        AND HUYEN.IS_ACTIVE          =0
                                        AND COSOTIEMCHUNG.PHANLOAI   = 0 
                                        AND HUYEN.TINH_ID =:P_TINH_ID
                                        AND COSOTIEMCHUNG.HINHTHUC = 3 
                                        ORDER BY TEN_DIA_PHUONG ");
                    // The parameter name matches :P_TINH_ID in the SQL, written without the colon
                    // prefix.
                    _dy_params.Add("P_TINH_ID", SearchParam.TINH_ID);
                    break;
                case 3:
                    // Uses the same facility filters as level 2 but with HINHTHUC 4, scoped by
                    // both district and province ids, and returns XA_ID.
                    _sbSql.AppendLine(@" SELECT 
                                               TENCOSO TEN_DIA_PHUONG,
                                               XA_ID
                                              FROM COSOTIEMCHUNG
                                              WHERE IS_ACTIVE =0
                                              AND HUYEN_ID    = :P_HUYEN_ID
                                              AND TINH_ID     = :P_TINH_ID
                                              AND PHANLOAI    = 0
                                              AND HINHTHUC    = 4
                                              ORDER BY TEN_DIA_PHUONG");
                    _dy_params.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
                    _dy_params.Add("P_TINH_ID", SearchParam.TINH_ID);
                    break;
                case 4:
                    // Only IS_ACTIVE and COSO_ID filter here, so just the rows for that one
                    // facility id come back.
                    _sbSql.AppendLine(@" SELECT  
                                                TENCOSO TEN_DIA_PHUONG,
                                                XA_ID
                                              FROM COSOTIEMCHUNG
                                              WHERE IS_ACTIVE = 0
                                              AND COSOTIEMCHUNG.COSO_ID = :P_COSO_ID");
                    _dy_params.Add("P_COSO_ID", SearchParam.CO_SO_ID);
                    break;
            }

            // Each row carries the aliased TEN_DIA_PHUONG name plus either HUYEN_ID or XA_ID,
            // depending on the level.
            _lstDiaPhuong = Query<TiemVXUVvaTinhHinhBenhUVSSNew_BO>(_sbSql.ToString(), _dy_params).ToList();

            return _lstDiaPhuong;
        }        
    }
}
