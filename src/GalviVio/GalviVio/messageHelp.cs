/*
 * Turns a WeChat message XML posted through HomeController into a reply string. ReturnMessage
 * dispatches on MsgType: EventHandle answers subscribe with help text and deletes the sender's
 * binding on unsubscribe, while TextHandle runs the lab-booking commands. Text commands need a
 * BindUser row for the sender's openid; without one, the reply is a link to the binding page. Lab
 * state lives in hdulab, where status '0' is free and '1' is booked, and ownerid holds the
 * booker's openid. Replies fill ReplyType.Message_Text, and an empty string means no reply.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using GalviVio.entity;
using Newtonsoft.Json;
namespace GalviVio
{
    public class messageHelp
    {
         /// <summary>
         /// Base URL for the binding link; /home/index?fid=openid is appended, and
         /// HomeController.Index keeps that fid in session.
         /// </summary>
         const string appaddr = "http://labbooking.example";//跳转应用程序地址
         public string ReturnMessage(string postStr)
         {
             XmlDocument xmldoc = new XmlDocument();
             // With no resolver, external resources referenced by a DTD or entity are not fetched
             // while loading.
             xmldoc.XmlResolver = null;
             xmldoc.Load(new MemoryStream(Encoding.GetEncoding("utf-8").GetBytes(postStr)));
             string sendStr = "";
             XmlNode msgtype = xmldoc.SelectSingleNode("/xml/MsgType");
             // A message without MsgType gets an empty reply, as do types other than event and
             // text.
             if (msgtype == null)
             {
                 return sendStr;
             }

             switch (msgtype.InnerText)
             {
                 case "event": 
                     sendStr = EventHandle(xmldoc);//事件消息 
                     break;
                 case "text"://文本消息 
                     sendStr = TextHandle(xmldoc);
                     break;
             }
             return sendStr;
         }

         /// <summary>
         /// FromUserName and ToUserName must be present, since their InnerText is read directly.
         /// </summary>
         public string EventHandle(XmlDocument xmldoc)
         {
             string restr = "";
             XmlNode xn_Event = xmldoc.SelectSingleNode("/xml/Event");
             XmlNode tusername = xmldoc.SelectSingleNode("/xml/ToUserName");//公众号
             XmlNode fusername = xmldoc.SelectSingleNode("/xml/FromUserName");//openid
             if (xn_Event != null)
             {
                 // ToLower makes the match case-insensitive, so SUBSCRIBE also matches.
                 if (xn_Event.InnerText.ToLower().Equals("subscribe"))
                 {//订阅
                     // Sender openid, account id, DateTime.Now.Ticks and the help text fill
                     // Message_Text's placeholders in that order.
                     restr = string.Format(ReplyType.Message_Text, fusername.InnerText, tusername.InnerText, DateTime.Now.Ticks, "欢迎关注星河实验室预约，使用帮助：\r\n " +
                         "（1）发【查询】查询空闲的实验室\r\n " +
                         "（2）发【已预约】查询已预约的实验室\r\n" +
                         "（3）发【预约+实验室id+课程+人数】预约对应实验室\r\n " +
                         "（4）发【取消+实验室id】取消预约的实验室");
                 }
                 else if (xn_Event.InnerText.ToLower() == "unsubscribe")
                 {//取消订阅
                     // Deletes every binding for this openid, so the user must bind again after
                     // resubscribing; the reply stays empty.
                     DBHelper.ExecuteNonQuery("delete from binduser where wid=@wid", new SqlParameter("@wid", fusername.InnerText));
                 }
             }
             return restr;
         }

         /// <summary>
         /// A message with no Content node yields an empty reply.
         /// </summary>
         public string TextHandle(XmlDocument xmldoc)
         {
             string restr = "";
             XmlNode tusername = xmldoc.SelectSingleNode("/xml/ToUserName");//公众号
             XmlNode fusername = xmldoc.SelectSingleNode("/xml/FromUserName");//openid
             XmlNode xn_Content = xmldoc.SelectSingleNode("/xml/Content");//用户输入信息

             if (xn_Content != null)
             {
                 // Binding is checked before any command, so an unbound user gets only the bind
                 // link, even for chat text.
                 DataTable dt = DBHelper.GetDataTableBySql("select * from BindUser where wid=@wid", new SqlParameter("@wid", fusername.InnerText));//客户端ID
                 if (dt == null || dt.Rows.Count == 0)
                 {
                     restr = string.Format(ReplyType.Message_Text, fusername.InnerText, tusername.InnerText, DateTime.Now.Ticks, "您似乎还没有绑定用户哦\r\n" +
                         "<a href=\"" + appaddr + "/home/index?fid=" + fusername.InnerText+"\">现在就去绑定</a>");
                 }
                 else
                 {
                     // Commands are matched by prefix in this order, and text matching none falls
                     // through to chat; anything after the 查询 or 已预约 prefix is ignored.
                     if (xn_Content.InnerText.StartsWith("查询"))
                     {
                         // Lists free labs as tab-separated id and name lines; with no free labs,
                         // only the header line is sent.
                         DataTable dataTable = DBHelper.GetDataTableBySql("select id,name from hdulab where [status]='0'");
                         StringBuilder sb = new StringBuilder();
                         sb.Append("ID\t名称\r\n");
                         foreach (DataRow row in dataTable.Rows)
                         {
                             sb.Append(row["id"].ToString() + "\t" + row["name"].ToString() + "\r\n");
                         }
                         restr = string.Format(ReplyType.Message_Text, fusername.InnerText, tusername.InnerText, DateTime.Now.Ticks, sb.ToString());
                     }
                     else if (xn_Content.InnerText.StartsWith("已预约"))
                     {
                         // Booked labs with course name and head count; an empty result has its
                         // own message.
                         DataTable dt1 = DBHelper.GetDataTableBySql("select id,name,cname,num from hdulab where [status]='1'");
                         if (dt1.Rows.Count == 0)
                         {
                             restr = string.Format(ReplyType.Message_Text, fusername.InnerText, tusername.InnerText, DateTime.Now.Ticks, "没有被预约的实验室");
                         }
                         else
                         {
                             StringBuilder builder = new StringBuilder();
                             foreach (DataRow row in dt1.Rows)
                             {
                                 builder.Append(row["id"].ToString() + "\t" + row["name"].ToString() + "\t" + row["cname"].ToString() + "\t" + row["num"].ToString() + "\r\n");
                             }
                             restr = string.Format(ReplyType.Message_Text, fusername.InnerText, tusername.InnerText, DateTime.Now.Ticks, builder.ToString());
                         }
                     }
                     else if (xn_Content.InnerText.StartsWith("预约+"))
                     {
                         // Example: 预约+3+Math+40 splits into four parts: id 3, course Math, count
                         // 40. Empty parts are dropped, so 预约+3++40 has three parts and is
                         // rejected.
                         string[] strs = xn_Content.InnerText.Split(new char[] { '+' }, StringSplitOptions.RemoveEmptyEntries);
                         if (strs.Length != 4)
                         {
                             restr = string.Format(ReplyType.Message_Text, fusername.InnerText, tusername.InnerText, DateTime.Now.Ticks, "您输入的格式不正确，发【预约+实验室id+课程+人数】预约对应实验室");
                         }
                         else
                         {
                             string id = strs[1];
                             string cname = strs[2];
                             string num = strs[3];
                             // null means no lab row has this id.
                             object status = DBHelper.ExecuteScalar("select [status] from hdulab where id=@id", new SqlParameter("@id", id));
                             if (status == null)
                             {
                                 restr = string.Format(ReplyType.Message_Text, fusername.InnerText, tusername.InnerText, DateTime.Now.Ticks, "id不存在，预约失败");
                             }
                             else if (status.ToString() == "0")
                             {
                                 // Only a free lab is updated: it becomes booked, with the course,
                                 // the count and the sender's openid as owner. A status other than
                                 // '0' or '1' leaves restr empty, so no reply is sent.
                                 DBHelper.ExecuteNonQuery("update hdulab set [status]='1',cname=@cname,num=@num,ownerid=@ownerid where id=@id",
                                     new SqlParameter("@cname", cname),
                                     new SqlParameter("@num", num),
                                     new SqlParameter("@ownerid", fusername.InnerText),
                                     new SqlParameter("@id", id));
                                 restr = string.Format(ReplyType.Message_Text, fusername.InnerText, tusername.InnerText, DateTime.Now.Ticks, "预约成功");
                             }
                             else if (status.ToString() == "1")
                             {
                                 restr = string.Format(ReplyType.Message_Text, fusername.InnerText, tusername.InnerText, DateTime.Now.Ticks, "预约失败，该实验室已经被预约");
                             }
                         }
                     }
                     else if (xn_Content.InnerText.StartsWith("取消"))
                     {
                         string id = string.Empty;
                         // The id is the trimmed text after the first '+'; because the text starts
                         // with 取消, '+' cannot be at index 0.
                         if (xn_Content.InnerText.IndexOf('+') > 0)
                         {
                             id = xn_Content.InnerText.Substring(xn_Content.InnerText.IndexOf('+') + 1).Trim();
                         }
                         if (!string.IsNullOrEmpty(id))//存在id
                         {
                             // The ownerid condition limits cancelling to labs this sender booked;
                             // 0 rows, whether the id is unknown or the lab belongs to someone
                             // else, gives the failure message.
                             int i = DBHelper.ExecuteNonQuery("update hdulab set [status]='0',ownerid='' where id=@id and ownerid=@ownerid", new SqlParameter("@id", id), new SqlParameter("@ownerid", fusername.InnerText));
                             if (i > 0)
                             {
                                 restr = string.Format(ReplyType.Message_Text, fusername.InnerText,tusername.InnerText, DateTime.Now.Ticks, "取消预约成功");
                             }
                             else
                             {
                                 restr = string.Format(ReplyType.Message_Text, fusername.InnerText, tusername.InnerText, DateTime.Now.Ticks, "id不存在，取消失败");
                             }
                         }
                         else
                         {
                             // 取消 with no id, or nothing after '+', frees every lab owned by this
                             // sender and reports success even when none was booked.
                             DBHelper.ExecuteNonQuery("update hdulab set [status]='0',ownerid='' where ownerid=@ownerid", new SqlParameter("@ownerid", fusername.InnerText));
                             restr = string.Format(ReplyType.Message_Text, fusername.InnerText, tusername.InnerText, DateTime.Now.Ticks, "取消预约成功");
                         }
                     }
                     else//利用simsimiapi进行聊天交互
                     {
                         // On a failed call or a non-success result, the help text is sent
                         // instead.
                         SimSimiJson simjson = SimsimiApi.GetResult(xn_Content.InnerText);
                         if (simjson.result == (int)ResultType.success)
                         {
                             restr = string.Format(ReplyType.Message_Text, fusername.InnerText, tusername.InnerText, DateTime.Now.Ticks, simjson.response);
                         }
                         else
                         {
                             restr = string.Format(ReplyType.Message_Text, fusername.InnerText, tusername.InnerText, DateTime.Now.Ticks, "欢迎关注星河实验室预约，使用帮助：\r\n " +
                         "（1）发【查询】查询空闲的实验室\r\n " +
                         "（2）发【已预约】查询已预约的实验室\r\n" +
                         "（3）发【预约+实验室id+课程+人数】预约对应实验室\r\n " +
                         "（4）发【取消+实验室id】取消预约的实验室");
                         }
                     }
                 }
             }
             return restr;
         }
         /// <summary>
         /// 记录过程 
         /// </summary>
         /// <param name="text"></param>     
         public void WriteLog(string text)
         {
             // Appends one line to log.txt in the directory that '.' maps to for the current
             // request, so HttpContext.Current must exist; the file is opened and closed on each
             // call.
             StreamWriter file = new StreamWriter(HttpContext.Current.Server.MapPath(".") + "\\log.txt", true);//路径
             file.WriteLine(text);
             file.Close();
         }

    }
}
