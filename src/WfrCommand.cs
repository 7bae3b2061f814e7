using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;

namespace WFR2025
{
    #region WFR Command Class
    public class WfrCommand : IDisposable                                                                                       // Add 2016/06/28
    {
        #region private
        /// <summary>
        /// Error codes of this class are reported with MyCode, and results of its own are negative.
        /// Non-negative results are exit codes of the external program.
        /// </summary>
        private const int MyCode = 4000000;                                                                                     // Add 2016/06/28
        private const int MyCodeError_TimeOut = -(MyCode + 1);                                                                  // Add 2016/06/28

        private WfrInternal m_cInternal;                                                                                        // Add 2016/06/28

        private int m_nProcessTimeout = 120000;                                                                                 // Add 2026/02/04

        /// <summary>
        /// Switches accumulate here across calls in call order, and only Close empties it. The
        /// output methods append their switches to a copy, so several outputs can follow one setup.
        /// </summary>
        private string m_sWfrCommand = "";


        /// <summary>
        /// Sets the timeout value to wait for windows command execution.
        /// </summary>
        /// <param name="nProcessTimeout">Timeout value in milliseconds. It is IMPORTANT TO SET A TIMEOUT TIME THAT LINGERS SUFFICIENTLY, because one hung process may affect others.</param>
        public void SetProcessTimeout(int nProcessTimeout)
        {
            // Any negative value is stored as -1, which WaitForExit treats as waiting without
            // limit.
            if (nProcessTimeout < 0)
            {
                m_nProcessTimeout = -1;
            }
            else
            {
                m_nProcessTimeout = nProcessTimeout;
            }
            return;
        }

        #endregion

        // **************************************************
        //      Methods 
        // **************************************************
        #region Constructor/Destructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="nCreateType"></param>
        /// <returns>void</returns>
        // Add 2025/01/23
        public WfrCommand(int nCreateType = CT.CLIENT)
        {
            // The create type is kept for RunCommand, where type 1 selects the copy of the program
            // in the system folder.
            m_cInternal = new WfrInternal(nCreateType);
            m_cInternal.SetTempPath();
            // LogStart here pairs with LogEnd in Dispose.
            m_cInternal.LogStart();

            return;
        }


        /// <summary>
        /// Destructor
        /// </summary>
        ~WfrCommand()
        {
            Dispose(false);
        }

        /// <summary>
        /// Release objects
        /// </summary>
        /// <param name="disposing"></param>
        /// <returns>void</returns>
        protected virtual void Dispose(bool disposing)
        {
            // Setting the field to null makes a second Dispose or a later finalizer do nothing.
            // Afterwards the error getters return "" and 0.
            if (m_cInternal != null)
            {
                m_cInternal.LogEnd();
                m_cInternal.Dispose();
            }
            m_cInternal = null;

            return;
        }

        /// <summary>
        /// Release objects of WFR2025.WfrCommand object
        /// </summary>
        /// <returns>void</returns>
        public void Dispose()                                                                                                  // Add 2016/06/28
        {
            Dispose(true);
            // The finalizer is skipped. It would find the field null anyway.
            GC.SuppressFinalize(this);
        }

        #endregion

        #region GetErrorMessage method
        /// <summary>
        /// Get the latest error message (has user information).
        /// The latest error message is cleared each time when WFR method(Open,Create,AddReport,SetTitle,etc.)is executed.
        /// </summary>
        /// <returns>string</returns> 
        public string GetLastErrorMsg()
        {
            return GetErrorMessage();
        }

        /// <summary>
        /// Get the latest error message. (has user information)
        /// The latest error message is cleared each time when WFR method (Open, Create, AddReport, SetTitle, etc.) is executed.
        /// </summary>
        /// <returns>string</returns> 
        // Add 2025/01/23
        public string GetErrorMessage()
        {
            // Returns "" after disposal instead of throwing.
            if (m_cInternal != null)
            {
                return m_cInternal.ErrorMessage;
            }

            return "";
        }

        /// <summary>
        /// Get the latest error code. (has user information) 
        /// </summary>
        /// <returns>int</returns>
        public int GetLastErrorCode()
        {
            return GetErrorCode();
        }

