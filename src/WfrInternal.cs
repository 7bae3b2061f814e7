/*
 * Holds per-instance support state for the report component: a temp directory, a rolling counter
 * for unique file names, the last error code and message, and an optional log file. SetTempPath
 * and LogStart read settings from the registry, using a local-machine key when the create type
 * equals CT.SERVER, and LogStart uses a current-user key otherwise. GetTempFilePath and LogStart
 * both build names through GetUniqueFileName, so they share one counter. SetError records an
 * error, writes it through OutPutLog and, in the default error mode, throws. LogEnd runs from
 * Dispose or the finalizer, writes a closing entry and can delete the log.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

namespace WFR2025
{
	/// <summary>
	/// WfrInternal機能を提供するクラス
	/// </summary>
	internal class WfrInternal : IDisposable
	{
		/// <summary>
		/// Base added to every position value that SetError and OutPutLog record, so a position of
		/// 263 is logged as 1000263; WfrUserControl uses 3000000 instead.
		/// </summary>
		private const int MyCode = 1000000;
		private int m_nCreateType;
		/// <summary>
		/// Mode 1 makes SetError throw after logging; nothing in this class assigns another value.
		/// </summary>
		private int m_nErrorMode = 1;
		private int m_nErrorCode;
		private string m_sErrorMessage = "";

		private string m_sTempPath = "";
		/// <summary>
		/// Counter shared by every GetUniqueFileName call; it runs from 1 to 999 and then wraps to
		/// 0.
		/// </summary>
		private int m_nTempFileIndex = 0;

		private string m_sLogFile = "";
		private int m_nLogFlags = 0;
		/// <summary>
		/// LogFlags bit that makes LogEnd delete the log file when no error code is recorded.
		/// </summary>
		private const uint KTALOG_FLAGS_NOERRORDELETE = 0x00010000;

		/// <summary>
		/// WfrInternalのインスタンスを作成する
		/// </summary>
		/// <param name="nCreateType">作成タイプ,0:単体起動用のアプリケーションで実行される場合, 1:別プロセスからの呼び出しを受け付ける場合</param>
		/// <remarks>
		/// nCreateType:<br/>
		/// 0:単体起動用のアプリケーションで実行される場合<br/>
		/// 1:別プロセスからの呼び出しを受け付ける処理,(Service)で実行される場合
		/// </remarks>
		public WfrInternal(int nCreateType)
		{
			m_nCreateType = nCreateType;

			// Default temp directory; SetTempPath can later replace it with a registry setting.
			m_sTempPath = Path.GetTempPath();

		}
		//--------------------------------------------------------------------------------------------------------------
		/// <summary>
		/// WfrInternalのインスタンスを削除する
		/// </summary>
		~WfrInternal()
		{
			// The finalizer path still runs LogEnd, so an instance that was never disposed writes
			// its closing log entry when it is collected.
			Dispose(false);

		}
		//--------------------------------------------------------------------------------------------------------------
		/// <summary>
		/// オブジェクトを破棄するときに共通の後始末処理を行う
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			LogEnd();
		}
		//--------------------------------------------------------------------------------------------------------------
		/// <summary>
		/// このクラスが使用中のリソースをすべて解放する
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			// LogEnd has already run, so suppressing finalization keeps it from running a second
			// time.
			GC.SuppressFinalize(this);

		}
		#region 基本情報関連
		//============================================================================================================
		/// <summary>
		/// 作成タイプ値を得る<br/>
		/// </summary>
		/// <returns>作成タイプ値</returns>
		public int GetCreateType()
		{
			return m_nCreateType;
		}
		#endregion

		#region 初期化
		//============================================================================================================
		/// <summary>
		/// テンポラリパス名を作成する<br/>
		/// </summary>
		/// <returns>テンポラリパス名</returns>
		public string SetTempPath()
		{
			RegistryKey root = null;
			RegistryKey key = null;
			string sTmpPath;

			// Cleared first so that any failure or missing value below leaves it empty, which
			// triggers the fallback at the end.
			m_sTempPath = "";
			if (m_nCreateType == CT.SERVER)
			{
				try
				{
					root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
					key = root.OpenSubKey("SOFTWARE\\ELRIRIO DESIGN\\Wonderful Report 2025 Server");
					sTmpPath = null;
					if (key != null)
					{
						// Only a string value is accepted; a value of another registry type makes
						// the cast throw and lands in the catch.
						sTmpPath = (string)key.GetValue("TempPath");
					}
					if (sTmpPath != null)
					{
						m_sTempPath = sTmpPath;
					}
				}
				catch
				{
					m_sTempPath = "";
				}
				finally
				{
					if (key != null)
					{
						key.Dispose();
						key = null;
					}
					if (root != null)
					{
						root.Dispose();
						root = null;
					}
				}
			}
			// Client mode, a missing key or value, an empty string and any registry error all end
			// here with the user's temp path.
			if (m_sTempPath.Length <= 0)
			{
				m_sTempPath = Path.GetTempPath();
			}
			return m_sTempPath;
		}
		//============================================================================================================
		/// <summary>
		/// テンポラリパスを得る<br/>
		/// </summary>
		/// <returns>テンポラリパス名</returns>
		public string GetTempFilePath(string sBaseName = null, string sExt = null)
		{
			return GetUniqueFileName(m_sTempPath, sBaseName, sExt);
		}
		//============================================================================================================
		/// <summary>
		/// ディレクトリの相対のユニーク名パスを得る<br/>
		/// </summary>
		/// <returns>ディレクトリの相対のユニーク名パス</returns>
		public string GetUniqueFileName(string sDir, string sBaseName = null, string sExt = null)
		{
			// The counter advances before use, so values go 1, 2 … 999, 0, 1; names made in the
			// same millisecond on the same thread stay distinct for up to 1000 calls.
			m_nTempFileIndex++;
			if (m_nTempFileIndex > 999)
			{
				m_nTempFileIndex = 0;
			}

			if (sBaseName == null || sBaseName.Length <= 0)
			{
				// The default base name is the running assembly's file name without its extension.
				sBaseName = Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location);
			}
			if (sExt == null || sExt.Length <= 0)
			{
				sExt = ".tmp";
			}

			if (sDir != null)
			{
				// A trailing backslash is added so the name becomes a child of sDir; a null sDir
				// yields a bare file name relative to the current directory.
				if (!sDir.EndsWith("\\"))
				{
					sDir += "\\";
				}
			}
			// Example: base "app", thread 12 and counter 7 give
			// sDir\app_<yyyyMMddHHmmssfff>_12_7.tmp.
			return sDir + sBaseName + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff_") + string.Format("{0}_{1:###}", System.Threading.Thread.CurrentThread.ManagedThreadId, m_nTempFileIndex) + sExt;
		}
		#endregion

		#region エラー処理関連
		//============================================================================================================
		/// <summary>
		/// エラー情報初期化<br/>
		/// ・エラー番号、エラーメッセージの初期化<br/>
		/// </summary>
		public void InitError()
		{
			m_nErrorCode = 0;
			m_sErrorMessage = "";
		}
		//============================================================================================================
		/// <summary>
		/// エラー情報更新<br/>
		/// ・エラー番号、エラーメッセージの設定<br/>
		/// </summary>
		public int SetError(int nMyCode, int nErrorCode, string sErrorMessage, [CallerLineNumber] int nErrorLine = 0)
		{
			m_nErrorCode = nErrorCode;
			// The bracketed number is nMyCode plus the caller's position, for example 1000000 + 42
			// = 1000042, and the text is stored even when the code is 0.
			m_sErrorMessage = sErrorMessage + "\r\ncode = " + m_nErrorCode.ToString() + " [" + (nMyCode + nErrorLine).ToString() + "]";
			// A zero code only records the text: there is no log entry and no exception.
			if (nErrorCode == 0)
			{
				return 0;
			}

			// The message contains \r\n, which OutPutLog turns into spaces so the entry stays on
			// one line.
			OutPutLog(nMyCode, m_nErrorCode, "Error", m_sErrorMessage, nErrorLine);

			// The entry is written before the exception leaves, so the log has it even if a caller
			// catches the exception.
			if (m_nErrorMode == 1)
			{
				throw new System.Exception(m_sErrorMessage);
			}
			return m_nErrorCode;
		}

		//============================================================================================================
		/// <summary>
		/// エラー情報更新<br/>
		/// ・エラー番号、エラーメッセージの設定<br/>
		/// </summary>
		public int ErrorCode
		{
			get
			{
				return m_nErrorCode;
			}
			set
			{
				m_nErrorCode = value;
			}
		}
		//============================================================================================================
		/// <summary>
		/// エラーメッセージの設定
		/// </summary>
		public string ErrorMessage
		{
			get
			{
				return m_sErrorMessage;
			}
			set
			{
				m_sErrorMessage = value;
			}
		}
		#endregion

		#region 履歴処理関連
		//============================================================================================================
		/// <summary>
		/// 履歴出力開始
		/// </summary>
		public void LogStart()
		{
			RegistryKey root = null;
			RegistryKey key = null;
			int nValue;

			// Flags are reset so that a missing key or a read failure leaves them at 0.
			m_nLogFlags = 0;
			try
			{
				if (m_nCreateType == CT.SERVER)
				{
					root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
					key = root.OpenSubKey("SOFTWARE\\ELRIRIO DESIGN\\Wonderful Report 2025 Server");
				}
				else
				{
					root = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
					key = root.OpenSubKey("Software\\ELRIRIO DESIGN\\Wonderful Report 2025 Client");
				}
				if (key != null)
				{
					nValue = 0;
					// LogFlags must be a DWORD; the nullable cast gives null when the value is
					// absent and throws for other types, and the catch then leaves no log file.
					int? intValue = (int?)key.GetValue("LogFlags");
					if (intValue != null)
						nValue = (int)intValue;

					m_nLogFlags = nValue;

					nValue = 0;
					String strValue = (string)key.GetValue("LogFolder");
					if (strValue != null)
						nValue = strValue.Length;

					// Logging is turned on only when LogFolder is a non-empty string; otherwise
					// m_sLogFile keeps its earlier value.
					if (nValue > 0)
					{
						// The name comes from the shared unique-name counter with the extension
						// .log, so each LogStart call opens a new file.
						m_sLogFile = GetUniqueFileName(strValue, null, ".log");

						Assembly cAssembly = Assembly.GetExecutingAssembly();
						// Header entries pass fixed position values with MyCode, so 263 is logged
						// as 1000263; this first entry records the assembly path, its version and
						// the user name.
						OutPutLog(MyCode, 0, "\"" + cAssembly.Location + "\"", String.Format("{0},\"{1}\"", cAssembly.GetName().Version, Environment.UserName), 263);
						if (m_nCreateType == CT.SERVER)
							OutPutLog(MyCode, 0, "Mode=Server", String.Format("Flags={0}", m_nLogFlags), 266);
						else
							OutPutLog(MyCode, 0, "Mode=Client", String.Format("Flags={0}", m_nLogFlags), 270);
					}
				}

			}
			catch
			{
				m_sLogFile = "";
			}
			finally
			{
				if (key != null)
				{
					key.Dispose();
					key = null;
				}
				if (root != null)
				{
					root.Dispose();
					root = null;
				}
			}
		}
		//============================================================================================================
		/// <summary>
		/// 履歴出力終了
		/// </summary>
		public void LogEnd()
		{
			// Writes a bare OK entry with position 1000297 while the file name is still set; it
			// does nothing if logging never started.
			OutPutLog(MyCode, 0, null, null, 297);

			// The log is deleted only when the NOERRORDELETE flag is set and ErrorCode is 0, so a
			// run that recorded an error keeps its log.
			if (m_nErrorCode == 0 && m_sLogFile.Length > 0 && (m_nLogFlags & KTALOG_FLAGS_NOERRORDELETE) == KTALOG_FLAGS_NOERRORDELETE)
				File.Delete(m_sLogFile);

			// Clearing the name makes later OutPutLog calls return at once until LogStart runs
			// again.
			m_sLogFile = "";
			m_nLogFlags = 0;
		}
		//============================================================================================================
		/// <summary>
		/// 履歴出力
		/// </summary>
		public void OutPutLog(int nMyCode, int nError = 0, String sCommand = null, String sMessage = null, [CallerLineNumber] int nSourceLine = 0)
		{
			// An empty log file name means logging is off, and the call returns without writing.
			if (m_sLogFile.Length <= 0)
				return;

			try
			{
				String sText;

				if (nError != 0)
					sText = String.Format("NG({0}),", nError);
				else
					sText = "OK,";

				sText += "\"";
				sText += DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss(fff)");
				sText += "\"";

				// Position and base are combined here, for example 1000000 + 204 = 1000204.
				nSourceLine += nMyCode;

				sText += ",";
				sText += nSourceLine;
				sText += ",";

				if (sCommand != null && sCommand.Length > 0)
					sText += sCommand;

				// Example entry: NG(5),"<timestamp>",1000204,Error,<message>; with a null command
				// and message the entry ends with a comma.
				if (sMessage != null && sMessage.Length > 0)
					sText = sText + "," + sMessage;

				// The file is opened in append mode and closed for every entry, so no handle stays
				// open between calls.
				using (StreamWriter writer = new StreamWriter(m_sLogFile, true))
				{
					writer.WriteLine(sText.Replace("\n", " ").Replace("\r", " "));
					// データをストリームに書く処理は実際にはバッファに書かれる
					// そのバッファがフルになってからストリームに書かれるようだ 
					// Flushでストリームに書き出す
					writer.Flush();
					// ファイルを閉じる
					writer.Close();

				}

			}
			catch
			{
				// Any write failure turns logging off for the rest of this instance's life or
				// until LogStart runs again.
				m_sLogFile = "";
			}
		}
		#endregion

	}
}
