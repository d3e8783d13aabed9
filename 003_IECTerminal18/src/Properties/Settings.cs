using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Caliburn.Micro;
using IECTerminal18.Messages;

namespace IECTerminal18.Properties
{
    [System.Runtime.CompilerServices.CompilerGenerated]
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.9.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public void SaveToFile(string configFileName)
        {
            using(TextWriter writer = new StreamWriter(configFileName))
            {
                foreach(var pp in this.Properties)
                {
                    SettingsProperty p = pp as SettingsProperty;
                    if(p != null)
                    {
                        // special case treat separately as string[]
                        if(p.PropertyType == typeof(System.Collections.Specialized.StringCollection))
                        {
                            writer.WriteLine(string.Format("{0}={1}", p.Name, "System.Collections.Specialized.StringCollection"));  // dummy type info
                            System.Collections.Specialized.StringCollection sc = (System.Collections.Specialized.StringCollection)this[p.Name];
                            if(sc == null) // empty list
                                writer.WriteLine(string.Format("{0}={1}", (p.Name + "0"), "0"));
                            else // all other types
                            {
                                writer.WriteLine(string.Format("{0}={1}", (p.Name + "0"), sc.Count)); // length of string array appended below with key
                                int i = 1;
                                foreach(var ss in sc)
                                {
                                    writer.WriteLine(string.Format("{0}={1}", (p.Name+ i++), ss));
                                }
                            }
                        }
                        // default case
                        else
                        {
                            object val = this[p.Name];
                            writer.WriteLine(string.Format("{0}={1}", p.Name, val));
                        }
                    }
                }
            }
        }

