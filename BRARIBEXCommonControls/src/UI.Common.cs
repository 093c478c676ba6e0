using System.Windows.Controls;
using Microsoft.Phone.Controls;



namespace BRARIBEX.Common.Controls
{
	/// <summary>
	/// The custom user control with neccessary commands to inherit.
	/// </summary>
	public abstract class CompCtrlBase : UserControl {
		/// <summary>
		/// Holds the value only; changing it does nothing unless a subclass overrides it.
		/// </summary>
		public virtual PageOrientation PageOrientation { get; set;}

		protected CompCtrlBase() {}
	}
}
