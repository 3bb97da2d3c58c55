/*
 * Wraps an NPOI HSSF workbook (the binary .xls format) loaded from a file and keeps one current
 * sheet that every cell read, write, style and row call goes through. The constructor parses the
 * file into memory and selects sheet 0. Cell writers get or create the row and cell first, so
 * writing anywhere grows the sheet. Edits stay in memory until Save or one of the SaveAs overloads
 * writes the whole workbook, and these report failure as false instead of throwing.
 */
using System;
using System.IO;
using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;

namespace OBUCare.Core.Common
{
    public class NPOIExcelHelper
    {
        /// <summary>
        /// The in-memory workbook; mSheet is the sheet that all cell members use, and only the
        /// ActiveSheetIndex setter changes it.
        /// </summary>
        private HSSFWorkbook mWorkbook;
        private ISheet mSheet;

        /// <summary>
        /// Remembered so that Save writes back to the file the workbook was loaded from.
        /// </summary>
        private string mfileName;


        public NPOIExcelHelper(string fileName)
        {
            mfileName = fileName;
            // The workbook is parsed inside this block, so the source file is released once it
            // ends and Save can later recreate it.
            using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                mWorkbook = new HSSFWorkbook(file);
                // All cell members work through mSheet, so it must be set here. A file with no
                // first sheet is refused here.
                ActiveSheetIndex = 0;    //默认设定为第一个SHEET
            }
        }


