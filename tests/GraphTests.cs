/*
 * Check the SetPoint graph: opened from Form1 it plots the SV and PV read from the device and
 * stops adding points once closed, GetInterpolatedY treats PV as straight lines between points on
 * an OLE date axis, RefreshChart empties both series, and the first coordinate readout ends in ℃
 * when the config says Chinese.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms.DataVisualization.Charting;
using Xunit;

namespace Main.Tests
{
    public class GraphTests : WindowTest
    {
        public GraphTests(Controller device) : base(device)
        {
        }

        [Fact]
        public void GraphPlotsTheReadSVAndPV()
        {
            device.SetFloat(32770, 33f);
            device.SetFloat(32772, 70f);
            Form1 form = Open();
            form.btnGraph.PerformClick();
            Series sv = form.setPoint.T_SP.Series["SV"], pv = form.setPoint.T_SP.Series["PV"];
            // Waits up to 4 s for the newest PV point to equal 33.
            Assert.True(Pump(() => pv.Points.Count > 0 && pv.Points.Last().YValues[0] == 33, 4000));
            Assert.Equal(70, sv.Points.Last().YValues[0]);

            form.setPoint.Close();
            // The count taken after 1.5 s must not grow over the next 1.5 s, so a timer still
            // adding points after Close fails the test.
            Pump(() => false, 1500);
            int count = pv.Points.Count;
            Pump(() => false, 1500);
            Assert.Equal(count, pv.Points.Count);
        }

        [Fact]
        public void InterpolatesPVBeforeBetweenAndAfterThePoints()
        {
            SetPoint graph = new SetPoint();
            graph.T_SP.Series["PV"].Points.AddXY(10, 20);
            graph.T_SP.Series["PV"].Points.AddXY(12, 30);
            // With points at X 10 and 12, X 9 gives the first Y 20, X 11 gives 20 + (30 − 20) ×
            // (11 − 10) / (12 − 10) = 25, and X 13 gives the last Y 30.
            Assert.Equal(20, graph.GetInterpolatedY(DateTime.FromOADate(9)));
            Assert.Equal(25, graph.GetInterpolatedY(DateTime.FromOADate(11)));
            Assert.Equal(30, graph.GetInterpolatedY(DateTime.FromOADate(13)));
        }

        [Fact]
        public void ClearEmptiesBothCurves()
        {
            SetPoint graph = new SetPoint();
            graph.T_SP.Series["SV"].Points.AddXY(10, 20);
            graph.T_SP.Series["PV"].Points.AddXY(10, 30);
            graph.RefreshChart();
            Assert.Empty(graph.T_SP.Series["SV"].Points);
            Assert.Empty(graph.T_SP.Series["PV"].Points);
        }

        [Fact]
        public void FirstReadoutFollowsTheLanguage()
        {
            string config = Path.Combine(Environment.CurrentDirectory, "UserData", "Config", "config.txt");
            // The language is written before SetPoint is built, and finally restores English for
            // later tests.
            File.WriteAllText(config, "Chinese\n");
            try
            {
                Assert.EndsWith("℃", new SetPoint().lblCoordinates.Text);
            }
            finally
            {
                File.WriteAllText(config, "English\n");
            }
        }
    }
}
