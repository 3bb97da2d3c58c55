/*
 * Tests the supplier-quote import as the repair centre. A clerk makes orders, their return sheet
 * is exported, and Sheet fills it in. The sheet is then uploaded, checked, previewed and imported.
 * The orders' status, dispose type, prices and tracking are read back from the database.
 * Re-importing must ask for confirmation and replace the prices rather than add to them. A bad
 * dispose code, an unknown order number and a mismatching tag number must each be refused.
 */
using System.Net.Http.Headers;
using NPOI.HSSF.UserModel;
using static OBUCare.Tests.RepairOrdersTests;

namespace OBUCare.Tests;

/// <summary>Issue 9: import the supplier's quotes from the returned sheet (export, fill in, upload, preview, import).</summary>
public class ImportTests
{
    /// <summary>The return sheet of the orders, filled in as the supplier does: row per order, faults Y, 其它 an amount, dispose 1.</summary>
    static HSSFWorkbook Sheet(Site s, params long[] ids)
    {
        var wb = Xls(s, "/Import/Export?strIDs=" + string.Join(",", ids), "返厂信息");
        var sh = wb.GetSheetAt(0);
        // Order rows start at row 4 of the first sheet, one row per requested id.
        for (int r = 4; r < 4 + ids.Length; r++)
        {
            var row = sh.GetRow(r);
            row.GetCell(3).SetCellValue("Y");      // 外壳
            row.GetCell(7).SetCellValue("Y");      // 主板
            row.GetCell(17).SetCellValue("35");    // 其它: an amount
            // Column 19 is the supplier's dispose code; only 0, 1 and 2 are accepted, and the
            // refusal test puts 5 here.
            row.GetCell(19).SetCellValue("1");
            row.GetCell(20).SetCellValue("是");
        }
        return wb;
    }