        /// <summary>
        /// 获取当前激活Sheet的索引编号
        /// 设置时同时激活指定的Sheet
        /// </summary>
        public int ActiveSheetIndex
        {
            get
            {
                // Reads the workbook's own active index, which matches mSheet only as long as
                // sheets are switched through this setter.
                return mWorkbook.ActiveSheetIndex;
            }
            set
            {
                // If GetSheetAt throws (no such sheet), the caller gets that error.
                try
                {
                    // mSheet is assigned before the workbook is activated, so when GetSheetAt
                    // fails for a bad index neither one changes.
                    mSheet = mWorkbook.GetSheetAt(value);
                    mWorkbook.SetActiveSheet(value);
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }


        /// <summary>
        /// 按指定坐标读取单元格数据
        /// </summary>
        public string this[int rowIndex, int columnIndex]
        {
            get
            {
                // Reading never creates rows or cells, and it returns null rather than an empty
                // string when the row or cell does not exist.
                string value = null;
                IRow row = mSheet.GetRow(rowIndex);
                if (row != null)
                {
                    ICell cell = row.GetCell(columnIndex);
                    if (cell != null)
                        value = cell.ToText();
                }
                return value;
            }
            set
            {
                // Get-or-create, so writing past LastRowIndex adds the row; the value is stored as
                // a string cell.
                IRow row = mSheet.GetRow(rowIndex);
                if (row == null) row = mSheet.CreateRow(rowIndex);
                ICell cell = row.GetCell(columnIndex);
                if (cell == null) cell = row.CreateCell(columnIndex);
                cell.SetCellValue(value);
            }
        }

        /// <summary>
        /// 按指定坐标访问单元格
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <param name="cellIndex"></param>
        /// <returns></returns>
        private ICell getCell(int rowIndex, int cellIndex)
        {
            // Creates any missing row or cell, even when the caller only wants to read from it.
            IRow row = mSheet.GetRow(rowIndex);
            if (row == null) row = mSheet.CreateRow(rowIndex);
            ICell cell = row.GetCell(cellIndex);
            if (cell == null) cell = row.CreateCell(cellIndex);
            return cell;
        }

        /// <summary>
        /// 为指定行设置格式
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <param name="rowStyle"></param>
        public void SetRowStyle(int rowIndex, ICellStyle rowStyle)
        {
            // A missing row is skipped silently and not created.
            IRow row = mSheet.GetRow(rowIndex);
            if (row != null)
                row.RowStyle = rowStyle;
        }


        /// <summary>
        /// 模板单元格格式复制到另一个单元格
        /// </summary>
        /// <param name="templateRowIndex"></param>
        /// <param name="templateCellIndex"></param>
        /// <param name="targetRowIndex"></param>
        /// <param name="targetCellIndex"></param>
        public void SetCellStyle(int templateRowIndex, int templateCellIndex, int targetRowIndex, int targetCellIndex)
        {
            // Because the template goes through getCell, this call can add an empty row or cell to
            // the sheet even when nothing is copied.
            ICell templateCell = getCell(templateRowIndex, templateCellIndex);

            ICellStyle cellStyle = templateCell.CellStyle;
            if (cellStyle != null)
            {
                ICell targetCell = getCell(targetRowIndex, targetCellIndex);
                
                // Height is set on the whole target row, so other cells in that row are affected
                // too.
                targetCell.Row.Height = templateCell.Row.Height;

                // The style object is shared, not cloned, so later edits to it change both cells.
                targetCell.CellStyle = cellStyle;
            }
        }


        /// <summary>
        /// 获取指定行的格式
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <returns></returns>
        public ICellStyle GetRowStyle(int rowIndex)
        {
            ICellStyle cellStyle = null;
            IRow row = mSheet.GetRow(rowIndex);
            // Gives null both for a missing row and for a row that has no style of its own.
            if (row != null)
                if (row.IsFormatted)
                    cellStyle = row.RowStyle;
            return cellStyle;
        }


        /// <summary>
        /// 设置指定单元格的公式
        /// </summary>
        public void SetCellFormula(int rowIndex, int columnIndex, string formula)
        {
            IRow row = mSheet.GetRow(rowIndex);
            if (row == null) row = mSheet.CreateRow(rowIndex);
            ICell cell = row.GetCell(columnIndex);
            if (cell == null) cell = row.CreateCell(columnIndex);
            cell.SetCellFormula(formula);
        }


        /// <summary>
        /// 按指定坐标写入数据（浮点型数值）
        /// </summary>
        public void SetCellValue(int rowIndex, int columnIndex, double? v)
        {
            IRow row = mSheet.GetRow(rowIndex);
            if (row == null) row = mSheet.CreateRow(rowIndex);
            ICell cell = row.GetCell(columnIndex);
            if (cell == null) cell = row.CreateCell(columnIndex);
            // With a null value the cell is still created, but any value it already holds is kept.
            if (v.HasValue)
                cell.SetCellValue(v.Value);
        }


        /// <summary>
        /// 按指定坐标写入数据（整数）
        /// </summary>
        public void SetCellValue(int rowIndex, int columnIndex, int? v)
        {
            IRow row = mSheet.GetRow(rowIndex);
            if (row == null) row = mSheet.CreateRow(rowIndex);
            ICell cell = row.GetCell(columnIndex);
            if (cell == null) cell = row.CreateCell(columnIndex);
            if (v.HasValue)
                cell.SetCellValue(v.Value);
        }


        /// <summary>
        /// 按指定坐标写入数据（小数）
        /// </summary>
        public void SetCellValue(int rowIndex, int columnIndex, decimal? v)
        {
            // The decimal is converted to double, so digits beyond double precision are lost; null
            // maps to a null double and reaches the overload above, which leaves the cell
            // unchanged.
            SetCellValue(rowIndex, columnIndex,v==null? (double?)null : (double)v);
        }


        public void ShiftRows(int startRow, int endRow, int n)
        {
            // Moves rows startRow through endRow by n, where a positive n moves down and a
            // negative n moves up, and row heights are copied; for example, (5, 10, 2) moves those
            // rows to 7 through 12 and replaces whatever was there.
            mSheet.ShiftRows(startRow, endRow, n, true, false);
        }

        /// <summary>
        /// 获取最用一行的索引编号
        /// </summary>
        public int LastRowIndex
        {
            get
            {
                // This is a zero-based index, not a count: a sheet using rows 0 to 9 gives 9.
                return mSheet.LastRowNum;
            }
        }

        public void Merge(int firstRow, int lastRow, int firstCol, int lastCol)
        {
            // All bounds are inclusive, so Merge(0, 0, 0, 3) merges A1:D1.
            mSheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(firstRow, lastRow, firstCol, lastCol));
        }

        /// <summary>
        /// 保存到打开时使用的相同文件名中
        /// </summary>
        /// <returns></returns>
        public bool Save()
        {
            // Overwrites the source file in place.
            return saveToFile(mfileName);
        }


        /// <summary>
        /// 保存到新文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool SaveAs(string fileName)
        {
            return saveToFile(fileName);
        }


        public bool SaveAs(Stream stream)
        {
            bool bRes = false;
            try
            {
                // The caller owns the stream, and any exception is swallowed, so only false tells
                // the caller that the write failed.
                mWorkbook.Write(stream);
                bRes = true;
            }
            catch (Exception)
            {
            }
            return bRes;
        }


        private bool saveToFile(string fileName)
        {
            bool bRes = false;
            try
            {
                // FileMode.Create replaces an existing file or creates a new one.
                using (FileStream file = new FileStream(fileName, FileMode.Create))
                {
                    mWorkbook.Write(file);
                }
                // Set only after the write has finished and the stream has been disposed without
                // error.
                bRes = true;
            }
            catch (Exception)
            {
            }
            return bRes;
        }

    }
}
