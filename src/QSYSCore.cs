/*
 * Keeps one TCP connection to a Q-SYS core, sends it NUL-terminated JSON-RPC requests and routes
 * its replies. Setting _CoreIPAddress adds the core to QSYSMain.Cores, creates the TCPClient,
 * starts an async connect and starts the KeepAlive timer. A successful connect starts the receive
 * loop in QSYSRXCallback, which splits the stream on NUL, parses each message and dispatches it by
 * method or by reply id. Socket status changes and engine status replies set Init and call
 * delInitialized, while change-group notifications update registered named controls and components
 * by name. CoreClientStatus gates sending, and each timer tick either sends a keepalive or, when
 * disconnected, retries the connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Crestron.SimplSharp;                          	// For Basic SIMPL# Classes
using Crestron.SimplSharp.CrestronSockets;         	// For TCP


using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;


namespace QSYSControlV4_2
{
	public class QSYSCore
	{
        #region Delegates

        /// <summary>
        /// Called with the number of distinct error messages received so far, each time a message
        /// text not already in CoreErrorList arrives.
        /// </summary>
        public delegate void CoreErrorsLogged(ushort ErrorCount);
        private CoreErrorsLogged _delCoreErrors;
        public CoreErrorsLogged delCoreErrors
        {
            get { return _delCoreErrors; }
            set { _delCoreErrors = value; }
        }


        /// <summary>
        /// Called with 1 when the core becomes ready (engine Active without credentials, or a
        /// successful login) and with 0 on disconnect, failed connect, an inactive state or a
        /// failed login. Init always takes the same value. Every call site invokes it directly, so
        /// it must be assigned before the IP address is set.
        /// </summary>
        public delegate void CoreIntializeStatus(ushort CoreInitValue);
        private CoreIntializeStatus _delInitialized;
        public CoreIntializeStatus delInitialized
        {
            get { return _delInitialized; }
            set { _delInitialized = value; }
        }
        #endregion

        #region Constants

        /// <summary>
        /// Ids of the two change groups named by the auto-poll requests below. Named controls and
        /// named component controls are polled through separate groups.
        /// </summary>
        internal const string ConstChangeGroup = "CrestronChangeGroup";
        internal const string ConstCompChangeGroup = "CrestronComponentChangeGroup";

        #endregion

        #region JSON Requests

        /// <summary>
        /// Replies are matched by id in QSYSRXCallback: 99 for StatusGet, 100 for Logon and 101 for
        /// the control-group auto-poll. The id 102 reply has no case there and is ignored. Replies
        /// with ids 1001, 2001 and 2002 are also handled there, though no request in this class
        /// carries them.
        /// </summary>
        JSONNoOp CoreKeepAlive = new JSONNoOp
        {
            jsonrpc = "2.0",
            id = 99,
            method = "StatusGet",
        };

        /// <summary>
        /// QSYSCoreLogin fills in User and Password just before each send. The pin goes out as its
        /// decimal text, so pin 1234 is sent as "1234".
        /// </summary>
        JSONLogin CoreLogin = new JSONLogin
        {
            jsonrpc = "2.0",
            method = "Logon",
            id = 100,
            @params = new ParamsJSONLogin
            {
                User = "",
                Password = ""
            }
        };

        /// <summary>
        /// Rate is in seconds between polls. PollRate overwrites it before every send, so 0.5 is
        /// only the starting value.
        /// </summary>
        JSONAutoPoll CoreChangeGroupAutoPoll = new JSONAutoPoll
        {
            jsonrpc = "2.0",
            id = 101,
            method = "ChangeGroup.AutoPoll",
            @params = new JSONAutoPollParams
            {
                Id = ConstChangeGroup,
                Rate = .5,
            }
        };

        JSONAutoPoll CoreChangeComponentGroupAutoPoll = new JSONAutoPoll
        {
            jsonrpc = "2.0",
            id = 102,
            method = "ChangeGroup.AutoPoll",
            @params = new JSONAutoPollParams
            {
                Id = ConstCompChangeGroup,
                Rate = .5,
            }
        };
#endregion

        #region Language overrides
        JsonSerializerSettings JSONCoreIgnoreNull = new JsonSerializerSettings{ NullValueHandling = NullValueHandling.Ignore };
        #endregion

       #region Runtime Variables
        public Stopwatch mySW = new Stopwatch();

        /// <summary>
        /// Keyed by the Name the core reports in each change. RegisterNamedControl adds entries,
        /// and the receive path looks them up while holding a lock on the dictionary itself.
        /// </summary>
        public Dictionary<string, QSYSNamedControl> CoreNamedControls = new Dictionary<string, QSYSNamedControl>();
        public Dictionary<string, QSYSNamedComponent> CoreNamedComponents = new Dictionary<string, QSYSNamedComponent>();

        /// <summary>
        /// Distinct error texts from the core. A message is written to the error log and counted
        /// only the first time it arrives. Nothing in this class clears the list, so the count
        /// never falls.
        /// </summary>
        internal List<string> CoreErrorList = new List<string>();

        /// <summary>
        /// Set when the core acknowledges the id 101 auto-poll request, and cleared on disconnect
        /// or on a failed connect. The next 2001 reply therefore asks for auto-poll again, and
        /// _pollRate resends the rate only while it is set.
        /// </summary>
        internal bool flagChangeGroupTimerCreated = false;
        private string CoreRXRemainder = "";                    // A message not yet ended by its NUL
        #endregion

        #region Properties

        /// <summary>
        /// 1 once the core is ready and 0 otherwise; every place that sets it also calls
        /// delInitialized with the same value.
        /// </summary>
        internal ushort Init;                                   // Initializations Controller
        /// <summary>
        /// The period changes with the connection state: 9 s at creation, 10 s after a disconnect,
        /// 1 s after a failed connect and 30 s after each send or status reply. Each tick goes
        /// through QSYSSendData, which sends a keepalive when connected and starts a reconnect when
        /// not, so this one timer drives both.
        /// </summary>
        internal CTimer KeepAlive ;                              // Call every 30 seconds to check for activity

        /// <summary>
        /// Kept in seconds; _pollRate reads and writes it in tenths of a second.
        /// </summary>
        public double PollRate = .5;                            // ChangeGroup.Poll Rate - Seconds
        /// <summary>
        /// A login is sent only when User is non-empty and Pin is above zero. Otherwise the engine
        /// state alone decides readiness.
        /// </summary>
        public string User = null;
        public ushort Pin = 0;
        /// <summary>
        /// Debug output grows with the level. Above 0 prints connection events, above 1 status and
        /// login steps, above 3 raw responses and methods. Exactly 4 adds keepalive and result
        /// traces, and exactly 6 echoes sent commands.
        /// </summary>
        public ushort CoreDebug = 0;

        /// <summary>
        /// Key under which this object is stored in QSYSMain.Cores. It must be set before
        /// _CoreIPAddress, which uses it to add and remove the core.
        /// </summary>
        public ushort CoreID;                                   // ID Number of the CORE
        /// <summary>
        /// Counts consecutive failed connects. Only the first failure is written to the error log,
        /// and any successful connect sets it back to 0.
        /// </summary>
        internal int ConnectionAttempt = 0;


        /// <summary>
        /// Used only when _CoreIPAddress creates a new client, so changing it later has no effect
        /// on an existing client.
        /// </summary>
        ushort CorePort = 1710;                                 // Desigmer Port - 1710 is loaded by Default
        private TCPClient CoreClient;                           // TCP Client for Communication with Q-SYS CORE
        /// <summary>
        /// The SocketStatus value cast to short. 2 is SOCKET_STATUS_CONNECTED, the value that
        /// QSYSSendData, QSYSCustomString and _pollRate test for.
        /// </summary>
        internal short CoreClientStatus;                        // TCP Client Status
        internal string CoreIPAddress = "";

        #endregion
        #region Events

        /// <summary>
        /// Internal event source. The IP setter attaches ConnectionStatusChange to it, which passes
        /// each change on to onCoreChangeEvent subscribers.
        /// </summary>
        public QSYSCoreEvent CoreEvent = new QSYSCoreEvent();

        /// <summary>
        /// Starts with an empty delegate, so it can be invoked without a null check and
        /// GetInvocationList always has at least one entry.
        /// </summary>
        private EventHandler<QSYSCoreChangeArgs> coreChangeHandlers = delegate { };
        public event EventHandler<QSYSCoreChangeArgs> onCoreChangeEvent
        {
            add
            {
                // Adding a handler that is already subscribed is ignored, so a subscriber that
                // registers twice still gets one call per event.
                if (!coreChangeHandlers.GetInvocationList().Contains(value))
                { coreChangeHandlers += value; }
            }
            remove
            {
                coreChangeHandlers -= value;
            }
        }

        /// <summary>
        /// Internal event source for engine status. CoreStatusChange is attached to it and forwards
        /// each status to onCoreStatusChangeEvent subscribers.
        /// </summary>
        public QSYSStatusEvent StatusEvent = new QSYSStatusEvent();

        private EventHandler<QSYSStatusChangeArgs> coreStatusHandlers = delegate { };
        public event EventHandler<QSYSStatusChangeArgs> onCoreStatusChangeEvent
        {
            add
            {
                if (!coreStatusHandlers.GetInvocationList().Contains(value))
                { coreStatusHandlers += value; }
            }
            remove
            {
                coreStatusHandlers -= value;
            }
        }
        #endregion
        #region Connections
        #region Dynamic Properties
        /// <summary>
        /// Integer tenths of a second: setting 5 stores PollRate 0.5, and a PollRate of 0.5 reads
        /// back as 5. The cast truncates, so 0.25 reads as 2. While connected, and once auto-poll
        /// has been confirmed, a new value is sent straight away, but only for the control change
        /// group.
        /// </summary>
        public int _pollRate
        {
            get { return (int)(PollRate * 10); }
            set
            {
                PollRate = value /10.0;
                if (CoreClientStatus == 2)
                {
                    if (flagChangeGroupTimerCreated)    // Auto poll must already be set up
                    {
                        CoreChangeGroupAutoPoll.@params.Rate = PollRate;
                        QSYSSendData(JsonConvert.SerializeObject(CoreChangeGroupAutoPoll, Formatting.None));
                    }
                }

            }
        }

        /// <summary>
        /// Setting the address already stored does nothing. Setting a different one tears down any
        /// existing registration and connection, then builds them again for the new address.
        /// </summary>
        public string _CoreIPAddress
        {
            get { return CoreIPAddress; }

            set
            {
                if (CoreIPAddress != value)
                {      // New IPAddress
                    // On an IP change the old client, timer and event handlers are released before the
                    // core is added again. Without this the handlers would be attached twice and
                    // every event would be handled twice.
                    if (QSYSMain.Cores.ContainsKey(CoreID))
                    {
                        if (CoreClient != null)
                        {
                            CoreClient.Dispose();
                            CoreClient = null;                  // A new client is made for the new address
                            KeepAlive.Stop();                   // and a new timer
                        }

                        QSYSMain.Cores.Remove(CoreID);
                        CoreEvent.OnCoreEvent -= new EventHandler<QSYSCoreChangeArgs>(ConnectionStatusChange);
                        StatusEvent.OnCoreStatusEvent -= new EventHandler<QSYSStatusChangeArgs>(CoreStatusChange);
                    }

                    CoreIPAddress = value;
                    // Handlers, client and timer are set up only when AddCore returns true.
                    // Otherwise only the new address is stored.
                    if (QSYSMain.AddCore(this, CoreID))
                    {
                        CoreEvent.OnCoreEvent += new EventHandler<QSYSCoreChangeArgs>(ConnectionStatusChange);
                        StatusEvent.OnCoreStatusEvent += new EventHandler<QSYSStatusChangeArgs>(CoreStatusChange);

                        // Creates a client only if none exists, either on first use or after the
                        // disposal above. The third argument is the client's receive buffer size.
                        if (CoreClient == null)
                            CoreClient = new TCPClient(value, CorePort, 50000);

                        CoreClient.SocketStatusChange += new TCPClientSocketStatusChangeEventHandler(CoreClient_SocketStatusChange);
                        // QSYSCoreConnectCallback receives the outcome of this connect attempt.
                        CoreClient.ConnectToServerAsync(QSYSCoreConnectCallback);

                        // The first tick comes after 9 s; later Reset calls change the period. A
                        // new timer replaces the stored reference each time this branch runs.
                        KeepAlive = new CTimer(TimerCallbackFunction, null, 9000, 9000);    // Will Reset timer after some initial communications
                    }

                    if (CoreDebug > 0)
                    {
                        CrestronConsole.PrintLine("Program - {0} - Connecting to Core {1} @ {2}\n", QSYSMain.progslot, CoreID, CoreIPAddress);
                    }
                }

            }
        }
        #endregion
        #region Status Management

        /// <summary>
        /// Stores the new status before firing the core event, so handlers, and QSYSSendData called
        /// from them, already see the new value.
        /// </summary>
        void CoreClient_SocketStatusChange(TCPClient myTCPClient, SocketStatus clientSocketStatus)
        {
            if (CoreDebug > 0)
                CrestronConsole.PrintLine("Connection Status = {0} for Core {1} @ {2}\n", (ushort)clientSocketStatus, CoreID, CoreIPAddress);

            CoreClientStatus = (short)clientSocketStatus;
            CoreEvent.Fire_OnCoreEvent(new QSYSCoreChangeArgs(CoreClientStatus));

            // Connected is status 2, the value QSYSSendData and _pollRate test.
            switch (clientSocketStatus)
            {

                case SocketStatus.SOCKET_STATUS_CONNECTED:
                {
                   
                        ConnectionAttempt = 0;
                        ErrorLog.Notice("Connected to QSYS Core {0} @ {1}", CoreID, CoreIPAddress);

                        break;
                }
                // Every status other than connected, including transient ones, clears readiness
                // and the auto-poll flag. The 10 s timer ticks then reach QSYSSendData, which
                // starts reconnects while the status is not 2.
                default:    // Anything else assume its disconnected
                {
                        flagChangeGroupTimerCreated = false;

                        delInitialized(0);
                        Init = 0;
                        KeepAlive.Reset(10000, 10000);                          // every 10 seconds we check the connection

                        ErrorLog.Error("Qsys Core {0} @ {1}, disconnected", CoreID, CoreIPAddress);

                        break;
                }
            }
        }
        #endregion
        #region Named Control & Named Component Management

        /// <summary>
        /// Returns this core whether the name is new or already registered; for a duplicate name
        /// the first control is kept. It returns null only when an exception is thrown, for example
        /// on a null name.
        /// </summary>
        public QSYSCore RegisterNamedControl(QSYSNamedControl nc, string name)
        {
            try
            {
                if (CoreDebug > 0)
                    CrestronConsole.PrintLine("Program - {0} - Core {1} @ {2} Adding Named control - {3} \n", QSYSMain.progslot, CoreID, CoreIPAddress, name);

                lock(CoreNamedControls)
                { 
                    if (!CoreNamedControls.ContainsKey(name))
                    {
                        CoreNamedControls.Add(name, nc);
                        return this;
                    }
                    else
                        return this;

                }
            }
            catch(Exception e)
            {
                CrestronConsole.PrintLine(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Same contract as RegisterNamedControl, for named components. Their controls are reached
        /// through each component's myControls when change-group data arrives.
        /// </summary>
        public QSYSCore RegisterNamedComponent(QSYSNamedComponent nc, string name)
        {
            try
            {
                if (CoreDebug > 0)
                    CrestronConsole.PrintLine("Program - {0} - Core {1} @ {2} Adding Named Component - {3} \n", QSYSMain.progslot, CoreID, CoreIPAddress, name);

                lock(CoreNamedComponents)
                { 
                    if (!CoreNamedComponents.ContainsKey(name))
                    {
                        CoreNamedComponents.Add(name, nc);
                        return this;
                    }
                    else
                        return this;
                }
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine(e.Message);
                return null;
            }
        }


#endregion
#region TCP Client Functions
        /// <summary>
        /// Handles connects started by the IP setter and reconnects started by QSYSSendData.
        /// </summary>
        private void QSYSCoreConnectCallback(TCPClient client)
        {
           
            if (client.ClientStatus == SocketStatus.SOCKET_STATUS_CONNECTED)
            {

                ConnectionAttempt = 0;
                // Clears any partial message left from the previous connection so it is not joined
                // to the first message of this one.
                CoreRXRemainder = "";                                       // Nothing is carried over from an earlier connection
                // Starts the receive loop; QSYSRXCallback re-arms it after every read that returns
                // data.
                client.ReceiveDataAsync(QSYSRXCallback);                    // Setup Jobs to RX & Check Connection Status
            }
            else
            {   
                flagChangeGroupTimerCreated = false;
                ConnectionAttempt++;

                delInitialized(0);
                Init = 0;

                if (CoreDebug > 0)
                    CrestronConsole.PrintLine("Program - {0} - Problem Connecting to Core {1} @ {2} - Attempting to Reconnect", QSYSMain.progslot, CoreID, CoreIPAddress);

                if (ConnectionAttempt == 1)     // Error Will get Logged to only the first connect attempt.
                    ErrorLog.Error("Program - {0} - Unable to connect to QSYS Core {1} @ {2}", QSYSMain.progslot, CoreID, CoreIPAddress);      // Log Error
                // After a failed connect the timer ticks every second, and each tick tries to
                // connect again through QSYSSendData.
                KeepAlive.Reset(1000, 1000);                                // every second we retry connecting
            }
        }


        /// <summary>
        /// Sends StatusGet with id 99, whose reply is handled in the case 99 branch of
        /// QSYSRXCallback. When not connected, QSYSSendData starts a reconnect instead of sending.
        /// </summary>
        private void TimerCallbackFunction(object user)
        {
            QSYSSendData(JsonConvert.SerializeObject(CoreKeepAlive, Formatting.None));
            
            if (CoreDebug == 4)
            {
                CrestronConsole.PrintLine("Program - {0} - Core {1} @ {2} - KeepAlive Sig\n", QSYSMain.progslot, CoreID, CoreIPAddress);
            }

        }

        /// <summary>
        /// Receive callback. A byteCount of 0 or less processes nothing and does not re-arm the
        /// receive, so the loop stops until a new connect starts it.
        /// </summary>
        private void QSYSRXCallback(TCPClient RXclient, int byteCount)
        {
            try
            {
                if (byteCount > 0)
                {
                    // Any partial message kept from the previous read is placed in front of the
                    // newly decoded ASCII text.
                    string response = CoreRXRemainder + Encoding.ASCII.GetString(RXclient.IncomingDataBuffer, 0, byteCount);
                    // Each message from the core ends in a NUL, so one read can hold several
                    // messages. The piece after the last terminator is empty, or the start of a
                    // message that the next read ends; it is kept for that read.
                    string[] qsysResponse = response.Split('\0');
                    // For example, with an empty remainder, a read of {"a":1}\0{"b" splits into
                    // {"a":1} and {"b". The remainder becomes {"b" and its slot is blanked. A next
                    // read of :2}\0 then gives {"b":2} and an empty remainder.
                    CoreRXRemainder = qsysResponse[qsysResponse.Length - 1];
                    qsysResponse[qsysResponse.Length - 1] = "";

                    if (CoreDebug > 3)
                        CrestronConsole.PrintLine("Program - {0} - Core {1} @ {2} Response Received - {3} is {4} long \n", QSYSMain.progslot, CoreID, CoreIPAddress, response, response.Length);

                    // Re-armed before any parsing, so an exception while processing the messages
                    // below does not stop receiving.
                    CoreClient.ReceiveDataAsync(QSYSRXCallback);                  // Keep the Receive Callback Going.

                    foreach (string x in qsysResponse)
                    {
                        // The length test also skips the piece kept after the final NUL.
                        if (x.Length > 1)                                   // Qsys Core sends lone /0 as a keep alive
                        {
                            // Throws on text that is not a JSON object. The outer catch then drops
                            // any messages still left from this read.
                            JObject jdata = JObject.Parse(x);
                            if (jdata["jsonrpc"] != null)     // So we know its JSON
                            {
                                // Notifications from the core carry a method, while replies to
                                // requests carry result or error.
                                if (jdata["method"] != null)     // Will have method when Changegroup changes is sent or Script Status
                                {
                                    string method;

                                    method = (string)jdata["method"];
                                    if (CoreDebug > 3)
                                        CrestronConsole.PrintLine("Program - {0} - Core {1} @ {2} Process Method = {3}\n", QSYSMain.progslot, CoreID, CoreIPAddress, method);

                                    switch (method)
                                    {
                                        // Fires the status event first. With credentials it then
                                        // logs in, and readiness waits for the id 100 reply.
                                        // Without credentials, a State of "Active" in any letter
                                        // case marks the core ready, and any other state leaves
                                        // Init as it was.
                                        case "EngineStatus":
                                            {
                                                if (CoreDebug > 1)
                                                    CrestronConsole.PrintLine("Program - {0} - Core {1} @ {2} Process Method - EngineStatus\n", QSYSMain.progslot, CoreID, CoreIPAddress);

                                                StatusEvent.Fire_OnCoreStatusEvent(new QSYSStatusChangeArgs(

                                                        (string)jdata["params"]["Platform"],
                                                        (string)jdata["params"]["State"],
                                                        (string)jdata["params"]["DesignName"],
                                                        (string)jdata["params"]["DesignCode"],
                                                        (bool)jdata["params"]["IsRedundant"],
                                                        (bool)jdata["params"]["IsEmulator"]));

                                                if ((User != null && User.Length > 0) && (Pin > 0))
                                                {
                                                    if (CoreDebug > 1)
                                                        CrestronConsole.PrintLine("Program - {0} - Core {1} @ {2} Login with User - {3}\n", QSYSMain.progslot, CoreID, CoreIPAddress, User);

                                                    QSYSCoreLogin(User, Pin);
                                                }
                                                else
                                                {
                                                    if (jdata["params"]["State"].ToString().ToLower() == "active")
                                                    {
                                                        KeepAlive.Reset(30000, 30000);
                                                        delInitialized(1);
                                                        Init = 1;
                                                    }
                                                }
                                                break;
                                            }
                                        case "ChangeGroup.Poll":  // Query "Named Control Status"
                                            {
                                                if (CoreDebug > 9)
                                                    CrestronConsole.PrintLine("Program - {0} - Core {1} @ {2} Process Method - ChangeGroupPoll\n", QSYSMain.progslot, CoreID, CoreIPAddress);


                                                // Each change entry that has a Component goes to
                                                // that component's control named by Name; other
                                                // entries go to the named control with that Name.
                                                // Both dictionaries are locked, always controls
                                                // first, then components.
                                                JArray Controls = (JArray)jdata["params"]["Changes"];
                                                lock (CoreNamedControls) lock (CoreNamedComponents)
                                                foreach (JObject control in Controls)
                                                {
                                                    if (control["Component"] != null)  // A named component's control
                                                        CoreNamedComponents[(string)control["Component"]].myControls[(string)control["Name"]].QSYSLinqResponse(control);
                                                    else
                                                    CoreNamedControls[(string)control["Name"]].QSYSLinqResponse(control);                               // Send Linq to Matching Named Control
                                                }

                                                break;

                                            }
                                        default:
                                            break;
                                    }
                                }
                                else if (jdata["result"] != null)     // Will have result if requested parameters
                                {
                                    if (CoreDebug == 4)
                                        CrestronConsole.PrintLine("Program - {0} - Core {1} @ {2} Process Result", QSYSMain.progslot, CoreID, CoreIPAddress);
                                    try
                                    {
                                        // Throws if the id is missing or not an integer; the catch
                                        // below logs the exception and ends handling of this
                                        // message.
                                        switch ((int)jdata["id"])
                                        {
                                            // Any State other than Active clears readiness. Both
                                            // outcomes move the timer to 30 s because the core
                                            // answered.
                                            case 99: // Status Request or KeepAlive - typically treated the same
                                                {
                                                    if (CoreDebug > 1)
                                                        CrestronConsole.PrintLine("Program - {0} - Core {1} @ {2} Process Method - EngineStatus\n", QSYSMain.progslot, CoreID, CoreIPAddress);
                                                    StatusEvent.Fire_OnCoreStatusEvent(new QSYSStatusChangeArgs(

                                                        (string)jdata["result"]["Platform"],
                                                        (string)jdata["result"]["State"],
                                                        (string)jdata["result"]["DesignName"],
                                                        (string)jdata["result"]["DesignCode"],
                                                        (bool)jdata["result"]["IsRedundant"],
                                                        (bool)jdata["result"]["IsEmulator"]));


                                                    if ((jdata["result"]["State"]).ToString().ToLower() == "active")
                                                    {
                                                        KeepAlive.Reset(30000, 30000);
                                                        delInitialized(1);
                                                        Init = 1;
                                                    }
                                                    else if ((jdata["result"]["State"]).ToString().ToLower() != "active")
                                                    {
                                                        KeepAlive.Reset(30000, 30000);
                                                        delInitialized(0);
                                                        Init = 0;
                                                    }

                                                    break;
                                                }
                                            // A true result marks the core ready. A false result
                                            // stops the timer, so no keepalives or retries run
                                            // until a send or a socket status change resets it.
                                            case 100: // Logged In
                                                {
                                                    if ((bool)jdata["result"])
                                                    {
                                                        KeepAlive.Reset(30000, 30000);
                                                        delInitialized(1);
                                                        Init = 1;
                                                        
                                                    }
                                                    else
                                                    {
                                                        KeepAlive.Stop();
                                                        delInitialized(0);
                                                        Init = 0;
                                                    }

                                                    break;
                                                }
                                            case 101:   // Automatic Poll of CrestronChangeGroup Setup
                                                {
                                                    // From here on, _pollRate changes are sent to the
                                                    // core, and later 2001 replies no longer resend the
                                                    // auto-poll request.
                                                    flagChangeGroupTimerCreated = true;

                                                    break;
                                                }
                                            // A single-control reply arrives as an object and a
                                            // multi-control reply as an array; each control goes
                                            // to the named control with the matching Name.
                                            case 1001:
                                                {
                                                    // The result is a single control object or an array
                                                    // of them.
                                                    lock (CoreNamedControls)
                                                    if (!(jdata["result"] is JArray))
                                                    {
                                                        JObject control = (JObject)jdata["result"];
                                                        CoreNamedControls[(string)control["Name"]].QSYSLinqResponse(control);                   // Send Linq to Matching Named Control

                                                        break;
                                                    }
                                                    else
                                                    {
                                                        JArray Controls = (JArray)jdata["result"];

                                                        foreach (JObject control in Controls)
                                                        {
                                                            CoreNamedControls[(string)control["Name"]].QSYSLinqResponse(control);             // Send Linq to Matching Named Control
                                                        }
                                                        break;
                                                    }

                                                }
                                            // Requests auto-poll of the control group only until
                                            // the core confirms it with id 101. The flag is
                                            // cleared on disconnect, so each new connection sets
                                            // it up again.
                                            case 2001:                      // Change Group Poll result
                                                {
                                                    if (!flagChangeGroupTimerCreated)               // Will turn on Automatic Polling
                                                    {
                                                        CoreChangeGroupAutoPoll.@params.Rate = PollRate;

                                                         QSYSSendData(JsonConvert.SerializeObject(CoreChangeGroupAutoPoll, Formatting.None));
                                                    }

                                                    break;
                                                }
                                            // Unlike 2001, this sends the component-group
                                            // auto-poll on every 2002 reply, because no flag
                                            // tracks it.
                                            case 2002:                      // Component Change Group result
                                                {
                                                    CoreChangeComponentGroupAutoPoll.@params.Rate = PollRate;
                                                    QSYSSendData(JsonConvert.SerializeObject(CoreChangeComponentGroupAutoPoll, Formatting.None));

                                                    break;
                                                }
                                            default:
                                                break;

                                        }
                                    }
                                    catch(Exception e)
                                    {
                                        CrestronConsole.PrintLine("Program - {0} - Core {1} @ {2} Process Result - Exception = {3}", QSYSMain.progslot, CoreID, CoreIPAddress, e.Message);
                                    }
                                    
                                }
                                else if (jdata["error"] != null)     // Will have error if the request failed
                                { //{"jsonrpc":"2.0","error":{"code":7,"message":"Comp.General.UCIEN returned an error: Invalid parameter"},"id":null}
                                    if (CoreDebug == 1)
                                        CrestronConsole.PrintLine("Program - {0} - Core {1} @ {2} Error {3}", QSYSMain.progslot, CoreID, CoreIPAddress, (string)jdata["error"]["message"]);

                                    // The same error text is logged and counted only once, even if
                                    // the core repeats it.
                                    if (!CoreErrorList.Contains((string)jdata["error"]["message"]))
                                    {
                                        CoreErrorList.Add((string)jdata["error"]["message"]);

                                        ErrorLog.Error("Program - {0} - Core {1} @ {2} Error {3}", QSYSMain.progslot, CoreID, CoreIPAddress, (string)jdata["error"]["message"]);

                                        delCoreErrors((ushort)CoreErrorList.Count);
                                    }
                                }
                            }
                        }; 
                    };
                }
            }
            catch (Exception e)
            { CrestronConsole.PrintLine("Message - {0}", e.Message); }
        }
        #endregion
#region Sending Commands & Requests
        /// <summary>
        /// Sends a Logon with id 100; the reply decides readiness in QSYSRXCallback. A failed
        /// serialize or send is only printed to the console.
        /// </summary>
        private void QSYSCoreLogin(string user, ushort pin)
        {
            try
            {
                CoreLogin.@params.User = user;
                CoreLogin.@params.Password = pin.ToString();

                QSYSSendData(JsonConvert.SerializeObject(CoreLogin, Formatting.None));
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("{0}", e.InnerException);
            }
        }

        /// <summary>
        /// When connected, each send pushes the next keepalive back to 30 s, so keepalives go out
        /// only on an idle link. When not connected, the data is dropped, the timer moves to 10 s
        /// and a new async connect starts.
        /// </summary>
        public void QSYSSendData(string data)
        {
            if (CoreClientStatus == 2)
            {
                KeepAlive.Reset(30000, 30000);                      // every 30 seconds we check the connection

                // The core expects a NUL after each message; for example "{}" becomes the three
                // bytes 7B 7D 00. Characters outside ASCII are encoded as '?'.
                byte[] bytes = Encoding.ASCII.GetBytes(data + '\x00');

                CoreClient.SendData(bytes, bytes.Length);

                if (CoreDebug == 6)
                    CrestronConsole.PrintLine("Program - {0} - Sending Command  {1} to Core {2} @ {3} \n", QSYSMain.progslot, data, CoreID, CoreIPAddress);
            }
            else
            {
                KeepAlive.Reset(10000,10000);                      // every 10 seconds we check the connection
                CoreClient.ConnectToServerAsync(QSYSCoreConnectCallback);
            }
        }

        /// <summary>
        /// Sends caller-supplied JSON only when connected and parseable. Unlike QSYSSendData, a
        /// disconnected core gets no reconnect attempt here; the string is only noted in the error
        /// log.
        /// </summary>
        public void QSYSCustomString(string sData)
        {
            if (CoreClientStatus == 2)
            {
                if (ValidateJSON(sData))
                {
                    QSYSSendData(sData);

                }
                else
                {
                    if (CoreDebug > 10)
                        CrestronConsole.PrintLine("Program - {0} - Invalid JSON Format - {1} on Core {2} @ {3} \n", QSYSMain.progslot, sData, CoreID, CoreIPAddress);

                    ErrorLog.Notice("Program - {0} - Invalid JSON Format - {1} on Core {2} @ {3} \n", QSYSMain.progslot, sData, CoreID, CoreIPAddress);
                }
            }
            else
                ErrorLog.Notice("Program - {0} - Cannot Send custom Command - {1} on Core {2} @ {3}, Core is not connected. \n", QSYSMain.progslot, sData, CoreID, CoreIPAddress);
        }

        /// <summary>
        /// JToken.Parse accepts any JSON value, so text such as 5 or true passes as well as an
        /// object or array.
        /// </summary>
        internal bool ValidateJSON(string s)
        {
            try
            {
                JToken.Parse(s);
                return true;
            }
            catch (JsonReaderException e)
            {
                ErrorLog.Error("Program - {0} - Invalid JSON Format - {1} on Core {2} @ {3} \n", QSYSMain.progslot, e.Message, CoreID, CoreIPAddress);
                return false;
            }
            
        }

#endregion
#region Event Handling

        /// <summary>
        /// Forwards connection changes to onCoreChangeEvent subscribers, with this core as the
        /// sender in place of the internal event source.
        /// </summary>
        internal void ConnectionStatusChange(object sender, QSYSCoreChangeArgs CoreArgs)
        {
            if (CoreDebug > 0)
                CrestronConsole.PrintLine("Program - {0} - QSYS Core {1}, Connection Status = {2} @ IP {3}", QSYSMain.progslot, CoreID, CoreClientStatus, CoreIPAddress);

            coreChangeHandlers(this, CoreArgs);
        }


        /// <summary>
        /// Forwards engine status to onCoreStatusChangeEvent subscribers, with this core as the
        /// sender.
        /// </summary>
        internal void CoreStatusChange(object sender, QSYSStatusChangeArgs StatusArgs)
        {
            if (CoreDebug > 0)
                CrestronConsole.PrintLine("Program - {0} - QSYS Core {1}, StatusChangeEvent @ IP {2}", QSYSMain.progslot, CoreID, CoreIPAddress);

            coreStatusHandlers(this, StatusArgs);
        }
#endregion
#endregion
    }
 }
