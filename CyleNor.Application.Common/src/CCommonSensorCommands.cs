using System;
using System.Globalization;
using CyleNor.Core.Messaging;
using CyleNor.Core.ExceptionManagement;
using CyleNor.GeoModel.Persistence;
using CyleNor.Sensor.HardwareInterface;
using log4net;
using CyleNor.Core.GeoMath;
using CyleNor.Sensor.EventInterface;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Targeting.PointFinder;
using CyleNor.Core.Imaging;

namespace CyleNor.Application.Common
{
  public static class CCommonSensorCommands
  {
    public delegate void SensorErrorCallback(int p_SensorError, Exception p_Exception);

    #region Public Methods
    /// <summary>
    /// Common handling of a sensor error. Logs the error, resets the sensor motors and shows an error popup.
    /// </summary>
    public static void HandleSensorError(string p_CommandDescription, IResponse p_SensorResponse, ILog p_Logger)
    {
      LogSensorError(p_CommandDescription, p_SensorResponse, p_Logger);
      // sure to reset all sensor motors
      CDispatcher.Instance.SendMessageAsync(new CMessageResetSensorMotors(null)).Synchronize();
      uint popupId = CPopupId.Error_SensorCommandFailed;
      string errorDetails = p_SensorResponse.ErrorCode.ToString(CultureInfo.InvariantCulture);
      switch (p_SensorResponse.ErrorCode)
      {
        case 214:
          popupId = CPopupId.Error_SensorDistanceRange;
          break;
        case 7:
        case 252:
        case 253:
          popupId = CPopupId.Error_SensorTemperature;
          break;
        case 255:
          popupId = CPopupId.Error_SensorLaserLowSignal;
          break;
        case 256:
          popupId = CPopupId.Error_SensorLaserHighSignal;
          break;
        case 257:
          popupId = CPopupId.Error_SensorLaserHighBacklight;
          break;
        case 260:
          popupId = CPopupId.Error_SensorLaserCoarse;
          break;
        case 708:
          popupId = CPopupId.Error_SensorLevFailure;
          break;
        case 3153:
          popupId = CPopupId.Error_SensorVerticalAngleRange;
          break;
        case 700:
          // No popup.
          popupId = 0;
          break;
      }

      if (popupId > 0)
      {
        CDispatcher.Instance.SendErrorMessage(popupId, errorDetails).Synchronize();
      }
    }

    /// <summary>
    /// logging helper method
    /// </summary>
    /// <param name="p_CommandDescription">description of the command</param>
    /// <param name="p_SensorResponse">sensor responce</param>
    /// <param name="p_Logger">logger</param>
    private static void LogSensorError(string p_CommandDescription, IResponse p_SensorResponse, ILog p_Logger)
    {
      p_Logger.Error(string.Format("{0}: sensor error @E{1:0000}", p_CommandDescription, p_SensorResponse.ErrorCode));
    }

    /// <summary>
    /// error output helper method
    /// </summary>
    /// <param name="p_CommandDescription">description of the command</param>
    /// <param name="p_Exception">the exception</param>
    /// <param name="p_Logger">the logger</param>
    public static void LogSensorError(string p_CommandDescription, Exception p_Exception, ILog p_Logger)
    {
      string detail = p_Exception.Message;
      uint exceptionID = 0;
      ExceptionCore exceptionCore = p_Exception as ExceptionCore;

      if (exceptionCore != null)
      {
        detail = exceptionCore.GetInternalInfo();
        exceptionID = exceptionCore.ExceptionID;
      }

      p_Logger.Error(string.Format("{0}: sensor command failed with error: ide={1} - {2}", p_CommandDescription, exceptionID, detail), p_Exception);
    }

