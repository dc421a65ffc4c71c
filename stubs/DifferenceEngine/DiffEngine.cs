// Stand-in for the DifferenceEngine library, with only the members that the Visualizer calls
// (PathHelper.GetDifferents): a character diff of two strings reported as spans. The diff itself
// is DiffPlex's.
namespace DifferenceEngine
{
    using System.Collections;
    using DiffPlex;

    public enum DiffEngineLevel
    {
        SlowPerfect
    }

    public enum DiffResultSpanStatus
    {
        NoChange,
        Replace,
        DeleteSource,
        AddDestination
    }

    /// <summary>
    /// A run of characters: Length characters of the source from SourceIndex (-1 where the run is
    /// only in the destination, and then Length counts destination characters).
    /// </summary>
    public class DiffResultSpan
    {
        public DiffResultSpan(DiffResultSpanStatus status, int sourceIndex, int length)
        {
            Status = status;
            SourceIndex = sourceIndex;
            Length = length;
        }

        public DiffResultSpanStatus Status { get; private set; }

        public int SourceIndex { get; private set; }

        public int Length { get; private set; }
    }

    public class DiffList_CharData
    {
        public DiffList_CharData(string text)
        {
            Text = text ?? string.Empty;
        }

        internal string Text { get; private set; }
    }

    public class DiffEngine
    {
        private readonly ArrayList report = new ArrayList();

        /// <summary>
        /// Compares source with destination; DiffReport then lists the spans in source order.
        /// </summary>
        public void ProcessDiff(DiffList_CharData source, DiffList_CharData destination, DiffEngineLevel level)
        {
            report.Clear();
            int sourceIndex = 0;
            foreach (var block in Differ.Instance.CreateCharacterDiffs(source.Text, destination.Text, false).DiffBlocks)
            {
                AddSpan(DiffResultSpanStatus.NoChange, sourceIndex, block.DeleteStartA - sourceIndex);
                int replaced = System.Math.Min(block.DeleteCountA, block.InsertCountB);
                AddSpan(DiffResultSpanStatus.Replace, block.DeleteStartA, replaced);
                AddSpan(DiffResultSpanStatus.DeleteSource, block.DeleteStartA + replaced, block.DeleteCountA - replaced);
                AddSpan(DiffResultSpanStatus.AddDestination, -1, block.InsertCountB - replaced);
                sourceIndex = block.DeleteStartA + block.DeleteCountA;
            }
            AddSpan(DiffResultSpanStatus.NoChange, sourceIndex, source.Text.Length - sourceIndex);
        }

        public ArrayList DiffReport()
        {
            return report;
        }

        private void AddSpan(DiffResultSpanStatus status, int sourceIndex, int length)
        {
            if (length > 0)
            {
                report.Add(new DiffResultSpan(status, sourceIndex, length));
            }
        }
    }
}
