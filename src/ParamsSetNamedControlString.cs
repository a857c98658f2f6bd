/*
 * String counterpart of ParamsSetNamedControl: a control name and a Value string, where
 * ParamsSetNamedControl uses a nullable decimal.
 */
using System.Net.Security;
using System.Net.Sockets;
using Crestron.SimplSharp;
using Newtonsoft.Json;



namespace QSYSControlV4_2
{
    public class ParamsSetNamedControlString
    {
        #region Properties

        private string _name;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private string _value;

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        #endregion
    }
}
