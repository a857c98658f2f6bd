/*
 * Body of a SetComponentControl request, made of a component Name plus one
 * ControlsSetComponentControl that holds value, position and ramp.
 */
using System.Net.Security;
using System.Net.Sockets;
using Crestron.SimplSharp;
using Newtonsoft.Json;



namespace QSYSControlV4_2
{
    public class ParamsSetComponentControl
    {
        #region Properties
        private string _name;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private ControlsSetComponentControl _controls;

        /// <summary>
        /// Written under the key "Controls" as a single JSON object, not an array.
        /// </summary>
        [JsonProperty("Controls")]
        public ControlsSetComponentControl controls
        {
            get { return _controls; }
            set { _controls = value; }
        }

        #endregion
    }
}
