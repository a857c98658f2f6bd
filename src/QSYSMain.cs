using System.Collections.Generic;
using Crestron.SimplSharp;

namespace QSYSControlV4_2
{
	/// <summary>
	/// The cores of this program by their ID, shared by every core, named control and named component.
	/// </summary>
	public static class QSYSMain
	{
		public static Dictionary<ushort, QSYSCore> Cores = new Dictionary<ushort, QSYSCore>();
		public static uint progslot = InitialParametersClass.ApplicationNumber;

		/// <summary>
		/// Returns false and adds nothing when the ID is already taken.
		/// </summary>
		public static bool AddCore(QSYSCore core, ushort id)
		{
			if (Cores.ContainsKey(id))
				return false;
			Cores.Add(id, core);
			return true;
		}
	}
}
