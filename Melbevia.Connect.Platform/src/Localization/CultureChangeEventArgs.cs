using System;
using System.Globalization;

namespace Melbevia.Platform.Localization
{
	/// <summary>
	/// Event arguments for the <see cref="IContextCultureNotifier.CultureChanged"/> event.
	/// </summary>
	public class CultureChangeEventArgs : EventArgs
	{
		private CultureInfo m_PriorCulture;
		private CultureInfo m_CurrentCulture;

		/// <summary>
		/// Constructs a new instance of this class.
		/// </summary>
		public CultureChangeEventArgs() { m_PriorCulture = null; m_CurrentCulture = null; }

		/// <summary>
		/// Constructs a new instance of this class.
		/// </summary>
		/// <param name="priorCulture"></param>
		/// <param name="currentCulture"></param>
		public CultureChangeEventArgs( CultureInfo priorCulture, CultureInfo currentCulture )
		{ 
			m_PriorCulture = priorCulture;
			m_CurrentCulture = currentCulture;
		}

		/// <summary>
		/// Gets/sets the prior culture.
		/// </summary>
		public CultureInfo PriorCulture { get { return m_PriorCulture; } set { m_PriorCulture = value; } }

		/// <summary>
		/// Gets/sets the current culture.
		/// </summary>
		public CultureInfo CurrentCulture { get { return m_CurrentCulture; } set { m_CurrentCulture = value; } }
	}
}
