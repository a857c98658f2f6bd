/*
 * Body for JSONAddRemoveNamedControls, made of a string Id and a list of control names. Controls
 * is a List<string>, which Newtonsoft.Json writes as a JSON array, and it stays null until a
 * caller assigns a list.
 */
using System.Collections.Generic;
using System.Net.Security;
using System.Net.Sockets;
using Crestron.SimplSharp;
using Newtonsoft.Json;

namespace QSYSControlV4_2
{
    public class JSONParamsAddRemoveNamedControls
    {
        #region Properties

        private string _id;

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        private List<string> _controls;

        public List<string> Controls
        {
            get { return _controls; }
            set { _controls = value; }
        }

        #endregion
    }
}
