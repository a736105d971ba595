using System;
using System.Drawing;
using System.IO;
using System.Linq;
using CyleNor.Application.Common;
using CyleNor.Application.ProjectManager;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Common;
using CyleNor.GeoModel.Persistence;
using Xunit;
using static CyleNor.Tests.TestSupport;

namespace CyleNor.Tests
{
    /// <summary>
    /// The PROJECTMANAGER job (CyleNor.Application.ProjectManager) through its controller's tools: a new project
    /// folder, the measurement files and snapshots listed in a project, the export of a file
    /// (CyleNor.ImportExport.Interface) to CSV and DXF and of its snapshot (CyleNor.ImportExport.Snapshots) in the
    /// export folder of the current location, a snapshot deleted, and the last measurement file deleted with its
    /// project.
    /// </summary>
    [Collection("CyleNor singletons")]
    public class ProjectManagerTests : CTestEnvironment
    {
        // the tools in the order the controller builds them
        private const int _New = 1, _Open = 4, _Export = 6, _Clear = 9;

        private readonly CItemRoot _Root;
        private readonly CProjectManagerController _Controller;
        private readonly string _SnapshotId;
        private readonly string _LineStartEnd;

        // the temporary folder stands for the program's folder: the popup texts and the DXF sheet templates are read
        // from ./popups, and the local export location is the current folder
        public ProjectManagerTests() : base(ETestSetup.Configuration | ETestSetup.IconImageFactory | ETestSetup.Localization
            | ETestSetup.FakeUser | ETestSetup.InTempFolder)
        {
            // project "Site A" with the DISTO file "Hall": a line of 5 m between two of its points, and a snapshot
            _Root = new CItemRoot(string.Empty, null, Path.Combine(Folder, "projects"));
            CMeasurementFile file;
            CPoint a, b, c;
            NewHall(_Root, "DISTO", true, out file, out a, out b, out c);
            _LineStartEnd = a.GetShortId() + ";" + b.GetShortId();
            using (Bitmap picture = new Bitmap(8, 6))
            {
                CSnapshot snapshot = new CSnapshot(a.Id, picture, new CSensorDirection(0.0, Math.PI / 2, 0.0, Math.PI / 2, 5));
                file.AddMeasurement(snapshot, false, true);
                _SnapshotId = snapshot.Id;
            }
            _Root.GetProject("Site A").SaveMeasurementFile(file, null);
            _Root.UpdateItems();

            _Controller = new CProjectManagerController();
            _Controller.RootFolder = _Root;
            _Controller.UpdateToolState();
        }

        public override void Dispose()
        {
            _Controller.ExitInstance();
            _Root.Dispose();
            base.Dispose();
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
            Drain(_Controller);
            Assert.Same(item, folder.FolderItem);
        }

        [Fact]
        public void ANewProjectFolderIsOfferedAndAFileOfAProjectIsExportedToCsvAndDxf()
        {
            // "new" in the root: the user names the folder, it comes with a new measurement file
            Assert.True(Tool(_New).Enabled);
            User.DataAnswers.Enqueue("Site B");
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
            string exportFolder = Path.Combine(Folder, CConfiguration.Instance.UserSettings.ExportPath, "Site A");
            string[] csv = File.ReadAllLines(Path.Combine(exportFolder, "Hall.csv"));
            // the DISTO file lists its line: start and end point, 5 m horizontal, no height difference
            string line = csv.Single(l => l.StartsWith(";" + _LineStartEnd + ";"));
            Assert.Contains(";5.000000000000;5.000000000000;0.000000000000;", line);
            Assert.True(new FileInfo(Path.Combine(exportFolder, "Hall.dxf")).Length > 0);
            // the snapshot is written as a picture
            Assert.Single(Directory.GetFiles(Path.Combine(exportFolder, "Snapshot"), "*.jpg"));
            Assert.Equal(0, User.Seen<CPopupError>());
            Assert.Equal(1, User.Seen<CPopupFlash>());

            // the view is told to compute the storage use again
            Assert.Equal(1, User.Seen<CMessageStorageUsageChanged>());
        }

        [Fact]
        public void AnExportedSnapshotIsAJpegPicture()
        {
            CItemProjectFolder siteA = _Root.GetProject("Site A");
            CItemMeasurementFile hall = siteA.GetMeasurementFiles().Single();

            Export(new CyleNor.ImportExport.Snapshots.CSnapshotTransformer(), hall, siteA.FastLoadMeasurementFile(hall.Name), Folder);

            byte[] picture = File.ReadAllBytes(Assert.Single(Directory.GetFiles(Path.Combine(Folder, "Snapshot"), "*.jpg")));
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, picture.Take(2).ToArray());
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
            Assert.Equal(1, User.Seen<CPopupConfirm>());
            CItemProjectFolder siteA = Assert.IsType<CItemProjectFolder>(_Controller.ObservedFolder.FolderItem);
            Assert.Empty(siteA.GetSnapshotIdsAndPoints());
            Assert.Empty(_Controller.ObservedFolder.Items.OfType<CItemSnapshotFolder>());

            // the only file of the project: the user confirms the deletion of the folder, which goes with it
            _Controller.ObservedFolder.CurrentItem = _Controller.ObservedFolder.Items.OfType<CItemMeasurementFile>().Single();
            Tool(_Clear).Execute(null);
            Assert.Equal(2, User.Seen<CPopupConfirm>());
            Assert.Same(_Root, _Controller.ObservedFolder.FolderItem);
            Assert.False(Directory.Exists(Path.Combine(Folder, "projects", "Site A")));
            Assert.DoesNotContain(_Root.Items, i => i.Name == "Site A");
        }
    }
}
