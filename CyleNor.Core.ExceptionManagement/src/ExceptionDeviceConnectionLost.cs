/*
 * Exception for a lost device connection. The parameterless form uses the exception management
 * unit id and its IdeDeviceConnectionLost ide, which the internal message table maps to a message.
 */
using System;

namespace CyleNor.Core.ExceptionManagement
{
    public class ExceptionDeviceConnectionLost : ExceptionCore
    {
        public ExceptionDeviceConnectionLost() : this(ID.Id, ID.IdeDeviceConnectionLost) { }

        public ExceptionDeviceConnectionLost(string p_UnitID, uint p_ExceptionID) : base(p_UnitID, p_ExceptionID) { }

        public ExceptionDeviceConnectionLost(string p_UnitID, uint p_ExceptionID, Exception p_NestedException) : base(p_UnitID, p_ExceptionID, p_NestedException) { }
    }
}
