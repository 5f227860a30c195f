namespace Belronor.WiFiOwl.DataReceiver
{
    /// <summary>
    /// Access level the web application keeps for the request in Context.Items["AccessLevel"]
    /// (Global.asax: 1 for full access, 0 for restricted).
    /// </summary>
    public enum AccessLevel
    {
        Admin=1
    }
}
