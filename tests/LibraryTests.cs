/*
 * Checks what LibraryInformation reports and that the embedded native library is written to the
 * temporary folder when a connection is first made.
 */
using System;
using System.Diagnostics;
using System.IO;
using Telbetec.FiscalPrinterComm;
using Xunit;

namespace Telbetec.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void ReadsWrapperAndNativeLibraryVersions()
        {
            var information = LibraryInformation.ReadLibraryInformation();

            Assert.Equal("eKasaEFoxComm.dll", information.NativeLibraryName);
            Assert.Equal(new Version(1, 0, 2, 0), information.NativeLibraryVersion);
            Assert.Equal(typeof(FiscalPrinter).Assembly.GetName().Version, information.WrapperVersion);
        }

        [Fact]
        public void ExtractsTheEmbeddedLibraryOnFirstUse()
        {
            Assert.True(FiscalPrinter.TryConnectTcp("localhost", out var printer, out _, out _, out _));
            printer.Dispose();

            // The file must have been written no earlier than one second before the process
            // started, so it was written during this run. Its length must equal the embedded
            // resource's. The test looks only in the "64" folder and at the "costura64" resource.
            var file = Path.Combine(Path.GetTempPath(), "Costura", "F8E79CEC2AC8E82965F4B5DC1ED55E48", "64", "ekasaefoxcomm.dll");
            Assert.True(File.GetLastWriteTime(file) >= Process.GetCurrentProcess().StartTime.AddSeconds(-1));
            using (var resource = typeof(FiscalPrinter).Assembly.GetManifestResourceStream("costura64.ekasaefoxcomm.dll"))
                Assert.Equal(resource.Length, new FileInfo(file).Length);
        }
    }
}
