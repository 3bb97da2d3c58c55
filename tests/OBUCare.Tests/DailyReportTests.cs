/*
 * Checks the daily, invoice and transaction reports against business the tests create themselves.
 * The daily test reads each figure before, adds its business and asserts the difference, so other
 * business of the day does not matter. The invoice and transaction tests filter by the new
 * customer and expect exactly one row. Business adds a cash deposit of 100 with a 国税 invoice, and
 * OnePriceAndDepositSerial adds a POS serial of 150 with a 地税 invoice. Together they add 200 to
 * the 押金 funds, two invoices worth 250 and 100 in cash.
 */
using System.Text.Json;
using NPOI.HSSF.UserModel;

namespace OBUCare.Tests;

/// <summary>Issue 14: the daily report (grids, print, export), the invoice report and the transaction report on business made on the program's pages.</summary>
public class DailyReportTests
{
    /// <summary>A deposit of 100 settled in cash on a serial and invoiced (国税 100); returns (customer, serial no, invoice no).</summary>
    static (string user, string serial, string invoice) Business(Site s)
    {
        var (_, user) = TransactionTests.DepositOrder(s);
        var r = TransactionTests.Settle(s, user, ("funds[0].FUND_FROM", "0"), ("funds[0].AMOUNT", "100"));
        var no = "FP" + DateTime.Now.Ticks;
        Assert.True(TransactionTests.Invoice(s, r.GetProperty("id").GetInt64(), no, "100").GetProperty("success").GetBoolean());
        return (user, r.GetProperty("message").GetString(), no);
    }

    /// <summary>A one-price repair (fee 50) with a spare-OBU deposit of 100 (NewOrder), both logs on one serial paid by POS, invoiced 地税 150; returns the order.</summary>
    static long OnePriceAndDepositSerial(Site s)
    {
        var r = RepairOrdersTests.NewOrder(s, RepairOrdersTests.FreeObu(s), ("repairTypeRBtn", "0"), ("oneRepairPay", "50"), ("oneRepairPaySup", "30"),
            ("radisNeedSpareObu", "1"), ("SPARE_OBU_NO", "1101139900000003"), ("SPARE_OBU_PRICE", "100"), ("SPARE_OBU_ISSUE_DATE", Today));
        var id = r.GetProperty("id").GetInt64();
        // Takes the order's two logs of kinds 3004 and 3007 and posts both as logIDs, so that one
        // serial settles them together.
        var logs = Site.Db("select id from operation_care_logs where operation_id = $1 and operation_kind in (3004, 3007)", id)
            .Select(x => ("logIDs", x[0].ToString())).ToList();
        Assert.Equal(2, logs.Count);
        // The single fund line of 150 covers the fee of 50 plus the spare-OBU deposit of 100.
        logs.AddRange(new[] { ("USER_NO", r.GetProperty("userNo").GetString()), ("funds[0].FUND_FROM", "3"), ("funds[0].AMOUNT", "150") });
        var serial = s.PostAjax("/Transaction/NewSerial", logs.ToArray()).GetProperty("id").GetInt64();
        Assert.True(TransactionTests.Invoice(s, serial, "FP" + DateTime.Now.Ticks, "150", "2").GetProperty("success").GetBoolean());
        return id;
    }

    static (string agent, string menu, string sql) Search(Site s, string page, string action, params (string, string)[] values) =>
        RepairOrdersTests.Search(s, "/Report/" + page, "/Report/" + action, values);

    static JsonElement[] Grid(Site s, string action, (string agent, string menu, string sql) q) =>
        Site.Grid(s, "/Report/" + action, ("sql", ""), ("searchSql", q.sql), ("agentNO", q.agent), ("menuNames", q.menu));

    /// <summary>
    /// Adds one field over the rows, optionally only over rows of one FeeType. A value that is not
    /// a JSON number counts as 0, so a row without that figure does not throw.
    /// </summary>
    static decimal Sum(JsonElement[] rows, string field, string feeType = null) => rows.Where(r => feeType == null || r.GetProperty("FeeType").GetString() == feeType)
        .Sum(r => r.GetProperty(field).ValueKind == JsonValueKind.Number ? r.GetProperty(field).GetDecimal() : 0);

    /// <summary>
    /// A missing row or cell reads as an empty string, so probing past the last filled row is
    /// harmless.
    /// </summary>
    static string Cell(HSSFWorkbook x, int sheet, int row, int col) { var c = x.GetSheetAt(sheet).GetRow(row)?.GetCell(col); return c == null ? "" : c.ToString(); }

    static HSSFWorkbook Export(Site s, (string agent, string menu, string sql) q) =>
        Xls(s.Send(HttpMethod.Get, $"/Report/ExportDaily?sql=&searchSql={Uri.EscapeDataString(q.sql)}&FromCreatedDate={Today}&ToCreatedDate={Today}&agentNO={q.agent}&menuNames={q.menu}"));

