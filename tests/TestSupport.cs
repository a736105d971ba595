using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CyleNor.Application.Common;
using CyleNor.Application.Disto;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Core.LicenseManager;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Common;
using CyleNor.GeoModel.Persistence;
using CyleNor.ImportExport.Common;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.SystemInterface;
using CyleNor.Targeting.PointFinder;
using Xunit;

namespace CyleNor.Tests
{
    /// <summary>What a test sets up besides the exception manager, which every test has.</summary>
    [Flags]
    public enum ETestSetup
    {
        None = 0,
        Configuration = 1,
        IconImageFactory = 2,
        /// <summary>The licence manager, started with no keys and no demo in the system settings.</summary>
        LicenseManager = 4,
        Localization = 8,
        Dispatcher = 16,
        /// <summary>The dispatcher, with the fake user (User) answering what it sends.</summary>
        FakeUser = 32 | Dispatcher,
        /// <summary>A new temporary folder (Folder), deleted at the end.</summary>
        TempFolder = 64,
        /// <summary>The current folder is the test assembly's: the popup texts are read from ./popups there.</summary>
        InBin = 128,
        /// <summary>The current folder is the temporary folder, with a copy of ./popups: it stands for the program's folder.</summary>
        InTempFolder = 256 | TempFolder
    }

    /// <summary>
    /// The program's singletons for one test: created in the order they need each other and deleted the other way
    /// round. The user settings start at their factory values; the settings files a test may save (user settings
    /// below ~/.config, system settings next to the assembly) are put back as they were, so that no test leaves its
    /// settings to the next.
    /// </summary>
    public class CTestEnvironment : IDisposable
    {
        public readonly CFakeUser User = new CFakeUser();
        public readonly string Folder;
        private readonly ETestSetup _Setup;
        private readonly string _CurrentDirectory = Directory.GetCurrentDirectory();
        private readonly Dictionary<string, byte[]> _SettingsFiles = new Dictionary<string, byte[]>();

        public CTestEnvironment(ETestSetup p_Setup)
        {
            _Setup = p_Setup;
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            if (Has(ETestSetup.TempFolder))
            {
                Folder = Path.Combine(Path.GetTempPath(), "cylenor_" + GetType().Name + "_" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(Folder);
            }
            if (Has(ETestSetup.InTempFolder))
            {
                Directory.CreateDirectory(Path.Combine(Folder, "popups"));
                foreach (string popupFile in Directory.GetFiles(Path.Combine(bin, "popups")))
                {
                    File.Copy(popupFile, Path.Combine(Folder, "popups", Path.GetFileName(popupFile)));
                }
                Directory.SetCurrentDirectory(Folder);
            }
            else if (Has(ETestSetup.InBin))
            {
                Directory.SetCurrentDirectory(bin);
            }

            CExceptionManager.Create();
            if (Has(ETestSetup.Configuration))
            {
                CConfiguration.Create();
                foreach (string file in new[] { Path.Combine(CConfiguration.Instance.Platform.UserSettingsLocation, "CyleNor.Core.Configuration.UserSettings.xml"),
                    Path.Combine(Path.GetDirectoryName(typeof(CConfiguration).Assembly.Location), "CyleNor.Core.Configuration.SystemSettings.xml") })
                {
                    if (File.Exists(file))
                    {
                        _SettingsFiles[file] = File.ReadAllBytes(file);
                    }
                }
                // whatever the user settings file of this machine holds: the tests start from the factory settings
                // (metres, decimal point, semicolon lists, English...)
                CConfiguration.Instance.UserSettings.ToFactoryDefault();
            }
            if (Has(ETestSetup.IconImageFactory))
            {
                CIconImageFactory.Create();
            }
            if (Has(ETestSetup.LicenseManager))
            {
                CConfiguration.Instance.SystemSettings.Licenses.Clear();
                CConfiguration.Instance.SystemSettings.DemoCounts.Clear();
                CLicenseManager.Create();
            }
            if (Has(ETestSetup.Localization))
            {
                CLocalization.Create();
            }
            if (Has(ETestSetup.Dispatcher))
            {
                CDispatcher.Create();
            }
            if (Has(ETestSetup.FakeUser))
            {
                CDispatcher.Instance.MessageSend += User.Answer;
            }
        }

        private bool Has(ETestSetup p_Part)
        {
            return (_Setup & p_Part) == p_Part;
        }

        public virtual void Dispose()
        {
            if (Has(ETestSetup.Dispatcher))
            {
                CDispatcher.Delete();
            }
            if (Has(ETestSetup.Localization))
            {
                CLocalization.Delete();
            }
            if (Has(ETestSetup.LicenseManager))
            {
                CLicenseManager.Delete();
            }
            if (Has(ETestSetup.IconImageFactory))
            {
                CIconImageFactory.Delete();
            }
            if (Has(ETestSetup.Configuration))
            {
                CConfiguration.Delete();
            }
            CExceptionManager.Delete();
            foreach (KeyValuePair<string, byte[]> file in _SettingsFiles)
            {
                if (!File.ReadAllBytes(file.Key).SequenceEqual(file.Value))
                {
                    File.WriteAllBytes(file.Key, file.Value);
                }
            }
            Directory.SetCurrentDirectory(_CurrentDirectory);
            if (Folder != null)
            {
                Directory.Delete(Folder, true);
            }
        }
    }

