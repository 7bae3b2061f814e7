/*
 * Hosts a WfrControl window inside a WPF layout and forwards report operations to it. In the
 * designer it only draws a gray placeholder. At run time the Loaded handler creates the WfrControl
 * once, using CreateType, and places its window at the control's offset inside the parent Window.
 * SizeChanged keeps that window's position and size in step with the control. Visible either
 * stores the wanted state until the window exists or passes it on at once. Dispose and the
 * finalizer release the WfrControl through DeleteObject, and every public report method calls
 * straight into m_cWfrControl, so each one needs Loaded to have created it first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;

namespace WFR2025
{
	//============================================================================================================
	/// <summary>
	/// WPFアプリケーションでWondefuleReportを表示するためのコントロール
	/// </summary>
	/// <seealso cref="WfrControl"/>
	public partial class WfrUserControl : System.Windows.Controls.UserControl, IDisposable
	{
		private const int MyCode = 3000000;

		/// <summary>
		/// Null until Loaded creates it and again after DeleteObject; CreateObject replaces any
		/// earlier instance.
		/// </summary>
		WfrControl? m_cWfrControl = null;

		/// <summary>
		/// WfrControlインスタンス作成時の作成タイプを取得/設定する
		/// </summary>
		/// <remarks>
		/// CreateType:<br/>
		/// 0:単体起動用のアプリケーションで実行される場合<br/>
		/// 1:別プロセスからの呼び出しを受け付ける処理,(Service)で実行される場合<br/>
		/// generalで生成した場合は、0:単体起動用のアプリケーションで実行される場合になります
		/// </remarks>
		public int CreateType { get; set; }

		/// <summary>
		/// Visibility requested before the window exists; CreateObject applies it after the window
		/// is created.
		/// </summary>
		bool m_bInitialVisible = true;

		//--------------------------------------------------------------------------------------------------------------
		/// <summary>
		/// WfrUserControlのインスタンスを作成する
		/// </summary>
		public WfrUserControl()
		{
			InitializeComponent();

			// Designer and run time get different handlers, so the constructor never wires
			// creation of a WfrControl in the designer.
			if (DesignerProperties.GetIsInDesignMode(this))
			{
				// デザイナへの貼り付け時
				this.SizeChanged += new SizeChangedEventHandler(WfrControl_DesignPreview);
			}
			else
			{
				// 実行時
				this.Loaded += new RoutedEventHandler(WfrControl_Loaded);
				// At run time each size change moves and resizes the hosted window to match the
				// control.
				this.SizeChanged += new SizeChangedEventHandler(WfrControl_SizeChanged);
			}
		}
		//--------------------------------------------------------------------------------------------------------------
		/// <summary>
		/// WfrUserControlのインスタンスを削除する
		/// </summary>
		~WfrUserControl()
		{
			Dispose(false);

		}
		//--------------------------------------------------------------------------------------------------------------
		/// <summary>
		/// オブジェクトを破棄するときに共通の後始末処理を行う
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			// Both Dispose and the finalizer release the WfrControl; the disposing flag is not
			// checked.
			DeleteObject();
		}
		//--------------------------------------------------------------------------------------------------------------
		/// <summary>
		/// このクラスが使用中のリソースをすべて解放する
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);

		}

		#region WPFイベント関連
		//--------------------------------------------------------------------------------------------------------------
		/// <summary>
		/// WPFイベント:貼り付け時の処理<br/>
		/// WPF自体の機能<br/>
		/// </summary>
		private void WfrControl_DesignPreview(object sender, EventArgs e)
		{
			Canvas canvas = new Canvas();
			// The placeholder takes the new size of the control on each size change and replaces
			// Content each time.
			canvas.Width = ((SizeChangedEventArgs)e).NewSize.Width;
			canvas.Height = ((SizeChangedEventArgs)e).NewSize.Height;
			canvas.Background = Brushes.LightGray;

			TextBlock textBlock1 = new TextBlock();
			textBlock1.Text = "WfrUserControl";
			textBlock1.FontSize = 16d;
			textBlock1.Foreground = Brushes.Gray;
			// Measuring with unbounded space fills DesiredSize, which the centering math below
			// needs before any layout pass has run.
			textBlock1.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

			TextBlock textBlock2 = new TextBlock();
			textBlock2.Text = "ここに帳票が表示されます";
			textBlock2.FontSize = 16d;
			textBlock2.Foreground = Brushes.Gray;
			textBlock2.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

			// The two blocks are centered as a pair: with a 400x300 canvas, both blocks 21 high
			// and textBlock1 120 wide, textBlock1 goes to left (400-120)/2 = 140, top (300-42)/2 =
			// 129, and textBlock2 goes to top 129 + 21 = 150.
			Canvas.SetLeft(textBlock1, (canvas.Width - textBlock1.DesiredSize.Width) / 2d);
			Canvas.SetTop(textBlock1, (canvas.Height - (textBlock1.DesiredSize.Height + textBlock2.DesiredSize.Height)) / 2d);
			canvas.Children.Add(textBlock1);

			Canvas.SetLeft(textBlock2, (canvas.Width - textBlock2.DesiredSize.Width) / 2d);
			Canvas.SetTop(textBlock2, (canvas.Height - (textBlock1.DesiredSize.Height + textBlock2.DesiredSize.Height)) / 2d + textBlock1.DesiredSize.Height);
			canvas.Children.Add(textBlock2);

			Content = canvas;

		}
		//--------------------------------------------------------------------------------------------------------------
		/// <summary>
		/// WPFイベント:読み込み終了時の処理<br/>
		/// WPF自体の機能<br/>
		/// </summary>
		private void WfrControl_Loaded(object sender, EventArgs e)
		{
			// A second design-mode check keeps creation out of the designer even if Loaded fires
			// there.
			if (DesignerProperties.GetIsInDesignMode(this))
				return;

			// Loaded can fire again when the control re-enters the visual tree; the null check
			// keeps the existing instance instead of creating another.
			if (m_cWfrControl == null)
				CreateObject(CreateType);
		}
		//--------------------------------------------------------------------------------------------------------------
		/// <summary>
		/// WPFイベント - フォームサイズが変更された時,フォーム移動された時の処理<br/>
		/// </summary>
		private void WfrControl_SizeChanged(object sender, EventArgs e)
		{
			Window parent = Window.GetWindow(this);
			// The control's top-left corner in parent Window coordinates; for example (10.7, 40)
			// with a 300x200 control becomes MoveWindow(10, 40, 300, 200) after truncation to int.
			System.Windows.Point point = TransformToAncestor(parent).Transform(new System.Windows.Point(0.0, 0.0));
			// Size changes before creation are ignored; CreateObject reads the current position
			// and size when it runs.
			if (m_cWfrControl != null)
				m_cWfrControl.MoveWindow((int)point.X, (int)point.Y, (int)this.ActualWidth, (int)this.ActualHeight);

		}
		#endregion

		#region WfrControlオブジェクト管理
		//============================================================================================================
		/// <summary>
		/// WfrControlのインスタンスを作成する
		/// </summary>
		/// <param name="nCreateType">作成タイプ,0:単体起動用のアプリケーションで実行される場合, 1:別プロセスからの呼び出しを受け付ける場合</param>
		/// <remarks>
		/// nCreateType:<br/>
		/// 0:単体起動用のアプリケーションで実行される場合<br/>
		/// 1:別プロセスからの呼び出しを受け付ける処理,(Service)で実行される場合
		/// </remarks>
		private bool CreateObject(int nCreateType)
		{
			Window parent = Window.GetWindow(this);
			// The position is relative to the parent Window, not the screen, and is taken before
			// the old instance is removed.
			System.Windows.Point point = TransformToAncestor(parent).Transform(new System.Windows.Point(0.0, 0.0));

			// Any earlier instance is disposed first, so at most one WfrControl belongs to this
			// control.
			DeleteObject();

			try
			{
				m_cWfrControl = new WfrControl(nCreateType);

			}
			catch
			{
				// A constructor failure leaves m_cWfrControl null, so Visible reads false and size
				// changes are ignored.
				return false;
			}

			// A zero handle from WPF_CreateWindow counts as failure, and the stored visibility is
			// then not applied.
			if (m_cWfrControl.WPF_CreateWindow(parent, (int)point.X, (int)point.Y, (int)this.ActualWidth, (int)this.ActualHeight) == IntPtr.Zero)
				return false;

			// With the instance now set, the Visible setter sends the stored value to the window
			// instead of storing it again.
			this.Visible = m_bInitialVisible;

			return true;
		}
		//============================================================================================================
		/// <summary>
		/// WfrControlのインスタンスを削除する
		/// </summary>
		private bool DeleteObject()
		{

			try
			{
				if (m_cWfrControl != null)
				{
					m_cWfrControl.Dispose();
					// Nulling the field keeps a later Dispose, or the finalizer after
					// DeleteObject, from disposing the same instance twice.
					m_cWfrControl = null;
				}
			}
			catch
			{
				// A failing Dispose is reported as false, and the field keeps its reference.
				return false;
			}
			return true;
		}
		#endregion

		#region Public method
		//============================================================================================================
		/// <summary>
		/// レポートファイルを開いて表示するメソッド
		/// </summary>
		/// <param name="sWfrFile">レポートファイル</param>
		/// <param name="sUser">ユーザー名</param>
		/// <param name="sPassword">パスワード</param>
		public int Open(string sWfrFile, string sUser = "", string sPassword = "")
		{
			// Throws NullReferenceException if called before Loaded has created m_cWfrControl or
			// after Dispose; every forwarding method below shares this rule.
			return m_cWfrControl.Open(sWfrFile, sUser, sPassword);
		}
		//============================================================================================================
		/// <summary>
		/// 空レポートを作成して表示する
		/// </summary>
		public int Create()
		{
			return m_cWfrControl.Create();
		}
		//============================================================================================================
		/// <summary>
		/// 表示中のレポートにレポートデータを追加して再描画する
		/// </summary>
		public int AddReport()
		{
			return m_cWfrControl.AddReport();
		}
		//============================================================================================================
		/// <summary>
		/// 表示中のレポートを閉じる
		/// </summary>
		public int Close()
		{
			return m_cWfrControl.Close();
		}
		//============================================================================================================
		/// <summary>
		/// 表示中のレポートのページ数を得る
		/// </summary>
		public int GetPageCount()
		{
			return m_cWfrControl.GetPageCount();
		}
		//============================================================================================================
		/// <summary>
		/// 表示中のレポートにページを追加する<br/>
		/// </summary>
		public int AddPage(int nWidth, int nHeight, string sOrient = "portrait", int nMarginLeft = 0, int nMarginTop = 0, int nMarginRight = 0, int nMarginBottom = 0)
		{
			// The default orientation "portrait" and zero margins are passed on unchanged.
			return m_cWfrControl.AddPage(nWidth, nHeight, sOrient, nMarginLeft, nMarginTop, nMarginRight, nMarginBottom);
		}
		//============================================================================================================
		/// <summary>
		/// 表示中のレポートにスタイルを追加する<br/>
		/// </summary>
		public int AddStyle(string sStyleName, string sProperty)
		{
			return m_cWfrControl.AddStyle(sStyleName, sProperty);
		}
		//============================================================================================================
		/// <summary>
		/// 表示中のレポートにオブジェクト・明細を追加する<br/>
		/// </summary>
		public int AddItem(string sItemType, int nX1, int nY1, int nX2, int nY2, string sStyleName, string sProperty, string sValue)
		{
			return m_cWfrControl.AddItem(sItemType, nX1, nY1, nX2, nY2, sStyleName, sProperty, sValue);
		}
		//============================================================================================================
		/// <summary>
		/// 表示中のレポートに明細を追加する(明細の設定のいて指定した明細の属性を、新規に作成する明細にコピーする)<br/>
		/// </summary>
		public int AddItemEx(string sItemType, int nBaseItemNo, int nX1, int nY1, int nX2, int nY2, string sStyleName, string sProperty, string sValue)
		{
			return m_cWfrControl.AddItemEx(sItemType, nBaseItemNo, nX1, nY1, nX2, nY2, sStyleName, sProperty, sValue);
		}
		//============================================================================================================
		/// <summary>
		/// 表示中のレポートにテンプレートファイルを読み込む<br/>
		/// </summary>
		public int LoadTemplate(string sFileName)
		{
			return m_cWfrControl.LoadTemplate(sFileName);
		}
		//============================================================================================================
		/// <summary>
		/// 表示中のレポートのタイトルを設定する
		/// </summary>
		public int SetTitle(string sTitle)
		{
			return m_cWfrControl.SetTitle(sTitle);
		}
		//============================================================================================================
		/// <summary>
		/// レポートのタイトルを得る
		/// </summary>
		public string GetTitle()
		{
			return m_cWfrControl.GetTitle();
		}
		//============================================================================================================
		/// <summary>
		/// 表示中のレポートのタイトルを設定する<br/>
		/// </summary>
		public int SetReportTitle(string sTitle)
		{
			return m_cWfrControl.SetReportTitle(sTitle);
		}
		//============================================================================================================
		/// <summary>
		/// レポートのオプションを設定
		/// </summary>
		public int SetOption(string sName, string sValue)
		{
			return m_cWfrControl.SetOption(sName, sValue);
		}
		//============================================================================================================
		///<summary>
		/// 印刷のオプションを設定
		///</summary>
		public int SetPrintOption(String sName, String sValue)
		{
			return m_cWfrControl.SetPrintOption(sName, sValue);
		}
		//============================================================================================================
		/// <summary>
		/// 表示中のレポートの計算変数を設定する
		/// </summary>
		public int SetVariable(string sName, string sValue)
		{
			return m_cWfrControl.SetVariable(sName, sValue);
		}
		//============================================================================================================
		/// <summary>
		/// 表示中のレポートの計算変数を取得する
		/// </summary>
		public string GetVariable(string sName)
		{
			return m_cWfrControl.GetVariable(sName);
		}
		//============================================================================================================
		/// <summary>
		/// 表示中のレポートの計算変数をtmpファイルに取得する
		/// </summary>
		public int GetVariableM(string sName, string sSaveFile)
		{
			return m_cWfrControl.GetVariableM(sName, sSaveFile);
		}
		//============================================================================================================
		/// <summary>
		/// 表示中のレポートにデータファイルを読み込む
		/// </summary>
		public int Import(string sName, int nType, string sInfo1, string sInfo2 = "", string sOption = "", string sImageFolder = "", string sWhere = "", string sOrder = "")
		{
			// Optional string arguments default to empty strings and are passed on as they are.
			return m_cWfrControl.Import(sName, nType, sInfo1, sInfo2, sOption, sImageFolder, sWhere, sOrder);
		}
		//============================================================================================================
		/// <summary>
		/// レポートをファイルに保存する
		/// </summary>
		public int Save(int nType, string sFile)
		{
			return m_cWfrControl.Save(nType, sFile);
		}
		//============================================================================================================
		/// <summary>
		/// 表示中のレポートを印刷する
		/// </summary>
		public int PrintOut(int nMode, string sPrinterName = "", string sOptions = "")
		{
			// IntPtr.Zero is always passed as the first argument, so callers of this control
			// cannot supply their own.
			return m_cWfrControl.PrintOut(IntPtr.Zero, nMode, sPrinterName, sOptions);
		}
		//============================================================================================================
		/// <summary>
		/// 印刷機能を使って、ファイルを作成する
		/// </summary>
		public int FileOut(int nMode, string sPrinterName, string sFile, string sOptions = "")
		{
			// Same fixed IntPtr.Zero first argument as PrintOut.
			return m_cWfrControl.FileOut(IntPtr.Zero, nMode, sPrinterName, sFile, sOptions);
		}
		//============================================================================================================
		/// <summary>
		/// 表示中のレポートのPDFを作成する
		/// </summary>
		public int PdfOut(string sFile, string sOptions = "")
		{
			return m_cWfrControl.PdfOut(sFile, sOptions);
		}
		//============================================================================================================
		/// <summary>
		/// 表示中のレポートの表示しているページのPDFイメージデータを得る
		/// </summary>
		public Byte[] GetPdfImage(string sOption = "")
		{
			return m_cWfrControl.GetPdfImage(sOption);
		}
		//============================================================================================================
		/// <summary>
		/// 表示中のレポートのtprFile(0)/tpfFile(上記以外)イメージデータを得る
		/// </summary>
		public Byte[] GetWfrImage(int nType= 0)
		{
			return m_cWfrControl.GetWfrImage(nType);
		}
		//============================================================================================================
		/// <summary>
		/// 表示中のレポートの指定した形式が表示しているページでBase64変換するファイルイメージデータを作成して得る
		/// </summary>
		public Byte[] GetFileImage(int nMode, string sOption = "")
		{
			return m_cWfrControl.GetFileImage(nMode, sOption);
		}
		//============================================================================================================
		/// <summary>
		/// 表示中のレポートの指定したページの画像データを得る
		/// </summary>
		public Byte[] GetPageImage(int nPage, int nImageType, int nMaxWidth, int nMaxHeight, string sOption = "")
		{
			return m_cWfrControl.GetPageImage(nPage, nImageType, nMaxWidth, nMaxHeight, sOption);
		}

		//============================================================================================================
		/// <summary>
		/// コントロールの表示状態を変更する
		/// </summary>
		public Boolean Visible
		{
			get
			{
				if (m_cWfrControl == null)
					return false;

				// Reports the hosted window's current state rather than m_bInitialVisible.
				return m_cWfrControl.IsVisible();
			}
			set
			{
				// Before creation only the wanted state is kept; CreateObject applies it later.
				if (m_cWfrControl == null)
					m_bInitialVisible = value;
				else
				{
					// false passes 0 and true passes 4 to ShowWindow.
					if (value == false)
						m_cWfrControl.ShowWindow(0);
					else
						m_cWfrControl.ShowWindow(4);

				}
			}
		}
		#endregion
	}
}
