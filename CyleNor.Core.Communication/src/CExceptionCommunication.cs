using System;

using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Core.Communication
{
  /// <summary> Exception for errors in the <see cref="CyleNor.Core.Communication"/> assembly. </summary>
  /// <remarks> This type specializes <see cref="ExceptionError"/> to support the Location lookup of
  /// descriptive text and suggestions for the exception.</remarks>
  /// \ingroup exceptions
  public class CExceptionCommunication : ExceptionError
  {
    public CExceptionCommunication(uint p_ExceptionID)
      : base(ID.Id, p_ExceptionID, null)
    {
    }

    public CExceptionCommunication(uint p_ExceptionID, Exception p_InnerException)
      : base(ID.Id, p_ExceptionID, p_InnerException)
    {
    }
  }
}
