/*
 * User and password strings for a login body, used as the params type by both JSONLogin and
 * JSONNoOp. Both strings stay null until set.
 */
using System.Net.Security;
using System.Net.Sockets;
using Crestron.SimplSharp;
using Newtonsoft.Json;

namespace QSYSControlV4_2
{
    public class ParamsJSONLogin
    {
        #region Properties

        private string _user;

        public string User {
            get { return _user; }
            set { _user = value; }
        }

        private string _password;

        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        #endregion
    }
}
