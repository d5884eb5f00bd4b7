/*
 * Maps keys to handlers in one lazily created shared instance and, as a message filter, checks
 * each message before dispatch; on a key-up it runs that key's handler, whose result decides
 * whether the message is consumed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using UI.Common;

namespace CardProduction
{
	class ShortcutsManager : IMessageFilter
	{
		const int WM_KEYDOWN = 0x100;
		const int WM_KEYUP = 0x101;
		Dictionary<Keys, ShortcutEventHandler> definitions;

		[System.Runtime.InteropServices.DllImport("user32.dll")]
		static extern short GetKeyState(Keys key);

		static ShortcutsManager instance;

		ShortcutsManager()
		{
			definitions = new Dictionary<Keys, ShortcutEventHandler>();
		}

		public static ShortcutsManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new ShortcutsManager();
				}
				return instance;
			}
		}

		public void AddKeyDefinition(Keys key, ShortcutEventHandler action)
		{
			// Registering a key again replaces its handler.
			definitions[key] = action;
		}

		public bool PreFilterMessage(ref Message m)
		{
			try
			{
				bool result = false;
				if (m.Msg == WM_KEYUP)
				{
					// WParam holds only the virtual key code, so definitions with modifier flags
					// never match.
					result = OnKeyUp((Keys)(int)m.WParam);
				}
				return result;
			}
			catch (Exception ex)
			{
				UI.Common.UIHelpers.ErrorBox(null, ex, false);
				return false;
			}
		}

		bool OnKeyUp(Keys key)
		{
			bool retVal = false;
			ShortcutEventHandler handler = null;
			if (definitions.TryGetValue(key, out handler))
			{
				retVal = handler(key);
			}
			return retVal;
		}
	}
}
