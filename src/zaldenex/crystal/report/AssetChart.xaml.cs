/*
 * Draws a daily balance curve on a canvas from points made of a yyyyMMdd date number and an
 * amount. Callers Reset, Add each point, then Refresh. Refresh, also run by the size-change
 * handler, finds the data bounds, pads the y range, and rebuilds the canvas in a fixed order:
 * InitCanvas clears it and sets DrawRect, then come the axes, the x and y ticks with grid lines
 * and labels, and finally the line. Dates stay as raw yyyyMMdd numbers in m_datas and become
 * seconds from a local 1970 base only when bounds and screen points are worked out. The y labels
 * show amounts in units of ten thousand.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Windows.Media.Animation;

using System.Globalization;

namespace zaldenex.crystal.report
{
	/// <summary>
	/// AssetChart.xaml 的交互逻辑
	/// </summary>
	public partial class AssetChart : UserControl
	{
        #region 逻辑属性
        /// <summary>
        /// 数据点集合
        /// </summary>
        PointCollection m_datas = new PointCollection();
        /// <summary>
        /// x轴所有坐标集合
        /// </summary>
        List<Double> m_xAxis = new List<Double>();
        /// <summary>
        /// x轴的坐标值集合
        /// </summary>
        List<String> m_xLabels = new List<String>();
        /// <summary>
        /// y轴所有坐标集合
        /// </summary>
        List<Double> m_yAxis = new List<Double>();
        /// <summary>
        /// y轴的坐标值集合
        /// </summary>
        List<String> m_yLabels = new List<String>();
        /// <summary>
        /// 曲线图实际绘制区域
        /// </summary>
        Rect DrawRect;
        /// <summary>
        /// x轴最大值
        /// </summary>
        private Double MaxX
        {
            get;
            set;
        }
        /// <summary>
        /// x轴最小值
        /// </summary>
        private Double MinX
        {
            get;
            set;
        }
        /// <summary>
        /// y轴最大值
        /// </summary>
        private Double MaxY
        {
            get;
            set;
        }
        /// <summary>
        /// y轴最小值
        /// </summary>
        private Double MinY
        {
            get;
            set;
        }
        #endregion

        #region 显示属性
        /// <summary>
        /// x轴和y轴的最小内边距，表示实际绘制区域离控件之间的距离
        /// </summary>
        public Double MarginTop = 50;
        /// <summary>
        /// Margins are in device-independent pixels. InitCanvas subtracts left plus right and top
        /// plus bottom from the canvas size to get the plot area DrawRect.
        /// </summary>
        public Double MarginButtom = 40;
        public Double MarginLeft = 100;
        public Double MarginRight = 40;
        /// <summary>
        /// x轴划分的刻度数
        /// </summary>
        public int XAxisCount = 6;
        /// <summary>
        /// y轴划分的刻度数
        /// </summary>
        public int YAxisCount = 5;
        #endregion

        public AssetChart()
		{
			this.InitializeComponent();
		}

        /// <summary>
        /// Only the points are cleared. The canvas keeps its last drawing until the next Refresh.
        /// </summary>
        public void Reset()
        {
            m_datas.Clear();
        }
        
        /// <summary>
        /// The date must be a yyyyMMdd number, because ConvertX parses it with that pattern. It is
        /// stored unconverted.
        /// </summary>
        public void Add(long date,double val)
        {
            m_datas.Add(new Point(date, val));
        }
        /// <summary>
        /// Divides by 10000 to match the unit caption drawn by InitCanvas, e.g. 1234567 becomes
        /// 123.46.
        /// </summary>
        string GetYLabel(Double y)
        {
            return string.Format("{0:N2}", y/10000);
        }
        /// <summary>
        /// Inverse of ConvertX: it adds x seconds to the same local 1970 base and prints the result
        /// as yyyy-MM-dd.
        /// </summary>
        string GetXLabel(Double x)
        {
            DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            DateTime dt = dtStart.AddSeconds(x);
            return dt.ToString("yyyy-MM-dd");
        }

        double ConvertX(double x)
        {
            // A whole yyyyMMdd value prints as plain digits with no decimals or exponent, so
            // ParseExact accepts it. A number that is not a valid date in that pattern throws
            // FormatException.
            DateTime dt = DateTime.ParseExact(x.ToString(), "yyyyMMdd", CultureInfo.CurrentCulture);
            DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            // The cast to long truncates the result to whole seconds since the base.
            return (long)(dt - dtStart).TotalSeconds;
        }

        /// <summary>
        /// 控件尺寸改变
        /// </summary>
        private void LiveChar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The layout depends on ActualWidth and ActualHeight, so any resize rebuilds the whole
            // drawing.
            this.Refresh();
        }

        public void Refresh()
        {
            // With no points there is nothing to draw, and the canvas is left as it is.
            if (m_datas.Count == 0)
            {
                return;
            }
            // Seeding each bound with its opposite extreme lets the first point set all four
            // bounds.
            MinX = Double.MaxValue;
            MaxX = Double.MinValue;
            MinY = Double.MaxValue;
            MaxY = Double.MinValue;
            foreach (Point item in m_datas)
            {
                // The x bounds are kept in converted seconds, the same space that GetRealPoint
                // maps from.
                var x = ConvertX(item.X);
                if (x > MaxX)
                {
                    MaxX = x;
                }
                if (x < MinX)
                {
                    MinX = x;
                }
                if (item.Y > MaxY)
                {
                    MaxY = item.Y;
                }
                if (item.Y < MinY)
                {
                    MinY = item.Y;
                }
            }
            // Pads the range by 10% of its span on both sides so the curve stays off the top and
            // bottom edges. For example, amounts from 100000 to 200000 give a y range of 90000 to
            // 210000. When every amount is equal, the span and padding are zero, and MinY stays
            // equal to MaxY.
            double yPadding = (MaxY - MinY) * 0.1;
            MinY -= yPadding;
            MaxY += yPadding;
            //上面对y轴的取值范围进行了调整，使绘制的坐标轴更合理

            if (Math.Abs(MaxX) < 0.000001 || Math.Abs(MaxY) < 0.000001)
            {   //如果x轴或y轴的最大值为0，则不绘制
                // Returning here skips InitCanvas, so the previous drawing stays on the canvas.
                return;
            }
            
            // InitCanvas must run first because it clears the canvas and sets DrawRect, which
            // every later step reads. The line is drawn last so it sits above the grid.
            InitCanvas();       //初始化画布
            DrawAxis();         //绘制坐标轴
            DrawXAxisScale();   //绘制x刻度及说明，以及表格
            DrawYAxisScale();   //绘制y刻度及说明，以及表格
            DrawPolyLine();     //绘制图形

        }
        #region 绘制坐标轴的函数
        /// <summary>
        /// 初始化画布
        /// </summary>
        void InitCanvas()
        {
            this.MainCanvas.Children.Clear();
            // Scrollbar sizes are subtracted from the actual size. Math.Max keeps DrawRect from
            // getting a negative width or height on a small control.
            double w = this.MainCanvas.ActualWidth - System.Windows.SystemParameters.VerticalScrollBarWidth;
            double h = this.MainCanvas.ActualHeight - System.Windows.SystemParameters.HorizontalScrollBarHeight;
            DrawRect = new Rect(MarginLeft, MarginTop, Math.Max(0, w - (MarginLeft + MarginRight)), Math.Max(0, h - (MarginTop + MarginButtom)));

            TextBlock label = new TextBlock() {
                Text = "（万元）",
                Foreground = Brushes.Black,
                Background = new SolidColorBrush(Colors.Transparent),
                FontSize = 13,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                TextAlignment = System.Windows.TextAlignment.Right,
                VerticalAlignment = System.Windows.VerticalAlignment.Top
            };
            this.MainCanvas.Children.Add(label);
            Canvas.SetTop(label, 10);
            // This uses the same right offset as the y labels, so the unit caption lines up above
            // them in the left margin.
            Canvas.SetRight(label, DrawRect.Width + MarginRight + 30);
        }
        /// <summary>
        /// 绘制x和y坐标轴
        /// </summary>
        void DrawAxis()
        {
            //绘制x轴
            AddXLine(DrawRect.Bottom, DrawRect.X, DrawRect.Right, new SolidColorBrush(Colors.Black), 2);
            //绘制y轴
            AddYLine(DrawRect.X, DrawRect.Y, DrawRect.Bottom, new SolidColorBrush(Colors.Black), 2);

        }
        /// <summary>
        /// 按间隔生成y轴坐标轴上的刻度（分成YAxisCount份）
        /// </summary>
        void DrawYAxisScale()
        {
            // A flat y range gets no ticks or labels. GetRealPoint then draws the points at
            // mid-height.
            if (MinY >= MaxY)
            {
                return;
            }
            // With YAxisCount 5 the loop draws six ticks, from MinY to MaxY. The 0.01 slack keeps
            // the last tick even when the repeated addition rounds just past MaxY.
            double dis = (MaxY - MinY) / YAxisCount;
            double yValue = MinY;
            while (yValue <= MaxY + 0.01)
            {
                // Canvas y grows downward, so the scaled value is subtracted from Bottom. For
                // example, with MinY 90000, MaxY 210000 and height 300, the value 150000 lands at
                // Bottom minus 150.
                double pos_y = DrawRect.Bottom - (yValue - MinY) * DrawRect.Height / (MaxY - MinY);
                AddXLine(pos_y, DrawRect.X - 5, DrawRect.X, Brushes.Red);
                //绘制表格线
                if (yValue != MinY)
                {
                    // The bottom tick gets no grid line because the x axis already runs there.
                    AddXLine(pos_y, DrawRect.X, DrawRect.Right, new SolidColorBrush(Color.FromRgb(238, 204, 204)), 0.5);
                }
                //绘制文本
                string label = GetYLabel(yValue);
                TextBlock lb = new TextBlock() { 
                    Text = label,
                    Foreground = Brushes.Black,
                    FontSize = 13,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                    TextAlignment = System.Windows.TextAlignment.Right
                };
                this.MainCanvas.Children.Add(lb);
                Canvas.SetTop(lb, pos_y - 10);
                Canvas.SetRight(lb, DrawRect.Width + MarginRight + 30);
                yValue += dis;
            }
        }
        /// <summary>
        /// 按顺序生成x坐标轴上的刻度（分成XAxisCount份）
        /// </summary>
        void DrawXAxisScale()
        {
            // Data covering a single date, where MinX equals MaxX, gets no x ticks.
            if (MinX >= MaxX)
            {
                return;
            }
            // With XAxisCount 6 the loop draws seven ticks, each labelled with a date by
            // GetXLabel.
            double dis = (MaxX - MinX) / XAxisCount;
            double xValue = MinX;
            while (xValue <= MaxX + 0.01)
            {
                double pos_x = DrawRect.X + (xValue - MinX) * DrawRect.Width / (MaxX - MinX);
                AddYLine(pos_x, DrawRect.Bottom, DrawRect.Bottom + 4, Brushes.Red);
                // No grid line is drawn at MinX because the y axis already runs there.
                if (xValue != MinX)
                {
                    AddYLine(pos_x, DrawRect.Y, DrawRect.Bottom, new SolidColorBrush(Color.FromRgb(238, 204, 204)), 0.5);
                }
                //绘制文本
                string label = GetXLabel(xValue);
                TextBlock lb = new TextBlock()
                {
                    Text = label,
                    Foreground = Brushes.Black,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    TextAlignment = System.Windows.TextAlignment.Left,
                    FontSize = 13
                };
                this.MainCanvas.Children.Add(lb);
                // Date labels sit 5 px below the x axis.
                Canvas.SetTop(lb, DrawRect.Bottom + 5);
                Canvas.SetLeft(lb, pos_x - 35);
                xValue += dis;
            }
        }
        #endregion

        #region 曲线绘制函数
        /// <summary>
        /// Maps every stored point to canvas coordinates and joins them in insertion order. The
        /// line therefore follows the order of the Add calls, not date order.
        /// </summary>
        void DrawPolyLine()
        {
            List<Point> realPoints = new List<Point>();
            foreach (Point point in m_datas)
            {
                Point realPoint = GetRealPoint(point);      //获取真实的Point对象
                realPoints.Add(realPoint);
            }
            PaintPolyline(realPoints);
        }
        /// <summary>
        /// 在每个点处添加椭圆（圆点）
        /// </summary>
        void PaintEllipse(List<Point> points)
        {
            int index = 0;
            foreach (Point point in points)
            {
                Ellipse ellipse = new Ellipse();
                ellipse.Fill = Brushes.Yellow;
                ellipse.Width = 5;
                ellipse.Height = 5;
                // Tag keeps each dot's index in the input list.
                ellipse.Tag = index;
                this.MainCanvas.Children.Add(ellipse);
                // Offsetting by half the 5 px size centres the dot on its point.
                Canvas.SetTop(ellipse, point.Y - ellipse.Width / 2);
                Canvas.SetLeft(ellipse, point.X - ellipse.Height / 2);
                index++;
            }
        }
        /// <summary>
        /// Builds path markup text: a move to the first point and the command letter for drawType,
        /// then for each segment two control points and the end point. The list must have at least
        /// one point, because points[0] is read.
        /// </summary>
        void PaintLine(List<Point> points, DrawType drawType = DrawType.C)
        {
            StringBuilder dataStr = new StringBuilder("M");
            switch (drawType)
            {
                case DrawType.L:
                    dataStr.AppendFormat("{0},{1} L", points[0].X, points[0].Y);
                    break;
                case DrawType.H:
                    dataStr.AppendFormat("{0},{1} H", points[0].X, points[0].Y);
                    break;
                case DrawType.V:
                    dataStr.AppendFormat("{0},{1} V", points[0].X, points[0].Y);
                    break;
                case DrawType.C:
                    dataStr.AppendFormat("{0},{1} C", points[0].X, points[0].Y);
                    break;
                case DrawType.Q:
                    dataStr.AppendFormat("{0},{1} Q", points[0].X, points[0].Y);
                    break;
                case DrawType.S:
                    dataStr.AppendFormat("{0},{1} S", points[0].X, points[0].Y);
                    break;
                case DrawType.T:
                    dataStr.AppendFormat("{0},{1} T", points[0].X, points[0].Y);
                    break;
                default:
                    break;
            }
            for (int i = 1; i < points.Count; i++)
            {
                // Both control points sit at the horizontal midpoint, one at the previous point's
                // height and one at the next point's. For example, from (0,10) to (20,30) the
                // controls are (10,10) and (10,30).
                Point p2 = new Point((points[i - 1].X + points[i].X) / 2, points[i - 1].Y);
                Point p3 = new Point((points[i - 1].X + points[i].X) / 2, points[i].Y);
                dataStr.AppendFormat(" {0},{1} {2},{3} {4},{5}", p2.X, p2.Y, p3.X, p3.Y, points[i].X, points[i].Y);
            }
            System.Windows.Shapes.Path path = new System.Windows.Shapes.Path()
            {
                Stroke = Brushes.Red,
                StrokeThickness = 2,
                Data = Geometry.Parse(dataStr.ToString())
            };
            this.MainCanvas.Children.Add(path);
        }
        void PaintPolyline(List<Point> points)
        {
            Polyline polyline = new Polyline();
            // Copies the points into a new PointCollection for the Polyline.
            PointCollection pts = new PointCollection();
            foreach (var item in points)
            {
                pts.Add(item);
            }
            polyline.Points = pts;
            polyline.Stroke = new SolidColorBrush(Colors.Red);
            polyline.StrokeThickness = 1;
            this.MainCanvas.Children.Add(polyline);
        }
        #endregion

        #region 辅助函数
        /// <summary>
        /// 获取实际的坐标点（由于系统的特殊性，无法直接确定坐标，而要依靠具体的点来实现）
        /// </summary>
        Point GetRealPoint(Point point)
        {
            // Maps converted seconds linearly across the plot width. For example, with DrawRect.X
            // 100 and width 600, a date one third of the way through the x span maps to 300.
            double x = DrawRect.X + (ConvertX(point.X) - MinX) * DrawRect.Width / (MaxX - MinX);
            // A flat y range places every point at mid-height, since the scale would otherwise
            // divide by zero.
            double y = MaxY > MinY ? DrawRect.Y + (MaxY - point.Y) * DrawRect.Height / (MaxY - MinY) : DrawRect.Y + DrawRect.Height / 2;
            return new Point(x, y);
        }
        /// <summary>
        /// 添加一条y坐标维度上的直线（这是x轴）
        /// </summary>
        void AddXLine(double y, double x1, double x2, Brush color, double thickness = 1)
        {
            // Draws a horizontal line at height y from x1 to x2.
            Line l = new Line() {
                X1 = x1,
                Y1 = y,
                X2 = x2,
                Y2 = y,
                StrokeThickness = thickness,
                Stroke = color
            };
            this.MainCanvas.Children.Add(l);
        }
        /// <summary>
        /// 添加一条x坐标维度上的线（这是y轴）
        /// </summary>
        void AddYLine(double x, double y1, double y2, Brush color, double thickness = 1)
        {
            // Draws a vertical line at x from y1 to y2.
            Line l = new Line()
            {
                X1 = x,
                Y1 = y1,
                X2 = x,
                Y2 = y2,
                StrokeThickness = thickness,
                Stroke = color
            };
            this.MainCanvas.Children.Add(l);
        }
        #endregion
    }
}
