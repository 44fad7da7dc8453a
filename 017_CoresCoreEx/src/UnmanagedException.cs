/*
 * Exception subtype carrying only a message, which it passes to the base constructor.
 */
#pragma warning disable
using System;

namespace Cores.CoreEx
{
	#region unmanaged exceptions
	public class UnmanagedException:Exception
	{
		public UnmanagedException( string s ):base(s)
		{}
	}

	#endregion
}
