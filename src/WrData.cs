namespace Main
{
    /// <summary>
    /// State shared by the window and the reading loops.
    /// </summary>
    public class WrData
    {
        public static readonly WrData Instance = new WrData();

        /// <summary>
        /// True while connected; the reading loops stop when it turns false.
        /// </summary>
        public bool Status;
    }
}
