/*
 * Login request envelope made of a json-rpc tag, a method name, a numeric id and a ParamsJSONLogin
 * body that holds a user and a password. Attributes pin the JSON keys "json-rpc" and "params".
 */
using System.Net.Security;
using System.Net.Sockets;
using Crestron.SimplSharp;
using Newtonsoft.Json;

namespace QSYSControlV4_2
{
    public class JSONLogin
    {
        #region Properties

        private string _jsonrpc;

        [JsonProperty("json-rpc")]
        public string jsonrpc
        {
            get { return _jsonrpc; }
            set { _jsonrpc = value; }
        }

        private string _method;

        public string method
        {
            get { return _method; }
            set { _method = value; }
        }

        /// <summary>
        /// id is a plain int, so it reads 0 until a caller sets it.
        /// </summary>
        private int _id;

        public int id {
            get { return _id;}
            set {_id = value; }
        }

        private ParamsJSONLogin _params;

        [JsonProperty("params")]
        public ParamsJSONLogin @params
        {
            get { return _params; }
            set { _params = value;}
        }

        #endregion
    }
}
