/*
 * Imports per-fault repair prices from an uploaded Excel 2003 sheet, and exports repair orders
 * into Excel templates. The import runs in stages. CheckExcelPreviewGrid parses and checks the
 * file, then stores its rows and fault-name header in Session under "infos_"+id and
 * "nameList_"+id. ExcelPreviewGrid, CheckBeforImport and ConfirmImport read only those Session
 * entries, so they work only after a successful check of the same id. Export reads the fault
 * columns from its template the same way the import reads them from the upload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;

using OBUCare.Core.Models;
using OBUCare.Web.Infrastructure;
using OBUCare.Core.Common;
using OBUCare.Core.BL;
using OBUCare.Core.DataAccess;
using System.Transactions;
using System.IO;
using OBUCare.Web.Models;
namespace OBUCare.Web.Controllers
{
   public class ImportController : Controller
    {
       /// <summary>
       /// obuMgr serves repair orders and their price rows; configMgr serves suppliers, part types
       /// and dictionary values. Both are fields shared by every action on this controller
       /// instance.
       /// </summary>
       OBUCare.Core.BL.OBUCareOrderMgr obuMgr = new Core.BL.OBUCareOrderMgr();
       OBUCare.Core.BL.ConfigMgr configMgr = new Core.BL.ConfigMgr();

        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// Renders rows that CheckExcelPreviewGrid has already parsed, without reopening the file.
        /// If nothing is stored for this id, the view receives a null model and a null fault-name
        /// list.
        /// </summary>
        public ActionResult ExcelPreviewGrid(string id)
        {
            try
            {
                var infos = Session["infos_" + id] as List<ImportExcelDataViewModel>;
                var faultName = Session["nameList_" + id] as List<string>;
                ViewBag.FaultNameList = faultName;
                return PartialView("_ExcelPreviewGrid", infos);
            }
            catch (Exception ex)
            {
                OBUCare.Core.Common.TraceHelper.TraceError("预览导入的Excel出错：", ex);

                // Reports the error three ways: a 500 status, the status text and a "message"
                // header, with the message also as a plain-text body.
                Response.StatusCode = (int)System.Net.HttpStatusCode.InternalServerError;
                Response.StatusDescription = ex.Message;
                Response.AppendHeader("message", ex.Message);
                return Content(ex.Message, "text/plain");
            }
        }

        /// <summary>
        /// Returns Success and ErrorMessage as JSON rather than an error status, so any parse or
        /// check failure reaches the client as text. The extension test ignores case, so "a.XLS"
        /// passes while ".xlsx" is rejected before the file is opened.
        /// </summary>
        public ActionResult CheckExcelPreviewGrid(string id)
        {
            var success = true;
            string msg = "";
            try
            {
                var fileExtension = Path.GetExtension(id);
                if (!".xls".Equals(fileExtension, StringComparison.InvariantCultureIgnoreCase))
                    throw new Exception("仅支持excel 2003格式，请转换成2003格式");
                var fileName = UploadController.GetFilePathInTempFolder(id);
                var excel = new OBUCare.Core.Common.NPOIExcelHelper(fileName);
                // The header is read before the rows. setFaults writes fault cells by position,
                // and that position only has meaning against this header list.
                var nameList = getFaultNameList(excel);
                var infos = readExcelContent(excel);
                //验证成功，将这些文件保存在Session中，以便“确认导入”时，直接拿出来写入数据库
                ViewBag.FaultNameList = nameList;
                // Reached only when every row passed its checks, so a file that fails leaves any
                // earlier Session data for this id untouched.
                SaveExcelContentToSession(id, infos, nameList);
            }
            catch (Exception ex)
            {
                success = false;
                msg = ex.Message;
                OBUCare.Core.Common.TraceHelper.TraceError("验证待导入的数据是否正确：", ex);

            }
            return Json(new
            {
                Success = success,
                ErrorMessage = msg
            });
        }
        /// <summary>
        /// 保存到session中
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="infos"></param>
        private void SaveExcelContentToSession(string fileName, List<ImportExcelDataViewModel> infos, List<string> nameList)
        {
            // The keys carry the file name, so several uploads can be held at once. Adding an
            // existing key replaces the stored value, so checking the same file again overwrites
            // its previous rows.
            Session.Add("infos_" + fileName, infos);
            Session.Add("nameList_" + fileName, nameList);
        }

        /// <summary>
        /// 返回厂商措施价格导入
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private bool importToDB(string fileName)
        {
            // Builds the name-to-part-type map once for the whole file, then appends each row's
            // price records to one list. All rows are converted before anything is sent to the
            // manager, so a lookup failure in any row aborts the import.
            var u = UIUtility.GetCurrentUser();
            var infos = Session["infos_" + fileName] as List<ImportExcelDataViewModel>;
            var nameList = Session["nameList_" + fileName] as List<string>;
            var dict = getFaultNamePartTypeMapping(nameList);
            var priceList = new List<REPAIR_ORDER_PRICE>();
            infos.Each(info =>priceList.CustomizeAddRange(ToRepairOrderPrice(info, u, nameList, dict)));
            return obuMgr.ImportRepairOrderPrice(priceList, u);
        }
        /// <summary>
        /// 读取Excel内容
        /// </summary>
        /// <param name="excel"></param>
        /// <returns></returns>
        private List<ImportExcelDataViewModel> readExcelContent(NPOIExcelHelper excel)
        {
            // The return date comes from one header cell and applies to every row. An empty cell
            // means the current time. A value that cannot be parsed as a date rejects the whole
            // file.
            DateTime? returnDate = null;
            if (excel[ConfigMgr.ReturnDateIndex.Key, ConfigMgr.ReturnDateIndex.Value].IsNullOrEmpty())
                returnDate = DateTime.Now;
            else
            {
                var value = excel[ConfigMgr.ReturnDateIndex.Key, ConfigMgr.ReturnDateIndex.Value];
                var dates = value.ToDateTime();
                if (dates.HasValue)
                {
                    returnDate = dates.Value;
                }
                else
                {
                    throw new ArgumentException(string.Format("返回日期: {0} 的格式不正确,请修改时期时间为年月日用'-'分割，如：2013-3-12", value));
                }
            }
            var supplier = excel[ConfigMgr.SupplierIndex.Key, ConfigMgr.SupplierIndex.Value];
            var infos = new List<ImportExcelDataViewModel>(); ;
            // The bounds are inclusive, from the configured first data row to the sheet's last
            // row. A row whose repair number is empty is skipped, so blank lines between entries
            // are allowed.
            for (int i = ConfigMgr.startRowIndex; i <= excel.LastRowIndex; i++)
            {
                var info = new ImportExcelDataViewModel();
                var repairNO = excel[i, ConfigMgr.repairNoIndex];
                if (repairNO.IsNullOrEmpty())
                    continue;
                var obuNO = excel[i, ConfigMgr.OBUIndex];
                var pdType = excel[i, ConfigMgr.DISPOSE_TYPEIndex].Trim();
                var nameTypeList = new List<string> { "0", "1", "2" };
                // The disposal type must be exactly "0", "1" or "2" after trimming;
                // ToRepairOrderPrice relies on this when it casts it to DisposeType.
                if (!nameTypeList.Contains(pdType))
                    throw new ArgumentException(string.Format("厂商处理意见: {0} 的格式不正确,厂商处理意见仅能为0,1,2", pdType));
                var remark = excel[i, ConfigMgr.reMarkIndex];
                if (!repairNO.IsNullOrEmpty())
                {
                    infos.Add(info);
                    // Index is set after Add, so it is the 1-based position among kept rows. For
                    // example, sheet rows 5, 6 (blank) and 7 get Index 1 and 2.
                    info.Index = infos.Count();
                    info.ReturnDate = returnDate;
                    info.Supplier = supplier;
                    info.RepairNo = repairNO;
                    info.OBU_NO = obuNO;
                    info.DISPOSE_TYPE = pdType;
                    info.remark = remark;
                    setFaults(excel, i, info);
                }
            }
            return infos;
        }
        /// <summary>
        /// 获取故障点名称列表3列到17列
        /// </summary>
        /// <param name="excel"></param>
        /// <returns></returns>
        private List<string> getFaultNameList(NPOIExcelHelper excel)
        {
            // Reads the fault-name header row across the configured fault columns, both ends
            // included. List position k matches column startFaultIndex+k and model index k+1.
            // Empty names are kept so that these positions stay aligned.
            var nameList = new List<string>();
            for (int c = ConfigMgr.startFaultIndex; c <= ConfigMgr.endFaultIndex; c++)
            {
                var name = excel[ConfigMgr.faultNameRowIndex, c];
                nameList.Add(name);
            }
            return nameList;
        }

        private Dictionary<string, PARTS_TYPE> getFaultNamePartTypeMapping(List<string> nameList)
        {
            // Each header name maps to the part type whose PARTS_NAME equals it exactly, or to
            // null if none does. Dictionary.Add throws on a repeated key, so two header cells with
            // the same text make this method fail.
            var dict = new Dictionary<string, PARTS_TYPE>();
            var partTypes = configMgr.GetPartsType().ToList();
            nameList.Each(n =>
            {
                var pt = partTypes.FirstOrDefault(p => p.PARTS_NAME.Equals(n));
                dict.Add(n, pt);
            });
            return dict;
        }


        /// <summary>
        /// 将一行的故障列读出来，放到对应的属性
        /// </summary>
        /// <param name="excel"></param>
        /// <param name="rowIndex"></param>
        /// <param name="model"></param>
        private void setFaults(NPOIExcelHelper excel, int rowIndex, ImportExcelDataViewModel model)
        {
            // The model indexer is 1-based, so the first fault column goes into model[1].
            // faultNameindex and cell advance together.
            var faultNameindex = 1;
            for (int cell = ConfigMgr.startFaultIndex; cell <= ConfigMgr.endFaultIndex; cell++)
            {
                var value = excel[rowIndex, cell].CustomizeTrim();
                // The configured "other part" column holds an amount instead of a flag: it may be
                // empty, but otherwise it must parse as a decimal.
                if (cell == ConfigMgr.OtherPartIndex)
                {
                    if ( !value.IsNullOrEmpty())
                    {
                        if (!value.Todecimal().HasValue)
                        {
                            throw new ArgumentException(string.Format("故障点: 其它 的格式不正确,其它故障点仅能为金额", value));
                        }
                    }
                }
                else
                {
                    // Every other fault cell must be empty, "0", or Y/N in either case. The value
                    // is stored as written, so a lowercase "y" stays lowercase.
                    var faults = new List<string> { "0", "Y", "N", "y", "n", "" };
                    if (!faults.Contains(value))
                        throw new ArgumentException(string.Format("故障点: {0} 的格式不正确,故障点仅能为Y,N,0", value));
                }
                model[faultNameindex++] = value;
            }
        }

        private List<OBUCare.Core.Models.REPAIR_ORDER_PRICE> ToRepairOrderPrice(ImportExcelDataViewModel m, OPERATOR u, List<string> nameList, Dictionary<string, PARTS_TYPE> dict)
        {
            // Produces one price record for each non-empty fault cell in the row; a row with all
            // fault cells empty yields an empty list. The supplier is looked up by the sheet's
            // header name and the repair order by its number. If either is missing, an
            // ApplicationException stops the whole import.
            var prices = new List<OBUCare.Core.Models.REPAIR_ORDER_PRICE>();
            var supplier = configMgr.GetSupplierByName(m.Supplier);
            if (supplier == null) throw new ApplicationException(string.Format("不存{0}对应的厂商，请确认厂商名称后重试", m.Supplier));
            var repair = obuMgr.GetRepairOrder(m.RepairNo);
            if (repair == null)
            {
                throw new ApplicationException(string.Format("不存{0}对应的维修单号，请确认维修单后重试", m.RepairNo));
            }
            var ci = 1;
            // c walks the sheet columns while ci walks the 1-based model slots. nameList is
            // 0-based, so the slot's header name is at ci-1.
            for (int c = ConfigMgr.startFaultIndex; c <= ConfigMgr.endFaultIndex; c++, ci++)
            {
                var price = new REPAIR_ORDER_PRICE();
                var flag = m[ci];
                if (!flag.IsNullOrEmpty()) price.PRICE_FLAG = flag;
                else continue;
                // DISPOSE_TYPE was limited to 0–2 when the sheet was read, so ToInt always has a
                // value here.
                price.setDisposeType((DisposeType)m.DISPOSE_TYPE.ToInt().Value);
                price.CREATED_BY = u.OPERATOR_NO;
                price.CREATED_DATE = DateTime.Now;
                price.MODIFY_BY = u.OPERATOR_NO;
                price.MODIFY_DATE = DateTime.Now;
                price.SUPPLIER_ID = supplier.ID;
                price.REPAIR_ORDER_ID = repair.ID;
                price.OBU_NO = repair.OBU_NO;
                // ReturnDate is always filled by readExcelContent, either parsed or the current
                // time.
                price.BACK_DATE = m.ReturnDate.Value;
                price.REMARK = m.remark;
                var faultName = nameList.GetValueTyIndex(ci - 1);
                var partTypes = dict.GetValue(faultName);
                // Fails when the header name has no matching part type in the configuration,
                // including an empty header over a column that holds a value.
                if (partTypes == null)
                {
                    throw new ApplicationException(string.Format("系统配置表不存在故障点:{0}", faultName));
                }
                price.FAULT_PARTS = partTypes.ID;
                decimal? d;
                // For the part named 其它, the cell holds the supplier's amount. Text that does not
                // parse as a number counts as 0. A positive amount gets ConfigMgr.OtherPartCost
                // added to form PRICE. For example, "50" gives SUPPLIER_PRICE 50 and PRICE
                // 50+OtherPartCost, while "0" gives 0 for both.
                if (partTypes.PARTS_NAME == "其它")
                {
                    // Repair orders of type Extra are recorded with zero prices, whatever the
                    // sheet says.
                    if (repair.REPAIR_TYPE != (int)RepairType.Extra)
                    {
                        d = flag.Todecimal();
                        if (!d.HasValue) d = 0;
                        price.SUPPLIER_PRICE = d.Value;
                        if (price.SUPPLIER_PRICE > 0)
                        {
                            price.PRICE = d.Value + ConfigMgr.OtherPartCost;
                        }
                        else price.PRICE = price.SUPPLIER_PRICE;
                    }
                    else
                    {
                        price.SUPPLIER_PRICE = 0;
                        price.PRICE = 0;
                    }
                }
                else
                {
                    // Other parts take both prices from the configured part type. The cell's Y/N/0
                    // value is only stored as PRICE_FLAG and does not change the price.
                    if (repair.REPAIR_TYPE != (int)RepairType.Extra)
                    {
                        price.PRICE = partTypes.PRICE;
                        price.SUPPLIER_PRICE = partTypes.SUPPLIER_PRICE;
                    }
                    else
                    {
                        price.SUPPLIER_PRICE = 0;
                        price.PRICE = 0;
                    }
                }
                prices.Add(price);
            }
            return prices;
        }

        /// <summary>
        /// Runs checks against the database in a fixed order, and each failure throws to report its
        /// message. A later check assumes the earlier ones passed. ErrorReportOrders is shared by
        /// all checks but is still empty when each check starts, because any non-empty list ends
        /// the method. Only the final "already imported" check sets ShowConfirm, letting the client
        /// offer to overwrite even though Success is false.
        /// </summary>
        public ActionResult CheckBeforImport(string id)
        {
           
            var success = true;
            string msg = "";
            var showConfirm = false;
            try
            {
                var infos = Session["infos_" + id] as List<ImportExcelDataViewModel>;
                // An empty sheet, or none left in the session, is rejected before any lookup.
                if ((infos == null)||infos.Count() == 0)
                {
                    msg = string.Format("导入数据不能为空，请确保数据完整再导入");
                    throw new Exception(msg);
                }
                var faultName = Session["nameList_" + id] as List<string>;
                // Builds a quoted, comma-separated list for an IN clause. Each number is trimmed
                // and any single quote is doubled, so O'1 becomes 'O''1'.
                var reportedNos = infos.ConcatToString(i => string.Format("'{0}'", i.RepairNo.Trim().Replace("'", "''")), ",");
                var items = obuMgr.GetRepairOrders(string.Format(" REPAIR_ORDER_NO in ({0}) ", reportedNos)).ToList();
                var ErrorReportOrders = new List<string>();
                //检查订单ID
                infos.Each(info =>
                {
                    // Collects every sheet number that has no matching repair order, so one
                    // message can list them all.
                    if (!items.Contains(i => i.REPAIR_ORDER_NO.Equals(info.RepairNo)))
                        ErrorReportOrders.Add(info.RepairNo);
                }
                );
                if (ErrorReportOrders.Count > 0)
                {
                    msg = string.Format("不存在维修单号：{0}，请修改后重新导入", ErrorReportOrders.ConcatToString("、"));
                    throw new Exception(msg);
                }
                //检查对应的OBU标签ID
                infos.Each(info =>
                {
                    // Checks that the OBU number on the sheet matches the OBU number stored on the
                    // repair order.
                    var item = items.FirstOrDefault(i => i.REPAIR_ORDER_NO.Equals(info.RepairNo));
                    if (item != null)
                    {
                        if (!item.OBU_NO.Equals(info.OBU_NO))
                            ErrorReportOrders.Add(info.RepairNo);
                    }
                    else
                        throw new Exception(string.Format("不存在维修单号：{0}，请修改后重新导入", item.REPAIR_ORDER_NO));
                });
                if (ErrorReportOrders.Count > 0)
                {
                    msg = string.Format("维修单号：{0}，对应的标签号不一致，请修改后重新导入", ErrorReportOrders.ConcatToString("、"));
                    throw new Exception(msg);
                }

                //检查供应厂商
                var groups = items.GroupBy(i => i.SUPPLIERS_ID).OrderByDescending(g => g.Count()).ToList();
                string shortName = null;
                if (groups.Count > 1)
                {
                    shortName = groups[0].First().SUPPLIER_ShortName;
                    for (int i = 1; i < groups.Count; i++)
                    {
                        var group = groups[i];
                        group.Each(item => ErrorReportOrders.Add(item.REPAIR_ORDER_NO));
                    }
                }
                if (ErrorReportOrders.Count > 0)
                {
                    msg = string.Format("维修单号：{0}，不属于{1}，请修改后重新导入", ErrorReportOrders.ConcatToString("、"), shortName);
                    throw new Exception(msg);
                }
                //检查是否已经导入过
                items.Each(i =>
                    {
                        // Asks the manager per order ID whether prices were imported before. Every
                        // such order is listed, and the client is asked to confirm.
                        if (obuMgr.ImportBefore(i.ID))
                            ErrorReportOrders.Add(i.REPAIR_ORDER_NO);
                    });
                if (ErrorReportOrders.Count > 0)
                {
                    msg = string.Format("维修单号：{0}，已经导入过，是否覆盖？", ErrorReportOrders.ConcatToString("、"));
                    showConfirm = true;
                    throw new Exception(msg);
                }
                success = true;
            }
            catch (Exception ex)
            {
                success = false;
                msg = ex.Message;
            }
            return Json(new
            {
                Success = success,
                ErrorMessage = msg,
                ShowConfirm = showConfirm
            });
        }
        /// <summary>
        /// Accepts POST only and writes whatever the earlier check left in Session. It does not
        /// repeat CheckBeforImport's database checks. ErrorMessage stays null on success.
        /// </summary>
        [HttpPost]
        public ActionResult ConfirmImport(string id)
        {
            var success = false;
            string msg = null;
            try
            {
                success = importToDB(id);
            }
            catch (Exception ex)
            {
                success = false;
                msg = ex.Message;
            }
            return Json(new
            {
                Success = success,
                ErrorMessage = msg
            });
        }

        /// <summary>
        /// OBU列表导出包括维修单号
        /// </summary>
        /// <param name="strIDs">维修单IDS</param>
        public ActionResult Export(string strIDs)
        {
            // strIDs is reduced to numeric IDs before it goes into the SQL text. If no matching
            // orders are found, the same prompt text is returned instead of a file.
            var error = "请选择要导出的维修单";
            if (strIDs.IsNullOrEmpty()) return Content(error);
            strIDs = ToSafeIdList(strIDs);
            var fileName = "返厂信息.xls";
            ActionResult result = null;
            try
            {
                var fileTemplate = UIUtility.GetTemplateFilePath("ObuExportImport.xls");
                var ep = new ExportHelper(fileTemplate);
                List<string> nameList = null;
                var Items = obuMgr.GetRepairOrders(string.Format(" ID in ({0}) ", strIDs)).ToList();
                var itemsCount = Items.Count();
                if (itemsCount == 0) return Content(error);
                var firstItem = Items.First();
                // The file name and the supplier header cell both use the first order's supplier.
                // CheckSameSuppliers tests whether the chosen orders share one supplier.
                fileName = string.Format("返厂信息({0}).xls", firstItem.SUPPLIER_ShortName);
                var sheetIndex = 0;
                var startRowIndex = ConfigMgr.startRowIndex;
                var index = 1;
                var allPrices = obuMgr.GetRepairOrderPrices(string.Format(" REPAIR_ORDER_ID in ({0}) ", strIDs)).ToList();
                // nameList is assigned inside this callback and used right after it on the next
                // statement. The code therefore depends on ExportAddionalInfomation running the
                // callback before it returns.
                ep.ExportAddionalInfomation((excel, helper) =>
                {
                    excel.ActiveSheetIndex = sheetIndex;
                    nameList = getFaultNameList(excel);
                    excel[ConfigMgr.SupplierIndex.Key, ConfigMgr.SupplierIndex.Value] = firstItem.SUPPLIER_ShortName;
                    // The return date is written as yyyy-MM-dd, a format the import's date parsing
                    // is expected to read back.
                    excel[ConfigMgr.ReturnDateIndex.Key, ConfigMgr.ReturnDateIndex.Value] = DateTime.Now.ToString("yyyy-MM-dd");
                    // Moves the template rows that follow the first data row, using the order
                    // count, so that the order rows written next have room.
                    excel.ShiftRows(startRowIndex + 1, itemsCount + startRowIndex, itemsCount);
                });
                var dictFaultNamePartType = getFaultNamePartTypeMapping(nameList);
                ep.ExportToExcel<View_RepariOrders>(Items, (item, excel, rowIndex) =>
                {
                    int colIndex = 0;
                    // index is captured by the row callback and increments across rows, numbering
                    // the output from 1.
                    excel.SetCellValue(rowIndex, colIndex++, index++);
                    excel[rowIndex, colIndex++] = item.REPAIR_ORDER_NO;
                    excel[rowIndex, colIndex++] = item.OBU_NO;
                    excel[rowIndex, ConfigMgr.DISPOSE_TYPEIndex] = configMgr.GetTypeValue("DisposeType", item.DISPOSE_TYPE.ToText()).DICT_TITLE;
                    var confirmRepairedStatus = (ConfirmRepairedStatus)item.CONFIRM_REPAIRED;
                    var str = "";
                    // Status Y writes 是. Status N writes 否 and puts the remark of the order's
                    // UnRepaired tracking record, if any, into the remark column. Any other status
                    // leaves the cell empty.
                    if (confirmRepairedStatus == ConfirmRepairedStatus.Y)
                    {
                        str = "是";
                    }
                    else if (confirmRepairedStatus == ConfirmRepairedStatus.N)
                    {
                        str = "否";
                        var tracks = new OBU_CAREContext().REPAIR_ORDER_TRACKING.ToList();
                        var track = tracks.Where(i => i.REPAIR_ORDER_Status == RepairOrderStatus.UnRepaired.ToInt() && i.REPAIR_ORDER_ID == item.ID).FirstOrDefault();
                        if (track != null)
                        {
                            excel[rowIndex, ConfigMgr.reMarkIndex] = track.REMARK;
                        }
                    }
                    excel[rowIndex, ConfigMgr.IsRepaired] = str;
                    colIndex = ConfigMgr.startFaultIndex;
                    // Writes fault flags in header order from startFaultIndex. colIndex advances
                    // even when a name has no part type, so columns stay aligned with the header.
                    // When there are several prices for the same part, the earliest created one is
                    // used. Its remark is written only if the remark cell is still empty.
                    nameList.Each(n =>
                    {
                        var faultType = dictFaultNamePartType.GetValue(n);
                        if (faultType != null)
                        {
                            var price = allPrices.Where(p => p.REPAIR_ORDER_ID == item.ID && p.FAULT_PARTS == faultType.ID).OrderBy(p => p.CREATED_DATE).FirstOrDefault();
                            if (price != null)
                            {
                                excel[rowIndex, colIndex] = price.PRICE_FLAG;
                                if (excel[rowIndex, ConfigMgr.reMarkIndex] == "")
                                    excel[rowIndex, ConfigMgr.reMarkIndex] =price.REMARK;
                            }
                        }
                        colIndex++;
                    });
                    // Copies the first data row's style into columns 0 to 21 of the current row.
                    for (int i = 0; i <= 21; i++)
                    {
                        excel.SetCellStyle(startRowIndex, i, rowIndex, i);
                    }
                }, sheetIndex, startRowIndex);
                result = ep.DownLoad(File, fileName);
            }
            catch (Exception ex)
            {
                result = ExportHelper.HandleExportException(this, ex, fileName);
            }
            return result;
        }
        /// <summary>
        /// Succeeds only when the orders found have exactly one distinct supplier. Finding no
        /// orders gives a count of 0, which fails with the same message.
        /// </summary>
        public ActionResult CheckSameSuppliers(string strIDs)
        {
            var success = false;
            var msg = "请选同一厂商的的标签";
            var items = obuMgr.GetRepairOrders(string.Format(" ID in ({0}) ", ToSafeIdList(strIDs)));
            var suppliers = items.Select(i => i.SUPPLIERS_ID).ToList();
            if (suppliers.Distinct().Count() == 1)
            {
                msg = "";
                success = true;
            }
            return Json(new
            {
                Success = success,
                ErrorMessage = msg
            });
        }
        public ActionResult ExportOrderList(string strIDs)
        {
            // Empties the temp folder before building the file.
            UIUtility.RemoveFilesinTempFolder();
            var error = "请选择要导出的维修单";
            if (strIDs.IsNullOrEmpty()) return Content(error);
            strIDs = ToSafeIdList(strIDs);
            var fileName = "维修单列表.xls";
            ActionResult result = null;
            try
            {
                var fileTemplate = UIUtility.GetTemplateFilePath("维修单列表.xls");
                var ep = new ExportHelper(fileTemplate);
                var Items = obuMgr.GetRepairOrders(string.Format(" ID in ({0}) ", strIDs)).ToList();
                var itemsCount = Items.Count();
                if (itemsCount == 0) return Content(error);
                var sheetIndex = 0;
                // Data starts at row 2 of this template. Thirteen columns are written in a fixed
                // order, and after the last write col equals 13, so the style loop covers exactly
                // those columns.
                var startRowIndex = 2;
                var index = 1;
                ep.ExportToExcel<View_RepariOrders>(Items, (item, excel, rowIndex) =>
                {
                    var col = 0;
                    excel.SetCellValue(rowIndex, col++, index++);
                    excel[rowIndex, col++] = item.REPAIR_ORDER_NO;
                    excel[rowIndex, col++] = item.OBU_NO;
                    excel[rowIndex, col++] = item.USER_NAME;
                    excel[rowIndex, col++] = item.MOBILE_TEL_NO;
                    excel[rowIndex, col++] = item.CONFIRM_REPAIRED_Title;
                    excel[rowIndex, col++] = item.SPARE_OBU_NO;
                    excel[rowIndex, col++] = item.SUPPLIER_ShortName;
                    excel[rowIndex, col++] = item.SPEC_NAME;
                    excel[rowIndex, col++] = item.REPORT_DATE.ToString("yyyy-MM-dd");
                    excel[rowIndex, col++] = item.CREATED_DATE.ToString("yyyy-MM-dd");
                    excel[rowIndex, col++] = item.AGENT_NAME;
                    excel[rowIndex, col++] = item.StatusTitle;
                    for (int i = 0; i < col; i++)
                    {
                        excel.SetCellStyle(startRowIndex, i, rowIndex, i);
                    }
                }, sheetIndex, startRowIndex);
                result = ep.DownLoad(File, fileName);
            }
            catch (Exception ex)
            {
                result = ExportHelper.HandleExportException(this, ex, fileName);
            }
            return result;
        }

        /// <summary>
        /// 只保留逗号分隔的整数ID
        /// </summary>
        private static string ToSafeIdList(string ids)
        {
            if (ids == null) return ids;
            return string.Join(",", ids.Split(',').Select(s => s.Trim()).Where(s =>
            {
                long v;
                return long.TryParse(s, out v);
            }));
        }
    }
}
