// Stand-in for the Gma.QrCodeNet library (QrCode.Net), which no registry serves here.
// Only the members that Dal.bi.Login.GetQrImage calls: the encoding is handed on to the
// QRCoder package, and the modules are drawn with System.Drawing.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using QRCoder;

namespace Gma.QrCodeNet.Encoding
{
    public enum ErrorCorrectionLevel { L, M, Q, H }

    /// <summary>Dark (true) and light modules of a code, without quiet zone.</summary>
    public class BitMatrix
    {
        readonly bool[,] modules;
        public BitMatrix(bool[,] modules) { this.modules = modules; }
        public int Width { get { return modules.GetLength(0); } }
        public bool this[int x, int y] { get { return modules[x, y]; } }
    }

    public class QrCode
    {
        public BitMatrix Matrix { get; internal set; }
    }

    public class QrEncoder
    {
        readonly ErrorCorrectionLevel level;
        public QrEncoder(ErrorCorrectionLevel level) { this.level = level; }

        public bool TryEncode(string content, out QrCode qrCode)
        {
            qrCode = new QrCode();
            try
            {
                QRCodeData data = new QRCodeGenerator().CreateQrCode(content, (QRCodeGenerator.ECCLevel)(int)level);
                // QRCoder's matrix carries a quiet zone of four modules on each side.
                int size = data.ModuleMatrix.Count - 8;
                bool[,] modules = new bool[size, size];
                for (int y = 0; y < size; y++)
                    for (int x = 0; x < size; x++)
                        modules[x, y] = data.ModuleMatrix[y + 4][x + 4];
                qrCode.Matrix = new BitMatrix(modules);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}

namespace Gma.QrCodeNet.Encoding.Windows.Render
{
    public enum QuietZoneModules { Zero = 0, Two = 2, Four = 4 }

    public class FixedCodeSize
    {
        public int QrCodeWidth { get; private set; }
        public QuietZoneModules QuietZoneModules { get; private set; }
        public FixedCodeSize(int qrCodeWidth, QuietZoneModules quietZone)
        {
            QrCodeWidth = qrCodeWidth;
            QuietZoneModules = quietZone;
        }
    }

    public class GraphicsRenderer
    {
        readonly FixedCodeSize size;
        readonly Brush dark, light;

        public GraphicsRenderer(FixedCodeSize size, Brush darkBrush, Brush lightBrush)
        {
            this.size = size;
            dark = darkBrush;
            light = lightBrush;
        }

        /// <summary>Draws the matrix at the fixed width, quiet zone included, and writes it in the given format.</summary>
        public void WriteToStream(BitMatrix matrix, ImageFormat format, Stream stream)
        {
            int quiet = (int)size.QuietZoneModules;
            int modules = matrix.Width + 2 * quiet;
            float unit = (float)size.QrCodeWidth / modules;
            using (Bitmap bitmap = new Bitmap(size.QrCodeWidth, size.QrCodeWidth))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.FillRectangle(light, 0, 0, size.QrCodeWidth, size.QrCodeWidth);
                    for (int y = 0; y < matrix.Width; y++)
                        for (int x = 0; x < matrix.Width; x++)
                            if (matrix[x, y])
                                g.FillRectangle(dark, (x + quiet) * unit, (y + quiet) * unit, unit, unit);
                }
                bitmap.Save(stream, format);
            }
            stream.Position = 0;
        }
    }
}
