/*
 * Builds a promotional poster from a product picture through a chain of temporary files.
 * FillWhiteSpace adds a white band under the picture. ImageWatermark pastes first a template image
 * and later a QR code onto it. Most LetterWatermark methods draw title, price and copy text, and
 * the QrcodePicCreate methods render a QR code to a resized BMP. Each step reads its input from
 * disk, writes a new uniquely named file in the input's directory and returns that path, which the
 * next step takes as its input. mergeImg_400X400 and mergeImg1111 run the chain in a fixed order,
 * delete each intermediate file and return only the final poster's path.
 */
using System;
using System.Collections;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using ThoughtWorks.QRCode.Codec;



namespace 鹊桥采集
{
    /// <summary>
    /// Holds no instance fields, so every method depends only on its arguments and on the files
    /// they name.
    /// </summary>
    public class ImageClassOld
    {
        #region 约束
        /// <summary>
        /// FillWhiteSpace calls this to free the HBITMAP that Bitmap.GetHbitmap creates; disposing
        /// the managed Bitmap does not release that GDI handle.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
        #endregion

        #region 图片合成--推广二维码
        /// <summary>
        /// 贴背景图，贴文字，贴二维码
        /// </summary>
        /// <param name="ChuShiTuPianPath">初始化图片路径包括背景文件这</param>
        /// <param name="title">标题</param>
        /// <param name="yuanJia">原价</param>
        /// <param name="cut">优惠卷</param>
        /// <param name="quanHouJia">券后价</param>
        /// <param name="erWeiMa">二维码地址</param>
        public string mergeImg_400X400(string ChuShiTuPianPath, string title, double yuanJia, double cut, double quanHouJia, string erWeiMa, string ruanwen)
        {
            // Titles longer than 35 characters are cut to their first 35 before drawing; a null
            // title throws NullReferenceException here.
            if (title.Length > 35)
            {
                title = title.Substring(0, 35);
            }
            string errmsg = null;
            // Adds a 260 px white band under the picture: a 400x400 source becomes 400x660, with
            // the band covering rows 400 to 659.
            string picStr = FillWhiteSpace(ChuShiTuPianPath, 260, out errmsg);

           

            // "TOTAL" pastes the template at (0, 400), so for a 400 px tall picture its top edge
            // meets the first band row; the template must exist in the config folder under
            // Application.StartupPath.
            string addiWaterMarkPath = ImageWatermark(picStr, Application.StartupPath + "/config/erweimatmp.png", "TOTAL");
            // Title, prices and copy text are drawn at fixed coordinates inside the band; 160 is
            // the height of each text box, not the band height.
            string letterPath = LetterWatermark_400_400_Moban(addiWaterMarkPath, title, System.Drawing.Color.Black, "LB_Moban", 160, yuanJia, cut, quanHouJia, ruanwen);

          
            // The QR size comes from letterPath's width: a 400 px wide poster gives 400*2/5 - 40 =
            // 120 px square, written as a BMP.
            string QrCodeImgPath = QrcodePicCreate_Moban(erWeiMa, letterPath);
            // RT_Moban puts that 120 px QR at x = 400 - 120 - 25 = 255, y = 420, so it covers rows
            // 420 to 539 of a 660 px poster.
            string resultPath = ImageWatermark(letterPath, @QrCodeImgPath, "RT_Moban");
            // These deletes succeed only because each helper disposed the images it opened with
            // Image.FromFile, which keeps a file locked until disposal; an exception earlier in
            // the chain leaves the temporary files on disk.
            File.Delete(picStr);
            File.Delete(addiWaterMarkPath);
            File.Delete(letterPath);
            File.Delete(QrCodeImgPath);
            // resultPath lies in the source picture's directory and holds PNG data whatever
            // extension it carries.
            return resultPath;
        }

        /// <summary>
        /// 贴背景图，贴二维码
        /// </summary>
        /// <param name="ChuShiTuPianPath">初始化图片路径包括背景文件这</param>
        /// <param name="erWeiMa">二维码地址</param>
        public string mergeImg1111(string ChuShiTuPianPath, string erWeiMa)
        {
 
            string errmsg = null;
            // Same 260 px band as in mergeImg_400X400, giving 400x660 for a 400x400 source.
            string picStr = FillWhiteSpace(ChuShiTuPianPath, 260, out errmsg);

         

            // A different template, erweimatmp1111.png, is pasted at (0, 400).
            string addiWaterMarkPath = ImageWatermark(picStr, Application.StartupPath + "/config/erweimatmp1111.png", "TOTAL");

            // LetterWatermark_400_400_Moban1111 draws no text, so this produces a PNG copy of the
            // templated picture under a new name; the empty title and zero prices are not
            // rendered.
            string letterPath = LetterWatermark_400_400_Moban1111(addiWaterMarkPath, "", System.Drawing.Color.Black, "LB_Moban"
                , 160, 0, 0,"");

            // Same QR size as in mergeImg_400X400: 120 px square for a 400 px wide poster.
            string QrCodeImgPath = QrcodePicCreate_Moban(erWeiMa, letterPath);
            // Location "1111" places the QR at x = 400 - 120 - 75 = 205, y = 395, which is five
            // rows above the band start of a 400 px tall picture.
            string resultPath = ImageWatermark(letterPath, @QrCodeImgPath, "1111");
            // The four intermediates are removed as in mergeImg_400X400, so only resultPath
            // remains.
            File.Delete(picStr);
            File.Delete(addiWaterMarkPath);
            File.Delete(letterPath);
            File.Delete(QrCodeImgPath);
            return resultPath;
        }
        #endregion

