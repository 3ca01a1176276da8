using System.Runtime.InteropServices;

namespace Symbol.Diagnostics.PersonalShopper
{
	/// <summary>
	/// Interop layer to the device's native diagnostics library and its one function.
	/// </summary>
	internal class CAPIAccess
	{
		/// <summary>
		/// Fills the requested fields of output (GetDiagnosticDataInput bits) and raises its dwUsed
		/// to the bytes written. Returns 0xffff when the call failed, else the
		/// GetDiagnosticDataParamStatus bits of the requested fields that failed.
		/// </summary>
		[DllImport("diagnostics")]
		internal static extern uint GetDiagnosticData(uint dwParams, ref DiagnosticsInputData input, ref DiagnosticsOutputData output);

		[StructLayout(LayoutKind.Sequential)]
		internal struct StructInfo
		{
			public uint dwAllocated;
			public uint dwUsed;
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct DiagnosticsInputData
		{
			public StructInfo structInfo;
			public uint dwAvgCurrent;
			public uint dwTripMin;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct DiagnosticsOutputData
		{
			public StructInfo structInfo;
			public uint dwBattHlthPer;
			public uint dwBattCapInMins;
			public uint dwBattCapInPercent;
			public uint dwBattRemainingLifeMnths;
			public uint dwBattReqTimeinCradleMins;
			public uint dwTimSincLstBattReplDays;
			public uint dwTimSincLstRebootMins;
			public uint dwTimElapsedChargingMins;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 36)]
			public string szManufacturingDate;
		}

		/// <summary>
		/// Request bits, in the order of the output struct's fields.
		/// </summary>
		internal enum GetDiagnosticDataInput
		{
			BATTERY_HEALTH_PERCENT_IN				= 1,
			BATTERY_CAPACITY_MINS_IN				= 2,
			BATTERY_CAPACITY_PERCENT_IN				= 4,
			BATTERY_REMAINING_LIFE_MONTH_IN			= 8,
			BATTERY_REQ_TIME_IN_CRADLE_IN			= 16,
			BATTERY_TIM_SINC_LAST_BATT_REPL_DAYS_IN	= 32,
			GEN_TIME_SINC_LAST_REBOOT_MINS_IN		= 64,
			BATTERY_TIM_ELAPSED_CHARGING_IN			= 128,
			MFGING_DATE_IN							= 256
		}

		/// <summary>
		/// Failure bits that GetDiagnosticData returns, one for each request bit.
		/// </summary>
		internal enum GetDiagnosticDataParamStatus
		{
			BATTERY_HLTH_PERCENT_ERR				= 1,
			BATTERY_CAP_IN_MINS_ERR					= 2,
			BATTERY_CAP_PERCENT_ERR					= 4,
			BATTERY_REMAING_LIFE_MONTHS_ERR			= 8,
			BATTERY_REQ_TIME_IN_CRADLE_ERR			= 16,
			BATTERY_TIM_SINC_LAST_BATT_REPL_DAYS	= 32,
			GEN_TIME_SINCE_LAST_REBOOT_MINS_ERR		= 64,
			BATTERY_TIME_ELAPSED_CHARGING_ERR		= 128,
			MFGING_DATE_ERR							= 256
		}
	}
}
