using System;
using System.Linq;
using Crestron.SimplSharp;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QSYSControlV4_2
{
	/// <summary>
	/// Binds one design-defined named control on one core to the control program: setters serialize
	/// a JSON-RPC request onto the core connection, and QSYSLinqResponse turns change-group data
	/// back into events.
	/// </summary>
	public class QSYSNamedControl
	{
		public string NamedControl = "";
		public List<string> myList = new List<string>();
		public QSYSNamedControlEvent myNamedControlEvent = new QSYSNamedControlEvent();
		public ushort ID;
		internal QSYSCore myCore;
		internal HTMLFormat Formatter;
		public ushort Poll;
		public short RampTime = 0;
		public short dbValue = 0;
		public ushort RelValue = 101;
		public string StringValue = "";
		public short DirValue;
		public delegate void ListItemSelected(SimplSharpString SelectedItem);
		private ListItemSelected _delItemSelected;
		public ListItemSelected delItemSelected
		{
			get { return _delItemSelected; }
			set { _delItemSelected = value; }
		}
		public delegate void ListItemCount(ushort ItemCount);
		private ListItemCount _delItemCount;
		public ListItemCount delItemCount
		{
			get { return _delItemCount; }
			set { _delItemCount = value; }
		}

		#region Event Forwarder for named controls
		// Create an anonymous handler registered with a public event and use it to call a private event.  We need this for dealing with multiple instances of this class
		private event EventHandler<QSYSNamedControlChangeArgs> _OnNamedControlEvent = delegate { };
        /// <summary>
        /// Event is fired when the change group receives data from the core
        /// </summary>
        public event EventHandler<QSYSNamedControlChangeArgs> OnNamedControlEvent
        {
            add
            {
                // Skips a handler already in the invocation list, so registering the same handler
                // twice still fires it once per change.
                if (!_OnNamedControlEvent.GetInvocationList().Contains(value))
                    _OnNamedControlEvent += value;
            }
            remove { _OnNamedControlEvent -= value; }
        }

		/// <summary>
		/// Relays events from this instance's own myNamedControlEvent, keeping each instance's
		/// subscribers apart from other instances of this class.
		/// </summary>
		public void NamedControlEventHandler(object sender, QSYSNamedControlChangeArgs rxData)
		{ _OnNamedControlEvent(null, rxData); }

		protected void SendData(string sData)
		{ myCore.QSYSSendData(sData); }
		#endregion		

		#region NamedControls Manually Added
		/// <summary>
		/// _ID must already be a key in QSYSMain.Cores; if it is not, only a console line is
		/// printed and myCore stays null, so later setters that read myCore.Init would throw.
		/// </summary>
		public void AddNamedControl(string Name, ushort _ID)
		{
			NamedControl = Name; ID = _ID;
			if (QSYSMain.Cores.ContainsKey(_ID))
			{
				myCore = QSYSMain.Cores[_ID].RegisterNamedControl(this, Name);
				if (myCore != null)
				{
					if (myCore.CoreDebug == 5)
						CrestronConsole.PrintLine("Program - {0} - Core {1} has been initialized", QSYSMain.progslot, _ID);
					myNamedControlEvent.OnNamedControlEvent += new EventHandler<QSYSNamedControlChangeArgs>(NamedControlEventHandler);
				}
			}
			else CrestronConsole.PrintLine("Program - {0} - Core {1} has not been initialized", QSYSMain.progslot, _ID);
		}
		/// <summary>
		/// Same as AddNamedControl but also creates the Formatter used for list choices that carry
		/// Text and Color; call this one for list controls.
		/// </summary>
		public void AddListNamedControl(string Name, ushort _ID, int Size)
		{
			NamedControl = Name; ID = _ID;
			Formatter = new HTMLFormat(Size);
			if (QSYSMain.Cores.ContainsKey(_ID))
			{
				myCore = QSYSMain.Cores[_ID].RegisterNamedControl(this, Name);
				if (myCore != null)
				{
					if (myCore.CoreDebug == 5)
						CrestronConsole.PrintLine("Program - {0} - Core {1} has been initialized", QSYSMain.progslot, _ID);
					myNamedControlEvent.OnNamedControlEvent += new EventHandler<QSYSNamedControlChangeArgs>(NamedControlEventHandler);
				}
			}
			else CrestronConsole.PrintLine("Program - {0} - Core {1} has not been initialized", QSYSMain.progslot, _ID);
		}
		#endregion

		#region QSYS JSON
		
		/// <summary>
		/// One request object shared by every numeric setter; each setter nulls the fields it does
		/// not use so the ignore-null serializer sends only Position or Value, never both.
		/// </summary>
		protected SetNamedControl QSYSControlSet = new SetNamedControl()
		{
			jsonrpc = "2.0", //Must match the version of JSON-RPC from the old protocol.
			id = 1001,       //Arbitrary integer id; the same id is returned in the response
			method = "Control.Set",   //Always equal to “Control.Set” when sent
			@params = new ParamsSetNamedControl()
			{
				Name = "",      //Name of a design-defined, named control.
				Position = 0.00,      //Optional. Relative position, where the minimum control value is 0 and the maximum is 1. “Position” can be any decimal value between 0 and 1. Specify “Position” exclusively for control types that use relative values, such as knobs or sWitches.
				Ramp = 0.00,          //Optional. Used only for float-type controls, such as faders, to move the position to the target “Position” value over “Ramp” seconds. (0=instantaneous)
				dValue = 0m           //Optional. Used only for integer or float-type controls. specify an absolute value in dB, Hz, etc. Do not use both “Position” and “Value” in the same method call. Changing “Value” automatically changes “Position”, and vice versa.
			}
		};

		protected SetNamedControlString QSYSControlSetString = new SetNamedControlString()
		{
			jsonrpc = "2.0", //Must match the version of JSON-RPC from the old protocol.
			id = 1001,       //Arbitrary integer id; the same id is returned in the response
			method = "Control.Set",   //Always equal to “Control.Set” when sent
			@params = new ParamsSetNamedControlString()
			{
				Name = "",      //Name of a design-defined, named control.
				Value = ""      //Used with some control types, such as text, to define the value to use when setting the control.
			}
		};
		/// <summary>
		/// AddControl and Remove share this object; only method and Controls change per call.
		/// </summary>
		private JSONAddRemoveNamedControls QSYSChangeGroupAddRemove = new JSONAddRemoveNamedControls()
		{
			jsonrpc = "2.0", //Must match the version of JSON-RPC from the old protocol.
			id = 2001,       //Arbitrary integer id; the same id is returned in the response
			method = "",
			@params = new JSONParamsAddRemoveNamedControls()
			{
				Id = QSYSCore.ConstChangeGroup,
				Controls = new List<string>()
			}
		};
		protected JSONSnapShot QSYSSnapshotSave = new JSONSnapShot()
		{
			jsonrpc = "2.0",
			id = 3001,
			method = "Snapshot.Save",
			@params = new JSONSnapShotParams()
			{
				Name = "",
				Bank = 0
			}
		};
		/// <summary>
		/// Ramp here is replaced with RampTime / 100 on every load, so the 5 is never sent.
		/// </summary>
		protected JSONSnapShot QSYSSnapshotLoad = new JSONSnapShot()
		{
			jsonrpc = "2.0",
			id = 3002,
			method = "Snapshot.Load",
			@params = new JSONSnapShotParams()
			{
				Name = "",
				Bank = 0,
				Ramp = 5
			}
		};

		private JsonSerializerSettings JSONNamedControlIgnoreNull = new JsonSerializerSettings
		{
			NullValueHandling = NullValueHandling.Ignore,
		};

		#endregion

		#region QSYS JSON Properties
		public ushort _Poll
		{
			get { return this.Poll; }
			set
			{
				// Only sends when the core reports Init > 0, but Poll is stored either way, so a
				// value set before init is not sent again automatically.
				if (myCore != null && myCore.Init > 0)
				{
					//Creates and sends the JSON string that puts the Named Controlin the Change Group.
					QSYSChangeGroupAddRemove.@params.Controls = new List<string>() { this.NamedControl };
					// Any nonzero value subscribes the control; zero unsubscribes it.
					if (value > 0)
					{ QSYSChangeGroupAddRemove.method = "ChangeGroup.AddControl"; }
					else
					{ QSYSChangeGroupAddRemove.method = "ChangeGroup.Remove"; }
					this.myCore.QSYSSendData(JsonConvert.SerializeObject(QSYSChangeGroupAddRemove, Formatting.None, JSONNamedControlIgnoreNull));
				}
				this.Poll = value;
			}
		}
		public short _dbValue
		{
			get { return this.dbValue; }
			set
			{
                // Nothing is stored here; dbValue changes only from core feedback, so repeated
                // equal requests are dropped until the core reports back.
                if (this.dbValue != value && myCore.Init > 0)
				{
                    this.QSYSControlSet.@params.Position = null;
					// Input is tenths of a dB: -125 is sent as -12.5.
					this.QSYSControlSet.@params.dValue = (decimal)value / 10;
                    this.QSYSControlSet.@params.Ramp = null;
					this.QSYSControlSet.@params.Name = this.NamedControl;
					this.myCore.QSYSSendData(JsonConvert.SerializeObject(this.QSYSControlSet, Formatting.None, JSONNamedControlIgnoreNull));
				}
			}
		}
		public short _dbValueRamp
		{
			get { return this.dbValue; }
			set
			{
				if (this.dbValue != value && myCore.Init > 0)
				{
					this.QSYSControlSet.@params.Position = null;
					this.QSYSControlSet.@params.dValue = (decimal)value / 10;
                    this.QSYSControlSet.@params.Ramp = (double)RampTime / 100;
					this.QSYSControlSet.@params.Name = this.NamedControl;
					this.myCore.QSYSSendData(JsonConvert.SerializeObject(this.QSYSControlSet, Formatting.None, JSONNamedControlIgnoreNull));
				}
			}
		}
		public ushort _RelValue
		{
			get { return this.RelValue; }
			set
			{
				if (this.RelValue != value && myCore.Init > 0)
				{
					// Input is a percent; 0 to 100 maps to Position 0.00 to 1.00, and values above
					// 100 are dropped.
					if (value >= 0 && value <= 100)
					{
						this.QSYSControlSet.@params.Position = (double)value / 100;
						this.QSYSControlSet.@params.dValue = null;
						this.QSYSControlSet.@params.Ramp = null;
						this.QSYSControlSet.@params.Name = this.NamedControl;
						this.myCore.QSYSSendData(JsonConvert.SerializeObject(this.QSYSControlSet, Formatting.None, JSONNamedControlIgnoreNull));
					}
				}
			}
		}
        public ushort _RelValueRamp
        {
            get { return this.RelValue; }
            set
            {
                if (this.RelValue != value && myCore.Init > 0)
                {
                    if (value >= 0 && value <= 100)
                    {
                        this.QSYSControlSet.@params.Position = (double)value / 100;
                        this.QSYSControlSet.@params.dValue = null;
                        this.QSYSControlSet.@params.Ramp = (double)RampTime / 100;
                        this.QSYSControlSet.@params.Name = this.NamedControl;
                        this.myCore.QSYSSendData(JsonConvert.SerializeObject(this.QSYSControlSet, Formatting.None, JSONNamedControlIgnoreNull));
                    }
                }
            }
        }
        //Named Control Properties

		public string _StringValue
		{
			get { return this.StringValue; }
			set
			{
				// Sent only when different from the last value reported by the core.
				if (this.StringValue != value && myCore.Init > 0)
				{
					this.QSYSControlSetString.@params.Value = value;
					this.QSYSControlSetString.@params.Name = this.NamedControl;
					this.myCore.QSYSSendData(JsonConvert.SerializeObject(this.QSYSControlSetString, Formatting.None, JSONNamedControlIgnoreNull));
				}
			}
		}
        //Named Control Functions
        public void TriggerBtn()
        {
            if (myCore.Init > 0)
            {
                // Position 1 drives the control to its maximum; no release is sent.
                this.QSYSControlSet.@params.Position = 1;
                this.QSYSControlSet.@params.dValue = null;
                this.QSYSControlSet.@params.Ramp = null;
                this.QSYSControlSet.@params.Name = this.NamedControl;
                this.myCore.QSYSSendData(JsonConvert.SerializeObject(this.QSYSControlSet, Formatting.None, JSONNamedControlIgnoreNull));
            }
        }

        public short _dirValue
        {
            get { return this.DirValue; }
            set
            {
                // Sent on every set, with no change check, and the value goes out as a whole
                // number, not tenths.
                if (myCore.Init > 0)
                {
                    this.QSYSControlSet.@params.Position = null;
                    this.QSYSControlSet.@params.dValue = value;
                    this.QSYSControlSet.@params.Ramp = null;
                    this.QSYSControlSet.@params.Name = this.NamedControl;
                    this.myCore.QSYSSendData(JsonConvert.SerializeObject(this.QSYSControlSet, Formatting.None, JSONNamedControlIgnoreNull));
                }
            }
        }

		/// <summary>
		/// item is 1-based; 0 or anything past myList.Count is ignored.
		/// </summary>
		public void ListItemSelect(int item)
		{
			if (item > 0 && item <= myList.Count && myCore.Init > 0)
			{
				item--;
				// These clear the numeric request, which is not sent here; the string request
				// carries the choice.
				this.QSYSControlSet.@params.Position = null;
				this.QSYSControlSet.@params.dValue = null;
				this.QSYSControlSet.@params.Ramp = null;
				this.QSYSControlSetString.@params.Value = myList[item];
				this.QSYSControlSetString.@params.Name = this.NamedControl;
				this.myCore.QSYSSendData(JsonConvert.SerializeObject(this.QSYSControlSetString, Formatting.None, JSONNamedControlIgnoreNull));
			}
		}

		public void SnapShotSave(ushort bank)
		{
			if (myCore.Init > 0)
			{
				// The snapshot is addressed by this control's name, so for snapshots NamedControl
				// holds the snapshot name.
				this.QSYSSnapshotSave.@params.Name = NamedControl;
				this.QSYSSnapshotSave.@params.Bank = bank;
				this.myCore.QSYSSendData(JsonConvert.SerializeObject(this.QSYSSnapshotSave, Formatting.None, JSONNamedControlIgnoreNull));
			}
		}

		public void SnapShotLoad(ushort bank)
		{
			if (myCore.Init > 0)
			{
				this.QSYSSnapshotLoad.@params.Name = NamedControl;
				this.QSYSSnapshotLoad.@params.Bank = bank;
				this.QSYSSnapshotLoad.@params.Ramp = RampTime / 100;
				this.myCore.QSYSSendData(JsonConvert.SerializeObject(this.QSYSSnapshotLoad, Formatting.None, JSONNamedControlIgnoreNull));
			}
		}
		#endregion

		#region QSYS Linq Responses
		public void QSYSLinqResponse(JObject jData)
		{
			// Without a Choices field this is a plain value update; Position and Value must both
			// be present or the float casts throw.
			if (jData["Choices"] == null)
			{
				// Position 0.5 becomes RelValue 50.
				this.RelValue = Convert.ToUInt16(((float)jData["Position"]) * 100);
				var FloatValue = (float)jData["Value"];
				// Rebuilds tenths from one decimal place: -12.5 gives "-12.5" then -125. A value
				// between -1 and 1 drops its leading zero under "#.0", e.g. 0.5 gives ".5" then 5.
				// Tenths beyond a short's range, such as 5000 Hz, are held at its limit.
				var TenthsText = FloatValue.ToString("#.0");
				this.dbValue = (short)Math.Clamp(long.Parse(TenthsText.Replace(".", "")), short.MinValue, short.MaxValue);
				this.DirValue = Convert.ToInt16(((float)jData["Value"]));
				this.StringValue = (string)jData["String"];
				myNamedControlEvent.Fire_OnNamedControlChange(new QSYSNamedControlChangeArgs(this.RelValue, this.dbValue, this.StringValue,this.DirValue));
			}
			else
			{
				JArray Items = (JArray)jData["Choices"];
				if (Items.Count > 0)
				{
					myList.Clear();
					ushort i = 1;
					SimplSharpString SelItem = (string)jData["String"];
					// Both list delegates must be assigned before any list data arrives, or these
					// calls throw.
					delItemSelected(SelItem);
					// A brace anywhere in the choices means each entry is a JSON string with Text
					// and Color; otherwise entries are plain text.
					if (jData["Choices"].ToString().Contains("{"))
					{
						delItemCount((ushort)Items.Count);
						foreach (string rItem in Items)
						{
							// Strips escaping backslashes before parsing each entry as its own
							// object.
							string s = rItem.Replace("\\", "");
							JObject part = JObject.Parse(s);
							string f = Formatter.FormatString((string)part["Text"], (string)part["Color"]);
							myNamedControlEvent.Fire_OnNamedControlChange(new QSYSNamedControlChangeArgs(i, (string)part["Text"], f));
							// Only Text is kept, so ListItemSelect sends the plain text back, not
							// the formatted string.
							myList.Add((string)part["Text"]);
							i += 1;
						}
					}
					else
					{
						delItemCount((ushort)Items.Count);
						foreach (string rItem in Items)
						{
							myNamedControlEvent.Fire_OnNamedControlChange(new QSYSNamedControlChangeArgs(i, rItem));
							myList.Add(rItem);
							i += 1;
						}
					}
				}
				else
				{
					this.RelValue = Convert.ToUInt16(((float)jData["Position"]) * 100);
					var FloatValue = (float)jData["Value"];
					var TenthsText = FloatValue.ToString("#.0");
					this.dbValue = (short)Math.Clamp(long.Parse(TenthsText.Replace(".", "")), short.MinValue, short.MaxValue);
					this.DirValue = Convert.ToInt16(((float)jData["Value"]));
					this.StringValue = (string)jData["String"];
					myNamedControlEvent.Fire_OnNamedControlChange(new QSYSNamedControlChangeArgs(this.RelValue, this.dbValue, this.StringValue,this.DirValue));
				}
			}
		}
		#endregion
	}
}
