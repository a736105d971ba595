/*
 * Folder whose children are rebuilt from a list of measurement errors each time Errors is
 * assigned; each child is a CItemError named by the error's short id, with this folder as its
 * parent.
 */
using System.Collections.Generic;
using System.Drawing;
using CyleNor.GeoModel.Common;
using CyleNor.GeoModel.Persistence;

namespace CyleNor.Application.Common {
    public class CItemErrorFolder : CItemFolder {

        private List<CItemBase> _Items;
        private List<CMeasurementError> _Errors;

        public List<CMeasurementError> Errors {
            get {
                return _Errors;
            }
            set {
                _Errors = value;
                UpdateItems();
            }
        }

        public override List<CItemBase> Items {
            get {
                return _Items;
            }
        }

        /// <summary>
        /// constructor.
        /// </summary>
        public CItemErrorFolder(string p_Name, CItemFolder p_Parent)
            : base(p_Name, p_Parent) {

            _Items = new List<CItemBase>();
        }

        public override void UpdateItems() {

            // Clearing first makes the child list an exact copy of _Errors rather than an
            // accumulation.
            _Items.Clear();
            
            // _Errors starts null, so UpdateItems throws if it runs before Errors has been
            // assigned.
            foreach (CMeasurementError tCMeasurementError in _Errors) {

                _Items.Add(new CItemError(tCMeasurementError.GetShortId(),this,tCMeasurementError));
            }
        }

        public override Image IconImage {
            get {
                return null;
            }
        }
    }
}
