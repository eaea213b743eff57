// Stand-in: ThoughtWorks.QRCode.Codec's QRCodeEncoder (only the members the picture classes call), handing the work to QRCoder.
using System.Drawing;
using System.IO;
using System.Text;
using QRCoder;

namespace ThoughtWorks.QRCode.Codec
{
    public class QRCodeEncoder
    {
        public enum ENCODE_MODE { ALPHA_NUMERIC, NUMERIC, BYTE }
        public enum ERROR_CORRECTION { L, M, Q, H }

        public ENCODE_MODE QRCodeEncodeMode;
        public int QRCodeScale;
        public int QRCodeVersion;
        public ERROR_CORRECTION QRCodeErrorCorrect;

        // Version 0 lets the smallest fitting version be chosen; BYTE mode writes the text's bytes in the given encoding.
        public Bitmap Encode(string content, Encoding encoding)
        {
            QRCodeData data = new QRCodeGenerator().CreateQrCode(content, (QRCodeGenerator.ECCLevel)QRCodeErrorCorrect,
                QRCodeEncodeMode == ENCODE_MODE.BYTE && encoding is UTF8Encoding, false, QRCodeGenerator.EciMode.Default, QRCodeVersion > 0 ? QRCodeVersion : -1);
            byte[] png = new PngByteQRCode(data).GetGraphic(QRCodeScale);
            using (Image img = Image.FromStream(new MemoryStream(png)))
                return new Bitmap(img);
        }
    }
}
