/*
 * Saves and lists time-window settings, each holding a step code, start and end dates, a role id
 * and an active flag. Save runs ValidateForm, loads the row by id or creates a new one, copies the
 * fields with dates parsed by convertDatetime, and inserts when the id is 0 or updates otherwise
 * before committing. CHTGResult reads every row, writes dates back as dd/MM/yyyy and adds a
 * display name through GetTenCauHinh. ValidateForm uses the same convertDatetime parsing as the
 * stored values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DAL;
using DAL.Repository;
using Model.TCMR;
using System.Globalization;
using System.Text.RegularExpressions;
namespace Business.Business
{
   public class CauhinhThoiGianBusiness:GenericBussiness<CAUHINH_THOIGIAN>
    {
       public CauhinhThoiGianBusiness(Entities context = null)
            : base(context)
        {
            // Replaces the repository with one built on the same context argument.
            repository = new CauhinhThoigianRepository(context);
        }
        public void Save(CommonBusiness.CauHinhThoiGianBO cauhinhtgBO)
        {
            // Validation runs first, so a rejected form throws before any row is loaded or
            // changed.
            ValidateForm(cauhinhtgBO);
            // If no row matches the id, a new entity is made; whether it is inserted or updated
            // depends only on the id being 0, not on this lookup.
            CAUHINH_THOIGIAN saveData = Find(cauhinhtgBO.CAUHINH_THOIGIAN_ID);
            if (saveData == null)
            {
                saveData = new CAUHINH_THOIGIAN();
            }
            if (saveData != null)
            {
                saveData.MA_BUOC = cauhinhtgBO.MA_BUOC;
                saveData.THOIGIAN_BATDAU = convertDatetime(cauhinhtgBO.THOIGIAN_BATDAU);
                saveData.THOIGIAN_KETTHUC = convertDatetime(cauhinhtgBO.THOIGIAN_KETTHUC);
                saveData.DM_VAITRO_ID = cauhinhtgBO.DM_VAITRO_ID;
                saveData.HIEU_LUC = cauhinhtgBO.HIEU_LUC;
                // The timestamp is refreshed on every save, insert or update.
                saveData.TIMESTAMP = CommonHelper.CommonConvert.GetTimestampSecond();
                    if (cauhinhtgBO.CAUHINH_THOIGIAN_ID == 0)
                    {
                        this.Insert(saveData);
                    }
                    else
                    {
                        this.Update(saveData);
                    }
            // Commits the pending insert or update.
            repository.Save();
            }

        }
        /// <summary>
        /// Splits on '/', pads day and month to two digits, then parses exactly as dd/MM/yyyy:
        /// "5/3/2024" becomes "05/03/2024", which is 5 March 2024. Null or empty input gives null;
        /// fewer than three parts or a non-numeric day or month throws.
        /// </summary>
        public DateTime? convertDatetime(string strthoigian)
        {
            DateTime? thoigianhenkham = null;
            if (!string.IsNullOrEmpty(strthoigian))
            {
                string dd = "";
                string mm = "";
                string yyyy = "";
                string tong = "";

                string[] arrSplit = strthoigian.Split('/');
                dd = string.Format("{0:00}", Convert.ToDecimal(arrSplit[0]));
                mm = string.Format("{0:00}", Convert.ToDecimal(arrSplit[1]));
                yyyy = arrSplit[2];
                tong = dd + "/" + mm + "/" + yyyy;
                if (!string.IsNullOrEmpty(tong))
                {
                    thoigianhenkham = DateTime.ParseExact(tong.Trim(), "dd/MM/yyyy", CultureInfo.InvariantCulture);
                }
            }
            return thoigianhenkham;
        }
        /// <summary>
        /// Returns GIA_TRI of the first system setting with this code and type CH_THOIGIAN,
        /// filtered in memory. Gives "" for a null or empty code and null when nothing matches.
        /// </summary>
        public string GetTenCauHinh(string macauhinh)
        {
            string gt = "";
            if (!string.IsNullOrEmpty(macauhinh))
            {
                gt = this.GetBusiness<CauhinhHethongBusiness>().All.AsEnumerable().Where(o => ((o.MA_CAU_HINH == macauhinh) && (o.LOAI_CAU_HINH == "CH_THOIGIAN"))).Select(o => o.GIA_TRI).FirstOrDefault();
            }
            return gt;
        }
        /// <summary>
        /// result khi search
        /// </summary>
        /// <returns></returns>
        public List<CommonBusiness.CauHinhThoiGianBO> CHTGResult(CommonBusiness.CauHinhThoiGianBO chtgBO)
        {
            // Calls GetTenCauHinh once per row that has a step code. DM_VAITRO_ID and HIEU_LUC are
            // read with .Value, so each row needs both set. Rows come back with the highest id
            // first.
            return repository.All.AsEnumerable().Select(d => new CommonBusiness.CauHinhThoiGianBO
                {
                    CAUHINH_THOIGIAN_ID = d.CAUHINH_THOIGIAN_ID,
                    MA_BUOC = d.MA_BUOC,
                    TEN_CAU_HINH = d.MA_BUOC == null ? "" : GetTenCauHinh(d.MA_BUOC),
                    THOIGIAN_BATDAU = d.THOIGIAN_BATDAU.HasValue ? d.THOIGIAN_BATDAU.Value.ToString("dd/MM/yyyy") : "",
                    THOIGIAN_KETTHUC = d.THOIGIAN_KETTHUC.HasValue ? d.THOIGIAN_KETTHUC.Value.ToString("dd/MM/yyyy") : "",
                    DM_VAITRO_ID = d.DM_VAITRO_ID.Value,
                    HIEU_LUC = d.HIEU_LUC.Value,
                }).OrderByDescending(o => o.CAUHINH_THOIGIAN_ID).ToList(); ;
        }
        public void ValidateForm(CommonBusiness.CauHinhThoiGianBO CauHinhThoiGianBO)
        {
            // Accepts day 1–31 and month 1–12, each with an optional leading zero, and a
            // four-digit year. The pattern is not anchored, so it matches such a date anywhere in
            // the text.
            Regex rgx = new Regex(@"(0?[1-9]|[12][0-9]|3[01])/(0?[1-9]|1[012])/\d{4}");
          
            if (!string.IsNullOrWhiteSpace(CauHinhThoiGianBO.THOIGIAN_BATDAU) && !rgx.IsMatch(CauHinhThoiGianBO.THOIGIAN_BATDAU.Trim()))
            {
                throw new CommonBusiness.BusinessException("Thời gian bắt đầu không nhập đúng định dạng", null);
            }
            if (!string.IsNullOrWhiteSpace(CauHinhThoiGianBO.THOIGIAN_KETTHUC) && !rgx.IsMatch(CauHinhThoiGianBO.THOIGIAN_KETTHUC.Trim()))
            {
                throw new CommonBusiness.BusinessException("Thời gian kết thúc không nhập đúng định dạng", null);
            }
            // Order is checked only when both dates are given; equal dates pass.
            if (!string.IsNullOrWhiteSpace(CauHinhThoiGianBO.THOIGIAN_KETTHUC) && !string.IsNullOrWhiteSpace(CauHinhThoiGianBO.THOIGIAN_BATDAU))
            {
              DateTime? timeStart=  convertDatetime(CauHinhThoiGianBO.THOIGIAN_BATDAU);
              DateTime? timeEnd = convertDatetime(CauHinhThoiGianBO.THOIGIAN_KETTHUC);
              if (timeStart > timeEnd)
              {
                  throw new CommonBusiness.BusinessException("Thời gian kết thúc phải lớn hơn hoặc bằng thời gian bắt đầu", null);
              }
            }
            // At least one date is required. This check comes after the format checks, so a
            // malformed date reports its format error first.
            if (string.IsNullOrWhiteSpace(CauHinhThoiGianBO.THOIGIAN_KETTHUC) && string.IsNullOrWhiteSpace(CauHinhThoiGianBO.THOIGIAN_BATDAU))
            {
                throw new CommonBusiness.BusinessException("Chưa nhập thời gian bắt đầu hoặc thời gian kết thúc", null);
            }
        }
    }
}
