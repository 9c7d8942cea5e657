/*
 * Turns the label-design canvas into a printable raster image and sets up a print preview for it.
 * printpreview_Click first calls getScaleCondition to set the shared fields scaleRate and
 * isContainImage, sizes the paper with SetPrinterPage, then attaches image_PrintPage to the
 * PrintDocument and opens the preview. image_PrintPage hides whatever should not print and resets
 * the canvas transform to an upright scale of scaleRate. It renders the canvas to PNG through
 * GenerateImage, flattens the result onto white and passes it through Stucki or ImageAnalysis
 * before drawing it on the page. Its finally block restores visibility and the saved transform.
 * Failures are shown to the user and appended to daily log files by DealWithExceptionAsync, or by
 * DealWithPrinterError for printer messages.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EvreLor.entity;
using QRCoder;
using EvreLor.IUserControl;
using EvreLor.utils;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using Microsoft.Win32;

namespace EvreLor
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Because this enum is nested in the class, the bare name ImageFormat resolves to it
        /// inside MainWindow, not to System.Drawing.Imaging.ImageFormat, so ImageFormat.PNG below
        /// means this enum's member.
        /// </summary>
        private enum ImageFormat { JPG, PNG, BMP, GIF, TIF }

        #region 获取printPageEvent事件
        //获取printPageEvent事件
        private void image_PrintPage(object sender, PrintPageEventArgs ev)
        {
            // Null when the canvas transform is not a TransformGroup. Otherwise the code relies on
            // child 0 being a RotateTransform and child 1 being a ScaleTransform.
            TransformGroup tg = main_canvas.RenderTransform as TransformGroup;
            // These defaults are what finally restores when the group is created here: scale 1,
            // angle 0.
            double oldScaleX = 1;
            double oldScaleY = 1;
            double oldAngle = 0;
            try
            {
                // Background images are always hidden. Any other element is changed only when
                // dashRectangles holds a selection frame under its hash code: the frame is hidden,
                // and the element is hidden too if its print flag is off. Elements without an
                // entry keep their current visibility.
                foreach (UIElement myctrl in main_canvas.Children)
                {

                    // On a missing key TryGetValue leaves shape null, which skips the whole block
                    // below.
                    dashRectangles.TryGetValue(myctrl.GetHashCode(), out UserControl shape);
                    if (myctrl is BGImage)
                    {
                        myctrl.Visibility = Visibility.Hidden;
                    }
                    if (shape != null)
                    {
                        shape.Visibility = Visibility.Hidden;
                        //判断，如果选择器为虚线选中态，打印的时候取消虚线框
                        if (myctrl is ILabel)
                        {
                            ILabel lable = (ILabel)myctrl;
                            Debug.WriteLine(lable.ctbp.inText);
                            if (!lable.ctbp.isprint)
                            {
                                myctrl.Visibility = Visibility.Hidden;
                            }
                        }
                        else if (myctrl is CodeBarImage)
                        {
                            CodeBarImage cbi = (CodeBarImage)myctrl;
                            if (!cbi.isPrint)
                            {
                                myctrl.Visibility = Visibility.Hidden;
                            }
                        }
                        else if (myctrl is QRCodeImage)
                        {
                            QRCodeImage qrc = (QRCodeImage)myctrl;
                            if (!qrc.isPrint)
                            {
                                myctrl.Visibility = Visibility.Hidden;
                            }
                        }
                        else if (myctrl is InputImage)
                        {
                            InputImage iu = (InputImage)myctrl;
                            if (!iu.isPrint)
                            {
                                myctrl.Visibility = Visibility.Hidden;
                            }
                        }
                        else if (myctrl is System.Windows.Shapes.Rectangle)
                        {
                            // For a plain Rectangle the print flag comes from its DashRectangle
                            // frame, because the shape itself has no such flag.
                            DashRectangle dr = (DashRectangle)shape;
                            if (!dr.isPrint)
                            {
                                myctrl.Visibility = Visibility.Hidden;
                            }
                        }
                        else if (myctrl is System.Windows.Shapes.Line)
                        {//当插入的为直线时
                            // For a Line, likewise, the flag is read from the paired DashLine
                            // frame.
                            DashLine dl = (DashLine)shape;
                            if (!dl.isPrint)
                            {
                                myctrl.Visibility = Visibility.Hidden;
                            }
                        }
                        else if (myctrl is IDataGrid)
                        {//当插入的为表格时
                            IDataGrid dl = (IDataGrid)myctrl;
                            if (!dl.isPrint)
                            {
                                myctrl.Visibility = Visibility.Hidden;
                            }
                        }
                    }
                }

                // The current scale and angle are saved so finally can put them back. The scale is
                // then pinned to the origin at scaleRate and the rotation is cleared, so the
                // render is upright and starts at the bitmap's top-left corner.
                if (tg != null)
                {
                    ScaleTransform oldScale = tg.Children[1] as ScaleTransform;
                    RotateTransform oldRotate = tg.Children[0] as RotateTransform;
                    oldScaleX = oldScale.ScaleX;
                    oldScaleY = oldScale.ScaleY;
                    oldAngle = oldRotate.Angle;

                    oldScale.CenterX = 0;
                    oldScale.CenterY = 0;
                    oldScale.ScaleX = scaleRate;
                    oldScale.ScaleY = scaleRate;

                    oldRotate.Angle = 0;


                }
                else
                {
                    // The new group keeps the same child order (rotate at 0, scale at 1), so the
                    // restore in finally can find both by index.
                    tg = new TransformGroup();
                    ScaleTransform newScale = new ScaleTransform();
                    RotateTransform newRotate = new RotateTransform();
                    newScale.CenterX = 0;
                    newScale.CenterY = 0;
                    newScale.ScaleX = scaleRate;
                    newScale.ScaleY = scaleRate;

                    newRotate.Angle = 0;

                    tg.Children.Add(newRotate);
                    tg.Children.Add(newScale);
                    main_canvas.RenderTransform = tg;
                }

                System.Drawing.Image img;
                using (MemoryStream ms = new MemoryStream())
                {
                    // The pixel size is the canvas size times scaleRate, truncated by the int
                    // cast. For example, a 200×100 canvas at scaleRate 2.5 gives a 500×250 bitmap.
                    // At 96 dpi, one device-independent unit is one pixel before scaling.
                    RenderTargetBitmap bmp = new RenderTargetBitmap((int)(main_canvas.Width * scaleRate), (int)(main_canvas.Height * scaleRate), 96, 96, PixelFormats.Pbgra32);
                    bmp.Render(main_canvas);
                    GenerateImage(bmp, ImageFormat.PNG, ms);
                    // Decodes the PNG bytes, from the start of the stream, back into a
                    // System.Drawing image so the GDI+ printing code can draw it. The copy no
                    // longer needs the stream once it is closed.
                    ms.Position = 0;
                    using (System.Drawing.Image decoded = System.Drawing.Image.FromStream(ms, false))
                    {
                        img = new Bitmap(decoded);
                    }
                }

                // Both branches copy the render onto an opaque white bitmap. The only difference
                // is the step that follows: Stucki when a printable InputImage is on the canvas,
                // ImageAnalysis otherwise.
                if (isContainImage)
                {
                    Bitmap bit = new Bitmap(img.Width, img.Height);
                    using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bit))
                    {
                        // Clearing to white first makes the transparent areas of the Pbgra32
                        // render come out white, not transparent, once they are flattened.
                        g.Clear(System.Drawing.Color.White);
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                        g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
                        g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                        // This second InterpolationMode assignment is the one in effect when
                        // DrawImage runs.
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        g.DrawImage(img, 0, 0);
                    }
                    // The original render is released here. From this point img refers to the
                    // flattened copy, and then to whatever Stucki returns.
                    img.Dispose();
                    img = bit;
                    img = Stucki((Bitmap)img);
                    // bit is disposed after the call, so the image drawn on the page must be a
                    // different object from bit, namely the one Stucki returned.
                    bit.Dispose();
                }
                else
                {
                    Bitmap bit = new Bitmap(img.Width, img.Height);
                    using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bit))
                    {
                        g.Clear(System.Drawing.Color.White);
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                        g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
                        g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;


                        g.DrawImage(img, 0, 0, img.Width, img.Height);
                    }
                    img.Dispose();
                    img = bit;
                    // Same hand-off as above, with ImageAnalysis's result taking bit's place.
                    img = ImageAnalysis((Bitmap)img);
                    bit.Dispose();
                }



                // GraphicsUnit.Display makes the page coordinates below device display units,
                // which the Dpi conversions are expected to produce.
                ev.Graphics.Clear(System.Drawing.Color.White);
                ev.Graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
                ev.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                ev.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                ev.Graphics.PageUnit = GraphicsUnit.Display;

                // The target rectangle is the canvas size times lengthScale, converted by
                // Dpi.MToDX_Float and MToDY_Float and rounded away from zero, so a converted 196.5
                // becomes 197. The up, right and down cases draw at the origin. If the Tag matches
                // none of the four strings, nothing is drawn.
                if (RotateBtn.Tag.ToString().Equals("up"))
                {
                    ev.Graphics.DrawImage(img, 0, 0, (int)Math.Round(utils.Dpi.MToDX_Float(
                             (float)(main_canvas.Width * lengthScale)),MidpointRounding.AwayFromZero)
                             , (int)Math.Round(utils.Dpi.MToDY_Float(
                             (float)(main_canvas.Height * lengthScale)), MidpointRounding.AwayFromZero));
                }
                else if (RotateBtn.Tag.ToString().Equals("right"))
                {
                    ev.Graphics.DrawImage(img, 0, 0, (int)Math.Round(utils.Dpi.MToDX_Float(
                             (float)(main_canvas.Width * lengthScale)), MidpointRounding.AwayFromZero)
                             , (int)Math.Round(utils.Dpi.MToDY_Float(
                             (float)(main_canvas.Height * lengthScale)), MidpointRounding.AwayFromZero));
                }
                else if (RotateBtn.Tag.ToString().Equals("down"))
                {

                    ev.Graphics.DrawImage(img, 0, 0, (int)Math.Round(utils.Dpi.MToDX_Float(
                            (float)(main_canvas.Width * lengthScale)), MidpointRounding.AwayFromZero)
                            , (int)Math.Round(utils.Dpi.MToDY_Float(
                            (float)(main_canvas.Height * lengthScale)), MidpointRounding.AwayFromZero));
                }
                else if (RotateBtn.Tag.ToString().Equals("left"))
                {

                    // Only the left orientation offsets the image, by LeftSpace and TopSpace. Both
                    // offsets go through MToDY_Float.
                    ev.Graphics.DrawImage(img, (int)Math.Round(utils.Dpi.MToDY_Float((float)labelProperty.LeftSpace), MidpointRounding.AwayFromZero),
                        (int)Math.Round(utils.Dpi.MToDY_Float((float)labelProperty.TopSpace), MidpointRounding.AwayFromZero), (int)Math.Round(utils.Dpi.MToDX_Float(
                            (float)(main_canvas.Width * lengthScale)), MidpointRounding.AwayFromZero)
                            , (int)Math.Round(utils.Dpi.MToDY_Float(
                            (float)(main_canvas.Height * lengthScale)), MidpointRounding.AwayFromZero));
                }
                img.Dispose();
            }
            catch (Exception error)
            {
                // The error is shown and logged but not rethrown, so finally still restores the
                // canvas. If logging itself throws, that exception leaves this handler.
                System.Windows.MessageBox.Show(error.Message);
                DealWithExceptionAsync(error);
            }
            finally
            {
                // Restores the canvas after rendering, also when it failed. Every UserControl is
                // hidden again (selection frames, and anything else derived from UserControl).
                // ExcelRectangle is the exception: it is made visible and then asked to hide its
                // own parts. All other elements become visible again.
                foreach (UIElement myctrl in main_canvas.Children)
                {
                    if (myctrl is UserControl)
                    {
                        if (myctrl is ExcelRectangle)
                        {
                            myctrl.Visibility = Visibility.Visible;
                            ExcelRectangle ert = (ExcelRectangle)myctrl;
                            ert.hide();
                        }
                        else
                        {
                            myctrl.Visibility = Visibility.Hidden;
                        }
                    }
                    else
                    {
                        myctrl.Visibility = Visibility.Visible;
                    }
                }

                // The scale values and angle go back to their saved values. The scale centre is
                // not restored from a saved value: it is set to the canvas midpoint, e.g. (100,
                // 50) for a 200×100 canvas.
                if (tg != null)
                {
                    ScaleTransform oldScale = tg.Children[1] as ScaleTransform;
                    RotateTransform oldRotate = tg.Children[0] as RotateTransform;
                    oldScale.ScaleX = oldScaleX;
                    oldScale.ScaleY = oldScaleY;
                    oldScale.CenterX = main_canvas.Width / 2d;
                    oldScale.CenterY = main_canvas.Height / 2d;

                    oldRotate.Angle = oldAngle;

                }
            }
        }
        #endregion

        #region 设置缩放比例
        /// <summary>
        /// 根据画布中最小的字体大小设置缩放比例，并判断模板是否含有图片
        /// </summary>
        public void getScaleCondition()
        {
            double minFontSize = 0;
            //获取画布的字体大小
            foreach (UIElement myctrl in main_canvas.Children)
            {
                if (myctrl is ILabel)
                {
                    ILabel lable = (ILabel)myctrl;
                    if (!lable.ctbp.isprint)
                    {
                        continue;
                    }
                    if (minFontSize == 0)
                    {
                        minFontSize = lable.FontSize;
                    }
                    else
                    {
                        if (lable.FontSize < minFontSize)
                        {
                            minFontSize = lable.FontSize;
                        }
                    }
                }
            }
            // Smaller text gets a larger render scale. A minimum font of 12 gives 12/10 = 1.2 ≤ 2,
            // so scaleRate = 5/1.2 ≈ 4.17. A font of 20 gives exactly 2, so 2.5. A font of 25
            // gives 2.5 > 2, so the fixed 2. With no printable label the scale is also 2.
            if (minFontSize != 0)
            {
                if (minFontSize / 10 <= 2)
                {
                    scaleRate = ((double)5 / (minFontSize / 10));
                }
                else
                {
                    scaleRate = 2;
                }
            }
            else
            {
                scaleRate = 2;
            }

            // Reset on every call so an image deleted since the last preview no longer selects the
            // Stucki path in image_PrintPage.
            isContainImage = false;
            //判断模板是否有图片
            foreach (UIElement myctrl in main_canvas.Children)
            {
                if (myctrl is InputImage)
                {
                    InputImage inputImage = (InputImage)myctrl;
                    if (inputImage.isPrint)
                    {
                        isContainImage = true;
                    }
                }
            }
        }
        #endregion

        #region 生成图片流
        /// <summary>
        /// 按指定倍数将画布生成PNG图片流
        /// </summary>
        /// <param name="rate"></param>
        public void generateStream(double rate)
        {
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)(main_canvas.Width * rate), (int)(main_canvas.Height * rate), 96, 96, PixelFormats.Pbgra32);
            bmp.Render(main_canvas);
            ms = new MemoryStream();
            GenerateImage(bmp, ImageFormat.PNG, ms);
        }
        #endregion

        #region 生成打印预览
        //生成打印预览
        private void printpreview_Click(object sender, RoutedEventArgs e)
        {
            //设置缩放比例
            getScaleCondition();
            //生成打印预览
            System.Windows.Forms.PrintPreviewDialog printPreviewDialog = new System.Windows.Forms.PrintPreviewDialog();
            try
            {
                //定义printDocument类
                PrintDocument prndoc = new PrintDocument();

                // The current transform is passed to SetPrinterPage. Whether it is a
                // TransformGroup decides whether margins are added to the paper size.
                TransformGroup tg = main_canvas.RenderTransform as TransformGroup;


                //判断是否选择默认打印机
                if (printerName != null)
                {
                    prndoc.PrinterSettings.PrinterName = printerName;
                }
                else
                {
                    prndoc.PrinterSettings.PrinterName = printerName;
                }

                // The paper size is set before the handler is attached and before ShowDialog,
                // which is when the preview dialog calls image_PrintPage.
                SetPrinterPage(tg, prndoc);
                prndoc.PrintPage += new PrintPageEventHandler(this.image_PrintPage);
                printPreviewDialog.Document = prndoc;
                printPreviewDialog.ShowDialog();
                
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                DealWithExceptionAsync(ex);
            }
            finally
            {
                // Closes the stream left by generateStream, if there is one, and releases the
                // document and dialog once the preview window has been closed.
                if (ms != null)
                    ms.Close();
                printPreviewDialog.Document?.Dispose();
                printPreviewDialog.Dispose();
            }
        }
        #endregion

        #region 生成打印机页面
        /// <summary>
        /// Sets the document's paper size from the canvas size times lengthScale, converted by the
        /// Dpi helpers. PaperSize measures in hundredths of an inch. The result is adjusted by one
        /// unit for certain exact label lengths.
        /// </summary>
        public void SetPrinterPage(TransformGroup tg, PrintDocument pd)
        {
            // With a TransformGroup present, labelProperty's four margins are added to the label
            // size. Without one, in the else branch further down, the bare canvas size is used.
            if (tg != null)
            {
                ScaleTransform oldScale = tg.Children[1] as ScaleTransform;
                RotateTransform oldRotate = tg.Children[0] as RotateTransform;
                // In left/right orientation the scaled Height is matched against the lists below.
                // In up/down orientation the scaled Width is matched. In both cases the paper's
                // width comes from labelWidth and its height from labelHighth.
                if (RotateBtn.Tag.ToString().Equals("left") || RotateBtn.Tag.ToString().Equals("right"))
                {
                    double labelWidth  = main_canvas.Width * lengthScale;
                    labelWidth = labelWidth + labelProperty.RightSpace + labelProperty.LeftSpace;

                    double labelHighth = main_canvas.Height * lengthScale;
                    labelHighth = labelHighth + labelProperty.TopSpace + labelProperty.BottomSpace;


                    // Exact double equality is used, so only a scaled height of exactly one of
                    // these values takes the paper height one unit below its rounded value. For
                    // example, 30 matches, but 30.5 falls through to the last branch.
                    if (main_canvas.Height * lengthScale == 30 ||
                        main_canvas.Height * lengthScale == 10 ||
                        main_canvas.Height * lengthScale == 60 ||
                        main_canvas.Height * lengthScale == 3 ||
                        main_canvas.Height * lengthScale == 7 ||
                        main_canvas.Height * lengthScale == 8 ||
                        main_canvas.Height * lengthScale == 9 ||
                        main_canvas.Height * lengthScale == 11 ||
                        main_canvas.Height * lengthScale == 31 ||
                        main_canvas.Height * lengthScale == 32 ||
                        main_canvas.Height * lengthScale == 33 ||
                        main_canvas.Height * lengthScale == 34 ||
                        main_canvas.Height * lengthScale == 37 ||
                        main_canvas.Height * lengthScale == 38 ||
                        main_canvas.Height * lengthScale == 57 ||
                        main_canvas.Height * lengthScale == 58 ||
                        main_canvas.Height * lengthScale == 59 ||
                        main_canvas.Height * lengthScale == 61 ||
                        main_canvas.Height * lengthScale == 86 ||
                        main_canvas.Height * lengthScale == 88 ||
                        main_canvas.Height * lengthScale == 87)
                    {
                        pd.DefaultPageSettings.PaperSize = new PaperSize("MyPage", 
                            (int)Math.Round(utils.Dpi.MToDX_Float((float)labelWidth), MidpointRounding.AwayFromZero),
                            (int)Math.Round(utils.Dpi.MToDY_Float((float)labelHighth), MidpointRounding.AwayFromZero) - 1);
                    }
                    else if (main_canvas.Height * lengthScale == 25 ||
                       main_canvas.Height * lengthScale == 4 ||
                       main_canvas.Height * lengthScale == 5 ||
                       main_canvas.Height * lengthScale == 6 ||
                       main_canvas.Height * lengthScale == 26)
                    {
                        pd.DefaultPageSettings.PaperSize = new PaperSize("MyPage", (int)Math.Round(utils.Dpi.MToDX_Float((float)labelWidth), MidpointRounding.AwayFromZero),
                                (int)Math.Round(utils.Dpi.MToDY_Float((float)labelHighth), MidpointRounding.AwayFromZero) + 1);
                    }
                    else
                    {
                        pd.DefaultPageSettings.PaperSize = new PaperSize("MyPage", (int)Math.Round(utils.Dpi.MToDX_Float((float)labelWidth), MidpointRounding.AwayFromZero),
                                (int)Math.Round(utils.Dpi.MToDY_Float((float)labelHighth), MidpointRounding.AwayFromZero));


                    }
                }
                else
                {
                    double labelWidth = main_canvas.Width * lengthScale;
                    labelWidth = labelWidth + labelProperty.RightSpace + labelProperty.LeftSpace;

                    double labelHighth = main_canvas.Height * lengthScale;
                    labelHighth = labelHighth + labelProperty.TopSpace + labelProperty.BottomSpace;

                    // Same three-way adjustment as the left/right case, but keyed on the scaled
                    // width, while the ±1 is still applied to the height.
                    if (main_canvas.Width * lengthScale== 30 ||
                        main_canvas.Width * lengthScale == 10 ||
                        main_canvas.Width * lengthScale == 60 ||
                        main_canvas.Width * lengthScale == 3 ||
                        main_canvas.Width * lengthScale == 7 ||
                        main_canvas.Width * lengthScale == 8 ||
                        main_canvas.Width * lengthScale == 9 ||
                        main_canvas.Width * lengthScale == 11 ||
                        main_canvas.Width * lengthScale == 31 ||
                        main_canvas.Width * lengthScale == 32 ||
                        main_canvas.Width * lengthScale == 33 ||
                        main_canvas.Width * lengthScale == 34 ||
                        main_canvas.Width * lengthScale == 37 ||
                        main_canvas.Width * lengthScale == 38 ||
                        main_canvas.Width * lengthScale == 57 ||
                        main_canvas.Width * lengthScale == 58 ||
                        main_canvas.Width * lengthScale == 59 ||
                        main_canvas.Width * lengthScale == 61 ||
                        main_canvas.Width * lengthScale == 86 ||
                        main_canvas.Width * lengthScale == 88 ||
                        main_canvas.Width * lengthScale == 87)
                    {
                        pd.DefaultPageSettings.PaperSize = new PaperSize("MyPage", (int)Math.Round(utils.Dpi.MToDX_Float((float)labelWidth), MidpointRounding.AwayFromZero),
                            (int)Math.Round(utils.Dpi.MToDY_Float((float)labelHighth), MidpointRounding.AwayFromZero) - 1);
                    }
                    else if (main_canvas.Width * lengthScale == 25 ||
                       main_canvas.Width * lengthScale== 4 ||
                       main_canvas.Width * lengthScale == 5 ||
                       main_canvas.Width * lengthScale == 6 ||
                       main_canvas.Width * lengthScale == 26)
                    {
                        pd.DefaultPageSettings.PaperSize = new PaperSize("MyPage", (int)Math.Round(utils.Dpi.MToDX_Float((float)labelWidth), MidpointRounding.AwayFromZero),
                                (int)Math.Round(utils.Dpi.MToDY_Float((float)labelHighth), MidpointRounding.AwayFromZero) + 1);
                    }
                    else
                    {
                        pd.DefaultPageSettings.PaperSize = new PaperSize("MyPage", (int)Math.Round(utils.Dpi.MToDX_Float((float)labelWidth), MidpointRounding.AwayFromZero),
                                (int)Math.Round(utils.Dpi.MToDY_Float((float)labelHighth), MidpointRounding.AwayFromZero));
                    }
                }
            }
            else
            {
                // Without a TransformGroup, margins are left out and the scaled height picks the
                // same −1, +1 or unchanged adjustment.
                if (main_canvas.Height * lengthScale == 30 ||
                  main_canvas.Height * lengthScale == 10 ||
                  main_canvas.Height * lengthScale == 60 ||
                  main_canvas.Height * lengthScale == 3 ||
                  main_canvas.Height * lengthScale == 7 ||
                  main_canvas.Height * lengthScale == 8 ||
                  main_canvas.Height * lengthScale == 9 ||
                  main_canvas.Height * lengthScale == 11 ||
                  main_canvas.Height * lengthScale == 31 ||
                  main_canvas.Height * lengthScale == 32 ||
                  main_canvas.Height * lengthScale == 33 ||
                  main_canvas.Height * lengthScale == 34 ||
                  main_canvas.Height * lengthScale == 37 ||
                  main_canvas.Height * lengthScale == 38 ||
                  main_canvas.Height * lengthScale == 57 ||
                  main_canvas.Height * lengthScale == 58 ||
                  main_canvas.Height * lengthScale == 59 ||
                  main_canvas.Height * lengthScale == 61 ||
                  main_canvas.Height * lengthScale == 86 ||
                  main_canvas.Height * lengthScale == 88 ||
                  main_canvas.Height * lengthScale == 87)
                {
                    pd.DefaultPageSettings.PaperSize = new PaperSize("MyPage", (int)Math.Round(utils.Dpi.MToDX_Float(
                                   (float)(main_canvas.Width * lengthScale)), MidpointRounding.AwayFromZero),
                                   (int)Math.Round(utils.Dpi.MToDY_Float(
                                   (float)(main_canvas.Height * lengthScale)), MidpointRounding.AwayFromZero) - 1);
                }
                else if (main_canvas.Height * lengthScale == 25 ||
                   main_canvas.Height * lengthScale == 4 ||
                   main_canvas.Height * lengthScale == 5 ||
                   main_canvas.Height * lengthScale == 6 ||
                   main_canvas.Height * lengthScale == 26)
                {
                    pd.DefaultPageSettings.PaperSize = new PaperSize("MyPage", (int)Math.Round(utils.Dpi.MToDX_Float(
                            (float)(main_canvas.Width * lengthScale)), MidpointRounding.AwayFromZero),
                            (int)Math.Round(utils.Dpi.MToDY_Float(
                            (float)(main_canvas.Height * lengthScale)), MidpointRounding.AwayFromZero) + 1);
                }
                else
                {
                    pd.DefaultPageSettings.PaperSize = new PaperSize("MyPage", (int)Math.Round(utils.Dpi.MToDX_Float(
                            (float)(main_canvas.Width * lengthScale)), MidpointRounding.AwayFromZero),
                          (int)Math.Round(utils.Dpi.MToDY_Float(
                            (float)(main_canvas.Height * lengthScale)), MidpointRounding.AwayFromZero));
                }
            }


        }
        #endregion

        #region 错误日志
        /// <summary>
        /// 生成异常日志
        /// </summary>
        /// <param name="e"></param>
        public void DealWithExceptionAsync(Exception e)
        {
            // The log path is DefaultPath followed directly by SystemErrorLogs, a folder for the
            // year and month, and a file per day named error_ plus year, month and day.
            // DefaultPath must therefore end with a path separator.
            try
            {
                string yearMonthStr = DateTime.Now.ToString("yyyyMM");
                string yearMonthDayStr = DateTime.Now.ToString("yyyyMMdd");
                string path = this.DefaultPath + "SystemErrorLogs\\" + yearMonthStr + "\\error_" + yearMonthDayStr + ".log";
                string pathyearMonth = this.DefaultPath + "SystemErrorLogs\\" + yearMonthStr;
                if (!Directory.Exists(this.DefaultPath + "SystemErrorLogs"))
                {
                    Directory.CreateDirectory(this.DefaultPath + "SystemErrorLogs");
                }
                if (!Directory.Exists(pathyearMonth))
                {
                    Directory.CreateDirectory(pathyearMonth);
                }

                // File.AppendText creates the day's file on first use and appends to it
                // afterwards, so each exception adds one framed block with time, source, message
                // and stack trace.
                using (StreamWriter wr = File.AppendText(path))
                {
                    wr.WriteLine("****************************异常文本****************************");
                    wr.WriteLine("【出现时间】：" + DateTime.Now.ToString("yyyy/MM/dd") + DateTime.Now.DayOfWeek.ToString() + " " + DateTime.Now.ToString("HH:mm:ss"));
                    wr.WriteLine("【异常类型】：" + e.Source);
                    wr.WriteLine("【异常信息】：" + e.Message);
                    wr.WriteLine("【堆栈调用】：" + e.StackTrace);
                    wr.WriteLine("***************************************************************");
                }
            }
            catch (Exception ex)
            {
                // writes the first chance exception to the output window
                Debug.WriteLine(ex.Message);
                // Logging failures are rethrown. When this is called from a catch block, such as
                // in image_PrintPage, that exception escapes the caller's handler.
                throw;
            }
        }

        /// <summary>
        /// 生成打印异常日志
        /// </summary>
        /// <param name="erro"></param>
        public void DealWithPrinterError(string erro)
        {
            // Same folder layout as DealWithExceptionAsync, but in a separate daily file with a
            // Printer_ prefix. Only the given text is recorded, with no stack trace.
            try
            {
                string yearMonthStr = DateTime.Now.ToString("yyyyMM");
                string yearMonthDayStr = DateTime.Now.ToString("yyyyMMdd");
                string path = this.DefaultPath + "SystemErrorLogs\\" + yearMonthStr + "\\Printer_" + yearMonthDayStr + ".log";
                string pathyearMonth = this.DefaultPath + "SystemErrorLogs\\" + yearMonthStr;
                if (!Directory.Exists(this.DefaultPath + "SystemErrorLogs"))
                {
                    Directory.CreateDirectory(this.DefaultPath + "SystemErrorLogs");
                }
                if (!Directory.Exists(pathyearMonth))
                {
                    Directory.CreateDirectory(pathyearMonth);
                }

                using (StreamWriter wr = File.AppendText(path))
                {
                    wr.WriteLine("****************************打印异常文本****************************");
                    wr.WriteLine("【出现时间】：" + DateTime.Now.ToString("yyyy/MM/dd") + DateTime.Now.DayOfWeek.ToString() + " " + DateTime.Now.ToString("HH:mm:ss"));
                    wr.WriteLine("【异常信息】：" + erro);
                    wr.WriteLine("***************************************************************");
                }
            }
            catch (Exception ex)
            {
                // writes the first chance exception to the output window
                Debug.WriteLine(ex.Message);
                // As in DealWithExceptionAsync, a failure to write the log reaches the caller.
                throw;
            }
        }
        #endregion

        /// <summary>
        /// Encodes one frame of the bitmap in the chosen format and writes it at the stream's
        /// current position. It neither rewinds nor closes the stream, so the caller keeps
        /// ownership.
        /// </summary>
        private void GenerateImage(BitmapSource bitmap, ImageFormat format, Stream destStream)
        {
            BitmapEncoder encoder = null;//定义编码对象

            switch (format)
            {
                case ImageFormat.JPG:
                    encoder = new JpegBitmapEncoder();
                    break;
                case ImageFormat.PNG:
                    encoder = new PngBitmapEncoder();
                    break;
                case ImageFormat.BMP:
                    encoder = new BmpBitmapEncoder();
                    break;
                case ImageFormat.GIF:
                    encoder = new GifBitmapEncoder();
                    break;
                case ImageFormat.TIF:
                    encoder = new TiffBitmapEncoder();
                    break;
                // Reached only for a value outside the five defined members, for example a cast
                // integer.
                default:
                    throw new InvalidOperationException();
            }

            // BitmapFrame.Create wraps the source as the encoder's only frame, so every format
            // here produces a single image.
            encoder.Frames.Add(BitmapFrame.Create(bitmap));//添加到编码

            encoder.Save(destStream);//把编码对象放到流里面去
        }
    }

}
