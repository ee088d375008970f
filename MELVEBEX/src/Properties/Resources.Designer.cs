namespace MELVEBEX.Properties
{
    /// <summary>
    /// Strongly-typed access to Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("MELVEBEX.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        private static string Get(string name)
        {
            return ResourceManager.GetString(name, Culture);
        }

        internal static string ApplicationTitle => Get("ApplicationTitle");
        internal static string Untitled => Get("Untitled");
        internal static string URL => Get("URL");
        internal static string Text => Get("Text");
        internal static string OpenLabelTitle => Get("OpenLabelTitle");
        internal static string SaveAsTitle => Get("SaveAsTitle");
        internal static string MelvebexFileFilter => Get("MelvebexFileFilter");
        internal static string SelectImageFileTitle => Get("SelectImageFileTitle");
        internal static string ImageFileFilter => Get("ImageFileFilter");
        internal static string SelectExcelTitle => Get("SelectExcelTitle");
        internal static string ExcelFileFilter => Get("ExcelFileFilter");
        internal static string SelectAccessTitle => Get("SelectAccessTitle");
        internal static string AccessFileFilter => Get("AccessFileFilter");
        internal static string SelectTextTitle => Get("SelectTextTitle");
        internal static string TextFileFilter => Get("TextFileFilter");
        internal static string SelectXmlTitle => Get("SelectXmlTitle");
        internal static string XmlFileFilter => Get("XmlFileFilter");
        internal static string LoadFileParseError => Get("LoadFileParseError");
        internal static string LoadFileUnknownError => Get("LoadFileUnknownError");
        internal static string SaveFileUnknownError => Get("SaveFileUnknownError");
        internal static string QuerySaveFile => Get("QuerySaveFile");
        internal static string PrintUnknownError => Get("PrintUnknownError");
        internal static string CreatePrinterFailed => Get("CreatePrinterFailed");
        internal static string NeedPrinter => Get("NeedPrinter");
        internal static string ItemPropertyTitleFormat => Get("ItemPropertyTitleFormat");
        internal static string LabelWidthWrong => Get("LabelWidthWrong");
        internal static string LabelHeightWrong => Get("LabelHeightWrong");
        internal static string SyncPaperLibraryFailed => Get("SyncPaperLibraryFailed");
        internal static string OpenFileNotFound => Get("OpenFileNotFound");
        internal static string OpenFileFailed => Get("OpenFileFailed");
        internal static string DatabaseNoTable => Get("DatabaseNoTable");
        internal static string DatabaseNeedTable => Get("DatabaseNeedTable");
        internal static string DatabaseTableNoData => Get("DatabaseTableNoData");
        internal static string FontSize_54pt => Get("FontSize_54pt");
        internal static string FontSize_42pt => Get("FontSize_42pt");
        internal static string FontSize_36pt => Get("FontSize_36pt");
        internal static string FontSize_26pt => Get("FontSize_26pt");
        internal static string FontSize_24pt => Get("FontSize_24pt");
        internal static string FontSize_22pt => Get("FontSize_22pt");
        internal static string FontSize_18pt => Get("FontSize_18pt");
        internal static string FontSize_16pt => Get("FontSize_16pt");
        internal static string FontSize_15pt => Get("FontSize_15pt");
        internal static string FontSize_14pt => Get("FontSize_14pt");
        internal static string FontSize_12pt => Get("FontSize_12pt");
        internal static string FontSize_10_5pt => Get("FontSize_10_5pt");
        internal static string FontSize_9pt => Get("FontSize_9pt");
        internal static string FontSize_7_5pt => Get("FontSize_7_5pt");
        internal static string FontSize_6_5pt => Get("FontSize_6_5pt");
        internal static string FontSize_5_5pt => Get("FontSize_5_5pt");
        internal static string FontSize_5pt => Get("FontSize_5pt");
        internal static string Barcode1D => Get("Barcode1D");
        internal static string Barcode2D => Get("Barcode2D");
        internal static string PDF417 => Get("PDF417");
        internal static string Image => Get("Image");
        internal static string Line => Get("Line");
        internal static string Rectangle => Get("Rectangle");
    }
}
