/*
 * A paper file (Paper\<name>.kpp, downloaded from the paper server as <name>.bin). Layout, all
 * numbers little-endian:
 *   offset  size  field
 *    0      4     paperWidth   int32, 0.01 mm
 *    4      4     paperHeight  int32, 0.01 mm
 *    8      4     gapMargin    int32, 0.01 mm
 *   12      1     paperFlags   PaperFlags bits (gap type | direction)
 *   13      1     thickAdjust  0-19, 255 = printer default
 *   14      1     speedAdjust  0-4, 255 = printer default
 *   15      1     n            length of imageFileExt; 0 = no image
 *   16      n     imageFileExt ASCII, without the dot (e.g. "png")
 *   16+n    ...   the background image file's bytes, to the end of the file
 */
using System;
using System.IO;
using System.Text;

namespace Milelix.PaperLibrary {
	/// <summary>纸张信息文件</summary>
	public static class EepromFile {
		/// <summary>纸张信息</summary>
		public struct PaperInfo {
			public int paperWidth;
			public int paperHeight;
			public int gapMargin;
			public byte paperFlags;
			public byte thickAdjust;
			public byte speedAdjust;
			public string imageFileExt;

			/// <summary>文件中的长度转换为毫米</summary>
			public double GetLength(int raw) { return raw / 100.0; }
		}

		/// <summary>读取纸张信息</summary>
		public static bool LoadPaperInfo(string file, ref PaperInfo info) {
			try {
				using (var reader = new BinaryReader(File.OpenRead(file))) {
					return ReadPaperInfo(reader, ref info);
				}
			}
			catch (Exception) {
				return false;
			}
		}

		/// <summary>把纸张的背景图像写入目标文件</summary>
		public static bool LoadPaperImage(string file, string destFile) {
			try {
				using (var reader = new BinaryReader(File.OpenRead(file))) {
					var info = new PaperInfo();
					if (!ReadPaperInfo(reader, ref info) || string.IsNullOrEmpty(info.imageFileExt)) return false;
					using (var dest = File.Create(destFile)) {
						reader.BaseStream.CopyTo(dest);
					}
					return true;
				}
			}
			catch (Exception) {
				return false;
			}
		}

		// 读取文件头，读完后流位于图像数据处
		private static bool ReadPaperInfo(BinaryReader reader, ref PaperInfo info) {
			info.paperWidth = reader.ReadInt32();
			info.paperHeight = reader.ReadInt32();
			info.gapMargin = reader.ReadInt32();
			info.paperFlags = reader.ReadByte();
			info.thickAdjust = reader.ReadByte();
			info.speedAdjust = reader.ReadByte();
			int n = reader.ReadByte();
			byte[] ext = reader.ReadBytes(n);
			if (ext.Length != n) return false;
			info.imageFileExt = Encoding.ASCII.GetString(ext);
			return true;
		}
	}
}
