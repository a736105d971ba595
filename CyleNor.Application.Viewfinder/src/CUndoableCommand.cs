/*
 * Base for viewfinder commands that can be done and undone: each subclass implements Do and Undo,
 * gets the application package logger, and carries an ExecuteAsync flag fixed in the constructor.
 */
using log4net;
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Application.Viewfinder
{
    internal abstract class CUndoableCommand
    {
        #region Fields

        private readonly bool _ExecuteAsync;
        protected ILog Logger;

        #endregion

        #region Properties

        public bool ExecuteAsync
        {
            get { return _ExecuteAsync; }
        }

        #endregion

        #region Construction

        protected CUndoableCommand(bool p_ExecuteAsync)
        {
            Logger = LogManager.GetLogger(EPackages.Application.ToString());

            _ExecuteAsync = p_ExecuteAsync;
        }
        #endregion

        #region Methods

        public abstract void Do();
        public abstract void Undo();
        #endregion
    }
}
