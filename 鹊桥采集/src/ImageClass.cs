/*
 * Builds promotional images by writing product text and prices onto a template under config,
 * adding a QR code rendered from a given string, pasting a product photo, and returning the path
 * of the finished file. Each of the four merge methods runs the same chain. A LetterWatermark*
 * method writes a text copy of the template. QrcodePicCreateErWeiMa saves a 100x100 QR bitmap
 * beside it. ImageWatermark pastes images at offsets that GetLocation picks by key. Every step
 * reads the file the step before it wrote, so the order is fixed. Intermediates get time-plus-GUID
 * names and are deleted once the final image is copied into qianyuweixinimg at the root of the
 * application's drive.
 */
using System;
using System.Collections;
using System.Text;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ThoughtWorks.QRCode.Codec;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;


namespace 鹊桥采集
{
    /// <summary>
    /// The only state is the four template paths below. Every method opens, writes and disposes its
    /// own images, so instances share nothing else between calls.
    /// </summary>
    public class ImageClass
    {
        /// <summary>
        /// Frees the GDI bitmap handle that GetHbitmap creates in FillWhiteSpace; the handle is not
        /// released by disposing any .NET image.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        //微信小介绍图
        public string ErWeiMaImageUrlSmallIntro = Application.StartupPath + "/config/erweimasmallimageintro.jpg";
        //微信长介绍图
        public string ErWeiMaImageUrlLongIntro = Application.StartupPath + "/config/erweimalongimageintro.jpg";
        //微信长无介绍图
        public string ErWeiMaImageUrlLong = Application.StartupPath + "/config/erweimalongimage.jpg";
        //微信小无介绍图
        public string ErWeiMaImageUrlSmall = Application.StartupPath + "/config/erweimasmallimage.jpg";
        /// <summary>
        /// Fits SourceImage inside a TargetWidth x TargetHeight box, keeping its aspect ratio and
        /// never enlarging it, and centres it on a transparent canvas of exactly that size. On
        /// success it disposes SourceImage, so the caller must not touch that object again and the
        /// file it was loaded from is unlocked. On any exception it returns SourceImage itself.
        /// </summary>
        public System.Drawing.Image ZoomPicture(System.Drawing.Image SourceImage, int TargetWidth, int TargetHeight)
        {
            try
            {
                int ImageDisplayWidth = 0;
                int ImageDisplayHeight = 0;
                int ori_w = SourceImage.Width;
                int ori_h = SourceImage.Height;

                // Scaling happens only when one side is larger than the box. A smaller image keeps
                // its own size and is just centred.
                if (ori_h > TargetHeight || ori_w > TargetWidth)
                {
                    // Cross-multiplying compares the two aspect ratios without a division.
                    // Example: a 940x620 source in a 470x620 box gives 940*620 > 620*470, so width
                    // is the limit: 470 wide and 470*620/940 = 310 high.
                    if (ori_w * TargetHeight > ori_h * TargetWidth)
                    {
                        ImageDisplayWidth = TargetWidth;
                        // Integer division truncates, so the scaled side can be one pixel short of
                        // the exact ratio.
                        ImageDisplayHeight = (TargetWidth * ori_h) / ori_w;
                    }
                    else
                    {
                        ImageDisplayHeight = TargetHeight;
                        ImageDisplayWidth = (ori_w * TargetHeight) / ori_h;
                    }
                }
                else
                {
                    ImageDisplayWidth = ori_w;
                    ImageDisplayHeight = ori_h;
                }

                // The canvas is always the full target size, so callers can rely on fixed result
                // dimensions whatever the source shape.
                System.Drawing.Bitmap bmPhoto = new System.Drawing.Bitmap(TargetWidth, TargetHeight);

                //设定缩小的图像的大小和品质
                Graphics grPhoto = Graphics.FromImage(bmPhoto);
                // Clearing to transparent leaves the unused margins transparent rather than black.
                grPhoto.Clear(Color.Transparent);
                grPhoto.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                grPhoto.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                grPhoto.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                // The destination rectangle is centred. For the 470x310 example in a 470x620 box
                // the top-left is (0, (620-310)/2 = 155), and the whole source is drawn into it.
                grPhoto.DrawImage(SourceImage, new System.Drawing.Rectangle((TargetWidth - ImageDisplayWidth) / 2, (TargetHeight - ImageDisplayHeight) / 2, ImageDisplayWidth, ImageDisplayHeight), 0, 0, SourceImage.Width, SourceImage.Height, System.Drawing.GraphicsUnit.Pixel);
                grPhoto.Dispose();
                System.Drawing.Imaging.EncoderParameters encoderParams = new System.Drawing.Imaging.EncoderParameters();
                long[] qualityParam = new long[1];
                qualityParam[0] = 100;
                System.Drawing.Imaging.EncoderParameter encoderParam = new System.Drawing.Imaging.EncoderParameter(
                System.Drawing.Imaging.Encoder.Quality, qualityParam);
                encoderParams.Param[0] = encoderParam;
                // Disposed only after drawing finishes, because DrawImage still reads the source.
                SourceImage.Dispose();
                return bmPhoto;
            }
            catch
            {
                // The caller gets back the same object it passed in, so a failed zoom reaches the
                // later Save unchanged.
                return SourceImage;
            }

        }

