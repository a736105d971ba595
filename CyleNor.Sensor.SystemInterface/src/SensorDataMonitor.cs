/*
 * Background worker that polls the sensor at a fixed interval. Each cycle waits up to
 * _UpdateInterval milliseconds on the termination event. On timeout, it requests the battery state
 * and the Hz value through the sensor interface and waits for both requests. The loop ends when
 * termination is signalled or when an update throws; that error is logged, and polling does not
 * restart.
 */
using System;
using System.Threading;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
	internal class SensorDataMonitor : ThreadWork
	{
		private CSensorImplementation _Context;
		private int _UpdateInterval;

		public SensorDataMonitor(string p_ThreadName, CSensorImplementation p_Context, int p_UpdateInterval)
			: base(p_ThreadName)
		{
			_Context = p_Context;
			_UpdateInterval = p_UpdateInterval;
		}

		protected override void ThreadMain()
		{
			bool _KeepRunning = true;

			_Context.Logger.Debug("data monitor started");
			do
			{
				// With only one handle, WaitAny returns 0 when termination is signalled and
				// WaitHandle.WaitTimeout when the interval runs out.
				int _ReturnIndex = WaitHandle.WaitAny(new WaitHandle[] {_TerminationEvent}, _UpdateInterval);
				if (_ReturnIndex == 0)
				{
					_KeepRunning = false;
					_Context.Logger.Info("data monitor terminates upon request");
				}
				else
				{
					try
					{
						_UpdateData();
					}
					catch (Exception _Exception)
					{
						// Any exception from an update ends the thread for good rather than
						// skipping one cycle.
						_KeepRunning = false;
						_Context.Logger.Error("data monitor terminates with error!", _Exception);
					}
				}
			} while (_KeepRunning);

			_Context.Logger.Debug("data monitor exited");
		}
		
		//********************************************************************
		//                            helper methods
		//********************************************************************

		private void _UpdateData()
		{
			CSensorInterface _Iface = (CSensorInterface)_Context.GetInterface();

			// get Data objects (only from non-discarded calls)
			SyncObjArray _ActiveSyncObjList = new SyncObjArray();
			// Both requests are sent before the single wait below, so one cycle waits once for
			// both results instead of once for each.
			_ActiveSyncObjList.Add(_Iface.GetBatteryState());
			_ActiveSyncObjList.Add(_Iface.GetValue(EDataIdentifier.Hz));

			// wait until all inquires are completed, check for data,
			// and all timestamps are not null
			_ActiveSyncObjList.Synchronize(_TerminationEvent);
		}
	}
}
