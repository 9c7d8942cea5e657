/*
 * Handles every mouse move over the editing area: it writes the pointer position into two text
 * fields, then acts on whether the left button is held. With the button down, the mode in
 * current_cursor decides how the selected elements in chosedElments are resized, moved or
 * reshaped. With the button up, the pointer is tested against the handles of the selection
 * outlines to choose that mode. Each element is paired with its outline control through
 * dashRectangles, keyed by the element's GetHashCode, so changes are written to both. The drag
 * branches measure the change since leftClickPoint and store the current canvas position back, so
 * each event adds only the newest step.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Line = System.Windows.Shapes.Line;
using EvreLor.IUserControl;

namespace EvreLor
{
    public partial class MainWindow
    {
        /// <summary>
        /// 界面元素移动
        /// </summary>
        private void MainZoom_MouseMove(object sender, MouseEventArgs e)
        {
            #region 显示标尺上的游标信息
            double mouse_x = e.GetPosition((IInputElement)sender).X;
            double mouse_y = e.GetPosition((IInputElement)sender).Y;
            // These coordinates are relative to sender, not to main_canvas, so the shown numbers
            // can differ from the canvas positions the editing code below works with; ToString
            // gives the default double format with no rounding.
            this.position_x.Text = mouse_x.ToString();
            this.position_y.Text = mouse_y.ToString();
            #endregion

            #region 调整各种控件类型：鼠标图标 Rectangle Line Label
            //绑定到mainzoom的MouseMove时间，首先获取相对于mainzoom的鼠标XY坐标
            //获取相对于画布元素的鼠标XY坐标
            double mouse_x_mainzoom = e.GetPosition((IInputElement)main_canvas).X;
            // Both values are in main_canvas coordinates, the same space leftClickPoint and
            // canvasLeftClickPoint are stored in, so a difference such as mouse_x_mainzoom -
            // leftClickPoint.X below is the distance in canvas units moved since the stored point.
            double mouse_y_mainzoom = e.GetPosition((IInputElement)main_canvas).Y;
            //当鼠标左键被按下时(准备做移动元素的准备)
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Font_Mouse drag: each selected element grows or shrinks by the drag delta on
                // both axes, and its font size is scaled by the same ratio as its height. Example:
                // height 20, font size 12, pointer moves down 5 and right 10 → font 12 × (1 +
                // 5/20) = 15, height 25, width +10, and the outline grows by 10 × 5 as well.
                if (current_cursor == MouseIcon.Font_Mouse)
                {
                    // An element is resized only when both the new width and the new height stay
                    // above zero. A shrink that would reach zero or below leaves that element
                    // untouched for this event, while leftClickPoint still moves on, so that part
                    // of the drag is dropped rather than saved up.
                    foreach (UIElement obj in chosedElments)
                    {
                        //也要考虑缩小的情况
                        if ((double)obj.GetValue(FrameworkElement.WidthProperty) + (mouse_x_mainzoom - leftClickPoint.X) > 0 &&
                            (double)obj.GetValue(FrameworkElement.HeightProperty) + (mouse_y_mainzoom - leftClickPoint.Y) > 0) {
                            // The font factor divides by the height read before it is changed on
                            // the following lines; setting the height first would make the ratio
                            // 5/25 instead of 5/20 in the example above. An unset Width or Height
                            // reads as NaN, which fails the > 0 test, so such an element is
                            // skipped.
                            obj.SetValue(System.Windows.Controls.Control.FontSizeProperty, ((double)obj.GetValue(System.Windows.Controls.Control.FontSizeProperty)) * (1 + ((mouse_y_mainzoom - leftClickPoint.Y) / (double)obj.GetValue(FrameworkElement.HeightProperty))));
                            obj.SetValue(FrameworkElement.WidthProperty, (double)obj.GetValue(FrameworkElement.WidthProperty) + (mouse_x_mainzoom - leftClickPoint.X));
                            obj.SetValue(FrameworkElement.HeightProperty, (double)obj.GetValue(FrameworkElement.HeightProperty) + (mouse_y_mainzoom - leftClickPoint.Y));
                            UserControl rect;
                            // The outline is found by the element's hash code and resized by the
                            // same delta so it keeps framing the element; this mode expects every
                            // selected element to have an entry in dashRectangles.
                            dashRectangles.TryGetValue(obj.GetHashCode(), out rect);
                            rect.Width += mouse_x_mainzoom - leftClickPoint.X;
                            rect.Height += mouse_y_mainzoom - leftClickPoint.Y;
                        }
                    }
                    // leftClickPoint is moved to the current position on every event, so each
                    // MouseMove applies only the distance moved since the previous event, not
                    // since the press. Example: press at 100, events at 103 and 108 → deltas 3
                    // then 5. Removing a reset makes the element run away, because the same
                    // offset is added again on every event. It is reset after the loop, so every
                    // selected element gets the same delta.
                    leftClickPoint = e.GetPosition((IInputElement)main_canvas);
                }
                else if(current_cursor == MouseIcon.QR_Code)
                {
                    // QR_Code drag changes width and height by one shared step, so the difference
                    // between them never changes during the drag.
                    foreach (UIElement obj in chosedElments)
                    {
                        // change_x and change_y are the pointer's movement since the last stored
                        // point, in canvas units.
                        double change_x = mouse_x_mainzoom - leftClickPoint.X;
                        double change_y = mouse_y_mainzoom - leftClickPoint.Y;
                        double step = 0;
                        // A step is taken only when both axes move the same way, both growing or
                        // both shrinking; a drag toward the lower left or upper right gives step 0
                        // and the element keeps its size for this event.
                        if (change_x > 0 && change_y > 0 || change_x < 0 && change_y < 0)
                        {
                            // The smaller movement wins, so the element never outgrows the pointer
                            // on either axis. Example: change_x 6, change_y 4 → step 4; change_x
                            // -3, change_y -7 → step -3. On a tie the X value is taken, which is
                            // the same number.
                            step = Math.Abs(change_x) <= Math.Abs(change_y) ? change_x : change_y;
                        }

                        // The step is applied only if both results stay positive, so a shrink past
                        // zero is ignored rather than clamped.
                        if ((double)obj.GetValue(FrameworkElement.WidthProperty) + step > 0 &&
                            (double)obj.GetValue(FrameworkElement.HeightProperty) + step > 0)
                        {
                            obj.SetValue(FrameworkElement.WidthProperty, (double)obj.GetValue(FrameworkElement.WidthProperty) + step);
                            obj.SetValue(FrameworkElement.HeightProperty, (double)obj.GetValue(FrameworkElement.HeightProperty) + step);
                            UserControl rect;
                            dashRectangles.TryGetValue(obj.GetHashCode(), out rect);
                            rect.Width += step;
                            rect.Height += step;
                        }
                    }
                    leftClickPoint = e.GetPosition((IInputElement)main_canvas);
                }
                else if (current_cursor == MouseIcon.Codabar)
                {
                    // Codabar drag resizes width and height independently by the raw deltas, with
                    // no font change and no shared step; the same positive-size rule applies.
                    foreach (UIElement obj in chosedElments)
                    {
                        if ((double)obj.GetValue(FrameworkElement.WidthProperty) + (mouse_x_mainzoom - leftClickPoint.X) > 0 &&
                            (double)obj.GetValue(FrameworkElement.HeightProperty) + (mouse_y_mainzoom - leftClickPoint.Y) > 0)
                        {
                            obj.SetValue(FrameworkElement.WidthProperty, (double)obj.GetValue(FrameworkElement.WidthProperty) + (mouse_x_mainzoom - leftClickPoint.X));
                            obj.SetValue(FrameworkElement.HeightProperty, (double)obj.GetValue(FrameworkElement.HeightProperty) + (mouse_y_mainzoom - leftClickPoint.Y));
                            UserControl rect;
                            dashRectangles.TryGetValue(obj.GetHashCode(), out rect);
                            rect.Width += mouse_x_mainzoom - leftClickPoint.X;
                            rect.Height += mouse_y_mainzoom - leftClickPoint.Y;
                        }
                    }
                    leftClickPoint = e.GetPosition((IInputElement)main_canvas);
                }
                else if (current_cursor == MouseIcon.line_oblique)
                {
                    // line_oblique drag moves only the end point (X2, Y2) of each selected line by
                    // the delta while X1 and Y1 stay put, so the line pivots around its start. The
                    // Line and its DashLine outline get the same offsets. There is no size check,
                    // since end coordinates may be negative.
                    foreach (UIElement obj in chosedElments)
                    {
                        obj.SetValue(Line.X2Property, (double)obj.GetValue(Line.X2Property) + (mouse_x_mainzoom - leftClickPoint.X));
                        obj.SetValue(Line.Y2Property, (double)obj.GetValue(Line.Y2Property) + (mouse_y_mainzoom - leftClickPoint.Y));
                        UserControl rect;
                        dashRectangles.TryGetValue(obj.GetHashCode(), out rect);
                        // In this mode the outline paired with each selected element is expected
                        // to be a DashLine, because its X2 and Y2 are moved in step with the
                        // Line's.
                        DashLine line = (DashLine)rect;
                        line.X2 += mouse_x_mainzoom - leftClickPoint.X;
                        line.Y2 += mouse_y_mainzoom - leftClickPoint.Y;
                    }
                    leftClickPoint = e.GetPosition((IInputElement)main_canvas);
                }
                else if (current_cursor == MouseIcon.line_straight)
                {
                    // line_straight drag snaps the end point onto a horizontal or vertical line
                    // through the line's Canvas.Left/Top. It uses the current pointer position
                    // instead of a delta, so the end follows the pointer directly.
                    foreach (UIElement obj in chosedElments)
                    {
                        UserControl rect;
                        dashRectangles.TryGetValue(obj.GetHashCode(), out rect);
                        DashLine line = (DashLine)rect;
                        double nowX = e.GetPosition((IInputElement)main_canvas).X;
                        double nowY = e.GetPosition((IInputElement)main_canvas).Y;

                        // |dy/dx| < 1 means the pointer lies mostly sideways of Left/Top, so the
                        // line becomes horizontal. Example: Left 100, Top 50, pointer (160, 70) →
                        // 20/60 ≈ 0.33 → Y2 = 0, X2 = 60; pointer (110, 90) → 40/10 = 4 → X2 = 0,
                        // Y2 = 40. With dx = 0 the quotient is infinite or NaN, neither is below
                        // 1, so the vertical branch is taken.
                        if (Math.Abs(((nowY - (double)obj.GetValue(Canvas.TopProperty)) / (nowX - (double)obj.GetValue(Canvas.LeftProperty)))) < 1)
                        {
                            // The literal is 0.0 rather than 0 because SetValue on a double
                            // dependency property rejects a boxed int. The outline gets the same
                            // pair, so both stay aligned.
                            obj.SetValue(Line.Y2Property, 0.0);
                            obj.SetValue(Line.X2Property, nowX - (double)obj.GetValue(Canvas.LeftProperty));
                            line.Y2 = 0.0;
                            line.X2 = nowX - (double)obj.GetValue(Canvas.LeftProperty);
                        }
                        else
                        {
                            // Vertical case: X2 is forced to 0 and Y2 becomes the pointer's
                            // distance below or above Top, on the Line and its outline alike.
                            obj.SetValue(Line.X2Property, 0.0);
                            obj.SetValue(Line.Y2Property, nowY - (double)obj.GetValue(Canvas.TopProperty));
                            line.Y2 = nowY - (double)obj.GetValue(Canvas.TopProperty);
                            line.X2 = 0.0;
                        }
                    }
                    leftClickPoint = e.GetPosition((IInputElement)main_canvas);
                }
                else if (current_cursor == MouseIcon.Size_All)
                {
                    // Size_All drag moves every unlocked selected element and its outline by the
                    // pointer's movement. thisPoint is read once before the loop, so all elements
                    // get the same offset.
                    Point thisPoint = e.GetPosition((IInputElement)main_canvas);
                    foreach (UIElement obj in chosedElments)
                    {

                        // The lock flag is read from a different place per element type. ILabel
                        // reads label.ctbp.isLock; CodeBarImage, QRCodeImage and InputImage read
                        // their own isLock; Line and Rectangle shapes read the isLock of their
                        // outline control. Any other type falls through with _isLock false and
                        // moves.
                        bool _isLock = false;
                        if (obj is ILabel)
                        {
                            ILabel label = (ILabel)obj;
                            _isLock = label.ctbp.isLock;
                        }
                        else if (obj is CodeBarImage)
                        {
                            CodeBarImage code = (CodeBarImage)obj;
                            _isLock = code.isLock;
                        }
                        else if (obj is QRCodeImage)
                        {
                            QRCodeImage code = (QRCodeImage)obj;
                            _isLock = code.isLock;
                        }
                        else if (obj is InputImage)
                        {
                            InputImage image = (InputImage)obj;
                            _isLock = image.isLock;
                        }
                        else if (obj is Line)
                        {
                            UserControl userControl;
                            dashRectangles.TryGetValue(obj.GetHashCode(), out userControl);
                            DashLine line = (userControl as DashLine);
                            _isLock = line.isLock;
                        }
                        else if (obj is System.Windows.Shapes.Rectangle)
                        {
                            UserControl userControl;
                            dashRectangles.TryGetValue(obj.GetHashCode(), out userControl);
                            DashRectangle rec = (userControl as DashRectangle);
                            _isLock = rec.isLock;
                        }
                        if (!_isLock)
                        {
                            // Element and outline shift by the same offset, which keeps the
                            // outline on the element; a locked element and its outline stay where
                            // they are.
                            obj.SetValue(Canvas.LeftProperty, (double)obj.GetValue(Canvas.LeftProperty)+(thisPoint.X - leftClickPoint.X));
                            obj.SetValue(Canvas.TopProperty, (double)obj.GetValue(Canvas.TopProperty) + (thisPoint.Y - leftClickPoint.Y));
                            UserControl dash;
                            dashRectangles.TryGetValue(obj.GetHashCode(), out dash);
                            dash.SetValue(Canvas.LeftProperty, (double)dash.GetValue(Canvas.LeftProperty) + (thisPoint.X - leftClickPoint.X));
                            dash.SetValue(Canvas.TopProperty, (double)dash.GetValue(Canvas.TopProperty) + (thisPoint.Y - leftClickPoint.Y));
                        }
                    }
                    // Stored after the loop whether or not anything moved, so a move blocked by a
                    // lock is not replayed on a later event.
                    leftClickPoint = thisPoint;
                }
                else if (current_cursor == MouseIcon.LineLeft_Size_All)
                {
                    // LineLeft_Size_All drag edits the start point (X1, Y1) of each selected line.
                    // A DashLine with type 0 moves the start freely by the delta; type 1 keeps the
                    // line horizontal or vertical by snapping the start relative to the end point.
                    // Other type values change nothing.
                    Point thisPoint = e.GetPosition((IInputElement)main_canvas);
                    foreach (UIElement obj in chosedElments)
                    {
                        UserControl rec;
                        dashRectangles.TryGetValue(obj.GetHashCode(), out rec);
                        DashLine line = (DashLine)rec;
                        if (line.type == 0)
                        {
                            obj.SetValue(Line.X1Property, (double)obj.GetValue(Line.X1Property) + (thisPoint.X - leftClickPoint.X));
                            obj.SetValue(Line.Y1Property, (double)obj.GetValue(Line.Y1Property) + (thisPoint.Y - leftClickPoint.Y));
                            line.X1 += thisPoint.X - leftClickPoint.X;
                            line.Y1 += thisPoint.Y - leftClickPoint.Y;
                        }
                        else if (line.type == 1)
                        {
                            // The snap uses canvasLeftClickPoint, the last stored position, rather
                            // than the current pointer; this branch refreshes it at its end for
                            // the next event.
                            double nowX = canvasLeftClickPoint.X;
                            double nowY = canvasLeftClickPoint.Y;
                            // Slope from the end point (Left + X2, Top + Y2) to the stored point:
                            // below 1 in magnitude makes the line horizontal (Y1 = Y2), otherwise
                            // vertical (X1 = X2). Example: Left 100, Top 50, X2 80, Y2 0, stored
                            // point (120, 55): dy 5, dx -60, 0.083 < 1 → Y1 = 0, X1 = 20.
                            if (Math.Abs(((nowY - (double)obj.GetValue(Canvas.TopProperty) - (double)obj.GetValue(Line.Y2Property)) / (nowX - (double)obj.GetValue(Canvas.LeftProperty) - (double)obj.GetValue(Line.X2Property)))) < 1)
                            {
                                // GetValue returns the value already boxed as a double, so it can
                                // be passed straight back to SetValue without a cast.
                                obj.SetValue(Line.Y1Property, obj.GetValue(Line.Y2Property));
                                obj.SetValue(Line.X1Property, nowX - (double)obj.GetValue(Canvas.LeftProperty));
                                line.Y1 = line.Y2;
                                line.X1 = nowX - (double)obj.GetValue(Canvas.LeftProperty);
                            }
                            else
                            {
                                obj.SetValue(Line.X1Property, obj.GetValue(Line.X2Property));
                                obj.SetValue(Line.Y1Property, nowY - (double)obj.GetValue(Canvas.TopProperty));
                                line.Y1 = nowY - (double)obj.GetValue(Canvas.TopProperty);
                                line.X1 = line.X2;
                            }
                        }
                    }
                    // Both stored points move to the current position: leftClickPoint feeds the
                    // type 0 delta and canvasLeftClickPoint feeds the type 1 snap on the next
                    // event.
                    leftClickPoint = thisPoint;
                    canvasLeftClickPoint = e.GetPosition((IInputElement)main_canvas);
                }
                else if (current_cursor == MouseIcon.LineRight_Size_All)
                {
                    // LineRight_Size_All mirrors the start-point branch. Type 0 moves (X2, Y2) by
                    // the delta; type 1 snaps the end point horizontal or vertical relative to
                    // (Left + X1, Top + Y1).
                    Point thisPoint = e.GetPosition((IInputElement)main_canvas);
                    foreach (UIElement obj in chosedElments)
                    {
                        UserControl rec;
                        dashRectangles.TryGetValue(obj.GetHashCode(), out rec);
                        DashLine line = (DashLine)rec;
                        if (line.type == 0)
                        {
                            obj.SetValue(Line.X2Property, (double)obj.GetValue(Line.X2Property) + (thisPoint.X - leftClickPoint.X));
                            obj.SetValue(Line.Y2Property, (double)obj.GetValue(Line.Y2Property) + (thisPoint.Y - leftClickPoint.Y));
                            line.X2 += thisPoint.X - leftClickPoint.X;
                            line.Y2 += thisPoint.Y - leftClickPoint.Y;
                        }
                        else if (line.type == 1)
                        {
                            double nowX = canvasLeftClickPoint.X;
                            double nowY = canvasLeftClickPoint.Y;
                            // Example: Left 0, Top 0, X1 10, Y1 10, stored point (15, 70): dy 60,
                            // dx 5 → 12, not below 1 → vertical, so X2 = X1 = 10 and Y2 = 70.
                            if (Math.Abs(((nowY - (double)obj.GetValue(Canvas.TopProperty) - (double)obj.GetValue(Line.Y1Property)) / (nowX - (double)obj.GetValue(Canvas.LeftProperty) - (double)obj.GetValue(Line.X1Property)))) < 1)
                            {
                                obj.SetValue(Line.Y2Property, obj.GetValue(Line.Y1Property));
                                obj.SetValue(Line.X2Property, nowX - (double)obj.GetValue(Canvas.LeftProperty));
                                line.Y2 = line.Y1;
                                line.X2 = nowX - (double)obj.GetValue(Canvas.LeftProperty);
                            }
                            else
                            {
                                obj.SetValue(Line.X2Property, obj.GetValue(Line.X1Property));
                                obj.SetValue(Line.Y2Property, nowY - (double)obj.GetValue(Canvas.TopProperty));
                                line.Y2 = nowY - (double)obj.GetValue(Canvas.TopProperty);
                                line.X2 = line.X1;
                            }
                        }
                    }
                    leftClickPoint = thisPoint;
                    canvasLeftClickPoint = e.GetPosition((IInputElement)main_canvas);
                }
                else if (current_cursor == MouseIcon.Rectangle)
                {
                    // Rectangle drag resizes like Codabar: both axes change by the raw deltas,
                    // only when both results stay positive, and the outline changes alike.
                    foreach (UIElement obj in chosedElments)
                    {
                        if ((double)obj.GetValue(FrameworkElement.WidthProperty) + (mouse_x_mainzoom - leftClickPoint.X) > 0 &&
                            (double)obj.GetValue(FrameworkElement.HeightProperty) + (mouse_y_mainzoom - leftClickPoint.Y) > 0)
                        {
                            obj.SetValue(FrameworkElement.WidthProperty, (double)obj.GetValue(FrameworkElement.WidthProperty) + (mouse_x_mainzoom - leftClickPoint.X));
                            obj.SetValue(FrameworkElement.HeightProperty, (double)obj.GetValue(FrameworkElement.HeightProperty) + (mouse_y_mainzoom - leftClickPoint.Y));
                            UserControl rect;
                            dashRectangles.TryGetValue(obj.GetHashCode(), out rect);
                            rect.Width += mouse_x_mainzoom - leftClickPoint.X;
                            rect.Height += mouse_y_mainzoom - leftClickPoint.Y;
                        }
                    }
                    leftClickPoint = e.GetPosition((IInputElement)main_canvas);
                }
                else if (current_cursor == MouseIcon.Eclipse)
                {
                    // Eclipse drag resizes a Rectangle shape and sets its corner radii to half its
                    // new width and height, which rounds it into an ellipse. Example: new size 80
                    // × 40 → RadiusX 40, RadiusY 20. The element is cast to Rectangle, so this
                    // mode expects the selection to hold Rectangle shapes.
                    foreach (UIElement obj in chosedElments)
                    {
                        if ((double)obj.GetValue(FrameworkElement.WidthProperty) + (mouse_x_mainzoom - leftClickPoint.X) > 0 &&
                            (double)obj.GetValue(FrameworkElement.HeightProperty) + (mouse_y_mainzoom - leftClickPoint.Y) > 0)
                        {
                            obj.SetValue(FrameworkElement.WidthProperty, (double)obj.GetValue(FrameworkElement.WidthProperty) + (mouse_x_mainzoom - leftClickPoint.X));
                            obj.SetValue(FrameworkElement.HeightProperty, (double)obj.GetValue(FrameworkElement.HeightProperty) + (mouse_y_mainzoom - leftClickPoint.Y));
                            System.Windows.Shapes.Rectangle r = (System.Windows.Shapes.Rectangle)(obj);
                            // The radii are read after the size is set, so they follow the new
                            // size rather than the old one.
                            r.RadiusX = (double)obj.GetValue(FrameworkElement.WidthProperty) / 2;
                            r.RadiusY = (double)obj.GetValue(FrameworkElement.HeightProperty) / 2;
                            UserControl rect;
                            dashRectangles.TryGetValue(obj.GetHashCode(), out rect);
                            rect.Width += mouse_x_mainzoom - leftClickPoint.X;
                            rect.Height += mouse_y_mainzoom - leftClickPoint.Y;
                        }
                    }
                    leftClickPoint = e.GetPosition((IInputElement)main_canvas);
                }
                else if (current_cursor == MouseIcon.Size_WE)
                {
                    // Size_WE drag changes width from the left or right edge. The whole loop sits
                    // in a try with an empty catch: if any element throws, the rest of the
                    // selection is not handled for this event and nothing is reported.
                    try
                    {
                        foreach (UIElement obj in chosedElments)
                        {
                            UserControl rec;
                            dashRectangles.TryGetValue(obj.GetHashCode(), out rec);
                            // An existing group is expected to hold a RotateTransform at index 0
                            // and a ScaleTransform at index 1, the layout this handler builds when
                            // it creates one. A RenderTransform that is not a TransformGroup gives
                            // null and is treated as no group.
                            TransformGroup transformGroup_Left = (obj.RenderTransform as TransformGroup);
                            ScaleTransform scaleTransform;
                            RotateTransform rotateTransform;
                            double scale = 0;
                            bool _goingScale = false;
                            bool _goingLineWidth = false;
                            ILabel label = obj as ILabel;
                            // For a wrapping label that is unturned or turned by a multiple of
                            // 180°, a horizontal drag changes its lineWidth instead of scaling it;
                            // other elements, and labels turned any other way, are scaled.
                            if (label != null && label.ctbp.isWrap)
                            {
                                if (transformGroup_Left != null)
                                {
                                    rotateTransform = (transformGroup_Left.Children[0] as RotateTransform);
                                    // Examples: 180 % 360 = 180 → true; -180 % 360 = -180 and its
                                    // absolute value is 180 → true; 360 % 360 = 0 → true; 90 →
                                    // false, so that label is scaled instead.
                                    if (rotateTransform.Angle % 360 == 0 || Math.Abs(rotateTransform.Angle % 360) == 180)
                                    {
                                        _goingLineWidth = true;
                                    }
                                }
                                else
                                {
                                    // No transform group means no rotation, so the label's lines
                                    // run across and the width drag becomes a line-width change.
                                    _goingLineWidth = true;
                                }
                            }
                            // 以左边缩小
                            if (canvasLeftClickPoint.X >= (double)rec.GetValue(Canvas.LeftProperty) - 4 &&
                                canvasLeftClickPoint.X <= (double)rec.GetValue(Canvas.LeftProperty) + 4)
                            {
                                // 处理小于0时的情况
                                if ((double)rec.GetValue(FrameworkElement.WidthProperty) + (leftClickPoint.X - mouse_x_mainzoom) > 8)
                                {
                                    // Reached when the stored point lies within 4 units either
                                    // side of the outline's left edge, which makes this a
                                    // left-edge drag, and widening by the leftward movement still
                                    // leaves more than 8 units. Example: width 50, pointer moves
                                    // left 6 → 56 > 8 → scale.
                                    _goingScale = true;
                                }
                                else
                                {
                                    // At or below the 8-unit floor a drag is accepted only if it
                                    // widens the outline, meaning the pointer moved left. Example:
                                    // width 10, pointer moves right 3 → 10 - 3 = 7 ≤ 8, and
                                    // leftClickPoint.X - mouse_x_mainzoom = -3 is not > 0, so
                                    // nothing changes.
                                    if (leftClickPoint.X - mouse_x_mainzoom > 0)
                                    {
                                        _goingScale = true;
                                    }
                                }
                                // scale is the new width over the old one and is used for the
                                // outline and, further down, for the ScaleTransform or the line
                                // width. Example: width 100, pointer moves left 10 → scale = 110 /
                                // 100 = 1.1.
                                if (_goingScale)
                                {
                                    // 算比例
                                    scale = ((double)rec.GetValue(FrameworkElement.WidthProperty) + (leftClickPoint.X - mouse_x_mainzoom)) / (double)rec.GetValue(FrameworkElement.WidthProperty);
                                    // 是否垂直
                                    if (!_goingLineWidth)
                                    {
                                        // For a left-edge drag the outline's Left follows the
                                        // pointer and its width is multiplied by scale, which
                                        // equals adding the movement: 100 × 1.1 = 110 with Left -
                                        // 10. In the line-width case the outline is not changed
                                        // here and is passed to ResetILabelDash further down.
                                        rec.SetValue(Canvas.LeftProperty, (double)rec.GetValue(Canvas.LeftProperty) + (mouse_x_mainzoom - leftClickPoint.X));
                                        rec.SetValue(FrameworkElement.WidthProperty, (double)rec.GetValue(FrameworkElement.WidthProperty) * scale);
                                    }
                                    // Rectangle shapes take the outline's Left and Width directly
                                    // rather than a ScaleTransform. An outline flagged isEllipse
                                    // also gets the radii recomputed from its size, so the ellipse
                                    // keeps its shape.
                                    if (obj is System.Windows.Shapes.Rectangle)
                                    {
                                        obj.SetValue(Canvas.LeftProperty, rec.GetValue(Canvas.LeftProperty));
                                        obj.SetValue(FrameworkElement.WidthProperty, rec.GetValue(FrameworkElement.WidthProperty));

                                        DashRectangle r = (DashRectangle)(rec);
                                        if (r.isEllipse)
                                        {
                                            obj.SetValue(System.Windows.Shapes.Rectangle.RadiusXProperty, r.Width / 2);
                                            obj.SetValue(System.Windows.Shapes.Rectangle.RadiusYProperty, r.Height / 2);
                                        }
                                    }
                                }

                            }
                            // 以右边缩小
                            else
                            {
                                // 处理小于0时的情况
                                if ((double)rec.GetValue(FrameworkElement.WidthProperty) + (mouse_x_mainzoom - leftClickPoint.X) > 8)
                                {
                                    // Right-edge drag: any stored point outside the 4-unit band
                                    // around the left edge counts here. The outline widens by the
                                    // rightward movement, with the same 8-unit floor.
                                    _goingScale = true;
                                }
                                else
                                {
                                    // Below the floor only a rightward movement, which widens the
                                    // outline, is accepted.
                                    if (mouse_x_mainzoom - leftClickPoint.X > 0)
                                    {
                                        _goingScale = true;
                                    }
                                }
                                if (_goingScale)
                                {
                                    // 算比例
                                    scale = ((double)rec.GetValue(FrameworkElement.WidthProperty) + (mouse_x_mainzoom - leftClickPoint.X)) / (double)rec.GetValue(FrameworkElement.WidthProperty);
                                    // 是否垂直
                                    if (!_goingLineWidth)
                                    {
                                        // Only the right edge moves, so the width changes and Left
                                        // stays. Example: width 60, pointer moves right 15 → scale
                                        // 75 / 60 = 1.25 → width 75.
                                        rec.SetValue(FrameworkElement.WidthProperty, (double)rec.GetValue(FrameworkElement.WidthProperty) * scale);
                                    }
                                    if (obj is System.Windows.Shapes.Rectangle)
                                    {
                                        obj.SetValue(FrameworkElement.WidthProperty, rec.GetValue(FrameworkElement.WidthProperty));
                                        DashRectangle r = (DashRectangle)(rec);
                                        if (r.isEllipse)
                                        {
                                            obj.SetValue(System.Windows.Shapes.Rectangle.RadiusXProperty, r.Width / 2);
                                            obj.SetValue(System.Windows.Shapes.Rectangle.RadiusYProperty, r.Height / 2);
                                        }
                                    }
                                }
                            }

                            // Elements other than Rectangle shapes keep their layout size and are
                            // resized through the ScaleTransform in their RenderTransform, which
                            // changes how they render but not their layout Width.
                            if (!(obj is System.Windows.Shapes.Rectangle))
                            {
                                if (_goingScale && !_goingLineWidth)
                                {
                                    if (transformGroup_Left != null)
                                    {
                                        scaleTransform = (transformGroup_Left.Children[1] as ScaleTransform);
                                        rotateTransform = (transformGroup_Left.Children[0] as RotateTransform);
                                        // The scale is centred on the middle of RenderSize, so the
                                        // element grows equally on both sides; moving Left by half
                                        // the movement holds the opposite edge still. Example with
                                        // a rendered width equal to the outline's 100: right-edge
                                        // drag of +10 → Left + 5, each side grows 5, left edge
                                        // stays, right edge moves 10; left-edge drag of -10 → Left
                                        // - 5, left edge moves -10, right edge stays.
                                        obj.SetValue(Canvas.LeftProperty, (double)obj.GetValue(Canvas.LeftProperty) + (mouse_x_mainzoom - leftClickPoint.X) / 2);
                                        // ScaleX accumulates: each event multiplies the current
                                        // factor by that event's ratio. Example: outline 100 → 110
                                        // → 121 gives ratios 1.1 and 1.1, so ScaleX becomes 1.1,
                                        // then 1.21.
                                        scaleTransform.SetValue(ScaleTransform.ScaleXProperty, (double)scaleTransform.GetValue(ScaleTransform.ScaleXProperty) * scale);
                                        scaleTransform.SetValue(ScaleTransform.ScaleYProperty, (double)scaleTransform.GetValue(ScaleTransform.ScaleYProperty));
                                        scaleTransform.CenterX = (obj.RenderSize.Width) / 2;
                                        scaleTransform.CenterY = (obj.RenderSize.Height) / 2;
                                    }
                                    else
                                    {
                                        // With no group yet, a new one is built with the
                                        // RotateTransform first and the ScaleTransform second, the
                                        // order the other paths read by index. A new
                                        // ScaleTransform starts at 1, so ScaleX becomes scale
                                        // itself. On this path Left is not shifted and the scale
                                        // centre stays at its default origin.
                                        transformGroup_Left = new TransformGroup();
                                        scaleTransform = new ScaleTransform();
                                        rotateTransform = new RotateTransform();

                                        scaleTransform.SetValue(ScaleTransform.ScaleXProperty, (double)scaleTransform.GetValue(ScaleTransform.ScaleXProperty) * scale);
                                        scaleTransform.SetValue(ScaleTransform.ScaleYProperty, (double)scaleTransform.GetValue(ScaleTransform.ScaleYProperty));

                                        rotateTransform.SetValue(RotateTransform.AngleProperty, (double)rotateTransform.GetValue(RotateTransform.AngleProperty));

                                        transformGroup_Left.Children.Add(rotateTransform);
                                        transformGroup_Left.Children.Add(scaleTransform);
                                    }
                                    // The group is assigned and both stored points are reset only
                                    // when a scale happened; when _goingScale is false they keep
                                    // their old values, so the next event measures from the older
                                    // point.
                                    obj.RenderTransform = transformGroup_Left;
                                    leftClickPoint = e.GetPosition((IInputElement)main_canvas);
                                    canvasLeftClickPoint = e.GetPosition((IInputElement)main_canvas);
                                }
                                //垂直
                                else if (_goingScale & _goingLineWidth)
                                {
                                    if (transformGroup_Left != null)
                                    {
                                        scaleTransform = (transformGroup_Left.Children[1] as System.Windows.Media.ScaleTransform);
                                        label.ctbp.lineWidth += (((double)rec.GetValue(FrameworkElement.WidthProperty) * scale) - ((double)rec.GetValue(FrameworkElement.WidthProperty))) / scaleTransform.ScaleX;
                                    }
                                    else
                                    {
                                        // Without a group the raw width change is added, as if
                                        // ScaleX were 1.
                                        label.ctbp.lineWidth += ((double)rec.GetValue(FrameworkElement.WidthProperty) * scale) - ((double)rec.GetValue(FrameworkElement.WidthProperty));
                                    }
                                    // lineWidth is changed first, then label.ReSetProperty runs,
                                    // then ResetILabelDash receives the label and its outline; the
                                    // code above did not resize the outline in this case.
                                    label.ReSetProperty();
                                    ResetILabelDash(label, rec);
                                    // For a left-edge drag the element and its outline also move
                                    // by the full pointer movement, so the right side keeps its
                                    // place; a right-edge drag keeps Left.
                                    if (canvasLeftClickPoint.X >= (double)rec.GetValue(Canvas.LeftProperty) - 4 && canvasLeftClickPoint.X <= (double)rec.GetValue(Canvas.LeftProperty) + 4)
                                    {
                                        obj.SetValue(Canvas.LeftProperty, (double)obj.GetValue(Canvas.LeftProperty) + (mouse_x_mainzoom - leftClickPoint.X));
                                        rec.SetValue(Canvas.LeftProperty, (double)rec.GetValue(Canvas.LeftProperty) + (mouse_x_mainzoom - leftClickPoint.X));
                                    }
                                    leftClickPoint = e.GetPosition((IInputElement)main_canvas);
                                    canvasLeftClickPoint = e.GetPosition((IInputElement)main_canvas);
                                }
                            }
                            else
                            {
                                // Rectangle shapes skip the transform code above, so the stored
                                // points are reset here, whether or not a resize happened.
                                leftClickPoint = e.GetPosition((IInputElement)main_canvas);
                                canvasLeftClickPoint = e.GetPosition((IInputElement)main_canvas);
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                else if (current_cursor == MouseIcon.Size_NS)
                {
                    // Size_NS drag is the vertical counterpart of Size_WE: top or bottom edge, the
                    // 8-unit floor, ScaleY instead of ScaleX, and a line-width change for wrapping
                    // labels turned by 90° or 270°. The same try with an empty catch stops the
                    // loop for this event if one element throws.
                    try
                    {
                        foreach (UIElement obj in chosedElments)
                        {
                            UserControl rec;
                            dashRectangles.TryGetValue(obj.GetHashCode(), out rec);
                            TransformGroup transformGroup_Left = (obj.RenderTransform as TransformGroup);
                            ScaleTransform scaleTransform;
                            RotateTransform rotateTransform;
                            double scale = 0;
                            bool _goingScale = false;
                            bool _goingLineWidth = false;
                            ILabel label = obj as ILabel;
                            // For Size_NS the line-width case is the opposite: a wrapping label
                            // turned 90° or 270° has its lines running up and down, so a vertical
                            // drag changes lineWidth. A label with no group is unturned: its lines
                            // run across, so the height changes.
                            if (label != null && label.ctbp.isWrap)
                            {
                                if (transformGroup_Left != null)
                                {
                                    rotateTransform = (transformGroup_Left.Children[0] as RotateTransform);
                                    // Math.Abs is taken before % here, so -90 → 90 and -270 → 270
                                    // both count, and 450 → 90 as well.
                                    if (Math.Abs(rotateTransform.Angle) % 360 == 90 || Math.Abs(rotateTransform.Angle) % 360 == 270)
                                    {
                                        _goingLineWidth = true;
                                    }
                                }
                            }
                            // 以上边缩小
                            if (canvasLeftClickPoint.Y >= (double)rec.GetValue(Canvas.TopProperty) - 4 &&
                                canvasLeftClickPoint.Y <= (double)rec.GetValue(Canvas.TopProperty) + 4)
                            {
                                // 处理小于0时的情况
                                if ((double)rec.GetValue(FrameworkElement.HeightProperty) + (leftClickPoint.Y - mouse_y_mainzoom) > 8)
                                {
                                    // Top-edge drag, chosen when the stored point lies within 4
                                    // units of the outline's top. Raising the top edge, with the
                                    // pointer moving up, grows the height.
                                    _goingScale = true;
                                }
                                else
                                {
                                    // Below the floor only an upward movement, which grows the
                                    // height, is accepted.
                                    if (leftClickPoint.Y - mouse_y_mainzoom > 0)
                                    {
                                        _goingScale = true;
                                    }
                                }
                                // Example: height 40, pointer moves up 8 → scale = 48 / 40 = 1.2;
                                // Top moves -8 and the height becomes 48, so the bottom edge
                                // stays.
                                if (_goingScale)
                                {
                                    // 算比例
                                    scale = ((double)rec.GetValue(FrameworkElement.HeightProperty) + (leftClickPoint.Y - mouse_y_mainzoom)) / (double)rec.GetValue(FrameworkElement.HeightProperty);
                                    // 是否垂直
                                    if (!_goingLineWidth)
                                    {
                                        rec.SetValue(Canvas.TopProperty, (double)rec.GetValue(Canvas.TopProperty) + (mouse_y_mainzoom - leftClickPoint.Y));
                                        rec.SetValue(FrameworkElement.HeightProperty, (double)rec.GetValue(FrameworkElement.HeightProperty) * scale);
                                    }
                                    // Rectangle shapes copy the outline's Top and Height directly,
                                    // and an isEllipse outline refreshes both radii from its size.
                                    if (obj is System.Windows.Shapes.Rectangle)
                                    {
                                        obj.SetValue(Canvas.TopProperty, rec.GetValue(Canvas.TopProperty));
                                        obj.SetValue(FrameworkElement.HeightProperty, rec.GetValue(FrameworkElement.HeightProperty));
                                        DashRectangle r = (DashRectangle)(rec);
                                        if (r.isEllipse)
                                        {
                                            obj.SetValue(System.Windows.Shapes.Rectangle.RadiusXProperty, r.Width / 2);
                                            obj.SetValue(System.Windows.Shapes.Rectangle.RadiusYProperty, r.Height / 2);
                                        }
                                    }
                                }
                            }
                            // 以下边缩小
                            else
                            {
                                // 处理小于0时的情况
                                if ((double)rec.GetValue(FrameworkElement.HeightProperty) + (mouse_y_mainzoom - leftClickPoint.Y) > 8)
                                {
                                    // Bottom-edge drag: the height grows by the downward movement,
                                    // and Top is not touched on this side.
                                    _goingScale = true;
                                }
                                else
                                {
                                    if (mouse_y_mainzoom - leftClickPoint.Y > 0)
                                    {
                                        _goingScale = true;
                                    }
                                }
                                // Example: height 30, pointer moves down 6 → scale 36 / 30 = 1.2 →
                                // height 36. In the line-width case the outline's height is not
                                // changed here.
                                if (_goingScale)
                                {
                                    // 算比例
                                    scale = ((double)rec.GetValue(FrameworkElement.HeightProperty) + (mouse_y_mainzoom - leftClickPoint.Y)) / (double)rec.GetValue(FrameworkElement.HeightProperty);
                                    // 是否垂直
                                    if (!_goingLineWidth) rec.SetValue(FrameworkElement.HeightProperty, (double)rec.GetValue(FrameworkElement.HeightProperty) * scale);
                                    if (obj is System.Windows.Shapes.Rectangle)
                                    {
                                        obj.SetValue(FrameworkElement.HeightProperty, rec.GetValue(FrameworkElement.HeightProperty));
                                        DashRectangle r = (DashRectangle)(rec);
                                        if (r.isEllipse)
                                        {
                                            obj.SetValue(System.Windows.Shapes.Rectangle.RadiusXProperty, r.Width / 2);
                                            obj.SetValue(System.Windows.Shapes.Rectangle.RadiusYProperty, r.Height / 2);
                                        }
                                    }
                                }
                            }
                            // Elements other than Rectangle shapes are scaled through ScaleY,
                            // following the same rules as the horizontal case.
                            if (!(obj is System.Windows.Shapes.Rectangle))
                            {
                                if (_goingScale && !_goingLineWidth)
                                {
                                    if (transformGroup_Left != null)
                                    {
                                        scaleTransform = (transformGroup_Left.Children[1] as ScaleTransform);
                                        rotateTransform = (transformGroup_Left.Children[0] as RotateTransform);
                                        // Top moves by half the vertical movement while ScaleY is
                                        // multiplied around the vertical centre, which holds the
                                        // opposite edge still, using the same arithmetic as the
                                        // horizontal case.
                                        obj.SetValue(Canvas.TopProperty, (double)obj.GetValue(Canvas.TopProperty) + (mouse_y_mainzoom - leftClickPoint.Y) / 2);
                                        scaleTransform.SetValue(ScaleTransform.ScaleXProperty, (double)scaleTransform.GetValue(ScaleTransform.ScaleXProperty));
                                        scaleTransform.SetValue(ScaleTransform.ScaleYProperty, (double)scaleTransform.GetValue(ScaleTransform.ScaleYProperty) * scale);
                                        scaleTransform.CenterX = (obj.RenderSize.Width) / 2;
                                        scaleTransform.CenterY = (obj.RenderSize.Height) / 2;
                                    }
                                    else
                                    {
                                        // A new group gets the rotate then the scale child,
                                        // matching the index order read elsewhere. ScaleY starts
                                        // at 1 and becomes scale.
                                        transformGroup_Left = new TransformGroup();
                                        scaleTransform = new ScaleTransform();
                                        rotateTransform = new RotateTransform();

                                        scaleTransform.SetValue(ScaleTransform.ScaleXProperty, (double)scaleTransform.GetValue(ScaleTransform.ScaleXProperty));
                                        scaleTransform.SetValue(ScaleTransform.ScaleYProperty, (double)scaleTransform.GetValue(ScaleTransform.ScaleYProperty) * scale);

                                        rotateTransform.SetValue(RotateTransform.AngleProperty, (double)rotateTransform.GetValue(RotateTransform.AngleProperty));

                                        transformGroup_Left.Children.Add(rotateTransform);
                                        transformGroup_Left.Children.Add(scaleTransform);
                                    }
                                    obj.RenderTransform = transformGroup_Left;
                                    leftClickPoint = e.GetPosition((IInputElement)main_canvas);
                                    canvasLeftClickPoint = e.GetPosition((IInputElement)main_canvas);
                                }
                                else if (_goingScale & _goingLineWidth)
                                {
                                    // Example: outline height 50, scale 1.2, ScaleY 2 → lineWidth
                                    // + (60 - 50) / 2 = 5; dividing by ScaleY turns the outline
                                    // change into the label's own units.
                                    if (transformGroup_Left != null)
                                    {
                                        scaleTransform = (transformGroup_Left.Children[1] as System.Windows.Media.ScaleTransform);
                                        label.ctbp.lineWidth += (((double)rec.GetValue(FrameworkElement.HeightProperty) * scale) - ((double)rec.GetValue(FrameworkElement.HeightProperty))) / scaleTransform.ScaleY;
                                    }
                                    else
                                    {
                                        label.ctbp.lineWidth += ((double)rec.GetValue(FrameworkElement.HeightProperty) * scale) - ((double)rec.GetValue(FrameworkElement.HeightProperty));
                                    }
                                    label.ReSetProperty();

                                    ResetILabelDash(label, rec);
                                    // A top-edge drag also moves the element and its outline by
                                    // the full vertical movement, so the bottom side keeps its
                                    // place.
                                    if (canvasLeftClickPoint.Y >= (double)rec.GetValue(Canvas.TopProperty) - 4 && canvasLeftClickPoint.Y <= (double)rec.GetValue(Canvas.TopProperty) + 4)
                                    {
                                        obj.SetValue(Canvas.TopProperty, (double)obj.GetValue(Canvas.TopProperty) + (mouse_y_mainzoom - leftClickPoint.Y));
                                        rec.SetValue(Canvas.TopProperty, (double)rec.GetValue(Canvas.TopProperty) + (mouse_y_mainzoom - leftClickPoint.Y));
                                    }
                                    leftClickPoint = e.GetPosition((IInputElement)main_canvas);
                                    canvasLeftClickPoint = e.GetPosition((IInputElement)main_canvas);
                                }
                            }
                            else
                            {
                                // Rectangle shapes reset the stored points here, since they skip
                                // the transform code.
                                leftClickPoint = e.GetPosition((IInputElement)main_canvas);
                                canvasLeftClickPoint = e.GetPosition((IInputElement)main_canvas);
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                else if (current_cursor == MouseIcon.Size_NESW)
                {
                    // Size_NESW drag resizes from the bottom-left or top-right corner, both axes
                    // at once, with a separate ratio per axis. It also covers IDataGrid tables,
                    // whose column widths and row heights change instead of a transform. As in
                    // Size_WE, an exception from one element ends the loop for this event.
                    try
                    {
                        foreach (UIElement obj in chosedElments)
                        {
                            UserControl rec;
                            dashRectangles.TryGetValue(obj.GetHashCode(), out rec);
                            TransformGroup transformGroup_Left = (obj.RenderTransform as TransformGroup);
                            ScaleTransform scaleTransform;
                            RotateTransform rotateTransform;
                            double scaleX = 0;
                            double scaleY = 0;
                            bool _goingScale = false;
                            // 以左下边缩小
                            if (canvasLeftClickPoint.X >= (double)rec.GetValue(Canvas.LeftProperty) - 4 &&
                                canvasLeftClickPoint.X <= (double)rec.GetValue(Canvas.LeftProperty) + 4)
                            {
                                // 处理小于0时的情况
                                if ((double)rec.GetValue(FrameworkElement.WidthProperty) + (leftClickPoint.X - mouse_x_mainzoom) > 8 &&
                                    (double)rec.GetValue(FrameworkElement.HeightProperty) + (mouse_y_mainzoom - leftClickPoint.Y) > 8)
                                {
                                    // Bottom-left corner, chosen when the stored point is within 4
                                    // units of the left edge: the width grows with leftward
                                    // movement and the height with downward movement, and both
                                    // must stay above 8 for this test.
                                    _goingScale = true;
                                }
                                else
                                {
                                    // Below the floor the corner may still move if either axis
                                    // grows. Example: width 9, height 40, pointer moves right 2
                                    // and down 5 → the width would be 7, but the height grows, so
                                    // both ratios apply, including the narrowing one: width 9 ×
                                    // 7/9 = 7.
                                    if (leftClickPoint.X - mouse_x_mainzoom > 0 || mouse_y_mainzoom - leftClickPoint.Y > 0)
                                    {
                                        _goingScale = true;
                                    }
                                }
                                if (_goingScale)
                                {
                                    // 算比例
                                    scaleX = ((double)rec.GetValue(FrameworkElement.WidthProperty) + (leftClickPoint.X - mouse_x_mainzoom)) / (double)rec.GetValue(FrameworkElement.WidthProperty);
                                    // Example: width 100, height 50, pointer moves left 10 and
                                    // down 5 → scaleX 110 / 100 = 1.1, scaleY 55 / 50 = 1.1; Left
                                    // moves -10, and Top stays because the bottom edge is the one
                                    // moving.
                                    scaleY = ((double)rec.GetValue(FrameworkElement.HeightProperty) + (mouse_y_mainzoom - leftClickPoint.Y)) / (double)rec.GetValue(FrameworkElement.HeightProperty);
                                    rec.SetValue(Canvas.LeftProperty, (double)rec.GetValue(Canvas.LeftProperty) + (mouse_x_mainzoom - leftClickPoint.X));
                                    rec.SetValue(FrameworkElement.WidthProperty, (double)rec.GetValue(FrameworkElement.WidthProperty) * scaleX);
                                    rec.SetValue(FrameworkElement.HeightProperty, (double)rec.GetValue(FrameworkElement.HeightProperty) * scaleY);
                                    if (obj is System.Windows.Shapes.Rectangle)
                                    {
                                        obj.SetValue(Canvas.LeftProperty, rec.GetValue(Canvas.LeftProperty));
                                        obj.SetValue(FrameworkElement.WidthProperty, rec.GetValue(FrameworkElement.WidthProperty));
                                        obj.SetValue(FrameworkElement.HeightProperty, rec.GetValue(FrameworkElement.HeightProperty));
                                        DashRectangle r = (DashRectangle)(rec);
                                        if (r.isEllipse)
                                        {
                                            obj.SetValue(System.Windows.Shapes.Rectangle.RadiusXProperty, r.Width / 2);
                                            obj.SetValue(System.Windows.Shapes.Rectangle.RadiusYProperty, r.Height / 2);
                                        }
                                    }
                                    // 表格
                                    else if (obj is IDataGrid)
                                    {
                                        // A table spreads the change evenly across its columns and
                                        // rows: each column widens by the horizontal change
                                        // divided by cols, each row by the vertical change divided
                                        // by rows. A column or row changes only if it stays above
                                        // zero. Example: 4 columns, pointer moves left 20 → each
                                        // column + 5. initDataGrid is called with the grid after
                                        // the sizes change.
                                        IDataGrid dataGrid = (IDataGrid)obj;
                                        double new_X = leftClickPoint.X - mouse_x_mainzoom;
                                        double new_Y = mouse_y_mainzoom - leftClickPoint.Y;

                                        double new_X_2 = new_X / dataGrid.cols;
                                        double new_Y_2 = new_Y / dataGrid.rows;
                                        foreach (IUserControl.IDataGrid.ColProperty col in dataGrid.colWidths)
                                        {
                                            if (col.value + new_X_2 > 0) col.value = col.value + new_X_2;
                                        }
                                        foreach (IUserControl.IDataGrid.RowProperty row in dataGrid.rowHeights)
                                        {
                                            if (row.value + new_Y_2 > 0) row.value = row.value + new_Y_2;
                                        }
                                        initDataGrid(dataGrid);
                                    }
                                }

                            }
                            // 以右上边缩小
                            else
                            {

                                // 处理小于0时的情况
                                if ((double)rec.GetValue(FrameworkElement.WidthProperty) + (mouse_x_mainzoom - leftClickPoint.X) > 8 &&
                                    (double)rec.GetValue(FrameworkElement.HeightProperty) + (leftClickPoint.Y - mouse_y_mainzoom) > 8)
                                {
                                    // Top-right corner: the width grows with rightward movement
                                    // and the height with upward movement, with the same floor of
                                    // 8 on both axes.
                                    _goingScale = true;
                                }
                                else
                                {
                                    // Below the floor the corner still moves if either axis grows,
                                    // and then both ratios are applied.
                                    if (mouse_x_mainzoom - leftClickPoint.X > 0 || leftClickPoint.Y - mouse_y_mainzoom > 0)
                                    {
                                        _goingScale = true;
                                    }
                                }
                                if (_goingScale)
                                {
                                    // 算比例
                                    scaleX = ((double)rec.GetValue(FrameworkElement.WidthProperty) + (mouse_x_mainzoom - leftClickPoint.X)) / (double)rec.GetValue(FrameworkElement.WidthProperty);
                                    // Example: width 60, height 40, pointer moves right 6 and up 4
                                    // → scaleX 66 / 60 = 1.1, scaleY 44 / 40 = 1.1 → 66 × 44.
                                    scaleY = ((double)rec.GetValue(FrameworkElement.HeightProperty) + (leftClickPoint.Y - mouse_y_mainzoom)) / (double)rec.GetValue(FrameworkElement.HeightProperty);
                                    rec.SetValue(FrameworkElement.WidthProperty, (double)rec.GetValue(FrameworkElement.WidthProperty) * scaleX);
                                    rec.SetValue(FrameworkElement.HeightProperty, (double)rec.GetValue(FrameworkElement.HeightProperty) * scaleY);
                                    // Only Top moves for this corner, by the vertical movement;
                                    // Left stays because the right edge is the one moving.
                                    rec.SetValue(Canvas.TopProperty, (double)rec.GetValue(Canvas.TopProperty) + (mouse_y_mainzoom - leftClickPoint.Y));
                                    if (obj is System.Windows.Shapes.Rectangle)
                                    {
                                        obj.SetValue(FrameworkElement.WidthProperty, rec.GetValue(FrameworkElement.WidthProperty));
                                        obj.SetValue(FrameworkElement.HeightProperty, rec.GetValue(FrameworkElement.HeightProperty));
                                        obj.SetValue(Canvas.TopProperty, rec.GetValue(Canvas.TopProperty));
                                        DashRectangle r = (DashRectangle)(rec);
                                        if (r.isEllipse)
                                        {
                                            obj.SetValue(System.Windows.Shapes.Rectangle.RadiusXProperty, r.Width / 2);
                                            obj.SetValue(System.Windows.Shapes.Rectangle.RadiusYProperty, r.Height / 2);
                                        }
                                    }
                                    // 表格
                                    else if (obj is IDataGrid)
                                    {
                                        IDataGrid dataGrid = (IDataGrid)obj;
                                        // The signs mirror the bottom-left case: rightward
                                        // movement widens and upward movement heightens each
                                        // column and row.
                                        double new_X = mouse_x_mainzoom - leftClickPoint.X;
                                        double new_Y = leftClickPoint.Y - mouse_y_mainzoom;

                                        double new_X_2 = new_X / dataGrid.cols;
                                        double new_Y_2 = new_Y / dataGrid.rows;
                                        foreach (IUserControl.IDataGrid.ColProperty col in dataGrid.colWidths)
                                        {
                                            if (col.value + new_X_2 > 0) col.value = col.value + new_X_2;
                                        }
                                        foreach (IUserControl.IDataGrid.RowProperty row in dataGrid.rowHeights)
                                        {
                                            if (row.value + new_Y_2 > 0) row.value = row.value + new_Y_2;
                                        }
                                        // The table's Top is the outline's, which already moved on
                                        // this event.
                                        obj.SetValue(Canvas.TopProperty, rec.GetValue(Canvas.TopProperty));
                                        initDataGrid(dataGrid);

                                    }
                                }
                            }
                            // Rectangle shapes and tables are already resized above, so only other
                            // elements get a ScaleTransform. They move by half the movement on
                            // both axes because the scale is centred.
                            if (!(obj is System.Windows.Shapes.Rectangle) && !(obj is EvreLor.IUserControl.IDataGrid))
                            {
                                if (_goingScale)
                                {
                                    if (transformGroup_Left != null)
                                    {
                                        scaleTransform = (transformGroup_Left.Children[1] as ScaleTransform);
                                        rotateTransform = (transformGroup_Left.Children[0] as RotateTransform);
                                        obj.SetValue(Canvas.LeftProperty, (double)obj.GetValue(Canvas.LeftProperty) + (mouse_x_mainzoom - leftClickPoint.X) / 2);
                                        obj.SetValue(Canvas.TopProperty, (double)obj.GetValue(Canvas.TopProperty) + (mouse_y_mainzoom - leftClickPoint.Y) / 2);
                                        // ScaleX and ScaleY are multiplied independently; in the
                                        // 100 × 50 example both go from 1 to 1.1.
                                        scaleTransform.SetValue(ScaleTransform.ScaleXProperty, (double)scaleTransform.GetValue(ScaleTransform.ScaleXProperty) * scaleX);
                                        scaleTransform.SetValue(ScaleTransform.ScaleYProperty, (double)scaleTransform.GetValue(ScaleTransform.ScaleYProperty) * scaleY);
                                        scaleTransform.CenterX = (obj.RenderSize.Width) / 2;
                                        scaleTransform.CenterY = (obj.RenderSize.Height) / 2;
                                    }
                                    else
                                    {
                                        transformGroup_Left = new TransformGroup();
                                        scaleTransform = new ScaleTransform();
                                        rotateTransform = new RotateTransform();

                                        scaleTransform.SetValue(ScaleTransform.ScaleXProperty, (double)scaleTransform.GetValue(ScaleTransform.ScaleXProperty) * scaleX);
                                        scaleTransform.SetValue(ScaleTransform.ScaleYProperty, (double)scaleTransform.GetValue(ScaleTransform.ScaleYProperty) * scaleY);

                                        rotateTransform.SetValue(RotateTransform.AngleProperty, (double)rotateTransform.GetValue(RotateTransform.AngleProperty));

                                        transformGroup_Left.Children.Add(rotateTransform);
                                        transformGroup_Left.Children.Add(scaleTransform);
                                    }
                                    obj.RenderTransform = transformGroup_Left;
                                    leftClickPoint = e.GetPosition((IInputElement)main_canvas);
                                    canvasLeftClickPoint = e.GetPosition((IInputElement)main_canvas);
                                }
                            }
                            else
                            {
                                // Rectangle shapes and tables reset the stored points here, since
                                // they skip the transform code.
                                leftClickPoint = e.GetPosition((IInputElement)main_canvas);
                                canvasLeftClickPoint = e.GetPosition((IInputElement)main_canvas);
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                else if (current_cursor == MouseIcon.Size_NWSE)
                {
                    // Size_NWSE drag resizes from the top-left or bottom-right corner. The outline
                    // is cast to DashRectangle and its Type picks the behaviour: 0 lets either
                    // corner move freely on both axes, while 1 changes width and height by the
                    // same step, matching the hover code, which offers Type 1 only the
                    // bottom-right handle.
                    try
                    {
                        foreach (UIElement obj in chosedElments)
                        {
                            UserControl rec;
                            dashRectangles.TryGetValue(obj.GetHashCode(), out rec);
                            DashRectangle r = (DashRectangle)rec;
                            TransformGroup transformGroup_Left = (obj.RenderTransform as TransformGroup);
                            ScaleTransform scaleTransform;
                            RotateTransform rotateTransform;
                            double scaleX = 0;
                            double scaleY = 0;
                            bool _goingScale = false;
                            // 以左上边缩小
                            if (r.Type == 0)
                            {
                                // This is the top-left corner when the stored point is within 4
                                // units of the outline's left edge; any other position is treated
                                // as the bottom-right corner.
                                if (canvasLeftClickPoint.X >= (double)rec.GetValue(Canvas.LeftProperty) - 4 &&
                                     canvasLeftClickPoint.X <= (double)rec.GetValue(Canvas.LeftProperty) + 4)
                                {
                                    // 处理小于0时的情况
                                    if ((double)rec.GetValue(FrameworkElement.WidthProperty) + (leftClickPoint.X - mouse_x_mainzoom) > 8 &&
                                        (double)rec.GetValue(FrameworkElement.HeightProperty) + (leftClickPoint.Y - mouse_y_mainzoom) > 8)
                                    {
                                        _goingScale = true;
                                    }
                                    else
                                    {
                                        // Below the floor of 8 the corner still moves if either
                                        // axis grows, that is, the pointer moved left or up.
                                        if (leftClickPoint.X - mouse_x_mainzoom > 0 || leftClickPoint.Y - mouse_y_mainzoom > 0)
                                        {
                                            _goingScale = true;
                                        }
                                    }
                                    if (_goingScale)
                                    {
                                        // 算比例
                                        scaleX = ((double)rec.GetValue(FrameworkElement.WidthProperty) + (leftClickPoint.X - mouse_x_mainzoom)) / (double)rec.GetValue(FrameworkElement.WidthProperty);
                                        // Example: width 80, height 60, pointer moves left 8 and
                                        // up 6 → scaleX 88 / 80 = 1.1, scaleY 66 / 60 = 1.1.
                                        scaleY = ((double)rec.GetValue(FrameworkElement.HeightProperty) + (leftClickPoint.Y - mouse_y_mainzoom)) / (double)rec.GetValue(FrameworkElement.HeightProperty);
                                        // Left and Top both follow the pointer because the
                                        // top-left corner moves; multiplying by the ratios equals
                                        // adding the leftward and upward movement.
                                        rec.SetValue(Canvas.LeftProperty, (double)rec.GetValue(Canvas.LeftProperty) + (mouse_x_mainzoom - leftClickPoint.X));
                                        rec.SetValue(FrameworkElement.WidthProperty, (double)rec.GetValue(FrameworkElement.WidthProperty) * scaleX);
                                        rec.SetValue(Canvas.TopProperty, (double)rec.GetValue(Canvas.TopProperty) + (mouse_y_mainzoom - leftClickPoint.Y));
                                        rec.SetValue(FrameworkElement.HeightProperty, (double)rec.GetValue(FrameworkElement.HeightProperty) * scaleY);
                                        if (obj is System.Windows.Shapes.Rectangle)
                                        {
                                            obj.SetValue(Canvas.LeftProperty, rec.GetValue(Canvas.LeftProperty));
                                            obj.SetValue(FrameworkElement.WidthProperty, rec.GetValue(FrameworkElement.WidthProperty));
                                            obj.SetValue(Canvas.TopProperty, rec.GetValue(Canvas.TopProperty));
                                            obj.SetValue(FrameworkElement.HeightProperty, rec.GetValue(FrameworkElement.HeightProperty));
                                            DashRectangle re = (DashRectangle)(rec);
                                            if (re.isEllipse)
                                            {
                                                obj.SetValue(System.Windows.Shapes.Rectangle.RadiusXProperty, re.Width / 2);
                                                obj.SetValue(System.Windows.Shapes.Rectangle.RadiusYProperty, re.Height / 2);
                                            }
                                        }
                                    }
                                }
                                // 以右下边缩小
                                else
                                {
                                    // 处理小于0时的情况
                                    if ((double)rec.GetValue(FrameworkElement.WidthProperty) + (mouse_x_mainzoom - leftClickPoint.X) > 8 &&
                                        (double)rec.GetValue(FrameworkElement.HeightProperty) + (mouse_y_mainzoom - leftClickPoint.Y) > 8)
                                    {
                                        // Bottom-right corner: the width grows with rightward
                                        // movement and the height with downward movement, and Left
                                        // and Top stay.
                                        _goingScale = true;
                                    }
                                    else
                                    {
                                        if (mouse_x_mainzoom - leftClickPoint.X > 0 || mouse_y_mainzoom - leftClickPoint.Y > 0)
                                        {
                                            _goingScale = true;
                                        }
                                    }
                                    if (_goingScale)
                                    {
                                        // 算比例
                                        scaleX = ((double)rec.GetValue(FrameworkElement.WidthProperty) + (mouse_x_mainzoom - leftClickPoint.X)) / (double)rec.GetValue(FrameworkElement.WidthProperty);
                                        // Example: width 40, height 30, pointer moves right 4 and
                                        // down 3 → both ratios 1.1 → 44 × 33.
                                        scaleY = ((double)rec.GetValue(FrameworkElement.HeightProperty) + (mouse_y_mainzoom - leftClickPoint.Y)) / (double)rec.GetValue(FrameworkElement.HeightProperty);
                                        rec.SetValue(FrameworkElement.WidthProperty, (double)rec.GetValue(FrameworkElement.WidthProperty) * scaleX);
                                        rec.SetValue(FrameworkElement.HeightProperty, (double)rec.GetValue(FrameworkElement.HeightProperty) * scaleY);
                                        if (obj is System.Windows.Shapes.Rectangle)
                                        {
                                            obj.SetValue(FrameworkElement.WidthProperty, rec.GetValue(FrameworkElement.WidthProperty));
                                            obj.SetValue(FrameworkElement.HeightProperty, rec.GetValue(FrameworkElement.HeightProperty));
                                            DashRectangle re = (DashRectangle)(rec);
                                            if (re.isEllipse)
                                            {
                                                obj.SetValue(System.Windows.Shapes.Rectangle.RadiusXProperty, re.Width / 2);
                                                obj.SetValue(System.Windows.Shapes.Rectangle.RadiusYProperty, re.Height / 2);
                                            }
                                        }
                                    }
                                }

                                // Non-Rectangle elements are scaled through the transform group.
                                // Unlike the other corner modes, the group is attached and the
                                // stored points reset after the Type branches, at the end of the
                                // loop body.
                                if (!(obj is System.Windows.Shapes.Rectangle))
                                {
                                    if (_goingScale)
                                    {
                                        if (transformGroup_Left != null)
                                        {
                                            scaleTransform = (transformGroup_Left.Children[1] as ScaleTransform);
                                            rotateTransform = (transformGroup_Left.Children[0] as RotateTransform);
                                            // Both Left and Top move by half the movement,
                                            // offsetting the centred scale on each axis.
                                            obj.SetValue(Canvas.LeftProperty, (double)obj.GetValue(Canvas.LeftProperty) + (mouse_x_mainzoom - leftClickPoint.X) / 2);
                                            obj.SetValue(Canvas.TopProperty, (double)obj.GetValue(Canvas.TopProperty) + (mouse_y_mainzoom - leftClickPoint.Y) / 2);
                                            scaleTransform.SetValue(ScaleTransform.ScaleXProperty, (double)scaleTransform.GetValue(ScaleTransform.ScaleXProperty) * scaleX);
                                            scaleTransform.SetValue(ScaleTransform.ScaleYProperty, (double)scaleTransform.GetValue(ScaleTransform.ScaleYProperty) * scaleY);
                                            scaleTransform.CenterX = (obj.RenderSize.Width) / 2;
                                            scaleTransform.CenterY = (obj.RenderSize.Height) / 2;
                                        }
                                        else
                                        {
                                            transformGroup_Left = new TransformGroup();
                                            scaleTransform = new ScaleTransform();
                                            rotateTransform = new RotateTransform();

                                            scaleTransform.SetValue(ScaleTransform.ScaleXProperty, (double)scaleTransform.GetValue(ScaleTransform.ScaleXProperty) * scaleX);
                                            scaleTransform.SetValue(ScaleTransform.ScaleYProperty, (double)scaleTransform.GetValue(ScaleTransform.ScaleYProperty) * scaleY);

                                            rotateTransform.SetValue(RotateTransform.AngleProperty, (double)rotateTransform.GetValue(RotateTransform.AngleProperty));

                                            transformGroup_Left.Children.Add(rotateTransform);
                                            transformGroup_Left.Children.Add(scaleTransform);
                                        }
                                    }
                                }
                                else
                                {
                                    leftClickPoint = e.GetPosition((IInputElement)main_canvas);
                                    canvasLeftClickPoint = e.GetPosition((IInputElement)main_canvas);
                                }
                            }
                            else if (r.Type == 1)
                            {
                                // Type 1 takes a single step by the same rule as the QR_Code drag,
                                // so width and height change by the same amount. Example: change_x
                                // 5, change_y 8 → step 5; change_x 5, change_y -8 → step 0. No
                                // 8-unit floor applies in this branch.
                                double change_x = mouse_x_mainzoom - leftClickPoint.X;
                                double change_y = mouse_y_mainzoom - leftClickPoint.Y;
                                double step = 0;
                                if (change_x > 0 && change_y > 0 || change_x < 0 && change_y < 0)
                                {
                                    step = Math.Abs(change_x) <= Math.Abs(change_y) ? change_x : change_y;
                                }
                                // Each axis gets its own ratio for the same step. Example: a 50 ×
                                // 50 outline with step 5 becomes 55 × 55 (both ratios 1.1), and a
                                // 100 × 50 one becomes 105 × 55 (1.05 and 1.1).
                                scaleX = ((double)rec.GetValue(FrameworkElement.WidthProperty) + step) / (double)rec.GetValue(FrameworkElement.WidthProperty);
                                scaleY = ((double)rec.GetValue(FrameworkElement.HeightProperty) + step) / (double)rec.GetValue(FrameworkElement.HeightProperty);
                                rec.SetValue(FrameworkElement.WidthProperty, (double)rec.GetValue(FrameworkElement.WidthProperty) * scaleX);
                                rec.SetValue(FrameworkElement.HeightProperty, (double)rec.GetValue(FrameworkElement.HeightProperty) * scaleY);
                                // This branch has no Rectangle check, so the ScaleTransform goes
                                // on every selected element; Left and Top move by half the step to
                                // offset the centred scale.
                                if (transformGroup_Left != null)
                                {
                                    scaleTransform = (transformGroup_Left.Children[1] as ScaleTransform);
                                    rotateTransform = (transformGroup_Left.Children[0] as RotateTransform);
                                    obj.SetValue(Canvas.LeftProperty, (double)obj.GetValue(Canvas.LeftProperty) + step / 2);
                                    obj.SetValue(Canvas.TopProperty, (double)obj.GetValue(Canvas.TopProperty) + step / 2);
                                    scaleTransform.SetValue(ScaleTransform.ScaleXProperty, (double)scaleTransform.GetValue(ScaleTransform.ScaleXProperty) * scaleX);
                                    scaleTransform.SetValue(ScaleTransform.ScaleYProperty, (double)scaleTransform.GetValue(ScaleTransform.ScaleYProperty) * scaleY);
                                    scaleTransform.CenterX = (obj.RenderSize.Width) / 2;
                                    scaleTransform.CenterY = (obj.RenderSize.Height) / 2;
                                }
                                else
                                {
                                    transformGroup_Left = new TransformGroup();
                                    scaleTransform = new ScaleTransform();
                                    rotateTransform = new RotateTransform();

                                    scaleTransform.SetValue(ScaleTransform.ScaleXProperty, (double)scaleTransform.GetValue(ScaleTransform.ScaleXProperty) * scaleX);
                                    scaleTransform.SetValue(ScaleTransform.ScaleYProperty, (double)scaleTransform.GetValue(ScaleTransform.ScaleYProperty) * scaleY);

                                    rotateTransform.SetValue(RotateTransform.AngleProperty, (double)rotateTransform.GetValue(RotateTransform.AngleProperty));

                                    transformGroup_Left.Children.Add(rotateTransform);
                                    transformGroup_Left.Children.Add(scaleTransform);
                                }
                            }
                            // Reached for both Types: the element gets whichever group this pass
                            // holds, and both stored points are reset once per element.
                            obj.RenderTransform = transformGroup_Left;
                            leftClickPoint = e.GetPosition((IInputElement)main_canvas);
                            canvasLeftClickPoint = e.GetPosition((IInputElement)main_canvas);
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                else if (current_cursor == MouseIcon.Default_Mouse)
                {
                    // Default_Mouse drag draws the selection rectangle choseRec; nothing happens
                    // while the editing area's context menu is open.
                    if (edit_zoom.ContextMenu.IsOpen) return;
                    choseRec.Visibility = System.Windows.Visibility.Visible;
                    Point p = e.GetPosition((IInputElement)main_canvas);
                    // Direction is judged against canvasLeftClickPoint, which this branch never
                    // updates, so it acts as the fixed anchor. To the right of it the width grows
                    // by the movement and Left stays; to the left, the width changes by the
                    // opposite of the movement and Left follows the pointer, so the right edge
                    // stays on the anchor.
                    if (p.X > canvasLeftClickPoint.X)//往右拉增大 往左拉减少
                    {
                        // Keeps the width positive: the movement is applied only if the width
                        // exceeds the leftward distance. Example: width 5, pointer moves left 8 →
                        // 5 > 8 fails, so the width is unchanged.
                        if (choseRec.Width > leftClickPoint.X - mouse_x_mainzoom)
                            choseRec.Width += mouse_x_mainzoom - leftClickPoint.X;
                    }
                    else//往左拉动
                    {
                        // Example: anchor x 100, choseRec Left 100, width 0, pointer moves to 90 →
                        // movement -10, and 0 + 10 = 10 > 0, so the width becomes 10 and Left
                        // becomes 90.
                        if (choseRec.Width - (mouse_x_mainzoom - leftClickPoint.X) > 0)
                        {
                            choseRec.Width -= mouse_x_mainzoom - leftClickPoint.X;
                            choseRec.SetValue(Canvas.LeftProperty, (double)choseRec.GetValue(Canvas.LeftProperty) + (mouse_x_mainzoom - leftClickPoint.X));
                        }

                    }

                    // The vertical axis follows the same rules: below the anchor the height grows
                    // with Top fixed, and above it Top follows the pointer and the bottom edge
                    // stays on the anchor.
                    if (p.Y > canvasLeftClickPoint.Y)
                    {
                        if (choseRec.Height > leftClickPoint.Y - mouse_y_mainzoom)
                            choseRec.Height += mouse_y_mainzoom - leftClickPoint.Y;
                    }
                    else
                    {
                        if (choseRec.Height - (mouse_y_mainzoom - leftClickPoint.Y) > 0)
                        {
                            choseRec.Height -= mouse_y_mainzoom - leftClickPoint.Y;
                            choseRec.SetValue(Canvas.TopProperty, (double)choseRec.GetValue(Canvas.TopProperty) + (mouse_y_mainzoom - leftClickPoint.Y));
                        }

                    }
                    // Only leftClickPoint moves, because canvasLeftClickPoint has to keep the
                    // anchor for the direction tests above.
                    leftClickPoint = e.GetPosition((IInputElement)main_canvas);
                }
            }
            else //没点击
            {
                // With no button pressed, the hover test runs unless current_cursor is one of the
                // nine listed modes; while one of those is active, the current mode is kept and no
                // handle is checked.
                if (current_cursor != MouseIcon.Font_Mouse && current_cursor != MouseIcon.Codabar &&
                    current_cursor != MouseIcon.QR_Code && current_cursor != MouseIcon.Picture &&
                    current_cursor != MouseIcon.line_oblique && current_cursor != MouseIcon.line_straight &&
                    current_cursor != MouseIcon.Rectangle && current_cursor != MouseIcon.Eclipse && current_cursor != MouseIcon.Excel)
                {
                    Point nowPoint = e.GetPosition((IInputElement)main_canvas);
                    // The selection's outlines are gathered into a HashSet, so an outline paired
                    // with several elements is tested once.
                    HashSet<UserControl> nowList = new HashSet<UserControl>();
                    foreach (UIElement obj in chosedElments)
                    {
                        UserControl rec;
                        dashRectangles.TryGetValue(obj.GetHashCode(), out rec);
                        nowList.Add(rec);
                    }
                    // Each outline writes current_cursor and the cursor on every pass, so with
                    // several outlines selected, the one visited last in the set's enumeration
                    // decides the result.
                    foreach (UserControl r in nowList)
                    {
                        if (r is DashRectangle)
                        {
                            DashRectangle re = (DashRectangle)r;
                            // Eight handle points are built from the outline's Left, Top, Width
                            // and Height: four corners and the middle of each side. Example: Left
                            // 10, Top 20, Width 100, Height 40 → left_top (10, 20), right_bot
                            // (110, 60), middle_top (60, 20), right_mid (110, 40).
                            double left = (double)re.GetValue(Canvas.LeftProperty);
                            double top = (double)re.GetValue(Canvas.TopProperty);
                            Point left_top = new Point(left, top);
                            Point left_bot = new Point(left, top + (double)re.GetValue(FrameworkElement.HeightProperty));
                            Point middle_top = new Point(left + (double)re.GetValue(FrameworkElement.WidthProperty) / 2, top);
                            Point middle_bot = new Point(left + (double)re.GetValue(FrameworkElement.WidthProperty) / 2, top + (double)re.GetValue(FrameworkElement.HeightProperty));
                            Point left_mid = new Point(left, top + (double)re.GetValue(FrameworkElement.HeightProperty) / 2);
                            Point right_mid = new Point(left + (double)re.GetValue(FrameworkElement.WidthProperty), top + (double)re.GetValue(FrameworkElement.HeightProperty) / 2);
                            Point right_top = new Point(left + (double)re.GetValue(FrameworkElement.WidthProperty), top);
                            Point right_bot = new Point(left + (double)re.GetValue(FrameworkElement.WidthProperty), top + (double)re.GetValue(FrameworkElement.HeightProperty));
                            // Type 0 offers all eight handles, checked in this order: top-left or
                            // bottom-right gives Size_NWSE, bottom-left or top-right gives
                            // Size_NESW, top or bottom middle gives Size_NS, left or right middle
                            // gives Size_WE, and anything else gives Default_Mouse. isInCircle
                            // gets 4.0 here, the same width as the ±4 edge tests the drag branches
                            // use to tell which side is held.
                            if (re.Type == 0)
                            {
                                if (isInCircle(nowPoint, left_top, 4.0) || isInCircle(nowPoint, right_bot, 4.0))
                                {
                                    // cursors is indexed by the MouseIcon value, so its entries
                                    // must stay in the enum's order.
                                    edit_zoom.Cursor = cursors[(int)MouseIcon.Size_NWSE];
                                    current_cursor = MouseIcon.Size_NWSE;
                                }
                                else if (isInCircle(nowPoint, left_bot, 4.0) || isInCircle(nowPoint, right_top, 4.0))
                                {
                                    edit_zoom.Cursor = cursors[(int)MouseIcon.Size_NESW];
                                    current_cursor = MouseIcon.Size_NESW;
                                }
                                else if (isInCircle(nowPoint, middle_top, 4.0) || isInCircle(nowPoint, middle_bot, 4.0))
                                {
                                    edit_zoom.Cursor = cursors[(int)MouseIcon.Size_NS];
                                    current_cursor = MouseIcon.Size_NS;
                                }
                                else if (isInCircle(nowPoint, left_mid, 4.0) || isInCircle(nowPoint, right_mid, 4.0))
                                {
                                    edit_zoom.Cursor = cursors[(int)MouseIcon.Size_WE];
                                    current_cursor = MouseIcon.Size_WE;
                                }
                                else
                                {
                                    edit_zoom.Cursor = cursors[(int)MouseIcon.Default_Mouse];
                                    current_cursor = MouseIcon.Default_Mouse;
                                }
                            }
                            else if (re.Type == 1)
                            {
                                // Type 1 offers only the bottom-right handle, which pairs with the
                                // equal-step resize in the Size_NWSE drag.
                                if (isInCircle(nowPoint, right_bot, 4.0))
                                {
                                    edit_zoom.Cursor = cursors[(int)MouseIcon.Size_NWSE];
                                    current_cursor = MouseIcon.Size_NWSE;
                                }
                                else
                                {
                                    edit_zoom.Cursor = cursors[(int)MouseIcon.Default_Mouse];
                                    current_cursor = MouseIcon.Default_Mouse;
                                }
                            }
                        }
                        else if (r is DashLine)
                        {
                            // A DashLine's handles are its two end points in canvas space: the
                            // outline's Left/Top plus X1/Y1 and plus X2/Y2. Example: Left 50, Top
                            // 20, X1 0, Y1 0, X2 100, Y2 0 → p1 (50, 20), p2 (150, 20).
                            DashLine re = (DashLine)r;
                            double left = (double)re.GetValue(Canvas.LeftProperty);
                            double top = (double)re.GetValue(Canvas.TopProperty);
                            Point p1 = new Point(left + re.X1, top + re.Y1);
                            Point p2 = new Point(left + re.X2, top + re.Y2);

                            if (isInCircle(nowPoint, p1, 4.0))
                            {
                                // The Size_All cursor image is shown, but the stored mode is
                                // LineLeft_Size_All, so a drag edits the start point rather than
                                // moving the whole line; the end-point case below works the same
                                // way with LineRight_Size_All.
                                edit_zoom.Cursor = cursors[(int)MouseIcon.Size_All];
                                current_cursor = MouseIcon.LineLeft_Size_All;
                            }
                            else if (isInCircle(nowPoint, p2, 4.0))
                            {
                                edit_zoom.Cursor = cursors[(int)MouseIcon.Size_All];
                                current_cursor = MouseIcon.LineRight_Size_All;
                            }
                            else
                            {
                                edit_zoom.Cursor = cursors[(int)MouseIcon.Default_Mouse];
                                current_cursor = MouseIcon.Default_Mouse;
                            }

                        }
                        else if (r is ExcelRectangle)
                        {
                            // An ExcelRectangle offers only its top-right corner, tested with a
                            // wider 8.0 argument, and maps it to Size_NESW. In that drag, a stored
                            // point outside the 4-unit band around the left edge takes the
                            // top-right branch, which resizes tables.
                            ExcelRectangle r2 = (ExcelRectangle)r;
                            double left = (double)r2.GetValue(Canvas.LeftProperty);
                            double top = (double)r2.GetValue(Canvas.TopProperty);
                            Point p1 = new Point(left + (double)r2.GetValue(FrameworkElement.WidthProperty), top);

                            if (isInCircle(nowPoint, p1, 8.0))
                            {
                                edit_zoom.Cursor = cursors[(int)MouseIcon.Size_NESW];
                                current_cursor = MouseIcon.Size_NESW;
                            }
                            else
                            {
                                edit_zoom.Cursor = cursors[(int)MouseIcon.Default_Mouse];
                                current_cursor = MouseIcon.Default_Mouse;
                            }
                        }
                    }
                }
            }
            #endregion

        }


    }
}
