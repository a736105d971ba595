/*
 * Pairs each axis in the inherited AxesToMove with its Angle value for a relative position
 * command. Hardware-dependent subclasses are meant to override the default Execute shown here.
 */
using System.Collections.Generic;

using CyleNor.Core.Communication;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.CommandInterface
{
    public abstract class CCmdPositionRelative
        : CCmdPosition
    {
        public Dictionary<EPositionAxis, double> AnglesToMove
        {
            get
            {
                // Each read of the property returns a freshly built dictionary, so callers cannot
                // change what the next read sees.
                Dictionary<EPositionAxis, double> l_AnglesToMove = new Dictionary<EPositionAxis, double>();
                foreach (EPositionAxis l_Axes in AxesToMove)
                {
                    // A repeated axis in AxesToMove makes Add throw instead of overwriting the
                    // earlier entry.
                    l_AnglesToMove.Add(l_Axes, Angle(l_Axes));
                }
                return l_AnglesToMove;
            }
        }
        public CCmdPositionRelative(string p_CommandStr, ECommand p_Command, Dictionary<EDataIdentifier, CToken> p_Params)
            : base(p_CommandStr, p_Command, p_Params)
        {
        }

        //override this in hardware dependent classes
        public override CMessage Execute(StateMachineContext p_Context)
        {
            // Unless a subclass overrides Execute, every call returns this same reply and ignores
            // p_Context.
            return new CMessage("pr: !", string.Empty);
        }
    }
}
