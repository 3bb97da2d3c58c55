/*
 * Walks repair orders through every transfer-bill direction with clerk and centre sessions. After
 * each step it checks the bill and order rows in the database and the exported sheet. Direct posts
 * the validity check and the plain creation form, then reads the bill back through Bill, which
 * takes the highest bill id linked to an order. Rows and the grid calls read bills with the
 * agentNO scraped from the session's own Index page, and Print opens the first sheet of the
 * exported xls. Each bill moves its orders one status step on, so the steps must run in the order
 * shown.
 */
using System.Text.RegularExpressions;
using static OBUCare.Tests.RepairOrdersTests;

namespace OBUCare.Tests;

/// <summary>Issue 10: hand orders over with transfer bills (direct and with preview), find, confirm, void and print them.</summary>
public class TransferTests
{
    /// <summary>
    /// This is the agent number of the clerk's outlet, and a type 1 bill records it as
    /// transfer_from.
    /// </summary>
    const string Outlet = "110800010021";
    /// <summary>
    /// An order lands on one bill per leg of its journey, so max returns the bill it was put on
    /// most recently.
    /// </summary>
    internal static long Bill(long order) => Convert.ToInt64(Site.DbScalar("select max(transafer_bill_id) from transfer_bill_detail where repair_order_id = $1", order));
    /// <summary>
    /// Reads one column of a bill by its id, such as its status, number or remark.
    /// </summary>
    static object BillCol(string col, long bill) => Site.DbScalar($"select {col} from transfer_bills where id = $1", bill);
    /// <summary>
    /// Builds strIDs as id-supplier*agent for each order, joined by commas. For example, order 5
    /// with supplier 2 and agent 110800010021 becomes "5-2*110800010021".
    /// </summary>
    static string Items(params long[] ids) => string.Join(",", ids.Select(id => $"{id}-{Col("supplier_id", id)}*{Col("agent_no", id)}"));

    /// <summary>The order list's direct hand-over: checkChangeValid, then the plain post of CreateTransfer; answers the new bill.</summary>
    internal static long Direct(Site s, string type, params long[] ids)
    {
        // checkChangeValid must accept the orders before CreateTransfer is posted, and both posts
        // get the same strIDs.
        Assert.True(s.PostAjax("/RepairOrders/checkChangeValid", ("TransferType", type), ("strIDs", Items(ids))).GetProperty("success").GetBoolean());
        var page = s.PostForm("/Transfer/CreateTransfer", ("TransferType", type), ("strIDs", Items(ids)));
        Assert.Contains("生成交接单成功", page);
        // The plain post answers with a script redirect to the Index page rather than JSON, so
        // success is read from the page text.
        Assert.Contains("window.location='/Transfer/Index/'", page);
        // All the given orders go on the new bill, so the first order's latest bill is the one
        // just made.
        return Bill(ids[0]);
    }

    /// <summary>The agentNO the Transfer/Index page of this user posts.</summary>
    static string AgentNo(Site s) => Regex.Match(s.Get("/Transfer/Index/"), @"name=""agentNO"" value=""([^""]*)""").Groups[1].Value;

    /// <summary>
    /// The empty sql combined with a searchSql fragment, taken from Search or left empty for no
    /// filter, lists as JSON rows the bills visible to the session's agent.
    /// </summary>
    static System.Text.Json.JsonElement[] Rows(Site s, string searchSql) =>
        Grid(s, "/Transfer/ListTransferBillSqlItems", ("sql", ""), ("searchSql", searchSql), ("AgentNo", AgentNo(s)));

    /// <summary>
    /// Export answers with the file 交接单.xls, and only its first sheet is read.
    /// </summary>
    static NPOI.SS.UserModel.ISheet Print(Site s, long bill) => Xls(s, "/Transfer/Export?exportID=" + bill, "交接单.xls").GetSheetAt(0);

