/*
 * Makes Enter in the grid act like the Right arrow key, so it moves to the next cell instead of
 * doing the default Enter handling.
 */
using System.Windows.Forms;
namespace Main
{
    public class CustomDataGridView : DataGridView
    {
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData == Keys.Return)
            {
                // 将 Enter 键的行为等同于 Right 键
                return ProcessRightKey(keyData);
            }
            return base.ProcessDialogKey(keyData);
        }
    }
}
