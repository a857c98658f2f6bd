/*
 * Request envelope made of a json-rpc tag, a numeric id, a method name and a ParamsSetNamedControl
 * body. When serialized, the body sits under "params", with its decimal value under "Value".
 */
using System.Net.Security;
using System.Net.Sockets;
using Crestron.SimplSharp;
using Newtonsoft.Json;

namespace QSYSControlV4_2
{
    public class SetNamedControl
    {
        #region Properties


        private string _jsonrpc;

        /// <summary>
        /// The attribute sets the key to the hyphenated "json-rpc", not the property name.
        /// </summary>
        [JsonProperty("json-rpc")]
        public string jsonrpc {
            get { return _jsonrpc; }
            set { _jsonrpc = value; }
        }

        private int _id;

        public int id {
            get { return _id; }
            set { _id = value; }
        }

        private string _method;

        public string method {
            get { return _method; }
            set { _method = value;}
        }

        private ParamsSetNamedControl _params;

        [JsonProperty("params")]
        public ParamsSetNamedControl @params
        {
            get { return _params; }
            set { _params = value;}
        }

        #endregion
    }

}
