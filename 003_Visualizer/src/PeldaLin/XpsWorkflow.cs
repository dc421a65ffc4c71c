using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Xps.Packaging;

namespace PeldaLin
{
	/// <summary>
	/// How the XPS code opens, copies and saves files. An opened document's package is registered
	/// in PackageStore under the file's absolute URI, so the pack URIs of its parts resolve and
	/// callers can reach the package through PackageStore.GetPackage; Close removes it again.
	/// </summary>
	internal static class XpsWorkflow
	{
		private static readonly Dictionary<XpsDocument, Uri> openedDocuments = new Dictionary<XpsDocument, Uri>();

		public static XpsDocument Open(string fileName)
		{
			return Open(fileName, false);
		}

		/// <summary>
		/// Opens the file for reading, or for reading and writing when writable is true.
		/// </summary>
		public static XpsDocument Open(string fileName, bool writable)
		{
			var uri = new Uri(fileName, UriKind.Absolute);
			var package = Package.Open(fileName, FileMode.Open, writable ? FileAccess.ReadWrite : FileAccess.Read, FileShare.Read);
			PackageStore.AddPackage(uri, package);
			var document = new XpsDocument(package, CompressionOption.Maximum, uri.AbsoluteUri);
			lock (openedDocuments)
			{
				openedDocuments[document] = uri;
			}
			return document;
		}

		/// <summary>
		/// Closes the document; a document that Open registered is removed from PackageStore and
		/// its package is closed, which writes what was changed.
		/// </summary>
		public static void Close(XpsDocument document)
		{
			document.Close();
			Uri uri;
			lock (openedDocuments)
			{
				if (!openedDocuments.TryGetValue(document, out uri))
					return;
				openedDocuments.Remove(document);
			}
			var package = PackageStore.GetPackage(uri);
			PackageStore.RemovePackage(uri);
			if (package != null)
				package.Close();
		}

		/// <summary>
		/// A writable package over an in-memory copy of the file: what is changed in it never
		/// reaches the file.
		/// </summary>
		public static Package GetMemoryPackage(string fileName)
		{
			var bytes = File.ReadAllBytes(fileName);
			var stream = new MemoryStream();
			stream.Write(bytes, 0, bytes.Length);
			stream.Position = 0;
			return Package.Open(stream, FileMode.Open, FileAccess.ReadWrite);
		}

		public static void CopyFile(string source, string destination)
		{
			File.Copy(source, destination, true);
		}

		/// <summary>
		/// Copies the rest of input to output and closes input.
		/// </summary>
		public static void CopyStream(Stream input, Stream output)
		{
			using (input)
			{
				input.CopyTo(output);
			}
		}

		/// <summary>
		/// The SpotId of the signature definitions added for a login: the same Guid for the same
		/// login, made from the MD5 hash of its UTF-8 bytes.
		/// </summary>
		public static Guid LoginToGuid_new(string login)
		{
			using (var md5 = MD5.Create())
			{
				return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(login)));
			}
		}

		/// <summary>
		/// Whether the definition was added for this login (its SpotId is LoginToGuid_new(login)).
		/// </summary>
		public static bool IsUserDefinition(XpsSignatureDefinition definition, string login)
		{
			return login != null && definition.SpotId == LoginToGuid_new(login);
		}
	}
}
