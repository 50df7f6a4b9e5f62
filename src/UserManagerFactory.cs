/*
 * Each call returns a new Form1 as the IUserManager.
 */
using System.Windows.Forms;

namespace Main
{
    public class UserManagerFactory
    {
        public static IUserManager CreateUserManager()
        {
            return new Form1();
        }
    }
}
