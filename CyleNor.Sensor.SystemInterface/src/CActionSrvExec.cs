/*
 * Action with ID 22 that sends the Command string as-is to the command interpreter's SrvExec call
 * and returns its sync object.
 */
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Sensor.SystemInterface
{
	internal class CActionSrvExec : Action
	{
		public const uint ActionID = 22u;

		/// <summary>
		/// Null until assigned; whatever value is held is forwarded without any check.
		/// </summary>
		private string _Command;

		public string Command
		{
			get
			{
				return _Command;
			}
			set
			{
				_Command = value;
			}
		}

		public CActionSrvExec(StateMachineContext p_Context)
			: base(ActionID, p_Context)
		{
		}

		protected override SyncObject ExecuteAction()
		{
			CSensorImplementation cSensorImplementation = (CSensorImplementation)_Context;
			return cSensorImplementation.CommandInterpreter.SrvExec(Command);
		}
	}
}
