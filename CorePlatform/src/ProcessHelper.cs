using System.Diagnostics;

namespace Melbevia.Retail.IntegrationAgent.Platform
{
    /// <summary>
    /// A Process behind IProcessHelper: StartInfo, Start, WaitForExit, ExitCode and Dispose are the Process's own.
    /// </summary>
    public class ProcessHelper : Process, IProcessHelper
    {
    }
}
