/*
 * Reports two versions: the wrapper assembly's own version, and a version read from the embedded
 * native library resource. ReadLibraryInformation finds the resource by its file-name suffix and
 * scans its bytes for a version block. The native version is null when the resource is missing or
 * the scan runs past the end of the stream.
 */
using System;
using System.Reflection;
using System.IO;
using System.Text;

namespace Telbetec.FiscalPrinterComm
{
	public sealed class LibraryInformation
	{
		private const string NativeLibraryNameConstant = "eKasaEFoxComm.dll";

		private const uint versionStructureSignature = 4277077181u;

		private const uint versionStructureVersion = 65536u;

		public string NativeLibraryName {
			get;
		} = NativeLibraryNameConstant;

		public Version NativeLibraryVersion {
			get;
		}

		public Version WrapperVersion {
			get;
		}

		private LibraryInformation(Version nativeLibraryVersion, Version wrapperVersion)
		{
			this.NativeLibraryVersion = nativeLibraryVersion;
			this.WrapperVersion = wrapperVersion;
		}

		public static LibraryInformation ReadLibraryInformation()
		{
			Assembly executingAssembly = typeof(LibraryInformation).Assembly;
			string resourceFileName = LibraryInformation.GetResourceFileName(executingAssembly, NativeLibraryNameConstant);
			Version nativeLibraryVersion;
			if (!string.IsNullOrEmpty(resourceFileName)) {
				try {
					nativeLibraryVersion = LibraryInformation.LoadVersion(executingAssembly, resourceFileName);
				} catch (EndOfStreamException) {
					nativeLibraryVersion = null;
				}
			} else {
				nativeLibraryVersion = null;
			}
			return new LibraryInformation(nativeLibraryVersion, executingAssembly.GetName().Version);
		}

		/// <summary>
		/// Returns the first resource whose name ends with the file name, ignoring case, or null
		/// when none does.
		/// </summary>
		private static string GetResourceFileName(Assembly sourceAssembly, string file)
		{
			string[] manifestResourceNames = sourceAssembly.GetManifestResourceNames();
			foreach (string resourceName in manifestResourceNames) {
				if (resourceName.EndsWith(file, StringComparison.OrdinalIgnoreCase)) {
					return resourceName;
				}
			}
			return null;
		}

		/// <summary>
		/// Reads the four words that follow the structure version. Returns null for an unexpected
		/// structure version or when file and product versions differ. Each word packs two 16-bit
		/// parts; for example, high word 0x00030002 and low word 0x00010000 give 3.2.1.0.
		/// </summary>
		private static Version GetVersionInfo(uint structureVersion, BinaryReader br)
		{
			if (structureVersion != versionStructureVersion) {
				return null;
			}
			uint fileVersionHigh = br.ReadUInt32();
			uint fileVersionLow = br.ReadUInt32();
			uint productVersionHigh = br.ReadUInt32();
			uint productVersionLow = br.ReadUInt32();
			if (fileVersionHigh != productVersionHigh || fileVersionLow != productVersionLow) {
				return null;
			}
			return new Version((int)(fileVersionHigh >> 16), (ushort)fileVersionHigh, (int)(fileVersionLow >> 16), (ushort)fileVersionLow);
		}

		/// <summary>
		/// Reads the resource four bytes at a time from its start, so the signature is found only
		/// at a 4-byte-aligned offset. The word after the signature is the structure version. The
		/// scan stops at the first usable result.
		/// </summary>
		private static Version LoadVersion(Assembly asm, string name)
		{
			Version result = null;
			Stream stream = asm.GetManifestResourceStream(name);
			using (BinaryReader binaryReader = new BinaryReader(stream, Encoding.ASCII)) {
				while (binaryReader.PeekChar() >= 0 && result == null) {
					uint word = binaryReader.ReadUInt32();
					while (word == versionStructureSignature) {
						word = binaryReader.ReadUInt32();
						result = LibraryInformation.GetVersionInfo(word, binaryReader);
					}
				}
				return result;
			}
		}
	}
}
