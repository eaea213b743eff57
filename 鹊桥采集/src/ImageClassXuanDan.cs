/*
 * Produces image files with GDI+: it stamps one picture onto another, writes prompt and price text
 * onto pictures, adds a white band below a picture, and renders QR codes sized from a picture's
 * width. The class keeps no state, so each public method loads its inputs from disk, draws on an
 * in-memory image, writes a new file and returns that file's path. Most methods build a unique
 * name from the current time plus a GUID and re-encode the drawn image through a memory stream
 * before saving. Most also return an empty string when the source extension is not .jpg, .jpeg,
 * .bmp or .png. The two GetLocation overloads turn location codes into corner coordinates, one for
 * picture stamps and one for text.
 */
using System;
using System.Drawing.Imaging;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Collections;
using ThoughtWorks.QRCode.Codec;

namespace 鹊桥采集
{
    class ImageClassXuanDan
    {
         /// <summary>
         /// Win32 GDI call that frees a GDI object handle. FillWhiteSpace uses it to release the
         /// HBITMAP that Bitmap.GetHbitmap creates, because the garbage collector does not reclaim
         /// that handle.
         /// </summary>
         [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject); 
        
        /// <summary>
        /// 图片水印操作的构造类
        /// 相当于一个操作水印的工具
        /// </summary>
        public ImageClassXuanDan()
        {
           
        }

         /// <summary>
        /// 对图片的样式图进行操作
        /// </summary>
        /// <param name="path"></param>
        /// <param name="waterpath"></param>
        /// <param name="location"></param>
        /// <returns>生成文件后的路径</returns>
        public string ImageWatermark(string path, string waterpath, string location)
        {
            // Draws waterimg at its natural size onto the picture at path, at the corner
            // GetLocation picks for location, and saves the result beside the source under a new
            // name. The source file itself is not modified.
            string extension = System.IO.Path.GetExtension(path);
            string savepath = string.Empty;
            // The test is case-sensitive, so an upper-case .JPG or .PNG fails it and the method
            // returns an empty string without reading or writing any file.
            if (extension == ".jpg" || extension == ".bmp" || extension == ".jpeg" || extension == ".png")
            { 
                //以年月日小时分秒命名
                System.DateTime newtime = System.DateTime.Now;
                string year = newtime.Year.ToString();
                string month = newtime.Month.ToString();
                string day = newtime.Day.ToString();
                string hour = newtime.Hour.ToString();
                string minute = newtime.Minute.ToString();
                string second = newtime.Second.ToString();
                string us = newtime.Millisecond.ToString();
                // The parts are not zero-padded. 2018-11-21 09:05:03.007 gives "201811219537",
                // followed by a GUID so that no two calls share a name.
                string strFileName = year + month + day + hour + minute + second + us + Guid.NewGuid().ToString("N");


                // Image.FromFile keeps both files open until the images are disposed further down.
                System.Drawing.Image img = System.Drawing.Image.FromFile(path);
                System.Drawing.Image waterimg = System.Drawing.Image.FromFile(waterpath);
                Graphics g = System.Drawing.Graphics.FromImage(img);
                // GetLocation returns the top-left corner as two boxed ints, which come back out
                // of the ArrayList through ToString and int.Parse.
                ArrayList locationArry = GetLocation(location, img, waterimg);
                // The destination rectangle uses the stamp's own width and height, so it is drawn
                // unscaled. Any part that falls outside the picture, for example from a negative
                // corner, is clipped by GDI+.
                g.DrawImage(waterimg, new System.Drawing.Rectangle(int.Parse(locationArry[0].ToString()), int.Parse(locationArry[1].ToString()), waterimg.Width, waterimg.Height));
               
                // The stamp and the Graphics are released before saving, while img must stay alive
                // until its copy has been written.
                waterimg.Dispose();
                waterimg = null;
                g.Dispose();
                g = null;
                // The directory of path is joined with a forward slash, which Windows path APIs
                // accept as a separator.
                savepath = System.IO.Path.GetDirectoryName(path) + "/" + strFileName + extension;
                System.IO.MemoryStream ms = new System.IO.MemoryStream();

                // The drawn image is encoded to PNG in memory, rewound and decoded into a second
                // Image, and that second object is what gets written. The bytes on disk are PNG
                // whatever extension the name carries.
                img.Save(ms, ImageFormat.Png);
                ms.Position = 0;
                Image image = Image.FromStream(ms);
                image.Save(savepath, ImageFormat.Png);
                //清空缓存
                img.Dispose();
                img = null;
                image.Dispose();
                image = null;
                ms.Dispose();
                ms = null;
            }
            return savepath;
        }

