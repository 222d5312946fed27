/*
 * Pairs a module's scheduler settings with its raw configuration XML element.
 */
#region Using directives

using System.Xml.Linq;

#endregion

namespace Melbevia.Retail.IntegrationAgent
{
    public interface IServiceModuleConfig
    {
        ISchedulerConfig SchedulerConfig { get; }
        XElement ConfigXml { get; }
    }
}