        /// <summary>
        /// 贴小介绍图和二维码图片
        /// </summary>
        /// <param name="型号"></param>
        /// <param name="初始图片位置"></param>
        /// <param name="标题"></param>
        /// <param name="原价"></param>
        /// <param name="券后价"></param>
        /// <param name="二维码"></param>
        /// <returns></returns>
        public string mergeImgIntroSmall(string type, string ChuShiTuPianPath, string title, double yuanJia, double quanHouJia, string erWeiMa)
        {
            // Writes the title, prices, type and saving onto a copy of the small-intro template.
            // Only the returned copy is changed and later deleted; the template itself is not.
            string waterRemarkPath = LetterWatermarkSmallIntro(type, ErWeiMaImageUrlSmallIntro, title, yuanJia, quanHouJia);
            // The QR string becomes a 100x100 bitmap; waterRemarkPath only decides which folder
            // the .bmp goes into.
            string erWeiMaPath = QrcodePicCreateErWeiMa(erWeiMa, waterRemarkPath);
            // Pastes the QR code 30 px in from the right and 40 px up from the bottom of the text
            // image.
            string Step1UrlBig = ImageWatermark(waterRemarkPath, erWeiMaPath, "NewBRSmallIntro");
            // Unlike the other three merge methods, the product photo is pasted at its natural
            // size without ZoomPicture, 16 px in from the right and 200 px above the bottom.
            string Step2Url = ImageWatermark(Step1UrlBig, ChuShiTuPianPath, "NewImageSmall");

            // These deletes succeed because LetterWatermarkSmallIntro, QrcodePicCreateErWeiMa and
            // ImageWatermark dispose every image they load, which releases the file locks. The
            // caller's photo at ChuShiTuPianPath is never deleted.
            File.Delete(waterRemarkPath);
            File.Delete(erWeiMaPath);
            File.Delete(Step1UrlBig);

            // Substring(0, 2) keeps the drive letter and colon of the startup path, e.g. "D:", so
            // results go to a fixed folder at that drive's root. The name is a 14-digit local
            // timestamp followed by a 32-hex-digit GUID.
            string imagePath = Application.StartupPath.Substring(0, 2) + @"/qianyuweixinimg/" + DateTime.Now.ToString("yyyyMMddHHmmss") + Guid.NewGuid().ToString("N") + ".jpg";


            // File.Copy does not overwrite, so the qianyuweixinimg folder must already exist at
            // the drive root and the name must be new. The GUID after the second keeps results
            // built within the same second apart.
            File.Copy(Step2Url, imagePath);
            // Only the copy survives; the last intermediate in the config folder is removed.
            File.Delete(Step2Url);

            return imagePath;
        }

        /// <summary>
        /// 贴长介绍图和二维码图片
        /// </summary>
        /// <param name="型号"></param>
        /// <param name="初始图片位置"></param>
        /// <param name="标题"></param>
        /// <param name="原价"></param>
        /// <param name="券后价"></param>
        /// <param name="二维码"></param>
        /// <returns></returns>
        public string mergeImgIntroLong(string type, string ChuShiTuPianPath, string title, double yuanJia, double quanHouJia, string erWeiMa)
        {
            // No try/catch here, so an exception from any step reaches the caller, and files
            // written before it stay on disk.
            string waterRemarkPath = LetterWatermarkLongIntro(type, ErWeiMaImageUrlLongIntro, title, yuanJia, quanHouJia);
            string erWeiMaPath = QrcodePicCreateErWeiMa(erWeiMa, waterRemarkPath);
            string Step1UrlBig = ImageWatermark(waterRemarkPath, erWeiMaPath, "NewBRILongIntro");

            // Image.FromFile locks the photo file. ZoomPicture disposes this image on success,
            // which releases the lock.
            Image image = Image.FromFile(ChuShiTuPianPath);
            // The photo is fitted into a 470x620 box before pasting, so its pasted size is fixed
            // whatever the source dimensions.
            Image image2 = ZoomPicture(image, 470, 620);
            // The scaled photo is staged in the output folder, not beside the template.
            string Step2UrlPath = Application.StartupPath.Substring(0, 2) + @"/qianyuweixinimg/" + DateTime.Now.ToString("yyyyMMddHHmmss") + Guid.NewGuid().ToString("N") + ".jpg";
            // Save without a format argument takes the encoder from the image's own raw format,
            // not from the .jpg in the name.
            image2.Save(Step2UrlPath);
            image2.Dispose();
            // "NewImageLong" puts the left edge at canvas width minus 450, because 470 - 20 = 450.
            // The right 20 px of the 470-wide photo therefore fall outside the canvas and are
            // clipped. The top sits 171 px plus the photo height above the bottom.
            string Step2Url = ImageWatermark(Step1UrlBig, Step2UrlPath, "NewImageLong");

            File.Delete(waterRemarkPath);
            File.Delete(erWeiMaPath);
            File.Delete(Step1UrlBig);
            // Step2UrlPath and the final imagePath share the folder but not the name, since each
            // carries its own GUID, so this temporary file never replaces an earlier result.
            File.Delete(Step2UrlPath);

            // A second GUID makes this name differ from Step2UrlPath even within the same second.
            string imagePath = Application.StartupPath.Substring(0, 2) + @"/qianyuweixinimg/" + DateTime.Now.ToString("yyyyMMddHHmmss") + Guid.NewGuid().ToString("N") + ".jpg";


            // Step2Url sits in the config folder, because ImageWatermark writes beside its first
            // argument (Step1UrlBig), so this copy moves the result to the output folder.
            File.Copy(Step2Url, imagePath);
            File.Delete(Step2Url);

            return imagePath;
        }

        /// <summary>
        /// 贴长无介绍图和二维码图片
        /// </summary>
        /// <param name="型号"></param>
        /// <param name="初始图片位置"></param>
        /// <param name="标题"></param>
        /// <param name="原价"></param>
        /// <param name="券后价"></param>
        /// <param name="二维码"></param>
        /// <returns></returns>
        public string mergeImgNoIntroLong(string type, string ChuShiTuPianPath, string title, double yuanJia, double quanHouJia, string erWeiMa,out string errMsg)
        {
            // Any failure is caught. errMsg then carries the exception message, and the caller
            // gets the untouched photo path back in place of a composite.
            try
            {
                // Uses the long no-intro template and its own fixed text layout.
                string waterRemarkPath = LetterWatermarkLongNoIntro(type, ErWeiMaImageUrlLong, title, yuanJia, quanHouJia);
                string erWeiMaPath = QrcodePicCreateErWeiMa(erWeiMa, waterRemarkPath);
                // "BRNoIntroSmall" places the QR code at x = 69, with its bottom edge 46 px above
                // the template's bottom.
                string Step1UrlBig = ImageWatermark(waterRemarkPath, erWeiMaPath, "BRNoIntroSmall");

                // Locked until ZoomPicture disposes it.
                Image image = Image.FromFile(ChuShiTuPianPath);

                // Same 470x620 box as the long intro variant.
                Image image2 = ZoomPicture(image, 470, 620);

                string Step2UrlPath = Application.StartupPath.Substring(0, 2) + @"/qianyuweixinimg/" + DateTime.Now.ToString("yyyyMMddHHmmss") + Guid.NewGuid().ToString("N") + ".jpg";

                image2.Save(Step2UrlPath);
                image2.Dispose();

                // Same paste offsets as mergeImgIntroLong, so the photo's right 20 px are clipped
                // there too.
                string Step2Url = ImageWatermark(Step1UrlBig, Step2UrlPath, "NewImageLong");
                // Set before the cleanup, so if a delete or the copy below throws, the catch
                // replaces it with that exception's message.
                errMsg = "";
                File.Delete(waterRemarkPath);
                File.Delete(erWeiMaPath);
                File.Delete(Step1UrlBig);
                // This temporary file and imagePath carry different GUIDs, so neither can replace
                // an earlier result in the same second.
                File.Delete(Step2UrlPath);

                string imagePath = Application.StartupPath.Substring(0, 2) + @"/qianyuweixinimg/" + DateTime.Now.ToString("yyyyMMddHHmmss") + Guid.NewGuid().ToString("N") + ".jpg";


                // File.Copy needs qianyuweixinimg to exist already at the drive root, or the catch
                // reports the error.
                File.Copy(Step2Url, imagePath);
                File.Delete(Step2Url);

                return imagePath;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message.ToString();
                // The caller can tell failure by a non-empty errMsg or by getting its own input
                // path back.
                return ChuShiTuPianPath;
            }
        }

