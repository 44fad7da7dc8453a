/*
 * Exposes a value list from GetValues(true), built on first access and then cached.
 */
namespace Common.Config.Helpers
{
	public class AvailableCOMPortsFull : AvailableCOMPorts
	{
		public override System.Collections.Generic.List<object> Values
		{
			get
			{
				// A null result from GetValues leaves m_values null, so it reruns next access.
				return this.m_values ?? (this.m_values = this.GetValues(true));
			}
		}
	}
}
