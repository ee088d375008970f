// SKELETON: stand-in for Dz.PDF417Net.Encoding (objects helper fills this)
namespace Dz.PDF417Net.Encoding
{
    public enum CodeEncodingMode { Auto }
    public enum ErrorCorrectionLevel { Level0 }
}