    /// <summary>
    /// error output helper method
    /// </summary>
    /// <param name="p_CommandDescription">description of the command</param>
    /// <param name="p_Exception">the exception</param>
    /// <param name="p_Logger">the logger</param>
    public static void ShowErrorMessage(string p_CommandDescription, Exception p_Exception, ILog p_Logger)
    {
      string detail = p_Exception.Message;
      uint exceptionID = 0;
      ExceptionCore exceptionCore = p_Exception as ExceptionCore;
      string unitID = "CyleNor.Sensor.SystemInterface";
      uint popupid = 0;
      if (exceptionCore != null)
      {
        detail = exceptionCore.ExceptionID.ToString(CultureInfo.InvariantCulture);
        exceptionID = exceptionCore.ExceptionID;
        unitID = exceptionCore.UnitID;
        popupid = CExceptionManager.Instance.GetPopupId(unitID, exceptionID);
      }

      p_Logger.Error(string.Format("{0}: command failed with error: {1}", p_CommandDescription, detail), p_Exception);

      if (!CExceptionManager.Instance.IsHidden(unitID, exceptionID))
      {
        CDispatcher.Instance.SendErrorMessage(popupid, detail).Synchronize();
      }
    }

    /// <summary>
    /// handles low battery level events sent by sensor
    /// </summary>
    /// <param name="p_Sensor">empty sensor object</param>
    /// <param name="p_Event">event sent by sensor</param>
    /// <returns>true: stop further propagation</returns>
    public static bool OnSensorBatteryStateChanged(ISensor p_Sensor, ISensorEvent p_Event)
    {
      CSensorEventBatteryStateChanged e = (CSensorEventBatteryStateChanged)p_Event;
      if (e.Level <= 0)
      {
        CPopupHelper.ShowAdviceSync(null, CPopupId.Advice_SensorBatteryEmpty);
      }

      return true; //  no further propagation
    }

    /// <summary>
    /// Static method to be compatible with the Threadpool.QueueUserWorkItem delegate
    /// </summary>
    /// <param name="p_State">State object must be object[]{ILog, ISensor, EPositionAxis, angle}</param>
    public static void MoveRelative(object p_State)
    {
      object[] args = (object[])p_State;
      ILog logger = (ILog)args[0];
      ISensor sensor = (ISensor)args[1];
      EPositionAxis axis = (EPositionAxis)args[2];
      double angle = (double)args[3];
      CCommonSensorCommands.MoveRelative(logger, sensor, axis, angle);
    }

    public static void MoveRelativeNi(object p_State)
    {
      object[] args = (object[])p_State;
      ILog logger = (ILog)args[0];
      ISensor sensor = (ISensor)args[1];
      EPositionAxis axis = (EPositionAxis)args[2];
      double angle = (double)args[3];
      CCommonSensorCommands.MoveRelativeNi(logger, sensor, axis, angle, true);
    }

    /// <summary>
    /// Static method to be compatible with the Threadpool.QueueUserWorkItem delegate
    /// </summary>
    /// <param name="p_State">State object must be object[]{ILog, ISensor, EPositionAxis, EPositionDirection,velocity}</param>
    public static void MovementAccellerate(object p_State)
    {
      object[] args = (object[])p_State;
      ILog logger = (ILog)args[0];
      ISensor sensor = (ISensor)args[1];
      EPositionAxis axis = (EPositionAxis)args[2];
      EPositionDirection direction = (EPositionDirection)args[3];
      int velocity = (int)args[4];
      CCommonSensorCommands.SensorErrorCallback callBack = (CCommonSensorCommands.SensorErrorCallback)args[5];
      CCommonSensorCommands.MovementAccellerate(logger, sensor, axis, direction, velocity, callBack, true);
    }

    /// <summary>
    /// Static method to be compatible with the Threadpool.QueueUserWorkItem delegate
    /// </summary>
    /// <param name="p_State">State object must be object[]{ILog, ISensor, EPositionAxis}</param>
    public static void MovementStop(object p_State)
    {
      object[] args = (object[])p_State;
      ILog logger = (ILog)args[0];
      ISensor sensor = (ISensor)args[1];
      EPositionAxis axis = (EPositionAxis)args[2];

      CCommonSensorCommands.MovementStop(logger, sensor, axis);
    }

    /// <summary>
    /// Static method to be compatible with the Threadpool.QueueUserWorkItem delegate
    /// </summary>
    /// <param name="p_State">State object must be object[]{ILog, ISensor, ELaserMode}</param>
    public static void SetLaserMode(object p_State)
    {
      object[] args = (object[])p_State;
      ILog logger = (ILog)args[0];
      ISensor sensor = (ISensor)args[1];
      ELaserMode mode = (ELaserMode)args[2];

      CCommonSensorCommands.SetLaserMode(logger, sensor, mode);
    }

