/*
 * Wraps a native battery and device diagnostics query in a disposable object with three nested
 * views. Config holds the average current and trip time sent with every query. Data fetches and
 * caches eight numeric values plus a per-value validity bitmask, and Info fetches a manufacturing
 * date string. Data and Info each build a DiagnosticsInputData from Config, call
 * CAPIAccess.GetDiagnosticData with a request bitmask, then read the DiagnosticsOutputData it
 * fills. Value properties populate lazily on first read, and all three views share the parent's
 * m_bDisposed flag, so after Dispose every property accessor and Get throws InvalidUsageException.
 */
using System.Runtime.InteropServices;

namespace Symbol.Diagnostics.PersonalShopper
{
	/// <summary>
	/// Creates one instance of each nested view in its constructor and exposes them through the
	/// Diagnostics* properties. Each nested object keeps a back-reference so it can read Config's
	/// values and the disposed flag.
	/// </summary>
	public class Diagnostics
	{
		/// <summary>
		/// Internal rather than private so that Data and Info can read config directly when they
		/// fill the native input struct.
		/// </summary>
		internal Config config = null;
		internal Data data = null;
		internal Info info = null;
		
		public Diagnostics()
		{
			config = new Config( this );
			data = new Data( this );
			info = new Info( this );
			m_bDisposed = false;
		}
		
		~Diagnostics() { Dispose(false); }

		public void Dispose() { Dispose(true); }

		/// <summary>
		/// Both the finalizer and the public Dispose reach this method. The disposing argument is
		/// not read, so either path only sets the flag and releases nothing native here.
		/// </summary>
		private void Dispose(bool disposing)
		{
			// Repeated calls leave the object as it is, because once the flag is set nothing else
			// changes.
			if ( !m_bDisposed )
			{
				m_bDisposed = true;
			}
				
		}
		
		public Config DiagnosticsConfig
		{
			get
			{
				// A Config obtained before Dispose is still reachable, but its own members check
				// the same shared flag and throw too.
				if(m_bDisposed)
				{
					throw new InvalidUsageException(Resources.DISPOSED_OBJECT_ACCESS);
				}
				return config;
			}
		}

		public Data DiagnosticsData
		{
			get
			{
				if(m_bDisposed)
				{
					throw new InvalidUsageException(Resources.DISPOSED_OBJECT_ACCESS);
				}
				return data;
			}
		}

		public Info DiagnosticsInfo
		{
			get
			{
				if(m_bDisposed)
				{
					throw new InvalidUsageException(Resources.DISPOSED_OBJECT_ACCESS);
				}
				return info;
			}
		}


		/// <summary>
		/// Disposed flag that every nested object reads through its diagnostics back-reference.
		/// Nothing in this class clears it once it is set.
		/// </summary>
		internal bool m_bDisposed;
		
		/// <summary>
		/// Inputs for the native query. Their values are copied into dwAvgCurrent and dwTripMin on
		/// every Data.Get and Info.Get, so a change affects only the next query and not values Data
		/// has already cached.
		/// </summary>
		public class Config
		{
			internal int nTripInMinutes = 0;
			internal int nAverageCurrent = 0;

			internal Diagnostics diagnostics = null;

			internal Config(Diagnostics diagnostics)
			{
				this.diagnostics = diagnostics;
			}

			public int TripInMinutes
			{
				get
				{
					if ( diagnostics.m_bDisposed )
					{
						throw new InvalidUsageException(Resources.DISPOSED_OBJECT_ACCESS);
					}
					return nTripInMinutes;
				}
				// There is no range check: any int is stored and later cast to uint for the native
				// struct.
				set
				{
					if ( diagnostics.m_bDisposed )
					{
						throw new InvalidUsageException(Resources.DISPOSED_OBJECT_ACCESS);
					}
					nTripInMinutes = value;
				}
			}

			public int AverageCurrent
			{
				get
				{
					if ( diagnostics.m_bDisposed )
					{
						throw new InvalidUsageException(Resources.DISPOSED_OBJECT_ACCESS);
					}
					return nAverageCurrent;
				}
				set
				{
					if ( diagnostics.m_bDisposed )
					{
						throw new InvalidUsageException(Resources.DISPOSED_OBJECT_ACCESS);
					}
					nAverageCurrent = value;
				}
			}
		} //class Config

