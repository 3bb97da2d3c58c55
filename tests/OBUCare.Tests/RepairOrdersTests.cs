/*
 * Drives the repair-order pages over HTTP as a browser would, then checks the outcome in the
 * database, in the returned pages and in exported workbooks. Fields scrapes a page's form controls
 * into name/value pairs and Set overwrites chosen pairs in place. NewOrder and NoBaseOrder combine
 * the two to register an order through the ajax endpoints. FreeObu draws from the fixed Obus list,
 * while NewObu makes a fresh number. Col, Grid and Search read back what was stored or listed.
 * Tests that took one of the fixed Obus delete that order before they end.
 */
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using NPOI.HSSF.UserModel;

namespace OBUCare.Tests;

/// <summary>Issues 7 and 8: register, edit, view and print repair orders; list, move, delete and export them.</summary>
public class RepairOrdersTests
{
    /// <summary>
    /// FreeObu walks these in order and takes the first the server answers "success" for; when none
    /// qualifies, First throws InvalidOperationException and the calling test fails.
    /// </summary>
    static readonly string[] Obus = { "1101130100000101", "1101130100000201", "1101130200000301", "1101130200000304", "1101130300000501" };
    static Site Admin() => As("900001", "999999");

    /// <summary>What a browser submits from the page's forms: inputs (ticked boxes only, enabled ones), selects (selected or first option), textareas.</summary>
    internal static List<(string, string)> Fields(string html)
    {
        var f = new List<(string, string)>();
        // Matches each opening tag and, when a matching closing tag follows, its body; the lazy
        // body and Singleline let select and textarea bodies span lines without swallowing later
        // controls.
        foreach (Match m in Regex.Matches(html, @"<(input|select|textarea)\b([^>]*)>(?:(.*?)</\1>)?", RegexOptions.Singleline))
        {
            // Only attributes written as name="value" are read, with values HTML-decoded, so
            // disabled and checked count only in that quoted form; ToDictionary throws if one tag
            // repeats an attribute name.
            var a = Regex.Matches(m.Groups[2].Value, @"([\w-]+)=""([^""]*)""").ToDictionary(x => x.Groups[1].Value, x => WebUtility.HtmlDecode(x.Groups[2].Value));
            // Unnamed and disabled controls are skipped, as a browser leaves them out of a
            // submission.
            if (!a.TryGetValue("name", out var name) || a.ContainsKey("disabled")) continue;
            // An input with no type attribute is treated as text, so it is always submitted.
            var type = a.GetValueOrDefault("type", "text");
            if (m.Groups[1].Value == "textarea") f.Add((name, WebUtility.HtmlDecode(m.Groups[3].Value)));
            else if (m.Groups[1].Value == "select")
            {
                // Each option is paired as (its attribute text, its decoded label up to the next
                // tag).
                var opts = Regex.Matches(m.Groups[3].Value, @"<option([^>]*)>([^<]*)").Select(o => (o.Groups[1].Value, WebUtility.HtmlDecode(o.Groups[2].Value))).ToList();
                // Takes the selected option, else the first; with no options it falls to the
                // default tuple, whose attribute text is null.
                var o = opts.FirstOrDefault(x => x.Item1.Contains("selected"), opts.FirstOrDefault());
                // The ?? guards that empty-select case, where Item1 is null.
                var v = Regex.Match(o.Item1 ?? "", @"value=""([^""]*)""");
                // The option's value attribute wins over its label, as in a browser; a select with
                // no options contributes nothing.
                if (opts.Count > 0) f.Add((name, v.Success ? WebUtility.HtmlDecode(v.Groups[1].Value) : o.Item2));
            }
            else if ((type != "checkbox" && type != "radio") || a.ContainsKey("checked")) f.Add((name, a.GetValueOrDefault("value", "")));
        }
        return f;
    }

