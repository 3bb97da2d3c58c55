/*
 * Drives the transaction pages end to end through Site sessions and checks the database rows they
 * leave. DepositOrder builds the order that every test starts from. Settle then puts the order's
 * business on a serial, and that serial is invoiced and printed; in the last test the OBU is
 * handed back and the remaining fees are settled. Settle scrapes the serial page's form, so its
 * post carries whatever log ids that page lists. SerialOf reads back which serial a given log of
 * the order landed on. Each test makes its own customer number, so the tests share the database
 * but not their rows.
 */
using System.Text.Json;

namespace OBUCare.Tests;

/// <summary>Issue 11: settle a customer's business on a serial, invoice and print it; hand the repaired OBU back.</summary>
public class TransactionTests
{
    /// <summary>A new customer's order with a spare-OBU deposit, registered on the NewOrderWithNoBaseInfo page; returns (order id, customer).</summary>
    internal static (long id, string user) DepositOrder(Site s)
    {
        // The customer number is 1109 plus the last ten digits of the current tick count, fourteen
        // characters in all, so each run gets its own customer.
        var user = "1109" + DateTime.Now.Ticks.ToString()[^10..];
        var id = RepairOrdersTests.NoBaseOrder(s, RepairOrdersTests.NewObu(), 1, ("USER_NO", user), ("OWNER_NAME", "周九"), ("MOBILE_TEL_NO", "13900000009"),
            ("radisNeedSpareObu", "1"), ("SPARE_OBU_NO", "1101139900000002"), ("SPARE_OBU_PRICE", "100"), ("SPARE_OBU_ISSUE_DATE_UI", Today));
        // Reading user_no back from the order shows that the registration page stored the posted
        // customer number.
        Assert.Equal(user, RepairOrdersTests.Col("user_no", id));
        return (id, user);
    }

    /// <summary>The customer's serial page submitted with every listed log ticked and the given fields (funds[i].FUND_FROM/AMOUNT).</summary>
    internal static JsonElement Settle(Site s, string user, params (string, string)[] values) =>
        s.PostAjax("/Transaction/NewSerial", RepairOrdersTests.Set(RepairOrdersTests.Fields(s.Get("/Transaction/Index/?orderUserNo=" + user)), values));

    /// <summary>The serial's print page form posted with the invoice fields (type 1 国税, 2 地税).</summary>
    internal static JsonElement Invoice(Site s, long serial, string no, string amount, string type = "1") =>
        s.PostAjax("/Transaction/NewInvoice", RepairOrdersTests.Set(RepairOrdersTests.Fields(s.Get("/Transaction/Print/" + serial)),
            ("INVOICE_TYPE", type), ("INVOICE_NO", no), ("AMOUNT", amount)));

    /// <summary>
    /// Follows the order's log of the given kind through print_detail to its serial. The cast to
    /// long expects exactly that one value, so this throws when the log is not on a serial.
    /// </summary>
    static long SerialOf(long orderId, int kind) => (long)Site.DbScalar("select pd.serial_id from print_detail pd join operation_care_logs l on l.id = pd.log_id " +
        "where l.operation_id = $1 and l.operation_kind = $2", orderId, kind);

    [Fact]
    public void DepositIsSettledOnASerialPaidInTwoWays()
    {
        var s = Clerk();
        var (id, user) = DepositOrder(s);
        Assert.Contains("收取备用标签押金", s.Get("/Transaction/Index/?orderUserNo=" + user));
        // Two fund lines, 60 from source 0 and 40 from source 3, together make up the 100 deposit,
        // so one serial has to accept a split payment.
        var r = Settle(s, user, ("funds[0].FUND_FROM", "0"), ("funds[0].AMOUNT", "60"), ("funds[1].FUND_FROM", "3"), ("funds[1].AMOUNT", "40"));
        Assert.True(r.GetProperty("success").GetBoolean(), r.ToString());
        var serial = r.GetProperty("id").GetInt64();
        Assert.Equal(serial, SerialOf(id, 3004));
        // The serial id is the print_log row id. That row must carry the customer and status 1,
        // and its serial_no is the text the response returns as message.
        Assert.Equal(new object[] { user, 1, r.GetProperty("message").GetString() }, Site.Db("select user_no, status, serial_no from print_log where id = $1", serial)[0]);
        // string_agg ordered by fund_from gives "0:60.00 3:40.00". This shows that both fund_info
        // rows are linked to this serial, with their amounts stored to two decimals.
        Assert.Equal("0:60.00 3:40.00", Site.DbScalar("select string_agg(f.fund_from || ':' || f.amount, ' ' order by f.fund_from) from fund_detail d " +
            "join fund_info f on f.id = d.fund_id where d.serial_id = $1", serial));
    }

    [Fact]
    public void ASecondSerialForTheSameLogIsRefused()
    {
        var s = Clerk();
        var (id, user) = DepositOrder(s);
        // The log id is read straight from the database, so both posts below name the same log
        // without scraping the page.
        var log = Site.DbScalar("select id from operation_care_logs where operation_id = $1 and operation_kind = 3004", id).ToString();
        Assert.True(s.PostAjax("/Transaction/NewSerial", ("logIDs", log), ("USER_NO", user), ("funds[0].FUND_FROM", "0"), ("funds[0].AMOUNT", "100")).GetProperty("success").GetBoolean());
        // This post is the same as the first one. The refusal message has to name the serial that
        // already holds the log, and print_log must still have only one row for the customer.
        var r = s.PostAjax("/Transaction/NewSerial", ("logIDs", log), ("USER_NO", user), ("funds[0].FUND_FROM", "0"), ("funds[0].AMOUNT", "100"));
        Assert.False(r.GetProperty("success").GetBoolean());
        Assert.Contains((string)Site.DbScalar("select serial_no from print_log where user_no = $1", user), r.GetProperty("message").GetString());
        Assert.Equal(1L, Site.DbScalar("select count(*) from print_log where user_no = $1", user));
    }

