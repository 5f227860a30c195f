/*
 * Defines scheduled jobs that store their settings as an XML string in a Task's Data and rebuild
 * them from it. A caller fills a subclass's properties, then saveAction runs constructXml and
 * stores the result on the Task. Later, bind parses that same Task.Data to restore the properties
 * and reopen the report template, category and parameter values. constructUrl then turns the
 * restored state into a request URL for the saved-results page, so bind or an equivalent property
 * setup must come first.
 */
using System;
using System.Xml;
using System.IO;
using System.Text;

using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.RepEngine.Templates;
using Belronor.WiFiOwl.RepEngine.Templates.Parameters;
using Belronor.WiFiOwl.UI;

namespace Belronor.WiFiOwl.ScheduledTasks
{
	/// <summary>
	/// Numeric values are fixed at 1 and 2; getCategoryTitle maps each to its display title and
	/// rejects any other value.
	/// </summary>
	public enum ScheduledTaskCategory
	{
		ReportGeneration = 1,
		UpdateSiteContent = 2
	}

	public abstract class ScheduledTask
	{
		private string m_name = null;
		private string m_baseurl = null;
		private Task m_task = null;
		private bool m_sendmail = false;
		private string m_mailto = null;
		private string m_subject = null;
		private string m_zippy = null;
		private string m_message = null;


		public ScheduledTask() {}
		
		/// <summary>
		/// Copies the task's name and keeps the task so that saveAction and bind can write and read
		/// its Data.
		/// </summary>
		protected ScheduledTask(Task task)
		{
			this.Name = task.Name;			
			this.m_task = task;
		}

		/// <summary>
		/// Overwrites Task.Data with the subclass's XML; Task must be set, through the constructor
		/// or the Task property, or the assignment throws a NullReferenceException.
		/// </summary>
		public void saveAction(ICfgContext ctx)
		{
			Task.Data = this.constructXml(ctx);
		}

		public string Name 	{ get { return m_name; } set { m_name = value; } }
		public string BaseUrl { get { return m_baseurl; } set { m_baseurl = value; } }
		public Task Task { get { return m_task; } set { m_task = value; } }
		
		/// <summary>
		/// UpdateSiteContent is shown as "Rescan Network"; any value outside the two members, such
		/// as a cast 0, falls through to the FatalException.
		/// </summary>
		public static string getCategoryTitle(ScheduledTaskCategory cat)
		{
			switch (cat)
			{
				case ScheduledTaskCategory.ReportGeneration : return "Report Generation";
				case ScheduledTaskCategory.UpdateSiteContent : return "Rescan Network";
			}
			throw new FatalException("Invalid scheduled task category '{0}'", new object[] { cat });
		}

		public abstract void bind(ICfgContext ctx);
		internal abstract string constructXml(ICfgContext ctx);

		public abstract string constructUrl();
		public abstract ScheduledTaskCategory Category { get;}
		public bool SendMail { get { return m_sendmail; } set { m_sendmail = value; } }
		public string MailTo { get { return m_mailto; } set { m_mailto = value; } }
		public string Subject { get { return m_subject; } set { m_subject = value; } }
		public string Zippy { get { return m_zippy; } set { m_zippy = value; } }
		public string Message { get { return m_message; } set { m_message = value; } }
	}

	public class ReportGenerationScheduledTask : ScheduledTask
	{
		private IRTCategory m_rtcat = null;
		private IReportTemplate m_rt = null;
		private ParametersValuesCollection m_parValues = null;

		public ReportGenerationScheduledTask() {}
		
		internal ReportGenerationScheduledTask(Task task) : base(task) {}

		public override ScheduledTaskCategory Category { get { return ScheduledTaskCategory.ReportGeneration; }}
		public IRTCategory RTCategory { get { return m_rtcat; } set { m_rtcat = value; } }
		public IReportTemplate ReportTemplate { get { return m_rt; } set { m_rt = value; } }
		public ParametersValuesCollection ParameterValues { get { return m_parValues; } set { m_parValues = value; } }

