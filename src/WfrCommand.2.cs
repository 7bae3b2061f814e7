using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.IO;
using System.Reflection;


namespace WFR2025
{
    /// <summary>
    /// Builds one command line for the external report engine and runs that engine once per output
    /// call. A typical lifetime is: constructor, Open, any setters, one or more outputs, Close,
    /// then Dispose.
    /// </summary>
    public class WfrCommand : IDisposable
    {
        //
        //
        #region メンバ


        private const  int  MyCode = (4000 * 1000);             // 
        /// <summary>
        /// Holds the error state, the log and the temporary paths. It is null after Dispose.
        /// </summary>
        private WfrInternal m_cInternal;						//


        // リトライ対策
        const int MyCodeError_TimeOut = -(1000 * 1000 * 4) - 1; // Timeout


        /// <summary>
        /// プロセスの待ち時間を指定する。
        /// このメソッドが呼ばれるまでは2分をタイムアウトとする。
        /// -1なら無限
        /// </summary>
        /// <param name="nProcessTimeout"></param>
        public void SetProcessTimeout(
            int nProcessTimeout)
        {
            // Every negative value is stored as -1, which WaitForExit treats as an infinite wait.
            // A value of 0 makes WaitForExit return at once, so RunCommand reports a timeout
            // unless the engine has already exited.
            if (nProcessTimeout < 0) m_nProcessTimeout = -1;
            else                     m_nProcessTimeout = nProcessTimeout;
        }
        private int    m_nProcessTimeout = (60 * 2) * 1000;     // デフォルトのタイムアウト 120秒(2分)
        /// <summary>
        /// The setters only ever append switches to this string, and only Close empties it. Open
        /// does not reset it, so Close must come before opening another report. The output methods
        /// append to a copy, so the same settings can be used for several outputs.
        /// </summary>
        private String m_sWfrCommand = "";


        #endregion

        //
        //
        #region コンストラクタ/デストラクタ


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public WfrCommand(
            int nCreateType = 0)
        {
            m_cInternal = new WfrInternal(nCreateType);
            m_cInternal.SetTempPath();
            m_cInternal.LogStart();
        }

        //
        ~WfrCommand()
        {
            Dispose(false);
        }

        //
        protected virtual void Dispose(bool disposing)
        {
            // The null check makes a second Dispose do nothing. Other public methods use
            // m_cInternal without a check, so they must not be called after Dispose.
            if (null != m_cInternal)
            {
                m_cInternal.LogEnd();
                m_cInternal.Dispose();
            }
            m_cInternal = null;
        }

        //
        public void Dispose()
        {
            Dispose(true);
            // Prevents the finalizer from running Dispose a second time.
            GC.SuppressFinalize(this);
        }

        #endregion

        //
        //
        #region プロパティ・メソッド


        /// <summary>
        /// 最後に発生したエラーを返す。
        /// </summary>
        public String GetErrorMessage()
        {
            // After Dispose this returns "" rather than throwing.
            if (null != m_cInternal)
            {
                return m_cInternal.ErrorMessage;
            }
            return "";
        }

        /// <summary>
        /// 最後に発生したエラーを返す。
        /// 下位互換
        /// </summary>
        public String GetLastErrorMsg()
        {
            return GetErrorMessage();
        }

        /// <summary>
        /// 最後に発生したエラー番号を返す。
        /// </summary>
        public int GetErrorCode()
        {
            // After Dispose this returns 0.
            if (null != m_cInternal)
            {
                return m_cInternal.ErrorCode;
            }
            return 0;
        }

        /// <summary>
        /// 最後に発生したエラー番号を返す。
        /// 下位互換
        /// </summary>
        public int GetLastErrorCode()
        {
            return GetErrorCode();
        }

