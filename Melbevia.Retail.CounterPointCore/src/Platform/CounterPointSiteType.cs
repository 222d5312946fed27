namespace Melbevia.Retail.CounterPointCore.Platform
{
    /// <summary>
    /// Site type of a top level directory (the Type attribute in Companies.xml); a single site
    /// uses only the first company listed for it.
    /// </summary>
    public enum CounterPointSiteType
    {
        Single = 0
    }
}
