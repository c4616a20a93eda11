using System.Net.Http;
using Xunit;

namespace GalviVio.Tests
{
    [Collection("program")]
    public class WeiXinInterfaceTests
    {
        [Fact]
        public void VerificationEchoesEchoStrOnlyWhenSigned()
        {
            using (var client = new HttpClient())
            {
                string url = ProgramFixture.Address + "/Home/WeiXinInterface?echoStr=abc123&" + ProgramFixture.Signed;
                Assert.Equal("abc123", client.GetStringAsync(url).Result);
                Assert.Equal("", client.GetStringAsync(url.Replace("&nonce=nonce", "")).Result);
                Assert.Equal("", client.GetStringAsync(url.Replace("timestamp=1700000000", "timestamp=1700000001")).Result);
            }
        }

        [Fact]
        public void SubscribeIsAnsweredWithTheWelcomeText()
        {
            string reply = ProgramFixture.Post("oSubscriber", "event", "<Event><![CDATA[subscribe]]></Event>");
            Assert.Contains("<ToUserName><![CDATA[oSubscriber]]></ToUserName>", reply);
            Assert.Contains("<FromUserName><![CDATA[gh_galvivio]]></FromUserName>", reply);
            Assert.Contains("欢迎关注星河实验室预约", reply);
            Assert.Contains("发【取消+实验室id】取消预约的实验室", reply);
            Assert.Equal("", ProgramFixture.Post("oSubscriber", "event", "<Event><![CDATA[subscribe]]></Event>", "signature=forged&timestamp=1700000000&nonce=nonce"));
        }
    }
}
