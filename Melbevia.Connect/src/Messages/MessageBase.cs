/*
 * Base of the system messages that travel as the payload of system packages. Serialize writes a
 * message as XML naming its concrete type; Desserialize reads any known message back.
 * ProcessorType is the package processor interface that handles the message.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace Melbevia.Connect.Messages
{
    [Serializable]
    [DataContract]
    [KnownType(typeof(MessageFileToDownload))]
    [KnownType(typeof(MessagePackageStatus))]
    public abstract class MessageBase
    {
        public abstract Type ProcessorType { get; }

        public string Serialize()
        {
            StringBuilder builder = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(builder))
            {
                new DataContractSerializer(typeof(MessageBase)).WriteObject(writer, this);
            }
            return builder.ToString();
        }

        public static MessageBase Desserialize(string message)
        {
            using (XmlReader reader = XmlReader.Create(new StringReader(message)))
            {
                return (MessageBase)new DataContractSerializer(typeof(MessageBase)).ReadObject(reader);
            }
        }
    }
}
