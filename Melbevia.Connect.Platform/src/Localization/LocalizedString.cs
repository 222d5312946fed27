using System;
using System.Collections;
using System.Runtime.Serialization;

using Melbevia.Platform.Runtime;

namespace Melbevia.Platform.Localization
{
    /// <summary>
    /// This value is used when you want to have a server generated string be localized when it arrives on the client.
    /// </summary>
    /// <remarks>
    /// <para>The message is looked up through the TextManager by TextId; the DefaultMessage is used when no TextManager is available.</para>
    /// <para>When arguments are given, the message is used as a format string for them.</para>
    /// </remarks>
    /// <example>
    /// <code>
    /// LocalizedString localized = new LocalizedString("foo");
    /// localized.DefaultMessage = "This is a {0}";
    /// </code>
    /// </example>
    [Serializable]
    public class LocalizedString : ISerializable, ICloneable
    {
        private string m_TextId;
        private string m_DefaultMessage;
        private ArrayList m_Args;

        /// <summary>
        /// Creates a LocalizedString for the given text id, without a default message.
        /// </summary>
        /// <param name="textId">The textId for which to retrieved the localized message with.</param>
        /// <param name="args">Optional set of arguments passed to a string.format processing of a localized string</param>
        public LocalizedString(string textId, params object[] args)
            : base()
        {
            m_TextId = textId;
            if (args != null && args.Length > 0)
            {
                m_Args = new ArrayList(args.Length);
                foreach (object arg in args)
                {
                    if (arg == null || arg.GetType().IsSerializable)
                    {
                        m_Args.Add(arg);
                    }
                    else
                    {
                        m_Args.Add(arg.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// The deserialization constructor.
        /// </summary>
        /// <param name="info">Contains the SerializationInfo data</param>
        /// <param name="context">Contains the StreamingContext data</param>
        public LocalizedString(SerializationInfo info, StreamingContext context)
        {
            m_TextId = info.GetString("TextId");
            m_DefaultMessage = info.GetString("DefaultMessage");
            m_Args = (ArrayList)info.GetValue("Args", typeof(ArrayList));
        }

        /// <summary>
        /// ISerializable implementation.
        /// </summary>
        /// <param name="info">Contains the SerializationInfo data</param>
        /// <param name="context">Contains the StreamingContext data</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("TextId", m_TextId);
            info.AddValue("DefaultMessage", m_DefaultMessage);
            info.AddValue("Args", m_Args);
        }

        /// <summary>
        /// Gets the text identifier used to localize the string's message.
        /// </summary>
        public string TextId { get { return m_TextId; } }

        /// <summary>
        /// Gets the arguments, if any, used when creating the string.
        /// </summary>
        public ArrayList Args { get { return m_Args; } }

        public string DefaultMessage
        {
            get { return m_DefaultMessage; }
            set { m_DefaultMessage = value; }
        }

        /// <summary>
        /// Gets the localized message for the text id, formatted with the arguments if there are any.
        /// </summary>
        public string Message
        {
            get
            {
                try
                {
                    ITextManager textManager = (ITextManager)Melbevia.Platform.Runtime.AppContext.GetContext().GetObject("TextManager", typeof(ITextManager));
                    string fmtString = null;
                    if (textManager != null)
                    {
                        fmtString = textManager.GetText(m_TextId, m_DefaultMessage);
                    }
                    else
                    {
                        fmtString = m_DefaultMessage;
                    }
                    if (fmtString == null)
                    {
                        return m_TextId;
                    }
                    if (m_Args == null)
                    {
                        return fmtString;
                    }
                    return String.Format(fmtString, m_Args.ToArray());
                }
                catch (Exception)
                {
                    return "[FORMAT ERROR] " + (m_TextId != null ? m_TextId : "");
                }
            }
        }

        /// <summary>
        /// Return the value of the Message property.
        /// </summary>
        /// <returns>The Message of this TextId.</returns>
        public override String ToString()
        {
            return Message;
        }

        public static explicit operator string(LocalizedString localizedString)
        {
            return localizedString.Message;
        }

        #region Equality Members

        public override bool Equals(object obj)
        {
            LocalizedString other = obj as LocalizedString;
            if (other == null) return false;
            if (m_TextId != other.m_TextId) return false;
            if (m_DefaultMessage != other.m_DefaultMessage) return false;
            if (object.ReferenceEquals(m_Args, other.m_Args) == false)
            {
                if (m_Args == null || other.m_Args == null) return false;
                if (m_Args.Count != other.m_Args.Count) return false;
                for (int i = 0; i < m_Args.Count; i++)
                {
                    if (object.Equals(m_Args[i], other.m_Args[i]) == false) return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            return m_TextId != null ? m_TextId.GetHashCode() : 0;
        }

        #endregion

        #region ICloneable Members

        public LocalizedString Clone()
        {
            object[] args = m_Args == null ? new object[0] : m_Args.ToArray();
            LocalizedString clone = new LocalizedString(m_TextId, args);
            clone.DefaultMessage = m_DefaultMessage;
            return clone;
        }

        #endregion

        #region ICloneable Members

        object ICloneable.Clone()
        {
            return this.Clone();
        }

        #endregion
    }
}