		/// <summary>
		/// Writes a shedule-action root carrying base-url, with one rg child holding the template
		/// reference, the mail fields and a parameters element. The text accumulates in the
		/// StringBuilder and is returned after Close flushes the writer.
		/// </summary>
		internal override String constructXml(ICfgContext ctx)
		{
			StringBuilder r = new StringBuilder();
			XmlTextWriter xmlWriter = new XmlTextWriter(new StringWriter(r));
			xmlWriter.WriteStartElement("shedule-action");
			xmlWriter.WriteAttributeString("base-url",this.BaseUrl);
			xmlWriter.WriteStartElement("rg");
			// The _cat and _rt attributes and the parameter values are written only when a
			// template reference is present; otherwise rg still gets the mail elements and an
			// empty parameters element.
			bool noRt = (null == RTCategory && null == ReportTemplate);
			if (!noRt)
			{
				xmlWriter.WriteAttributeString("_cat",this.RTCategory.Path);
				xmlWriter.WriteAttributeString("_rt",this.ReportTemplate.Id);
			}
			// Clears MailTo on the object itself, not just in the output, whenever mail is off, so
			// a later read of MailTo returns an empty string.
			if (!SendMail) 
				MailTo = "";
			xmlWriter.WriteStartElement("SendMail"); 
			// bool.ToString yields True or False, which Convert.ToBoolean in bind reads back.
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
			xmlWriter.WriteStartElement("parameters"); if (!noRt) ParameterValues.serialize(ctx, xmlWriter);xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();
			xmlWriter.Close();
			return r.ToString();
		}

		/// <summary>
		/// Targets the saved-results page with act=add and mode=plain; RTCategory, ReportTemplate
		/// and ParameterValues must be set, as bind does, before this is called.
		/// </summary>
		public override String constructUrl()
		{
			Url url = new Url(SiteLayout.RepSavedResults);
			url["_cat"] = RTCategory.Path;
			url["_rt"] = ReportTemplate.Id;
			// Each run gets a distinct result name from the task name and the current local time
			// to the minute, in MM/dd/yyyy-HH:mm form.
			url["name"] = Name + ": " + System.DateTime.Now.ToString("MM/dd/yyyy-HH:mm");
			url["act"] = "add";
			url["mode"] = "plain";
			ParameterValues.addToUrl(url);
			return url.build();
		}

		/// <summary>
		/// Restores state from Task.Data, which must hold XML in the shape constructXml writes.
		/// </summary>
		public override void bind(ICfgContext ctx)
		{
			XmlDocument xdoc = new XmlDocument();
			xdoc.LoadXml(this.Task.Data);
			
			XmlNode rgNode = xdoc.DocumentElement.SelectSingleNode("rg");
            // SelectSingleNode yields null for a missing element, so reading InnerText throws and
            // the catch applies a default. SendMail and MailTo share one block, so a failure
            // reading either one resets both.
            try
            {
                XmlNode SendMail = rgNode.SelectSingleNode("SendMail");
                this.SendMail = Convert.ToBoolean(SendMail.InnerText);
                XmlNode mailto = rgNode.SelectSingleNode("MailTo");
                MailTo = mailto.InnerText;
            }
            catch (Exception)
            {
                SendMail = false;
                MailTo = "";
            }
            try
            {
                XmlNode subject = rgNode.SelectSingleNode("Subject");
                Subject = subject.InnerText;
            }
            catch (Exception)
            {
                Subject = "";
            }
            try
            {
                XmlNode zippy = rgNode.SelectSingleNode("Zippy");
                Zippy = zippy.InnerText;
            }
            catch (Exception)
            {
                // Unlike the other fields, a missing Zippy element falls back to "zip" rather than
                // an empty string.
                Zippy = "zip";
            }
            try
            {
                XmlNode message = rgNode.SelectSingleNode("Message");
                Message = message.InnerText;
            }
            catch (Exception)
            {
                Message = "";
            }
			
			// GetAttribute returns an empty string when the attribute is absent, as in XML saved
			// without a template, and that empty string is what gets passed to RTIndex.
			this.ReportTemplate = RTIndex.openReportTemplate(ctx.Model, ((XmlElement)rgNode).GetAttribute("_rt"));
			this.RTCategory = RTIndex.openRTCategory(ctx.Model, ((XmlElement)rgNode).GetAttribute("_cat"));
			// The template must be opened first because the parameter collection is built from its
			// definition; InitialTime is set before fillIn reads the saved values from the whole
			// document.
			ParameterValues = new ParametersValuesCollection(ctx, this.ReportTemplate.ParametersDefinition);
			ParameterValues.InitialTime = DateTime.UtcNow;
			ParameterValues.fillIn(xdoc, ctx);
		}
	}
}
