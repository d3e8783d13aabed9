using System;
using System.Collections.Generic;
using System.IO.Ports;
using Ralvenor.Comms.IEC62056P21.Models;
using Ralvenor.Comms.IEC62056P21.Properties;

namespace Ralvenor.Comms.IEC62056P21
{
    /// <summary>
    /// Helpers of the IEC 62056-21 library: the date and time values that W2 and W5 fill in when
    /// the command is sent, and the lists of channels, port types, baud rates, protocol modes,
    /// access manufacturers and levels and mode controls that a user picks from.
    /// </summary>
    public static class IEC
    {
        /// <summary>
        /// Local date and time for C001: YYMMDDhhmmss.
        /// </summary>
        public static string GetDateTimeC001()
        {
            return DateTime.Now.ToString("yyMMddHHmmss");
        }

        /// <summary>
        /// UTC date and time for C003: YYMMDDhhmmss.
        /// </summary>
        public static string GetDateTimeC003()
        {
            return DateTime.UtcNow.ToString("yyMMddHHmmss");
        }

        /// <summary>
        /// Time for 0.9.1 in 7 characters: season (1 summer time, 0 standard time), then hhmmss.
        /// </summary>
        public static string GetTimeZS7()
        {
            DateTime now = DateTime.Now;
            return (now.IsDaylightSavingTime() ? "1" : "0") + now.ToString("HHmmss");
        }

        /// <summary>
        /// Date for 0.9.2 in 7 characters: day of the week (1 Monday .. 7 Sunday), then YYMMDD.
        /// </summary>
        public static string GetDateDS7()
        {
            DateTime now = DateTime.Now;
            int dayOfWeek = now.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)now.DayOfWeek;
            return dayOfWeek.ToString() + now.ToString("yyMMdd");
        }

        /// <summary>
        /// Date and time for 1-0:0.9.129*255 in 16 characters: YYYYMMDDhhmmss and hundredths.
        /// </summary>
        public static string GetDateTimeEMHNxt4()
        {
            return DateTime.Now.ToString("yyyyMMddHHmmssff");
        }

        /// <summary>
        /// The transports: a serial port (7 data bits) or a network connection (8 bits a byte).
        /// </summary>
        public static ComChannel[] ChannelList { get; } = new ComChannel[]
        {
            new ComChannel { Channel = ComChannels.Serial, ChannelName = Resources.EnumComChannels_Serial, NumBits = 7 },
            new ComChannel { Channel = ComChannels.Ethernet, ChannelName = Resources.EnumComChannels_Ethernet, NumBits = 8 }
        };

        /// <summary>
        /// The port kinds with their character format: 7 data bits and even parity as IEC 62056-21
        /// sends them, 8 data bits and even parity on an M-Bus master.
        /// </summary>
        public static IList<ComPortType> ComPortTypeList { get; } = new ComPortType[]
        {
            new ComPortType { PortType = ComPortTypes.Optical, TypeName = Resources.EnumComPortType_Optical, NumBits = 7, ComParity = Parity.Even },
            new ComPortType { PortType = ComPortTypes.RS232, TypeName = Resources.EnumComPortType_RS232, NumBits = 7, ComParity = Parity.Even },
            new ComPortType { PortType = ComPortTypes.RS485, TypeName = Resources.EnumComPortType_RS485, NumBits = 7, ComParity = Parity.Even },
            new ComPortType { PortType = ComPortTypes.MBUS, TypeName = Resources.EnumComPortType_MBUS, NumBits = 8, ComParity = Parity.Even }
        };

        /// <summary>
        /// The baud rates with their identification characters Z: mode C '0' to '9', mode B 'A' to
        /// 'I' (300 Bd, the start rate, has none in mode B), as Utilities.CheckBaudrateChar accepts
        /// them.
        /// </summary>
        private static readonly ComBaudrate[] _BaudrateList = new ComBaudrate[]
        {
            new ComBaudrate { Baudrate = 300, ModeC = '0' },
            new ComBaudrate { Baudrate = 600, ModeB = 'A', ModeC = '1' },
            new ComBaudrate { Baudrate = 1200, ModeB = 'B', ModeC = '2' },
            new ComBaudrate { Baudrate = 2400, ModeB = 'C', ModeC = '3' },
            new ComBaudrate { Baudrate = 4800, ModeB = 'D', ModeC = '4' },
            new ComBaudrate { Baudrate = 9600, ModeB = 'E', ModeC = '5' },
            new ComBaudrate { Baudrate = 19200, ModeB = 'F', ModeC = '6' },
            new ComBaudrate { Baudrate = 38400, ModeB = 'G', ModeC = '7' },
            new ComBaudrate { Baudrate = 57600, ModeB = 'H', ModeC = '8' },
            new ComBaudrate { Baudrate = 115200, ModeB = 'I', ModeC = '9' }
        };

        /// <summary>
        /// The baud rates a sign-on can start at.
        /// </summary>
        public static IList<ComBaudrate> BaudrateListStart { get { return _BaudrateList; } }

