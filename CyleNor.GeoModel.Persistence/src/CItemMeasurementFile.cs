/*
 * Tree item for one measurement file in a project folder. It holds a display name, the id of the
 * owning application, a file type and a time span, and it picks its icon from the application id
 * and the type. Setting ApplicationID or Type runs SetIcon again, so the icon always matches the
 * latest pair. The constructor runs SetIcon while _ApplicationID is still null, which gives
 * fileline.png. SetDisplayName writes the new name through the parent project folder into the
 * stored file, and only then updates the value in memory.
 */
using System.Text;

using CyleNor.Core.Localization;
using CyleNor.GeoModel.Common;

using System;
using System.Drawing;

namespace CyleNor.GeoModel.Persistence
{
    public class CItemMeasurementFile : CItemDocument
    {
        private string _DisplayName;

        private string _ApplicationID;
        private EMeasurementFileType _Type;

        private DateTime _TimeStampMin;
        private DateTime _TimeStampMax;

        private Image _IconImage;

        public override string DisplayName
        {
            set
            {
                _DisplayName = value;
            }
            get
            {
                // A null or empty display name falls back to Name, so clearing the display name
                // shows the item's Name instead.
                if (!string.IsNullOrEmpty(_DisplayName))
                {
                    return _DisplayName;
                }
                return Name;
            }
        }

        public string ApplicationID
        {
            set
            {
                _ApplicationID = value;
                SetIcon();
            }
            get
            {
                return _ApplicationID;
            }
        }

        public EMeasurementFileType Type
        {
            set
            {
                _Type = value;
                SetIcon();
            }
            get
            {
                return _Type;
            }
        }

        public DateTime TimeStampMin
        {
            set
            {
                _TimeStampMin = value;
            }
            get
            {
                return _TimeStampMin;
            }
        }

        public DateTime TimeStampMax
        {
            set
            {
                _TimeStampMax = value;
            }
            get
            {
                return _TimeStampMax;
            }
        }

        public override Image IconImage
        {
            get
            {
                return _IconImage;
            }
        }

        public CItemMeasurementFile(string p_Name, string p_DisplayName, CItemBase p_ParentFolder) : base(p_Name, p_ParentFolder)
        {
            _DisplayName = p_DisplayName;
            SetIcon();
        }

        public override string GetItemDescription()
        {
            StringBuilder builder = new StringBuilder("(");
            builder.Append(Name);
            // DateTime.MinValue counts as an unset start time. A file named Plan1 with no start
            // time gives "(Plan1)", and one with a start time gives "(Plan1; " followed by the
            // localized date and ")".
            if (_TimeStampMin > DateTime.MinValue)
            {
                builder.Append("; ");
                builder.Append(CLocalization.Instance.GetLocalizedDate(_TimeStampMin));
            }
            builder.Append(")");
            return builder.ToString();
        }

        public void SetDisplayName(string p_DisplayName)
        {
            try
            {
                // The cast requires the parent to be a CItemProjectFolder; any other parent throws
                // InvalidCastException, and the catch block passes it on unchanged.
                CItemProjectFolder projectFolder = (CItemProjectFolder)Parent;
                CMeasurementFile measurementFile = projectFolder.FastLoadMeasurementFile(this.Name);
                measurementFile.DisplayName = p_DisplayName;
                projectFolder.SaveMeasurementFile(measurementFile,null);
                // The in-memory name changes only after the load and save have both succeeded, so
                // a failure leaves DisplayName as it was.
                DisplayName = p_DisplayName;

            }
            catch
            {
                throw;
            }

        }

        public override void Open()
        {
            throw new NotImplementedException();
        }

        private void SetIcon()
        {
            // This default is kept for unknown application ids and for DISTO types that the inner
            // switch does not list.
            string fileName = "fileline.png";
            switch (_ApplicationID)
            {
                case "DISTO":
                    switch (_Type)
                    {
                        case EMeasurementFileType.Basic:
                            fileName = "fileline.png";
                            break;
                        case EMeasurementFileType.Area:
                            fileName = "filearea.png";
                            break;
                        case EMeasurementFileType.Volume:
                            fileName = "filevolume.png";
                            break;
                    }
                    break;
                case "ROOMSCAN":
                    fileName = "fileroomscan.png";
                    break;
                case "PROJECTOR":
                    fileName = "fileprojector.png";
                    break;
                default:
                    break;
            }
            _IconImage = CIconImageFactory.Instance.GetIcon(fileName);
        }

        public override void Dispose()
        {
        }
    }
}
