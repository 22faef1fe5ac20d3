/*
 * Three mappers each build a new DOI_TUONG_2_COVID entity from a different input shape: the
 * DoiTuongBO form object, the NiisBO portal payload, or an already typed import row. None of them
 * saves the entity. Each one trims the person's name and stores a ConvertToUnSign copy of it. Each
 * asks SinhMaDoiTuong for MA_DOI_TUONG using a commune id and the birth year, and sets IS_ACTIVE
 * to 0 with creation audit data taken from userInfo. The portal and import mappers mark NGUON_TAO
 * as "api" or "import". The portal mapper also resolves facility and country codes through helper
 * services that share this.context, and uses FirstLetterToUpper for caregiver names.
 */
using System;
using DAL;
using Model;
using System.Net.Http;
using Business.CommonHelper;
using Business.CommonBusiness;
using System.Globalization;

namespace Business.Business
{
    public partial class DoiTuong2CovidBusiness : GenericBussiness<Model.TCMR.DOI_TUONG_2_COVID>
    {
        /// <summary>
        /// Maps the DoiTuongBO form object, copying most fields straight across and converting only
        /// dates, nullable ids and names. Parent and guardian values are trimmed and written only
        /// when present, so absent ones stay unset on the new entity.
        /// </summary>
        public Model.TCMR.DOI_TUONG_2_COVID ConvertTo_DOI_TUONG_2_COVID(
                                              CommonBusiness.DoiTuongBO doiTuongBO,
                                              CommonBusiness.UserInfoBO userInfo)
        {
            Model.TCMR.DOI_TUONG_2_COVID doiTuong2Covid = new Model.TCMR.DOI_TUONG_2_COVID();
            doiTuong2Covid.HO_TEN = doiTuongBO.TenDoiTuong.Trim();
            doiTuong2Covid.HO_TEN_EN = CommonConvert.ConvertToUnSign(doiTuongBO.TenDoiTuong.Trim().ToLower());
            if (!string.IsNullOrEmpty(doiTuongBO.NgaySinh))
            {
                // Dates arrive as compact strings, so "20210315" becomes 15 March 2021. ParseExact
                // throws a FormatException for any other shape.
                doiTuong2Covid.NGAY_SINH = DateTime.ParseExact(doiTuongBO.NgaySinh, "yyyyMMdd", CultureInfo.CurrentCulture);
            }
            if(!string.IsNullOrEmpty(doiTuongBO.NgayBvuvss))
            {
                doiTuong2Covid.NGAY_BVUVSS = DateTime.ParseExact(doiTuongBO.NgayBvuvss, "yyyyMMdd", CultureInfo.CurrentCulture);
            }
            // Must run after the date parsing because it needs NGAY_SINH's year. It reads
            // NGAY_SINH and XaDangKyId through .Value, so a record missing either one throws
            // InvalidOperationException here. The registration commune, not XA_ID, feeds the code.
            doiTuong2Covid.MA_DOI_TUONG = SinhMaDoiTuong(doiTuongBO.XaDangKyId.Value, doiTuong2Covid.NGAY_SINH.Value.Year );
            doiTuong2Covid.NGUNG_THEO_DOI = doiTuongBO.NgungTheoDoi;
            doiTuong2Covid.SO_DIEN_THOAI = doiTuongBO.DienThoai;
            doiTuong2Covid.MA_DINH_DANH = doiTuongBO.CMT;
            doiTuong2Covid.DAN_TOC_ID = doiTuongBO.DanTocId;
            doiTuong2Covid.TINH_ID = doiTuongBO.TinhId;
            doiTuong2Covid.HUYEN_ID = doiTuongBO.HuyenId;
            doiTuong2Covid.XA_ID = doiTuongBO.XaId;
            doiTuong2Covid.THON_AP_ID = doiTuongBO.ThonApId;
            doiTuong2Covid.DIA_CHI = doiTuongBO.DiaChiChiTiet;
            // Nullable ids are copied with their null kept; only the type changes to decimal?.
            doiTuong2Covid.TINH_DANG_KY_ID = doiTuongBO.TinhDangKyId == null ? null : (decimal?)doiTuongBO.TinhDangKyId.Value;
            doiTuong2Covid.HUYEN_DANG_KY_ID = doiTuongBO.HuyenDangKyId == null ? null : (decimal?)doiTuongBO.HuyenDangKyId.Value;
            doiTuong2Covid.XA_DANG_KY_ID = doiTuongBO.XaDangKyId == null ? null : (decimal?)doiTuongBO.XaDangKyId.Value;
            doiTuong2Covid.THON_AP_DANG_KY_ID = doiTuongBO.ThonApDangKyId;
            doiTuong2Covid.DIA_CHI_DANG_KY = doiTuongBO.DiaChiDangKyChiTiet;
            doiTuong2Covid.SO_MUI_UVSS_ME_TIEM = doiTuongBO.SoMuiUVSS;
            doiTuong2Covid.TRE_DUOC_BAO_VE_UVSS = doiTuongBO.BVUVSS;
            doiTuong2Covid.NGUOI_CHAM_SOC = doiTuongBO.NguoiChamSoc;
            doiTuong2Covid.MA_DD_YTE = doiTuongBO.DonViCongTac;
            // Each name gets a plain trimmed copy and, in its _EN column, a ConvertToUnSign copy
            // of its trimmed lowercase form. HO_TEN gets the same pair above.
            if (!string.IsNullOrEmpty(doiTuongBO.TenMe))
            {
               doiTuong2Covid.TEN_ME = doiTuongBO.TenMe.Trim();
               doiTuong2Covid.TEN_ME_EN = CommonConvert.ConvertToUnSign(doiTuongBO.TenMe.Trim().ToLower());
            }
            if (doiTuongBO.NamSinhMe != null)
            {
               doiTuong2Covid.NAM_SINH_ME = doiTuongBO.NamSinhMe;
            }
            if (!string.IsNullOrEmpty(doiTuongBO.DienThoaiMe))
            {
               doiTuong2Covid.DIEN_THOAI_ME =doiTuongBO.DienThoaiMe.Trim();
            }
            if (!string.IsNullOrEmpty(doiTuongBO.CmtMe))
            {
               doiTuong2Covid.CMT_ME = doiTuongBO.CmtMe.Trim();
            }

            if (!string.IsNullOrEmpty(doiTuongBO.TenBo))
            {
               doiTuong2Covid.TEN_BO = doiTuongBO.TenBo.Trim();
               doiTuong2Covid.TEN_BO_EN = CommonConvert.ConvertToUnSign(doiTuongBO.TenBo.Trim().ToLower());
            }
            if (doiTuongBO.NamSinhBo != null)
            {
               doiTuong2Covid.NAM_SINH_BO = doiTuongBO.NamSinhBo;
            }
            if (!string.IsNullOrEmpty(doiTuongBO.DienThoaiBo))
            {
               doiTuong2Covid.DIEN_THOAI_BO = doiTuongBO.DienThoaiBo.Trim();
            }
            if (!string.IsNullOrEmpty(doiTuongBO.CmtBo))
            {
               doiTuong2Covid.CMT_BO = doiTuongBO.CmtBo.Trim();
            }

            // Guardian inputs named NguoiGiamHo land in the NGUOI_BAO_HO columns.
            if (!string.IsNullOrEmpty(doiTuongBO.TenNguoiGiamHo))
            {
               doiTuong2Covid.TEN_NGUOI_BAO_HO = doiTuongBO.TenNguoiGiamHo.Trim();
               doiTuong2Covid.TEN_NGUOI_BAO_HO_EN = CommonConvert.ConvertToUnSign(doiTuongBO.TenNguoiGiamHo.Trim().ToLower());
            }
            if (doiTuongBO.NamSinhNguoiGiamHo != null)
            {
               doiTuong2Covid.NAM_SINH_NGUOI_BAO_HO = doiTuongBO.NamSinhNguoiGiamHo;
            }
            if (!string.IsNullOrEmpty(doiTuongBO.DienThoaiNguoiGiamHo))
            {
               doiTuong2Covid.DIEN_THOAI_NGUOI_BAO_HO = doiTuongBO.DienThoaiNguoiGiamHo.Trim();
            }
            if (!string.IsNullOrEmpty(doiTuongBO.CmtNguoiGiamHo))
            {
               doiTuong2Covid.CMT_NGUOI_BAO_HO = doiTuongBO.CmtNguoiGiamHo.Trim();
            }
            doiTuong2Covid.GHI_CHU = doiTuongBO.GhiChu;
            doiTuong2Covid.GIOI_TINH = doiTuongBO.GioiTinh; 
            // MA_COSO_DUYET takes the caller's username here. The portal mapper instead derives it
            // from a facility lookup.
            doiTuong2Covid.IS_ACTIVE = 0;
            doiTuong2Covid.NGAY_TAO = DateTime.Now;
            doiTuong2Covid.NGUOI_TAO = userInfo.UserID;
            doiTuong2Covid.MA_COSO_DUYET = userInfo.Username;
            doiTuong2Covid.THE_BHYT = doiTuongBO.TheBHYT;
            doiTuong2Covid.NGHE_NGHIEP = doiTuongBO.NgheNghiep;
            doiTuong2Covid.NOI_CONG_TAC = doiTuongBO.NoiCongTac;
            doiTuong2Covid.NOI_QUAN_LY = doiTuongBO.NoiQuanLyId.HasValue ? (decimal?)doiTuongBO.NoiQuanLyId.Value : null;
            if (doiTuongBO.DtTCovid != null)
            {
                // Only a non-null DtTCovid is converted; otherwise DT_T_COVID stays unset.
                doiTuong2Covid.DT_T_COVID = Convert.ToDecimal( doiTuongBO.DtTCovid);
            }          
            doiTuong2Covid.EMAIL = doiTuongBO.Email;
            doiTuong2Covid.QUOC_GIA_ID = doiTuongBO.QuocGiaId.HasValue ? (decimal?)doiTuongBO.QuocGiaId.Value:null;
            return doiTuong2Covid;
        }
        /**
         * Convert DoiTuongCovidBo to Doi_tuong_2_covid
         */
        public Model.TCMR.DOI_TUONG_2_COVID DtCovidBo_MapTo_Dt2Covid(
                                    CommonBusiness.NiisBO.DoiTuongCovidBO doiTuongCovidBO,
                                    CommonBusiness.UserInfoBO userInfo)
        {
            // Builds the entity from the NiisBO portal payload. The three helper services are
            // created over this.context, so every lookup below uses the same data context as this
            // class.
            CosotiemchungBusiness cosotiemchungBusiness = new CosotiemchungBusiness(this.context);
            QuocGiaBusiness quocGiaBusiness = new QuocGiaBusiness(this.context);
            DmNguoidungBusiness dmNguoidungBusiness = new DmNguoidungBusiness(this.context);
            Model.TCMR.DOI_TUONG_2_COVID doiTuong2Covid = new Model.TCMR.DOI_TUONG_2_COVID();
            doiTuong2Covid.HO_TEN = doiTuongCovidBO.HO_TEN.Trim();
            doiTuong2Covid.HO_TEN_EN = CommonConvert.ConvertToUnSign(doiTuongCovidBO.HO_TEN.Trim().ToLower());
            if (!string.IsNullOrEmpty(doiTuongCovidBO.NGAY_SINH))
            {
                // This payload writes dates as "dd/MM/yyyy", for example "15/03/2021". A string in
                // the first mapper's yyyyMMdd form throws a FormatException here.
                doiTuong2Covid.NGAY_SINH = DateTime.ParseExact(doiTuongCovidBO.NGAY_SINH, "dd/MM/yyyy", CultureInfo.CurrentCulture);
            }
            if (!string.IsNullOrEmpty(doiTuongCovidBO.NGAY_BVUVSS))
            {
                doiTuong2Covid.NGAY_BVUVSS = DateTime.ParseExact(doiTuongCovidBO.NGAY_BVUVSS, "dd/MM/yyyy", CultureInfo.CurrentCulture);
            }
            // DAT_TIEM_ID from the payload is kept as PORTAL_ID.
            doiTuong2Covid.PORTAL_ID = doiTuongCovidBO.DAT_TIEM_ID;
            // Uses HO_KHAU_XA_ID rather than a registration commune. Like the first mapper, it
            // reads NGAY_SINH through .Value, so the payload must carry a birth date.
            doiTuong2Covid.MA_DOI_TUONG = SinhMaDoiTuong(doiTuongCovidBO.HO_KHAU_XA_ID, doiTuong2Covid.NGAY_SINH.Value.Year);
            doiTuong2Covid.SO_DIEN_THOAI = doiTuongCovidBO.SO_DIEN_THOAI;
            doiTuong2Covid.MA_DINH_DANH = doiTuongCovidBO.CMND;
            doiTuong2Covid.DAN_TOC_ID = doiTuongCovidBO.DAN_TOC_ID == null ? null : (short?)doiTuongCovidBO.DAN_TOC_ID.Value;
            doiTuong2Covid.TINH_ID = doiTuongCovidBO.HO_KHAU_TINH_ID;
            doiTuong2Covid.HUYEN_ID = doiTuongCovidBO.HO_KHAU_HUYEN_ID;
            doiTuong2Covid.XA_ID = doiTuongCovidBO.HO_KHAU_XA_ID;
            doiTuong2Covid.DIA_CHI = doiTuongCovidBO.HO_KHAU_DIA_CHI;
            // The TAM_TRU ids fill the registration address columns, and the HO_KHAU ids above
            // fill the plain address columns.
            doiTuong2Covid.TINH_DANG_KY_ID = (decimal)doiTuongCovidBO.TAM_TRU_TINH_ID;
            doiTuong2Covid.HUYEN_DANG_KY_ID = (decimal)doiTuongCovidBO.TAM_TRU_HUYEN_ID;
            doiTuong2Covid.XA_DANG_KY_ID = (decimal)doiTuongCovidBO.TAM_TRU_XA_ID;
            doiTuong2Covid.DIA_CHI_DANG_KY = doiTuongCovidBO.TAM_TRU_DIA_CHI;
            doiTuong2Covid.SO_MUI_UVSS_ME_TIEM = doiTuongCovidBO.SO_MUI_UVSS_ME_TIEM;
            doiTuong2Covid.TRE_DUOC_BAO_VE_UVSS = doiTuongCovidBO.TRE_DUOC_BAO_VE_UVSS;
            doiTuong2Covid.NGUOI_CHAM_SOC = doiTuongCovidBO.NGUOI_CHAM_SOC;
            doiTuong2Covid.GIOI_TINH = doiTuongCovidBO.GIOI_TINH;
            // Portal records always start as tracked, whatever the payload says.
            doiTuong2Covid.NGUNG_THEO_DOI = 0;
            doiTuong2Covid.DT_T_COVID = doiTuongCovidBO.DT_T_COVID == null ? null : (decimal?)doiTuongCovidBO.DT_T_COVID.Value;
            doiTuong2Covid.THE_BHYT = doiTuongCovidBO.THE_BHYT;
            doiTuong2Covid.MA_DD_YTE = doiTuongCovidBO.MA_DD_YTE;
            doiTuong2Covid.HSSK_ID = doiTuongCovidBO.HSSK_ID;
            doiTuong2Covid.NGUON_TAO = "api";
            doiTuong2Covid.DU_MUI_COVID = doiTuongCovidBO.DU_MUI_COVID == null ? null : (decimal?)doiTuongCovidBO.DU_MUI_COVID;
            doiTuong2Covid.EMAIL = doiTuongCovidBO.EMAIL;
            doiTuong2Covid.NOI_CONG_TAC = doiTuongCovidBO.NOI_CONG_TAC;
            doiTuong2Covid.NGHE_NGHIEP = doiTuongCovidBO.NGHE_NGHIEP;

            if (!string.IsNullOrEmpty(doiTuongCovidBO.QUOC_GIA_ID))
            {
                // The country arrives as a code and is resolved to its numeric id. The lookup
                // result is dereferenced directly, so a non-empty code must match a known country.
                doiTuong2Covid.QUOC_GIA_ID = (decimal?)quocGiaBusiness.getQuocGiaByMa(doiTuongCovidBO.QUOC_GIA_ID).QUOC_GIA_ID;
            }
            if (!string.IsNullOrEmpty(doiTuongCovidBO.NOI_QUAN_LY))
            {
                // This must run before the approving-facility block below. That block only fills
                // NOI_QUAN_LY when this lookup left it null, so a managing-facility code that
                // matches a facility wins over the approving facility.
                Model.TCMR.COSOTIEMCHUNG cosoQuanLy = cosotiemchungBusiness.GetCoSoByMaCSKCB(doiTuongCovidBO.NOI_QUAN_LY);
                if (cosoQuanLy != null)
                {
                    doiTuong2Covid.NOI_QUAN_LY = (decimal?)cosoQuanLy.COSO_ID;
                }
            }
            if (!string.IsNullOrEmpty(doiTuongCovidBO.NGAY_DU_MUI_COVID))
            {
                doiTuong2Covid.NGAY_DU_MUI_COVID = DateTime.ParseExact(doiTuongCovidBO.NGAY_DU_MUI_COVID, "dd/MM/yyyy", CultureInfo.CurrentCulture);
            }
            // The approving-facility code goes through the same facility lookup. On a match,
            // MA_COSO_DUYET becomes the login name of the user found for that facility id, and
            // NOI_QUAN_LY takes the facility id as a fallback. With no match, both fields keep
            // whatever they already hold.
            Model.TCMR.COSOTIEMCHUNG cosoTiem = cosotiemchungBusiness.GetCoSoByMaCSKCB(doiTuongCovidBO.MA_COSO_DUYET);
            if (cosoTiem != null)
            {
                Model.TCMR.DM_NGUOIDUNG nguoiDung = dmNguoidungBusiness.GetByCoSoId(cosoTiem.COSO_ID);
                doiTuong2Covid.MA_COSO_DUYET = nguoiDung.TENDANGNHAP;
                if (!(doiTuong2Covid.NOI_QUAN_LY != null))
                {
                    doiTuong2Covid.NOI_QUAN_LY = (decimal?)cosoTiem.COSO_ID;
                }

            }
            //block người chăm sóc or người giám hộ
            if (doiTuongCovidBO.DS_NGUOI_CHAM_SOC != null && doiTuongCovidBO.DS_NGUOI_CHAM_SOC.Count > 0)
            {
                // QUAN_HE routes each entry: 1 fills the mother columns, 2 the father columns, and
                // any other value, including null, the guardian columns. A later entry with the
                // same routing overwrites an earlier one. NGUOI_CHAM_SOC starts as the payload
                // value and becomes 1, 2 or 3 for each entry whose MAC_DINH is 1, so the last such
                // entry wins. For example, [{QUAN_HE=1, MAC_DINH=0}, {QUAN_HE=2, MAC_DINH=1}]
                // fills both parents and sets NGUOI_CHAM_SOC to 2.
                foreach (CommonBusiness.NiisBO.NGUOI_CHAM_SOC objNguoiChamSoc in doiTuongCovidBO.DS_NGUOI_CHAM_SOC)
                {
                    if ((objNguoiChamSoc.QUAN_HE == null ? null : (int?)objNguoiChamSoc.QUAN_HE.Value) == 1)
                    {

                        // Caregiver display names are title-cased, while the _EN copy keeps the
                        // lowercase form. An empty phone number or id becomes null instead of
                        // being trimmed.
                        doiTuong2Covid.TEN_ME = this.FirstLetterToUpper(objNguoiChamSoc.HO_TEN.Trim());
                        doiTuong2Covid.TEN_ME_EN = CommonConvert.ConvertToUnSign(objNguoiChamSoc.HO_TEN.Trim().ToLower());
                        doiTuong2Covid.NAM_SINH_ME = (objNguoiChamSoc.NAM_SINH == null ? null : (short?)objNguoiChamSoc.NAM_SINH.Value);
                        doiTuong2Covid.DIEN_THOAI_ME = (String.IsNullOrEmpty(objNguoiChamSoc.SO_DIEN_THOAI) ? null : objNguoiChamSoc.SO_DIEN_THOAI.Trim());
                        doiTuong2Covid.CMT_ME = (String.IsNullOrEmpty(objNguoiChamSoc.CMND) ? null : objNguoiChamSoc.CMND.Trim());
                        /*Thông tin người trực tiếp chăm sóc lấy thông tin mẹ*/
                        if ((objNguoiChamSoc.MAC_DINH == null ? null : (int?)objNguoiChamSoc.MAC_DINH.Value) == 1)
                        {
                            doiTuong2Covid.NGUOI_CHAM_SOC = (short?)1;
                        }
                    }
                    else if ((objNguoiChamSoc.QUAN_HE == null ? null : (int?)objNguoiChamSoc.QUAN_HE.Value) == 2)
                    {
                        doiTuong2Covid.TEN_BO = this.FirstLetterToUpper(objNguoiChamSoc.HO_TEN.Trim());
                        doiTuong2Covid.TEN_BO_EN = CommonConvert.ConvertToUnSign(objNguoiChamSoc.HO_TEN.Trim().ToLower());
                        doiTuong2Covid.NAM_SINH_BO = objNguoiChamSoc.NAM_SINH == null ? null : (short?)objNguoiChamSoc.NAM_SINH.Value;
                        doiTuong2Covid.DIEN_THOAI_BO = String.IsNullOrEmpty(objNguoiChamSoc.SO_DIEN_THOAI) ? null : objNguoiChamSoc.SO_DIEN_THOAI.Trim();
                        doiTuong2Covid.CMT_BO = String.IsNullOrEmpty(objNguoiChamSoc.CMND) ? null : objNguoiChamSoc.CMND.Trim();
                        /*Thông tin người trực tiếp chăm sóc lấy thông tin bố*/
                        if ((objNguoiChamSoc.MAC_DINH == null ? null : (int?)objNguoiChamSoc.MAC_DINH.Value) == 1)
                        {
                            doiTuong2Covid.NGUOI_CHAM_SOC = (short?)2;
                        }
                    }
                    /*Thông tin người giám hộ*/
                    else
                    {
                        doiTuong2Covid.TEN_NGUOI_BAO_HO = this.FirstLetterToUpper(objNguoiChamSoc.HO_TEN.Trim());
                        doiTuong2Covid.TEN_NGUOI_BAO_HO_EN = CommonConvert.ConvertToUnSign(objNguoiChamSoc.HO_TEN.Trim().ToLower());
                        doiTuong2Covid.NAM_SINH_NGUOI_BAO_HO = objNguoiChamSoc.NAM_SINH == null ? null : (short?)objNguoiChamSoc.NAM_SINH.Value;
                        doiTuong2Covid.DIEN_THOAI_NGUOI_BAO_HO = String.IsNullOrEmpty(objNguoiChamSoc.SO_DIEN_THOAI) ? null : objNguoiChamSoc.SO_DIEN_THOAI.Trim();
                        doiTuong2Covid.CMT_NGUOI_BAO_HO = String.IsNullOrEmpty(objNguoiChamSoc.CMND) ? null : objNguoiChamSoc.CMND.Trim();
                        /*Thông tin người trực tiếp chăm sóc lấy thông tin người giám hộ*/
                        if ((objNguoiChamSoc.MAC_DINH == null ? null : (int?)objNguoiChamSoc.MAC_DINH.Value) == 1)
                        {
                            doiTuong2Covid.NGUOI_CHAM_SOC = (short?)3;
                        }
                    }
                }
            }
            doiTuong2Covid.IS_ACTIVE = 0;
            doiTuong2Covid.NGAY_TAO = DateTime.Now;
            doiTuong2Covid.NGUOI_TAO = userInfo.UserID;
            doiTuong2Covid.NGUON_TAO = "api";
            return doiTuong2Covid;
        }


