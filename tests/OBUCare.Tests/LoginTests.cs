/*
 * Signs in through the home page's login form. Operator 100001 must land on the new-order page,
 * see the repair-order menu and not see the admin repair-type page. A wrong password and a user
 * name with letters must each be refused with its own message.
 */
namespace OBUCare.Tests;

public class LoginTests
{
    [Fact]
    public void OperatorSignsInAndSeesTheMenuOfItsRole()
    {
        var s = new Site();
        Assert.Contains("name=\"pwd\"", s.Get("/home"));
        Assert.Equal("/RepairOrders/NewOrder/", s.LoginOk("100001", "111111"));
        var page = s.Get("/Home/About");
        Assert.Contains("王晓燕", page);
        Assert.Contains("href=\"/RepairOrders/ParentPage\"", page);
        Assert.DoesNotContain("/Admin/RepairType/Index", page);
    }

    [Fact]
    public void WrongPasswordOrNameWithLettersIsRefused()
    {
        var r = new Site().Login("100001", "000000");
        Assert.False(r.GetProperty("result").GetBoolean());
        Assert.Equal("登录失败，用户名或密码不正确，请重试！", r.GetProperty("message").GetString());
        r = new Site().Login("abc001", "111111");
        Assert.False(r.GetProperty("result").GetBoolean());
        Assert.Equal("登录失败，用户名必须由0~9的数字组成！", r.GetProperty("message").GetString());
    }
}
