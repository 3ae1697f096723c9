// Stand-in for BarcodeLib (not served by NuGet), written for this project's PrinterImpl: hands the
// Code 128 encoding on to ZXing.Net.
using System.Drawing;
using ZXing;
using ZXing.Common;
using ZXing.Rendering;

namespace BarcodeLib
{
    public enum TYPE
    {
        CODE128
    }

    public enum LabelPositions
    {
        BOTTOMCENTER
    }

    public enum AlignmentPositions
    {
        LEFT
    }

    public class Barcode
    {
        public bool IncludeLabel { get; set; }
        public LabelPositions LabelPosition { get; set; }
        public AlignmentPositions Alignment { get; set; }

        /// <summary>
        /// Unlike BarcodeLib, this stub ignores the type argument, LabelPosition and Alignment, and
        /// always draws Code 128 at a fixed 300 by 60.
        /// </summary>
        public Image Encode(TYPE type, string data, Color foreColor, Color backColor)
        {
            var writer = new BarcodeWriter
            {
                Format = BarcodeFormat.CODE_128,
                Options = new EncodingOptions { Width = 300, Height = 60, PureBarcode = !IncludeLabel },
                Renderer = new BitmapRenderer { Foreground = foreColor, Background = backColor }
            };
            return writer.Write(data);
        }
    }
}
