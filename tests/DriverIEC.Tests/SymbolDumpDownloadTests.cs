/*
 * Drives IECClient's dump, download and symbol calls over MeterLink, then checks the results by
 * reading memory back with R1 and R2 on fresh contexts. Input files come from the Data folder
 * beside the test binaries; output goes to a per-instance temp folder that Dispose removes. Read
 * wraps R1 and MeterLink.Values so memory comparisons are plain hex strings, and SymbolContext
 * switches on name resolution against the Data folder. SyncProgress runs its action inside Report,
 * so a test can react at a given progress message, for example by cancelling.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ralvenor.Comms.IEC62056P21;
using Ralvenor.Comms.IEC62056P21.Client;
using Ralvenor.Comms.IEC62056P21.Client.Interfaces;
using Ralvenor.Comms.IEC62056P21.Protocol.Msg;
using Xunit;

namespace DriverIEC.Tests
{
    /// <summary>
    /// Symbol files, dump to a file and the Standard/Vader downloads through IECClient against the
    /// stand-in meter, a new meter and client for every test. The files used are under Data/.
    /// </summary>
    public class SymbolDumpDownloadTests : IDisposable
    {
        /// <summary>
        /// Resolved from AppContext.BaseDirectory, so the Data files must be present in the output
        /// folder.
        /// </summary>
        private static readonly string DataFolder = Path.Combine(AppContext.BaseDirectory, "Data");

        private readonly MeterLink _Link = new MeterLink();
        private readonly string _TempFolder = Path.Combine(Path.GetTempPath(), "SymbolDumpDownloadTests-" + Guid.NewGuid().ToString("N"));

        private IIECClient Client => _Link.Client;

        public SymbolDumpDownloadTests()
        {
            Directory.CreateDirectory(_TempFolder);
        }

        public void Dispose()
        {
            _Link.Dispose();
            Directory.Delete(_TempFolder, true);
        }

        private string Read(IECClientContext context, string address, int count)
        {
            // Returns MeterLink.Values of the R1 answer, the form every memory comparison in these
            // tests uses; the address goes through unchanged, whether hex or a symbol name.
            return MeterLink.Values(Client.R1(context, address, count, null));
        }

        /// <summary>
        /// A context that resolves names in the files loaded so far.
        /// </summary>
        private IECClientContext SymbolContext()
        {
            IECClientContext context = _Link.Context();
            // SymbolFileFolder is also where the programming-mode test's file is found when
            // loading happens by itself.
            context.SymbolContext.UseSymbols = true;
            context.SymbolContext.SymbolFileFolder = DataFolder;
            return context;
        }

        /// <summary>
        /// Reports synchronously, so a test can act on a message before the client goes on.
        /// </summary>
        private sealed class SyncProgress : IProgress<PgData>
        {
            private readonly Action<PgData> _Action;

            public SyncProgress(Action<PgData> action)
            {
                _Action = action;
            }

            public void Report(PgData value)
            {
                // Runs on the reporting thread before Report returns, unlike Progress<T>, which
                // posts to a captured synchronization context.
                _Action(value);
            }
        }

        /// <summary>
        /// Each case gives the format, the prefix every line must start with, and the separator
        /// between address and data.
        /// </summary>
        [Theory]
        [InlineData(DumpFormats.W1dpADDRdpDATA, "W1:", ':')]
        [InlineData(DumpFormats.W1scADDRscDATA, "W1;", ';')]
        [InlineData(DumpFormats.ADDRdpDATA, "", ':')]
        public void DumpWritesTheMemoryInFramesToTheFile(DumpFormats format, string prefix, char separator)
        {
            IECClientContext context = _Link.Context();
            // FrameSize 8 splits the 20 bytes from 0100 into frames of 8, 8 and 4, hence three
            // lines at 0100, 0108 and 0110.
            context.PTContext.FrameSize = 8;
            string file = Path.Combine(_TempFolder, "dump.txt");

            Client.Dump(context, file, "0100", 20, format, null, CancellationToken.None);

            string[] lines = File.ReadAllLines(file);
            Assert.Equal(3, lines.Length);
            Assert.All(lines, l => Assert.StartsWith(prefix, l));
            string[][] fields = lines.Select(l => l.Substring(prefix.Length).Split(separator)).ToArray();
            Assert.Equal(new[] { "0100", "0108", "0110" }, fields.Select(f => f[0]));
            // Joined, the data fields must equal one R1 read of the 20 bytes, so no byte is lost
            // or repeated at frame edges.
            Assert.Equal(Read(_Link.Context(), "$0100", 20), string.Concat(fields.Select(f => f[1])));
            Assert.Equal(3, Client.DumpFormatList.Count);
        }

        [Fact]
        public async Task DumpStopsOnCancelAndRefusesABadAddressBeforeTheFileIsMade()
        {
            IECClientContext context = _Link.Context();
            // FrameSize 4 makes the 16 bytes four frames; ProgressLevel 1 is set so that the
            // Address messages the callback waits for are reported.
            context.PTContext.FrameSize = 4;
            context.PTContext.ProgressLevel = 1;
            string file = Path.Combine(_TempFolder, "cancelled.txt");
            CancellationTokenSource cancel = new CancellationTokenSource();
            // Cancelled when the first frame is about to be read: that frame is still written.
            IProgress<PgData> progress = new SyncProgress(p =>
            {
                if (p.Source == "IECClient" && p.Message.StartsWith("Address"))
                    cancel.Cancel();
            });

            // ThrowsAnyAsync also accepts derived types such as TaskCanceledException.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Client.DumpAsyn(context, file, "0200", 16, DumpFormats.ADDRdpDATA, progress, cancel.Token));
            Assert.Single(File.ReadAllLines(file));

            string badFile = Path.Combine(_TempFolder, "bad.txt");
            // G100 is not a hex address; the message must name it and hold no brace, and the file
            // must not exist afterwards.
            IECClientException ex = Assert.Throws<IECClientException>(() => Client.Dump(_Link.Context(), badFile, "G100", 16, DumpFormats.ADDRdpDATA, null, CancellationToken.None));
            Assert.Contains("G100", ex.Message);
            Assert.DoesNotContain("{", ex.Message);
            Assert.False(File.Exists(badFile));
        }

        [Fact]
        public void DownloadStandardWritesEveryLineForm()
        {
            // meter1.sym is loaded before the download so that names in standard.txt can resolve.
            Assert.True(Client.SymbolService.LoadSymbolFile(Path.Combine(DataFolder, "meter1.sym")));
            IECClientContext context = SymbolContext();

            Client.DownloadStandard(context, Path.Combine(DataFolder, "standard.txt"), null, CancellationToken.None);

            // Each assertion covers one line form of standard.txt, read back on fresh contexts, so
            // nothing depends on the download's context.
            Assert.Equal("0102030405060708", Read(_Link.Context(), "$1A00", 8));
            // Two reads of two bytes at 1A10 and 1A14 are joined, so the bytes at 1A12 and 1A13
            // are not part of the check.
            Assert.Equal("11121314", Read(_Link.Context(), "$1A10", 2) + Read(_Link.Context(), "$1A14", 2));
            Assert.Equal("A1B2C3D4", Read(_Link.Context(), "$1A20", 2) + Read(_Link.Context(), "$1A30", 2));
            Assert.Equal("42", Client.R2(_Link.Context(), "C.90.1", "", null).GetFirstValueOrNull());
            Assert.Equal("07", Client.R2(_Link.Context(), "C.90.2", "", null).GetFirstValueOrNull());
            Assert.Equal("0001", Client.R2(_Link.Context(), "C.51.0", "", null).GetFirstValueOrNull());
            Assert.Equal("0102", Client.R2(_Link.Context(), "P.01", "", null).GetFirstValueOrNull());
            Assert.Equal("0123456789ABCDEF", Client.R2(_Link.Context(), "1-0:0.9.129*255", "", null).GetFirstValueOrNull());
        }

        [Fact]
        public async Task DownloadVaderWritesEachUnit()
        {
            IECClientContext context = _Link.Context();
            context.PTContext.ComTriesMax = 3;

            await Client.DownloadVaderAsync(context, Path.Combine(DataFolder, "vader.txt"), null, CancellationToken.None);

            // Only the download's own commands send once; the caller's retries stay.
            Assert.Equal(3, context.PTContext.ComTriesMax);

            // Each unit is read back by its code, 1000 to 1003, through R2.
            Assert.Equal("0011223344", Client.R2(_Link.Context(), "1003", "", null).GetFirstValueOrNull());
            Assert.Equal("AABBCCDD", Client.R2(_Link.Context(), "1001", "", null).GetFirstValueOrNull());
            Assert.Equal("01020304", Client.R2(_Link.Context(), "1000", "", null).GetFirstValueOrNull());
            Assert.Equal("EEFF", Client.R2(_Link.Context(), "1002", "", null).GetFirstValueOrNull());
        }

        [Fact]
        public void DownloadStopsAtTheFirstRefusedLineAndOnCancel()
        {
            string file = Path.Combine(DataFolder, "refused.txt");
            // 1B20 is read before the download, to show that the refused line and the ones after
            // it leave it unchanged.
            string untouched = Read(_Link.Context(), "$1B20", 2);

            // The first line writes A1A2 at 1B00 and the second is refused, so the message names
            // that line.
            ApplicationException ex = Assert.Throws<ApplicationException>(() => Client.DownloadStandard(_Link.Context(), file, null, CancellationToken.None));
            Assert.Contains("line 2", ex.Message);
            Assert.Equal("A1A2", Read(_Link.Context(), "$1B00", 2));
            Assert.Equal(untouched, Read(_Link.Context(), "$1B20", 2));

            // A token that is already cancelled stops the download with OperationCanceledException
            // or a type derived from it.
            Assert.ThrowsAny<OperationCanceledException>(() => Client.DownloadStandard(_Link.Context(), file, null, new CancellationToken(true)));
        }

        [Fact]
        public void SymbolNamesResolveInR1AndW2()
        {
            Assert.True(Client.SymbolService.LoadSymbolFile(Path.Combine(DataFolder, "meter1.sym")));
            IECClientContext context = SymbolContext();

            // Count 0 reads the symbol's size.
            Assert.Equal(Read(_Link.Context(), "$1A00", 8), Read(context, "Meter.Serial", 0));

            // W2 by symbol name writes 0A0B at Meter.Serial's address; reading with the meter1:
            // prefix and count 2 gives it back.
            Assert.Equal(ADataMessage.AnswerTypes.Acknowledge, Client.W2(context, "Meter.Serial", "0A0B", null).Answer);
            Assert.Equal("0A0B", Read(context, "meter1:Meter.Serial", 2));

            // Empty data still gets an acknowledge; the resulting 07 at C.90.2 is read back on a
            // plain context.
            Assert.Equal(ADataMessage.AnswerTypes.Acknowledge, Client.W2(context, "Meter.Mode", "", null).Answer);
            Assert.Equal("07", Client.R2(_Link.Context(), "C.90.2", "", null).GetFirstValueOrNull());

            // Config's header follows Meter's last row directly, with no empty line between them.
            Assert.Equal(ADataMessage.AnswerTypes.Acknowledge, Client.W2(context, "Config.Baud", "", null).Answer);
            Assert.Equal("05", Client.R2(_Link.Context(), "C.7.0", "", null).GetFirstValueOrNull());
        }

        [Fact]
        public void ProgrammingModeLoadsTheSymbolFileOfTheMetersVersion()
        {
            IECClientContext context = SymbolContext();
            // With both flags on, entering programming mode loads a symbol file chosen from the
            // meter's answer, as the LastLoadedSymbolFile check shows.
            context.SymbolContext.R2AutoLoadFile = true;
            context.SymbolContext.R2UseSubVersion = true;

            Assert.Equal(ADataMessage.AnswerTypes.Acknowledge, Client.ProgrammingMode(context, null).Answer);

            // FF01 answers 123.45: 123_4.sym, whose Meter.Serial is at 1C00.
            Assert.Equal("123_4", Client.SymbolService.LastLoadedSymbolFile);
            // Reading by the 123_4: prefix with count 0 must equal the 8 bytes at 1C00.
            Assert.Equal(Read(_Link.Context(), "$1C00", 8), Read(context, "123_4:Meter.Serial", 0));
        }
    }
}