        /// <summary>
        /// 作成を開始する。
        /// </summary>
        /// <param name="sWfrFile"></param>
        public int Open(
            String sWfrFile,
            String sUser = "",
            String sPassword = "")
        {
            m_cInternal.InitError();
            m_cInternal.OutPutLog(MyCode, 0, sWfrFile, null, 117);

            //
            if ((null == sWfrFile) || (0 >= sWfrFile.Length)) return m_cInternal.SetError(MyCode, -1, "No file path specified.", 122);

            //
            m_sWfrCommand += "/f \"" + sWfrFile.Replace("\"", "\"\"") + "\" ";
            // The password is only written when a user is also given. A password without a user is
            // dropped. Each value is quoted with embedded quotes doubled, so a"b becomes "a""b".
            if (null != sUser && 0 < sUser.Length)
            {
                if (null != sPassword && 0 < sPassword.Length)
                {
                    m_sWfrCommand += "/user \"" + sUser.Replace("\"", "\"\"") 
                            + "\" /passwd \"" + sPassword.Replace("\"", "\"\"") + "\" ";
                }
                else
                {
                    m_sWfrCommand += "/user \"" + sUser.Replace("\"", "\"\"") + "\" ";
                }
            }

            //
            return 0;
        }

        /// <summary>
        /// File from PassThrough
        /// </summary>
        /// <returns></returns>
        public int Create()
        {
            // Adds nothing to the command. It only clears the error and writes the log.
            m_cInternal.InitError();
            m_cInternal.OutPutLog(MyCode, 0, null, null, 148);


            //
            return 0;

        }

        /// <summary>
        /// Existing edit report
        /// File from PassThrough
        /// </summary>
        /// <returns></returns>
        public int AddReport()
        {
            m_cInternal.InitError();
            m_cInternal.OutPutLog(MyCode, 0, null, null, 157);

            //
            m_sWfrCommand += "/add ";

            //
            return 0;
        }

        /// <summary>
        /// 作成を終了する。
        /// </summary>
        /// <returns></returns>
        public int Close()
        {
            // Clears every switch added since Open, including the file, credentials, variables and
            // data sources.
            m_cInternal.InitError();
            m_cInternal.OutPutLog(MyCode, 0, null, null, 169);

            //
            m_sWfrCommand = "";

            //
            return 0;

        }

        /// <summary>
        /// タイトルを設定する。
        /// 下位互換
        /// </summary>
        /// <param name="sTitle">タイトル</param>
        public int SetTitle(String sTitle)
        {
            // A null title still adds an empty quoted argument, because ?. yields null and
            // concatenation treats null as empty.
            m_cInternal.InitError();
            m_cInternal.OutPutLog(MyCode, 0, sTitle, null, 184);

            //
            m_sWfrCommand += "/t \"" + sTitle?.Replace("\"", "\"\"") + "\" ";

            //
            return 0;
        }

        /// <summary>
        /// オプションを設定する。
        /// 下位互換
        /// </summary>
        /// <param name="sName">オプション</param>
        /// <param name="sValue">設定値</param>
        public int SetOption(String sName, String sValue)
        {
            //
            m_cInternal.InitError();
            // Each call appends another /o pair, and repeated names are not merged. A null name or
            // value becomes "".
            m_cInternal.OutPutLog(MyCode, 0, sName, null, 196);

            //
            m_sWfrCommand += "/o \"" + sName?.Replace("\"", "\"\"") + "\" \"" + sValue?.Replace("\"", "\"\"") + "\" ";

            //
            return 0;
        }

        /// <summary>
        /// Set the print option value.
        /// It's a macro function.
        /// </summary>
        /// <param name="sName"></param>
        /// <param name="sValue"></param>
        /// <returns>0:no error</returns>
        public int SetPrintOption(String sName, String sValue)
        {
            //
            m_cInternal.InitError();
            m_cInternal.OutPutLog(MyCode, 0, sName, null, 208);

            //
            m_sWfrCommand += "/po \"" + sName?.Replace("\"", "\"\"") + "\" \"" + sValue?.Replace("\"", "\"\"") + "\" ";

            //
            return 0;
        }