        //打折券图片专用水印
        public string ImageWatermark_XinMoban2(string savePath, string path, string waterpath)
        {
            // Same stamping as ImageWatermark, except that the corner is fixed rather than taken
            // from GetLocation, and the output goes to the directory of savePath instead of the
            // directory of path.
            string extension = System.IO.Path.GetExtension(path);
            string savepath = string.Empty;
            if (extension == ".jpg" || extension == ".bmp" || extension == ".jpeg" || extension == ".png")
            {
                //以年月日小时分秒命名
                System.DateTime newtime = System.DateTime.Now;
                string year = newtime.Year.ToString();
                string month = newtime.Month.ToString();
                string day = newtime.Day.ToString();
                string hour = newtime.Hour.ToString();
                string minute = newtime.Minute.ToString();
                string second = newtime.Second.ToString();
                string us = newtime.Millisecond.ToString();
                string strFileName = year + month + day + hour + minute + second + us + Guid.NewGuid().ToString("N");


                System.Drawing.Image img = System.Drawing.Image.FromFile(path);
                System.Drawing.Image waterimg = System.Drawing.Image.FromFile(waterpath);
                Graphics g = System.Drawing.Graphics.FromImage(img);
                ArrayList locationArry = new ArrayList();

                // Fixed top-left corner of x = 15, y = 180 in pixels of the source picture; the
                // stamp keeps its own size.
                locationArry.Add(15);
                locationArry.Add(180);


                g.DrawImage(waterimg, new System.Drawing.Rectangle(int.Parse(locationArry[0].ToString()), int.Parse(locationArry[1].ToString()), waterimg.Width, waterimg.Height));
              
                waterimg.Dispose();
                waterimg = null;
                g.Dispose();
                g = null;
                savepath = System.IO.Path.GetDirectoryName(savePath) + "/" + strFileName + extension;
                System.IO.MemoryStream ms = new System.IO.MemoryStream();

                img.Save(ms, ImageFormat.Png);
                ms.Position = 0;
                Image image = Image.FromStream(ms);
                image.Save(savepath, ImageFormat.Png);
                //清空缓存
                img.Dispose();
                img = null;
                image.Dispose();
                image = null;
                ms.Dispose();
                ms = null;
            }
            return savepath;
        }

        //打折券图片专用水印
        public string ImageWatermark_XinMoban3(string savePath, string path, string waterpath)
        {
            // Stamps at the fixed corner (65, 628). The output name is always the literal erweima
            // plus the source extension in the directory of savePath, so every call targets the
            // same file there instead of the timestamp name.
            string extension = System.IO.Path.GetExtension(path);
            string savepath = string.Empty;
            if (extension == ".jpg" || extension == ".bmp" || extension == ".jpeg" || extension == ".png")
            {

                //以年月日小时分秒命名
                System.DateTime newtime = System.DateTime.Now;
                string year = newtime.Year.ToString();
                string month = newtime.Month.ToString();
                string day = newtime.Day.ToString();
                string hour = newtime.Hour.ToString();
                string minute = newtime.Minute.ToString();
                string second = newtime.Second.ToString();
                string us = newtime.Millisecond.ToString();
                string strFileName = year + month + day + hour + minute + second + us + Guid.NewGuid().ToString("N");


                System.Drawing.Image img = System.Drawing.Image.FromFile(path);
                System.Drawing.Image waterimg = System.Drawing.Image.FromFile(waterpath);
                Graphics g = System.Drawing.Graphics.FromImage(img);
                ArrayList locationArry = new ArrayList();

                locationArry.Add(65);
                locationArry.Add(628);

                g.DrawImage(waterimg, new System.Drawing.Rectangle(int.Parse(locationArry[0].ToString()), int.Parse(locationArry[1].ToString()), waterimg.Width, waterimg.Height));
                
                waterimg.Dispose();
                waterimg = null;
                g.Dispose();
                g = null;
                savepath = System.IO.Path.GetDirectoryName(savePath) + "/" + "erweima" + extension;
                System.IO.MemoryStream ms = new System.IO.MemoryStream();

                img.Save(ms, ImageFormat.Png);
                ms.Position = 0;
                Image image = Image.FromStream(ms);
                image.Save(savepath, ImageFormat.Png);
                //清空缓存
                img.Dispose();
                img = null;
                image.Dispose();
                image = null;
                ms.Dispose();
                ms = null;
            }
            return savepath;
        }
        /// <summary>
        /// 根据位置计算水印图片的坐标
        /// </summary>
        /// <param name="location">水印位置</param>
        /// <param name="img">原图</param>
        /// <param name="waterimg">水印图片</param>
        private ArrayList GetLocation(string location, Image img, Image waterimg)
        {
            // Maps a location code to the top-left corner that places waterimg inside img, and
            // returns it as an ArrayList of two ints, x then y. Margins of 10 or 25 pixels keep
            // the stamp off some edges. RT, RT_Moban and TOTAL use fixed y values of 410, 420 and
            // 400 instead of values derived from the picture height.
            ArrayList backArry = new ArrayList();
            int x_location = 0;
            int y_location = 0;
            if (location == "LT")
            {
                x_location = 10;
                y_location = 10;
            }
            else if (location == "T")
            {
                // Horizontal centring uses integer division: an 800-pixel-wide picture with a
                // 320-pixel stamp gives 400 - 160 = 240.
                x_location = img.Width / 2 - waterimg.Width / 2;
                y_location = 10;
            }
            else if (location == "RT")
            {
                x_location = img.Width - waterimg.Width - 10;
                y_location = 400 + 10;
            }
            else if (location == "RT_Moban")
            {
                x_location = img.Width - waterimg.Width - 25;
                y_location = 400 + 20;
            }
            else if (location == "LC")
            {
                x_location = 10;
                y_location = img.Height / 2 - waterimg.Height / 2;
            }
            else if (location == "C")
            {
                x_location = img.Width / 2 - waterimg.Width / 2;
                y_location = img.Height / 2 - waterimg.Height / 2;
            }
            else if (location == "RC")
            {
                // RC, LB and B sit flush against the right or bottom edge with no margin there.
                x_location = img.Width - waterimg.Width;
                y_location = img.Height / 2 - waterimg.Height / 2;
            }
            else if (location == "LB")
            {
                x_location = 10;
                y_location = img.Height - waterimg.Height;
            }
            else if (location == "B")
            {
                x_location = img.Width / 2 - waterimg.Width / 2;
                y_location = img.Height - waterimg.Height;
            }
                
            else if (location == "RB")
            {
                // RB centres the stamp vertically within the bottom 320 pixels and keeps it 10
                // pixels from the right. An 800-high picture with a 300-high stamp gives y = 480 +
                // 10 = 490.
                x_location = img.Width - waterimg.Width - 10;
                //水印图片320高  水印是二维码  水印框高 400
                y_location = (img.Height - 320) + (320 - waterimg.Height) / 2;
            }else if (location == "TOTAL")
            {
                x_location = 0;
                y_location = 400 ;
            }
            else
            {
                // Any other code, including null or an empty string, puts the stamp flush in the
                // bottom-right corner.
                x_location = img.Width - waterimg.Width;
                y_location = img.Height - waterimg.Height;
            }
            backArry.Add(x_location);
            backArry.Add(y_location);
            return backArry;
        }