    /// <summary>Sets fields as the user would (replacing what the page held under that name).</summary>
    internal static (string, string)[] Set(List<(string, string)> f, params (string, string)[] values)
    {
        // Mutates f, so a second Set on the same list sees the first one's changes; NewOrder
        // relies on this to let callers override its defaults.
        foreach (var (k, v) in values)
        {
            // The position is taken before removal. Every removed entry sits at or after it, so it
            // stays a valid insert point. Example: [(a,1),(b,2),(a,3)] with ("a","9") gives i=0,
            // then [(b,2)], then [(a,9),(b,2)]. An unknown name is appended at the end.
            var i = f.FindIndex(x => x.Item1 == k);
            f.RemoveAll(x => x.Item1 == k);
            f.Insert(i < 0 ? f.Count : i, (k, v));
        }
        // Returns a snapshot array for posting; the list itself keeps the changes.
        return f.ToArray();
    }

    /// <summary>
    /// Each candidate costs one CheckStatus call, in list order, until one is free.
    /// </summary>
    internal static string FreeObu(Site s) => Obus.First(o => s.PostAjax("/RepairOrders/CheckStatus", ("id", o)).GetProperty("message").GetString() == "success");

    /// <summary>The NewOrder page: look the OBU up, fill the form, submit by ajax.</summary>
    internal static JsonElement NewOrder(Site s, string obu, params (string, string)[] values)
    {
        // The order form alone lacks the OBU's details; the ObuBaseInfoControl fragment supplies
        // them, so both pages' fields are posted together.
        var f = Fields(s.Get("/RepairOrders/NewOrder/"));
        f.AddRange(Fields(s.Get("/RepairOrders/ObuBaseInfoControl/" + obu)));
        // Defaults that any order needs; the caller's values are applied afterwards by the second
        // Set and so replace these.
        Set(f, ("OBU_NO", obu), ("REPORTER", "张三"), ("TEL_NO", "010-1234567"), ("MOBILE_TEL_NO", "13800000001"), ("orderFault7", "true"));
        return s.PostAjax("/RepairOrders/NewOrder", Set(f, values));
    }

    /// <summary>The NewOrderWithNoBaseInfo page with the OBU's details typed in and the supplier's first spec chosen.</summary>
    internal static long NoBaseOrder(Site s, string obu, int supplier = 1, params (string, string)[] more)
    {
        var f = Fields(s.Get("/RepairOrders/NewOrderWithNoBaseInfo"));
        // Takes the Value of the element at index 1 of the list _GetSpecs returns for the
        // supplier; a supplier with fewer than two entries makes this throw.
        var spec = s.PostAjax("/RepairOrders/_GetSpecs", ("Supplier", supplier.ToString()))[1].GetProperty("Value").GetString();
        Set(f, ("OBU_NO", obu), ("USER_NO", "11019999999999"), ("OWNER_NAME", "孙八"), ("VEHICLE_PLATE_NO", "京F67890"), ("VEHICLE_CLASS", "2"),
            ("REGISTER_DATE_UI", "2013-05-06"), ("Supplier", supplier.ToString()), ("Specs", spec), ("REPORTER", "孙八"),
            ("MOBILE_TEL_NO", "13900000008"), ("orderFault8", "true"));
        var r = s.PostAjax("/RepairOrders/NewOrderWithNoBaseInfo", Set(f, more));
        // The whole response is the assertion message, so a refusal shows the server's reason.
        Assert.True(r.GetProperty("success").GetBoolean(), r.ToString());
        return r.GetProperty("id").GetInt64();
    }

    /// <summary>
    /// Seven fixed digits plus the last nine digits of the clock's ticks give 16 digits, the same
    /// length as the Obus entries. The suffix changes every tick and repeats only after 10^9 ticks,
    /// which is 100 seconds.
    /// </summary>
    internal static string NewObu() => "1101139" + DateTime.Now.Ticks.ToString()[^9..];
    /// <summary>
    /// The column name is spliced into the SQL text, and the id goes in as parameter $1.
    /// </summary>
    internal static object Col(string col, long id) => Site.DbScalar($"select {col} from repair_orders where id = $1", id);
    /// <summary>
    /// Ids are comma-joined, e.g. 5 and 6 become strIDs "5,6".
    /// </summary>
    static JsonElement Move(Site s, string action, params long[] ids) => s.PostAjax("/RepairOrders/" + action, ("strIDs", string.Join(",", ids)));
    /// <summary>
    /// The response is ignored; this is cleanup, not a check.
    /// </summary>
    static void Delete(Site s, long id) => s.PostAjax("/RepairOrders/DeleteData", ("ID", id.ToString()), ("Remark", "测试删除"));

