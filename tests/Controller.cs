using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using HslCommunication.ModBus;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Main.Tests
{
    /// <summary>
    /// Starts the controller stand-in when nothing listens on 127.0.0.1:502, points the program
    /// at it and reads its registers for the tests.
    /// </summary>
    public class Controller : IDisposable
    {
        /// <summary>
        /// Left null when a server was already listening, so Dispose then has nothing to kill.
        /// </summary>
        private readonly Process stub;
        private readonly ModbusTcpNet device = new ModbusTcpNet("127.0.0.1", 502, 1);

        public Controller()
        {
            Environment.SetEnvironmentVariable("MODBUS_HOST", "127.0.0.1");
            if (Listening()) return;
            // Walks up from the test binary's folder until one of its parents holds
            // stubs/controller.py.
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "controller.py"))) root = Path.GetDirectoryName(root);
            stub = Process.Start(new ProcessStartInfo("/usr/bin/python3", Path.Combine(root, "stubs", "controller.py")) { UseShellExecute = false });
            // Waits up to 100 tries of 100 ms, about 10 seconds, for the port to accept; if it
            // never does, the constructor returns anyway and later register calls fail instead.
            for (int i = 0; i < 100 && !Listening(); i++) Thread.Sleep(100);
        }

        private static bool Listening()
        {
            try
            {
                // A successful connect is the only readiness check, and the connection is closed
                // at once.
                using (TcpClient client = new TcpClient("127.0.0.1", 502)) return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// The register number goes to the library as a decimal string; Content is returned without
        /// checking IsSuccess.
        /// </summary>
        public ushort Register(int number) => device.ReadUInt16(number.ToString()).Content;
        public float Float(int number) => device.ReadFloat(number.ToString()).Content;
        /// <summary>
        /// The first register is the high word: values 0 and 600 give 0 &lt;&lt; 16 | 600 = 600.
        /// </summary>
        public uint Long(int number) => (uint)(Register(number) << 16 | Register(number + 1));
        public void Set(int number, ushort value) => Written(device.Write(number.ToString(), value));
        public void SetFloat(int number, float value) => Written(device.Write(number.ToString(), value));
        /// <summary>
        /// Fails the test with the library's message when a write does not succeed.
        /// </summary>
        private static void Written(HslCommunication.OperateResult write) => Assert.True(write.IsSuccess, write.Message);

        public void Dispose()
        {
            if (stub != null && !stub.HasExited) stub.Kill();
        }
    }

    [CollectionDefinition("controller")]
    public class ControllerCollection : ICollectionFixture<Controller>
    {
    }

    /// <summary>
    /// Opens Form1 as a user does and closes every window after the test.
    /// </summary>
    [Collection("controller")]
    public abstract class WindowTest : IDisposable
    {
        protected readonly Controller device;

        protected WindowTest(Controller device)
        {
            this.device = device;
        }

        /// <summary>
        /// With connect true, the Connect click must show no message box and must leave
        /// WrData.Instance.Status true.
        /// </summary>
        protected Form1 Open(bool connect = true)
        {
            Form1 form = new Form1();
            form.Show();
            if (connect)
            {
                Assert.False(ShowsMessage(form.btnConnect));
                Assert.True(WrData.Instance.Status);
            }
            return form;
        }

        /// <summary>Runs the window's messages until done() or the time is up.</summary>
        protected static bool Pump(Func<bool> done, int milliseconds = 3000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Sleeping between DoEvents calls lets the form's timers fire while the test thread
            // waits; done() is checked once more at the end, so a late success still counts.
            while (!done() && watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return done();
        }

        /// <summary>Clicks, closing and counting any message box the click shows.</summary>
        protected static bool ShowsMessage(Button button)
        {
            bool shown = false;
            // A WinForms timer fires only through this thread's message loop, which a modal box
            // shown by the click keeps running; each tick closes every modal form and records that
            // one appeared.
            using (System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                closer.Tick += (s, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
                    {
                        shown = true;
                        box.Close();
                    }
                };
                closer.Start();
                button.PerformClick();
            }
            return shown;
        }

        public void Dispose()
        {
            // ToArray copies the list first because closing a form removes it from
            // Application.OpenForms.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray()) form.Close();
            // Clearing Status keeps one test's connection from carrying into the next.
            WrData.Instance.Status = false;
        }
    }
}
