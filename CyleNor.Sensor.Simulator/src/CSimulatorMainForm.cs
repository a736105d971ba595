/*
 * Runs the simulator window: it reads command-line options and configured ports, starts and stops
 * a CSimSensorFactory on those ports, and mirrors the simulated sensor's state in the indicator
 * controls. The factory calls back into OnSensorStateChanged from its own threads, and that
 * handler marshals to the UI thread before any control is touched. The factory stays null while
 * stopped, and every handler that talks to it checks for null first. Scene changes from the combo
 * box or the radius box go to the running factory at once. Closing the form terminates the factory
 * and then tears down the configuration and exception manager in a fixed order.
 */
using System;
using System.IO;
using System.Globalization;
using System.Windows.Forms;
using System.Drawing;
using log4net;
using CyleNor.UserInterface.Controls;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Communication;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.Tools.libc;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Imaging;

namespace CyleNor.Sensor.Simulator
{
  public partial class CSimulatorMainForm : Form
  {
    public delegate void AppendLogOutput( string text );

    /// <summary>
    /// The logger name is the enum member name of EPackages.SimSensorInterface, taken through Enum.GetName
    /// rather than written as a literal.
    /// </summary>
    private readonly ILog _logger = LogManager.GetLogger( System.Enum.GetName( typeof( EPackages ), EPackages.SimSensorInterface ) );
    /// <summary>
    /// Grey shown by every indicator panel whose feature is off or undefined.
    /// </summary>
    private readonly Color _colorOff = Color.LightGray;

    // simulated sensor main class
    private CSimSensorFactory _factory = null;

    /// <summary>
    /// Holds the writer that replaces Console.Out in OnFormLoad, so console output is shown in the
    /// standard-out box.
    /// </summary>
    private CTextBoxWriter _standardOutputWriter = null;

    /// <summary>
    /// These three are set once in the constructor from the command line and read in OnFormLoad;
    /// _sceneArgs is always the sphere's default radius text.
    /// </summary>
    private readonly bool _startServer = false;
    private readonly string _sceneModel;
    private readonly string _sceneArgs;