		/// <summary>
		/// Caches the eight values from one query. DiagnosticsStatus records which of them the
		/// device actually reported.
		/// </summary>
		public class Data
		{
			internal int nBatteryHealthPercentage = 0;
			internal int nBatteryCapacityInMinutes = 0;
			internal int nBatteryCapacityPercentage = 0;
			internal int nBatteryRemainingLifeInMonths = 0;
			internal int nBatteryRequiredTimeInCradleInMinutes = 0;
			internal int nTimeSinceLastBatteryReplacementInDays = 0;
			internal int nTimeSinceLastRebootInMinutes = 0;
			internal int nTimeElapsedChargingInMinutes = 0;
			/// <summary>
			/// Bitmask in ParamStatus positions. A bit stays set until a query returns that value
			/// without its error flag.
			/// </summary>
			internal uint nDiagnosticsStatus = 0;
		
			internal Diagnostics diagnostics = null;
			/// <summary>
			/// Set by Get(uint) after any call that does not return 0xffff. While it is false, the
			/// value properties call Get() themselves.
			/// </summary>
			internal bool bPopulated = false;

			internal Data(Diagnostics diagnostics)
			{
				// Reset runs before diagnostics is assigned, which works because Reset touches
				// only the value fields.
				Reset();
				this.diagnostics = diagnostics;
				bPopulated = false;
			}

			/// <summary>
			/// Returns every value to 0 and marks all eight as not valid, setting 1|2|4|...|128 =
			/// 255. A value that the next query does not fill then reads as 0 with its ParamStatus
			/// bit still set.
			/// </summary>
			internal void Reset()
			{
				nBatteryHealthPercentage = 0;
				nBatteryCapacityInMinutes = 0;
				nBatteryCapacityPercentage = 0;
				nBatteryRemainingLifeInMonths = 0;
				nBatteryRequiredTimeInCradleInMinutes = 0;
				nTimeSinceLastBatteryReplacementInDays = 0;
				nTimeSinceLastRebootInMinutes = 0;
				nTimeElapsedChargingInMinutes = 0;
				nDiagnosticsStatus = 0;
				nDiagnosticsStatus |= (uint)ParamStatus.BATTERY_HLTH_PERCENT_ERR;
				nDiagnosticsStatus |= (uint)ParamStatus.BATTERY_CAP_IN_MINS_ERR;
				nDiagnosticsStatus |= (uint)ParamStatus.BATTERY_CAP_PERCENT_ERR;
				nDiagnosticsStatus |= (uint)ParamStatus.BATTERY_REMAINING_LIFE_MONTH_ERR;
				nDiagnosticsStatus |= (uint)ParamStatus.BATTERY_REQ_TIME_IN_CRADLE_MINS_ERR;
				nDiagnosticsStatus |= (uint)ParamStatus.BATTERY_TIM_SINC_LAST_BATT_REPL_DAYS;
				nDiagnosticsStatus |= (uint)ParamStatus.GEN_TIME_SINCE_LAST_REBOOT_MINS_ERR;
				nDiagnosticsStatus |= (uint)ParamStatus.BATTERY_TIME_ELAPSED_CHARGING_MINS_ERR;
			}