        #region 图片水印
        /// <summary>
        /// 给图片添加水印 
        /// </summary> 
        /// <param name="path">图片全路径</param> 
        /// <param name="waterpath">水印路径</param> 
        /// <param name="location">水印位置 LT，T，RT，LC，C，RC，LB，B，RB</param>
        public string ImageWatermark(string path, string waterpath, string location)
        {
            //获取图片的扩展名 
            string ex = System.IO.Path.GetExtension(path);
            // Stays empty when the extension check fails, so an unsupported file yields "" and no
            // output. The check is case-sensitive, so ".JPG" is refused here; the lower-case
            // extensions produced by FillWhiteSpace keep the merge chains inside the accepted set.
            string savepath = string.Empty;
            //判断需要添加水印的图片的格式 
            if (ex == ".jpg" || ex == ".bmp" || ex == ".jpeg" || ex == ".png")
            {
                //建立日期 + 文件名 新文件名方式 
                DateTime nowTime = DateTime.Now;
                // The timestamp parts are joined without zero padding, so the prefix alone can
                // repeat (month 1 day 12 and month 11 day 2 both give "112"). The 32-hex-digit
                // GUID suffix is what keeps names unique.
                String newname =
                    nowTime.Year.ToString() +
                    nowTime.Month.ToString() +
                    nowTime.Day.ToString() +
                    nowTime.Hour.ToString() +
                    nowTime.Minute.ToString() +
                    nowTime.Second.ToString() +
                    nowTime.Millisecond.ToString() + Guid.NewGuid().ToString("N");
                //打开欲添加水印的图片 
                System.Drawing.Image img = System.Drawing.Image.FromFile(path);
                //打开水印图片 
                System.Drawing.Image waterimg = System.Drawing.Image.FromFile(waterpath);

                // Graphics.FromImage throws for images with an indexed pixel format, so a
                // palette-based input fails here.
                Graphics g = System.Drawing.Graphics.FromImage(img);
                // GetLocation returns boxed ints, X at index 0 and Y at index 1, which the next
                // line reads back through ToString and int.Parse.
                ArrayList arrLocat = GetLocation(location, img, waterimg);
                //设置绘制跳的原点，第1个参数：原点的X轴坐标，第2个参数：原点的Y轴坐标 
                g.DrawImage(waterimg, new Rectangle(int.Parse(arrLocat[0].ToString()), int.Parse(arrLocat[1].ToString()), waterimg.Width, waterimg.Height));
                // Releasing the watermark here frees its file, so the caller may delete it once
                // this method returns.
                waterimg.Dispose();
                waterimg = null;
                g.Dispose();
                g = null;

                //保存文件 
                savepath = System.IO.Path.GetDirectoryName(path) + "/" + newname + ex;

                // The image is encoded to PNG in memory and decoded again, and that copy is what
                // gets written, so the file holds PNG data even when savepath ends in .jpg or
                // .bmp.
                MemoryStream ms = new MemoryStream();
                img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                ms.Position = 0;
                Image tempWaterImage = Image.FromStream(ms);
                tempWaterImage.Save(savepath, System.Drawing.Imaging.ImageFormat.Png);

                // Disposal order matters here. An image from Image.FromStream needs its stream
                // open while the image lives, so ms is disposed last, and disposing img releases
                // the lock that FromFile holds on path.
                img.Dispose();
                img = null;
                tempWaterImage.Dispose();
                tempWaterImage = null;
                ms.Dispose();
                ms = null;

            }
            return savepath;
        }