    /// <summary>
    /// The order matters: the exception manager must exist before the error table is registered,
    /// and the configuration must exist before the fonts and default ports below read from it.
    /// </summary>
    public CSimulatorMainForm( string[] args )
    {
      // create the exception manager first...
      CExceptionManager.Create();

      // get configuration
      CConfiguration.Create();

      // and register our internal messages
      CExceptionManager.Instance.RegisterTable( CInternalErrorMessageTable.Instance );

      // set the designer generated stuff
      InitializeComponent();

      // The designer's fixed font family is replaced with the configured one at the same 15.75 pt
      // size, for every large indicator label.
      _LblBrightness.Font =
        new Font( CConfiguration.Instance.SystemSettings.FontFamily,
        15.75f, FontStyle.Regular, GraphicsUnit.Point, ( (byte)( 0 ) ) );
      _LblZoom.Font =
        new Font( CConfiguration.Instance.SystemSettings.FontFamily,
        15.75f, FontStyle.Regular, GraphicsUnit.Point, ( (byte)( 0 ) ) );

      _LblHzValue.Font =
        new Font( CConfiguration.Instance.SystemSettings.FontFamily, 15.75f );
      _LblHz.Font =
        new Font( CConfiguration.Instance.SystemSettings.FontFamily, 15.75f );

      _LblVValue.Font =
        new Font( CConfiguration.Instance.SystemSettings.FontFamily, 15.75f );
      _LblV.Font =
        new Font( CConfiguration.Instance.SystemSettings.FontFamily, 15.75f );

      _LblState.Font =
        new Font( CConfiguration.Instance.SystemSettings.FontFamily,
        15.75f, FontStyle.Regular, GraphicsUnit.Point, ( (byte)( 0 ) ) );

      _LblCamera.Font =
        new Font( CConfiguration.Instance.SystemSettings.FontFamily,
        15.75f, FontStyle.Regular, GraphicsUnit.Point, ( (byte)( 0 ) ) );
      label1.Font =
        new Font( CConfiguration.Instance.SystemSettings.FontFamily,
        15.75f, FontStyle.Regular, GraphicsUnit.Point, ( (byte)( 0 ) ) );

      // The bars are looked up by their designer Name strings, so renaming a bar in the designer
      // turns this cast into a null and fails on the next line.
      foreach ( string progressName in new string[] { "_HzProgressPos", "_HzProgressNeg", "_VProgressPos", "_VProgressNeg" } )
      {
        var prog = (ProgressBar)_PnlSensorData.Controls[progressName];
        prog.Minimum = 0;
        // max seems currently +-3 (deg/sec)
        prog.Maximum = 100;
      }

      // read command line args

      // -n: non-delayed motion (immediate step-input, no acceleration, no deceleration)
      // -s: start the server
      // -p: port number for commands
      // -e: port number for events
      // -m: sceneModel: sphere, room, room2 or room3 (default: sphere)
      //
      _startServer = false;
      // These are the defaults whenever the matching option is absent; DelayMotion is static, so
      // it affects every factory this process creates.
      CSimSensorFactory.DelayMotion = true;
      _sceneModel = "sphere";
      // Gives "10", which OnFormLoad writes over the designer's "10.0" when the scene is a sphere.
      _sceneArgs = 10.0.ToString( CultureInfo.InvariantCulture );
      int commandPort = CConfiguration.Instance.SystemSettings.TcpCmdPort;
      int eventPort = CConfiguration.Instance.SystemSettings.TcpEvtPort;

      // getopt-style loop: in "snp:e:m:" a letter followed by a colon takes a value, which is read
      // from GetOpt.Text, and -1 ends the loop. For example, "-s -p 5000 -m room2" sets
      // auto-start, command port 5000 and scene "room2".
      for ( int opt = GetOpt.GetOptions( args, "snp:e:m:" ); opt != -1; opt = GetOpt.GetOptions( args, "snp:e:m:" ) )
      {
        switch ( opt )
        {
          case 'n':
            CSimSensorFactory.DelayMotion = false;
            break;
          case 's':
            _startServer = true;
            break;
          case 'p':
            // int.Parse throws on a value that is not a number, so "-p abc" stops the form from
            // being built.
            commandPort = int.Parse( GetOpt.Text );
            break;
          case 'e':
            eventPort = int.Parse( GetOpt.Text );
            break;
          case 'm':
            // Stored as given; GetSceneKind compares case-sensitively, so "-m Room" passes here
            // but throws later in OnFormLoad.
            _sceneModel = GetOpt.Text;
            break;
        }
      }

      _TxtCommandPort.Text = commandPort.ToString( CultureInfo.InvariantCulture );
      _TxtEventPort.Text = eventPort.ToString( CultureInfo.InvariantCulture );

      // The relative path is resolved against the process's current directory, which is why the
      // full path is logged and printed.
      var info = new FileInfo( "logging-config-sim.xml" );

      log4net.Config.XmlConfigurator.Configure( info );
      _logger.Info( "using log config file: " + info.FullName );
      System.Console.WriteLine( "using log config file: " + info.FullName );

      _logger.Debug( "CSimulatorMainForm" );
    }

    /// <summary>
    /// Precondition: a factory must be running; calling this while _factory is null throws a
    /// NullReferenceException.
    /// </summary>
    public void StopSimulation()
    {
      _factory.Terminate();
      _factory = null;
    }

    private void OnBtnStopClick( object sender, EventArgs e )
    {
      _logger.Debug( "OnBtnStopClick" );

      // The null check makes Stop harmless when nothing is running; the controls are re-enabled
      // either way.
      if ( _factory != null )
      {
        StopSimulation();
        SetSensorDisconnected();
        OnAppendLogOutput( "Server stopped" );
      }

      OnUpdateControls( false );
    }

    private void OnBtnStartClick( object sender, EventArgs e )
    {
      _logger.Debug( "OnBtnStartClick" );

      // The scene comes from the combo box text, which must equal an ESceneKind member name;
      // Enum.Parse throws otherwise, and a combo with nothing selected throws on SelectedItem.
      if ( _factory == null )
      {
        var kind = (ESceneKind)Enum.Parse( typeof( ESceneKind ), _CbxModelKind.SelectedItem.ToString() );
        StartSimulation( kind );
        OnAppendLogOutput( "Server started" );
      }

      // Disabling Start and the port boxes keeps a second factory from being created on the same
      // ports while one runs.
      OnUpdateControls( true );
    }

    public void StartSimulation()
    {
      // Uses the scene from the -m option, not the combo box selection.
      StartSimulation( GetSceneKind() );
    }

    private void StartSimulation( ESceneKind scene )
    {
      // OnSensorStateChanged is handed over as the callback, so all later indicator updates arrive
      // through it.
      var factory = new CSimSensorFactory( "CSimulatorMainForm", GetPorts(), _logger, OnSensorStateChanged );
      switch ( scene )
      {
        case ESceneKind.Sphere:
          {
            // double.Parse throws if the radius box holds text that is not an invariant-culture
            // number, such as "10,5", so the server does not start.
            factory.SetScene( scene, double.Parse( _TxtRadius.Text, CultureInfo.InvariantCulture ) );
            break;
          }
        case ESceneKind.Room:
        case ESceneKind.Room2:
        case ESceneKind.Room3:
          {
            // Room scenes take no parameter, so null is passed.
            factory.SetScene( scene, null );
            break;
          }
      }
      // Start comes last, after the scene is set, so the factory starts with the chosen scene.
      factory.Start();
      _factory = factory;
    }

