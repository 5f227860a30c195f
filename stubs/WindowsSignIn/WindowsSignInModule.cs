// Stand-in for IIS integrated Windows sign-in, which Mono's ASP.NET does not give: each request gets
// the principal of the account the web process runs as, as integrated sign-in does for a browser on
// the server's own machine. Registered as an HTTP module in web.config.
using System;
using System.Security.Principal;
using System.Web;

namespace WindowsSignIn
{
	public class WindowsSignInModule : IHttpModule
	{
		public void Init(HttpApplication app)
		{
			app.AuthenticateRequest += new EventHandler(OnAuthenticateRequest);
		}

		private void OnAuthenticateRequest(object sender, EventArgs e)
		{
			HttpContext context = ((HttpApplication)sender).Context;
			context.User = new WindowsPrincipal(WindowsIdentity.GetCurrent());
		}

		public void Dispose()
		{
		}
	}
}
