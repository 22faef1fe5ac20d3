/*
 * Inserts one row into GIAO_DICH_NHAP_SOLO through an OracleCommand the caller supplies, and
 * returns that row's new key. GetNextSEQValue draws the key from GIAO_DICH_NHAP_SOLO_SEQ before
 * the insert, so it can be bound as SOLONHAP_ID and returned without a second query. The command's
 * text and parameters are replaced, but its connection and any transaction stay as the caller set
 * them, and nothing is committed here.
 */
using Business.CommonBusiness.KhoVatTu;
using Oracle.ManagedDataAccess.Client;

namespace Business.Business.KhoVatTu
{
    public partial class KhoBusiness : GenericBussiness<Model.TCMR.KHO_VAT_TU>
    {
        public decimal ThemMoiBangGiaoDichNhapSolo(GiaoDichNhapSoloDto giaoDichNhapSoloDto, OracleCommand command)
        {
            decimal giaoDichNhapSoLoId = GetNextSEQValue("GIAO_DICH_NHAP_SOLO_SEQ");

            command.CommandText = $@"INSERT
                                    INTO GIAO_DICH_NHAP_SOLO
                                      (
                                        SOLONHAP_ID,
                                        SO_LO,
                                        HAN_DUNG,
                                        NHA_SAN_XUAT_ID,
                                        NGUOI_TAO,
                                        NGAY_TAO,
                                        IS_ACTIVE,
                                        KHO_ID,
                                        CO_SO_ID,
                                        VAT_TU_ID
                                      )
                                      VALUES
                                      (
                                        :giaoDichNhapSoLoId,
                                        :soLo,
                                        :hanDung,
                                        :nhaSanXuatId,
                                        :nguoiTao,
                                        :ngayTao,
                                        :isActive,
                                        :khoId,
                                        :coSoId,
                                        :vatTuId
                                      )";

            // The command is shared with the caller, so parameters left from an earlier statement
            // would otherwise be bound as well.
            command.Parameters.Clear();
            // Unless the caller has set BindByName, ODP.NET binds by position, so these Add calls
            // must stay in the same order as the placeholders in the VALUES list.
            command.Parameters.Add(new OracleParameter("giaoDichNhapSoLoId", giaoDichNhapSoLoId));
            command.Parameters.Add(new OracleParameter("soLo", giaoDichNhapSoloDto.SoLo));
            command.Parameters.Add(new OracleParameter("hanDung", giaoDichNhapSoloDto.HanDung));
            command.Parameters.Add(new OracleParameter("nhaSanXuatId", giaoDichNhapSoloDto.NhaSanXuatId));
            command.Parameters.Add(new OracleParameter("nguoiTao", giaoDichNhapSoloDto.NguoiTao));
            command.Parameters.Add(new OracleParameter("ngayTao", giaoDichNhapSoloDto.NgayTao));
            command.Parameters.Add(new OracleParameter("isActive", giaoDichNhapSoloDto.IsActive));
            command.Parameters.Add(new OracleParameter("khoId", giaoDichNhapSoloDto.KhoId));
            command.Parameters.Add(new OracleParameter("coSoId", giaoDichNhapSoloDto.CoSoId));
            command.Parameters.Add(new OracleParameter("vatTuId", giaoDichNhapSoloDto.VatTuId));

            command.ExecuteNonQuery();

            // This is the same value that was bound as SOLONHAP_ID, so the caller can link further
            // rows to the new record.
            return giaoDichNhapSoLoId;
        }
    }
}
