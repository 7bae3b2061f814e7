/*
 * Drives WfrCommand and checks the text listing the engine produces. The listing is read from
 * GetPdfImage bytes, from the output file, or from a printer spool file. Every listing starts with
 * a /2025S line. Then comes one switch line per setting in call order, then the output switch and
 * its options. The expected strings show that values keep inner quotes unescaped inside one outer
 * pair.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

// The temp-file checks count the files of the shared temp folder, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WFR2025.Tests
{
    /// <summary>
    /// WfrCommand through the engine program stand-in, which writes a listing of its arguments.
    /// </summary>
    public class WfrCommandTests : WfrTestBase
    {
        /// <summary>
        /// xUnit builds a new class instance per test, so every test starts from a WfrCommand with
        /// nothing set.
        /// </summary>
        private readonly WfrCommand m_cCommand = new WfrCommand();

        public override void Dispose()
        {
            // The command is disposed before the base class runs its own cleanup.
            m_cCommand.Dispose();
            base.Dispose();
        }

        private string Listing()
        {
            // Each call builds a fresh listing from the command's current state, so repeated calls
            // see later changes.
            return Encoding.UTF8.GetString(m_cCommand.GetPdfImage());
        }

        [Fact]
        public void Open_WritesFileAndCredentials()
        {
            // The space in the file name checks that the path survives being quoted.
            string sFile = NewFile("a b.wfr");

            // The path is passed already quoted, yet the listing holds it inside a single pair of
            // quotes.
            m_cCommand.Open("\"" + sFile + "\"", "user", "pass");
            Assert.Contains("/f \"" + sFile + "\"\n/user \"user\"\n/passwd \"pass\"\n", Listing());

            m_cCommand.Close();
            // An empty user name drops both /user and /passwd, even though a password is given.
            m_cCommand.Open(sFile, "", "pass");
            Assert.DoesNotContain("/user", Listing());
            Assert.DoesNotContain("/passwd", Listing());
        }

        [Fact]
        public void Close_EmptiesWhatCameBefore()
        {
            m_cCommand.Open(NewFile("r.wfr"));
            m_cCommand.SetTitle("old");
            m_cCommand.Close();
            m_cCommand.Create();
            m_cCommand.AddReport();

            // After Close, neither the opened file nor the old title appears; only /add and the
            // /pdf output follow the header.
            Assert.StartsWith("/2025S\n/add\n/pdf ", Listing());
        }

        [Fact]
        public void Settings_ArriveIntact()
        {
            m_cCommand.SetTitle("say \"hi\"");
            m_cCommand.SetOption("o\"1", "v1");
            m_cCommand.SetPrintOption("Copies", "2");
            m_cCommand.SetVariable("名前", "値 \"x\"");

            // Quotes inside the title, option name and values, and non-ASCII text, are all written
            // unchanged.
            Assert.Contains("\n/t \"say \"hi\"\"\n/o \"o\"1\" \"v1\"\n/po \"Copies\" \"2\"\n/v \"名前\" \"値 \"x\"\"\n", Listing());
        }

        [Fact]
        public void Import_WritesPositionalValuesUpToTheLastGiven()
        {
            // Only sWhere is named, so the three skipped values in between are written as "" to
            // keep positions. The second call stops right after the file name; the number appears
            // quoted, as "15".
            m_cCommand.Import("data", 15, "data.csv", sWhere: "id > 1");
            m_cCommand.Import("text", 11, "x.txt");

            Assert.Contains("\n/d \"data\" \"15\" \"data.csv\" \"\" \"\" \"\" \"id > 1\"\n/d \"text\" \"11\" \"x.txt\"\n", Listing());
        }

        [Fact]
        public void PrintOut_AppendsToTheSpoolFile()
        {
            // A GUID keeps the printer name, and so its spool file, unique; the spool is deleted
            // in finally because print output is appended to it.
            string sPrinter = "printer " + Guid.NewGuid().ToString("N");
            string sSpool = SpoolFile(sPrinter);
            m_cCommand.SetTitle("t");

            try
            {
                Assert.Equal(0, m_cCommand.PrintOut(0, sPrinter, "Copies=2"));
                Assert.Equal("/2025S\n/t \"t\"\n/p \"" + sPrinter + "\"\n/po+ \"Copies=2\"\n", File.ReadAllText(sSpool));
            }
            finally
            {
                File.Delete(sSpool);
            }
        }

        [Fact]
        public void FileOut_MapsModesToSwitches()
        {
            string sFile = Path.Combine(m_sDir, "out.bin");

            // Modes 0 and 20 both map to /p2, 10 to /p1, 80 to /p8 and 90 to /p9. An empty printer
            // name adds no printer line. Each pass overwrites the same file, so only the latest
            // listing is checked.
            foreach (var (nMode, sSwitch) in new[] { (0, "/p2"), (10, "/p1"), (20, "/p2"), (80, "/p8"), (90, "/p9") })
            {
                Assert.Equal(0, m_cCommand.FileOut(nMode, "", sFile, "Dpi=300"));
                Assert.Equal("/2025S\n" + sSwitch + "\n/pf \"" + sFile + "\"\n/po+ \"Dpi=300\"\n", File.ReadAllText(sFile));
            }
        }

        [Fact]
        public void PdfOut_WritesFileAndOptions()
        {
            string sFile = Path.Combine(m_sDir, "out.pdf");

            Assert.Equal(0, m_cCommand.PdfOut(sFile, "Linearize=1"));
            Assert.Equal("/2025S\n/pdf \"" + sFile + "\"\n/pdf_option \"Linearize=1\"\n", File.ReadAllText(sFile));
        }

        [Fact]
        public void GetPdfImage_ReturnsBytesAndLeavesNoTempFile()
        {
            // Counting matching temp files before and after shows that GetPdfImage removes its
            // intermediate file; this count is why parallel test runs are disabled.
            int nBefore = Directory.GetFiles(Path.GetTempPath(), "*Wfr2025Command_*").Length;
            m_cCommand.SetTitle("t");

            string sListing = Listing();

            Assert.StartsWith("/2025S\n/t \"t\"\n/pdf \"", sListing);
            // With no options given, /pdf_option is still written, with an empty value.
            Assert.EndsWith("\"\n/pdf_option \"\"\n", sListing);
            Assert.Equal(nBefore, Directory.GetFiles(Path.GetTempPath(), "*Wfr2025Command_*").Length);
        }

        [Fact]
        public void Save_AndGetWfrImage_WriteTheSaveSwitch()
        {
            string sFile = Path.Combine(m_sDir, "r.json");

            // The save mode becomes part of the switch: 2 gives /s2 here, and GetWfrImage(1) gives
            // /s1.
            Assert.Equal(0, m_cCommand.Save(2, sFile));
            Assert.Equal("/2025S\n/s2 \"" + sFile + "\"\n", File.ReadAllText(sFile));
            Assert.StartsWith("/2025S\n/s1 \"", Encoding.UTF8.GetString(m_cCommand.GetWfrImage(1)));
        }

        [Fact]
        public void GetFileImage_AndGetPageImage_ReturnTheListing()
        {
            string sFile = Encoding.UTF8.GetString(m_cCommand.GetFileImage(10, "Quality=1"));
            // The page-image call with -3, page 1 and 800 by 600 becomes mode /p9 with
            // ";ImageType=JPEG;ImageMaxWidth=800;ImageMaxHeight=600;Range=1" as its options.
            string sPage = Encoding.UTF8.GetString(m_cCommand.GetPageImage(-3, 1, 800, 600));

            Assert.StartsWith("/2025S\n/p1\n/pf \"", sFile);
            Assert.EndsWith("\"\n/po+ \"Quality=1\"\n", sFile);
            Assert.StartsWith("/2025S\n/p9\n/pf \"", sPage);
            Assert.EndsWith("\"\n/po+ \";ImageType=JPEG;ImageMaxWidth=800;ImageMaxHeight=600;Range=1\"\n", sPage);
        }

        [Fact]
        public void ArgumentErrors_ThrowWithCodeMinusOne()
        {
            string sFile = Path.Combine(m_sDir, "out.bin");

            // An empty file name in Open, an empty name or file in Import, and the unmapped
            // FileOut mode 30 each throw a plain Exception and set code -1.
            Assert.Throws<Exception>(() => m_cCommand.Open(""));
            Assert.Equal(-1, m_cCommand.GetErrorCode());
            Assert.Throws<Exception>(() => m_cCommand.Import("", 0, "x"));
            Assert.Equal(-1, m_cCommand.GetErrorCode());
            Assert.Throws<Exception>(() => m_cCommand.Import("n", 0, ""));
            Assert.Equal(-1, m_cCommand.GetErrorCode());
            Assert.Throws<Exception>(() => m_cCommand.FileOut(30, "", sFile));
            Assert.Equal(-1, m_cCommand.GetErrorCode());
            // No file exists afterwards, because the mode check fails before anything is written.
            Assert.False(File.Exists(sFile));
        }

        [Fact]
        public void EngineError_ReachesMessageAndCode()
        {
            string sMissing = Path.Combine(m_sDir, "missing.wfr");
            string sFile = Path.Combine(m_sDir, "out.pdf");
            // Opening a missing file does not throw yet; the error appears only when PdfOut runs
            // the engine.
            m_cCommand.Open(sMissing);

            Exception cException = Assert.Throws<Exception>(() => m_cCommand.PdfOut(sFile));

            Assert.StartsWith("File not found: " + sMissing, cException.Message);
            Assert.Equal(cException.Message, m_cCommand.GetErrorMessage());
            Assert.Equal(cException.Message, m_cCommand.GetLastErrorMsg());
            // The engine's code 2 and message reach both accessor pairs, and no output file is
            // left behind.
            Assert.Equal(2, m_cCommand.GetErrorCode());
            Assert.Equal(2, m_cCommand.GetLastErrorCode());
            Assert.False(File.Exists(sFile));
        }

        [Fact]
        public void MissingEngine_GivesMinusOne()
        {
            string sPath = Environment.GetEnvironmentVariable("PATH");
            // Pointing PATH at the test folder hides the engine program. PATH is restored in
            // finally because the variable is shared by the whole process.
            Environment.SetEnvironmentVariable("PATH", m_sDir);
            try
            {
                Assert.Throws<Exception>(() => m_cCommand.PdfOut(Path.Combine(m_sDir, "out.pdf")));
                Assert.Equal(-1, m_cCommand.GetErrorCode());
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", sPath);
            }
        }

        [Fact]
        public void ServiceType_FallsBackToTheEngineOnPath()
        {
            // A command built with 1 still produces the same listing through the engine program
            // found on PATH.
            using (WfrCommand cService = new WfrCommand(1))
            {
                cService.SetTitle("service");
                Assert.StartsWith("/2025S\n/t \"service\"\n", Encoding.UTF8.GetString(cService.GetPdfImage()));
            }
        }
    }
}
