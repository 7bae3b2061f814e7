/*
 * Drives WfrControl and checks the state listing its engine library writes. The listing is read
 * back through Save(2, file), through output files and a printer spool, or as returned bytes. A
 * listing opens with an /object line naming "client" or "server". Next come one line per stored
 * setting, then a line naming the output call with its mode and options. Failures throw Exception
 * and leave the message and code readable through the error accessors.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace WFR2025.Tests
{
    /// <summary>
    /// WfrControl through the kernel32 and engine library stand-ins; the library lists its state.
    /// </summary>
    public class WfrControlTests : WfrTestBase
    {
        /// <summary>
        /// A new control per test, because xUnit builds a fresh class instance each time.
        /// </summary>
        private readonly WfrControl m_cControl = new WfrControl();

        public override void Dispose()
        {
            m_cControl.Dispose();
            base.Dispose();
        }

        private string Saved(WfrControl cControl)
        {
            // Every call overwrites the same file, so the text returned is the state at this
            // moment, ending with a "Save 2" line.
            string sFile = Path.Combine(m_sDir, "saved.txt");
            Assert.Equal(0, cControl.Save(2, sFile));
            return File.ReadAllText(sFile);
        }

        [Fact]
        public void Construct_CreatesClientOrServerObject_AndDisposeTwiceIsHarmless()
        {
            // Passing 1 makes a server object; the parameterless constructor makes a client.
            WfrControl cServer = new WfrControl(1);

            Assert.Equal("/object \"client\"\nSave 2 \"\"\n", Saved(m_cControl));
            Assert.Equal("/object \"server\"\nSave 2 \"\"\n", Saved(cServer));
            cServer.Dispose();
            // A second Dispose must not throw.
            cServer.Dispose();
        }

        [Fact]
        public void Open_AddReport_Close_ChangeTheReport()
        {
            string sFile = NewFile("r.wfr");

            Assert.Equal(0, m_cControl.Open(sFile, "user", "pass"));
            Assert.Equal(0, m_cControl.AddReport());
            // The listing keeps the file and user name but not the password.
            Assert.Contains("/f \"" + sFile + "\" \"user\"\n/add\n", Saved(m_cControl));
            Assert.Equal(0, m_cControl.Close());
            Assert.Equal(0, m_cControl.Create());
            // After Close and Create, only the bare object line remains, with the file and added
            // report gone.
            Assert.Equal("/object \"client\"\nSave 2 \"\"\n", Saved(m_cControl));
        }

        [Fact]
        public void BuildReport_CountsPagesAndNumbersItems()
        {
            m_cControl.Create();
            m_cControl.AddPage(210, 297);
            // The first AddPage shows the defaults: "portrait" and four zeros.
            m_cControl.AddPage(297, 210, "landscape", 1, 2, 3, 4);
            m_cControl.AddStyle("bold", "FontWeight=700");

            // Item numbers count up from 0 across AddItem and AddItemEx. AddItem writes -1 in the
            // third field, where AddItemEx writes the value given, here 0.
            Assert.Equal(0, m_cControl.AddItem("text", 1, 2, 3, 4, "bold", "", "a"));
            Assert.Equal(1, m_cControl.AddItem("line", 5, 6, 7, 8, "", "Width=2", ""));
            Assert.Equal(2, m_cControl.AddItemEx("text", 0, 9, 10, 11, 12, "", "", "b"));
            Assert.Equal(2, m_cControl.GetPageCount());
            Assert.Contains("/page 210 297 \"portrait\" 0 0 0 0\n/page 297 210 \"landscape\" 1 2 3 4\n/style \"bold\" \"FontWeight=700\"\n" +
                "/item 0 \"text\" -1 1 2 3 4 \"bold\" \"\" \"a\"\n/item 1 \"line\" -1 5 6 7 8 \"\" \"Width=2\" \"\"\n/item 2 \"text\" 0 9 10 11 12 \"\" \"\" \"b\"\n", Saved(m_cControl));
            // The value 3, beyond the two pages added, is refused with code -3.
            Assert.Throws<Exception>(() => m_cControl.AddItemEx("text", 3, 0, 0, 0, 0, "", "", ""));
            Assert.Equal(-3, m_cControl.GetErrorCode());
        }

        [Fact]
        public void TitleAndVariables_RoundTripNonAscii()
        {
            // Mixes CJK text, quotes, an umlaut and a character outside the Basic Multilingual
            // Plane, so a surrogate pair must survive the round trip.
            string sValue = "帳票 \"ü\" 𝄞";
            string sSaveFile = Path.Combine(m_sDir, "variable.txt");

            m_cControl.SetTitle(sValue);
            m_cControl.SetVariable("名前", "old");
            // Setting a variable twice keeps only the last value, and the listing holds a single
            // /v line for it.
            m_cControl.SetVariable("名前", sValue);

            Assert.Equal(sValue, m_cControl.GetTitle());
            Assert.Equal(sValue, m_cControl.GetVariable("名前"));
            // An unknown variable reads as an empty string rather than throwing.
            Assert.Equal("", m_cControl.GetVariable("missing"));
            // GetVariableM writes the value into the given file, which reads back identical.
            Assert.Equal(0, m_cControl.GetVariableM("名前", sSaveFile));
            Assert.Equal(sValue, File.ReadAllText(sSaveFile));
            Assert.Contains("/t \"" + sValue + "\"\n/v \"名前\" \"" + sValue + "\"\n", Saved(m_cControl));
        }

        [Fact]
        public void Settings_AndImport_ReachTheSavedState()
        {
            string sTemplate = NewFile("t.wft");

            m_cControl.LoadTemplate(sTemplate);
            m_cControl.SetReportTitle("report");
            m_cControl.SetOption("Zoom", "100");
            m_cControl.SetPrintOption("Copies", "2");
            m_cControl.Import("data", 15, "data.csv", "", "", "", "id > 1");

            Assert.Contains("/template \"" + sTemplate + "\"\n/rt \"report\"\n/o \"Zoom\" \"100\"\n/po \"Copies\" \"2\"\n" +
                "/d \"data\" 15 \"data.csv\" \"\" \"\" \"\" \"id > 1\" \"\"\n", Saved(m_cControl));
        }

        [Fact]
        public void Outputs_WriteTheListingToFilesAndSpool()
        {
            string sPrinter = "printer " + Guid.NewGuid().ToString("N");
            string sSpool = SpoolFile(sPrinter);
            string sPdf = Path.Combine(m_sDir, "out.pdf");
            string sFile = Path.Combine(m_sDir, "out.tif");
            m_cControl.SetTitle("t");

            try
            {
                Assert.Equal(0, m_cControl.PdfOut(sPdf, "Linearize=1"));
                // With a file name, FileOut writes to that file. With an empty name, as in the
                // last call, it goes to the printer spool and is appended after the PrintOut
                // listing.
                Assert.Equal(0, m_cControl.FileOut(IntPtr.Zero, 80, sPrinter, sFile, "Dpi=300"));
                Assert.Equal(0, m_cControl.PrintOut(IntPtr.Zero, 0, sPrinter, "Copies=2"));
                Assert.Equal(0, m_cControl.FileOut(IntPtr.Zero, 20, sPrinter, ""));

                Assert.Equal("/object \"client\"\n/t \"t\"\nPdfOut 0 \"Linearize=1\"\n", File.ReadAllText(sPdf));
                Assert.Equal("/object \"client\"\n/t \"t\"\nFileOut 80 \"Dpi=300\"\n", File.ReadAllText(sFile));
                // Each output carries the full state again, starting from its own object line.
                Assert.Equal("/object \"client\"\n/t \"t\"\nPrintOut 0 \"Copies=2\"\n/object \"client\"\n/t \"t\"\nFileOut 20 \"\"\n", File.ReadAllText(sSpool));
            }
            finally
            {
                File.Delete(sSpool);
            }
        }

        [Fact]
        public void DataCalls_ReturnTheListingAsBytes()
        {
            m_cControl.SetTitle("t");

            Assert.Equal("/object \"client\"\n/t \"t\"\nGetPdfImage 0 \"p\"\n", Encoding.UTF8.GetString(m_cControl.GetPdfImage("p")));
            Assert.Equal("/object \"client\"\n/t \"t\"\nGetWfrImage 1 \"\"\n", Encoding.UTF8.GetString(m_cControl.GetWfrImage(1)));
            Assert.Equal("/object \"client\"\n/t \"t\"\nGetImage 10 \"f\"\n", Encoding.UTF8.GetString(m_cControl.GetFileImage(10, "f")));
            // The page image with -2 becomes GetImage mode 90, with TIFF options built from the
            // size and page.
            Assert.Equal("/object \"client\"\n/t \"t\"\nGetImage 90 \";ImageType=TIFF;ImageMaxWidth=800;ImageMaxHeight=600;Range=1\"\n",
                Encoding.UTF8.GetString(m_cControl.GetPageImage(-2, 2, 800, 600)));
        }

        [Fact]
        public void ViewerWindow_ShowsHidesAndMoves()
        {
            // The window starts visible. ShowWindow 0 hides it and 4 shows it again, and the
            // listing keeps the visible flag and the last position from MoveWindow.
            Assert.NotEqual(IntPtr.Zero, m_cControl.CreateWindow(IntPtr.Zero, 1, 2, 3, 4));
            Assert.True(m_cControl.IsVisible());
            Assert.Equal(0, m_cControl.ShowWindow(0));
            Assert.False(m_cControl.IsVisible());
            Assert.Equal(0, m_cControl.ShowWindow(4));
            Assert.True(m_cControl.IsVisible());
            Assert.Equal(0, m_cControl.MoveWindow(5, 6, 7, 8));
            Assert.Equal(0, m_cControl.DoModal(IntPtr.Zero));
            Assert.Contains("/window 1 5 6 7 8\n", Saved(m_cControl));
        }

        [Fact]
        public void OpenMissingFile_ThrowsWithTheEngineMessageAndCode()
        {
            string sMissing = Path.Combine(m_sDir, "missing.wfr");

            // Unlike WfrCommand, Open throws at once. The exception message appends "\r\ncode =
            // -2", while GetErrorMessage returns only the engine text.
            Exception cException = Assert.Throws<Exception>(() => m_cControl.Open(sMissing));

            Assert.StartsWith("File not found: " + sMissing + "\r\ncode = -2", cException.Message);
            Assert.Equal("File not found: " + sMissing, m_cControl.GetErrorMessage());
            Assert.Equal(m_cControl.GetErrorMessage(), m_cControl.GetLastErrorMsg());
            Assert.Equal(-2, m_cControl.GetErrorCode());
            Assert.Equal(-2, m_cControl.GetLastErrorCode());
        }
    }
}