    private void OnUpdateControls( bool started )
    {
      if ( started )
      {
        _BtnStart.Enabled = false;
        _TxtCommandPort.Enabled = false;
        _TxtEventPort.Enabled = false;
      }
      else
      {
        _BtnStart.Enabled = true;
        _TxtCommandPort.Enabled = true;
        _TxtEventPort.Enabled = true;
      }
    }

    private int[] GetPorts()
    {
      // Order is fixed as command port then event port; int.Parse throws if either box is empty or
      // not numeric.
      int[] ports =
        new int[ 2 ]
				{
				  int.Parse(_TxtCommandPort.Text), // command port
				  int.Parse(_TxtEventPort.Text)    // event port
				};

      return ports;
    }

    private void OnAppendLogOutput( string text )
    {
      if ( InvokeRequired )
      {
        var method = new AppendLogOutput( OnAppendLogOutput );
        method.Invoke( text );
        return;
      }

      // The whole text is reassigned on each call, so the box keeps every message for the whole
      // session.
      _TxtCommunication.Text += text + Environment.NewLine;
    }

    private ESceneKind GetSceneKind()
    {
      if ( _sceneModel == "sphere" )
        return ESceneKind.Sphere;
      else if ( _sceneModel == "room" )
        return ESceneKind.Room;
      else if ( _sceneModel == "room2" )
        return ESceneKind.Room2;
      else if ( _sceneModel == "room3" )
        return ESceneKind.Room3;
      // Reached for any value other than the four lowercase names, such as "Sphere" or "cube".
      throw new ArgumentException( "unknown scene model specified: " + _sceneModel );
    }

    private void OnFormLoad( object sender, EventArgs eventArgs )
    {
      _logger.Debug( "OnFormLoad" );

      // intercept all writes to the console and output them at the standard output gui control in addition to the console
      _standardOutputWriter = new CTextBoxWriter( _TxtStandardOut );
      // Console.WriteLine calls from this point, including the factory's, are routed to the
      // standard-out box by the writer.
      System.Console.SetOut( _standardOutputWriter );

      SetSensorDisconnected();

      var mode = GetSceneKind();
      // The enum's integer value is used as the combo index, which selects the right item only
      // while ESceneKind's values line up with the items Sphere, Room, Room2, Room3 at indices 0
      // to 3.
      _CbxModelKind.SelectedIndex = (int)mode;
      // Setting the index fires the combo handler, but with no factory yet it changes nothing; the
      // radius text is set afterwards so the handler always has a selected item.
      if ( mode == ESceneKind.Sphere )
        _TxtRadius.Text = _sceneArgs;

      // Auto-start runs after the combo is filled, because OnBtnStartClick reads the kind from the
      // combo's selection.
      if ( _startServer )
        OnBtnStartClick( this, null );
    }

    private void OnFormClosing( object sender, FormClosingEventArgs e )
    {
      _logger.Debug( "OnFormClosing" );

      if ( _factory != null )
      {
        // The factory is stopped before the shared singletons below are deleted.
        _factory.Terminate();
        _factory = null;
      }

      // unregister all own messages on the exception manager
      CExceptionManager.Instance.UnregisterTable( CInternalErrorMessageTable.Instance );

      // delete the configuration
      CConfiguration.Delete();

      // delete the exception manager (must be done after unregistering error tables)
      CExceptionManager.Delete();
    }

    private void OnChkImageMessagesChanged( object sender, EventArgs e )
    {
      // A change made while stopped is not stored, so a new factory does not see the box's current
      // state until it is toggled again.
      if ( _factory != null )
        _factory.SetLogLiveImageRequests( _ChkImageMessages.Checked );
    }

    private void OnChkIgnoreLiveImageRequestsChanged( object sender, EventArgs e )
    {
      if ( _factory != null )
        _factory.SetIgnoreLiveImageRequests( _ChkIgnoreUdpRequests.Checked );
    }