        /// <summary>
        /// The baud rates the switch after the identification can be capped at.
        /// </summary>
        public static IList<ComBaudrate> BaudrateListMax { get { return _BaudrateList; } }

        public static IList<ProtProtocolMode> ProtocolModeList { get; } = new ProtProtocolMode[]
        {
            new ProtProtocolMode { ProtocolMode = ProtocolModes.Auto, ModeName = Resources.EnumProtocolModes_Auto },
            new ProtProtocolMode { ProtocolMode = ProtocolModes.ModeA, ModeName = Resources.EnumProtocolModes_ModeA },
            new ProtProtocolMode { ProtocolMode = ProtocolModes.ModeB, ModeName = Resources.EnumProtocolModes_ModeB },
            new ProtProtocolMode { ProtocolMode = ProtocolModes.ModeC, ModeName = Resources.EnumProtocolModes_ModeC },
            new ProtProtocolMode { ProtocolMode = ProtocolModes.ModeD, ModeName = Resources.EnumProtocolModes_ModeD }
        };

        public static IList<ProtAccessManu> AccessManuList { get; } = new ProtAccessManu[]
        {
            new ProtAccessManu { Manufacturer = AccessManufactures.None, ManufacturerName = Resources.EnumAccessManus_None },
            new ProtAccessManu { Manufacturer = AccessManufactures.LandisGyr, ManufacturerName = Resources.EnumAccessManus_LG }
        };

        /// <summary>
        /// The access levels of each manufacturer: the general levels 1 to 4 with none, and with
        /// Landis+Gyr levels 1 and 2, its own password algorithm as level 3, TEA and LS (the
        /// security levels 0, 1, 2, TEA and LS of the scripts).
        /// </summary>
        public static IList<ProtAccessLevel> AccessLevelList { get; } = new ProtAccessLevel[]
        {
            new ProtAccessLevel { Manufacturer = AccessManufactures.None, AccessLevel = AccessLevels.Level_1_NoPW, LevelName = Resources.EnumAccessLevels_Level1 },
            new ProtAccessLevel { Manufacturer = AccessManufactures.None, AccessLevel = AccessLevels.Level_2_PW, LevelName = Resources.EnumAccessLevels_Level2 },
            new ProtAccessLevel { Manufacturer = AccessManufactures.None, AccessLevel = AccessLevels.Level_3_PWAlgo, LevelName = Resources.EnumAccessLevels_Level3 },
            new ProtAccessLevel { Manufacturer = AccessManufactures.None, AccessLevel = AccessLevels.Level_4_Physical, LevelName = Resources.EnumAccessLevels_Level4 },
            new ProtAccessLevel { Manufacturer = AccessManufactures.LandisGyr, AccessLevel = AccessLevels.Level_1_NoPW, LevelName = Resources.EnumAccessLevels_Level1 },
            new ProtAccessLevel { Manufacturer = AccessManufactures.LandisGyr, AccessLevel = AccessLevels.Level_2_PW, LevelName = Resources.EnumAccessLevels_Level2 },
            new ProtAccessLevel { Manufacturer = AccessManufactures.LandisGyr, AccessLevel = AccessLevels.LG_Level_PWAlgo, LevelName = Resources.EnumAccessLevels_Level3 },
            new ProtAccessLevel { Manufacturer = AccessManufactures.LandisGyr, AccessLevel = AccessLevels.LG_TEA, LevelName = Resources.EnumAccessLevels_LGTEA },
            new ProtAccessLevel { Manufacturer = AccessManufactures.LandisGyr, AccessLevel = AccessLevels.LG_LS, LevelName = Resources.EnumAccessLevels_LGLS }
        };

        /// <summary>
        /// The mode control characters Y of the acknowledgement.
        /// </summary>
        public static IList<ProtModeControl> ModeControlList { get; } = new ProtModeControl[]
        {
            new ProtModeControl { ModeControl = ModeControls.DataReadout, Mode = Resources.EnumModeControls_DataReadout, Y = (char)ModeControls.DataReadout },
            new ProtModeControl { ModeControl = ModeControls.ProgrammingMode, Mode = Resources.EnumModeControls_ProgrammingMode, Y = (char)ModeControls.ProgrammingMode },
            new ProtModeControl { ModeControl = ModeControls.HDLC, Mode = Resources.EnumModeControls_HDLC, Y = (char)ModeControls.HDLC },
            new ProtModeControl { ModeControl = ModeControls.Manufacturer6, Mode = Resources.EnumModeControls_Manufacturer6, Y = (char)ModeControls.Manufacturer6 },
            new ProtModeControl { ModeControl = ModeControls.Manufacturer7, Mode = Resources.EnumModeControls_Manufacturer7, Y = (char)ModeControls.Manufacturer7 },
            new ProtModeControl { ModeControl = ModeControls.Manufacturer8, Mode = Resources.EnumModeControls_Manufacturer8, Y = (char)ModeControls.Manufacturer8 },
            new ProtModeControl { ModeControl = ModeControls.Manufacturer9, Mode = Resources.EnumModeControls_Manufacturer9, Y = (char)ModeControls.Manufacturer9 }
        };
    }
}
