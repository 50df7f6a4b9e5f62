/*
 * Drive Form1's buttons against the shared device and check which registers and floats the program
 * writes and which texts it shows. Each test first writes the registers it will assert on, opens
 * the window, acts as a user would, then reads the registers back through the fixture. Register
 * values carry over from one test to the next, so seeding a register with a value unlike the
 * expected one shows that the program itself wrote the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Main.Tests
{
    public class ControllerTests : WindowTest
    {
        public ControllerTests(Controller device) : base(device)
        {
        }

        [Fact]
        public void FactoryHandsOutTheMainWindow()
        {
            Assert.IsType<Form1>(UserManagerFactory.CreateUserManager());
        }

        [Fact]
        public void ConnectEntersExternalControl()
        {
            // Clearing 23 and 273 and putting 7 in 3 means the expected 1, 1 and 0 can only come
            // from the program's writes during Connect.
            device.Set(23, 0);
            device.Set(273, 0);
            device.Set(3, 7);
            Open();
            Assert.Equal(new ushort[] { 1, 1, 0 }, new[] { device.Register(23), device.Register(273), device.Register(3) });
        }

        [Fact]
        public void ConnectWithNoControllerSaysSoAndStaysOff()
        {
            // With no listener at this address the connect fails; the variable is process-wide, so
            // finally restores it for the tests that follow.
            Environment.SetEnvironmentVariable("MODBUS_HOST", "127.0.0.2");
            try
            {
                Form1 form = Open(connect: false);
                Assert.True(ShowsMessage(form.btnConnect));
                Assert.False(WrData.Instance.Status);
                // A new Modbus object also reports false from ReadStatus while the host points
                // nowhere.
                Assert.False(new Modbus().ReadStatus());
            }
            finally
            {
                Environment.SetEnvironmentVariable("MODBUS_HOST", "127.0.0.1");
            }
        }

        [Fact]
        public void ReadingsAppearOnceASecond()
        {
            device.SetFloat(32770, 25.5f);
            device.SetFloat(32772, 60f);
            device.SetFloat(32774, 12.5f);
            device.SetFloat(1, 21.5f);
            Form1 form = Open();
            // Readings refresh on a timer, so Pump waits up to 3 s for PV; the other labels are
            // asserted right after, in the same refresh.
            Assert.True(Pump(() => form.lblPV.Text == "PV: 25.5"), form.lblPV.Text);
            Assert.Equal("SV: 60", form.lblSV.Text);
            Assert.Equal("OP: 12.5", form.lblOP.Text);
            Assert.Equal("Internal: 21.5", form.lblSensorsPV.Text);
            Assert.Equal("Status: 1", form.lblZT.Text);
            Assert.Equal("Stopped", form.lblRunning.Text);
        }

        [Fact]
        public void SetWritesTheSetpointAndStartsControl()
        {
            Form1 form = Open();
            form.txtSetPoint.Text = "80";
            form.btnSet.PerformClick();
            Assert.Equal(80f, device.Float(32772));
            // Register 273 is expected to read 0 after Set, although connecting left it at 1.
            Assert.Equal(0, device.Register(273));
        }

        [Fact]
        public void SetWithNoNumberGivesAMessageAndWritesNothing()
        {
            device.SetFloat(32772, 0f);
            Form1 form = Open();
            form.txtSetPoint.Text = "";
            // An empty setpoint must bring up a message box.
            Assert.True(ShowsMessage(form.btnSet));
            Assert.Equal(0f, device.Float(32772));
            // 273 still holds the 1 written when connecting, so the failed Set changed nothing.
            Assert.Equal(1, device.Register(273));
        }

        [Fact]
        public void OutputWritesOP()
        {
            Form1 form = Open();
            form.txtOP.Text = "42.5";
            form.btnOP.PerformClick();
            Assert.Equal(42.5f, device.Float(32774));
        }

        [Theory]
        [InlineData(0, "2.5", 1, 25)]
        [InlineData(1, "30", 2, 30)]
        public void SegmentWritesModeValueAndParameter(int set, string parameter, ushort mode, ushort written)
        {
            // Seeding 9 means the expected 0 in 8344 shows the program wrote it.
            device.Set(8344, 9);
            Form1 form = Open();
            // Index 0 with "2.5" expects mode 1 and 25 in 8338; index 1 with "30" expects mode 2
            // and 30.
            form.cboSegment.SelectedIndex = set;
            form.txtSegmentValue.Text = "100";
            form.txtSegmentParam.Text = parameter;
            form.btnSegment.PerformClick();
            Assert.Equal(mode, device.Register(8336));
            Assert.Equal(100f, device.Float(49442));
            Assert.Equal(written, device.Register(8338));
            Assert.Equal(new ushort[] { 0, 2, 0 }, new[] { device.Register(8344), device.Register(23), device.Register(273) });
        }

        [Fact]
        public void ProgramWritesEachRowAndClosesAfterTheLast()
        {
            // Seeding 9 means the expected 0 in 8352 shows the program wrote it after the last
            // row.
            device.Set(8352, 9);
            Form1 form = Open();
            form.dgvProgram.Rows.Add("100", "Speed", "1.5");
            form.dgvProgram.Rows.Add("50", "Time", "600");
            form.btnProgram.PerformClick();
            // The Speed row with 1.5 expects mode 1 and 15; the Time row below expects mode 2 in
            // 8344, 50 at 49458 and 600 as a two-register value at 49460.
            Assert.Equal(new ushort[] { 1, 15 }, new[] { device.Register(8336), device.Register(8338) });
            Assert.Equal(100f, device.Float(49442));
            Assert.Equal(2, device.Register(8344));
            Assert.Equal(50f, device.Float(49458));
            Assert.Equal(600u, device.Long(49460));
            Assert.Equal(0, device.Register(8352));
            Assert.Equal(new ushort[] { 2, 0 }, new[] { device.Register(23), device.Register(273) });
        }

        [Fact]
        public void ProgramPastSegmentSixteenMovesItsAddresses()
        {
            // Eighteen rows with SV 20 to 37: seventeen Speed rows with 0.5 and a final Time row
            // with 900, so row 17 has SV 36 and row 18 has SV 37.
            List<string> sv = Enumerable.Range(0, 18).Select(i => (20 + i).ToString()).ToList();
            List<string> mode = Enumerable.Repeat("Speed", 17).Concat(new[] { "Time" }).ToList();
            List<string> param = Enumerable.Repeat("0.5", 17).Concat(new[] { "900" }).ToList();
            device.Set(9784, 9);
            // Calls Formula_Control directly, with no window open.
            new Modbus().Formula_Control(sv, mode, param);
            // Row 17 is expected at 9768, 9770 and 52306, not in the 8336 and 49442 range the
            // earlier rows used.
            Assert.Equal(new ushort[] { 1, 5 }, new[] { device.Register(9768), device.Register(9770) });
            Assert.Equal(36f, device.Float(52306));
            Assert.Equal(2, device.Register(9776));
            Assert.Equal(37f, device.Float(52322));
            Assert.Equal(900u, device.Long(52324));
            Assert.Equal(0, device.Register(9784));
        }

        [Fact]
        public void StopLeavesExternalControl()
        {
            device.Set(3, 7);
            Form1 form = Open();
            // After connecting, the registers are set to values unlike the expected ones, so only
            // the Stop click can produce 1, 1 and 0.
            device.Set(23, 2);
            device.Set(273, 0);
            device.Set(3, 7);
            form.btnStop.PerformClick();
            Assert.Equal(new ushort[] { 1, 1, 0 }, new[] { device.Register(23), device.Register(273), device.Register(3) });
        }

        [Fact]
        public void HoldThenContinue()
        {
            Form1 form = Open();
            // The first click writes 1 to 23 and relabels the button Continue; the second writes 0
            // and relabels it Hold.
            form.btnHold.PerformClick();
            Assert.Equal(1, device.Register(23));
            Assert.Equal("Continue", form.btnHold.Text);
            form.btnHold.PerformClick();
            Assert.Equal(0, device.Register(23));
            Assert.Equal("Hold", form.btnHold.Text);
        }
    }
}
