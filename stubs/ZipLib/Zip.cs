// Glue, not product code: the product was built against SharpZipLib under the namespace
// Belronor.ZipLib.Zip. This maps that namespace onto the NuGet package SharpZipLib and adds the one
// member that the package no longer has (ZipOutputStream.SetMethod).
global using ZipEntry = ICSharpCode.SharpZipLib.Zip.ZipEntry;
global using CompressionMethod = ICSharpCode.SharpZipLib.Zip.CompressionMethod;

using System.IO;

namespace Belronor.ZipLib.Zip
{
	public class ZipOutputStream : ICSharpCode.SharpZipLib.Zip.ZipOutputStream
	{
		private CompressionMethod m_method = CompressionMethod.Deflated;

		public ZipOutputStream(Stream baseOutputStream) : base(baseOutputStream)
		{
		}

		/// <summary>Sets the compression method of the entries put after this call.</summary>
		public void SetMethod(CompressionMethod method)
		{
			m_method = method;
		}

		public new void PutNextEntry(ZipEntry entry)
		{
			entry.CompressionMethod = m_method;
			base.PutNextEntry(entry);
		}
	}
}
