using System;
using System.Linq;


namespace QSYSControlV4_2
{
    /// <summary>
    /// The main class that contain all the Events for the QSYS Class;
    /// </summary>
    public class Events
    {
        /// <summary>
        /// Public constructor
        /// </summary>
        public Events() { }
    }

    #region Custom Events
    /// <summary>
    /// Holds the core-change event and passes each firing to its subscribers.
    /// </summary>
    public class QSYSCoreEvent
    {
        #region Variables
        /// <summary>
        /// Starting with an empty delegate means Fire never sees null and GetInvocationList always
        /// has an entry, so no null checks are needed.
        /// </summary>
        private event EventHandler<QSYSCoreChangeArgs> _onCoreEvent = delegate (object e, QSYSCoreChangeArgs s) {};

        #endregion

        /// <summary>
        ///ON core event, commands the main class to call CoreEventChange
        /// </summary>
        public event EventHandler<QSYSCoreChangeArgs> OnCoreEvent
        {
            // A handler that is already subscribed is ignored, so adding it twice still calls it
            // once per fire.
            add
            {
                if (!_onCoreEvent.GetInvocationList().Contains(value))
                    _onCoreEvent += value;
            }
            remove { _onCoreEvent -= value; }
        }

        /// <summary>
        /// Fires off the oncoreevent to command CoreEventChange to trigger and output data
        /// </summary>
        /// <param name="e">Core changed argument that is passed when firing off the event</param>
        internal void Fire_OnCoreEvent(QSYSCoreChangeArgs e)
        {
            // The sender is always null, so handlers must read everything they need from the args.
            _onCoreEvent(null, e);
        }
    }

    /// <summary>
    /// Holds the core-status event. Duplicate subscriptions are dropped, the same way as for the
    /// core event.
    /// </summary>
    public class QSYSStatusEvent
    {
        #region Variables
        private event EventHandler<QSYSStatusChangeArgs> _onCoreStatusEvent = delegate (object e, QSYSStatusChangeArgs s) { };
        #endregion

        /// <summary>
        /// ON core status event
        /// </summary>
        public event EventHandler<QSYSStatusChangeArgs> OnCoreStatusEvent
        {
            // Skips a handler that is already in the list, so repeated wiring does not cause
            // duplicate calls.
            add
            {
                if (!_onCoreStatusEvent.GetInvocationList().Contains(value))
                    _onCoreStatusEvent += value;
            }
            remove { _onCoreStatusEvent -= value; }
        }

        /// <summary>
        /// Fires off the on core status event to command CoreStatusChange to trigger and output data
        /// </summary>
        /// <param name="e">Core status argument passed to the event</param>
        internal void Fire_OnCoreStatusEvent(QSYSStatusChangeArgs e)
        {
            // Called with a null sender. Handlers run in order on the calling thread, and an
            // exception in one stops the rest.
            _onCoreStatusEvent(null, e);
        }
    }

    /// <summary>
    /// Holds the named-control change event, with the same duplicate guard and null sender.
    /// </summary>
    public class QSYSNamedControlEvent
    {
        #region Variables
        private event EventHandler<QSYSNamedControlChangeArgs> _OnNamedControlEvent = delegate (object e, QSYSNamedControlChangeArgs s) { };
        #endregion

        /// <summary>
        /// The ON the named control change event
        /// </summary>
        public event EventHandler<QSYSNamedControlChangeArgs> OnNamedControlEvent
        {
            add
            {
                // Prevents the same handler from being attached twice when setup code runs more
                // than once.
                if(!_OnNamedControlEvent.GetInvocationList().Contains(value))
                    _OnNamedControlEvent += value;
            }
            remove { _OnNamedControlEvent -= value; }
        }
        /// <summary>
        /// Fires the event to command the named control change event within the main class to trigger
        /// </summary>
        /// <param name="e">Registers the event and passes the argument</param>
        internal void Fire_OnNamedControlChange(QSYSNamedControlChangeArgs e)
        {
            // Fired with a null sender, and the empty starting delegate means it is safe to call
            // with no subscribers.
            _OnNamedControlEvent(null, e);
        }
    }
    /// <summary>
    /// A class to manage string color and size
    /// </summary>
    public class HTMLFormat
    {
        #region Properties
        private int _textSize;

        /// <summary>
        /// Public variable to manage test size
        /// </summary>
        public int TextSize
        {
            get { return _textSize; }
            set { _textSize = value; }
        }
        #endregion

        /// <summary>
        /// Public Constructor that sets the text format
        /// </summary>
        public HTMLFormat(int size)
        {
            this.TextSize = size;
        }

        /// <summary>
        /// A method that formats the string name and color to print with the appropiate text size and color
        /// </summary>
        /// <param name="name">Name of the string to be output</param>
        /// <param name="color">Color of the string</param>
        public string FormatString(string name, string color)
        {
            string _sColor;

            #region DETERMINE COLOR
            // Matching is case-insensitive, so "red" and "Red" both map to red. A null color
            // throws here.
            switch (color.ToUpper())
            {
                case "RED":
                    {
                        _sColor = "#FF0000";
                        break;
                    }
                case "GREEN":
                    {
                        _sColor = "#00FF00";
                        break;
                    }
                case "BLUE":
                    {
                        _sColor = "#0000FF";
                        break;
                    }
                // Any other color name falls back to black.
                default:
                    {
                        _sColor = "#000000";
                        break;
                    }
            }
            #endregion
            // For example, size 3, "Vol" and "green" produce <FONT size="3"
            // color="#00FF00">Vol</FONT>. The name is not HTML-escaped.
            string _toPrint =
                "<FONT size=" + "\"" +
                TextSize + "\"" +
                " color=" + "\"" +
                _sColor + "\"" + ">" +
                name + "</FONT>";

            return _toPrint;
        }
    }
    #endregion

