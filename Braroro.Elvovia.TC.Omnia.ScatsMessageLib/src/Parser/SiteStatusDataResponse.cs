/*
 * Decodes the data form of a site status reply into one SiteStatusData per site. After the command
 * byte comes a timestamp word, then site blocks back to back until the message data length. Each
 * block is a site id word and a flags byte whose bits 0 to 5 say which optional sections follow.
 * The sections are read in bit order by the Fill methods, each taking the current index and
 * returning the index after what it read. That index is the only state passed between them, so the
 * call order must match the byte layout.
 */
using System.Collections.Generic;

using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class SiteStatusDataResponse : ScatsResponse
    {
        #region Public members

        public override MessageType MessageType => MessageType.SiteStatus;

        /// <summary>
        /// This is the word right after the command byte; IsSiteStatusData accepts only 0 to 3599
        /// here.
        /// </summary>
        public ushort TimeStamp { get; set; }

        public List<SiteStatusData> SiteStatusDataList { get; set; }

        #endregion  

        protected override void Parse(byte[] response)
        {
            TimeStamp = ScatsUtils.WordBytesToUshort(response, ScatsUtils.CommandOffset + 1);

            int messageDataLength = ScatsUtils.GetMessageDataLength(response);

            SiteStatusDataList = new List<SiteStatusData>();

            // Site blocks start after the command byte and the two-byte timestamp.
            int iRes = ScatsUtils.CommandOffset + 3;

            while (iRes < messageDataLength)
            {
                SiteStatusData siteData = new SiteStatusData();

                siteData.SiteId = ScatsUtils.WordBytesToUshort(response, iRes, out iRes);

                // Bit 0 selects status, bit 1 plan numbers, facilities and locks, bit 2 phase
                // data, bit 3 flags content, bit 4 signal groups and phase demands, and bit 5
                // subsystem. A section whose bit is clear takes no bytes and leaves its properties
                // unset; for example, flags 0x05 means status and then phase data follow.
                byte flags = response[iRes++];

                Logger.Debug($"parsing site status data for {siteData.SiteId}, site status flags => {ScatsUtils.ByteToBitString(flags)}");

                if (ScatsUtils.BitToBool(flags, 0))
                {
                    iRes = FillStatusData(siteData, response, iRes);
                }

                if (ScatsUtils.BitToBool(flags, 1))
                {
                    iRes = FillPlanNumbersSpecialFacilitiesAndLocks(siteData, response, iRes);
                }

                if (ScatsUtils.BitToBool(flags, 2))
                {
                    iRes = FillPhaseInfos(siteData, response, iRes);
                }

                if (ScatsUtils.BitToBool(flags, 3))
                {
                    iRes = FillFlagsContent(siteData, response, iRes);
                }

                if (ScatsUtils.BitToBool(flags, 4))
                {
                    iRes = FillSignalGroupDataAndPhaseDemands(siteData, response, iRes);
                }

                if (ScatsUtils.BitToBool(flags, 5))
                {
                    iRes = FillSubsystemEtc(siteData, response, iRes);
                }

                // Each site is added even when its flags byte selected no sections.
                SiteStatusDataList.Add(siteData);
            }
        }

        /// <summary>
        /// Tells the data form apart from the acknowledge form: the message must be a valid site
        /// status message whose word after the command byte is at most 3599. Any exception while
        /// reading gives false.
        /// </summary>
        public static bool IsSiteStatusData(byte[] response)
        {
            try
            {
                if (!ScatsUtils.IsValidMessage(response, MessageType.SiteStatus))
                {
                    return false;
                }

                ushort number = ScatsUtils.WordBytesToUshort(response, ScatsUtils.CommandOffset + 1);

                if (number < 0 || number > 3599)
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads a subsystem number byte, one byte of subsystem bits, then the nominal and required
        /// cycle length words. In the bits byte, bits 0-3 give the congestion index and bit 4 the
        /// married flag, so 0x13 gives index 3 and married true.
        /// </summary>
        private int FillSubsystemEtc(SiteStatusData siteData, byte[] response, int iRes)
        {
            siteData.Subsystem = new SiteSubsystemInfos();
            siteData.Subsystem.SubsystemNumber = ScatsUtils.ByteToUshort(response, iRes, out iRes);

            ushort wordData = ScatsUtils.ByteToUshort(response, iRes, out iRes);

            siteData.Subsystem.CongestionIndex = (CongestionIndex)ScatsUtils.BitsToInt(wordData, 0, 4);
            siteData.Subsystem.Married = ScatsUtils.BitToBool(wordData, 4);
            siteData.NominalCycleLength = ScatsUtils.WordBytesToUshort(response, iRes, out iRes);
            siteData.RequiredCycleLength = ScatsUtils.WordBytesToUshort(response, iRes, out iRes);

            return iRes;
        }

        /// <summary>
        /// Reads a four-byte signal group green bitmask, then the phase demand value. Bit i of that
        /// value adds phase 7 - i, so bit 0 gives phase 7 and bit 7 gives phase 0; a value of 0x81
        /// adds phases 7 and 0.
        /// </summary>
        private static int FillSignalGroupDataAndPhaseDemands(SiteStatusData siteData, byte[] response, int iRes)
        {
            siteData.SignalGroupGreenBitmask = ScatsUtils.DoubleWordBytesToUint(response, iRes, out iRes);

            uint phaseDemands = ScatsUtils.ByteToUshort(response, iRes, out iRes);

            for (int i = 0; i < 24; i++)
            {
                if (ScatsUtils.BitToBool(phaseDemands, i))
                {
                    siteData.PhaseDemands.Add((Phase)(7 - i));
                }
            }

            return iRes;
        }

        /// <summary>
        /// Reads a sub-header byte whose bits 0, 1 and 2 each mean that a word of flags follows:
        /// extra special facility, miscellaneous status and remote special facility flags, in that
        /// order. A clear bit means no word is present. Each word fills a dictionary keyed from 1,
        /// so key n holds bit n-1 and a word of 0x0005 sets keys 1 and 3. The Z flag byte after
        /// them is always read, and each Zflag value serves as its own bit mask.
        /// </summary>
        private static int FillFlagsContent(SiteStatusData siteData, byte[] response, int iRes)
        {
            siteData.FlagsContent = new SiteFlagsContent();

            ushort subHeader = response[iRes];
            iRes++;

            if (ScatsUtils.BitToBool(subHeader, 0))
            {
                ushort dataWord = ScatsUtils.WordBytesToUshort(response, iRes, out iRes);

                // iterate from bit 1 to 16
                for (int i = 0; i < SiteFlagsContent.MaxExtraSpecialFacilityFlags; i++)
                {
                    siteData.FlagsContent.ExtraSpecialFacilityFlags.Add(i + 1, ScatsUtils.BitToBool(dataWord, i));
                }
            }

            if (ScatsUtils.BitToBool(subHeader, 1))
            {
                ushort dataWord = ScatsUtils.WordBytesToUshort(response, iRes, out iRes);

                // iterate from bit 1 to 16
                for (int i = 0; i < SiteFlagsContent.MaxMiscellaneousStatusFlags; i++)
                {
                    siteData.FlagsContent.MiscellaneousStatusFlags.Add(i + 1, ScatsUtils.BitToBool(dataWord, i));
                }
            }

            if (ScatsUtils.BitToBool(subHeader, 2))
            {
                ushort dataWord = ScatsUtils.WordBytesToUshort(response, iRes, out iRes);

                // iterate from bit 1 to 16
                for (int i = 0; i < SiteFlagsContent.MaxRemoteSpecialFacilityFlags; i++)
                {
                    siteData.FlagsContent.RemoteSpecialFacilityFlags.Add(i + 1, ScatsUtils.BitToBool(dataWord, i));
                }
            }

            ushort flagZ = ScatsUtils.ByteToUshort(response, iRes, out iRes);

            // for each enum type
            foreach (Zflag zFlag in System.Enum.GetValues(typeof(Zflag)))
            {
                siteData.FlagsContent.ZFlags.Add(zFlag, ScatsUtils.BitmaskToBool(flagZ, (uint)zFlag));
            }

            return iRes;
        }

        /// <summary>
        /// Reads three words in turn. The first holds elapsed phase time in bits 0-9, interval in
        /// bits 10-12 and current phase in bits 13-15, so 0x6405 gives time 5, interval 1 and phase
        /// 3. The second holds remaining time in bits 0-9 and next phase in bits 13-15; its bits
        /// 10-12 are not read. In the third, each PhaseStatus value serves as its own bit mask.
        /// </summary>
        private int FillPhaseInfos(SiteStatusData siteData, byte[] response, int iRes)
        {
            ushort wordData = ScatsUtils.WordBytesToUshort(response, iRes, out iRes);

            siteData.PhaseData = new SitePhaseData
            {
                ElapsedPhaseTime = ScatsUtils.BitsToUshort(wordData, 0, 10),
                CurrentPhaseInterval = (PhaseInterval)ScatsUtils.BitsToInt(wordData, 10, 3),
                CurrentPhase = (Phase)ScatsUtils.BitsToInt(wordData, 13, 3),
            };

            wordData = ScatsUtils.WordBytesToUshort(response, iRes, out iRes);

            siteData.PhaseTimes = new SitePhaseTimes
            {
                RemainingPhaseTime = ScatsUtils.BitsToInt(wordData, 0, 10),
                NextPhase = (Phase)ScatsUtils.BitsToInt(wordData, 13, 3)
            };

            wordData = ScatsUtils.WordBytesToUshort(response, iRes, out iRes);

            siteData.PhaseStatus = new Dictionary<PhaseStatus, bool>();

            foreach (PhaseStatus value in System.Enum.GetValues(typeof(PhaseStatus)))
            {
                siteData.PhaseStatus.Add(value, ScatsUtils.BitmaskToBool(wordData, (uint)value));
            }

            return iRes;
        }

        /// <summary>
        /// Reads the status word and maps its single-bit masks 0x0001 to 0x0080 and 0x2000 to
        /// flags, bits 11-12 to the planned lamp status and bits 14-15 to the stored link mode. Any
        /// alarm double word and detector alarm double word are read right after the status word,
        /// in that order.
        /// </summary>
        private static int FillStatusData(SiteStatusData siteData, byte[] response, int iRes)
        {
            siteData.SiteStatus = new SiteStatus();

            ushort statusValue = ScatsUtils.WordBytesToUshort(response, iRes, out iRes);

            siteData.SiteStatus.SiOrDaAlarm = ScatsUtils.BitmaskToBool(statusValue, 0x0001);
            siteData.SiteStatus.FyOrBoAlarm = ScatsUtils.BitmaskToBool(statusValue, 0x0002);
            siteData.SiteStatus.WarningAlarm = ScatsUtils.BitmaskToBool(statusValue, 0x0004);
            siteData.SiteStatus.MajorAlarm = ScatsUtils.BitmaskToBool(statusValue, 0x0008);
            siteData.SiteStatus.HurryCallOrPoliceMode = ScatsUtils.BitmaskToBool(statusValue, 0x0010);
            siteData.SiteStatus.Fallback = ScatsUtils.BitmaskToBool(statusValue, 0x0020);
            siteData.SiteStatus.CycleLength_LinkMode_LinkPlan_OffsetPlan_SplitPlan_SubsystemPlanLock = ScatsUtils.BitmaskToBool(statusValue, 0x0040);
            siteData.SiteStatus.Dwell = ScatsUtils.BitmaskToBool(statusValue, 0x0080);
            siteData.SiteStatus.PlannedLampStatus = (PlannedLampStatusType)ScatsUtils.BitsToUshort(statusValue, 11, 2); // mask 0x1800);
            siteData.SiteStatus.Congested = ScatsUtils.BitmaskToBool(statusValue, 0x2000);
            siteData.SiteStatus.StoredLinkMode = (StoredLinkMode)ScatsUtils.BitsToUshort(statusValue, 14, 2);

            // The alarm double word is present only when bit 0x0100 of the status word is set.
            if (ScatsUtils.BitmaskToBool(statusValue, 0x0100))
            {
                uint alarmValue = ScatsUtils.DoubleWordBytesToUint(response, iRes, out iRes);

                Logger.Debug($"parsing site alarms for {siteData.SiteId}, site alarms flags => {ScatsUtils.IntegerToBitString(alarmValue)}");

                siteData.SiteStatus.AlarmDetails = new SiteAlarmDetails();

                bool daFlag = false;

                // for each enum type
                foreach (AlarmType alarmType in System.Enum.GetValues(typeof(AlarmType)))
                {
                    // Each AlarmType value serves as its own mask; the Contains check keeps an
                    // alarm only once even if two enum values share a mask.
                    bool bitValue = ScatsUtils.BitmaskToBool(alarmValue, (uint)alarmType);

                    // test if bit is 1 and if so and it's not in list, add it to the list
                    if (bitValue && !siteData.SiteStatus.AlarmDetails.Alarms.Contains(alarmType))
                    {
                        siteData.SiteStatus.AlarmDetails.Alarms.Add(alarmType);
                    }

                    // test if we are on DA bit and thats why bitValue is 1
                    if (alarmType == AlarmType.DA && bitValue)
                    {
                        daFlag = true;
                    }
                }

                // if DA bit was 1
                if (daFlag)
                {
                    // The detector alarm double word follows only when the DA alarm bit was set;
                    // detectors in each group are numbered from 1.
                    uint detAlarms = ScatsUtils.DoubleWordBytesToUint(response, iRes, out iRes);

                    Logger.Debug($"parsing detector alarms for {siteData.SiteId}, detector alarms flags => {ScatsUtils.IntegerToBitString(detAlarms)}");

                    siteData.SiteStatus.AlarmDetails.DetectorAlarmsDetails = new DetectorAlarms();

                    // Both loops share i. After the vehicle loop it equals
                    // MaxAlarmFlagForVehicleDetector, and the push-button loop keeps advancing it,
                    // so push button line + 1 is read from bit MaxAlarmFlagForVehicleDetector +
                    // line. With a maximum of 24, bit 25 gives push button 2.
                    int i = 0;
                    // iterate all detectors (24) that have vehicle detector icon form bit 0 - 24
                    for (; i < DetectorAlarms.MaxAlarmFlagForVehicleDetector; i++)
                    {
                        int bitMask = 1 << i;

                        if (ScatsUtils.BitmaskToBool(detAlarms, (uint)bitMask))
                        {
                            // add detector number
                            ushort detectorNumber = (ushort)(i + 1); // detector number from 1 
                            siteData.SiteStatus.AlarmDetails.DetectorAlarmsDetails.AlarmsForVehicleDetectors.Add(detectorNumber);
                        }
                    }

                    // iterate all detectors (8) that have push button - 24 - 32
                    for (int line = 0; line < DetectorAlarms.MaxAlarmFlagForPushButtons; line++)
                    {
                        int bitMask = 1 << i;

                        if (ScatsUtils.BitmaskToBool(detAlarms, (uint)bitMask))
                        {
                            // add detector number
                            ushort detectorNumber = (ushort)(line + 1); // detector number from 1 
                            siteData.SiteStatus.AlarmDetails.DetectorAlarmsDetails.AlarmsForPushButtons.Add(detectorNumber);
                        }

                        i++; // move to the next digit
                    }
                }
            }

            return iRes;
        }

        /// <summary>
        /// Reads three bytes: plan numbers, special facilities and locks. The first gives the split
        /// plan in bits 0-4 and the offset plan in bits 5-7, so 0x43 gives split plan 3 and offset
        /// plan 2. The second gives Y+, Y-, Z+ and Z- in bits 0-3 and the controller mode from bit
        /// 5 up; bit 4 is not read. The third gives the split and offset plan locks in bits 0 and
        /// 1.
        /// </summary>
        private static int FillPlanNumbersSpecialFacilitiesAndLocks(SiteStatusData siteData, byte[] response, int iRes)
        {
            // plan numbers
            byte headerByte = response[iRes++];
            siteData.PlanNumbers = new SitePlanNumbers
            {
                SplitPlanNumber = ScatsUtils.BitsToUshort(headerByte, 0, 5), //  0x1F),
                OffsetPlanNumber = ScatsUtils.BitsToUshort(headerByte, 5, 3) // 0xE0)
            };

            Logger.Debug($"site status Plan Numbers data for SiteID = {siteData.SiteId} flags: {ScatsUtils.ByteToBitString(headerByte)}");

            // special facilities
            var facilitiesByte = response[iRes++];
            siteData.SpecialFacilities = new SiteSpecialFacilities
            {
                Yplus = ScatsUtils.BitsToUshort(facilitiesByte, 0, 1),  //0x01),
                Yminus = ScatsUtils.BitsToUshort(facilitiesByte, 1, 1), // 0x02) >> 1,
                Zplus = ScatsUtils.BitsToUshort(facilitiesByte, 2, 1),  // 0x04) >> 2
            };

            siteData.SpecialFacilities.Zminus = ScatsUtils.BitsToUshort(facilitiesByte, 3, 1); // 0x08) >> 3;
            siteData.SpecialFacilities.ControllerMode = (ControllerMode)ScatsUtils.BitsToUshort(facilitiesByte, 5, 7); // 0xE0) >> 5;

            // locks
            var lockByte = response[iRes++];
            siteData.SpecialFacilities.SplitPlanLocked = ScatsUtils.BitToBool(lockByte, 0);
            siteData.SpecialFacilities.OffsetPlanLocked = ScatsUtils.BitToBool(lockByte, 1);
            // Set to true whenever this section is read.
            siteData.SpecialFacilities.bAssigned = true;

            return iRes;
        }
    }
}
