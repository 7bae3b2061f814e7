/*
 * Writes two PDFs into the folder named by the single argument, first through WfrCommand and then
 * through WfrControl. Each object lives in its own using block, so it is disposed before the next
 * one starts. Exit code 2 means a wrong argument count, 1 means any failure, with its message on
 * standard error, and 0 means success.
 */
using System;
using System.IO;

namespace WFR2025.Example
{
    /// <summary>
    /// Makes one PDF with WfrCommand and one with WfrControl in the folder given as argument.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Example OUTDIR");
                return 2;
            }
            // CreateDirectory also makes missing parent folders and leaves an existing folder as
            // it is; FullName makes the printed paths absolute.
            string sDir = Directory.CreateDirectory(args[0]).FullName;

            try
            {
                string sCommandFile = Path.Combine(sDir, "command.pdf");
                using (WfrCommand cCommand = new WfrCommand())
                {
                    cCommand.Create();
                    cCommand.SetTitle("Invoice");
                    cCommand.SetVariable("Customer", "ACME Ltd.");
                    cCommand.PdfOut(sCommandFile);
                }
                Console.WriteLine(sCommandFile);

                string sControlFile = Path.Combine(sDir, "control.pdf");
                using (WfrControl cControl = new WfrControl())
                {
                    cControl.Create();
                    cControl.AddPage(210, 297);
                    cControl.AddItem("text", 10, 10, 200, 20, "", "", "Hello");
                    cControl.SetVariable("Customer", "ACME Ltd.");
                    // WfrControl hands the PDF back as bytes, so the program writes the file
                    // itself; WriteAllBytes overwrites an earlier control.pdf.
                    File.WriteAllBytes(sControlFile, cControl.GetPdfImage());
                }
                Console.WriteLine(sControlFile);
            }
            catch (Exception cException)
            {
                // A failure in the second block still leaves command.pdf written, because the
                // first block has already finished.
                Console.Error.WriteLine(cException.Message);
                return 1;
            }
            return 0;
        }
    }
}