    // ---- issue 7 ----

    [Fact]
    public void ClerkRegistersAKnownObuWithASpareObuAndDeposit()
    {
        var s = Clerk();
        var obu = FreeObu(s);
        // The base-info fragment for a free OBU must carry a SUPPLIER_ID control before an order
        // is taken.
        Assert.Contains("name=\"SUPPLIER_ID\"", s.Get("/RepairOrders/ObuBaseInfoControl/" + obu));
        // Opting for a spare OBU brings in its number, a deposit price of 100 and today's issue
        // date.
        var r = NewOrder(s, obu, ("radisNeedSpareObu", "1"), ("SPARE_OBU_NO", "1101139900000001"), ("SPARE_OBU_PRICE", "100"), ("SPARE_OBU_ISSUE_DATE", Today));
        Assert.True(r.GetProperty("success").GetBoolean(), r.ToString());
        var id = r.GetProperty("id").GetInt64();
        Assert.Equal(Col("user_no", id), r.GetProperty("userNo").GetString());
        Assert.Equal(1, Col("status", id));
        // The order number starts with the same code the report tests pass as the Agent filter.
        Assert.StartsWith("110800010021", (string)Col("repair_order_no", id));
        Assert.Equal(1L, Site.DbScalar("select count(*) from repair_order_fault where repair_order_id = $1 and fault_type = 7", id));
        Assert.Equal(1L, Site.DbScalar("select count(*) from repair_order_tracking where repair_order_id = $1", id));
        // The 100 deposit is logged against the order's id under operation kind 3004.
        Assert.Equal(100m, Site.DbScalar("select amount from operation_care_logs where operation_id = $1 and operation_kind = 3004", id));
        // Print needs the userNO the registration returned.
        var print = s.Get($"/RepairOrders/Print/{id}?userNO={r.GetProperty("userNo").GetString()}");
        Assert.Contains((string)Col("repair_order_no", id), print);
        Assert.Contains("010-1234567", print);
        // The spare number and its price, shown to two decimals, appear together on the print.
        Assert.Contains("1101139900000001 / 100.00", print);
        Delete(s, id);
    }

    [Fact]
    public void ClerkRegistersAOnePriceRepairWithItsFees()
    {
        var s = Clerk();
        var page = s.Get("/RepairOrders/NewOrder/");
        // The fee values are read from the page's own inputs and posted back unchanged, so the
        // test holds whatever fees are configured.
        var pay = Regex.Match(page, @"name=""oneRepairPay"" value=""([^""]*)""").Groups[1].Value;
        var sup = Regex.Match(page, @"name=""oneRepairPaySup"" value=""([^""]*)""").Groups[1].Value;
        var r = NewOrder(s, FreeObu(s), ("repairTypeRBtn", "0"), ("oneRepairPay", pay), ("oneRepairPaySup", sup));
        Assert.True(r.GetProperty("success").GetBoolean(), r.ToString());
        var id = r.GetProperty("id").GetInt64();
        // Choosing repairTypeRBtn "0" stores order_type 2, where a no-base-info order stores 1.
        Assert.Equal(2, Col("order_type", id));
        // The amounts logged for the order, leaving out kinds 3002 and 3003, must add up to the
        // page's oneRepairPay.
        Assert.Equal(decimal.Parse(pay), Site.DbScalar("select sum(amount) from operation_care_logs where operation_id = $1 and operation_kind not in (3002, 3003)", id));
        Delete(s, id);
    }

