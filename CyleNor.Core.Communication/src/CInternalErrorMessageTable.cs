using System;

using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Core.Communication
{
  /// <summary>
  ///  Implements <see cref="CErrorMessageTable"/> for this subsystem as a Singleton. 
  /// </summary>
  internal class CInternalErrorMessageTable : CErrorMessageTable
  {
    public class InternalErrorMessages
    {
      /// <summary> Error text for the "unexpected error" error message.</summary>
      public const string UnexpectedError = "unexpected error";

      /// <summary> Error text for the "no network interface available card" error message.</summary>
      public const string NoNetworkInterfaces = "no network interface found on this host";

      /// <summary> Error text for the "not all bytes could be sent" error message.</summary>
      public const string UnsentBytes = "not all bytes could be sent";
    }

    private static CInternalErrorMessageTable _Instance;
    public static CInternalErrorMessageTable Instance
    {
      get
      {
        lock (typeof (CInternalErrorMessageTable))
        {
          if (_Instance == null)
          {
            _Instance = new CInternalErrorMessageTable();
          }
        }
        return _Instance;
      }
    }

    public override CErrorMessage[] GetErrorMessages()
    {
      CErrorMessage[]
        arrError =
          new CErrorMessage[
            3]
      {
        new CErrorMessage(
          ( ID.IdeUnexpected ), 
          ( InternalErrorMessages.UnexpectedError )),
        new CErrorMessage(
          ( ID.IdeNoNetworkInterface ), 
          ( InternalErrorMessages.NoNetworkInterfaces )),
        new CErrorMessage(
          ( ID.IdeUnsentBytes ), 
          ( InternalErrorMessages.UnsentBytes ))
      };
      return arrError;
    }

    public override EPackages GetPackageId()
    {
      return ( EPackages.Communication );
    }

    public override String GetUnitId()
    {
      return ( ID.Id );
    }

    private CInternalErrorMessageTable()
    {
      CExceptionManager.Instance.AddMapping(ID.Id, this.GetPackageId());
    }
  }
}
