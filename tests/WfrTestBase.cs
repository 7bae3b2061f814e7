using System;
using System.IO;

namespace WFR2025.Tests
{
    /// <summary>
    /// A temp folder for each test, and the spool file that the engine stand-ins write for a printer.
    /// </summary>
    public abstract class WfrTestBase : IDisposable
    {
        protected readonly string m_sDir = Directory.CreateTempSubdirectory("wfrtest").FullName;

        public virtual void Dispose()
        {
            Directory.Delete(m_sDir, true);
        }

        protected string NewFile(string sName)
        {
            string sFile = Path.Combine(m_sDir, sName);
            File.WriteAllText(sFile, "report");
            return sFile;
        }

        protected static string SpoolFile(string sPrinter)
        {
            return Path.Combine(Environment.GetEnvironmentVariable("WFR_SPOOL") ?? Directory.GetCurrentDirectory(), sPrinter + ".prn");
        }
    }
}