        /// <summary>
        /// 获取水印位置
        /// </summary>
        /// <param name="location"></param>
        /// <param name="img"></param>
        /// <param name="waterimg"></param>
        /// <returns></returns>
        private ArrayList GetLocation(string location, System.Drawing.Image img, System.Drawing.Image waterimg)
        {
            // Coordinates are the watermark's top-left corner in pixels; centered placements turn
            // negative when the watermark is larger than the image.
            ArrayList arrLocation = new ArrayList();
            int coordinateX = 0;
            int coordinateY = 0;
            //左上 
            if (location == "LT")
            {
                coordinateX = 10;
                coordinateY = 10;
            }
            //中上 
            else if (location == "T")
            {
                // Each half is truncated separately by integer division: a 401 px image and a 120
                // px watermark give 200 - 60 = 140.
                coordinateX = img.Width / 2 - waterimg.Width / 2;
                // Centers the watermark horizontally, 10 px below the top edge like "LT".
                coordinateY = 10;
            }
            //右上 
            else if (location == "RT")
            {
                coordinateX = img.Width - waterimg.Width - 10;
                // RT keeps a 10 px right margin but uses a fixed y of 410 rather than a top
                // offset, so it lands in the band of a 400 px tall picture.
                coordinateY = 410;
            }
            else if (location == "RT_Moban")
            {
                // The y of 420 and the 25 px right margin are fixed whatever the image height, so
                // a poster shorter than 420 plus the watermark height clips the watermark.
                coordinateX = img.Width - waterimg.Width - 25;
                coordinateY = 420;
            }
            //右上 
            else if (location == "1111")
            {
                // Used by mergeImg1111: 75 px right margin, fixed y of 395.
                coordinateX = img.Width - waterimg.Width - 75;
                coordinateY = 395;
            }
            //左中 
            else if (location == "LC")
            {
                coordinateX = 10;
                coordinateY = img.Height / 2 - waterimg.Height / 2; ;
            }
            //正中 
            else if (location == "C")
            {
                coordinateX = img.Width / 2 - waterimg.Width / 2;
                coordinateY = img.Height / 2 - waterimg.Height / 2;
            }
            //右中 
            else if (location == "RC")
            {
                // Unlike RT and RB, RC leaves no right margin: the watermark's right edge touches
                // the image edge.
                coordinateX = img.Width - waterimg.Width;
                coordinateY = img.Height / 2 - waterimg.Height / 2;
            }
            //左下 
            else if (location == "LB")
            {
                coordinateX = 10;
                coordinateY = img.Height - waterimg.Height;
            }
            //中下 
            else if (location == "B")
            {
                coordinateX = img.Width / 2 - waterimg.Width / 2;
                coordinateY = img.Height - waterimg.Height;
            }
            //右下 
            else if (location == "RB")
            {
                coordinateX = img.Width - waterimg.Width - 10;
                // Centers the watermark vertically within the bottom 320 rows: a 660 px image with
                // a 120 px watermark gives y = 660 - 320 + 100 = 440.
                coordinateY = img.Height - 320 + (320 - waterimg.Height) / 2;
            }
            else if (location == "TOTAL")
            {
                coordinateX = 0;
                // Pastes a full-width template from the left edge at y = 400, the first band row
                // for a 400 px tall picture.
                coordinateY = 400;
            }
            else
            {
                // Any other string, including null or a misspelling, falls back to bottom-right
                // with no margin.
                coordinateX = img.Width - waterimg.Width;
                coordinateY = img.Height - waterimg.Height;
            }
            arrLocation.Add(coordinateX);
            arrLocation.Add(coordinateY);
            return arrLocation;
        }
        #endregion

        #region 文字在图片上呈现
        /// <summary>
        /// 图片上添加文字
        /// </summary>
        /// <param name="path"></param>
        /// <param name="letter"></param>
        /// <param name="color"></param>
        /// <param name="location"></param>
        public string LetterWatermark(string path, string letter, System.Drawing.Color color, string location, int whiteSpace)
        {
            // The font size in points is chosen from the image width below, and it is also passed
            // to GetLocation as an estimated character width.
            int font = 0;
            //获取图片的扩展名 
            string ex = System.IO.Path.GetExtension(path);
            string savepath = string.Empty;
            //判断需要添加水印的图片的格式 
            if (ex == ".jpg" || ex == ".bmp" || ex == ".jpeg" || ex == ".png")
            {
                //建立日期 + 文件名 新文件名方式 
                DateTime nowTime = DateTime.Now;
                String newname =
                    nowTime.Year.ToString() +
                    nowTime.Month.ToString() +
                    nowTime.Day.ToString() +
                    nowTime.Hour.ToString() +
                    nowTime.Minute.ToString() +
                    nowTime.Second.ToString() +
                    nowTime.Millisecond.ToString() + Guid.NewGuid().ToString("N");
                //打开欲添加水印的图片 
                System.Drawing.Image img = System.Drawing.Image.FromFile(path);

                // Width bands: over 700 gives 24, 601–700 gives 23, 501–600 gives 22, 400–500
                // gives 20 and under 400 gives 15, so a 400 px wide poster gets 20.
                if (img.Width > 600 && img.Width <= 700)
                {
                    font = 23;
                }
                else if (img.Width <= 600 && img.Width > 500)
                {
                    font = 22;
                }
                else if (img.Width > 700)
                {
                    font = 24;
                }
                else if (img.Width <= 500 && img.Width >= 400)
                {
                    font = 20;
                }
                else
                {
                    font = 15;
                }


                Graphics g = System.Drawing.Graphics.FromImage(img);
                // Here width receives the font size and height the title length, so GetLocation
                // estimates the text width as font size × character count.
                ArrayList arrLocat = GetLocation(location, img, font, letter.Length);

                //调整字体，大小 
                Font f = new System.Drawing.Font("华文细黑", font);
                Brush b = new SolidBrush(color);

                // Near/Near anchors text at the top-left of each layout rectangle; text wraps
                // inside the rectangle and is clipped at its bottom.
                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Near;
                sf.LineAlignment = StringAlignment.Near;

                // The title box starts at the first of the bottom whiteSpace rows and spans 3/5 of
                // the width: rows 400 to 659 and 240 px wide for a 400x660 image with whiteSpace
                // 260.
                g.DrawString(
                   letter, f, b,
                    new System.Drawing.Rectangle(0, img.Height - whiteSpace, img.Width * 3 / 5, whiteSpace),
                    sf);

                //画出固定的字符
                b.Dispose();
                b = new SolidBrush(Color.Red);
                // The rounded height of this sample string serves as one line height for placing
                // the hint: if it rounds to 20, the red hint starts 6*20 - 15 = 105 px below the
                // band top.
                SizeF size = g.MeasureString(
                        "识别", f);

                //画提示信息
                g.DrawString(
                   "--长按识别二维码去购物--", f, b,
                    new System.Drawing.Rectangle(0, img.Height - whiteSpace + 6 * Convert.ToInt32(size.Height) - 15, img.Width * 2 / 3, whiteSpace),
                    sf);

                g.Dispose();
                g = null;
                f.Dispose();
                sf.Dispose();
                b.Dispose();
                b = null;

                //保存文件 
                savepath = System.IO.Path.GetDirectoryName(path) + "/" + newname + ex;

                // Same in-memory PNG round trip and disposal order as in ImageWatermark, so the
                // file keeps the source extension but holds PNG data.
                MemoryStream ms = new MemoryStream();
                img.Save(ms, ImageFormat.Png);
                ms.Position = 0;   //添加这句，不然报错：参数无效
                Image waterMarkImage = Image.FromStream(ms);
                waterMarkImage.Save(savepath, System.Drawing.Imaging.ImageFormat.Png);

                img.Dispose();
                img = null;
                waterMarkImage.Dispose();
                waterMarkImage = null;
                ms.Dispose();
                ms = null;
            }
            return savepath;
        }


