/*
 * Checks the report pages against one run of business shared by every test in the class, since
 * xUnit builds the Business fixture once for the class. The fixture snapshots each report for
 * today, then takes two orders of different suppliers through hand-overs, quote imports and
 * return, and settles a deposit. Each test reruns a report and compares it with the snapshot, so
 * counts are checked as increases and never as totals. Helpers turn a search response into grid
 * parameters, flatten exported sheets into '|'-joined rows, and look figures up by a key column.
 */
using System.Text.Json;
using NPOI.SS.UserModel;

namespace OBUCare.Tests;

/// <summary>Issue 15: the supplier and repair reports over two orders (suppliers 金溢 and 万集) taken through hand-overs,
/// a quote import and back to the outlet, and a deposit settled on a serial. Figures are compared with the same report
/// taken before that business (other tests add to the same day).</summary>
public class RepairReportTests : IClassFixture<RepairReportTests.Business>
{
    /// <summary>
    /// Confirms receipt of the transfer bill that TransferTests.Bill gives for the order, and fails
    /// unless the server reports success.
    /// </summary>
    static void Confirm(Site s, long order) => Assert.True(s.PostAjax("/Transfer/ConfirmReceived/" + TransferTests.Bill(order)).GetProperty("success").GetBoolean());

    /// <summary>The supplier's sheet (Import/Export) with faults ticked Y in the given columns, uploaded and imported.</summary>
    static void Quote(Site s, long order, params int[] cols)
    {
        // Exports the return sheet for this one order; row 4 is its data row.
        var book = RepairOrdersTests.Xls(s, "/Import/Export?strIDs=" + order, "返厂信息");
        var row = book.GetSheetAt(0).GetRow(4);
        // CREATE_NULL_AS_BLANK creates cells the export left out, so SetCellValue always has a
        // cell to write to.
        foreach (var c in cols) row.GetCell(c, MissingCellPolicy.CREATE_NULL_AS_BLANK).SetCellValue("Y");
        row.GetCell(19, MissingCellPolicy.CREATE_NULL_AS_BLANK).SetCellValue("1");
        // The edited workbook is uploaded, and its first check must succeed before the import
        // steps run.
        var (name, check) = ImportTests.Upload(s, book);
        Assert.True(check.GetProperty("Success").GetBoolean(), check.ToString());
        // The two import steps run in this order, and each must succeed; the step name is the
        // failure message.
        foreach (var step in new[] { "CheckBeforImport", "ConfirmImport" })
            Assert.True(s.PostAjax("/Import/" + step, ("id", name)).GetProperty("Success").GetBoolean(), step);
    }

    internal static JsonElement Search(Site s, string url, params (string, string)[] p)
    {
        var r = s.PostAjax(url, p);
        // Some actions answer with a JSON string that itself holds JSON; that string is parsed
        // once more so callers always get an object.
        return r.ValueKind == JsonValueKind.String ? JsonDocument.Parse(r.GetString()).RootElement : r;
    }

    /// <summary>Text of each row of a sheet from row 3 on, cells joined by '|'.</summary>
    internal static List<string> Rows(ISheet sh) => Enumerable.Range(3, Math.Max(0, sh.LastRowNum - 2)).Select(i => sh.GetRow(i))
        .Select(r => r == null ? "" : string.Join("|", r.Cells.Select(c => c.CellType == CellType.Numeric ? c.NumericCellValue.ToString()
            : c.CellType == CellType.Formula ? "=" : c.StringCellValue))).ToList();

    // ---- the reports, today ----
    static decimal Num(JsonElement e) => e.ValueKind == JsonValueKind.Null ? 0 : e.GetDecimal();
    /// <summary>
    /// Casting to nullable makes FirstOrDefault return null, not a default struct, when no row
    /// matches.
    /// </summary>
    static JsonElement? Row(JsonElement[] rows, string field, string value) => rows.Cast<JsonElement?>().FirstOrDefault(r => r.Value.GetProperty(field).GetString() == value);
    /// <summary>
    /// A missing row or a null figure both read as 0, so a supplier absent from the snapshot starts
    /// from zero.
    /// </summary>
    static decimal Fig(JsonElement[] rows, string key, string value, string field) => Row(rows, key, value) is JsonElement r ? Num(r.GetProperty(field)) : 0;

