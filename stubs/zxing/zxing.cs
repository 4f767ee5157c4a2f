// Stand-in for the com.google.zxing library that QrcodeManager was written against: only the
// members QrcodeManager calls, each handing the real encoding and decoding on to ZXing.Net.
using System;
using System.Drawing;

namespace com.google.zxing
{
    public enum BarcodeFormat
    {
        QR_CODE = ZXing.BarcodeFormat.QR_CODE,
        EAN_13 = ZXing.BarcodeFormat.EAN_13
    }

    public interface Writer
    {
        ByteMatrix encode(string contents, BarcodeFormat format, int width, int height);
    }

    public class MultiFormatWriter : Writer
    {
        public ByteMatrix encode(string contents, BarcodeFormat format, int width, int height)
        {
            return new ByteMatrix(new ZXing.MultiFormatWriter().encode(contents, (ZXing.BarcodeFormat)format, width, height));
        }
    }

    /// <summary>The rendered code: get_Renamed(x, y) is -1 for a white module and 0 for a black one.</summary>
    public class ByteMatrix
    {
        private readonly ZXing.Common.BitMatrix bits;

        public ByteMatrix(ZXing.Common.BitMatrix bits)
        {
            this.bits = bits;
        }

        public int Width { get { return bits.Width; } }

        public int Height { get { return bits.Height; } }

        public sbyte get_Renamed(int x, int y)
        {
            return (sbyte)(bits[x, y] ? 0 : -1);
        }
    }

    public class RGBLuminanceSource : ZXing.BitmapLuminanceSource
    {
        /// <summary>
        /// W and H are ignored here and the size comes from the whole bitmap, whereas the
        /// com.google.zxing class reads only the W by H area it is given.
        /// </summary>
        public RGBLuminanceSource(Bitmap d, int W, int H) : base(d)
        {
        }
    }

    public class BinaryBitmap
    {
        internal readonly ZXing.BinaryBitmap bitmap;

        public BinaryBitmap(common.HybridBinarizer binarizer)
        {
            bitmap = new ZXing.BinaryBitmap(binarizer.binarizer);
        }
    }

    public class Result
    {
        public string Text { get; private set; }

        /// <summary>Throws when the reader found no code, as the readers QrcodeManager expects do.</summary>
        internal static Result From(ZXing.Result result)
        {
            if (result == null)
                throw new Exception("No barcode was found in the image.");
            return new Result { Text = result.Text };
        }
    }
}

namespace com.google.zxing.common
{
    public class HybridBinarizer
    {
        internal readonly ZXing.Common.HybridBinarizer binarizer;

        public HybridBinarizer(ZXing.LuminanceSource source)
        {
            binarizer = new ZXing.Common.HybridBinarizer(source);
        }
    }
}

namespace com.google.zxing.qrcode
{
    public class QRCodeReader
    {
        public Result decode(BinaryBitmap image)
        {
            return Result.From(new ZXing.QrCode.QRCodeReader().decode(image.bitmap));
        }
    }
}

namespace com.google.zxing.oned
{
    public class EAN13Reader
    {
        public Result decode(BinaryBitmap image)
        {
            return Result.From(new ZXing.OneD.EAN13Reader().decode(image.bitmap));
        }
    }
}
