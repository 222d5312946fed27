/*
 * Singleton that sets the calling thread's culture and UI culture together, restores both if
 * anything in the change fails, and tells subscribers after a successful change. DefaultCulture is
 * captured once and never updated.
 */
using System;
using System.Globalization;
using System.Threading;

namespace Melbevia.Platform.Localization
{
	/// <summary>
	/// Provides a central location to control culture for all applications.
	/// </summary>
	public class CultureManager
	{
        public static readonly CultureManager Instance = new CultureManager();
        /// <summary>
        /// This is read when the type is first initialized, from whichever thread triggers that,
        /// and it does not follow later culture changes.
        /// </summary>
        private static CultureInfo defaultCulture = CultureInfo.CurrentCulture;
				
		/// <summary>
		/// Empty constructor.
		/// </summary>
		private CultureManager()
		{
		}

        /// <summary>
        /// Gets or sets the current culture.
        /// </summary>
        /// <value>CultureInfo object defining the current culture.</value>
        public CultureInfo CurrentCulture
        {
            get
            {
                // Only the calling thread's culture is read and set, so other threads keep their
                // own.
                return Thread.CurrentThread.CurrentCulture;
            }

            set
            {
                CultureInfo priorCulture =  Thread.CurrentThread.CurrentCulture; // keep existing value before making change to it.
                CultureInfo priorUICulture = Thread.CurrentThread.CurrentUICulture;
                // CultureInfo has no equality operator, so this compares references: a new
                // CultureInfo("fr-FR") counts as a change even when the thread is already on
                // fr-FR.
                if (value != priorCulture)
                {
                    try
                    {
                        // A null value or a throwing event handler lands in the catch, so a
                        // subscriber that throws rolls the thread back and the exception reaches
                        // the caller.
                        Thread.CurrentThread.CurrentUICulture = value;
                        Thread.CurrentThread.CurrentCulture = value;
                        this.OnCultureChangeEvent(priorCulture, value);
                    }
                    catch (Exception) 
                    {
                        try
                        {
                            // try to reset culture with a guarenteed values reset for fall-back scenario.
                            Thread.CurrentThread.CurrentUICulture = priorUICulture;
                            // Each property is restored to its own prior value, so a thread that
                            // was on culture en-US with UI culture de-DE ends with UI culture
                            // de-DE.
                            Thread.CurrentThread.CurrentCulture = priorCulture;
                        }
                        catch 
                        {
                            // no-op
                        }
                        // Errors during the restore are swallowed, so the original exception is
                        // the one rethrown.
                        throw;
                    }
                }
            }
        }
		
        /// <summary>
        /// Gets the system default culture.
        /// </summary>
        /// <value>CultureInfo object defining the system default culture.</value>
		public CultureInfo DefaultCulture
		{
			get { return defaultCulture; }
		}
		
        /// <summary>
        /// Gets the system culture.
        /// </summary>
        /// <value>CultureInfo object defining the system culture.</value>
        [Obsolete("You should not use this property unless you really know what you are doing. It does not give information about system culture but about InstalledUICulture.")]
        public CultureInfo SystemCulture
        {
            get
            {
                return CultureInfo.InstalledUICulture;
            }
        }

        /// <summary>
        /// Raised when the current culture has been changed, to alert any interested parties and allow them to review
        /// or react to the change.
        /// </summary>
        public event CultureChangeEventHandler CultureChangeEvent; 

        /// <summary>
        /// Triggers the culture change event
        /// </summary>
        /// <param name="priorCulture">The culture before the change.</param>
        /// <param name="currentCulture">The culture after the change.</param>
        private void OnCultureChangeEvent(CultureInfo priorCulture, CultureInfo currentCulture)
        {
            // Handlers run synchronously on the thread that set the culture, after both properties
            // have changed.
            if (this.CultureChangeEvent != null)
            {
                CultureChangeEventArgs cultureChangeEventArgs = new CultureChangeEventArgs(priorCulture, currentCulture);
                this.CultureChangeEvent(this, cultureChangeEventArgs);
            }
        }
    }
}
