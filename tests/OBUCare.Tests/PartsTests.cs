/*
 * Drives the parts pages with the same fields the browser posts. The centre stocks parts in,
 * allocates them to the outlet, and reverses allocations and stock-ins. The outlet clerk sells
 * parts against the sample OBU, finds a sale, deletes it, and reads the parts reports. Stock is
 * measured through view_partsstock and getStockNumBy before and after each step, and only the
 * differences are asserted. StockIn and Allocate are also used by PartsObuReportTests.
 */
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace OBUCare.Tests;

/// <summary>Issues 12 and 13: parts stock-in, allocation, reversals, sales and the parts reports, driven as the pages post.</summary>
public class PartsTests
{
    /// <summary>
    /// Centre and Outlet are the agent numbers posted as source and target of allocations; Obu is
    /// the sample tag that every sale is made against.
    /// </summary>
    const string Centre = "11010001", Outlet = "110800010021", Obu = "1101130100000101";

    /// <summary>The stock view's figure for an owner and a model.</summary>
    static int Stock(string owner, int spec) =>
        Convert.ToInt32(Site.DbScalar("select coalesce(sum(parts_count),0) from view_partsstock where owner=$1 and parts_spec_id=$2", owner, spec));

    static int[] Ids(JsonElement[] rows) => rows.Select(r => r.GetProperty("ID").GetInt32()).ToArray();

    /// <summary>Parts/Index: rows of (supplier, model, amount) of one part type, as PartControl rows.</summary>
    internal static int[] StockIn(Site s, int partType, params (int supplier, int spec, int amount)[] rows)
    {
        // hidPartControlIndex carries the row count and specAll the comma list of models. Row i
        // posts Supplier i, Spec i, Amount i and today's RecordDate i. For example, (1,1,10) and
        // (2,3,5) give specAll "1,3", Supplier0 1, Amount0 10, Supplier1 2 and Amount1 5.
        var f = new List<(string, string)> { ("PartType", partType + ""), ("hidPartControlIndex", rows.Length + ""), ("specAll", string.Join(",", rows.Select(r => r.spec))) };
        for (int i = 0; i < rows.Length; i++)
            f.AddRange(new[] { ("Supplier" + i, rows[i].supplier + ""), ("Spec" + i, rows[i].spec + ""), ("Amount" + i, rows[i].amount + ""), ("RecordDate" + i, Today) });
        var r = s.PostAjax("/Parts/Incoming", f.ToArray());
        Assert.True(r.GetProperty("success").GetBoolean(), r.ToString());
        // retdata is the comma list of new stock-in ids, one per row, so callers posting a single
        // row take it with Single().
        return r.GetProperty("retdata").GetString().Split(',').Select(int.Parse).ToArray();
    }

    /// <summary>Parts/Transfer: the source's stock rows (TransferGridView), an amount on the row of one model.</summary>
    internal static JsonElement Allocate(Site s, string from, string to, int spec, int amount)
    {
        // Scrapes every hidden objectInfo field of the source agent's stock grid. All rows are
        // posted back with ItemCount, but only the row whose JSON holds the wanted PARTS_SPEC_ID
        // gets the amount; the others get an empty amount.
        var items = Regex.Matches(s.Get("/Parts/TransferGridView/" + from), "name=\"objectInfo(\\d+)\" value=\"([^\"]*)\"");
        var f = new List<(string, string)> { ("sAgent", from), ("Agent", to), ("txtComments", "测试划拨"), ("ItemCount", items.Count + "") };
        foreach (Match m in items)
        {
            // The value is HTML-decoded, as a browser would submit it, and URL-decoded only for
            // the model test. The comma after the id stops model 1 from matching 10 or 12.
            var v = WebUtility.HtmlDecode(m.Groups[2].Value);
            f.Add(("objectInfo" + m.Groups[1].Value, v));
            f.Add(("Amount" + m.Groups[1].Value, WebUtility.UrlDecode(v).Contains("\"PARTS_SPEC_ID\":" + spec + ",") ? amount + "" : ""));
        }
        return s.PostAjax("/Parts/ConfirmTransfer", f.ToArray());
    }

    static int StockNum(Site s, int part, int spec) =>
        s.PostAjax("/Parts/getStockNumBy", ("partID", part + ""), ("specID", spec + "")).GetProperty("StockNum").GetInt32();

