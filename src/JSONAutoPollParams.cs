/*
 * Body of a JSONAutoPoll request, made of a string Id and a Rate. Rate is a plain double, so it
 * cannot be left null and reads 0 until a caller sets it.
 */
using System.Net.Security;
using System.Net.Sockets;
using Crestron.SimplSharp;
using Newtonsoft.Json;


namespace QSYSControlV4_2
{
    public class JSONAutoPollParams
    {
        #region Properties

        private string _id;

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        private double _rate;

        public double Rate
        {
            get { return _rate; }
            set { _rate = value; }
        }

        #endregion
    }
}
