/*
 * Replaces #id references in text with entries loaded once from reports_tooltips.xml in the report
 * templates directory. Depending on the flags, a reference becomes a span with a title, the plain
 * text, or the tooltip text alone. The overloads and the ref variant all run the same replacement
 * loop.
 */
using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using System.Configuration;

namespace Belronor.WiFiOwl.RepEngine
{
	public class ToolTips
	{
		public static string processText(string text)
		{
			return processText(text, true);
		}

		public static string processText(string text, bool insertToolTip)
		{
			return processText(text, insertToolTip, false);	
		}

		//returns: (insertToolTip = false) ? (text without hashes) : (text with span+hashes)
		public static string processText(string text, bool insertToolTip, bool insertMeaning)
		{
			if(text == null)
				return text;

			Match m = null;
			Hashtable toolTips = _getToolTips();

			// Each pass replaces the first remaining #word. An id with no entry is removed
			// together with its hash, so 'see #abc' becomes 'see ' when abc is unknown.
			while((m = Regex.Match(text, @"#\w*")) != Match.Empty)//знак объединения
			{// '#' + Profile_screen_tooltip_reference_id
				
				string id = m.Value.Remove(0, 1);
				ToolTipInfo info = toolTips[id] as ToolTipInfo;

				//removing hash first, then inserting span or hash
				text = text.Remove(m.Index, m.Length);//#text -> text

				if(info != null)
				{
					string text_out;

					// insertMeaning takes precedence over insertToolTip.
					if(insertMeaning)
						text_out = string.Format(@"{0}", info.ToolTipText);
					else
					text_out = insertToolTip ? 
						string.Format("<span title=\"{0}\" class='tooltip'>{1}</span>", info.ToolTipText, info.Text) : 
						info.Text;
					text = text.Insert(m.Index, text_out);//text -> #text || span(text)
				}
			}

			return text;
		}

		public static void processText(ref string text, bool insertToolTip, bool insertMeaning)
		{
			if(text == null)
				return ;

			Match m = null;
			Hashtable toolTips = _getToolTips();

			while((m = Regex.Match(text, @"#\w*")) != Match.Empty)//знак объединения
			{// '#' + Profile_screen_tooltip_reference_id

				string id = m.Value.Remove(0, 1);
				ToolTipInfo info = toolTips[id] as ToolTipInfo;

				//removing hash first, then inserting span or hash
				text = text.Remove(m.Index, m.Length);//#text -> text

				if(info != null)
				{
					string text_out;

					if(insertMeaning)
						text_out = string.Format(@"{0}", info.ToolTipText);
					else
						text_out = insertToolTip ? 
							string.Format("<span title=\"{0}\" class='tooltip'>{1}</span>", info.ToolTipText, info.Text) : 
							info.Text;
					text = text.Insert(m.Index, text_out);//text -> #text || span(text)
				}
			}
		}

		/// <summary>
		/// Filled on first use and then kept in a static field, so later edits to the file are not
		/// read.
		/// </summary>
		private static Hashtable m_toolTips = null;

		private static Hashtable _getToolTips()
		{
			if(m_toolTips == null)
			{
				XmlDocument xDoc = _ToolTipsDoc;

				//заполнение
				m_toolTips = new Hashtable();
				// Each tooltip element needs id, text and tooltip-text children; a repeated id
				// makes Hashtable.Add throw.
				foreach(XmlElement elemChilds in xDoc.DocumentElement.SelectNodes("tooltip"))
				{
					ToolTipInfo info = new ToolTipInfo();
					info.ToolTipText = elemChilds.SelectSingleNode("tooltip-text").InnerText;
					info.Text = elemChilds.SelectSingleNode("text").InnerText;
					m_toolTips.Add(elemChilds.SelectSingleNode("id").InnerText, info);
				}
			}
			return m_toolTips;
		}

		private class ToolTipInfo
		{
			public string ToolTipText;
			public string Text;
		}

		/// <summary>
		/// Loads a fresh document on every access. The directory is the application path and the
		/// report_templates_dir setting joined by plain string concatenation.
		/// </summary>
		private static XmlDocument _ToolTipsDoc
		{
			get
			{
				XmlDocument xDoc = new XmlDocument();
				
				string appPath = HttpRuntime.AppDomainAppPath;
				string personalComment = ConfigurationSettings.AppSettings["report_templates_dir"];
				personalComment = appPath + personalComment;
				xDoc.Load(Path.Combine(personalComment, "reports_tooltips.xml"));

				return xDoc;
			}
		}

	}
}