    #region Event Arguments

    /// <summary>
    /// Carries one named-control update. Which fields are filled depends on the constructor used,
    /// and the rest keep their defaults of 0 or null.
    /// </summary>
    public class QSYSNamedControlChangeArgs : EventArgs
    {
        #region Properties
        private ushort _relValue;
        private short _dBValue;
        private string _sValue;
        private short _dirValue;
        private ushort _lIndex;
        private string _lsValue;
        private string _lfsValue;

        /// <summary>
        /// Public varaible that matches the Cresetron class
        /// </summary>
        public ushort relValue
        {
            get { return _relValue; }
            set { _relValue = value; }
        }
        /// <summary>
        /// Public varaible that matches the Cresetron class
        /// </summary>
        public short dBValue
        {
            get { return _dBValue; }
            set { _dBValue = value; }
        }
        /// <summary>
        /// Public varaible that matches the Cresetron class
        /// </summary>
        public string sValue
        {
            get { return _sValue; }
            set { _sValue = value; }
        }
        /// <summary>
        /// Public varaible that matches the Cresetron class
        /// </summary>
        public short dirValue
        {
            get { return _dirValue; }
            set { _dirValue = value; }
        }

        /// <summary>
        /// Public varaible that matches the Cresetron class
        /// </summary>
        public ushort lIndex
        {
            get { return _lIndex; }
            set { _lIndex = value; }
        }
        /// <summary>
        /// Public varaible that matches the Cresetron class
        /// </summary>
        public string lsValue
        {
            get { return _lsValue; }
            set { _lsValue = value; }
        }
        /// <summary>
        /// Public varaible that matches the Cresetron class
        /// </summary>
        public string lfsValue
        {
            get { return _lfsValue; }
            set { _lfsValue = value; }
        }
        #endregion
        /// <summary>
        /// Public constructor of the main class
        /// </summary>
        public QSYSNamedControlChangeArgs() { }
        /// <summary>
        /// Used for numeric and string updates; the latch fields stay unset.
        /// </summary>
        public QSYSNamedControlChangeArgs(ushort _relValue, short _dBValue, string _stringValue, short _dirValue) 
        {
            this.relValue = _relValue;
            this.dBValue = _dBValue;
            this.sValue = _stringValue;
            this.dirValue = _dirValue;
        }
        /// <summary>
        /// Public constructor for the latch index Control
        /// </summary>
        public QSYSNamedControlChangeArgs(ushort _lIndex, string _lstringValue, string _lfstringValue) 
        { 
            this.lIndex = _lIndex;
            this.lsValue = _lstringValue;
            this.lfsValue = _lfstringValue;
        }

        /// <summary>
        /// Latch update without lfsValue, which is left null.
        /// </summary>
        public QSYSNamedControlChangeArgs(ushort _lIndex, string _lstringValue) 
        { 
            this.lIndex = _lIndex;
            this.lsValue = _lstringValue;
        }


    }

    /// <summary>
    /// Core state as sent to the program: 1 or 0.
    /// </summary>
    public class QSYSCoreChangeArgs : EventArgs
    {
        #region Property
        private short _status;

        public short Status
        {
            get { return _status; }
            set { _status = value; }
        }
        #endregion

        public QSYSCoreChangeArgs() { }
        public QSYSCoreChangeArgs( short _status) 
        {
            // Only a raw status of 2 becomes 1; every other value, including 0 and 1, becomes 0.
            if (_status == 2)
                this.Status = 1;
            else
                this.Status = 0;
        }
    }

    /// <summary>
    /// Core status details. The two flags are ushort 1 or 0 instead of bool, so the values can be
    /// sent on as numbers.
    /// </summary>
    public class QSYSStatusChangeArgs : EventArgs
    {
        #region Variables

        private string _platform;
        private string _state;
        private string _designName;
        private string _designCode;
        private ushort _isRedundant;
        private ushort _isEmulator;

        public string Platform
        {
            get { return _platform; }
            set { _platform = value; }
        }

        public string State
        {
            get { return _state; }
            set { _state = value; }
        }

        public string DesignName
        {
            get { return _designName; }
            set { _designName = value; }
        }

        public string DesignCode
        {
            get { return _designCode; }
            set { _designCode = value; }
        }

        public ushort IsRedundant
        {
            get { return _isRedundant; }
            set { _isRedundant = value; }
        }

        public ushort IsEmulator
        {
            get { return _isEmulator; }
            set { _isEmulator = value; }
        }
        #endregion

        /// <summary>
        /// Public constructor for the event
        /// </summary>
        public QSYSStatusChangeArgs() { }
        /// <summary>
        /// Public constructor that takes in all the core status infomation and store them as event arguments
        /// </summary>
        /// <param name="_platform">Platform of the core</param>
        /// <param name="_state">State of the core</param>
        /// <param name="_designname">Design name of the core</param>
        /// <param name="_designcode">Designcode of the core</param>
        /// <param name="_isredundant">Checks if the core is a redundant core</param>
        /// <param name="_isemulator">Checks if the core is an emulator</param>
        public QSYSStatusChangeArgs(string _platform, string _state, string _designname, string _designcode, bool _isredundant, bool _isemulator) 
        {
            this.Platform = _platform;
            this.State = _state;
            this.DesignName = _designname;
            this.DesignCode = _designcode;
            // True becomes 1 and false becomes 0.
            if(_isredundant)
                this.IsRedundant = 1;
            else
                this.IsRedundant = 0;
            if(_isemulator)
                this.IsEmulator = 1;
            else
                this.IsEmulator = 0;
        }

    }

    #endregion
}
