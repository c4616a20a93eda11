/*
 * Sends one chat line to the SimSimi HTTP API and deserializes the JSON reply into SimSimiJson;
 * messageHelp uses it as the fallback for unrecognised text.
 */
using System;
using Newtonsoft.Json;
using System.Text;
using GalviVio.entity;
using System.Net;

namespace GalviVio
{
    public class SimsimiApi
    {
        public static string Address = "http://sandbox.api.simsimi.com";//SimSimi 接口地址

        public static SimSimiJson GetResult(string text)
        {
            try
            {
                string responseFromServer = "";
                // The text is URL-escaped and null is sent as empty, so spaces or '+' stay inside
                // the text parameter.
                WebRequest request = WebRequest.Create(Address + "/request.p?key=<SIMSIMI_API_KEY>&lc=ch&ft=1.0&text=" + Uri.EscapeDataString(text ?? ""));
                using (WebResponse response = request.GetResponse())
                using (System.IO.Stream ReceiveStream = response.GetResponseStream())
                {
                    Encoding encode = System.Text.Encoding.GetEncoding("UTF-8");
                    using (System.IO.StreamReader streamReader = new System.IO.StreamReader(ReceiveStream, encode))
                    {
                        char[] read = new char[256];
                        int count = streamReader.Read(read, 0, 256);
                        // Reads UTF-8 text in 256-char chunks until Read returns 0 at end of
                        // stream.
                        while (count > 0)
                        {
                            responseFromServer += new string(read, 0, count);
                            count = streamReader.Read(read, 0, 256);
                        }
                    }
                }
                SimSimiJson sim = JsonConvert.DeserializeObject<SimSimiJson>(responseFromServer);
                return sim;
            }
            catch (Exception)
            {
                // Any failure, including an HTTP error status (GetResponse throws) or unparsable
                // JSON, becomes result 401.
                return new SimSimiJson() { result = 401 };
            }
        }
    }
}