    /// <summary>
    /// Static method to be compatible with the Threadpool.QueueUserWorkItem delegate
    /// </summary>
    /// <param name="p_State">State object must be object[]{ILog, ISensor, EImageMode}</param>
    public static void SetLiveImage(object p_State)
    {
      object[] args = (object[])p_State;

      ILog logger = (ILog)args[0];
      ISensor sensor = (ISensor)args[1];
      EImageMode mode = (EImageMode)args[2];
      // optionally image mode interval
      if (args.Length > 3)
      {
        int interval = (int)args[3];
        CCommonSensorCommands.SetImageMode(logger, sensor, mode, interval);
      }
      else
      {
        CCommonSensorCommands.SetImageMode(logger, sensor, mode);
      }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Send a measure command to the sensor
    /// </summary>
    /// <param name="p_Logger">Instance of the logger to get feedback about this command</param>
    /// <param name="p_Sensor">Sensor instance to work with</param>
    /// <param name="p_ShowSensorError">Control if error messages should be handled in common way</param>
    /// <param name="p_SensorPoint">The measured point</param>
    /// <returns>Result of the async sensor command</returns>
    public static int MeasurePolar(ILog p_Logger, ISensor p_Sensor, bool p_ShowSensorError, out CSensorPoint p_SensorPoint)
    {
      p_SensorPoint = null;
      int sensorError;
      try
      {
        SyncObject<IResponse> resp = p_Sensor.MeasurePolar();
        resp.Synchronize();
        IResponse answer = resp.Result;
        sensorError = answer.ErrorCode;
        if (answer.IsError)
        {
          if (p_ShowSensorError)
          {
            HandleSensorError("MeasurePolar", answer, p_Logger);
          }
          else
          {
            LogSensorError("MeasurePolar", answer, p_Logger);
          }
        }
        else
        {
          p_SensorPoint = (CSensorPoint)(answer.Result);
        }
      }
      catch (Exception e)
      {
        LogSensorError("MeasurePolar", e, p_Logger);
        throw;
      }

      return sensorError;
    }

    /// <summary>
    /// Send a measure angle command to the sensor
    /// </summary>
    /// <param name="p_Logger">Instance of the logger to get feedback about this command</param>
    /// <param name="p_Sensor">Sensor instance to work with</param>
    /// <param name="p_ShowSensorError">Control if error messages should be handled in common way</param>
    /// <param name="p_Direction">The measured direction</param>
    /// <returns>Result of the async sensor command</returns>
    public static int MeasureAngle(ILog p_Logger, ISensor p_Sensor, bool p_ShowSensorError, out CSensorDirection p_Direction)
    {
      p_Direction = null;
      int sensorError;
      try
      {
        SyncObject<IResponse> resp = p_Sensor.MeasureAngle();
        resp.Synchronize();
        IResponse answer = resp.Result;
        sensorError = answer.ErrorCode;
        if (answer.IsError)
        {
          if (p_ShowSensorError)
          {
            HandleSensorError("MeasureAngle", answer, p_Logger);
          }
          else
          {
            LogSensorError("MeasureAngle", answer, p_Logger);
          }
        }
        else
        {
          p_Direction = (CSensorDirection)(answer.Result);
        }
      }
      catch (Exception e)
      {
        LogSensorError("MeasureAngle", e, p_Logger);
        throw;
      }

      return sensorError;
    }

    /// <summary>
    /// Sends a change face command to the sensor.
    /// </summary>
    /// <param name="p_Logger">Logger to get feedback</param>
    /// <param name="p_Sensor">The sensor instance to work with</param>
    /// <param name="p_ShowSensorError">Control of error messages handling</param>
    /// <returns>Result of the async call</returns>
    public static int ChangeFace(ILog p_Logger, ISensor p_Sensor, bool p_ShowSensorError)
    {
      int sensorError;
      try
      {
        SyncObject<IResponse> resp = p_Sensor.ChangeFace();
        resp.Synchronize();
        IResponse answer = resp.Result;
        sensorError = answer.ErrorCode;
        if (answer.IsError)
        {
          if (p_ShowSensorError)
          {
            HandleSensorError("ChangeFace", answer, p_Logger);
          }
          else
          {
            LogSensorError("ChangeFace", answer, p_Logger);
          }
        }
      }
      catch (Exception e)
      {
        LogSensorError("ChangeFace", e, p_Logger);
        throw;
      }

      return sensorError;
    }

    /// <summary>
    /// Move the sensor relative in any direction.
    /// </summary>
    /// <param name="p_Logger">Instance of the logger to get feedback about this command</param>
    /// <param name="p_Sensor">Sensor instance to work with</param>
    /// <param name="p_Axis">The axis to move</param>
    /// <param name="p_Angle">The move angle in rad</param>
    public static void MoveRelative(ILog p_Logger, ISensor p_Sensor, EPositionAxis p_Axis, double p_Angle)
    {
      try
      {
        SyncObject<IResponse> resp = p_Sensor.PositionRelative(p_Axis, p_Angle);
        resp.Synchronize();
        IResponse answer = resp.Result;
        if (answer.IsError)
        {
          HandleSensorError("MoveRelative", answer, p_Logger);
        }
      }
      catch (Exception e)
      {
        LogSensorError("MoveRelative", e, p_Logger);
      }
    }

    /// <summary>
    /// Move the sensor relative for any direction.
    /// </summary>
    /// <param name="p_Logger">Instance of the logger to get feedback about this command</param>
    /// <param name="p_Sensor">Sensor instance to work with</param>
    /// <param name="p_Hz">Horizontal angle difference in rad</param>
    /// <param name="p_V">Vertical angle difference in rad</param>
    /// <param name="p_ShowErrorMessage">Control if error messages should be handled in common way</param>
    /// <returns>Result of the async sensor command</returns>
    public static int MoveRelative(ILog p_Logger, ISensor p_Sensor, double p_Hz, double p_V, bool p_ShowErrorMessage)
    {
      int sensorError;
      try
      {
        SyncObject<IResponse> resp = p_Sensor.PositionRelative(p_Hz, p_V);

        resp.Synchronize();
        IResponse answer = resp.Result;
        sensorError = answer.ErrorCode;
        if (answer.IsError)
        {
          if (p_ShowErrorMessage)
          {
            HandleSensorError("MoveRelative", answer, p_Logger);
          }
          else
          {
            LogSensorError("MoveRelative", answer, p_Logger);
          }
        }
      }
      catch (Exception e)
      {
        LogSensorError("MoveRelative", e, p_Logger);
        throw;
      }

      return sensorError;
    }

    /// <summary>
    /// Move the sensor relative for any direction.
    /// </summary>
    /// <param name="p_Logger">Instance of the logger to get feedback about this command</param>
    /// <param name="p_Sensor">Sensor instance to work with</param>
    /// <param name="p_Axis">The axis to move</param>
    /// <param name="p_Angle">The move angle in rad</param>
    /// <param name="p_ShowErrorMessage">Control if error messages should be handled in common way</param>
    public static void MoveRelativeNi(ILog p_Logger, ISensor p_Sensor, EPositionAxis p_Axis, double p_Angle, bool p_ShowErrorMessage)
    {
      try
      {
        SyncObject<IResponse> resp = p_Sensor.PositionRelativeNi(p_Axis, p_Angle);

        resp.Synchronize();
        IResponse answer = resp.Result;
        if (answer.IsError)
        {
          if (p_ShowErrorMessage)
          {
            HandleSensorError("MoveRelative:", answer, p_Logger);
          }
        }
      }
      catch (Exception e)
      {
        LogSensorError("MoveRelative:", e, p_Logger);
      }
    }

    /// <summary>
    /// Move sensor to any direction.
    /// </summary>
    /// <param name="p_Logger">Instance of the logger to get feedback about this command</param>
    /// <param name="p_Sensor">Sensor instance to work with</param>
    /// <param name="p_Hz">Horizontal angle in rad</param>
    /// <param name="p_V">Vertical angle in rad</param>
    /// <param name="p_ShowErrorMessage">Control if error messages should be handled in common way</param>
    /// <returns>Result of the async sensor command</returns>
    public static int MoveAbsolute(ILog p_Logger, ISensor p_Sensor, double p_Hz, double p_V, bool p_ShowErrorMessage)
    {
      int sensorError;
      try
      {
        SyncObject<IResponse> resp = p_Sensor.PositionAbsolute(p_Hz, p_V);

        resp.Synchronize();
        IResponse answer = resp.Result;
        sensorError = answer.ErrorCode;
        if (answer.IsError)
        {
          if (p_ShowErrorMessage)
          {
            HandleSensorError("MoveAbsolute", answer, p_Logger);
          }
          else
          {
            LogSensorError("MoveAbsolute", answer, p_Logger);
          }
        }
      }
      catch (Exception e)
      {
        LogSensorError("PositionAbsolute", e, p_Logger);
        throw;
      }

      return sensorError;
    }

    /// <summary>
    /// Move sensor to any direction.
    /// </summary>
    /// <param name="p_Logger">Instance of the logger to get feedback about this command</param>
    /// <param name="p_Sensor">Sensor instance to work with</param>
    /// <param name="p_Axis">The axis to move</param>
    /// <param name="p_Direction">The direction of the movement</param>
    /// <param name="p_Velocity">The velocity of the movement in u/s</param>
    /// <param name="p_ErrorCallback">Callback to call in case of en error</param>
    /// <param name="p_ShowErrorMessage">Control if error messages should be handled in common way</param>
    public static void MovementAccellerate(ILog p_Logger, ISensor p_Sensor, EPositionAxis p_Axis, EPositionDirection p_Direction, int p_Velocity, SensorErrorCallback p_ErrorCallback, bool p_ShowErrorMessage)
    {
      try
      {
        SyncObject<IResponse> resp = p_Sensor.PositionAccelerate(p_Axis, p_Velocity, p_Direction);

        resp.Synchronize();
        IResponse answer = resp.Result;
        if (answer.IsError)
        {
          if (p_ErrorCallback != null)
          {
            p_ErrorCallback(answer.ErrorCode, null);
          }

          if (p_ShowErrorMessage)
          {
            HandleSensorError("Accellerate", answer, p_Logger);
          }
          else
          {
            LogSensorError("Accellerate", answer, p_Logger);
          }
        }
      }
      catch (Exception e)
      {
        if (p_ErrorCallback != null)
        {
          p_ErrorCallback(0, e);
        }

        LogSensorError("Accellerate", e, p_Logger);
      }
    }

    /// <summary>
    /// Stops the movement in the given axis.
    /// </summary>
    /// <param name="p_Logger">Instance of the logger to get feedback about this command</param>
    /// <param name="p_Sensor">Sensor instance to work with</param>
    /// <param name="p_Axis">axis to stop</param>
    public static void MovementStop(ILog p_Logger, ISensor p_Sensor, EPositionAxis p_Axis)
    {
      try
      {
        SyncObject<IResponse> resp = p_Sensor.PositionStop(p_Axis);

        resp.Synchronize();
        IResponse answer = resp.Result;
        if (answer.IsError)
        {
          HandleSensorError("Stop", answer, p_Logger);
        }
      }
      catch (Exception e)
      {
        LogSensorError("Stop", e, p_Logger);
      }
    }

    /// <summary>
    /// Sets the laser mode of the sensor.
    /// </summary>
    /// <param name="p_Logger">Instance of the logger to get feedback about this command</param>
    /// <param name="p_Sensor">Sensor instance to work with</param>
    /// <param name="p_Mode">The type of measurements you want to do</param>
    public static void SetLaserMode(ILog p_Logger, ISensor p_Sensor, ELaserMode p_Mode)
    {
      try
      {
        SyncObject<IResponse> resp = p_Sensor.SetLaserMode(p_Mode);

        resp.Synchronize();
        IResponse answer = resp.Result;
        if (answer.IsError)
        {
          HandleSensorError("SetLaserMode", answer, p_Logger);
        }
      }
      catch (Exception e)
      {
        LogSensorError("SetLaserMode", e, p_Logger);
      }
    }

    /// <summary>
    /// Sets the image mode of the sensor
    /// </summary>
    /// <param name="p_Logger">Logger to get feedback about this command</param>
    /// <param name="p_Sensor">Sensor instance to work with</param>
    /// <param name="p_Mode">Mode to set to</param>
    public static void SetImageMode(ILog p_Logger, ISensor p_Sensor, EImageMode p_Mode)
    {
      try
      {
        SyncObject<IResponse> resp = p_Sensor.SetImageMode(p_Mode);

        resp.Synchronize(2000);
        IResponse answer = resp.Result;
        if (answer.IsError)
        {
          HandleSensorError("SetImageMode", answer, p_Logger);
        }
      }
      catch (Exception e)
      {
        LogSensorError("SetImageMode", e, p_Logger);
      }
    }

    public static void SetImageMode(ILog p_Logger, ISensor p_Sensor, EImageMode p_Mode, int p_Interval)
    {
      try
      {
        SyncObject<IResponse> resp = p_Sensor.SetImageMode(p_Mode, p_Interval);

        resp.Synchronize(2000);
        IResponse answer = resp.Result;
        if (answer.IsError)
        {
          HandleSensorError("SetImageMode", answer, p_Logger);
        }
      }
      catch (Exception e)
      {
        LogSensorError("SetImageMode", e, p_Logger);
      }
    }

    /// <summary>
    /// Sets the image zoom of the sensor
    /// </summary>
    /// <param name="p_Logger">Logger to get feedback about this command</param>
    /// <param name="p_Sensor">Sensor instance to work with</param>
    /// <param name="p_Zoom">Value to set to</param>
    public static void SetImageZoom(ILog p_Logger, ISensor p_Sensor, EImageZoom p_Zoom)
    {
      try
      {
        SyncObject<IResponse> resp = p_Sensor.SetImageZoom(p_Zoom);
        resp.Synchronize();
        IResponse answer = resp.Result;
        if (answer.IsError)
        {
          HandleSensorError("SetImageZoom", answer, p_Logger);
        }
      }
      catch (Exception e)
      {
        LogSensorError("SetImageZoom", e, p_Logger);
      }
    }

    /// <summary>
    /// Sets the level mode of the sensor
    /// </summary>
    /// <param name="p_Logger">Logger to get feedback about this command</param>
    /// <param name="p_Sensor">Sensor instance to work with</param>
    /// <param name="p_Mode">Mode to set to</param>
    /// <param name="p_ShowSensorError">Control if error messages should be handled in common way</param>
    /// <returns>Result of the async sensor command</returns>
    public static int SetLevelMode(ILog p_Logger, ISensor p_Sensor, ELevelMode p_Mode, bool p_ShowSensorError)
    {
      int sensorError;
      try
      {
        SyncObject<IResponse> resp = p_Sensor.SetLevelMode(p_Mode);

        resp.Synchronize();
        IResponse answer = resp.Result;
        sensorError = answer.ErrorCode;
        if (answer.IsError)
        {
          if (p_ShowSensorError)
          {
            HandleSensorError("SetLevelMode", answer, p_Logger);
          }
          else
          {
            LogSensorError("SetLevelMode", answer, p_Logger);
          }
        }
      }
      catch (Exception e)
      {
        LogSensorError("SetLevelMode", e, p_Logger);
        throw;
      }

      return sensorError;
    }

    /// <summary>
    /// Set a sensor value. The supported data types depends on the sensor. 
    /// Please check the description of EDataIdentifier and the sensor documentation.
    /// </summary>
    /// <typeparam name="T">typeof supported data type</typeparam>
    /// <param name="p_Logger">Logger to get feedback about this command</param>
    /// <param name="p_Sensor">Sensor instance to work with</param>
    /// <param name="p_DataIdentifier">data to set</param>
    /// <param name="p_Value">value to set</param>
    /// <param name="p_ShowSensorError">Control if error messages should be handled in common way</param>
    /// <returns>Result of the async sensor command</returns>
    public static int SetValue<T>(ILog p_Logger, ISensor p_Sensor, EDataIdentifier p_DataIdentifier, T p_Value, bool p_ShowSensorError)
    {
      int sensorError;
      try
      {
        if (p_Sensor != null)
        {
          SyncObject<IResponse> resp = p_Sensor.SetValue<T>(p_DataIdentifier, p_Value);
          resp.Synchronize();
          IResponse answer = resp.Result;
          sensorError = answer.ErrorCode;
          if (answer.IsError)
          {
            if (p_ShowSensorError)
            {
              HandleSensorError(string.Format("SetValue {0} {1}", p_DataIdentifier.ToString(), p_Value), answer, p_Logger);
            }
            else
            {
              LogSensorError(string.Format("SetValue {0} {1}", p_DataIdentifier.ToString(), p_Value), answer, p_Logger);
            }
          }
        }
        else
        {
          sensorError = -1;
        }
      }
      catch (Exception e)
      {
        LogSensorError(string.Format("SetValue {0}", p_Value), e, p_Logger);
        throw;
      }

      return sensorError;
    }

    /// <summary>
    /// Get a sensor value. The supported data types depends on the sensor. 
    /// Please check the description of EDataIdentifier and the sensor documentation.
    /// </summary>
    /// <typeparam name="T">typeof supported data type</typeparam>
    /// <param name="p_Logger">logger for error outputs</param>
    /// <param name="p_Sensor">The sensor instance to work with</param>
    /// <param name="p_DataIdentifier">The requested data</param>
    /// <param name="p_Default">Default value, returned in case of unsupported data or an error</param>
    /// <returns>The sensor value or the default value</returns>
    public static T GetValue<T>(ILog p_Logger, ISensor p_Sensor, EDataIdentifier p_DataIdentifier, T p_Default)
    {
      T returnValue = p_Default;
      try
      {
        if (p_Sensor != null)
        {
          SyncObject<IResponse> resp = p_Sensor.GetValue(p_DataIdentifier);
          resp.Synchronize();
          IResponse answer = resp.Result;
          if (!answer.IsError)
          {
            returnValue = (T)answer.Result;
          }
          else
          {
            HandleSensorError("GetValue", answer, p_Logger);
          }
        }
      }
      catch (ExceptionCore e)
      {
        LogSensorError("GetValue", e, p_Logger);
      }
      catch (InvalidCastException e)
      {
        LogSensorError("GetValue", e, p_Logger);
      }

      return returnValue;
    }

    /// <summary>
    /// Converts a movement direction of the view (joystick, step buttons, remote keys) into the sensor axis and
    /// its direction. Right turns the horizontal axis positive. The vertical angle counts from the zenith and
    /// runs the other way in face two, so up is negative in face one and positive in face two.
    /// None and All give both axes.
    /// </summary>
    /// <param name="p_MovementDirection">The direction of the movement in the view</param>
    /// <param name="p_Face">The current face of the sensor</param>
    /// <param name="p_Axis">The axis to move</param>
    /// <param name="p_Direction">The direction of the axis</param>
    public static void ConvertMovementDirection(ESensorMovementDirection p_MovementDirection, EPositionFace p_Face, out EPositionAxis p_Axis, out EPositionDirection p_Direction)
    {
      switch (p_MovementDirection)
      {
        case ESensorMovementDirection.Left:
          p_Axis = EPositionAxis.Horizontal;
          p_Direction = EPositionDirection.Negative;
          break;
        case ESensorMovementDirection.Right:
          p_Axis = EPositionAxis.Horizontal;
          p_Direction = EPositionDirection.Positive;
          break;
        case ESensorMovementDirection.Up:
          p_Axis = EPositionAxis.Vertical;
          p_Direction = (p_Face == EPositionFace.Two) ? EPositionDirection.Positive : EPositionDirection.Negative;
          break;
        case ESensorMovementDirection.Down:
          p_Axis = EPositionAxis.Vertical;
          p_Direction = (p_Face == EPositionFace.Two) ? EPositionDirection.Negative : EPositionDirection.Positive;
          break;
        default:
          p_Axis = EPositionAxis.Both;
          p_Direction = EPositionDirection.Positive;
          break;
      }
    }
    #endregion
  }
}
