/*
 * Serializable exception derived from ApplicationException; every constructor passes its arguments
 * unchanged to the matching base constructor and adds no state of its own.
 */
using System;
using System.Runtime.Serialization;

namespace Melbevia.Platform.WcfTransport.Client
{
    [Serializable]
    public class ServiceInDoubtException : ApplicationException
    {
        public ServiceInDoubtException()
        {
        }

        public ServiceInDoubtException(string message) : base(message)
        {
        }

        public ServiceInDoubtException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Used when deserializing; it restores only base-class data, since this type adds no
        /// fields.
        /// </summary>
        protected ServiceInDoubtException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