        /// <summary>
        /// 贴小无介绍图和二维码图片
        /// </summary>
        /// <param name="yuanJia"></param>
        /// <param name="quanHouJia"></param>
        /// <param name="erWeiMa"></param>
        /// <returns></returns>
        public string mergeImgNoIntroSmall(string type, string ChuShiTuPianPath, string title, double yuanJia, double quanHouJia, string erWeiMa, out string errMsg)
        {
            try
            {
                // Draws at fixed coordinates measured from the template's top-left, so this
                // template's size must match those coordinates.
                string waterRemarkPath = LetterWatermarkNoIntroSmall(type, ErWeiMaImageUrlSmall, title, yuanJia, quanHouJia);
                string erWeiMaPath = QrcodePicCreateErWeiMa(erWeiMa, waterRemarkPath);
                // Uses the same QR placement as the long no-intro variant.
                string Step1UrlBig = ImageWatermark(waterRemarkPath, erWeiMaPath, "BRNoIntroSmall");

                Image image = Image.FromFile(ChuShiTuPianPath);

                // The box is shorter (470x460) than the 620-high box of the long variants,
                // matching the smaller template.
                Image image2 = ZoomPicture(image, 470, 460);

                string Step2UrlPath = Application.StartupPath.Substring(0, 2) + @"/qianyuweixinimg/" + DateTime.Now.ToString("yyyyMMddHHmmss") + Guid.NewGuid().ToString("N") + ".jpg";

                image2.Save(Step2UrlPath);
                image2.Dispose();

                // "NewImageInfoNoIntroLong" puts the left edge at width minus 453, clipping the
                // right 17 px of the 470-wide photo, and the top 150 px plus photo height above
                // the bottom.
                string Step2Url = ImageWatermark(Step1UrlBig, Step2UrlPath, "NewImageInfoNoIntroLong");
                errMsg = "";
                File.Delete(waterRemarkPath);
                File.Delete(erWeiMaPath);
                File.Delete(Step1UrlBig);
                // This temporary file and imagePath carry different GUIDs, so neither can replace
                // an earlier result in the same second.
                File.Delete(Step2UrlPath);

                string imagePath = Application.StartupPath.Substring(0, 2) + @"/qianyuweixinimg/" + DateTime.Now.ToString("yyyyMMddHHmmss") + Guid.NewGuid().ToString("N") + ".jpg";


                File.Copy(Step2Url, imagePath);
                File.Delete(Step2Url);

                return imagePath;
            }
            catch (Exception ex)
            {
                // Same failure contract as mergeImgNoIntroLong.
                errMsg = ex.Message.ToString();
                return ChuShiTuPianPath;
            }
        }

        /// <summary>
        /// 图片上贴图片
        /// </summary>
        /// <param name="path"></param>
        /// <param name="waterpath"></param>
        /// <param name="location"></param>
        public string ImageWatermark(string path, string waterpath, string location)
        {
            // The extension test is case-sensitive, so ".JPG" or ".PNG" skips all work and the
            // method returns an empty string.
            string extion = Path.GetExtension(path);
            string returnUrl = string.Empty;
            if (extion == ".jpg" || extion == ".bmp" || extion == ".jpeg" || extion == ".png")
            {

                DateTime dt = System.DateTime.Now;
                // The date parts are not zero-padded, so 9:05:03.007 contributes "9537". Names
                // therefore vary in length; the GUID appended keeps every name distinct.
                string time = dt.Year.ToString() + dt.Month.ToString() + dt.Day.ToString() + dt.Hour.ToString() + dt.Minute.ToString() + dt.Second.ToString() + dt.Millisecond.ToString() + Guid.NewGuid().ToString("N");

                // Both files stay locked until their images are disposed below. Callers'
                // File.Delete on these paths depends on that.
                Image image = Image.FromFile(path);
                Image waterimg = Image.FromFile(waterpath);
                Graphics g = Graphics.FromImage(image);

                // The list holds the boxed int x and y; ToString and int.Parse turn them back into
                // numbers.
                ArrayList list = GetLocation(location, image, waterimg);

                // The overlay is drawn at its own width and height with no scaling. Any part
                // beyond the base image's edges is clipped.
                g.DrawImage(waterimg, new Rectangle(int.Parse(list[0].ToString()), int.Parse(list[1].ToString()), waterimg.Width, waterimg.Height));
                waterimg.Dispose(); waterimg = null;
                g.Dispose(); g = null;
                // The output keeps the base image's extension and folder, so successive calls on
                // config templates write into config.
                returnUrl = Path.GetDirectoryName(path) + "/" + time + extion;

                MemoryStream stream = new MemoryStream();
                // The result is encoded as PNG whatever extension returnUrl carries. The round
                // trip through the stream yields an image independent of the file still open at
                // path.
                image.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                Image image1 = Image.FromStream(stream);
                image1.Save(returnUrl, ImageFormat.Png);

                // Disposing here releases the lock on path.
                image.Dispose(); image = null;
                image1.Dispose(); image1 = null;
                stream.Dispose(); stream = null;
            }
            return returnUrl;
        }

