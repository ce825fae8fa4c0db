namespace SevenZipWrapper
{
    /// <summary>
    /// One step of an extraction or compression as reported from 7z's output.
    /// </summary>
    public class Progress
    {
        public string Destination { get; set; }
        public int ItemCount { get; set; }
        public int ItemNumber { get; set; }
        public string ItemProcessed { get; set; }
    }
}
