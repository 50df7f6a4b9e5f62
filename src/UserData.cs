/*
 * Provides file helpers for the forms: reading interface flags from a config file, saving a list
 * view's rows as comma-separated lines and loading them back, listing a folder's files in a combo
 * box, and deleting a file or folder. SetPoint calls Mode_Dd each time it updates its readout
 * label.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Main
{
    public class UserData
    {
        public static UserData userData;

        /// <summary>
        /// Creates the shared instance on the first call and returns the same one afterwards. Other
        /// code can still create its own instance, as SetPoint does.
        /// </summary>
        public static UserData Instance()
        {
            if (userData == null)
            {
                userData = new UserData();
            }
            return userData;
        }

        //
        // 缺省界面配置
        //
        public bool[] Mode_Dd()
        {
            bool[] conf = new bool[2];
            // The path is relative to the current working directory, so the result depends on
            // where the process starts.
            string configPath = System.Environment.CurrentDirectory + "\\UserData\\Config\\config.txt";
            if (File.Exists(configPath))
            {
                using (StreamReader read = new StreamReader(configPath, System.Text.Encoding.Default))
                {
                    String line;
                    while ((line = read.ReadLine()) != null)
                    {
                        // Each line is matched whole: a line of exactly 0 sets conf[0], and a line
                        // of exactly Chinese sets conf[1]. Without the file, both stay false.
                        if (line == "0")
                        {
                            conf[0] = true;
                        }
                        if (line == "Chinese")
                        {
                            conf[1] = true;
                        }
                    }
                }
            }
            return conf;
        }


        /// <summary>
        /// 保存历史日志到CSV
        /// </summary>
        /// <param name="path"></param>
        /// <param name="listView"></param>
        /// <returns></returns>
        public void SaveListViewToCSV(string path, ListView listView)
        {
            // An empty list writes nothing and leaves any earlier file in place.
            if (listView.Items.Count == 0) return;

            try
            {
                FileInfo info = new FileInfo(path);
                // If the folder exists, the old file is deleted so the appending writer below
                // starts a fresh file. Otherwise the folder is created.
                if (!info.Directory.Exists) info.Directory.Create();//若无该文件夹则创造
                else info.Delete();

                using (StreamWriter writer = new StreamWriter(path, true))
                {
                    for (int i = 0; i < listView.Items.Count; i++)
                    {
                        String rowStr = "";
                        for (int j = 0; j < listView.Columns.Count; j++)
                        {
                            String value = listView.Items[i].SubItems[j].Text;

                            rowStr += value;
                            // Every cell, the last one included, is followed by a comma.
                            // GetCSVToListView strips that trailing comma when reading.
                            rowStr += ",";//保存文件是分割的逗号，生成csv可以用excel打开
                        }
                        writer.WriteLine(rowStr);

                    }
                    writer.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure while writing is shown to the user in a message box instead of being
                // thrown.
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 从CSV读取历史日志到log文件
        /// </summary>
        /// <param name="path"></param>
        /// <param name="listView"></param>
        public void GetCSVToListView(string path, ListView listView)
        {
            using (StreamReader sr = new StreamReader(path, System.Text.Encoding.Default))
            {
                foreach (string contents in File.ReadAllLines(path))
                {
                    // Example: a,b,c, becomes a,b,c and then three cells. A line with no comma
                    // makes Remove(-1) throw.
                    string[] text = contents.Remove(contents.LastIndexOf(',')).Split(',');
                    ListViewItem item = new ListViewItem(text[0]);
                    for (int i = 1; i < text.Length; i++)
                    {
                        item.SubItems.Add(text[i]);
                    }

                    listView.Items.Add(item);

                }
                sr.Close();
            }
        }
        /// <summary>
        /// 将文件检索后显示到下拉列表中
        /// </summary>
        /// <param name="path"></param>
        /// <param name="comboxlist"></param>
        public static void bindAllFiles(string path, ComboBox comboxlist)
        {
            List<string> fileNames = new List<string>();//存放搜索到的文件名
            DirectoryInfo folder = new DirectoryInfo(path); //文件路径
            FileInfo[] files = folder.GetFiles("*.*", SearchOption.TopDirectoryOnly);

            // Only the upper-case .CSV extension is stripped; other file names are listed whole.
            foreach (FileInfo file in files) fileNames.Add(file.Name.Replace(".CSV", ""));//存储至集合中
            comboxlist.DataSource = fileNames;//将集合中存储的路径绑定到combobox上
            comboxlist.SelectedIndex = -1;  //清空显示项
        }
        /// <summary>
        /// 删除制定文件
        /// </summary>
        /// <param name="path"></param>
        public void Delete(string path)
        {
            if (File.Exists(path) || Directory.Exists(path))
            {
                // The attributes tell a folder from a file. A folder is removed together with all
                // its contents.
                FileAttributes attr = File.GetAttributes(path);
                if (attr.HasFlag(FileAttributes.Directory))
                {
                    Directory.Delete(path, true);
                }
                else
                {
                    File.Delete(path);
                }
            }
            File.Delete(path);
        }
    }
}
