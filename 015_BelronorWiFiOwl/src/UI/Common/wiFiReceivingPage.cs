/*
 * Serves an XML endpoint. It reads the UTF-8 request body as XML and accepts only a coreRequest
 * root. It can build a data package from the jobId, time and offset query parameters, hands the
 * request and package to DataReceiver.processAgentRequest with the page itself, and writes back
 * the XML that call returns. A failure during processing becomes a coreResponse error document
 * with status 500. sendMail runs the SendMail page in-process with query parameters built from a
 * SendMailInfo.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Xml;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.DataReceiver;
using Belronor.WiFiOwl.DbApi;

namespace Belronor.WiFiOwl.UI.Common
{
  public class wiFiReceivingPage : GenericPage, IPostAction
  {
    //---------------
    private void Page_Load(object sender, System.EventArgs e)
    {
      int seid;
      Log.writeStart(out seid, LogLevel.HighDetails, "Start Page loading...");

      // parse input - common for agent and core
      StreamReader InputReader = new StreamReader(Request.InputStream, Encoding.UTF8);
      string InputText = InputReader.ReadToEnd();
      InputReader.Close();

      XmlDocument RequestDocument = new XmlDocument();
      // This parse runs outside the try, so an empty or malformed body throws here instead of
      // producing an error document.
      RequestDocument.LoadXml(InputText);

      // parsing core request
      switch (RequestDocument.DocumentElement.Name)
      {
        case "coreRequest":
          try
          {
            bool noUpdate = false;
            AgentDataPackage package = null;

            // Without jobId the package stays null and noUpdate stays false; for example,
            // ?jobId=7&response=no sets noUpdate to true.
            if (Request.QueryString["jobId"] != null)
            {
              noUpdate = Request.QueryString["response"] == "no";

              package = new AgentDataPackage();

              //load data package info
              package.JobId = Request.QueryString["jobId"];
              package.Time = Convert2.str2datetime(Request.QueryString["time"]);
              package.Offset = Convert.ToInt64(Request.QueryString["offset"]);
            }

            RequestDocument = DataReceiver.DataReceiver.processAgentRequest(this, RequestDocument, package, noUpdate, this);
          }
          catch (Exception exc)
          {
            Log.writeFailed(LogLevel.LowDetails, "Page failed with the exception : " + exc.ToString());

            //generate error response
            RequestDocument = new XmlDocument();
            RequestDocument.LoadXml("<coreResponse><error/></coreResponse>");
            XmlText text = RequestDocument.CreateTextNode(exc.ToString());
            // ChildNodes[0] is the error element, so the exception text ends up inside the error
            // element.
            RequestDocument.DocumentElement.ChildNodes[0].AppendChild(text);

            Response.StatusCode = 500; //error code
          }
          break;

        default:
          // This throw is outside the try, so an unknown root gets no XML error document.
          throw new FatalException("Invalid request to WiFiReceivingPage");
      }

      // write response
      XmlTextWriter Writer = new XmlTextWriter(Response.OutputStream, Encoding.UTF8);
      Response.ContentType="text/xml; charset=utf-8"; 
      RequestDocument.Save(Writer);
      Writer.Close();

      Log.writeOk(seid, LogLevel.HighDetails, "End Page loading.");
    }
    //--------------------------------------------------------------^
    [System.Runtime.Remoting.Messaging.OneWay]
    public void sendMail(SendMailInfo smi, int id)
    {
      // mailTo, subject, zippy and message are URL-encoded before they go into the query string.
      string requestStr = SiteLayout.SendMail + "?_mailto={0}&_from=scheduled_rescan&_actid={1}&_subj={2}&_archfrm={3}&_mess={4}";  // requestStr taken from SL
      // The id is inserted as plain digits, which need no URL encoding.
      string requestParam = string.Format(requestStr, HttpUtility.UrlEncode(smi.mailTo), id.ToString(), HttpUtility.UrlEncode(smi.subject), HttpUtility.UrlEncode(smi.zippy), HttpUtility.UrlEncode(smi.message));

      StringWriter sw = new StringWriter();

      // Server.Execute runs the mail page within the current request, and its output goes to sw
      // instead of this response.
      Server.Execute(requestParam, sw);
    }

    override protected void OnInit(EventArgs e)
    {
      // Attaches Page_Load during Init so the handler is in place before the Load event fires.
      InitializeComponent();
      base.OnInit(e);
    }

    private void InitializeComponent()
    {    
      this.Load += new System.EventHandler(this.Page_Load);
    }
  }
}