        /// <summary>
        /// Assign values to declared variables.
        /// It's a macro function.
        /// </summary>
        /// <param name="sName"></param>
        /// <param name="sValue"></param>
        /// <returns>0:no error</returns>
        public int SetVariable(String sName, String sValue)
        {
            //
            m_cInternal.InitError();
            // Like SetOption, every call appends a new pair, and null becomes "".
            m_cInternal.OutPutLog(MyCode, 0, sName, null, 223);

            //
            m_sWfrCommand += "/v \"" + sName?.Replace("\"", "\"\"") + "\" \"" + sValue?.Replace("\"", "\"\"") + "\" ";

            // 
            return 0;
        }

        /// <summary>
        /// 下位互換
        /// </summary>
        public int Import(
                        String sName, int nType, 
                        String sInfo1, String sInfo2 = "", String sOption = "", 
                        String sImageFolder = "", 
                        String sWhere = "", String sOrder = "")
        {
            //
            m_cInternal.InitError();
            m_cInternal.OutPutLog(MyCode, 0, sName, null, 238);

            //
            if (null == sName || 0 >= sName.Length
                || null == sInfo1 || 0 >= sInfo1.Length) return m_cInternal.SetError(MyCode, -1, "Missing arguments.", 243);

            // Trailing arguments are positional. Every argument up to the last non-empty one among
            // sInfo2, sOption, sImageFolder, sWhere and sOrder is written, and earlier empty ones
            // are written as "". For example, with only sWhere = "w" the result is /d "D" 3 "x" ""
            // "" "" "w". Those earlier arguments are dereferenced with Replace, so they must not
            // be null whenever a later one is set.
            m_sWfrCommand += "/d \"" + sName.Replace("\"", "\"\"") + "\" " + nType + " \"" + sInfo1.Replace("\"", "\"\"") + "\" ";
            if (null != sOrder && 0 < sOrder.Length)
            {
                m_sWfrCommand += "\"" + sInfo2.Replace("\"", "\"\"")
                        + "\" \"" + sOption.Replace("\"", "\"\"")
                        + "\" \"" + sImageFolder.Replace("\"", "\"\"")
                        + "\" \"" + sWhere.Replace("\"", "\"\"")
                        + "\" \"" + sOrder.Replace("\"", "\"\"") + "\" ";
            }
            else if (null != sWhere && 0 < sWhere.Length)
            {
                m_sWfrCommand += "\"" + sInfo2.Replace("\"", "\"\"")
                        + "\" \"" + sOption.Replace("\"", "\"\"")
                        + "\" \"" + sImageFolder.Replace("\"", "\"\"")
                        + "\" \"" + sWhere.Replace("\"", "\"\"") + "\" ";
            }
            else if (null != sImageFolder && 0 < sImageFolder.Length)
            {
                m_sWfrCommand += "\"" + sInfo2.Replace("\"", "\"\"")
                        + "\" \"" + sOption.Replace("\"", "\"\"")
                        + "\" \"" + sImageFolder.Replace("\"", "\"\"") + "\" ";
            }
            else if (null != sOption && 0 < sOption.Length)
            {
                m_sWfrCommand += "\"" + sInfo2.Replace("\"", "\"\"")
                        + "\" \"" + sOption.Replace("\"", "\"\"") + "\" ";
            }
            else if (null != sInfo2 && 0 < sInfo2.Length)
            {
                m_sWfrCommand += "\"" + sInfo2.Replace("\"", "\"\"") + "\" ";
            }
            return 0;
        }

