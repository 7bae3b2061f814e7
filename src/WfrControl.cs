/*
 * Wraps the native report library wfr2025c.dll in a disposable .NET class. The constructor picks a
 * DLL path and loads it with LoadLibrary, binds most exports to Cdecl delegates through
 * GetProcAddress, and then asks the DLL for one native object whose handle is passed first to
 * every later call. Most public methods follow one pattern: reset the error state held in a
 * WfrInternal instance, write a log entry, call the export, and record the code and the DLL's
 * message on an exception or an error return. Native buffers are copied into managed arrays and
 * handed back through Wfr_FreeData, and returned strings are read as BSTRs and freed. Dispose or
 * the finalizer deletes the native object, ends the log and unloads the DLL, in that order.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace WFR2025
{
    /// <summary>
    /// Wonderful Report2025 クライアント制御クラス
    /// </summary>
    public class WfrControl : IDisposable
    {
        /// <summary>
        /// With CharSet.Unicode and no ExactSpelling, the runtime binds this to LoadLibraryW, so
        /// the chosen path is passed as UTF-16. A return of IntPtr.Zero means the load failed, and
        /// the constructor turns that into an exception.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string lpFileName);

        /// <summary>
        /// No CharSet is given, so the export name is marshaled as an ANSI string, which is the
        /// form GetProcAddress takes. A zero result means the export is absent, and GetDllFunc
        /// turns that into an exception.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", SetLastError = true)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

        /// <summary>
        /// This is called only from Dispose(bool), after the native object has been deleted. Every
        /// bound delegate points into this module and is invalid once the module is unloaded.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "FreeLibrary", SetLastError = true)]
        private static extern bool FreeLibrary(IntPtr hModule);
        /// <summary>
        /// This is a process-wide Win32 setting. The empty string set by the constructor stays in
        /// force for later LoadLibrary calls anywhere in the process, not only for this class.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "SetDllDirectoryW", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool SetDllDirectoryW(string lpPathName);

        /// <summary>
        /// This value is passed as the first argument of every OutPutLog and SetError call in this
        /// class. It has no other use here.
        /// </summary>
        private const int MyCode = 2000000;
        /// <summary>
        /// Holds the error state and the log for this instance. It is created first in the
        /// constructor and reset by InitError at the start of most calls. DeleteObject disposes it
        /// and sets it to null, so every method that uses it must run before Dispose.
        /// </summary>
        private WfrInternal m_cInternal;

        /// <summary>
        /// Module handle returned by LoadLibrary. It is IntPtr.Zero before loading and after
        /// Dispose(bool) frees it, which stops a second Dispose from freeing it twice.
        /// </summary>
        private IntPtr m_hDllHandle = IntPtr.Zero;
        /// <summary>
        /// Native object handle from Wfr_CreateServer or Wfr_CreateClient, passed as the first
        /// argument to every export. It stays IntPtr.Zero if creation fails, and DeleteObject
        /// resets it to zero.
        /// </summary>
        private IntPtr m_hWfrHandle = IntPtr.Zero;

        /// <summary>
        /// Order matters. WfrInternal and its log start first, so later failures can be recorded.
        /// Then the DLL is located and loaded and the always-needed exports are bound. The native
        /// object is created last, because CreateObject calls two of those delegates. A missing DLL
        /// or export throws, but a failed object creation does not.
        /// </summary>
        public WfrControl(int nCreateType = CT.CLIENT)
        {
            string sWfrPath = null;

            try
            {
                // Any exception from creating WfrInternal or starting its log is replaced by a
                // generic "Unknown error." exception. The original exception is not attached as
                // the inner exception.
                m_cInternal = new WfrInternal(nCreateType);
                m_cInternal.LogStart();
            }
            catch
            {
                throw new System.Exception("Unknown error." + "\r\n" + sWfrPath);
            }

            // With CT.SERVER the DLL is taken only from the Windows system folder, with no
            // fallback. Every other create type goes through the search in the else branch.
            if(nCreateType == CT.SERVER)
            {		//Create from Wfr File
                sWfrPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "wfr2025c.dll");
            }
            else
            { 		//Create from dotnet Class
                // sWfrPath is always null at this point, so this block always runs. The assembly
                // folder is searched first, then the per-user local application data folder, then
                // the bare file name.
                if(sWfrPath == null || sWfrPath.Length <= 0)
                {
                    // Assembly.Location is the full path of this assembly's file, so
                    // GetDirectoryName yields its folder. Example: a 64-bit process tries
                    // <assembly folder>\x64\wfr2025c.dll, and a 32-bit process tries <assembly
                    // folder>\x86\wfr2025c.dll.
                    sWfrPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    if(sWfrPath != null && sWfrPath.Length > 0)
                    {
                        // Is64BitProcess reports the bitness of this process, not of Windows. A
                        // 32-bit process on 64-bit Windows therefore picks the x86 copy, the only
                        // bitness it can load.
                        if(Environment.Is64BitProcess == false)
                        { 		//Windows32bit
                            sWfrPath = Path.Combine(sWfrPath, @"x86\wfr2025c.dll");
                        }
                        else
                        { 		//Win64 or Other(WIndows7用)
                            sWfrPath = Path.Combine(sWfrPath, @"x64\wfr2025c.dll");
                        }
                        // A candidate path is kept only if the file exists. Setting it back to
                        // null hands the search to the next location.
                        if(File.Exists(sWfrPath) == false)
                        {
                            sWfrPath = null;
                        }
                    }
                }
                if(sWfrPath == null || sWfrPath.Length <= 0)
                {
                    // ExpandEnvironmentVariables leaves %LOCALAPPDATA% unexpanded if the variable
                    // is not set. The string is still non-empty in that case, so the File.Exists
                    // test decides whether it is used.
                    sWfrPath = Environment.ExpandEnvironmentVariables(@"%LOCALAPPDATA%\ELRIRIO DESIGN\Wonderful Report 2025 Client");
                    if(sWfrPath != null && sWfrPath.Length > 0)
                    {
                        // The layout here differs from the assembly folder. A 32-bit process looks
                        // in the x86 subfolder, while a 64-bit process looks for the DLL directly
                        // in this folder, with no x64 subfolder.
                        if(Environment.Is64BitProcess == false)
                        { 		//Windows32bit
                            sWfrPath = Path.Combine(sWfrPath, @"x86\wfr2025c.dll");
                        }
                        else
                        { 		//Win64 or Other(WIndows7用)
                            sWfrPath = Path.Combine(sWfrPath, @"wfr2025c.dll");
                        }
                        if(File.Exists(sWfrPath) == false)
                        {
                            sWfrPath = null;
                        }
                    }
                }
                if(sWfrPath == null || sWfrPath.Length <= 0)
                {
                    // A bare file name leaves the lookup to the Windows DLL search order, less the
                    // current folder, which SetDllDirectoryW takes out below.
                    sWfrPath = @"wfr2025c.dll";
                }
            }
            // An empty folder takes the current folder out of the DLL search order, so that neither
            // the library nor the libraries it needs are loaded from there.
            SetDllDirectoryW("");
            // LoadLibrary also maps the DLL's own dependencies. A zero handle means the file or
            // one of those dependencies could not be loaded. The exception names the full path or
            // bare name that was tried.
            m_hDllHandle = LoadLibrary(sWfrPath);
            if(m_hDllHandle == IntPtr.Zero)
            {
                throw new System.Exception("wfr2025c.dll could not be accessed." + "\r\n" + sWfrPath);
            }
            // Each export is looked up by name through GetDllFunc, which throws on a missing name,
            // so one absent export aborts construction. The delegate type supplies the Cdecl
            // convention and the parameter marshaling. It must match the export's real signature,
            // since GetDelegateForFunctionPointer does no check at binding time.
            DLL_CreateObject = Marshal.GetDelegateForFunctionPointer<Wfr_CreateObject>(GetDllFunc("Wfr_CreateObject"));
            DLL_CreateServer = Marshal.GetDelegateForFunctionPointer<Wfr_CreateServer>(GetDllFunc("Wfr_CreateServer"));
            DLL_CreateClient = Marshal.GetDelegateForFunctionPointer<Wfr_CreateClient>(GetDllFunc("Wfr_CreateClient"));
            DLL_DeleteObject = Marshal.GetDelegateForFunctionPointer<Wfr_DeleteObject>(GetDllFunc("Wfr_DeleteObject"));
            DLL_Open = Marshal.GetDelegateForFunctionPointer<Wfr_Open>(GetDllFunc("Wfr_Open"));
            DLL_Create = Marshal.GetDelegateForFunctionPointer<Wfr_Create>(GetDllFunc("Wfr_Create"));
            DLL_AddReport = Marshal.GetDelegateForFunctionPointer<Wfr_AddReport>(GetDllFunc("Wfr_AddReport"));
            DLL_Close = Marshal.GetDelegateForFunctionPointer<Wfr_Close>(GetDllFunc("Wfr_Close"));
            DLL_GetPageCount = Marshal.GetDelegateForFunctionPointer<Wfr_GetPageCount>(GetDllFunc("Wfr_GetPageCount"));
            DLL_AddPage = Marshal.GetDelegateForFunctionPointer<Wfr_AddPage>(GetDllFunc("Wfr_AddPage"));
            DLL_AddStyle = Marshal.GetDelegateForFunctionPointer<Wfr_AddStyle>(GetDllFunc("Wfr_AddStyle"));
            DLL_AddItem = Marshal.GetDelegateForFunctionPointer<Wfr_AddItem>(GetDllFunc("Wfr_AddItem"));
            DLL_LoadTemplate = Marshal.GetDelegateForFunctionPointer<Wfr_LoadTemplate>(GetDllFunc("Wfr_LoadTemplate"));

            DLL_SetTitle = Marshal.GetDelegateForFunctionPointer<Wfr_SetTitle>(GetDllFunc("Wfr_SetTitle"));
            DLL_GetTitle = Marshal.GetDelegateForFunctionPointer<Wfr_GetTitle>(GetDllFunc("Wfr_GetTitle"));
            DLL_SetReportTitle = Marshal.GetDelegateForFunctionPointer<Wfr_SetReportTitle>(GetDllFunc("Wfr_SetReportTitle"));
            DLL_SetOption = Marshal.GetDelegateForFunctionPointer<Wfr_SetOption>(GetDllFunc("Wfr_SetOption"));
            DLL_SetPrintOption = Marshal.GetDelegateForFunctionPointer<Wfr_SetPrintOption>(GetDllFunc("Wfr_SetPrintOption"));

            DLL_Import = Marshal.GetDelegateForFunctionPointer<Wfr_Import>(GetDllFunc("Wfr_Import"));
            DLL_SetVariable = Marshal.GetDelegateForFunctionPointer<Wfr_SetVariable>(GetDllFunc("Wfr_SetVariable"));
            DLL_GetVariable = Marshal.GetDelegateForFunctionPointer<Wfr_GetVariable>(GetDllFunc("Wfr_GetVariable"));
            DLL_Save = Marshal.GetDelegateForFunctionPointer<Wfr_Save>(GetDllFunc("Wfr_Save"));

            // Wfr_FreeData is bound here together with the output exports. GetPdfImage,
            // GetWfrImage, GetFileImage and GetPageImage all return native buffers through it.
            DLL_PrintOut = Marshal.GetDelegateForFunctionPointer<Wfr_PrintOut>(GetDllFunc("Wfr_PrintOut"));
            DLL_FileOut = Marshal.GetDelegateForFunctionPointer<Wfr_FileOut>(GetDllFunc("Wfr_FileOut"));
            DLL_PdfOut = Marshal.GetDelegateForFunctionPointer<Wfr_PdfOut>(GetDllFunc("Wfr_PdfOut"));
            DLL_GetPdfImage = Marshal.GetDelegateForFunctionPointer<Wfr_GetPdfImage>(GetDllFunc("Wfr_GetPdfImage"));
            DLL_GetWfrImage = Marshal.GetDelegateForFunctionPointer<Wfr_GetWfrImage>(GetDllFunc("Wfr_GetWfrImage"));
            DLL_FreeData = Marshal.GetDelegateForFunctionPointer<Wfr_FreeData>(GetDllFunc("Wfr_FreeData"));
            DLL_ShowWindow = Marshal.GetDelegateForFunctionPointer<Wfr_ShowWindow>(GetDllFunc("Wfr_ShowWindow"));
            DLL_IsVisible = Marshal.GetDelegateForFunctionPointer<Wfr_IsVisible>(GetDllFunc("Wfr_IsVisible"));
            DLL_DoModal = Marshal.GetDelegateForFunctionPointer<Wfr_DoModal>(GetDllFunc("Wfr_DoModal"));
            DLL_CreateWindow = Marshal.GetDelegateForFunctionPointer<Wfr_CreateWindow>(GetDllFunc("Wfr_CreateWindow"));
            DLL_MoveWindow = Marshal.GetDelegateForFunctionPointer<Wfr_MoveWindow>(GetDllFunc("Wfr_MoveWindow"));

            // The error exports are bound before CreateObject runs. GetErrorMessage and
            // GetErrorCode pass whatever m_hWfrHandle holds, which is zero if creation failed.
            DLL_GetErrorCode = Marshal.GetDelegateForFunctionPointer<Wfr_GetErrorCode>(GetDllFunc("Wfr_GetErrorCode"));
            DLL_GetErrorMessage = Marshal.GetDelegateForFunctionPointer<Wfr_GetErrorMessage>(GetDllFunc("Wfr_GetErrorMessage"));
            // The bool result is discarded. On failure the constructor still completes, with
            // m_hWfrHandle zero and the error held only in m_cInternal.
            CreateObject(nCreateType);
        }

        /// <summary>
        ///	Finalize
        /// </summary>
        ~WfrControl()
        {
            // Dispose(bool) does not consult the disposing flag, so finalization does the same
            // cleanup as an explicit Dispose: native object deletion, log end and library unload.
            Dispose(false);
        }

        /// <summary>
        ///	オブジェクト消滅
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // DeleteObject must run before FreeLibrary, because it calls DLL_DeleteObject, whose
            // code lives in the module that FreeLibrary unloads. Both steps are guarded by zero or
            // null checks, so a second Dispose does nothing further.
            this.DeleteObject();
            if (m_hDllHandle != IntPtr.Zero)
            {
                FreeLibrary(m_hDllHandle);
                m_hDllHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        ///	オブジェクト消滅
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization stops the finalizer from running the same cleanup again
            // after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        #region Local Functions
        /// <summary>
        ///	DLL関数呼び出し
        /// </summary>
        private IntPtr GetDllFunc(string sFuncName)
        {
            IntPtr hFunc;

            // This needs m_hDllHandle to be set by the constructor. A zero address becomes an
            // exception naming the export. The constructor lets that exception propagate, while
            // the lazily binding methods catch it and record it as error -1.
            hFunc = GetProcAddress(m_hDllHandle, sFuncName);
            if (hFunc == IntPtr.Zero)
            {
                throw new System.Exception("DLL function could not be accessed." + "\r\n" + sFuncName);
            }
            return hFunc;
        }

        /// <summary>
        ///	連動オブジェクトの作成
        /// </summary>
        private bool CreateObject(int nCreateType)
        {
            // The native factory is chosen by the same create-type test that chose the DLL path:
            // CT.SERVER calls Wfr_CreateServer, and any other value calls Wfr_CreateClient. A zero
            // handle or an exception is recorded with code -1 and reported as false. Nothing is
            // thrown.
            try
            {
                if (nCreateType == CT.SERVER)
                {
                    m_hWfrHandle = DLL_CreateServer();
                }
                else
                {
                    m_hWfrHandle = DLL_CreateClient();
                }
                if (m_hWfrHandle == IntPtr.Zero)
                {
                    m_cInternal.SetError(MyCode, -1, "Object creation failed.");
                    return false;
                }
            }
            catch (System.Exception cException)
            {
                m_cInternal.SetError(MyCode, -1, cException.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        ///	連動オブジェクトの削除
        /// </summary>
        private bool DeleteObject()
        {
            // bResult becomes true once the delete call has returned, or has been skipped because
            // the handle is zero. The value returned by Wfr_DeleteObject is not examined.
            bool bResult = false;

            try
            {
                if (m_hWfrHandle != IntPtr.Zero)
                {
                    DLL_DeleteObject(m_hWfrHandle);
                }
                bResult = true;
            }
            catch (System.Exception cException)
            {
                m_cInternal.SetError(MyCode, -1, cException.Message);
                return bResult;
            }
            finally
            {
                // The finally block runs after success and after a caught exception alike. It
                // clears the handle, ends the log, then disposes m_cInternal and sets it to null.
                // A repeated call therefore skips both the native delete and the WfrInternal
                // cleanup.
                m_hWfrHandle = IntPtr.Zero;
                if (m_cInternal != null)
                {
                    m_cInternal.LogEnd();
                    m_cInternal.Dispose();
                    m_cInternal = null;
                }
            }
            return bResult;
        }

        /// <summary>
        ///	最後に発生したエラーメッセージを返します
        /// </summary>
        public string GetErrorMessage()
        {
            IntPtr hStr;
            string sResult = "";

            try
            {
                // The pointer is read as a BSTR and freed with FreeBSTR, so the export must hand
                // over a BSTR that the caller owns. A zero pointer or any exception gives an empty
                // string. This method neither resets nor records errors, so the error paths can
                // call it without disturbing the state they are writing.
                hStr = DLL_GetErrorMessage(m_hWfrHandle);
                if (hStr != IntPtr.Zero)
                {
                    sResult = Marshal.PtrToStringBSTR(hStr);
                    Marshal.FreeBSTR(hStr);
                }
            }
            catch
            {
            }
            return sResult;
        }

        /// <summary>
        ///	最後に発生したエラーメッセージを返します
        /// </summary>
        public string GetLastErrorMsg()
        {
            return this.GetErrorMessage();
        }

        /// <summary>
        ///	最後に発生したエラーコードを返します
        /// </summary>
        public int GetErrorCode()
        {
            // There is no try/catch here, so an exception from the export reaches the caller. This
            // code comes from the DLL and is separate from what m_cInternal records, including the
            // -1 codes set for managed exceptions.
            return DLL_GetErrorCode(m_hWfrHandle);
        }
        /// <summary>
        ///	最後に発生したエラーコードを返します
        /// </summary>
        public int GetLastErrorCode()
        {
            return this.GetErrorCode();
        }

        /// <summary>
        ///	Wfrファイルより帳票データを読み込みます
        /// </summary>
        public int Open(string sWfrFile, string sUser = "", string sPassword = "")
        {
            int nResult = 0;

            // The int-returning wrappers share this sequence. InitError clears the last recorded
            // error, OutPutLog writes an entry, and the export is called. A managed exception
            // returns SetError's own result for code -1. A non-zero DLL result is recorded with
            // the DLL's message and returned unchanged, so 0 means success. Only the file name is
            // logged, not the user or password.
            try
            {
                this.m_cInternal.InitError();
                this.m_cInternal.OutPutLog(MyCode, 0, sWfrFile);
                nResult = DLL_Open(this.m_hWfrHandle, sWfrFile, sUser, sPassword);
            }
            catch (Exception e)
            {
                return this.m_cInternal.SetError(
                    MyCode,
                    -1,
                    e.Message);
            }
            // GetErrorMessage is called right after the failing export, so the DLL's text for this
            // failure is stored together with its code.
            if (nResult != 0)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    nResult,
                    this.GetErrorMessage());
            }
            return nResult;
        }

        /// <summary>
        ///	空の帳票データを新規作成します
        /// </summary>
        public int Create()
        {
            int nResult = 0;

            try
            {
                this.m_cInternal.InitError();
                this.m_cInternal.OutPutLog(MyCode, 0);
                // Same reset, log, call and record sequence as Open, with only the object handle
                // passed and no detail in the log entry.
                nResult = DLL_Create(this.m_hWfrHandle);
            }
            catch (Exception e)
            {
                return this.m_cInternal.SetError(
                    MyCode,
                    -1,
                    e.Message);
            }
            if (nResult != 0)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    nResult,
                    this.GetErrorMessage());
            }
            return nResult;
        }

        /// <summary>
        /// 新規帳票データを既存帳票データに合成します。（使用しないで下さい。）
        /// </summary>
        public int AddReport()
        {
            int nResult = 0;

            try
            {
                this.m_cInternal.InitError();
                this.m_cInternal.OutPutLog(MyCode, 0);
                nResult = DLL_AddReport(this.m_hWfrHandle);
            }
            catch (Exception e)
            {
                return this.m_cInternal.SetError(
                    MyCode,
                    -1,
                    e.Message);
            }
            if (nResult != 0)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    nResult,
                    this.GetErrorMessage());
            }
            return nResult;
        }

        /// <summary>
        ///	関数Open/Createで指定された帳票データを破棄します
        /// </summary>
        public int Close()
        {
            int nResult = 0;

            try
            {
                this.m_cInternal.InitError();
                this.m_cInternal.OutPutLog(MyCode, 0);
                // m_hWfrHandle is not changed here. It is released only by DeleteObject during
                // Dispose, so the same instance can call Open or Create again afterwards.
                nResult = DLL_Close(this.m_hWfrHandle);
            }
            catch (Exception e)
            {
                return this.m_cInternal.SetError(
                    MyCode,
                    -1,
                    e.Message);
            }
            if (nResult != 0)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    nResult,
                    this.GetErrorMessage());
            }
            return nResult;
        }

        /// <summary>
        ///	Open/Createで指定された帳票データのページ数を返します
        /// </summary>
        public int GetPageCount()
        {
            int nResult = 0;

            try
            {
                this.m_cInternal.InitError();
                this.m_cInternal.OutPutLog(MyCode, 0);
                nResult = DLL_GetPageCount(this.m_hWfrHandle);
            }
            catch (Exception e)
            {
                return this.m_cInternal.SetError(
                    MyCode,
                    -1,
                    e.Message);
            }
            // Here only a negative value is an error. Zero and positive values are the page count
            // and are returned without recording anything.
            if (nResult < 0)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    nResult,
                    this.GetErrorMessage());
            }
            return nResult;
        }

        /// <summary>
        ///	ページデータを追加します
        /// </summary>
        public int AddPage(
            int nWidth,
            int nHeight,
            string sOrient = "portrait",
            int nMarginLeft = 0,
            int nMarginTop = 0,
            int nMarginRight = 0,
            int nMarginBottom = 0
            )
        {
            int nResult = 0;

            try
            {
                this.m_cInternal.InitError();
                this.m_cInternal.OutPutLog(MyCode, 0);
                // Width, height and margins go to the export unchanged, with margins in the order
                // left, top, right, bottom. sOrient defaults to "portrait". No range checks are
                // made in this wrapper.
                nResult = DLL_AddPage(
                    this.m_hWfrHandle,
                    nWidth,
                    nHeight,
                    sOrient,
                    nMarginLeft,
                    nMarginTop,
                    nMarginRight,
                    nMarginBottom);
            }
            catch (Exception e)
            {
                return this.m_cInternal.SetError(
                    MyCode,
                    -1,
                    e.Message);
            }
            if (nResult != 0)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    nResult,
                    this.GetErrorMessage());
            }
            return nResult;
        }

        /// <summary>
        ///	スタイル登録情報を追加します
        /// </summary>
        public int AddStyle(string sStyleName, string sProperty)
        {
            int nResult = 0;

            try
            {
                this.m_cInternal.InitError();
                this.m_cInternal.OutPutLog(MyCode, 0);
                // Both strings go to the export as wide strings. A null string is marshaled as a
                // null pointer rather than an empty string.
                nResult = DLL_AddStyle(this.m_hWfrHandle, sStyleName, sProperty);
            }
            catch (Exception e)
            {
                return this.m_cInternal.SetError(
                    MyCode,
                    -1,
                    e.Message);
            }
            if (nResult != 0)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    nResult,
                    this.GetErrorMessage());
            }
            return nResult;
        }

        /// <summary>
        ///	描画データを追加します
        /// </summary>
        public int AddItem(
            string sItemType,
            int nX1,
            int nY1,
            int nX2,
            int nY2,
            string sStyleName,
            string sProperty,
            string sValue)
        {
            int nResult = 0;

            try
            {
                this.m_cInternal.InitError();
                this.m_cInternal.OutPutLog(MyCode, 0);
                // This passes -1 as the base item number. That is the only difference from
                // AddItemEx, which forwards the caller's nBaseItemNo to the same export.
                nResult = DLL_AddItem(
                    this.m_hWfrHandle,
                    sItemType,
                    -1,
                    nX1,
                    nY1,
                    nX2,
                    nY2,
                    sStyleName,
                    sProperty,
                    sValue);
            }
            catch (Exception e)
            {
                return this.m_cInternal.SetError(
                    MyCode,
                    -1,
                    e.Message);
            }
            // As in GetPageCount, only a negative result is an error. A zero or positive result is
            // returned to the caller as it is.
            if (nResult < 0)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    nResult,
                    this.GetErrorMessage());
            }
            return nResult;
        }
        /// <summary>
        ///	描画データを追加します
        /// </summary>
        public int AddItemEx(
            string sItemType,
            int nBaseItemNo,
            int nX1,
            int nY1,
            int nX2,
            int nY2,
            string sStyleName,
            string sProperty,
            string sValue)
        {
            int nResult = 0;

            try
            {
                this.m_cInternal.InitError();
                this.m_cInternal.OutPutLog(MyCode, 0);
                nResult = DLL_AddItem(
                    this.m_hWfrHandle,
                    sItemType,
                    nBaseItemNo,
                    nX1,
                    nY1,
                    nX2,
                    nY2,
                    sStyleName,
                    sProperty,
                    sValue);
            }
            catch (Exception e)
            {
                return this.m_cInternal.SetError(
                    MyCode,
                    -1,
                    e.Message);
            }
            // Same negative-only error test as AddItem, so a non-negative result is never
            // recorded.
            if (nResult < 0)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    nResult,
                    this.GetErrorMessage());
            }
            return nResult;
        }

        /// <summary>
        ///	テンプレート情報を読み込みます
        /// </summary>
        public int LoadTemplate(string sFileName)
        {
            int nResult = 0;

            try
            {
                this.m_cInternal.InitError();
                this.m_cInternal.OutPutLog(MyCode, 0);
                // The template file name is passed to the export, but the log entry carries no
                // detail.
                nResult = DLL_LoadTemplate(this.m_hWfrHandle, sFileName);
            }
            catch (Exception e)
            {
                return this.m_cInternal.SetError(
                    MyCode,
                    -1,
                    e.Message);
            }
            if (nResult != 0)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    nResult,
                    this.GetErrorMessage());
            }
            return nResult;
        }

        /// <summary>
        ///	表題文字列を書き替えます
        /// </summary>
        public int SetTitle(string sTitle)
        {
            int nResult = 0;

            try
            {
                this.m_cInternal.InitError();
                this.m_cInternal.OutPutLog(MyCode, 0, sTitle);
                // The title is written to the log before it is sent to the export.
                nResult = DLL_SetTitle(this.m_hWfrHandle, sTitle);
            }
            catch (Exception e)
            {
                return this.m_cInternal.SetError(
                    MyCode,
                    -1,
                    e.Message);
            }
            if (nResult != 0)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    nResult,
                    this.GetErrorMessage());
            }
            return nResult;
        }

        /// <summary>
        ///	現在の表題文字列を返します
        /// </summary>
        public string GetTitle()
        {
            IntPtr hStr;
            string sResult = "";

            try
            {
                this.m_cInternal.InitError();
                this.m_cInternal.OutPutLog(MyCode, 0);
                // Unlike the int wrappers, a failure here is silent. An exception is swallowed
                // without SetError, and a zero pointer gives "", so an empty title and a failed
                // call look the same. InitError still runs first, so an earlier recorded error is
                // cleared even when nothing new is recorded.
                hStr = DLL_GetTitle(this.m_hWfrHandle);
                if(hStr != IntPtr.Zero)
                {
                    sResult = Marshal.PtrToStringBSTR(hStr);
                    Marshal.FreeBSTR(hStr);
                }
            }
            catch
            {
            }
            return sResult;
        }

        /// <summary>
        ///	レポート名称を書き替えます
        /// </summary>
        public int SetReportTitle(string sTitle)
        {
            int nResult = 0;

            try
            {
                this.m_cInternal.InitError();
                this.m_cInternal.OutPutLog(MyCode, 0, sTitle);
                // Same shape as SetTitle, but through Wfr_SetReportTitle. Both log the string they
                // pass.
                nResult = DLL_SetReportTitle(this.m_hWfrHandle, sTitle);
            }
            catch (Exception e)
            {
                return this.m_cInternal.SetError(
                    MyCode,
                    -1,
                    e.Message);
            }
            if (nResult != 0)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    nResult,
                    this.GetErrorMessage());
            }
            return nResult;
        }

        /// <summary>
        ///	オプション情報を登録します
        /// </summary>
        public int SetOption(string sName, string sValue)
        {
            int nResult = 0;

            try
            {
                this.m_cInternal.InitError();
                this.m_cInternal.OutPutLog(MyCode, 0, sName);
                // Only the option name is logged. The value is passed to the export but not
                // written to the log.
                nResult = DLL_SetOption(this.m_hWfrHandle, sName, sValue);
            }
            catch (Exception e)
            {
                return this.m_cInternal.SetError(
                    MyCode,
                    -1,
                    e.Message);
            }
            if (nResult != 0)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    nResult,
                    this.GetErrorMessage());
            }
            return nResult;
        }
        /// <summary>
        ///	印刷設定情報を登録します
        /// </summary>
        public int SetPrintOption(string sName, string sValue)
        {
            int nResult = 0;

            try
            {
                this.m_cInternal.InitError();
                this.m_cInternal.OutPutLog(MyCode, 0, sName);
                // Same as SetOption, but through Wfr_SetPrintOption. Again only the name is
                // logged.
                nResult = DLL_SetPrintOption(this.m_hWfrHandle, sName, sValue);
            }
            catch (Exception e)
            {
                return this.m_cInternal.SetError(
                    MyCode,
                    -1,
                    e.Message);
            }
            if (nResult != 0)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    nResult,
                    this.GetErrorMessage());
            }
            return nResult;
        }

        /// <summary>
        ///	任意空間に任意文字を登録します
        /// </summary>
        public int SetVariable(string sName, string sValue)
        {
            int nResult = 0;

            try
            {
                this.m_cInternal.InitError();
                this.m_cInternal.OutPutLog(MyCode, 0, sName);
                // Only sName is logged. sValue is passed to the export but not written to the log.
                nResult = DLL_SetVariable(this.m_hWfrHandle, sName, sValue);
            }
            catch (Exception e)
            {
                return this.m_cInternal.SetError(
                    MyCode,
                    -1,
                    e.Message);
            }
            if (nResult != 0)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    nResult,
                    this.GetErrorMessage());
            }
            return nResult;
        }
        /// <summary>
        ///	任意空間から任意文字の取得を行います
        /// </summary>
        public string GetVariable(string sName)
        {
            IntPtr hStr;
            string sResult = "";

            try
            {
                this.m_cInternal.InitError();
                this.m_cInternal.OutPutLog(MyCode, 0, sName);
                // Same silent-failure handling as GetTitle: "" for a zero pointer or an exception.
                // The BSTR is freed after it is copied into a managed string.
                hStr = DLL_GetVariable(this.m_hWfrHandle, sName);
                if (hStr != IntPtr.Zero)
                {
                    sResult = Marshal.PtrToStringBSTR(hStr);
                    Marshal.FreeBSTR(hStr);
                }
            }
            catch
            {
            }
            return sResult;
        }

        /// <summary>
        ///	外部ファイルから任意文字の取得を行います
        /// </summary>
        public int GetVariableM(string sName, string sSaveFile)
        {
            int nResult = 0;

            try
            {
                // Wfr_GetVariableM is bound on first use rather than in the constructor, so
                // construction succeeds with a DLL that lacks it. If the export is missing,
                // GetDllFunc throws inside this try and the error is recorded with -1. The field
                // then stays null, so the next call tries the lookup again.
                if (DLL_GetVariableM == null)
                {
                    DLL_GetVariableM = Marshal.GetDelegateForFunctionPointer<Wfr_GetVariableM>(this.GetDllFunc("Wfr_GetVariableM"));
                }
                this.m_cInternal.InitError();
                this.m_cInternal.OutPutLog(MyCode, 0, sName);
                nResult = DLL_GetVariableM(this.m_hWfrHandle, sName, sSaveFile);
            }
            catch (Exception e)
            {
                return this.m_cInternal.SetError(
                    MyCode,
                    -1,
                    e.Message);
            }
            if (nResult != 0)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    nResult,
                    this.GetErrorMessage());
            }
            return nResult;
        }

        /// <summary>
        ///	データベースから帳票データを作成する
        /// </summary>
        public int Import(
            string sName,
            int nType,
            string sInfo1,
            string sInfo2 = "",
            string sOption = "",
            string sImageFolder = "",
            string sWhere = "",
            string sOrder = ""
            )
        {
            int nResult = 0;

            try
            {
                this.m_cInternal.InitError();
                this.m_cInternal.OutPutLog(MyCode, 0, sName);
                // All eight arguments after the handle go to the export in declaration order. The
                // optional ones default to empty strings, not null, and only sName is logged.
                nResult = DLL_Import(this.m_hWfrHandle, sName, nType, sInfo1, sInfo2, sOption, sImageFolder, sWhere, sOrder);
            }
            catch (Exception e)
            {
                return this.m_cInternal.SetError(
                    MyCode,
                    -1,
                    e.Message);
            }
            if (nResult != 0)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    nResult,
                    this.GetErrorMessage());
            }
            return nResult;
        }

        /// <summary>
        ///	帳票データをファイルに出力する
        /// </summary>
        public int Save(int nType, string sFile)
        {
            int nResult = 0;

            try
            {
                this.m_cInternal.InitError();
                this.m_cInternal.OutPutLog(MyCode, 0, sFile);
                // nType is passed through without checks. sFile is both logged and passed to the
                // export.
                nResult = DLL_Save(this.m_hWfrHandle, nType, sFile);
            }
            catch (Exception e)
            {
                return this.m_cInternal.SetError(
                    MyCode,
                    -1,
                    e.Message);
            }
            if (nResult != 0)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    nResult,
                    this.GetErrorMessage());
            }
            return nResult;
        }

        /// <summary>
        ///	帳票を印刷する
        /// </summary>
        public int PrintOut(System.IntPtr hParentWnd, int nMode, string sPrinterName = "", string sOptions = "")
        {
            int nResult = 0;

            try
            {
                this.m_cInternal.InitError();
                this.m_cInternal.OutPutLog(MyCode, 0, sPrinterName);
                // The final argument, nCurrentPageNo in the delegate, is always 0 from this
                // wrapper.
                nResult = DLL_PrintOut(this.m_hWfrHandle, hParentWnd, nMode, sPrinterName, sOptions, 0);
            }
            catch (Exception e)
            {
                return this.m_cInternal.SetError(
                    MyCode,
                    -1,
                    e.Message);
            }
            // A result of -109 is returned to the caller like any other code, but it is not
            // recorded. Because InitError ran at the start, m_cInternal holds no error after such
            // a call.
            if (nResult != -109 && nResult != 0)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    nResult,
                    this.GetErrorMessage());
            }
            return nResult;
        }
        /// <summary>
        /// 帳票を印刷する(WPF)
        /// </summary>
        public int WPF_PrintOut(System.Windows.Window wndParent, int nMode, string sPrinterName = "", string sOptions = "")
        {
            System.IntPtr hParentWnd = IntPtr.Zero;

            try
            {
                this.m_cInternal.InitError();
                this.m_cInternal.OutPutLog(MyCode, 0);
                // WindowInteropHelper.Handle is IntPtr.Zero for a window whose native window does
                // not exist yet, and that zero is passed on as the parent. If getting the handle
                // throws, the error is recorded with -1 and PrintOut is not called. Otherwise
                // PrintOut runs its own InitError and log entry, so one call writes two log
                // entries.
                hParentWnd = new WindowInteropHelper(wndParent).Handle;
            }
            catch (Exception e)
            {
                return this.m_cInternal.SetError(
                    MyCode,
                    -1,
                    e.Message);
            }
            return this.PrintOut(hParentWnd, nMode, sPrinterName, sOptions);
        }

        /// <summary>
        ///	帳票を出力する
        /// </summary>
        public int FileOut(
            System.IntPtr hParentWnd,
            int nMode,
            string sPrinterName,
            string sFile,
            string sOptions = ""
            )
        {
            int nResult = 0;

            try
            {
                this.m_cInternal.InitError();
                // The log entry carries the mode as text and the printer name, while the file name
                // is passed but not logged. As in PrintOut, a fixed 0 fills nCurrentPageNo. Here
                // -109 has no special case, so any non-zero result is recorded.
                this.m_cInternal.OutPutLog(MyCode, 0, string.Format("{0}", nMode), sPrinterName);
                nResult = DLL_FileOut(this.m_hWfrHandle, hParentWnd, nMode, sPrinterName, sFile, sOptions, 0);
            }
            catch (Exception e)
            {
                return this.m_cInternal.SetError(
                    MyCode,
                    -1,
                    e.Message);
            }
            if (nResult != 0)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    nResult,
                    this.GetErrorMessage());
            }
            return nResult;
        }
        /// <summary>
        /// 帳票を出力する(WPF)
        /// </summary>
        public int WPF_FileOut(
            System.Windows.Window wndParent,
            int nMode,
            string sPrinterName,
            string sFile,
            string sOptions = ""
            )
        {
            System.IntPtr hParentWnd = IntPtr.Zero;

            try
            {
                this.m_cInternal.InitError();
                this.m_cInternal.OutPutLog(MyCode, 0);
                // Same handle conversion as WPF_PrintOut. FileOut then receives the remaining
                // arguments unchanged and does its own reset and logging.
                hParentWnd = new WindowInteropHelper(wndParent).Handle;
            }
            catch (Exception e)
            {
                return this.m_cInternal.SetError(
                    MyCode,
                    -1,
                    e.Message);
            }
            return this.FileOut(
                hParentWnd,
                nMode,
                sPrinterName,
                sFile,
                sOptions
                );
        }

        /// <summary>
        ///	ＰＤＦファイルを出力する
        /// </summary>
        public int PdfOut(string sFile, string sOptions = "")
        {
            int nResult = 0;
            try
            {
                this.m_cInternal.InitError();
                this.m_cInternal.OutPutLog(MyCode, 0, sFile);
                // Writes through Wfr_PdfOut with the file and option strings. The file name is
                // logged and a non-zero result is recorded.
                nResult = DLL_PdfOut(this.m_hWfrHandle, sFile, sOptions);
            }
            catch (Exception e)
            {
                return this.m_cInternal.SetError(
                    MyCode,
                    -1,
                    e.Message);
            }
            if (nResult != 0)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    nResult,
                    this.GetErrorMessage());
            }
            return nResult;
        }

        /// <summary>
        ///	PDF出力用データ(byte[])を返す
        /// </summary>
        public byte[] GetPdfImage(string sOption = "")
        {
            byte[] cResult = null;
            int nResult = 0;
            IntPtr hDataPtr = IntPtr.Zero;
            int nDataSize = 0;

            try
            {
                this.m_cInternal.InitError();
                this.m_cInternal.OutPutLog(MyCode, 0);
                // The export fills hDataPtr with a native buffer and nDataSize with its length in
                // bytes. Every failure path in this method returns null after recording an error,
                // so callers test for null.
                nResult = DLL_GetPdfImage(this.m_hWfrHandle, sOption, out hDataPtr, out nDataSize);
            }
            catch (Exception e)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    -1,
                    e.Message);
                return null;
            }
            if (nResult != 0)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    nResult,
                    this.GetErrorMessage());
                return null;
            }
            // A separate try lets the finally block hand the buffer back even if allocation or
            // Marshal.Copy throws. Example: a size of 4096 allocates a 4096-byte array and copies
            // that many bytes from hDataPtr.
            try
            {
                cResult = new byte[nDataSize];
                Marshal.Copy(hDataPtr, cResult, 0, nDataSize);
            }
            catch (Exception e)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    -1,
                    e.Message);
                cResult = null;
            }
            finally
            {
                //  Wfr_FreeDataでメモリ解放を行う
                if (hDataPtr != IntPtr.Zero)
                {
                    // Passing hDataPtr by out lets the export overwrite it during the free. The
                    // local variable is not read again afterwards.
                    DLL_FreeData(this.m_hWfrHandle, out hDataPtr);
                }
            }
            return cResult;
        }

        /// <summary>
        ///	帳票出力用データ(byte[])を返す
        /// </summary>
        public byte[] GetWfrImage(int nType = 0)
        {
            byte[] cResult = null;
            int nResult = 0;
            IntPtr hDataPtr = IntPtr.Zero;
            int nDataSize = 0;

            try
            {
                this.m_cInternal.InitError();
                this.m_cInternal.OutPutLog(MyCode, 0);
                // Same receive, copy and free sequence as GetPdfImage. nType is the only input and
                // is passed without checks.
                nResult = DLL_GetWfrImage(this.m_hWfrHandle, nType, out hDataPtr, out nDataSize);
            }
            catch (Exception e)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    -1,
                    e.Message);
                return null;
            }
            if (nResult != 0)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    nResult,
                    this.GetErrorMessage());
                return null;
            }
            try
            {
                cResult = new byte[nDataSize];
                Marshal.Copy(hDataPtr, cResult, 0, nDataSize);
            }
            catch(Exception e)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    -1,
                    e.Message);
                cResult = null;
            }
            finally 
            {
                //  Wfr_FreeDataでメモリ解放を行う
                if(hDataPtr != IntPtr.Zero)
                {
                    DLL_FreeData(this.m_hWfrHandle, out hDataPtr);
                }
            }
            return cResult;
        }

        /// <summary>
        ///	描画データをファイルに出力する
        /// </summary>
        public byte[] GetFileImage(int nMode, string sOption = "" )
        {
            byte[] cResult = null;
            int nResult = 0;
            IntPtr hDataPtr = IntPtr.Zero;
            int nDataSize = 0;

            try
            {
                // Wfr_GetImage is bound lazily and shared with GetPageImage. Whichever method runs
                // first stores the delegate. A missing export is recorded as error -1 and null is
                // returned.
                if (DLL_GetImage == null)
                {
                    DLL_GetImage = Marshal.GetDelegateForFunctionPointer<Wfr_GetImage>(this.GetDllFunc("Wfr_GetImage"));
                }
                this.m_cInternal.InitError();
                this.m_cInternal.OutPutLog(MyCode, 0);
                nResult = DLL_GetImage(this.m_hWfrHandle, nMode, sOption, out hDataPtr, out nDataSize);
            }
            catch (Exception e)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    -1,
                    e.Message);
                return null;
            }
            if (nResult != 0)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    nResult,
                    this.GetErrorMessage());
                return null;
            }
            try
            {
                cResult = new byte[nDataSize];
                Marshal.Copy(hDataPtr, cResult, 0, nDataSize);
            }
            catch (Exception e)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    -1,
                    e.Message);
                cResult = null;
            }
            finally
            {
                //  Wfr_FreeDataでメモリ解放を行う
                if (hDataPtr != IntPtr.Zero)
                {
                    DLL_FreeData(this.m_hWfrHandle, out hDataPtr);
                }
            }
            return cResult;
        }

        /// <summary>
        ///	表示用データ(byte[])を返す（Image用）
        /// </summary>
        public byte[] GetPageImage(int nPage, int nImageType, int nMaxWidth, int nMaxHeight, string sOption = "")
        {
            byte[] cResult = null;
            int nResult = 0;
            IntPtr hDataPtr = IntPtr.Zero;
            int nDataSize = 0;

            try
            {
                // A negative page number becomes 1. Zero is left as it is and sent as Range=0.
                if (nPage < 0)
                {
                    nPage = 1;
                }
                if (DLL_GetImage == null)
                {
                    DLL_GetImage = Marshal.GetDelegateForFunctionPointer<Wfr_GetImage>(this.GetDllFunc("Wfr_GetImage"));
                }
                this.m_cInternal.InitError();
                this.m_cInternal.OutPutLog(MyCode, 0);
                // The option string is built by appending to whatever the caller passed, each part
                // starting with ';'. Example: sOption "", IMAGETYPE.PNG, 800, 600 and page 2 give
                // ";ImageType=PNG;ImageMaxWidth=800;ImageMaxHeight=600;Range=2". An image type
                // that matches none of the three cases adds no ImageType part.
                switch (nImageType)
                {
                case IMAGETYPE.PNG:
                    sOption += ";ImageType=PNG";
                    break;
                case IMAGETYPE.JPEG:
                    sOption += ";ImageType=JPEG";
                    break;
                case IMAGETYPE.TIFF:
                    sOption += ";ImageType=TIFF";
                    break;
                }
                sOption = sOption + ";ImageMaxWidth=" + nMaxWidth.ToString();
                sOption = sOption + ";ImageMaxHeight=" + nMaxHeight.ToString();
                sOption = sOption + ";Range=" + nPage.ToString();
                // The mode is fixed at PM.IMAGE here, while GetFileImage passes the caller's mode to
                // the same export.
                nResult = DLL_GetImage(this.m_hWfrHandle, PM.IMAGE, sOption, out hDataPtr, out nDataSize);
            }
            catch (Exception e)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    -1,
                    e.Message);
                return null;
            }
            if (nResult != 0)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    nResult,
                    this.GetErrorMessage());
                return null;
            }
            try
            {
                // Same copy and FreeData handling as GetPdfImage, so a failed copy still returns
                // the native buffer and yields null.
                cResult = new byte[nDataSize];
                Marshal.Copy(hDataPtr, cResult, 0, nDataSize);
            }
            catch (Exception e)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    -1,
                    e.Message);
                cResult = null;
            }
            finally
            {
                //  Wfr_FreeDataでメモリ解放を行う
                if (hDataPtr != IntPtr.Zero)
                {
                    DLL_FreeData(this.m_hWfrHandle, out hDataPtr);
                }
            }
            return cResult;
        }

        /// <summary>
        ///	オブジェクトの可視化／不可視化を行う
        /// </summary>
        public int ShowWindow(int nShowCmd)
        {
            int nResult = 0;

            try
            {
                this.m_cInternal.InitError();
                this.m_cInternal.OutPutLog(MyCode, 0, string.Format("{0}", nShowCmd));
                // nShowCmd is logged as text and passed to the export unchanged. As in the other
                // wrappers, a non-zero result is recorded as an error.
                nResult = DLL_ShowWindow(this.m_hWfrHandle, nShowCmd);
            }
            catch (Exception e)
            {
                return this.m_cInternal.SetError(
                    MyCode,
                    -1,
                    e.Message);
            }
            if (nResult != 0)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    nResult,
                    this.GetErrorMessage());
            }
            return nResult;
        }

        /// <summary>
        ///	オブジェクトが可視か？を返す
        /// </summary>
        public bool IsVisible()
        {
            // There is no try/catch, no InitError and no log entry here. An exception from the
            // export reaches the caller directly.
            return DLL_IsVisible(this.m_hWfrHandle);
        }

        /// <summary>
        ///	モーダル表示を行います
        /// </summary>
        public int DoModal(System.IntPtr hParentWnd)
        {
            int nResult = 0;

            try
            {
                this.m_cInternal.InitError();
                this.m_cInternal.OutPutLog(MyCode, 0);
                // The caption is passed as an empty string and all four position and size
                // arguments as int.MinValue. Callers cannot set these through this method.
                nResult = DLL_DoModal(this.m_hWfrHandle, hParentWnd, 4/*SW_SHOWNOACTIVATE*/, "", int.MinValue, int.MinValue, int.MinValue, int.MinValue);
            }
            catch (Exception e)
            {
                return this.m_cInternal.SetError(
                    MyCode,
                    -1,
                    e.Message);
            }
            if (nResult != 0)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    nResult,
                    this.GetErrorMessage());
            }
            return nResult;
        }
        /// <summary>
        ///	モーダル表示を行います(WPF)
        /// </summary>
        public int WPF_DoModal(System.Windows.Window wndParent)
        {
            System.IntPtr hOwnerWnd = IntPtr.Zero;

            try
            {
                this.m_cInternal.InitError();
                this.m_cInternal.OutPutLog(MyCode, 0);
                // Same conversion as the other WPF_ methods. The handle then goes to DoModal as
                // the parent window.
                hOwnerWnd = new WindowInteropHelper(wndParent).Handle;
            }
            catch (Exception e)
            {
                return this.m_cInternal.SetError(
                    MyCode,
                    -1,
                    e.Message);
            }
            return this.DoModal(hOwnerWnd);
        }
        /// <summary>
        ///	親ウィンドウにスコープ画面を重ねて表示する
        /// </summary>
        public System.IntPtr CreateWindow(System.IntPtr hParentWnd, int nX, int nY, int nWidth, int nHeight)
        {
            System.IntPtr hWnd = IntPtr.Zero;

            try
            {
                this.m_cInternal.InitError();
                this.m_cInternal.OutPutLog(MyCode, 0);
                // The export's window handle is returned directly. On an exception the error is
                // recorded and IntPtr.Zero is returned instead of a code, so zero is the failure
                // signal. A zero returned by the export itself records nothing.
                hWnd = DLL_CreateWindow(this.m_hWfrHandle, hParentWnd, nX, nY, nWidth, nHeight);
            }
            catch (Exception e)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    -1,
                    e.Message);
            }
            return hWnd;
        }
        /// <summary>
        ///	親ウィンドウにスコープ画面を重ねて表示する(WPF）
        /// </summary>
        public System.IntPtr WPF_CreateWindow(System.Windows.Window wndParent, int nX, int nY, int nWidth, int nHeight)
        {
            System.IntPtr hParentWnd = IntPtr.Zero;

            try
            {
                this.m_cInternal.InitError();
                this.m_cInternal.OutPutLog(MyCode, 0);
                hParentWnd = new WindowInteropHelper(wndParent).Handle;
            }
            catch (Exception e)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    -1,
                    e.Message);
                // IntPtr.Zero is returned here to match CreateWindow's failure value, since
                // SetError's int result does not fit the return type.
                return IntPtr.Zero;
            }
            return this.CreateWindow(hParentWnd, nX, nY, nWidth, nHeight);
        }

        /// <summary>
        ///	スコープ画面のウィンドウ位置・サイズを再設定する
        /// </summary>
        public int MoveWindow(int nX, int nY, int nWidth, int nHeight)
        {
            int nResult = 0;

            try
            {
                this.m_cInternal.InitError();
                this.m_cInternal.OutPutLog(MyCode, 0);
                // Position and size go to the export unchanged, with no local checks. A non-zero
                // result is recorded with the DLL's message.
                nResult = DLL_MoveWindow(this.m_hWfrHandle, nX, nY, nWidth, nHeight);
            }
            catch (Exception e)
            {
                return this.m_cInternal.SetError(
                    MyCode,
                    -1,
                    e.Message);
            }
            if (nResult != 0)
            {
                this.m_cInternal.SetError(
                    MyCode,
                    nResult,
                    this.GetErrorMessage());
            }
            return nResult;
        }
        #endregion

        #region Dll Function Variables
        /// <summary>
        /// Every delegate here is marked Cdecl, so the matching exports must use the C calling
        /// convention. On a 32-bit process a mismatch unbalances the stack. Each delegate type is
        /// paired with a field that the constructor or a lazy binder fills.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr Wfr_CreateObject();
        private Wfr_CreateObject DLL_CreateObject;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr Wfr_CreateServer();
        private Wfr_CreateServer DLL_CreateServer;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr Wfr_CreateClient();
        private Wfr_CreateClient DLL_CreateClient;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate Int32 Wfr_DeleteObject(IntPtr hWfrObj);
        private Wfr_DeleteObject DLL_DeleteObject;

        /// <summary>
        /// Strings are marshaled as null-terminated UTF-16 (LPWStr). The native copies are valid
        /// only for the duration of the call, so the DLL must not keep the pointers.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate Int32 Wfr_Open(IntPtr hWfrObj, [MarshalAs(UnmanagedType.LPWStr)] string sFile, [MarshalAs(UnmanagedType.LPWStr)] string sUser, [MarshalAs(UnmanagedType.LPWStr)] string sPasswd);
        private Wfr_Open DLL_Open;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate Int32 Wfr_Create(IntPtr hWfrObj);
        private Wfr_Create DLL_Create;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate Int32 Wfr_AddReport(IntPtr hWfrObj);
        private Wfr_AddReport DLL_AddReport;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate Int32 Wfr_Close(IntPtr hWfrObj);
        private Wfr_Close DLL_Close;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate Int32 Wfr_GetPageCount(IntPtr hWfrObj);
        private Wfr_GetPageCount DLL_GetPageCount;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate Int32 Wfr_AddPage(IntPtr hWfrObj, Int32 nWidth, Int32 nHeight, 
            [MarshalAs(UnmanagedType.LPWStr)] string sOrient, Int32 nMarginLeft, Int32 nMarginTop, Int32 nMarginRight, Int32 nMarginBottom);
        private Wfr_AddPage DLL_AddPage;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate Int32 Wfr_AddStyle(IntPtr hWfrObj, [MarshalAs(UnmanagedType.LPWStr)] string sStyleName, [MarshalAs(UnmanagedType.LPWStr)] string sProperty);
        private Wfr_AddStyle DLL_AddStyle;

        /// <summary>
        /// sItemType has no MarshalAs attribute, but the delegate's CharSet.Unicode still marshals
        /// it as LPWStr like the other strings.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate Int32 Wfr_AddItem(IntPtr hWfrObj, string sItemType, Int32 nBaseItemNo, Int32 nX1, Int32 nY1, Int32 nX2, Int32 nY2, 
            [MarshalAs(UnmanagedType.LPWStr)] string sStyleName, [MarshalAs(UnmanagedType.LPWStr)] string sProperty, [MarshalAs(UnmanagedType.LPWStr)] string sValue);
        private Wfr_AddItem DLL_AddItem;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate Int32 Wfr_LoadTemplate(IntPtr hWfrObj, [MarshalAs(UnmanagedType.LPWStr)] string sFileName);
        private Wfr_LoadTemplate DLL_LoadTemplate;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate Int32 Wfr_SetTitle(IntPtr hWfrObj, [MarshalAs(UnmanagedType.LPWStr)] string sTitle);
        private Wfr_SetTitle DLL_SetTitle;

        /// <summary>
        /// This returns IntPtr instead of string so the wrapper can read the text as a BSTR and
        /// free it itself. With a string return type the marshaler would free the memory with
        /// CoTaskMemFree instead.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate IntPtr Wfr_GetTitle(IntPtr hWfrObj);
        private Wfr_GetTitle DLL_GetTitle;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate Int32 Wfr_SetReportTitle(IntPtr hWfrObj, [MarshalAs(UnmanagedType.LPWStr)] string sTitle);
        private Wfr_SetReportTitle DLL_SetReportTitle;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate Int32 Wfr_SetOption(IntPtr hWfrObj, [MarshalAs(UnmanagedType.LPWStr)] string sName, [MarshalAs(UnmanagedType.LPWStr)] string sValue);
        private Wfr_SetOption DLL_SetOption;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate Int32 Wfr_SetPrintOption(IntPtr hWfrObj, [MarshalAs(UnmanagedType.LPWStr)] string sName, [MarshalAs(UnmanagedType.LPWStr)] string sValue);
        private Wfr_SetPrintOption DLL_SetPrintOption;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate Int32 Wfr_Import(IntPtr hWfrObj, [MarshalAs(UnmanagedType.LPWStr)] string sName, Int32 nType, 
            [MarshalAs(UnmanagedType.LPWStr)] string sInfo1, [MarshalAs(UnmanagedType.LPWStr)] string sInfo2, 
            [MarshalAs(UnmanagedType.LPWStr)] string sOption, [MarshalAs(UnmanagedType.LPWStr)] string sImageFolder, 
            [MarshalAs(UnmanagedType.LPWStr)] string sWhere, [MarshalAs(UnmanagedType.LPWStr)] string sOrder);
        private Wfr_Import DLL_Import;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate Int32 Wfr_SetVariable(IntPtr hWfrObj, [MarshalAs(UnmanagedType.LPWStr)] string sName, [MarshalAs(UnmanagedType.LPWStr)] string sValue);
        private Wfr_SetVariable DLL_SetVariable;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate IntPtr Wfr_GetVariable(IntPtr hWfrObj, [MarshalAs(UnmanagedType.LPWStr)] string sName);
        private Wfr_GetVariable DLL_GetVariable;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate Int32 Wfr_GetVariableM(IntPtr hWfrObj, [MarshalAs(UnmanagedType.LPWStr)] string sName, [MarshalAs(UnmanagedType.LPWStr)] string sSaveFile);
        private Wfr_GetVariableM DLL_GetVariableM;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate Int32 Wfr_Save(IntPtr hWfrObj, Int32 nType, [MarshalAs(UnmanagedType.LPWStr)] string sFile);
        private Wfr_Save DLL_Save;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate Int32 Wfr_PrintOut(IntPtr hWfrObj, IntPtr hParentWnd, int nMode, [MarshalAs(UnmanagedType.LPWStr)] string sPrinterName, 
            [MarshalAs(UnmanagedType.LPWStr)] string sOptions, int nCurrentPageNo);
        private Wfr_PrintOut DLL_PrintOut;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate Int32 Wfr_FileOut(IntPtr hWfrObj, IntPtr hParentWnd, int nMode, [MarshalAs(UnmanagedType.LPWStr)] string sPrinterName, 
            [MarshalAs(UnmanagedType.LPWStr)] string sFile, [MarshalAs(UnmanagedType.LPWStr)] string sOptions, int nCurrentPageNo);
        private Wfr_FileOut DLL_FileOut;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate Int32 Wfr_PdfOut(IntPtr hWfrObj, [MarshalAs(UnmanagedType.LPWStr)] string sFile, [MarshalAs(UnmanagedType.LPWStr)] string sOptions);
        private Wfr_PdfOut DLL_PdfOut;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate Int32 Wfr_GetPdfImage(IntPtr hWfrObj, [MarshalAs(UnmanagedType.LPWStr)] string sOptions, out IntPtr pByteData, out int nByteSize);
        private Wfr_GetPdfImage DLL_GetPdfImage;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate Int32 Wfr_GetWfrImage(IntPtr hWfrObj, Int32 nType, out IntPtr pByteData, out Int32 nByteSize);
        private Wfr_GetWfrImage DLL_GetWfrImage;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate Int32 Wfr_GetImage(IntPtr hWfrObj, Int32 nMode, [MarshalAs(UnmanagedType.LPWStr)] string sOptions, out IntPtr pByteData, out Int32 nByteSize);
        private Wfr_GetImage DLL_GetImage;

        /// <summary>
        /// The pointer is passed by reference as out, so the caller's variable ends up holding
        /// whatever the export writes to it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate Int32 Wfr_FreeData(IntPtr hWfrObj, out IntPtr pFreeData);
        private Wfr_FreeData DLL_FreeData;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate Int32 Wfr_ShowWindow(IntPtr hWfrObj, int dwShowWindow);
        private Wfr_ShowWindow DLL_ShowWindow;

        /// <summary>
        /// A bool return without MarshalAs is read as a 4-byte Win32 BOOL, where any non-zero value
        /// means true.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate bool Wfr_IsVisible(IntPtr hWfrObj);
        private Wfr_IsVisible DLL_IsVisible;

        /// <summary>
        /// nCmdShow receives the show value chosen by DoModal. The caption and the four coordinates
        /// are fixed there as well.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate Int32 Wfr_DoModal(IntPtr hWfr, IntPtr hParentWnd, Int32 nCmdShow,
            [MarshalAs(UnmanagedType.LPWStr)] string sCaption, Int32 nX, Int32 nY, Int32 nWidth, Int32 nHeight);
        private Wfr_DoModal DLL_DoModal;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate IntPtr Wfr_CreateWindow(IntPtr hWfr, IntPtr hWndParent, int nX, int nY, int nWidth, int nHeight);
        private Wfr_CreateWindow DLL_CreateWindow;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate Int32 Wfr_MoveWindow(IntPtr hWfr, Int32 nX, Int32 nY, Int32 nWidth, Int32 nHeight);
        private Wfr_MoveWindow DLL_MoveWindow;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate Int32 Wfr_GetErrorCode(IntPtr hWfrObj);
        private Wfr_GetErrorCode DLL_GetErrorCode;

        /// <summary>
        /// Returns a BSTR pointer, which GetErrorMessage converts to a string and then frees with
        /// Marshal.FreeBSTR.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate IntPtr Wfr_GetErrorMessage(IntPtr hWfrObj);
        private Wfr_GetErrorMessage DLL_GetErrorMessage;
        #endregion
    }
}