        public void LoadFromFile(string configFileName)
        {
            using(TextReader reader = new StreamReader(configFileName))
            {
                string line = null;
                while((line = reader.ReadLine()) != null)
                {
                    try
                    {
                        string[] token = line.Split(new[] { '=' }, 2);

                        // special case
                        if(token[0].EndsWith("wordP5"))
                        {
                            token[0] = token[0].Substring(0,token[0].Length - 6) + "wordW5";
                        }
                        // special case
                        else if(token[0].EndsWith("wordP5V"))
                        {
                            token[0] = token[0].Substring(0,token[0].Length - 7) + "wordW5V";
                        }

                        SettingsProperty p = this.Properties[token[0]];

                        if(p != null)
                        {
                            // special case treat separately as string[]
                            if(p.PropertyType == typeof(System.Collections.Specialized.StringCollection))
                            {
                                System.Collections.Specialized.StringCollection sc = new System.Collections.Specialized.StringCollection();
                                this[token[0]] = sc;
                                line = reader.ReadLine();
                                if(line != null)
                                {
                                    string[] stl = line.Split(new[] { '=' }, 2);
                                    if(stl[0] == p.Name + "0") // first line = count (then string array below with key)
                                    {
                                        int rows = Convert.ToInt32(stl[1]);
                                        int i = 1;
                                        while(i <= rows && (line = reader.ReadLine()) != null)
                                        {
                                            stl = line.Split(new[] { '=' }, 2);
                                            if(stl[0] != p.Name + (i++).ToString())
                                            {
                                                line = null; // string array processed irregular
                                                break;
                                            }
                                            sc.Add(stl[1]);
                                        }
                                        if(line != null)
                                            continue;
                                    }
                                }
                                // irregular string array ends loading
                                break;
                            }
                            // non-default case 
                            else
                            {
                                this[token[0]] = Convert.ChangeType(token[1], p.PropertyType);
                            }
                        }
                    }
                    catch(Exception e)
                    {
                        throw new ApplicationException(e.Message);
                    }
                }
                IEventAggregator iEventAggregator = (IEventAggregator)IoC.GetInstance(typeof(IEventAggregator), string.Empty);
                iEventAggregator.PublishOnUIThread(new AppConfigurationMessage() { ConfigurationFileName = Path.GetFileName(configFileName) });
            }
        }

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string ComPort
        {
            get { return ((string)(this["ComPort"])); }
            set { this["ComPort"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("0")]
        public int ComPortType
        {
            get { return ((int)(this["ComPortType"])); }
            set { this["ComPortType"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("0")]
        public int ComChannel
        {
            get { return ((int)(this["ComChannel"])); }
            set { this["ComChannel"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("300")]
        public int ComStartBaudrate
        {
            get { return ((int)(this["ComStartBaudrate"])); }
            set { this["ComStartBaudrate"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("9600")]
        public int ComMaxBaudrate
        {
            get { return ((int)(this["ComMaxBaudrate"])); }
            set { this["ComMaxBaudrate"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string ProtDeviceAddress
        {
            get { return ((string)(this["ProtDeviceAddress"])); }
            set { this["ProtDeviceAddress"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("0")]
        public char ProtReadoutMode
        {
            get { return ((char)(this["ProtReadoutMode"])); }
            set { this["ProtReadoutMode"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("0")]
        public int ProtProtocolMode
        {
            get { return ((int)(this["ProtProtocolMode"])); }
            set { this["ProtProtocolMode"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string CR1Address
        {
            get { return ((string)(this["CR1Address"])); }
            set { this["CR1Address"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string CR1Value
        {
            get { return ((string)(this["CR1Value"])); }
            set { this["CR1Value"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string CR2Address
        {
            get { return ((string)(this["CR2Address"])); }
            set { this["CR2Address"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string CR2Value
        {
            get { return ((string)(this["CR2Value"])); }
            set { this["CR2Value"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string CW1Address
        {
            get { return ((string)(this["CW1Address"])); }
            set { this["CW1Address"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string CW1Value
        {
            get { return ((string)(this["CW1Value"])); }
            set { this["CW1Value"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("True")]
        public bool TracePrintableFormat
        {
            get { return ((bool)(this["TracePrintableFormat"])); }
            set { this["TracePrintableFormat"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string CW2Address
        {
            get { return ((string)(this["CW2Address"])); }
            set { this["CW2Address"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string CW2Value
        {
            get { return ((string)(this["CW2Value"])); }
            set { this["CW2Value"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("0")]
        public int ProtAccessManufacturer
        {
            get { return ((int)(this["ProtAccessManufacturer"])); }
            set { this["ProtAccessManufacturer"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("0")]
        public int ProtAccessLevel
        {
            get { return ((int)(this["ProtAccessLevel"])); }
            set { this["ProtAccessLevel"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string ProtPasswordP1
        {
            get { return ((string)(this["ProtPasswordP1"])); }
            set { this["ProtPasswordP1"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string ProtPasswordP2
        {
            get { return ((string)(this["ProtPasswordP2"])); }
            set { this["ProtPasswordP2"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string ProtPasswordW5
        {
            get { return ((string)(this["ProtPasswordW5"])); }
            set { this["ProtPasswordW5"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string ProtPasswordTEA
        {
            get { return ((string)(this["ProtPasswordTEA"])); }
            set { this["ProtPasswordTEA"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string CR4Address
        {
            get { return ((string)(this["CR4Address"])); }
            set { this["CR4Address"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string CR4Value
        {
            get { return ((string)(this["CR4Value"])); }
            set { this["CR4Value"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string CW4Address
        {
            get { return ((string)(this["CW4Address"])); }
            set { this["CW4Address"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string CW4Value
        {
            get { return ((string)(this["CW4Value"])); }
            set { this["CW4Value"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("200")]
        public int ProtReactionTimeMS
        {
            get { return ((int)(this["ProtReactionTimeMS"])); }
            set { this["ProtReactionTimeMS"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("116")]
        public int CW4Blocksize
        {
            get { return ((int)(this["CW4Blocksize"])); }
            set { this["CW4Blocksize"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("0")]
        public int ToolbarChannelBand
        {
            get { return ((int)(this["ToolbarChannelBand"])); }
            set { this["ToolbarChannelBand"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        public bool ToolbarChannelVisibillity
        {
            get { return ((bool)(this["ToolbarChannelVisibillity"])); }
            set { this["ToolbarChannelVisibillity"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("1")]
        public int ToolbarSerialBand
        {
            get { return ((int)(this["ToolbarSerialBand"])); }
            set { this["ToolbarSerialBand"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("True")]
        public bool ToolbarSerialVisibillity
        {
            get { return ((bool)(this["ToolbarSerialVisibillity"])); }
            set { this["ToolbarSerialVisibillity"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("0")]
        public int ToolbarEthernetBand
        {
            get { return ((int)(this["ToolbarEthernetBand"])); }
            set { this["ToolbarEthernetBand"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        public bool ToolbarEthernetVisibillity
        {
            get { return ((bool)(this["ToolbarEthernetVisibillity"])); }
            set { this["ToolbarEthernetVisibillity"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("0")]
        public int ToolbarProtocolBand
        {
            get { return ((int)(this["ToolbarProtocolBand"])); }
            set { this["ToolbarProtocolBand"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("True")]
        public bool ToolbarProtocolVisibillity
        {
            get { return ((bool)(this["ToolbarProtocolVisibillity"])); }
            set { this["ToolbarProtocolVisibillity"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("0")]
        public int ToolbarChannelBandIdx
        {
            get { return ((int)(this["ToolbarChannelBandIdx"])); }
            set { this["ToolbarChannelBandIdx"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("2")]
        public int ToolbarSerialBandIdx
        {
            get { return ((int)(this["ToolbarSerialBandIdx"])); }
            set { this["ToolbarSerialBandIdx"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("0")]
        public int ToolbarEthernetBandIdx
        {
            get { return ((int)(this["ToolbarEthernetBandIdx"])); }
            set { this["ToolbarEthernetBandIdx"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("0")]
        public int ToolbarProtocolBandIdx
        {
            get { return ((int)(this["ToolbarProtocolBandIdx"])); }
            set { this["ToolbarProtocolBandIdx"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("32")]
        public int ComBdSwitchOffset
        {
            get { return ((int)(this["ComBdSwitchOffset"])); }
            set { this["ComBdSwitchOffset"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("True")]
        public bool CR1Break
        {
            get { return ((bool)(this["CR1Break"])); }
            set { this["CR1Break"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("True")]
        public bool CR2Break
        {
            get { return ((bool)(this["CR2Break"])); }
            set { this["CR2Break"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("True")]
        public bool CR4Break
        {
            get { return ((bool)(this["CR4Break"])); }
            set { this["CR4Break"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("True")]
        public bool CR5Break
        {
            get { return ((bool)(this["CR5Break"])); }
            set { this["CR5Break"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("True")]
        public bool CR6Break
        {
            get { return ((bool)(this["CR6Break"])); }
            set { this["CR6Break"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("True")]
        public bool CW1Break
        {
            get { return ((bool)(this["CW1Break"])); }
            set { this["CW1Break"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("True")]
        public bool CW2Break
        {
            get { return ((bool)(this["CW2Break"])); }
            set { this["CW2Break"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("True")]
        public bool CW4Break
        {
            get { return ((bool)(this["CW4Break"])); }
            set { this["CW4Break"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("True")]
        public bool CW5Break
        {
            get { return ((bool)(this["CW5Break"])); }
            set { this["CW5Break"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string AppScriptFolder
        {
            get { return ((string)(this["AppScriptFolder"])); }
            set { this["AppScriptFolder"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string AppDumpFolder
        {
            get { return ((string)(this["AppDumpFolder"])); }
            set { this["AppDumpFolder"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string AppDumpFileName
        {
            get { return ((string)(this["AppDumpFileName"])); }
            set { this["AppDumpFileName"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("1")]
        public int ToolbarCommandBand
        {
            get { return ((int)(this["ToolbarCommandBand"])); }
            set { this["ToolbarCommandBand"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("1")]
        public int ToolbarCommandBandIdx
        {
            get { return ((int)(this["ToolbarCommandBandIdx"])); }
            set { this["ToolbarCommandBandIdx"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("True")]
        public bool ToolbarCommandVisibillity
        {
            get { return ((bool)(this["ToolbarCommandVisibillity"])); }
            set { this["ToolbarCommandVisibillity"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("16")]
        public int ProtFrameSize
        {
            get { return ((int)(this["ProtFrameSize"])); }
            set { this["ProtFrameSize"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("4000")]
        public int ProtFirstByteTimeoutMS
        {
            get { return ((int)(this["ProtFirstByteTimeoutMS"])); }
            set { this["ProtFirstByteTimeoutMS"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("1500")]
        public int ProtInterByteTimeoutMS
        {
            get { return ((int)(this["ProtInterByteTimeoutMS"])); }
            set { this["ProtInterByteTimeoutMS"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string AppConfigurationFolder
        {
            get { return ((string)(this["AppConfigurationFolder"])); }
            set { this["AppConfigurationFolder"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string AppConfigurationFileName
        {
            get { return ((string)(this["AppConfigurationFileName"])); }
            set { this["AppConfigurationFileName"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("192.168.138.100")]
        public string ComTcpAddress
        {
            get { return ((string)(this["ComTcpAddress"])); }
            set { this["ComTcpAddress"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("6001")]
        public int ComTcpPort
        {
            get { return ((int)(this["ComTcpPort"])); }
            set { this["ComTcpPort"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("4000")]
        public int ComTcpTimeout
        {
            get { return ((int)(this["ComTcpTimeout"])); }
            set { this["ComTcpTimeout"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        public System.Collections.Specialized.StringCollection CR1AddressList
        {
            get { return ((System.Collections.Specialized.StringCollection)(this["CR1AddressList"])); }
            set { this["CR1AddressList"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        public System.Collections.Specialized.StringCollection CR1ValueList
        {
            get { return ((System.Collections.Specialized.StringCollection)(this["CR1ValueList"])); }
            set { this["CR1ValueList"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        public System.Collections.Specialized.StringCollection CW1AddressList
        {
            get { return ((System.Collections.Specialized.StringCollection)(this["CW1AddressList"])); }
            set { this["CW1AddressList"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        public System.Collections.Specialized.StringCollection CW1ValueList
        {
            get { return ((System.Collections.Specialized.StringCollection)(this["CW1ValueList"])); }
            set { this["CW1ValueList"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string AppSymbolFolder
        {
            get { return ((string)(this["AppSymbolFolder"])); }
            set { this["AppSymbolFolder"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string AppSymbolFileName
        {
            get { return ((string)(this["AppSymbolFileName"])); }
            set { this["AppSymbolFileName"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        public System.Collections.Specialized.StringCollection CR2AddressList
        {
            get { return ((System.Collections.Specialized.StringCollection)(this["CR2AddressList"])); }
            set { this["CR2AddressList"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        public System.Collections.Specialized.StringCollection CR2ValueList
        {
            get { return ((System.Collections.Specialized.StringCollection)(this["CR2ValueList"])); }
            set { this["CR2ValueList"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        public System.Collections.Specialized.StringCollection CW2AddressList
        {
            get { return ((System.Collections.Specialized.StringCollection)(this["CW2AddressList"])); }
            set { this["CW2AddressList"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        public System.Collections.Specialized.StringCollection CW2ValueList
        {
            get { return ((System.Collections.Specialized.StringCollection)(this["CW2ValueList"])); }
            set { this["CW2ValueList"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        public System.Collections.Specialized.StringCollection CR4AddressList
        {
            get { return ((System.Collections.Specialized.StringCollection)(this["CR4AddressList"])); }
            set { this["CR4AddressList"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        public System.Collections.Specialized.StringCollection CR4ValueList
        {
            get { return ((System.Collections.Specialized.StringCollection)(this["CR4ValueList"])); }
            set { this["CR4ValueList"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        public System.Collections.Specialized.StringCollection CW4AddressList
        {
            get { return ((System.Collections.Specialized.StringCollection)(this["CW4AddressList"])); }
            set { this["CW4AddressList"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        public System.Collections.Specialized.StringCollection CW4ValueList
        {
            get { return ((System.Collections.Specialized.StringCollection)(this["CW4ValueList"])); }
            set { this["CW4ValueList"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        public System.Collections.Specialized.StringCollection CE2AddressList
        {
            get { return ((System.Collections.Specialized.StringCollection)(this["CE2AddressList"])); }
            set { this["CE2AddressList"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        public System.Collections.Specialized.StringCollection CE2ValueList
        {
            get { return ((System.Collections.Specialized.StringCollection)(this["CE2ValueList"])); }
            set { this["CE2ValueList"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        public System.Collections.Specialized.StringCollection CR5AddressList
        {
            get { return ((System.Collections.Specialized.StringCollection)(this["CR5AddressList"])); }
            set { this["CR5AddressList"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        public System.Collections.Specialized.StringCollection CR5ValueList
        {
            get { return ((System.Collections.Specialized.StringCollection)(this["CR5ValueList"])); }
            set { this["CR5ValueList"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        public System.Collections.Specialized.StringCollection CW5AddressList
        {
            get { return ((System.Collections.Specialized.StringCollection)(this["CW5AddressList"])); }
            set { this["CW5AddressList"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        public System.Collections.Specialized.StringCollection CW5ValueList
        {
            get { return ((System.Collections.Specialized.StringCollection)(this["CW5ValueList"])); }
            set { this["CW5ValueList"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        public System.Collections.Specialized.StringCollection CR6AddressList
        {
            get { return ((System.Collections.Specialized.StringCollection)(this["CR6AddressList"])); }
            set { this["CR6AddressList"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        public System.Collections.Specialized.StringCollection CR6ValueList
        {
            get { return ((System.Collections.Specialized.StringCollection)(this["CR6ValueList"])); }
            set { this["CR6ValueList"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string CE2Address
        {
            get { return ((string)(this["CE2Address"])); }
            set { this["CE2Address"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string CE2Value
        {
            get { return ((string)(this["CE2Value"])); }
            set { this["CE2Value"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("True")]
        public bool CE2Break
        {
            get { return ((bool)(this["CE2Break"])); }
            set { this["CE2Break"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string CR5Address
        {
            get { return ((string)(this["CR5Address"])); }
            set { this["CR5Address"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string CR5Value
        {
            get { return ((string)(this["CR5Value"])); }
            set { this["CR5Value"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string CR6Address
        {
            get { return ((string)(this["CR6Address"])); }
            set { this["CR6Address"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string CR6Value
        {
            get { return ((string)(this["CR6Value"])); }
            set { this["CR6Value"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string CW5Address
        {
            get { return ((string)(this["CW5Address"])); }
            set { this["CW5Address"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string CW5Value
        {
            get { return ((string)(this["CW5Value"])); }
            set { this["CW5Value"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("78")]
        public int CW5Blocksize
        {
            get { return ((int)(this["CW5Blocksize"])); }
            set { this["CW5Blocksize"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string AppScriptFileName
        {
            get { return ((string)(this["AppScriptFileName"])); }
            set { this["AppScriptFileName"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string AppResultFolder
        {
            get { return ((string)(this["AppResultFolder"])); }
            set { this["AppResultFolder"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string AppResultFileName
        {
            get { return ((string)(this["AppResultFileName"])); }
            set { this["AppResultFileName"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        public bool CR5UsePasswordW5
        {
            get { return ((bool)(this["CR5UsePasswordW5"])); }
            set { this["CR5UsePasswordW5"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        public bool CW5UsePasswordW5
        {
            get { return ((bool)(this["CW5UsePasswordW5"])); }
            set { this["CW5UsePasswordW5"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        public bool CR6UsePasswordW5
        {
            get { return ((bool)(this["CR6UsePasswordW5"])); }
            set { this["CR6UsePasswordW5"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        public System.Collections.Specialized.StringCollection CR5TagList
        {
            get { return ((System.Collections.Specialized.StringCollection)(this["CR5TagList"])); }
            set { this["CR5TagList"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        public System.Collections.Specialized.StringCollection CR6TagList
        {
            get { return ((System.Collections.Specialized.StringCollection)(this["CR6TagList"])); }
            set { this["CR6TagList"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        public System.Collections.Specialized.StringCollection CW5TagList
        {
            get { return ((System.Collections.Specialized.StringCollection)(this["CW5TagList"])); }
            set { this["CW5TagList"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string CR5Tag
        {
            get { return ((string)(this["CR5Tag"])); }
            set { this["CR5Tag"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string CR6Tag
        {
            get { return ((string)(this["CR6Tag"])); }
            set { this["CR6Tag"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string CW5Tag
        {
            get { return ((string)(this["CW5Tag"])); }
            set { this["CW5Tag"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string ProtPasswordP1V
        {
            get { return ((string)(this["ProtPasswordP1V"])); }
            set { this["ProtPasswordP1V"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string ProtPasswordP2V
        {
            get { return ((string)(this["ProtPasswordP2V"])); }
            set { this["ProtPasswordP2V"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string ProtPasswordW5V
        {
            get { return ((string)(this["ProtPasswordW5V"])); }
            set { this["ProtPasswordW5V"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string ProtPasswordTEAV
        {
            get { return ((string)(this["ProtPasswordTEAV"])); }
            set { this["ProtPasswordTEAV"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("1")]
        public int ComTrialsMax
        {
            get { return ((int)(this["ComTrialsMax"])); }
            set { this["ComTrialsMax"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string AppLogFolder
        {
            get { return ((string)(this["AppLogFolder"])); }
            set { this["AppLogFolder"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string AppLogFileName
        {
            get { return ((string)(this["AppLogFileName"])); }
            set { this["AppLogFileName"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("1")]
        public int AppLogLevelGUI
        {
            get { return ((int)(this["AppLogLevelGUI"])); }
            set { this["AppLogLevelGUI"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("1")]
        public int AppLogLevelFile
        {
            get { return ((int)(this["AppLogLevelFile"])); }
            set { this["AppLogLevelFile"] = value; }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("iecterminal18.log")]
        public string AppLogFileNameDefault
        {
            get { return ((string)(this["AppLogFileNameDefault"])); }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("True")]
        public bool AppLogHidePasswords
        {
            get { return ((bool)(this["AppLogHidePasswords"])); }
            set { this["AppLogHidePasswords"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("50")]
        public double AppPosTop
        {
            get { return ((double)(this["AppPosTop"])); }
            set { this["AppPosTop"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("50")]
        public double AppPosLeft
        {
            get { return ((double)(this["AppPosLeft"])); }
            set { this["AppPosLeft"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("900")]
        public double AppWidth
        {
            get { return ((double)(this["AppWidth"])); }
            set { this["AppWidth"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("700")]
        public double AppHeight
        {
            get { return ((double)(this["AppHeight"])); }
            set { this["AppHeight"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("350")]
        public double AppSplitter1
        {
            get { return ((double)(this["AppSplitter1"])); }
            set { this["AppSplitter1"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("400")]
        public double AppSplitter2
        {
            get { return ((double)(this["AppSplitter2"])); }
            set { this["AppSplitter2"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("450")]
        public double AppSplitter3
        {
            get { return ((double)(this["AppSplitter3"])); }
            set { this["AppSplitter3"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        public bool AppR2SymbolFileAutoLoad
        {
            get { return ((bool)(this["AppR2SymbolFileAutoLoad"])); }
            set { this["AppR2SymbolFileAutoLoad"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        public bool AppR2SymbolFileSubVersion
        {
            get { return ((bool)(this["AppR2SymbolFileSubVersion"])); }
            set { this["AppR2SymbolFileSubVersion"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string AppR2FWVersion
        {
            get { return ((string)(this["AppR2FWVersion"])); }
            set { this["AppR2FWVersion"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        public bool ComPortEcho
        {
            get { return ((bool)(this["ComPortEcho"])); }
            set { this["ComPortEcho"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("0")]
        public int CD1DumpFormat
        {
            get { return ((int)(this["CD1DumpFormat"])); }
            set { this["CD1DumpFormat"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        public System.Collections.Specialized.StringCollection CD1ValueList
        {
            get { return ((System.Collections.Specialized.StringCollection)(this["CD1ValueList"])); }
            set { this["CD1ValueList"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        public System.Collections.Specialized.StringCollection CD1AddressList
        {
            get { return ((System.Collections.Specialized.StringCollection)(this["CD1AddressList"])); }
            set { this["CD1AddressList"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string CD1Address
        {
            get { return ((string)(this["CD1Address"])); }
            set { this["CD1Address"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string CD1Value
        {
            get { return ((string)(this["CD1Value"])); }
            set { this["CD1Value"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string AppDownloadFolder
        {
            get { return ((string)(this["AppDownloadFolder"])); }
            set { this["AppDownloadFolder"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string AppDownloadFileName
        {
            get { return ((string)(this["AppDownloadFileName"])); }
            set { this["AppDownloadFileName"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("0")]
        public int CD1DownloadFormat
        {
            get { return ((int)(this["CD1DownloadFormat"])); }
            set { this["CD1DownloadFormat"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("0")]
        public int CROFormat
        {
            get { return ((int)(this["CROFormat"])); }
            set { this["CROFormat"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("16")]
        public int CROColWidthAddress
        {
            get { return ((int)(this["CROColWidthAddress"])); }
            set { this["CROColWidthAddress"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("16")]
        public int CROColWidthValue
        {
            get { return ((int)(this["CROColWidthValue"])); }
            set { this["CROColWidthValue"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("8")]
        public int CROCOlWidthUnit
        {
            get { return ((int)(this["CROCOlWidthUnit"])); }
            set { this["CROCOlWidthUnit"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue(";")]
        public string CROCSVSeparator
        {
            get { return ((string)(this["CROCSVSeparator"])); }
            set { this["CROCSVSeparator"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string AppSymbolFilter
        {
            get { return ((string)(this["AppSymbolFilter"])); }
            set { this["AppSymbolFilter"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        public bool ComPortRTS
        {
            get { return ((bool)(this["ComPortRTS"])); }
            set { this["ComPortRTS"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        public System.Collections.Specialized.StringCollection CR1ValueToAddressMapping
        {
            get { return ((System.Collections.Specialized.StringCollection)(this["CR1ValueToAddressMapping"])); }
            set { this["CR1ValueToAddressMapping"] = value; }
        }
    }
}
