/*
 * Request envelope that carries a method name, a numeric id and a JSONAutoPollParams body, which
 * holds a string Id and a Rate. Newtonsoft.Json writes the tag and body under the keys "json-rpc"
 * and "params".
 */
using System.Net.Security;
using System.Net.Sockets;
using Crestron.SimplSharp;
using Newtonsoft.Json;

namespace QSYSControlV4_2
{
    public class JSONAutoPoll
    {
        #region Properties

        private string _jsonrpc;

        [JsonProperty("json-rpc")]
        public string jsonrpc
        {
            get { return _jsonrpc; }
            set { _jsonrpc = value; }
        }

        private int _id;

        public int id
        {
            get { return _id; }
            set { _id = value; }
        }

        private string _method;

        public string method
        {
            get { return _method; }
            set { _method = value; }
        }

        private JSONAutoPollParams _params;

        /// <summary>
        /// The @ escapes the C# keyword, and the attribute fixes the JSON key as "params".
        /// </summary>
        [JsonProperty("params")]
        public JSONAutoPollParams @params
        {
            get { return _params; }
            set { _params = value; }
        }

        #endregion
    }
}