        /// <summary>
        /// Variant of LetterWatermark with a fixed 12 pt font. It stacks a separator and a copy
        /// text under the hint, each placed by multiples of the measured line height: the hint at 6
        /// lines − 15 px, the separator at 7 lines − 15 px and the copy at 8 lines − 15 px below
        /// the band top.
        /// </summary>
        public string LetterWatermark_400_400(string path, string letter, System.Drawing.Color color, string location, int whiteSpace,
            string ruanwen)
        {
            int font = 0;
            //获取图片的扩展名 
            string ex = System.IO.Path.GetExtension(path);
            string savepath = string.Empty;
            //判断需要添加水印的图片的格式 
            if (ex == ".jpg" || ex == ".bmp" || ex == ".jpeg" || ex == ".png")
            {
                //建立日期 + 文件名 新文件名方式 
                DateTime nowTime = DateTime.Now;
                String newname =
                    nowTime.Year.ToString() +
                    nowTime.Month.ToString() +
                    nowTime.Day.ToString() +
                    nowTime.Hour.ToString() +
                    nowTime.Minute.ToString() +
                    nowTime.Second.ToString() +
                    nowTime.Millisecond.ToString() + Guid.NewGuid().ToString("N");
                //打开欲添加水印的图片 
                System.Drawing.Image img = System.Drawing.Image.FromFile(path);


                font = 12;

                Graphics g = System.Drawing.Graphics.FromImage(img);
                ArrayList arrLocat = GetLocation(location, img, font, letter.Length);

                //调整字体，大小 
                Font f = new System.Drawing.Font("华文细黑", font);
                Brush b = new SolidBrush(color);

                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Near;
                sf.LineAlignment = StringAlignment.Near;

                g.DrawString(
                   letter, f, b,
                    new System.Drawing.Rectangle(0, img.Height - whiteSpace, img.Width * 3 / 5, whiteSpace),
                    sf);

                //画出固定的字符
                b.Dispose();
                b = new SolidBrush(Color.Red);
                // The copy text uses the caller's color, while the hint uses red.
                Brush ruanwenBrush = new SolidBrush(color);
                SizeF size = g.MeasureString(
                        "识别", f);

                //画提示信息
                g.DrawString(
                   "--长按识别二维码去购物--", f, b,
                    new System.Drawing.Rectangle(0, img.Height - whiteSpace + 6 * Convert.ToInt32(size.Height) - 15, img.Width * 2 / 3, whiteSpace),
                    sf);


                //画出分割线
                Brush fenGeLineBrush = new SolidBrush(Color.BlueViolet);
                // Separator and copy boxes span the full image width, unlike the title's 3/5.
                g.DrawString(
                   "-------------------------------------------------------------------------", f, fenGeLineBrush,
                    new System.Drawing.Rectangle(0, img.Height - whiteSpace + 7 * Convert.ToInt32(size.Height) - 15, img.Width, whiteSpace),
                    sf);


                //软文
                g.DrawString(ruanwen, f, ruanwenBrush,
                    new System.Drawing.Rectangle(0, img.Height - whiteSpace + 8 * Convert.ToInt32(size.Height) - 15, img.Width, whiteSpace),
                    sf);

                g.Dispose();
                g = null;
                f.Dispose();
                sf.Dispose();
                //保存文件 
                savepath = System.IO.Path.GetDirectoryName(path) + "/" + newname + ex;

                MemoryStream ms = new MemoryStream();
                img.Save(ms, ImageFormat.Png);
                ms.Position = 0;   //添加这句，不然报错：参数无效
                Image waterMarkImage = Image.FromStream(ms);
                waterMarkImage.Save(savepath, System.Drawing.Imaging.ImageFormat.Png);

                img.Dispose();
                img = null;
                waterMarkImage.Dispose();
                waterMarkImage = null;
                ms.Dispose();
                ms = null;
                b.Dispose();
                b = null;
                ruanwenBrush.Dispose();
                ruanwenBrush = null;
                fenGeLineBrush.Dispose();
                fenGeLineBrush = null;
            }
            return savepath;
        }