        public Model.TCMR.DOI_TUONG_2_COVID MapperDoiTuong2Covid(
                                          CommonBusiness.DoiTuongCovidBO doiTuongCovidBO,
                                          CommonBusiness.UserInfoBO userInfo)
        {
            // Maps an already typed import row. NgaySinh is already a DateTime here, so no parsing
            // happens, and XaId feeds SinhMaDoiTuong. The country and user services created here
            // are not called in this method.
            CosotiemchungBusiness cosotiemchungBusiness = new CosotiemchungBusiness(this.context);
            QuocGiaBusiness quocGiaBusiness = new QuocGiaBusiness(this.context);
            DmNguoidungBusiness dmNguoidungBusiness = new DmNguoidungBusiness(this.context);
            Model.TCMR.DOI_TUONG_2_COVID doiTuong2Covid = new Model.TCMR.DOI_TUONG_2_COVID();
            doiTuong2Covid.HO_TEN = doiTuongCovidBO.HoTen.Trim();
            doiTuong2Covid.HO_TEN_EN = CommonConvert.ConvertToUnSign(doiTuongCovidBO.HoTen.Trim().ToLower());
            doiTuong2Covid.NGAY_SINH = doiTuongCovidBO.NgaySinh;
            doiTuong2Covid.MA_DOI_TUONG = SinhMaDoiTuong(doiTuongCovidBO.XaId, doiTuong2Covid.NGAY_SINH.Value.Year);
            doiTuong2Covid.SO_DIEN_THOAI = doiTuongCovidBO.SoDienThoai;
            doiTuong2Covid.MA_DINH_DANH = doiTuongCovidBO.CMND;
            doiTuong2Covid.TINH_ID = doiTuongCovidBO.TinhId;
            doiTuong2Covid.HUYEN_ID = doiTuongCovidBO.HuyenId;
            doiTuong2Covid.XA_ID = doiTuongCovidBO.XaId;
            doiTuong2Covid.DIA_CHI = doiTuongCovidBO.DiaChiChiTiet;
            doiTuong2Covid.TINH_DANG_KY_ID = (decimal)doiTuongCovidBO.TinhDangKyId;
            doiTuong2Covid.HUYEN_DANG_KY_ID = (decimal)doiTuongCovidBO.HuyenDangKyId;
            doiTuong2Covid.XA_DANG_KY_ID = (decimal)doiTuongCovidBO.XaDangKyId;
            doiTuong2Covid.DIA_CHI_DANG_KY = doiTuongCovidBO.DiaChiDangKyChiTiet;
            doiTuong2Covid.GIOI_TINH = doiTuongCovidBO.GioiTinh;
            // MaNhomDoiTuongUuTien is stored as DT_T_COVID.
            doiTuong2Covid.DT_T_COVID =  (decimal)doiTuongCovidBO.MaNhomDoiTuongUuTien;
            doiTuong2Covid.THE_BHYT = doiTuongCovidBO.TheBHYT;
            doiTuong2Covid.NOI_CONG_TAC = doiTuongCovidBO.NoiCongTac;
            // No facility lookup is made here. NOI_QUAN_LY falls back to the caller's CoSoTiemID,
            // and MA_COSO_DUYET below falls back to the caller's username.
            if (doiTuongCovidBO.NoiQuanLyId != null)
            {
                doiTuong2Covid.NOI_QUAN_LY = (decimal?)doiTuongCovidBO.NoiQuanLyId;
            }
            else
            {
                doiTuong2Covid.NOI_QUAN_LY = (decimal?)userInfo.CoSoTiemID;
            }
            if (doiTuongCovidBO.MaCosoDuyet != null)
            {
                doiTuong2Covid.MA_COSO_DUYET = doiTuongCovidBO.MaCosoDuyet;
            }
            else
            {
                doiTuong2Covid.MA_COSO_DUYET = userInfo.Username;
            }
            doiTuong2Covid.IS_ACTIVE = 0;
            doiTuong2Covid.NGAY_TAO = DateTime.Now;
            doiTuong2Covid.NGUOI_TAO = userInfo.UserID;
            // NGUON_TAO tells import rows apart from the "api" rows built by
            // DtCovidBo_MapTo_Dt2Covid; ConvertTo_DOI_TUONG_2_COVID leaves it unset.
            doiTuong2Covid.NGUON_TAO = "import";
            return doiTuong2Covid;
        }

        /**
         * Viết hoa chữ cái đầu tiên trong xâu
         */
        public string FirstLetterToUpper(string str)
        {
            // ToTitleCase capitalizes the first letter of every word, not only the first one, so
            // "nguyen van an" becomes "Nguyen Van An". A word already in all capitals is left as
            // it is. Null or empty input returns null rather than an empty string.
            if (!String.IsNullOrEmpty(str))
            {
                return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(str); ;
            }
            return null;
        }

    }
}
