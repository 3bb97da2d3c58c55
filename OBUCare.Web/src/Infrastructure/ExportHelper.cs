/*
 * Fills an Excel template with rows through writer callbacks and serves the result as a download.
 * One workbook is opened lazily from the template and shared by every call on the instance, so
 * several sheets can be filled before DownLoad saves it once. The file goes to a temp path whose
 * random name is fixed at construction.
 */
using System;
using System.Collections.Generic;
using System.Data.Objects;
using System.IO;
using System.Web;
using System.Web.Mvc;
using System.Data.Objects.SqlClient;

using OBUCare.Core.Common;
using System.Web.Security;

namespace OBUCare.Web.Infrastructure
{
    public class ExportHelper
    {
        private string template;
        private string newTempFile;
        private NPOIExcelHelper excel ;
        private int lastRowIndex;
        public int LastRowIndex
        {
            get { return lastRowIndex; }
            set { lastRowIndex = value; }
        }
        
        public ExportHelper(string template)
        {
            this.template = template;
            this.newTempFile = Path.Combine(UIUtility.GetTempFolderPath(), Utility.GetNewRandomFileName(Path.GetFileName(template)));
        }

        /// <summary>
        /// Writes rows starting at startRowIndex on the chosen sheet, passing each item, the
        /// workbook and its row. With start 3 and five items, rows 3 to 7 are written and
        /// LastRowIndex becomes 7. With no items it becomes 2.
        /// </summary>
        public void ExportToExcel<T>(IEnumerable<T> items, Action<T, NPOIExcelHelper, int> writer, int sheetIndex, int startRowIndex)
        {
            try
            {
                if (excel == null)
                    excel = new NPOIExcelHelper(template);
                excel.ActiveSheetIndex = sheetIndex;
                var rowIndex = startRowIndex;
                items.Each(item =>
                {
                    writer(item, excel, rowIndex);
                    rowIndex++;
                });
                this.LastRowIndex = rowIndex - 1;
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                throw ex;
            }
            
        }

        public void ExportAddionalInfomation(Action<NPOIExcelHelper, ExportHelper> action)
        {
            if (excel == null)
                excel = new NPOIExcelHelper(template);
            action(excel, this);
        }

        /// <summary>
        /// Call this only after an export or ExportAddionalInfomation, since only those create the
        /// workbook. The arguments follow Controller.File's order of path, content type and
        /// URL-encoded download name.
        /// </summary>
        public ActionResult DownLoad(Func<string, string, string, FilePathResult> downFunc, string fileName)
        {
            excel.SaveAs(newTempFile);
            return downFunc(newTempFile, "application/vnd.ms-excel", HttpUtility.UrlEncode(fileName));
        }

        public static ActionResult HandleExportException(Controller c, Exception ex, string fileName)
        {
            var msg = string.Format("{0}导出失败:{1}！", fileName, ex.Message);
            return new ContentResult
            {
                Content = string.Format("<Script>alert('{0}！');</Script>", msg),
                ContentType = "text/html"
            };
        }
    }
}