        /// <summary>
        /// 在图片底部留白区域写文字水印
        /// </summary>
        /// <param name="path">图片路径</param>
        /// <param name="letter">水印文字</param>
        /// <param name="color">文字颜色</param>
        /// <param name="location">水印的相对位置</param>
        /// <param name="whiteSpace">底部留白的高度</param>
        public string LetterWatermark(string path, string letter,System.Drawing.Color color, string location,  int whiteSpace)
        {
            // Writes letter in the given colour into the band of height whiteSpace at the bottom
            // of the picture, then a fixed red prompt lower in that band, and saves a PNG-encoded
            // copy beside the source. The drawing rectangles come only from whiteSpace and the
            // picture size, not from location.
            int letterShow_size = 0;   //水印字体大小
            string extension = System.IO.Path.GetExtension(path);
            string savepath = string.Empty;

            if (extension == ".jpg" || extension == ".bmp" || extension == ".jpeg" || extension == ".png")
            {
                //以年月日小时分秒命名
                System.DateTime newtime = System.DateTime.Now;
                string year = newtime.Year.ToString();
                string month = newtime.Month.ToString();
                string day = newtime.Day.ToString();
                string hour = newtime.Hour.ToString();
                string minute = newtime.Minute.ToString();
                string second = newtime.Second.ToString();
                string us = newtime.Millisecond.ToString();
                string strFileName = year + month + day + hour + minute + second + us + Guid.NewGuid().ToString("N");

                // tempImg is drawn on in place and keeps the source file open until it is disposed
                // after the save.
                System.Drawing.Image tempImg = System.Drawing.Image.FromFile(path);
                // Font size in points comes from the picture width. Above 700 gives 24, 601 to 700
                // gives 23, 501 to 600 gives 22, 400 to 500 gives 20, and anything narrower gives
                // 15, so a 640-pixel picture gets 23.
                if (tempImg.Width > 600 && tempImg.Width <= 700)
                {
                    letterShow_size =23;
                }else if(tempImg.Width <=600 && tempImg.Width>500)
                {
                    letterShow_size = 22; 
                } else if(tempImg.Width > 700)
                {
                    letterShow_size = 24;
                }else if(tempImg.Width <= 500 && tempImg.Width>=400)
                {
                    letterShow_size = 20;
                }else
                {
                    letterShow_size = 15;
                }   
                
                //获取需要加水印的图片
                Graphics g = System.Drawing.Graphics.FromImage(tempImg);
                ArrayList locationArry = GetLocation(location, tempImg, letterShow_size, letter.Length);
                //水印字体 包括字体类型和字体大小
                System.Drawing.Font font = new Font("华文细黑", letterShow_size);
                //字体颜色
                System.Drawing.Brush brush = new System.Drawing.SolidBrush(color);
                // The text wraps inside a rectangle that starts at the top of the band, with Near
                // alignment anchoring it top-left. For a 640×1100 picture with whiteSpace 300, the
                // rectangle starts at (0, 800) and is 384 wide and 300 high.
                System.Drawing.StringFormat stringflot = new StringFormat();
                stringflot.Alignment = StringAlignment.Near;
                stringflot.LineAlignment = StringAlignment.Near;
                //往图片上写文字
                
                g.DrawString(letter, font, brush, new Rectangle(0, tempImg.Height - whiteSpace, tempImg.Width * 3 / 5, whiteSpace), stringflot);
                brush.Dispose();
                brush = new System.Drawing.SolidBrush(System.Drawing.Color.Red);
                // The rounded height of a two-character sample sets the line pitch, and the red
                // prompt starts six such heights below the band top, less 15 pixels. With a
                // 36-pixel height and a band top of 800, it starts at 800 + 216 - 15 = 1001.
                SizeF textSize = g.MeasureString("识别", font);
                g.DrawString("--长按识别二维码去购物--", font, brush, new Rectangle(0, tempImg.Height - whiteSpace + 6 * Convert.ToInt32(textSize.Height) - 15, tempImg.Width * 2 / 3, whiteSpace), stringflot);
             
                g.Dispose();  //GDI+ 生成的对象在程序运行期间不会终止，因此当处理完图片之后必须调用它的Dispose，以便及时回收相关内存
                g = null;
                font.Dispose();
                stringflot.Dispose();
                brush.Dispose();
                brush = null;

                savepath = System.IO.Path.GetDirectoryName(path) + "/" + strFileName + extension;
                System.IO.MemoryStream ms = new System.IO.MemoryStream();

                tempImg.Save(ms, ImageFormat.Png);
                ms.Position = 0;
                Image image = Image.FromStream(ms);
                image.Save(savepath, ImageFormat.Png);
                //清空缓存
                tempImg.Dispose();
                tempImg = null;
                image.Dispose();
                image = null;
                ms.Dispose();
                ms = null;
            }
            return savepath;
           
        }
        //打折券专用水印效果
        public string LetterWatermark_XinMoban(string savePath, string path, string title, string yuanjia,string quanhoujia,string youhuiquan,string leixing) 
        {
            // Fills a fixed layout at fixed pixel positions. It draws leixing in small black text,
            // title in black, quanhoujia plus 元 in red, yuanjia plus 元 in black, and the
            // whole-number part of youhuiquan plus 元 in white. The result goes to the directory of
            // savePath under a new unique name.
            int letterShow_size = 0;   //水印字体大小
            // Unlike ImageWatermark, this method lower-cases the extension first, so .JPG is
            // accepted and the saved name carries the lower-cased extension.
            string extension = System.IO.Path.GetExtension(path).ToLower();
            string savepath = string.Empty;

            if (extension == ".jpg" || extension == ".bmp" || extension == ".jpeg" || extension == ".png")
            {
                //以年月日小时分秒命名
                System.DateTime newtime = System.DateTime.Now;
                string year = newtime.Year.ToString();
                string month = newtime.Month.ToString();
                string day = newtime.Day.ToString();
                string hour = newtime.Hour.ToString();
                string minute = newtime.Minute.ToString();
                string second = newtime.Second.ToString();
                string us = newtime.Millisecond.ToString();
                string strFileName = year + month + day + hour + minute + second + us + Guid.NewGuid().ToString("N");

                System.Drawing.Image tempImg = System.Drawing.Image.FromFile(path);

                //获取需要加水印的图片
                Graphics g = System.Drawing.Graphics.FromImage(tempImg);
                ArrayList locationArry = new ArrayList();
                locationArry.Add(45);
                locationArry.Add(25);
                letterShow_size = 10;
                System.Drawing.Font font = new Font("华文细黑", letterShow_size);
                //字体颜色
                System.Drawing.Brush brush = new System.Drawing.SolidBrush(System.Drawing.Color.Black);
                System.Drawing.StringFormat stringflot = new StringFormat();
                stringflot.Alignment = StringAlignment.Near;
                stringflot.LineAlignment = StringAlignment.Near;
                //往图片上写文字
                g.DrawString(leixing, font, brush, new Rectangle(26, 45, 100, 40), stringflot);

                brush.Dispose();
                brush = new System.Drawing.SolidBrush(System.Drawing.Color.Black);

                letterShow_size = 15;
                font.Dispose();
                // Each font is disposed before its variable is reassigned, so the following
                // DrawString calls use the new size; the sizes run 10, 15, 12 and 14 points in
                // that order.
                font = new Font("文泉驿正黑", letterShow_size);
                SizeF textSize = g.MeasureString("识别", font);
                // The fifteen leading spaces push only the first line of title to the right inside
                // its 430×150 box, while wrapped lines start at x = 0. This keeps the first line
                // clear of the leixing text drawn at (26, 45).
                g.DrawString("               " + title, font, brush, new Rectangle(0, 45, 430, 150), stringflot);
                brush.Dispose();
                brush = new System.Drawing.SolidBrush(System.Drawing.Color.Red);
                g.DrawString(quanhoujia + "元", font, brush, new Rectangle(45, 102, 430, 100), stringflot);

                letterShow_size = 12;
                font.Dispose();
                font = new Font("文泉驿正黑", letterShow_size);
                brush.Dispose();
                brush = new System.Drawing.SolidBrush(System.Drawing.Color.Black);
                g.DrawString(yuanjia + "元", font, brush, new Rectangle(75, 130, 430, 125), stringflot);

                letterShow_size = 14;
                font.Dispose();
                font = new Font("文泉驿正黑", letterShow_size);
                brush.Dispose();
                brush = new System.Drawing.SolidBrush(System.Drawing.Color.White);
                // Only the part before the first dot is parsed, so 20.50 becomes 20元 and 5 stays
                // 5元. An empty or non-numeric value makes int.Parse throw FormatException before
                // any file is written.
                g.DrawString(((int.Parse(youhuiquan.Split('.')[0])) + "元"), font, brush, new Rectangle(330, 115, 430, 150), stringflot);
                g.Dispose();  //GDI+ 生成的对象在程序运行期间不会终止，因此当处理完图片之后必须调用它的Dispose，以便及时回收相关内存
                g = null;
                font.Dispose();
                stringflot.Dispose();
                brush.Dispose();
                brush = null;

                savepath = System.IO.Path.GetDirectoryName(savePath) + "/" + strFileName + extension;
                System.IO.MemoryStream ms = new System.IO.MemoryStream();

                tempImg.Save(ms, ImageFormat.Png);
                ms.Position = 0;
                Image image = Image.FromStream(ms);
                image.Save(savepath, ImageFormat.Png);
                //清空缓存
                tempImg.Dispose();
                tempImg = null;
                image.Dispose();
                image = null;
                ms.Dispose();
                ms = null;
            }
            return savepath;
            
        }
        /// <summary>
        /// 在图片底部留白区域写文字水印和软文
        /// </summary>
        /// <param name="path">图片路径</param>
        /// <param name="letter">水印文字</param>
        /// <param name="color">文字颜色</param>
        /// <param name="location">水印的相对位置</param>
        /// <param name="whiteSpace">底部留白的高度</param>
        /// <param name="ruanwen">软文内容</param>
        public string LetterWatermark_400_400(string path, string letter, System.Drawing.Color color, string location, int whiteSpace, string ruanwen)
        {
            // Uses the same band layout as LetterWatermark with a fixed font size, then adds two
            // more lines below the red prompt. A BlueViolet dashed rule sits seven line heights
            // below the band top, and ruanwen in the caller's colour sits eight line heights
            // below, each less 15 pixels.
            int letterShow_size = 0;   //水印字体大小
            string extension = System.IO.Path.GetExtension(path);
            string savepath = string.Empty;

            if (extension == ".jpg" || extension == ".bmp" || extension == ".jpeg" || extension == ".png")
            {
                //以年月日小时分秒命名
                System.DateTime newtime = System.DateTime.Now;
                string year = newtime.Year.ToString();
                string month = newtime.Month.ToString();
                string day = newtime.Day.ToString();
                string hour = newtime.Hour.ToString();
                string minute = newtime.Minute.ToString();
                string second = newtime.Second.ToString();
                string us = newtime.Millisecond.ToString();
                string strFileName = year + month + day + hour + minute + second + us + Guid.NewGuid().ToString("N");

                System.Drawing.Image tempImg = System.Drawing.Image.FromFile(path);
                // A fixed 12-point size, whatever the picture width, unlike the width table in
                // LetterWatermark.
                letterShow_size = 12;

                //获取需要加水印的图片
                Graphics g = System.Drawing.Graphics.FromImage(tempImg);
                ArrayList locationArry = GetLocation(location, tempImg, letterShow_size, letter.Length);
                //水印字体 包括字体类型和字体大小
                System.Drawing.Font font = new Font("华文细黑", letterShow_size);
                //字体颜色
                System.Drawing.Brush brush = new System.Drawing.SolidBrush(color);
                System.Drawing.StringFormat stringflot = new StringFormat();
                stringflot.Alignment = StringAlignment.Near;
                stringflot.LineAlignment = StringAlignment.Near;
                //往图片上写文字

                g.DrawString(letter, font, brush, new Rectangle(0, tempImg.Height - whiteSpace, tempImg.Width * 3 / 5, whiteSpace), stringflot);
                brush.Dispose();
                brush = new System.Drawing.SolidBrush(System.Drawing.Color.Red);
                System.Drawing.Brush brushRuanwen = new System.Drawing.SolidBrush(color);

                // With a 19-pixel sample height and a band top of 400, the prompt starts at 400 +
                // 114 - 15 = 499. The rule then starts at 400 + 133 - 15 = 518, and ruanwen at 400
                // + 152 - 15 = 537.
                SizeF textSize = g.MeasureString("识别", font);
                g.DrawString("--长按识别二维码去购物--", font, brush, new Rectangle(0, tempImg.Height - whiteSpace + 6 * Convert.ToInt32(textSize.Height) - 15, tempImg.Width * 2 / 3, whiteSpace), stringflot);
                System.Drawing.Brush brushLine = new System.Drawing.SolidBrush(System.Drawing.Color.BlueViolet);
                // The rule and ruanwen boxes span the full picture width, while letter is limited
                // to three fifths of it and the prompt to two thirds.
                g.DrawString("-------------------------------------------------------------------------", font, brushLine, new Rectangle(0, tempImg.Height - whiteSpace + 7 * Convert.ToInt32(textSize.Height) - 15, tempImg.Width, whiteSpace), stringflot);
                g.DrawString(ruanwen, font, brushRuanwen, new Rectangle(0, tempImg.Height - whiteSpace + 8 * Convert.ToInt32(textSize.Height) - 15, tempImg.Width, whiteSpace), stringflot);
                g.Dispose();  //GDI+ 生成的对象在程序运行期间不会终止，因此当处理完图片之后必须调用它的Dispose，以便及时回收相关内存
                g = null;
                font.Dispose();
                stringflot.Dispose();
                savepath = System.IO.Path.GetDirectoryName(path) + "/" + strFileName + extension;
                System.IO.MemoryStream ms = new System.IO.MemoryStream();

                tempImg.Save(ms, ImageFormat.Png);
                ms.Position = 0;
                Image image = Image.FromStream(ms);
                image.Save(savepath, ImageFormat.Png);
                //清空缓存
                tempImg.Dispose();
                tempImg = null;
                image.Dispose();
                image = null;
                ms.Dispose();
                ms = null;
                brush.Dispose();
                brush = null;
                brushRuanwen.Dispose();
                brushRuanwen = null;
                brushLine.Dispose();
                brushLine = null;
            }
            return savepath;

        }

