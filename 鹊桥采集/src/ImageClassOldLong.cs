/*
 * Builds promotional share pictures with GDI+ by combining a product photo, a title with prices
 * drawn as text, and a QR code that encodes a given string. Each drawing step loads its input from
 * disk and draws on it in memory. It then writes a new file, named from the current time and a
 * GUID, in the folder of its background, and returns that path. The merge methods chain these
 * steps and delete the intermediates. mergeImg and mergeImg_400X400 add a white strip under the
 * photo and fill it, while mergeImgSmall and mergeImgLong draw on a fixed template from the config
 * folder, paste the photo onto it and copy the result to a qianyuweixinimg folder on the startup
 * drive.
 */
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Windows.Forms;
using ThoughtWorks.QRCode.Codec;

namespace 鹊桥采集
{
    /// <summary>
    /// Keeps no state besides the two template paths at the end; every file it writes gets a name
    /// holding the current time and a new GUID, so two calls do not share a name.
    /// </summary>
    public class ImageClassOldLong
    {
        /// <summary>
        /// Frees a GDI object handle; FillWhiteSpace calls it on the HBITMAP from
        /// Bitmap.GetHbitmap, which GDI+ leaves to the caller, once Image.FromHbitmap has copied
        /// the pixels out of it.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        public static extern bool DeleteObject(IntPtr hObject);
        /// <summary>
        /// 图片产生等比缩小-在中间产生白边
        ///  SourceImage    原始图片
        ///  TargetWidth    目标宽度
        ///  TargetHeight   目标高度
        /// </summary>
        public System.Drawing.Image ZoomPicture(System.Drawing.Image SourceImage, int TargetWidth, int TargetHeight)
        {
            // Fits SourceImage inside a TargetWidth x TargetHeight canvas without distorting it,
            // shrinking only a side that is too large and never enlarging, then centers it on
            // white. All arithmetic is integer, so computed sizes round down.
            try
            {
                System.Drawing.Imaging.ImageFormat format = SourceImage.RawFormat;
                System.Drawing.Bitmap oBitmap = new System.Drawing.Bitmap(TargetWidth, TargetHeight);
                Graphics g = Graphics.FromImage(oBitmap);

                // A new Bitmap starts transparent; clearing to white makes the uncovered margins
                // white.
                g.Clear(Color.White);
                int oriwidth = SourceImage.Width;
                int oriheight = SourceImage.Height;

                // Only the width is too large: the width becomes TargetWidth and the height
                // shrinks by the same ratio, e.g. 940x620 into 470x620 gives 620*470/940 = 310, so
                // 470x310.
                if (SourceImage.Width > TargetWidth && SourceImage.Height <= TargetHeight)
                {
                    oriheight = SourceImage.Height * TargetWidth / SourceImage.Width;
                    oriwidth = TargetWidth;
                }
                else if (SourceImage.Width <= TargetWidth && SourceImage.Height > TargetHeight)
                {
                    // Only the height is too large: the height becomes TargetHeight and the width
                    // shrinks in proportion.
                    oriwidth = SourceImage.Width * TargetHeight / SourceImage.Height;
                    oriheight = TargetHeight;
                }
                else if (SourceImage.Width <= TargetWidth && SourceImage.Height <= TargetHeight)
                {
                    // Both sides fit: the picture keeps its own size and is only centered, so a
                    // small photo stays small inside white margins.
                    oriwidth = SourceImage.Width;
                    oriheight = SourceImage.Height;
                }
                else
                {
                    // Both sides too large: fit the width first, and if the height still exceeds
                    // the target, fit the height instead. Example: 1000x2000 into 470x620 first
                    // gives 470x940, too tall, so 310x620.
                    oriwidth = TargetWidth;
                    oriheight = TargetWidth * SourceImage.Height / SourceImage.Width;

                    if (oriheight > TargetHeight)
                    {
                        oriheight = TargetHeight;
                        oriwidth = TargetHeight * SourceImage.Width / SourceImage.Height;
                    }
                }
                // Halving the leftover space centers the picture: the 310x620 example lands at x =
                // (470 - 310) / 2 = 80, the 470x310 one at y = (620 - 310) / 2 = 155. An odd
                // leftover leaves the extra pixel on the right or bottom.
                g.DrawImage(SourceImage, (TargetWidth - oriwidth) / 2, (TargetHeight - oriheight) / 2, oriwidth, oriheight);
                // The source is disposed here when drawing succeeds, so the caller must not use it
                // afterwards; mergeImgLong loads a picture only for this call.
                SourceImage.Dispose();

                return oBitmap;
            }
            catch (Exception)
            {
            }
            // Reached only when a step above throws; the caller then gets null instead of an
            // exception.
            return null;
        }

