/*
 * Holds a page path plus query parameters as hashtable entries and rebuilds a URL string from
 * them, either from a given page or from the current HTTP request.
 */
using System;
using System.Collections;
using System.Web;

namespace Belronor.WiFiOwl.Utils
{
    public class Url : Hashtable
    {
        private string m_page;

        public Url(string page)
        {
            m_page = page;
        }

        public Url(HttpRequest request)
        {
            m_page = request.Url.LocalPath;
            foreach (string key in request.QueryString.Keys)
            {
                this[key] = request.QueryString[key];
            }
        }


        public string build()
        {
            return build(m_page, this);
        }


        public static string build(string page, params Hashtable[] pars)
        {
            string query = null;
            // Parameters from every table become key=value with the value URL-encoded, joined with
            // "&"; their order follows hashtable enumeration, not insertion.
            foreach (Hashtable ht in pars) foreach (string key in ht.Keys)
                {
                    Str.concat(ref query, key + "=" + HttpUtility.UrlEncode(Convert.ToString(ht[key])), "&");
                }

            // If the page already carries a query, the new parameters are attached with "&"
            // instead of "?".
            int index = page.IndexOf("?");
            if (index != -1)
                return Str.concat(page, query, "&");
            else
                return Str.concat(page, query, "?");
        }
    }
}
