namespace FullScreenIxletor
{
    using System;

    /// <summary>
    /// HistoryItem
    /// </summary>
    public class HistoryItem
    {
        /// <summary>
        /// Gets or sets the Index
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Gets or sets the Fio
        /// </summary>
        public string Fio { get; set; }

        /// <summary>
        /// Gets or sets the Date
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// Gets or sets the Reason
        /// </summary>
        public string Reason { get; set; }
    }
}
