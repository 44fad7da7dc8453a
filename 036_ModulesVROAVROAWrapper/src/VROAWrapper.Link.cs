using System;

namespace Modules.VROA.VROAWrapper
{
	public partial class VROAWrapper
	{
		/// <summary>
		/// Starts the link to the controller application on the port, under the host's main window. The link's
		/// callbacks then reach this wrapper. Returns false when the link cannot start.
		/// </summary>
		public bool Open(IntPtr hWnd, ushort port)
		{
			NativeMethods.Instance = this;
			RegisterCallbacks();

			m_hWnd = new IntPtr(NativeMethods.InitVROA(hWnd.ToInt32(), port));
			m_isOpen = m_hWnd.ToInt32() != 0;
			return m_isOpen;
		}

		/// <summary>
		/// Stops the link and destroys its window; does nothing when the wrapper is not open.
		/// </summary>
		public void Close()
		{
			if (!m_isOpen)
				return;

			NativeMethods.CloseVROA();
			DestroyHostWindow();
			m_isOpen = false;
		}

		public string RewardsTitles
		{
			set
			{
				NativeMethods.SetRewardsTitles(value);
			}
		}
	}
}