        /// <summary>
        /// Maps a location key to the top-left x and y for pasting waterimg onto img. Keys are
        /// compared exactly and case-sensitively. Any unknown key falls to the final else, which
        /// places the overlay flush in the bottom-right corner.
        /// </summary>
        private ArrayList GetLocation(string location, Image img, Image waterimg)
        {
            ArrayList list = new ArrayList();

            int x = 0;
            int y = 0;

            // Corner keys keep a 10 px margin, except where noted otherwise below.
            if (location == "LT")
            {
                x = 10;
                y = 10;
            }
            else if (location == "T")
            {
                x = img.Width / 2 - waterimg.Width / 2;
                y = 10;
            }
            else if (location == "RT")
            {
                x = img.Width - waterimg.Width - 10;
                // "RT" uses a fixed y of 410 rather than a top margin, so it is only near the top
                // on images taller than 410 px plus the overlay.
                y = 410;
            }
            else if (location == "BRNoIntroSmall")
            {
                // A fixed x of 69 from the left and a bottom margin of 46 px, whatever the image
                // width.
                x = 69;
                y = (img.Height - waterimg.Height - 46);
            }
            else if (location == "NewBRSmallIntro")
            {
                x = img.Width - waterimg.Width - 30;
                y = (img.Height - waterimg.Height - 40);
            }
            else if (location == "NewImageSmall")
            {
                // Example: a 470x620 photo on an 800x1300 image gives x = 800 - 470 - 16 = 314 and
                // y = 1300 - 620 - 200 = 480.
                x = img.Width - waterimg.Width - 16;
                y = (img.Height - waterimg.Height - 200);
            }
            else if (location == "NewBRILongIntro")
            {
                x = img.Width - waterimg.Width - 30;
                y = (img.Height - waterimg.Height - 40);
            }
            else if (location == "NewImageLong")
            {
                // The + 20 pushes the overlay past the right edge by 20 px instead of leaving a
                // margin.
                x = img.Width - waterimg.Width + 20;
                y = (img.Height - waterimg.Height - 171);
            }
            else if (location == "NewImageInfoNoIntroLong")
            {
                // Same pattern with a 17 px overhang and a 150 px bottom margin.
                x = img.Width - waterimg.Width + 17;
                y = (img.Height - waterimg.Height - 150);
            }
            else if (location == "LC")
            {
                // Integer halving; odd sizes shift the overlay up or left by under one pixel.
                x = 10;
                y = img.Height / 2 - waterimg.Height / 2;
            }
            else if (location == "C")
            {
                x = img.Width / 2 - waterimg.Width / 2;
                y = img.Height / 2 - waterimg.Height / 2;
            }
            else if (location == "RC")
            {
                x = img.Width - waterimg.Width;
                y = img.Height / 2 - waterimg.Height / 2;
            }
            else if (location == "LB")
            {
                x = 10;
                y = img.Height - waterimg.Height;
            }
            else if (location == "B")
            {
                x = img.Width / 2 - waterimg.Width / 2;
                y = img.Height - waterimg.Height;
            }
            else if (location == "RB")
            {
                x = img.Width - waterimg.Width - 10;
                // Centres the overlay vertically within the bottom 320 px band. Example: image
                // 1000 high, overlay 100 gives 680 + 110 = 790.
                y = (img.Height - 320)+(320- waterimg.Height)/2;
            }
            else
            {
                x = img.Width - waterimg.Width;
                y = img.Height - waterimg.Height;
            }

            list.Add(x);
            list.Add(y);
            return list;
        }

        /// <summary>
        /// 图片上写字小介绍图
        /// </summary>
        /// <param name="path"></param>
        /// <param name="letter"></param>
        /// <param name="color"></param>
        /// <param name="location"></param>
        /// <param name="whiteSpace"></param>
        /// <returns></returns>
        public string LetterWatermarkSmallIntro(string type, string path, string letter, double yuanJia, double quanHouJia)
        {
            int size = 0;
            string extion = Path.GetExtension(path);
            string returnUrl = string.Empty;
            DateTime dt = System.DateTime.Now;
            // Not zero-padded, so names vary in length. The GUID keeps each name unique.
            string time = dt.Year.ToString() + dt.Month.ToString() + dt.Day.ToString() + dt.Hour.ToString() + dt.Minute.ToString() + dt.Second.ToString() + dt.Millisecond.ToString() + Guid.NewGuid().ToString("N");
            // The file stays locked until image is disposed after saving.
            Image image = Image.FromFile(path);
            Graphics g = Graphics.FromImage(image);
            // Fonts are created by family name and point size, and all are disposed after drawing.
            Font font1 = new Font("黑体", 15f);

            Font font = new Font("黑体", 18f);
            Font font2 = new Font("黑体", 35f);
            Font font3 = new Font("黑体", 35f);
            Font font4 = new Font("黑体", 17f);
            Brush brush = new SolidBrush(Color.Gray);
            Brush brush1 = new SolidBrush(Color.DarkRed);
            Brush brush2 = new SolidBrush(Color.Black);
            Brush brush3 = new SolidBrush(Color.White);

            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Near;
            format.LineAlignment = StringAlignment.Near;

            // Text rectangles are offset from the bottom edge, so on a taller template the text
            // block moves down with it. The title box starts 730 px above the bottom.
            g.DrawString(letter, font, brush2, new Rectangle(11, image.Height -690- 40, image.Width - 10, 50), format);
            // double.ToString uses the current culture, so a price like 19.9 prints with that
            // culture's decimal separator.
            g.DrawString(quanHouJia.ToString(), font3, brush1, new Rectangle(78, image.Height -630- 48, image.Width - 100, 50), format);
            g.DrawString(yuanJia.ToString(), font4, brush, new Rectangle(70, image.Height -610- 32, image.Width - 100, 50), format);
            g.DrawString(type.ToString(), font1, brush2, new Rectangle(14, image.Height-120, 280, 100), format);

            // The saving is rounded to the nearest whole number, with ties going to the even
            // value. For example, 59.9 - 30 = 29.9 gives 30 and 12.5 gives 12. A difference
            // outside the int range throws OverflowException.
            int Yhj = Convert.ToInt32(yuanJia - quanHouJia);
            // The saving is drawn in white, so it shows only over a darker part of the template.
            g.DrawString(Yhj.ToString(), font2, brush3, new Rectangle(300, image.Height - 677, 100, 50), format);
            g.Dispose();
            g = null;
            font.Dispose(); font1.Dispose(); font2.Dispose(); font3.Dispose(); font4.Dispose();
            brush.Dispose(); brush1.Dispose(); brush2.Dispose(); brush3.Dispose(); format.Dispose();


            returnUrl = Path.GetDirectoryName(path) + "/" + time + extion;
            MemoryStream stream = new MemoryStream();
            // PNG bytes end up in a file named with the template's extension (.jpg for the config
            // templates).
            image.Save(stream, ImageFormat.Png);
            stream.Position = 0;
            Image image1 = Image.FromStream(stream);
            image1.Save(returnUrl, ImageFormat.Png);

            image.Dispose();
            image = null;
            image1.Dispose();
            image1 = null;
            stream.Dispose();
            stream = null;

            return returnUrl;
        }