        /// <summary>
        /// Draws at absolute coordinates rather than relative to the band, so the layout lines up
        /// only when the band starts at y = 400. The title starts at y 420, the original price at
        /// (60, 500), the price after coupon at (138, 520), the coupon at (32, 530), the separator
        /// at 550 and the copy at 570. Each text gets its own font and brush, and the previous ones
        /// are disposed just before they are replaced.
        /// </summary>
        public string LetterWatermark_400_400_Moban(string path, string letter, System.Drawing.Color color, string location, int whiteSpace,
            double yuanjia, double cut, double quanhoujia, string ruanwen)
        {
            int font = 0;
            //获取图片的扩展名 
            string ex = System.IO.Path.GetExtension(path);
            string savepath = string.Empty;
            //判断需要添加水印的图片的格式 
            if (ex == ".jpg" || ex == ".bmp" || ex == ".jpeg" || ex == ".png")
            {
                //建立日期 + 文件名 新文件名方式 
                DateTime nowTime = DateTime.Now;
                String newname =
                    nowTime.Year.ToString() +
                    nowTime.Month.ToString() +
                    nowTime.Day.ToString() +
                    nowTime.Hour.ToString() +
                    nowTime.Minute.ToString() +
                    nowTime.Second.ToString() +
                    nowTime.Millisecond.ToString() + Guid.NewGuid().ToString("N");
                //打开欲添加水印的图片 
                System.Drawing.Image img = System.Drawing.Image.FromFile(path);


                // 13 pt is used for the title and again for the original price.
                font = 13;

                Graphics g = System.Drawing.Graphics.FromImage(img);
                ArrayList arrLocat = GetLocation(location, img, font, letter.Length);

                //调整字体，大小 
                Font f = new Font("微软雅黑", font);
                Brush b = new SolidBrush(color);

                // This top-left alignment is shared by all six DrawString calls below.
                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Near;
                // The title is drawn after ten leading spaces, which shift only its first line
                // right, since wrapped lines restart at x = 0.
                sf.LineAlignment = StringAlignment.Near;

                //绘制文字
                g.DrawString("          " + letter, f, b,
                    new System.Drawing.Rectangle(0, 420, img.Width * 3 / 5, whiteSpace),
                    sf);
                //画软文
                f.Dispose();
                // 12 pt serves both the copy text and the separator drawn after it.
                f = new Font("微软雅黑", 12);
                // The copy box starts at y 570, so with whiteSpace 160 it would extend to 730; on
                // a 660 px canvas only its first 90 rows can show.
                g.DrawString(ruanwen, f, b, new System.Drawing.Rectangle(0, 570, img.Width, whiteSpace), sf);

                //画出分割线
                b.Dispose();
                b = new SolidBrush(Color.DarkGoldenrod);
                // The separator sits 20 px above the copy and uses the DarkGoldenrod brush.
                g.DrawString("----------------------推荐理由----------------------", f, b, new System.Drawing.Rectangle(0, 550, img.Width, whiteSpace), sf);

                //画出原价
                f.Dispose();
                f = new System.Drawing.Font("黑体", font);
                b.Dispose();
                b = new SolidBrush(Color.Gray);
                // double.ToString follows the current culture and prints no trailing zeros: 39.90
                // prints as "39.9" and 20.0 as "20".
                g.DrawString(yuanjia.ToString(),
                   f, b,
                    new System.Drawing.Rectangle(60, 500, img.Width * 3 / 5, whiteSpace),
                    sf);

                //画出券后价
                f.Dispose();
                // The price after coupon is the largest text, at 22 pt in orange-red.
                f = new System.Drawing.Font("黑体", 22);
                b.Dispose();
                b = new SolidBrush(Color.OrangeRed);
                g.DrawString(quanhoujia.ToString(),
                   f, b,
                    new System.Drawing.Rectangle(138, 520, img.Width * 3 / 5, whiteSpace),
                    sf);


                //画出优惠券
                f.Dispose();
                f = new System.Drawing.Font("黑体", 11);
                b.Dispose();
                b = new SolidBrush(Color.OrangeRed);
                // Only the coupon amount gets the "元" suffix; both prices are printed as bare
                // numbers.
                g.DrawString(cut.ToString() + "元",
                   f, b,
                    new System.Drawing.Rectangle(32, 530, img.Width * 3 / 5, whiteSpace),
                    sf);


                g.Dispose();
                g = null;
                f.Dispose();
                sf.Dispose();
                //保存文件 
                savepath = System.IO.Path.GetDirectoryName(path) + "/" + newname + ex;

                MemoryStream ms = new MemoryStream();
                img.Save(ms, ImageFormat.Png);
                ms.Position = 0;   //添加这句，不然报错：参数无效
                Image waterMarkImage = Image.FromStream(ms);
                waterMarkImage.Save(savepath, System.Drawing.Imaging.ImageFormat.Png);

                img.Dispose();
                img = null;
                waterMarkImage.Dispose();
                waterMarkImage = null;
                ms.Dispose();
                ms = null;
                b.Dispose();
                b = null;
            }
            return savepath;
        }

