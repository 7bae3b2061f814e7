/*
 * Groups integer codes into static classes of constants, each class holding one set of values; the
 * sets overlap only where shown, as when the file type codes match the base preview modes.
 */
namespace WFR2025
{
    // IT is an identifier for input type of ado.net connections.
    public static class IT
    {
        public const int CSV = 0;
        public const int ADO = 1;
        public const int MDB = 2;
        public const int STR = 4;
        public const int FILELIST = 5;
        public const int ACE16 = 12;
        /// <summary>
        /// The encoding-specific CSV codes sit at 101 to 104, apart from the plain CSV code 0.
        /// </summary>
        public const int CSV_ASCII = 101;
        public const int CSV_EUC = 102;
        public const int CSV_UTF8 = 103;
        public const int CSV_UTF16 = 104;

        public const int CUSTOM1 = 1001;
    }

    public static class ST
    {
        public const int WFI = 0;
        public const int WFR = 2;
        public const int WFI4 = 4;
    }

    public static class CT
    {
        public const int CLIENT = 0;
        public const int SERVER = 1;
    }

    /// <summary>
    /// PM プレビューのモードを定義する静的クラス
    /// </summary>
    public static class PM
    {
        public const int NORMAL = 0;
        public const int PDF = 10;
        public const int FILE = 20;
        public const int FORM = 40;
        public const int TIFF = 80;
        public const int IMAGE = 90;

        /// <summary>
        /// Each DLG_ value is its base mode plus one, e.g. PDF 10 gives DLG_PDF 11.
        /// </summary>
        public const int DLG_NORMAL = 1;
        public const int DLG_PDF = 11;
        public const int DLG_FILE = 21;
        public const int DLG_FORM = 41;
        public const int DLG_TIFF = 81;
        public const int DLG_IMAGE = 91;

        public const int DLG_AUTO = 991;
        /// <summary>
        /// Each DLG4_ value is its base mode plus four, e.g. TIFF 80 gives DLG4_TIFF 84, and
        /// DLG4_AUTO 994 sits three above DLG_AUTO 991.
        /// </summary>
        public const int DLG4_NORMAL = 4;
        public const int DLG4_PDF = 14;
        public const int DLG4_FILE = 24;
        public const int DLG4_FORM = 44;
        public const int DLG4_TIFF = 84;
        public const int DLG4_IMAGE = 94;

        public const int DLG4_AUTO = 994;
    }

    /// <summary>
    /// FILETYPEファイルのタイプを定義するクラス
    /// </summary>
    public static class FILETYPE
    {
        /// <summary>
        /// These equal PM.PDF and PM.TIFF, so a file type code compares equal to its base preview
        /// mode.
        /// </summary>
        public const int PDF = 10;
        public const int TIFF = 80;
    }

    /// <summary>
    /// IMAGETYPE画像のタイプを定義するクラス
    /// </summary>
    public static class IMAGETYPE
    {
        /// <summary>
        /// Numbered from zero on their own, so TIFF is 2 here but 80 in FILETYPE and PM.
        /// </summary>
        public const int PNG = 0;
        public const int JPEG = 1;
        public const int TIFF = 2;
    }
}
