using System;

namespace CyleNor.Sensor.Simulator
{
  /// <summary>
  /// Starts the sensor simulator: its window reads the command line options ("-s" start the server,
  /// "-n" no motion delay, "-p" command port, "-e" event port, "-m" scene model).
  /// </summary>
  public static class Program
  {
    [STAThread]
    public static void Main( string[] args )
    {
      System.Windows.Forms.Application.Run( new CSimulatorMainForm( args ) );
    }
  } // Program
} // namespace CyleNor.Sensor.Simulator
