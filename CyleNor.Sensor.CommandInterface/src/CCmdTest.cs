/*
 * Answers command-interface requests with canned replies, so the command path can be exercised
 * without hardware. Execute switches on the Command value set by the base CCmd constructor and
 * reads arguments from ValueParams (a positional list) or DataParams (an identifier-to-token
 * dictionary), depending on which constructor built the object. Each branch builds one reply
 * string, usually "prefix: payload", and wraps it in a CMessage with an empty sender. Most GET
 * replies are fixed literals, configuration values or pseudo-random numbers. SET writes only the
 * Ethernet address back into the shared configuration singleton. PIN and PUK replies come from two
 * private helpers, and several measuring branches block the calling thread for 500 ms before
 * replying.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Text;
using CyleNor.Core.Communication;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.CommandInterface{
  /// <summary>
  /// Helper class for testing the command interface from within the ProcessSM
  /// </summary>
  public class CCmdTest:CCmd{
    
    #region Constructor

    /// <summary>
    /// Standard constructor for a request containing no parameters.
    /// </summary>
    /// <param name="p_CommandStr">command string</param>
    /// <param name="p_Command">command type</param>
    public CCmdTest(string p_CommandStr, ECommand p_Command) : base(p_CommandStr, p_Command, new List<CToken>()){}

    /// <summary>
    /// Standard constructor for a request containing a value parameter.
    /// </summary>
    /// <param name="p_CommandStr">command string</param>
    /// <param name="p_Command">command type</param>
    /// <param name="p_Params">parameters</param>
    public CCmdTest(string p_CommandStr, ECommand p_Command, List<CToken> p_Params) : base(p_CommandStr, p_Command, p_Params){}

    /// <summary>
    /// Standard constructor for a request containing a string parameter.
    /// </summary>
    /// <param name="p_CommandStr">command string</param>
    /// <param name="p_Command">command type</param>
    /// <param name="p_StringParam">strings for a command</param>
    public CCmdTest(string p_CommandStr, ECommand p_Command, string p_StringParam) : base(p_CommandStr, p_Command, p_StringParam){}

    /// <summary>
    /// Standard constructor for a request containing command parameters.
    /// </summary>
    /// <param name="p_CommandStr">command string</param>
    /// <param name="p_Command">command type</param>
    /// <param name="p_Params">parameters</param>
    public CCmdTest(string p_CommandStr, ECommand p_Command, Dictionary<EDataIdentifier, CToken> p_Params) : base(p_CommandStr, p_Command, p_Params){}
    #endregion

    #region Public Methods
    /// <summary>
    /// Executes this command in the given state machine context
    /// </summary>
    /// <param name="p_Context">context to use for command execution</param>
    public override CMessage Execute(StateMachineContext p_Context) {
      // Every branch below assigns this before the single return at the end, so any new case must
      // also set it or the method will not compile.
      CMessage l_Result;
      // Every reply built here carries this empty sender, and the PIN and PUK helpers receive it
      // and pass it into their messages unchanged.
      string l_Sender = string.Empty;
      // Command comes from the base class constructor; an unlisted value falls to the default
      // branch at the end of this switch.
      switch (Command) {
        case ECommand.LOGIN:
          // LOGIN ignores any parameters and always answers with the fixed acknowledgement "a: !".
          l_Result = new CMessage("a: !", l_Sender);
          break;
        case ECommand.PIN: {
          // The first value parameter is read as a char, narrowed to its low 8 bits and cast to
          // the enum, so a char U+0141 becomes 0x41 before the cast; at least one value parameter
          // is required.
          EPinAction l_Action = (EPinAction)(byte)ValueParams[0].GetCharValue();
          // The PIN is optional. With a single value parameter it is -1, and with two or more only
          // index 1 is read.
          int l_PIN = ValueParams.Count > 1 ? ValueParams[1].GetIntValue() : -1;
          // Reply text is chosen by GetPinResponse from the action alone.
          l_Result = GetPinResponse(l_Sender, l_Action, l_PIN);
          break;
        }
        case ECommand.PUK: {
          // Same decoding as the PIN branch: the low byte of the first char picks the action, and
          // the second parameter is the optional code, defaulting to -1.
          EPukAction l_Action = (EPukAction)(byte)ValueParams[0].GetCharValue();
          int l_Puk = ValueParams.Count > 1 ? ValueParams[1].GetIntValue() : -1;
          // Reply text is chosen by GetPukResponse from the action alone.
          l_Result = GetPukResponse(l_Sender, l_Action, l_Puk);
          break;
        }
        case ECommand.SAVE_ADJUST:
          // SAVE_ADJUST requires one value parameter, read as an integer before the fixed
          // acknowledgement "sa: !" is built.
          int l_Handling = ValueParams[0].GetIntValue();
          l_Result = new CMessage("sa: !", l_Sender);
          break;
        case ECommand.SAVE_USER_CONSTRAINTS:
          // The two user-constraint commands follow the same pattern: one integer parameter is
          // read, and the reply is the fixed "suc: !" or "ruc: !".
          int l_HandlingSave = ValueParams[0].GetIntValue();
          l_Result = new CMessage("suc: !", l_Sender);
          break;
        case ECommand.RESTORE_USER_CONSTRAINTS:
          int l_HandlingRestore = ValueParams[0].GetIntValue();
          l_Result = new CMessage("ruc: !", l_Sender);
          break;
        case ECommand.GET: {
          // The requested identifier is the integer value of the first parameter cast to the enum;
          // values that match no case below reach the default branch.
          EDataIdentifier l_Identifier = (EDataIdentifier)ValueParams[0].GetIntValue();
          // Each recognised case appends the identifier number again, then a colon, then the
          // value, giving "get: <id>:<value>".
          StringBuilder l_Builder1 = new StringBuilder("get: ");
          // Seeded from the low 32 bits of the current UTC tick count; one generator serves every
          // random value in this GET.
          Random l_Ran4 = new Random((int)DateTime.UtcNow.Ticks);
          switch (l_Identifier) {
            case EDataIdentifier.ETH_PHYSICAL_ADR:
              l_Builder1.Append(ValueParams[0].GetIntValue().ToString());
              // A "#" after the colon marks a textual value; here it precedes the address held in
              // the shared configuration, so a value written by SET is read back through the same
              // property.
              l_Builder1.Append(":#");
              l_Builder1.Append(CConfiguration.Instance.SystemSettings.IPAddrEther);
              break;
            case EDataIdentifier.PORT_TCP_CMD:
              l_Builder1.Append(ValueParams[0].GetIntValue().ToString());
              l_Builder1.Append(":");
              // Port values come straight from the configuration's system settings and are
              // appended in their default text form, without "#".
              l_Builder1.Append(CConfiguration.Instance.SystemSettings.TcpCmdPort);
              break;
            case EDataIdentifier.PORT_TCP_EVT:
              l_Builder1.Append(ValueParams[0].GetIntValue().ToString());
              l_Builder1.Append(":");
              l_Builder1.Append(CConfiguration.Instance.SystemSettings.TcpEvtPort);
              break;
            case EDataIdentifier.PORT_UDP_CMD:
              l_Builder1.Append(ValueParams[0].GetIntValue().ToString());
              l_Builder1.Append(":");
              l_Builder1.Append(CConfiguration.Instance.SystemSettings.UdpCmdPort);
              break;
            case EDataIdentifier.PORT_UDP_EVT:
              l_Builder1.Append(ValueParams[0].GetIntValue().ToString());
              l_Builder1.Append(":");
              // The UDP event port always answers "0" and is not read from configuration.
              l_Builder1.Append("0");
              break;
            case EDataIdentifier.INC_SIDE_1AND5_AR:
              l_Builder1.Append(ValueParams[0].GetIntValue().ToString());
              l_Builder1.Append(":");
              // NextDouble yields a value in [0, 1), written in exponential format; 0.25 becomes
              // "2.500000e-001" with the current culture's decimal separator.
              l_Builder1.Append(l_Ran4.NextDouble().ToString("e"));
              break;
            case EDataIdentifier.PRODUCT_NAME:
              l_Builder1.Append(ValueParams[0].GetIntValue().ToString());
              l_Builder1.Append(":#");
              // Enum.GetName returns the member's own name, so the reply is "get:
              // <id>:#PRODUCT_NAME".
              l_Builder1.Append(Enum.GetName(typeof(EDataIdentifier), l_Identifier));
              break;
            case EDataIdentifier.SERIAL_NBR:
            case EDataIdentifier.LASTCALIBRATIONDATE:
            case EDataIdentifier.DEVICECONS_SIGN:
              l_Builder1.Append(ValueParams[0].GetIntValue().ToString());
              l_Builder1.Append(":");
              // Next(999999999) yields an integer from 0 to 999999998, written without "#".
              l_Builder1.Append(l_Ran4.Next(999999999).ToString());
              break;
            case EDataIdentifier.VERSION_SOFTWARELVP:
            case EDataIdentifier.VERSION_FIRMWARELSP:
            case EDataIdentifier.VERSION_FIRMWARE:
            case EDataIdentifier.VERSION_HARDWARE:
            case EDataIdentifier.A5_MODEL_NAME:
            case EDataIdentifier.A6_MODEL_NAME:
            case EDataIdentifier.A3_MODEL_NAME:
            case EDataIdentifier.A1_MODEL_NAME:
            case EDataIdentifier.A19_MODEL_NAME:
              l_Builder1.Append(ValueParams[0].GetIntValue().ToString());
              l_Builder1.Append(":");
              l_Builder1.Append("#");
              // All these version and model identifiers answer with their own enum name after "#",
              // e.g. "get: <id>:#VERSION_HARDWARE".
              l_Builder1.Append(Enum.GetName(typeof(EDataIdentifier), l_Identifier));
              break;
            case EDataIdentifier.SAVE_ADJUST:
              l_Builder1.Append(ValueParams[0].GetIntValue().ToString());
              l_Builder1.Append(":");
              // Identifier SAVE_ADJUST always answers the fixed value "0".
              l_Builder1.Append("0");
              break;
            case EDataIdentifier.EDM_TEMP:
            case EDataIdentifier.EDM_ATMO_PRESSURE:
            case EDataIdentifier.EDM_HUMIDITY:
            case EDataIdentifier.POINTINGACCURACY_V:
            case EDataIdentifier.POINTINGACCURACY_HZ:
            case EDataIdentifier.ACTUAL_V_PSD:
              l_Builder1.Append(ValueParams[0].GetIntValue().ToString());
              l_Builder1.Append(":");
              // Environmental and accuracy identifiers answer with a random double in [0, 1) in
              // exponential format.
              l_Builder1.Append(l_Ran4.NextDouble().ToString("e"));
              break;
            case EDataIdentifier.CURROPERATION:
              l_Builder1.Append(ValueParams[0].GetIntValue().ToString());
              l_Builder1.Append(":");
              // Next(10) gives 0..9, so adding 1 gives an operation number from 1 to 10.
              int l_Operation = l_Ran4.Next(10) + 1;
              l_Builder1.Append(l_Operation.ToString());
              break;
            case EDataIdentifier.BATTERYLOAD:
              l_Builder1.Append(ValueParams[0].GetIntValue().ToString());
              l_Builder1.Append(":");
              // Next(7195) gives 0..7194, so the reported load lies between 5 and 7199.
              int l_Load = l_Ran4.Next(7195) + 5;
              l_Builder1.Append(l_Load.ToString());
              break;
            case EDataIdentifier.BATTERYPOWERPERCENTAGE:
              l_Builder1.Append(ValueParams[0].GetIntValue().ToString());
              l_Builder1.Append(":");
              // Next(99) gives 0..98, so the percentage lies between 1 and 99 and never reaches 0
              // or 100.
              int l_Percentage = l_Ran4.Next(99) + 1;
              l_Builder1.Append(l_Percentage.ToString());
              break;
            case EDataIdentifier.MEASURINGMODE:
              l_Builder1.Append(ValueParams[0].GetIntValue().ToString());
              l_Builder1.Append(":");
              // Next(9) plus 1 gives a mode between 1 and 9.
              int l_Mode = l_Ran4.Next(9) + 1;
              l_Builder1.Append(l_Mode.ToString());
              break;
            case EDataIdentifier.TILTYPE:
              l_Builder1.Append(ValueParams[0].GetIntValue().ToString());
              l_Builder1.Append(":");
              // Next(2) yields only 0 or 1.
              int l_TiltType = l_Ran4.Next(2);
              l_Builder1.Append(l_TiltType.ToString());
              break;
            case EDataIdentifier.USER_INCLINE_LOW_RANGE:
            case EDataIdentifier.USER_INCLINE_UP_RANGE:
            case EDataIdentifier.MAX_INCLINE_RIGHT:
              l_Builder1.Append(ValueParams[0].GetIntValue().ToString());
              l_Builder1.Append(":");
              // Incline range identifiers answer with an integer from 0 to 999999998.
              l_Builder1.Append(l_Ran4.Next(999999999).ToString());
              break;
            case EDataIdentifier.USER_HOR_PSD:
            case EDataIdentifier.ACTUAL_HOR_PSD:
            case EDataIdentifier.DEFAULT_HOR_PSD:
              l_Builder1.Append(ValueParams[0].GetIntValue().ToString());
              l_Builder1.Append(":");
              // Horizontal PSD identifiers answer with a random double in [0, 1) in exponential
              // format.
              l_Builder1.Append(l_Ran4.NextDouble().ToString("e"));
              break;
            case EDataIdentifier.COMPENSATION_TYPE:
            case EDataIdentifier.HARDWAREKMT:
            case EDataIdentifier.AUTOCALIBRATION:
            case EDataIdentifier.BUILDINGINFO:
            case EDataIdentifier.TEMPERATURE_UNIT:
            case EDataIdentifier.ANGLE_UNIT:
            case EDataIdentifier.HZ_ZERO_DEFINITION:
            case EDataIdentifier.INVERSION:
            case EDataIdentifier.VT_ZERO_DEFINITION:
            case EDataIdentifier.MEASURING_METHOD:
              l_Builder1.Append(ValueParams[0].GetIntValue().ToString());
              l_Builder1.Append(":");
              // These setting identifiers answer 0 or 1 at random.
              l_Builder1.Append(l_Ran4.Next(2).ToString());
              break;
            case EDataIdentifier.DIST_PPM:
            case EDataIdentifier.MODE_DIST_CHANGE_TIME:
            case EDataIdentifier.CALIB_CIRCLE_LEFT_DIST:
            case EDataIdentifier.PPM1_DIST:
              l_Builder1.Append(ValueParams[0].GetIntValue().ToString());
              l_Builder1.Append(":");
              // Distance and timing identifiers answer with a random double in [0, 1).
              l_Builder1.Append(l_Ran4.NextDouble().ToString("e"));
              break;
            case EDataIdentifier.DISTANCE_RFLC:
            case EDataIdentifier.TARGET_TILT:
              l_Builder1.Append(ValueParams[0].GetIntValue().ToString());
              l_Builder1.Append(":");
              // Reflector and target-tilt identifiers also answer 0 or 1.
              l_Builder1.Append(l_Ran4.Next(2).ToString());
              break;
            case EDataIdentifier.SERIAL_NBR1:
            case EDataIdentifier.SERIAL_NBR2:
            case EDataIdentifier.VERSION_SOFTWARELVP1:
            case EDataIdentifier.VERSION_SOFTWARELVP2:
            case EDataIdentifier.VERSION_FIRMWARE1:
            case EDataIdentifier.VERSION_FIRMWARE2:
            case EDataIdentifier.A5_MODEL_NAME1:
            case EDataIdentifier.A5_MODEL_NAME2:
            case EDataIdentifier.A6_MODEL_NAME1:
            case EDataIdentifier.A6_MODEL_NAME2:
            case EDataIdentifier.A3_MODEL_NAME1:
            case EDataIdentifier.A3_MODEL_NAME2:
            case EDataIdentifier.A1_MODEL_NAME1:
            case EDataIdentifier.A1_MODEL_NAME2:
              l_Builder1.Append(ValueParams[0].GetIntValue().ToString());
              l_Builder1.Append(":");
              // The numbered serial, version and model identifiers answer with a random double
              // rather than with a name.
              l_Builder1.Append(l_Ran4.NextDouble().ToString("e"));
              break;
            default:
              // The default appends the error text directly after the prefix, with no identifier,
              // so the reply is "get: @E0996".
              l_Builder1.Append("@E0996");
              break;
          }
          // The GET reply is built only after the inner switch, so every identifier, recognised or
          // not, produces exactly one message.
          l_Result = new CMessage(l_Builder1.ToString(), l_Sender);
          break;
        }
        case ECommand.SET:
          // SET walks the dictionary given to the dictionary constructor, so each identifier
          // appears at most once per request.
          foreach (KeyValuePair<EDataIdentifier, CToken> l_Pair in DataParams) {
            EDataIdentifier l_DataIdentifier = l_Pair.Key;
            switch (l_DataIdentifier) {
              case EDataIdentifier.ETH_PHYSICAL_ADR:
                // The address is read as a string and assigned to the shared configuration
                // singleton. This is the one SET branch that changes state outside this object.
                string l_IpAddress = l_Pair.Value.GetStringValue();
                CConfiguration.Instance.SystemSettings.IPAddrEther = l_IpAddress;
                break;
              case EDataIdentifier.PORT_UDP_EVT:
                // The remaining cases read each token with the getter matching that identifier's
                // type and keep no result.
                l_Pair.Value.GetIntValue();
                break;
              case EDataIdentifier.PRODUCT_NAME:
                l_Pair.Value.GetStringValue();
                break;
              case EDataIdentifier.VERSION_SOFTWARELVP:
                l_Pair.Value.GetStringValue();
                break;
              case EDataIdentifier.VERSION_FIRMWARELSP:
                l_Pair.Value.GetStringValue();
                break;
              case EDataIdentifier.USER_INCLINE_UP_RANGE:
              case EDataIdentifier.USER_INCLINE_LOW_RANGE:
              case EDataIdentifier.MAX_INCLINE_RIGHT:
                l_Pair.Value.GetIntValue();
                break;
              case EDataIdentifier.VERSION_FIRMWARE:
                l_Pair.Value.GetStringValue();
                break;
              case EDataIdentifier.VERSION_HARDWARE:
                l_Pair.Value.GetStringValue();
                break;
              case EDataIdentifier.DIST_PPM:
              case EDataIdentifier.EDM_TEMP:
              case EDataIdentifier.EDM_ATMO_PRESSURE:
              case EDataIdentifier.USER_HOR_PSD:
              case EDataIdentifier.ACTUAL_HOR_PSD:
              case EDataIdentifier.DEFAULT_HOR_PSD:
              case EDataIdentifier.EDM_HUMIDITY:
              case EDataIdentifier.POINTINGACCURACY_V:
              case EDataIdentifier.POINTINGACCURACY_HZ:
              case EDataIdentifier.ACTUAL_V_PSD:
                // These measurement and PSD identifiers are read as doubles.
                l_Pair.Value.GetDoubleValue();
                break;
              case EDataIdentifier.COMPENSATION_TYPE:
              case EDataIdentifier.SERIAL_NBR:
              case EDataIdentifier.HARDWAREKMT:
              case EDataIdentifier.AUTOCALIBRATION:
              case EDataIdentifier.CURROPERATION:
              case EDataIdentifier.INVERSION:
              case EDataIdentifier.BATTERYLOAD:
              case EDataIdentifier.LASTCALIBRATIONDATE:
              case EDataIdentifier.BUILDINGINFO:
              case EDataIdentifier.TEMPERATURE_UNIT:
              case EDataIdentifier.ANGLE_UNIT:
              case EDataIdentifier.HZ_ZERO_DEFINITION:
              case EDataIdentifier.VT_ZERO_DEFINITION:
              case EDataIdentifier.DISTANCE_RFLC:
              case EDataIdentifier.TARGET_TILT:
              case EDataIdentifier.BATTERYPOWERPERCENTAGE:
              case EDataIdentifier.MEASURING_METHOD:
              case EDataIdentifier.MEASURINGMODE:
              case EDataIdentifier.TILTYPE:
              case EDataIdentifier.DEVICECONS_SIGN:
                // These setting, counter and serial identifiers are read as integers.
                l_Pair.Value.GetIntValue();
                break;
              case EDataIdentifier.MODE_DIST_CHANGE_TIME:
              case EDataIdentifier.CALIB_CIRCLE_LEFT_DIST:
              case EDataIdentifier.PPM1_DIST:
                // Distance-change and calibration identifiers are read as doubles.
                l_Pair.Value.GetDoubleValue();
                break;
              case EDataIdentifier.SERIAL_NBR1:
              case EDataIdentifier.SERIAL_NBR2:
              case EDataIdentifier.VERSION_SOFTWARELVP1:
              case EDataIdentifier.VERSION_SOFTWARELVP2:
              case EDataIdentifier.VERSION_FIRMWARE1:
              case EDataIdentifier.VERSION_FIRMWARE2:
              case EDataIdentifier.A5_MODEL_NAME1:
              case EDataIdentifier.A5_MODEL_NAME2:
              case EDataIdentifier.A6_MODEL_NAME1:
              case EDataIdentifier.A6_MODEL_NAME2:
              case EDataIdentifier.A3_MODEL_NAME1:
              case EDataIdentifier.A3_MODEL_NAME2:
              case EDataIdentifier.A1_MODEL_NAME1:
              case EDataIdentifier.A1_MODEL_NAME2:
                // The numbered serial, version and model identifiers are read as doubles, matching
                // the double values GET returns for them.
                l_Pair.Value.GetDoubleValue();
                break;
            }
          }
          // The reply is "set: !" whatever keys were present, including an empty dictionary;
          // identifiers with no case are skipped silently.
          l_Result = new CMessage("set: !", l_Sender);
          break;
        case ECommand.SAVE:
          // SAVE and PIN_SAVE answer with fixed acknowledgements and read no parameters.
          l_Result = new CMessage("iz: !", l_Sender);
          break;
        case ECommand.PIN_SAVE:
          l_Result = new CMessage("ib: !", l_Sender);
          break;
        case ECommand.GET_AUTOTARGETINGCIRCLE: {
          // One value parameter is required and read as an integer; the reply values below do not
          // depend on it.
          int l_Circle = ValueParams[0].GetIntValue();
          StringBuilder l_Builder1 = new StringBuilder("aci: ");
          // Yields "aci: <AT_CIRCLE_DIAMETER>:341 <AT_SECTOR_ANGLE>:239", with the identifiers
          // written as their integer values.
          l_Builder1.Append(((int)EDataIdentifier.AT_CIRCLE_DIAMETER).ToString() + ":");
          l_Builder1.Append(341);
          l_Builder1.Append(" ");
          l_Builder1.Append(((int)EDataIdentifier.AT_SECTOR_ANGLE).ToString() + ":");
          l_Builder1.Append(239);
          l_Result = new CMessage(l_Builder1.ToString(), l_Sender);
          break;
        }
        case ECommand.GET_CAMERA:
          // Camera info is fixed at width 320 and height 240: "ic: <IMAGE_WIDTH>:320
          // <IMAGE_HEIGHT>:240".
          StringBuilder l_Builder3 = new StringBuilder("ic: ");
          l_Builder3.Append(((int)EDataIdentifier.IMAGE_WIDTH).ToString());
          l_Builder3.Append(":320 ");
          l_Builder3.Append(((int)EDataIdentifier.IMAGE_HEIGHT).ToString());
          l_Builder3.Append(":240");
          l_Result = new CMessage(l_Builder3.ToString(), l_Sender);
          break;
        case ECommand.GET_LIST:
          // GET_LIST answers with the fixed acknowledgement "la: !".
          l_Result = new CMessage("la: !", l_Sender);
          break;
        case ECommand.GET_LIST_BLOCK: {
          // GET_LIST_BLOCK requires one value parameter, read as a string, and still answers the
          // fixed "lm: !".
          string l_IdentifierList = ValueParams[0].GetStringValue();
          l_Result = new CMessage("lm: !", l_Sender);
          break;
        }
        case ECommand.MEASURE:
          // Measurement replies are id:value pairs separated by single spaces. Each literal except
          // the last ends with a space, so there is no trailing blank.
          StringBuilder l_Builder4 = new StringBuilder("mi: ");
          l_Builder4.Append(((int)EDataIdentifier.DISTANCE).ToString());
          l_Builder4.Append(":1.00073e-1 ");
          l_Builder4.Append(((int)EDataIdentifier.SIDE_1).ToString());
          l_Builder4.Append(":2.98701e-2 ");
          l_Builder4.Append(((int)EDataIdentifier.SIDE_2).ToString());
          l_Builder4.Append(":2.00456e1 ");
          l_Builder4.Append(((int)EDataIdentifier.QUALITY).ToString());
          l_Builder4.Append(":5");

          l_Result = new CMessage(l_Builder4.ToString(), l_Sender);
          break;
        case ECommand.MEASURE_RAW:
          // The raw variant returns the same three values as MEASURE but without the QUALITY pair.
          StringBuilder l_Builder5 = new StringBuilder("mri: ");
          l_Builder5.Append(((int)EDataIdentifier.DISTANCE).ToString());
          l_Builder5.Append(":1.00073e-1 ");
          l_Builder5.Append(((int)EDataIdentifier.SIDE_1).ToString());
          l_Builder5.Append(":2.98701e-2 ");
          l_Builder5.Append(((int)EDataIdentifier.SIDE_2).ToString());
          l_Builder5.Append(":2.00456e1");
          l_Result = new CMessage(l_Builder5.ToString(), l_Sender);
          break;
        case ECommand.MEASURE_STATION:
          // Sleep blocks the thread running Execute for 500 ms before the reply is built, so
          // callers see a delay for this command.
          Thread.Sleep(500);
          StringBuilder l_Builder6 = new StringBuilder("ma: ");
          // Reply is "ma: <HORDIRECTION>:3.14073e-2 <VERTDIRECTION>:0.98701e0
          // <INC_CROSS>:3.14073e-2 <INC_LENGTH>:0.98701e0 <QUALITY>:5".
          l_Builder6.Append(((int)EDataIdentifier.HORDIRECTION).ToString());
          l_Builder6.Append(":3.14073e-2 ");
          l_Builder6.Append(((int)EDataIdentifier.VERTDIRECTION).ToString());
          l_Builder6.Append(":0.98701e0 ");
          l_Builder6.Append(((int)EDataIdentifier.INC_CROSS).ToString());
          l_Builder6.Append(":3.14073e-2 ");
          l_Builder6.Append(((int)EDataIdentifier.INC_LENGTH).ToString());
          l_Builder6.Append(":0.98701e0 ");
          l_Builder6.Append(((int)EDataIdentifier.QUALITY).ToString());
          l_Builder6.Append(":5");
          l_Result = new CMessage(l_Builder6.ToString(), l_Sender);
          break;
        case ECommand.MEASURE_STATION_RAW:
          // The raw station variant sleeps for the same 500 ms but reports only the two raw
          // direction values.
          Thread.Sleep(500);
          StringBuilder l_Builder7 = new StringBuilder("mra: ");
          l_Builder7.Append(((int)EDataIdentifier.HORDIRECTION_RAW).ToString());
          l_Builder7.Append(":3.14073e-2 ");
          l_Builder7.Append(((int)EDataIdentifier.VERTDIRECTION_RAW).ToString());
          l_Builder7.Append(":0.98701e0");
          l_Result = new CMessage(l_Builder7.ToString(), l_Sender);
          break;
        case ECommand.MEASURE_PROFILE: {
          // The profile reply repeats the station fields, then adds the axis distance before
          // QUALITY.
          Thread.Sleep(500);
          StringBuilder l_Builder15 = new StringBuilder("mp: ");
          l_Builder15.Append(((int)EDataIdentifier.HORDIRECTION).ToString());
          l_Builder15.Append(":3.14073e-2 ");
          l_Builder15.Append(((int)EDataIdentifier.VERTDIRECTION).ToString());
          l_Builder15.Append(":0.98701e0 ");
          l_Builder15.Append(((int)EDataIdentifier.INC_CROSS).ToString());
          l_Builder15.Append(":3.14073e-2 ");
          l_Builder15.Append(((int)EDataIdentifier.INC_LENGTH).ToString());
          l_Builder15.Append(":0.98701e0 ");
          l_Builder15.Append(((int)EDataIdentifier.DISTTOAXISETH).ToString());
          l_Builder15.Append(":2.00456e1 ");
          l_Builder15.Append(((int)EDataIdentifier.QUALITY).ToString());
          l_Builder15.Append(":5");
          l_Result = new CMessage(l_Builder15.ToString(), l_Sender);
          break;
        }
        case ECommand.MEASURE_PROFILE_RAW:
          // The raw profile variant sleeps 500 ms and returns only the axis distance.
          Thread.Sleep(500);
          StringBuilder l_Builder8 = new StringBuilder("mrd: ");
          l_Builder8.Append(((int)EDataIdentifier.DISTTOAXISETH).ToString());
          l_Builder8.Append(":2.00456e1");
          l_Result = new CMessage(l_Builder8.ToString(), l_Sender);
          break;
        case ECommand.PIN_VERIFY:
          // The PIN verify, disable and virtual-keyboard commands and START_MOVEMOTOR answer with
          // fixed acknowledgements and read no parameters.
          l_Result = new CMessage("pv: !", l_Sender);
          break;
        case ECommand.PIN_DISABLE:
          l_Result = new CMessage("pd: !", l_Sender);
          break;
        case ECommand.PIN_VIRTUAL_KEYBOARD:
          l_Result = new CMessage("pg: !", l_Sender);
          break;
        case ECommand.START_MOVEMOTOR:
          l_Result = new CMessage("ps: !", l_Sender);
          break;
        case ECommand.START_CIRCLE:
          // Unlike most branches, the prefix is the received CommandStr rather than a fixed
          // literal.
          StringBuilder l_Builder2 = new StringBuilder(CommandStr);
          l_Builder2.Append(": ");
          // The first value parameter is read as a string, and at least one parameter is required.
          string l_Sel = ValueParams[0].GetStringValue();
          // String equality is ordinal and case-sensitive, so "h" does not match and falls through
          // to the error branch.
          if (l_Sel == "H") {
            l_Builder2.Append(((int)EDataIdentifier.CALIB_CIRCLE_LEFT_ANGLE).ToString());
            l_Builder2.Append(":0");
            l_Result = new CMessage(l_Builder2.ToString(), l_Sender);
          }
          else if (l_Sel == "V") {
            l_Builder2.Append(((int)EDataIdentifier.CALIB_CIRCLE_RIGHT_ANGLE).ToString());
            l_Builder2.Append(":0");
            l_Result = new CMessage(l_Builder2.ToString(), l_Sender);
          }
          else if (l_Sel == "B") {
            // "B" reports both circle angles, giving "<CommandStr>: <LEFT_ANGLE>:0
            // <RIGHT_ANGLE>:0".
            l_Builder2.Append(((int)EDataIdentifier.CALIB_CIRCLE_LEFT_ANGLE).ToString());
            l_Builder2.Append(":0");
            l_Builder2.Append(" ");
            l_Builder2.Append(((int)EDataIdentifier.CALIB_CIRCLE_RIGHT_ANGLE).ToString());
            l_Builder2.Append(":0");
            l_Result = new CMessage(l_Builder2.ToString(), l_Sender);
          }
          else {
            // Any other selector gets the fixed "gms: " prefix instead of CommandStr.
            l_Result = new CMessage("gms: @E0998", l_Sender);
          }
          break;
        case ECommand.GET_SHORT_MEASURE:
          // Both short-measure and tilt-sensor commands block for 500 ms and then answer with a
          // bare acknowledgement.
          Thread.Sleep(500);
          l_Result = new CMessage("pa: !", l_Sender);
          break;
        case ECommand.GET_LDR_TILTSENSOR:
          Thread.Sleep(500);
          l_Result = new CMessage("pr: !", l_Sender);
          break;
        case ECommand.GET_TEMPERATURE:
          // Temperature reply is fixed: "gt: <MAIN>:1.9e1 <CCD>:2.0e1 <OPTICSBOARD>:2.1e1".
          StringBuilder l_Builder9 = new StringBuilder("gt: ");
          l_Builder9.Append(((int)EDataIdentifier.ADC_VALUE_MAIN_TEMPERATURE).ToString());
          l_Builder9.Append(":1.9e1 ");
          l_Builder9.Append(((int)EDataIdentifier.ADC_VALUE_CCD_TEMPERATURE).ToString());
          l_Builder9.Append(":2.0e1 ");
          l_Builder9.Append(((int)EDataIdentifier.ADC_VALUE_OPTICSBOARD_TEMPERATURE).ToString());
          l_Builder9.Append(":2.1e1");
          l_Result = new CMessage(l_Builder9.ToString(), l_Sender);
          break;
        case ECommand.GET_BATTERY:
          // Battery reply pairs a fixed ADC value with the CURROPERATION identifier set to 6.
          StringBuilder l_Builder10 = new StringBuilder("gb: ");
          l_Builder10.Append(((int)EDataIdentifier.ADC_VALUE_BATTERIEACTU).ToString());
          l_Builder10.Append(":1.8e1 ");
          l_Builder10.Append(((int)EDataIdentifier.CURROPERATION).ToString());
          l_Builder10.Append(":6");
          l_Result = new CMessage(l_Builder10.ToString(), l_Sender);
          break;
        case ECommand.GET_HARDWARE:
          // GET_HARDWARE echoes its parameters: CommandStr, a colon, then each value parameter's
          // string preceded by one space.
          StringBuilder l_Builder11 = new StringBuilder(CommandStr);
          l_Builder11.Append(":");
          // With no value parameters the loop does not run and the reply is just "<CommandStr>:".
          for (int l_Index = 0; l_Index < ValueParams.Count; l_Index++) {
            l_Builder11.Append(" ");
            CToken l_Token = ValueParams[l_Index];
            l_Builder11.Append(l_Token.GetStringValue());
          }
          l_Result = new CMessage(l_Builder11.ToString(), l_Sender);
          break;
        case ECommand.GET_HZ_POINTING_ACCURACY:
          // With the "e" format 0.05 is written as "5.000000e-002" (decimal separator per current
          // culture), so the reply is "<CommandStr>: <POINTINGACCURACY_HZ>:5.000000e-002".
          double l_Accuracy = 0.05;
          StringBuilder l_Builder12 = new StringBuilder(CommandStr);
          l_Builder12.Append(": ");
          l_Builder12.Append(((int)EDataIdentifier.POINTINGACCURACY_HZ).ToString());
          l_Builder12.Append(":");
          l_Builder12.Append(l_Accuracy.ToString("e"));
          l_Result = new CMessage(l_Builder12.ToString(), l_Sender);
          break;
        case ECommand.GET_V_POINTING_ACCURACY:
          // 0.0009 formats as "9.000000e-004" under the same exponential pattern.
          double l_Accuracy1 = 0.0009;
          StringBuilder l_Builder13 = new StringBuilder(CommandStr);
          l_Builder13.Append(": ");
          l_Builder13.Append(((int)EDataIdentifier.POINTINGACCURACY_V).ToString());
          l_Builder13.Append(":");
          l_Builder13.Append(l_Accuracy1.ToString("e"));
          l_Result = new CMessage(l_Builder13.ToString(), l_Sender);
          break;
        case ECommand.GET_V_PSD:
          // 0.006 formats as "6.000000e-003" and is reported under ACTUAL_V_PSD.
          double l_Psd = 0.006;
          StringBuilder l_Builder14 = new StringBuilder(CommandStr);
          l_Builder14.Append(": ");
          l_Builder14.Append(((int)EDataIdentifier.ACTUAL_V_PSD).ToString());
          l_Builder14.Append(":");
          l_Builder14.Append(l_Psd.ToString("e"));
          l_Result = new CMessage(l_Builder14.ToString(), l_Sender);
          break;
        default:
          // Unhandled commands get the bare error text with no prefix, unlike the GET default,
          // which keeps "get: ".
          l_Result = new CMessage("@E0999", l_Sender);
          break;
      }
      // Exactly one message is returned per call, whichever branch ran.
      return l_Result;
    }

    /// <summary>
    /// Execute CMD_PIN command.
    /// </summary>
    private CMessage GetPinResponse(string p_Sender, EPinAction p_Action, int p_Pin) {
      // The reply depends only on p_Action. The sender is copied into the message, and the PIN
      // value does not affect the text.
      StringBuilder l_Builder = new StringBuilder("pin: ");
      switch (p_Action) {
        case EPinAction.COMPARECURRENTPIN:
        // Comparing and setting a new PIN both answer with the plain acknowledgement "pin: !".
        case EPinAction.SETNEW: 
          l_Builder.Append("!");
          break;
        case EPinAction.SETDEFAULT:
          // Appending the cast enum writes its integer value, giving "pin:
          // <RC_PinDefaultModified>:0".
          l_Builder.Append((int)EGeoComError.RC_PinDefaultModified);
          l_Builder.Append(":");
          l_Builder.Append("0");
          break;
        case EPinAction.ACTIVATE:
          // Activation answers "pin: <RC_PinModeActivated>:0000", with the four zeros appended as
          // literal text.
          l_Builder.Append((int)EGeoComError.RC_PinModeActivated);
          l_Builder.Append(":");
          l_Builder.Append("0000");
          break;
        default:
          // Any action value not listed, including one produced from an unexpected char, gets the
          // plain acknowledgement.
          l_Builder.Append("!");
          break;
      }
      return new CMessage(l_Builder.ToString(), p_Sender);
    }

    /// <summary>
    /// Execute CMD_PUK command.
    /// </summary>
    private CMessage GetPukResponse(string p_Sender, EPukAction p_Action, int p_Puk) {
      // Mirrors GetPinResponse: only DISABLE produces a code and value, and every other action
      // gets "puk: !".
      StringBuilder l_Builder = new StringBuilder("puk: ");
      switch (p_Action) {
        case EPukAction.VERIFY:
          l_Builder.Append("!");
          break;
        case EPukAction.DISABLE:
          // Produces "puk: <RC_PinModeDeactivated>:10000000", with the code written as its integer
          // value.
          l_Builder.Append((int)EGeoComError.RC_PinModeDeactivated);
          l_Builder.Append(":");
          l_Builder.Append("10000000");
          break;
        case EPukAction.ENABLE:
          // ENABLE and VERIFY give the same plain acknowledgement.
          l_Builder.Append("!");
          break;
        default:
          // Unlisted actions get the plain acknowledgement, so this method returns a message for
          // every input.
          l_Builder.Append("!");
          break;
      }
      return new CMessage(l_Builder.ToString(), p_Sender);
    }
    #endregion
  }
}