        /// <summary>
        /// Output to a printer.
        /// Output with the currently set value.
        /// </summary>
        /// <param name="nMode">0:variable</param>
        /// <param name="sPrinterName">Specify the printer name</param>
        /// <param name="sOptions">Set PrintOption value</param>
        /// <returns>0: no error</returns>
        public int PrintOut(
                        int nMode = 0, 
                        String sPrinterName = "", String sOptions = "")
        {
            //
            m_cInternal.InitError();
            // sPrinterName and sOptions are dereferenced without a null check, so null throws
            // here. "/po+" is always written, even when sOptions is empty.
            m_cInternal.OutPutLog(MyCode, 0, sPrinterName, null, 282);

            //
            return RunCommand(
                m_sWfrCommand 
                + "/p \"" + sPrinterName.Replace("\"", "\"\"") + "\" "
                + "/po+ \"" + sOptions.Replace("\"", "\"\"") + "\" ");
        }

        /// <summary>
        /// Output to a printer or any other file.
        /// </summary>
        /// <param name="nMode">0 or 20, 10, 80, 90.
        /// Other values are not supported.
        /// </param>
        /// <param name="sPrinterName">Specify the printer name.
        /// If you do not need printing, specify an empty character string.</param>
        /// <param name="sFile">Specify a file name.
        /// If you do not need a file output, specify an empty character string.</param>
        /// <param name="sOptions">Set PrintOption value</param>
        /// <returns>0: no error</returns>
        public int FileOut(
                        int nMode,
                        String sPrinterName, String sFile, String sOptions = "")
        {
            //
            m_cInternal.InitError();
            m_cInternal.OutPutLog(MyCode, 0, $"{nMode}", sPrinterName, 293);

            //
            switch (nMode)
            {
                case 0:
                case 20:
                    nMode = 2;
                    break;

                case 10:
                    nMode = 1;
                    break;

                case 80:
                    nMode = 8;
                    break;

                case 90:
                    nMode = 9;
                    break;

                default:
                    // No command is run for an unsupported mode. The -1 is returned straight away.
                    return m_cInternal.SetError(MyCode, -1, "An unsupported mode was specified.", 314);
            }

            //
            String sTmpCommand = m_sWfrCommand;
            // The mode is written as a switch, for example 90 becomes "/p9 " and 0 or 20 becomes
            // "/p2 ". It is built on a local copy, so m_sWfrCommand is left unchanged.
            sTmpCommand += "/p" + nMode + " ";

            //
            if (null != sPrinterName && 0 < sPrinterName.Length)
            {
                // When a printer name is given, it follows the /pN switch as a bare positional
                // argument.
                sTmpCommand += "\"" + sPrinterName.Replace("\"", "\"\"") + "\" ";
            }

            //
            if (null != sFile && 0 < sFile.Length)
            {
                sTmpCommand += "/pf \"" + sFile.Replace("\"", "\"\"") + "\" ";
            }

            //
            if (null != sOptions && 0 < sOptions.Length)
            {
                sTmpCommand += "/po+ \"" + sOptions.Replace("\"", "\"\"") + "\" ";
            }

            //
            return RunCommand(sTmpCommand);
        }

        /// <summary>
        /// Create a PDF file from the currently set value
        /// </summary>
        /// <param name="sFile">Specify a output file name</param>
        /// <param name="sOptions">Set PdfOption value</param>
        /// <returns>0: no error</returns>
        public int PdfOut(
                        String sFile, String sOptions = "")
        {
            //
            m_cInternal.InitError();
            // sOptions must not be null because Replace is called on it directly. A null sFile
            // becomes "".
            m_cInternal.OutPutLog(MyCode, 0, sFile, null, 340);

            //
            return RunCommand(m_sWfrCommand + "/pdf \"" + sFile?.Replace("\"", "\"\"") + "\" /pdf_option "
                    + "\"" + sOptions.Replace("\"", "\"\"") + "\" ");
        }