    static JsonElement[] Prices(Site s)
    {
        var q = Search(s, "/Report/SupplierPriceSearch", ("sDate", Today), ("eDate", Today), ("Supplier", "全部"));
        // The search answers with two clauses, Str and Str2, which are posted as the grid's sql
        // and searchSql.
        return Grid(s, "/Report/ListSupplierPrice", ("sql", q.GetProperty("Str").GetString()), ("searchSql", q.GetProperty("Str2").GetString()));
    }
    static List<string> Faults(Site s) => Rows(Xls(s.Send(HttpMethod.Get, $"/Report/ListSupplierFault?sDate={Today}&eDate={Today}")).GetSheetAt(0));
    /// <summary>
    /// Restricted to the clerk's agent code, with every operator.
    /// </summary>
    static JsonElement Daily(Site s) => Search(s, "/Report/repairDailySearch", ("FromCreatedDate", Today), ("ToCreatedDate", Today), ("Agent", "110800010021"), ("Operator", "全部"));
    static JsonElement[] Times(Site s)
    {
        var q = Search(s, "/Report/RepairTimeSearch", ("FromCreatedDate", Today), ("ToCreatedDate", Today), ("Status", "全部"));
        return Grid(s, "/Report/ListRepairTime", ("searchSql", q.GetProperty("sql").GetString()));
    }
    /// <summary>
    /// Finds the row whose first cell is the part name and reads column col as a number; it gives 0
    /// when the part is absent.
    /// </summary>
    static int FaultCount(List<string> rows, string part, int col) =>
        rows.Select(r => r.Split('|')).Where(c => c[0] == part).Select(c => (int)double.Parse(c[col])).FirstOrDefault();

    public class Business
    {
        public readonly Site Rc = Site.Centre(), Clerk = Site.Clerk();
        public readonly JsonElement[] Prices0, Times0;
        public readonly List<string> Faults0;
        public readonly JsonElement Daily0;
        public readonly long A, B;
        public readonly string ObuA, ObuB;

        public Business()
        {
            // The snapshots must be taken before any business below, or the later increases would
            // already be counted.
            Prices0 = Prices(Rc); Faults0 = Faults(Rc); Times0 = Times(Rc); Daily0 = Daily(Clerk);
            string user;
            (A, user) = TransactionTests.DepositOrder(Clerk);                                   // 金溢, deposit 100
            B = RepairOrdersTests.NoBaseOrder(Clerk, RepairOrdersTests.NewObu(), 2);           // 万集
            ObuA = (string)RepairOrdersTests.Col("obu_no", A); ObuB = (string)RepairOrdersTests.Col("obu_no", B);
            TransferTests.Direct(Clerk, "1", A, B); Confirm(Rc, A);
            TransferTests.Direct(Rc, "2", A, B);
            // Column numbers pick which faults are ticked Y on each order's sheet.
            Quote(Rc, A, 3, 7); Quote(Rc, B, 4);           // 外壳 + 主板; 显示屏
            TransferTests.Direct(Rc, "3", A, B);           // back from the suppliers: the settlement lists them
            TransferTests.Direct(Rc, "4", A, B); Confirm(Clerk, A);   // returned to the outlet
            // Settles the 100 deposit taken with order A for the user that DepositOrder returned.
            Assert.True(TransactionTests.Settle(Clerk, user, ("funds[0].FUND_FROM", "0"), ("funds[0].AMOUNT", "100")).GetProperty("success").GetBoolean());
        }
    }

    readonly Business b;
    public RepairReportTests(Business b) { this.b = b; }

