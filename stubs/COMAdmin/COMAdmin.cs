// Stand-in, not product code, for the COM interop assembly Interop.COMAdmin10 (the Windows COM+ admin catalog), which
// cannot be had here. Only what 015's Installer.cs calls to remove the product's COM+ application.
// There is no COM+ on this system, so every catalog collection is empty.
using System.Collections;

namespace Interop.COMAdmin10
{
	public interface ICatalogObject
	{
		object Name { get; }
	}

	public interface ICatalogCollection
	{
		void Populate();
		int Count { get; }
		object this[int index] { get; }
		void Remove(int index);
		int SaveChanges();
	}

	public interface ICOMAdminCatalog
	{
		object GetCollection(string name);
	}

	public class COMAdminCatalogClass : ICOMAdminCatalog
	{
		public object GetCollection(string name)
		{
			return new CatalogCollection();
		}

		private class CatalogCollection : ICatalogCollection
		{
			private ArrayList m_items = new ArrayList();

			public void Populate() {}
			public int Count { get { return m_items.Count; } }
			public object this[int index] { get { return m_items[index]; } }
			public void Remove(int index) { m_items.RemoveAt(index); }
			public int SaveChanges() { return 0; }
		}
	}
}
