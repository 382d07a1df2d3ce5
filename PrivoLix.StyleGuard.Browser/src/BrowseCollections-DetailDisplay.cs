/*
 * Renders a logo fragment, a title and a body of HTML into one styled page and makes it the detail
 * browser's whole document.
 */
using System.Linq;
using System.Windows.Forms;
using PrivoLix.StyleGuard.Core;
using Ionic.Zip;
using System.Text;

using PrivoLix.StyleGuard.Browser.Properties;

namespace PrivoLix.StyleGuard.Browser
{
    partial class BrowseCollections
    {
        private void DisplayDetail(string img, string title, string detail)
        {
            StringBuilder sb = new StringBuilder(string.Empty);

            sb.Append(@"<head><style>table { border: 1px solid #ddd } td { font-size: 12px; border: 1px dotted #ddd; padding: 2px 4px } </style></head>");
            sb.Append(HtmlBeginBodyTag);
            sb.Append("<div style='padding: 15px;font: 12px arial; height:100%; overflow:auto'>");
            sb.Append(img);
            sb.AppendFormat("<h1 style='color: #4685DF;font-size: 18px'>{0}</h1><br />", title);
            sb.Append(detail);
            sb.Append("</div></body>");

            // img and detail are inserted as raw markup, so callers pass ready-made HTML; setting
            // DocumentText replaces the previous page.
            detailBrowser.DocumentText = sb.ToString();
        }
    }
}
