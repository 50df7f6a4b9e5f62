// Plain stand-in for the framework's chart control (a renderer; Mono's build throws
// NotImplementedException): only the types and members that Main's SetPoint.cs uses. It draws
// each series as a line in its colour, scaled to the points' range, and the cursor lines.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public class Chart : Control, ISupportInitialize
    {
        public Chart()
        {
            Series = new SeriesCollection(this);
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        }

        public ChartNamedElementCollection<ChartArea> ChartAreas { get; } = new ChartNamedElementCollection<ChartArea>();
        public ChartNamedElementCollection<Legend> Legends { get; } = new ChartNamedElementCollection<Legend>();
        public SeriesCollection Series { get; }
        public GradientStyle BackGradientStyle { get; set; }
        public Color BorderlineColor { get; set; }
        public ChartDashStyle BorderlineDashStyle { get; set; }
        public int BorderlineWidth { get; set; }

        public void BeginInit() { }
        public void EndInit() { }

        /// <summary>
        /// This stub draws only ChartAreas[0], and each series as straight segments whatever its
        /// ChartType, so Spline is not smoothed. It draws no markers, legends, gradients, 3D or
        /// axis labels, all of which the framework's Chart renders.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (ChartAreas.Count == 0) return;
            ChartArea area = ChartAreas[0];
            Rectangle plot = new Rectangle(40, 40, Math.Max(1, Width - 60), Math.Max(1, Height - 70));
            DataPoint[][] lines = Series.Select(s => s.Points.Snapshot()).ToArray();
            DataPoint[] all = lines.SelectMany(points => points).ToArray();
            if (all.Length > 0)
            {
                // The axes span exactly the data's minimum and maximum, and IsStartedFromZero is
                // ignored. The framework's Chart instead rounds the range to label intervals and
                // includes zero when IsStartedFromZero is set.
                area.AxisX.Scale(all.Min(p => p.XValue), all.Max(p => p.XValue), plot.Left, plot.Width);
                area.AxisY.Scale(all.Min(p => p.YValues[0]), all.Max(p => p.YValues[0]), plot.Bottom, -plot.Height);
            }
            e.Graphics.DrawRectangle(Pens.Gray, plot);
            for (int i = 0; i < lines.Length; i++)
            {
                PointF[] pixels = lines[i].Select(p => new PointF(area.AxisX.ValueToPixelPosition(p.XValue), area.AxisY.ValueToPixelPosition(p.YValues[0]))).ToArray();
                using (Pen pen = new Pen(Series[i].Color, Math.Max(1, Series[i].BorderWidth)))
                using (Brush brush = new SolidBrush(Series[i].Color))
                {
                    if (pixels.Length > 1) e.Graphics.DrawLines(pen, pixels);
                    e.Graphics.DrawString(Series[i].Name, Font, brush, plot.Right - 60 + 30 * i, 25);
                }
            }
            DrawCursor(e.Graphics, area.CursorX, area.AxisX.ValueToPixelPosition(area.CursorX.Position), plot.Top, plot.Bottom, true);
            DrawCursor(e.Graphics, area.CursorY, area.AxisY.ValueToPixelPosition(area.CursorY.Position), plot.Left, plot.Right, false);
        }

        /// <summary>The readout moves the cursors as the mouse moves, so the lines follow it.</summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Invalidate();
        }

        private static void DrawCursor(Graphics graphics, Cursor cursor, float at, float from, float to, bool vertical)
        {
            if (double.IsNaN(cursor.Position)) return;
            using (Pen pen = new Pen(cursor.LineColor) { DashStyle = cursor.LineDashStyle == ChartDashStyle.Solid ? DashStyle.Solid : DashStyle.Dash })
            {
                if (vertical) graphics.DrawLine(pen, at, from, at, to);
                else graphics.DrawLine(pen, from, at, to, at);
            }
        }
    }

    public class ChartNamedElement
    {
        public string Name { get; set; }
    }

    public class ChartNamedElementCollection<T> : Collection<T> where T : ChartNamedElement
    {
        public T this[string name] => this.First(item => item.Name == name);
    }

    public class SeriesCollection : ChartNamedElementCollection<Series>
    {
        private readonly Chart chart;

        internal SeriesCollection(Chart chart)
        {
            this.chart = chart;
        }

        /// <summary>
        /// This does nothing in the stub, while the framework's Chart holds back repaints until
        /// ResumeUpdates is called.
        /// </summary>
        public void SuspendUpdates() { }

        /// <summary>Redraws once the points of a sample are in.</summary>
        public void ResumeUpdates()
        {
            chart.Invalidate();
        }
    }

    public class ChartArea : ChartNamedElement
    {
        public Axis AxisX { get; } = new Axis();
        public Axis AxisY { get; } = new Axis();
        public Axis AxisX2 { get; } = new Axis();
        public Axis AxisY2 { get; } = new Axis();
        public ChartArea3DStyle Area3DStyle { get; } = new ChartArea3DStyle();
        public Cursor CursorX { get; } = new Cursor();
        public Cursor CursorY { get; } = new Cursor();
        public Color BackColor { get; set; }
        public GradientStyle BackGradientStyle { get; set; }
        public Color BackSecondaryColor { get; set; }
        public Color BorderColor { get; set; }
        public Color ShadowColor { get; set; }
    }

    public class ChartArea3DStyle
    {
        public bool Enable3D { get; set; }
    }

    /// <summary>
    /// Maps values to pixels linearly, as the chart last drew them, and back.
    /// </summary>
    public class Axis
    {
        private double minimum, maximum = 1;
        private float pixelStart, pixelLength;

        public string Title { get; set; }
        public AxisEnabled Enabled { get; set; }
        public LabelStyle LabelStyle { get; } = new LabelStyle();
        public int LineWidth { get; set; }
        public AxisScrollBar ScrollBar { get; } = new AxisScrollBar();
        public bool IsStartedFromZero { get; set; }
        public AxisScaleView ScaleView { get; } = new AxisScaleView();

        internal void Scale(double minimum, double maximum, float pixelStart, float pixelLength)
        {
            this.minimum = minimum;
            this.maximum = maximum > minimum ? maximum : minimum + 1;
            this.pixelStart = pixelStart;
            this.pixelLength = pixelLength;
        }

        internal float ValueToPixelPosition(double value)
        {
            return (float)(pixelStart + (value - minimum) / (maximum - minimum) * pixelLength);
        }

        public double PixelPositionToValue(double position)
        {
            return minimum + (position - pixelStart) / pixelLength * (maximum - minimum);
        }
    }

    public class LabelStyle
    {
        public string Format { get; set; }
    }

    public class AxisScrollBar
    {
        public bool IsPositionedInside { get; set; }
    }

    public class AxisScaleView
    {
        public bool Zoomable { get; set; }
    }

    public class Cursor
    {
        public bool IsUserEnabled { get; set; }
        public bool IsUserSelectionEnabled { get; set; }
        public double Interval { get; set; }
        public double IntervalOffset { get; set; }
        public DateTimeIntervalType IntervalType { get; set; }
        public Color LineColor { get; set; }
        public ChartDashStyle LineDashStyle { get; set; }
        public double Position { get; set; } = double.NaN;
    }

    public class Legend : ChartNamedElement
    {
        public StringAlignment Alignment { get; set; }
        public Docking Docking { get; set; }
    }

    public class Series : ChartNamedElement
    {
        public DataPointCollection Points { get; } = new DataPointCollection();
        public SeriesChartType ChartType { get; set; }
        public ChartValueType XValueType { get; set; }
        public MarkerStyle MarkerStyle { get; set; }
        public Color Color { get; set; }
        public int BorderWidth { get; set; }
        public string ChartArea { get; set; }
        public string Legend { get; set; }
        public int MarkerSize { get; set; }
    }

    /// <summary>Points in the order added; safe to add from one thread while another draws.</summary>
    public class DataPointCollection : Collection<DataPoint>
    {
        public void AddXY(double xValue, double yValue)
        {
            Add(new DataPoint { XValue = xValue, YValues = new[] { yValue } });
        }

        protected override void InsertItem(int index, DataPoint item)
        {
            lock (Items) base.InsertItem(index, item);
        }

        protected override void ClearItems()
        {
            lock (Items) base.ClearItems();
        }

        internal DataPoint[] Snapshot()
        {
            lock (Items) return Items.ToArray();
        }
    }

    public class DataPoint
    {
        public double XValue { get; set; }
        public double[] YValues { get; set; }
    }

    public enum SeriesChartType { Spline, FastLine }
    public enum ChartValueType { DateTime }
    public enum MarkerStyle { None }
    public enum GradientStyle { TopBottom }
    public enum ChartDashStyle { Solid, Dash }
    public enum DateTimeIntervalType { Auto, Minutes, Months }
    public enum AxisEnabled { True }
    public enum Docking { Top }
}
