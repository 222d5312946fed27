using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Melbevia.Platform.Localization
{
	/// <summary>
	/// Contract for applying localized text to controls.
	/// </summary>
	public interface IControlTextManager : IDisposable
	{
		/// <summary>
		/// Applies localized text to the control and the components in the container.
		/// </summary>
		/// <param name="baseControl">The control to apply the text to.</param>
		/// <param name="container">The container holding the control's components.</param>
		void ApplyText(Control baseControl, IContainer container);
	}
}
