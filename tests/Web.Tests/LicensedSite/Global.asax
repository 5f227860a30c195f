<%@ Application Language="C#" Inherits="Belronor.WiFiOwl.UI.Global" %>
<%@ Import Namespace="System.Reflection" %>
<script runat="server">
// Tests and tries only, never shipped: replaces site/Global.asax so that the pages are reached behind
// the licence check. It sets the licence state in memory before each request; the product's check
// (TechSupport, Global._checkLicense) is unchanged.
public override void Init()
{
    base.Init();
    BeginRequest += delegate
    {
        Type ts = typeof(Belronor.WiFiOwl.Utils.TechSupport);
        BindingFlags f = BindingFlags.NonPublic | BindingFlags.Static;
        object info = Activator.CreateInstance(typeof(Belronor.WiFiOwl.License.LicenseInfo), true);
        info.GetType().GetField("_valid", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(info, true);
        ts.GetField("m_linfo", f).SetValue(null, info);
        ts.GetField("m_license", f).SetValue(null, "");
        ts.GetField("m_isLicenseValid", f).SetValue(null, true);
    };
}
</script>
