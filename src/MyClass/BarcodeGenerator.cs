/*
 * Renders text as a barcode image of the given format and saves it as a PNG file, returning true
 * only once the save has run.
 */
using System;
using System.Drawing.Imaging;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

namespace seltalor.MyClass
{
    public class BarcodeGenerator
    {
       
        public static bool GenerateBarcode(string text, BarcodeFormat format, int width, int height, string filePath)
        {
            bool result = false;
            try
            {
                var barcodeWriter = new BarcodeWriter
                {
                    Format = format
                };

                // QR-style options apply whatever the format: each side shrinks by 3 pixels
                // (200x100 requested gives 197x97), with a 1-module margin and no human-readable
                // text.
                barcodeWriter.Options = new QrCodeEncodingOptions
                {
                    Width = width-3,
                    Height = height-3,
                    Margin = 1,
                    PureBarcode = true,
                    ErrorCorrection = ZXing.QrCode.Internal.ErrorCorrectionLevel.H
                };

                using (var bitmap = barcodeWriter.Write(text))
                {
                    bitmap.Save(filePath, ImageFormat.Png);
                    result = true;
                }
            }
            catch (Exception ex)
            {
                // Errors appear in a message box and the method returns false instead of throwing.
                System.Windows.MessageBox.Show(ex.Message);
            }
            return result;
        }

    }
}