    [Fact]
    public void ClerkRegistersWithoutBaseInfoAndEditsIt()
    {
        var s = Clerk();
        var id = NoBaseOrder(s, NewObu());
        Assert.Equal(1, Col("order_type", id));
        Assert.Equal("孙八", Col("owner_name", id));
        // CheckTransferUrl answers "false" for a no-base-info order and "true" for an ordinary one
        // (see ClerkEditsAnOrder).
        Assert.Equal("false", s.PostAjax("/RepairOrders/CheckTransferUrl", ("id", id.ToString())).GetProperty("message").GetString());
        // The same page, given an id, renders the filled edit form.
        var f = Fields(s.Get("/RepairOrders/NewOrderWithNoBaseInfo/" + id));
        // Switching supplier needs a spec from the new supplier's list, so _GetSpecs is asked
        // again for supplier 2.
        var page = s.PostForm("/RepairOrders/EditNewOrderWithNoBaseInfo", Set(f, ("REPORTER", "孙九"), ("Supplier", "2"),
            ("Specs", s.PostAjax("/RepairOrders/_GetSpecs", ("Supplier", "2"))[1].GetProperty("Value").GetString())));
        // Success is read from the returned page text, not from JSON.
        Assert.Contains("修改成功", page);
        Assert.Equal("孙九", Col("reporter", id));
        Assert.Equal(2, Col("supplier_id", id));
        // an issued OBU whose vehicle the card system lacks has no base info: the page is told so
        var obu = NewObu();
        // An issue row is written straight into the database with no matching vehicle record, and
        // the fragment then answers the bare text "false".
        Site.Db("insert into obu_issue (obu_no, user_no, vehicle_plate_no, registe_date, obu_state) values ($1, '11019999999999', '京F00000', '2013-05-06', 3)", obu);
        Assert.Equal("false", s.Get("/RepairOrders/ObuBaseInfoControl/" + obu));
    }

    [Fact]
    public void ClerkEditsAnOrder()
    {
        var s = Clerk();
        var r = NewOrder(s, FreeObu(s));
        var id = r.GetProperty("id").GetInt64();
        Assert.Equal("true", s.PostAjax("/RepairOrders/CheckTransferUrl", ("id", id.ToString())).GetProperty("message").GetString());
        var f = Fields(s.Get("/RepairOrders/EditOrder/" + id));
        // The edit form comes back with the stored fault ticked.
        Assert.Contains(("orderFault7", "true"), f);
        Assert.Contains("name=\"SUPPLIER_ID\"", s.Get("/RepairOrders/ObuBaseInfoControlEdit/" + Col("obu_no", id)));
        // Only the leading dd/dd/yyyy shape of the returned date is checked.
        Assert.Matches(@"^\d\d/\d\d/\d{4}", s.Get($"/RepairOrders/GetLifeDate?obuNo={Col("obu_no", id)}&reDate=2012-03-15"));
        // Unticking 7 and ticking 9 must leave fault type 9 stored for the order.
        var page = s.PostForm("/RepairOrders/EditOrder", Set(f, ("REPORTER", "李四"), ("MOBILE_TEL_NO", "13700000002"), ("orderFault7", "false"), ("orderFault9", "true")));
        // A saved edit answers with a script that redirects to the list page.
        Assert.Contains("location.href='/RepairOrders/List/'", page);
        Assert.Equal("李四", Col("reporter", id));
        Assert.Equal(9, Site.DbScalar("select fault_type from repair_order_fault where repair_order_id = $1", id));
        Delete(s, id);
    }

    [Fact]
    public void OrderShowsInDetailsAndPreview()
    {
        var s = Clerk();
        var id = NoBaseOrder(s, NewObu());
        var no = (string)Col("repair_order_no", id);
        var details = s.Get("/RepairOrders/RepairOrderDetails/" + id);
        Assert.Contains(no, details);
        // A freshly registered no-base-info order shows this status text on its details page.
        Assert.Contains("待退回维修中心", details);
        var preview = s.Get("/RepairOrders/PreviewOrder/" + id);
        Assert.Contains(no, preview);
        Assert.Contains("13900000008", preview);
    }

