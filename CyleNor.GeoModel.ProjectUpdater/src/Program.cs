using System;
using System.Collections.Generic;

using CyleNor.Core.Configuration;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.Tools.libc;
using CyleNor.GeoModel.Persistence;

namespace CyleNor.GeoModel.ProjectUpdater
{
    class Program
    {
        static void Main(string[] args)
        {
            for(int option = GetOpt.GetOptions( args, "us:"); option != -1; option = GetOpt.GetOptions(args, "us:"))
            {
                switch (option)
                {
                    case 's': 
                        string path = GetOpt.Text;
                        CreateSettingFile(path);
                        break;
                    case 'u': 
                        UpdateProjectFolders();
                        break;
                }
            }
        }

        static void CreateSettingFile(string path)
        {
            CSystemSettings.GenerateFactorySettings(path);
            CUserSettings.GenerateFactorySettings(path);
        }

        static void UpdateProjectFolders()
        {
            StartSubsystems();

            string rootPath = CConfiguration.Instance.UserSettings.ProjectRootPath;

            CItemRoot root = new CItemRoot("root", null, rootPath);
            root.UpdateItems();

            var updateQueries = GetUpdateScripts();

            foreach (var updateScript in updateQueries)
            {
                foreach (CItemProjectFolder projectFolder in root.Items)
                {
                    bool status = projectFolder.ExecuteNonQueries(updateScript);
                }
            }

            CItemProjectFolder folder = new CItemProjectFolder("temp", null, rootPath, DateTime.UtcNow);
            foreach (var updateScript in updateQueries)
            {
                bool status = folder.ExecuteNonQueries(updateScript);
            }

            CItemProjectFolder room = new CItemProjectFolder("Room", null, "../../ImportExport/Interface/NUnitTest/Test/projects", DateTime.UtcNow);
            foreach (var updateScript in updateQueries)
            {
                bool status = room.ExecuteNonQueries(updateScript);
            }

            ShutDownSubsystems();
        }

        static void StartSubsystems()
        {
            CExceptionManager.Create();
            CConfiguration.Create();
            CIconImageFactory.Create();
        }

        static void ShutDownSubsystems()
        {
            CIconImageFactory.Delete();
            CConfiguration.Delete();
            CExceptionManager.Delete();
        }

        static IEnumerable<string[]> GetUpdateScripts()
        {
            //Add new type SensorCompensatorStatus
            List<string[]> updateScripts = new List<string[]>();
            updateScripts.Add(new string[] { "alter table SensorPoint add column CompensatorState INTEGER;", "update SensorPoint set CompensatorState = 5;" });
            updateScripts.Add(new string[] { "alter table SensorDirection add column CompensatorState INTEGER;", "update SensorDirection set CompensatorState = 5;" });

            //New table for ProjectionSurface
            updateScripts.Add(new string[] { "create table ProjectionSurface (ID TEXT NOT NULL, SensorLocation TEXT);", "create table ProjectionSurfaceItems (ProjectionSurfaceID TEXT NOT NULL, Line TEXT NOT NULL, ItemIndex INTEGER NOT NULL)" });
            updateScripts.Add(new string[] { "create table Grid (ID TEXT NOT NULL, Dy NUMERIC, Dx NUMERIC, Shifty NUMERIC, Shiftx NUMERIC);", "create table Alignement (ID TEXT NOT NULL, Grid TEXT, ProjectionSurfaceId TEXT, BasePoint TEXT, Orientation NUMERIC)" });
            updateScripts.Add(new string[] { "create table PointCloud (ID TEXT NOT NULL);", "drop table Alignement;", "create table Alignement (ID TEXT NOT NULL, PointCloud TEXT, ProjectionSurfaceId TEXT, BasePoint TEXT, Orientation NUMERIC)" });

            //New data model for reporting that can be attached to the project.
            updateScripts.Add(new string[] { "alter table MeasurementFile add column ProjectName TEXT;" });

            //New table for Point2D needed for cloud import
            updateScripts.Add(new string[] { "create table Point2D (ID TEXT NOT NULL, X NUMERIC, Y NUMERIC);" , "create table ImportedPointCloud (ID TEXT NOT NULL, FileName TEXT, Point2DId TEXT);", "create table ImportedCloudPoints (ImportedPointCloudID TEXT NOT NULL, Point2D TEXT NOT NULL, ItemIndex INTEGER NOT NULL);" });

            //New field SensorSerialNumber needed to read angle from Totalstations
            updateScripts.Add(new string[] { "alter table SensorLocation add column SensorSerialNumber INTEGER NOT NULL DEFAULT -1;" });

            //New field SlopeHeight needed for gravel car measured points
            updateScripts.Add(new string[] { "alter table Area add column SlopeHeight NUMERIC NOT NULL DEFAULT 0;" });

            //New Field for warning message e.g. show Group 1 and alarm level 2 for a compenstor error
            updateScripts.Add(new string[] { "alter table MeasurementError add column Image TEXT;" });

            // Add new Field for the Displayname of the Scan
            updateScripts.Add(new string[] { "alter table MeasurementFile add column DisplayName TEXT;" });

            // Add new Field for the offset of the points when using custom orientation by a Laser Tracker
            updateScripts.Add(new string[] { "alter table Point add column Offset NUMERIC NOT NULL DEFAULT 0;" });

            // Add new Field for the alignment options of the reference height, offset needed for the custom orientation of the alignment
            updateScripts.Add(new string[] { "alter table ReferenceHeight add column Offset NUMERIC NOT NULL DEFAULT 0;" });

            // Add new Field for the alignment options of the secure point, offset needed for the custom orientation of the alignment
            updateScripts.Add(new string[] { "alter table SecurePoint add column Offset NUMERIC NOT NULL DEFAULT 0;" });

            return updateScripts;
        }
    }
}
