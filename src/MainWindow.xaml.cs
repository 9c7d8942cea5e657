/*
 * Builds and drives the main window of a label-design and printing program, where the label is
 * edited on a canvas. The constructor fills the font list, builds a cursor table from image files,
 * sets up the canvas transforms and the right-click menu, creates a desktop shortcut if one is
 * missing, and lists the installed printers with a preferred default. When the window loads, it
 * draws rulers on both axes and starts a background thread that runs AllScreen on the UI thread
 * whenever initScreen is set. ElementPropertySet is the common path for editing one canvas
 * element: it picks a property dialog by the element's runtime type, gives it the current data
 * table, columns and outline, and refreshes the element after the dialog closes.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using EvreLor.IUserControl;
using EvreLor.UserWindow;
using EvreLor.utils;
using QRCoder;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Printing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EvreLor
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Starts as the Source name of the first system font family, then becomes "黑体" when the
        /// font list holds an item with that name.
        /// </summary>
        private string TextFontFamily;      
        /// <summary>
        /// Set to 12 during initialisation, before any font is chosen.
        /// </summary>
        private double TextSize;            
        private PrintWin print_dialog;      
        /// <summary>
        /// Set to the first installed printer during initialisation. The later preferred-name
        /// selection in Intialized_Loaded does not assign this field itself.
        /// </summary>
        private string printerName;         
		public int copies;                  
        public bool isDB;                   
		public string recordSet;            
		public List<int> printRecords;      
        private MemoryStream ms;
        #region 鼠标指针方式,设置
        /// <summary>
        /// Members take the values 0 to 16 in declaration order, and each value is used as an index
        /// into the cursors array.
        /// </summary>
        enum MouseIcon{//更改全局鼠标图标
            Default_Mouse,
            Size_All,
            Font_Mouse,
            QR_Code,
            Codabar,
            Picture,
            line_straight,
            line_oblique,
            Size_NESW,
            Size_NS,
            Size_NWSE,
            Size_WE,
            Rectangle,
            Eclipse,
            Excel,
            LineLeft_Size_All,
            LineRight_Size_All
        }
        private MouseIcon current_cursor;   //记录当前鼠标图标
        private Cursor[] cursors;           //引入全局鼠标图标列表用于存储
        #endregion
        #region 内容缩放,设置
        private Point leftClickPoint = new Point();
        private Point canvasLeftClickPoint = new Point();
        /// <summary>
        /// Win32 call that moves the mouse pointer to the given screen coordinates, in pixels.
        /// </summary>
        [DllImport("User32", EntryPoint = "SetCursorPos")] //设置鼠标相对于屏幕的坐标，非常好使 
        extern public static void SetCursorPos(int x, int y);
        private HashSet<UIElement> chosedElments = new HashSet<UIElement>();
        private HashSet<UIElement> createdElments = new HashSet<UIElement>();
        private int historyIndex = 0;
        private Rectangle choseRec;
		public string[] dpuSS;
        public Point rightClickPoint;
        public object rightClickObject;
        public UIElement copyModel;
        public UserControl dashModel;
        public string fileNowPath;       
        public entity.LabelProperty labelProperty;
        public string DefaultPath;
        /// <summary>
        /// Maps an element's GetHashCode() to the UserControl outline drawn around it.
        /// ElementPropertySet looks outlines up with the same key, and a missing key leaves the
        /// looked-up outline null.
        /// </summary>
        private Dictionary<int, UserControl> dashRectangles = new Dictionary<int, UserControl>();
        private List<Dictionary<int, entity.HistoryItemProperty>> historyList = new List<Dictionary<int, entity.HistoryItemProperty>>();
        public double pMaxWidth;
        public double pMaxHeight;
        public double defaultWidth;
        public double defaultHeight;
        private int nowZindex = 0;
        public bool isCtrPress;
        public double scaleRate;
        public bool isContainImage = false;
        public bool initScreen = false;
        #endregion
        #region 转接数据原件属性
        /// <summary>
        /// dpucurrentDT and dpuCurrentCL are handed to the property dialogs as currentDT and
        /// currentCL. While dpucurrentDT is null, a dialog left on data type 1 does not bring up
        /// the database button.
        /// </summary>
        public DataTable dpucurrentDT = null;
		public List<DataTable> dpuDTS = null;
        public List<string> dpuCurrentCL = null;
        public List<object> dpums1 = null;
        public List<object> dpums2 = null;
		public bool? dpuIsChecked = false;
		public string dpuCurrentFilePath = null;
		public int dpuSelectIndex = 0;
		public int dataIndex = 1;
        public int listMin = 0;
        /// <summary>有字段绑定数据表（ShowDBButton 判断）</summary>
        public bool dataFlag = false;
        public int serialNo = 1;
        #endregion
        #region rfid属性
        /// <summary>
        /// Created with the window. Intialized_Loaded then gives its inText a default value.
        /// </summary>
        public entity.RFIDProperty rfidProperty = new entity.RFIDProperty();
        public bool isRFID = false;
        #endregion
        #region 背景图相关
        public IUserControl.BGImage bgImage = new BGImage();
        #endregion

        public string Version = "3.0 20201029";
        public int iDataType = 0;//0-未设置数据 1-Excel数据 2-数据库数据
        public string sColumnBind = "";//字段名

        /// <summary>
        /// If initialisation throws, for example because one of the cursor image files is missing,
        /// the message is shown and passed to DealWithExceptionAsync. Every set-up step after the
        /// failing one is skipped, but the window is still built.
        /// </summary>
        public MainWindow()//初始化程序
        {
            try
            {
                InitializeComponent();
                Intialized_Loaded();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                DealWithExceptionAsync(e);
            }
        }
        /// <summary>
        /// 初始化程序
        /// </summary>
        public void Intialized_Loaded()
        {
            // num is 0 only for the first family, so TextFontFamily falls back to that family's
            // Source when "黑体" is not found below.
            int num = 0;
            foreach (FontFamily ff in Fonts.SystemFontFamilies)
            {
                if (num == 0)
                {
                    TextFontFamily = ff.Source;
                }
                LanguageSpecificStringDictionary names = ff.FamilyNames;
                // The combo box shows the family's zh-cn name when it has one, and otherwise its
                // Source. So an item's text may differ from the FontFamily.Source it came from.
                if (names.ContainsKey(System.Windows.Markup.XmlLanguage.GetLanguage("zh-cn")))
                {
                    string value = null;
                    if (names.TryGetValue(System.Windows.Markup.XmlLanguage.GetLanguage("zh-cn"), out value))
                    {
                        font_blank.Items.Add(value);
                    }
                }
                else
                {
                    font_blank.Items.Add(ff.Source);
                }
                num++;
            }
            // Set before font_blank_SelectionChanged is attached at the end of this block, so
            // neither this default nor the "黑体" match below fires the handler.
            font_blank.SelectedIndex = 0;
            // The loop compares against the displayed names, which may be zh-cn names. If no item
            // equals "黑体", item 0 stays selected and TextFontFamily keeps the first family's
            // Source.
            foreach (var i in font_blank.Items)
            {
                if (i.Equals("黑体"))
                {
                    font_blank.SelectedItem = i;
                    TextFontFamily = "黑体";
                }
            }
            TextSize = 12;
            font_blank.SelectionChanged += font_blank_SelectionChanged;
            // The array size must match the number of MouseIcon values (17), because entries are
            // indexed by the enum.
            cursors = new Cursor[17];
            cursors[(int)MouseIcon.Default_Mouse] = Cursors.Arrow;
            cursors[(int)MouseIcon.Size_All] = Cursors.SizeAll;
            string localPath = AppDomain.CurrentDomain.BaseDirectory;
            // DefaultPath is the folder that holds the last "bin" folder of the base directory,
            // or the base directory itself when the program runs from a folder with no "bin".
            int nx = localPath.LastIndexOf("\\bin\\");
            // Example: with a base directory of C:\app\bin\Debug\, nx is the index of "\bin\", and
            // Substring(0, nx + 1) gives C:\app\. The image paths below then begin with that
            // folder.
            string path = nx < 0 ? localPath : localPath.Substring(0, nx + 1);
            DefaultPath = path;
            // Each cursor image is read from an "image" folder under DefaultPath. The
            // FileStreams are never closed, so the cursor files stay open while the process runs.
            cursors[(int)MouseIcon.Font_Mouse] = BitmapCursor.CreateBmpCursor(new System.Drawing.Bitmap(new FileStream(path + "image/font_mouse.png", FileMode.Open)));
            cursors[(int)MouseIcon.QR_Code] = BitmapCursor.CreateBmpCursor(new System.Drawing.Bitmap(new FileStream(path + "image/QR_Code_cursor.png", FileMode.Open)));
            cursors[(int)MouseIcon.Codabar] = BitmapCursor.CreateBmpCursor(new System.Drawing.Bitmap(new FileStream(path + "image/Codabar_cursor.png", FileMode.Open)));
            cursors[(int)MouseIcon.Picture] = BitmapCursor.CreateBmpCursor(new System.Drawing.Bitmap(new FileStream(path + "image/Picture_Cursor.png", FileMode.Open)));
            cursors[(int)MouseIcon.line_straight] = BitmapCursor.CreateBmpCursor(new System.Drawing.Bitmap(new FileStream(path + "image/OL_Cursor.png", FileMode.Open)));
            cursors[(int)MouseIcon.line_oblique] = BitmapCursor.CreateBmpCursor(new System.Drawing.Bitmap(new FileStream(path + "image/SL_Cursor.png", FileMode.Open)));            
            cursors[(int)MouseIcon.Size_NESW] = Cursors.SizeNESW;
            cursors[(int)MouseIcon.Size_NS] = Cursors.SizeNS;
            cursors[(int)MouseIcon.Size_NWSE] = Cursors.SizeNWSE;
            cursors[(int)MouseIcon.Size_WE] = Cursors.SizeWE;
            cursors[(int)MouseIcon.Rectangle] = BitmapCursor.CreateBmpCursor(new System.Drawing.Bitmap(new FileStream(path + "image/rectangle_cursor.png", FileMode.Open)));
            cursors[(int)MouseIcon.Eclipse] = BitmapCursor.CreateBmpCursor(new System.Drawing.Bitmap(new FileStream(path + "image/halfellipse_cursor.png", FileMode.Open)));
            cursors[(int)MouseIcon.Excel] = BitmapCursor.CreateBmpCursor(new System.Drawing.Bitmap(new FileStream(path + "image/excel_cursor.png", FileMode.Open)));
            // Both line-end move modes reuse the same four-way arrow as Size_All.
            cursors[(int)MouseIcon.LineLeft_Size_All] = Cursors.SizeAll;
            cursors[(int)MouseIcon.LineRight_Size_All] = Cursors.SizeAll;
            // The selection rectangle is gray, 2 units thick, and dashed. WPF reads
            // StrokeDashArray in multiples of StrokeThickness, so 5, 2, 1, 2 draws a 10-unit dash,
            // a 4-unit gap, a 2-unit dash and a 4-unit gap. It starts at 0.1 by 0.1 rather than at
            // zero size.
            choseRec = new Rectangle();
            choseRec.Stroke = Brushes.Gray;
            choseRec.StrokeThickness = 2;
            double[] param = new double[] { 5, 2, 1, 2 };
            choseRec.StrokeDashArray = new DoubleCollection(param);
            choseRec.Width = 0.1;
            choseRec.Height = 0.1;
            // The cast truncates, so a zoom_scale of 1.255 shows as "125%".
            wz_scale.Text = ((int)(zoom_scale * 100)).ToString() + "%";
            // The canvas is rotated first and then scaled. Both transforms use the middle of the
            // canvas's declared Width and Height as their centre, so zooming keeps the centre in
            // place.
            TransformGroup transformGroup = new TransformGroup();
            ScaleTransform st = new ScaleTransform();
            RotateTransform rt = new RotateTransform();
            st.CenterX = main_canvas.Width / 2;
            st.CenterY = main_canvas.Height / 2;
            rt.CenterX = main_canvas.Width / 2;
            rt.CenterY = main_canvas.Height / 2;
            transformGroup.Children.Add(rt);
            transformGroup.Children.Add(st);
            main_canvas.RenderTransform = transformGroup;
            MC_Scroll.parentWindow = this;
            ShowRecentFile();
            bgImage.Stretch = Stretch.Fill;
            // In the constructor no layout pass has run yet, so these ActualWidth and ActualHeight
            // values are the ones from before the first layout. Window_Loaded reads the same sizes
            // again after layout into defaultWidth and defaultHeight.
            pMaxWidth = MC_Scroll.ActualWidth;
            pMaxHeight = MC_Scroll.ActualHeight;
            MCS_Border.Width = pMaxWidth;
            MCS_Border.Height = pMaxHeight;
            edit_zoom.MouseRightButtonDown += edit_zoom_MouseRightButtonDown;
            edit_zoom.ContextMenu = new ContextMenu();
            #region 设置菜单
            // Builds the editing area's right-click menu. Each item is wired to its Click handler
            // before it is added to the menu.
            MenuItem cutItem = new MenuItem();
            cutItem.Header = "剪切";
            cutItem.Click += Cut_Click;
            MenuItem copyItem = new MenuItem();
            copyItem.Header = "复制";
            copyItem.Click += Copy_Click;
            MenuItem pasteItem = new MenuItem();
            pasteItem.Header = "粘贴";
            pasteItem.Click += Paste_Click;
            Separator separator = new Separator();
            separator.Height = 1;
            separator.Background = Brushes.Gray;
            MenuItem deleteItem = new MenuItem();
            deleteItem.Header = "删除";
            deleteItem.Click += Delete_Click;
            MenuItem labelItem = new MenuItem();
            labelItem.Header = "标签属性设置";
            labelItem.Click += LabelProperty_Click;
            MenuItem elementItem = new MenuItem();
            elementItem.Header = "元素属性";
            elementItem.Click += ElementProperty_Click;
            edit_zoom.ContextMenu.Items.Add(cutItem);
            edit_zoom.ContextMenu.Items.Add(copyItem);
            edit_zoom.ContextMenu.Items.Add(pasteItem);
            edit_zoom.ContextMenu.Items.Add(deleteItem);
            edit_zoom.ContextMenu.Items.Add(labelItem);
            edit_zoom.ContextMenu.Items.Add(elementItem);
            #endregion
            // Whether the shortcut exists is checked under SpecialFolder.Desktop, but the shortcut
            // is saved under SpecialFolder.DesktopDirectory. Its target is the running assembly,
            // and its working directory and icon come from the current directory rather than
            // DefaultPath.
            string desktopPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            string execDir = System.Environment.CurrentDirectory;
            string application = Assembly.GetExecutingAssembly().Location;
            FileVersionInfo fv = FileVersionInfo.GetVersionInfo(application);
            if (!System.IO.File.Exists(string.Format(@"{0}\标贴打印.lnk", desktopPath)))
            {
                // The shortcut is made through the Windows Script Host COM object, using
                // IWshRuntimeLibrary interop.
                IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
                IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + @"\标贴打印.lnk");
                shortcut.TargetPath = application;
                shortcut.WorkingDirectory = execDir;
                shortcut.WindowStyle = 1;
                shortcut.Description = "自动更新程序";
                shortcut.IconLocation = string.Format(@"{0}\logo.ico", execDir);
                shortcut.Arguments = "";
                shortcut.Save();
            }
            // The printer list shows the names of the installed printers, in the order the system
            // reports them.
            for (int i = 0; i < PrinterSettings.InstalledPrinters.Count; i++)
            {
                PrinterList.Items.Add(PrinterSettings.InstalledPrinters[i].ToString());
            }
            // This takes the first installed printer as the default. With no printers installed,
            // there is none to take, and the rest of the set-up still runs.
            if (PrinterSettings.InstalledPrinters.Count > 0)
            {
                this.printerName = PrinterSettings.InstalledPrinters[0].ToString();
                PrinterList.SelectedIndex = 0;
            }
            this.rfidProperty.inText = "12345678";
            // The first of these names found in the list wins, in the order written. If none is
            // installed, the first printer stays selected, or nothing is selected when no printers
            // are installed.
            if (PrinterList.Items.Contains("Q00"))
            {
                PrinterList.SelectedItem = "Q00";
            }
            else if (PrinterList.Items.Contains("AQ00"))
            {
                PrinterList.SelectedItem = "AQ00";
            }
            else if (PrinterList.Items.Contains("Q20"))
            {
                PrinterList.SelectedItem = "Q20";
            }
            else if (PrinterList.Items.Contains("AQ20"))
            {
                PrinterList.SelectedItem = "AQ20";
            }
            else if (PrinterList.Items.Contains("PQ20"))
            {
                PrinterList.SelectedItem = "PQ20";
            }
            else if (PrinterList.Items.Contains("PQ00"))
            {
                PrinterList.SelectedItem = "PQ00";
            }
        }
        /// <summary>
        /// 窗口加载时加载主窗口左侧和上侧的数字标尺
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Tick spacing grows with the zoom. At zoom_scale 2 and lengthScale 0.125 it is 1 /
            // 0.125 * 2 / 2 = 8, one tick a millimetre.
            double td = 1 / lengthScale * zoom_scale / 2;
            // Window_Loaded runs after layout, so the axis panels' ActualWidth and ActualHeight
            // are real sizes here. The ruler length is canvas size × zoom_scale / 2; for example,
            // an 800-wide canvas at zoom 2 gives 800.
            XTickBar xtb = new XTickBar();
            xtb.TickFrequency = td;
            xtb.canvasWidth = main_canvas.Width * zoom_scale / 2;
            xtb.Height = x_axis.ActualHeight;
            xtb.Width = x_axis.ActualWidth;
            x_axis.Children.Add(xtb);
            xtb.InvalidateVisual();
            YTickBar ytb = new YTickBar();
            ytb.TickFrequency = td;
            ytb.canvasHight = main_canvas.Height * zoom_scale / 2;
            ytb.Height = y_axis.ActualHeight;
            ytb.Width = y_axis.ActualWidth;
            y_axis.Children.Add(ytb);
            ytb.InvalidateVisual();
            Debug.WriteLine("Environment.Version" + Environment.Version);
            // These are the scroll viewer's sizes after the first layout, unlike the values read
            // in the constructor.
            defaultWidth = MC_Scroll.ActualWidth;
            defaultHeight = MC_Scroll.ActualHeight;
            // This background loop polls initScreen every 500 ms and runs AllScreen on the UI
            // thread. Because Invoke is synchronous, the flag is cleared only after AllScreen
            // returns, so a request set while AllScreen is running is lost. It is a background
            // thread, so it ends with the process.
            Thread fitScreenThread = new Thread(() =>
            {
                while (true)
                {
                    if (initScreen)
                    {
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                        {
                            AllScreen();       //缩放
                        }));
                        initScreen = false;
                    }
                    Thread.Sleep(500);
                }
            });
            // The thread does no UI work itself, because each AllScreen call is marshalled through
            // Dispatcher.Invoke.
            fitScreenThread.SetApartmentState(ApartmentState.STA);
            fitScreenThread.IsBackground = true;
            fitScreenThread.Start();
        }

        /// <summary>
        /// Starts the given executable without the shell, so exePath must name the executable file
        /// directly. The call returns at once without waiting for the process, and Process.Start
        /// throws if the file cannot be started.
        /// </summary>
        public void OpenExe(string exePath)
        {
            ProcessStartInfo psi = new ProcessStartInfo();
            // Output is not redirected: nothing reads it, and an unread pipe would block a child
            // process that writes a lot once its buffer fills.
            psi.RedirectStandardOutput = false;
            psi.RedirectStandardError = false;
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            psi.UseShellExecute = false;
            psi.FileName = exePath;
            Process.Start(psi);
        } 

        /// <summary>
        /// 当设置文件的提示图标和打开方式
        /// </summary>
        /// <param name="fileExtension">文件扩展名</param>
        /// <param name="appPath">app路径</param>
        /// <param name="fileIconPath">app图片路径</param> 
        private void SetFileOpenApp(string fileExtension, string appPath, string fileIconPath)
        {
            // An existing key for the extension is deleted with its whole tree first, so no old
            // subkeys survive the rewrite.
            RegistryKey root = Registry.ClassesRoot.OpenSubKey(fileExtension);
            if (root != null)
                Registry.ClassesRoot.DeleteSubKeyTree(fileExtension, false);
            root = Registry.ClassesRoot.CreateSubKey(fileExtension);
            using (root)
            {
                // Example: ".lbl" gives "lblfile". That becomes the extension key's default value
                // and the name of a subkey created under the extension key itself.
                string applicationName = fileExtension.Substring(1) + "file";
                root.SetValue(null, applicationName, RegistryValueKind.String);
                using (RegistryKey keyDefaultIcon = root.CreateSubKey(applicationName))
                using (RegistryKey Icon = keyDefaultIcon.CreateSubKey("DefaultIcon"))
                {
                    Icon.SetValue(null, fileIconPath);
                }
                // CreateSubKey opens the same applicationName subkey again if it already exists,
                // so the icon and the open command end up side by side under it.
                using (RegistryKey keyDefaultOpenApp = root.CreateSubKey(applicationName))
                using (RegistryKey shell = keyDefaultOpenApp.CreateSubKey("shell"))
                using (RegistryKey open = shell.CreateSubKey("open"))
                using (RegistryKey command = open.CreateSubKey("command"))
                {
                    // Only "%1" is quoted, so a clicked file path that contains spaces reaches the
                    // program as one argument.
                    command.SetValue(null, appPath + " \"%1\"");
                }
            }
        }

        #region 右键菜单设置
        /// <summary>
        /// A null rightClickObject passes the cast and does nothing. Any other non-UIElement value
        /// throws here, before ElementPropertySet's try block can catch it.
        /// </summary>
        private void ElementProperty_Click(object sender, RoutedEventArgs e)
        {
            ElementPropertySet((UIElement)rightClickObject, true);
        }

        #endregion
        /// <summary>
        /// Picks a property dialog by the element's runtime type; the first matching branch wins.
        /// Each dialog is owned by this window, opened centred on it, and not resizable. Follow-up
        /// work happens only when ShowDialog returns false and the dialog's closeType is 1; a true
        /// or null result leaves the element untouched.
        /// </summary>
        public void ElementPropertySet(UIElement element, Boolean dc)
        {
            try
            {
                if (element != null)
                {
                    if (element is Label)
                    {
                        UserControl rectangle;
                        // TryGetValue sets rectangle to null when the element has no outline
                        // entry, and the dialog then receives null.
                        dashRectangles.TryGetValue(element.GetHashCode(), out rectangle);
                        TBProperty tbp = new TBProperty();
                        tbp.rectangle = rectangle;
                        tbp.currentCL = this.dpuCurrentCL;
                        tbp.currentDT=this.dpucurrentDT;
                        tbp.itb = (ILabel)element;
                        tbp.Owner = this;
                        tbp.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        tbp.ResizeMode = ResizeMode.NoResize;
                        // The dialog edits the label's advanced settings through the same object
                        // the label holds.
                        tbp.advancedProperty = ((ILabel)element).ctbp.advancedProperty;
                        bool? ok = tbp.ShowDialog();
                        if (ok == false)
                        {
                            if (tbp.closeType == 1)
                            {
                                // ShowDBButton runs when the dialog's data type is index 2, or
                                // index 1 while a data table is loaded.
                                if ((tbp.DataType.SelectedIndex == 1 && this.dpucurrentDT != null) || tbp.DataType.SelectedIndex == 2)
                                    ShowDBButton();
                                //label未做更改前树的旋转角度
                                ResetILabelDash((ILabel)element, rectangle);
                                // A label's RenderTransform is expected to be a TransformGroup
                                // with a RotateTransform at child 0 and a ScaleTransform at child
                                // 1. Without a group, the old angle counts as 0.
                                TransformGroup trans = ((ILabel)element).RenderTransform as TransformGroup;
                                RotateTransform rt;
                                ScaleTransform st;
                                double oldAngle;
                                if (trans != null)
                                {
                                    rt = trans.Children[0] as RotateTransform;
                                    st = trans.Children[1] as ScaleTransform;
                                    oldAngle = rt.Angle;
                                }
                                else
                                {
                                    oldAngle = 0;
                                }
                                //label做更改后树的旋转角度
                                double newAngle = tbp.itb.ctbp.rotateTangle;
                                // The change is applied in 90-degree steps. Example: old 0 and new
                                // 180 gives 180, so the first loop runs for i = 0 and 1, making
                                // two right rotations. Old 270 and new 90 gives −180, which makes
                                // two left rotations. A difference of 0 makes no step, and 45
                                // still makes one step, because 0 < 0.5.
                                double differenceAngle = newAngle - oldAngle;
                                if (differenceAngle > 0)
                                {
                                    for (int i = 0; i < differenceAngle / 90; i++)
                                    {
                                        ElementRightRotate(element);
                                    }
                                }
                                else
                                {
                                    for (int i = 0; i < differenceAngle / -90; i++)
                                    {
                                        Element_LeftRotate(element);
                                    }
                                }
                            }
                        }
                    }
                    else if (element is QRCodeImage)
                    {
                        UserControl rectangle;
                        dashRectangles.TryGetValue(element.GetHashCode(), out rectangle);
                        QRCodeProperty qp = new QRCodeProperty();
                        qp.currentCL = this.dpuCurrentCL;
                        qp.currentDT = this.dpucurrentDT;
                        qp.image = (QRCodeImage)element;
                        qp.Owner = this;
                        qp.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        qp.ResizeMode = ResizeMode.NoResize;     
                        qp.rectangle = rectangle;
                        bool? ok = qp.ShowDialog();
                        if (ok == false)
                        {
                            if (qp.closeType == 1)
                            {
                                if ((qp.DataType.SelectedIndex == 1 && this.dpucurrentDT != null) || qp.DataType.SelectedIndex == 2)
                                    ShowDBButton();
                                // Forces a redraw so the edited code image shows its new settings.
                                element.InvalidateVisual();
                            }
                        }
                    }
                    else if (element is CodeBarImage)
                    {
                        UserControl rectangle;
                        dashRectangles.TryGetValue(element.GetHashCode(), out rectangle);
                        CodeBarProperty cbp = new CodeBarProperty();
                        cbp.currentCL = this.dpuCurrentCL;
                        cbp.currentDT = this.dpucurrentDT;
                        cbp.image = (CodeBarImage)element;
                        cbp.Owner = this;
                        cbp.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        cbp.ResizeMode = ResizeMode.NoResize;
                        cbp.rectangle = rectangle;
                        bool? ok = cbp.ShowDialog();
                        if (ok == false)
                        {
                            if (cbp.closeType == 1)
                            {
                                if ((cbp.DataType.SelectedIndex == 1 && this.dpucurrentDT != null) || cbp.DataType.SelectedIndex == 2)
                                    ShowDBButton();
                                element.InvalidateVisual();
                            }
                        }
                    }
                    else if (element is InputImage)
                    {
                        UserControl rectangle;
                        dashRectangles.TryGetValue(element.GetHashCode(), out rectangle);
                        ImageProperty ip = new ImageProperty();
                        ip.image = (InputImage)element;
                        ip.Owner = this;
                        ip.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        ip.ResizeMode = ResizeMode.NoResize;
                        ip.rectangle = rectangle;
                        bool? ok = ip.ShowDialog();
                        if (ok == false)
                        {
                            if (ip.closeType == 1)
                            {
                                element.InvalidateVisual();
                            }
                        }
                    }
                    else if (element is Line)
                    {
                        UserControl rectangle;
                        dashRectangles.TryGetValue(element.GetHashCode(), out rectangle);
                        LinePU lp = new LinePU();
                        lp.line = (Line)element;
                        lp.Owner = this;
                        lp.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        lp.ResizeMode = ResizeMode.NoResize;
                        lp.rectangle = rectangle;
                        bool? ok = lp.ShowDialog();
                        if (ok == false)
                        {
                            if (lp.closeType == 1)
                            {
                                element.InvalidateVisual();
                            }
                        }
                    }
                    else if (element is Rectangle)
                    {
                        UserControl rectangle;
                        dashRectangles.TryGetValue(element.GetHashCode(), out rectangle);
                        RectanglePU rp = new RectanglePU();
                        rp.shape = (Rectangle)element;
                        rp.Owner = this;
                        rp.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        rp.ResizeMode = ResizeMode.NoResize;
                        rp.rectangle = rectangle;
                        bool? ok = rp.ShowDialog();
                        if (ok == false)
                        {
                            if (rp.closeType == 1)
                            {
                                element.InvalidateVisual();
                            }
                        }
                    }
                    else if (element is IDataGrid)
                    {
                        // Unlike the other branches, the grid branch looks up no outline. The grid
                        // dialog is given the current columns and data table.
                        IDataGrid oldExcel = element as IDataGrid;
                        ExcelPropertyWin epw = new ExcelPropertyWin();
                        epw.dataGrid = oldExcel;
                        epw.Owner = this;
                        epw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        epw.ResizeMode = ResizeMode.NoResize;
                        epw.currentCL = this.dpuCurrentCL;
                        epw.currentDT=this.dpucurrentDT;
                        bool? ok = epw.ShowDialog();
                        if (ok == false)
                        {
                            if (epw.closeType == 1)
                            {
                                // Scans the rows of cell settings and stops at the first cell that
                                // qualifies, so ShowDBButton runs at most once. flag carries that
                                // break out of the inner loop. initDataGrid runs whether or not a
                                // cell qualified.
                                foreach (var li in epw.dataGrid.cellProperties)
                                {
                                    var flag = false;
                                    foreach (var cell in li)
                                    {
                                        if ((cell.dataType == 1 && this.dpucurrentDT != null) || cell.dataType == 2)
                                        {
                                            ShowDBButton();
                                            flag = true;
                                            break;
                                        }
                                    }
                                    if (flag)
                                    {
                                        break;
                                    }
                                }
                                initDataGrid(epw.dataGrid);
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // Any exception thrown by a dialog or by the follow-up steps ends the edit here,
                // after the message is shown and handed to DealWithExceptionAsync.
                MessageBox.Show(e.Message);
                DealWithExceptionAsync(e);
            }
        }
    }

}
