/*
 * Reads the live state of a keyboard key through the user32 GetKeyState call and reports whether
 * the key is held down or toggled on, such as Caps Lock.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace SourceCode.Management.Controls
{
	public abstract class Keyboard
	{
		#region Win32 Native Methods

		[DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
		private static extern short GetKeyState(int keyCode);

		#endregion //Win32 Native Methods

		#region Private Methods

		private static KeyStates GetKeyState(Keys key)
		{
			KeyStates state = KeyStates.None;

			// The short result is widened to int for the masks. For example, -127 (0xFF81) has
			// both bit 0x8000 and bit 1 set, giving Down | Toggled.
			short retVal = GetKeyState((int)key);

			// If the high-order bit is 1, the key is down; otherwise, it is up.
			if ((retVal & 0x8000) == 0x8000)
				state |= KeyStates.Down;

			// If the low-order bit is 1, the key is toggled. 
			if ((retVal & 1) == 1)
				state |= KeyStates.Toggled;

			return state;
		}

		#endregion //Private Methods

		#region Public Methods

		public static bool IsKeyDown(Keys key)
		{
			return KeyStates.Down == (GetKeyState(key) & KeyStates.Down);
		}

		public static bool IsKeyToggled(Keys key)
		{
			return KeyStates.Toggled == (GetKeyState(key) & KeyStates.Toggled);
		}

		#endregion //Public Methods

		#region KeyStates Enum

		/// <summary>
		/// Flags values so that one call can report both states at once; each public check masks
		/// out one bit.
		/// </summary>
		[Flags]
		private enum KeyStates
		{
			None = 0,
			Down = 1,
			Toggled = 2
		}

		#endregion
	}
}
