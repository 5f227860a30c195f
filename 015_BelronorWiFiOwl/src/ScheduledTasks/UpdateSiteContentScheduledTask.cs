/*
 * Represents a scheduled update-site-content job. Its settings (site, connection speed, security
 * level, mail options, Zippy and message) round-trip through the XML kept in the task's Data.
 * constructXml serializes them, and bind parses them back and resolves the site through the
 * configuration context. constructUrl turns the bound values into a request to the update-site
 * page, so bind must run first; until then Site is null.
 */
using System;
using System.IO;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.UI;
using Belronor.WiFiOwl.Utils;
using System.Xml;

namespace Belronor.WiFiOwl.ScheduledTasks
{
    public class UpdateSiteContentScheduledTask : ScheduledTask
    {
        public enum ConnectionSpeed {fast, slow}
        public enum SecurityLevel {high, low}
        private ConnectionSpeed m_speed;
        private SecurityLevel m_slevel;
        private Instance m_site = null;

        public UpdateSiteContentScheduledTask() {}
                
        internal UpdateSiteContentScheduledTask(Task task):base(task){}
        
        public override ScheduledTaskCategory Category
        {
            get
            {
                return ScheduledTaskCategory.UpdateSiteContent;
            }
        }
        
        internal override string constructXml(ICfgContext ctx)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            System.IO.StringWriter stringWriter = new StringWriter(sb);
            System.Xml.XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
            // Writes a shedule-action root carrying base-url, with a usc child. The usc element
            // holds guid, speed and slevel attributes and SendMail, MailTo, Subject, Zippy and
            // Message child elements, which is the layout bind reads.
            xmlWriter.WriteStartElement("shedule-action");
            xmlWriter.WriteAttributeString("base-url",BaseUrl);
            xmlWriter.WriteStartElement("usc");
            xmlWriter.WriteAttributeString("guid",Site.Guid.ToString());
            xmlWriter.WriteAttributeString("speed",Speed.ToString());
            xmlWriter.WriteAttributeString("slevel",SLevel.ToString());
            // When mail is off, MailTo is cleared on the object itself and not only in the output.
            if(!SendMail)
            {
                MailTo ="";
            }
            xmlWriter.WriteStartElement("SendMail");
            xmlWriter.WriteString(SendMail.ToString());
            xmlWriter.WriteEndElement();
            
            xmlWriter.WriteStartElement("MailTo");
            xmlWriter.WriteString(MailTo);
            xmlWriter.WriteEndElement();
            
            xmlWriter.WriteStartElement("Subject");
            xmlWriter.WriteString(Subject);
            xmlWriter.WriteEndElement();
            
            xmlWriter.WriteStartElement("Zippy");
            xmlWriter.WriteString(Zippy);
            xmlWriter.WriteEndElement();
            
            xmlWriter.WriteStartElement("Message");
            xmlWriter.WriteString(Message);
            xmlWriter.WriteEndElement();
            // Closes usc; the next call closes the shedule-action root.
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
            xmlWriter.Close();
            return sb.ToString();
        }
        
        public override string constructUrl()
        {
            // Only site, speed and security level go into the URL, and silent is always "true";
            // the mail fields exist only in the XML.
            Url url = new Url(SiteLayout.UpdateSite);
            url["silent"] = "true";
            url["guid"] = Site.Guid;
            url["speed"] = Speed.ToString();
            url["slevel"] = SLevel.ToString();
            return url.build();
        }
        
        public override void bind(ICfgContext ctx)
        {   
            XmlDocument xdoc = new XmlDocument();
            // Loading Task.Data resolves no external entities or DTDs.
            xdoc.XmlResolver = null;
            xdoc.LoadXml(Task.Data);
            XmlNode usc = xdoc.DocumentElement.SelectSingleNode("usc");
            // A malformed guid makes the Guid constructor throw FormatException.
            Site = ctx.Cfg.getInstance(ctx,new Guid(usc.Attributes["guid"].Value));
            // Enum.Parse here is case-sensitive and matches the names ToString writes, such as
            // "fast"; an unknown value throws ArgumentException.
            Speed = (ConnectionSpeed)Enum.Parse(typeof(ConnectionSpeed),usc.Attributes["speed"].Value);
            // slevel is optional and defaults to high.
            if (usc.Attributes["slevel"] != null)
                SLevel = (SecurityLevel)Enum.Parse(typeof(SecurityLevel),usc.Attributes["slevel"].Value);
            else
                SLevel = SecurityLevel.high;
            // Each optional element is read in its own try block, so a missing node falls back to
            // a default. SendMail and MailTo share this block, so a missing MailTo also resets
            // SendMail to false.
            try
            {
                XmlNode MailNode = usc.SelectSingleNode("SendMail");
                // Convert.ToBoolean accepts "True" or "False" in any case, which matches what
                // bool.ToString wrote.
                SendMail = Convert.ToBoolean(MailNode.InnerText);
                XmlNode MailToNode = usc.SelectSingleNode("MailTo");
                MailTo = MailToNode.InnerText;
            }
            catch(Exception e)
            {
                SendMail = false;
                MailTo ="";
            }

            try
            {
                XmlNode SubjectNode = usc.SelectSingleNode("Subject");
                Subject = SubjectNode.InnerText;
            }
            catch(Exception e)
            {
                Subject = "";
            }
            
            try
            {
                XmlNode ZippyNode = usc.SelectSingleNode("Zippy");
                Zippy = ZippyNode.InnerText;
            }
            catch(Exception e)
            {
                // A missing Zippy element defaults to "zip" rather than to an empty string.
                Zippy = "zip";
            }
            
            try
            {
                XmlNode MessageNode = usc.SelectSingleNode("Message");
                Message = MessageNode.InnerText;
            }
            catch(Exception e)
            {
                Message = "";
            }
        }
        
        public Instance Site
        {
            get
            {
                return m_site;
            }
            set
            {
                m_site = value;
            }
        }
        
        public ConnectionSpeed Speed
        {
            get
            {
                return m_speed;
            }
            set
            {
                m_speed = value;
            }
        }
        
        public SecurityLevel SLevel
        {
            get
            {
                return m_slevel;
            }
            set
            {
                m_slevel = value;
            }
        }
        
    }
}
