using System.Net.Http;
using Xunit;
using static GalviVio.Tests.ProgramFixture;

namespace GalviVio.Tests
{
    [Collection("program")]
    public class BindPageTests
    {
        //同一个浏览器（同一会话 cookie）打开绑定页面，再调用 BindUser
        static string BindUser(HttpClient browser, string query)
        {
            return browser.GetStringAsync(Address + "/Home/BindUser?" + query).Result;
        }

        [Fact]
        public void StudentBindsThroughThePageOnce()
        {
            Sql("insert into student(id) values('2023001');");
            using (var browser = new HttpClient())
            {
                Assert.Contains("/Home/BindUser", browser.GetStringAsync(Address + "/Home/Index?fid=oPage").Result);
                Assert.Equal("{\"success\":true,\"msg\":\"成功\"}", BindUser(browser, "isStu=true&unum=2023001"));
                Assert.Contains("您已经绑定过用户了", BindUser(browser, "isStu=true&unum=2023001"));
            }
            Assert.Contains("ID\t名称", Text("oPage", "查询"));
        }

        [Fact]
        public void UnknownNumbersAreRefused()
        {
            using (var browser = new HttpClient())
            {
                browser.GetStringAsync(Address + "/Home/Index?fid=oStranger").Wait();
                Assert.Contains("系统中不存在您的学号", BindUser(browser, "isStu=true&unum=S404"));
                Assert.Contains("系统中不存在您的工号", BindUser(browser, "isStu=false&unum=T404"));
            }
            Assert.Equal("0", Sql("select count(*) from BindUser where wid='oStranger'"));
        }

        [Fact]
        public void BindWithoutOpeningThePageHasNoWeChatId()
        {
            using (var browser = new HttpClient())
            {
                Assert.Contains("\"success\":false,\"msg\":\"无法获取您的微信号\"", BindUser(browser, "isStu=true&unum=2023001"));
            }
        }
    }
}
