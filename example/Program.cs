// The host's part: creates core 1, joins named controls and components to it one command a line,
// and prints every event, delegate call and list item that comes back.
// Usage: dotnet run --project example -- ADDRESS [USER PIN]
using System;
using System.Collections.Generic;
using QSYSControlV4_2;

class Program
{
	static void Main(string[] args)
	{
		// Every control and component below is added with 1, the same number as this CoreID.
		var core = new QSYSCore { CoreID = 1 };
		core.delInitialized = v => Console.WriteLine("initialized: " + v);
		core.delCoreErrors = v => Console.WriteLine("core errors: " + v);
		core.onCoreChangeEvent += (o, e) => Console.WriteLine("connection: " + e.Status);
		core.onCoreStatusChangeEvent += (o, e) => Console.WriteLine("status: {0} {1} design {2} ({3}) redundant {4} emulator {5}",
			e.Platform, e.State, e.DesignName, e.DesignCode, e.IsRedundant, e.IsEmulator);
		// With only two arguments no user or pin is set.
		if (args.Length >= 3) { core.User = args[1]; core.Pin = ushort.Parse(args[2]); }
		// The address is assigned last, after all handlers are attached. The tests show that
		// assigning it starts the connection, so the first connection event is printed.
		core._CoreIPAddress = args[0];

		var controls = new Dictionary<string, QSYSNamedControl>();
		var components = new Dictionary<string, QSYSNamedComponent>();
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			// The line splits into at most three words: the command, a name, and the rest with its
			// spaces kept. For example, "dbramp Gain -60 250" gives "dbramp", "Gain" and "-60
			// 250".
			string[] w = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0) continue;
			if (w[0] == "quit") break;
			try
			{
				switch (w[0])
				{
					case "control":
					case "list":
						{
							// A repeated name builds a new control and replaces the dictionary
							// entry; the earlier object keeps its handler.
							var c = new QSYSNamedControl();
							string name = w[1];
							c.OnNamedControlEvent += (o, e) => Print(name, e);
							if (w[0] == "control")
								c.AddNamedControl(name, 1);
							else
							{
								c.delItemCount = n => Console.WriteLine("{0} items: {1}", name, n);
								c.delItemSelected = s => Console.WriteLine("{0} selected: {1}", name, s);
								// A missing third word throws IndexOutOfRangeException, which is
								// reported below as a bad command.
								c.AddListNamedControl(name, 1, int.Parse(w[2]));
							}
							controls[name] = c;
							break;
						}
					case "component":
						// Each component name is registered with the core only once; later lines
						// just add controls, and w[2] as the control name may contain spaces.
						if (!components.TryGetValue(w[1], out var component))
						{
							string name = w[1];
							components[name] = component = new QSYSNamedComponent { Component = name };
							core.RegisterNamedComponent(component, name);
							component.OnComponentControlEvent += (o, e) => Print("component " + name, e);
						}
						component.AddControl(w[2], 1);
						break;
					// In the tests, 25 gives an AutoPoll Rate of 2.5.
					case "pollrate": core._pollRate = int.Parse(w[1]); break;
					case "address": core._CoreIPAddress = w[1]; break;
					// Substring(7) skips "custom" and its space; the rest is passed on unchanged.
					case "custom": core.QSYSCustomString(line.Trim().Substring(7)); break;
					default:
						// Every other command needs an existing control; w[1] missing throws and
						// is reported as a bad command.
						if (!controls.TryGetValue(w[1], out var control))
						{
							Console.WriteLine("no control {0}: create it with control or list", w[1]);
							break;
						}
						string[] a = w.Length > 2 ? w[2].Split(' ') : new string[0];
						switch (w[0])
						{
							case "poll": control._Poll = ushort.Parse(a[0]); break;
							// Tenths of a dB: in the tests, -125 is sent as Value -12.5.
							case "db": control._dbValue = short.Parse(a[0]); break;
							// RampTime is set first because assigning the value sends the request.
							// In the tests, a RampTime of 250 with 40 gives Ramp 2.5 and Position
							// 0.4.
							case "dbramp": control.RampTime = short.Parse(a[1]); control._dbValueRamp = short.Parse(a[0]); break;
							// In the tests, values above 100 send nothing.
							case "rel": control._RelValue = ushort.Parse(a[0]); break;
							case "relramp": control.RampTime = short.Parse(a[1]); control._RelValueRamp = ushort.Parse(a[0]); break;
							// Uses the whole rest of the line, spaces included, or an empty string
							// when there is none.
							case "string": control._StringValue = w.Length > 2 ? w[2] : ""; break;
							case "dir": control._dirValue = short.Parse(a[0]); break;
							case "trigger": control.TriggerBtn(); break;
							// Items count from 1; in the tests, 0 or a number past the end sends
							// nothing.
							case "select": control.ListItemSelect(int.Parse(a[0])); break;
							case "snapsave": control.SnapShotSave(ushort.Parse(a[0])); break;
							case "snapload": control.RampTime = short.Parse(a[1]); control.SnapShotLoad(ushort.Parse(a[0])); break;
							default: Console.WriteLine("unknown command " + w[0]); break;
						}
						break;
				}
			}
			catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is OverflowException)
			{
				Console.WriteLine("bad command: " + line);
			}
		}
	}

	static void Print(string name, QSYSNamedControlChangeArgs e)
	{
		// A positive lIndex marks a list item event; everything else is a value event with dB in
		// tenths.
		if (e.lIndex > 0)
			Console.WriteLine("{0} item {1}: {2} {3}", name, e.lIndex, e.lsValue, e.lfsValue);
		else
			Console.WriteLine("{0}: rel {1}% dB {2} (tenths) string \"{3}\" dir {4}", name, e.relValue, e.dBValue, e.sValue, e.dirValue);
	}
}
