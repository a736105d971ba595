using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using CyleNor.Application.Common;
using CyleNor.Application.ProjectManager;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Common;
using CyleNor.GeoModel.Persistence;
using Xunit;

namespace CyleNor.Tests
{
    /// <summary>
    /// The PROJECTMANAGER job (020) through its controller's tools: a new project folder, the measurement
    /// files and snapshots listed in a project, the export of a file (041) to CSV and DXF in the export
    /// folder of the current location, a snapshot deleted, and the last measurement file deleted with its project.
    /// </summary>
    [Collection("CyleNor singletons")]
    public class ProjectManagerTests : IDisposable
    {
        // the tools in the order the controller builds them
        private const int _New = 1, _Open = 4, _Export = 6, _Clear = 9;

        private readonly CFakeUser _User = new CFakeUser();
        private readonly string _Folder;
        private readonly string _CurrentDirectory;
        private readonly CItemRoot _Root;
        private readonly CProjectManagerController _Controller;
        private readonly string _SnapshotId;
        private readonly string _LineStartEnd;
        private readonly EImpExpSeparator _Separator;
        private readonly EDecimalSeparator _DecimalSeparator;

        public ProjectManagerTests()
        {
            _Folder = Path.Combine(Path.GetTempPath(), "cylenor_projectmanager_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_Folder);
            // the temporary folder stands for the program's folder: the popup texts and the DXF sheet templates
            // are read from ./popups (the build puts them next to the test assembly), and the local export
            // location is the current folder
            Directory.CreateDirectory(Path.Combine(_Folder, "popups"));
            foreach (string popupFile in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "popups")))
            {
                File.Copy(popupFile, Path.Combine(_Folder, "popups", Path.GetFileName(popupFile)));
            }
            _CurrentDirectory = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(_Folder);
            CExceptionManager.Create();
            CConfiguration.Create();
            CIconImageFactory.Create();
            CLocalization.Create();
            CDispatcher.Create();
            CDispatcher.Instance.MessageSend += _User.Answer;
            CUserSettings settings = CConfiguration.Instance.UserSettings;
            _Separator = settings.ImpExpSeparator;
            _DecimalSeparator = settings.DecimalSeparator;
            settings.ImpExpSeparator = EImpExpSeparator.Semicolon;
            settings.DecimalSeparator = EDecimalSeparator.Point;

            // project "Site A" with the file "Hall": a line of 5 m between two points, and a snapshot
            _Root = new CItemRoot(string.Empty, null, Path.Combine(_Folder, "projects"));
            _Root.AddNewProject("Site A", false);
            CItemProjectFolder project = _Root.GetProject("Site A");
            CMeasurementFile file = project.CreateMeasurementFile("MF1", "Hall", "DISTO", null);
            file.CurrentSensorLocation = new CSensorLocation(new CModelPoint(0.0, 0.0, 1.5), 0.0);
            CPoint a = new CPoint(new CModelPoint(1.0, 2.0, 0.5));
            file.AddMeasurement(a, false, true);
            CPoint b = new CPoint(new CModelPoint(4.0, 6.0, 0.5));
            file.AddMeasurement(b, false, true);
            file.AddMeasurement(new CLine(a, b), false, true);
            _LineStartEnd = a.GetShortId() + ";" + b.GetShortId();
            using (Bitmap picture = new Bitmap(8, 6))
            {
                CSnapshot snapshot = new CSnapshot(a.Id, picture, new CSensorDirection(0.0, Math.PI / 2, 0.0, Math.PI / 2, 5));
                file.AddMeasurement(snapshot, false, true);
                _SnapshotId = snapshot.Id;
            }
            project.SaveMeasurementFile(file, null);
            _Root.UpdateItems();

            _Controller = new CProjectManagerController();
            _Controller.RootFolder = _Root;
            _Controller.UpdateToolState();
        }

        public void Dispose()
        {
            _Controller.ExitInstance();
            _Root.Dispose();
            CConfiguration.Instance.UserSettings.ImpExpSeparator = _Separator;
            CConfiguration.Instance.UserSettings.DecimalSeparator = _DecimalSeparator;
            CDispatcher.Delete();
            CLocalization.Delete();
            CIconImageFactory.Delete();
            CConfiguration.Delete();
            CExceptionManager.Delete();
            Directory.SetCurrentDirectory(_CurrentDirectory);
            Directory.Delete(_Folder, true);
        }

        private CAppTool Tool(int p_Index)
        {
            return _Controller.GetAppTools()[p_Index];
        }

        /// <summary>Selects the item of the shown folder with that name and opens it (the folder opens on the controller's queue).</summary>
        private void Open(string p_Name)
        {
            CObservedFolderItem folder = _Controller.ObservedFolder;
            CItemBase item = folder.Items.Single(i => i.Name == p_Name);
            folder.CurrentItem = item;
            Tool(_Open).Execute(null);
            DateTime end = DateTime.Now.AddSeconds(10);
            while (folder.FolderItem != item && DateTime.Now < end)
            {
                Thread.Sleep(20);
            }
            Assert.Same(item, folder.FolderItem);
        }

