/*
 * Presents one measurement error as a document item in the item tree, keeping the error and a
 * thumbnail icon built from its snapshot when it is created.
 */
using System.Drawing;
using CyleNor.Core.Imaging;
using CyleNor.GeoModel.Common;
using CyleNor.GeoModel.Persistence;

namespace CyleNor.Application.Common {
    public class CItemError : CItemDocument {

        private CMeasurementError _MeasurementError;
        private Image _IconImage;

        public override Image IconImage {
            get {
                return _IconImage;
            }
        }

        public CMeasurementError MeasurementError {
            get {
                return _MeasurementError;
            }
            set {
                _MeasurementError = value;
            }
        }

        /// <summary>
        /// constructor.
        /// </summary> 
        /// <param name="p_Name">item name.</param>
        public CItemError(string p_Name, CItemBase p_Parent, CMeasurementError p_MeasurementError)
            : base(p_Name, p_Parent) {

            // The error must not be null, because the next line reads its Snapshot.
            _MeasurementError = p_MeasurementError;

            if (_MeasurementError.Snapshot != null) {
                // The 90 by 80 thumbnail is made only here, so assigning MeasurementError later
                // leaves the icon unchanged; without a snapshot IconImage stays null.
                _IconImage = CFilter.Thumbnail(_MeasurementError.Snapshot, 90, 80);
            }

        }

        /// <summary>
        /// Opening an error item has no effect.
        /// </summary>
        public override void Open() {
        }
    }
}
