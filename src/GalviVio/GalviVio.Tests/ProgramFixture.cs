using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Xunit;

namespace GalviVio.Tests
{
    /// <summary>
    /// 像 README 那样用 start.sh 启动整个程序，测试结束时停止它
    /// </summary>
    public class ProgramFixture : IDisposable
    {
        public const string Address = "http://127.0.0.1:8080";
        public static readonly string Database = Path.Combine(Path.GetTempPath(), "galvivio-tests.db");
        //微信服务器在查询串里带上的签名：Web.config 的 WeiXinToken（galvivio）与 timestamp、nonce 按字典序拼接后的 SHA1
        public static readonly string Signed = "signature=" + Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes("1700000000" + "galvivio" + "nonce"))).ToLower() + "&timestamp=1700000000&nonce=nonce";
        readonly Process start;

        public ProgramFixture()
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "start.sh")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            File.Delete(Database);
            ProcessStartInfo info = new ProcessStartInfo("bash", "start.sh") { WorkingDirectory = dir };
            info.Environment["GALVIVIO_DB"] = Database;
            start = Process.Start(info);
            using (var client = new HttpClient())
            {
                for (DateTime until = DateTime.Now.AddMinutes(5); ; Thread.Sleep(1000))
                {
                    Assert.True(DateTime.Now < until && !start.HasExited, "start.sh 没有启动程序");
                    try
                    {
                        if (client.GetAsync(Address + "/Home/WeiXinInterface").Result.IsSuccessStatusCode)
                        {
                            break;
                        }
                    }
                    catch (AggregateException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// 像微信服务器那样向 /Home/WeiXinInterface 推送消息
        /// </summary>
        public static string Post(string openid, string type, string body, string query = null)
        {
            string xml = "<xml><ToUserName><![CDATA[gh_galvivio]]></ToUserName><FromUserName><![CDATA[" + openid + "]]></FromUserName>"
                + "<CreateTime>1700000000</CreateTime><MsgType><![CDATA[" + type + "]]></MsgType>" + body + "</xml>";
            using (var client = new HttpClient())
            {
                return client.PostAsync(Address + "/Home/WeiXinInterface?" + (query ?? Signed), new StringContent(xml, Encoding.UTF8, "text/xml")).Result.Content.ReadAsStringAsync().Result;
            }
        }

        /// <summary>
        /// 像 README 那样用 sqlite3 命令行往 SQL Server 替身的数据库里放数据，返回查询结果
        /// </summary>
        public static string Sql(string sql)
        {
            using (Process sqlite = Process.Start(new ProcessStartInfo("sqlite3", new[] { Database, sql }) { RedirectStandardOutput = true }))
            {
                string output = sqlite.StandardOutput.ReadToEnd();
                sqlite.WaitForExit();
                Assert.Equal(0, sqlite.ExitCode);
                return output.Trim();
            }
        }

        /// <summary>
        /// 像微信服务器那样推送文本消息，返回回复
        /// </summary>
        public static string Text(string openid, string content)
        {
            return Post(openid, "text", "<Content><![CDATA[" + content + "]]></Content>");
        }

        public void Dispose()
        {
            start.Kill(true);
            start.WaitForExit();
        }
    }

    [CollectionDefinition("program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }
}
