/*
 * Turns text into QR code images. GetImage encodes the text at error-correction level L, renders
 * it as PNG bytes and loads them into a frozen WPF BitmapImage. Before the image finishes loading,
 * GetImage passes the same PNG stream to GenerateImage, which writes a JPEG copy to the TEMP
 * directory. getMemoryStreamToImage works on its own: it decodes a string's encoded bytes as a
 * System.Drawing image.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using QRCoder;

using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;


namespace Commonlib
{
    public class QcodeCreate
    {
        public enum ImageFormat
        {
            JPG,
            BMP,
            PNG,
            GIF,
            TIF
        }




        /// <summary>
        /// 生成QR碼圖片
        /// </summary>
        /// <param name="txt">要編碼的字串</param>
        /// <returns>BitmapImage</returns>
        public static BitmapImage GetImage(string txt)
        {
            try
            {
                string tempLevel = "L";
                // With tempLevel set to "L" this picks ECCLevel.L; "M" and "Q" map to their own
                // levels and any other value falls through to H.
                QRCodeGenerator.ECCLevel Level = tempLevel == "L" ? QRCodeGenerator.ECCLevel.L : tempLevel == "M" ? QRCodeGenerator.ECCLevel.M : tempLevel == "Q" ? QRCodeGenerator.ECCLevel.Q : QRCodeGenerator.ECCLevel.H;

                using (var qrGenerator = new QRCodeGenerator())

                using (var qrCodeData = qrGenerator.CreateQrCode(txt, Level))

                {
                    BitmapImage Image = new BitmapImage();
                    
                    using (PngByteQRCode qrCode = new PngByteQRCode(qrCodeData)) 

                    {
                        // Each QR module is drawn 20 pixels wide, with dark modules black (three
                        // zero RGB bytes) and light modules white.
                        var qrCodeAsBitmapByteArr = qrCode.GetGraphic(20,new byte[3], new byte[] { 255, 255, 255 });
                        Image.BeginInit();
                        Image.StreamSource = new MemoryStream(qrCodeAsBitmapByteArr);
                        GenerateImage(Image.StreamSource);
                        // The copy reads the stream, so the image is loaded from its start again.
                        Image.StreamSource.Position = 0;
                        Image.EndInit();
                        Image.Freeze();//建議使用前呼叫 Freeze() 方法讓BitmapImage不被修改
                        return Image;
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, including a failure to write the JPEG copy, gives the caller null
                // instead of an exception.
                return null;
            }

        }

        /// <summary>
        ///取得產生QRcode圖片(檔案)
        /// </summary>
        /// <param name="txt"></param>
        /// <returns></returns>
        public static BitmapImage GetImageFromFile(string txt)
        {
            // The returned image comes from the in-memory PNG, so the JPEG file is only a side
            // effect of GetImage.
            return GetImage(txt);

        }

        /// <summary>
        /// Decodes the image in destStream, re-encodes it as JPEG and writes it to Qcode.jpg under
        /// the TEMP directory, replacing any earlier file; callers rewind the stream afterwards, as
        /// GetImage does, before reading it again.
        /// </summary>
        public static void GenerateImage(Stream destStream)

        {

            JpegBitmapEncoder jpegEncoder = new JpegBitmapEncoder();
            jpegEncoder.Frames.Add(BitmapFrame.Create(destStream));


            //----讀取temp目錄    
            string tempDir = Environment.GetEnvironmentVariable("TEMP");
            string tempFileName = tempDir + "\\Qcode.jpg";

            // FileMode.OpenOrCreate does not truncate, so deleting the file first stops a longer
            // earlier file from leaving stale bytes after the new JPEG.
            if (System.IO.File.Exists(tempFileName))
            {
                System.IO.File.Delete(tempFileName);
            }
            if (!System.IO.File.Exists(tempFileName))
            {
                using (var fileStream = new System.IO.FileStream(tempFileName, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite))
                {
                    jpegEncoder.Save(fileStream);
                }
            }
        }


        /// <summary>
        /// 記憶體影像物件
        /// </summary>
        /// <param name="strmemo">條碼數值</param>        
        /// <param name="enc">編碼模式</param>
        /// <returns>Image 影像物件</returns>
        public static System.Drawing.Image getMemoryStreamToImage(string strmemo,System.Text.Encoding enc)
        {
            

            if (strmemo == string.Empty)
            {
                return null;
            }
            else
            {
                // The string's bytes under enc must themselves be a valid image format, or
                // FromStream throws; the stream stays undisposed because GDI+ needs it for the
                // image's lifetime.
                byte[] buffer = enc.GetBytes(strmemo);
                MemoryStream ms = new MemoryStream(buffer);  //建記憶體影像物件
                System.Drawing.Image myImage = System.Drawing.Image.FromStream(ms);  //取得記憶體影像物件
                return myImage;
            }
        }
    }

    
}
