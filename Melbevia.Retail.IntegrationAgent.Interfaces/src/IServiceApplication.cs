/*
 * Application lifecycle: Initialize receives the context, and Initialize, Start and Stop each
 * report success as a bool.
 */
namespace Melbevia.Retail.IntegrationAgent
{
    public interface IServiceApplication
    {
        bool Initialize(IServiceApplicationContext appContext);

        bool Start();

        bool Stop();
    }
}