        [Fact]
        public void ANewProjectFolderIsOfferedAndAFileOfAProjectIsExportedToCsvAndDxf()
        {
            // "new" in the root: the user names the folder, it comes with a new measurement file
            Assert.True(Tool(_New).Enabled);
            _User.DataAnswers.Enqueue("Site B");
            Tool(_New).Execute(null);
            CItemProjectFolder siteB = Assert.IsType<CItemProjectFolder>(_Controller.ObservedFolder.CurrentItem);
            Assert.Equal("Site B", siteB.Name);
            Assert.Same(siteB, _Root.NewProjectFolder);
            Assert.Single(siteB.Items.OfType<CItemMeasurementFile>());
            // only one new project folder at a time
            Assert.False(Tool(_New).Enabled);

            // in "Site A": the measurement file under its display name, and the snapshot folder
            Open("Site A");
            CItemMeasurementFile hall = Assert.Single(_Controller.ObservedFolder.Items.OfType<CItemMeasurementFile>());
            Assert.Equal("Hall", hall.DisplayName);
            Assert.Single(_Controller.ObservedFolder.Items.OfType<CItemSnapshotFolder>());

            // export of the file: to <current folder>/<export path>/<project>/<display name>.*
            _Controller.ObservedFolder.CurrentItem = hall;
            _Controller.UpdateToolState();
            Assert.True(Tool(_Export).Enabled);
            Tool(_Export).Execute(null);
            string exportFolder = Path.Combine(_Folder, CConfiguration.Instance.UserSettings.ExportPath, "Site A");
            string[] csv = File.ReadAllLines(Path.Combine(exportFolder, "Hall.csv"));
            // the DISTO file lists its line: start and end point, 5 m horizontal, no height difference
            string line = csv.Single(l => l.StartsWith(";" + _LineStartEnd + ";"));
            Assert.Contains(";5.000000000000;5.000000000000;0.000000000000;", line);
            Assert.True(new FileInfo(Path.Combine(exportFolder, "Hall.dxf")).Length > 0);
            Assert.Equal(0, _User.Seen<CPopupError>());
            Assert.Equal(1, _User.Seen<CPopupFlash>());

            // the view is told to compute the storage use again; the platform gives it in percent
            Assert.Equal(1, _User.Seen<CMessageStorageUsageChanged>());
            int use = CConfiguration.Instance.Platform.GetProjectFolderUse();
            Assert.InRange(use, -1, 100);
        }

        [Fact]
        public void ASnapshotIsDeletedAndDeletingTheLastFileDeletesItsProjectFolder()
        {
            Open("Site A");
            Open("@Snapshot");
            CItemSnapshot snapshot = Assert.IsType<CItemSnapshot>(Assert.Single(_Controller.ObservedFolder.Items));
            Assert.Equal(_SnapshotId, snapshot.SnapshotId);

            // clear asks the user and deletes the snapshot; the emptied folder gives way to its project
            _Controller.ObservedFolder.CurrentItem = snapshot;
            Tool(_Clear).Execute(null);
            Assert.Equal(1, _User.Seen<CPopupConfirm>());
            CItemProjectFolder siteA = Assert.IsType<CItemProjectFolder>(_Controller.ObservedFolder.FolderItem);
            Assert.Empty(siteA.GetSnapshotIdsAndPoints());
            Assert.Empty(_Controller.ObservedFolder.Items.OfType<CItemSnapshotFolder>());

            // the only file of the project: the user confirms the deletion of the folder, which goes with it
            _Controller.ObservedFolder.CurrentItem = _Controller.ObservedFolder.Items.OfType<CItemMeasurementFile>().Single();
            Tool(_Clear).Execute(null);
            Assert.Equal(2, _User.Seen<CPopupConfirm>());
            Assert.Same(_Root, _Controller.ObservedFolder.FolderItem);
            Assert.False(Directory.Exists(Path.Combine(_Folder, "projects", "Site A")));
            Assert.DoesNotContain(_Root.Items, i => i.Name == "Site A");
        }

        // ------------------------------------------------------------ fakes

        /// <summary>
        /// The user at the screen: names from a queue for data popups, yes to every confirmation; progress,
        /// flash and other messages are let pass at once.
        /// </summary>
        private class CFakeUser
        {
            public readonly Queue<string> DataAnswers = new Queue<string>();
            private readonly List<CDispatcherMessage> _Messages = new List<CDispatcherMessage>();

            public int Seen<T>()
            {
                lock (_Messages)
                {
                    return _Messages.OfType<T>().Count();
                }
            }

            public void Answer(CDispatcherMessage p_Message, SyncObject<CMessageResult> p_Result)
            {
                CMessageResult result = null;
                lock (_Messages)
                {
                    _Messages.Add(p_Message);
                    if (p_Message is CPopupConfirm)
                    {
                        result = new CMessageResultConfirm(EResultConfirm.eYes);
                    }
                    else if (p_Message is CPopupData)
                    {
                        string input = DataAnswers.Count > 0 ? DataAnswers.Dequeue() : null;
                        result = new CMessageResultData(input, input != null);
                    }
                }
                p_Result.SignalCompletion(result);
            }
        }
    }
}
