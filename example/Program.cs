/*
 * Takes a trip length and average current from the command line, puts them in the diagnostics
 * configuration, then refreshes the readings with Get. It prints each battery and uptime reading,
 * the status bits, Get's failure bits and the manufacture date, then disposes the object.
 */
using System;
using Symbol.Diagnostics.PersonalShopper;

namespace Example
{
	/// <summary>
	/// Prints the device's diagnostics for a trip: Example TRIP_MINUTES AVERAGE_CURRENT_MA
	/// </summary>
	public class Program
	{
		public static void Main(string[] args)
		{
			Diagnostics diagnostics = new Diagnostics();
			// Both arguments are required numbers; a missing one throws IndexOutOfRangeException
			// and a non-numeric one throws FormatException from int.Parse.
			diagnostics.DiagnosticsConfig.TripInMinutes = int.Parse(args[0]);
			diagnostics.DiagnosticsConfig.AverageCurrent = int.Parse(args[1]);

			Diagnostics.Data data = diagnostics.DiagnosticsData;
			// Zero means every requested reading succeeded; otherwise the result holds the failure
			// bits of the readings, or 0xffff when the whole call failed.
			uint nFailed = data.Get();
			Console.WriteLine("BatteryHealthPercentage: " + data.BatteryHealthPercentage);
			Console.WriteLine("BatteryCapacityInMinutes: " + data.BatteryCapacityInMinutes);
			Console.WriteLine("BatteryCapacityPercentage: " + data.BatteryCapacityPercentage);
			Console.WriteLine("BatteryRemainingLifeInMonths: " + data.BatteryRemainingLifeInMonths);
			Console.WriteLine("BatteryRequiredTimeInCradleInMinutes: " + data.BatteryRequiredTimeInCradleInMinutes);
			Console.WriteLine("TimeSinceLastBatteryReplacementInDays: " + data.TimeSinceLastBatteryReplacementInDays);
			Console.WriteLine("TimeSinceLastRebootInMinutes: " + data.TimeSinceLastRebootInMinutes);
			Console.WriteLine("TimeElapsedChargingInMinutes: " + data.TimeElapsedChargingInMinutes);
			Console.WriteLine("DiagnosticsStatus: 0x" + data.DiagnosticsStatus.ToString("x"));
			Console.WriteLine("Get() failed: 0x" + nFailed.ToString("x"));
			Console.WriteLine("DateOfManufacture: " + diagnostics.DiagnosticsInfo.DateOfManufacture);
			// After this, every accessor on diagnostics and on the Config, Data and Info objects
			// taken from it throws InvalidUsageException.
			diagnostics.Dispose();
		}
	}
}
