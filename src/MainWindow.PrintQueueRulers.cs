/*
 * Prints the label drawn on main_canvas through System.Drawing printing, either once, once with a
 * serial bump, or by walking a queue of record indexes, and draws the X and Y rulers beside the
 * canvas. Each print builds a new PrintDocument, sizes it with SetPrinterPage from the canvas
 * transform, targets printerName and subscribes image_PrintPage; when isRFID is set, EvreLor is
 * called before Print. PrintBtnNext and PrintBtnList change serialNo or dataIndex and refresh the
 * view through ShowData and ShowDBButton, so the next page prints new data. Both ruler classes
 * read the shared static zoom_scale to pick their tick spacing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Globalization;
using System.Windows.Controls.Primitives;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using QRCoder;
using System.Windows.Threading;
using EvreLor.entity;
using EvreLor.UserWindow;
using EvreLor.IUserControl;
using System.Threading;
using Microsoft.Win32;
using System.Printing;

namespace EvreLor {
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : System.Windows.Window {
        #region print
        /// <summary>
        /// Prints the canvas as it stands, with no change to serialNo or dataIndex; the catch
        /// rethrows unchanged, so any failure reaches the caller.
        /// </summary>
        private void PrintBtn() {
            try {
                PrintDocument prtDoc = new PrintDocument();
                // The as cast yields null when RenderTransform is not a TransformGroup, and
                // SetPrinterPage gets that null as is.
                TransformGroup myTransformGroup = this.main_canvas.RenderTransform as TransformGroup;
                SetPrinterPage(myTransformGroup, prtDoc);
                prtDoc.PrinterSettings.PrinterName = printerName;
                // The handler must be attached before Print, since Print raises PrintPage for each
                // page and nothing is drawn without a subscriber.
                prtDoc.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.image_PrintPage);
                // When RFID is on, EvreLor runs before the page is sent to the printer.
                if (isRFID) {
                    EvreLor();
                }

                prtDoc.Print();
            } catch (Exception  ) {
                throw;
            }
        }
        /// <summary>
        /// 打印下一份，serialNo++
        /// </summary>
        private void PrintBtnNext() {
            // Same print steps as PrintBtn, then moves to the next serial so the canvas is ready
            // for the following copy.
            try {
                PrintDocument prtDoc = new PrintDocument();
                TransformGroup myTransformGroup = this.main_canvas.RenderTransform as TransformGroup;
                System.Console.WriteLine(printerName);
                SetPrinterPage(myTransformGroup, prtDoc);
                prtDoc.PrinterSettings.PrinterName = printerName;
                prtDoc.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.image_PrintPage);
                if (isRFID) {
                    EvreLor();
                }

                prtDoc.Print();
                // Incremented only after Print returns, so the page shows the old value: with
                // serialNo 5 the label printed carries 5 and the canvas then shows 6.
                serialNo++;
                ShowData();
                ShowDBButton();
                // Requests a re-render because ShowData has changed what the canvas shows.
                this.main_canvas.InvalidateVisual();
            } catch (Exception) {
                throw;
            }
        }
        #endregion
        /// <summary>
        /// Shared by both rulers: at 1 or above they label every 5th and 10th tick and draw every
        /// tick; below 1 they label every 50th and 100th and draw only every 10th.
        /// </summary>
        static public double zoom_scale = 2d;//制作画布页面放大倍数
        static public double lengthScale = 0.125;

        /// <summary>
        /// 画布X轴标尺
        /// </summary>
        public class XTickBar : TickBar {
            /// <summary>
            /// Canvas width in the same units as ActualWidth; the ruler assumes the canvas is
            /// centred inside it.
            /// </summary>
            public double canvasWidth { get; set; }
            protected override void OnRender(DrawingContext dc) {
                Brush fill = System.Windows.Media.Brushes.Black;
                Pen pen = new Pen(fill, 1);
                FormattedText text = null;
                Size size = new Size(this.ActualWidth, this.ActualHeight);
                // Tick index at the ruler's left edge. With canvasWidth 600, ActualWidth 800 and
                // TickFrequency 2, pos0 is -50, so tick 0 lands at x = 2 * (0 + 50) = 100, the
                // left edge of a centred 600-wide canvas.
                double pos0 = (canvasWidth - size.Width) / 2 / TickFrequency;//计算像素和刻度误差
                // First whole tick at or right of the edge: pos0 -50 gives start -50 at x 0, pos0
                // -49.5 gives start -49 at x 1.
                int start = (int)(Math.Ceiling(pos0));//遍历刻度变量起点
                // Number of tick steps across the ruler: 800 / 2 is 400, plus one is 401, cut back
                // to 400 because the division is exact, so the inclusive loop ends at x 800.
                int viewSize = (int)(size.Width / TickFrequency) + 1;
                if (size.Width % TickFrequency == 0)
                    viewSize--;
                string temp = "";

                // i may be negative left of the canvas; C# remainder keeps the sign, so -50 % 10
                // is 0 and negative labels are drawn there.
                for (int i = start; i <= start + viewSize; i++) {
                    if (zoom_scale >= 1) {
                        if (i % 10 == 0) {
                            // The label is the raw tick index, not scaled by zoom_scale or offset
                            // by Minimum.
                            temp = Convert.ToString((Convert.ToInt32(i)), 10);
                            text = new FormattedText(temp, CultureInfo.GetCultureInfo("en-us"), System.Windows.FlowDirection.LeftToRight, new Typeface("Verdana"), 10, fill);
                            // Major tick: label at the top, line across the full 0 to 20 height.
                            dc.DrawText(text, new Point(TickFrequency * (i - pos0), 0));
                            dc.DrawLine(pen, new Point(TickFrequency * (i - pos0), 0), new Point(TickFrequency * (i - pos0), 20));
                        } else if (i % 5 == 0) {
                            temp = Convert.ToString((Convert.ToInt32(i)), 10);
                            text = new FormattedText(temp, CultureInfo.GetCultureInfo("en-us"), System.Windows.FlowDirection.LeftToRight, new Typeface("Verdana"), 10, fill);
                            dc.DrawText(text, new Point(TickFrequency * (i - pos0), 0));
                            dc.DrawLine(pen, new Point(TickFrequency * (i - pos0), 10), new Point(TickFrequency * (i - pos0), 20));
                        } else {
                            // Minor tick, unlabeled, only the bottom 15 to 20.
                            dc.DrawLine(pen, new Point(TickFrequency * (i - pos0), 15), new Point(TickFrequency * (i - pos0), 20));
                        }
                    } else {
                        if (i % 100 == 0) {
                            temp = Convert.ToString((Convert.ToInt32(i)), 10);
                            text = new FormattedText(temp, CultureInfo.GetCultureInfo("en-us"), System.Windows.FlowDirection.LeftToRight, new Typeface("Verdana"), 10, fill);
                            dc.DrawText(text, new Point(TickFrequency * (i - pos0), 0));
                            dc.DrawLine(pen, new Point(TickFrequency * (i - pos0), 0), new Point(TickFrequency * (i - pos0), 20));
                        } else if (i % 50 == 0) {
                            temp = Convert.ToString((Convert.ToInt32(i)), 10);
                            text = new FormattedText(temp, CultureInfo.GetCultureInfo("en-us"), System.Windows.FlowDirection.LeftToRight, new Typeface("Verdana"), 10, fill);
                            dc.DrawText(text, new Point(TickFrequency * (i - pos0), 0));
                            dc.DrawLine(pen, new Point(TickFrequency * (i - pos0), 10), new Point(TickFrequency * (i - pos0), 20));
                        } else if (i % 10 == 0) {
                            // At small zoom only every 10th index gets a mark; other indexes draw
                            // nothing.
                            dc.DrawLine(pen, new Point(TickFrequency * (i - pos0), 15), new Point(TickFrequency * (i - pos0), 20));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 画布Y轴标尺
        /// </summary>
        public class YTickBar : TickBar {
            /// <summary>
            /// Canvas height, used exactly as XTickBar uses canvasWidth but along the vertical
            /// axis.
            /// </summary>
            public double canvasHight { get; set; }
            protected override void OnRender(DrawingContext dc) {
                Brush fill = System.Windows.Media.Brushes.Black;
                Pen pen = new Pen(fill, 1);
                FormattedText text = null;
                Size size = new Size(this.ActualWidth, this.ActualHeight);
                // Same centring as XTickBar: tick 0 sits at the top edge of a canvas centred in
                // the ruler's height.
                double pos0 = (canvasHight - size.Height) / 2 / TickFrequency;//计算像素和刻度误差
                int start = (int)(Math.Ceiling(pos0));//遍历刻度变量起点
                int viewSize = (int)(size.Height / TickFrequency) + 1;
                if (size.Height % TickFrequency == 0)
                    viewSize--;
                string temp = "";
                for (int i = start; i <= start + viewSize; i++) {
                    if (zoom_scale >= 1) {
                        if (i % 10 == 0) {
                            // Unlike the X ruler, the label adds TickBar.Minimum to the index.
                            temp = Convert.ToString((Convert.ToInt32(this.Minimum + i)), 10);
                            text = new FormattedText(temp, CultureInfo.GetCultureInfo("en-us"), System.Windows.FlowDirection.LeftToRight, new Typeface("Verdana"), 10, fill);
                            dc.DrawText(text, new Point(0, TickFrequency * (i - pos0)));
                            dc.DrawLine(pen, new Point(0, TickFrequency * (i - pos0)), new Point(20, TickFrequency * (i - pos0)));
                        } else if (i % 5 == 0) {
                            temp = Convert.ToString((Convert.ToInt32(this.Minimum + i)), 10);
                            text = new FormattedText(temp, CultureInfo.GetCultureInfo("en-us"), System.Windows.FlowDirection.LeftToRight, new Typeface("Verdana"), 10, fill);
                            dc.DrawText(text, new Point(0, TickFrequency * (i - pos0)));
                            dc.DrawLine(pen, new Point(10, TickFrequency * (i - pos0)), new Point(20, TickFrequency * (i - pos0)));
                        } else {
                            dc.DrawLine(pen, new Point(15, TickFrequency * (i - pos0)), new Point(20, TickFrequency * (i - pos0)));
                        }
                    } else {
                        if (i % 100 == 0) {
                            temp = Convert.ToString((Convert.ToInt32(this.Minimum + i)), 10);
                            text = new FormattedText(temp, CultureInfo.GetCultureInfo("en-us"), System.Windows.FlowDirection.LeftToRight, new Typeface("Verdana"), 10, fill);
                            dc.DrawText(text, new Point(0, TickFrequency * (i - pos0)));
                            dc.DrawLine(pen, new Point(0, TickFrequency * (i - pos0)), new Point(20, TickFrequency * (i - pos0)));
                        } else if (i % 50 == 0) {
                            temp = Convert.ToString((Convert.ToInt32(this.Minimum + i)), 10);
                            text = new FormattedText(temp, CultureInfo.GetCultureInfo("en-us"), System.Windows.FlowDirection.LeftToRight, new Typeface("Verdana"), 10, fill);
                            dc.DrawText(text, new Point(0, TickFrequency * (i - pos0)));
                            dc.DrawLine(pen, new Point(10, TickFrequency * (i - pos0)), new Point(20, TickFrequency * (i - pos0)));
                        } else if (i % 10 == 0) {
                            dc.DrawLine(pen, new Point(15, TickFrequency * (i - pos0)), new Point(20, TickFrequency * (i - pos0)));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 队列中获取数据打印
        /// </summary>
        private void PrintBtnList() {
            // Each print sends whatever the canvas currently shows and only afterwards loads
            // printRecords[i], so printing runs one step behind loading. With two records and
            // copies 2: (0,0) loads r0; (0,1) prints r0; (1,0) prints r0 and loads r1; (1,1)
            // prints r1; (2,0) prints r1 through PrintBtn; (2,1) does nothing, giving four pages.
            try {
                CancelWin cw = new CancelWin();
                cw.Show();
                // Cleared by an RFID error or timeout, which ends both loops.
                bool flag = true;
                cw.index = 0;
                // The outer loop runs one step past the last record so the last loaded record
                // still gets printed.
                for (int i = 0; i < printRecords.Count + 1 && flag; i++) {
                    for (int j = 0; j < copies && flag; j++) {
                        cw.index++;
                        // Set on the CancelWin window to records times copies plus one, while
                        // index rises on every inner pass, including passes that print nothing.
                        cw.total = printRecords.Count * copies + 1;
                        if ((i == 0) && j == 0) {
                            // Invoke waits until the delegate finishes on the window's dispatcher,
                            // so reading printRecords[i] inside it sees the current i before the
                            // loop moves on.
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate () {
                                dataIndex = printRecords[i];
                                ShowData();
                                ShowDBButton();
                                this.main_canvas.InvalidateVisual();
                            }));
                            // Pauses the calling thread after the view is refreshed, before the
                            // next pass.
                            Thread.Sleep(100);
                        } else if (i == 0 && j != 0) {
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate () {
                                try {
                                    PrintDocument prtDoc = new PrintDocument();
                                    TransformGroup myTransformGroup = this.main_canvas.RenderTransform as TransformGroup;
                                    SetPrinterPage(myTransformGroup, prtDoc);
                                    prtDoc.PrinterSettings.PrinterName = printerName;
                                    prtDoc.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.image_PrintPage);
                                    if (isRFID) {
                                        EvreLor();
                                    }
                                    prtDoc.Print();
                                    // Reloads the same record for extra copies of record 0,
                                    // keeping the shown data unchanged.
                                    dataIndex = printRecords[i];
                                    ShowData();
                                    ShowDBButton();
                                } catch (Exception) {
                                    throw;
                                }
                            }));
                            Thread.Sleep(100);
                        } else if (i == printRecords.Count && j == 0) {
                            // Final step: prints the last loaded record; the branch for later
                            // copies at this step is empty because those copies were already
                            // printed during the last record's pass.
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate () {
                                PrintBtn();
                            }));
                            Thread.Sleep(10);
                        } else if (i == printRecords.Count && j != 0) {
                        } else {
                            // General case: prints the view left by the previous pass, then loads
                            // record i for the next one.
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate () {
                                try {
                                    PrintDocument prtDoc = new PrintDocument();
                                    TransformGroup myTransformGroup = this.main_canvas.RenderTransform as TransformGroup;
                                    SetPrinterPage(myTransformGroup, prtDoc);
                                    prtDoc.PrinterSettings.PrinterName = printerName;
                                    prtDoc.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.image_PrintPage);
                                    if (isRFID) {
                                        EvreLor();
                                    }
                                    prtDoc.Print();
                                    dataIndex = printRecords[i];
                                    ShowData();
                                    ShowDBButton();
                                } catch (Exception) {
                                    throw;
                                }
                            }));
                            Thread.Sleep(100);
                        }

                        // Runs after every inner pass, including ones that print nothing, and
                        // polls GetPrinterRFIDState once a second.
                        if (isRFID) {
                            int count = 0;
                            while (true) {
                                Thread.Sleep(1000);
                                // State 2 is reported as a write error and stops the queue.
                                if (GetPrinterRFIDState() == 2) {
                                    MessageBox.Show("RFID写入错误！");
                                    flag = false;
                                    break;
                                }
                                // Each reading of 0 counts toward the timeout; the count need not
                                // be consecutive, and ten such readings stop the queue.
                                if (GetPrinterRFIDState() == 0) {
                                    count++;
                                }
                                if (count >= 10) {
                                    MessageBox.Show("RFID写入超时，请重试！");
                                    flag = false;
                                    break;
                                }
                                // State 1 ends the wait and lets the next pass run; each check
                                // calls GetPrinterRFIDState again, so one second may read up to
                                // three states.
                                if (GetPrinterRFIDState() == 1) {
                                    break;
                                }
                            }
                        }
                    }
                }
            } catch (Exception) {
                throw;
            }
        }
    }
}