        /// <summary>
        /// Create an PDF file image from the currently set value
        /// </summary>
        /// <param name="option">Set PdfOption value</param>
        /// <returns>byte[]:Image</returns>
        public byte[] GetPdfImage(
                        String option = "")
        {
            //
            byte[] data = null;

            //
            m_cInternal.InitError();
            m_cInternal.OutPutLog(MyCode, 0, null, null, 354);

            //
            String sTemp = m_cInternal.GetTempFilePath();
            // The finally block deletes the temporary file whether PdfOut succeeded, failed or
            // threw.
            try
            {
                //
                if (0 == PdfOut(sTemp, option))
                {
                    try
                    {
                        using (FileStream fs = File.OpenRead(sTemp))
                        {
                            m_cInternal.OutPutLog(MyCode, 0, $"Length={fs.Length}", null, 367);

                            //
                            if (0 < fs.Length)
                            {
                                data = new byte[fs.Length];
                                fs.Read(data, 0, (int)fs.Length);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        m_cInternal.SetError(MyCode, -1, ex.Message, 377);
                    }
                }
            }
            catch (Exception)
            {
                // Exceptions propagate to the caller, and the temporary file is still removed
                // first.
                throw;
            }
            finally
            {
                // 一時ファイル削除
                if (null != sTemp && 0 < sTemp.Length)
                {
                    try
                    {
                        File.Delete(sTemp);
                    } 
                    catch(Exception ex)
                    {
                        // A failed delete sets error -1 even when the output was read
                        // successfully, so check GetErrorCode as well as the returned data.
                        m_cInternal.SetError(MyCode, -1, ex.Message, 395);
                    }
                }
            }

            //
            m_cInternal.OutPutLog(MyCode, m_cInternal.ErrorCode, null, null, 401);

            //
            return data;
        }

        /// <summary>
        /// Save the report in WFR2020 format
        /// </summary>
        /// <param name="nType">not support</param>
        /// <param name="sFile"></param>
        /// <returns></returns>
        public int Save(
                        int nType, 
                        String sFile)
        {
            //
            m_cInternal.InitError();
            // nType is written straight into the switch, for example 0 becomes "/s0".
            m_cInternal.OutPutLog(MyCode, 0, sFile, null, 410);

            //
            return RunCommand(m_sWfrCommand + "/s" + nType + " \"" + sFile?.Replace("\"", "\"\"") + "\"");
        }

        /// <summary>
        /// Get an edit report in WFR2020 format image from the currently set value
        /// </summary>
        /// <param name="nType">not support</param>
        /// <returns>byte[]:Image</returns>
        public byte[] GetWfrImage(
                        int nType = 0)
        {
            //
            byte[] data = null;

            //
            m_cInternal.InitError();
            m_cInternal.OutPutLog(MyCode, 0, null, null, 424);

            //
            String sTemp = m_cInternal.GetTempFilePath();
            try
            {
                //
                if (0 == Save(nType, sTemp))
                {
                    try
                    {
                        using (FileStream fs = File.OpenRead(sTemp))
                        {
                            m_cInternal.OutPutLog(MyCode, 0, $"Length={fs.Length}", null, 437);

                            //
                            if (0 < fs.Length)
                            {
                                data = new byte[fs.Length];
                                fs.Read(data, 0, (int)fs.Length);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        m_cInternal.SetError(MyCode, -1, ex.Message, 447);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // 一時ファイル削除
                if (null != sTemp && 0 < sTemp.Length)
                {
                    try
                    {
                        File.Delete(sTemp);
                    }
                    catch (Exception ex)
                    {
                        m_cInternal.SetError(MyCode, -1, ex.Message, 465);
                    }
                }
            }

            //
            m_cInternal.OutPutLog(MyCode, m_cInternal.ErrorCode, null, null, 471);
            // This is null if Save failed, the read failed or the file was empty.
            return data;
        }

        /// <summary>
        /// Create a image file from the currently set value
        /// </summary>
        /// <param name="nMode">Mode passed to FileOut (0, 10, 20, 80, 90)</param>
        /// <param name="sOption">Set PdfOption,ImageOption value</param>
        /// <returns>byte[]:Image</returns>
        public byte[] GetFileImage(
                        int nMode, 
                        String sOption = "")
        {
            //
            byte[] data = null;

            //
            m_cInternal.InitError();
            m_cInternal.OutPutLog(MyCode, 0, null, null, 485);

            //
            String sTemp = m_cInternal.GetTempFilePath();
            // The printer name is empty, so only the /pf file switch is written.
            try
            {
                //
                if (0 == FileOut(nMode, "", sTemp, sOption))
                {
                    try
                    {
                        using (FileStream fs = File.OpenRead(sTemp))
                        {
                            m_cInternal.OutPutLog(MyCode, 0, $"Length={fs.Length}", null, 498);

                            //
                            if (0 < fs.Length)
                            {
                                data = new byte[fs.Length];
                                fs.Read(data, 0, (int)fs.Length);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        m_cInternal.SetError(MyCode, -1, ex.Message, 508);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // 一時ファイル削除
                if (null != sTemp && 0 < sTemp.Length)
                {
                    try
                    {
                        File.Delete(sTemp);
                    }
                    catch (Exception ex)
                    {
                        m_cInternal.SetError(MyCode, -1, ex.Message, 526);
                    }
                }
            }

            //
            m_cInternal.OutPutLog(MyCode, m_cInternal.ErrorCode, null, null, 532);
            return data;
        }

        /// <summary>
        /// Convert a specified page to byte[] data of an image format.
        /// </summary>
        /// <param name="nPage">
        /// Page number.
        /// If it is less than 0, use: 1.
        /// </param>
        /// <param name="nImageType">
        /// Image type.
        /// 0:PNG, 1:JPEG, 2:TIFF.
        /// </param>
        /// <param name="nMaxWidth">
        /// Maximum image width.
        /// </param>
        /// <param name="nMaxHeight">
        /// Maximum image height.
        /// </param>
        /// <param name="sOption">
        /// Set PdfOption,ImageOption value.
        /// </param>
        /// <returns>
        /// Byte[] Image, or Null when failing.
        /// </returns>
        public byte[] GetPageImage(
                    int nPage, 
                    int nImageType, 
                    int nMaxWidth, 
                    int nMaxHeight, 
                    String sOption = "")
        {
            //
            if (nPage < 0) nPage = 1;

            // Image format
            switch (nImageType)
            {
            // Each entry starts with ';', so a caller's sOption is extended rather than replaced.
            // A null sOption behaves like an empty one in concatenation.
            case 0:
                sOption += ";ImageType=PNG";
                break;

            case 1:
                sOption += ";ImageType=JPEG";
                break;

            case 2:
                sOption += ";ImageType=TIFF";
                break;
            }
            // With nPage 3, nImageType 1, 800 and 600, an empty sOption becomes
            // ";ImageType=JPEG;ImageMaxWidth=800;ImageMaxHeight=600;Range=3". An nImageType
            // outside 0 to 2 adds no ImageType entry.
            sOption += ";ImageMaxWidth=" + nMaxWidth;
            sOption += ";ImageMaxHeight=" + nMaxHeight;
            sOption += ";Range=" + nPage;

            //
            return GetFileImage(90, sOption);
        }
        #endregion



        //
        //
        #region Private

        private int RunCommand(
                        String sCommand)
        {
            //
            int nRet = -1;
            String sReport = "";

            String sRedirectFile = "";
            String sFile = null;

            //
            m_cInternal.InitError();

            //
            // 標準エラーの一時ファイルを作成
            sRedirectFile = m_cInternal.GetTempFilePath();
            // The engine writes its error text to the file named after /rf. That file is read
            // after the process ends, so "/rf" must stay last and keep its own leading space. Save
            // relies on that space because it adds no trailing space.
            String sArg = "/2025S " + sCommand + " /rf \"" + sRedirectFile + "\"";

            // ここから開始 ----
            m_cInternal.OutPutLog(MyCode, 0, null, null, 587);

            //
            try
            {
                // サービスならシステムフォルダの実行ファイルを使う。
                if (1 == m_cInternal.GetCreateType())
                {
                    // Create type 1 always uses the copy in the system folder and skips the search
                    // below.
                    sFile = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "wfr2025v.exe");
                }
                else
                {
                    // パスが未指定なら、このDLLが格納されているフォルダを検索
                    if (null == sFile || 0 >= sFile.Length)
                    {
                        // The search order is: the x64 or x86 subfolder next to this assembly,
                        // chosen by the bitness of the current process, then the per-user
                        // LocalAppData install, then the bare file name, which is left to process
                        // start-up to resolve. A candidate that does not exist is cleared so the
                        // next step runs.
                        sFile = System.IO.Path.GetDirectoryName(
                                            System.Reflection.Assembly.GetExecutingAssembly().Location);
                        if (null != sFile && 0 < sFile.Length)
                        {
                            if (Environment.Is64BitProcess) sFile = System.IO.Path.Combine(sFile, "x64\\wfr2025v.exe");
                            else                            sFile = System.IO.Path.Combine(sFile, "x86\\wfr2025v.exe");
                            if (!File.Exists(sFile))
                            {
                                sFile = "";
                            }
                        }
                    }

                    // パスが未指定なら、LocalAppDataを検索
                    if (null == sFile || 0 >= sFile.Length)
                    {
                        if (Environment.Is64BitProcess) sFile = Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%\\ELRIRIO DESIGN\\Wonderful Report 2025 Client\\wfr2025v.exe");
                        else                            sFile = Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%\\ELRIRIO DESIGN\\Wonderful Report 2025 Client\\x86\\wfr2025v.exe");
                        if (!File.Exists(sFile))
                        {
                            sFile = "";
                        }
                    }

                    // デフォルトのパス
                    if (null == sFile || 0 >= sFile.Length)
                    {
                        // なければ環境変数で探すこと
                        sFile = "wfr2025v.exe";
                    }
                }

                // プロセスを生成
                using (Process process = Process.Start(sFile, sArg))
                {
                    // プロセス終了まで待機
                    if (process.WaitForExit(m_nProcessTimeout))
                    {
                        //
                        nRet = process.ExitCode;
                    }
                    else
                    {
                        // Timeout
                        nRet = MyCodeError_TimeOut;
                        m_cInternal.SetError(MyCode, nRet, "The process was waiting to be executed, but the status is unknown due to a timeout.", 661);
                    }
                }
            } catch (Exception ex)
            {
                // If starting or waiting throws, nRet is still -1, so the caller sees -1 together
                // with the exception message.
                m_cInternal.SetError(MyCode, nRet, ex.Message, 671);
            }

            // エラーの場合は標準エラーに書かれているものを取得
            if (null != sRedirectFile && 0 < sRedirectFile.Length && File.Exists(sRedirectFile))
            {
                try
                {
                    using (StreamReader sr = File.OpenText(sRedirectFile))
                    {
                        sReport = sr.ReadToEnd();
                    }
                }
                catch
                {
                    // A file that cannot be read is only replaced by this message when the run
                    // failed. On success the empty report is kept.
                    if (0 != nRet) sReport = "can not open error file. (" + sRedirectFile + ")";
                }

                // 不要になったので標準エラーの一時ファイルを削除
                try
                {
                    // The redirect file is deleted whether or not the run failed. A failed delete
                    // sets error -1 but leaves nRet unchanged.
                    File.Delete(sRedirectFile);
                } 
                catch (Exception ex)
                {
                    m_cInternal.SetError(MyCode, -1, ex.Message, 697);
                }

                // Any non-zero exit code is reported with the text the engine wrote to the
                // redirect file. After a timeout this runs again with nRet = -4000001, so SetError
                // is called a second time with the file's text.
                if (0 != nRet) m_cInternal.SetError(MyCode, nRet, sReport, 701);
            }

            //
            m_cInternal.OutPutLog(MyCode, nRet, null, null, 706);

            //
            return nRet;
        }

        #endregion

    }
}
