/*
 * Checks the parts-sales summary, the parts-stock export and the OBU change and history reports.
 * The Business fixture runs once for the whole class: it records the summary and both stock
 * sheets, stocks in 10 背胶 (spec 1) and 5 底座 (spec 2) at the centre, and allocates all of them to
 * the outlet. The clerk then sells one 背胶 for 10 and gives one 底座 free. The tests assert
 * differences from those baselines.
 */
using System.Text.Json;
using static OBUCare.Tests.RepairReportTests;

namespace OBUCare.Tests;

/// <summary>Issue 16: parts sales summary and stock export over parts stocked in, allocated to the outlet 西直门 and sold there;
/// OBU change statistics and history over the sample issuing rows (and an order).</summary>
public class PartsObuReportTests : IClassFixture<PartsObuReportTests.Business>
{
    const string Outlet = "110800010021";

    static JsonElement Sales(Site s) => Search(s, "/Report/PartSaleSearch", ("FromCreatedDate", Today), ("ToCreatedDate", Today), ("Agent", Outlet), ("Supplier", "全部"));
    /// <summary>
    /// Sheet 0 of the stock export is read for 背胶 and sheet 1 for 底座; each row comes back as one
    /// string with cells separated by |, as Fig splits them.
    /// </summary>
    static List<string> Stock(Site s, int sheet) => Rows(Xls(s.Send(HttpMethod.Get, $"/Report/ListPartsStock?sDate={Today}&AgentType=全部&Agent={Outlet}")).GetSheetAt(sheet));

    public class Business
    {
        public readonly Site Rc = Site.Centre(), Clerk = Site.Clerk();
        public readonly JsonElement Sales0;
        public readonly List<string> Tape0, Base0;

        public Business()
        {
            // The baselines are read before any stock-in or sale, so each difference the tests
            // assert comes only from this fixture's business.
            Sales0 = Sales(Clerk); Tape0 = Stock(Rc, 0); Base0 = Stock(Rc, 1);
            // stock-in at the centre of 10 金溢背胶 (spec 1) and 5 金溢底座 (spec 2), all of it allocated to the outlet
            foreach (var (part, spec, n) in new[] { (16, 1, 10), (17, 2, 5) })
            {
                PartsTests.StockIn(Rc, part, (1, spec, n));
                Assert.True(PartsTests.Allocate(Rc, "11010001", Outlet, spec, n).GetProperty("success").GetBoolean());
            }
            // the clerk sells a 背胶 for 10 and gives a 底座 free
            foreach (var (part, name, spec, specName, price) in new[] { (16, "背胶", 1, "金溢背胶", "10"), (17, "底座", 2, "金溢底座", "0") })
            {
                var r = Clerk.PostAjax("/Parts/ConfirmSell", ("data[0].Obu_No", "1101130100000101"), ("data[0].IssueDate", "2012-03-15"), ("data[0].PartTypeID", part.ToString()),
                    ("data[0].PartType", name), ("data[0].SupplierID", "1"), ("data[0].Supplier", "金溢"), ("data[0].SpecID", spec.ToString()), ("data[0].Spec", specName),
                    ("data[0].Price", price), ("data[0].Comments", ""));
                Assert.True(r.GetProperty("success").GetBoolean(), r.ToString());
            }
        }
    }

    readonly Business b;
    public PartsObuReportTests(Business b) { this.b = b; }

    [Fact]
    public void PartsSalesSummaryCountsTheDaysSales()
    {
        var s = Sales(b.Clerk);
        // The 背胶 figures grow by one sale worth 10. The free 底座 is expected under DZ_FREE, not
        // DZ_COUNT.
        foreach (var (k, d) in new[] { ("BJ_COUNT", 1m), ("BJ_SALE", 10m), ("DZ_COUNT", 0m), ("DZ_FREE", 1m) })
            Assert.Equal(b.Sales0.GetProperty(k).GetDecimal() + d, s.GetProperty(k).GetDecimal());
        var rows = Grid(b.Clerk, "/Report/ListPartSaleCol", ("searchSql", s.GetProperty("sql").GetString()));
        var tape = Assert.Single(rows, r => r.GetProperty("SPEC_NAME").GetString() == "金溢背胶");
        Assert.Equal("西直门营业厅|金溢", tape.GetProperty("AGENT_NAME").GetString() + "|" + tape.GetProperty("SHORTNAME").GetString());
        // The check is at least 10, not exactly 10, because the row totals every 金溢背胶 sale of the
        // day at the outlet.
        Assert.True(tape.GetProperty("BJ_SALE").GetDecimal() >= 10);
    }

