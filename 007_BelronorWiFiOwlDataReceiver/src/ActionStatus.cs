namespace Belronor.WiFiOwl.DataReceiver
{
    /// <summary>
    /// all=255 lies outside the real statuses so it can serve as a select-everything filter.
    /// </summary>
    public enum ActionStatus
    {
        all=255,
        executing=1,
        failed=2,
        successful=3,
        successfulWithInfo=4,
        canceled=5,

        // Other names that callers use for the same statuses. A finished task is Closed, Open or
        // Connecting (SiteDiscovery, three distinct case labels); Interrupted and COMPLETED_F end
        // successfully with trouble on the way (BTasks lists them under "Successful").
        All=all, Executing=executing, InProgress=executing, Running=executing, RUNNING=executing,
        Failed=failed, FAILED=failed, Failure=failed, Connecting=failed,
        Successful=successful, Success=successful, Ok=successful, Completed=successful,
        COMPLETED=successful, Closed=successful,
        SuccessfulWithInfo=successfulWithInfo, Info=successfulWithInfo, Partial=successfulWithInfo,
        Interrupted=successfulWithInfo, COMPLETED_F=successfulWithInfo, Open=successfulWithInfo,
        Canceled=canceled
    }
    
    public enum CleanUpPeriod
    {
        clupNever=0,
        clupDay,
        clupWeek,
        clupMonth
    }
}
