/*
 * Exercises Diagnostics against a device file of key=value lines that each test writes before
 * reading. A test creates Diagnostics, sets the trip and current, and checks the readings, the
 * failure bits from Get and DiagnosticsStatus, the manufacture date, and what happens after
 * Dispose. Readings are taken on the first access to DiagnosticsData and again on each Get, so
 * rewriting the file between steps shows which calls read the device.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Symbol.Diagnostics.PersonalShopper.Tests
{
	/// <summary>
	/// Each test writes the device file that the stand-in in stubs/ reads from the current
	/// directory; they stay in one class so that they run one at a time.
	/// </summary>
	public class DiagnosticsTests
	{
		const string szDeviceFile = "device.txt";

		/// <summary>
		/// The full set of device values that most tests start from; Without removes keys from it
		/// to make single readings fail.
		/// </summary>
		static readonly string[] szDevice = { "health=87", "capacity_percent=64", "life_months=19",
			"replaced_days=212", "reboot_minutes=1440", "charging_minutes=35", "remaining_mah=1500",
			"charging_ma=900", "date=2019-03-14" };

		static void WriteDevice(params string[] szLines)
		{
			File.WriteAllLines(szDeviceFile, szLines);
		}

		static string[] Without(params string[] szNames)
		{
			// Keeps each line whose text before the first '=' is not in szNames, so
			// Without("date") leaves the other eight lines.
			return Array.FindAll(szDevice, szLine => Array.IndexOf(szNames, szLine.Split('=')[0]) < 0);
		}

		[Fact]
		public void ConfigReachesTheDevice()
		{
			WriteDevice(szDevice);
			Diagnostics diagnostics = new Diagnostics();
			diagnostics.DiagnosticsConfig.AverageCurrent = 600;
			diagnostics.DiagnosticsConfig.TripInMinutes = 180;
			// The expected values match 1500 mAh drawn at 600 mA, which lasts 150 minutes. They
			// also match the 300 mAh that a 180-minute trip (1800 mAh) lacks, charged at 900 mA in
			// 20 minutes.
			Assert.Equal(150, diagnostics.DiagnosticsData.BatteryCapacityInMinutes);
			Assert.Equal(20, diagnostics.DiagnosticsData.BatteryRequiredTimeInCradleInMinutes);

			// New config values show up only after Get. At 300 mA the battery lasts 300 minutes,
			// which covers a 60-minute trip, so no cradle time is needed.
			diagnostics.DiagnosticsConfig.AverageCurrent = 300;
			diagnostics.DiagnosticsConfig.TripInMinutes = 60;
			Assert.Equal(0u, diagnostics.DiagnosticsData.Get());
			Assert.Equal(300, diagnostics.DiagnosticsData.BatteryCapacityInMinutes);
			Assert.Equal(0, diagnostics.DiagnosticsData.BatteryRequiredTimeInCradleInMinutes);
		}

		[Fact]
		public void FirstAccessReadsAllEightAndGetReadsAgain()
		{
			WriteDevice(szDevice);
			Diagnostics diagnostics = new Diagnostics();
			diagnostics.DiagnosticsConfig.AverageCurrent = 600;
			diagnostics.DiagnosticsConfig.TripInMinutes = 180;
			// This first access reads all eight readings at once, so the rewrite below does not
			// change any value asserted before Get.
			Diagnostics.Data data = diagnostics.DiagnosticsData;
			Assert.Equal(87, data.BatteryHealthPercentage);

			WriteDevice("health=50");
			Assert.Equal(150, data.BatteryCapacityInMinutes);
			Assert.Equal(64, data.BatteryCapacityPercentage);
			Assert.Equal(19, data.BatteryRemainingLifeInMonths);
			Assert.Equal(20, data.BatteryRequiredTimeInCradleInMinutes);
			Assert.Equal(212, data.TimeSinceLastBatteryReplacementInDays);
			Assert.Equal(1440, data.TimeSinceLastRebootInMinutes);
			Assert.Equal(35, data.TimeElapsedChargingInMinutes);
			Assert.Equal(0u, data.DiagnosticsStatus);

			// Get reads the device again and picks up the rewritten health value.
			data.Get();
			Assert.Equal(50, data.BatteryHealthPercentage);
		}

		[Fact]
		public void FailedReadingsAreFlagged()
		{
			WriteDevice(szDevice);
			Diagnostics diagnostics = new Diagnostics();
			diagnostics.DiagnosticsConfig.AverageCurrent = 600;
			// TripInMinutes is left at its default, since only the readings checked here matter.
			Diagnostics.Data data = diagnostics.DiagnosticsData;
			Assert.Equal(64, data.BatteryCapacityPercentage);
			Assert.Equal(1440, data.TimeSinceLastRebootInMinutes);

			// Missing keys make just those readings fail. Get reports them as GetParamStatus bits
			// and DiagnosticsStatus as ParamStatus bits, the failed readings read 0, and the
			// others keep their values.
			WriteDevice(Without("capacity_percent", "reboot_minutes"));
			Assert.Equal((uint)(Diagnostics.Data.GetParamStatus.BATTERY_CAP_PERCENT_ERR |
				Diagnostics.Data.GetParamStatus.GEN_TIME_SINCE_LAST_REBOOT_MINS_ERR), data.Get());
			Assert.Equal((uint)(Diagnostics.Data.ParamStatus.BATTERY_CAP_PERCENT_ERR |
				Diagnostics.Data.ParamStatus.GEN_TIME_SINCE_LAST_REBOOT_MINS_ERR), data.DiagnosticsStatus);
			Assert.Equal(0, data.BatteryCapacityPercentage);
			Assert.Equal(0, data.TimeSinceLastRebootInMinutes);
			Assert.Equal(87, data.BatteryHealthPercentage);
			Assert.Equal(35, data.TimeElapsedChargingInMinutes);

			// Only the header and the first three readings are reported as written.
			WriteDevice(szDevice.Append("used=20").ToArray());
			// 20 bytes is the 8-byte header of two uints plus three 4-byte readings. Get reports
			// no failure, yet DiagnosticsStatus flags the five readings past that point.
			Assert.Equal(0u, data.Get());
			Assert.Equal((uint)(Diagnostics.Data.ParamStatus.BATTERY_REMAINING_LIFE_MONTH_ERR |
				Diagnostics.Data.ParamStatus.BATTERY_REQ_TIME_IN_CRADLE_MINS_ERR |
				Diagnostics.Data.ParamStatus.BATTERY_TIM_SINC_LAST_BATT_REPL_DAYS |
				Diagnostics.Data.ParamStatus.BATTERY_TIME_ELAPSED_CHARGING_MINS_ERR |
				Diagnostics.Data.ParamStatus.GEN_TIME_SINCE_LAST_REBOOT_MINS_ERR), data.DiagnosticsStatus);
			Assert.Equal(64, data.BatteryCapacityPercentage);
			Assert.Equal(0, data.BatteryRemainingLifeInMonths);

			File.Delete(szDeviceFile);
			// Without the file the whole call fails: Get returns 0xffff, DiagnosticsStatus sets
			// all eight reading bits (0xff), and the readings drop to 0.
			Assert.Equal(0xffffu, data.Get());
			Assert.Equal(0xffu, data.DiagnosticsStatus);
			Assert.Equal(0, data.BatteryHealthPercentage);
		}

		[Fact]
		public void DateOfManufactureIsReadFromTheDevice()
		{
			WriteDevice(szDevice);
			Assert.Equal("2019-03-14", new Diagnostics().DiagnosticsInfo.DateOfManufacture);

			WriteDevice(Without("date"));
			// A missing date, like a missing file, gives an empty string rather than an exception.
			Assert.Equal("", new Diagnostics().DiagnosticsInfo.DateOfManufacture);

			File.Delete(szDeviceFile);
			Assert.Equal("", new Diagnostics().DiagnosticsInfo.DateOfManufacture);
		}

		[Fact]
		public void EveryAccessorThrowsAfterDispose()
		{
			// No device file is written here, since no accessor is expected to reach the device
			// after Dispose.
			Diagnostics diagnostics = new Diagnostics();
			Diagnostics.Config config = diagnostics.DiagnosticsConfig;
			Diagnostics.Data data = diagnostics.DiagnosticsData;
			Diagnostics.Info info = diagnostics.DiagnosticsInfo;
			diagnostics.Dispose();

			Func<object>[] accessors = {
				() => diagnostics.DiagnosticsConfig, () => diagnostics.DiagnosticsData,
				() => diagnostics.DiagnosticsInfo, () => config.TripInMinutes, () => config.AverageCurrent,
				() => config.TripInMinutes = 1, () => config.AverageCurrent = 1, () => data.Get(),
				() => data.BatteryHealthPercentage, () => data.BatteryCapacityInMinutes,
				() => data.BatteryCapacityPercentage, () => data.BatteryRemainingLifeInMonths,
				() => data.BatteryRequiredTimeInCradleInMinutes, () => data.TimeSinceLastBatteryReplacementInDays,
				() => data.TimeSinceLastRebootInMinutes, () => data.TimeElapsedChargingInMinutes,
				() => data.DiagnosticsStatus, () => info.DateOfManufacture };
			foreach (Func<object> accessor in accessors)
			{
				// Assert.Throws needs this exact type, and the message must be the library's
				// disposed-object text.
				InvalidUsageException e = Assert.Throws<InvalidUsageException>(accessor);
				Assert.Equal(Resources.DISPOSED_OBJECT_ACCESS, e.Message);
			}
		}
	}
}