        /// <summary>
        /// 图片上写字小无介绍图
        /// </summary>
        /// <param name="path"></param>
        /// <param name="letter"></param>
        /// <param name="color"></param>
        /// <param name="location"></param>
        /// <param name="whiteSpace"></param>
        /// <returns></returns>
        public string LetterWatermarkNoIntroSmall(string type, string path, string letter, double yuanJia, double quanHouJia)
        {
            int size = 0;
            string extion = Path.GetExtension(path);
            string returnUrl = string.Empty;
            DateTime dt = System.DateTime.Now;
            string time = dt.Year.ToString() + dt.Month.ToString() + dt.Day.ToString() + dt.Hour.ToString() + dt.Minute.ToString() + dt.Second.ToString() + dt.Millisecond.ToString() + Guid.NewGuid().ToString("N");
            Image image = Image.FromFile(path);
            Graphics g = Graphics.FromImage(image);
            Font font1 = new Font("黑体", 15f);

            Font font = new Font("黑体", 18f);
            Font font2 = new Font("黑体", 35f);
            Font font3 = new Font("黑体", 30f);
            Font font4 = new Font("黑体", 15f);
            Brush brush = new SolidBrush(Color.Gray);
            Brush brush1 = new SolidBrush(Color.DarkRed);
            Brush brush2 = new SolidBrush(Color.Black);
            Brush brush3 = new SolidBrush(Color.White);

            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Near;
            format.LineAlignment = StringAlignment.Near;

            g.DrawString(letter, font, brush2, new Rectangle(75, 43, image.Width - 10, 100), format);
            g.DrawString(quanHouJia.ToString(), font3, brush1, new Rectangle(42, 98, image.Width - 100, 50), format);
            g.DrawString(yuanJia.ToString(), font4, brush, new Rectangle(62, 132, image.Width - 100, 50), format);
            g.DrawString(type.ToString(), font1, brush2, new Rectangle(27, 44, 280, 100), format);

            // Rounded the same way as in LetterWatermarkSmallIntro.
            int Yhj = Convert.ToInt32(yuanJia - quanHouJia);
            g.DrawString(Yhj.ToString(), font2, brush3, new Rectangle(330, 107, 100, 50), format);
            g.Dispose();
            g = null;
            font.Dispose(); font1.Dispose(); font2.Dispose(); font3.Dispose(); font4.Dispose();
            brush.Dispose(); brush1.Dispose(); brush2.Dispose(); brush3.Dispose(); format.Dispose();


            returnUrl = Path.GetDirectoryName(path) + "/" + time + extion;
            MemoryStream stream = new MemoryStream();
            image.Save(stream, ImageFormat.Png);
            stream.Position = 0;
            Image image1 = Image.FromStream(stream);
            image1.Save(returnUrl, ImageFormat.Png);

            image.Dispose();
            image = null;
            image1.Dispose();
            image1 = null;
            stream.Dispose();
            stream = null;

            return returnUrl;
        }

        /// <summary>
        /// 图片上写字长介绍图
        /// </summary>
        /// <param name="path"></param>
        /// <param name="letter"></param>
        /// <param name="color"></param>
        /// <param name="location"></param>
        /// <param name="whiteSpace"></param>
        /// <returns></returns>
        public string LetterWatermarkLongIntro(string type, string path, string letter, double yuanJia, double quanHouJia)
        {
            int size = 0;
            string extion = Path.GetExtension(path);
            string returnUrl = string.Empty;
            DateTime dt = System.DateTime.Now;
            string time = dt.Year.ToString() + dt.Month.ToString() + dt.Day.ToString() + dt.Hour.ToString() + dt.Minute.ToString() + dt.Second.ToString() + dt.Millisecond.ToString() + Guid.NewGuid().ToString("N");
            Image image = Image.FromFile(path);
            Graphics g = Graphics.FromImage(image);

            Font font1 = new Font("黑体", 15f);

            Font font = new Font("黑体", 18f);
            Font font2 = new Font("黑体", 35f);
            Font font3 = new Font("黑体", 30f);
            Font font4 = new Font("黑体", 15f);
            Brush brush = new SolidBrush(Color.Gray);
            Brush brush1 = new SolidBrush(Color.DarkRed);
            Brush brush2 = new SolidBrush(Color.Black);
            Brush brush3 = new SolidBrush(Color.White);

            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Near;
            format.LineAlignment = StringAlignment.Near;

            // The title box top is image.Height - 921.
            g.DrawString(letter, font, brush2, new Rectangle(25, image.Height - 885 - 36, image.Width - 10, 50), format);
            g.DrawString(quanHouJia.ToString(), font3, brush1, new Rectangle(83, image.Height - 825 - 40, image.Width - 100, 50), format);
            g.DrawString(yuanJia.ToString(), font4, brush, new Rectangle(70, image.Height - 797 - 32, image.Width - 100, 50), format);
            g.DrawString(type.ToString(), font1, brush2, new Rectangle(11, 835, 280, 100), format);

            int Yhj = Convert.ToInt32(yuanJia - quanHouJia);
            g.DrawString(Yhj.ToString(), font2, brush3, new Rectangle(300, image.Height - 815 - 49, 100, 50), format);
            g.Dispose();
            g = null;
            font.Dispose(); font1.Dispose(); font2.Dispose(); font3.Dispose(); font4.Dispose();
            brush.Dispose(); brush1.Dispose(); brush2.Dispose(); brush3.Dispose(); format.Dispose();


            returnUrl = Path.GetDirectoryName(path) + "/" + time + extion;
            MemoryStream stream = new MemoryStream();
            image.Save(stream, ImageFormat.Png);
            stream.Position = 0;
            Image image1 = Image.FromStream(stream);
            image1.Save(returnUrl, ImageFormat.Png);

            image.Dispose();
            image = null;
            image1.Dispose();
            image1 = null;
            stream.Dispose();
            stream = null;

            return returnUrl;
        }

