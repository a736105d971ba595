/*
 * Base for sensor commands. Each holds its command text, its enum value and one kind of parameter:
 * a token list, tokens keyed by data identifier, or a single string. Which kind is set depends on
 * the constructor used, and the other two are left null. Subclasses implement Execute to act on
 * the state machine context and return a response message, and format numbers with Str.
 */
using System.Collections.Generic;
using System.Globalization;

using CyleNor.Core.Communication;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.CommandInterface
{
    public abstract class CCmd
    {
        private ECommand _Command;
        private string _CommandStr;
        private List<CToken> _ValueParams;
        private Dictionary<EDataIdentifier, CToken> _DataParams;
        private string _StringParam;

        #region properties
        public string CommandStr
        {
            get { return _CommandStr; }
        }
        public ECommand Command
        {
            get { return _Command; }
        }
        public List<CToken> ValueParams
        {
            get { return _ValueParams; }
        }
        public string StringParam
        {
            get { return _StringParam; }
        }
        public Dictionary<EDataIdentifier, CToken> DataParams
        {
            get { return _DataParams; }
        }
        #endregion

        #region constructors
        /// <summary>
        /// Only ValueParams is set here; code reading a command must check which of the three
        /// parameter properties is non-null.
        /// </summary>
        public CCmd(string p_CommandStr, ECommand p_Command, List<CToken> p_ValueParams)
        {
            _CommandStr = p_CommandStr;
            _Command = p_Command;
            _ValueParams = p_ValueParams;
            _DataParams = null;
            _StringParam = null;
        }

        /// <summary>
        /// Only DataParams is set; ValueParams and StringParam stay null.
        /// </summary>
        public CCmd(string p_CommandStr, ECommand p_Command, Dictionary<EDataIdentifier, CToken> p_DataParams)
        {
            _CommandStr = p_CommandStr;
            _Command = p_Command;
            _ValueParams = null;
            _DataParams = p_DataParams;
            _StringParam = null;
        }

        /// <summary>
        /// Only StringParam is set; ValueParams and DataParams stay null.
        /// </summary>
        public CCmd(string p_CommandStr, ECommand p_Command, string p_StringParam)
        {
            _CommandStr = p_CommandStr;
            _Command = p_Command;
            _ValueParams = null;
            _DataParams = null;
            _StringParam = p_StringParam;
        }
        #endregion constructors

        /// <summary>
        /// Each subclass builds its response message from its stored parameters and the shared
        /// context.
        /// </summary>
        public abstract CMessage Execute(StateMachineContext p_Context);

        /// <summary>
        /// Formats a number of a response the way the protocol writes it.
        /// </summary>
        protected static string Str(int p_Value)
        {
            // InvariantCulture keeps the text independent of the thread's current culture
            // settings.
            return p_Value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
