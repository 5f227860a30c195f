/*
 * Declares how a page registers input and select controls by their client ids; selects take an
 * extra flag.
 */
using System.Web.UI.WebControls;

namespace Belronor.WiFiOwl.UI
{
    public interface IBeforeUnloadCheck
    {
        void AddInput(string clientId);
        void AddSelect(string clientId, bool isCheckSelected);
    }
}
