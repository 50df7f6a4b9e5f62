/*
 * Check logging: readings fill lvLog, Save writes a CSV named as the new cboLog entry, Load with
 * nothing selected shows a message, Load with the entry selected restores the same rows, and
 * Delete removes both the entry and the file. UserData.Delete is checked on a folder that holds a
 * file, and a theory checks how Mode_Dd turns config.txt into two flags.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Main.Tests
{
    public class LogTests : WindowTest
    {
        private static readonly string logPath = Path.Combine(Environment.CurrentDirectory, "UserData", "Log");
        private static readonly string config = Path.Combine(Environment.CurrentDirectory, "UserData", "Config", "config.txt");

        public LogTests(Controller device) : base(device)
        {
        }

        /// <summary>
        /// Turns each ListView item into the texts of all its cells, the first cell included.
        /// </summary>
        private static string[][] Rows(ListView list)
        {
            return list.Items.Cast<ListViewItem>().Select(item => item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(cell => cell.Text).ToArray()).ToArray();
        }

        [Fact]
        public void ReadingsAreLoggedSavedLoadedAndDeleted()
        {
            device.SetFloat(32770, 44f);
            device.SetFloat(32772, 55f);
            device.SetFloat(32774, 6f);
            Form1 form = Open();
            // Emptying the log folder leaves only this test's save to be listed and checked.
            foreach (string old in Directory.GetFiles(logPath)) File.Delete(old);
            Assert.True(Pump(() => form.lvLog.Items.Count >= 2, 5000));
            string[][] saved = Rows(form.lvLog);
            // Skip(1) drops the first cell, leaving PV 44, SV 55 and OP 6 in that order.
            Assert.Equal(new[] { "44", "55", "6" }, saved[0].Skip(1));

            form.btnSave.PerformClick();
            string name = Assert.Single(form.cboLog.Items.Cast<string>());
            Assert.True(File.Exists(Path.Combine(logPath, name + ".CSV")));
            // No entry is selected yet, so Load is expected to show a message.
            Assert.True(ShowsMessage(form.btnLoad));

            form.cboLog.SelectedIndex = 0;
            form.btnLoad.PerformClick();
            Assert.Equal(saved, Rows(form.lvLog));

            form.btnDelete.PerformClick();
            Assert.Empty(form.cboLog.Items);
            Assert.False(File.Exists(Path.Combine(logPath, name + ".CSV")));

            string folder = Directory.CreateDirectory(Path.Combine(logPath, "old")).FullName;
            File.WriteAllText(Path.Combine(folder, "a.CSV"), "1,\n");
            UserData.Instance().Delete(folder);
            Assert.False(Directory.Exists(folder));
        }

        [Theory]
        [InlineData("Chinese\n", false, true)]
        [InlineData("0\n", true, false)]
        [InlineData(null, false, false)]
        public void ModeDdReadsTheConfigFile(string text, bool first, bool chinese)
        {
            // A null text deletes the file; "Chinese" expects {false, true}, "0" expects {true,
            // false}, and a missing file expects {false, false}.
            if (text == null) File.Delete(config);
            else File.WriteAllText(config, text);
            try
            {
                Assert.Equal(new[] { first, chinese }, UserData.Instance().Mode_Dd());
            }
            finally
            {
                // English is restored whichever case ran, so later tests read the same config.
                File.WriteAllText(config, "English\n");
            }
        }
    }
}
