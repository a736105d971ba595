using System;
using System.Collections.Generic;
using System.Linq;
using CyleNor.GeoModel.Common;
using CyleNor.Core.GeoMath;
using System.Reflection;
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.GeoModel.Persistence
{
    /// <summary>
    /// Class is used for persisting objects. By this class it is checked, 
    /// whether a measurement or identified Object Already exists and if it must be updated. 
    /// </summary>
    internal class CPersistingContext {

        private Dictionary<string, CIdentifiedObject> _IdentifiedObjects;
        private List<string> _MeasurementFiles;
        private CMeasurementCollection _Measurements;
        private const BindingFlags _BindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
       
        internal CPersistingContext()
            :this(new List<string>(), new CMeasurementCollection(), new Dictionary<string, CIdentifiedObject>()) {
        }
      
        internal CPersistingContext(List<string> p_MeasurementFiles, CMeasurementCollection p_Measurements, Dictionary<string, CIdentifiedObject> p_IdentifiedObjects){
            _MeasurementFiles = p_MeasurementFiles;
            _Measurements = p_Measurements;
            _IdentifiedObjects = p_IdentifiedObjects;
        }

        internal void AddMeasurementFile(string p_Name) {
            if (!_MeasurementFiles.Contains(p_Name)) {
                _MeasurementFiles.Add(p_Name);
            }
        }

        internal EPersistingState GetState(CMeasurementFile p_MeasurementFile) {
            if (_MeasurementFiles.Contains(p_MeasurementFile.Name)) {
                return EPersistingState.Modified;
            } else {
                return EPersistingState.Missing;
            }
        }

        internal void AddMeasurement(CMeasurement p_Measurement) {
            p_Measurement.AddClone(_Measurements);
        }

        internal void RemoveMeasurement(string p_Id) {
            if (!string.IsNullOrEmpty(p_Id)) {
                CMeasurement measurement = _Measurements.Find(p_Id);
                ((List<CMeasurement>)_Measurements).Remove(measurement);
            }
        }

        /// <summary>
        /// Adds an identified Object to the Peristing Context
        /// </summary>
        /// <param name="p_IdentObj"></param>
        internal void AddIdentifiedObject(CIdentifiedObject p_IdentObj) {
            _IdentifiedObjects[GetId(p_IdentObj)] = p_IdentObj;
        }

        /// <summary>
        /// Removes an identified Object from the persisting Context
        /// </summary>
        /// <param name="p_Id"></param>
        internal void RemoveIdentifiedObject(string p_Id) {
            if (!string.IsNullOrEmpty(p_Id) && _IdentifiedObjects.ContainsKey(p_Id)) {
                _IdentifiedObjects.Remove(p_Id);
            }
        }

        /// <summary>
        /// Gets an identified Object by the given id from the persistence context.
        /// </summary>
        /// <param name="p_Id">The Id of the wished Object</param>
        /// <returns></returns>
        internal CIdentifiedObject GetIdentifiedObject(string p_Id) {
            CIdentifiedObject identObj;
            _IdentifiedObjects.TryGetValue(p_Id, out identObj);
            return identObj;
        }

        private static object GetProperty(Type p_ObjectType, Object p_Instance, string p_PropertyName) {
            PropertyInfo p = p_ObjectType.GetProperty(p_PropertyName, _BindingFlags);
            return p.GetValue(p_Instance, null);
        }

        private static String GetId(CIdentifiedObject p_IdentObj) {
            return (string) GetProperty(typeof(CIdentifiedObject), p_IdentObj, "IdString");
        }

        /// <summary>
        /// Gets the persiting state of the Idendified object, based on its id.
        /// </summary>
        /// <param name="p_IdentObj"></param>
        /// <returns></returns>
        internal EPersistingState GetState(CIdentifiedObject p_IdentObj) {
            EPersistingState state = EPersistingState.Missing;
            if(_IdentifiedObjects.ContainsKey(GetId(p_IdentObj))){
                state = EPersistingState.UpToDate;
            }
            return state;
        }

        /// <summary>
        /// Gets the persisting state of a measurement object, based on its id and its values.
        /// </summary>
        /// <param name="p_Measurement"></param>
        /// <returns></returns>
        internal EPersistingState GetState(CMeasurement p_Measurement) {
            EPersistingState state = EPersistingState.UpToDate;
            CMeasurement measurement = _Measurements.Find(p_Measurement);
            if (measurement == null) {
                state = EPersistingState.Missing;
            } else if (!measurement.IsSame(p_Measurement)) {
                state = EPersistingState.Modified;
            }
            return state;
        }
    }
}