    /// <summary>Parts/Sell: lines (part type, model) of the sample OBU's supplier 金溢, posted as data[i].*.</summary>
    static JsonElement Sell(Site s, params (int type, int spec)[] lines)
    {
        var f = new List<(string, string)>();
        for (int i = 0; i < lines.Length; i++)
        {
            var (type, spec) = lines[i];
            // The price posted is the first Value that GetDDLPartsPrie lists for the part type.
            var price = s.GetJson("/Parts/GetDDLPartsPrie/" + type)[0].GetProperty("Value").GetString();
            // Type 16 is labelled 背胶 and any other type 底座; model 1 is labelled 金溢背胶 and any other
            // model 金溢底座. Sell therefore suits only these two part types and models.
            f.AddRange(new[] { ($"data[{i}].Obu_No", Obu), ($"data[{i}].IssueDate", "2012-03-15"), ($"data[{i}].PartTypeID", type + ""),
                ($"data[{i}].PartType", type == 16 ? "背胶" : "底座"), ($"data[{i}].SupplierID", "1"), ($"data[{i}].Supplier", "金溢"),
                ($"data[{i}].SpecID", spec + ""), ($"data[{i}].Spec", spec == 1 ? "金溢背胶" : "金溢底座"), ($"data[{i}].Price", price), ($"data[{i}].Comments", "") });
        }
        return s.PostAjax("/Parts/ConfirmSell", f.ToArray());
    }

    /// <summary>The outlet gets stock of the sample OBU's tape (model 1) and base (model 2), then the clerk sells one of each.</summary>
    static long[] SellTapeAndBase(Site clerk)
    {
        var c = Site.Centre();
        // Four of each model are stocked in and three allocated, so the outlet gains 3 of each
        // before the clerk sells one of each.
        StockIn(c, 16, (1, 1, 4));
        StockIn(c, 17, (1, 2, 4));
        Assert.True(Allocate(c, Centre, Outlet, 1, 3).GetProperty("success").GetBoolean());
        Assert.True(Allocate(c, Centre, Outlet, 2, 3).GetProperty("success").GetBoolean());
        // The largest parts_sale id before the sale is remembered, so the new rows can be picked
        // out afterwards in id order.
        var before = Convert.ToInt64(Site.DbScalar("select coalesce(max(id),0) from parts_sale"));
        var r = Sell(clerk, (16, 1), (17, 2));
        Assert.True(r.GetProperty("success").GetBoolean(), r.ToString());
        Assert.Equal("11010000000001", r.GetProperty("retdata").GetString());
        return Site.Db("select id from parts_sale where id>$1 order by id", before).Select(x => Convert.ToInt64(x[0])).ToArray();
    }

    /// <summary>The sale search form (Parts/SaleMgr or PartsReport/Sale) for today's sales of operator 100001.</summary>
    static JsonElement SaleSearch(Site s, string controller, string obuNo, string amount) =>
        s.PostAjax("/" + controller + "/PartsSaleSearch", ("FromCreatedDate", Today), ("ToCreatedDate", Today), ("PartType", "全部"), ("Supplier", "全部"),
            ("SpecName", "全部"), ("AgentType", "全部"), ("Agent", "全部"), ("Operator", "100001"), ("ObuNo", obuNo), ("Amount", amount));

    [Fact]
    public void CentreStocksInTwoModelsAndPrintsTheVoucher()
    {
        var s = Site.Centre();
        Assert.Contains("hidPartControlIndex", s.Get("/Parts/Index"));
        Assert.Contains("name=\"Supplier1\"", s.Get("/Parts/PartControl/1"));
        Assert.Contains("金溢背胶", s.PostAjax("/Parts/_getSpecs", ("supplierID", "1"), ("PartsType", "16")).ToString());
        // The centre's figures for models 1 and 3 before the stock-in; they must rise by exactly
        // 10 and 5.
        int a = Stock(Centre, 1), b = Stock(Centre, 3);
        var ids = StockIn(s, 16, (1, 1, 10), (2, 3, 5));
        Assert.Equal((a + 10, b + 5), (Stock(Centre, 1), Stock(Centre, 3)));
        var print = s.Get("/Parts/StockInPrint/" + string.Join(",", ids));
        Assert.Contains("背胶", print);
        var rows = Grid(s, "/Parts/ListStockInDetails/" + string.Join(",", ids));
        // The counts are sorted, because the grid's row order is not asserted.
        Assert.Equal(new[] { 5, 10 }, rows.Select(r => r.GetProperty("PARTS_COUNT").GetInt32()).OrderBy(x => x));
    }