    [Fact]
    public void AnObuWithAnOpenOrderIsRefused()
    {
        var s = Clerk();
        var obu = NewObu();
        NoBaseOrder(s, obu);
        // Once an OBU has an open order, CheckStatus says "repaired" instead of "success", so
        // FreeObu would skip it.
        Assert.Equal("repaired", s.PostAjax("/RepairOrders/CheckStatus", ("id", obu)).GetProperty("message").GetString());
        Assert.Equal("False", s.PostForm("/RepairOrders/checkExitObuRepair", ("obu_no", obu)));
        // Only OBU_NO is set; the duplicate check refuses the form before the other fields matter.
        var r = s.PostAjax("/RepairOrders/NewOrderWithNoBaseInfo", Set(Fields(s.Get("/RepairOrders/NewOrderWithNoBaseInfo")), ("OBU_NO", obu)));
        Assert.False(r.GetProperty("success").GetBoolean());
        Assert.Equal("该标签号已有维修单信息，流程未结束，不允许再次录入！", r.GetProperty("message").GetString());
    }

    [Fact]
    public void LandingAndScaffoldPagesOpen()
    {
        var s = Clerk();
        var id = NoBaseOrder(s, NewObu());
        var obu = NewObu();
        // The generic Create action stores a row for a new OBU with the given creator fields.
        s.PostForm("/RepairOrders/Create", Set(Fields(s.Get("/RepairOrders/Create")), ("OBU_NO", obu), ("CREATED_BY", "100001"), ("MODIFY_BY", "100001")));
        Assert.Equal(1L, Site.DbScalar("select count(*) from repair_orders where obu_no = $1", obu));
        // The Delete confirmation page shows the plate that NoBaseOrder typed in.
        Assert.Contains("京F67890", s.Get("/RepairOrders/Delete/" + id));
        var f = Fields(s.Get("/RepairOrders/Edit/" + id));
        s.PostForm("/RepairOrders/Edit/" + id, Set(f, ("REPAIRED_COMMENT", "scaffold")));
        Assert.Equal("scaffold", Col("repaired_comment", id));
    }

    // ---- issue 8 ----

    static (string sql, string menu, string agent) ListPage(Site s, string path = "/RepairOrders/List/")
    {
        var page = s.Get(path);
        // The list page embeds its base query in a hidden input with id "sql", HTML-encoded, so it
        // is decoded before being posted back.
        return (WebUtility.HtmlDecode(Regex.Match(page, @"id=""sql"" value=""([^""]*)""").Groups[1].Value), PageValue(page, "menuNames"), PageValue(page, "agentNO"));
    }

    static long[] Grid(Site s, string searchSql, string path = "/RepairOrders/List/")
    {
        var (sql, menu, agent) = ListPage(s, path);
        // Posts the page's own grid parameters plus a search clause and returns only the ID of
        // each row.
        return Site.Grid(s, "/RepairOrders/ListSqlItems", ("sql", sql), ("searchSql", searchSql), ("agentNO", agent), ("menuNames", menu))
            .Select(x => x.GetProperty("ID").GetInt64()).ToArray();
    }

    /// <summary>The page's search form posted (with values) to its search action; returns the grid parameters the page sends.</summary>
    internal static (string agent, string menu, string sql) Search(Site s, string page, string action, params (string, string)[] values)
    {
        var html = s.Get(page);
        // Only the search form's controls are scraped, so fields of other forms on the page do not
        // leak into the search.
        var form = Regex.Match(html, @"<form id=""search"">.*?</form>", RegexOptions.Singleline).Value;
        // Set replaces the form's values by name; the action answers with the SQL clause that Grid
        // then posts as searchSql.
        var r = s.PostAjax(action, Set(Fields(form), values));
        Assert.True(r.GetProperty("success").GetBoolean(), r.ToString());
        return (PageValue(html, "agentNO"), PageValue(html, "menuNames"), r.GetProperty("sql").GetString());
    }

    static string Search(Site s, params (string, string)[] values) => Search(s, "/RepairOrders/List/", "/RepairOrders/Search", values).sql;