    [Fact]
    public void OrdersGoRoundTheWholeWayAndEachBillPrints()
    {
        var clerk = Clerk();
        long a = NoBaseOrder(clerk, NewObu()), b = NoBaseOrder(clerk, NewObu());
        // 1: outlet -> repair group, direct, one bill
        var b1 = Direct(clerk, "1", a, b);
        Assert.Equal(b1, Bill(b));
        Assert.Equal(0, BillCol("status", b1));
        Assert.Equal(Outlet, BillCol("transfer_from", b1));
        Assert.Equal(2, Col("status", a));
        var no1 = (string)BillCol("transfer_bill_no", b1);
        // On this sheet, row 1 holds the direction title, row 2 cell 3 holds the bill number, and
        // row 5 cell 1 holds the number of one of the two orders.
        var sheet = Print(clerk, b1);
        Assert.Equal("电子标签维修维护交接单(营业厅->维修组)", sheet.GetRow(1).GetCell(0).StringCellValue);
        Assert.Equal(no1, sheet.GetRow(2).GetCell(3).StringCellValue);
        Assert.Contains(sheet.GetRow(5).GetCell(1).StringCellValue, new[] { (string)Col("repair_order_no", a), (string)Col("repair_order_no", b) });
        // the repair centre confirms receipt from the preview
        var centre = Centre();
        var agent = AgentNo(centre);
        var row = Rows(centre, "").First(r => r.GetProperty("ID").GetInt64() == b1);
        // The centre's grid row for the unconfirmed bill has ConfirmShowTime set to inline.
        Assert.Equal("inline", row.GetProperty("ConfirmShowTime").GetString());
        Assert.Contains(no1, centre.Get($"/Transfer/ConfirmReceivedPreview/{b1}?agentNo={agent}"));
        Assert.Equal(2, centre.PostAjax($"/Transfer/ListTransferBillDetails/{b1}", ("page", "1"), ("size", "1000")).GetProperty("total").GetInt32());
        // Confirming sets the bill to status 1 and moves the orders from status 2 to 3.
        Assert.True(centre.PostAjax($"/Transfer/ConfirmReceived/{b1}").GetProperty("success").GetBoolean());
        Assert.Equal(1, BillCol("status", b1));
        Assert.Equal(3, Col("status", b));
        // 2: repair group -> supplier with the preview page, a remark per order
        var page = centre.PostForm("/Transfer/PrepareTransfer", ("strIDs", $"{a},{b}"), ("TransferType", "2"));
        Assert.Contains("ListPrepareTransferBillDetails", page);
        Assert.Equal(2, centre.PostAjax($"/Transfer/ListPrepareTransferBillDetails?strIDs={a},{b}", ("page", "1"), ("size", "1000")).GetProperty("total").GetInt32());
        var r = centre.PostAjax("/Transfer/TransferConfirmed", ("strIDs", $"{a},{b}"), ("TransferType", "2"), ("TRANSFER_DATE", Today),
            ("SEND_DATE", Today), ($"remark{a}", "外壳破损"), ($"remark{b}", ""));
        Assert.True(r.GetProperty("success").GetBoolean(), r.ToString());
        var b2 = Bill(a);
        // The JSON html carries the new bill number and its export link. The remark posted for
        // order a is stored on its detail row, and the empty remark for order b is accepted.
        Assert.Contains((string)BillCol("transfer_bill_no", b2), r.GetProperty("html").GetString());
        Assert.Contains("/Transfer/Export?exportID=" + b2, r.GetProperty("html").GetString());
        Assert.Equal("外壳破损", Site.DbScalar("select remark from transfer_bill_detail where transafer_bill_id = $1 and repair_order_id = $2", b2, a));
        Assert.Equal(4, Col("status", a));
        Assert.Equal((string)BillCol("transfer_bill_no", b2), Print(centre, b2).GetRow(2).GetCell(3).StringCellValue);
        // 3: supplier -> repair group; 4: repair group -> outlet, which the outlet confirms by the link
        var b3 = Direct(centre, "3", a, b);
        Assert.Equal(9, Col("status", b));
        // On a type 3 sheet the bill number sits in row 1, cell 3, rather than row 2.
        Assert.Equal((string)BillCol("transfer_bill_no", b3), Print(centre, b3).GetRow(1).GetCell(3).StringCellValue);
        var b4 = Direct(centre, "4", a, b);
        Assert.Equal(10, Col("status", a));
        Assert.Equal("电子标签维修维护交接单(维修组->营业厅)", Print(centre, b4).GetRow(1).GetCell(0).StringCellValue);
        // Type 4 returns the orders to the outlet, so the clerk's grid now shows the bill as
        // confirmable. A GET on ConfirmReceivedNew confirms it, setting the bill to status 1 and
        // order b to 11.
        Assert.Equal("inline", Rows(clerk, "").First(x => x.GetProperty("ID").GetInt64() == b4).GetProperty("ConfirmShowTime").GetString());
        Assert.Contains("接收成功", clerk.Get($"/Transfer/ConfirmReceivedNew/{b4}"));
        Assert.Equal(1, BillCol("status", b4));
        Assert.Equal(11, Col("status", b));
    }

