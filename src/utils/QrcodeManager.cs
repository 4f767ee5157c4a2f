/*
 * Wraps the ZXing library to render text as a barcode bitmap and to read QR or EAN-13 codes back
 * out of bitmaps. Encoding goes through MultiFormatWriter into a ByteMatrix, which
 * ConvertByteMatrixToBitmap paints pixel by pixel. Both decoders build the same chain of luminance
 * source, hybrid binarizer and binary bitmap before calling their own reader.
 */
using System;
using System.Drawing;
using com.google.zxing;
using System.Drawing.Imaging;
using com.google.zxing.common;
using com.google.zxing.qrcode;
using com.google.zxing.oned;

namespace Zalvorio.utils
{
	public class QrcodeManager
	{
		/// <summary>
		/// Each value divides the 600-pixel base size: Min asks for 150x150, Mid for 300x300 and
		/// Max for 600x600.
		/// </summary>
		public enum QrcodeSize
		{
			Min = 4,
			Mid = 2,
			Max = 1
		}
        private const int ImageWidth = 600;
        private const int ImageHeight = 600;

        public static Bitmap Encode(string strEncodeMsg, BarcodeFormat codeFormat, QrcodeSize qrcodeSize)
        {
            Writer writer = new MultiFormatWriter();

            // The bitmap takes its size from the returned matrix's Width and Height, not from
            // these requested values.
            ByteMatrix bm = writer.encode(strEncodeMsg, codeFormat, ImageWidth / (int)qrcodeSize, ImageHeight / (int)qrcodeSize);

            return ConvertByteMatrixToBitmap(bm);
        }
        /// <summary>
        /// 解码二维码
        /// </summary>
        /// <param name="image">二维码图片</param>
        /// <returns>返回二维码解码字符串</returns>
		public static string DecodeQrCode(Bitmap image)
        {
            RGBLuminanceSource rGBLuminanceSource = new RGBLuminanceSource(image, image.Width, image.Height);
            HybridBinarizer hb = new HybridBinarizer(rGBLuminanceSource);
            BinaryBitmap bm = new BinaryBitmap(hb);
            QRCodeReader reader = new QRCodeReader();
            // decode throws when no QR code is found, so callers get an exception rather than null
            // text.
            Result result = reader.decode(bm);

            return result.Text;
        }
        /// <summary>
        /// 条形码解码，使用EAN13Reader解码
        /// </summary>
		public static string DecodeEAN13(Bitmap image)
        {
            RGBLuminanceSource rGBLuminanceSource = new RGBLuminanceSource(image, image.Width, image.Height);
            HybridBinarizer hb = new HybridBinarizer(rGBLuminanceSource);
            BinaryBitmap bm = new BinaryBitmap(hb);
            EAN13Reader reader = new EAN13Reader();
            // As with the QR reader, a bitmap with no readable EAN-13 barcode raises an exception
            // here.
            Result result = reader.decode(bm);

            return result.Text;
        }




        /// <summary>
        /// 将ZXING得到的的ByteMatrix转换为Bitmap
        /// </summary>
        private static Bitmap ConvertByteMatrixToBitmap(ByteMatrix matrix)
        {
            int w = matrix.Width;
            int h = matrix.Height;
            Bitmap img = new Bitmap(w, h, PixelFormat.Format32bppRgb);
            for (int i = 0; i < w; i++)
            {
                for (int j = 0; j < h; j++)
                {
                    // A cell equal to -1 becomes opaque white and any other value becomes opaque
                    // black. GetBytes followed by ToInt32 reinterprets the unsigned ARGB constant
                    // as the signed int that FromArgb takes.
                    int colorvalue = BitConverter.ToInt32(BitConverter.GetBytes(matrix.get_Renamed(i, j) == -1 ? 0xFFFFFFFF : 0xFF000000), 0);
                    img.SetPixel(i, j, Color.FromArgb(colorvalue));
                }
            }
            return img;
        }
    }
}
