/*
 * Lets the assembly load embedded managed assemblies and native libraries. Attach runs once. It
 * extracts the native libraries for the current bitness into a shared temp folder, checks them
 * against SHA-1 checksums, loads them with LoadLibrary, and then hooks ResolveAssembly into
 * AppDomain.AssemblyResolve. Each resolve request tries four sources in turn: a cache of names
 * that failed before, assemblies already in the domain, files in the extraction folder, and
 * compressed manifest resources. The static constructor fills the name, checksum and preload
 * tables. Attach sets tempBasePath, so it must run before any resolve.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace Costura
{
	internal static class AssemblyLoader
	{
		/// <summary>
		/// Guards nullCache, because the runtime can raise AssemblyResolve on several threads at
		/// once.
		/// </summary>
		private static object nullCacheLock;

		/// <summary>
		/// Full requested names that every lookup failed for. A hit makes ResolveAssembly return
		/// null without searching again. Only the key matters; the stored value is always true.
		/// </summary>
		private static Dictionary<string, bool> nullCache;

		/// <summary>
		/// Root of the extraction folder. Attach sets it and ReadFromDiskCache reads it, so
		/// resolving depends on Attach having run first.
		/// </summary>
		private static string tempBasePath;

		/// <summary>
		/// Maps a lowercased, optionally culture-prefixed assembly name to its manifest resource
		/// name, for example "costura" to "costura.costura.dll.compressed".
		/// </summary>
		private static Dictionary<string, string> assemblyNames;

		/// <summary>
		/// Uses the same keys as assemblyNames but points at symbol resources. An entry here makes
		/// the assembly load together with its symbols.
		/// </summary>
		private static Dictionary<string, string> symbolNames;

		/// <summary>
		/// Native resources to extract and load in a 32-bit process. Attach chooses this list or
		/// preload64List by IntPtr.Size.
		/// </summary>
		private static List<string> preload32List;

		private static List<string> preload64List;

		/// <summary>
		/// Expected uppercase SHA-1 hex of each extracted native file, keyed by resource name.
		/// Every preload entry needs an entry here, or the dictionary lookup during preloading
		/// throws KeyNotFoundException.
		/// </summary>
		private static Dictionary<string, string> checksums;

		/// <summary>
		/// Holds 0 until the first Attach and 1 afterwards. It is swapped atomically, so concurrent
		/// callers attach only once.
		/// </summary>
		private static int isAttached;

		[DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.Unicode, SetLastError = true)]
		[return: MarshalAsAttribute(UnmanagedType.Bool)]
		private static extern bool SetDllDirectory(string lpPathName);

		[DllImport("kernel32.dll")]
		private static extern uint SetErrorMode(uint uMode);

		[DllImport("kernel32", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr LoadLibrary(string dllToLoad);

		/// <summary>
		/// Maps a null culture to an empty string, so a missing culture and the empty-named
		/// invariant culture compare as equal.
		/// </summary>
		private static string CultureToString(CultureInfo culture)
		{
			if (culture == null) {
				return "";
			}
			return culture.Name;
		}

		/// <summary>
		/// Returns an assembly already in the domain with the same simple name and culture,
		/// compared case-insensitively. Version and public key are ignored, so any loaded version
		/// satisfies the request.
		/// </summary>
		private static Assembly ReadExistingAssembly(AssemblyName name)
		{
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			foreach (Assembly assembly in assemblies) {
				AssemblyName loadedName = assembly.GetName();
				if (string.Equals(loadedName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) && string.Equals(CultureToString(loadedName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase)) {
					return assembly;
				}
			}
			return null;
		}

		/// <summary>
		/// Looks for an extracted file in this order: name.dll and name.exe in the root, then both
		/// in the bitness subfolder. For example, a 64-bit request for Foo with culture de checks
		/// de.foo.dll, de.foo.exe, 64\de.foo.dll and 64\de.foo.exe. Returns null when none of them
		/// exists.
		/// </summary>
		private static Assembly ReadFromDiskCache(string tempBasePath, AssemblyName requestedAssemblyName)
		{
			string name = requestedAssemblyName.Name.ToLowerInvariant();
			if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name)) {
				name = requestedAssemblyName.CultureInfo.Name + "." + name;
			}
			string bitness = ((IntPtr.Size == 8) ? "64" : "32");
			string assemblyPath = Path.Combine(tempBasePath, name + ".dll");
			if (File.Exists(assemblyPath)) {
				return Assembly.LoadFile(assemblyPath);
			}
			assemblyPath = Path.ChangeExtension(assemblyPath, "exe");
			if (File.Exists(assemblyPath)) {
				return Assembly.LoadFile(assemblyPath);
			}
			assemblyPath = Path.Combine(Path.Combine(tempBasePath, bitness), name + ".dll");
			if (File.Exists(assemblyPath)) {
				return Assembly.LoadFile(assemblyPath);
			}
			assemblyPath = Path.ChangeExtension(assemblyPath, "exe");
			if (File.Exists(assemblyPath)) {
				return Assembly.LoadFile(assemblyPath);
			}
			return null;
		}

		private static void CopyTo(Stream source, Stream destination)
		{
			byte[] buffer = new byte[81920];
			int count;
			// Copies in 81920-byte chunks until Read returns 0, which marks the end of the source.
			while ((count = source.Read(buffer, 0, buffer.Length)) != 0) {
				destination.Write(buffer, 0, count);
			}
		}

		/// <summary>
		/// A name ending in .compressed is Deflate data. It is inflated fully into a MemoryStream
		/// rewound to position 0, so the result stays readable after the resource stream is
		/// disposed. Any other name returns the raw resource stream, or null if there is no such
		/// resource.
		/// </summary>
		private static Stream LoadStream(string fullName)
		{
			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			if (fullName.EndsWith(".compressed")) {
				using (Stream stream = executingAssembly.GetManifestResourceStream(fullName)) {
					using (DeflateStream deflateStream = new DeflateStream(stream, CompressionMode.Decompress)) {
						MemoryStream memoryStream = new MemoryStream();
						CopyTo(deflateStream, memoryStream);
						memoryStream.Position = 0L;
						return memoryStream;
					}
				}
			}
			return executingAssembly.GetManifestResourceStream(fullName);
		}

		/// <summary>
		/// Returns null when the key has no entry, which the caller treats as "not embedded".
		/// </summary>
		private static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
		{
			string fullName;
			if (resourceNames.TryGetValue(name, out fullName)) {
				return LoadStream(fullName);
			}
			return null;
		}

		/// <summary>
		/// Sizes the buffer from stream.Length, so the stream must report its length, as
		/// MemoryStream and resource streams do.
		/// </summary>
		private static byte[] ReadStream(Stream stream)
		{
			byte[] data = new byte[stream.Length];
			stream.Read(data, 0, data.Length);
			return data;
		}

		/// <summary>
		/// Builds the same culture-prefixed lowercase key as ReadFromDiskCache and reads the raw
		/// bytes named in assemblyNames. Loads the assembly from memory, adding symbols when
		/// symbolNames has the same key. Null means the assembly is not embedded.
		/// </summary>
		private static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
		{
			string name = requestedAssemblyName.Name.ToLowerInvariant();
			if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name)) {
				name = requestedAssemblyName.CultureInfo.Name + "." + name;
			}
			byte[] rawAssembly;
			using (Stream assemblyStream = LoadStream(assemblyNames, name)) {
				if (assemblyStream == null) {
					return null;
				}
				rawAssembly = ReadStream(assemblyStream);
			}
			using (Stream pdbStream = LoadStream(symbolNames, name)) {
				if (pdbStream != null) {
					byte[] rawSymbols = ReadStream(pdbStream);
					return Assembly.Load(rawAssembly, rawSymbols);
				}
			}
			return Assembly.Load(rawAssembly);
		}

		/// <summary>
		/// Stops at the first source that yields an assembly.
		/// </summary>
		public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
		{
			lock (nullCacheLock) {
				if (nullCache.ContainsKey(e.Name)) {
					return null;
				}
			}
			AssemblyName assemblyName = new AssemblyName(e.Name);
			Assembly assembly = ReadExistingAssembly(assemblyName);
			if (assembly != null) {
				return assembly;
			}
			assembly = ReadFromDiskCache(tempBasePath, assemblyName);
			if (assembly != null) {
				return assembly;
			}
			assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, assemblyName);
			if (assembly == null) {
				// Records the failure under the full requested name, so later requests for it skip
				// all the searches.
				lock (nullCacheLock) {
					nullCache[e.Name] = true;
				}
				// For a retargetable reference, the normal loader gets one more attempt by name,
				// and whatever it yields is returned.
				if ((assemblyName.Flags & AssemblyNameFlags.Retargetable) != 0) {
					assembly = Assembly.Load(assemblyName);
				}
			}
			return assembly;
		}

		/// <summary>
		/// Runs once per domain. It registers one compressed managed resource and one native
		/// library per bitness, each native library with its checksum.
		/// </summary>
		static AssemblyLoader()
		{
			nullCacheLock = new object();
			nullCache = new Dictionary<string, bool>();
			assemblyNames = new Dictionary<string, string>();
			symbolNames = new Dictionary<string, string>();
			preload32List = new List<string>();
			preload64List = new List<string>();
			checksums = new Dictionary<string, string>();
			checksums.Add("costura32.ekasaefoxcomm.dll", "511465DC235A7236D641B183141148A2C7EEE800");
			checksums.Add("costura64.ekasaefoxcomm.dll", "125AAFB290FF776795D393DAF48E99DF0F1D7EED");
			assemblyNames.Add("costura", "costura.costura.dll.compressed");
			preload32List.Add("costura32.ekasaefoxcomm.dll");
			preload64List.Add("costura64.ekasaefoxcomm.dll");
		}

		private static void CreateDirectory(string tempBasePath)
		{
			if (!Directory.Exists(tempBasePath)) {
				Directory.CreateDirectory(tempBasePath);
			}
		}

		/// <summary>
		/// Turns a resource name into a path relative to the extraction folder. In a 64-bit
		/// process, "costura64.ekasaefoxcomm.dll" drops its ten-character prefix to give
		/// 64\ekasaefoxcomm.dll. "costura.costura.dll.compressed" drops "costura." (8 characters)
		/// and ".compressed" (11) to give costura.dll.
		/// </summary>
		private static string ResourceNameToPath(string lib)
		{
			string bitness = ((IntPtr.Size == 8) ? "64" : "32");
			string name = lib;
			if (lib.StartsWith("costura" + bitness + ".")) {
				name = Path.Combine(bitness, lib.Substring(10));
			} else if (lib.StartsWith("costura.")) {
				name = lib.Substring(8);
			}
			if (name.EndsWith(".compressed")) {
				name = name.Substring(0, name.Length - 11);
			}
			return name;
		}

		/// <summary>
		/// Returns 40 uppercase hex digits. This matches the case in the checksums table, which the
		/// caller's case-sensitive string comparison needs. The share flags let other processes
		/// keep the file open meanwhile.
		/// </summary>
		private static string CalculateChecksum(string filename)
		{
			using (FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete)) {
				using (BufferedStream input = new BufferedStream(fileStream)) {
					using (SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider()) {
						byte[] hash = sha1.ComputeHash(input);
						StringBuilder stringBuilder = new StringBuilder(2 * hash.Length);
						foreach (byte b in hash) {
							stringBuilder.AppendFormat("{0:X2}", b);
						}
						return stringBuilder.ToString();
					}
				}
			}
		}

		/// <summary>
		/// Works in two passes: first make each file in the extraction folder match its resource,
		/// then load the files.
		/// </summary>
		private static void InternalPreloadUnmanagedLibraries(string tempBasePath, IList<string> libs, Dictionary<string, string> checksums)
		{
			string name;
			foreach (string lib in libs) {
				name = ResourceNameToPath(lib);
				string libraryPath = Path.Combine(tempBasePath, name);
				// A file whose hash differs from the expected one is deleted, so the next step
				// writes it fresh.
				if (File.Exists(libraryPath) && CalculateChecksum(libraryPath) != checksums[lib]) {
					File.Delete(libraryPath);
				}
				if (!File.Exists(libraryPath)) {
					// A missing file is extracted from its resource, and inflated first when the
					// name ends in .compressed.
					using (Stream source = LoadStream(lib)) {
						using (FileStream destination = File.OpenWrite(libraryPath)) {
							CopyTo(source, destination);
							continue;
						}
					}
				}
			}
			// Adds the extraction folder to the DLL search path, so dependencies of the preloaded
			// libraries are found there too.
			SetDllDirectory(tempBasePath);
			// The error mode changes only around the LoadLibrary calls and is restored afterwards
			// from the returned previous mode.
			uint uMode = SetErrorMode(32771u);
			foreach (string lib in libs) {
				name = ResourceNameToPath(lib);
				// Only .dll entries are loaded, and the LoadLibrary result is not checked.
				if (name.EndsWith(".dll")) {
					LoadLibrary(Path.Combine(tempBasePath, name));
				}
			}
			SetErrorMode(uMode);
		}

		/// <summary>
		/// A named mutex built from the hash serializes extraction across processes, so two
		/// instances never write the same files at once.
		/// </summary>
		private static void PreloadUnmanagedLibraries(string hash, string tempBasePath, List<string> libs, Dictionary<string, string> checksums)
		{
			string name = "Costura" + hash;
			using (Mutex mutex = new Mutex(false, name)) {
				bool owned = false;
				try {
					try {
						// Waits up to 60 seconds and throws TimeoutException before touching any
						// file.
						owned = mutex.WaitOne(60000, false);
						if (!owned) {
							throw new TimeoutException("Timeout waiting for exclusive access");
						}
					} catch (AbandonedMutexException) {
						owned = true;
					}
					string bitness = ((IntPtr.Size == 8) ? "64" : "32");
					// The bitness subfolder must exist before files are written into it. Creating
					// it also creates tempBasePath.
					CreateDirectory(Path.Combine(tempBasePath, bitness));
					InternalPreloadUnmanagedLibraries(tempBasePath, libs, checksums);
				} finally {
					// Releases only if acquired, because releasing an unowned mutex throws.
					if (owned) {
						mutex.ReleaseMutex();
					}
				}
			}
		}

		public static void Attach()
		{
			// Exchange returns the old value, so only the first call sees 0 and does the work.
			if (Interlocked.Exchange(ref isAttached, 1) != 1) {
				string hash = "F8E79CEC2AC8E82965F4B5DC1ED55E48";
				// The folder path is the temp path plus Costura\<hash>, shared by every process
				// that uses the same hash.
				tempBasePath = Path.Combine(Path.Combine(Path.GetTempPath(), "Costura"), hash);
				List<string> preloadList = ((IntPtr.Size != 8) ? preload32List : preload64List);
				PreloadUnmanagedLibraries(hash, tempBasePath, preloadList, checksums);
				// Hooked after preloading, so the native libraries are in place before any managed
				// assembly is resolved.
				AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
			}
		}
	}
}
