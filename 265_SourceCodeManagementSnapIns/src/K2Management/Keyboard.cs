using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace SourceCode.Management.SnapIns.K2Management
{
	/// <summary>
	/// Summary description for Keyboard. Wraps all the keyboard calls required.
	/// </summary>
	public abstract class Keyboard
	{
		/// <summary>
		/// Summary for KeyStates
		/// </summary>
		[Flags]
		private enum KeyStates
		{
			/// <summary>
			/// None
			/// </summary>
			None = 0,
			/// <summary>
			/// Down
			/// </summary>
			Down = 1,
			/// <summary>
			/// Toggled
			/// </summary>
			Toggled = 2
		}

		/// <summary>
		/// The extern and the managed wrapper share a name and differ only by parameter type, int
		/// versus Keys.
		/// </summary>
		[DllImport("user32.dll", CharSet=CharSet.Auto, ExactSpelling=true)]
		static extern short GetKeyState(int keyCode);

		/// <summary>
		/// Turns the raw short into flags. Bit 15 set means the key is down, and bit 0 set means it
		/// is toggled, as with Caps Lock on.
		/// </summary>
		static KeyStates GetKeyState(Keys key)
		{
			KeyStates state = KeyStates.None;

			short retVal = GetKeyState((int)key);

			//If the high-order bit is 1, the key is down
			//otherwise, it is up.
			if ((retVal & 0x8000) == 0x8000)
				state |= KeyStates.Down;

			//If the low-order bit is 1, the key is toggled.
			if ((retVal & 1) == 1)
				state |= KeyStates.Toggled;

			return state;
		}

		/// <summary>
		/// Check to see if the key is in the down state.
		/// </summary>
		public static bool IsKeyDown(Keys key)
		{
			// Only the Down bit is tested, so a locked key reads as down only while pressed.
			return KeyStates.Down == (GetKeyState(key) & KeyStates.Down);
		}

		/// <summary>
		/// Check to see if the key is in the toggled (locked) state
		/// </summary>
		public static bool IsKeyToggled(Keys key)
		{
			return KeyStates.Toggled == (GetKeyState(key) & KeyStates.Toggled);
		}
	}
}