    private void OnCbxModelKindSelectedIndexChanged( object sender, EventArgs e )
    {
      var mode = _CbxModelKind.SelectedItem.ToString();
      // Only text that matches an ESceneKind name exactly is accepted; anything else leaves
      // theScene as None and nothing is sent.
      var scenes = System.Enum.GetNames( typeof( ESceneKind ) );

      var theScene = ESceneKind.None;
      foreach ( var scene in scenes )
      {
        if ( scene.Equals( mode ) )
        {
          theScene = (ESceneKind)Enum.Parse( typeof( ESceneKind ), mode );
          break;
        }
      }

      if ( theScene != ESceneKind.None )
        if ( _factory != null )
          switch ( theScene )
          {
            case ESceneKind.Sphere:
              double radius;
              // TryParse silently skips text that is not a number, so typing "12.5" sends radii 1,
              // 12, 12 and 12.5 in turn, while "abc" sends nothing.
              if ( double.TryParse( _TxtRadius.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out radius ) )
                _factory.SetScene( theScene, radius );
              break;
            case ESceneKind.Room:
            case ESceneKind.Room2:
            case ESceneKind.Room3:
              _factory.SetScene( theScene, null );
              break;
          }
    }

    private void OnTxtRadiusTextChanged( object sender, EventArgs e )
    {
      // Any radius edit re-applies the whole scene through the combo handler, which needs a
      // selected item in the combo.
      OnCbxModelKindSelectedIndexChanged( sender, e );
    }

    #region Update sensor data
    private void OnSensorStateChanged( object sender, ESensorState newState )
    {
      if ( this.InvokeRequired )
      {
        // The factory calls this from its own threads; BeginInvoke queues the call to the UI
        // thread and returns without waiting.
        this.BeginInvoke( new SensorDataChangedHandler( OnSensorStateChanged ), sender, newState );
      }
      else
      {
        // A non-null sender carries the current sensor data; null means the sensor has
        // disconnected.
        if ( sender != null )
        {
          var sd = (CSimSensorData)sender;
          SetSensorConnected( sd );
        }
        else
        {
          SetSensorDisconnected();
        }
      }
    }

    private void SetSensorState( ESensorState state )
    {
      switch ( state )
      {
        case ESensorState.Undefined: _PnlState.BackColor = _colorOff; break;
        case ESensorState.Ready: _PnlState.BackColor = Color.Green; break;
        case ESensorState.Busy: _PnlState.BackColor = Color.Yellow; break;
      }
      // The tooltip shows the state name even for states that have no colour of their own.
      _ToolTip.SetToolTip( _PnlState, state.ToString() );
    }

    private string RadToString( double value )
    {
      if ( double.IsNaN( value ) )
        return "\u2212\u2212\u2212\u00b0";
      else
        return CUnitConverter.RadToGrad( value ).ToString( "0.000" ) + "\u00b0";
    }

    private void SetDirection( double hz, double v )
    {
      _LblHzValue.Text = RadToString( hz );
      _LblVValue.Text = RadToString( v );
    }

    private void SetAxisSpeed( EPositionAxis axis, EAxisState state, int vel, EPositionDirection direction )
    {
      // The prefix and suffix build the bar names, for example "_Hz" + "ProgressPos" gives
      // "_HzProgressPos".
      string prefix = axis == EPositionAxis.Horizontal ? "_Hz" : "_V";

      var progPos = ((ProgressBar)_PnlSensorData.Controls[prefix + "ProgressPos"]);
      var progNeg = ((ProgressBar)_PnlSensorData.Controls[prefix + "ProgressNeg"]);

      if ( direction == EPositionDirection.Positive )
      {
        if ( state != EAxisState.Stopped )
        {
          // A moving Hz axis in the positive direction with vel 40 fills the positive bar to 40
          // and clears the negative one. Negative vel is clamped to 0, and vel must stay at or
          // below the bar's Maximum of 100, because ProgressBar.Value throws outside Minimum to
          // Maximum.
          progPos.Value = Math.Max( vel, 0 );
          progNeg.Value = 0;
        }
        else
        {
          progPos.Value = 0;
          progNeg.Value = 0;
        }
      }
      else if ( direction == EPositionDirection.Negative )
      {
        if ( state != EAxisState.Stopped )
        {
          progPos.Value = 0;
          progNeg.Value = Math.Max( vel, 0 );
        }
        else
        {
          progPos.Value = 0;
          progNeg.Value = 0;
        }
      }
      else
      {
        // undefined -> no motion
        progPos.Value = 0;
        progNeg.Value = 0;
      }
    }

    private void SetCamera( EImageMode imageMode )
    {
      // Only LiveImageEnabled counts as camera on; every other image mode shows grey with the tooltip "Off".
      if ( imageMode == EImageMode.LiveImageEnabled )
        _PnlCamera.BackColor = Color.Green;
      else
        // colorRGB 
        _PnlCamera.BackColor = _colorOff;;
      _ToolTip.SetToolTip( _PnlCamera, imageMode == EImageMode.LiveImageEnabled ? "On" : "Off" );
    }

