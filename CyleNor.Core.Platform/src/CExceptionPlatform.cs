/*
 * Exception for a failed external process that keeps its command line, pid, exit code and output.
 * Whenever the pid is nonzero, the constructor writes these details to the error log.
 */
namespace CyleNor.Core.Platform
{
    using System;
    using CyleNor.Core.ExceptionManagement;

    #region Exception

    public class CExceptionPlatform : ExceptionError
    {
        private string _Process;
        private int _Pid;
        private int _ExitCode;
        private string _Output;

        /// <summary>
        /// Of the recorded process details, only the exit code is exposed publicly.
        /// </summary>
        public int ExitCode
        {
            get
            {
                return _ExitCode;
            }
        }

        /// <summary>
        /// Passes an empty output, so this overload never logs an output line.
        /// </summary>
        public CExceptionPlatform(uint exceptionID, string p_Proc, string p_Args, int p_Pid, int p_ExitCode)
        : this(exceptionID, p_Proc, p_Args, p_Pid, p_ExitCode, string.Empty)
        {
        }

        public CExceptionPlatform(uint exceptionID, string p_Proc, string p_Args, int p_Pid, int p_ExitCode, string p_Output)
        : base(ID.Id, exceptionID)
        {
            // The separating space means _Process is never empty, even when both parts are null or
            // empty.
            _Process = p_Proc + " " + p_Args;
            _Pid = p_Pid;
            _ExitCode = p_ExitCode;

            _Output = p_Output;

            // A pid of 0 turns off all three log lines, but the values are still stored.
            if (_Pid != 0)
            {
                if (!string.IsNullOrEmpty(_Process))
                {
                    Logger.Error(string.Format("process \"{0}\" failed", _Process));
                }

                // A zero exit code is not logged, since it does not signal failure.
                if (_ExitCode != 0)
                {
                    Logger.Error(string.Format("process pid={0} exited with code: {1}", _Pid, _ExitCode));
                }

                if (!string.IsNullOrEmpty(_Output))
                {
                    Logger.Error(string.Format("process pid={0} returned: {1}", _Pid, _Output));
                }
            }
        }
    }

    #endregion
}