        /// <summary>
        /// Produces a PNG copy of the input under a new name in the same directory; no text is
        /// drawn onto it.
        /// </summary>
        public string LetterWatermark_400_400_Moban1111(string path, string letter, System.Drawing.Color color, string location, int whiteSpace,
            double yuanjia, double quanhoujia, string ruanwen)
        {
            int font = 0;
            //获取图片的扩展名 
            string ex = System.IO.Path.GetExtension(path);
            string savepath = string.Empty;
            //判断需要添加水印的图片的格式 
            if (ex == ".jpg" || ex == ".bmp" || ex == ".jpeg" || ex == ".png")
            {
                //建立日期 + 文件名 新文件名方式 
                DateTime nowTime = DateTime.Now;
                String newname =
                    nowTime.Year.ToString() +
                    nowTime.Month.ToString() +
                    nowTime.Day.ToString() +
                    nowTime.Hour.ToString() +
                    nowTime.Minute.ToString() +
                    nowTime.Second.ToString() +
                    nowTime.Millisecond.ToString() + Guid.NewGuid().ToString("N");
                //打开欲添加水印的图片 
                System.Drawing.Image img = System.Drawing.Image.FromFile(path);


                font = 13;

                Graphics g = System.Drawing.Graphics.FromImage(img);
                ArrayList arrLocat = GetLocation(location, img, font, letter.Length);

                //调整字体，大小 
                Font f = new Font("微软雅黑", font);
                Brush b = new SolidBrush(color);

                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Near;
                sf.LineAlignment = StringAlignment.Near;

                g.Dispose();
                g = null;
                f.Dispose();
                sf.Dispose();
                //保存文件 
                savepath = System.IO.Path.GetDirectoryName(path) + "/" + newname + ex;

                // Re-encoding through the MemoryStream is the only change made to the image.
                MemoryStream ms = new MemoryStream();
                img.Save(ms, ImageFormat.Png);
                ms.Position = 0;   //添加这句，不然报错：参数无效
                Image waterMarkImage = Image.FromStream(ms);
                waterMarkImage.Save(savepath, System.Drawing.Imaging.ImageFormat.Png);

                img.Dispose();
                img = null;
                waterMarkImage.Dispose();
                waterMarkImage = null;
                ms.Dispose();
                ms = null;
                b.Dispose();
                b = null;
            }
            return savepath;
        }

        /// <summary>
        /// 指定固定位置
        /// </summary>
        /// <param name="location"></param>
        /// <param name="img"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        private ArrayList GetLocation(string location, System.Drawing.Image img, int width, int height)
        {
            // Returns boxed floats. Callers pass the font size as width and the text length as
            // height, so width*height stands for the text's pixel width, and the integer
            // arithmetic runs before the conversion to float.
            ArrayList arrLocation = new ArrayList();
            float coordinateX = 10;
            float coordinateY = 10;
            //左上 
            if (location == "LT")
            {
                arrLocation.Add(coordinateX);
                arrLocation.Add(coordinateY);
            }
            //中上 
            else if (location == "T")
            {
                // With an image 400 px wide, font 13 and a 20-character title: 200 - 13*20/2 = 70.
                coordinateX = img.Width / 2 - width * height / 2;
                arrLocation.Add(coordinateX);
                arrLocation.Add(coordinateY);
            }
            //右上 
            else if (location == "RT")
            {
                coordinateX = img.Width - width * height;
            }
            //左中 
            else if (location == "LC")
            {
                coordinateY = img.Height / 2;
            }
            //正中 
            else if (location == "C")
            {
                coordinateX = img.Width / 2 - width * height / 2;
                coordinateY = img.Height / 2;
            }
            //右中 
            else if (location == "RC")
            {
                // RC subtracts only the character count, not font size × count.
                coordinateX = img.Width - height;
                coordinateY = img.Height / 2;
            }
            //左下 
            else if (location == "LB")
            {
                coordinateX = 40;
                // LB treats the font size as a line height: a 660 px image with 13 pt gives y =
                // 660 - 13 - 80 = 567.
                coordinateY = img.Height - width - 80;
            }
            //中下 
            else if (location == "B")
            {
                coordinateX = img.Width / 2 - width * height / 2;
                coordinateY = img.Height - width - 5;
            }
            else if (location == "LB_Moban")
            {
                // LB_Moban is fixed at (50, 420) whatever the image size.
                coordinateX = 50;
                coordinateY = 420;
            }
            //右下 
            else
            {
                // Any other location, "RB" included, ends here: right-aligned by the estimated
                // text width and placed 5 px plus the font size above the bottom.
                coordinateX = img.Width - width * height;
                coordinateY = img.Height - width - 5;
            }
            arrLocation.Add(coordinateX);
            arrLocation.Add(coordinateY);
            return arrLocation;
        }