    [Fact]
    public void BillsAreFoundByTypeAndDate()
    {
        var clerk = Clerk();
        var bill = Direct(clerk, "1", NoBaseOrder(clerk, NewObu()));
        var centre = Centre();
        // Search answers with newSql, a filter fragment that Rows passes on as searchSql. Today's
        // unconfirmed type 1 bills for every supplier and agent must include the new bill.
        var r = centre.PostAjax("/Transfer/Search", ("FromCreatedDate", Today), ("ToCreatedDate", Today), ("Supplier", "全部"), ("TRANSFER_TYPE", "1"),
            ("AgentType", "全部"), ("Agent", "全部"), ("TransferBillStatus", "0"), ("agentNO", AgentNo(centre)));
        Assert.True(r.GetProperty("success").GetBoolean(), r.ToString());
        Assert.Contains(Rows(centre, r.GetProperty("newSql").GetString()), x => x.GetProperty("ID").GetInt64() == bill);
        // When only TRANSFER_TYPE 2 and an empty agentNO are posted, the fragment must leave the
        // type 1 bill out.
        r = centre.PostAjax("/Transfer/Search", ("TRANSFER_TYPE", "2"), ("agentNO", ""));
        Assert.DoesNotContain(Rows(centre, r.GetProperty("newSql").GetString()), x => x.GetProperty("ID").GetInt64() == bill);
        Assert.Contains("/Transfer/Index/", clerk.Get("/Transfer/ParentPage"));
        // Listed takes the sql hidden field from the List page of a type and runs the grid with
        // it. List/1 must show the bill and List/2 must not.
        bool Listed(string type) => Grid(clerk, "/Transfer/ListTransferBillSqlItems", ("sql", Regex.Match(clerk.Get("/Transfer/List/" + type),
            @"id=""sql"" value=""([^""]*)""").Groups[1].Value), ("searchSql", ""), ("AgentNo", AgentNo(clerk))).Any(x => x.GetProperty("ID").GetInt64() == bill);
        Assert.True(Listed("1"));
        Assert.False(Listed("2"));
    }

    [Fact]
    public void AVoidedBillPutsItsOrdersBackAndAConfirmedOneIsRefused()
    {
        var clerk = Clerk();
        long a = NoBaseOrder(clerk, NewObu()), b = NoBaseOrder(clerk, NewObu());
        var b1 = Direct(clerk, "1", a);
        // The outlet voids its own unconfirmed bill. This sets status -1, stores the remark in
        // deleteremark and puts order a back to status 1.
        var r = clerk.PostAjax("/Transfer/deleteTranfer", ("ID", b1.ToString()), ("agentNO", AgentNo(clerk)), ("Remark", "交错了"));
        Assert.True(r.GetProperty("success").GetBoolean(), r.ToString());
        Assert.Equal(-1, BillCol("status", b1));
        Assert.Equal("交错了", BillCol("deleteremark", b1));
        Assert.Equal(1, Col("status", a));
        var b2 = Direct(clerk, "1", b);
        Assert.True(Centre().PostAjax($"/Transfer/ConfirmReceived/{b2}").GetProperty("success").GetBoolean());
        // Once the centre has confirmed b2, the outlet's void is refused with the message below
        // and order b stays at status 3.
        r = clerk.PostAjax("/Transfer/deleteTranfer", ("ID", b2.ToString()), ("agentNO", AgentNo(clerk)), ("Remark", "x"));
        Assert.Equal("该交接单已确认或交接单方向不涉及本营业厅，无操作权限", r.GetProperty("msg").GetString());
        Assert.Equal(3, Col("status", b));
        var centre = Centre();
        // After order b is put on a type 2 bill and moves to status 4, even the centre is refused
        // when it tries to void b2.
        Direct(centre, "2", b);
        r = centre.PostAjax("/Transfer/deleteTranfer", ("ID", b2.ToString()), ("agentNO", AgentNo(centre)), ("Remark", "x"));
        Assert.Equal("该交接单有维修单已经进入下一流程，不允许作废", r.GetProperty("msg").GetString());
        Assert.Equal(4, Col("status", b));
    }
}
