/*
 * Holds the value, position and ramp for one component control, and ParamsSetComponentControl
 * carries an instance of it under its "Controls" key. All three fields are nullable, so a caller
 * sets only the ones it needs and leaves the rest null.
 */
using System.Net.Security;
using System.Net.Sockets;
using Crestron.SimplSharp;
using Newtonsoft.Json;

namespace QSYSControlV4_2
{
    public class ControlsSetComponentControl
    {
        #region Properties
       
        private decimal? _value;

        public decimal? Value
        {
            get { return _value; }
            set { _value = value; }
        }

        private double? _position;

        public double? Position
        {
            get { return _position; }
            set { _position = value; }
        }

        private double? _ramp;

        public double? Ramp
        {
            get { return _ramp; }
            set { _ramp = value; }
        }

        #endregion
    }
}
