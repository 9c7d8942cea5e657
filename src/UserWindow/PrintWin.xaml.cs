/*
 * The print dialog: the owner fills the public fields, Window_Loaded copies them into the controls
 * and renders a preview of main_canvas, and Print_Click checks the input and writes the choices
 * back to the fields. The data-source and record dialogs are opened from here. They share the
 * dpu-prefixed fields, which mirror DataPopUp's state so it reopens on the same file and sheet.
 * The owner reads the fields back when closeType is 1.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Printing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EvreLor.UserWindow
{
    /// <summary>
    /// PrintWin.xaml 的交互逻辑：打印机、份数、按数据记录打印、RFID，以及标签预览
    /// </summary>
    public partial class PrintWin : Window
    {
        public string PrinterName;
        /// <summary>所选打印机在已安装打印机中的索引（与主窗口的打印机列表顺序相同）</summary>
        public int printerIndex;
        public int copies;
        public bool isDB;
        public string recordSet;
        /// <summary>要打印的记录号，从 1 开始</summary>
        public List<int> printRecords;
        public bool isRFID;
        public bool? dpuIsChecked;
        public DataTable dpucurrentDT;
        public List<DataTable> dpuDTS;
        public List<string> dpuCurrentCL;
        public List<object> dpums1;
        public List<object> dpums2;
        public string dpuCurrentFilePath;
        public int dpuSelectIndex;
        public string[] dpuSS;
        public Button RotateBtn;
        public Canvas main_canvas;
        public Dictionary<int, UserControl> dashRectangles;
        public double scaleRate;
        public bool isContainImage;
        public string DefaultPath;
        public double lengthScale;
        /// <summary>1 打印</summary>
        public int closeType = 0;

        public PrintWin()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (string printer in PrinterSettings.InstalledPrinters)
            {
                Printers.Items.Add(printer);
            }
            // A saved printer that is no longer installed matches no item and leaves SelectedIndex
            // at -1, so the first installed printer is chosen instead.
            Printers.SelectedItem = PrinterName;
            if (Printers.SelectedIndex < 0 && Printers.Items.Count > 0)
            {
                Printers.SelectedIndex = 0;
            }
            // A copy count of 0 or less from the caller shows as 1.
            Copies.Text = Math.Max(copies, 1).ToString();
            IsDB.IsChecked = isDB;
            Records.Text = recordSet;
            IsRFID.IsChecked = isRFID;
            // The arrow image is picked by the rotation button's Tag, so an image must exist for
            // each Tag value.
            Direction.Source = new BitmapImage(new Uri(DefaultPath + "image/arrow_" + RotateBtn.Tag + ".png", UriKind.Absolute));
            // Example: a canvas 400 wide with lengthScale 0.25 shows as 100 mm.
            LabelSize.Text = (main_canvas.Width * lengthScale) + " × " + (main_canvas.Height * lengthScale) + " mm";
            ShowPreview();
        }

        /// <summary>
        /// 按 scaleRate 把画布画成图片（不含选择框）
        /// </summary>
        private void ShowPreview()
        {
            // Only the visible frames are hidden and later shown again, so frames that were
            // already hidden stay hidden.
            List<UserControl> shown = dashRectangles.Values.Where(f => f.Visibility == Visibility.Visible).ToList();
            shown.ForEach(f => f.Visibility = Visibility.Hidden);
            // UpdateLayout lets the hidden frames take effect before the canvas is drawn into the
            // bitmap.
            main_canvas.UpdateLayout();
            // Example: a 400 × 300 canvas at scaleRate 0.5 gives a 200 × 150 pixel image; the int
            // cast cuts off any fractions.
            int width = (int)(main_canvas.Width * scaleRate), height = (int)(main_canvas.Height * scaleRate);
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                // The brush draws main_canvas with its RenderTransform (the design zoom about its
                // centre), so the Viewbox is the label's bounds through that transform.
                Rect label = main_canvas.RenderTransform.TransformBounds(new Rect(0, 0, main_canvas.Width, main_canvas.Height));
                VisualBrush canvas = new VisualBrush(main_canvas) { ViewboxUnits = BrushMappingMode.Absolute, Viewbox = label };
                dc.DrawRectangle(canvas, null, new Rect(0, 0, width, height));
            }
            // At 96 dpi one pixel equals one device-independent unit, so the bitmap is exactly
            // width by height units.
            RenderTargetBitmap bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            shown.ForEach(f => f.Visibility = Visibility.Visible);
            // Nearest-neighbour scaling keeps hard edges sharp when the preview is resized; high
            // quality is used when the label holds a picture.
            RenderOptions.SetBitmapScalingMode(Preview, isContainImage ? BitmapScalingMode.HighQuality : BitmapScalingMode.NearestNeighbor);
            Preview.Source = bitmap;
        }

        private void ChoseRecord_Click(object sender, RoutedEventArgs e)
        {
            if (dpucurrentDT == null)
            {
                MessageBox.Show("请先选择数据源！");
                return;
            }
            ChoseDBRecord cdr = new ChoseDBRecord();
            cdr.Owner = this;
            cdr.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            cdr.currentDT = dpucurrentDT;
            cdr.currentCL = dpuCurrentCL;
            cdr.isChecked = dpuIsChecked;
            cdr.recordSet = recordSet;
            cdr.printRecords = printRecords;
            if (cdr.ShowDialog() == false && cdr.closeType == 1)
            {
                recordSet = cdr.recordSet;
                // 第一行为列名时 ChoseDBRecord 把列名编为 1、数据行从 2 编起，记录号从 1 数数据行
                printRecords = dpuIsChecked == true ? cdr.printRecords.Where(r => r > 1).Select(r => r - 1).ToList() : cdr.printRecords;
                Records.Text = recordSet;
                IsDB.IsChecked = true;
            }
        }

        private void DataSource_Click(object sender, RoutedEventArgs e)
        {
            DataPopUp dataPP = new DataPopUp();
            dataPP.Owner = this;
            dataPP.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dataPP.ResizeMode = ResizeMode.NoResize;
            // Every dpu field is handed over, so the dialog reopens with the previous file, sheet
            // and header choice; the fields are copied back only on 确定.
            dataPP.isChecked = dpuIsChecked;
            dataPP.currentDT = dpucurrentDT;
            dataPP.DTS = dpuDTS;
            dataPP.currentCL = dpuCurrentCL;
            dataPP.ms1 = dpums1;
            dataPP.ms2 = dpums2;
            dataPP.currentFilePath = dpuCurrentFilePath;
            dataPP.currentIndex = dpuSelectIndex;
            dataPP.currentSS = dpuSS;
            if (dataPP.ShowDialog() == false && dataPP.closeType == 1)
            {
                dpuIsChecked = dataPP.isChecked;
                dpucurrentDT = dataPP.currentDT;
                dpuDTS = dataPP.DTS;
                dpuCurrentCL = dataPP.currentCL;
                dpums1 = dataPP.ms1;
                dpums2 = dataPP.ms2;
                dpuCurrentFilePath = dataPP.currentFilePath;
                dpuSelectIndex = dataPP.currentIndex;
                dpuSS = dataPP.currentSS;
                // 换了数据源，原来选的记录不再适用
                printRecords = null;
                recordSet = null;
                Records.Text = "";
            }
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            // The checks run in the order copies, printer, records, and each failure keeps the
            // dialog open with closeType 0.
            if (!int.TryParse(Copies.Text, out copies) || copies < 1)
            {
                MessageBox.Show("请输入份数！");
                return;
            }
            if (Printers.SelectedIndex < 0)
            {
                MessageBox.Show("没有可用的打印机！");
                return;
            }
            isDB = IsDB.IsChecked == true;
            // Printing by record needs at least one chosen record; choosing records with
            // ChoseRecord also ticks IsDB.
            if (isDB && (printRecords == null || printRecords.Count == 0))
            {
                MessageBox.Show("请选择要打印的数据记录！");
                return;
            }
            isRFID = IsRFID.IsChecked == true;
            PrinterName = (string)Printers.SelectedItem;
            printerIndex = Printers.SelectedIndex;
            this.Close();
            this.closeType = 1;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
