/*
 * The program's PDF417 object: the text from its data, encoded by the PDF417 encoder in the
 * chosen mode and error correction level, with the two-module quiet zone PDF417 asks for.
 */
using System.ComponentModel;
using System.Windows;
using Dz.PDF417Net.Encoding;

namespace MELVEBEX.Objects
{
	public class Barcode2DPDF417 : Barcode2DControl
	{
		private static ItemTypeDesc _itemTypeDesc = new ItemTypeDesc() { TypeName = Properties.Resources.PDF417, IconFile = @"Images\ObjectPDF417.png" };
		public override ItemTypeDesc ItemTypeDesc
		{
			get { return Barcode2DPDF417._itemTypeDesc; }
		}

		public override UcPropertyPage CreatePropertyPage()
		{
			return new UcPropPDF417(this);
		}

		public static readonly DependencyProperty CodeEncodeModeProperty = DependencyProperty.Register("CodeEncodeMode", typeof(CodeEncodingMode), typeof(Barcode2DPDF417), new UIPropertyMetadata(CodeEncodingMode.Auto, OnBarcodeValueChanged));

		public static readonly DependencyProperty ErrorCorrectLevelProperty = DependencyProperty.Register("ErrorCorrectLevel", typeof(ErrorCorrectionLevel), typeof(Barcode2DPDF417), new UIPropertyMetadata(ErrorCorrectionLevel.Level2, OnBarcodeValueChanged));

		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always), Category("Barcode Param"), Description("编码模式。")]
		public CodeEncodingMode CodeEncodeMode
		{
			get { return (CodeEncodingMode)GetValue(CodeEncodeModeProperty); }
			set { SetValue(CodeEncodeModeProperty, value); }
		}

		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always), Category("Barcode Param"), Description("纠错级别。")]
		public ErrorCorrectionLevel ErrorCorrectLevel
		{
			get { return (ErrorCorrectionLevel)GetValue(ErrorCorrectLevelProperty); }
			set { SetValue(ErrorCorrectLevelProperty, value); }
		}

		protected override int QuietZone
		{
			get { return 2; }
		}

		/// <summary>
		/// 0.25 mm; each row of codewords is four modules high.
		/// </summary>
		protected override double PreferModuleSize
		{
			get { return 0.25 * 96 / 25.4; }
		}

		protected override bool Encode(string text, out bool[,] modules)
		{
			return new PDF417Encoder(CodeEncodeMode, ErrorCorrectLevel).TryEncode(text, out modules);
		}
	}
}
