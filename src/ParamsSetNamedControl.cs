/*
 * Body of a SetNamedControl request, made of a control name plus a nullable value, position and
 * ramp. A caller can therefore fill any mix of the three numeric fields.
 */
using System.Net.Security;
using System.Net.Sockets;
using Crestron.SimplSharp;
using Newtonsoft.Json;

namespace QSYSControlV4_2
{
    public class ParamsSetNamedControl
    {
        #region Properties
        private string _name;

        public string Name {
            get {return _name;}
            set {_name = value;}
        }

        private decimal? _value;

        /// <summary>
        /// The property is named dValue, but its JSON key is "Value". As a decimal, it holds
        /// base-10 values such as 0.1 exactly.
        /// </summary>
        [JsonProperty("Value")]
        public decimal? dValue
        {
            get { return _value; }
            set { _value = value; }
        }

        private double? _position;

        public double? Position
        {
            get {return _position;}
            set {_position = value;}
        }

        private double? _ramp;

        public double? Ramp
        {
            get {return _ramp;}
            set {_ramp = value;}
        }

        #endregion
    }
}
