/*
 * Builds a CSV fragment of the form title;from;start;to;end; in which both ends of the period are
 * converted to local time and passed through TextContainer.removeTags.
 */
using System.Web;
using System.Web.UI;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.RepEngine.Templates;
using Belronor.WiFiOwl.RepEngine.Layout;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.Model;
using System.Web.UI.WebControls;

namespace Belronor.WiFiOwl.RepEngine
{
    class CsvUtils
    {
        /// <summary>
        /// Every field, the last included, is followed by a semicolon, so further fields can be
        /// appended directly.
        /// </summary>
        public static string formatDateForCsv(string title, DateTimePeriod period)
        {
            string text = title + ";";
            text += "from;";
            text += TextContainer.removeTags(period.Start.ToLocalTime().ToString()) + ";";
            text += "to;";
            text += TextContainer.removeTags(period.End.ToLocalTime().ToString()) + ";";
            return text;
        }
    }
}