    /// <summary>The page's upload, then CheckExcelPreviewGrid; answers the stored name and the check.</summary>
    internal static (string, System.Text.Json.JsonElement) Upload(Site s, HSSFWorkbook wb)
    {
        // The workbook is posted as a multipart field named file, with an .xls name and content
        // type. /Upload/Save answers with the stored name, and every later step passes that name
        // as id.
        var ms = new MemoryStream();
        wb.Write(ms);
        var file = new ByteArrayContent(ms.ToArray());
        file.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "\"file\"", FileName = "\"quotes.xls\"" };
        file.Headers.ContentType = new MediaTypeHeaderValue("application/vnd.ms-excel");
        var r = s.Http.PostAsync("/Upload/Save", new MultipartFormDataContent { file }).Result;
        var name = r.Content.ReadAsStringAsync().Result;
        // The response body doubles as the failure message, so a refused upload shows the server's
        // text.
        Assert.True(r.IsSuccessStatusCode, name);
        return (name, s.PostAjax("/Import/CheckExcelPreviewGrid", ("id", name)));
    }

    static object Prices(long id) => Site.DbScalar("select count(*) from repair_order_price where repair_order_id = $1", id);

    [Fact]
    public void RepairCentreImportsQuotesAndReimportsThem()
    {
        var clerk = Clerk();
        long a = NoBaseOrder(clerk, NewObu()), b = NoBaseOrder(clerk, NewObu());
        var s = Centre();
        Assert.Contains("/Upload/Save", s.Get("/Import/Index"));
        var (f, check) = Upload(s, Sheet(s, a, b));
        Assert.True(check.GetProperty("Success").GetBoolean(), check.ToString());
        var preview = s.PostForm("/Import/ExcelPreviewGrid", ("id", f));
        Assert.Contains((string)Col("repair_order_no", a), preview);
        Assert.Contains("主板", preview);
        Assert.True(s.PostAjax("/Import/CheckBeforImport", ("id", f)).GetProperty("Success").GetBoolean());
        Assert.True(s.PostAjax("/Import/ConfirmImport", ("id", f)).GetProperty("Success").GetBoolean());
        foreach (var id in new[] { a, b })
        {
            Assert.Equal(5, Col("status", id));
            Assert.Equal(1, Col("dispose_type", id));
            // Three price rows per order, matching the three fault columns that Sheet fills in.
            Assert.Equal(3L, Prices(id));
            Assert.Equal(55m, Site.DbScalar("select p.price from repair_order_price p join parts_type t on t.id = p.fault_parts where repair_order_id = $1 and t.parts_name = '其它'", id));
            Assert.Equal(1L, Site.DbScalar("select count(*) from repair_order_tracking where repair_order_id = $1 and repair_order_status = 5", id));
        }
        Assert.Contains("主板", s.Get("/RepairOrders/RepairOrderDetails/" + a));
        // importing the orders again asks first, then replaces the prices; the same sheet imported twice keeps its dispose type
        var sheet = Sheet(s, a, b);
        // The dispose code changes to 2 on both rows, so a re-import visibly updates the orders.
        // The loop imports the same workbook twice; both rounds must ask to overwrite and end with
        // dispose type 2.
        foreach (var row in new[] { 4, 5 }) sheet.GetSheetAt(0).GetRow(row).GetCell(19).SetCellValue("2");
        for (int n = 0; n < 2; n++)
        {
            (f, check) = Upload(s, sheet);
            var again = s.PostAjax("/Import/CheckBeforImport", ("id", f));
            Assert.True(again.GetProperty("ShowConfirm").GetBoolean(), again.ToString());
            Assert.Contains("已经导入过，是否覆盖", again.GetProperty("ErrorMessage").GetString());
            Assert.True(s.PostAjax("/Import/ConfirmImport", ("id", f)).GetProperty("Success").GetBoolean());
            Assert.Equal(2, Col("dispose_type", a));
        }
        // After two re-imports, order a still has three prices, so the prices were replaced rather
        // than added.
        Assert.Equal(3L, Prices(a));
    }

    [Fact]
    public void ASheetWithAWrongOrderObuOrDisposeCodeIsRefused()
    {
        var clerk = Clerk();
        long a = NoBaseOrder(clerk, NewObu());
        var s = Centre();
        var wb = Sheet(s, a);
        // Each refusal starts from a fresh sheet, so only one field is wrong at a time.
        wb.GetSheetAt(0).GetRow(4).GetCell(19).SetCellValue("5");
        var (_, check) = Upload(s, wb);
        // The bad dispose code is already caught by the check made inside Upload. The unknown
        // order and the wrong tag number pass that check and are refused only by CheckBeforImport.
        Assert.Equal("厂商处理意见: 5 的格式不正确,厂商处理意见仅能为0,1,2", check.GetProperty("ErrorMessage").GetString());
        wb = Sheet(s, a);
        wb.GetSheetAt(0).GetRow(4).GetCell(1).SetCellValue("NO-SUCH-ORDER");
        var (f, _) = Upload(s, wb);
        Assert.Equal("不存在维修单号：NO-SUCH-ORDER，请修改后重新导入", s.PostAjax("/Import/CheckBeforImport", ("id", f)).GetProperty("ErrorMessage").GetString());
        Assert.False(s.PostAjax("/Import/ConfirmImport", ("id", f)).GetProperty("Success").GetBoolean());
        wb = Sheet(s, a);
        wb.GetSheetAt(0).GetRow(4).GetCell(2).SetCellValue("1101139999999999");
        (f, _) = Upload(s, wb);
        Assert.Equal($"维修单号：{Col("repair_order_no", a)}，对应的标签号不一致，请修改后重新导入",
            s.PostAjax("/Import/CheckBeforImport", ("id", f)).GetProperty("ErrorMessage").GetString());
        // Nothing was imported: the order has no prices and is still in status 1.
        Assert.Equal(0L, Prices(a));
        Assert.Equal(1, Col("status", a));
    }
}