    [Fact]
    public void OrdersAreFoundByObuNumberAndDate()
    {
        var clerk = Clerk();
        var obu = NewObu();
        var id = NoBaseOrder(clerk, obu);
        // Registered under another agent, so the visibility checks below have an order the clerk
        // must not see.
        var other = NoBaseOrder(Admin(), NewObu(), 1, ("Agent", "110800020003"));
        Assert.Equal("110800020003", Col("agent_no", other));
        var centre = Centre();
        // An OBU number search yields exactly the one order.
        Assert.Equal(new[] { id }, Grid(centre, Search(centre, ("ObuNO", obu))));
        Assert.Contains(id, Grid(centre, Search(centre, ("FromCreatedDate", Today), ("ToCreatedDate", Today))));
        // A date range far in the past excludes today's order.
        Assert.DoesNotContain(id, Grid(centre, Search(centre, ("FromCreatedDate", "2000-01-01"), ("ToCreatedDate", "2000-01-02"))));
        // The repair centre sees orders of both agents, while the clerk sees only its own.
        Assert.Contains(other, Grid(centre, ""));
        Assert.Contains(id, Grid(clerk, ""));
        Assert.DoesNotContain(other, Grid(clerk, ""));
        // The site from As("100002", ...) is not shown the clerk's order.
        Assert.DoesNotContain(id, Grid(As("100002", "111111"), ""));
        // ListItems/1 pages directly; a size of 500 makes the order likely to fall on page one.
        var one = centre.PostAjax("/RepairOrders/ListItems/1", ("page", "1"), ("size", "500"));
        Assert.Contains(one.GetProperty("data").EnumerateArray(), x => x.GetProperty("ID").GetInt64() == id);
        Assert.Contains(id, Grid(centre, "", "/RepairOrders/List/1"));
    }

    [Fact]
    public void RepairCentreMovesOrdersThroughTheWorkflow()
    {
        var clerk = Clerk();
        long a = NoBaseOrder(clerk, NewObu()), b = NoBaseOrder(clerk, NewObu());
        var s = Centre();
        // Counts tracking rows, so each workflow step can be checked to add exactly one.
        int Tracks(long id) => Convert.ToInt32(Site.DbScalar("select count(*) from repair_order_tracking where repair_order_id = $1", id));
        // Both orders go through these actions in this order, and after each step both must carry
        // the paired status.
        foreach (var (action, status) in new[] { ("ConfirmWhetherToRepair", 6), ("InformeSupplierToRepair", 8), ("InformeCustomerToGetBack", 12),
            ("InformeWithoutCustomerToGetBack", 16), ("ConnectionWithoutCustomer", 15), ("CloseRepariOrder", 13) })
        {
            var n = Tracks(a);
            var r = action == "ConfirmWhetherToRepair"
                ? s.PostAjax("/RepairOrders/ConfirmWhetherToRepair", ("strIDs", $"{a},{b}"), ("repair", "1")) : Move(s, action, a, b);
            Assert.True(r.GetProperty("success").GetBoolean(), action + r);
            Assert.Equal(status, Col("status", a));
            Assert.Equal(status, Col("status", b));
            Assert.Equal(n + 1, Tracks(a));
            if (action == "ConnectionWithoutCustomer")
                Assert.Contains("以下维修单在24小时以内无法提交", Move(s, action, a).GetProperty("message").GetString());
        }
        // The whole run ends with confirm_repaired set to 1.
        Assert.Equal(1, Col("confirm_repaired", a));
    }

    [Fact]
    public void ClerkDeletesAnOrderButNotOneHandedToTheRepairGroup()
    {
        var s = Clerk();
        long a = NoBaseOrder(s, NewObu()), b = NoBaseOrder(s, NewObu()), c = NoBaseOrder(s, NewObu());
        var r = s.PostAjax("/RepairOrders/DeleteData", ("ID", a.ToString()), ("Remark", "登记错误"));
        Assert.True(r.GetProperty("success").GetBoolean(), r.ToString());
        // Deletion only sets status to -1; the row stays but drops out of the list.
        Assert.Equal(-1, Col("status", a));
        Assert.DoesNotContain(a, Grid(s, ""));
        // After b is handed on to the supplier, the clerk can no longer delete it, and the refusal
        // arrives under "msg", not "message".
        Move(Centre(), "InformeSupplierToRepair", b);
        r = s.PostAjax("/RepairOrders/DeleteData", ("ID", b.ToString()), ("Remark", "x"));
        Assert.False(r.GetProperty("success").GetBoolean());
        Assert.Equal("该标签已退回维修组，不允许删除", r.GetProperty("msg").GetString());
        // The generic Delete action, posted for b, answers with grid data that still includes c
        // and sets b's repair_type to -1.
        var g = s.PostAjax("/RepairOrders/Delete/" + b);
        Assert.Contains(g.GetProperty("data").EnumerateArray(), x => x.GetProperty("ID").GetInt64() == c);
        Assert.Equal(-1, Col("repair_type", b));
    }

