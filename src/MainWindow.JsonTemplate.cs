/*
 * Rebuilds the label-designer canvas from a JSON template string. It resizes and un-zooms the
 * canvas, fills the label size fields, and lays the template's background image across the whole
 * canvas. It then turns each entry of the template's content array into a canvas element: text,
 * barcode, QR code, image, line or table. Every template length is multiplied by 8 to get canvas
 * units, and angles are used as given. Each created element is added to createdElments, and its
 * hidden selection frame is stored in dashRectangles under the element's hash code, which is how
 * the selection code finds an element's frame.
 */
using NPOI.HSSF.UserModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EvreLor.entity;
using EvreLor.IUserControl;
using QRCoder;
using System;
using System.Collections.Generic;
using System.Configuration;

using System.Printing;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;


namespace EvreLor
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Returns true whenever it runs to the end. Malformed JSON, a missing key or a number that
        /// will not parse throws instead of returning false, and elements added before the failure
        /// stay on the canvas.
        /// </summary>
        public bool ShowJsonContent(string JsonContent)
        {
            ResetMainWindow();
            // Base address placed in front of a non-empty backgroundPhoto value. If the
            // TemplateImageUrl setting is absent, the indexer yields null and the ToString call
            // throws before anything is drawn.
            string imageUrl = ConfigurationManager.AppSettings["TemplateImageUrl"].ToString();
            // The template's top level must be a JSON object, or this cast throws. Its width,
            // height, backgroundPhoto and templateContent keys are read below.
            JObject tmpobj = (JObject)JsonConvert.DeserializeObject(JsonContent);
          
            ResetMainWindow();
            // The canvas takes the template size times 8. A template 50 wide and 30 high gives a
            // 400 x 240 canvas.
            this.main_canvas.Width = Double.Parse(tmpobj["width"].ToString()) * 8;
            this.main_canvas.Height = Double.Parse(tmpobj["height"].ToString()) * 8;
            // The canvas's RenderTransform is expected to be a group holding a rotation at index 0
            // and a scale at index 1. Any other shape makes these casts yield null, and the
            // assignments below then throw.
            TransformGroup canvasTransformGroup = this.main_canvas.RenderTransform as TransformGroup;
            ScaleTransform canvasScaleTransform = canvasTransformGroup.Children[1] as ScaleTransform;
            RotateTransform canvasRotateTransform = canvasTransformGroup.Children[0] as RotateTransform;

            // Scale and rotation are both reset and centred on the new canvas size, so the
            // template always opens upright and at scale 1, whatever the previous view was.
            canvasScaleTransform.ScaleX = 1;
            canvasScaleTransform.ScaleY = 1;
            canvasScaleTransform.CenterX = this.main_canvas.Width / 2;
            canvasScaleTransform.CenterY = this.main_canvas.Height / 2;

            canvasRotateTransform.Angle = 0;
            canvasRotateTransform.CenterX = this.main_canvas.Width / 2;
            canvasRotateTransform.CenterY = this.main_canvas.Height / 2;
            // With ScaleX just set to 1, zoom_scale becomes 2 and the zoom box shows "200%".
            zoom_scale = canvasScaleTransform.ScaleX * 2;
            this.wz_scale.Text = ((int)(zoom_scale * 100)).ToString() + "%";
            ChangeBoder();
            // A fresh label property object replaces the old one. Label and page sizes both equal
            // the canvas size times lengthScale, truncated toward zero by the int cast.
            labelProperty = new LabelProperty();
            labelProperty.Width = (int)(Double.Parse(tmpobj["width"].ToString()) * 8 * lengthScale);
            labelProperty.Height = (int)(Double.Parse(tmpobj["height"].ToString()) * 8 * lengthScale);
            labelProperty.LabelWidth = (int)(Double.Parse(tmpobj["width"].ToString()) * 8 * lengthScale);
            labelProperty.LabelHeight = (int)(Double.Parse(tmpobj["height"].ToString()) * 8 * lengthScale);
            labelProperty.PageWidth = (int)(Double.Parse(tmpobj["width"].ToString()) * 8 * lengthScale);
            labelProperty.PageHeight = (int)(Double.Parse(tmpobj["height"].ToString()) * 8 * lengthScale);
            // Margins are fixed at 0 top and bottom and 1 left and right, whatever the template
            // holds.
            labelProperty.TopSpace = 0;
            labelProperty.BottomSpace = 0;
            labelProperty.LeftSpace = 1;
            labelProperty.RightSpace = 1;

            // The size fields show the truncated integer values from labelProperty, not the canvas
            // sizes.
            lable_width.Text = labelProperty.Width.ToString();
            lable_hight.Text = labelProperty.Height.ToString();
            page_width.Text = labelProperty.PageWidth.ToString();
            page_hight.Text = labelProperty.PageHeight.ToString();
            BitmapImage bitmapImage;
            // An empty backgroundPhoto selects the bundled default picture under DefaultPath. Any
            // other value is appended to the configured base address, and the result must form an
            // absolute URI, or the Uri constructor throws.
            if (tmpobj["backgroundPhoto"].ToString() == "")
            {
                bgImage.sourcePath = "image/label/9050Defualt.png";
                bitmapImage = new BitmapImage(new Uri(this.DefaultPath + bgImage.sourcePath, UriKind.Absolute));
            }
            else
            {
                bgImage.sourcePath = imageUrl+tmpobj["backgroundPhoto"].ToString();
                bitmapImage = new BitmapImage(new Uri(bgImage.sourcePath, UriKind.Absolute));
            }
            bgImage.Source = bitmapImage;
            bgImage.Width = Double.Parse(tmpobj["width"].ToString()) * 8;
			bgImage.Height = Double.Parse(tmpobj["height"].ToString()) * 8;
            // The background has the same size as the canvas, so both offsets work out to 0. The
            // centring only moves the image if the two sizes differ.
            bgImage.SetValue(Canvas.LeftProperty, (this.main_canvas.Width - bgImage.Width) / 2);
            bgImage.SetValue(Canvas.TopProperty, (this.main_canvas.Height - bgImage.Height) / 2);

            // The background gets its own rotate-then-scale group, centred on itself, in the same
            // child order as the canvas's group: rotation first, scale second.
            TransformGroup transformGroup = new TransformGroup();
            RotateTransform rotateTransform = new RotateTransform();
            ScaleTransform scaleTransform = new ScaleTransform();
            scaleTransform.ScaleX = 1;
            scaleTransform.ScaleY = 1;

            scaleTransform.CenterX = bgImage.Width / 2;
            scaleTransform.CenterY = bgImage.Height / 2;



            rotateTransform.Angle = 0;
            rotateTransform.CenterX = bgImage.Width / 2;
            rotateTransform.CenterY = bgImage.Height / 2;

            transformGroup.Children.Add(rotateTransform);
            transformGroup.Children.Add(scaleTransform);
            bgImage.RenderTransform = transformGroup;

            // Z-index 0 keeps the background under every template element, since elements take
            // z-indexes from their array position or above.
            Panel.SetZIndex(bgImage, 0);
            this.main_canvas.Children.Add(bgImage);


            // Each entry is dispatched on its viewType string, "111" to "117". An entry with any
            // other viewType is skipped without error. An entry's position i in the array becomes
            // its z-index, except for tables.
            JArray items = (JArray)tmpobj["templateContent"];
            for (var i = 0; i < items.Count; ++i)
            {
                // "111" is a text box. Its stored box is scaled by 8 and rotated by the entry's
                // angle about the box centre.
                if (items[i]["viewType"].ToString() == "111")
                {
                    ILabel iLabel = new ILabel();
                    iLabel.Width = Double.Parse(items[i]["width"].ToString()) * 8;
                    iLabel.Height = Double.Parse(items[i]["height"].ToString()) * 8;
                    iLabel.SetValue(Canvas.LeftProperty, Double.Parse(items[i]["x"].ToString()) * 8);
                    iLabel.SetValue(Canvas.TopProperty, Double.Parse(items[i]["y"].ToString()) * 8);
                    //旋转设置
                    TransformGroup tg = new TransformGroup();
                    RotateTransform rt = new RotateTransform();
                    ScaleTransform st = new ScaleTransform();
                    st.ScaleX = 1;
                    st.ScaleY = 1;
                    st.CenterX = iLabel.Width / 2;
                    st.CenterY = iLabel.Height / 2;
                    // The angle is taken in degrees as stored, with no scaling.
                    rt.Angle = Double.Parse(items[i]["angle"].ToString());
                    rt.CenterX = iLabel.Width / 2;
                    rt.CenterY = iLabel.Height / 2;
                    tg.Children.Add(rt);
                    tg.Children.Add(st);
                    iLabel.RenderTransform = tg;

                    // Loaded text boxes get the default cursor and no context menu.
                    iLabel.Cursor = cursors[(int)MouseIcon.Default_Mouse];
                    iLabel.ContextMenu = null;
                    // Most text settings are fixed: wrapping on, horizontal, unlocked, printable,
                    // not transparent, no strike-through or underline, no extra spacing. Only
                    // weight, text, alignment, size and font size come from the template.
                    // lineWidth equals the scaled box width, so wrapping happens at the box edge.
                    CTBProperty tmpCTBP = new CTBProperty();
                    tmpCTBP.isWrap = Boolean.Parse("True");
                    tmpCTBP.lineWidth = Double.Parse(items[i]["width"].ToString()) * 8;
                    tmpCTBP.isVertical = Boolean.Parse("False");
                    tmpCTBP.isLock = Boolean.Parse("False");
                    tmpCTBP.isprint = Boolean.Parse("True");
                    tmpCTBP.fontFamily = "黑体";
                    // A bold value of "1" picks the first weight name, and any other value picks
                    // the second.
                    if (items[i]["bold"].ToString() == "1")
                    {
                        tmpCTBP.fontWeight = "粗体";
                    }
                    else
                    {
                        tmpCTBP.fontWeight = "正常";
                    }
                    tmpCTBP.isDeleteLine = Boolean.Parse("False");
                    tmpCTBP.isUnderLine = Boolean.Parse("False");
                    tmpCTBP.charSpace = 0;
                    tmpCTBP.inText = items[i]["contentText"].ToString();
                    tmpCTBP.rotateTangle = Int32.Parse("0");
                    tmpCTBP.isTransparency = Boolean.Parse("False");
                    // Template alignment 0 stays 0, while 1 and 2 are swapped to 2 and 1 for the
                    // label's own numbering. Any other alignment value leaves alignType at
                    // whatever CTBProperty starts with.
                    if (items[i]["alignment"].ToString() == "0")
                    {
                        tmpCTBP.alignType = Int32.Parse("0");
                    }
                    else if (items[i]["alignment"].ToString() == "1")
                    {
                        tmpCTBP.alignType = Int32.Parse("2");
                    }
                    else if (items[i]["alignment"].ToString() == "2")
                    {
                        tmpCTBP.alignType = Int32.Parse("1");
                    }
                    tmpCTBP.textShowSize = new Size(Double.Parse(items[i]["width"].ToString()) * 8, Double.Parse(items[i]["height"].ToString()) * 8);
                    // The font size is scaled by 8 like the lengths, so a stored size of 3 becomes
                    // 24 on the canvas.
                    iLabel.FontSize = Double.Parse(items[i]["fontSize"].ToString()) * 8;
                    iLabel.ctbp = tmpCTBP;
                    // ReSetProperty runs only after ctbp is fully filled and assigned, so it works
                    // from the finished settings.
                    iLabel.ReSetProperty();
                    Panel.SetZIndex(iLabel, i);
                    // nowZindex records the largest array index used so far. The table branch
                    // continues counting from it.
                    if (i > nowZindex)
                    {
                        nowZindex = i;
                    }
                    this.main_canvas.Children.Add(iLabel);
                    DashRectangle dashRectangle = new DashRectangle();
                    // At a quarter turn, the frame swaps width and height and moves so that it
                    // shares the rotated text's centre. With a 10 x 4 box, the text is 80 x 32 and
                    // the frame is 32 x 80 at Left = x*8 + 24 and Top = y*8 - 24. C# % keeps the
                    // sign, so the remainder's magnitude is compared: -90 and 270 both swap.
                    if (Math.Abs(Double.Parse(items[i]["angle"].ToString()) % 180) == 90)
                    {
                        dashRectangle.Width = Double.Parse(items[i]["height"].ToString()) * 8;
                        dashRectangle.Height = Double.Parse(items[i]["width"].ToString()) * 8;
                        dashRectangle.SetValue(Canvas.LeftProperty, (Double.Parse(items[i]["x"].ToString()) * 8));
                        dashRectangle.SetValue(Canvas.TopProperty, (Double.Parse(items[i]["y"].ToString()) * 8));
                        dashRectangle.SetValue(Canvas.LeftProperty, ((double)dashRectangle.GetValue(Canvas.LeftProperty)) + dashRectangle.Height / 2 - dashRectangle.Width / 2);
                        dashRectangle.SetValue(Canvas.TopProperty, ((double)dashRectangle.GetValue(Canvas.TopProperty)) - dashRectangle.Height / 2 + dashRectangle.Width / 2);
                    }
                    else
                    {
                        dashRectangle.Width = Double.Parse(items[i]["width"].ToString()) * 8;
                        dashRectangle.Height = Double.Parse(items[i]["height"].ToString()) * 8;
                        dashRectangle.SetValue(Canvas.LeftProperty, Double.Parse(items[i]["x"].ToString()) * 8);
                        dashRectangle.SetValue(Canvas.TopProperty, Double.Parse(items[i]["y"].ToString()) * 8);
                    }
                    //设置虚线框初始状态下是否显示
                    dashRectangle.Visibility = Visibility.Hidden;
                    main_canvas.Children.Add(dashRectangle);
                    Panel.SetZIndex(iLabel, i);
                    Panel.SetZIndex(dashRectangle, i);
                    // The frame is stored under the element's hash code. If two elements produced
                    // the same key, the later Add would throw.
                    createdElments.Add(iLabel);
                    dashRectangles.Add(iLabel.GetHashCode(), dashRectangle);
                }
                else if (items[i]["viewType"].ToString() == "112")
                {
                    // "112" is a barcode. It shows its text, and contentText serves both as the
                    // encoded data and as the instruction value.
                    CodeBarImage codeBarImage = new CodeBarImage();
                    codeBarImage.inText = items[i]["contentText"].ToString();
                    codeBarImage.isTransparency = true;
                    codeBarImage.isLock = false;
                    codeBarImage.isPrint = true;
                    codeBarImage.instruction = items[i]["contentText"].ToString();
                    // The template's coding values 0 to 7 are each mapped to the barcode control's
                    // own codeSystem number. A coding outside that list leaves codeSystem unset by
                    // this method.
                    if (items[i]["coding"].ToString() == "0")
                    {
                        codeBarImage.codeSystem = 27;
                    }
                    else if (items[i]["coding"].ToString() == "1")
                    {
                        codeBarImage.codeSystem = 12;
                    }
                    else if (items[i]["coding"].ToString() == "2")
                    {
                        codeBarImage.codeSystem = 10;
                    }
                    else if (items[i]["coding"].ToString() == "3")
                    {
                        codeBarImage.codeSystem = 32;
                    }
                    else if (items[i]["coding"].ToString() == "4")
                    {
                        codeBarImage.codeSystem = 6;
                    }
                    else if (items[i]["coding"].ToString() == "5")
                    {
                        codeBarImage.codeSystem = 5;
                    }
                    else if (items[i]["coding"].ToString() == "6")
                    {
                        codeBarImage.codeSystem = 1;
                    }
                    else if (items[i]["coding"].ToString() == "7")
                    {
                        codeBarImage.codeSystem = 31;
                    }
                    codeBarImage.isShowString = true;
                    Panel.SetZIndex(codeBarImage, i);

                    if (i > nowZindex)
                    {
                        nowZindex = i;
                    }
                    // The barcode is generated from the text and code system set above, before the
                    // width, height and position are applied. No angle is read for barcodes, so
                    // they are never rotated here.
                    codeBarImage.CreateCodeBar();
                    codeBarImage.Width = Double.Parse(items[i]["width"].ToString()) * 8;
                    codeBarImage.Height = Double.Parse(items[i]["height"].ToString()) * 8;
                    codeBarImage.SetValue(Canvas.LeftProperty,Double.Parse(items[i]["x"].ToString()) * 8);
                    codeBarImage.SetValue(Canvas.TopProperty, Double.Parse(items[i]["y"].ToString()) * 8);
                    this.main_canvas.Children.Add(codeBarImage);
                    // The barcode's frame matches its stored box exactly, since barcodes are not
                    // rotated.
                    DashRectangle dashRectangle = new DashRectangle();
                    dashRectangle.Width = Double.Parse(items[i]["width"].ToString()) * 8;
                    dashRectangle.Height = Double.Parse(items[i]["height"].ToString()) * 8;
                    dashRectangle.SetValue(Canvas.LeftProperty, Double.Parse(items[i]["x"].ToString()) * 8);
                    dashRectangle.SetValue(Canvas.TopProperty, Double.Parse(items[i]["y"].ToString()) * 8);
                    //设置虚线框初始状态下是否显示
                    dashRectangle.Visibility = Visibility.Hidden;
                    main_canvas.Children.Add(dashRectangle);
                    Panel.SetZIndex(codeBarImage, i);
                    Panel.SetZIndex(dashRectangle, i);
                    createdElments.Add(codeBarImage);
                    dashRectangles.Add(codeBarImage.GetHashCode(), dashRectangle);
                }
                else if (items[i]["viewType"].ToString() == "113")
                {
                    // "113" is a QR code, built from contentText in the same way as the barcode.
                    // It is unrotated, and its frame is created with the argument 1.
                    QRCodeImage qRCodeImage = new QRCodeImage();
                    qRCodeImage.inText = items[i]["contentText"].ToString();
                    qRCodeImage.isTransparency = true;
                    qRCodeImage.isLock = false;
                    qRCodeImage.isPrint = true;
                    qRCodeImage.instruction = items[i]["contentText"].ToString();
                    Panel.SetZIndex(qRCodeImage, i);
                    if (i > nowZindex)
                    {
                        nowZindex = i;
                    }
                    // The QR image is created before its size is set, as with the barcode.
                    qRCodeImage.CreateQRcode();
                    qRCodeImage.Width = Double.Parse(items[i]["width"].ToString()) * 8;
                    qRCodeImage.Height = Double.Parse(items[i]["height"].ToString()) * 8;
                    qRCodeImage.SetValue(Canvas.LeftProperty, Double.Parse(items[i]["x"].ToString()) * 8);
                    qRCodeImage.SetValue(Canvas.TopProperty, Double.Parse(items[i]["y"].ToString()) * 8);
                    this.main_canvas.Children.Add(qRCodeImage);
                    DashRectangle dashRectangle = new DashRectangle(1);
                    dashRectangle.Width = Double.Parse(items[i]["width"].ToString()) * 8;
                    dashRectangle.Height = Double.Parse(items[i]["height"].ToString()) * 8;
                    dashRectangle.SetValue(Canvas.LeftProperty, Double.Parse(items[i]["x"].ToString()) * 8);
                    dashRectangle.SetValue(Canvas.TopProperty, Double.Parse(items[i]["y"].ToString()) * 8);
                    dashRectangle.Visibility = Visibility.Hidden;
                    main_canvas.Children.Add(dashRectangle);
                    Panel.SetZIndex(qRCodeImage, i);
                    Panel.SetZIndex(dashRectangle, i);
                    createdElments.Add(qRCodeImage);
                    dashRectangles.Add(qRCodeImage.GetHashCode(), dashRectangle);
                }
                else if (items[i]["viewType"].ToString() == "114" || items[i]["viewType"].ToString() == "115")
                {
                    // "114" and "115" are both loaded as a picture. contentText is used as its
                    // source and must be an absolute URI, or the Uri constructor throws.
                    InputImage inImg = new InputImage();
                    inImg.isTransparency = true;
                    inImg.isLock = false;
                    inImg.isPrint = true;
                    inImg.instruction = "";
                    inImg.sourcePath = items[i]["contentText"].ToString();
                    BitmapImage myBitmapImage11 = new BitmapImage(new Uri(inImg.sourcePath, UriKind.Absolute));
                    inImg.Source = myBitmapImage11;
                    // Fill stretches the picture to the stored box, so its aspect ratio is not
                    // kept.
                    inImg.Stretch = System.Windows.Media.Stretch.Fill;
                    Panel.SetZIndex(inImg, i);
                    if (i > nowZindex)
                    {
                        nowZindex = i;
                    }
                    inImg.Width = Double.Parse(items[i]["width"].ToString()) * 8;
                    inImg.Height = Double.Parse(items[i]["height"].ToString()) * 8;
                    inImg.SetValue(Canvas.LeftProperty, Double.Parse(items[i]["x"].ToString()) * 8);
                    inImg.SetValue(Canvas.TopProperty, Double.Parse(items[i]["y"].ToString()) * 8);
                    this.main_canvas.Children.Add(inImg);
                    DashRectangle dashRectangle = new DashRectangle();
                    dashRectangle.Width = Double.Parse(items[i]["width"].ToString()) * 8;
                    dashRectangle.Height = Double.Parse(items[i]["height"].ToString()) * 8;
                    dashRectangle.SetValue(Canvas.LeftProperty, Double.Parse(items[i]["x"].ToString()) * 8);
                    dashRectangle.SetValue(Canvas.TopProperty, Double.Parse(items[i]["y"].ToString()) * 8);
                    dashRectangle.Visibility = Visibility.Hidden;
                    main_canvas.Children.Add(dashRectangle);
                    Panel.SetZIndex(inImg, i);
                    Panel.SetZIndex(dashRectangle, i);
                    createdElments.Add(inImg);
                    dashRectangles.Add(inImg.GetHashCode(), dashRectangle);
                }
                else if (items[i]["viewType"].ToString() == "116")
                {
                    // "116" is a horizontal black line, 2 units thick. It has no rotation.
                    System.Windows.Shapes.Line line = new System.Windows.Shapes.Line();
                    line.Stroke = System.Windows.Media.Brushes.Black;
                    // The line is horizontal and runs along the bottom edge of its stored box, at
                    // y = height * 8, and so does its frame.
                    line.X1 = 0;
                    line.X2 = Double.Parse(items[i]["width"].ToString()) * 8;
                    line.Y1 = Double.Parse(items[i]["height"].ToString()) * 8;
                    line.Y2 = Double.Parse(items[i]["height"].ToString()) * 8;
                    line.StrokeThickness = 2;
                    line.SetValue(Canvas.LeftProperty, Double.Parse(items[i]["x"].ToString()) * 8);
                    line.SetValue(Canvas.TopProperty, Double.Parse(items[i]["y"].ToString()) * 8);
                    this.main_canvas.Children.Add(line);
                    // The line's frame is a DashLine of type 1 with the same box and end points as
                    // the line, so it traces the same segment.
                    DashLine dashRectangle = new DashLine();
                    dashRectangle.type = 1;
                    dashRectangle.Width = Double.Parse(items[i]["width"].ToString()) * 8;
                    dashRectangle.Height = Double.Parse(items[i]["height"].ToString()) * 8;
                    dashRectangle.SetValue(Canvas.LeftProperty, Double.Parse(items[i]["x"].ToString()) * 8);
                    dashRectangle.SetValue(Canvas.TopProperty, Double.Parse(items[i]["y"].ToString()) * 8);
                    dashRectangle.X1 = 0;
                    dashRectangle.X2 = Double.Parse(items[i]["width"].ToString()) * 8;
                    dashRectangle.Y1 = Double.Parse(items[i]["height"].ToString()) * 8;
                    dashRectangle.Y2 = Double.Parse(items[i]["height"].ToString()) * 8;
                    dashRectangle.Visibility = Visibility.Hidden;
                    main_canvas.Children.Add(dashRectangle);
                    Panel.SetZIndex(line, i);
                    Panel.SetZIndex(dashRectangle, i);
                    createdElments.Add(line);
                    dashRectangles.Add(line.GetHashCode(), dashRectangle);
                }
                else if (items[i]["viewType"].ToString() == "117")
                {

                    //获取到ExcelGrid对应JSON对象的信息
                    double x = Double.Parse(items[i]["x"].ToString()) * 8;
                    double y = Double.Parse(items[i]["y"].ToString()) * 8;
                    // Table fields are read up front. x, y and the border width are scaled by 8.
                    // The angle is used as stored and applied at the end, after the table and its
                    // frame are both on the canvas.
                    double angle = Double.Parse(items[i]["angle"].ToString());
                    // colWidth and rowHeight are arrays with one scaled entry per column or row,
                    // numbered from 1 in the grid's properties.
                    JArray colWidths = (JArray)items[i]["colWidth"];
                    JArray rowHeights = (JArray)items[i]["rowHeight"];
                    double borderWidth = Double.Parse(items[i]["borderWidth"].ToString()) * 8;
                    // Boolean.Parse accepts "True" or "False" in any letter case, so JSON booleans
                    // pass through ToString unchanged. Any other text throws.
                    bool isPrint = Boolean.Parse(items[i]["isPrint"].ToString());
                    bool isLock = Boolean.Parse(items[i]["isLock"].ToString());
                    int row = Int32.Parse(items[i]["row"].ToString());
                    int col = Int32.Parse(items[i]["col"].ToString());
                    JArray gc = (JArray)items[i]["cell"];
                    //根据相关信息构造一个ExcelGird对象
                    IDataGrid dataGridControl = new IDataGrid();
                    //根据列宽度创建列属性
                    List<IDataGrid.ColProperty> dataGridControlColProperties = new List<IDataGrid.ColProperty>();
                    for (int j = 0; j < colWidths.Count; j++)
                    {
                        dataGridControlColProperties.Add(new IDataGrid.ColProperty()
                        {
                            index = j + 1,
                            value = Double.Parse(colWidths[j].ToString()) * 8
                        });
                    }
                    dataGridControl.colWidths = dataGridControlColProperties;
                    //根据行高度创建行属性
                    List<IDataGrid.RowProperty> dataGridControlRowProperties = new List<IDataGrid.RowProperty>();
                    for (int j = 0; j < rowHeights.Count; j++)
                    {
                        dataGridControlRowProperties.Add(new IDataGrid.RowProperty()
                        {
                            index = j + 1,
                            value = Double.Parse(rowHeights[j].ToString()) * 8
                        });
                    }
                    dataGridControl.rowHeights = dataGridControlRowProperties;
                    dataGridControl.borderThickness = borderWidth;
                    dataGridControl.isPrint = isPrint;
                    dataGridControl.isLock = isLock;
                    dataGridControl.rows = row;
                    dataGridControl.cols = col;
                    // One text column is made for each count in col, with cell wrapping on. Column
                    // j binds to "property" + j + ".name", which the row objects built next
                    // provide.
                    for (int j = 0; j < dataGridControl.cols; j++)
                    {
                        var tmpColumn = new DataGridTextColumn();
                        tmpColumn.CanUserReorder = true;
                        tmpColumn.Header = "Column" + j.ToString();
                        tmpColumn.Binding = new System.Windows.Data.Binding("property" + j.ToString() + ".name");
                        var tmpStyle = new Style(typeof(System.Windows.Controls.TextBlock)); ;
                        tmpStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                        tmpColumn.ElementStyle = tmpStyle;
                        dataGridControl.Columns.Add(tmpColumn);
                    }
                    // Each row is a dynamic object holding one GridCell per column under the
                    // property name "property" + j. The GridCell's name is the cell text, so the
                    // column bindings show the cell contents.
                    List<object> _objs = new List<object>();
                    for (int tmpIndex = 0; tmpIndex < dataGridControl.rows; tmpIndex++)
                    {
                        dynamic tmpObj = new DyDataDridModel();
                        for (int j = 0; j < dataGridControl.cols; j++)
                        {
                            // Cells come as one flat array in row-major order. With 3 columns, row
                            // 1 column 2 is index 1*3 + 2 = 5, so the array needs at least row
                            // times col entries.
                            int index = tmpIndex * dataGridControl.cols + j;
                            tmpObj.AddProperty("property" + j.ToString(),
                                new GridCell()
                                {
                                    name = gc[index]["contentText"].ToString()
                                }, "列" + j.ToString());
                        }
                        _objs.Add(tmpObj);
                    }
                    // The same flat cell array is read a second time into per-row lists of text,
                    // font name and scaled font size, kept on the grid alongside the bound rows.
                    List<List<IDataGrid.CellProperty>> tmpCellProperties = new List<List<IDataGrid.CellProperty>>();
                    for (int rIndex = 0; rIndex < dataGridControl.rows; rIndex++)
                    {
                        List<IDataGrid.CellProperty> tmpCellPropertiesRow = new List<IDataGrid.CellProperty>();
                        for (int cIndex = 0; cIndex < dataGridControl.cols; cIndex++)
                        {
                            int index = rIndex * dataGridControl.cols + cIndex;
                            tmpCellPropertiesRow.Add(new IDataGrid.CellProperty()
                            {
                                inText = gc[index]["contentText"].ToString(),
                                fontFamily = gc[index]["fontName"].ToString(),
                                fontSize = Double.Parse(gc[index]["fontSize"].ToString()) * 8
                            });
                        }
                        tmpCellProperties.Add(tmpCellPropertiesRow);
                    }
                    dataGridControl.cellProperties = tmpCellProperties;
                    // The grid is set up as a plain table: no headers, no auto columns, no new
                    // rows, and selection by cell.
                    dataGridControl.HeadersVisibility = DataGridHeadersVisibility.None;
                    dataGridControl.AutoGenerateColumns = false;
                    dataGridControl.CanUserAddRows = false;
                    dataGridControl.SelectionUnit = DataGridSelectionUnit.Cell;
                    dataGridControl.ItemsSource = _objs;
                    dataGridControl.SetValue(Canvas.LeftProperty, x);
                    dataGridControl.SetValue(Canvas.TopProperty, y);
                    //将ExcelGrid对象添加到画布上
                    this.main_canvas.Children.Add(dataGridControl);
                    // The frame size comes from the grid's colWidth and rowHeight, each times 3,
                    // plus three border widths. A colWidth of 80 with a border of 8 gives 80*3 +
                    // 8*3 = 264.
                    ExcelRectangle excelRectangle = new ExcelRectangle();
                    excelRectangle.Width = dataGridControl.colWidth * 3 + dataGridControl.borderThickness*3;
                    excelRectangle.Height = dataGridControl.rowHeight * 3 + dataGridControl.borderThickness*3;
                    excelRectangle.SetValue(Canvas.LeftProperty, dataGridControl.GetValue(Canvas.LeftProperty));
                    excelRectangle.SetValue(Canvas.TopProperty, dataGridControl.GetValue(Canvas.TopProperty));
                    this.main_canvas.Children.Add(excelRectangle);
                    // A table takes the next z-index above the highest used so far, not its array
                    // index. Elements that come later in the array can therefore end up under it.
                    nowZindex += 1;
                    Panel.SetZIndex(dataGridControl, nowZindex);
                    Panel.SetZIndex(excelRectangle, nowZindex);
                    createdElments.Add(dataGridControl);
                    // Frames of all currently selected elements are hidden. Table frames are
                    // hidden through their own hide method, and all others through Visibility.
                    foreach (UIElement uIElement in chosedElments)
                    {
                        UserControl dashRectangle;
                        dashRectangles.TryGetValue(uIElement.GetHashCode(), out dashRectangle);
                        if (uIElement is IDataGrid)
                        {
                            ExcelRectangle dashRectangle2 = dashRectangle as ExcelRectangle;
                            dashRectangle2.hide();
                        }
                        else
                        {
                            dashRectangle.Visibility = Visibility.Hidden;
                        }
                    }
                    // The selection is then replaced by this table. After loading, the last table
                    // in the template is the selected one, and its frame is not hidden.
                    chosedElments.Clear();
                    chosedElments.Add(dataGridControl);
                    dashRectangles.Add(dataGridControl.GetHashCode(), excelRectangle);
                    // The table and its frame are turned by the same angle, so the frame stays
                    // aligned with the grid.
                    rotateItemByAngle(dataGridControl, angle);
                    rotateItemByAngle(excelRectangle, angle);
                    // Grid setup runs only after the grid is on the canvas, stored, selected and
                    // rotated.
                    initDataGrid(dataGridControl);
                    initCellProperties(dataGridControl);
                }
            }

            // The zoom controls are shown only once every entry has been built.
            this.edit_zoom.Visibility = Visibility.Visible;

            return true;
        }
    }
}
