/*
 * Computes a per-item stock balance for one warehouse as of the last day of the report month,
 * using result lists obtained from Elasticsearch. LayDuLieuBaoCaoSuDungVacXinVatTuElastic returns
 * a list of lists of ResultLine. The values in the first list are added to SoTonCuTaiKhoDonVi and
 * the values in lists 1 to 5 are subtracted from it. Rows are matched by name, ignoring case and
 * spaces.
 */
using Business.Business;
using Business.CommonBusiness.Elasticsearch;
using DAL;
using Dapper;
using Model;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Newtonsoft.Json;
using Nest;
using Payment.Utility;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using AutoMapper;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Lấy dữ liệu tổng hợp tình hình tồn ElasticSearch
        /// </summary>
        /// <param name="SearchParam"></param>
        /// <returns></returns>
        public List<TinhHinhSuDungVacxinDungCuTiemChung> LayDuLieuTongHopTinhHinhTonElasticSearch(BaoCaoSearchBO SearchParam)
        {
            var result = new List<TinhHinhSuDungVacxinDungCuTiemChung>();

            if(SearchParam.VUNG_MIEN_ID == -1 || SearchParam.VUNG_MIEN_ID == 0)
            {
                //lay tat ca, lan luot
                string queryKhoBaoCao = "SELECT k.KHO_ID From KHO k  INNER JOIN COSOTIEMCHUNG cs on k.CO_SO_QUAN_LY = cs.COSO_ID where cs.COSO_ID_CHA = 21";
                var KhoIds = this.Query<int>(queryKhoBaoCao).ToList();
                foreach (var item in KhoIds)
                {
                }
            }
            // Only KHO_ID and TOI_NGAY are carried into the Elasticsearch query; no other
            // SearchParam field is passed on.
            var objSearchKhoItem = new BaoCaoSearchBO();
            objSearchKhoItem.KHO_ID = SearchParam.KHO_ID;
            // DateTime.Parse uses the current culture and throws if THANG_NAM is null or
            // unparseable.
            DateTime ngaythangbaocao = DateTime.Parse(SearchParam.THANG_NAM);
            ngaythangbaocao = ngaythangbaocao.AddMonths(1);
            // Adding one month and then subtracting one day gives the last day of the month when
            // THANG_NAM is the 1st, e.g. the 1st of a 30-day month becomes the 30th.
            DateTime ngayhientai = ngaythangbaocao.AddDays(-1d);
            // ToShortDateString formats with the current culture, so the text passed as TOI_NGAY
            // follows the thread's date format.
            string denngay = ngayhientai.ToShortDateString(); // Lay trong ngay bao cao
            objSearchKhoItem.TOI_NGAY = denngay;
            var ds = new List<List<ResultLine>>();  

            ds = LayDuLieuBaoCaoSuDungVacXinVatTuElastic(objSearchKhoItem);
            // sodu is the position of the current inner list in ds: 0 adds, 1 to 5 subtract, and
            // any later lists change nothing.
            var sodu = (0);
            foreach (var itemList in ds)
            {
                if(sodu == 0)
                {
                    foreach (var itemVacxin in itemList)
                    {
                        // Both names are upper-cased and stripped of spaces, so "Bcg 1" and "BCG1"
                        // land on the same row.
                        int index = result.FindIndex(item => item.LoaiVacXinVatTu.ToUpper().Replace(" ", "") == itemVacxin.Name.ToUpper().Trim().Replace(" ",""));
                        if (index == -1)
                        {
                            // A new row keeps the name exactly as first seen, and its balance
                            // starts at the type's default before the add below.
                            result.Add(new TinhHinhSuDungVacxinDungCuTiemChung { LoaiVacXinVatTu = itemVacxin.Name });
                            index = result.Count - 1;
                        }
                        // Repeated names within the first list accumulate, e.g. two lines of 10
                        // and 5 give 15.
                        result[index].SoTonCuTaiKhoDonVi += itemVacxin.Value;
                    }
                }

                if (sodu == 1)
                {
                    #region  Sau 2. vi 3. la tru di
                    foreach (var itemVacxin in itemList)
                    {
                        // Here rows are only looked up, not created, so each name is expected to
                        // exist from the first list; a -1 index makes the indexer throw
                        // ArgumentOutOfRangeException.
                        int index = result.FindIndex(item => item.LoaiVacXinVatTu.ToUpper().Trim().Replace(" ", "") == itemVacxin.Name.ToUpper().Replace(" ", ""));
                        result[index].SoTonCuTaiKhoDonVi -= itemVacxin.Value;
                    }

                    #endregion
                }

                if (sodu == 2)
                {
                    #region  Sau 2. vi 3. la tru di
                    foreach (var itemVacxin in itemList)
                    {
                        int index = result.FindIndex(item => item.LoaiVacXinVatTu.ToUpper().Replace(" ", "") == itemVacxin.Name.ToUpper().Replace(" ", ""));
                        // Same lookup and subtraction as the previous block, applied to the third
                        // list.
                        result[index].SoTonCuTaiKhoDonVi -= itemVacxin.Value;
                    }

                    #endregion
                }

                if (sodu == 3)
                {
                    #region  Sau 2. vi 3. la tru di
                    foreach (var itemVacxin in itemList)
                    {
                        int index = result.FindIndex(item => item.LoaiVacXinVatTu.ToUpper().Replace(" ", "") == itemVacxin.Name.ToUpper().Replace(" ", ""));
                        result[index].SoTonCuTaiKhoDonVi -= itemVacxin.Value;
                    }

                    #endregion
                }

                if (sodu == 4)
                {
                    #region  Sau 2. vi 3. la tru di
                    foreach (var itemVacxin in itemList)
                    {
                        int index = result.FindIndex(item => item.LoaiVacXinVatTu.ToUpper().Replace(" ", "") == itemVacxin.Name.ToUpper().Replace(" ", ""));
                        result[index].SoTonCuTaiKhoDonVi -= itemVacxin.Value;
                    }

                    #endregion
                }

                if (sodu == 5)
                {
                    #region  Sau 2. vi 3. la tru di
                    foreach (var itemVacxin in itemList)
                    {
                        int index = result.FindIndex(item => item.LoaiVacXinVatTu.ToUpper().Replace(" ", "") == itemVacxin.Name.ToUpper().Replace(" ", ""));
                        result[index].SoTonCuTaiKhoDonVi -= itemVacxin.Value;
                    }

                    #endregion
                }
                // Incremented once per inner list, so the blocks above run in list order.
                sodu++;
             }

            // Rows are in the order their names first appeared in the first list.
            return result;
        }
    }
}