        /// <summary>
        /// 新的方式，按照合成图一大一小
        /// </summary>
        /// <param name="ChuShiTuPianPath">初始图片路径</param>
        /// <param name="title">标题</param>
        /// <param name="yuanJia">原价</param>
        /// <param name="quanHouJia">券后价</param>
        /// <param name="erWeiMa">二维码字符串</param>
        public string mergeImgSmall(string type, string ChuShiTuPianPath, string title, double yuanJia, double quanHouJia, string erWeiMa)
        {
            // Chain for the small template: text is drawn on the template, a 100x100 code is
            // written next to it, the code is pasted at NewBRSmall, and then the photo file is
            // pasted at NewImageSmall at its own pixel size. Each step writes beside its
            // background, so all intermediates land in the config folder with the template.
            string imgpath = LetterWatermarkSmall(type, ErWeiMaImageUrlSmall, title, yuanJia, quanHouJia);
            //生成带标题的二维码图片
            string erWeiMaImgPath = QrcodePicCreateErWeiMa(erWeiMa, imgpath);
            //生成带标题白边合并后图片
            string NewBRImgPath = ImageWatermark(imgpath, erWeiMaImgPath, "NewBRSmall");
            //解决不生成的问题
            string finilyImgPath = ImageWatermark(NewBRImgPath, ChuShiTuPianPath, "NewImageSmall");


            //删除无用图片
            File.Delete(imgpath);
            // Together with the delete above, this removes the three intermediate files; the photo
            // at ChuShiTuPianPath and the template itself are kept.
            File.Delete(erWeiMaImgPath);
            File.Delete(NewBRImgPath);

            //获取初始路径
            string SavePath = System.Windows.Forms.Application.StartupPath.Substring(0, 2) + @"/qianyuweixinimg/" + DateTime.Now.ToString("yyyyMMddHHmmss") + Guid.NewGuid().ToString("N") + ".jpg";

            // The GUID after the second keeps two calls within the same second apart, since
            // File.Copy does not overwrite. The qianyuweixinimg folder on the startup drive
            // must already exist.
            File.Copy(finilyImgPath, SavePath);
            // Copying and then deleting moves the result out of the config folder, where
            // ImageWatermark wrote it next to the template.
            File.Delete(finilyImgPath);

            return SavePath;
        }
        /// <summary>
        /// Same chain as mergeImgSmall on the long template, except that the photo is first fitted
        /// into a 470x620 white frame by ZoomPicture and saved to a temporary file, so the pasted
        /// block has the same size whatever the photo's shape.
        /// </summary>
        public string mergeImgLong(string type, string ChuShiTuPianPath, string title, double yuanJia, double quanHouJia, string erWeiMa)
        {
            // LetterWatermarkLong measures its text offsets from the bottom of the long template,
            // each 190 px higher than the small variant's.
            string imgpath = LetterWatermarkLong(type, ErWeiMaImageUrlLong, title, yuanJia, quanHouJia);
            //生成带标题的二维码图片
            string erWeiMaImgPath = QrcodePicCreateErWeiMa(erWeiMa, imgpath);
            //生成带标题白边合并后图片
            string NewBRImgPath = ImageWatermark(imgpath, erWeiMaImgPath, "NewBRLong");
            //解决不生成的问题
            Image bitmap1 = Image.FromFile(ChuShiTuPianPath);
            // ZoomPicture disposes bitmap1, which also releases the lock Image.FromFile holds on
            // the photo file.
            Image img = ZoomPicture(bitmap1, 470, 620);

            //照片重画一下把左右两边的白边加上
            string NewChuShiTuPianPath = System.Windows.Forms.Application.StartupPath.Substring(0, 2) + @"/qianyuweixinimg/" + DateTime.Now.ToString("yyyyMMddHHmmss") + Guid.NewGuid().ToString("N") + ".jpg";
            // The framed copy must exist on disk because ImageWatermark takes paths; it is written
            // straight to the output folder, not the config folder.
            img.Save(NewChuShiTuPianPath);
            img.Dispose();
            // NewImageLong sets x to the template width minus 470 plus 20, so the frame's right 20
            // columns fall past the template's right edge and are cut off; its bottom sits 171 px
            // above the template's bottom.
            string finilyImgPath = ImageWatermark(NewBRImgPath, NewChuShiTuPianPath, "NewImageLong");


            //删除无用图片
            File.Delete(imgpath);
            File.Delete(erWeiMaImgPath);
            File.Delete(NewBRImgPath);
            // This temporary file and SavePath carry different GUIDs, so neither replaces an
            // earlier result made in the same second.
            File.Delete(NewChuShiTuPianPath);

            //获取初始路径
            string SavePath = System.Windows.Forms.Application.StartupPath.Substring(0, 2) + @"/qianyuweixinimg/" + DateTime.Now.ToString("yyyyMMddHHmmss") + Guid.NewGuid().ToString("N") + ".jpg";

            File.Copy(finilyImgPath, SavePath);
            File.Delete(finilyImgPath);

            return SavePath;
        }
        /// <summary>
        /// 旧的方式，按照合成图一样大小
        /// </summary>
        /// <param name="ChuShiTuPianPath">初始图片路径</param>
        /// <param name="title">标题</param>
        /// <param name="yuanJia">原价</param>
        /// <param name="quanHouJia">券后价</param>
        /// <param name="erWeiMa">二维码字符串</param>
        public string mergeImg(string ChuShiTuPianPath, string title, double yuanJia, double quanHouJia, string erWeiMa, out string errMsg)
        {
            // Builds the result in stages: the photo with a 350 px white strip below, that picture
            // with text in the strip, and a QR code sized from its width. The code is pasted at
            // BR, and the result stays in the photo's folder. The text box starts 300 px above the
            // bottom, 50 px into the strip, and holds the title, a dashed rule and the two prices,
            // whose doubles print without trailing zeros (19.90 as 19.9). Titles longer than 35
            // characters keep their first 35.
            if (title.Length > 35)
            {
                title = title.Substring(0, 35);
            }

            //白边图路径
            string backImgAddWhitePath = null;
            // FillWhiteSpace fills errMsg and rethrows on failure; this catch replaces that
            // message with the full exception text and returns null, so no later step runs.
            try
            {
                //生成白边图
                backImgAddWhitePath = FillWhiteSpace(ChuShiTuPianPath, 350, out errMsg);
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                return null;
            }

            //生成带标题的白边图片
            string whiteNameImgPath = LetterWatermark(backImgAddWhitePath, title + "\r\n------------------" + "\r\n【原价】：" + yuanJia + "元" + "\r\n【券后】：" + quanHouJia + "元",
                Color.Black, "LB", 300);
            //生成带标题的二维码图片
            string erWeiMaImgPath = QrcodePicCreate(erWeiMa, whiteNameImgPath);
            //生成带标题白边合并后图片
            string finilyImgPath = ImageWatermark(whiteNameImgPath, erWeiMaImgPath, "BR");

            //删除无用图片
            File.Delete(backImgAddWhitePath);
            // With the delete above, the three intermediates are removed. For an 800-wide photo
            // the code is 800*2/5 - 30 = 290 px square, and BR puts it 10 px from the right and 40
            // px from the bottom, so it spans 330 to 40 px above the bottom, inside the 350 px
            // strip.
            File.Delete(whiteNameImgPath);
            File.Delete(erWeiMaImgPath);

            return finilyImgPath;
        }
        /// <summary>
        /// 旧的方式，按照合成图一样大小
        /// </summary>
        /// <param name="ChuShiTuPianPath">初始图片路径</param>
        /// <param name="title">标题</param>
        /// <param name="yuanJia">原价</param>
        /// <param name="quanHouJia">券后价</param>
        /// <param name="erWeiMa">二维码字符串</param>
        public string mergeImg_400X400(string ChuShiTuPianPath, string title, double yuanJia, double quanHouJia, string erWeiMa, string ruanwen, out string errMsg)
        {
            // Same stages as mergeImg with a 240 px strip whose text box starts at the strip's
            // top, a blank line instead of the dashed rule, the extra ruanwen text drawn by
            // LetterWatermark_400_400, and the code placed at RT. An exception from FillWhiteSpace
            // is not caught here and reaches the caller.
            if (title.Length > 35)
            {
                title = title.Substring(0, 35);
            }

            //生成白边图
            string   backImgAddWhitePath = FillWhiteSpace(ChuShiTuPianPath, 240, out errMsg);
            //生成带标题的白边图片
            string whiteNameImgPath = LetterWatermark_400_400(backImgAddWhitePath, title + "\r\n\r\n【原价】：" + yuanJia + "元" + "\r\n【券后】：" + quanHouJia + "元",
                Color.Black, "LB", 240, ruanwen); 
            //生成带标题的二维码图片
            string erWeiMaImgPath = QrcodePicCreate(erWeiMa, whiteNameImgPath);
            //生成带标题白边合并后图片
            string finilyImgPath = ImageWatermark(whiteNameImgPath, erWeiMaImgPath, "RT");

            //删除无用图片
            File.Delete(backImgAddWhitePath);
            // With the delete above, the three intermediates are removed. RT places the code 10 px
            // from the right at a fixed y of 410: a 400x400 photo gets a 640-high picture and a
            // 400*2/5 - 30 = 130 px code spanning y 410 to 540, 10 px below the strip's top.
            File.Delete(whiteNameImgPath);
            File.Delete(erWeiMaImgPath);

            return finilyImgPath;
        }
        /// <summary>
        /// 两张图片合并时用
        /// </summary>
        /// <param name="path">背景图片</param>
        /// <param name="waterpath">水印图片</param>
        /// <param name="location">TL:左上 T:上边中间 TR:右上 RC:右中间 RB:右下 B:下边中间 LB:左下 LC:左中 C: 正中</param>
        /// <returns></returns>
        public string ImageWatermark(string path, string waterpath, string location)
        {
            // Pastes the picture at waterpath onto the picture loaded from path, at the spot
            // GetLocation picks for the location code, and writes the result to the background's
            // folder. Only the background's extension is checked, case-sensitively, against four
            // lowercase ones; any other extension returns an empty string and nothing is written.
            // The watermark may be any format Image.FromFile reads, such as the .bmp codes.
            string ext = System.IO.Path.GetExtension(path);
            string watrPath = string.Empty;
            if (ext == ".jpg" || ext == ".bmp" || ext == ".jpeg" || ext == ".png")
            {
                DateTime dt = DateTime.Now;
                // Time parts are joined without zero padding; the GUID appended keeps names unique
                // across calls in the same millisecond and times with the same digits.
                string timeStr = dt.Year.ToString() + dt.Month.ToString() + dt.Day.ToString() + dt.Hour.ToString() + dt.Minute.ToString() + dt.Second.ToString() + dt.Millisecond.ToString() + Guid.NewGuid().ToString("N");

                Image backImg = Image.FromFile(path);//创建图片对象

                Image waterimg = Image.FromFile(waterpath);
                Graphics graphi = Graphics.FromImage(backImg);
                // This overload returns an ArrayList of two boxed ints, read back below through
                // ToString and int.Parse.
                ArrayList location1 = GetLocation(location, backImg, waterimg);
                // The destination rectangle uses the watermark's pixel width and height, so it is
                // pasted 1:1 regardless of its dpi.
                graphi.DrawImage(waterimg,
                    new Rectangle(int.Parse(location1[0].ToString()), int.Parse(location1[1].ToString()), waterimg.Width, waterimg.Height));
                waterimg.Dispose();  //释放水印资源
                waterimg = null;
                graphi.Dispose();
                graphi = null;
                watrPath = System.IO.Path.GetDirectoryName(path) + "/" + timeStr + ext;

                //解决png图片无法加高质量
                MemoryStream ms = new MemoryStream();
                // The output is always encoded as PNG, even when its name ends in .jpg, .jpeg or
                // .bmp; what gets saved is a new image decoded from those PNG bytes, not backImg
                // itself.
                backImg.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                ms.Position = 0;
                Image img = Image.FromStream(ms);
                //------------------------------------
 

                img.Save(watrPath, System.Drawing.Imaging.ImageFormat.Png); //保存合成后图片

                // Image.FromFile keeps the background file locked until backImg is disposed here,
                // after the new file has been written.
                backImg.Dispose();   //释放底层图片资源
                backImg = null;
                img.Dispose();
                img = null;
                ms.Dispose();
                ms = null;
            }
            return watrPath;
        }
        /// <summary>
        /// 获取位置
        /// </summary>
        /// <param name="location"></param>
        /// <param name="img"></param>
        /// <param name="waterimg"></param>
        /// <returns></returns>
        private ArrayList GetLocation(string location, Image img, Image waterimg)
        {
            // Maps a location code to the top-left corner for waterimg on img with fixed pixel
            // margins. Codes compare case-sensitively, and anything unmatched, including TR, falls
            // to the last branch, flush with the bottom-right corner.
            ArrayList arr = new ArrayList();
            int x = 0, y = 0;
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
                // Unlike the other codes, y is a fixed 410 from the top, independent of both
                // heights.
                x = img.Width - waterimg.Width-10;
                y = 410;
            }
            else if (location == "BR")
            {
                // BR is 10 px from the right edge and 40 px above the bottom edge.
                x = img.Width -waterimg.Width - 10;
                y = img.Height - waterimg.Height - 40;
            }
            else if (location == "NewBRSmall")
            {
                // NewBRSmall and NewBRLong use the same offsets: the code's right edge 266 px left
                // of the template's right edge and its bottom 45 px up. A 750x1000 template with
                // the 100x100 code gives x = 384, y = 855.
                x = img.Width - waterimg.Width - 266;
                y = img.Height - waterimg.Height - 45;
            }
            else if (location == "NewImageSmall")
            {
                // The photo is pasted at its own size 16 px from the right and 200 px above the
                // bottom, so the area it covers grows with the photo's pixel size.
                x = img.Width - waterimg.Width - 16;
                y = img.Height - waterimg.Height - 200;
            }
            else if (location == "NewBRLong")
            {
                x = img.Width - waterimg.Width - 266;
                y = img.Height - waterimg.Height - 45;
            }
            else if (location == "NewImageLong")
            {
                // The +20 places the right edge 20 px beyond the background, so those columns are
                // clipped when drawn.
                x = img.Width - waterimg.Width + 20;
                y = img.Height - waterimg.Height - 171;
            }
            else if (location == "LC")
            {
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
                // Flush right with no margin and vertically centered; each half rounds down
                // separately, so a 101-high watermark on a 200-high picture lands at y = 100 - 50
                // = 50.
                x = img.Width - waterimg.Width ;
                y = img.Height / 2 - waterimg.Height / 2;
            }
            else if (location == "LB")
            {
                // Ten px from the left and touching the bottom edge.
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
                // Centers the watermark vertically inside the bottom 320 px: a 1000-high picture
                // and a 200-high watermark give y = 680 + (320 - 200) / 2 = 740.
                x = img.Width - waterimg.Width-10;
                y = img.Height - 320 + (320 - waterimg.Height) / 2;
            }
            else
            {
                // Default for unmatched codes: flush with the bottom-right corner, no margin.
                x = img.Width - waterimg.Width;
                y = img.Height - waterimg.Height;
            }
            // x goes first; ImageWatermark reads index 0 as x and index 1 as y.
            arr.Add(x);
            arr.Add(y);
            return arr;
        }
        /// <summary>
        /// 新的方式，按照合成图一大一小
        /// </summary>
        /// <param name="type">类型文字</param>
        /// <param name="path">路径</param>
        /// <param name="letter">文字</param>
        /// <param name="yuanJia">原价</param>
        /// <param name="quanHouJia">券后价</param>
        /// <returns></returns>
        public string LetterWatermarkSmall(string type,string path, string letter, double yuanJia, double quanHouJia)
        {
            // Draws five texts onto the small template: letter and type in a band near the top of
            // the text area, the coupon price in red at size 20, the original price in black, and
            // their difference in white. It then writes the picture as PNG data beside the
            // template under a new name with the template's extension. Every box is placed as an
            // offset from image.Height, so a template of another height moves all the text
            // together.
            int size = 0;
            string ext = System.IO.Path.GetExtension(path);
            string wordPath = string.Empty;

            DateTime dt = DateTime.Now;
            string timeStr = dt.Year.ToString() + dt.Month.ToString() +
                dt.Day.ToString() + dt.Hour.ToString() +
                dt.Minute.ToString() + dt.Second.ToString() +
                dt.Millisecond.ToString() + Guid.NewGuid().ToString("N");
            Image image = Image.FromFile(path);
            Graphics graphics = Graphics.FromImage(image);
            // The fonts are picked by family name; if that family is not installed, GDI+
            // substitutes another, which changes text widths and wrapping.
            Font font = new System.Drawing.Font("华文细黑", 15);
            Font font2 = new System.Drawing.Font("华文细黑", 12);
            Font font3 = new System.Drawing.Font("华文细黑", 20);
            Brush brush = new SolidBrush(Color.Black);
            Brush brush1 = new SolidBrush(Color.Red);
            Brush brush3 = new SolidBrush(Color.White);
            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Near;
            format.LineAlignment = StringAlignment.Near;
            // Each text goes into a 50 px high layout box; DrawString wraps inside the box and
            // clips what falls outside it, so a long title shows only the lines that fit.
            graphics.DrawString(letter, font, brush, new Rectangle(90, image.Height - 735, image.Width - 90, 50), format);
            graphics.DrawString(type, font2, brush, new Rectangle(29, image.Height - 730, image.Width - 30, 50), format);
            // double.ToString follows the current culture and drops trailing zeros, so 19.90
            // prints as 19.9 and 20.0 as 20.
            graphics.DrawString(quanHouJia.ToString(), font3, brush1, new Rectangle(30, image.Height - 675, image.Width - 30, 50), format);
            graphics.DrawString(yuanJia.ToString(), font, brush, new Rectangle(65, image.Height - 647, image.Width - 100, 50), format);
            // Convert.ToInt32 rounds to the nearest whole number with halves to even: 30 - 19.9
            // gives 10, 30 - 17.5 = 12.5 gives 12, and a coupon price above the original gives a
            // negative amount.
            var Yhj = Convert.ToInt32(yuanJia - quanHouJia);
            graphics.DrawString(Yhj.ToString() + "元", font3, brush3, new Rectangle(322, image.Height - 665, 320, 50), format);
            // Drawing objects are released before saving; image stays open because it is saved
            // below.
            graphics.Dispose();
            graphics = null;
            font.Dispose();
            font2.Dispose();
            font3.Dispose();
            brush1.Dispose();
            brush3.Dispose();
            format.Dispose();
            brush.Dispose();
            brush = null;
            // The name keeps the template's extension, .jpg for the configured templates, though
            // the bytes are PNG; ImageWatermark later checks this extension, and .jpg passes.
            wordPath = System.IO.Path.GetDirectoryName(path) + "/" + timeStr + ext;
            //解决带字水印png图片无法加高质量
            MemoryStream ms = new MemoryStream();
            image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            ms.Position = 0;
            Image img = Image.FromStream(ms);
            //------------------------------------
            img.Save(wordPath, System.Drawing.Imaging.ImageFormat.Png);
            // Disposing image releases the lock on the template file.
            image.Dispose();
            image = null;
            img.Dispose();
            img = null;
            ms.Dispose();
            ms = null;

            return wordPath;
        }
        /// <summary>
        /// Same drawing as LetterWatermarkSmall with larger fonts (18, 13 and 25) and every box
        /// raised 190 px, e.g. the title box top at image.Height - 925 instead of - 735. All boxes
        /// are image.Width - 100 wide except the difference, which gets 100 px instead of 320, so a
        /// long amount wraps or is clipped sooner.
        /// </summary>
        public string LetterWatermarkLong(string type, string path, string letter, double yuanJia, double quanHouJia)
        {
            int size = 0;
            string ext = System.IO.Path.GetExtension(path);
            string wordPath = string.Empty;

            DateTime dt = DateTime.Now;
            string timeStr = dt.Year.ToString() + dt.Month.ToString() +
                dt.Day.ToString() + dt.Hour.ToString() +
                dt.Minute.ToString() + dt.Second.ToString() +
                dt.Millisecond.ToString() + Guid.NewGuid().ToString("N");
            Image image = Image.FromFile(path);
            Graphics graphics = Graphics.FromImage(image);
            Font font = new System.Drawing.Font("华文细黑", 18);
            Font font2 = new System.Drawing.Font("华文细黑", 13);
            Font font3 = new System.Drawing.Font("华文细黑", 25);
            Brush brush = new SolidBrush(Color.Black);
            Brush brush1 = new SolidBrush(Color.Red);
            Brush brush3 = new SolidBrush(Color.White);
            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Near;
            format.LineAlignment = StringAlignment.Near;
            graphics.DrawString(letter, font, brush, new Rectangle(90, image.Height - 885-40, image.Width - 100, 50), format);
            graphics.DrawString(type, font2, brush, new Rectangle(29, image.Height - 880-40, image.Width - 100, 50), format);
            graphics.DrawString(quanHouJia.ToString(), font3, brush1, new Rectangle(30, image.Height - 825-40, image.Width - 100, 50), format);
            graphics.DrawString(yuanJia.ToString(), font, brush, new Rectangle(65, image.Height - 797-40, image.Width - 100, 50), format);
            // Rounded half to even, as in LetterWatermarkSmall.
            var Yhj = Convert.ToInt32(yuanJia - quanHouJia);
            graphics.DrawString(Yhj.ToString() + "元", font3, brush3, new Rectangle(322, image.Height - 815-40, 100, 50), format);
            graphics.Dispose();
            graphics = null;
            font.Dispose();
            font2.Dispose();
            font3.Dispose();
            brush1.Dispose();
            brush3.Dispose();
            format.Dispose();
            brush.Dispose();
            brush = null;
            wordPath = System.IO.Path.GetDirectoryName(path) + "/" + timeStr + ext;
            //解决带字水印png图片无法加高质量
            MemoryStream ms = new MemoryStream();
            image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            ms.Position = 0;
            Image img = Image.FromStream(ms);
            //------------------------------------
            img.Save(wordPath, System.Drawing.Imaging.ImageFormat.Png);
            image.Dispose();
            image = null;
            img.Dispose();
            img = null;
            ms.Dispose();
            ms = null;

            return wordPath;
        }
        /// <summary>
        /// 旧的方式，按照合成图一样大小
        /// </summary>
        /// <param name="path">路径</param>
        /// <param name="letter">文字</param>
        /// <param name="color">文字颜色</param>
        /// <param name="location">水印位置</param>
        /// <param name="whiteSpace">白边大小</param>
        /// <returns></returns>
        public string LetterWatermark(string path, string letter, Color color, string location, int whiteSpace)
        {
            // Draws letter in the given color into the bottom whiteSpace pixels, in a box over the
            // left three fifths of the width, adds a fixed red line six text heights below the
            // box's top, and writes PNG data beside the input with the input's extension. The
            // extension check is case-sensitive, and any other extension returns an empty string.
            int size = 0;
            string ext = System.IO.Path.GetExtension(path);
            string wordPath = string.Empty;
            if (ext == ".jpg" || ext == ".bmp" || ext == ".jpeg" || ext == ".png")
            {
                DateTime dt = DateTime.Now;
                string timeStr = dt.Year.ToString() + dt.Month.ToString() +
                    dt.Day.ToString() + dt.Hour.ToString() +
                    dt.Minute.ToString() + dt.Second.ToString() +
                    dt.Millisecond.ToString() + Guid.NewGuid().ToString("N");
                Image image = Image.FromFile(path);
                // The font size follows the picture width: above 700 it is 24, 601 to 700 is 23,
                // 501 to 600 is 22, 400 to 500 is 20 and below 400 is 15, so an 800-wide photo
                // gets 24 and a 450-wide one 20.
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
                Graphics graphics = Graphics.FromImage(image);
                // Calls the float overload with the font size as width and the character count as
                // height.
                ArrayList location1 = GetLocation(location, image, size, letter.Length);
                Font font = new System.Drawing.Font("华文细黑", size);
                Brush brush = new SolidBrush(color);
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Near;
                format.LineAlignment = StringAlignment.Near;
                // The box is whiteSpace high and starts whiteSpace px above the bottom, so text
                // needing more lines than fit is clipped at the picture's bottom edge.
                graphics.DrawString(letter, font, brush,
                                    new Rectangle(0, image.Height - whiteSpace,
                                                  image.Width * 3 / 5, whiteSpace),
                                                  format);
                brush.Dispose();
                brush = new SolidBrush(Color.Red);
                // The measured height of a two-character sample serves as one line height, rounded
                // by Convert.ToInt32; the red line starts six of them below the box top, minus 15
                // px. With a 30 px height and whiteSpace 300 that is image.Height - 300 + 180 - 15
                // = image.Height - 135.
                SizeF size1 = graphics.MeasureString("识别", font);
                graphics.DrawString("--长按识别二维码去购物--", font, brush,
                              new Rectangle(0, image.Height - whiteSpace + 6 * System.Convert.ToInt32(size1.Height) - 15,
                                            image.Width * 2 / 3, whiteSpace), format);
                graphics.Dispose();
                graphics = null;
                font.Dispose();
                format.Dispose();
                brush.Dispose();
                brush = null;
                wordPath = System.IO.Path.GetDirectoryName(path) + "/" + timeStr + ext;
                //解决带字水印png图片无法加高质量
                MemoryStream ms = new MemoryStream();
                image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                ms.Position = 0;
                Image img = Image.FromStream(ms);
                //------------------------------------
                img.Save(wordPath, System.Drawing.Imaging.ImageFormat.Png);
                image.Dispose();
                image = null;
                img.Dispose();
                img = null;
                ms.Dispose();
                ms = null;
            }
            return wordPath;
        }
        /// <summary>
        /// Variant of LetterWatermark with a fixed 12-point font that adds, below the red line, a
        /// BlueViolet dashed rule seven line heights down and the ruanwen text in the given color
        /// eight line heights down. Both of these boxes use the full image width instead of three
        /// fifths. Its brushes are disposed only after the file is written.
        /// </summary>
        public string LetterWatermark_400_400(string path, string letter, Color color, string location, int whiteSpace, string ruanwen)
        {
            int size = 0;
            string ext = System.IO.Path.GetExtension(path);
            string wordPath = string.Empty;
            if (ext == ".jpg" || ext == ".bmp" || ext == ".jpeg" || ext == ".png")
            {
                DateTime dt = DateTime.Now;
                string timeStr = dt.Year.ToString() + dt.Month.ToString() +
                    dt.Day.ToString() + dt.Hour.ToString() +
                    dt.Minute.ToString() + dt.Second.ToString() +
                    dt.Millisecond.ToString() + Guid.NewGuid().ToString("N");
                Image image = Image.FromFile(path);
                // Fixed size regardless of width, unlike LetterWatermark's width brackets.
                size = 12;

                Graphics graphics = Graphics.FromImage(image);
                ArrayList location1 = GetLocation(location, image, size, letter.Length);
                Font font = new System.Drawing.Font("华文细黑", size);
                Brush brush = new SolidBrush(color);
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Near;
                format.LineAlignment = StringAlignment.Near;
                graphics.DrawString(letter, font, brush,
                                    new Rectangle(0, image.Height - whiteSpace,
                                                  image.Width * 3 / 5, whiteSpace),
                                                  format);
                brush.Dispose();
                brush = new SolidBrush(Color.Red);
                Brush brush2 = new SolidBrush(color);
                SizeF size1 = graphics.MeasureString("识别", font);
                graphics.DrawString("--长按识别二维码去购物--", font, brush,
                              new Rectangle(0, image.Height - whiteSpace + 6 * System.Convert.ToInt32(size1.Height) - 15,
                                            image.Width * 2 / 3, whiteSpace), format);
                Brush brush3 = new SolidBrush(Color.BlueViolet);
                 graphics.DrawString("-------------------------------------------------------------------------", font, brush3,
                              new Rectangle(0, image.Height - whiteSpace + 7 * System.Convert.ToInt32(size1.Height) - 15,
                                            image.Width, whiteSpace), format);
                 // For a 20 px line height and whiteSpace 240, ruanwen starts at image.Height -
                 // 240 + 160 - 15 = image.Height - 95, so anything beyond those last 95 px is cut
                 // off at the picture's bottom edge.
                 graphics.DrawString(ruanwen, font, brush2,
                              new Rectangle(0, image.Height - whiteSpace + 8 * System.Convert.ToInt32(size1.Height) - 15,
                                            image.Width, whiteSpace), format);

                graphics.Dispose();
                graphics = null;
                font.Dispose();
                format.Dispose();
                wordPath = System.IO.Path.GetDirectoryName(path) + "/" + timeStr + ext;
                //解决带字水印png图片无法加高质量
                MemoryStream ms = new MemoryStream();
                image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                ms.Position = 0;
                Image img = Image.FromStream(ms);
                //------------------------------------
                img.Save(wordPath, System.Drawing.Imaging.ImageFormat.Png);
                image.Dispose();
                image = null;
                img.Dispose();
                img = null;
                ms.Dispose();
                ms = null;
                brush.Dispose();
                brush = null;
               brush2.Dispose();
                brush2 = null;
                brush3.Dispose();
                brush3 = null;
            }
            return wordPath;
        }
        /// <summary>
        /// 获取位置
        /// </summary>
        /// <param name="location"></param>
        /// <param name="img"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        private ArrayList GetLocation(string location, Image img, int width,int height)
        {
            // Computes a text position from a font size passed as width and a character count
            // passed as height, taking width*height as the text's pixel width; the products are
            // divided as integers before being stored as float.
            ArrayList arr = new ArrayList();
            float x = 10, y = 10;
            if (location == "LT")
            {
                arr.Add(x);
                arr.Add(y);
            }
            else if (location == "T")
            {
                // Example: a 700-wide picture, size 20 and 30 characters give x = 350 - 600/2 =
                // 50, with y left at 10.
                x = img.Width / 2 - width * height / 2;
                arr.Add(x);
                arr.Add(y);
            }
            else if (location == "RT")
            {
                // Only x changes here; y keeps its starting value of 10.
                x = img.Width - width * height;
            }
            else if (location == "LC")
            {

                // Only y changes here; x keeps its starting value of 10.
                y = img.Height / 2;
            }
            else if (location == "C")
            {
                x = img.Width / 2 - width * height / 2;
                y = img.Height / 2;
            }
            else if (location == "RC")
            {
                // Only the character count is subtracted here, not the product used by the other
                // codes.
                x = img.Width - height;
                y = img.Height / 2;
            }
            else if (location == "LB")
            {
                // x is a fixed 40 and y sits the font size plus 70 px above the bottom: size 24 on
                // a 1000-high picture gives 906.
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
                // Unmatched codes: right-aligned by the estimated text width and the font size
                // plus 5 px above the bottom.
                x = img.Width - width * height;
                y = img.Height - width - 5;
            }
            arr.Add(x);
            arr.Add(y);
            return arr;
        }
        /// <summary>
        /// 给图片底部添加白边
        /// </summary>
        /// <param name="imgPath">原图路径</param>
        /// <param name="whiteSpaceHeight">白边高度</param>
        /// <param name="errMsg">参数输出</param>
        /// <returns></returns>
        public string FillWhiteSpace(string imgPath, int whiteSpaceHeight, out string errMsg)
        {
            //获取保存路径
            string savePath = string.Empty;
            // Writes a copy of the picture, same width, with whiteSpaceHeight white rows added
            // below, as PNG data beside it under a new name with the lowercased extension, so
            // later case-sensitive extension checks pass. An 800x800 photo with 350 gives
            // 800x1150. Other extensions return an empty path with an empty errMsg. On an
            // exception, errMsg gets the path chosen so far, the stack trace goes to the console,
            // and the exception is rethrown.
            try
            {
                string ext = System.IO.Path.GetExtension(imgPath).ToLower();
                if (ext == ".jpg" || ext == ".bmp" || ext == ".jpeg" || ext == ".png")
                {
                    DateTime dt = DateTime.Now;
                    string timeStr = dt.Year.ToString() + dt.Month.ToString() +
                        dt.Day.ToString() + dt.Hour.ToString() +
                        dt.Minute.ToString() + dt.Second.ToString() +
                        dt.Millisecond.ToString() + Guid.NewGuid().ToString("N");
                    savePath = System.IO.Path.GetDirectoryName(imgPath) + "/" + timeStr + ext;
                    Bitmap bitm = new Bitmap(imgPath);
                    Image img = bitm;
                    //解决高清图无法添加水印
                    if (bitm.HorizontalResolution < 96 && bitm.VerticalResolution < 96)
                    {
                        // Runs only when both resolutions are below 96 dpi: the picture is
                        // reopened from a stream, set to 96x96 dpi and copied through a GDI bitmap
                        // handle, so img becomes an independent copy and the file stream is
                        // closed. A picture below 96 dpi on only one axis keeps its own values.
                        bitm.Dispose();
                        bitm = null;
                        img.Dispose();
                        img = null;
                        //first,将原始图片文件转换为Bitmap

                        FileStream fs = new System.IO.FileStream(imgPath, FileMode.Open, FileAccess.Read);
                        Bitmap bitmap = new System.Drawing.Bitmap(fs);
                        bitmap.SetResolution(96, 96);
                        // GetHbitmap creates a GDI handle that this code owns; FromHbitmap copies
                        // its pixels, which lets DeleteObject free the handle at the end of this
                        // block.
                        IntPtr hBitmap = bitmap.GetHbitmap();
                        //设置图片分辨率，将图片使用96x96分辨率
                        img = System.Drawing.Image.FromHbitmap(hBitmap);
                        bitmap.Dispose();
                        bitmap = null;
                        fs.Close();
                        fs.Dispose();
                        fs = null;
                        DeleteObject(hBitmap);
                    }
                    //原始图片的宽，高，水平分辨率，垂直分辨率
                    int width = img.Width;
                    int height = img.Height;
                    float hResolution = img.HorizontalResolution;
                    float vResolution = img.VerticalResolution;

                    //拷贝原始图作为背景图
                    Bitmap bmp1 = new Bitmap(width, height + whiteSpaceHeight, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    // The canvas takes the source's dpi because DrawImage(img, 0, 0) draws at
                    // physical size; with matching dpi the photo lands pixel for pixel instead of
                    // being scaled.
                    bmp1.SetResolution(hResolution, vResolution);

                    Graphics g = Graphics.FromImage(bmp1);
                    Rectangle destRect = new Rectangle(0, 0, width, height + whiteSpaceHeight);
                    Brush whiteColor = new SolidBrush(Color.White);
                    // The white fill comes before the photo, so the strip is white and transparent
                    // parts of a PNG also end up white on the 24-bit canvas, which has no alpha
                    // channel.
                    g.FillRectangle(whiteColor, destRect);  //填充白色矩形
                    g.DrawImage(img, 0, 0);
                    whiteColor.Dispose();

                    //将原图片合并至背景图上
                    g.Dispose(); //释放imgDest资源
                    g = null;
                    GC.Collect();
                    img.Dispose();   //释放原始图份资源
                    img = null;

                    //保存图片
                    Image savebitmap = bmp1;
                    //-------------------------------------------
                    //解决png图片无法加高质量
                    MemoryStream ms = new MemoryStream();
                    // Encoded as PNG whatever the extension, like the other writers.
                    savebitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    ms.Position = 0;
                    Image img1 = Image.FromStream(ms);
                    img1.Save(savePath, System.Drawing.Imaging.ImageFormat.Png);
                    savebitmap.Dispose();
                    savebitmap = null;
                    img1.Dispose();
                    img1 = null;
                    ms.Dispose();
                    ms = null;
                    //------------------------------------
                    //释放资源
                    bmp1.Dispose();
                    bmp1 = null;
                    // Outside the low-resolution branch bitm and img are the same object, already
                    // disposed above, and a second Dispose has no further effect.
                    if (bitm != null)
                    {
                        bitm.Dispose();
                        bitm = null;
                    }

                }
                errMsg = "";
                return savePath;
            }
            catch (Exception ex)
            {
                // errMsg receives the save path chosen so far, which is still empty if the failure
                // came before it was built.
                errMsg = savePath;
                Console.Write(ex.StackTrace);
                throw ex;
            }
        }
        /// <summary>
        /// 根据所传字符生成二维码图片
        /// </summary>
        /// <param name="str">二维码内容</param>
        /// <param name="savePath">背景图片地址</param>
        /// <returns></returns>
        public string QrcodePicCreateErWeiMa(string str, string savePath)
        {
            //生成二维码图片
            DateTime dt = DateTime.Now;
            // Produces the same unpadded time name plus GUID as the other writers.
            string timeStr = dt.Year.ToString() + dt.Month.ToString() +
                dt.Day.ToString() + dt.Hour.ToString() +
                dt.Minute.ToString() + dt.Second.ToString() +
                dt.Millisecond.ToString() + Guid.NewGuid().ToString("N");
            // Encodes str with generateImg, resamples it to a fixed 100x100 and writes it as BMP
            // in the folder of savePath. savePath must name a readable picture, because it is
            // loaded before the code is written.
            Image erweimaImg = generateImg(str);
            //加载背景图
            Image backImg = Image.FromFile(savePath);
            // new Bitmap(image, w, h) resamples whatever size the encoder produced, so a longer
            // str gives denser modules in the same 100 px.
            Image pic = new Bitmap(erweimaImg, 100, 100);
            // The .bmp extension is used whatever the background's type; ImageWatermark accepts it
            // because only the background's extension is checked.
            string newSavePath = System.IO.Path.GetDirectoryName(savePath) + "/" + timeStr + ".bmp";
            //解决产生的png图片中二维码会有黑点问题
            MemoryStream ms = new MemoryStream();
            pic.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
            ms.Position = 0;
            Image img = Image.FromStream(ms);
            img.Save(newSavePath, System.Drawing.Imaging.ImageFormat.Bmp);
            //------------------------------------               
            img.Dispose();
            img = null;
            ms.Dispose();
            ms = null;
            //释放图片
            erweimaImg.Dispose();
            backImg.Dispose();
            pic.Dispose();
            erweimaImg = null;
            backImg = null;
            pic = null;
            return newSavePath;
        }
        /// <summary>
        /// 根据所传字符生成二维码图片
        /// </summary>
        /// <param name="str">二维码内容</param>
        /// <param name="savePath">背景图片地址</param>
        /// <returns></returns>
        public string QrcodePicCreate(string str, string savePath)
        {
            //生成二维码图片
            DateTime dt = DateTime.Now;
            // Same as QrcodePicCreateErWeiMa except that the code's side is two fifths of the
            // background width minus 30 px: 800 wide gives 290, 400 wide gives 130. A background
            // 75 px wide or narrower gives a side of zero or less, which the Bitmap constructor
            // rejects.
            string timeStr = dt.Year.ToString() + dt.Month.ToString() +
                dt.Day.ToString() + dt.Hour.ToString() +
                dt.Minute.ToString() + dt.Second.ToString() +
                dt.Millisecond.ToString() + Guid.NewGuid().ToString("N");
            Image erweimaImg = generateImg(str);
            //加载背景图
            Image backImg = Image.FromFile(savePath);
            //二维码稍微小于背景图宽度
            Image pic = new Bitmap(erweimaImg, backImg.Width * 2 / 5-30, backImg.Width * 2 / 5-30);
            string newSavePath = System.IO.Path.GetDirectoryName(savePath) + "/" + timeStr +".bmp";
            //解决产生的png图片中二维码会有黑点问题
            MemoryStream ms = new MemoryStream();
            pic.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
            ms.Position = 0;
            Image img = Image.FromStream(ms);
            img.Save(newSavePath, System.Drawing.Imaging.ImageFormat.Bmp);
            //------------------------------------               
            img.Dispose();
            img = null;
            ms.Dispose();
            ms = null;
            //释放图片
            erweimaImg.Dispose();
            backImg.Dispose();
            pic.Dispose();
            erweimaImg = null;
            backImg = null;
            pic = null;
            return newSavePath;
        }

        /// <summary>
        /// 根据所传文字生成二维码
        /// </summary>
        /// <param name="str">二维码内容</param>
        /// <returns></returns>
        private Image generateImg(string str)
        {
            // Byte mode with UTF-8 lets any text, including Chinese, be encoded. Scale 6 makes
            // each module 6 px square, version 0 leaves the version to the encoder so the image
            // grows with the text, and level M lets readers recover from partial damage. Both
            // callers resize the result to a fixed side.
            QRCodeEncoder encoder = new QRCodeEncoder();
            //设置编码模式
            encoder.QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE;
            //设置编码测量度
            encoder.QRCodeScale = 6;
            //设置编码版本，这里为0不固定版本号
            encoder.QRCodeVersion = 0;
            //设置纠错等级
            encoder.QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.M;
            return encoder.Encode(str, System.Text.Encoding.UTF8);
        }
        /// <summary>
        /// Template for mergeImgSmall, built from the startup folder when the instance is created;
        /// every intermediate of that chain is written into this config folder.
        /// </summary>
        public string ErWeiMaImageUrlSmall = System.Windows.Forms.Application.StartupPath + "/config/erweimaimagenewsmall.jpg";
        /// <summary>
        /// Template for mergeImgLong, whose text offsets assume this template's height in the same
        /// way.
        /// </summary>
        public string ErWeiMaImageUrlLong = System.Windows.Forms.Application.StartupPath + "/config/erweimaimagenewlong.jpg";
    }
}
