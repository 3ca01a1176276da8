/*
 * Stand-in for the handheld terminal's native diagnostics library, which is not on these
 * machines. It exports the one function that CAPIAccess imports and answers it from a simulated
 * device: a text file named by DIAGNOSTICS_DEVICE, else device.txt in the current directory.
 * One name=value a line:
 *   health, capacity_percent, life_months, replaced_days, reboot_minutes, charging_minutes
 *   remaining_mah, charging_ma   (capacity in minutes and time in cradle are worked out from these)
 *   date                         (date of manufacture)
 *   used                         (optional: report only this many bytes as written)
 * No file: the call fails (0xffff), as a device that does not answer.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct
{
	uint32_t dwAllocated;
	uint32_t dwUsed;
} STRUCT_INFO;

typedef struct
{
	STRUCT_INFO structInfo;
	uint32_t dwAvgCurrent;
	uint32_t dwTripMin;
} DIAGNOSTICS_INPUT;

typedef struct
{
	STRUCT_INFO structInfo;
	uint32_t dwBattHlthPer;
	uint32_t dwBattCapInMins;
	uint32_t dwBattCapInPercent;
	uint32_t dwBattRemainingLifeMnths;
	uint32_t dwBattReqTimeinCradleMins;
	uint32_t dwTimSincLstBattReplDays;
	uint32_t dwTimSincLstRebootMins;
	uint32_t dwTimElapsedChargingMins;
	uint16_t szManufacturingDate[36];
} DIAGNOSTICS_OUTPUT;

/* Request bits, and the failure bit of each: field i of the output struct is bit 1 << i. */
enum { HEALTH, CAP_MINS, CAP_PERCENT, LIFE, CRADLE, REPLACED, REBOOT, CHARGING, DATE, FIELDS };

/* The file's names for the six readings the device knows by itself, by field. */
static const char *szReadings[FIELDS] = { "health", NULL, "capacity_percent", "life_months", NULL,
	"replaced_days", "reboot_minutes", "charging_minutes", NULL };

uint32_t GetDiagnosticData(uint32_t dwParams, DIAGNOSTICS_INPUT *pInput, DIAGNOSTICS_OUTPUT *pOutput)
{
	const char *szPath = getenv("DIAGNOSTICS_DEVICE");
	FILE *pFile = fopen(szPath ? szPath : "device.txt", "r");
	if (pFile == NULL)
	{
		return 0xffff;
	}

	int64_t nValues[FIELDS];
	int bHas[FIELDS] = { 0 };
	int64_t nRemainingMah = 0, nChargingMa = 0, nUsed = sizeof(DIAGNOSTICS_OUTPUT);
	int bRemainingMah = 0;
	char szDate[36] = "";
	char szLine[256];
	while (fgets(szLine, sizeof(szLine), pFile))
	{
		char *szValue = strchr(szLine, '=');
		if (szValue == NULL)
		{
			continue;
		}
		*szValue++ = '\0';
		szValue[strcspn(szValue, "\r\n")] = '\0';
		for (int i = 0; i < FIELDS; i++)
		{
			if (szReadings[i] && strcmp(szLine, szReadings[i]) == 0)
			{
				nValues[i] = atoll(szValue);
				bHas[i] = 1;
			}
		}
		if (strcmp(szLine, "remaining_mah") == 0)
		{
			nRemainingMah = atoll(szValue);
			bRemainingMah = 1;
		}
		else if (strcmp(szLine, "charging_ma") == 0)
		{
			nChargingMa = atoll(szValue);
		}
		else if (strcmp(szLine, "date") == 0)
		{
			snprintf(szDate, sizeof(szDate), "%s", szValue);
			bHas[DATE] = 1;
		}
		else if (strcmp(szLine, "used") == 0)
		{
			nUsed = atoll(szValue);
		}
	}
	fclose(pFile);

	/* Capacity in minutes: the remaining charge at the average current. */
	if (bRemainingMah && pInput->dwAvgCurrent != 0)
	{
		nValues[CAP_MINS] = nRemainingMah * 60 / pInput->dwAvgCurrent;
		bHas[CAP_MINS] = 1;
	}
	/* Time in cradle: minutes of charging that bring the charge up to what the trip needs
	 * (trip minutes x average current / 60 mAh), in units of mAh/60 to stay exact. */
	int64_t nShort = (int64_t)pInput->dwTripMin * pInput->dwAvgCurrent - nRemainingMah * 60;
	if (bRemainingMah && (nShort <= 0 || nChargingMa > 0))
	{
		nValues[CRADLE] = nShort <= 0 ? 0 : (nShort + nChargingMa - 1) / nChargingMa;
		bHas[CRADLE] = 1;
	}

	uint32_t dwFailed = 0;
	uint32_t *pFields = &pOutput->dwBattHlthPer;
	for (int i = 0; i < FIELDS; i++)
	{
		if ((dwParams & (1u << i)) == 0)
		{
			continue;
		}
		if (!bHas[i])
		{
			dwFailed |= 1u << i;
		}
		else if (i == DATE)
		{
			for (int c = 0; c < 36; c++)
			{
				pOutput->szManufacturingDate[c] = (unsigned char)szDate[c];
			}
		}
		else
		{
			pFields[i] = (uint32_t)nValues[i];
		}
	}
	pOutput->structInfo.dwUsed = (uint32_t)nUsed;
	return dwFailed;
}
