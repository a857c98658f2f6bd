// Stand-in for the control processor's SDK (namespace Crestron.SimplSharp): only the members the
// library calls, on the console, standard error and real timers.
using System;
using System.Threading;

namespace Crestron.SimplSharp
{
	public static class CrestronConsole
	{
		public static void PrintLine(string format, params object[] args)
		{ Console.WriteLine(args.Length == 0 ? format : string.Format(format, args)); }
	}

	public static class ErrorLog
	{
		public static void Notice(string format, params object[] args)
		{ Console.Error.WriteLine("Notice: " + string.Format(format, args)); }

		public static void Error(string format, params object[] args)
		{ Console.Error.WriteLine("Error: " + string.Format(format, args)); }
	}

	public static class InitialParametersClass
	{
		/// <summary>The program slot this program runs in; the stand-in always runs in slot 1.</summary>
		public static uint ApplicationNumber { get { return 1; } }
	}

	public class SimplSharpString
	{
		private readonly string text;

		private SimplSharpString(string s) { text = s; }

		public static implicit operator SimplSharpString(string s) { return new SimplSharpString(s); }

		public override string ToString() { return text; }
	}

	public class Stopwatch : System.Diagnostics.Stopwatch { }

	public delegate void CTimerCallbackFunction(object userSpecific);

	/// <summary>Times in milliseconds; the callback runs on a thread-pool thread.</summary>
	public class CTimer
	{
		private readonly Timer timer;

		public CTimer(CTimerCallbackFunction callback, object userSpecific, long dueTime, long repeatPeriod)
		{ timer = new Timer(o => callback(o), userSpecific, dueTime, repeatPeriod); }

		public void Reset(long dueTime, long repeatPeriod) { timer.Change(dueTime, repeatPeriod); }

		public void Stop() { timer.Change(Timeout.Infinite, Timeout.Infinite); }
	}
}
