/*
 * Request envelope that pairs a method name and a numeric id with a
 * JSONParamsAddRemoveNamedControls body. Newtonsoft.Json then writes it as one message whose tag
 * and body sit under the keys "json-rpc" and "params".
 */
using System.Net.Security;
using System.Net.Sockets;
using Crestron.SimplSharp;
using Newtonsoft.Json;



namespace QSYSControlV4_2
{
    public class JSONAddRemoveNamedControls
    {
        #region Properties

        private string _jsonrpc;

        /// <summary>
        /// The attribute makes the serialized key the hyphenated "json-rpc" instead of the property
        /// name.
        /// </summary>
        [JsonProperty("json-rpc")]
        public string jsonrpc
        {
            get { return _jsonrpc; }
            set { _jsonrpc = value; }
        }

        private int _id;
        
        public int id { 
            get { return _id;}
            set {_id = value; }
        }

        private string _method;

        public string method
        {
            get { return _method; }
            set { _method = value; }
        }

        private JSONParamsAddRemoveNamedControls _params;

        [JsonProperty("params")]
        public JSONParamsAddRemoveNamedControls @params
        {
            get { return _params; }
            set { _params = value; }
        }

        #endregion
    }
}
