// 替身（stand-in）：SimSimi 聊天接口在此无法访问。本程序在 http://127.0.0.1:8081 上回答
// GET /request.p?key=…&lc=…&ft=…&text=…，返回 SimSimi 格式的 JSON（result 100、response、id、msg），回答由收到的文字算出。
using System;
using System.Net;
using System.Text;
using System.Text.Json;

namespace GalviVio.Stubs
{
    public static class SimSimi
    {
        public static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:8081/");
            listener.Start();
            Console.WriteLine("SimSimi stand-in: http://127.0.0.1:8081/request.p");
            int id = 0;
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string text = context.Request.QueryString["text"];
                byte[] body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new { result = 100, response = "你说的是：" + text, id = ++id, msg = "OK." }));
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
