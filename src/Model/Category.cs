using System;

namespace Talrotro.EMSX.ControlPanel.Model
{
	/// <summary>
	/// The category of a field.
	/// </summary>
	[Flags]
	public enum Category
	{
		/// <summary>
		/// Distinct bits, so categories combine with |; Order|Fill is 0x05.
		/// </summary>
		Order = 0x01,
		Route = 0x02,
		Fill = 0x04,
		Input = 0x08,
		Subscription = 0x10,
		System = 0x20,
		/// <summary>
		/// The must-have fields: every System field is required.
		/// </summary>
		Required = System,
		User = 0x40
	}
}
