/*
 * Builds one section of a vaccine usage report for a single facility by combining two sources. An
 * Oracle query, assembled piece by piece from the report column named by type, lists the vaccine
 * lots found in that facility's transactions with every quantity column set to zero. A search over
 * Elasticsearch then returns per-lot quantities grouped into several lists, and only the list or
 * lists that feed the requested column are added onto the matching rows. Which warehouse side is
 * joined, which date window is searched and which lists are summed all depend on the same type
 * string, so those branches must be kept in step.
 */
using DAL;
using Business.Business;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using log4net;
using AutoMapper;
using DAL.Mongo;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.Serialization.Serializers;
using MongoDB.Driver.Linq;
using Elasticsearch.Net;
using Business.CommonBusiness.Elasticsearch;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Returns the SQL rows with exactly one quantity column filled in, chosen by type, while
        /// the other quantity columns stay zero. Seven type values are handled: previous-period and
        /// current-period receipt and issue totals, plus receipts, disposals and injections in the
        /// requested period.
        /// </summary>
        public List<PL07SuDungVacxinBO> BaoCaoPL07SuDungVacxinMoRongTrongDiaBanElasticSearch(BaoCaoSearchBO SearchParam, string type)
        {
            // Every quantity is selected as a literal zero, so the query only supplies the row
            // keys and descriptive columns. The numbers are filled in later from the Elasticsearch
            // results. TEN_VACXIN is a blank, and the trade name comes from vx.TEN_VACXIN.
            var sql = "SELECT gdct.VAT_TU_ID AS VAT_TU_ID, vx.VACXIN_ID AS VACXIN_ID,' ' AS TEN_VACXIN,  vx.KHANG_NGUYEN AS LOAI_VACXIN_SU_DUNG, vx.TEN_VACXIN AS TEN_THUONG_MAI,  nsx.TEN_NHA_SAN_XUAT AS NHA_SAN_XUAT, gdct.SO_LO AS SO_LO, gdct.HAN_DUNG AS HAN_DUNG, gdct.DON_GIA AS DON_GIA,   0 AS TON_THANG_TRUOC, 0 AS LOAI_GIAO_DICH, 0 AS SO_LUONG_GIAO_DICH, 0 AS SO_HIEN_CON, ";
            // Each branch appends the same eight zero columns in a different order, with the
            // requested column first. SqlQuery maps result columns onto properties by name, so the
            // order does not change the result; what matters is that every branch names the same
            // set of columns.
            if (type == "SO_NHAP_THANG_TRUOC")
            {
                sql += " 0 AS SO_NHAP_THANG_TRUOC,  0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_NHAP, 0 AS SO_SU_DUNG, 0 AS SO_HUY, 0 AS SO_TIEM, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_XUAT_THANG_TRUOC")
            {
                sql += " 0 AS SO_XUAT_THANG_TRUOC,  0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_NHAP, 0 AS SO_SU_DUNG, 0 AS SO_HUY, 0 AS SO_TIEM, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_NHAP")
            {
                sql += "0 AS SO_NHAP,  0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_SU_DUNG, 0 AS SO_HUY, 0 AS SO_TIEM, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_HUY")
            {
                // Oracle accepts a column alias without AS, so this still yields a column named
                // SO_HUY.
                sql += " 0 SO_HUY,  0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_SU_DUNG, 0 AS SO_NHAP, 0 AS SO_TIEM, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_TIEM")
            {
                sql += "0 AS SO_TIEM,  0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_SU_DUNG, 0 AS SO_NHAP, 0 AS SO_HUY, 0 AS SO_NHAP_HIEN_TAI, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_NHAP_HIEN_TAI")
            {
                sql += " 0 AS SO_NHAP_HIEN_TAI,  0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_SU_DUNG, 0 AS SO_NHAP, 0 AS SO_HUY, 0 AS SO_TIEM, 0 AS SO_XUAT_HIEN_TAI ";
            }
            else if (type == "SO_XUAT_HIEN_TAI")
            {
                sql += " 0 AS SO_XUAT_HIEN_TAI,  0 AS SO_NHAP_THANG_TRUOC, 0 AS SO_XUAT_THANG_TRUOC, 0 AS SO_SU_DUNG, 0 AS SO_NHAP, 0 AS SO_HUY, 0 AS SO_TIEM, 0 AS SO_NHAP_HIEN_TAI ";
            }
            // Joins transactions to their line items, the item, its vaccine record and the
            // manufacturer recorded on the line. It keeps only rows whose IS_ACTIVE is 0 in every
            // table, items with LOAI_VAT_TU_ID 1, and vaccine records other than VACXIN_ID 1. kho
            // and coso are listed here but are only joined by the clause added below.
            sql += " FROM GIAO_DICH gd, GIAO_DICH_VAT_TU gdct, VAT_TU vt, VACXIN_2 vx, VAT_TU_NHA_SAN_XUAT vtnsx, NHA_SAN_XUAT nsx," +
                         " KHO kho, COSOTIEMCHUNG coso " +
                         " WHERE gd.IS_ACTIVE=" + 0 +
                                  "  AND gdct.IS_ACTIVE=" + 0 +
                                  " AND vt.IS_ACTIVE = 0 AND vx.IS_ACTIVE = 0 AND vtnsx.IS_ACTIVE = 0 AND nsx.IS_ACTIVE = 0 AND kho.IS_ACTIVE = 0 AND coso.IS_ACTIVE = 0 " +
                                  " AND gdct.GIAO_DICH_ID = gd.GIAO_DICH_ID " +
                                  " AND gdct.VAT_TU_ID=vt.VAT_TU_ID " +
                                  " AND gd.NGAY_GIAO_DICH IS NOT NULL " +
                                     " AND vt.VAT_TU_ID=vx.VAT_TU_ID AND vt.LOAI_VAT_TU_ID=1 AND vtnsx.VAT_TU_ID=vt.VAT_TU_ID AND vtnsx.NHA_SAN_XUAT_ID=gdct.NHA_SAN_XUAT_ID AND vtnsx.NHA_SAN_XUAT_ID=nsx.NHA_SAN_XUAT_ID " +
                                     " AND vx.VACXIN_ID != 1 "
                                  ;

            // Receipt columns tie the transaction to the facility through its receiving warehouse
            // (KHO_NHAP), and issue-side columns through its issuing warehouse (KHO_XUAT). In both
            // cases the warehouse must be managed by the facility bound to :CO_SO_ID.
            if (type == "SO_NHAP_THANG_TRUOC" || type == "SO_NHAP" || type == "SO_NHAP_HIEN_TAI")
            {
                sql += " AND gd.KHO_NHAP=kho.KHO_ID AND kho.CO_SO_QUAN_LY=coso.COSO_ID " +
                                     " AND coso.COSO_ID =:CO_SO_ID ";
            }
            else if (type == "SO_XUAT_THANG_TRUOC" || type == "SO_HUY" || type == "SO_TIEM" || type == "SO_XUAT_HIEN_TAI")
            {
                sql += " AND gd.KHO_XUAT=kho.KHO_ID AND kho.CO_SO_QUAN_LY=coso.COSO_ID " +
                                     " AND coso.COSO_ID =:CO_SO_ID ";
            }

            // SO_LUONG is passed through TO_NUMBER before the comparison, so lines with a negative
            // quantity are dropped, and a value Oracle cannot convert makes the query fail.
            sql += " AND TO_NUMBER(gdct.SO_LUONG) >= 0 AND gd.LOAI_GIAO_DICH > 0 ";

            // The vaccine-group filter is added only for a positive LOAI_VAC_XIN, and zero or
            // negative means all groups. The matching parameter is added under the same test
            // further down.
            if (SearchParam.LOAI_VAC_XIN > 0)
            {
                sql += " AND vt.TCMR=:LOAI_VAC_XIN ";
            }

            // Grouping collapses repeated transaction lines into one row per item, lot, expiry,
            // price, vaccine and manufacturer combination, so a lot bought at two prices appears
            // as two rows. Rows come out ordered by expiry.
            sql += "GROUP BY gdct.VAT_TU_ID, gdct.SO_LO, vx.VACXIN_ID, vt.TEN_VAT_TU,nsx.TEN_NHA_SAN_XUAT,gdct.HAN_DUNG,vx.KHANG_NGUYEN,vx.TEN_VACXIN,vt.TCMR ,gdct.DON_GIA " +
                   " ORDER BY gdct.HAN_DUNG";

            // CO_SO_ID is added first and LOAI_VAC_XIN second, the same order in which their
            // placeholders appear in the SQL. The three branches add the same parameter and
            // together cover the seven handled types.
            List<OracleParameter> parameterList = new List<OracleParameter>();
            if (type == "SO_NHAP_THANG_TRUOC" || type == "SO_XUAT_THANG_TRUOC")
            {
                parameterList.Add(new OracleParameter("CO_SO_ID", SearchParam.CO_SO_ID));
            }
            else if (type == "SO_NHAP" || type == "SO_HUY" || type == "SO_TIEM")
            {
                parameterList.Add(new OracleParameter("CO_SO_ID", SearchParam.CO_SO_ID));
            }
            else if (type == "SO_NHAP_HIEN_TAI" || type == "SO_XUAT_HIEN_TAI")
            {
                parameterList.Add(new OracleParameter("CO_SO_ID", SearchParam.CO_SO_ID));
            }
            if (SearchParam.LOAI_VAC_XIN > 0)
            {
                parameterList.Add(new OracleParameter("LOAI_VAC_XIN", SearchParam.LOAI_VAC_XIN));
            }

            var lstData = new List<PL07SuDungVacxinBO>();
            // Runs the query and materialises the rows; the merge below updates these row objects
            // in place.
            lstData = this.context.Database.SqlQuery<PL07SuDungVacxinBO>(sql, parameterList.ToArray()).ToList();


            // The search returns a list of lists. The branches below index it as 0 receipts, 1
            // delivery issues, 2 warehouse transfers, 3 disposals, 4 injections and 5 other
            // issues, as labelled further down.
            List<List<ResultLine>> results = new List<List<ResultLine>>();
            // These three columns cover only the requested period, so the caller's search object
            // is passed unchanged, with its facility, vaccine group and date range.
            if (type == "SO_NHAP" || type == "SO_HUY" || type == "SO_TIEM")
            {
                //Truong hop SO_NHAP, SO_HUY, SO_TIEM
                results = LayDuLieuBaoCaoSuDungVacXinVatTuTCMRElastic(SearchParam);
            }
            else if (type == "SO_NHAP_THANG_TRUOC" || type == "SO_XUAT_THANG_TRUOC")
            {
                //Truong hop SO_NHAP_THANG_TRUOC
                //Truong hop SO_XUAT_THANG_TRUOC
                var searchCondition = new BaoCaoSearchBO();
                searchCondition.KHO_ID = SearchParam.KHO_ID;
                // Previous-period figures are cumulative up to the day before TU_NGAY, so a
                // TU_NGAY on the first of a month searches everything up to the last day of the
                // previous month. Only KHO_ID and TOI_NGAY are copied, and the rest of the new
                // search object keeps its defaults. DateTime.Parse throws if TU_NGAY is null or is
                // not a date in the current culture, and ToShortDateString also formats with that
                // culture.
                searchCondition.TOI_NGAY = DateTime.Parse(SearchParam.TU_NGAY).AddDays(-1).ToShortDateString();
                results = LayDuLieuBaoCaoSuDungVacXinVatTuTCMRElastic(searchCondition);
            }
            else
            {//Xuat hien tai, nhap hien tai
                var searchCondition = new BaoCaoSearchBO();
                searchCondition.KHO_ID = SearchParam.KHO_ID;
                // Current-period figures are cumulative up to TOI_NGAY itself. The value is parsed
                // and reformatted, which puts it in the current culture's short date form.
                searchCondition.TOI_NGAY = DateTime.Parse(SearchParam.TOI_NGAY).ToShortDateString();
                results = LayDuLieuBaoCaoSuDungVacXinVatTuTCMRElastic(searchCondition);
            }

            if (type == "SO_NHAP")
            {
                foreach (var res in results[0])//SO_NHAP
                {
                    // A result line is matched to the first row with the same item, lot and
                    // expiry, and the expiry from the search has its time of day dropped before
                    // comparing. Lines without a matching row are ignored. When several rows share
                    // those keys, for example the same lot at two prices, only the earliest one in
                    // the list receives the amount.
                    var index = lstData.FindIndex(item => item.VAT_TU_ID == res.VatTuID && item.SO_LO == res.SO_LO && item.HAN_DUNG == res.HAN_DUNG.Date);
                    if (index != -1)
                    {
                        lstData.ElementAt(index).SO_NHAP += res.Value;
                    }
                }
            }
            else if (type == "SO_HUY")
            {
                foreach (var res in results[3])//SO_HUY
                {
                    var index = lstData.FindIndex(item => item.VAT_TU_ID == res.VatTuID && item.SO_LO == res.SO_LO && item.HAN_DUNG == res.HAN_DUNG.Date);
                    if (index != -1)
                    {
                        lstData.ElementAt(index).SO_HUY += res.Value;
                    }
                }
            }
            else if (type == "SO_TIEM")
            {
                foreach (var res in results[4])//SO_TIEM
                {
                    var index = lstData.FindIndex(item => item.VAT_TU_ID == res.VatTuID && item.SO_LO == res.SO_LO && item.HAN_DUNG == res.HAN_DUNG.Date);
                    if (index != -1)
                    {
                        lstData.ElementAt(index).SO_TIEM += res.Value;
                    }
                }
            }
            else if (type == "SO_NHAP_THANG_TRUOC")
            {
                foreach (var res in results[0])
                {
                    var index = lstData.FindIndex(item => item.VAT_TU_ID == res.VatTuID && item.SO_LO == res.SO_LO && item.HAN_DUNG == res.HAN_DUNG.Date);
                    if (index != -1)
                    {
                        lstData.ElementAt(index).SO_NHAP_THANG_TRUOC += res.Value;
                    }
                }
            }
            else if (type == "SO_XUAT_THANG_TRUOC")
            {
                // Previous-period issues are the sum of five lists: delivery issues, transfers,
                // disposals, injections and other issues all reduce stock, so each is added into
                // SO_XUAT_THANG_TRUOC.
                foreach (var res in results[1])//SO_XUATGIAO_HANG
                {
                    var index = lstData.FindIndex(item => item.VAT_TU_ID == res.VatTuID && item.SO_LO == res.SO_LO && item.HAN_DUNG == res.HAN_DUNG.Date);
                    if (index != -1)
                    {
                        lstData.ElementAt(index).SO_XUAT_THANG_TRUOC += res.Value;
                    }
                }

                foreach (var res in results[2])//SO_XUAT_CHUYEN_KHO
                {
                    var index = lstData.FindIndex(item => item.VAT_TU_ID == res.VatTuID && item.SO_LO == res.SO_LO && item.HAN_DUNG == res.HAN_DUNG.Date);
                    if (index != -1)
                    {
                        lstData.ElementAt(index).SO_XUAT_THANG_TRUOC += res.Value;
                    }
                }
                foreach (var res in results[3])//SO_HUY
                {
                    var index = lstData.FindIndex(item => item.VAT_TU_ID == res.VatTuID && item.SO_LO == res.SO_LO && item.HAN_DUNG == res.HAN_DUNG.Date);
                    if (index != -1)
                    {
                        lstData.ElementAt(index).SO_XUAT_THANG_TRUOC += res.Value;
                    }
                }
                foreach (var res in results[4])//SO_TIEM
                {
                    var index = lstData.FindIndex(item => item.VAT_TU_ID == res.VatTuID && item.SO_LO == res.SO_LO && item.HAN_DUNG == res.HAN_DUNG.Date);
                    if (index != -1)
                    {
                        lstData.ElementAt(index).SO_XUAT_THANG_TRUOC += res.Value;
                    }
                }
                foreach (var res in results[5])//SO_XUAT_KHAC
                {
                    var index = lstData.FindIndex(item => item.VAT_TU_ID == res.VatTuID && item.SO_LO == res.SO_LO && item.HAN_DUNG == res.HAN_DUNG.Date);
                    if (index != -1)
                    {
                        lstData.ElementAt(index).SO_XUAT_THANG_TRUOC += res.Value;
                    }
                }
            }
            else if (type == "SO_NHAP_HIEN_TAI")
            {
                // Current-period receipts take list 0, the same list used for SO_NHAP, but
                // searched up to TOI_NGAY.
                foreach (var res in results[0])
                {
                    var index = lstData.FindIndex(item => item.VAT_TU_ID == res.VatTuID && item.SO_LO == res.SO_LO && item.HAN_DUNG == res.HAN_DUNG.Date);
                    if (index != -1)
                    {
                        lstData.ElementAt(index).SO_NHAP_HIEN_TAI += res.Value;
                    }
                }
            }
            else if (type == "SO_XUAT_HIEN_TAI")
            {
                // Current-period issues add the same five lists as the previous-period branch,
                // this time into SO_XUAT_HIEN_TAI.
                foreach (var res in results[1])//SO_XUAT GIAO HANG
                {
                    var index = lstData.FindIndex(item => item.VAT_TU_ID == res.VatTuID && item.SO_LO == res.SO_LO && item.HAN_DUNG == res.HAN_DUNG.Date);
                    if (index != -1)
                    {
                        lstData.ElementAt(index).SO_XUAT_HIEN_TAI += res.Value;
                    }
                }

                foreach (var res in results[2])//SO_XUAT CHUYEN KHO
                {
                    var index = lstData.FindIndex(item => item.VAT_TU_ID == res.VatTuID && item.SO_LO == res.SO_LO && item.HAN_DUNG == res.HAN_DUNG.Date);
                    if (index != -1)
                    {
                        lstData.ElementAt(index).SO_XUAT_HIEN_TAI += res.Value;
                    }
                }
                foreach (var res in results[3])//SO_HUY
                {
                    var index = lstData.FindIndex(item => item.VAT_TU_ID == res.VatTuID && item.SO_LO == res.SO_LO && item.HAN_DUNG == res.HAN_DUNG.Date);
                    if (index != -1)
                    {
                        lstData.ElementAt(index).SO_XUAT_HIEN_TAI += res.Value;
                    }
                }
                foreach (var res in results[4])//SO_TIEM
                {
                    var index = lstData.FindIndex(item => item.VAT_TU_ID == res.VatTuID && item.SO_LO == res.SO_LO && item.HAN_DUNG == res.HAN_DUNG.Date);
                    if (index != -1)
                    {
                        lstData.ElementAt(index).SO_XUAT_HIEN_TAI += res.Value;
                    }
                }
                foreach (var res in results[5])//SO_XUAT_KHAC
                {
                    var index = lstData.FindIndex(item => item.VAT_TU_ID == res.VatTuID && item.SO_LO == res.SO_LO && item.HAN_DUNG == res.HAN_DUNG.Date);
                    if (index != -1)
                    {
                        lstData.ElementAt(index).SO_XUAT_HIEN_TAI += res.Value;
                    }
                }
            }
            // Rows with no matching search line keep zero in the requested column rather than
            // being removed.
            return lstData;
        }
    }
}
