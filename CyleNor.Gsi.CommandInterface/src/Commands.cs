/*
 * Represents parsed GSI commands as objects, each carrying its raw text, a command kind and a
 * sequence number assigned in creation order. Subclasses check and convert their parameters in the
 * constructor and throw CExceptionGsiCommandInterface when a function, unit, word index or value
 * is not accepted, so any command object that exists has passed its own checks. Put turns
 * fixed-point integers into radians or metres. Posit converts its two values using the unit
 * settings from CConfiguration at the moment it is built. A command that could not be parsed is
 * kept as an invalid command holding the exception that caused it.
 */
using System;
using CyleNor.Core.Configuration;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using log4net;

namespace CyleNor.Gsi.CommandInterface
{
  public abstract class CGsiCommand
  {
    /// <summary>
    /// Every command type logs through this one logger, named after the GsiInterface package value.
    /// </summary>
    protected static readonly ILog Logger = LogManager.GetLogger(Enum.GetName(typeof(EPackages), EPackages.GsiInterface));
    /// <summary>
    /// The counter is static and shared by all subclasses, so sequence numbers run across every
    /// command kind, starting at 0.
    /// </summary>
    private static int _counter;

    private readonly string _cmd;
    private readonly EGsiCommand _commandType;
    private readonly int _objCount;

    public EGsiCommand Kind
    {
      get { return _commandType; }
    }

    protected CGsiCommand(string command, EGsiCommand commandType)
    {
      _cmd = command;
      _commandType = commandType;
      // Post-increment gives the first command #0 and the next #1.
      _objCount = _counter++;
      // ToString is sealed, so this log line uses the same "#n - text" form for every subclass.
      Logger.Debug(string.Format("created new commmand: {0}", ToString()));
    }

    public sealed override string ToString()
    {
      return string.Format("#{0} - {1}", _objCount, _cmd);
    }
  }

  public class CGsiCommandEnable : CGsiCommand
  {
    public CGsiCommandEnable(string command)
      : base(command, EGsiCommand.PowerOn)
    {
    }
  }

  public class CGsiCommandEnableSilent : CGsiCommand
  {
    public CGsiCommandEnableSilent(string command)
      : base(command, EGsiCommand.PowerOnSilent)
    {
    }
  }

  public class CGsiCommandDisable : CGsiCommand
  {
    public CGsiCommandDisable(string command)
      : base(command, EGsiCommand.PowerOff)
    {
    }
  }

  /// <summary>
  /// Set stores its word index and integer value as given, without the unit conversion that Put
  /// applies.
  /// </summary>
  public class CGsiCommandSet : CGsiCommand
  {
    private readonly EGsiWordIndex _spec;
    private readonly int _value;

    public EGsiWordIndex Spec
    {
      get { return _spec; }
    }

    public int Value
    {
      get { return _value; }
    }

    public CGsiCommandSet(string command, EGsiWordIndex setSpec, int value)
      : base(command, EGsiCommand.Set)
    {
      _spec = setSpec;
      _value = value;
    }
  }

  public class CGsiCommandConf : CGsiCommand
  {
    private readonly EGsiWordIndex _spec;

    public EGsiWordIndex Spec
    {
      get { return _spec; }
    }

    public CGsiCommandConf(string command, EGsiWordIndex confSpec)
      : base(command, EGsiCommand.Conf)
    {
      _spec = confSpec;
    }
  }

  public class CGsiCommandGet : CGsiCommand
  {
    private readonly EGsiFunctionKind _functionKind;
    private readonly EGsiWordIndex[] _specs;

    public EGsiFunctionKind FunctionKind
    {
      get { return _functionKind; }
    }

    public EGsiWordIndex[] Specs
    {
      get { return _specs; }
    }

    public CGsiCommandGet(string command, EGsiFunctionKind function, EGsiWordIndex[] getSpecs)
      : base(command, EGsiCommand.Get)
    {
      // Only Immediate and Measured are accepted; any other function kind throws
      // IdeInvalidFunction before any field is set.
      switch (function)
      {
        case EGsiFunctionKind.Immediate:
        case EGsiFunctionKind.Measured:
          // An empty spec array throws IdeInvalidParameterCount; a null array fails earlier, when
          // Length is read.
          if (getSpecs.Length <= 0)
          {
            throw new CExceptionGsiCommandInterface(ID.IdeInvalidParameterCount, string.Empty, 0);
          }

          _functionKind = function;
          _specs = getSpecs;
          break;

        default:
          throw new CExceptionGsiCommandInterface(ID.IdeInvalidFunction, string.Empty, 0);
      }
    }
  }

  public class CGsiCommandPut : CGsiCommand
  {
    private readonly EGsiWordIndex _spec;
    private readonly double _value;

    public EGsiWordIndex Spec
    {
      get { return _spec; }
    }

    public double Value
    {
      get { return _value; }
    }