			/// <summary>
			/// Translates the requested ParamIDs bits into native request bits and calls the device
			/// once. It then walks the output struct field by field and returns a mask of requested
			/// values the device flagged as failed.
			/// </summary>
			internal uint Get(uint paramIDs)
			{
				if ( diagnostics.m_bDisposed )
				{
					throw new InvalidUsageException(Resources.DISPOSED_OBJECT_ACCESS);
				}
				bool fBATTERY_HEALTH_PERCENT = false;
				bool fBATTERY_CAPACITY_MINS = false;
				bool fBATTERY_CAPACITY_PERCENT = false;
				bool fBATTERY_APPROX_REMAINING_LIFE_MONTHS = false;
				bool fBATTERY_REQ_TIME_IN_CRADLE_MINS = false;
				bool fBATTERY_TIME_SINCE_LAST_BATTERY_REPLACEMENT_DAYS = false;
				bool fTIME_SINCE_LAST_REBOOT_MINS = false;
				bool fBATTERY_TIME_ELAPSED_CHARGING_MINS = false;
				
				// Native request mask. ParamIDs and GetDiagnosticDataInput are separate enums, so
				// each bit is translated on its own rather than passing paramIDs through. Bits
				// outside the eight known ones are ignored.
				uint structParams = 0;

				// Example: paramIDs = 5 (1|4) sets fBATTERY_HEALTH_PERCENT and
				// fBATTERY_CAPACITY_PERCENT and adds the two matching native input bits.
				if ( (paramIDs & (uint)ParamIDs.BATTERY_HEALTH_PERCENT) == (uint)ParamIDs.BATTERY_HEALTH_PERCENT )
				{
					structParams |= (uint)CAPIAccess.GetDiagnosticDataInput.BATTERY_HEALTH_PERCENT_IN;
					fBATTERY_HEALTH_PERCENT = true;
				}

				if ( (paramIDs & (uint)ParamIDs.BATTERY_CAPACITY_MINS) == (uint)ParamIDs.BATTERY_CAPACITY_MINS )
				{
					structParams |= (uint)CAPIAccess.GetDiagnosticDataInput.BATTERY_CAPACITY_MINS_IN;
					fBATTERY_CAPACITY_MINS = true;
				}

				if ( (paramIDs & (uint)ParamIDs.BATTERY_CAPACITY_PERCENT) == (uint)ParamIDs.BATTERY_CAPACITY_PERCENT )
				{
					structParams |= (uint)CAPIAccess.GetDiagnosticDataInput.BATTERY_CAPACITY_PERCENT_IN;
					fBATTERY_CAPACITY_PERCENT = true;
				}

				if ( (paramIDs & (uint)ParamIDs.BATTERY_APPROX_REMAINING_LIFE_MONTHS) == (uint)ParamIDs.BATTERY_APPROX_REMAINING_LIFE_MONTHS )
				{
					structParams |= (uint)CAPIAccess.GetDiagnosticDataInput.BATTERY_REMAINING_LIFE_MONTH_IN;
					fBATTERY_APPROX_REMAINING_LIFE_MONTHS = true;
				}

				if ( (paramIDs & (uint)ParamIDs.BATTERY_REQ_TIME_IN_CRADLE_MINS) == (uint)ParamIDs.BATTERY_REQ_TIME_IN_CRADLE_MINS )
				{
					structParams |= (uint)CAPIAccess.GetDiagnosticDataInput.BATTERY_REQ_TIME_IN_CRADLE_IN;
					fBATTERY_REQ_TIME_IN_CRADLE_MINS = true;
				}

				if ( (paramIDs & (uint)ParamIDs.BATTERY_TIME_SINCE_LAST_BATTERY_REPLACEMENT_DAYS) == (uint)ParamIDs.BATTERY_TIME_SINCE_LAST_BATTERY_REPLACEMENT_DAYS )
				{
					structParams |= (uint)CAPIAccess.GetDiagnosticDataInput.BATTERY_TIM_SINC_LAST_BATT_REPL_DAYS_IN;
					fBATTERY_TIME_SINCE_LAST_BATTERY_REPLACEMENT_DAYS = true;
				}

				if ( (paramIDs & (uint)ParamIDs.BATTERY_TIME_ELAPSED_CHARGING_MINS) == (uint)ParamIDs.BATTERY_TIME_ELAPSED_CHARGING_MINS )
				{
					structParams |= (uint)CAPIAccess.GetDiagnosticDataInput.BATTERY_TIM_ELAPSED_CHARGING_IN;
					fBATTERY_TIME_ELAPSED_CHARGING_MINS = true;
				}

				if ( (paramIDs & (uint)ParamIDs.GEN_TIME_SINCE_LAST_REBOOT_MINS) == (uint)ParamIDs.GEN_TIME_SINCE_LAST_REBOOT_MINS )
				{
					structParams |= (uint)CAPIAccess.GetDiagnosticDataInput.GEN_TIME_SINC_LAST_REBOOT_MINS_IN;
					fTIME_SINCE_LAST_REBOOT_MINS = true;
				}

				// Both size fields are set to the full struct size, so the whole input struct,
				// including the Config values, counts as filled.
				CAPIAccess.DiagnosticsInputData inputDiagnostics = new CAPIAccess.DiagnosticsInputData();
				inputDiagnostics.structInfo.dwAllocated = (uint)Marshal.SizeOf(typeof(CAPIAccess.DiagnosticsInputData));
				inputDiagnostics.structInfo.dwUsed = (uint)Marshal.SizeOf(typeof(CAPIAccess.DiagnosticsInputData));
				inputDiagnostics.dwAvgCurrent = (uint)diagnostics.config.nAverageCurrent;
				inputDiagnostics.dwTripMin = (uint)diagnostics.config.nTripInMinutes;

				CAPIAccess.DiagnosticsOutputData outputDiagnostics = new CAPIAccess.DiagnosticsOutputData();
				outputDiagnostics.structInfo.dwAllocated = (uint)Marshal.SizeOf(typeof(CAPIAccess.DiagnosticsOutputData));
				// The output header starts with dwUsed at the header size. The walk below treats
				// dwUsed after the call as the number of bytes filled, so if it is still 8, no
				// value is read.
				outputDiagnostics.structInfo.dwUsed = (uint)Marshal.SizeOf(typeof(CAPIAccess.StructInfo));

				// The result is handled as a per-field error bitmask in
				// GetDiagnosticDataParamStatus positions, except that 0xffff is treated as an
				// overall failure.
				uint diagnosticsParams = CAPIAccess.GetDiagnosticData(structParams, ref inputDiagnostics, ref outputDiagnostics);
				uint actualDiagnosticsParams = 0;

				// On 0xffff, nothing is read, bPopulated is not set, and 0xffff is passed back to
				// the caller. A real result mask has at most the eight bits 1 to 128 (255), so a
				// caller can tell the two apart.
				if ( diagnosticsParams == 0xffff )
				{
					return 0xffff;
				}

				// Each block below consumes one 4-byte field in output layout order: health at 8,
				// capacity minutes at 12, and so on up to elapsed charging at 36. dwUsed is uint
				// and nOffSet is int, so the subtraction is done in long, and a short dwUsed gives
				// a negative result instead of wrapping.
				int nOffSet = 8;  // Accounting for structInfo (8 bytes)

				// Example: with dwUsed = 20, 20-8=12 reads health, 20-12=8 reads capacity minutes,
				// 20-16=4 reads capacity percent, and 20-20=0 skips the remaining five.
				if ( (outputDiagnostics.structInfo.dwUsed - nOffSet) >= 4 )
				{
					// A requested field with its error bit set is added to the returned mask and
					// marked invalid. Otherwise its value is copied and its status bit is cleared.
					// Unrequested fields keep their previous value and status.
					if ( fBATTERY_HEALTH_PERCENT )
					{
						if ( (diagnosticsParams & (uint)CAPIAccess.GetDiagnosticDataParamStatus.BATTERY_HLTH_PERCENT_ERR) ==
							 (uint)CAPIAccess.GetDiagnosticDataParamStatus.BATTERY_HLTH_PERCENT_ERR )
						{
							actualDiagnosticsParams |= (uint)GetParamStatus.BATTERY_HLTH_PERCENT_ERR;
							nDiagnosticsStatus |= (uint)ParamStatus.BATTERY_HLTH_PERCENT_ERR;
						}
						else
						{
							nBatteryHealthPercentage = (int)outputDiagnostics.dwBattHlthPer;
							nDiagnosticsStatus &= ~((uint)ParamStatus.BATTERY_HLTH_PERCENT_ERR);
						}
					}
					// The offset advances whether or not the field was requested, because each
					// field's position in the output layout is fixed. Advancing only for requested
					// fields would misplace every later field.
					nOffSet += 4;
				}

				if ( ( outputDiagnostics.structInfo.dwUsed - nOffSet ) >= 4 )
				{
					if (fBATTERY_CAPACITY_MINS )
					{
						if ( (diagnosticsParams & (uint)CAPIAccess.GetDiagnosticDataParamStatus.BATTERY_CAP_IN_MINS_ERR) ==
							 (uint)CAPIAccess.GetDiagnosticDataParamStatus.BATTERY_CAP_IN_MINS_ERR )
						{
							actualDiagnosticsParams |= (uint)GetParamStatus.BATTERY_CAP_IN_MINS_ERR;
							nDiagnosticsStatus |= (uint)ParamStatus.BATTERY_CAP_IN_MINS_ERR;
						}
						else
						{
							nBatteryCapacityInMinutes = (int)outputDiagnostics.dwBattCapInMins;
							nDiagnosticsStatus &= ~((uint)ParamStatus.BATTERY_CAP_IN_MINS_ERR);
						}
					}
					nOffSet += 4;
				}

				if ( ( outputDiagnostics.structInfo.dwUsed - nOffSet ) >= 4 )
				{
					if (fBATTERY_CAPACITY_PERCENT )
					{
						if ( (diagnosticsParams & (uint)CAPIAccess.GetDiagnosticDataParamStatus.BATTERY_CAP_PERCENT_ERR) ==
							 (uint)CAPIAccess.GetDiagnosticDataParamStatus.BATTERY_CAP_PERCENT_ERR )
						{
							actualDiagnosticsParams |= (uint)GetParamStatus.BATTERY_CAP_PERCENT_ERR;
							nDiagnosticsStatus |= (uint)ParamStatus.BATTERY_CAP_PERCENT_ERR;
						}
						else
						{
							nBatteryCapacityPercentage = (int)outputDiagnostics.dwBattCapInPercent;
							nDiagnosticsStatus &= ~((uint)ParamStatus.BATTERY_CAP_PERCENT_ERR);
						}

					}
					nOffSet += 4;
				}

				if ( ( outputDiagnostics.structInfo.dwUsed - nOffSet ) >= 4 )
				{
					if ( fBATTERY_APPROX_REMAINING_LIFE_MONTHS )
					{
						if ( (diagnosticsParams & (uint)CAPIAccess.GetDiagnosticDataParamStatus.BATTERY_REMAING_LIFE_MONTHS_ERR) ==
							 (uint)CAPIAccess.GetDiagnosticDataParamStatus.BATTERY_REMAING_LIFE_MONTHS_ERR )
						{
							actualDiagnosticsParams |= (uint)GetParamStatus.BATTERY_REMAINING_LIFE_MONTH_ERR;
							nDiagnosticsStatus |= (uint)ParamStatus.BATTERY_REMAINING_LIFE_MONTH_ERR;
						}
						else
						{
							nBatteryRemainingLifeInMonths = (int)outputDiagnostics.dwBattRemainingLifeMnths;
							nDiagnosticsStatus &= ~((uint)ParamStatus.BATTERY_REMAINING_LIFE_MONTH_ERR);
						}
					}
					nOffSet += 4;
				}

				if ( ( outputDiagnostics.structInfo.dwUsed - nOffSet ) >= 4 )
				{
					if ( fBATTERY_REQ_TIME_IN_CRADLE_MINS )
					{
						if ( (diagnosticsParams & (uint)CAPIAccess.GetDiagnosticDataParamStatus.BATTERY_REQ_TIME_IN_CRADLE_ERR) ==
							 (uint)CAPIAccess.GetDiagnosticDataParamStatus.BATTERY_REQ_TIME_IN_CRADLE_ERR )
						{
							actualDiagnosticsParams |= (uint)GetParamStatus.BATTERY_REQ_TIME_IN_CRADLE_MINS_ERR;
							nDiagnosticsStatus |= (uint)ParamStatus.BATTERY_REQ_TIME_IN_CRADLE_MINS_ERR;
						}
						else
						{
							nBatteryRequiredTimeInCradleInMinutes = (int)outputDiagnostics.dwBattReqTimeinCradleMins;
							nDiagnosticsStatus &= ~((uint)ParamStatus.BATTERY_REQ_TIME_IN_CRADLE_MINS_ERR);
						}
					}
					nOffSet += 4;
				}

				if ( ( outputDiagnostics.structInfo.dwUsed - nOffSet ) >= 4 )
				{
					if ( fBATTERY_TIME_SINCE_LAST_BATTERY_REPLACEMENT_DAYS )
					{
						if ( (diagnosticsParams & (uint)CAPIAccess.GetDiagnosticDataParamStatus.BATTERY_TIM_SINC_LAST_BATT_REPL_DAYS) ==
							 (uint)CAPIAccess.GetDiagnosticDataParamStatus.BATTERY_TIM_SINC_LAST_BATT_REPL_DAYS )
						{
							actualDiagnosticsParams |= (uint)GetParamStatus.BATTERY_TIM_SINC_LAST_BATT_REPL_DAYS;
							nDiagnosticsStatus |= (uint)ParamStatus.BATTERY_TIM_SINC_LAST_BATT_REPL_DAYS;
						}
						else
						{
							nTimeSinceLastBatteryReplacementInDays = (int)outputDiagnostics.dwTimSincLstBattReplDays;
							nDiagnosticsStatus &= ~((uint)ParamStatus.BATTERY_TIM_SINC_LAST_BATT_REPL_DAYS);
						}
					}
					nOffSet += 4;
				}

				// In the layout, time since reboot comes before elapsed charging, the reverse of
				// the order in which the request bits were built above. These two blocks must stay
				// in this sequence.
				if ( ( outputDiagnostics.structInfo.dwUsed - nOffSet ) >= 4 )
				{
					if ( fTIME_SINCE_LAST_REBOOT_MINS )
					{
						if ( (diagnosticsParams & (uint)CAPIAccess.GetDiagnosticDataParamStatus.GEN_TIME_SINCE_LAST_REBOOT_MINS_ERR) ==
							 (uint)CAPIAccess.GetDiagnosticDataParamStatus.GEN_TIME_SINCE_LAST_REBOOT_MINS_ERR )
						{
							actualDiagnosticsParams |= (uint)GetParamStatus.GEN_TIME_SINCE_LAST_REBOOT_MINS_ERR;
							nDiagnosticsStatus |= (uint)ParamStatus.GEN_TIME_SINCE_LAST_REBOOT_MINS_ERR;
						}
						else
						{
							nTimeSinceLastRebootInMinutes = (int)outputDiagnostics.dwTimSincLstRebootMins;
							nDiagnosticsStatus &= ~((uint)ParamStatus.GEN_TIME_SINCE_LAST_REBOOT_MINS_ERR);
						}
					}
					nOffSet += 4;
				}

				if ( ( outputDiagnostics.structInfo.dwUsed - nOffSet ) >= 4 )
				{
					if ( fBATTERY_TIME_ELAPSED_CHARGING_MINS )
					{
						if ( (diagnosticsParams & (uint)CAPIAccess.GetDiagnosticDataParamStatus.BATTERY_TIME_ELAPSED_CHARGING_ERR) ==
							 (uint)CAPIAccess.GetDiagnosticDataParamStatus.BATTERY_TIME_ELAPSED_CHARGING_ERR )
						{
							actualDiagnosticsParams |= (uint)GetParamStatus.BATTERY_TIME_ELAPSED_CHARGING_MINS_ERR;
							nDiagnosticsStatus |= (uint)ParamStatus.BATTERY_TIME_ELAPSED_CHARGING_MINS_ERR;
						}
						else
						{
							nTimeElapsedChargingInMinutes = (int)outputDiagnostics.dwTimElapsedChargingMins;
							nDiagnosticsStatus &= ~((uint)ParamStatus.BATTERY_TIME_ELAPSED_CHARGING_MINS_ERR);
						}
					}
					// After this step nOffSet is 40, the same offset at which Info.Get looks for
					// the date.
					nOffSet += 4;
				}

				// Set even when some fields were skipped for size or reported errors. Per-value
				// validity is carried by DiagnosticsStatus and the returned mask, not by this
				// flag.
				bPopulated = true;
				// Contains bits only for requested fields the device flagged. A requested field
				// skipped because dwUsed was too short is absent from this mask but keeps its
				// ParamStatus bit.
				return actualDiagnosticsParams;
			}