        /// <summary>
        /// 图片上写字长无介绍图
        /// </summary>
        /// <param name="path"></param>
        /// <param name="letter"></param>
        /// <param name="color"></param>
        /// <param name="location"></param>
        /// <param name="whiteSpace"></param>
        /// <returns></returns>
        public string LetterWatermarkLongNoIntro(string type, string path, string letter, double yuanJia, double quanHouJia)
        {
            int size = 0;
            string extion = Path.GetExtension(path);
            string returnUrl = string.Empty;
            DateTime dt = System.DateTime.Now;
            string time = dt.Year.ToString() + dt.Month.ToString() + dt.Day.ToString() + dt.Hour.ToString() + dt.Minute.ToString() + dt.Second.ToString() + dt.Millisecond.ToString() + Guid.NewGuid().ToString("N");
            Image image = Image.FromFile(path);
            Graphics g = Graphics.FromImage(image);

            Font font1 = new Font("黑体", 15f);

            Font font = new Font("黑体", 18f);
            Font font2 = new Font("黑体", 35f);
            Font font3 = new Font("黑体", 30f);
            Font font4 = new Font("黑体", 15f);
            Brush brush = new SolidBrush(Color.Gray);
            Brush brush1 = new SolidBrush(Color.DarkRed);
            Brush brush2 = new SolidBrush(Color.Black);
            Brush brush3 = new SolidBrush(Color.White);

            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Near;
            format.LineAlignment = StringAlignment.Near;

            g.DrawString(letter, font, brush2, new Rectangle(75, image.Height - 885 - 36, image.Width - 10, 50), format);
            g.DrawString(quanHouJia.ToString(), font3, brush1, new Rectangle(45, image.Height - 825 - 40, image.Width - 100, 50), format);
            g.DrawString(yuanJia.ToString(), font4, brush, new Rectangle(70, image.Height - 797 - 36, image.Width - 100, 50), format);
            g.DrawString(type.ToString(), font1, brush2, new Rectangle(27, 44, 280, 100), format);

            int Yhj = Convert.ToInt32(yuanJia - quanHouJia);
            // The saving is placed 24 px further right than in the long intro layout, at x = 324.
            g.DrawString(Yhj.ToString(), font2, brush3, new Rectangle(324, image.Height - 815 - 45, 100, 50), format);
            g.Dispose();
            g = null;
            font.Dispose(); font1.Dispose(); font2.Dispose(); font3.Dispose(); font4.Dispose();
            brush.Dispose(); brush1.Dispose(); brush2.Dispose(); brush3.Dispose(); format.Dispose();


            returnUrl = Path.GetDirectoryName(path) + "/" + time + extion;
            MemoryStream stream = new MemoryStream();
            image.Save(stream, ImageFormat.Png);
            stream.Position = 0;
            Image image1 = Image.FromStream(stream);
            image1.Save(returnUrl, ImageFormat.Png);

            image.Dispose();
            image = null;
            image1.Dispose();
            image1 = null;
            stream.Dispose();
            stream = null;

            return returnUrl;
        }

        /// <summary>
        /// 图片上写字
        /// </summary>
        /// <param name="path"></param>
        /// <param name="letter"></param>
        /// <param name="color"></param>
        /// <param name="location"></param>
        /// <param name="whiteSpace"></param>
        /// <returns></returns>
        public string LetterWatermark(string path, string letter, Color color, string location, int whiteSpace)
        {
            int size = 0;
            string extion = Path.GetExtension(path);
            string returnUrl = string.Empty;
            if (extion == ".jpg" || extion == ".bmp" || extion == ".jpeg" || extion == ".png")
            {

                DateTime dt = System.DateTime.Now;
                string time = dt.Year.ToString() + dt.Month.ToString() + dt.Day.ToString() + dt.Hour.ToString() + dt.Minute.ToString() + dt.Second.ToString() + dt.Millisecond.ToString() + Guid.NewGuid().ToString("N");
                Image image = Image.FromFile(path);
                // Size bands by width: over 700 gives 24, 601 to 700 gives 23, 501 to 600 gives
                // 22, 400 to 500 gives 20, and below 400 gives 15. Example: width 640 gives 23.
                if (image.Width > 600 && image.Width <= 700)
                {
                    size = 23;
                }
                else if (image.Width <= 600 && image.Width > 500)
                {
                    size = 22;
                }
                else if (image.Width > 700)
                {
                    size = 24;
                }
                else if (image.Width <= 500 && image.Width >= 400)
                {
                    size = 20;
                }
                else
                {
                    size = 15;
                }

                //文字水印
                Graphics g = Graphics.FromImage(image);
                ArrayList list = GetLocation(location, image, size, letter.Length);

                Font font = new Font("华文细黑", size);
                Brush brush = new SolidBrush(color);

                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Near;
                format.LineAlignment = StringAlignment.Near;

                // The caption box starts whiteSpace px above the bottom, covers the left three
                // fifths of the width, and is whiteSpace tall, so long text wraps inside it.
                g.DrawString(letter, font, brush, new Rectangle(0, image.Height - whiteSpace, image.Width * 3 / 5, whiteSpace), format);

                brush.Dispose();
                brush = new SolidBrush(Color.Red);

                // The height of a two-character sample serves as the line height for placing the
                // red line.
                SizeF TextSize = g.MeasureString("识别", font);
                // The prompt sits 6 line heights minus 15 px below the strip's top. Example:
                // height 1000, whiteSpace 300, line height 30 gives y = 700 + 180 - 15 = 865.
                // Anything past the bottom edge is clipped.
                g.DrawString("--长按识别二维码去购物--", font, brush, new Rectangle(0, image.Height - whiteSpace + 6 * Convert.ToInt32(TextSize.Height) - 15, image.Width * 2 / 3, whiteSpace), format);
                g.Dispose();
                g = null;
                font.Dispose(); format.Dispose();
                brush.Dispose();
                brush = null;

                returnUrl = Path.GetDirectoryName(path) + "/" + time + extion;

                MemoryStream stream = new MemoryStream();
                image.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                Image image1 = Image.FromStream(stream);
                image1.Save(returnUrl, ImageFormat.Png);

                image.Dispose();
                image = null;
                image1.Dispose();
                image1 = null;
                stream.Dispose();
                stream = null;
            }
            return returnUrl;
        }