    [Fact]
    public void CentreAllocatesToAnOutletAndReversesIt()
    {
        var s = Site.Centre();
        StockIn(s, 17, (2, 4, 8));
        Assert.Contains("objectInfo", s.Get("/Parts/Transfer"));
        int c = Stock(Centre, 4), o = Stock(Outlet, 4);
        var r = Allocate(s, Centre, Outlet, 4, 3);
        Assert.True(r.GetProperty("success").GetBoolean(), r.ToString());
        Assert.Equal((c - 3, o + 3), (Stock(Centre, 4), Stock(Outlet, 4)));
        // retdata is passed both as the print page's key and as the grid's sql filter, and that
        // grid must return exactly one transfer.
        var where = r.GetProperty("retdata").GetString();
        Assert.Contains("维修中心", s.Get("/Parts/TransferPrint/" + Uri.EscapeDataString(where)));
        var id = Ids(Grid(s, "/Parts/ListPartsTransfer", ("sql", where), ("searchSql", ""))).Single();

        Assert.Contains("TransferKind", s.Get("/Parts/Reversal"));
        var q = s.PostAjax("/Parts/ReversalSearch", ("FromCreatedDate", Today), ("ToCreatedDate", Today), ("Supplier", "2"), ("SpecName", "4"),
            ("sAgentType", "全部"), ("sAgent", Centre), ("AgentType", "01"), ("Agent", Outlet), ("PartType", "17"), ("TransferKind", "全部"));
        Assert.Contains(id, Ids(Grid(s, "/Parts/ListPartsTransfer", ("sql", ""), ("searchSql", q.GetProperty("retdata").GetString()))));
        Assert.True(s.PostAjax("/Parts/ConfirmReversal/" + id).GetProperty("success").GetBoolean());
        Assert.Equal((c, o), (Stock(Centre, 4), Stock(Outlet, 4)));
        // The reversal leaves two parts_stock rows whose transfer names the original transfer as
        // its reversal_id.
        Assert.Equal(2L, DbScalar("select count(*) from parts_stock s join parts_transfer t on t.id = s.transferid where t.reversal_id = $1", id));
    }

    [Fact]
    public void CentreReversesAStockInButNotOneWhoseStockWasAllocated()
    {
        var s = Site.Centre();
        Assert.Contains("Stock_type", s.Get("/Parts/StockCallBack"));
        // First round: a stock-in of model 6 is reversed at once, which restores the centre figure
        // and sets the row's status to -1.
        int c = Stock(Centre, 6);
        var id = StockIn(s, 17, (3, 6, 4)).Single();
        var q = s.PostAjax("/Parts/PartsStockInSearch", ("FromCreatedDate", Today), ("ToCreatedDate", Today), ("Supplier", "3"), ("SpecName", "6"),
            ("PartType", "17"), ("Stock_type", "1"));
        Assert.Contains(id, Ids(Grid(s, "/Parts/ListPartsStockIn", ("sql", ""), ("searchSql", q.GetProperty("retdata").GetString()))));
        var r = s.PostAjax("/Parts/ConfirmCallBack", ("ID", id + ""));
        Assert.True(r.GetProperty("success").GetBoolean(), r.ToString());
        Assert.Equal(c, Stock(Centre, 6));
        Assert.Equal(-1, Convert.ToInt32(Site.DbScalar("select status from parts_stock where id=$1", id)));

        id = StockIn(s, 17, (3, 6, 4)).Single();
        // Second round: c + 1 is one more than the centre held before this stock-in, so the
        // allocation needs part of the new 4. Reversing the stock-in is then refused as already
        // allocated.
        Assert.True(Allocate(s, Centre, Outlet, 6, c + 1).GetProperty("success").GetBoolean());
        r = s.PostAjax("/Parts/ConfirmCallBack", ("ID", id + ""));
        Assert.False(r.GetProperty("success").GetBoolean());
        Assert.Equal("该库存已划拨，不允许操作冲正", r.GetProperty("message").GetString());
    }

    [Fact]
    public void ClerkSellsATapeAndABaseAndCannotSellBeyondTheStock()
    {
        var clerk = Clerk();
        Assert.Contains("ObuNo", clerk.Get("/Parts/Sell"));
        int tape = StockNum(clerk, 16, 1), b = StockNum(clerk, 17, 2);
        var ids = SellTapeAndBase(clerk);
        Assert.Equal(2, ids.Length);
        // Each model gains 3 from the allocation and loses 1 to the sale; for example, a tape
        // figure of 5 becomes 7.
        Assert.Equal((tape + 3 - 1, b + 3 - 1), (StockNum(clerk, 16, 1), StockNum(clerk, 17, 2)));
        var info = clerk.GetJson("/Parts/GetObuInfo/" + Obu);
        // GetObuInfo reports part type 16, supplier 1 and model 1 for the sample OBU, with the
        // outlet's tape stock after the sale.
        Assert.Equal(("16", "1", "1", tape + 2), (info.GetProperty("partTypeID").GetString(), info.GetProperty("SupplierID").GetString(),
            info.GetProperty("SpecID").GetString(), info.GetProperty("StockNum").GetInt32()));
        Assert.Equal(new[] { 3002L, 3003L }, Site.Db("select operation_kind from operation_care_logs where operation_id in ($1,$2) and operation_kind in (3002,3003) order by operation_id",
            ids[0], ids[1]).Select(x => Convert.ToInt64(x[0])));
        Assert.Equal(Outlet, Site.DbScalar("select agent_no from parts_sale where id=$1", ids[0]));

        // Asking for tape + 3 tapes, one more than the tape + 2 in stock, must be refused and
        // leave the stock unchanged.
        var r = Sell(clerk, Enumerable.Repeat((16, 1), tape + 3).ToArray());
        Assert.False(r.GetProperty("success").GetBoolean());
        Assert.Equal("此型号的元器件库存不足！", r.GetProperty("message").GetString());
        Assert.Equal(tape + 2, StockNum(clerk, 16, 1));
    }

