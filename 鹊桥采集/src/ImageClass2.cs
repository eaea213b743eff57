/*
 * Builds a promotional picture from a product image and a string encoded as a QR code, using
 * System.Drawing and writing each stage as a new file in the source image's directory.
 * mergeImg1111 chains the stages: FillWhiteSpace adds a white band at the bottom, ImageWatermark
 * lays a fixed config image over it, LetterWatermark_400_400_Moban1111 writes a fresh copy,
 * QrcodePicCreate_Moban makes a QR bitmap sized from that copy, and ImageWatermark places the QR
 * code. The stages share no fields and pass only file paths, so each one must finish writing its
 * file before the next reads it. Each output name is built from the current time's parts plus a
 * GUID.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Collections;

using ThoughtWorks.QRCode.Codec;
namespace 鹊桥采集
{
    public class ImageClass2
    {
        /// <summary>
        /// Frees the GDI bitmap handle that FillWhiteSpace gets from GetHbitmap, once FromHbitmap
        /// has built an Image from it.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
        public ImageClass2()
        {
        }

        #region 组合图片 -- 双11
        /// <summary>
        /// 组合图片
        /// </summary>
        /// <param name="ChuShiTuPianPath">初使图片路径</param>
        /// <param name="erWeiMa">二维码(含有路径)</param>
        /// <returns>合成后的图片路径</returns>
        public string mergeImg1111(string ChuShiTuPianPath, string erWeiMa)
        {
            string errMsg;

            #region  扩充主图的大小

            // A 260-pixel band is added so that the overlay at y 400 and the QR code at y 395 land
            // in an area added below the picture. This holds for a picture about 400 pixels tall.
            // The errMsg value is not read.
            string strWhiteSpace = this.FillWhiteSpace(ChuShiTuPianPath, 260, out errMsg);

            #endregion  扩充主图的大小

            #region  主图加水印

            //主图加标志  TOP
            string strWatermark = this.ImageWatermark(strWhiteSpace, Application.StartupPath + @"/config/erweimatmp1111.png", "TOTAL");

            //字体水印
            string strLetter = this.LetterWatermark_400_400_Moban1111(strWatermark, "", Color.Black, @"LB_Moban", 160, 0, 0, "");

            #endregion  主图加水印

            #region  二维码

            //生成二维码图片
            string erweimaPath = this.QrcodePicCreate_Moban(erWeiMa, strLetter);

            #endregion  二维码

            #region  组合主图和二维码

            //二维码加入最终图片
            string finalPath = this.ImageWatermark(strLetter, erweimaPath, "1111");

            #endregion  组合主图和二维码

            #region  临时图片的清空

            // Each stage disposes its Image objects before returning. GDI+ keeps a file opened by
            // Image.FromFile locked until disposal, so these deletes can run only after all four
            // stages have returned.
            System.IO.File.Delete(strWhiteSpace);
            System.IO.File.Delete(strWatermark);
            System.IO.File.Delete(strLetter);
            System.IO.File.Delete(erweimaPath);
            #endregion  临时图片的清空

            // Only this file is left. Every intermediate path is deleted.
            return finalPath;
        }
        #endregion  组合图片
        #region  图片Logo加水印

        /// <summary>
        /// 图片Logo加水印
        /// </summary>
        /// <param name="path"></param>
        /// <param name="waterpath"></param>
        /// <param name="location"></param>
        /// <returns></returns>
        public string ImageWatermark(string path, string waterpath, string location)
        {
            // The extension check is case-sensitive. A path ending in ".JPG" skips the block, and
            // the method returns an empty string without writing anything.
            string extensionName = Path.GetExtension(path);
            string resultPath = string.Empty;

            if (extensionName == ".jpg" || extensionName == ".bmp" || extensionName == ".jpeg" || extensionName == ".png")
            {
                DateTime now = System.DateTime.Now;
                // Name parts are joined without padding, down to milliseconds, then a GUID.
                string fileName = now.Year.ToString() + now.Month.ToString() + now.Day.ToString() + now.Hour.ToString() + now.Minute.ToString() + now.Second.ToString() + now.Millisecond.ToString() + Guid.NewGuid().ToString("N");
                // Both files stay open and locked until their Image objects are disposed below.
                Image img = Image.FromFile(path);
                Image waterimg = Image.FromFile(waterpath);
                Graphics g = Graphics.FromImage(img);

                // The offsets come from the location code. See GetLocation for the coordinates of
                // each code.
                ArrayList location_array = GetLocation(location, img, waterimg);
                // The destination rectangle uses the watermark's own width and height, so it is
                // drawn at its native size without scaling.
                g.DrawImage(waterimg, new Rectangle(int.Parse(location_array[0].ToString()), int.Parse(location_array[1].ToString()), waterimg.Width, waterimg.Height));

                waterimg.Dispose();
                waterimg = null;
                g.Dispose();
                g = null;

                // The new file keeps the source extension, but the bytes written below are PNG
                // whatever that extension is.
                resultPath = Path.GetDirectoryName(path) + "/" + fileName + extensionName;

                //先保存到内存 
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                // The edited image is encoded to PNG in memory and decoded again. That decoded
                // copy is the one written to resultPath.
                img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                ms.Position = 0;
                System.Drawing.Image png_Img = System.Drawing.Image.FromStream(ms);

                //把pic保存到物理文件中 
                png_Img.Save(resultPath, ImageFormat.Png);

                img.Dispose();
                img = null;
                png_Img.Dispose();
                png_Img = null;

                ms.Dispose();
                ms = null;
            }

            return resultPath;
        }
        #endregion

        #region  获取添加logo坐标

        /// <summary>
        /// 获取添加logo坐标
        /// </summary>
        /// <param name="location">添加位置</param>
        /// <param name="img">源图片</param>
        /// <param name="waterimg">水印图片</param>
        /// <returns></returns>
        private ArrayList GetLocation(string location, Image img, Image waterimg)
        {
            // Returns two boxed ints, x then y. Callers parse them back with
            // int.Parse(ToString()).
            ArrayList location_array = new ArrayList();
            int x = 0;
            int y = 0;

            if (location == "LT")//左上角
            {
                x = 10;
                y = 10;
            }
            else if (location == "T")//上中
            {
                x = img.Width / 2 - waterimg.Width / 2;
                y = 10;
            }
            else if (location == "RT")//上右
            {
                x = img.Width - waterimg.Width - 10;
                // This fixed y is not tied to either height. It lands inside the white band only
                // when the picture is tall enough.
                y = 410;
            }
            else if (location == "RT_Moban")//上右
            {
                x = img.Width - waterimg.Width - 25;
                y = 420;
            }
            else if (location == "1111")//上右
            {
                // Example: a 400-wide picture with a 120-wide QR code gives x = 400 - 120 - 75 =
                // 205 and y = 395.
                x = img.Width - waterimg.Width - 75;
                y = 395;
            }
            else if (location == "LC")//左中
            {
                x = 10;
                y = img.Height / 2 - waterimg.Height / 2;
            }
            else if (location == "C")//正中
            {
                x = img.Width / 2 - waterimg.Width / 2;
                y = img.Height / 2 - waterimg.Height / 2;
            }
            else if (location == "RC")//右中
            {
                x = img.Width - waterimg.Width;
                y = img.Height / 2 - waterimg.Height / 2;
            }
            else if (location == "LB")//左下
            {
                x = 10;
                y = img.Height - waterimg.Height;
            }
            else if (location == "B")//底中
            {
                x = img.Width / 2 - waterimg.Width / 2;
                y = img.Height - waterimg.Height;
            }
            else if (location == "RB")//右下
            {
                x = img.Width - waterimg.Width - 10;
                // Centres the watermark vertically in the bottom 320 pixels. For a 660-tall
                // picture and a 200-tall mark, y = 660 - 320 + (320 - 200) / 2 = 400.
                y = img.Height - 320 + (320 - waterimg.Height) / 2;
            }
            else if (location == "TOTAL")
            {
                // The overlay's top-left corner sits at (0, 400), against the left edge.
                x = 0;
                y = 400;
            }
            else
            {
                // Any code not listed, including null, falls back to the bottom-right corner with
                // no margin.
                x = img.Width - waterimg.Width;
                y = img.Height - waterimg.Height;
            }

            location_array.Add(x);
            location_array.Add(y);

            return location_array;
        }
        #endregion

        #region  图片文字水印
        /// <summary>
        /// 图片文字加水印
        /// </summary>
        /// <param name="path">图片路径</param>
        /// <param name="letter">文本</param>
        /// <param name="color">文本颜色</param>
        ///  /// <param name="location">图片中添加位置</ param>
        /// <returns></returns>
        public string LetterWatermark(string path, string letter, Color color, string location, int whiteSpace)
        {
            // The font size depends on the image width. Example: a width of 650 falls in the
            // 601–700 range and gives 23.
            int font_size = 0;
            string extensionName = Path.GetExtension(path);

            string resultPath = string.Empty;

            if (extensionName == ".jpg" || extensionName == ".bmp" || extensionName == ".jpeg" || extensionName == ".png")
            {
                DateTime now = System.DateTime.Now;
                string fileName = now.Year.ToString() + now.Month.ToString() + now.Day.ToString() + now.Hour.ToString() + now.Minute.ToString() + now.Second.ToString() + now.Millisecond.ToString() + Guid.NewGuid().ToString("N");
                Image img = Image.FromFile(path);

                // The ranges are checked in this order. Widths under 400 reach the final else and
                // get 15.
                if (img.Width > 600 && img.Width <= 700)
                {
                    font_size = 23;
                }
                else if (img.Width <= 600 && img.Width > 500)
                {
                    font_size = 22;
                }
                else if (img.Width > 700)
                {
                    font_size = 24;
                }
                else if (img.Width <= 500 && img.Width >= 400)
                {
                    font_size = 20;
                }
                else
                {
                    font_size = 15;
                }

                Graphics g = Graphics.FromImage(img);

                // The returned coordinates are not used for drawing. Both strings are placed by
                // the rectangles below.
                ArrayList location_array = this.GetLocation(location, img, font_size, letter.Length);

                // The face name is passed straight to Font. It is used only if that face is
                // installed on the machine.
                Font font = new Font("华文细黑", font_size);
                Brush brush = new SolidBrush(color);
                StringFormat letter_format = new StringFormat();
                letter_format.Alignment = StringAlignment.Near;
                letter_format.LineAlignment = StringAlignment.Near;
                // The text wraps inside a rectangle that starts at the top of the bottom
                // whiteSpace band and spans three-fifths of the image width.
                g.DrawString(letter, font, brush, new Rectangle(0, img.Height - whiteSpace, img.Width * 3 / 5, whiteSpace), letter_format);

                //加入文字
                brush.Dispose();
                brush = new SolidBrush(Color.Red);
                // The height of a sample string is used as the line height for placing the red
                // line.
                SizeF size = g.MeasureString("识别", font);

                // The red line starts six line heights into the band, less 15. Example: height
                // 660, whiteSpace 260 and a line height of 20 give y = 660 - 260 + 120 - 15 = 505.
                g.DrawString("--长按识别二维码去购物--", font, brush, new Rectangle(0, img.Height - whiteSpace + 6 * Convert.ToInt32(size.Height) - 15, img.Width * 2 / 3, whiteSpace), letter_format);

                g.Dispose();
                g = null;
                font.Dispose();
                letter_format.Dispose();
                brush.Dispose();
                brush = null;

                resultPath = Path.GetDirectoryName(path) + "/" + fileName + extensionName;

                //先保存到内存 
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                ms.Position = 0;
                System.Drawing.Image png_Img = System.Drawing.Image.FromStream(ms);

                //把pic保存到物理文件中 
                png_Img.Save(resultPath, ImageFormat.Png);

                img.Dispose();
                img = null;
                png_Img.Dispose();
                png_Img = null;
                ms.Dispose();
                ms = null;
            }

            return resultPath;
        }
        #endregion

        #region   图片文字加水印

        /// <summary>
        /// 图片文字加水印
        /// </summary>
        /// <param name="path">图片路径</param>
        /// <param name="letter">文本</param>
        /// <param name="color">文本颜色</param>
        ///  /// <param name="location">图片中添加位置</ param>
        /// <returns></returns>
        public string LetterWatermark_400_400(string path, string letter, Color color, string location, int whiteSpace, string ruanwen)
        {
            int font_size = 0;
            string extensionName = Path.GetExtension(path);

            string resultPath = string.Empty;

            if (extensionName == ".jpg" || extensionName == ".bmp" || extensionName == ".jpeg" || extensionName == ".png")
            {
                DateTime now = System.DateTime.Now;
                string fileName = now.Year.ToString() + now.Month.ToString() + now.Day.ToString() + now.Hour.ToString() + now.Minute.ToString() + now.Second.ToString() + now.Millisecond.ToString() + Guid.NewGuid().ToString("N");
                Image img = Image.FromFile(path);

                //非系统设置字号
                font_size = 12;
                Graphics g = Graphics.FromImage(img);

                ArrayList location_array = this.GetLocation(location, img, font_size, letter.Length);

                Font font = new Font("华文细黑", font_size);
                Brush brush = new SolidBrush(color);
                StringFormat letter_format = new StringFormat();
                letter_format.Alignment = StringAlignment.Near;
                letter_format.LineAlignment = StringAlignment.Near;
                // The first brush draws the main text in the caller's colour. It is then disposed
                // and replaced by red for the fixed prompt.
                g.DrawString(letter, font, brush, new Rectangle(0, img.Height - whiteSpace, img.Width * 3 / 5, whiteSpace), letter_format);

                //加入文字
                brush.Dispose();
                brush = new SolidBrush(Color.Red);

                //颜色修改
                Brush brushRuanwen = new SolidBrush(color);

                SizeF size = g.MeasureString("识别", font);

                // The prompt, the separator and ruanwen sit at 6, 7 and 8 line heights into the
                // white band, each less 15. Each line is one measured line height below the one
                // before.
                g.DrawString("--长按识别二维码去购物--", font, brush, new Rectangle(0, img.Height - whiteSpace + 6 * Convert.ToInt32(size.Height) - 15, img.Width * 2 / 3, whiteSpace), letter_format);

                Brush brush1 = new SolidBrush(Color.BlueViolet);
                //分割线
                g.DrawString("-------------------------------------------------------------------------", font, brush1, new Rectangle(0, img.Height - whiteSpace + 7 * Convert.ToInt32(size.Height) - 15, img.Width, whiteSpace), letter_format);

                g.DrawString(ruanwen, font, brushRuanwen, new Rectangle(0, img.Height - whiteSpace + 8 * Convert.ToInt32(size.Height) - 15, img.Width, whiteSpace), letter_format);

                g.Dispose();
                g = null;
                font.Dispose();
                letter_format.Dispose();

                resultPath = Path.GetDirectoryName(path) + "/" + fileName + extensionName;

                //先保存到内存 
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                ms.Position = 0;
                System.Drawing.Image png_Img = System.Drawing.Image.FromStream(ms);

                //把pic保存到物理文件中 
                png_Img.Save(resultPath, ImageFormat.Png);

                img.Dispose();
                img = null;
                png_Img.Dispose();
                png_Img = null;
                ms.Dispose();
                ms = null;
                // The three brushes are disposed only after the image has been saved, unlike the
                // earlier variant, which disposes its brush before saving.
                brush.Dispose();
                brush = null;
                brushRuanwen.Dispose();
                brushRuanwen = null;
                brush1.Dispose();
                brush1 = null;

            }

            return resultPath;
        }

        #endregion  图片文字加水印

        #region  图片文字水印 400 X 400 模板

        /// <summary>
        /// 图片文字加水印
        /// </summary>
        /// <param name="path">图片路径</param>
        /// <param name="letter">文本</param>
        /// <param name="color">文本颜色</param>
        ///  /// <param name="location">图片中添加位置</ param>
        /// <returns></returns>
        public string LetterWatermark_400_400_Moban1111(string path, string letter, Color color, string location, int whiteSpace, double yuanjia, double quanhoujia, string ruanwen)
        {
            int font_size = 0;
            string extensionName = Path.GetExtension(path);

            string resultPath = string.Empty;

            if (extensionName == ".jpg" || extensionName == ".bmp" || extensionName == ".jpeg" || extensionName == ".png")
            {
                DateTime now = System.DateTime.Now;
                string fileName = now.Year.ToString() + now.Month.ToString() + now.Day.ToString() + now.Hour.ToString() + now.Minute.ToString() + now.Second.ToString() + now.Millisecond.ToString() + Guid.NewGuid().ToString("N");
                // The file stays locked until img is disposed after the save.
                Image img = Image.FromFile(path);
                //400x400尺寸文字大小
                font_size = 13;

                Graphics g = Graphics.FromImage(img);
                // The location, font, brush and format are created and released, but nothing is
                // drawn. The output is the source image re-encoded as PNG under a new name.
                ArrayList location_array = this.GetLocation(location, img, font_size, letter.Length);

                Font font = new Font("微软雅黑", font_size);
                Brush brush = new SolidBrush(color);

                StringFormat letter_format = new StringFormat();
                letter_format.Alignment = StringAlignment.Near;
                letter_format.LineAlignment = StringAlignment.Near;

                g.Dispose();
                g = null;
                font.Dispose();
                letter_format.Dispose();

                // The new file keeps the source extension and directory, but it holds PNG data.
                resultPath = Path.GetDirectoryName(path) + "/" + fileName + extensionName;

                //先保存到内存 
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                ms.Position = 0;
                System.Drawing.Image png_Img = System.Drawing.Image.FromStream(ms);

                //把pic保存到物理文件中 
                png_Img.Save(resultPath, ImageFormat.Png);

                img.Dispose();
                img = null;
                png_Img.Dispose();
                png_Img = null;
                ms.Dispose();
                ms = null;
                brush.Dispose();
                brush = null;
            }

            return resultPath;
        }

        #endregion  图片文字加水印

        #region  获取添加文字坐标

        /// <summary>
        /// 获取添加文字坐标
        /// </summary>
        /// <param name="location">添加位置</param>
        /// <param name="img">源图片</param>
        /// <param name="width">文字的大小</param>
        /// <param name="height">文字的数量</param>
        /// <returns></returns>
        private ArrayList GetLocation(string location, Image img, int width, int height)
        {
            ArrayList location_array = new ArrayList();

            float x = 10;
            float y = 10;

            if (location == "LT")//左上角
            {
                location_array.Add(x);
                location_array.Add(y);
            }
            else if (location == "T")//上中
            {
                // This uses integer arithmetic before the value becomes a float. Example: width
                // 400, font 13 and 10 characters give 200 - 130 / 2 = 135.
                x = img.Width / 2 - (width * height / 2);

                location_array.Add(x);
                location_array.Add(y);
            }
            else if (location == "RT")//上右
            {
                // Only x changes here, so y keeps its default of 10.
                x = img.Width - width * height;
            }
            else if (location == "LC")//左中
            {
                y = img.Height / 2;
            }
            else if (location == "C")//正中间
            {
                x = img.Width / 2 - (width * height / 2);
                y = img.Height / 2;
            }
            else if (location == "RC")//右中
            {
                // This subtracts only the character count, not font size times count.
                x = img.Width - height;
                y = img.Height / 2;
            }
            else if (location == "LB")//左下
            {
                x = 40;
                // Example: a 660-tall image with font size 13 gives y = 660 - 13 - 80 = 567.
                y = img.Height - width - 80;
            }
            else if (location == "B")//底部中间
            {
                x = img.Width / 2 - (width * height / 2);
                y = img.Height - width - 5;
            }
            else if (location == "LB_Moban")//底部中间
            {
                x = 50;
                // These are fixed coordinates, not taken from the image size.
                y = 420;
            }
            else//底部右侧
            {
                x = img.Width - width * height;
                y = img.Height - width - 5;
            }

            location_array.Add(x);
            location_array.Add(y);

            return location_array;
        }
        #endregion

        #region  白色区域处理
        /// <summary>
        /// 图片底部补白
        /// </summary>
        /// <param name="whiteSpaceHeight">补白高度</param>
        /// <param name="imgPath">图片路径</param>
        /// <param name="errMsg">保存错误信息</param>
        public string FillWhiteSpace(String imgPath, int whiteSpaceHeight, out string errMsg)
        {
            String fileNameOut = string.Empty;
            try
            {
                // The extension is lower-cased first, so upper-case extensions are accepted here,
                // unlike the watermark methods. The output name gets the lower-cased extension.
                string extensionName = Path.GetExtension(imgPath).ToLower();

                //jpeg格式
                if (extensionName == ".jpg" || extensionName == ".bmp" || extensionName == ".jpeg" || extensionName == ".png")
                {
                    DateTime now = System.DateTime.Now;
                    string fileName = now.Year.ToString() + now.Month.ToString() + now.Day.ToString() + now.Hour.ToString() + now.Minute.ToString() + now.Second.ToString() + now.Millisecond.ToString() + Guid.NewGuid().ToString("N");
                    fileNameOut = Path.GetDirectoryName(imgPath) + "/" + fileName + extensionName;

                    // new Bitmap(path) keeps the source file locked until bit is disposed.
                    Bitmap bit = new Bitmap(imgPath);
                    Image img = bit;
                    // The image is reloaded only when both DPI values differ from 96. For example,
                    // a 72 by 72 DPI file is rebuilt at 96, while 96 by 72 is left as it is.
                    if (bit.HorizontalResolution != 96 && bit.VerticalResolution != 96)
                    {
                        bit.Dispose();
                        bit = null;
                        img.Dispose();
                        img = null;
                        // The first bitmap is disposed first, so the file is read again through a
                        // stream.
                        FileStream fs = new FileStream(imgPath, FileMode.Open, FileAccess.Read);
                        Bitmap bitPic = new Bitmap(fs);
                        bitPic.SetResolution(96, 96);
                        // GetHbitmap creates a GDI bitmap handle that the garbage collector does
                        // not track. DeleteObject below releases it after FromHbitmap has produced
                        // img.
                        IntPtr ip = bitPic.GetHbitmap();
                        img = System.Drawing.Bitmap.FromHbitmap(ip);
                        //释放资源
                        bitPic.Dispose();
                        bitPic = null;
                        fs.Close();
                        fs.Dispose();
                        fs = null;
                        DeleteObject(ip);
                    }
                    int wd = img.Width;
                    int hd = img.Height;
                    float horRes = img.HorizontalResolution;
                    float verRes = img.VerticalResolution;

                    //在底部补白
                    Bitmap whitePicture = new Bitmap(wd, hd + whiteSpaceHeight, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    //设置分辨率（不设置的话，补白将是原比例）
                    whitePicture.SetResolution(horRes, verRes);
                    Graphics g = Graphics.FromImage(whitePicture);
                    Rectangle imgRect = new Rectangle(0, 0, wd, hd + whiteSpaceHeight);
                    Brush brush = new SolidBrush(Color.White);
                    // The whole canvas is filled white before the source is drawn at the top. Only
                    // the added band shows the fill, unless the source has transparency.
                    g.FillRectangle(brush, imgRect);
                    // DrawImage at a point scales by DPI. With the resolutions matched above, the
                    // source keeps its pixel size.
                    g.DrawImage(img, 0, 0);
                    brush.Dispose();
                    g.Dispose();
                    g = null;
                    GC.Collect();

                    img.Dispose();
                    img = null;

                    Image imgSave = whitePicture;

                    //先保存到内存 
                    System.IO.MemoryStream ms = new System.IO.MemoryStream();
                    // As in the other methods, the canvas goes through a PNG round trip in memory
                    // before it is written to fileNameOut.
                    imgSave.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    ms.Position = 0;
                    System.Drawing.Image png_Img = System.Drawing.Image.FromStream(ms);

                    //把pic保存到物理文件中 
                    png_Img.Save(fileNameOut, ImageFormat.Png);
                    imgSave.Dispose();
                    imgSave = null;
                    png_Img.Dispose();
                    png_Img = null;
                    ms.Dispose();
                    ms = null;

                    whitePicture.Dispose();
                    whitePicture = null;
                    if (bit != null)
                    {
                        bit.Dispose();
                        bit = null;
                    }
                }

                // If the extension is not accepted, errMsg is empty and an empty path is returned
                // with no file written.
                errMsg = "";
                return fileNameOut;
            }
            catch (Exception ex)
            {
                // On failure errMsg holds the intended output path (empty if it was not built
                // yet). The stack trace is written to the console and the exception is thrown
                // again.
                errMsg = fileNameOut;
                Console.Write(ex.StackTrace);
                throw ex;
            }
        }
        #endregion 白色区域处理
        #region  对应二维码的图片

        /// <summary>
        /// 生成二维码图片
        /// </summary>
        /// <param name="str"></param>
        /// <param name="savePath">二维码保存的路径</param>
        /// <returns></returns>
        public string QrcodePicCreate_Moban(string str, string savePath)
        {
            DateTime now = System.DateTime.Now;
            string fileName = now.Year.ToString() + now.Month.ToString() + now.Day.ToString() + now.Hour.ToString() + now.Minute.ToString() + now.Second.ToString() + now.Millisecond.ToString() + Guid.NewGuid().ToString("N");

            // The QR image comes out of the encoder at its own pixel size, which depends on the
            // module count and the scale of 6.
            Image img = generateImg(str);
            Image iWater = Image.FromFile(savePath);

            // The QR code is rescaled to a square with side width × 2/5 − 40. Example: a 400-wide
            // image gives 160 − 40 = 120 pixels. Images under 100 pixels wide give a side of zero
            // or less.
            Image img1 = new Bitmap(img, iWater.Width * 2 / 5 - 40, iWater.Width * 2 / 5 - 40);

            // It is saved as BMP, unlike the PNG output of the other stages.
            string strSaveFile = Path.GetDirectoryName(savePath) + "/" + fileName + ".bmp";

            //先保存到内存 
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            img1.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
            ms.Position = 0;
            System.Drawing.Image png_Img = System.Drawing.Image.FromStream(ms);

            //把pic保存到物理文件中 
            png_Img.Save(strSaveFile, ImageFormat.Bmp);

            png_Img.Dispose();
            png_Img = null;
            ms.Dispose();
            ms = null;

            img.Dispose();
            iWater.Dispose();
            img1.Dispose();

            img = null;
            iWater = null;
            img1 = null;

            return strSaveFile;
        }
        //用来生成二维码的  
        private System.Drawing.Image generateImg(string str)
        {
            // The settings are byte mode with UTF-8 text, so any Unicode string can be encoded.
            QRCodeEncoder qrcodeEncoder = new QRCodeEncoder();
            qrcodeEncoder.QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE;
            // Each QR module is drawn as a 6-pixel square before QrcodePicCreate_Moban resizes the
            // image.
            qrcodeEncoder.QRCodeScale = 6;
            qrcodeEncoder.QRCodeVersion = 0;
            // Error-correction level M lets a scanner recover about 15 percent of damaged
            // codewords, which allows for the scaling and compositing that follow.
            qrcodeEncoder.QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.M;
            return qrcodeEncoder.Encode(str, System.Text.Encoding.UTF8);
        }
        #endregion
    }
}