			/// <summary>
			/// Refreshes all eight values. Reset runs first so that any field the query does not
			/// return reads 0 and invalid, then every ParamIDs bit (255) is requested. The mask
			/// from Get(uint), including 0xffff, is returned unchanged.
			/// </summary>
			public uint Get()
			{
				if ( diagnostics.m_bDisposed )
				{
					throw new InvalidUsageException(Resources.DISPOSED_OBJECT_ACCESS);
				}
				Reset();
				uint paramIDs = (uint)Diagnostics.Data.ParamIDs.BATTERY_HEALTH_PERCENT |
								(uint)Diagnostics.Data.ParamIDs.BATTERY_CAPACITY_MINS |
								(uint)Diagnostics.Data.ParamIDs.BATTERY_CAPACITY_PERCENT |
								(uint)Diagnostics.Data.ParamIDs.BATTERY_APPROX_REMAINING_LIFE_MONTHS |
								(uint)Diagnostics.Data.ParamIDs.BATTERY_REQ_TIME_IN_CRADLE_MINS |
								(uint)Diagnostics.Data.ParamIDs.BATTERY_TIME_SINCE_LAST_BATTERY_REPLACEMENT_DAYS |
								(uint)Diagnostics.Data.ParamIDs.BATTERY_TIME_ELAPSED_CHARGING_MINS |
								(uint)Diagnostics.Data.ParamIDs.GEN_TIME_SINCE_LAST_REBOOT_MINS; 
				return Get(paramIDs);
			}

