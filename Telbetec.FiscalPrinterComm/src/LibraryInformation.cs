using System;
using System.Reflection;
using System.IO;
using System.Text;

namespace Telbetec.FiscalPrinterComm
{
	/// <summary>
	/// Holds the wrapper assembly version and the version found inside the embedded native driver
	/// resource.
	/// </summary>
	public sealed class LibraryInformation
	{
		private const string NativeLibraryNameConstant = "eKasaEFoxComm.dll";

		private const uint versionStructureSignature = 4277077181u;

		private const uint versionStructureVersion = 65536u;

		public string NativeLibraryName {
			get;
		} = "eKasaEFoxComm.dll";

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
			string resourceFileName = LibraryInformation.GetResourceFileName(executingAssembly, "eKasaEFoxComm.dll");
			Version nativeLibraryVersion;
			// The native version stays null when the resource is missing, or when the scan reaches
			// the end without a valid block.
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

		private static string GetResourceFileName(Assembly sourceAssembly, string file)
		{
			string[] manifestResourceNames = sourceAssembly.GetManifestResourceNames();
			string[] array = manifestResourceNames;
			foreach (string text in array) {
				// Matched by suffix, ignoring case, and the first match wins.
				if (text.EndsWith(file, StringComparison.OrdinalIgnoreCase)) {
					return text;
				}
			}
			return null;
		}

		private static Version GetVersionInfo(uint value, BinaryReader br)
		{
			// After the signature comes a format word of 65536, then two words, then the same two
			// words again. Any mismatch rejects the block.
			if (value != 65536) {
				return null;
			}
			uint value2 = br.ReadUInt32();
			uint value3 = br.ReadUInt32();
			uint num = br.ReadUInt32();
			uint num2 = br.ReadUInt32();
			if (value2 != num || value3 != num2) {
				return null;
			}
			// Each word holds two 16-bit parts, high then low. For example, 0x00020005 gives 2 and
			// 5.
			return new Version((int)(value2 >> 16), (int)(ushort)value2, (int)(value3 >> 16), (int)(ushort)value3);
		}

		private static Version LoadVersion(Assembly asm, string name)
		{
			Version result = null;
			Stream stream = asm.GetManifestResourceStream(name);
			using (BinaryReader binaryReader = new BinaryReader(stream, Encoding.ASCII)) {
				// Reads in 4-byte steps from the start, so the signature is found only at offsets
				// that are multiples of four. A short tail throws EndOfStreamException.
				while (binaryReader.PeekChar() >= 0 && result == null) {
					uint num = binaryReader.ReadUInt32();
					while (num == 4277077181u) {
						num = binaryReader.ReadUInt32();
						result = LibraryInformation.GetVersionInfo(num, binaryReader);
					}
				}
				return result;
			}
		}
	}
}