    /// <summary>Helpers the tests share: driving the applications, waiting for their threads, test data, sockets.</summary>
    public static class TestSupport
    {
        /// <summary>Sets the controller up as the main controller does when it loads the application.</summary>
        public static T Load<T>(T p_Controller, ISensor p_Sensor, CSpecialControllerManager p_SpecialControllers, CMeasurementFile p_File,
            CPointFinderInterface p_PointFinder = null) where T : CDistoController
        {
            p_Controller.Sensor = p_Sensor;
            if (p_PointFinder != null)
            {
                p_Controller.PointFinder = p_PointFinder;
            }
            p_Controller.CommonSliderValues = new CCommonSliderValues();
            p_Controller.SpecialControllerManager = p_SpecialControllers;
            p_Controller.Projection = CTransformationToGroundView.Default;
            p_Controller.MeasurementFile = p_File;
            return p_Controller;
        }

        public static void Press(IAppController p_Controller, int p_Tool)
        {
            p_Controller.GetAppTools()[p_Tool].Callback();
        }

        /// <summary>Clicks the buttons of a WinForms panel by their names.</summary>
        public static void Press(Control p_Panel, params string[] p_ButtonNames)
        {
            foreach (string name in p_ButtonNames)
            {
                ((Button)p_Panel.Controls.Find(name, true)[0]).PerformClick();
            }
        }

        /// <summary>The DIST response for a point at East, North, Height from the sensor.</summary>
        public static IResponse Shot(double p_East, double p_North, double p_Height)
        {
            double hor = Math.Sqrt(p_East * p_East + p_North * p_North);
            CSensorPoint point = new CSensorPoint(Math.Atan2(p_East, p_North), Math.Atan2(hor, p_Height), Math.Sqrt(hor * hor + p_Height * p_Height));
            return new CResponse(ECommand.MeasurePolar, point);
        }

        /// <summary>The measurements of a type that are not deleted (the file adds under its own lock).</summary>
        public static List<T> Alive<T>(CMeasurementFile p_File) where T : CMeasurement
        {
            lock (p_File)
            {
                return p_File.Measurements.OfType<T>().Where(m => !m.Deleted).ToList();
            }
        }

        /// <summary>A sensor command that is done at once with the given result.</summary>
        public static SyncObject<IResponse> Respond(ECommand p_Command, object p_Result)
        {
            return Respond(new CResponse(p_Command, p_Result));
        }

        /// <summary>A sensor command that is done at once with the given response.</summary>
        public static SyncObject<IResponse> Respond(IResponse p_Response)
        {
            SyncObject<IResponse> sync = new SyncObject<IResponse>();
            sync.SignalCompletion(p_Response);
            return sync;
        }

        /// <summary>Waits (10 s at most) until the condition holds, as set by another thread.</summary>
        public static void WaitFor(Func<bool> p_Condition)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            while (!p_Condition())
            {
                Assert.True(DateTime.UtcNow < end, "timed out");
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Waits until the work items queued so far on the application controller's work item queue have run, so that
        /// nothing of them runs on while the test goes on.
        /// </summary>
        public static void Drain(object p_Controller)
        {
            for (Type type = p_Controller.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo queue = type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(f => typeof(IWorkItemQueue).IsAssignableFrom(f.FieldType));
                if (queue != null)
                {
                    Drain((IWorkItemQueue)queue.GetValue(p_Controller));
                    return;
                }
            }
            throw new ArgumentException("no work item queue in " + p_Controller.GetType().Name);
        }

        public static void Drain(IWorkItemQueue p_Queue)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            p_Queue.QueueWorkItem("test.Drain", p_State => done.Set(), null);
            Assert.True(done.WaitOne(20000), "work item queue still busy");
        }