    private void SetLaser( ELaserMode mode )
    {
      switch ( mode )
      {
        case ELaserMode.Off: _PnlLaser.BackColor = _colorOff; break;
        case ELaserMode.Point: _PnlLaser.BackColor = Color.Yellow; break;
        case ELaserMode.Continuous: _PnlLaser.BackColor = Color.Green; break;
        case ELaserMode.Blink: _PnlLaser.BackColor = Color.Orange; break;
      }
      _ToolTip.SetToolTip( _PnlLaser, mode.ToString() );
    }

    private void SetZoom( EImageZoom zoomFactor )
    {
      switch ( zoomFactor )
      {
        // Image list indices 0 to 3 match the keys 1x.png to 8x.png; an unmatched zoom leaves the
        // previous image but still updates the tooltip.
        case EImageZoom.Wide: _ImgZoom.Image = _ImgListZoom.Images[0]; break;
        case EImageZoom.Normal: _ImgZoom.Image = _ImgListZoom.Images[1]; break;
        case EImageZoom.Tele: _ImgZoom.Image = _ImgListZoom.Images[2]; break;
        case EImageZoom.Super: _ImgZoom.Image = _ImgListZoom.Images[3]; break;
        default: break;
      }
      _ToolTip.SetToolTip( _ImgZoom, zoomFactor.ToString() );
    }

    private void SetBrightness( EImageBrightness brightness )
    {
      switch ( brightness )
      {
        // The colour gets darker for each lower level: white, 180 grey, 128 grey, then 64 grey;
        // Normal shows no colour of its own.
        case EImageBrightness.High: _PnlBrightness.BackColor = Color.White; break;
        case EImageBrightness.Middle: _PnlBrightness.BackColor = Color.FromArgb( 255, 180, 180, 180 ); break;
        case EImageBrightness.Low: _PnlBrightness.BackColor = Color.FromArgb( 255, 128, 128, 128 ); break;
        case EImageBrightness.Dark: _PnlBrightness.BackColor = Color.FromArgb( 255, 64, 64, 64 ); break;
        default: break;
      }
      _ToolTip.SetToolTip( _PnlBrightness, brightness.ToString() );
    }

    /// <summary>
    /// The whole panel is refreshed from one data snapshot on every state callback.
    /// </summary>
    private void SetSensorConnected( CSimSensorData sensorData )
    {
      SetSensorState( sensorData.State );
      SetCamera( sensorData.ImageMode );
      SetLaser( sensorData.LaserMode );
      SetDirection( sensorData.AxisData( EPositionAxis.Horizontal ).Angle, sensorData.AxisData( EPositionAxis.Vertical ).Angle );
      SetAxisSpeed( EPositionAxis.Horizontal, sensorData.AxisData( EPositionAxis.Horizontal ).State, sensorData.AxisData( EPositionAxis.Horizontal ).Velocity, sensorData.AxisData( EPositionAxis.Horizontal ).Direction );
      SetAxisSpeed( EPositionAxis.Vertical, sensorData.AxisData( EPositionAxis.Vertical ).State, sensorData.AxisData( EPositionAxis.Vertical ).Velocity, sensorData.AxisData( EPositionAxis.Vertical ).Direction );
      SetZoom( sensorData.ImageZoom );
      SetBrightness( sensorData.ImageBrightness );
    }

    private void SetSensorDisconnected()
    {
      // A freshly built data object supplies the default values that are shown when nothing is
      // connected.
      CSimSensorData data = new CSimSensorData();
      SetSensorState( data.State );
      SetDirection( data.AxisData( EPositionAxis.Horizontal ).Angle, data.AxisData( EPositionAxis.Vertical ).Angle );
      SetCamera( data.ImageMode );
      SetLaser( data.LaserMode );
      SetZoom( data.ImageZoom );
      SetBrightness( data.ImageBrightness );

      // If the default data carries a scene, the combo box and radius box are synced to it;
      // setting them fires the combo and radius handlers.
      if ( data.Scene != null )
      {
        var kind = data.Scene.Kind();
        _CbxModelKind.SelectedIndex = (int)kind;
        if ( kind == ESceneKind.Sphere )
        {
          var sphere = (CSimSphere)data.Scene;
          _TxtRadius.Visible = true;
          _TxtRadius.Text = Convert.ToString( sphere.Radius );
        }
        else
          _TxtRadius.Visible = false;
      }
    }
    #endregion
  } // CSimulatorMainForm
} // namespace CyleNor.Sensor.Simulator