    [Fact]
    public void SerialIsInvoicedAndPrinted()
    {
        var s = Clerk();
        var (id, user) = DepositOrder(s);
        // A single fund line pays the full 100 from source 3, and the invoice below is for the
        // same 100.
        var serial = Settle(s, user, ("funds[0].FUND_FROM", "3"), ("funds[0].AMOUNT", "100")).GetProperty("id").GetInt64();
        // A tick-based invoice number lets the lookup by invoice_no find only this test's invoice.
        var no = "FP" + DateTime.Now.Ticks;
        Assert.True(Invoice(s, serial, no, "100").GetProperty("success").GetBoolean());
        // Expects invoice type 1 from the default argument, the amount as decimal 100, created_by
        // "100001" for the clerk session, and a link to this serial through invoice_detail.
        Assert.Equal(new object[] { 1, 100m, "100001", serial }, Site.Db("select i.invoice_type, i.amount, i.created_by, d.serial_id from invoice_info i " +
            "join invoice_detail d on d.invoice_id = i.id where i.invoice_no = $1", no)[0]);
        var page = s.Get("/Transaction/Print/" + serial);
        // The print page must show the serial number, the customer, the deposit text, POS, the
        // invoice number and the amount with two decimals.
        foreach (var text in new[] { (string)Site.DbScalar("select serial_no from print_log where id = $1", serial), user, "收取押金", "POS", no, "100.00" })
            Assert.Contains(text, page);
    }

    [Fact]
    public void DailySearchWarnsOfBusinessNotYetOnASerial()
    {
        var s = Clerk();
        DepositOrder(s);
        (string, string) F(string k, string v) => (k, v);
        // Agent 110800010021 is the outlet the clerk's orders are made under, and its day now
        // holds a deposit that is not on any serial, so a warning is expected. The second search
        // uses another agent and expects an empty msg.
        var r = s.PostAjax("/Report/DailySearch", F("FromCreatedDate", Today), F("ToCreatedDate", Today), F("Agent", "110800010021"), F("Operator", "全部"), F("txtOperator", ""));
        Assert.Equal("今日还有未提交流水的维修业务", r.GetProperty("msg").GetString());
        r = s.PostAjax("/Report/DailySearch", F("FromCreatedDate", Today), F("ToCreatedDate", Today), F("Agent", "110900010001"), F("Operator", "全部"), F("txtOperator", ""));
        Assert.Equal("", r.GetProperty("msg").GetString());
    }

    [Fact]
    public void RepairedObuIsHandedBackAndItsFeesSettled()
    {
        var s = Clerk();
        var (id, user) = DepositOrder(s);
        // The deposit is settled first. The centre session then runs the three repair steps, which
        // must leave the order at status 12 before the hand-back.
        Settle(s, user, ("funds[0].FUND_FROM", "0"), ("funds[0].AMOUNT", "100"));
        var centre = Centre();
        centre.PostAjax("/RepairOrders/ConfirmWhetherToRepair", ("strIDs", id.ToString()), ("repair", "1"));
        centre.PostAjax("/RepairOrders/InformeSupplierToRepair", ("strIDs", id.ToString()));
        centre.PostAjax("/RepairOrders/InformeCustomerToGetBack", ("strIDs", id.ToString()));
        Assert.Equal(12, Site.DbScalar("select status from repair_orders where id = $1", id));
        // The hand-back form is scraped from the order's page so its own fields post back as
        // given. Only returnSpareObu, a 50 repair fee and a 10 service fee are set on top.
        var f = RepairOrdersTests.Fields(s.Get("/UserReceiveObu/Index/" + id));
        var page = s.PostForm("/UserReceiveObu/GetObuBack", RepairOrdersTests.Set(f, ("returnSpareObu", "true"), ("repairFee", "50"), ("serviceFee", "10")));
        Assert.Contains("清退押金", page);
        Assert.Equal(new object[] { 14, true }, Site.Db("select status, is_returned_spare_obu from repair_orders where id = $1", id)[0]);
        // With kinds 3002 and 3003 left out, the logs are the 50 repair fee, the 100 deposit, the
        // 10 service fee and a -100 entry made by the hand-back.
        Assert.Equal("3001:50.00 3004:100.00 3005:10.00 3006:-100.00", Site.DbScalar("select string_agg(operation_kind || ':' || amount, ' ' order by operation_kind) " +
            "from operation_care_logs where operation_id = $1 and operation_kind not in (3002, 3003)", id));
        // The -40 fund line matches 50 + 10 - 100. The new serial is expected to hold three logs,
        // because the deposit is already on the first serial.
        var r = Settle(s, user, ("funds[0].FUND_FROM", "0"), ("funds[0].AMOUNT", "-40"));
        Assert.True(r.GetProperty("success").GetBoolean(), r.ToString());
        Assert.Equal(3L, Site.DbScalar("select count(*) from print_detail where serial_id = $1", r.GetProperty("id").GetInt64()));
    }
}