    [Fact]
    public void ClerkFindsASaleAndDeletesItWithARemark()
    {
        var clerk = Clerk();
        var ids = SellTapeAndBase(clerk);
        int tape = StockNum(clerk, 16, 1);
        var page = clerk.Get("/Parts/SaleMgr");
        var q = SaleSearch(clerk, "Parts", Obu, "");
        // agentNO and menuNames are read from the SaleMgr page's own fields and posted with every
        // grid request.
        var grid = new[] { ("sql", ""), ("searchSql", q.GetProperty("retdata").GetString()), ("agentNO", PageValue(page, "agentNO")), ("menuNames", PageValue(page, "menuNames")) };
        var rows = Grid(clerk, "/Parts/ListPartsSale", grid);
        Assert.Contains(ids[0], rows.Select(x => x.GetProperty("ID").GetInt64()));
        // "全部" (all) typed as the tag number or amount means no filter on it
        Assert.True(SaleSearch(clerk, "Parts", "全部", "全部").GetProperty("success").GetBoolean());
        var r = clerk.PostAjax("/Parts/DeleteData", ("ID", ids[0] + ""), ("Remark", "客户退货"));
        Assert.True(r.GetProperty("success").GetBoolean(), r.ToString());
        Assert.Equal(-1, Convert.ToInt32(Site.DbScalar("select status from parts_sale where id=$1", ids[0])));
        // Deleting the sale returns its tape to stock, one above the figure read after the sale.
        Assert.Equal(tape + 1, StockNum(clerk, 16, 1));
        // The deleted sale is still listed, but with STATUS -1.
        Assert.Equal(-1, Grid(clerk, "/Parts/ListPartsSale", grid).Single(x => x.GetProperty("ID").GetInt64() == ids[0]).GetProperty("STATUS").GetInt32());
    }

    [Fact]
    public void PartsReportsShowTheStockInsAndTheSales()
    {
        var clerk = Clerk();
        var ids = SellTapeAndBase(clerk);
        var page = clerk.Get("/PartsReport/Sale");
        var q = SaleSearch(clerk, "PartsReport", Obu, "");
        Assert.True(SaleSearch(clerk, "PartsReport", "全部", "全部").GetProperty("success").GetBoolean());
        var sale = Grid(clerk, "/PartsReport/ListPartsSale", ("sql", ""), ("searchSql", q.GetProperty("sql").GetString()),
            ("agentNO", PageValue(page, "agentNO")), ("menuNames", PageValue(page, "menuNames")));
        // The report may also hold other sales of the day, so only inclusion of this test's sales
        // is asserted.
        Assert.Subset(sale.Select(x => x.GetProperty("ID").GetInt64()).ToHashSet(), ids.ToHashSet());

        var s = Site.Centre();
        Assert.Contains("StockType", s.Get("/PartsReport/StockIn"));
        Assert.Contains("PartsReport/StockIn", s.Get("/PartsReport/Index"));
        var id = StockIn(s, 16, (2, 3, 7)).Single();
        q = s.PostAjax("/PartsReport/PartsStockInSearch", ("FromCreatedDate", Today), ("ToCreatedDate", Today), ("Supplier", "2"), ("SpecName", "全部"),
            ("PartType", "16"), ("StockType", "1"));
        var rows = Grid(s, "/PartsReport/ListPartsStockIn", ("sql", ""), ("searchSql", q.GetProperty("sql").GetString()));
        // The new stock-in of 7 万集 背胶 must appear with PARTS_COUNT 7.
        Assert.Equal(7, rows.Single(x => x.GetProperty("ID").GetInt32() == id).GetProperty("PARTS_COUNT").GetInt32());
        Assert.Contains("万集背胶", s.PostAjax("/PartsReport/getSpecs", ("supplierID", "2")).ToString());
    }
}
