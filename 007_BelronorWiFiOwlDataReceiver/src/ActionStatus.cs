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
        canceled=5
    }
    
    public enum CleanUpPeriod
    {
        clupNever=0,
        clupDay,
        clupWeek,
        clupMonth
    }
}
