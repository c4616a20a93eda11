/*
 * Serves two entry points for the WeChat account. The message endpoint checks the request
 * signature, then either echoes the setup challenge or hands posted XML to messageHelp and returns
 * its reply. The binding flow links an openid to a student or teacher number: Index stores the fid
 * query value in session and BindUser reads it back, so Index must be visited in the same session
 * first. Bindings live in the BindUser table, and a wid that already has a row is refused.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using GalviVio.entity;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Configuration;
using System.Security.Cryptography;

namespace GalviVio.Controllers
{
    public class HomeController : Controller
    {
        /// <summary>
        /// Target of the link messageHelp sends to unbound users; fid carries their openid.
        /// </summary>
        public ActionResult Index(string fid)
        {
            HttpContext.Session.Add("fid", fid);
            return View();

        }
        //绑定学生或者教师用户
        public JsonResult BindUser(bool isStu, string unum)
        {
            // Empty when Index was not visited in this session or had no fid, which ends in the
            // failure branch.
            string wid = Convert.ToString(HttpContext.Session["fid"]);
            ReturnBase res = new ReturnBase();
            res.success = true;
            res.msg = "成功";
            if (string.IsNullOrEmpty(wid))
            {
                res.success = false;
                res.msg = "无法获取您的微信号";
            }
            else
            {
                DataTable myDt = DBHelper.GetDataTableBySql("select * from BindUser where wid=@wid", new SqlParameter("@wid", wid));
                if (myDt == null || myDt.Rows.Count == 0)
                {
                    if (isStu)
                    {
                        // A null unum becomes DBNull, and id=NULL matches no row, so a missing
                        // number gives the "not found" message rather than an insert.
                        DataTable dt = DBHelper.GetDataTableBySql("select * from student where id=@id", new SqlParameter("@id", (object)unum ?? DBNull.Value));
                        if (dt == null || dt.Rows.Count == 0)
                        {
                            res.success = false;
                            res.msg = "系统中不存在您的学号";
                        }
                        else
                        {
                            DBHelper.ExecuteNonQuery("insert into BindUser(wid,uid) values(@wid,@uid)", new SqlParameter("@wid", wid), new SqlParameter("@uid", unum));
                        }
                    }
                    else
                    {
                        DataTable dt = DBHelper.GetDataTableBySql("select * from teacher where id=@id", new SqlParameter("@id", (object)unum ?? DBNull.Value));
                        if (dt == null || dt.Rows.Count == 0)
                        {
                            res.success = false;
                            res.msg = "系统中不存在您的工号";
                        }
                        else
                        {
                            DBHelper.ExecuteNonQuery("insert into BindUser(wid,uid) values(@wid,@uid)", new SqlParameter("@wid", wid), new SqlParameter("@uid", unum));
                        }
                    }

                }
                else
                {
                    res.success = false;
                    res.msg = "您已经绑定过用户了";
                }

            }
            // AllowGet lets a GET request receive the JSON.
            return Json(res, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// One URL serves both WeChat calls: the GET setup check, which must echo echoStr, and
        /// POSTed messages, whose reply XML becomes the response body.
        /// </summary>
        public string WeiXinInterface()
        {
            string echoStr = HttpContext.Request.QueryString["echoStr"];
            string signature = HttpContext.Request.QueryString["signature"];
            string timestamp = HttpContext.Request.QueryString["timestamp"];
            string nonce = HttpContext.Request.QueryString["nonce"];
            if (!string.IsNullOrEmpty(echoStr)
                && !string.IsNullOrEmpty(signature)
                && !string.IsNullOrEmpty(timestamp)
                && !string.IsNullOrEmpty(nonce)
                && CheckSignature(signature, timestamp, nonce))
            {
                return echoStr;
            }
            else
            {

                string postStr = string.Empty;
                //Post请求，微信服务器同样在查询串里带上签名
                if (HttpContext.Request.HttpMethod.ToUpper() == "POST" && CheckSignature(signature, timestamp, nonce))
                {
                    using (Stream postStream = HttpContext.Request.InputStream)
                    {
                        Byte[] postBytes = new Byte[postStream.Length];
                        postStream.Read(postBytes, 0, (Int32)postStream.Length);
                        postStr = Encoding.UTF8.GetString(postBytes);
                        messageHelp wh = new messageHelp();
                        string sendstr = wh.ReturnMessage(postStr);
                        return sendstr;
                    }
                }
                else
                {
                    return "";
                }
            }

        }

        //微信的签名：Web.config 中的 WeiXinToken 与 timestamp、nonce 按字典序排序拼接后取 SHA1
        private static bool CheckSignature(string signature, string timestamp, string nonce)
        {
            string[] arr = { ConfigurationManager.AppSettings["WeiXinToken"], timestamp, nonce };
            Array.Sort(arr, StringComparer.Ordinal);
            using (SHA1 sha1 = SHA1.Create())
            {
                // Dashes are removed to leave 40 hex characters, and the comparison ignores case.
                string hash = BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(string.Concat(arr)))).Replace("-", "");
                return hash.Equals(signature, StringComparison.OrdinalIgnoreCase);
            }
        }

    }
}