        /// <summary>
        /// 图片上写字
        /// </summary>
        /// <param name="path"></param>
        /// <param name="letter"></param>
        /// <param name="color"></param>
        /// <param name="location"></param>
        /// <param name="whiteSpace"></param>
        /// <returns></returns>
        public string LetterWatermark_400_400(string path, string letter, Color color, string location, int whiteSpace, string ruanwen)
        {
            int size = 0;
            string extion = Path.GetExtension(path);
            string returnUrl = string.Empty;
            if (extion == ".jpg" || extion == ".bmp" || extion == ".jpeg" || extion == ".png")
            {

                DateTime dt = System.DateTime.Now;
                string time = dt.Year.ToString() + dt.Month.ToString() + dt.Day.ToString() + dt.Hour.ToString() + dt.Minute.ToString() + dt.Second.ToString() + dt.Millisecond.ToString() + Guid.NewGuid().ToString("N");
                Image image = Image.FromFile(path);
                size = 12;
                //文字水印
                Graphics g = Graphics.FromImage(image);
                ArrayList list = GetLocation(location, image, size, letter.Length);

                Font font = new Font("华文细黑", size);
                Brush brush = new SolidBrush(color);

                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Near;
                format.LineAlignment = StringAlignment.Near;

                g.DrawString(letter, font, brush, new Rectangle(0, image.Height - whiteSpace, image.Width * 3 / 5, whiteSpace), format);

                brush.Dispose();
                brush = new SolidBrush(Color.Red);

                // A separate brush in the caller's colour, because brush now holds red for the
                // prompt.
                Brush brush2 = new SolidBrush(color);

                SizeF TextSize = g.MeasureString("识别", font);
                g.DrawString("--长按识别二维码去购物--", font, brush, new Rectangle(0, image.Height - whiteSpace + 6 * Convert.ToInt32(TextSize.Height) - 15, image.Width * 2 / 3, whiteSpace), format);
                Brush brush1 = new SolidBrush(Color.BlueViolet);
                g.DrawString("-------------------------------------------------------------------------", font, brush1, new Rectangle(0, image.Height - whiteSpace + 7 * Convert.ToInt32(TextSize.Height) - 15, image.Width, whiteSpace), format);
                g.DrawString(ruanwen, font, brush2, new Rectangle(0, image.Height - whiteSpace + 8 * Convert.ToInt32(TextSize.Height) - 15, image.Width, whiteSpace), format);

                g.Dispose();
                g = null;
                font.Dispose(); format.Dispose();

                returnUrl = Path.GetDirectoryName(path) + "/" + time + extion;

                MemoryStream stream = new MemoryStream();
                image.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                Image image1 = Image.FromStream(stream);
                image1.Save(returnUrl, ImageFormat.Png);

                image.Dispose();
                image = null;
                image1.Dispose();
                image1 = null;
                stream.Dispose();
                stream = null;

                // The brushes are disposed only after the image is saved. Their order relative to
                // the image makes no difference.
                brush.Dispose();
                brush = null;
                brush2.Dispose();
                brush2 = null;
                brush1.Dispose();
                brush1 = null;
            }
            return returnUrl;
        }

        /// <summary>
        /// Estimates a text anchor from a font size (width) and a character count (height),
        /// treating width * height as the text's pixel width. Example for "T": image 600 wide, size
        /// 20, 10 characters gives x = 300 - 100 = 200. The products are computed in int and then
        /// stored as float.
        /// </summary>
        private ArrayList GetLocation(string location, Image img, int width, int height)
        {
            ArrayList list = new ArrayList();

            float x = 10;
            float y = 10;

            if (location == "LT")
            {
                // "LT" and "T" add the pair here and again at the end, so their list holds four
                // entries with the pair repeated.
                list.Add(x);
                list.Add(y);
            }
            else if (location == "T")
            {
                x = img.Width / 2 - width * height / 2;
                list.Add(x);
                list.Add(y);

            }
            else if (location == "RT")
            {
                x = img.Width - width * height;
            }
            else if (location == "LC")
            {
                y = img.Height / 2;
            }
            else if (location == "C")
            {
                x = img.Width / 2 - width * height / 2;
                y = img.Height / 2;
            }
            else if (location == "RC")
            {
                x = img.Width - height;
                y = img.Height / 2;
            }
            else if (location == "LB")
            {
                // "LB" leaves 40 px on the left and places the text 70 px plus one font size above
                // the bottom.
                x = 40;
                y = img.Height - width - 70;
            }
            else if (location == "B")
            {
                x = img.Width / 2 - width * height / 2;
                y = img.Height - width - 5;
            }
            else
            {
                x = img.Width - width * height;
                y = img.Height - width - 5;
            }

            list.Add(x);
            list.Add(y);
            return list;
        }

