/*
 * Supplies the exception-management framework with this package's error texts.
 * InternalErrorMessages holds the strings, and the singleton table pairs each string with an ID
 * number and reports the package and unit identifiers.
 */
using System;
using CyleNor.Core.ExceptionManagement;


namespace CyleNor.Sensor.EventInterface
{
  // internal error messages for the EventInterface package
  public class InternalErrorMessages
  {
    public const String InvalidArgument       = "invalid argument passed";
    public const String UnsupportedEvent      = "event not supported";
    public const String SyntaxError           = "syntax error";
    public const String LexicalError          = "lexical error";
    public const String InvalidParameterValue = "invalid parameter value";
    public const String InvalidUsage          = "invalid usage";
  }


  public class CInternalErrorMessageTable : CErrorMessageTable
  {
    static private CInternalErrorMessageTable _Instance;

    static public CInternalErrorMessageTable Instance
    {
      get
      {
        // Creates the single instance on first access. Locking on the type makes concurrent first
        // calls share one instance.
        lock (typeof(CInternalErrorMessageTable))
        {
          if (_Instance == null)
          {
            _Instance = new CInternalErrorMessageTable();
          }
          return _Instance;
        }
      }
    }


    private CInternalErrorMessageTable()
    {
    }


    public override CErrorMessage[] GetErrorMessages()
    {
      // A new array is built on each call. IdeUnexpected (11100) has no entry in it.
      CErrorMessage[] erroMessageTable = new CErrorMessage[]
        {
          new CErrorMessage(ID.IdeInvalidArgument,       InternalErrorMessages.InvalidArgument),
          new CErrorMessage(ID.IdeUnsupportedEvent,      InternalErrorMessages.UnsupportedEvent),
          new CErrorMessage(ID.IdeSyntaxError,           InternalErrorMessages.SyntaxError),
          new CErrorMessage(ID.IdeLexicalError,          InternalErrorMessages.LexicalError),
          new CErrorMessage(ID.IdeInvalidParameterValue, InternalErrorMessages.InvalidParameterValue),
          new CErrorMessage(ID.IdeInvalidUsage,          InternalErrorMessages.InvalidUsage),
        };
      return erroMessageTable;
    }

    public override EPackages GetPackageId()
    {
      // The base number 11100 also serves as the package identifier, through a cast to EPackages.
      return (EPackages)ID.IdeEventInterfaceBase;
    }

    public override String GetUnitId()
    {
      return ID.Id;
    }
  }
}
