using System;
using log4net;

namespace CyleNor.Core.ExceptionManagement
{
    /// <summary>
    /// Defines the baseclass for all exceptions that are used in the scan system.
    /// </summary>
    public abstract class ExceptionCore : Exception
    {
        /// <summary>
        /// The identifier of the ipl where the exception was thrown
        /// </summary>
        private readonly string _UnitID;

        /// <summary>
        /// Identifier of the exception
        /// </summary>
        private readonly uint _ExceptionID;

        /// <summary>
        /// The identifier of the ipl where the exception was thrown
        /// </summary>
        public string UnitID { get { return this._UnitID; } }

        /// <summary>
        /// Identifier of the exception
        /// </summary>
        public uint ExceptionID { get { return this._ExceptionID; } }

        protected ILog Logger
        {
            get
            {
                string[] l_StringParts = _UnitID.Split('.');
                string l_LoggerName = l_StringParts[l_StringParts.Length - 1];

                return LogManager.GetLogger(l_LoggerName);
            }
        }

        protected ExceptionCore(string p_UnitID, uint p_ExceptionID) : this(p_UnitID, p_ExceptionID, null) { }

        protected ExceptionCore(string p_UnitID, uint p_ExceptionID, Exception p_InnerException) : base(p_UnitID + "." + p_ExceptionID, p_InnerException)
        {
            this._UnitID = p_UnitID;
            this._ExceptionID = p_ExceptionID;

            LogException();
        }

        private void LogException()
        {
            this.Logger.Error(String.Format("raised exception ide={0}: {1}", this._ExceptionID, this.GetInternalInfo()));
        }

        //
        // IPL specific exception must overwrite this method.
        //
        public virtual string GetInternalInfo()
        {
            if (CExceptionManager.Instance == null)
            {
                return String.Format("UnitId={0} ExceptionId={1}", this._UnitID, this._ExceptionID);
            }
            else
            {
                return CExceptionManager.Instance.GetErrorText(this._UnitID, this._ExceptionID);
            }
        }

        /// <summary>
        /// Describes the exceptions error code/message using the format UnitID.ExceptionID.
        /// </summary>
        /// <returns>
        /// A string in the format UnitId.ExceptionId identifing the exception
        /// </returns>
        public override string ToString()
        {
            return String.Format(this._UnitID + ".{0}", this._ExceptionID);
        }
    }
}
