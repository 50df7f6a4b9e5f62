/*
 * A background thread (ReadT) polls the controller about once a second and writes into fields and
 * a DataBuffer, while a one-second UI timer drains that buffer into the labels, the log list and
 * any open graph window. The shared flag WrData.Instance.Status ties them together: a successful
 * connect sets it before the thread starts, and closing the window clears it so the loop ends. The
 * command buttons first pass their text boxes through ReadNumber, so nothing goes to the
 * controller unless every field parses. The log buttons save, load and delete CSV files in logPath
 * and then refresh cboLog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Main
{
    /// <summary>
    /// Main window: connects to the controller, shows its readings once a second, sends the
    /// setpoint, output, single segment and program, and keeps the history log.
    /// </summary>
    public class Form1 : Form, IUserManager
    {
        Modbus modbus = new Modbus();
        DataBuffer dataBuffer = new DataBuffer();
        UserData userData = UserData.Instance();
        public SetPoint setPoint;
        /// <summary>
        /// Built from the process's current directory, not the executable's folder. It ends in a
        /// backslash because file names are appended straight onto it, as in logPath + name +
        /// ".CSV".
        /// </summary>
        string logPath = Environment.CurrentDirectory + "\\UserData\\Log\\";
        // Written by ReadT, shown by the timer.
        private double SV, OP, SensorsPV, ZT;
        /// <summary>
        /// Set on the reading thread and read by the timer on the UI thread.
        /// </summary>
        private bool running;

        public Button btnConnect;
        public Label lblPV;
        public Label lblSV;
        public Label lblOP;
        public Label lblSensorsPV;
        public Label lblZT;
        public Label lblRunning;
        public Label lblSetPoint;
        public TextBox txtSetPoint;
        public Button btnSet;
        public Label lblOutput;
        public TextBox txtOP;
        public Button btnOP;
        public ComboBox cboSegment;
        public Label lblSegmentValue;
        public TextBox txtSegmentValue;
        public Label lblSegmentParam;
        public TextBox txtSegmentParam;
        public Button btnSegment;
        public CustomDataGridView dgvProgram;
        public DataGridViewTextBoxColumn colSV;
        public DataGridViewComboBoxColumn colMode;
        public DataGridViewTextBoxColumn colParam;
        public Button btnProgram;
        public Button btnStop;
        public Button btnHold;
        public Button btnGraph;
        public ListView lvLog;
        public Button btnSave;
        public ComboBox cboLog;
        public Button btnLoad;
        public Button btnDelete;
        public Timer timer1;
        private IContainer components = null;

        public Form1()
        {
            this.InitializeComponent();
            // Creating the folder first means the log files can be listed into cboLog even on a
            // first run. The call does nothing if the folder already exists.
            Directory.CreateDirectory(logPath);
            UserData.bindAllFiles(logPath, cboLog);
        }

        public void btnConnect_Click(object sender, EventArgs e)
        {
            // The && short-circuits, so WK_Initial runs only after modbusOpen has succeeded.
            if (modbus.modbusOpen() && modbus.WK_Initial())
            {
                // Status must be true before the thread starts; otherwise ReadT's while test fails
                // at once and the loop never runs.
                WrData.Instance.Status = true;
                btnConnect.Enabled = false;
                System.Threading.Thread threadT = new System.Threading.Thread(ReadT);
                // A background thread does not keep the process alive once the window has closed.
                threadT.IsBackground = true;
                threadT.Start();
                timer1.Start();
            }
            else
            {
                MessageBox.Show("Connection to the controller failed.");
            }
        }

        public void ReadT()
        {
            while (WrData.Instance.Status)
            {
                // The sleep comes first, so the first sample arrives about a second after
                // connecting. Status is only tested between passes, so one more pass can run after
                // it turns false.
                System.Threading.Thread.Sleep(1000);
                // Only the PV read's result is kept. The four reads after it are not checked, so
                // those fields take whatever the calls leave in their out parameters.
                bool read = modbus.Read_PV(out double PV);
                modbus.Read_SV(out SV);
                modbus.Read_OP(out OP);
                modbus.Read_SensorsPV(out SensorsPV);
                modbus.Read_ZT(out ZT);
                if (read)
                {
                    // The running state and the log change only after a good PV read.
                    running = modbus.ReadStatus();
                    // Each PV goes through the buffer, so every sample reaches the UI. SV, OP and
                    // the rest travel only through fields, so the timer shows just their latest
                    // values.
                    dataBuffer.AddData(PV);
                }
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Each buffered PV gets its own log row. If two samples arrived between ticks, both
            // rows carry this tick's time and the same current SV and OP.
            foreach (double PV in dataBuffer.GetDataAndClear())
            {
                lblPV.Text = "PV: " + PV;
                lvLog.Items.Add(new ListViewItem(new[] { DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), PV.ToString(), SV.ToString(), OP.ToString() }));
                // setPoint stays null until the Graph button has been pressed.
                if (setPoint != null)
                {
                    setPoint.SetS = SV;
                    setPoint.SetPV = PV;
                }
            }
            lblSV.Text = "SV: " + SV;
            lblOP.Text = "OP: " + OP;
            lblSensorsPV.Text = "Internal: " + SensorsPV;
            lblZT.Text = "Status: " + ZT;
            lblRunning.Text = running ? "Running" : "Stopped";
        }

        /// <summary>
        /// An empty box or one that holds no number gives a message and false.
        /// </summary>
        private bool ReadNumber(string text, out double value)
        {
            // double.TryParse with no culture argument uses the current culture, so whether "1.5"
            // or "1,5" is accepted depends on the system settings.
            if (double.TryParse(text, out value)) return true;
            MessageBox.Show("Please enter a number.");
            return false;
        }

        public void btnSet_Click(object sender, EventArgs e)
        {
            if (ReadNumber(txtSetPoint.Text, out double value))
            {
                modbus.SetPointControl(value);
            }
        }

        public void btnOP_Click(object sender, EventArgs e)
        {
            if (ReadNumber(txtOP.Text, out double value))
            {
                modbus.Write_OP((float)value);
            }
        }

        public void btnSegment_Click(object sender, EventArgs e)
        {
            // The && short-circuits: if the value fails to parse, the parameter is not checked, so
            // only one message appears.
            if (ReadNumber(txtSegmentValue.Text, out double value) && ReadNumber(txtSegmentParam.Text, out double parameter))
            {
                // Index 0 is "Speed" and 1 is "Time", in the order the items are added in
                // InitializeComponent. The list is a drop-down list that starts at index 0.
                modbus.Segment(cboSegment.SelectedIndex, value, parameter);
            }
        }

        public void btnProgram_Click(object sender, EventArgs e)
        {
            List<string> svList = new List<string>();
            List<string> modeList = new List<string>();
            List<string> paramList = new List<string>();
            foreach (DataGridViewRow row in dgvProgram.Rows)
            {
                // The grid's blank entry row at the bottom is not part of the program.
                if (row.IsNewRow) continue;
                // Convert.ToString of an empty cell gives "", which then fails ReadNumber.
                string sv = Convert.ToString(row.Cells[0].Value);
                string param = Convert.ToString(row.Cells[2].Value);
                // One bad row stops the whole send, so nothing reaches the controller. For
                // example, rows "100 / Speed / 5" and "abc / Time / 3" give one message and no
                // call. The Mode cell is not checked, and the values go on as the text typed, not
                // as parsed numbers.
                if (!ReadNumber(sv, out _) || !ReadNumber(param, out _)) return;
                svList.Add(sv);
                modeList.Add(Convert.ToString(row.Cells[1].Value));
                paramList.Add(param);
            }
            // This is reached when every row was the blank entry row.
            if (svList.Count == 0)
            {
                MessageBox.Show("Please enter the program.");
                return;
            }
            modbus.Formula_Control(svList, modeList, paramList);
        }

        public void btnStop_Click(object sender, EventArgs e)
        {
            modbus.Stop();
        }

        public void btnHold_Click(object sender, EventArgs e)
        {
            // The button's own caption holds the hold state: 1 is sent to hold and 0 to continue.
            if (btnHold.Text == "Hold")
            {
                modbus.Hold(1);
                btnHold.Text = "Continue";
            }
            else
            {
                modbus.Hold(0);
                btnHold.Text = "Hold";
            }
        }

        public void btnGraph_Click(object sender, EventArgs e)
        {
            // Each press opens a new window and replaces the reference, so the timer feeds only
            // the newest one.
            setPoint = new SetPoint();
            setPoint.Show();
            setPoint.UpdateData();
        }

        public void btnSave_Click(object sender, EventArgs e)
        {
            // The name has one-second resolution, so two saves within the same second produce the
            // same file name.
            userData.SaveListViewToCSV(logPath + DateTime.Now.ToString("yyyyMMddHHmmss") + ".CSV", lvLog);
            UserData.bindAllFiles(logPath, cboLog);
        }

        public void btnLoad_Click(object sender, EventArgs e)
        {
            if (LogChosen())
            {
                // The live rows are cleared first, so anything unsaved disappears from the view.
                lvLog.Items.Clear();
                // The combo text is used as the file name without its .CSV extension.
                userData.GetCSVToListView(logPath + cboLog.Text + ".CSV", lvLog);
            }
        }

        public void btnDelete_Click(object sender, EventArgs e)
        {
            if (LogChosen())
            {
                userData.Delete(logPath + cboLog.Text + ".CSV");
                UserData.bindAllFiles(logPath, cboLog);
            }
        }

        private bool LogChosen()
        {
            // SelectedIndex is -1 when the list is empty or nothing is chosen.
            if (cboLog.SelectedIndex >= 0) return true;
            MessageBox.Show("Please choose a log.");
            return false;
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Ends ReadT after its current pass. The timer is not stopped here.
            WrData.Instance.Status = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.btnConnect = new Button();
            this.lblPV = new Label();
            this.lblSV = new Label();
            this.lblOP = new Label();
            this.lblSensorsPV = new Label();
            this.lblZT = new Label();
            this.lblRunning = new Label();
            this.lblSetPoint = new Label();
            this.txtSetPoint = new TextBox();
            this.btnSet = new Button();
            this.lblOutput = new Label();
            this.txtOP = new TextBox();
            this.btnOP = new Button();
            this.cboSegment = new ComboBox();
            this.lblSegmentValue = new Label();
            this.txtSegmentValue = new TextBox();
            this.lblSegmentParam = new Label();
            this.txtSegmentParam = new TextBox();
            this.btnSegment = new Button();
            this.dgvProgram = new CustomDataGridView();
            this.colSV = new DataGridViewTextBoxColumn();
            this.colMode = new DataGridViewComboBoxColumn();
            this.colParam = new DataGridViewTextBoxColumn();
            this.btnProgram = new Button();
            this.btnStop = new Button();
            this.btnHold = new Button();
            this.btnGraph = new Button();
            this.lvLog = new ListView();
            this.btnSave = new Button();
            this.cboLog = new ComboBox();
            this.btnLoad = new Button();
            this.btnDelete = new Button();
            this.timer1 = new Timer(this.components);
            ((ISupportInitialize)(this.dgvProgram)).BeginInit();
            this.SuspendLayout();
            // 
            // btnConnect
            // 
            this.btnConnect.Location = new Point(12, 12);
            this.btnConnect.Size = new Size(80, 23);
            this.btnConnect.Text = "Connect";
            this.btnConnect.Click += new EventHandler(this.btnConnect_Click);
            // 
            // readings
            // 
            this.lblPV.AutoSize = true;
            this.lblPV.Location = new Point(110, 17);
            this.lblPV.Text = "PV: --";
            this.lblSV.AutoSize = true;
            this.lblSV.Location = new Point(210, 17);
            this.lblSV.Text = "SV: --";
            this.lblOP.AutoSize = true;
            this.lblOP.Location = new Point(310, 17);
            this.lblOP.Text = "OP: --";
            this.lblSensorsPV.AutoSize = true;
            this.lblSensorsPV.Location = new Point(410, 17);
            this.lblSensorsPV.Text = "Internal: --";
            this.lblZT.AutoSize = true;
            this.lblZT.Location = new Point(530, 17);
            this.lblZT.Text = "Status: --";
            this.lblRunning.AutoSize = true;
            this.lblRunning.Location = new Point(640, 17);
            this.lblRunning.Text = "Stopped";
            // 
            // constant temperature and output
            // 
            this.lblSetPoint.AutoSize = true;
            this.lblSetPoint.Location = new Point(12, 54);
            this.lblSetPoint.Text = "Setpoint";
            this.txtSetPoint.Location = new Point(70, 50);
            this.txtSetPoint.Size = new Size(80, 21);
            this.btnSet.Location = new Point(156, 49);
            this.btnSet.Size = new Size(60, 23);
            this.btnSet.Text = "Set";
            this.btnSet.Click += new EventHandler(this.btnSet_Click);
            this.lblOutput.AutoSize = true;
            this.lblOutput.Location = new Point(230, 54);
            this.lblOutput.Text = "OP";
            this.txtOP.Location = new Point(258, 50);
            this.txtOP.Size = new Size(50, 21);
            this.btnOP.Location = new Point(312, 49);
            this.btnOP.Size = new Size(60, 23);
            this.btnOP.Text = "Output";
            this.btnOP.Click += new EventHandler(this.btnOP_Click);
            // 
            // single segment
            // 
            this.cboSegment.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboSegment.Items.AddRange(new object[] { "Speed", "Time" });
            this.cboSegment.Location = new Point(12, 85);
            this.cboSegment.Size = new Size(60, 20);
            this.cboSegment.SelectedIndex = 0;
            this.lblSegmentValue.AutoSize = true;
            this.lblSegmentValue.Location = new Point(78, 89);
            this.lblSegmentValue.Text = "SV";
            this.txtSegmentValue.Location = new Point(100, 85);
            this.txtSegmentValue.Size = new Size(60, 21);
            this.lblSegmentParam.AutoSize = true;
            this.lblSegmentParam.Location = new Point(166, 89);
            this.lblSegmentParam.Text = "Param";
            this.txtSegmentParam.Location = new Point(208, 85);
            this.txtSegmentParam.Size = new Size(60, 21);
            this.btnSegment.Location = new Point(292, 84);
            this.btnSegment.Size = new Size(80, 23);
            this.btnSegment.Text = "Segment";
            this.btnSegment.Click += new EventHandler(this.btnSegment_Click);
            // 
            // program
            // 
            this.colSV.HeaderText = "SV";
            this.colMode.HeaderText = "Mode";
            this.colMode.Items.AddRange(new object[] { "Speed", "Time" });
            this.colParam.HeaderText = "Param";
            this.dgvProgram.Columns.AddRange(new DataGridViewColumn[] { this.colSV, this.colMode, this.colParam });
            this.dgvProgram.Location = new Point(12, 120);
            this.dgvProgram.Size = new Size(360, 180);
            this.btnProgram.Location = new Point(12, 306);
            this.btnProgram.Text = "Program";
            this.btnProgram.Click += new EventHandler(this.btnProgram_Click);
            this.btnStop.Location = new Point(108, 306);
            this.btnStop.Text = "Stop";
            this.btnStop.Click += new EventHandler(this.btnStop_Click);
            this.btnHold.Location = new Point(204, 306);
            this.btnHold.Text = "Hold";
            this.btnHold.Click += new EventHandler(this.btnHold_Click);
            this.btnGraph.Location = new Point(297, 306);
            this.btnGraph.Text = "Graph";
            this.btnGraph.Click += new EventHandler(this.btnGraph_Click);
            // 
            // history log
            // 
            this.lvLog.View = View.Details;
            this.lvLog.Columns.Add("Time", 130);
            this.lvLog.Columns.Add("PV", 70);
            this.lvLog.Columns.Add("SV", 70);
            this.lvLog.Columns.Add("OP", 70);
            this.lvLog.Location = new Point(390, 50);
            this.lvLog.Size = new Size(360, 250);
            this.btnSave.Location = new Point(390, 306);
            this.btnSave.Size = new Size(60, 23);
            this.btnSave.Text = "Save";
            this.btnSave.Click += new EventHandler(this.btnSave_Click);
            this.cboLog.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboLog.Location = new Point(456, 307);
            this.cboLog.Size = new Size(160, 20);
            this.btnLoad.Location = new Point(622, 306);
            this.btnLoad.Size = new Size(60, 23);
            this.btnLoad.Text = "Load";
            this.btnLoad.Click += new EventHandler(this.btnLoad_Click);
            this.btnDelete.Location = new Point(690, 306);
            this.btnDelete.Size = new Size(60, 23);
            this.btnDelete.Text = "Delete";
            this.btnDelete.Click += new EventHandler(this.btnDelete_Click);
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            // 
            // Form1
            // 
            this.ClientSize = new Size(764, 341);
            this.Controls.AddRange(new Control[] {
                this.btnConnect, this.lblPV, this.lblSV, this.lblOP, this.lblSensorsPV, this.lblZT, this.lblRunning,
                this.lblSetPoint, this.txtSetPoint, this.btnSet, this.lblOutput, this.txtOP, this.btnOP,
                this.cboSegment, this.lblSegmentValue, this.txtSegmentValue, this.lblSegmentParam, this.txtSegmentParam, this.btnSegment,
                this.dgvProgram, this.btnProgram, this.btnStop, this.btnHold, this.btnGraph,
                this.lvLog, this.btnSave, this.cboLog, this.btnLoad, this.btnDelete });
            this.Name = "Form1";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Temperature controller";
            this.FormClosing += new FormClosingEventHandler(this.Form1_FormClosing);
            ((ISupportInitialize)(this.dgvProgram)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
