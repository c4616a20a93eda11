/*
 * Shape of the chat API's JSON reply; messageHelp checks result and sends response.
 */
using Newtonsoft.Json;
using System.Web;

namespace GalviVio.entity
{
    public class SimSimiJson
    {
        public virtual int result { get; set; }

        public virtual string response { get; set; }

        public virtual int id { get; set; }

        public virtual string msg { get; set; }

    }
}