    /// <summary>The .xls at path, sent as a file whose name holds name.</summary>
    internal static HSSFWorkbook Xls(Site s, string path, string name)
    {
        var r = s.Send(HttpMethod.Get, path);
        var x = Site.Xls(r);
        // Both sides are lower-cased so the hex escapes of the non-ASCII name match whatever case
        // the server used; a missing header becomes "" and fails the check.
        Assert.Contains(Uri.EscapeDataString(name).ToLower(), r.Content.Headers.ContentDisposition?.ToString().ToLower() ?? "");
        return x;
    }

    [Fact]
    public void SelectedOrdersAreExportedAndReturnSheetNeedsOneSupplier()
    {
        var s = Clerk();
        long a = NoBaseOrder(s, NewObu()), b = NoBaseOrder(s, NewObu()), c = NoBaseOrder(s, NewObu(), 2);
        // Rows 2 and 3, column 1 hold the two order numbers, in either order.
        var list = Xls(s, $"/Import/ExportOrderList?strIDs={a},{c}", "维修单列表.xls").GetSheetAt(0);
        var nos = new[] { list.GetRow(2).GetCell(1).StringCellValue, list.GetRow(3).GetCell(1).StringCellValue };
        Assert.Contains((string)Col("repair_order_no", a), nos);
        Assert.Contains((string)Col("repair_order_no", c), nos);
        // a and b both use NoBaseOrder's default supplier 1, so they pass the same-supplier check.
        Assert.True(s.PostAjax("/Import/CheckSameSuppliers", ("strIDs", $"{a},{b}")).GetProperty("Success").GetBoolean());
        var sheet = Xls(s, $"/Import/Export?strIDs={a},{b}", "返厂信息").GetSheetAt(0);
        // Row 3 column 3 holds that heading, row 1 column 1 the supplier's short name, and row 4
        // column 2 one of the orders' OBU numbers.
        Assert.Equal("外壳", sheet.GetRow(3).GetCell(3).StringCellValue);
        Assert.Equal(Site.DbScalar("select shortname from suppliers where id = 1"), sheet.GetRow(1).GetCell(1).StringCellValue);
        Assert.Contains(sheet.GetRow(4).GetCell(2).StringCellValue, new[] { (string)Col("obu_no", a), (string)Col("obu_no", b) });
        // a (supplier 1) and c (supplier 2) are refused together.
        var r = s.PostAjax("/Import/CheckSameSuppliers", ("strIDs", $"{a},{c}"));
        Assert.False(r.GetProperty("Success").GetBoolean());
        Assert.Equal("请选同一厂商的的标签", r.GetProperty("ErrorMessage").GetString());
    }

    [Fact]
    public void HandOverNeedsOrdersOfOneStatus()
    {
        var s = Clerk();
        long a = NoBaseOrder(s, NewObu()), b = NoBaseOrder(s, NewObu());
        // Each entry is written as "{id}-1*110800010021"; the list is their comma-joined form.
        string T(long id) => $"{id}-1*110800010021";
        Assert.True(s.PostAjax("/RepairOrders/checkChangeValid", ("TransferType", "1"), ("strIDs", $"{T(a)},{T(b)}")).GetProperty("success").GetBoolean());
        Move(Centre(), "InformeSupplierToRepair", b);
        // Once b has moved on, the pair no longer share a status and the hand-over check refuses
        // them.
        var r = s.PostAjax("/RepairOrders/checkChangeValid", ("TransferType", "1"), ("strIDs", $"{T(a)},{T(b)}"));
        Assert.False(r.GetProperty("success").GetBoolean());
        Assert.Equal("所选中的维修单状态不一致，请重新选择！", r.GetProperty("message").GetString());
    }
}
