/*
 * Business logic for DM_THAOTAC records on top of GenericBussiness. Save stamps a timestamp, then
 * inserts or updates depending on the ID. GetListBySearchParam joins each record with its
 * DM_CHUCNANG row into a DmThaoTacBO. It then narrows that list in memory by name text and by
 * CHUCNANGCAP2 or CHUCNANGCAP1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model.TCMR;
using Business.CommonBusiness;
using DAL.Repository;
using Business.CommonHelper;

namespace Business.Business
{
    public class DmThaotacBusiness : GenericBussiness<DM_THAOTAC>
    {
        public DmThaotacBusiness(Entities context = null)
            : base(context)
        {
            // Replaces the base repository with a DmThaotacRepository on the same context, which
            // Save then uses.
            repository = new DmThaotacRepository(context);
        }
        public void Save(DM_THAOTAC thaotac)
        {
            try
            {
                thaotac.TIMESTAMP = CommonConvert.GetTimestampSecond();
                // An ID of 0 marks a new record to insert; any other ID updates an existing one.
                if(thaotac.DM_THAOTAC_ID == 0)
                {
                    repository.Insert(thaotac);
                }
                else
                {
                    repository.Update(thaotac);
                }
                repository.Save();
            }
            catch(Exception ex)
            {
                // Rethrows as a plain Exception that carries only the original message.
                throw new Exception(ex.Message);
            }
        }
        public List<DmThaoTacBO> GetListBySearchParam(string tenchucnang = "", int? CHUCNANGCAP1 = 0, int? CHUCNANGCAP2 = 0)
        {
            // This is an inner join, so records whose DM_CHUCNANG_ID matches no DM_CHUCNANG row
            // are left out. ToList loads every joined row, so all filters below run in memory.
            List<DmThaoTacBO> lstthaotac = context.DM_THAOTAC.Join(context.DM_CHUCNANG, t => t.DM_CHUCNANG_ID, c => c.DM_CHUCNANG_ID, (t, c) => new DmThaoTacBO

            {
                DM_CHUCNANG_ID = t.DM_CHUCNANG_ID,
                DM_THAOTAC_ID = t.DM_THAOTAC_ID,               
                THAOTAC = t.THAOTAC,
                MENU_LINK = t.MENU_LINK,
                TenChucNang = c.TEN_CHUCNANG,
                TEN_THAOTAC = t.TEN_THAOTAC,
                TRANGTHAI = t.TRANGTHAI,
                TT_HIENTHI = t.TT_HIENTHI


            }).ToList();
            if (lstthaotac != null)
            {
                // A null search text is treated as empty, so no name filter is applied.
                tenchucnang = (tenchucnang ?? "").Trim().ToLower();
                if (!string.IsNullOrEmpty(tenchucnang))
                {
                    // Case-insensitive substring match on the trimmed text, so " Sua " becomes
                    // "sua" and matches "Sua ho so".
                    lstthaotac = lstthaotac.Where(o => o.TEN_THAOTAC.ToLower().Contains(tenchucnang)).ToList();
                }
                // CHUCNANGCAP2 takes priority. CHUCNANGCAP1 is used only when CHUCNANGCAP2 is null
                // or not positive, since a lifted null > 0 is false.
                if (CHUCNANGCAP2 > 0)
                {
                    lstthaotac = lstthaotac.Where(o => o.DM_CHUCNANG_ID == CHUCNANGCAP2).ToList();
                }
                else if (CHUCNANGCAP1 > 0)
                {
                    // Collects the IDs of DM_CHUCNANG rows whose CHUCNANG_CHA is CHUCNANGCAP1.
                    var DANHSACH_CHUCNANG = context.DM_CHUCNANG.Where(o => o.CHUCNANG_CHA == CHUCNANGCAP1).Select(o => o.DM_CHUCNANG_ID).ToList();
                    if(DANHSACH_CHUCNANG != null && DANHSACH_CHUCNANG.Count > 0)
                    {
                        // Keeps records with a null CHUCNANG ID or one of the child IDs. For
                        // CHUCNANGCAP1 = 5 with children 7 and 8, records under 7 or 8 stay, and a
                        // record directly under 5 is dropped.
                        lstthaotac = lstthaotac.Where(o => o.DM_CHUCNANG_ID == null ? true : DANHSACH_CHUCNANG.Contains(o.DM_CHUCNANG_ID.Value)).ToList();
                    }
                    else
                    {
                        // With no child rows, records must belong to CHUCNANGCAP1 itself.
                        lstthaotac = lstthaotac.Where(o => o.DM_CHUCNANG_ID == CHUCNANGCAP1).ToList();
                    }
                }
            }
            return lstthaotac;
        }
    }
}