        //含边框文字水印 2018-11-21
        public string LetterWatermark_400_400_Moban(string path, string letter, System.Drawing.Color color, string location, int whiteSpace, string ruanwen)
        {
            // Writes letter after ten spaces, 20 pixels below the band top, in the caller's
            // colour. It then draws the literal strings 199 in grey, 99 in larger orange-red and
            // 100元 in small orange-red at fixed points near y = 500 to 530. Only letter, color and
            // whiteSpace affect what is drawn.
            int letterShow_size = 0;   //水印字体大小
            string extension = System.IO.Path.GetExtension(path);
            string savepath = string.Empty;

            if (extension == ".jpg" || extension == ".bmp" || extension == ".jpeg" || extension == ".png")
            {
                //以年月日小时分秒命名
                System.DateTime newtime = System.DateTime.Now;
                string year = newtime.Year.ToString();
                string month = newtime.Month.ToString();
                string day = newtime.Day.ToString();
                string hour = newtime.Hour.ToString();
                string minute = newtime.Minute.ToString();
                string second = newtime.Second.ToString();
                string us = newtime.Millisecond.ToString();
                string strFileName = year + month + day + hour + minute + second + us + Guid.NewGuid().ToString("N");

                System.Drawing.Image tempImg = System.Drawing.Image.FromFile(path);
                letterShow_size = 13;

                //获取需要加水印的图片
                Graphics g = System.Drawing.Graphics.FromImage(tempImg);
                ArrayList locationArry = GetLocation(location, tempImg, letterShow_size, letter.Length);
                //水印字体 包括字体类型和字体大小
                System.Drawing.Font font = new Font("微软雅黑", letterShow_size);
                //字体颜色
                System.Drawing.Brush brush = new System.Drawing.SolidBrush(color);
                System.Drawing.StringFormat stringflot = new StringFormat();
                stringflot.Alignment = StringAlignment.Near;
                stringflot.LineAlignment = StringAlignment.Near;
                //往图片上写文字

                g.DrawString("          " + letter, font, brush, new Rectangle(0, tempImg.Height - whiteSpace + 20, tempImg.Width * 3 / 5, whiteSpace), stringflot);
                // A second font of the same size is used for 199, then 22 points for 99 and 11
                // points for 100元. All of these fonts are disposed after the Graphics and before
                // the save.
                System.Drawing.Font fontBoderTitle = new Font("黑体", letterShow_size);
                brush.Dispose();
                brush = new System.Drawing.SolidBrush(System.Drawing.Color.Gray);
                g.DrawString("199", fontBoderTitle, brush, new Rectangle(60, 500, tempImg.Width * 3 / 5, whiteSpace), stringflot);

                System.Drawing.Font fontBoder = new Font("黑体", 22);
                brush.Dispose();
                brush = new System.Drawing.SolidBrush(System.Drawing.Color.OrangeRed);

                g.DrawString("99", fontBoder, brush, new Rectangle(138, 520, tempImg.Width * 3 / 5, whiteSpace), stringflot);

                System.Drawing.Font fontBoder2 = new Font("黑体", 11);
                brush.Dispose();
                brush = new System.Drawing.SolidBrush(System.Drawing.Color.OrangeRed);
                g.DrawString("100元", fontBoder2, brush, new Rectangle(32, 530, tempImg.Width * 3 / 5, whiteSpace), stringflot);
                g.Dispose();  //GDI+ 生成的对象在程序运行期间不会终止，因此当处理完图片之后必须调用它的Dispose，以便及时回收相关内存
                g = null;
                font.Dispose();
                fontBoderTitle.Dispose();
                fontBoder.Dispose();
                fontBoder2.Dispose();
                stringflot.Dispose();
                savepath = System.IO.Path.GetDirectoryName(path) + "/" + strFileName + extension;
                System.IO.MemoryStream ms = new System.IO.MemoryStream();

                tempImg.Save(ms, ImageFormat.Png);
                ms.Position = 0;
                Image image = Image.FromStream(ms);
                image.Save(savepath, ImageFormat.Png);
                //清空缓存
                tempImg.Dispose();
                tempImg = null;
                image.Dispose();
                image = null;
                ms.Dispose();
                ms = null;
                brush.Dispose();
                brush = null;
            }
            return savepath;

        }
        /// <summary>
        /// 根据位置计算文字水印的坐标
        /// </summary>
        /// <param name="location">水印位置</param>
        /// <param name="img">原图</param>
        /// <param name="width">字体大小</param>
        /// <param name="height">文字的数量</param>
        private ArrayList GetLocation(string location, Image img, int width, int height)
        {
            // Estimates a text position from the picture size. It treats width as the font size
            // and height as the character count, so the text width is approximated as size × count
            // pixels. It returns floats in an ArrayList.
            ArrayList backArry = new ArrayList();
            float x_location = 10;
            float y_location = 10;
            if (location == "LT")
            {
                backArry.Add(x_location);
                backArry.Add(y_location);
            }
            else if (location == "T")
            {
                // The integer arithmetic runs before the float assignment: a 600-pixel-wide
                // picture, size 20 and 10 characters give 300 - 100 = 200.
                x_location = img.Width / 2 - width * height / 2;
                backArry.Add(x_location);
                backArry.Add(y_location);
            }
            else if (location == "RT")
            {
                x_location = img.Width - width * height;
            }
            else if (location == "LC")
            {
                y_location = img.Height / 2;
            }
            else if (location == "C")
            {
                x_location = img.Width / 2 - width * height / 2;
                y_location = img.Height / 2;
            }
            else if (location == "RC")
            {
                x_location = img.Width - height;
                y_location = img.Height / 2;
            }
            else if (location == "LB")
            {
                // LB places text 40 pixels from the left and one font size plus 80 pixels above
                // the bottom, so a 1100-high picture with size 20 gives y = 1000.
                x_location = 40;
                y_location = img.Height - width - 80;
            }
            else if (location == "B")
            {
                x_location = img.Width / 2 - width * height / 2;
                y_location = img.Height - width - 5;
            }
            else if (location == "LB_Moban")
            {
                // LB_Moban ignores the picture and returns the fixed point (50, 420).
                x_location = 50;
                y_location = 420;
            }
            else
            {
                // The fallback, also reached for null or empty codes, right-aligns the estimated
                // width and sits one font size plus 5 pixels above the bottom.
                x_location = img.Width - width * height;
                y_location = img.Height - width - 5;
            }
            backArry.Add(x_location);
            backArry.Add(y_location);
            return backArry;
        }

