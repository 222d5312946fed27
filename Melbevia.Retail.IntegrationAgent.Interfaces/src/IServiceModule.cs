/*
 * Module lifecycle with Initialize, Start and Stop, plus Execute taking untyped state.
 */
using System;

namespace Melbevia.Retail.IntegrationAgent
{
    public interface IServiceModule
    {
        bool Initialize(IServiceModuleContext serviceModuleContext);

        bool Start();

        bool Stop();

        void Execute(Object state);
    }
}
