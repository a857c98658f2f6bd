/*
 * Body of a JSONSnapShot request, made of a name, an integer bank and a nullable ramp.
 */
using System.Net.Security;
using System.Net.Sockets;
using Crestron.SimplSharp;
using Newtonsoft.Json;

namespace QSYSControlV4_2
{
    public class JSONSnapShotParams
    {
        #region Properties

        private string _name;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private int _bank;

        public int Bank
        {
            get { return _bank; }
            set { _bank = value; }
        }

        private int? _ramp;

        /// <summary>
        /// The default of int? is null, so a null Ramp is left out of the JSON, while a Ramp of 0
        /// is still written.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? Ramp
        {
            get { return _ramp; }
            set { _ramp = value; }
        }

        #endregion
    }
}
