/*
 * Builds one shared table from a semicolon-separated CSV file that maps integer error codes to an
 * error text and a subsystem name. Instance creates the table on first access, and its constructor
 * reads the whole file once. After that, GetErrorText and GetErrorSubsystem only do dictionary
 * lookups and return an empty string for codes not in the table.
 */
using System;
using System.IO;
using System.Collections.Generic;
using CyleNor.Core.ExceptionManagement;
using log4net;
using LumenWorks.Framework.IO.Csv;

namespace CyleNor.Sensor.CommandInterface
{
	public class CExternalErrorMessageTable
	{
		private const string _CsvFile = "./popups/SensorErrors.csv";

        private readonly ILog _Logger = LogManager.GetLogger(Enum.GetName(typeof(EPackages), EPackages.CommandInterface));

		private Dictionary<int, CacheItem> _ErrorInfos;

		private static CExternalErrorMessageTable _Instance;

		public static CExternalErrorMessageTable Instance
		{
			get
			{
				// The lock makes concurrent first accesses create only one table; if reading the
				// file throws, _Instance stays null and the next access tries again.
				lock(typeof (CExternalErrorMessageTable))
				{
					if (_Instance == null)
					{
						_Instance = new CExternalErrorMessageTable();
					}
					return _Instance;
				}
			}
		}

		private CExternalErrorMessageTable()
		{
			_ErrorInfos = new Dictionary<int,CacheItem>();
			ReadErrorCodes(_CsvFile);
		}

		public string GetErrorText(int p_ErrorCode)
		{
			string result = string.Empty;
			if (_ErrorInfos.ContainsKey(p_ErrorCode))
			{
				CacheItem item = _ErrorInfos[p_ErrorCode];
				result = item.ErrorText;
			}
			return result;
		}

		public string GetErrorSubsystem(int p_ErrorCode)
		{
			string result = string.Empty;
			if (_ErrorInfos.ContainsKey(p_ErrorCode))
			{
				CacheItem item = _ErrorInfos[p_ErrorCode];
				result = item.Subsystem;
			}
			return result;
		}

		private void ReadErrorCodes(string p_CsvFile)
		{
			_ErrorInfos.Clear();
			// The file has no header row and ';' separates fields, with '#' marking comment lines;
			// the columns are code, subsystem and text.
			using (CsvReader reader = new CsvReader(new StreamReader(p_CsvFile), false, ';', '"', '\\', '#', true))
			{
				while (reader.ReadNextRecord())
				{
					// Any exception for one record, such as a non-numeric code from
					// Convert.ToInt32 or a repeated code rejected by Add, is logged, and only that
					// record is skipped, so the first row for a code wins.
					try
					{
						string errCode = reader[0].TrimEnd(new char[1]
						{
							' '
						});
						if (!string.IsNullOrEmpty(errCode))
						{
							string subsystem = reader[1];
							string errText = reader[2];
							if (!string.IsNullOrEmpty(subsystem) && !string.IsNullOrEmpty(errText))
							{
								int val = Convert.ToInt32(errCode);
								_ErrorInfos.Add(val, new CacheItem(errText, subsystem));
							}
							else
							{
								_Logger.Warn("missing subsystem and/or error-text for error-code " + errCode + " in " + p_CsvFile);
							}
						}
						else
						{
							_Logger.Warn("missing error code in " + p_CsvFile);
						}
					}
					catch (Exception ex)
					{
						_Logger.Warn("bad line found in " + p_CsvFile, ex);
					}
				}
			}
		}

		private class CacheItem
		{
			public string ErrorText { get; set; }

			public string Subsystem { get; set; }

			public CacheItem(string p_ErrorText, string p_Subsystem)
			{
				ErrorText = p_ErrorText;
				Subsystem = p_Subsystem;
			}
		}
	}
}
