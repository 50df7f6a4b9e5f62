namespace Main
{
    /// <summary>
    /// What UserManagerFactory hands out; Form1 implements it.
    /// </summary>
    public interface IUserManager
    {
    }
}
