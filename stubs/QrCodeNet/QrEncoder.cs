// SKELETON: stand-in for Gma.QrCodeNet.Encoding (objects helper fills this)
namespace Gma.QrCodeNet.Encoding
{
    public enum ErrorCorrectionLevel { L, M, Q, H }
}
namespace Gma.QrCodeNet.Encoding.Windows.Render
{
    public enum QuietZoneModules { Zero = 0, Two = 2, Four = 4 }
}