        /// <summary>
        /// 为400*400的正方形以下填充260的白色像素
        /// </summary>
        /// <param name="imgPath"></param>
        /// <param name="whiteSpaceHeight">白色填充像素长度</param>
        /// <param name="errMsg"></param>
        public string FillWhiteSpace(string imgPath, int whiteSpaceHeight, out string errMsg)
        {
            //为文件重命名
            string tempMmepath = string.Empty;
            try
            {
                // ImageWatermark compares extensions case-sensitively, so the lower-case extension
                // chosen here keeps this method's output acceptable to it.
                string ex = Path.GetExtension(imgPath).ToLower();

                // An unsupported extension skips all work and returns an empty string, with errMsg
                // empty. An upper-case one is accepted and the output takes it in lower case.
                if (ex == ".jpg" || ex == ".bmp" || ex == ".jpeg" || ex == ".png")
                {
                    DateTime nowTime = DateTime.Now;
                    string newName =
                      nowTime.Year.ToString() +
                      nowTime.Month.ToString() +
                      nowTime.Day.ToString() +
                      nowTime.Hour.ToString() +
                      nowTime.Minute.ToString() +
                      nowTime.Second.ToString() +
                      nowTime.Millisecond.ToString() + Guid.NewGuid().ToString("N");
                    // The new file sits next to the source and uses the same timestamp-plus-GUID
                    // naming as ImageWatermark.
                    tempMmepath = Path.GetDirectoryName(imgPath) + "/" + newName + ex;

                    // new Bitmap(path) keeps the file open until disposal, and tempMadeImage
                    // refers to the same object rather than a copy.
                    Bitmap sourceImage = new Bitmap(imgPath);
                    Image tempMadeImage = sourceImage;

                    // This branch runs only when both resolutions differ from 96; a picture at 96
                    // on either axis keeps its own DPI, and the canvas below copies that DPI.
                    if (sourceImage.HorizontalResolution != 96 && sourceImage.VerticalResolution != 96)
                    {
                        // sourceImage and tempMadeImage are one object; clearing both references
                        // makes the later null check skip it.
                        sourceImage.Dispose();
                        sourceImage = null;
                        tempMadeImage.Dispose();
                        tempMadeImage = null;
                        //without this, the image not display 
                        //need to bitmap.setResolution(96,96)
                        using (FileStream fs = new FileStream(imgPath, FileMode.Open, FileAccess.Read))
                        {
                            // The picture is reloaded from a read-only stream and set to 96 DPI
                            // before it is drawn below.
                            using (Bitmap bitmap = new Bitmap(fs))
                            {
                                bitmap.SetResolution(96f, 96f);
                                // GetHbitmap creates a GDI copy, and FromHbitmap builds a new
                                // managed Bitmap from it, so the result no longer depends on fs or
                                // bitmap; DeleteObject then frees the GDI handle.
                                IntPtr hbitmap = bitmap.GetHbitmap();
                                tempMadeImage = Image.FromHbitmap(hbitmap);
                                DeleteObject(hbitmap);
                            }
                        }
                    }
                    // Size and DPI are read from the picture that will actually be drawn, after
                    // any 96 DPI conversion.
                    int width = tempMadeImage.Width;
                    int height = tempMadeImage.Height;
                    float pResolutionX = tempMadeImage.HorizontalResolution;
                    float pResolutionY = tempMadeImage.VerticalResolution;

                    // 24 bpp RGB has no alpha channel, so the saved canvas is fully opaque; for
                    // example, 400x400 in gives 400x(400+260) = 400x660 out.
                    Bitmap backgroundBitmap = new Bitmap(width, height + whiteSpaceHeight, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    // With matching DPI, DrawImage(image, 0, 0) draws at one pixel per pixel; with
                    // differing DPI it would scale the picture by the ratio.
                    backgroundBitmap.SetResolution(pResolutionX, pResolutionY); //DPI<dots  per  inch>采样频率，主要用来表示图像输入和输出的单位长度像素点的个数
                    Graphics gra = Graphics.FromImage(backgroundBitmap);

                    Rectangle brushRect = new Rectangle(0, 0, width, height + whiteSpaceHeight);
                    SolidBrush brush = new SolidBrush(System.Drawing.Color.White);
                    // The whole canvas is filled, so transparent parts of the picture drawn over
                    // rows 0 to height-1 show white as well.
                    gra.FillRectangle(brush, brushRect);

                    // The picture goes at the top-left, leaving rows height through
                    // height+whiteSpaceHeight-1 white.
                    gra.DrawImage(tempMadeImage, 0, 0);
                    brush.Dispose();
                    gra.Dispose();
                    gra = null;
                    System.GC.Collect();
                    // On the converted path this disposes the FromHbitmap copy; otherwise it
                    // disposes sourceImage itself.
                    tempMadeImage.Dispose();
                    tempMadeImage = null;
                    //保存为新位图

                    Image backGroundMadeImage = backgroundBitmap;
                    // Written through the same in-memory PNG round trip as the other methods;
                    // backGroundEndIMage is disposed before ms.
                    MemoryStream ms = new MemoryStream();
                    backGroundMadeImage.Save(ms, ImageFormat.Png);
                    ms.Position = 0;   //添加这句，不然报错：参数无效
                    Image backGroundEndIMage = Image.FromStream(ms);


                    backGroundEndIMage.Save(tempMmepath, System.Drawing.Imaging.ImageFormat.Png);
                    backGroundMadeImage.Dispose();
                    backGroundMadeImage = null;
                    backGroundEndIMage.Dispose();
                    backGroundEndIMage = null;
                    ms.Dispose();
                    ms = null;

                    backgroundBitmap.Dispose();
                    backgroundBitmap = null;

                    // sourceImage is non-null only when no conversion ran, and then it was already
                    // disposed through tempMadeImage.
                    if (sourceImage != null)
                    {
                        sourceImage.Dispose();
                        sourceImage = null;
                    }
                }
                // Also reached for unsupported extensions, where errMsg is "" and the returned
                // path is "" with no file written.
                errMsg = "";
                return tempMmepath;
            }
            catch (Exception ex)
            {
                // errMsg gets the planned output path, or "" when the failure came before it was
                // built; the exception still propagates, so only a caller that catches it sees
                // this value.
                errMsg = tempMmepath;
                Console.Write(ex.StackTrace);
                throw ex;
            }
        }
        #endregion

        #region 二维码加入图片
        /// <summary>
        /// Encodes str as a QR image, resizes it to a square whose side is 2/5 of the background's
        /// width minus 30 px, and writes it as a BMP next to savePath; the background is opened
        /// only to read its width.
        /// </summary>
        public string QrcodePicCreate(string str, string savePath)
        {
            //建立日期 + 文件名 新文件名方式 
            DateTime nowTime = DateTime.Now;
            String newName =
                nowTime.Year.ToString() +
                nowTime.Month.ToString() +
                nowTime.Day.ToString() +
                nowTime.Hour.ToString() +
                nowTime.Minute.ToString() +
                nowTime.Second.ToString() +
                nowTime.Millisecond.ToString() + Guid.NewGuid().ToString("N");

            Image QrcodeImage = generateImg(str);

            Image backgroundImage = System.Drawing.Image.FromFile(savePath);
            // A 400 px wide background gives 160 - 30 = 130 px; a width of 77 px or less gives a
            // side of 0 or less, and the Bitmap constructor throws ArgumentException.
            Image ScaledQrcodeImage = new Bitmap(QrcodeImage,
                backgroundImage.Width * 2 / 5 - 30, backgroundImage.Width * 2 / 5 - 30);


            //放入备用文件夹，作为缩放二维码
            string savePicPath = Path.GetDirectoryName(savePath) + "/" + newName + ".bmp";

            // The resized bitmap goes through an in-memory BMP round trip before it is written,
            // and ms is disposed after the decoded copy.
            MemoryStream ms = new MemoryStream();
            ScaledQrcodeImage.Save(ms, ImageFormat.Bmp);
            ms.Position = 0;   //添加这句，不然报错：参数无效
            Image QrcodeImageEnd = Image.FromStream(ms);
            QrcodeImageEnd.Save(savePicPath, ImageFormat.Bmp);
            QrcodeImageEnd.Dispose();
            QrcodeImageEnd = null;
            ms.Dispose();
            ms = null;

            QrcodeImage.Dispose();
            backgroundImage.Dispose();
            ScaledQrcodeImage.Dispose();
            QrcodeImage = null;
            backgroundImage = null;
            ScaledQrcodeImage = null;
            return savePicPath;
        }

        /// <summary>
        /// Same as QrcodePicCreate but 40 px below 2/5 of the width: 120 px for a 400 px wide
        /// background.
        /// </summary>
        public string QrcodePicCreate_Moban(string str, string savePath)
        {
            //建立日期 + 文件名 新文件名方式 
            DateTime nowTime = DateTime.Now;
            String newName =
                nowTime.Year.ToString() +
                nowTime.Month.ToString() +
                nowTime.Day.ToString() +
                nowTime.Hour.ToString() +
                nowTime.Minute.ToString() +
                nowTime.Second.ToString() +
                nowTime.Millisecond.ToString() + Guid.NewGuid().ToString("N");

            Image QrcodeImage = generateImg(str);

            Image backgroundImage = System.Drawing.Image.FromFile(savePath);
            // Backgrounds 102 px wide or less give a side of 0 or less, and the Bitmap constructor
            // throws ArgumentException.
            Image ScaledQrcodeImage = new Bitmap(QrcodeImage,
                backgroundImage.Width * 2 / 5 - 40, backgroundImage.Width * 2 / 5 - 40);


            //放入备用文件夹，作为缩放二维码
            string savePicPath = Path.GetDirectoryName(savePath) + "/" + newName + ".bmp";

            MemoryStream ms = new MemoryStream();
            ScaledQrcodeImage.Save(ms, ImageFormat.Bmp);
            ms.Position = 0;   //添加这句，不然报错：参数无效
            Image QrcodeImageEnd = Image.FromStream(ms);
            QrcodeImageEnd.Save(savePicPath, ImageFormat.Bmp);
            QrcodeImageEnd.Dispose();
            QrcodeImageEnd = null;
            ms.Dispose();
            ms = null;

            QrcodeImage.Dispose();
            // Releasing backgroundImage frees the lock on savePath, which the merge methods delete
            // afterwards.
            backgroundImage.Dispose();
            ScaledQrcodeImage.Dispose();
            QrcodeImage = null;
            backgroundImage = null;
            ScaledQrcodeImage = null;
            return savePicPath;
        }
        /// <summary>
        /// 生成二维码图片对象 
        /// </summary>
        /// <param name="str">传入的字符串</param>
        /// <returns>二维码图片对象</returns>
        private Image generateImg(string str)
        {
            // Byte mode over UTF-8 bytes encodes any text, Chinese included, and error correction
            // level M lets a reader recover about 15% of damaged codewords.
            QRCodeEncoder qrCodeEncoder = new QRCodeEncoder();
            qrCodeEncoder.QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE;
            // Each module is drawn 6 px wide; the callers resample the result to their target
            // size, so this sets the resolution they resample from.
            qrCodeEncoder.QRCodeScale = 6;
            qrCodeEncoder.QRCodeVersion = 0;
            qrCodeEncoder.QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.M;

            return qrCodeEncoder.Encode(str, System.Text.Encoding.UTF8);
        }
        #endregion
    }
}
