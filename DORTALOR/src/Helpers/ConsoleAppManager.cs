/*
 * Runs a console tool with redirected input and output: lines written go to its standard input,
 * and each line it prints is raised as an event. A tool that exits without EndProcess is marked
 * as crashed.
 */
using System.Diagnostics;

namespace DORTALOR.Helpers
{
    public class ConsoleAppManager
    {
        public enum CAMErrorCode
        {
            None = 0,
            ToolCrashed = 1,
        }

        private readonly string appName;
        private Process process;
        /// <summary>
        /// EndProcess sets this before it kills the tool, so the Exited handler can tell a
        /// requested stop from a crash.
        /// </summary>
        private bool ending;

        public ConsoleAppManager(string appName)
        {
            this.appName = appName;
        }

        public CAMErrorCode ErrorCode { get; private set; } = CAMErrorCode.None;

        public event EventHandler<string> StandardTextReceived;
        public event EventHandler<string> ErrorTextReceived;

        /// <summary>
        /// With waitForExit the call blocks until the tool ends, while its lines still arrive as
        /// events.
        /// </summary>
        public void Execute(string args, bool waitForExit)
        {
            process = new Process
            {
                StartInfo = { FileName = appName, Arguments = args, UseShellExecute = false, CreateNoWindow = true, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true },
                EnableRaisingEvents = true
            };
            // A null Data is passed on as well; Process raises it when the stream closes.
            process.OutputDataReceived += (s, e) => StandardTextReceived?.Invoke(this, e.Data);
            process.ErrorDataReceived += (s, e) => ErrorTextReceived?.Invoke(this, e.Data);
            process.Exited += (s, e) => { if (!ending) ErrorCode = CAMErrorCode.ToolCrashed; };
            process.Start();
            // AutoFlush makes each Write reach the tool at once instead of waiting in the buffer.
            process.StandardInput.AutoFlush = true;
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            if (waitForExit)
                process.WaitForExit();
        }

        /// <summary>
        /// Write needs Execute to have run first, because until then process is null.
        /// </summary>
        public void Write(string line)
        {
            process.StandardInput.WriteLine(line);
        }

        /// <summary>
        /// A tool that was never started or has already ended is not killed, but the end is still
        /// marked as requested.
        /// </summary>
        public void EndProcess()
        {
            ending = true;
            if (process != null && !process.HasExited)
                process.Kill();
        }
    }
}
