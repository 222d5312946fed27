namespace Melbevia.Platform.Runtime
{
    using System;
    using System.Collections;

    /// <summary>
    /// The application's context: named objects shared across the application domain
    /// (the settings cached by <see cref="AppSettings"/>, the "TextManager" read by LocalizedString).
    /// </summary>
    public class AppContext
    {
        private static readonly AppContext s_Context = new AppContext();
        private readonly Hashtable m_Objects = new Hashtable();

        private AppContext()
        {
        }

        /// <summary>
        /// Gets the application's context.
        /// </summary>
        public static AppContext GetContext()
        {
            return s_Context;
        }

        /// <summary>
        /// Gets the object stored under the name, or null when there is none or it is not of the given type.
        /// </summary>
        public object GetObject(string name, Type type)
        {
            lock (m_Objects.SyncRoot)
            {
                object obj = m_Objects[name];
                return (obj != null && type.IsInstanceOfType(obj)) ? obj : null;
            }
        }

        /// <summary>
        /// Stores the object under the name, replacing any object stored there.
        /// </summary>
        public void SetObject(string name, object obj)
        {
            lock (m_Objects.SyncRoot)
            {
                m_Objects[name] = obj;
            }
        }

        /// <summary>
        /// Removes the object stored under the name if it is of the given type.
        /// </summary>
        public void RemoveObject(string name, Type type)
        {
            lock (m_Objects.SyncRoot)
            {
                if (GetObject(name, type) != null)
                {
                    m_Objects.Remove(name);
                }
            }
        }
    }
}
