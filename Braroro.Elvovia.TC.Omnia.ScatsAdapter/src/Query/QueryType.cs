namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Query
{
    /// <summary>
    /// The database query in flight; its rows are dispatched by this type once the last one arrives.
    /// </summary>
    public enum QueryType
    {
        NoQuery,
        Regions,
        SiteList,
        ActionList,
        GlobalActions
    }
}
