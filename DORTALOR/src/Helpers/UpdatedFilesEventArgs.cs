using DORTALOR.Api.Model;

namespace DORTALOR.Helpers
{
    public class UpdatedFilesEventArgs : EventArgs
    {
        public int TotalFiles { get; set; }
        public DateTime UpdateFinished { get; set; }
        public List<MinionFile> CompletedFiles { get; set; }
        public long UpdateDuration { get; set; }
        public int AverageBytesPerSecond { get; set; }
    }
}
