// Stand-in for the host's plug-in contract (TechSmith.ExtensibilityFramework): what a share output gets and gives back.
using System;
using System.Collections.Generic;

namespace TechSmith.ExtensibilityFramework.Plugins
{
    public sealed class FileMetadata
    {
        public string FilePath { get; set; }
    }
}

namespace TechSmith.ExtensibilityFramework.Plugins.Output
{
    public interface IOutputListener
    {
        void ReportOutputProgress(int percentComplete, int stage);
    }

    public enum OutputResult
    {
        Success,
        Error,
        Canceled
    }

    public sealed class OutputResultInfo
    {
        public OutputResult Result { get; set; }
        public string Message { get; set; }
        public List<string> OutputLocations { get; set; }
        public string ClipboardData { get; set; }
        public Action OpenOutputDestinationAction { get; set; }
    }
}
