/*
 * Exposes a single read-write flag saying whether to send to tech support.
 */
namespace Belronor.WiFiOwl.UI
{
    public interface ISendTechSupportInfo
    {
        bool IsSendToTechSupport { get; set; }
    } 
}