			/// <summary>
			/// The first read of any value property runs Get() for all eight values, and later
			/// reads return the cached value until Get() is called again. If that first Get()
			/// returns 0xffff, bPopulated stays false and the next read queries again.
			/// </summary>
			public int BatteryHealthPercentage
			{
				get
				{
					if ( diagnostics.m_bDisposed )
					{
						throw new InvalidUsageException(Resources.DISPOSED_OBJECT_ACCESS);
					}
					if ( bPopulated == false )
					{
						Get();
					}
					return nBatteryHealthPercentage;
				}
			}
			public int BatteryCapacityInMinutes
			{
				get
				{
					if ( diagnostics.m_bDisposed )
					{
						throw new InvalidUsageException(Resources.DISPOSED_OBJECT_ACCESS);
					}
					if ( bPopulated == false )
					{
						Get();
					}
					return nBatteryCapacityInMinutes;
				}
			}
			public int BatteryCapacityPercentage
			{
				get
				{
					if ( diagnostics.m_bDisposed )
					{
						throw new InvalidUsageException(Resources.DISPOSED_OBJECT_ACCESS);
					}
					if ( bPopulated == false )
					{
						Get();
					}
					return nBatteryCapacityPercentage;
				}
			}
			public int BatteryRemainingLifeInMonths
			{
				get
				{
					if ( diagnostics.m_bDisposed )
					{
						throw new InvalidUsageException(Resources.DISPOSED_OBJECT_ACCESS);
					}
					if ( bPopulated == false )
					{
						Get();
					}
					return nBatteryRemainingLifeInMonths;
				}
			}
			public int BatteryRequiredTimeInCradleInMinutes
			{
				get
				{
					if ( diagnostics.m_bDisposed )
					{
						throw new InvalidUsageException(Resources.DISPOSED_OBJECT_ACCESS);
					}
					if ( bPopulated == false )
					{
						Get();
					}
					return nBatteryRequiredTimeInCradleInMinutes;
				}
			}
			public int TimeSinceLastBatteryReplacementInDays
			{
				get
				{
					if ( diagnostics.m_bDisposed )
					{
						throw new InvalidUsageException(Resources.DISPOSED_OBJECT_ACCESS);
					}
					if ( bPopulated == false )
					{
						Get();
					}
					return nTimeSinceLastBatteryReplacementInDays;
				}
			}
			public int TimeSinceLastRebootInMinutes
			{
				get
				{
					if ( diagnostics.m_bDisposed )
					{
						throw new InvalidUsageException(Resources.DISPOSED_OBJECT_ACCESS);
					}
					if ( bPopulated == false )
					{
						Get();
					}
					return nTimeSinceLastRebootInMinutes;
				}
			}
			public int TimeElapsedChargingInMinutes
			{
				get
				{
					if ( diagnostics.m_bDisposed )
					{
						throw new InvalidUsageException(Resources.DISPOSED_OBJECT_ACCESS);
					}
					if ( bPopulated == false )
					{
						Get();
					}
					return nTimeElapsedChargingInMinutes;
				}
			}
			/// <summary>
			/// Read this alongside the values: a set ParamStatus bit means the device did not
			/// report that value, and after Get() such a value reads 0.
			/// </summary>
			public uint DiagnosticsStatus
			{
				get
				{
					if ( diagnostics.m_bDisposed )
					{
						throw new InvalidUsageException(Resources.DISPOSED_OBJECT_ACCESS);
					}
					if ( bPopulated == false )
					{
						Get();
					}
					return nDiagnosticsStatus;
				}
			}
			/// <summary>
			/// Request bits for the internal Get(uint) and combinable with OR. The public Get()
			/// always sends all eight, 255.
			/// </summary>
			public enum ParamIDs
			{ 
				BATTERY_HEALTH_PERCENT					= 1,
				BATTERY_CAPACITY_MINS					= 2,
				BATTERY_CAPACITY_PERCENT				= 4,
				BATTERY_APPROX_REMAINING_LIFE_MONTHS	= 8,
				BATTERY_REQ_TIME_IN_CRADLE_MINS			= 16,
				BATTERY_TIME_SINCE_LAST_BATTERY_REPLACEMENT_DAYS = 32,
				BATTERY_TIME_ELAPSED_CHARGING_MINS		= 64,
				GEN_TIME_SINCE_LAST_REBOOT_MINS			= 128
			}

