namespace CLCore
{
    /// <summary>
    /// How far a client folder copy has come.
    /// </summary>
    public class CloneProgress
    {
        public long CompletedBytes { get; set; }
        public long TotalBytes { get; set; }

        // A tree with no bytes is done as soon as it starts.
        public double Percentage => TotalBytes == 0 ? 100 : CompletedBytes * 100.0 / TotalBytes;
    }
}