    [Fact]
    public void DailyReportShowsTheDaysFeesInvoicesAndFundsOnScreenInPrintAndInTheExport()
    {
        var s = Clerk();
        var q = Search(s, "Daily", "DailySearch");
        var before = Grid(s, "ListOperatorInvoicesSqlItems", q);
        // Baselines taken before any business is added: the 押金 fund total and the cash (from_0)
        // received.
        decimal deposits = Sum(before, "FUND_AMOUNT", "押金"), cash = Sum(Grid(s, "ListOperatorReceivedReturnedMoneySqlItems", q), "from_0");
        Business(s);
        var onePrice = OnePriceAndDepositSerial(s);
        var fees = Grid(s, "ListOperatorInvoicesSqlItems", q);
        Assert.Equal(deposits + 200, Sum(fees, "FUND_AMOUNT", "押金"));
        // each invoice counts once: 国税 100 under the deposit serial's 押金, 地税 150 under the mixed serial's 维修费
        Assert.Equal((Sum(before, "InvoiceCount") + 2, Sum(before, "Amount") + 250), (Sum(fees, "InvoiceCount"), Sum(fees, "Amount")));
        Assert.Equal(Sum(before, "LocaltaxCount", "维修费") + 1, Sum(fees, "LocaltaxCount", "维修费"));
        Assert.Equal(cash + 100, Sum(Grid(s, "ListOperatorReceivedReturnedMoneySqlItems", q), "from_0"));
        var print = s.Get($"/Report/PrintDaily?sql=&DailySql={Uri.EscapeDataString(q.sql)}&StartDate={Today}&EndDate={Today}&agentNo={q.agent}&menuNames={q.menu}");
        Assert.Contains($"<td>押金</td><td>西直门营业厅</td><td>{deposits + 200:0.00}</td>", print);
        Assert.Contains($"<td>{cash + 100:0.00}</td>", print);
        var x = Export(s, q);
        // The 押金 line is looked for among rows 3 to 5 of the first sheet and must be there exactly
        // once; its amount is in column 4.
        var row = Enumerable.Range(3, 3).Single(r => Cell(x, 0, r, 0) == "押金");
        Assert.Equal(Sum(fees, "Amount", "押金"), decimal.Parse(Cell(x, 0, row, 4)));
        // Row 7, column 0 of the export must hold the cash total that the grid's from_0 reported.
        Assert.Equal(cash + 100, decimal.Parse(Cell(x, 0, 7, 0)));
        Assert.Equal("西直门营业厅", Cell(x, 0, 1, 4));
        var admin = As("900001", "999999");
        var all = Search(admin, "Daily", "DailySearch");
        x = Export(admin, all);
        // Range(3, LastRowNum - 4) covers rows 3 to LastRowNum - 2; for example, LastRowNum 12
        // gives rows 3 to 10 and leaves out the last two rows. Only the 西直门营业厅 押金 rows of the
        // all-outlets export are summed.
        var rows = Enumerable.Range(3, x.GetSheetAt(0).LastRowNum - 4).Where(r => Cell(x, 0, r, 1) == "西直门营业厅" && Cell(x, 0, r, 3) == "押金");
        Assert.Equal(Sum(Grid(admin, "ListOperatorInvoicesSqlItems", all), "FUND_AMOUNT", "押金"), rows.Sum(r => decimal.Parse(Cell(x, 0, r, 4))));
        s.PostAjax("/RepairOrders/DeleteData", ("ID", onePrice.ToString()), ("Remark", "测试"));   // frees the sample OBU for other tests
    }

    [Fact]
    public void InvoiceReportListsTheDaysInvoices()
    {
        var s = Clerk();
        var (user, serial, invoice) = Business(s);
        // The customer is new, so the filtered invoice report holds exactly this one invoice.
        var r = Assert.Single(Grid(s, "ListInvoiceSqlItems", Search(s, "Invoice", "InvoiceSearch", ("UserNo", user))));
        Assert.Equal((invoice, serial, 100m), (r.GetProperty("INVOICE_NO").GetString(), r.GetProperty("SERIAL_NO").GetString(), r.GetProperty("AMOUNT").GetDecimal()));
    }

    [Fact]
    public void TransactionReportListsTheDaysSerialsWithTheirFunds()
    {
        var s = Clerk();
        var (user, serial, _) = Business(s);
        var r = Assert.Single(Grid(s, "ListTransactionSqlItems", Search(s, "Transaction", "TransactionSearch", ("UserNo", user))));
        // FUNDINFO lists each fund as name:amount followed by a space, hence the trailing space in
        // "现金:100.00 ".
        Assert.Equal((serial, 100m, "现金:100.00 "), (r.GetProperty("SERIAL_NO").GetString(), r.GetProperty("AMOUNT").GetDecimal(), r.GetProperty("FUNDINFO").GetString()));
    }
}
