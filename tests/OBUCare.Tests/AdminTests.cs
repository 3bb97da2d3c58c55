/*
 * Runs the repair-type maintenance as administrator 900001. A type with a unique title is inserted
 * and checked in the list page, in the database and in the new-order form's REPAIR_TYPE select. A
 * 51-character title must be refused. The type is then renamed and deleted, and deletion must set
 * the row's status to -1 rather than remove it.
 */
using System.Text.RegularExpressions;

namespace OBUCare.Tests;

/// <summary>Issue 17: the administrator maintains the repair types (Admin/RepairType/List).</summary>
public class AdminTests
{
    /// <summary>
    /// Cuts the REPAIR_TYPE select out of the new-order page, from its name attribute to the first
    /// closing select tag, so a title shown elsewhere on the page does not count.
    /// </summary>
    static string Choice(Site s) => Regex.Match(s.Get("/RepairOrders/NewOrder/"), "name=\"REPAIR_TYPE\".*?</select>", RegexOptions.Singleline).Value;

    [Fact]
    public void AdministratorAddsRenamesAndDeletesARepairType()
    {
        var s = new Site();
        s.LoginOk("900001", "999999");
        Assert.Contains("保修期内维修", s.Get("/Admin/RepairType/List"));
        // The ticks suffix keeps repeated runs against the same database from colliding on the
        // title.
        var title = "上门维修" + DateTime.Now.Ticks % 100000;
        Assert.Contains(title, s.PostForm("/Admin/RepairType/Insert", ("TITLE", title), ("STATUS", "0")));
        var id = Convert.ToInt32(Site.DbScalar("select id from repair_type where title=$1", title));
        Assert.Contains(title, Choice(s));
        Assert.False(s.Send(HttpMethod.Post, "/Admin/RepairType/Insert", new[] { ("TITLE", new string('修', 51)), ("STATUS", "0") }).IsSuccessStatusCode);

        Assert.Contains(title + "A", s.PostForm("/Admin/RepairType/Update/" + id, ("TITLE", title + "A")));
        Assert.Contains(title + "A", Choice(s));

        var list = s.PostForm("/Admin/RepairType/Delete/" + id);
        Assert.DoesNotContain(title, list);
        Assert.DoesNotContain(title, Choice(s));
        Assert.Equal(-1, Convert.ToInt32(Site.DbScalar("select status from repair_type where id=$1", id)));
    }
}
