/*
 * Encodes a string as a QR code and writes it to disk as SVG markup, black on white and sized by
 * the constructor's width and height. SaveSvg returns false instead of throwing: empty input is
 * rejected at once, and any exception is printed to the console.
 */
using System;
using System.IO;
using System.Drawing;

using QRCoder;

namespace PelteLix
{
    public class QRCodeExporter
    {
        private int CanvasWidthPixels;
        private int CanvasHeightPixels;

        public QRCodeExporter(int width, int height)
        {
            CanvasWidthPixels = width;
            CanvasHeightPixels = height;
        }

        public bool SaveSvg(string content, string filePath)
        {
            if (string.IsNullOrEmpty(content) || string.IsNullOrEmpty(filePath))
            {
                return false;
            }

            try
            {
                using (QRCodeGenerator qrGenerator = new QRCodeGenerator())
                {
                    // Error correction level Q lets a scanner recover roughly a quarter of damaged
                    // codewords, at the cost of a denser code.
                    QRCodeData qrCodeData = qrGenerator.CreateQrCode(content, QRCodeGenerator.ECCLevel.Q);
                    using (SvgQRCode svgQRCode = new SvgQRCode(qrCodeData))
                    {
                        // ViewBox sizing lets the SVG scale to its container, and the true flag
                        // draws the quiet-zone border.
                        string svgCode = svgQRCode.GetGraphic(new Size(CanvasWidthPixels, CanvasHeightPixels), "#000000", "#FFFFFF", true, SvgQRCode.SizingMode.ViewBoxAttribute);
                        // Removes a white background rect only when the markup matches this text
                        // exactly, including the 2000 by 2000 size; otherwise the string is
                        // unchanged.
                        svgCode = svgCode.Replace("<rect x=\"0\" y=\"0\" width=\"2000\" height=\"2000\" fill=\"#FFFFFF\" />", "");
                        File.WriteAllText(filePath, svgCode);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error generating QR code SVG: " + ex.Message);
                return false;
            }
        }
    }
}
