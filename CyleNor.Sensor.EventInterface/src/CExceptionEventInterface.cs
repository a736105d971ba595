/*
 * Exception thrown by the event parsers; it carries the offending input text and a character
 * position within it, reported under this package's ID.
 */
using System;
using CyleNor.Core.ExceptionManagement;


namespace CyleNor.Sensor.EventInterface
{
  public class CExceptionEventInterface : ExceptionError
  {
    private String _Input;
    private Int32 _Location;

    public String Input
    {
      get { return _Input; }
    }

    public Int32 Location
    {
      get { return _Location; }
    }


    public CExceptionEventInterface(UInt32 exceptionID, String input, Int32 location)
      : base(ID.Id, exceptionID)
    {
      _Input = input;
      _Location = location;
    }
  }
}