        /// <summary>
        /// The file "Hall" of the application in project "Site A" of the root, saved: the points a (1, 2, 0.5),
        /// b (4, 6, 0.5) and c (-2.5, 3.25, 1), a line from a to b and, if asked for, the sensor at (0, 0, 1.5).
        /// </summary>
        public static CItemMeasurementFile NewHall(CItemRoot p_Root, string p_ApplicationId, bool p_WithSensorLocation,
            out CMeasurementFile p_File, out CPoint p_A, out CPoint p_B, out CPoint p_C)
        {
            p_Root.AddNewProject("Site A", false);
            CItemProjectFolder project = p_Root.GetProject("Site A");
            p_File = project.CreateMeasurementFile("MF1", "Hall", p_ApplicationId, null);
            if (p_WithSensorLocation)
            {
                p_File.CurrentSensorLocation = new CSensorLocation(new CModelPoint(0.0, 0.0, 1.5), 0.0);
            }
            p_A = new CPoint(new CModelPoint(1.0, 2.0, 0.5));
            p_B = new CPoint(new CModelPoint(4.0, 6.0, 0.5));
            p_C = new CPoint(new CModelPoint(-2.5, 3.25, 1.0));
            foreach (CMeasurement measurement in new CMeasurement[] { p_A, p_B, p_C, new CLine(p_A, p_B) })
            {
                p_File.AddMeasurement(measurement, false, true);
            }
            project.SaveMeasurementFile(p_File, null);
            return project.GetMeasurementFiles().Single();
        }

        /// <summary>Exports the measurement file of a project into the folder, as the project manager does.</summary>
        public static void Export(CDataTransformer p_Transformer, CItemMeasurementFile p_Item, CMeasurementFile p_File, string p_Folder)
        {
            p_Transformer.Transform((CItemProjectFolder)p_Item.Parent, p_Item, p_File, p_Folder,
                new CObservedProgress(EProgressType.Busy), 100, () => false);
        }

        /// <summary>
        /// The internal implementation of a scan engine (reached by reflection) scanning the horizontal plane through
        /// the sensor at the origin.
        /// </summary>
        public static object NewEngine(Type p_ImplType)
        {
            object impl = Activator.CreateInstance(p_ImplType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, new object[] { null, null }, null);
            p_ImplType.GetProperty("Plane").SetValue(impl, new CPlane(new CModelPoint(0, 0, 0), new CVector(0, 0, 1)));
            p_ImplType.GetProperty("SensorOnPlane").SetValue(impl, new CModelPoint(0, 0, 0));
            return impl;
        }

        /// <summary>Ports that nothing listens on (all different).</summary>
        public static int[] FreePorts(int p_Count)
        {
            TcpListener[] probes = new TcpListener[p_Count];
            for (int i = 0; i < p_Count; i++)
            {
                probes[i] = new TcpListener(IPAddress.Any, 0);
                probes[i].Start();
            }
            int[] ports = probes.Select(p => ((IPEndPoint)p.LocalEndpoint).Port).ToArray();
            foreach (TcpListener probe in probes)
            {
                probe.Stop();
            }
            return ports;
        }

        /// <summary>
        /// The host's own IPv4 address (null if it has only the loopback): the program's listeners keep 127.0.0.1 for
        /// their own shutdown channel, clients come in on the host's address.
        /// </summary>
        public static IPAddress HostAddress()
        {
            return Dns.GetHostAddresses(string.Empty).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a));
        }

        /// <summary>Sends a command line of the sensor protocol (ended by CR) and reads the answer line.</summary>
        public static string Ask(Socket p_Socket, string p_Line)
        {
            Send(p_Socket, p_Line);
            return ReadLine(p_Socket);
        }

        public static void Send(Socket p_Socket, string p_Line)
        {
            p_Socket.Send(Encoding.ASCII.GetBytes(p_Line + "\r"));
        }

