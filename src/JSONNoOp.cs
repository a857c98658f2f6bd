/*
 * Request envelope with the same four parts as JSONLogin. Its params property also uses the
 * ParamsJSONLogin type, so its body has the same user and password shape as a login.
 */
using System.Net.Security;
using System.Net.Sockets;
using Crestron.SimplSharp;
using Newtonsoft.Json;

namespace QSYSControlV4_2
{
    public class JSONNoOp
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

        /// <summary>
        /// Typed as ParamsJSONLogin, and null until a caller assigns a body.
        /// </summary>
        private ParamsJSONLogin _params;

        [JsonProperty("params")]
        public ParamsJSONLogin @params
        {
            get { return _params; }
            set { _params = value; }
        }
        #endregion
    }
}