			/// <summary>
			/// Bits of DiagnosticsStatus, one per value, in the same positions as ParamIDs. A set
			/// bit means that value is not valid.
			/// </summary>
			public enum ParamStatus
			{
				BATTERY_HLTH_PERCENT_ERR				= 1,
				BATTERY_CAP_IN_MINS_ERR					= 2,
				BATTERY_CAP_PERCENT_ERR					= 4,
				BATTERY_REMAINING_LIFE_MONTH_ERR		= 8,
				BATTERY_REQ_TIME_IN_CRADLE_MINS_ERR		= 16,
				BATTERY_TIM_SINC_LAST_BATT_REPL_DAYS	= 32,
				BATTERY_TIME_ELAPSED_CHARGING_MINS_ERR	= 64,
				GEN_TIME_SINCE_LAST_REBOOT_MINS_ERR		= 128
			}

			/// <summary>
			/// Bits of the mask that Get() returns, in the same positions as ParamIDs: a requested
			/// value that the device reported as failed.
			/// </summary>
			public enum GetParamStatus
			{
				BATTERY_HLTH_PERCENT_ERR				= 1,
				BATTERY_CAP_IN_MINS_ERR					= 2,
				BATTERY_CAP_PERCENT_ERR					= 4,
				BATTERY_REMAINING_LIFE_MONTH_ERR		= 8,
				BATTERY_REQ_TIME_IN_CRADLE_MINS_ERR		= 16,
				BATTERY_TIM_SINC_LAST_BATT_REPL_DAYS	= 32,
				BATTERY_TIME_ELAPSED_CHARGING_MINS_ERR	= 64,
				GEN_TIME_SINCE_LAST_REBOOT_MINS_ERR		= 128
			}

		} //class Data