    [Fact]
    public void PartsStockExportShowsTheOutletsStockPerSpec()
    {
        var tape = Xls(b.Rc.Send(HttpMethod.Get, $"/Report/ListPartsStock?sDate={Today}&AgentType=全部&Agent={Outlet}")).GetSheetAt(0);
        // The spec's column is found by its heading in row 2, and Fig reads that same column from
        // both the before and after sheets.
        var col = tape.GetRow(2).Cells.FindIndex(c => c.StringCellValue == "金溢背胶");
        Assert.True(col > 0);
        // Fig reads the first data row only when it belongs to 西直门营业厅, and gives 0 otherwise.
        // Expected growth is 10 allocated minus 1 sold, so 9 背胶, and 5 minus 1 given free, so 4
        // 底座.
        double Fig(List<string> rows) => rows.Count == 0 || rows[0].Split('|')[0] != "西直门营业厅" ? 0 : double.Parse(rows[0].Split('|')[col]);
        Assert.Equal(Fig(b.Tape0) + 9, Fig(Stock(b.Rc, 0)));
        Assert.Equal(Fig(b.Base0) + 4, Fig(Stock(b.Rc, 1)));
        // Without sDate, the export answers with a message asking for a full date instead of a
        // sheet.
        Assert.Contains("请输入完整日期", b.Rc.Get("/Report/ListPartsStock?AgentType=全部&Agent=全部"));
    }

    [Fact]
    public void ObuChangesArePerSupplierAndSpec()
    {
        var q = Search(b.Rc, "/Report/ObuChangeSearch", ("sDate", ""), ("eDate", ""), ("Supplier", "全部"));
        var rows = Grid(b.Rc, "/Report/ListObuChange", ("dateSql", q.GetProperty("Str").GetString()), ("otherSql", q.GetProperty("Str2").GetString()))
            .Select(r => string.Join("|", r.GetProperty("厂商"), r.GetProperty("型号"), r.GetProperty("更换一次"), r.GetProperty("更换两次"))).ToList();
        // With no dates and all suppliers, only the sample rows are counted: two single changes
        // for 万集 WJ-OBU-01 and one for 金溢 JY-OBU-01. The rows are sorted because the grid's order
        // is not asserted.
        Assert.Equal(new[] { "万集|WJ-OBU-01|2|0", "金溢|JY-OBU-01|1|0" }, rows.OrderBy(x => x));
        var sheet = Xls(b.Rc.Send(HttpMethod.Post, "/Report/ObuChangeSearch", new[] { ("sDate", ""), ("eDate", ""), ("Supplier", "2"), ("flag", "report") })).GetSheetAt(0);
        Assert.StartsWith("万集|WJ-OBU-01|2|0|0|0", Rows(sheet)[0]);
    }

    static List<string> History(Site s, string customer)
    {
        var q = Search(s, "/Report/ObuHistoryInfoSearch", ("txtObuNo", "1101130200000302"), ("txtCustomerNo", customer), ("txtCarNo", ""), ("sDate", ""), ("eDate", ""));
        return Grid(s, "/Report/ListObuHistoryInfo", ("dateSql", q.GetProperty("DateSql").GetString()), ("obuNoSql", q.GetProperty("ObuNoSql").GetString()),
            ("userSql", q.GetProperty("UserSql").GetString()), ("carSql", q.GetProperty("CarSql").GetString()))
            .Select(r => r.GetProperty("ObuNo").GetString() + " " + r.GetProperty("OperationType").GetString()).ToList();
    }

    [Fact]
    public void ObuHistoryFollowsTheReplacementsAndOrders()
    {
        // The order on tag 1101130200000303 adds its 普通维修 entry to the history. The finally
        // deletes the order whether or not the assertions pass.
        var order = RepairOrdersTests.NoBaseOrder(b.Clerk, "1101130200000303", 2);
        try
        {
            Assert.Equal(new[] { "1101130200000302 标签发行", "1101130200000302 标签正常更换", "1101130200000303 普通维修", "1101130200000303 标签以旧换翻新更换" },
                History(b.Rc, "").OrderBy(x => x));
            Assert.DoesNotContain("1101130200000303 普通维修", History(b.Rc, "11010000000004"));   // the order is another customer's
        }
        finally { b.Clerk.PostAjax("/RepairOrders/DeleteData", ("ID", order.ToString()), ("Remark", "测试")); }
    }
}
