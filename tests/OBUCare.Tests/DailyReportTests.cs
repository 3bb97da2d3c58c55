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

    static (string agent, string menu, string sql) Search(Site s, string page, string action, params (string, string)[] values) =>
        RepairOrdersTests.Search(s, "/Report/" + page, "/Report/" + action, values);

    static JsonElement[] Grid(Site s, string action, (string agent, string menu, string sql) q) =>
        Site.Grid(s, "/Report/" + action, ("sql", ""), ("searchSql", q.sql), ("agentNO", q.agent), ("menuNames", q.menu));

    static decimal Sum(JsonElement[] rows, string field, string feeType = null) => rows.Where(r => feeType == null || r.GetProperty("FeeType").GetString() == feeType)
        .Sum(r => r.GetProperty(field).ValueKind == JsonValueKind.Number ? r.GetProperty(field).GetDecimal() : 0);

    static string Cell(HSSFWorkbook x, int sheet, int row, int col) { var c = x.GetSheetAt(sheet).GetRow(row)?.GetCell(col); return c == null ? "" : c.ToString(); }

    static HSSFWorkbook Export(Site s, (string agent, string menu, string sql) q) =>
        Xls(s.Send(HttpMethod.Get, $"/Report/ExportDaily?sql=&searchSql={Uri.EscapeDataString(q.sql)}&FromCreatedDate={Today}&ToCreatedDate={Today}&agentNO={q.agent}&menuNames={q.menu}"));

    [Fact]
    public void DailyReportShowsTheDaysFeesInvoicesAndFundsOnScreenInPrintAndInTheExport()
    {
        var s = Clerk();
        var q = Search(s, "Daily", "DailySearch");
        decimal deposits = Sum(Grid(s, "ListOperatorInvoicesSqlItems", q), "FUND_AMOUNT", "押金"), cash = Sum(Grid(s, "ListOperatorReceivedReturnedMoneySqlItems", q), "from_0");
        Business(s);
        var fees = Grid(s, "ListOperatorInvoicesSqlItems", q);
        Assert.Equal(deposits + 100, Sum(fees, "FUND_AMOUNT", "押金"));
        Assert.Equal(cash + 100, Sum(Grid(s, "ListOperatorReceivedReturnedMoneySqlItems", q), "from_0"));
        var print = s.Get($"/Report/PrintDaily?sql=&DailySql={Uri.EscapeDataString(q.sql)}&StartDate={Today}&EndDate={Today}&agentNo={q.agent}&menuNames={q.menu}");
        Assert.Contains($"<td>押金</td><td>西直门营业厅</td><td>{deposits + 100:0.00}</td>", print);
        Assert.Contains($"<td>{cash + 100:0.00}</td>", print);
        var x = Export(s, q);
        var row = Enumerable.Range(3, 3).Single(r => Cell(x, 0, r, 0) == "押金");
        Assert.Equal(Sum(fees, "Amount", "押金"), decimal.Parse(Cell(x, 0, row, 4)));
        Assert.Equal(cash + 100, decimal.Parse(Cell(x, 0, 7, 0)));
        Assert.Equal("西直门营业厅", Cell(x, 0, 1, 4));
        var admin = As("900001", "999999");
        var all = Search(admin, "Daily", "DailySearch");
        x = Export(admin, all);
        var rows = Enumerable.Range(3, x.GetSheetAt(0).LastRowNum - 4).Where(r => Cell(x, 0, r, 1) == "西直门营业厅" && Cell(x, 0, r, 3) == "押金");
        Assert.Equal(Sum(Grid(admin, "ListOperatorInvoicesSqlItems", all), "FUND_AMOUNT", "押金"), rows.Sum(r => decimal.Parse(Cell(x, 0, r, 4))));
    }

    [Fact]
    public void InvoiceReportListsTheDaysInvoices()
    {
        var s = Clerk();
        var (user, serial, invoice) = Business(s);
        var r = Assert.Single(Grid(s, "ListInvoiceSqlItems", Search(s, "Invoice", "InvoiceSearch", ("UserNo", user))));
        Assert.Equal((invoice, serial, 100m), (r.GetProperty("INVOICE_NO").GetString(), r.GetProperty("SERIAL_NO").GetString(), r.GetProperty("AMOUNT").GetDecimal()));
    }

    [Fact]
    public void TransactionReportListsTheDaysSerialsWithTheirFunds()
    {
        var s = Clerk();
        var (user, serial, _) = Business(s);
        var r = Assert.Single(Grid(s, "ListTransactionSqlItems", Search(s, "Transaction", "TransactionSearch", ("UserNo", user))));
        Assert.Equal((serial, 100m, "现金:100.00 "), (r.GetProperty("SERIAL_NO").GetString(), r.GetProperty("AMOUNT").GetDecimal(), r.GetProperty("FUNDINFO").GetString()));
    }
}
