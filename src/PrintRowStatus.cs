/*
 * Enumerates three print row outcomes with fixed numeric values: Completed 0, Cancelled 1, Failed
 * 2.
 */
#region Using Directives
#endregion

namespace CardProduction
{
    public enum PrintRowStatus
    {
        Completed = 0,
        Cancelled = 1,
        Failed = 2,
    }
}