        /// <summary>
        /// Get the latest error code. (has user information) 
        /// </summary>
        /// <returns>int</returns>
        // Add 2025/01/23
        public int GetErrorCode()
        {
            if (m_cInternal != null)
            {
                return m_cInternal.ErrorCode;
            }

            return 0;
        }

        #endregion

        #region Open/Create/AddReport/Close method

        /// <summary>
        /// Open the wonderful report file of WFR2025.WfrCommand object.
        /// </summary>
        /// <param name="sWfrFile">Path of a report definition file. You can use the file name (without path) under the 'Wfr' folder in the directory where Wfr2025Command.dll is placed and the same file name in the directory. If the file is not found, the program looks for the file in the standard folder "%LOCALAPPDATA%\\ELRIRIO DESIGN\\Wonderful Report 2025 Client\\Wfr". You can also use the full path (path + file name). If you use a path that contains spaces, enclose it in double quotes and specify it.</param>
        /// <param name="sUser">User name specified in the definition file. Invalid when no password is specified.</param>
        /// <param name="sPassword">Password. If it is different from the one specified in the definition file, an error occurs during execution.</param>
        /// <returns>int</returns>
        public int Open(string sWfrFile, string sUser = "", string sPassword = "")                                                            // Add 2016/06/28
        {
			m_cInternal.InitError();
            // Only the file path is logged, and the user and password stay out of the log.
            m_cInternal.OutPutLog(MyCode, 0, sWfrFile);                                                                     // Add 2023/07/04
            if (sWfrFile == null || sWfrFile.Length <= 0)
            {
                return m_cInternal.SetError(MyCode, -1, "No file path specified.");
            }
            // Outer quotes the caller may have added are trimmed first, so a path passed as "C:\a
            // b\r.wfr" is quoted once and gives /f "C:\a b\r.wfr" rather than doubled quotes.
            m_sWfrCommand = m_sWfrCommand + "/f \"" + sWfrFile.Trim('"').Replace("\"", "\"\"") + "\" ";

            // /user is written only for a non-empty user, and /passwd only when a non-empty
            // password comes with it. A password without a user is dropped.
            if (sUser != null)
            {
                if (sUser.Length > 0)
                {
                    if (sPassword != null)
                    {
                        if (sPassword.Length > 0)
                        {
                            m_sWfrCommand = m_sWfrCommand + "/user \"" + sUser.Replace("\"", "\"\"") + "\" " +
                                                            "/passwd \"" + sPassword.Replace("\"", "\"\"") + "\" ";
                        }
                        else
                        {
                            m_sWfrCommand = m_sWfrCommand + "/user \"" + sUser.Replace("\"", "\"\"") + "\" ";                    // Modify 2017/02/13
                        }
                    }
                    else
                    {
                        m_sWfrCommand = m_sWfrCommand + "/user \"" + sUser.Replace("\"", "\"\"") + "\" ";                        // Modify 2017/02/13
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Create a WFR2025.WfrCommand object.
        /// </summary>
        /// <returns>int</returns>
        public int Create()                                                                                                     // Add 2025/01/23 for backward compatibility
        {
            m_cInternal.InitError();
            m_cInternal.OutPutLog(MyCode, 0);
            return 0;
        }

        /// <summary>
        /// Add a report to the end of the report definition file.
        /// </summary>
        /// <returns>int</returns>
        public int AddReport()
        {
            m_cInternal.InitError();                                                                               // Add 2021/07/28
            m_cInternal.OutPutLog(MyCode, 0);                                                                                    // Add 2023/08/04
            // /add takes no argument and lands between the switches already collected and the ones
            // that follow.
            m_sWfrCommand = m_sWfrCommand + "/add ";

            return 0;
        }

        /// <summary>
        /// Close WFR2025.WfrCommand object
        /// </summary>
        /// <returns>int</returns>
        public int Close()
        {
            m_cInternal.InitError();
            m_cInternal.OutPutLog(MyCode, 0);

            // Close only clears the collected switches. The object stays usable for a new Open.
            m_sWfrCommand = "";

            return 0;
        }

        #endregion

        #region SetTitle/SetOption/SetPrintOption/SetVariable method

        /// <summary>
        /// Set the title of title options.
        /// </summary>
        /// <param name="sTitle">Title value</param>
        /// <returns>int</returns>
        public int SetTitle(string sTitle)                                                                                       // Add 2016/06/28
        {
            m_cInternal.InitError();                                                                               // Add 2021/07/28
            m_cInternal.OutPutLog(MyCode, 0, sTitle);                                                                                    // Add 2023/08/04
            // A null title is written as an empty quoted title "". Each call appends another /t
            // instead of replacing the earlier one.
            m_sWfrCommand = m_sWfrCommand + "/t \"" + ((sTitle == null) ? "" : sTitle.Replace("\"", "\"\"")) + "\" ";

            return 0;
        }

        /// <summary>
        /// Set a value to the specified option item.
        /// </summary>
        /// <param name="sName">Option name</param>
        /// <param name="sValue">Value to set</param>
        /// <returns>int</returns>
        public int SetOption(string sName, string sValue)
        {
            m_cInternal.InitError();                                                                               // Add 2021/07/28
            // Only the name is logged, and the value stays out of the log.
            m_cInternal.OutPutLog(MyCode, 0, sName);                                                                                    // Add 2023/08/04

            // Null name or value becomes "", and inner quotes are doubled so each stays one quoted
            // argument.
            m_sWfrCommand += string.Format("/o \"{0}\" \"{1}\" ", (sName == null) ? "" : sName.Replace("\"", "\"\""), (sValue == null) ? "" : sValue.Replace("\"", "\"\""));

            return 0;
        }

        /// <summary>
        /// Set a value to the specified print option item.
        /// </summary>
        /// <param name="sName">Print option name</param>
        /// <param name="sValue">Value to set</param>
        /// <returns>int</returns>
        public int SetPrintOption(string sName, string sValue)
        {
            m_cInternal.InitError();                                                                               // Add 2021/07/28
            m_cInternal.OutPutLog(MyCode, 0, sName);                                                                                    // Add 2023/08/04
            m_sWfrCommand += string.Format("/po \"{0}\" \"{1}\" ", (sName == null) ? "" : sName.Replace("\"", "\"\""), (sValue == null) ? "" : sValue.Replace("\"", "\"\""));

            return 0;
        }

        /// <summary>
        /// Set a value to the specified variable.
        /// </summary>
        /// <param name="sName">Setter name</param>
        /// <param name="sValue">Value to set</param>
        /// <returns>int</returns>
        public int SetVariable(string sName, string sValue)
        {
            m_cInternal.InitError();                                                                               // Add 2021/07/28
            m_cInternal.OutPutLog(MyCode, 0, sName);                                                                                    // Add 2023/08/04
            m_sWfrCommand += string.Format("/v \"{0}\" \"{1}\" ", (sName == null) ? "" : sName.Replace("\"", "\"\""), (sValue == null) ? "" : sValue.Replace("\"", "\"\""));

            return 0;
        }

        #endregion

        #region Import method

        /// <summary>
        /// Add connection to the imported database.
        /// After setting up to the import, if you do not specify the next information you will get an error.
        /// </summary>
        /// <param name="sName">Import data name, Print name(*Mandatory)</param>
        /// <param name="nType">Import data type(*Mandatory), (0: Binary, 1: PDF, 2: Word 97-2003, 3: Word 2007, 4: Excel 97-2003, 5: Excel 2007, 6: PowerPoint 97-2003, 7: PowerPoint 2007, 8: Rich Text Format, 9: WFR XML, 10: HTML, 11: Text, 12: OpenDocument, 13: Compressed, 14: WFR JSON, 15: CSV, 16: TSV, 17: JSON ARRAY)</param>
        /// <param name="sInfo1">Port number, Login account or file path(*Mandatory), Specify when connecting to ODBC, ADO.NET or file.</param>
        /// <param name="sInfo2">Password, mode, SQL sentence, file name, Sheet name, root element name, tag element name, Specify when connecting to ODBC, ADO.NET or file.</param>
        /// <param name="sOption">Option name(always used. you can use OdbcColumn, AdoNetDataProvider or ExcelColumn)</param>
        /// <param name="sImageFolder">Image folder, Specify it as needed for obtaining images.</param>
        /// <param name="sWhere">Active when the import source table element receiver is different from the original table, Specify it as needed for obtaining data or images.</param>
        /// <param name="sOrder">Sort order of imported table elements, Specify it as needed for obtaining data or images.</param>
        /// <returns>int</returns>
        public int Import(string sName, int nType, string sInfo1, string sInfo2 = "", string sOption = "", string sImageFolder = "", string sWhere = "", string sOrder = "")
        {
            m_cInternal.InitError();                                                                               // Add 2021/07/
            m_cInternal.OutPutLog(MyCode, 0, sName);                                                                                    // Add 2023/08/04

            if (sName == null || sName.Length <= 0 || sInfo1 == null || sInfo1.Length <= 0)
            {
                return m_cInternal.SetError(MyCode, -1, "Missing arguments.");
            }

            // A null argument after sInfo1 counts as empty, so it is written as "" when a later one
            // is given.
            sInfo2 = sInfo2 ?? "";
            sOption = sOption ?? "";
            sImageFolder = sImageFolder ?? "";
            sWhere = sWhere ?? "";
            // nType is written as a bare number, while the name and sInfo1 are quoted with inner
            // quotes doubled. For example, name a"b becomes "a""b".
            m_sWfrCommand = m_sWfrCommand + string.Format("/d \"{0}\" {1} \"{2}\" ", sName.Replace("\"", "\"\""), nType, sInfo1.Replace("\"", "\"\""));
            if (sOrder != null && sOrder.Length > 0)
            {
                // Each Import argument after sInfo1 is positional, so the last non-empty one
                // decides how many are written and every earlier one is written too, empty as "".
                // For example, only sWhere given yields "" "" "" "where" after sInfo1; trailing
                // empty ones are left off.
                m_sWfrCommand = m_sWfrCommand + "\"" + sInfo2.Replace("\"", "\"\"") + "\" " +
                                                "\"" + sOption.Replace("\"", "\"\"") + "\" " +
                                                "\"" + sImageFolder.Replace("\"", "\"\"") + "\" " +
                                                "\"" + sWhere.Replace("\"", "\"\"") + "\" " +
                                                "\"" + sOrder.Replace("\"", "\"\"") + "\" ";
            }
            else if (sWhere != null && sWhere.Length > 0)
            {
                m_sWfrCommand = m_sWfrCommand + "\"" + sInfo2.Replace("\"", "\"\"") + "\" " +
                                                "\"" + sOption.Replace("\"", "\"\"") + "\" " +
                                                "\"" + sImageFolder.Replace("\"", "\"\"") + "\" " +
                                                "\"" + sWhere.Replace("\"", "\"\"") + "\" ";
            }
            else if (sImageFolder != null && sImageFolder.Length > 0)
            {
                m_sWfrCommand = m_sWfrCommand + "\"" + sInfo2.Replace("\"", "\"\"") + "\" " +
                                                "\"" + sOption.Replace("\"", "\"\"") + "\" " +
                                                "\"" + sImageFolder.Replace("\"", "\"\"") + "\" ";
            }
            else if (sOption != null && sOption.Length > 0)
            {
                m_sWfrCommand = m_sWfrCommand + "\"" + sInfo2.Replace("\"", "\"\"") + "\" " +
                                                "\"" + sOption.Replace("\"", "\"\"") + "\" ";
            }
            else if (sInfo2 != null && sInfo2.Length > 0)
            {
                m_sWfrCommand = m_sWfrCommand + "\"" + sInfo2.Replace("\"", "\"\"") + "\" ";
            }

            return 0;
        }

        #endregion

        #region PrintOut/FileOut/PdfOut method

        /// <summary>
        ///  Print out to the printer of WFR2025.WfrCommand object.
        /// </summary>
        /// <param name="nMode">Undocumented setting. This parameter matches for WFRPrint.exe</param>
        /// <param name="sPrinterName">Printer name</param>
        /// <param name="sOptions">Setting option</param>
        /// <returns> Not negative: Return code of wfr2025v.exe (WFR2025.WFRExit), Negative: Return code of the WFR2025.WfrCommand object</returns>
        public int PrintOut(int nMode = 0, string sPrinterName = "", string sOptions = "")
        {
            m_cInternal.InitError();                                                                               // Add 2021/07/
            m_cInternal.OutPutLog(MyCode, 0, sPrinterName);                                                                            // Add 2023/08/04
            // The printer name and /po+ are always written, quoted even when empty.
            return RunCommand(m_sWfrCommand + "/p " + "\"" + ((sPrinterName == null) ? "" : sPrinterName.Replace("\"", "\"\"")) + "\" /po+ \"" + ((sOptions == null) ? "" : sOptions.Replace("\"", "\"\"")) + "\" ");
        }

        /// <summary>
        /// Print out to a file of WFR2025.WfrCommand object.
        /// </summary>
        /// <param name="nMode">Printing mode</param>
        /// <param name="sPrinterName">Printer name. There is no effect.</param>
        /// <param name="sFile">File path of printing out destination</param>
        /// <param name="sOptions">Setting option</param>
        /// <returns> Not negative: Return code of wfr2025v.exe (WFR2025.WFRExit), Negative: Return code of the WFR2025.WfrCommand object</returns>
        public int FileOut(int nMode, string sPrinterName, string sFile, string sOptions = "")
        {
            m_cInternal.InitError();                                                                               // Add 2021/07/28
            m_cInternal.OutPutLog(MyCode, 0, string.Format("{0}", nMode), sPrinterName);                                                 // Add 2023/08/04

            // Only 0, 10, 20, 80 and 90 are accepted. They map to /p2, /p1, /p2, /p8 and /p9, and
            // any other mode returns -1 before anything runs.
            switch (nMode)
            {
                case PM.NORMAL:
                case PM.FILE:
                    nMode = 2;
                    break;
                case PM.PDF:
                    nMode = 1;
                    break;
                case PM.TIFF:
                    nMode = 8;
                    break;
                case PM.IMAGE:
                    nMode = 9;
                    break;
                default:
                    return m_cInternal.SetError(MyCode, -1, "An unsupported mode was specified.");
            }

            var sCommand = m_sWfrCommand;
            sCommand += string.Format("/p{0} ", nMode);
            // An empty printer name is left out, so the mode switch is followed directly by /pf or
            // /po+.
            if (sPrinterName != null && sPrinterName.Length > 0)
            {
                sCommand = sCommand + "\"" + sPrinterName.Replace("\"", "\"\"") + "\" ";
            }
            if (sFile != null && sFile.Length > 0)
            {
                sCommand = sCommand + "/pf \"" + sFile.Replace("\"", "\"\"") + "\" ";
            }
            if (sOptions != null && sOptions.Length > 0)
            {
                sCommand = sCommand + "/po+ \"" + sOptions.Replace("\"", "\"\"") + "\" ";
            }

            return RunCommand(sCommand);
        }

        /// <summary>
        /// Print out to a PDF file of WFR2025.WfrCommand object.
        /// Add the specified options to "/pdf_option" and run wfr2025v.exe
        /// </summary>
        /// <param name="sFile">PDF file path of printing out destination</param>
        /// <param name="sOptions">Setting option</param>
        /// <returns> Not negative: Return code of wfr2025v.exe (WFR2025.WFRExit), Negative: Return code of the WFR2025.WfrCommand object</returns>
        public int PdfOut(string sFile, string sOptions = "")
        {
            m_cInternal.InitError();                                                                               // Add 2021/07/28
            m_cInternal.OutPutLog(MyCode, 0, sFile);                                                                                    // Add 2023/08/04
            // A null file gives an empty quoted path, and /pdf_option is always written even when
            // sOptions is empty or null.
            return RunCommand(m_sWfrCommand + "/pdf " + "\"" + ((sFile == null) ? "" : sFile.Replace("\"", "\"\"")) + "\" /pdf_option \"" + ((sOptions == null) ? "" : sOptions.Replace("\"", "\"\"")) + "\" ");
        }

        /// <summary>
        /// Print out to a binary data of WFR2025.WfrCommand object.
        /// Create a temporary file internally and print out to it.
        /// Add the specified options to "/pdf_option" and run wfr2025v.exe
        /// </summary>
        /// <param name="option">Multi-page output of PDF, make it easier to read when the browser opens the PDF file by PDF charactor encoding.</param>
        /// <returns>byte[]</returns>
        public byte[] GetPdfImage(string option = "")
        {
            byte[] Image = null;
            m_cInternal.InitError();
            m_cInternal.OutPutLog(MyCode, 0);
            // The output goes to a temp file that is read back and then deleted in finally,
            // whether the run, the read or anything else fails.
            var filename = m_cInternal.GetTempFilePath();

            try
            {
                // A non-zero result leaves Image null, and the error set inside RunCommand stays
                // readable, since nothing after this point clears it.
                if (PdfOut(filename, option) == 0)
                {
                    try
                    {
                        using (FileStream oFile = File.OpenRead(filename))
                        {
                            m_cInternal.OutPutLog(MyCode, 0, string.Format("Length={0}", oFile.Length));
                            // An empty output file also returns null, but without setting an
                            // error.
                            if (oFile.Length > 0)
                            {
                                Image = new byte[oFile.Length];
                                _ = oFile.Read(Image, 0, (int)oFile.Length);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        m_cInternal.SetError(MyCode, -1, e.Message);
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                if (filename != null && filename.Length > 0)
                {
                    try
                    {
                        File.Delete(filename);
                    }
                    catch (Exception e)
                    {
                        // A failed delete records an error even though Image may already hold the
                        // output, so callers see data and an error together.
                        m_cInternal.SetError(MyCode, -1, e.Message);
                    }
                }
            }

            // The final log entry carries whatever error code the steps above left behind.
            m_cInternal.OutPutLog(MyCode, m_cInternal.ErrorCode);

            return Image;
        }

        #endregion

        #region Save method

        /// <summary>
        /// Save to a report definition file in XML or JSON format of WFR2025.WfrCommand object.
        /// </summary>
        /// <param name="nType">Save type</param>
        /// <param name="sFile">File path of destination</param>
        /// <returns> Not negative: Return code of wfr2025v.exe (WFR2025.WFRExit), Negative: Return code of the WFR2025.WfrCommand object</returns>
        public int Save(int nType, string sFile)
        {
            m_cInternal.InitError();                                                                               // Add 2021/07/28
            m_cInternal.OutPutLog(MyCode, 0, sFile);                                                                                    // Add 2023/08/04
            // Nothing follows the file here, because RunCommand puts a space before /rf itself.
            // For example, type 1 and a.json give /s1 "a.json".
            return RunCommand(m_sWfrCommand + $"/s{nType} \"{((sFile == null) ? "" : sFile.Replace("\"", "\"\""))}\"");
        }

        #endregion

        #region GetWfrImage/GetFileImage/GetPageImage method
        /// <summary>
        /// Save to a report definition file by XML or JSON format of WFR2025.WfrCommand object and return their binary data.
        /// </summary>
        /// <returns>byte[]</returns>
        public byte[] GetWfrImage(int nType = 0)
        {
            byte[] Image = null;
            m_cInternal.InitError();
            m_cInternal.OutPutLog(MyCode, 0);
            var filename = m_cInternal.GetTempFilePath();
            try
            {
                // The same pattern as GetPdfImage: output to a temp file, read it back, delete it
                // in finally, and return null on failure or an empty file.
                if (Save(nType, filename) == 0)
                {
                    try
                    {
                        using (FileStream oFile = File.OpenRead(filename))
                        {
                            m_cInternal.OutPutLog(MyCode, 0, string.Format("Length={0}", oFile.Length));
                            if (oFile.Length > 0)
                            {
                                Image = new byte[oFile.Length];
                                _ = oFile.Read(Image, 0, (int)oFile.Length);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        m_cInternal.SetError(MyCode, -1, e.Message);
                    }
                }

            }
            catch
            {
                throw;
            }
            finally
            {
                if (filename != null && filename.Length > 0)
                {
                    try
                    {
                        File.Delete(filename);
                    }
                    catch (Exception e)
                    {
                        m_cInternal.SetError(MyCode, -1, e.Message);
                    }
                }
            }

            m_cInternal.OutPutLog(MyCode, m_cInternal.ErrorCode);

            return Image;
        }

        /// <summary>
        /// Print out to a image of WFR2025.WfrCommand object and return their binary data.
        /// Create a temporary file internally and print out to it.
        /// </summary>
        /// <param name="nMode">Printing mode</param>
        /// <param name="sOption"></param>
        /// <returns>byte[]</returns>
        public byte[] GetFileImage(int nMode, string sOption = "")
        {
            byte[] Image = null;
            m_cInternal.InitError();
            m_cInternal.OutPutLog(MyCode, 0);
            var filename = m_cInternal.GetTempFilePath();

            try
            {
                // An empty printer name is passed so that FileOut leaves the name out of the
                // command.
                if (FileOut(nMode, "", filename, sOption) == 0)
                {
                    try
                    {
                        using (FileStream oFile = File.OpenRead(filename))
                        {
                            m_cInternal.OutPutLog(MyCode, 0, string.Format("Length={0}", oFile.Length));
                            if (oFile.Length > 0)
                            {
                                Image = new byte[oFile.Length];
                                _ = oFile.Read(Image, 0, (int)oFile.Length);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        m_cInternal.SetError(MyCode, -1, e.Message);
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                if (filename != null && filename.Length > 0)
                {
                    try
                    {
                        File.Delete(filename);
                    }
                    catch (Exception e)
                    {
                        m_cInternal.SetError(MyCode, -1, e.Message);
                    }
                }
            }

            m_cInternal.OutPutLog(MyCode, m_cInternal.ErrorCode);

            return Image;
        }

        /// <summary>
        /// Print out the specified page to a image of WFR2025.WfrCommand object and return their binary data.
        /// Create a temporary file internally and print out to it.
        /// </summary>
        /// <param name="nPage">Printing page (from 1 to the number of pages)</param>
        /// <param name="nImageType">Image type (0=PNG, 1=JPEG, 2=TIFF)</param>
        /// <param name="nMaxWidth">Width to scales of output(pixel)</param>
        /// <param name="nMaxHeight">Height to scales of output(pixel)</param>
        /// <param name="sOption">option</param>
        /// <returns>byte[]</returns>
        public byte[] GetPageImage(int nPage, int nImageType, int nMaxWidth, int nMaxHeight, string sOption = "")
        {
            // A negative page becomes 1.
            if (nPage < 0)
            {
                nPage = 1;
            }
            // An nImageType other than 0 to 2 adds no ImageType entry. Every entry starts with ";"
            // as separator. For example, page 3, PNG, 800 by 600 and empty sOption give
            // ";ImageType=PNG;ImageMaxWidth=800;ImageMaxHeight=600;Range=3".
            if (nImageType == IMAGETYPE.PNG)
            {
                sOption = sOption + ";ImageType=PNG";
            }
            else if (nImageType == IMAGETYPE.JPEG)
            {
                sOption = sOption + ";ImageType=JPEG";
            }
            else if (nImageType == IMAGETYPE.TIFF)
            {
                sOption = sOption + ";ImageType=TIFF";
            }
            sOption = sOption + ";ImageMaxWidth=" + nMaxWidth.ToString();
            sOption = sOption + ";ImageMaxHeight=" + nMaxHeight.ToString();
            sOption = sOption + ";Range=" + nPage.ToString();
            // PM.IMAGE (90) maps to /p9 in FileOut.
            return GetFileImage(PM.IMAGE, sOption);
        }

        #endregion

        #region private method
        /// <summary>
        /// Run wfr2025v.exe.
        /// </summary>
        /// <param name="sCommand">WFR print option</param>
        /// <returns>Return code of wfr2025v.exe</returns>
        private int RunCommand(string sCommand)
        {
            int nReturn;
            string sError;
            string sPath = null;

            nReturn = -1;
            sError = "";
            m_cInternal.InitError();

            var filename = m_cInternal.GetTempFilePath();

            // Every run starts with /2025S and ends with /rf naming a fresh temp file. After the
            // process exits, that file is read back as the error text.
            var sArgs = "/2025S " + sCommand + " /rf \"" + filename + "\"";
            m_cInternal.OutPutLog(MyCode, 0);
            try
            {
                // With create type 1, wfr2025v.exe in the system folder is used.
                // Otherwise wfr2025v.exe is looked for beside this assembly, then in the client folder under %LOCALAPPDATA%,
                // and finally the one in the environment variable "Path" is used.
                if (m_cInternal.GetCreateType() == CT.SERVER)
                {
                    // Create type 1 skips the search below and uses only the copy in the system
                    // folder.
                    sPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "wfr2025v.exe");
                }
                else
                {
                    // Check (1) 
                    if (sPath == null || sPath.Length <= 0)
                    {
                        sPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                        if (sPath != null && sPath.Length > 0)
                        {
                            // The subfolder follows the bitness of the current process, x64 or x86
                            // beside this assembly.
                            if (Environment.Is64BitProcess)
                            {
                                sPath = Path.Combine(sPath, "x64\\wfr2025v.exe");
                            }
                            else
                            {
                                sPath = Path.Combine(sPath, "x86\\wfr2025v.exe");
                            }
                            if (!File.Exists(sPath))
                            {
                                sPath = "";
                            }
                        }
                    }

                    // Check (2)                
                    if (sPath == null || sPath.Length <= 0)
                    {
                        if (Environment.Is64BitProcess)
                        {
                            sPath = Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%\\ELRIRIO DESIGN\\Wonderful Report 2025 Client\\wfr2025v.exe");
                        }
                        else
                        {
                            sPath = Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%\\ELRIRIO DESIGN\\Wonderful Report 2025 Client\\x86\\wfr2025v.exe");
                        }
                        if (!File.Exists(sPath))
                        {
                            sPath = "";
                        }
                    }

                    // Check (3)                
                    if (sPath == null || sPath.Length <= 0)
                    {
                        // A bare file name leaves the lookup to Process.Start, which searches the
                        // directories in Path.
                        sPath = "wfr2025v.exe";
                    }
                }

                // On timeout only the Process handle is released by using. The started program is
                // not stopped and may keep running.
                using (Process process = Process.Start(sPath, sArgs))
                {
                    // m_nProcessTimeout goes straight to WaitForExit, where -1 waits without limit
                    // and 0 only checks whether the process has already exited.
                    if (process.WaitForExit(m_nProcessTimeout))
                    {
                        nReturn = process.ExitCode;
                    }
                    else
                    {
                        // -(4000000 + 1) = -4000001. It is negative so it cannot be mistaken for
                        // an exit code of the program, which callers read as non-negative.
                        nReturn = MyCodeError_TimeOut;
                        _ = m_cInternal.SetError(MyCode, nReturn, "The process was waiting to be executed, but the status is unknown due to a timeout.");
                    }
                }
            }
            catch (Exception e)
            {
                // nReturn is still -1 here, for example when Process.Start cannot find or start
                // the file, so the exception text is reported with -1.
                _ = m_cInternal.SetError(MyCode, nReturn, e.Message);
            }

            if (filename != null && filename.Length > 0)
            {
                if (File.Exists(filename))
                {
                    try
                    {
                        using (StreamReader oRd = File.OpenText(filename))
                        {
                            sError = oRd.ReadToEnd();
                        }
                    }
                    catch
                    {
                        // The read-failure text is produced only for a non-zero result. With exit
                        // code 0 the file's contents are never used.
                        if (nReturn != 0)
                        {
                            sError = "can not open error file. (" + filename + ")";
                        }
                    }
                    try
                    {
                        // The temp file is deleted whether or not it could be read. A failed
                        // delete sets its own error but does not change nReturn.
                        File.Delete(filename);
                    }
                    catch (Exception e)
                    {
                        _ = m_cInternal.SetError(MyCode, -1, e.Message);
                    }

                    // A non-zero result, including the timeout code, sets the error again with the
                    // file's text, so that text follows the timeout message.
                    if (nReturn != 0)
                    {
                        _ = m_cInternal.SetError(MyCode, nReturn, sError);
                    }
                }
            }
            m_cInternal.OutPutLog(MyCode, nReturn);
            return nReturn;
        }

        #endregion
    }

    #endregion
}
