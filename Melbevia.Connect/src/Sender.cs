/*
 * Describes a sender as a data contract with a numeric ID, a sender id string, a name and a
 * last-modified time. The time is kept in a nullable field but exposed as a plain DateTime, and
 * DateTime.MinValue is returned while no time has been set.
 */
using System;
using System.Runtime.Serialization;

namespace Melbevia.Connect
{
    [Serializable]
    [DataContract]
    public class Sender
    {
        private int _ID = 0;

        private string _SenderId = string.Empty;

        private string _Name = string.Empty;

        /// <summary>
        /// Null until the setter runs; after that it can never become null again, because the
        /// setter accepts only a non-null DateTime.
        /// </summary>
        private Nullable<DateTime> _LastModifiedTimeStamp = null;

        public Sender()
        {
        }

        /// <summary>
        /// ID stays 0 and the timestamp stays unset, so LastModifiedTimeStamp reads as
        /// DateTime.MinValue.
        /// </summary>
        public Sender(string senderId, string name)
        {
            this._SenderId = senderId;
            this._Name = name;
        }

        #region Properties

        [DataMember(IsRequired=true)]
        public int ID
        {
            get { return this._ID; }
            set { this._ID = value; }
        }

        [DataMember(IsRequired = true)]
        public string SenderId
        {
            get { return this._SenderId; }
            set { this._SenderId = value; }
        }

        [DataMember(IsRequired = true)]
        public string Name
        {
            get { return this._Name; }
            set { this._Name = value; }
        }

        [DataMember(IsRequired = true)]
        public DateTime LastModifiedTimeStamp
        {
            // Serialization reads through this getter, so an unset time goes over the wire as
            // DateTime.MinValue.
            get {
                if (!(this._LastModifiedTimeStamp.HasValue))
                {
                    return DateTime.MinValue;
                }

                return this._LastModifiedTimeStamp.Value;
            }
            set { this._LastModifiedTimeStamp = value; }
        }

        #endregion
    }
}
