/*
 * Shows a live time chart of the set value and the measured value in its own window. UpdateData
 * starts a background thread that, once a second, appends SetS and SetPV to the SV and PV series
 * on the UI thread. That thread stops when WrData.Instance.Status reads false or when the window
 * is gone. Moving the mouse maps the pointer to a time and interpolates PV at that time. It then
 * shows both in a label whose degree sign follows the language flag from UserData.Mode_Dd.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Drawing.Drawing2D;

namespace Main
{
    public class SetPoint : Form
    {
        /// <summary>
        /// conf[1] is the language flag from Mode_Dd.
        /// </summary>
        private bool[] conf = new bool[2];
        UserData userData = new UserData();
        /// <summary>
        /// ReadT clears this flag when the status check fails. UpdateData sets it again and always
        /// starts a new sampling thread, even if another is still running.
        /// </summary>
        private bool updating = false;//循环跳出标志

        private Panel panel1;
        public Chart T_SP;
        public Label lblCoordinates;
        public Button button2;
        private IContainer components = null;

        /// <summary>
        /// InitializeComponent must run first, because Chart_SP and InitializeChart use T_SP and
        /// lblCoordinates, which it creates.
        /// </summary>
        public SetPoint()
        {
            this.InitializeComponent();
            this.Chart_SP();
            this.InitializeUI();
            this.InitializeChart();
        }

        /// <summary>
        /// Nothing in this class writes these two values. ReadT samples them once a second as the
        /// SV and PV points.
        /// </summary>
        public double SetS;//外部传入设定值
        public double SetPV;//外部传入inpv值

        public void UpdateData()//数据更新
        {
            updating = true;
            System.Threading.Thread threadT = new System.Threading.Thread(ReadT);
            threadT.IsBackground = true;
            threadT.Start();
        }
        public void ReadT()
        {
            while (updating)
            {
                System.Threading.Thread.Sleep(1000);
                // The points are added on the UI thread, which paints the chart and reads it for
                // the mouse readout. Invoke fails once the window is closed, which ends the loop.
                try
                {
                    Invoke(new MethodInvoker(delegate
                    {
                        T_SP.Series.SuspendUpdates();//停止图表更新
                        // The X value is the OLE Automation date of the current moment, which is
                        // why GetInterpolatedY converts back with ToOADate and FromOADate.
                        T_SP.Series["SV"].Points.AddXY(DateTime.Now.ToOADate(), SetS);
                        T_SP.Series["PV"].Points.AddXY(DateTime.Now.ToOADate(), SetPV);
                        T_SP.Series.ResumeUpdates();
                    }));
                }
                catch (InvalidOperationException)
                {
                    return;
                }
                updating = WrData.Instance.Status;
            }
        }
        // Chart_SP 函数：配置图表和界面元素
        public void Chart_SP()
        {
            // 图表区域设置
            this.T_SP.ChartAreas["ChartArea1"].AxisX.Title = "Time";
            this.T_SP.ChartAreas["ChartArea1"].AxisY.Title = "Temperature [ C ] ";
            // 禁用 3D 效果
            this.T_SP.ChartAreas["ChartArea1"].Area3DStyle.Enable3D = false;


            //series01
            Series series01 = T_SP.Series["PV"];
            // FastLine replaces the Spline type that InitializeComponent sets, here and for the SV
            // series below.
            series01.ChartType = SeriesChartType.FastLine;
            series01.XValueType = ChartValueType.DateTime;
            series01.MarkerStyle = MarkerStyle.None;
            series01.Color = Color.Blue;
            series01.BorderWidth = 2;

            Series series02 = T_SP.Series["SV"];
            series02.ChartType = SeriesChartType.FastLine;
            series02.XValueType = ChartValueType.DateTime;
            series02.MarkerStyle = MarkerStyle.None;
            series02.Color = Color.Red;
            series02.BorderWidth = 2;

            this.T_SP.BackColor = Color.FromArgb(211, 223, 240);
            this.T_SP.BackGradientStyle = GradientStyle.TopBottom;
            this.T_SP.BorderlineColor = Color.FromArgb(26, 59, 105);
            this.T_SP.BorderlineDashStyle = ChartDashStyle.Solid;
            this.T_SP.BorderlineWidth = 0;

            //时间 - 坐标轴
            T_SP.ChartAreas[0].CursorX.IsUserEnabled = false;   //允许使用鼠标选择区域
            // Together with the line above, this turns off the user cursor that
            // InitializeComponent turned on. The X cursor then moves only when DrawCursorLines
            // sets its position.
            T_SP.ChartAreas[0].CursorX.IsUserSelectionEnabled = false;  //显示选择滑块指示器
            T_SP.ChartAreas[0].CursorX.Interval = 1;   //选择区域所占百分比
            T_SP.ChartAreas[0].CursorX.IntervalOffset = 0; //当前区域偏移量
            T_SP.ChartAreas[0].CursorX.IntervalType = DateTimeIntervalType.Auto; //选择区域偏移类型
            T_SP.ChartAreas[0].AxisX.ScaleView.Zoomable = true;  //允许调节比例
            T_SP.ChartAreas[0].AxisX.ScrollBar.IsPositionedInside = false;     //滚动条位置是否在区域内

            //温度 - 坐标轴
            T_SP.ChartAreas[0].CursorY.IsUserEnabled = false;   //允许使用鼠标选择区域
            T_SP.ChartAreas[0].CursorY.IsUserSelectionEnabled = false;  //显示选择滑块指示器
            T_SP.ChartAreas[0].CursorY.Interval = 1;   //选择区域所占百分比
            T_SP.ChartAreas[0].CursorY.IntervalOffset = 0; //当前区域偏移量
            T_SP.ChartAreas[0].CursorY.IntervalType = DateTimeIntervalType.Auto; //选择区域偏移类型
            T_SP.ChartAreas[0].AxisY.ScaleView.Zoomable = true;  //允许调节比例
            T_SP.ChartAreas[0].AxisY.ScrollBar.IsPositionedInside = false;     //滚动条位置是否在区域内


            // conf[1] is true only when the config file has a line reading Chinese, and it selects
            // the label with the degree sign. The same check repeats in T_SP_MouseMove and
            // ClearCursor.
            conf = userData.Mode_Dd();
            if (conf[1])
            {
                lblCoordinates.Text = "Time: --:--:-- | Value: --.-- ℃";
            }
            else
            {
                lblCoordinates.Text = "Time: --:--:-- | Value: --.-- C";
            }
        }
        public void InitializeUI()
        {
            cursorPen = new Pen(Color.Black, 1)
            {
                DashStyle = DashStyle.DashDot
            };
        }
        public Pen cursorPen;//光标图层
        public void InitializeChart()
        {
            // 绑定事件
            T_SP.MouseMove += new MouseEventHandler(T_SP_MouseMove);
            T_SP.MouseLeave += (s, e) => ClearCursor();
        }
        /// <summary>
        /// Any exception in the conversion, interpolation or cursor update is swallowed. For
        /// example, an empty PV series leaves the label unchanged.
        /// </summary>
        public void T_SP_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // 坐标转换
                if (e.X < 0 || e.X > T_SP.Width - 10)//移开光标
                {
                    // Left of the chart or within 10 pixels of its right edge, the readout resets
                    // instead of reading the axis.
                    ClearCursor();
                    return;
                }

                // 通过像素坐标换算到时间轴上
                double xValue = T_SP.ChartAreas[0].AxisX.PixelPositionToValue(e.X);
                DateTime xTime = DateTime.FromOADate(xValue);

                // 通过 xTime 计算到 温度上
                double yValue = GetInterpolatedY(xTime);

                // 更新坐标显示
                conf = userData.Mode_Dd();
                if (conf[1])
                {
                    lblCoordinates.Text = $"Time: {xTime:HH:mm:ss} | Value: {yValue:F2} ℃";
                }
                else
                {
                    lblCoordinates.Text = $"Time: {xTime:HH:mm:ss} | Value: {yValue:F2} C";
                }
                
                DrawCursorLines(xTime, yValue);
            }
            catch
            {
                // 忽略无效坐标错误
            }
        }
        /// <summary>
        /// Returns PV at the given time by linear interpolation between the two neighbouring
        /// points. Outside the data range it returns the first or last point's value. It relies on
        /// ascending X values, which holds because ReadT appends points in time order.
        /// </summary>
        public double GetInterpolatedY(DateTime targetTime)
        {
            Series series = T_SP.Series["PV"];
            double targetX = targetTime.ToOADate();

            // 二分查找最近数据点
            int left = 0;
            // An empty series leaves right at -1, so the first-point branch indexes Points[0] and
            // throws. The mouse handler catches that exception.
            int right = series.Points.Count - 1;

            // The binary search ends with left at the first point whose X is not below targetX,
            // and right one position before it.
            while (left <= right)
            {
                int mid = (left + right) / 2;
                if (series.Points[mid].XValue < targetX)
                    left = mid + 1;
                else
                    right = mid - 1;
            }

            // 线性插值计算
            if (right < 0)
                return series.Points[0].YValues[0];  // 取第一个点的 Y 值
            else if (left >= series.Points.Count)
                return series.Points[series.Points.Count - 1].YValues[0];  // 取最后一个点的 Y 值
            else
            {
                DataPoint p1 = series.Points[right];
                DataPoint p2 = series.Points[left];
                double xDiff = p2.XValue - p1.XValue;

                // 防止除零错误
                if (xDiff == 0)
                    return p1.YValues[0];  // 返回第一个点的 Y 值

                // Example: p1 at x 10 with y 20 and p2 at x 20 with y 40, with target 15, gives 20
                // + 20 × 5 / 10 = 30.
                return p1.YValues[0] + (p2.YValues[0] - p1.YValues[0]) * (targetX - p1.XValue) / xDiff;
            }
        }
        /// <summary>
        /// Positions the chart's built-in X cursor at the time, as an OLE Automation date, and the
        /// Y cursor at the interpolated value. Any exception while doing so is ignored.
        /// </summary>
        public void DrawCursorLines(DateTime xTime, double yValue)
        {
            using (Graphics g = T_SP.CreateGraphics())
            {
                try
                {
                    // 更新图表区域内的游标位置
                    T_SP.ChartAreas[0].CursorX.Position = xTime.ToOADate();
                    T_SP.ChartAreas[0].CursorY.Position = yValue;
                }
                catch
                {

                }
            }
        }
        public void ClearCursor()
        {
            conf = userData.Mode_Dd();
            if (conf[1])
            {
                lblCoordinates.Text = "Time: --:--:-- | Value: --.-- ℃";
            }
            else
            {
                lblCoordinates.Text = "Time: --:--:-- | Value: --.-- C";
            }            
        }

        public void RefreshChart()
        {
            // Series[0] is SV and Series[1] is PV, following the order InitializeComponent adds
            // them.
            T_SP.Series[0].Points.Clear();
            T_SP.Series[1].Points.Clear();
            T_SP.Invalidate();
        }


        public void lblCoordinates_Click(object sender, EventArgs e)
        {
        }

        public void button2_Click(object sender, EventArgs e)
        {
            DialogResult result = MessageBox.Show("Confirm clear the chart?", "", MessageBoxButtons.YesNo);
            if (result == DialogResult.Yes)
            {
                this.RefreshChart();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the panel, the clear button, the readout label and a chart with one area, one
        /// legend and the SV and PV series. Chart_SP later restyles much of this chart.
        /// </summary>
        private void InitializeComponent()
        {
            ChartArea chartArea1 = new ChartArea();
            Legend legend1 = new Legend();
            Series seriesSV = new Series();
            Series seriesPV = new Series();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SetPoint));
            this.panel1 = new Panel();
            this.button2 = new Button();
            this.lblCoordinates = new Label();
            this.T_SP = new Chart();
            this.panel1.SuspendLayout();
            ((ISupportInitialize)(this.T_SP)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.panel1.Controls.Add(this.button2);
            this.panel1.Controls.Add(this.lblCoordinates);
            this.panel1.Controls.Add(this.T_SP);
            this.panel1.Location = new Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(708, 364);
            this.panel1.TabIndex = 0;
            // 
            // button2
            // 
            this.button2.Font = new Font("微软雅黑", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.button2.Location = new Point(63, 16);
            this.button2.Name = "button2";
            this.button2.Size = new Size(80, 23);
            this.button2.TabIndex = 5;
            this.button2.Text = "Clear chart";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new EventHandler(this.button2_Click);
            // 
            // lblCoordinates
            // 
            this.lblCoordinates.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.lblCoordinates.AutoSize = true;
            this.lblCoordinates.Location = new Point(321, 21);
            this.lblCoordinates.Name = "lblCoordinates";
            this.lblCoordinates.Size = new Size(41, 12);
            this.lblCoordinates.TabIndex = 3;
            this.lblCoordinates.Text = "label1";
            this.lblCoordinates.Click += new EventHandler(this.lblCoordinates_Click);
            // 
            // T_SP
            // 
            this.T_SP.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            chartArea1.AxisX.Enabled = AxisEnabled.True;
            chartArea1.AxisX.LabelStyle.Format = "HH:mm:ss";
            chartArea1.AxisX.LineWidth = 0;
            chartArea1.AxisX.ScrollBar.IsPositionedInside = false;
            chartArea1.AxisX2.LineWidth = 0;
            chartArea1.AxisY.IsStartedFromZero = false;
            chartArea1.AxisY.LineWidth = 0;
            chartArea1.AxisY2.LineWidth = 0;
            chartArea1.BackColor = Color.FromArgb(64, 165, 191, 228);
            chartArea1.BackGradientStyle = GradientStyle.TopBottom;
            chartArea1.BackSecondaryColor = Color.White;
            chartArea1.BorderColor = Color.FromArgb(64, 64, 64, 64);
            chartArea1.CursorX.Interval = 0D;
            chartArea1.CursorX.IntervalType = DateTimeIntervalType.Minutes;
            chartArea1.CursorX.IsUserEnabled = true;
            chartArea1.CursorX.IsUserSelectionEnabled = true;
            chartArea1.CursorX.LineColor = Color.Gray;
            chartArea1.CursorX.LineDashStyle = ChartDashStyle.Dash;
            chartArea1.CursorY.Interval = 0D;
            chartArea1.CursorY.IntervalType = DateTimeIntervalType.Months;
            chartArea1.CursorY.IsUserEnabled = true;
            chartArea1.CursorY.IsUserSelectionEnabled = true;
            chartArea1.CursorY.LineColor = Color.Gray;
            chartArea1.CursorY.LineDashStyle = ChartDashStyle.Dash;
            chartArea1.Name = "ChartArea1";
            chartArea1.ShadowColor = Color.Transparent;
            this.T_SP.ChartAreas.Add(chartArea1);
            legend1.Alignment = StringAlignment.Far;
            legend1.Docking = Docking.Top;
            legend1.Name = "Legend1";
            this.T_SP.Legends.Add(legend1);
            this.T_SP.Location = new Point(4, 4);
            this.T_SP.Name = "T_SP";
            seriesSV.BorderWidth = 0;
            seriesSV.ChartArea = "ChartArea1";
            seriesSV.ChartType = SeriesChartType.Spline;
            seriesSV.Legend = "Legend1";
            seriesSV.MarkerSize = 0;
            seriesSV.Name = "SV";
            seriesSV.XValueType = ChartValueType.DateTime;
            seriesPV.BorderWidth = 0;
            seriesPV.ChartArea = "ChartArea1";
            seriesPV.ChartType = SeriesChartType.Spline;
            seriesPV.Legend = "Legend1";
            seriesPV.MarkerSize = 0;
            seriesPV.Name = "PV";
            seriesPV.XValueType = ChartValueType.DateTime;
            this.T_SP.Series.Add(seriesSV);
            this.T_SP.Series.Add(seriesPV);
            this.T_SP.Size = new Size(704, 357);
            this.T_SP.TabIndex = 2;
            this.T_SP.Text = "chart2";
            // 
            // SetPoint
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(709, 361);
            this.Controls.Add(this.panel1);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SetPoint";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Graph";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((ISupportInitialize)(this.T_SP)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