		/// <summary>
		/// Fetches the manufacturing date through its own native request carrying only
		/// MFGING_DATE_IN. It sends the same Config inputs as Data but neither reads nor changes
		/// Data's cached values.
		/// </summary>
		public class Info
		{
			internal string szDateOfManufacture = "";
		
			internal Diagnostics diagnostics = null;
			internal bool bPopulated = false;

			internal Info(Diagnostics diagnostics)
			{
				this.diagnostics = diagnostics;
				bPopulated = false;
			}


			internal void Get( )
			{
				if ( diagnostics.m_bDisposed )
				{
					throw new InvalidUsageException(Resources.DISPOSED_OBJECT_ACCESS);
				}
				// Cleared first so that every early return below leaves an empty string rather
				// than an earlier date.
				szDateOfManufacture = "";
				
				CAPIAccess.DiagnosticsInputData inputDiagnostics = new CAPIAccess.DiagnosticsInputData();
				inputDiagnostics.structInfo.dwAllocated = (uint)Marshal.SizeOf(typeof(CAPIAccess.DiagnosticsInputData));
				inputDiagnostics.structInfo.dwUsed = (uint)Marshal.SizeOf(typeof(CAPIAccess.DiagnosticsInputData));
				inputDiagnostics.dwAvgCurrent = (uint)diagnostics.config.nAverageCurrent;
				inputDiagnostics.dwTripMin = (uint)diagnostics.config.nTripInMinutes;

				CAPIAccess.DiagnosticsOutputData outputDiagnostics = new CAPIAccess.DiagnosticsOutputData();
				outputDiagnostics.structInfo.dwAllocated = (uint)Marshal.SizeOf(typeof(CAPIAccess.DiagnosticsOutputData));
				outputDiagnostics.structInfo.dwUsed = (uint)Marshal.SizeOf(typeof(CAPIAccess.StructInfo));

				uint diagnosticsParams = CAPIAccess.GetDiagnosticData((uint)CAPIAccess.GetDiagnosticDataInput.MFGING_DATE_IN, 
																		ref inputDiagnostics, 
																		ref outputDiagnostics);

				if ( diagnosticsParams == 0xffff )
				{
					szDateOfManufacture = "";
					return;
				}
				// The date follows the eight 4-byte values. It is copied only when dwUsed reaches
				// at least 72 bytes past that point, that is dwUsed >= 112. With a shorter dwUsed
				// the string stays empty and no error is signalled.
				int nOffSet = 40;  // Accounting for structInfo (8 bytes), nBatteryHealthPercentage, nBatteryCapacityInMinutes,
				// nBatteryCapacityPercentage, nBatteryRemainingLifeInMonths, nBatteryRequiredTimeInCradleInMinutes,
				// nTimeSinceLastBatteryReplacementInDays, nTimeSinceLastRebootInMinutes and nTimeElapsedChargingInMinutes

				if ( outputDiagnostics.structInfo.dwUsed - nOffSet >= 72 )  
				{
					// An error flag for the date also yields an empty string, the same result as a
					// call that returned 0xffff.
					if ( (diagnosticsParams & (uint)CAPIAccess.GetDiagnosticDataParamStatus.MFGING_DATE_ERR) == (uint)CAPIAccess.GetDiagnosticDataParamStatus.MFGING_DATE_ERR )
					{
						  szDateOfManufacture = "";
						  return;
					}
					szDateOfManufacture = outputDiagnostics.szManufacturingDate;
				}
			}
			/// <summary>
			/// Every failure path leaves an empty string, so this property cannot distinguish a
			/// failed query from a device that reports no date.
			/// </summary>
			public string DateOfManufacture
			{
				get
				{
					if ( diagnostics.m_bDisposed )
					{
						throw new InvalidUsageException(Resources.DISPOSED_OBJECT_ACCESS);
					}
					if ( bPopulated == false )
					{
						Get();
					}
					return szDateOfManufacture;
				}
			}
		} //class Info
	} // class Diagnostics
} 
