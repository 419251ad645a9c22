// LogicalGamerIndex.cs

namespace FirecrackerHD
{
    /// <summary>
    /// The four logical gamers. LogicalGamer uses each value directly as an array position,
    /// so One to Four are 0 to 3.
    /// </summary>
    public enum LogicalGamerIndex
    {
        One,
        Two,
        Three,
        Four
    }
}
