using System;
using System.EnterpriseServices;

namespace Belronor.WiFiOwl.DbApi
{
	/// <summary>
	/// Base of the product's serviced components. Under Mono ServicedComponent.Dispose() and
	/// Dispose(bool) throw NotImplementedException, so IDisposable is implemented again here and
	/// the base Dispose(bool) the subclasses call does nothing.
	/// </summary>
	public abstract class ServicedComponentEx : ServicedComponent, IDisposable
	{
		public new void Dispose()
		{
			Dispose(true);
		}

		protected override void Dispose(bool disposing)
		{
		}

		/// <summary>
		/// ContextUtil.SetAbort()/SetComplete() for callers inside a component's transaction; Mono has
		/// no COM+ transactions, where they throw NotImplementedException and nothing is to be done.
		/// </summary>
		public static void SetAbort()
		{
			try { ContextUtil.SetAbort(); } catch (NotImplementedException) { }
		}

		public static void SetComplete()
		{
			try { ContextUtil.SetComplete(); } catch (NotImplementedException) { }
		}
	}
}