        public static string ReadLine(Socket p_Socket)
        {
            StringBuilder sb = new StringBuilder();
            byte[] one = new byte[1];
            while (p_Socket.Receive(one) == 1 && one[0] != (byte)'\r')
            {
                sb.Append((char)one[0]);
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// The user at the screen: answers list popups with the queued entry (the last one when none is queued or it is
    /// not offered), graphic lists, data inputs and sliders from the queues (cancelled when none is queued),
    /// confirmations with the answer set for the confirmation (else ConfirmDefault) and the question for the current
    /// application with CurrentApplication; lets every other message pass. It keeps every message it is sent.
    /// </summary>
    public class CFakeUser
    {
        public readonly Queue<string> MenuAnswers = new Queue<string>();
        public readonly Queue<int> GListAnswers = new Queue<int>();
        public readonly Queue<string> DataAnswers = new Queue<string>();
        public readonly Dictionary<uint, EResultConfirm> ConfirmAnswers = new Dictionary<uint, EResultConfirm>();
        public EResultConfirm ConfirmDefault = EResultConfirm.eYes;
        public int SliderAnswer = -1;
        public string CurrentApplication;
        private readonly List<CDispatcherMessage> _Messages = new List<CDispatcherMessage>();

        /// <summary>The messages sent so far.</summary>
        public List<CDispatcherMessage> Received()
        {
            lock (_Messages)
            {
                return _Messages.ToList();
            }
        }

        public int Seen<T>(Func<T, bool> p_Which = null)
        {
            return Received().OfType<T>().Count(p_Which ?? (m => true));
        }

        /// <summary>
        /// Queues the answer to a graphic list: button p_Choice of the list as the program shows it (CPnlPopUpGList
        /// from the shipped popup table), which must offer it. Needs the localization, with the bin folder current.
        /// </summary>
        public void Choose(uint p_GListId, int p_Choice)
        {
            using (CyleNor.UserInterface.View.CPnlPopUpGList list = new CyleNor.UserInterface.View.CPnlPopUpGList(p_GListId))
            {
                Assert.Single(list.Controls.Find("_Btn" + p_Choice, true));
            }
            GListAnswers.Enqueue(p_Choice);
        }

        public void Answer(CDispatcherMessage p_Message, SyncObject<CMessageResult> p_Result)
        {
            CMessageResult result = null;
            lock (_Messages)
            {
                _Messages.Add(p_Message);
                CPopupMenu menu = p_Message as CPopupMenu;
                if (menu != null)
                {
                    string wanted = MenuAnswers.Count > 0 ? MenuAnswers.Dequeue() : null;
                    List<CMenuCommand> commands = menu.Menu.MenuItems.OfType<CMenuCommand>().ToList();
                    result = new CMessageResultList(menu.Menu, commands.FirstOrDefault(c => c.Text == wanted) ?? commands.Last());
                }
                else if (p_Message is CPopupGList)
                {
                    result = new CMessageResultGList(GListAnswers.Count > 0 ? GListAnswers.Dequeue() : -1);
                }
                else if (p_Message is CPopupData)
                {
                    result = DataAnswers.Count > 0 ? new CMessageResultData(DataAnswers.Dequeue(), true) : new CMessageResultData(string.Empty, false);
                }
                else if (p_Message is CPopupSlider)
                {
                    result = new CMessageResultSlider(SliderAnswer, SliderAnswer >= 0);
                }
                else if (p_Message is CPopupConfirm)
                {
                    EResultConfirm answer;
                    result = new CMessageResultConfirm(ConfirmAnswers.TryGetValue(((CPopupConfirm)p_Message).ConfirmId, out answer) ? answer : ConfirmDefault);
                }
                else if (p_Message is CMessageGetCurrentApplication && CurrentApplication != null)
                {
                    result = new CMessageResultText(CurrentApplication);
                }
            }
            p_Result.SignalCompletion(result);
        }
    }

    /// <summary>
    /// A connected sensor (with its sensor data and axes) at the origin of a room with upright walls at East p_West
    /// and p_East and North p_South and p_North (none where infinite): ready, serial number 4711, face one, zoom, laser
    /// and compensator as set (compensator off). It turns where it is told and measures where its beam meets a wall,
    /// or, once Shot or ErrorCode is set, gives that. It writes down the moves without incline correction and the
    /// laser commands it is sent ("Name arg arg").
    /// </summary>
    public class CFakeSensor : RealProxy
    {
        private readonly double[] _Walls;
        private readonly CFakeSensor _Owner;
        private readonly List<string> _Calls = new List<string>();
        public CSensorDirection Direction = new CSensorDirection(0.0, Math.PI / 2, 0.0, Math.PI / 2, 0);
        public ELaserMode LaserMode = ELaserMode.Off;
        public ELevelMode LevelMode = ELevelMode.Disabled;
        public EImageZoom Zoom = EImageZoom.Normal;
        public int EquipmentNumber = 4711;
        public double OperatingHours;
        public CSensorPoint Shot;
        public int ErrorCode;
        public int Measurements;
        public int Moves;

        public CFakeSensor() : this(double.NegativeInfinity, double.PositiveInfinity, double.NegativeInfinity, double.PositiveInfinity)
        {
        }

        public CFakeSensor(double p_West, double p_East, double p_South, double p_North) : base(typeof(CSensorInterface))
        {
            _Walls = new[] { p_West, p_East, p_South, p_North };
        }

        private CFakeSensor(CFakeSensor p_Owner, Type p_Type) : base(p_Type)
        {
            _Owner = p_Owner;
        }

        /// <summary>In front of the upright wall North = p_North.</summary>
        public static CFakeSensor Wall(double p_North)
        {
            return new CFakeSensor(double.NegativeInfinity, double.PositiveInfinity, double.NegativeInfinity, p_North);
        }

        public CSensorInterface Sensor
        {
            get { return (CSensorInterface)GetTransparentProxy(); }
        }

        /// <summary>The moves and laser commands written down, once there are at least p_Count.</summary>
        public List<string> Calls(int p_Count)
        {
            TestSupport.WaitFor(() => { lock (_Calls) { return _Calls.Count >= p_Count; } });
            lock (_Calls)
            {
                return new List<string>(_Calls);
            }
        }

        public override IMessage Invoke(IMessage p_Message)
        {
            IMethodCallMessage call = (IMethodCallMessage)p_Message;
            object result = (_Owner ?? this).Answer(call.MethodName, call.Args);
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }

        private object Answer(string p_Method, object[] p_Args)
        {
            switch (p_Method)
            {
                case "get_SensorData":
                    return new CFakeSensor(this, typeof(ISensorData)).GetTransparentProxy();
                case "AxisData":
                    return new CFakeSensor(this, typeof(IAxisData)).GetTransparentProxy();
                case "add_SensorDataChanged":
                case "remove_SensorDataChanged":
                    return null;
                case "get_State":
                    return ESensorState.Ready;
                case "get_SerialNumber":
                    return 4711;
                case "get_EquipmentNumber":
                    return EquipmentNumber;
                case "get_OperatingHours":
                    return OperatingHours;
                case "get_Face":
                    return EPositionFace.One;
                case "get_LevelMode":
                    return LevelMode;
                case "get_LaserMode":
                    return LaserMode;
                case "get_ImageZoom":
                    return Zoom;
                case "get_NetworkAccess":
                    return ENetworkAccess.Wlan;
                case "get_LevelSensitivity":
                    return ETiltSensorMode.Sensitive;
                case "get_SecurityEnabled":
                    return false;
                case "get_SensorDirection":
                    return Direction;
                case "get_Angle":
                case "get_NiAngle":
                    return 0.0;
                case "MeasureAngle":
                    return TestSupport.Respond(ECommand.MeasureAngle, Direction);
                case "PositionAbsolute":
                    Moves++;
                    Direction = new CSensorDirection((double)p_Args[0], (double)p_Args[1], (double)p_Args[0], (double)p_Args[1], 0);
                    return TestSupport.Respond(ECommand.PositionAbsolute, null);
                case "SetLaserMode":
                    LaserMode = (ELaserMode)p_Args[0];
                    WriteDown(p_Method, p_Args);
                    return TestSupport.Respond(ECommand.LaserMode, null);
                case "PositionRelativeNi":
                case "PositionAbsoluteNi":
                    WriteDown(p_Method, p_Args);
                    return TestSupport.Respond(ECommand.PositionRelative, null);
                case "MeasurePolar":
                    Measurements++;
                    if (ErrorCode != 0)
                    {
                        return TestSupport.Respond(new CResponse(ECommand.MeasurePolar, ErrorCode));
                    }
                    if (Shot != null)
                    {
                        return TestSupport.Respond(ECommand.MeasurePolar, Shot);
                    }
                    double east = Math.Sin(Direction.V) * Math.Sin(Direction.Hz);
                    double north = Math.Sin(Direction.V) * Math.Cos(Direction.Hz);
                    double dist = Math.Min(Reach(east, _Walls[0], _Walls[1]), Reach(north, _Walls[2], _Walls[3]));
                    return TestSupport.Respond(ECommand.MeasurePolar, new CSensorPoint(Direction.Hz, Direction.V, dist));
            }
            throw new NotSupportedException(p_Method);
        }

        private static double Reach(double p_Direction, double p_Low, double p_High)
        {
            if (Math.Abs(p_Direction) < 1e-12)
            {
                return double.MaxValue;
            }
            return (p_Direction > 0 ? p_High : p_Low) / p_Direction;
        }

        private void WriteDown(string p_Method, object[] p_Args)
        {
            string text = p_Method;
            foreach (object arg in p_Args)
            {
                text += " " + (arg is double ? ((double)arg).ToString("R", System.Globalization.CultureInfo.InvariantCulture) : arg.ToString());
            }
            lock (_Calls)
            {
                _Calls.Add(text);
            }
        }
    }
}
