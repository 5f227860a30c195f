namespace Belronor.WiFiOwl.DataReceiver
{
    /// <summary>
    /// Values are distinct bits, so all=255 works as a mask covering every type.
    /// </summary>
    public enum EventType
    {
        all=255,
        info=8,
        warning=4,
        error=2,
        criticalError=1,

        // Other names that callers use for the same types
        Error=error, CATEGORY_ERROR=error, SMTP_ERROR=error,
        Info=info, FINISHED_DISCOVERY=info, WAITSTART=info, Neu=info
    }
    
}