        /// <summary>
        /// 加宽并添加留白
        /// </summary>
        /// <param name="startPath">保存的目标目录</param>
        /// <param name="imgPath">被操作的图片地址</param>
        /// <param name="whiteSpaceHeight">底部留白的高度</param>
        /// <param name="errMsg">出错时返回的保存地址</param>
        public string FillWhiteSpace(string startPath, string imgPath, int whiteSpaceHeight,out string errMsg)
        {
            // Copies the picture at imgPath onto a white canvas that is whiteSpaceHeight rows
            // taller, and saves it as PNG data under a new unique name in startPath. It returns
            // the saved path, or an empty string for unsupported extensions. On any exception,
            // errMsg receives the path built so far and the exception is thrown again.
            string resultSavePath = string.Empty;
            try
            {
                string extension = System.IO.Path.GetExtension(imgPath).ToLower();
                if (extension == ".jpg" || extension == ".bmp" || extension == ".jpeg" || extension == ".png")
                {
                    System.DateTime newtime = System.DateTime.Now;
                    string year = newtime.Year.ToString();
                    string month = newtime.Month.ToString();
                    string day = newtime.Day.ToString();
                    string hour = newtime.Hour.ToString();
                    string minute = newtime.Minute.ToString();
                    string second = newtime.Second.ToString();
                    string us = newtime.Millisecond.ToString();
                    string strFileName = year + month + day + hour + minute + second + us + Guid.NewGuid().ToString("N");

                    // startPath is used as the target directory itself, not passed through
                    // GetDirectoryName as the source paths are in the other methods.
                    resultSavePath = startPath + "/" + strFileName + extension;

                    //根据图片的分辨率 进行分支
                    System.Drawing.Bitmap originalImg = new System.Drawing.Bitmap(imgPath);
                    System.Drawing.Image ori_img = originalImg;

                    // The file is re-read and given 96 × 96 DPI only when both resolutions are
                    // below 96. A picture at 72 × 300 DPI therefore keeps its original resolution.
                    if(originalImg.HorizontalResolution <96 && originalImg.VerticalResolution <96)
                    {
                        //使用新的分辨率  
                        originalImg.Dispose();
                        originalImg = null;
                        ori_img.Dispose();
                        ori_img = null;
                        System.IO.FileStream pFileStream = new System.IO.FileStream(imgPath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                        System.Drawing.Bitmap pBitmap = new System.Drawing.Bitmap(pFileStream);
                        pBitmap.SetResolution(96, 96);
                        // GetHbitmap creates a GDI bitmap, and FromHbitmap copies it into a new
                        // managed Image. The handle is then freed with DeleteObject, so ori_img no
                        // longer depends on the stream or the handle.
                        IntPtr hBitmap = pBitmap.GetHbitmap();
                        ori_img = System.Drawing.Image.FromHbitmap(hBitmap);
                        pBitmap.Dispose();
                        pBitmap = null;
                        pFileStream.Close();
                        pFileStream.Dispose();
                        pFileStream = null;
                        DeleteObject(hBitmap);
                    }
                  
                    int oriwidth = ori_img.Width;
                    int oriheight = ori_img.Height;

                    float dpiX = ori_img.HorizontalResolution;
                    float dpiY = ori_img.VerticalResolution;
                    // The canvas is 24-bit RGB with no alpha channel and whiteSpaceHeight rows
                    // taller than the source, so a 640×800 source with 300 gives 640×1100.
                    System.Drawing.Bitmap bitMap = new System.Drawing.Bitmap(oriwidth, oriheight + whiteSpaceHeight, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    // 保持高DPI
                    bitMap.SetResolution(dpiX, dpiY);
                    Graphics g = System.Drawing.Graphics.FromImage(bitMap);

                    // The whole canvas is painted white first, so the band is white and transparent
                    // parts of the original drawn next show white rather than black.
                    Rectangle rectangle = new Rectangle(0, 0, oriwidth, oriheight + whiteSpaceHeight);
                    SolidBrush brush = new SolidBrush(Color.White);
                    g.FillRectangle(brush, rectangle);
                    // DrawImage given only a point scales by the ratio of the image and canvas
                    // resolutions. Copying the source DPI onto the canvas above therefore keeps
                    // the picture at its pixel size, in the top-left corner.
                    g.DrawImage(ori_img, 0, 0);
                    brush.Dispose();
                    g.Dispose();
                    g = null;
                    GC.Collect();
                    ori_img.Dispose();
                    ori_img = null;
                    Image image = bitMap;
                    System.IO.MemoryStream ms = new System.IO.MemoryStream();
                    // Uses the same in-memory PNG round trip as the watermark methods, so the file
                    // name keeps the source extension while the data is PNG.
                    image.Save(ms, ImageFormat.Png);
                    ms.Position = 0;
                    Image ImmageFirst = Image.FromStream(ms);
                    ImmageFirst.Save(resultSavePath, ImageFormat.Png);
                    image.Dispose();
                    image = null;
                    ImmageFirst.Dispose();
                    ImmageFirst = null;
                    ms.Dispose();
                    ms = null;
                    bitMap.Dispose();
                    bitMap = null;
                    // originalImg is still set only when the low-DPI branch did not run, and in
                    // that case it is the same object as ori_img, which was already disposed
                    // above.
                    if (originalImg != null)
                    {
                        originalImg.Dispose();
                        originalImg = null;
                    }
                }
                errMsg = "";
                return resultSavePath;

            }
            catch (Exception ex)
            {
                // errMsg holds the computed save path, or an empty string if the failure came
                // before the path was built. The stack trace goes to the console before the
                // exception is rethrown.
                errMsg = resultSavePath;
                Console.Write(ex.StackTrace);
                throw ex;
            }

        }

        
         //生成二维码方法	str：生成的文字
        /// <summary>
        /// 生成二维码图片
        /// </summary>
        /// <param name="str">二维码名称</param>
        /// <param name="savePath">保存地址</param>
        /// <returns></returns>
        public string QrcodePicCreate(string str,string savePath) {
             //以年月日小时分秒命名
                System.DateTime newtime = System.DateTime.Now;
                string year = newtime.Year.ToString();
                string month = newtime.Month.ToString();
                string day = newtime.Day.ToString();
                string hour = newtime.Hour.ToString();
                string minute = newtime.Minute.ToString();
                string second = newtime.Second.ToString();
                string us = newtime.Millisecond.ToString();
                string strFileName = year + month + day + hour + minute + second + us + Guid.NewGuid().ToString("N");

            // Encodes str as a QR code and scales it to a square whose side comes from the width
            // of the picture at savePath. It saves the square as BMP with a new unique name in
            // that picture's directory, reading the picture only for its width.
            Image img = generateImg(str);
            System.Drawing.Image tempImg = System.Drawing.Image.FromFile(savePath);
            // The side is width × 2 / 5 - 30 in integer arithmetic, so a 750-pixel picture gives
            // 300 - 30 = 270. A width of 75 or less gives zero or less, and the Bitmap constructor
            // then throws ArgumentException.
            System.Drawing.Image image = new Bitmap(img, tempImg.Width * 2 / 5 - 30, tempImg.Width * 2 / 5 - 30);
            
			// Unlike the watermark methods, the extension here is always .bmp and the data written
			// is BMP.
			string savepath=System.IO.Path.GetDirectoryName(savePath) + "/" + strFileName + ".bmp";
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                
                image.Save(ms, ImageFormat.Bmp);
                ms.Position = 0;
                Image pictureOutside = Image.FromStream(ms);
                pictureOutside.Save(savepath, ImageFormat.Bmp);
                pictureOutside.Dispose();
                pictureOutside = null;
                ms.Dispose();
                ms = null;
            
			img.Dispose();
            tempImg.Dispose();
            image.Dispose();
            img = null;
            tempImg = null;
            image = null;
			return savepath;
        }
         //生成二维码方法	str：生成的文字
        /// <summary>
        /// 生成二维码图片
        /// </summary>
        /// <param name="str">二维码名称</param>
        /// <param name="savePath">保存地址</param>
        /// <returns></returns>
        public string QrcodePicCreate_XinMoban(string str, string savePath)
        {
            //以年月日小时分秒命名
            System.DateTime newtime = System.DateTime.Now;
            string year = newtime.Year.ToString();
            string month = newtime.Month.ToString();
            string day = newtime.Day.ToString();
            string hour = newtime.Hour.ToString();
            string minute = newtime.Minute.ToString();
            string second = newtime.Second.ToString();
            string us = newtime.Millisecond.ToString();
            string strFileName = year + month + day + hour + minute + second + us + Guid.NewGuid().ToString("N");

            // Works like QrcodePicCreate, but the side is width × 2 / 5 - 68, so a 750-pixel
            // picture gives 232 and widths of 170 or less give zero or less. The file is always
            // erweima.bmp in the directory of savePath, replaced on each call.
            Image img = generateImg(str);
            System.Drawing.Image tempImg = System.Drawing.Image.FromFile(savePath);
            System.Drawing.Image image = new Bitmap(img, tempImg.Width * 2 / 5 - 68, tempImg.Width * 2 / 5 - 68);

            string savepath = System.IO.Path.GetDirectoryName(savePath) + "/" + "erweima" + ".bmp";
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
       
            image.Save(ms, ImageFormat.Bmp);
            ms.Position = 0;
            Image pictureOutside = Image.FromStream(ms);
            pictureOutside.Save(savepath, ImageFormat.Bmp);
            pictureOutside.Dispose();
            pictureOutside = null;
            ms.Dispose();
            ms = null;

            img.Dispose();
            tempImg.Dispose();
            image.Dispose();
            img = null;
            tempImg = null;
            image = null;
            return savepath;
           
        }
         //生成二维码方法	str：生成的文字
        /// <summary>
        /// 生成二维码图片
        /// </summary>
        /// <param name="str">二维码名称</param>
        /// <param name="savePath">保存地址</param>
        /// <returns></returns>
        public string QrcodePicCreate_Moban(string str, string savePath)
        {
            //以年月日小时分秒命名
            System.DateTime newtime = System.DateTime.Now;
            string year = newtime.Year.ToString();
            string month = newtime.Month.ToString();
            string day = newtime.Day.ToString();
            string hour = newtime.Hour.ToString();
            string minute = newtime.Minute.ToString();
            string second = newtime.Second.ToString();
            string us = newtime.Millisecond.ToString();
            string strFileName = year + month + day + hour + minute + second + us + Guid.NewGuid().ToString("N");

            // The side is width × 2 / 5 - 40, so a 750-pixel picture gives 260 and widths of 100
            // or less give zero or less. The name is unique per call, as in QrcodePicCreate.
            Image img = generateImg(str);
            System.Drawing.Image tempImg = System.Drawing.Image.FromFile(savePath);
            System.Drawing.Image image = new Bitmap(img, tempImg.Width * 2 / 5 - 40, tempImg.Width * 2 / 5 - 40);

            string savepath = System.IO.Path.GetDirectoryName(savePath) + "/" + strFileName + ".bmp";
            System.IO.MemoryStream ms = new System.IO.MemoryStream();

            image.Save(ms, ImageFormat.Bmp);
            ms.Position = 0;
            Image pictureOutside = Image.FromStream(ms);
            pictureOutside.Save(savepath, ImageFormat.Bmp);
            pictureOutside.Dispose();
            pictureOutside = null;
            ms.Dispose();
            ms = null;

            img.Dispose();
            tempImg.Dispose();
            image.Dispose();
            img = null;
            tempImg = null;
            image = null;
            return savepath;
            
        }
        /// <summary>
        /// 生成二维码图片
        /// </summary>
        /// <param name="str">二维码信息</param>
        /// <returns></returns>
        private Image generateImg(string str)
        {
            // Builds the QR code in byte mode from the UTF-8 bytes of str, with error-correction
            // level M, which can recover about 15 percent of damaged modules. Each module is drawn
            // 6 pixels wide, and the callers' resize to a fixed side then changes that module
            // size.
            QRCodeEncoder qr = new QRCodeEncoder();
            qr.QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE;
            qr.QRCodeScale = 6;
            qr.QRCodeVersion = 0;
            qr.QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.M;
            return qr.Encode(str, System.Text.Encoding.UTF8);
        }
    }
}