    [Fact]
    public void SupplierPricesCountTheQuotedOrders()
    {
        var rows = Prices(b.Rc);
        // Only A is a 金溢 order, so the count rises by exactly one and the price total by A's
        // quoted 150.
        Assert.Equal(Fig(b.Prices0, "SHORTNAME", "金溢", "SUM_COUNT") + 1, Fig(rows, "SHORTNAME", "金溢", "SUM_COUNT"));
        Assert.Equal(Fig(b.Prices0, "SHORTNAME", "金溢", "SUM_PRICE") + 150, Fig(rows, "SHORTNAME", "金溢", "SUM_PRICE"));
        // Filtering on supplier 2 must leave only 万集 rows.
        var one = Search(b.Rc, "/Report/SupplierPriceSearch", ("sDate", Today), ("eDate", Today), ("Supplier", "2"));
        Assert.All(Grid(b.Rc, "/Report/ListSupplierPrice", ("sql", one.GetProperty("Str").GetString()), ("searchSql", one.GetProperty("Str2").GetString())),
            r => Assert.Equal("万集", r.GetProperty("SHORTNAME").GetString()));
    }

    [Fact]
    public void SupplierFaultsExportCountsPartsPerSupplier()
    {
        var rows = Faults(b.Rc);
        // Row 2 of the export holds the supplier names as column headings, and each supplier's
        // column index is read from it.
        var head = Xls(b.Rc.Send(HttpMethod.Get, $"/Report/ListSupplierFault?sDate={Today}&eDate={Today}")).GetSheetAt(0).GetRow(2).Cells.Select(c => c.StringCellValue).ToList();
        int jy = head.IndexOf("金溢"), wj = head.IndexOf("万集");
        // Column 0 holds the part name, so both suppliers must sit at a later index.
        Assert.True(jy > 0 && wj > 0, string.Join(",", head));
        Assert.Equal(FaultCount(b.Faults0, "外壳", jy) + 1, FaultCount(rows, "外壳", jy));
        Assert.Equal(FaultCount(b.Faults0, "显示屏", wj) + 1, FaultCount(rows, "显示屏", wj));
        // Without dates, the export page asks for a complete date range.
        Assert.Contains("请输入完整日期", b.Rc.Get("/Report/ListSupplierFault"));
    }

    [Fact]
    public void SupplierRepairSettlementListsReturnedOrdersAndExports()
    {
        var q = Search(b.Rc, "/Report/RepairSearch", ("sDate", Today), ("eDate", Today), ("Agent", "全部"), ("Supplier", "1"), ("ObuNO", b.ObuA));
        // the one-price part of the report takes only the dates, so other orders of the day may stand beside the one looked for
        var r = Assert.Single(Grid(b.Rc, "/Report/ListSupplierRepair", ("sql", q.GetProperty("Str").GetString()), ("searchSql", q.GetProperty("Str2").GetString())),
            x => x.GetProperty("obuNO").GetString() == b.ObuA);
        Assert.Equal("西直门营业厅|金溢|外壳、主板、", string.Join("|", r.GetProperty("agentName"), r.GetProperty("shortName"), r.GetProperty("faultRemark")));
        // A's quoted parts come to 115 on the settlement.
        Assert.Equal(115m, r.GetProperty("sumPrice").GetDecimal());
        // The flag "report" makes the same search answer with a workbook instead of grid
        // parameters.
        var sheet = Xls(b.Rc.Send(HttpMethod.Post, "/Report/RepairSearch", new[] { ("sDate", Today), ("eDate", Today), ("Agent", "全部"), ("Supplier", "全部"), ("ObuNO", b.ObuB), ("flag", "report") })).GetSheetAt(0);
        Assert.StartsWith($"西直门营业厅|万集|万集WJ-01|{b.ObuB}|显示屏、|45", Rows(sheet)[0]);
        // An empty date range yields a message page, not a workbook.
        Assert.Contains("该条件范围内数据不存在", b.Rc.PostForm("/Report/RepairSearch", ("sDate", "2000-01-01"), ("eDate", "2000-01-01"), ("Agent", "全部"), ("Supplier", "全部"), ("ObuNO", "0"), ("flag", "report")));
        // a one-price repair (with a spare-OBU deposit) is settled at the supplier's fixed fee
        var obu = RepairOrdersTests.FreeObu(b.Clerk);
        var o = RepairOrdersTests.NewOrder(b.Clerk, obu, ("repairTypeRBtn", "0"), ("oneRepairPay", "150.00"), ("oneRepairPaySup", "100.00"),
            ("radisNeedSpareObu", "1"), ("SPARE_OBU_NO", "1101139900000001"), ("SPARE_OBU_PRICE", "100"), ("SPARE_OBU_ISSUE_DATE", Today));
        try
        {
            q = Search(b.Rc, "/Report/RepairSearch", ("sDate", Today), ("eDate", Today), ("Agent", "全部"), ("Supplier", "全部"), ("ObuNO", obu));
            r = Assert.Single(Grid(b.Rc, "/Report/ListSupplierRepair", ("sql", q.GetProperty("Str").GetString()), ("searchSql", q.GetProperty("Str2").GetString())),
                x => x.GetProperty("obuNO").GetString() == obu);
            // Settled at the supplier's fixed fee of 100, not the 150 charged.
            Assert.Equal(100m, r.GetProperty("sumPrice").GetDecimal());
        }
        finally { b.Clerk.PostAjax("/RepairOrders/DeleteData", ("ID", o.GetProperty("id").ToString()), ("Remark", "测试")); }
    }