        /// <summary>
        /// 填空白小无介绍图
        /// </summary>
        /// <param name="imgPath"></param>
        /// <param name="whiteSpaceHeight"></param>
        /// <returns></returns>
        public string FillWhiteSpace(string imgPath, int whiteSpaceHeight, out string errMsg)
        {
            string returnUrl = string.Empty;
            try
            {
                // Lower-cased here, unlike the other methods, so ".JPG" is accepted.
                string extion = Path.GetExtension(imgPath).ToLower();

                if (extion == ".jpg" || extion == ".bmp" || extion == ".jpeg" || extion == ".png")
                {

                    DateTime dt = System.DateTime.Now;
                    string time = dt.Year.ToString() + dt.Month.ToString() + dt.Day.ToString() + dt.Hour.ToString() + dt.Minute.ToString() + dt.Second.ToString() + dt.Millisecond.ToString() + Guid.NewGuid().ToString("N");

                    // The path is fixed before any drawing, so the catch can report it even when a
                    // later step fails.
                    returnUrl = Path.GetDirectoryName(imgPath) + "/" + time + extion;

                    // new Bitmap(path) keeps the file locked while img is alive.
                    Bitmap img = new Bitmap(imgPath);

                    //如果是72分辨率,则更换为96的分辨率
                    Image image = img;
                    // Both resolutions must be below 96 dpi (e.g. 72). An image that is low on one
                    // axis only keeps its resolution.
                    if (img.HorizontalResolution < 96 && img.VerticalResolution < 96)
                    {
                        // img and image are the same object. Disposing it releases the file lock
                        // so the file can be reopened through a stream, and the second Dispose has
                        // no further effect.
                        img.Dispose();
                        img = null;
                        image.Dispose();
                        image = null;
                        System.IO.FileStream fs = new System.IO.FileStream(imgPath, System.IO.FileMode.Open, System.IO.FileAccess.Read);

                        Bitmap tempBuff = new Bitmap(fs);

                        // Only the dpi metadata changes. The pixel dimensions stay the same.
                        tempBuff.SetResolution(96, 96);
                        IntPtr initPoint = tempBuff.GetHbitmap();
                        // FromHbitmap copies the GDI bitmap into a new image, so the handle can be
                        // freed with DeleteObject once the copy exists.
                        image = System.Drawing.Image.FromHbitmap(initPoint);
                        tempBuff.Dispose();
                        tempBuff = null;
                        fs.Close();
                        fs.Dispose();
                        fs = null;
                        DeleteObject(initPoint);
                    }

                    int oldWidth = image.Width;
                    int oldHeight = image.Height;
                    float HorizontalResolution = image.HorizontalResolution;
                    float VerticalResolution = image.VerticalResolution;

                    // Example: an 800x800 image with whiteSpaceHeight 300 gives an 800x1100
                    // canvas. 24bpp has no alpha channel, so the band comes out solid white.
                    Bitmap bitmap = new Bitmap(oldWidth, oldHeight + whiteSpaceHeight, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

                    // Matching the source resolution makes DrawImage(image, 0, 0) draw at one
                    // canvas pixel per source pixel rather than rescaling by dpi.
                    bitmap.SetResolution(HorizontalResolution, VerticalResolution);

                    Graphics graphics = Graphics.FromImage(bitmap);
                    Rectangle rec = new System.Drawing.Rectangle(0, 0, oldWidth, oldHeight + whiteSpaceHeight);
                    SolidBrush sbrush = new SolidBrush(Color.White);
                    //用白填充矩形，以便产生空白处
                    graphics.FillRectangle(sbrush, rec);
                    //画原始图像
                    graphics.DrawImage(image, 0, 0);

                    sbrush.Dispose();
                    graphics.Dispose();
                    graphics = null;
                    System.GC.Collect();

                    image.Dispose();
                    image = null;

                    Image image1 = bitmap;

                    MemoryStream stream = new MemoryStream();
                    image1.Save(stream, ImageFormat.Png);
                    stream.Position = 0;
                    Image image2 = Image.FromStream(stream);
                    image2.Save(returnUrl, ImageFormat.Png);



                    image1.Dispose();
                    image1 = null;
                    image2.Dispose();
                    image2 = null;
                    stream.Dispose();
                    stream = null;
                    bitmap.Dispose();
                    bitmap = null;

                    // img is already null if the low-resolution branch ran. Otherwise it is the
                    // same object that image held, which was disposed above.
                    if (img != null)
                    {
                        img.Dispose();
                        img = null;
                    }


                }
                // An empty errMsg means success.
                errMsg = "";
                return returnUrl;
            }
            catch (Exception ex)
            {
                // errMsg receives the planned output path, possibly empty, not the message. The
                // exception still propagates after its stack trace is written to the console.
                errMsg = returnUrl;
                Console.Write(ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// 把二维码贴到背景图上
        /// </summary>
        /// <param name="str"></param>
        /// <param name="savePath"></param>
        public string QrcodePicCreateErWeiMa(string str, string savePath)
        {
            DateTime dt = System.DateTime.Now;
            string time = dt.Year.ToString() + dt.Month.ToString() + dt.Day.ToString() + dt.Hour.ToString() + dt.Minute.ToString() + dt.Second.ToString() + dt.Millisecond.ToString() + Guid.NewGuid().ToString("N");

            Image x = generateImg(str);

            // The image at savePath is loaded and disposed again without being drawn on. The only
            // use of savePath is the folder in returnUrl.
            Image y = Image.FromFile(savePath);

            // new Bitmap(image, w, h) resamples the QR code to 100x100 whatever its native size,
            // which depends on str's length because of scale 6 and automatic version.
            Image img = new Bitmap(x, 100, 100);


            // Uses .bmp and ImageFormat.Bmp, so ImageWatermark's extension check on its first
            // argument is never applied to this file.
            string returnUrl = Path.GetDirectoryName(savePath) + "/" + time + ".bmp";

            MemoryStream stream = new MemoryStream();
            img.Save(stream, ImageFormat.Bmp);
            stream.Position = 0;
            Image image2 = Image.FromStream(stream);
            image2.Save(returnUrl, ImageFormat.Bmp);

            image2.Dispose();
            image2 = null;
            stream.Dispose();
            stream = null;
            x.Dispose();
            // Disposing y releases the lock on savePath, which callers later delete.
            y.Dispose();
            img.Dispose();

            x = null;
            y = null;
            img = null;


            return returnUrl;
        }

        /// <summary>
        /// 把二维码贴到背景图上
        /// </summary>
        /// <param name="str"></param>
        /// <param name="savePath"></param>
        public string QrcodePicCreate(string str, string savePath)
        {
            DateTime dt = System.DateTime.Now;
            string time = dt.Year.ToString() + dt.Month.ToString() + dt.Day.ToString() + dt.Hour.ToString() + dt.Minute.ToString() + dt.Second.ToString() + dt.Millisecond.ToString() + Guid.NewGuid().ToString("N");

            Image x = generateImg(str);

            Image y = Image.FromFile(savePath);

            Image img = new Bitmap(x, y.Width * 2 / 5 - 30, y.Width * 2 / 5 - 30);

            string returnUrl = Path.GetDirectoryName(savePath) + "/" + time + ".bmp";

            MemoryStream stream = new MemoryStream();
            img.Save(stream, ImageFormat.Bmp);
            stream.Position = 0;
            Image image2 = Image.FromStream(stream);
            image2.Save(returnUrl, ImageFormat.Bmp);

            image2.Dispose();
            image2 = null;
            stream.Dispose();
            stream = null;
            x.Dispose();
            y.Dispose();
            img.Dispose();

            x = null;
            y = null;
            img = null;


            return returnUrl;
        }

        /// <summary>
        /// 把字转为二维码
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private Image generateImg(string str)
        {
            QRCodeEncoder qrcodeEncoder = new QRCodeEncoder();
            qrcodeEncoder.QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE;
            qrcodeEncoder.QRCodeScale = 6;
            qrcodeEncoder.QRCodeVersion = 0;
            qrcodeEncoder.QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.M;
            return qrcodeEncoder.Encode(str, Encoding.UTF8);
        }
    }
}
