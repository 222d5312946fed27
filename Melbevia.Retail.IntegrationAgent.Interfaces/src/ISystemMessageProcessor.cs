/*
 * Handles a named system command with XML parameters and returns a result object.
 */
#region Using directives

using System.Xml.Linq;

#endregion

namespace Melbevia.Retail.IntegrationAgent
{
    public interface ISystemMessageProcessor
    {
        ISystemMessageResult ProcessSystemMessage(string command, XElement systemMessageParameters);
    }
}