    [Fact]
    public void RepairDailyShowsTheSettledDeposit()
    {
        var d = Daily(b.Clerk);
        // The settled deposit raises the collected figure by exactly 100 over the snapshot.
        Assert.Equal(Num(b.Daily0.GetProperty("CollectsDeposit")) + 100, Num(d.GetProperty("CollectsDeposit")));
        var row = Assert.Single(Grid(b.Clerk, "/Report/ListRepairDaily", ("searchSql", d.GetProperty("sql").GetString())), x => x.GetProperty("OPERATOR_NAME").GetString() == "王晓燕");
        Assert.True(Num(row.GetProperty("CollectsDeposit")) >= 100);
        // Empty dates with every filter at 全部 must still return a total at least as large as
        // today's.
        var all = Search(b.Rc, "/Report/repairDailySearch", ("FromCreatedDate", ""), ("ToCreatedDate", ""), ("Agent", "全部"), ("Operator", "全部"));   // no filter at all
        Assert.True(Num(all.GetProperty("CollectsDeposit")) >= Num(d.GetProperty("CollectsDeposit")), all.ToString());
    }

    [Fact]
    public void RepairTimeCountsOrdersPerSupplier()
    {
        var rows = Times(b.Rc);
        Assert.Equal(Fig(b.Times0, "SHORTNAME", "金溢", "SUM_ORDER") + 1, Fig(rows, "SHORTNAME", "金溢", "SUM_ORDER"));
        // Both orders were made and closed the same day, so 金溢's average repair time is 0.
        Assert.Equal(0, Fig(rows, "SHORTNAME", "金溢", "AVG_DAY"));
        // Dates left empty with only a status set still produce results.
        var q = Search(b.Rc, "/Report/RepairTimeSearch", ("FromCreatedDate", ""), ("ToCreatedDate", ""), ("Status", "9"));   // a status alone
        Assert.True(Fig(Grid(b.Rc, "/Report/ListRepairTime", ("searchSql", q.GetProperty("sql").GetString())), "SHORTNAME", "万集", "SUM_ORDER") >= 1);
    }

    [Fact]
    public void RepairTimeDetailGivesDaysOverTheLimit()
    {
        // A limit of 0 days together with A's OBU number narrows the detail to A alone.
        var q = Search(b.Rc, "/Report/RepairTimeDetailSearch", ("FromCreatedDate", ""), ("ToCreatedDate", ""), ("Status", "11"),
            ("Supplier", "全部"), ("Agent", "全部"), ("txt_day", "0"), ("txt_obuNo", b.ObuA));
        var r = Assert.Single(Grid(b.Rc, "/Report/ListRepairTimeDetail", ("sql", q.GetProperty("Str").GetString()),
            ("searchSql", q.GetProperty("Str2").GetString()), ("Check_Day", q.GetProperty("Str3").GetString())));
        Assert.Equal("西直门营业厅|金溢|待通知客户|1", string.Join("|", r.GetProperty("AGENT_NAME"), r.GetProperty("SHORTNAME"), r.GetProperty("CURRENT_STATUS"), r.GetProperty("REPAIR_DAYS")));
    }
}
