/*
 * The program's QR code object: the text from its data, encoded by the Gma.QrCodeNet encoder at
 * the chosen error correction level, drawn with the chosen quiet zone.
 */
using System.ComponentModel;
using System.Windows;
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;

namespace MELVEBEX.Objects
{
	public class Barcode2DQrCode : Barcode2DControl
	{
		/// <summary>
		/// One descriptor is shared by every QR code object and supplies the name and icon shown
		/// for the type.
		/// </summary>
		private static ItemTypeDesc _itemTypeDesc = new ItemTypeDesc() { TypeName = Properties.Resources.Barcode2D, IconFile = @"Images\ObjectBarcode2D.png" };
		public override ItemTypeDesc ItemTypeDesc
		{
			get { return Barcode2DQrCode._itemTypeDesc; }
		}

		public override UcPropertyPage CreatePropertyPage()
		{
			return new UcPropQrCode(this);
		}

		/// <summary>
		/// The quiet zone only changes the drawing, so it rebuilds the visual cache alone.
		/// </summary>
		public static readonly DependencyProperty QuietZoneModuleProperty = DependencyProperty.Register("QuietZoneModule", typeof(QuietZoneModules), typeof(Barcode2DQrCode), new UIPropertyMetadata(QuietZoneModules.Four, OnVisualValueChanged));

		/// <summary>
		/// Unlike the quiet zone, a change of level goes through OnBarcodeValueChanged, because the
		/// level changes which modules get encoded and not just how they are drawn.
		/// </summary>
		public static readonly DependencyProperty ErrorCorrectLevelProperty = DependencyProperty.Register("ErrorCorrectLevel", typeof(ErrorCorrectionLevel), typeof(Barcode2DQrCode), new UIPropertyMetadata(ErrorCorrectionLevel.M, OnBarcodeValueChanged));

		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always), Category("Barcode Visual"), Description("静区宽度（模块数）。")]
		public QuietZoneModules QuietZoneModule
		{
			get { return (QuietZoneModules)GetValue(QuietZoneModuleProperty); }
			set { SetValue(QuietZoneModuleProperty, value); }
		}

		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always), Category("Barcode Param"), Description("纠错级别。")]
		public ErrorCorrectionLevel ErrorCorrectLevel
		{
			get { return (ErrorCorrectionLevel)GetValue(ErrorCorrectLevelProperty); }
			set { SetValue(ErrorCorrectLevelProperty, value); }
		}

		protected override int QuietZone
		{
			// The enum's numeric value is used directly as the number of blank modules drawn
			// around the symbol.
			get { return (int)QuietZoneModule; }
		}

		/// <summary>
		/// 0.5 mm.
		/// </summary>
		protected override double PreferModuleSize
		{
			// 0.5 mm in 1/96-inch units: 0.5 * 96 / 25.4 ≈ 1.89.
			get { return 0.5 * 96 / 25.4; }
		}

		protected override bool Encode(string text, out bool[,] modules)
		{
			// The out parameter has to be assigned before the early return, so a failed encode
			// hands back null.
			modules = null;
			QrCode qrCode;
			if (!new QrEncoder(ErrorCorrectLevel).TryEncode(text, out qrCode))
				return false;

			// A QR matrix is square, so its one width serves as both dimensions of the array.
			int width = qrCode.Matrix.Width;
			modules = new bool[width, width];
			// Each cell is copied to the same [x, y] position, so the array is indexed column
			// first, as the matrix is.
			for (int y = 0; y < width; y++)
				for (int x = 0; x < width; x++)
					modules[x, y] = qrCode.Matrix[x, y];
			return true;
		}
	}
}
