namespace Melbevia.Retail.CounterPointCore.Platform
{
    /// <summary>
    /// Role of the server a company runs on
    /// </summary>
    public enum ServerRoleType
    {
        OfflinePOS,
        StandAlone,
        MultiSiteHub,
        MultiSiteRemote,
        MultiSiteHubAndRemote
    }
}