    /// <summary>
    /// The integer value is fixed-point, and how it is scaled depends on the word index and the
    /// unit.
    /// </summary>
    public CGsiCommandPut(string command, EGsiWordIndex putSpec, EGsiUnit unit, int value)
      : base(command, EGsiCommand.Put)
    {
      _spec = putSpec;

      if (_spec == EGsiWordIndex.HorizontalAngle)
      {
        if (unit == EGsiUnit.Gon)
        {
          // The value is in units of 1e-5 gon. For example, 10000000 becomes 100 gon, which is
          // then converted to radians.
          _value = CUnitConverter.GonToRad(value * 1e-5);
        }
        else if (unit == EGsiUnit.DegreeDecimal)
        {
          _value = CUnitConverter.GradToRad(value * 1e-5);
        }
        else
        {
          throw new CExceptionGsiCommandInterface(ID.IdeInvalidUnit, string.Empty, 0);
        }
      }
      else if (_spec == EGsiWordIndex.StationEasting || _spec == EGsiWordIndex.StationNorthing || _spec == EGsiWordIndex.StationElevation)
      {
        if (unit == EGsiUnit.Meter)
        {
          // For metres the integer counts millimetres, so 1234 becomes 1.234 m.
          _value = CUnitConverter.MmToMeter(value);
        }
        else if (unit == EGsiUnit.Feet)
        {
          // For feet the integer counts thousandths of a foot, so 1500 becomes 1.5 ft before
          // conversion to metres.
          _value = CUnitConverter.FtToMeter(value * 0.001);
        }
        else
        {
          throw new CExceptionGsiCommandInterface(ID.IdeInvalidUnit, string.Empty, 0);
        }
      }
      else
      {
        // Only the horizontal angle and the three station coordinates can be put; any other word
        // index is rejected.
        throw new CExceptionGsiCommandInterface(ID.IdeInvalidWordIndex, string.Empty, 0);
      }

      // The converted result is checked last, so a NaN from either branch is reported as a bad
      // parameter value.
      if (double.IsNaN(_value))
      {
        throw new CExceptionGsiCommandInterface(ID.IdeInvalidParameterValue, string.Empty, 0);
      }
    }
  }

  public class CGsiCommandPosit : CGsiCommand
  {
    private readonly EGsiFunctionKind _functionKind;
    private readonly double _firstValue;
    private readonly double _secondValue;

    public EGsiFunctionKind FunctionKind
    {
      get { return _functionKind; }
    }

    public double First
    {
      get { return _firstValue; }
    }

    public double Second
    {
      get { return _secondValue; }
    }

    public CGsiCommandPosit(string command, EGsiFunctionKind function, double firstValue, double secondValue)
      : base(command, EGsiCommand.Posit)
    {
      // The function kind is checked first, so an unsupported kind throws before the configuration
      // is read.
      switch (function)
      {
        case EGsiFunctionKind.AbsolutePolar:
        case EGsiFunctionKind.RelativeModel:
        case EGsiFunctionKind.RelativePolar:
        case EGsiFunctionKind.RelativeLastMeasurement:
          break;

        default:
          throw new CExceptionGsiCommandInterface(ID.IdeInvalidFunction, string.Empty, 0);
      }

      _functionKind = function;

      // For RelativeModel both values are distances in the user's configured distance unit and are
      // stored in metres. Any unit not listed, such as metres, is stored unchanged.
      if (function == EGsiFunctionKind.RelativeModel)
      {
        var dUnit = CConfiguration.Instance.UserSettings.UnitDistance;

        switch (dUnit)
        {
          case EUnitDistance.Centimeter:
            _firstValue = CUnitConverter.CmToMeter(firstValue);
            _secondValue = CUnitConverter.CmToMeter(secondValue);
            break;

          case EUnitDistance.Millimeter:
            _firstValue = CUnitConverter.MmToMeter(firstValue);
            _secondValue = CUnitConverter.MmToMeter(secondValue);
            break;

          case EUnitDistance.Foot:
          // FeetIn uses the same conversion as Foot.
          case EUnitDistance.FeetIn:
            _firstValue = CUnitConverter.FtToMeter(firstValue);
            _secondValue = CUnitConverter.FtToMeter(secondValue);
            break;

          case EUnitDistance.Yard:
            _firstValue = CUnitConverter.YdToMeter(firstValue);
            _secondValue = CUnitConverter.YdToMeter(secondValue);
            break;

          default:
            _firstValue = firstValue;
            _secondValue = secondValue;
            break;
        }
      }
      else
      {
        // For the other three kinds both values are angles in the configured angle unit and are
        // stored in radians. Gradian uses GonToRad, and every other unit uses GradToRad.
        var aUnit = CConfiguration.Instance.UserSettings.UnitAngle;

        switch (aUnit)
        {
          case EUnitAngle.GRADIAN:
            _firstValue = CUnitConverter.GonToRad(firstValue);
            _secondValue = CUnitConverter.GonToRad(secondValue);
            break;

          default:
            _firstValue = CUnitConverter.GradToRad(firstValue);
            _secondValue = CUnitConverter.GradToRad(secondValue);
            break;
        }
      }
    }
  }

  public class CGsiCommandCface : CGsiCommand
  {
    public CGsiCommandCface(string command)
      : base(command, EGsiCommand.Cface)
    {
    }
  }

  /// <summary>
  /// Stands in for text that could not be parsed into a command, so the caller still receives a
  /// command object with kind Invalid.
  /// </summary>
  public class CGsiCommandInvalid : CGsiCommand
  {
    private readonly Exception _exception;

    public Exception Exception
    {
      get { return _exception; }
    }

    public CGsiCommandInvalid(string command, Exception exception)
      : base(command, EGsiCommand.Invalid)
    {
      _exception = exception;
      // The error, with the exception attached, is logged when the object is constructed, so each
      // invalid command is logged once.
      Logger.Error(string.Format("invalid GSI command received: {0}", command), _exception);
    }
  }
}
