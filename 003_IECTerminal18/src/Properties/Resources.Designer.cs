namespace IECTerminal18.Properties {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("IECTerminal18.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AppAboutViewModel_Description {
            get {
                return ResourceManager.GetString("AppAboutViewModel_Description", resourceCulture);
            }
        }
        
        public static string AppAboutViewModel_DisplayName {
            get {
                return ResourceManager.GetString("AppAboutViewModel_DisplayName", resourceCulture);
            }
        }
        
        public static string AppAboutViewModel_DriverVersion {
            get {
                return ResourceManager.GetString("AppAboutViewModel_DriverVersion", resourceCulture);
            }
        }
        
        public static string AppFolder_FileDesigConfigFiles {
            get {
                return ResourceManager.GetString("AppFolder_FileDesigConfigFiles", resourceCulture);
            }
        }
        
        public static string AppFolder_FileDesigDumpFiles {
            get {
                return ResourceManager.GetString("AppFolder_FileDesigDumpFiles", resourceCulture);
            }
        }
        
        public static string AppFolder_FileDesigDumpFiles1 {
            get {
                return ResourceManager.GetString("AppFolder_FileDesigDumpFiles1", resourceCulture);
            }
        }
        
        public static string AppFolder_FileDesigDumpFiles2 {
            get {
                return ResourceManager.GetString("AppFolder_FileDesigDumpFiles2", resourceCulture);
            }
        }
        
        public static string AppFolder_FileDesigLogFiles {
            get {
                return ResourceManager.GetString("AppFolder_FileDesigLogFiles", resourceCulture);
            }
        }
        
        public static string AppFolder_FileDesigResultFiles {
            get {
                return ResourceManager.GetString("AppFolder_FileDesigResultFiles", resourceCulture);
            }
        }
        
        public static string AppFolder_FileDesigScriptFiles {
            get {
                return ResourceManager.GetString("AppFolder_FileDesigScriptFiles", resourceCulture);
            }
        }
        
        public static string AppFolder_FileDesigSymbolFiles {
            get {
                return ResourceManager.GetString("AppFolder_FileDesigSymbolFiles", resourceCulture);
            }
        }
        
        public static string AppFolder_FileDesigSymbolFilesXml {
            get {
                return ResourceManager.GetString("AppFolder_FileDesigSymbolFilesXml", resourceCulture);
            }
        }
        
        public static string AppStatus_StateError {
            get {
                return ResourceManager.GetString("AppStatus_StateError", resourceCulture);
            }
        }
        
        public static string AppStatus_StateInitializing {
            get {
                return ResourceManager.GetString("AppStatus_StateInitializing", resourceCulture);
            }
        }
        
        public static string AppStatus_StateProcessing {
            get {
                return ResourceManager.GetString("AppStatus_StateProcessing", resourceCulture);
            }
        }
        
        public static string AppStatus_StateReady {
            get {
                return ResourceManager.GetString("AppStatus_StateReady", resourceCulture);
            }
        }
        
        public static string CBaseViewModel_ContextMenu_DeleteAll {
            get {
                return ResourceManager.GetString("CBaseViewModel_ContextMenu_DeleteAll", resourceCulture);
            }
        }
        
        public static string CBaseViewModel_ContextMenu_DeleteCurrent {
            get {
                return ResourceManager.GetString("CBaseViewModel_ContextMenu_DeleteCurrent", resourceCulture);
            }
        }
        
        public static string CBaseViewModel_TagHeader {
            get {
                return ResourceManager.GetString("CBaseViewModel_TagHeader", resourceCulture);
            }
        }
        
        public static string CBaseViewModel_Tooltip_Break {
            get {
                return ResourceManager.GetString("CBaseViewModel_Tooltip_Break", resourceCulture);
            }
        }
        
        public static string CBaseViewModel_UsePasswordP5 {
            get {
                return ResourceManager.GetString("CBaseViewModel_UsePasswordP5", resourceCulture);
            }
        }
        
        public static string CD1ViewModel_AddressHeader {
            get {
                return ResourceManager.GetString("CD1ViewModel_AddressHeader", resourceCulture);
            }
        }
        
        public static string CD1ViewModel_CancelHeader {
            get {
                return ResourceManager.GetString("CD1ViewModel_CancelHeader", resourceCulture);
            }
        }
        
        public static string CD1ViewModel_CommandHeader {
            get {
                return ResourceManager.GetString("CD1ViewModel_CommandHeader", resourceCulture);
            }
        }
        
        public static string CD1ViewModel_CommandHeader2 {
            get {
                return ResourceManager.GetString("CD1ViewModel_CommandHeader2", resourceCulture);
            }
        }
        
        public static string CD1ViewModel_FileHeader {
            get {
                return ResourceManager.GetString("CD1ViewModel_FileHeader", resourceCulture);
            }
        }
        
        public static string CD1ViewModel_FormatHeader {
            get {
                return ResourceManager.GetString("CD1ViewModel_FormatHeader", resourceCulture);
            }
        }
        
        public static string CD1ViewModel_Header {
            get {
                return ResourceManager.GetString("CD1ViewModel_Header", resourceCulture);
            }
        }
        
        public static string CD1ViewModel_Header2 {
            get {
                return ResourceManager.GetString("CD1ViewModel_Header2", resourceCulture);
            }
        }
        
        public static string CD1ViewModel_SelectDownloadPathName {
            get {
                return ResourceManager.GetString("CD1ViewModel_SelectDownloadPathName", resourceCulture);
            }
        }
        
        public static string CD1ViewModel_SelectDumpPathName {
            get {
                return ResourceManager.GetString("CD1ViewModel_SelectDumpPathName", resourceCulture);
            }
        }
        
        public static string CD1ViewModel_ValueHeader {
            get {
                return ResourceManager.GetString("CD1ViewModel_ValueHeader", resourceCulture);
            }
        }
        
        public static string CE2ViewModel_AddressHeader {
            get {
                return ResourceManager.GetString("CE2ViewModel_AddressHeader", resourceCulture);
            }
        }
        
        public static string CE2ViewModel_CommandHeader {
            get {
                return ResourceManager.GetString("CE2ViewModel_CommandHeader", resourceCulture);
            }
        }
        
        public static string CE2ViewModel_Header {
            get {
                return ResourceManager.GetString("CE2ViewModel_Header", resourceCulture);
            }
        }
        
        public static string CE2ViewModel_ValueHeader {
            get {
                return ResourceManager.GetString("CE2ViewModel_ValueHeader", resourceCulture);
            }
        }
        
        public static string CmdContext_Error_NoComPort {
            get {
                return ResourceManager.GetString("CmdContext_Error_NoComPort", resourceCulture);
            }
        }
        
        public static string CmdContext_Error_NoVCPDriver {
            get {
                return ResourceManager.GetString("CmdContext_Error_NoVCPDriver", resourceCulture);
            }
        }
        
        public static string CR1ViewModel_AddressHeader {
            get {
                return ResourceManager.GetString("CR1ViewModel_AddressHeader", resourceCulture);
            }
        }
        
        public static string CR1ViewModel_CommandHeader {
            get {
                return ResourceManager.GetString("CR1ViewModel_CommandHeader", resourceCulture);
            }
        }
        
        public static string CR1ViewModel_Header {
            get {
                return ResourceManager.GetString("CR1ViewModel_Header", resourceCulture);
            }
        }
        
        public static string CR1ViewModel_ValueHeader {
            get {
                return ResourceManager.GetString("CR1ViewModel_ValueHeader", resourceCulture);
            }
        }
        
        public static string CR2ViewModel_AddressHeader {
            get {
                return ResourceManager.GetString("CR2ViewModel_AddressHeader", resourceCulture);
            }
        }
        
        public static string CR2ViewModel_CommandHeader {
            get {
                return ResourceManager.GetString("CR2ViewModel_CommandHeader", resourceCulture);
            }
        }
        
        public static string CR2ViewModel_Header {
            get {
                return ResourceManager.GetString("CR2ViewModel_Header", resourceCulture);
            }
        }
        
        public static string CR2ViewModel_ValueHeader {
            get {
                return ResourceManager.GetString("CR2ViewModel_ValueHeader", resourceCulture);
            }
        }
        
        public static string CR3ViewModel_AddressHeader {
            get {
                return ResourceManager.GetString("CR3ViewModel_AddressHeader", resourceCulture);
            }
        }
        
        public static string CR3ViewModel_CommandHeader {
            get {
                return ResourceManager.GetString("CR3ViewModel_CommandHeader", resourceCulture);
            }
        }
        
        public static string CR3ViewModel_Header {
            get {
                return ResourceManager.GetString("CR3ViewModel_Header", resourceCulture);
            }
        }
        
        public static string CR3ViewModel_ValueHeader {
            get {
                return ResourceManager.GetString("CR3ViewModel_ValueHeader", resourceCulture);
            }
        }
        
        public static string CR4ViewModel_AddressHeader {
            get {
                return ResourceManager.GetString("CR4ViewModel_AddressHeader", resourceCulture);
            }
        }
        
        public static string CR4ViewModel_CommandHeader {
            get {
                return ResourceManager.GetString("CR4ViewModel_CommandHeader", resourceCulture);
            }
        }
        
        public static string CR4ViewModel_Header {
            get {
                return ResourceManager.GetString("CR4ViewModel_Header", resourceCulture);
            }
        }
        
        public static string CR4ViewModel_ValueHeader {
            get {
                return ResourceManager.GetString("CR4ViewModel_ValueHeader", resourceCulture);
            }
        }
        
        public static string CR5ViewModel_AddressHeader {
            get {
                return ResourceManager.GetString("CR5ViewModel_AddressHeader", resourceCulture);
            }
        }
        
        public static string CR5ViewModel_CommandHeader {
            get {
                return ResourceManager.GetString("CR5ViewModel_CommandHeader", resourceCulture);
            }
        }
        
        public static string CR5ViewModel_Header {
            get {
                return ResourceManager.GetString("CR5ViewModel_Header", resourceCulture);
            }
        }
        
        public static string CR5ViewModel_OptionHeader {
            get {
                return ResourceManager.GetString("CR5ViewModel_OptionHeader", resourceCulture);
            }
        }
        
        public static string CR5ViewModel_ValueHeader {
            get {
                return ResourceManager.GetString("CR5ViewModel_ValueHeader", resourceCulture);
            }
        }
        
        public static string CR6ViewModel_AddressHeader {
            get {
                return ResourceManager.GetString("CR6ViewModel_AddressHeader", resourceCulture);
            }
        }
        
        public static string CR6ViewModel_CommandHeader {
            get {
                return ResourceManager.GetString("CR6ViewModel_CommandHeader", resourceCulture);
            }
        }
        
        public static string CR6ViewModel_Header {
            get {
                return ResourceManager.GetString("CR6ViewModel_Header", resourceCulture);
            }
        }
        
        public static string CR6ViewModel_OptionHeader {
            get {
                return ResourceManager.GetString("CR6ViewModel_OptionHeader", resourceCulture);
            }
        }
        
        public static string CR6ViewModel_ValueHeader {
            get {
                return ResourceManager.GetString("CR6ViewModel_ValueHeader", resourceCulture);
            }
        }
        
        public static string CROViewModel_CommandHeader {
            get {
                return ResourceManager.GetString("CROViewModel_CommandHeader", resourceCulture);
            }
        }
        
        public static string CROViewModel_FWCommandHeader {
            get {
                return ResourceManager.GetString("CROViewModel_FWCommandHeader", resourceCulture);
            }
        }
        
        public static string CROViewModel_Header {
            get {
                return ResourceManager.GetString("CROViewModel_Header", resourceCulture);
            }
        }
        
        public static string CROViewModel_ID1CommandHeader {
            get {
                return ResourceManager.GetString("CROViewModel_ID1CommandHeader", resourceCulture);
            }
        }
        
        public static string CROViewModel_ID2CommandHeader {
            get {
                return ResourceManager.GetString("CROViewModel_ID2CommandHeader", resourceCulture);
            }
        }
        
        public static string CROViewModel_ModeHeader {
            get {
                return ResourceManager.GetString("CROViewModel_ModeHeader", resourceCulture);
            }
        }
        
        public static string CW1ViewModel_AddressHeader {
            get {
                return ResourceManager.GetString("CW1ViewModel_AddressHeader", resourceCulture);
            }
        }
        
        public static string CW1ViewModel_CommandHeader {
            get {
                return ResourceManager.GetString("CW1ViewModel_CommandHeader", resourceCulture);
            }
        }
        
        public static string CW1ViewModel_Header {
            get {
                return ResourceManager.GetString("CW1ViewModel_Header", resourceCulture);
            }
        }
        
        public static string CW1ViewModel_ValueHeader {
            get {
                return ResourceManager.GetString("CW1ViewModel_ValueHeader", resourceCulture);
            }
        }
        
        public static string CW2ViewModel_AddressHeader {
            get {
                return ResourceManager.GetString("CW2ViewModel_AddressHeader", resourceCulture);
            }
        }
        
        public static string CW2ViewModel_CommandHeader {
            get {
                return ResourceManager.GetString("CW2ViewModel_CommandHeader", resourceCulture);
            }
        }
        
        public static string CW2ViewModel_Header {
            get {
                return ResourceManager.GetString("CW2ViewModel_Header", resourceCulture);
            }
        }
        
        public static string CW2ViewModel_ValueHeader {
            get {
                return ResourceManager.GetString("CW2ViewModel_ValueHeader", resourceCulture);
            }
        }
        
        public static string CW3ViewModel_AddressHeader {
            get {
                return ResourceManager.GetString("CW3ViewModel_AddressHeader", resourceCulture);
            }
        }
        
        public static string CW3ViewModel_CommandHeader {
            get {
                return ResourceManager.GetString("CW3ViewModel_CommandHeader", resourceCulture);
            }
        }
        
        public static string CW3ViewModel_Header {
            get {
                return ResourceManager.GetString("CW3ViewModel_Header", resourceCulture);
            }
        }
        
        public static string CW3ViewModel_ValueHeader {
            get {
                return ResourceManager.GetString("CW3ViewModel_ValueHeader", resourceCulture);
            }
        }
        
        public static string CW4ViewModel_AddressHeader {
            get {
                return ResourceManager.GetString("CW4ViewModel_AddressHeader", resourceCulture);
            }
        }
        
        public static string CW4ViewModel_BlocksizeHeader {
            get {
                return ResourceManager.GetString("CW4ViewModel_BlocksizeHeader", resourceCulture);
            }
        }
        
        public static string CW4ViewModel_CommandHeader {
            get {
                return ResourceManager.GetString("CW4ViewModel_CommandHeader", resourceCulture);
            }
        }
        
        public static string CW4ViewModel_Header {
            get {
                return ResourceManager.GetString("CW4ViewModel_Header", resourceCulture);
            }
        }
        
        public static string CW4ViewModel_ValueHeader {
            get {
                return ResourceManager.GetString("CW4ViewModel_ValueHeader", resourceCulture);
            }
        }
        
        public static string CW5ViewModel_AddressHeader {
            get {
                return ResourceManager.GetString("CW5ViewModel_AddressHeader", resourceCulture);
            }
        }
        
        public static string CW5ViewModel_CommandHeader {
            get {
                return ResourceManager.GetString("CW5ViewModel_CommandHeader", resourceCulture);
            }
        }
        
        public static string CW5ViewModel_Header {
            get {
                return ResourceManager.GetString("CW5ViewModel_Header", resourceCulture);
            }
        }
        
        public static string CW5ViewModel_OptionHeader {
            get {
                return ResourceManager.GetString("CW5ViewModel_OptionHeader", resourceCulture);
            }
        }
        
        public static string CW5ViewModel_ValueHeader {
            get {
                return ResourceManager.GetString("CW5ViewModel_ValueHeader", resourceCulture);
            }
        }
        
        public static string DlgButton_ButtonCancel {
            get {
                return ResourceManager.GetString("DlgButton_ButtonCancel", resourceCulture);
            }
        }
        
        public static string DlgButton_ButtonDefault {
            get {
                return ResourceManager.GetString("DlgButton_ButtonDefault", resourceCulture);
            }
        }
        
        public static string DlgButton_ButtonOk {
            get {
                return ResourceManager.GetString("DlgButton_ButtonOk", resourceCulture);
            }
        }
        
        public static string DlgCommView_BaudrateSwitchTimeLabel {
            get {
                return ResourceManager.GetString("DlgCommView_BaudrateSwitchTimeLabel", resourceCulture);
            }
        }
        
        public static string DlgCommView_ChannelLabel {
            get {
                return ResourceManager.GetString("DlgCommView_ChannelLabel", resourceCulture);
            }
        }
        
        public static string DlgCommView_ComPortEchoLabel {
            get {
                return ResourceManager.GetString("DlgCommView_ComPortEchoLabel", resourceCulture);
            }
        }
        
        public static string DlgCommView_ComPortRtsLabel {
            get {
                return ResourceManager.GetString("DlgCommView_ComPortRtsLabel", resourceCulture);
            }
        }
        
        public static string DlgCommView_EthernetCommTitel {
            get {
                return ResourceManager.GetString("DlgCommView_EthernetCommTitel", resourceCulture);
            }
        }
        
        public static string DlgCommView_MaxBaudrateLabel {
            get {
                return ResourceManager.GetString("DlgCommView_MaxBaudrateLabel", resourceCulture);
            }
        }
        
        public static string DlgCommView_PortNameLabel {
            get {
                return ResourceManager.GetString("DlgCommView_PortNameLabel", resourceCulture);
            }
        }
        
        public static string DlgCommView_PortTypeLabel {
            get {
                return ResourceManager.GetString("DlgCommView_PortTypeLabel", resourceCulture);
            }
        }
        
        public static string DlgCommView_SerialCommTitel {
            get {
                return ResourceManager.GetString("DlgCommView_SerialCommTitel", resourceCulture);
            }
        }
        
        public static string DlgCommView_StartBaudrateLabel {
            get {
                return ResourceManager.GetString("DlgCommView_StartBaudrateLabel", resourceCulture);
            }
        }
        
        public static string DlgCommView_TcpAddressLabel {
            get {
                return ResourceManager.GetString("DlgCommView_TcpAddressLabel", resourceCulture);
            }
        }
        
        public static string DlgCommView_TcpPortLabel {
            get {
                return ResourceManager.GetString("DlgCommView_TcpPortLabel", resourceCulture);
            }
        }
        
        public static string DlgCommView_WindowTitle {
            get {
                return ResourceManager.GetString("DlgCommView_WindowTitle", resourceCulture);
            }
        }
        
        public static string DlgLogView_FileLevelLabel {
            get {
                return ResourceManager.GetString("DlgLogView_FileLevelLabel", resourceCulture);
            }
        }
        
        public static string DlgLogView_FileLogFolderLabel {
            get {
                return ResourceManager.GetString("DlgLogView_FileLogFolderLabel", resourceCulture);
            }
        }
        
        public static string DlgLogView_FileLogNameLabel {
            get {
                return ResourceManager.GetString("DlgLogView_FileLogNameLabel", resourceCulture);
            }
        }
        
        public static string DlgLogView_FileLogTitle {
            get {
                return ResourceManager.GetString("DlgLogView_FileLogTitle", resourceCulture);
            }
        }
        
        public static string DlgLogView_GUILevelLabel {
            get {
                return ResourceManager.GetString("DlgLogView_GUILevelLabel", resourceCulture);
            }
        }
        
        public static string DlgLogView_GUILogTitle {
            get {
                return ResourceManager.GetString("DlgLogView_GUILogTitle", resourceCulture);
            }
        }
        
        public static string DlgLogView_HidePasswordLabel {
            get {
                return ResourceManager.GetString("DlgLogView_HidePasswordLabel", resourceCulture);
            }
        }
        
        public static string DlgLogView_LogTitle {
            get {
                return ResourceManager.GetString("DlgLogView_LogTitle", resourceCulture);
            }
        }
        
        public static string DlgLogViewModel_LogLevel0 {
            get {
                return ResourceManager.GetString("DlgLogViewModel_LogLevel0", resourceCulture);
            }
        }
        
        public static string DlgLogViewModel_LogLevel1 {
            get {
                return ResourceManager.GetString("DlgLogViewModel_LogLevel1", resourceCulture);
            }
        }
        
        public static string DlgLogViewModel_LogLevel2 {
            get {
                return ResourceManager.GetString("DlgLogViewModel_LogLevel2", resourceCulture);
            }
        }
        
        public static string DlgLogViewModel_LogLevel3 {
            get {
                return ResourceManager.GetString("DlgLogViewModel_LogLevel3", resourceCulture);
            }
        }
        
        public static string DlgLogViewModel_SelectLogFolderTitle {
            get {
                return ResourceManager.GetString("DlgLogViewModel_SelectLogFolderTitle", resourceCulture);
            }
        }
        
        public static string DlgLogViewModel_WindowTitle {
            get {
                return ResourceManager.GetString("DlgLogViewModel_WindowTitle", resourceCulture);
            }
        }
        
        public static string DlgProtocolView_DeviceAddress {
            get {
                return ResourceManager.GetString("DlgProtocolView_DeviceAddress", resourceCulture);
            }
        }
        
        public static string DlgProtocolView_FirstByteTimeout {
            get {
                return ResourceManager.GetString("DlgProtocolView_FirstByteTimeout", resourceCulture);
            }
        }
        
        public static string DlgProtocolView_FrameSize {
            get {
                return ResourceManager.GetString("DlgProtocolView_FrameSize", resourceCulture);
            }
        }
        
        public static string DlgProtocolView_InterByteTimeout {
            get {
                return ResourceManager.GetString("DlgProtocolView_InterByteTimeout", resourceCulture);
            }
        }
        
        public static string DlgProtocolView_ProtocolMode {
            get {
                return ResourceManager.GetString("DlgProtocolView_ProtocolMode", resourceCulture);
            }
        }
        
        public static string DlgProtocolView_ResponseTime {
            get {
                return ResourceManager.GetString("DlgProtocolView_ResponseTime", resourceCulture);
            }
        }
        
        public static string DlgProtocolView_SecurityLevel {
            get {
                return ResourceManager.GetString("DlgProtocolView_SecurityLevel", resourceCulture);
            }
        }
        
        public static string DlgProtocolView_SecurityMode {
            get {
                return ResourceManager.GetString("DlgProtocolView_SecurityMode", resourceCulture);
            }
        }
        
        public static string DlgProtocolView_TriesMax {
            get {
                return ResourceManager.GetString("DlgProtocolView_TriesMax", resourceCulture);
            }
        }
        
        public static string DlgProtocolViewModel_WindowTitle {
            get {
                return ResourceManager.GetString("DlgProtocolViewModel_WindowTitle", resourceCulture);
            }
        }
        
        public static string DlgPWViewModel_PasswordP1Header {
            get {
                return ResourceManager.GetString("DlgPWViewModel_PasswordP1Header", resourceCulture);
            }
        }
        
        public static string DlgPWViewModel_PasswordP2Header {
            get {
                return ResourceManager.GetString("DlgPWViewModel_PasswordP2Header", resourceCulture);
            }
        }
        
        public static string DlgPWViewModel_PasswordTEAHeader {
            get {
                return ResourceManager.GetString("DlgPWViewModel_PasswordTEAHeader", resourceCulture);
            }
        }
        
        public static string DlgPWViewModel_PasswordW5Header {
            get {
                return ResourceManager.GetString("DlgPWViewModel_PasswordW5Header", resourceCulture);
            }
        }
        
        public static string DlgPWViewModel_WindowTitle {
            get {
                return ResourceManager.GetString("DlgPWViewModel_WindowTitle", resourceCulture);
            }
        }
        
        public static string DlgROView_ColWidthHelpText {
            get {
                return ResourceManager.GetString("DlgROView_ColWidthHelpText", resourceCulture);
            }
        }
        
        public static string DlgROView_CSVSeparatorLabel {
            get {
                return ResourceManager.GetString("DlgROView_CSVSeparatorLabel", resourceCulture);
            }
        }
        
        public static string DlgROView_FormatLabel {
            get {
                return ResourceManager.GetString("DlgROView_FormatLabel", resourceCulture);
            }
        }
        
        public static string DlgROView_WidthAddressLabel {
            get {
                return ResourceManager.GetString("DlgROView_WidthAddressLabel", resourceCulture);
            }
        }
        
        public static string DlgROView_WidthUnitLabel {
            get {
                return ResourceManager.GetString("DlgROView_WidthUnitLabel", resourceCulture);
            }
        }
        
        public static string DlgROView_WidthValueLabel {
            get {
                return ResourceManager.GetString("DlgROView_WidthValueLabel", resourceCulture);
            }
        }
        
        public static string DlgROViewModel_FormatCSV {
            get {
                return ResourceManager.GetString("DlgROViewModel_FormatCSV", resourceCulture);
            }
        }
        
        public static string DlgROViewModel_FormatFIX {
            get {
                return ResourceManager.GetString("DlgROViewModel_FormatFIX", resourceCulture);
            }
        }
        
        public static string DlgROViewModel_FormatSTD {
            get {
                return ResourceManager.GetString("DlgROViewModel_FormatSTD", resourceCulture);
            }
        }
        
        public static string DlgROViewModel_WindowTitle {
            get {
                return ResourceManager.GetString("DlgROViewModel_WindowTitle", resourceCulture);
            }
        }
        
        public static string DropdownMenu_DeleteSeletecd {
            get {
                return ResourceManager.GetString("DropdownMenu_DeleteSeletecd", resourceCulture);
            }
        }
        
        public static string ExpndD1DLHeader {
            get {
                return ResourceManager.GetString("ExpndD1DLHeader", resourceCulture);
            }
        }
        
        public static string FileDialogService_FilterAllFiles {
            get {
                return ResourceManager.GetString("FileDialogService_FilterAllFiles", resourceCulture);
            }
        }
        
        public static string MainMenuView_Cmd {
            get {
                return ResourceManager.GetString("MainMenuView_Cmd", resourceCulture);
            }
        }
        
        public static string MainMenuView_CmdE2 {
            get {
                return ResourceManager.GetString("MainMenuView_CmdE2", resourceCulture);
            }
        }
        
        public static string MainMenuView_CmdR1 {
            get {
                return ResourceManager.GetString("MainMenuView_CmdR1", resourceCulture);
            }
        }
        
        public static string MainMenuView_CmdR2 {
            get {
                return ResourceManager.GetString("MainMenuView_CmdR2", resourceCulture);
            }
        }
        
        public static string MainMenuView_CmdR4 {
            get {
                return ResourceManager.GetString("MainMenuView_CmdR4", resourceCulture);
            }
        }
        
        public static string MainMenuView_CmdR5 {
            get {
                return ResourceManager.GetString("MainMenuView_CmdR5", resourceCulture);
            }
        }
        
        public static string MainMenuView_CmdR6 {
            get {
                return ResourceManager.GetString("MainMenuView_CmdR6", resourceCulture);
            }
        }
        
        public static string MainMenuView_CmdRO {
            get {
                return ResourceManager.GetString("MainMenuView_CmdRO", resourceCulture);
            }
        }
        
        public static string MainMenuView_CmdScriptStart {
            get {
                return ResourceManager.GetString("MainMenuView_CmdScriptStart", resourceCulture);
            }
        }
        
        public static string MainMenuView_CmdScriptStop {
            get {
                return ResourceManager.GetString("MainMenuView_CmdScriptStop", resourceCulture);
            }
        }
        
        public static string MainMenuView_CmdW1 {
            get {
                return ResourceManager.GetString("MainMenuView_CmdW1", resourceCulture);
            }
        }
        
        public static string MainMenuView_CmdW2 {
            get {
                return ResourceManager.GetString("MainMenuView_CmdW2", resourceCulture);
            }
        }
        
        public static string MainMenuView_CmdW4 {
            get {
                return ResourceManager.GetString("MainMenuView_CmdW4", resourceCulture);
            }
        }
        
        public static string MainMenuView_CmdW5 {
            get {
                return ResourceManager.GetString("MainMenuView_CmdW5", resourceCulture);
            }
        }
        
        public static string MainMenuView_File {
            get {
                return ResourceManager.GetString("MainMenuView_File", resourceCulture);
            }
        }
        
        public static string MainMenuView_FileClose {
            get {
                return ResourceManager.GetString("MainMenuView_FileClose", resourceCulture);
            }
        }
        
        public static string MainMenuView_FileLoadConfigFile {
            get {
                return ResourceManager.GetString("MainMenuView_FileLoadConfigFile", resourceCulture);
            }
        }
        
        public static string MainMenuView_FileLoadScript {
            get {
                return ResourceManager.GetString("MainMenuView_FileLoadScript", resourceCulture);
            }
        }
        
        public static string MainMenuView_FileLoadSymbolFile {
            get {
                return ResourceManager.GetString("MainMenuView_FileLoadSymbolFile", resourceCulture);
            }
        }
        
        public static string MainMenuView_FileNewScript {
            get {
                return ResourceManager.GetString("MainMenuView_FileNewScript", resourceCulture);
            }
        }
        
        public static string MainMenuView_FilePrintResult {
            get {
                return ResourceManager.GetString("MainMenuView_FilePrintResult", resourceCulture);
            }
        }
        
        public static string MainMenuView_FilePrintScript {
            get {
                return ResourceManager.GetString("MainMenuView_FilePrintScript", resourceCulture);
            }
        }
        
        public static string MainMenuView_FileSaveAsScript {
            get {
                return ResourceManager.GetString("MainMenuView_FileSaveAsScript", resourceCulture);
            }
        }
        
        public static string MainMenuView_FileSaveConfigFile {
            get {
                return ResourceManager.GetString("MainMenuView_FileSaveConfigFile", resourceCulture);
            }
        }
        
        public static string MainMenuView_FileSaveScript {
            get {
                return ResourceManager.GetString("MainMenuView_FileSaveScript", resourceCulture);
            }
        }
        
        public static string MainMenuView_MenuHelp {
            get {
                return ResourceManager.GetString("MainMenuView_MenuHelp", resourceCulture);
            }
        }
        
        public static string MainMenuView_MenuHelp_About {
            get {
                return ResourceManager.GetString("MainMenuView_MenuHelp_About", resourceCulture);
            }
        }
        
        public static string MainMenuView_MenuHelp_CheckForUpdate {
            get {
                return ResourceManager.GetString("MainMenuView_MenuHelp_CheckForUpdate", resourceCulture);
            }
        }
        
        public static string MainMenuView_MenuHelp_ScriptDoc {
            get {
                return ResourceManager.GetString("MainMenuView_MenuHelp_ScriptDoc", resourceCulture);
            }
        }
        
        public static string MainMenuView_MenuHelp_RalvenorOnWeb {
            get {
                return ResourceManager.GetString("MainMenuView_MenuHelp_RalvenorOnWeb", resourceCulture);
            }
        }
        
        public static string MainMenuView_UseR2LoadSymbolFile {
            get {
                return ResourceManager.GetString("MainMenuView_UseR2LoadSymbolFile", resourceCulture);
            }
        }
        
        public static string MainMenuView_UseR2UseSubVersion {
            get {
                return ResourceManager.GetString("MainMenuView_UseR2UseSubVersion", resourceCulture);
            }
        }
        
        public static string MainMenuView_View {
            get {
                return ResourceManager.GetString("MainMenuView_View", resourceCulture);
            }
        }
        
        public static string MainMenuView_ViewChannel {
            get {
                return ResourceManager.GetString("MainMenuView_ViewChannel", resourceCulture);
            }
        }
        
        public static string MainMenuView_ViewCommand {
            get {
                return ResourceManager.GetString("MainMenuView_ViewCommand", resourceCulture);
            }
        }
        
        public static string MainMenuView_ViewEthernet {
            get {
                return ResourceManager.GetString("MainMenuView_ViewEthernet", resourceCulture);
            }
        }
        
        public static string MainMenuView_ViewProtocol {
            get {
                return ResourceManager.GetString("MainMenuView_ViewProtocol", resourceCulture);
            }
        }
        
        public static string MainMenuView_ViewSerial {
            get {
                return ResourceManager.GetString("MainMenuView_ViewSerial", resourceCulture);
            }
        }
        
        public static string MainViewModel_ExpndD1Header {
            get {
                return ResourceManager.GetString("MainViewModel_ExpndD1Header", resourceCulture);
            }
        }
        
        public static string MainViewModel_ExpndR1W1Header {
            get {
                return ResourceManager.GetString("MainViewModel_ExpndR1W1Header", resourceCulture);
            }
        }
        
        public static string MainViewModel_ExpndR2W2E2Header {
            get {
                return ResourceManager.GetString("MainViewModel_ExpndR2W2E2Header", resourceCulture);
            }
        }
        
        public static string MainViewModel_ExpndR3W3Header {
            get {
                return ResourceManager.GetString("MainViewModel_ExpndR3W3Header", resourceCulture);
            }
        }
        
        public static string MainViewModel_ExpndR4W4Header {
            get {
                return ResourceManager.GetString("MainViewModel_ExpndR4W4Header", resourceCulture);
            }
        }
        
        public static string MainViewModel_ExpndR5W5Header {
            get {
                return ResourceManager.GetString("MainViewModel_ExpndR5W5Header", resourceCulture);
            }
        }
        
        public static string MainViewModel_ExpndR6Header {
            get {
                return ResourceManager.GetString("MainViewModel_ExpndR6Header", resourceCulture);
            }
        }
        
        public static string MainViewModel_ExpndReadoutHeader {
            get {
                return ResourceManager.GetString("MainViewModel_ExpndReadoutHeader", resourceCulture);
            }
        }
        
        public static string MefBootstrapper_LicenseNotValid {
            get {
                return ResourceManager.GetString("MefBootstrapper_LicenseNotValid", resourceCulture);
            }
        }
        
        public static string MenuMainView_Setup {
            get {
                return ResourceManager.GetString("MenuMainView_Setup", resourceCulture);
            }
        }
        
        public static string MenuMainView_SetupCommunication {
            get {
                return ResourceManager.GetString("MenuMainView_SetupCommunication", resourceCulture);
            }
        }
        
        public static string MenuMainView_SetupDataLogging {
            get {
                return ResourceManager.GetString("MenuMainView_SetupDataLogging", resourceCulture);
            }
        }
        
        public static string MenuMainView_SetupPasswords {
            get {
                return ResourceManager.GetString("MenuMainView_SetupPasswords", resourceCulture);
            }
        }
        
        public static string MenuMainView_SetupProtocol {
            get {
                return ResourceManager.GetString("MenuMainView_SetupProtocol", resourceCulture);
            }
        }
        
        public static string MenuMainView_SetupROFormat {
            get {
                return ResourceManager.GetString("MenuMainView_SetupROFormat", resourceCulture);
            }
        }
        
        public static string MenuMainView_ToolsHeader {
            get {
                return ResourceManager.GetString("MenuMainView_ToolsHeader", resourceCulture);
            }
        }
        
        public static string MenuMainView_ToolsStartScriptRecorderHeader {
            get {
                return ResourceManager.GetString("MenuMainView_ToolsStartScriptRecorderHeader", resourceCulture);
            }
        }
        
        public static string MenuMainView_ToolsStopScriptRecorderHeader {
            get {
                return ResourceManager.GetString("MenuMainView_ToolsStopScriptRecorderHeader", resourceCulture);
            }
        }
        
        public static string MenuMainViewModel_LoadConfigFileTitle {
            get {
                return ResourceManager.GetString("MenuMainViewModel_LoadConfigFileTitle", resourceCulture);
            }
        }
        
        public static string MenuMainViewModel_SaveConfigFileTitle {
            get {
                return ResourceManager.GetString("MenuMainViewModel_SaveConfigFileTitle", resourceCulture);
            }
        }
        
        public static string ScriptInputViewModel_ScriptMessage {
            get {
                return ResourceManager.GetString("ScriptInputViewModel_ScriptMessage", resourceCulture);
            }
        }
        
        public static string ScriptInputViewModel_WindowTitle {
            get {
                return ResourceManager.GetString("ScriptInputViewModel_WindowTitle", resourceCulture);
            }
        }
        
        public static string ScriptViewModel_CommandHeader {
            get {
                return ResourceManager.GetString("ScriptViewModel_CommandHeader", resourceCulture);
            }
        }
        
        public static string ScriptViewModel_SaveFileTitle {
            get {
                return ResourceManager.GetString("ScriptViewModel_SaveFileTitle", resourceCulture);
            }
        }
        
        public static string ScriptViewModel_UnsavedDataText {
            get {
                return ResourceManager.GetString("ScriptViewModel_UnsavedDataText", resourceCulture);
            }
        }
        
        public static string ShellViewModel_ConfigurationDefault {
            get {
                return ResourceManager.GetString("ShellViewModel_ConfigurationDefault", resourceCulture);
            }
        }
        
        public static string ShellViewModel_RegisteredFor {
            get {
                return ResourceManager.GetString("ShellViewModel_RegisteredFor", resourceCulture);
            }
        }
        
        public static string StatusViewModel_RecorderStateOff {
            get {
                return ResourceManager.GetString("StatusViewModel_RecorderStateOff", resourceCulture);
            }
        }
        
        public static string StatusViewModel_RecorderStateOn {
            get {
                return ResourceManager.GetString("StatusViewModel_RecorderStateOn", resourceCulture);
            }
        }
        
        public static string SymbolView_ButtonClearFilter {
            get {
                return ResourceManager.GetString("SymbolView_ButtonClearFilter", resourceCulture);
            }
        }
        
        public static string SymbolView_ButtonLoadSymbolFile {
            get {
                return ResourceManager.GetString("SymbolView_ButtonLoadSymbolFile", resourceCulture);
            }
        }
        
        public static string SymbolView_ContextMenuSelect {
            get {
                return ResourceManager.GetString("SymbolView_ContextMenuSelect", resourceCulture);
            }
        }
        
        public static string SymbolView_ContextMenuSelectAndReturn {
            get {
                return ResourceManager.GetString("SymbolView_ContextMenuSelectAndReturn", resourceCulture);
            }
        }
        
        public static string SymbolView_FilterLabel {
            get {
                return ResourceManager.GetString("SymbolView_FilterLabel", resourceCulture);
            }
        }
        
        public static string SymbolView_FilterTooltip {
            get {
                return ResourceManager.GetString("SymbolView_FilterTooltip", resourceCulture);
            }
        }
        
        public static string SymbolView_ListViewAddress {
            get {
                return ResourceManager.GetString("SymbolView_ListViewAddress", resourceCulture);
            }
        }
        
        public static string SymbolView_ListViewBackupAddress {
            get {
                return ResourceManager.GetString("SymbolView_ListViewBackupAddress", resourceCulture);
            }
        }
        
        public static string SymbolView_ListViewName {
            get {
                return ResourceManager.GetString("SymbolView_ListViewName", resourceCulture);
            }
        }
        
        public static string SymbolView_ListViewSizeDataFormat {
            get {
                return ResourceManager.GetString("SymbolView_ListViewSizeDataFormat", resourceCulture);
            }
        }
        
        public static string SymbolView_ListViewType {
            get {
                return ResourceManager.GetString("SymbolView_ListViewType", resourceCulture);
            }
        }
        
        public static string SymbolView_SybolFileLastLoaded {
            get {
                return ResourceManager.GetString("SymbolView_SybolFileLastLoaded", resourceCulture);
            }
        }
        
        public static string SymbolView_SymbolDestHeader {
            get {
                return ResourceManager.GetString("SymbolView_SymbolDestHeader", resourceCulture);
            }
        }
        
        public static string SymbolView_SymbolFileHeader {
            get {
                return ResourceManager.GetString("SymbolView_SymbolFileHeader", resourceCulture);
            }
        }
        
        public static string SymbolViewModel_LoadSymbolFileTitle {
            get {
                return ResourceManager.GetString("SymbolViewModel_LoadSymbolFileTitle", resourceCulture);
            }
        }
        
        public static string TextEditorlView_AvalonContextMenu_Cut {
            get {
                return ResourceManager.GetString("TextEditorlView_AvalonContextMenu_Cut", resourceCulture);
            }
        }
        
        public static string TextEditorView_AvalonContextMenu_Copy {
            get {
                return ResourceManager.GetString("TextEditorView_AvalonContextMenu_Copy", resourceCulture);
            }
        }
        
        public static string TextEditorView_AvalonContextMenu_Delete {
            get {
                return ResourceManager.GetString("TextEditorView_AvalonContextMenu_Delete", resourceCulture);
            }
        }
        
        public static string TextEditorView_AvalonContextMenu_Paste {
            get {
                return ResourceManager.GetString("TextEditorView_AvalonContextMenu_Paste", resourceCulture);
            }
        }
        
        public static string TextEditorView_AvalonContextMenu_Save {
            get {
                return ResourceManager.GetString("TextEditorView_AvalonContextMenu_Save", resourceCulture);
            }
        }
        
        public static string TextEditorView_AvalonContextMenu_SaveAllToFile {
            get {
                return ResourceManager.GetString("TextEditorView_AvalonContextMenu_SaveAllToFile", resourceCulture);
            }
        }
        
        public static string TextEditorView_AvalonContextMenu_SaveAs {
            get {
                return ResourceManager.GetString("TextEditorView_AvalonContextMenu_SaveAs", resourceCulture);
            }
        }
        
        public static string TextEditorView_AvalonContextMenu_SaveAsSelected {
            get {
                return ResourceManager.GetString("TextEditorView_AvalonContextMenu_SaveAsSelected", resourceCulture);
            }
        }
        
        public static string TextEditorView_AvalonContextMenu_SaveSelectedToFile {
            get {
                return ResourceManager.GetString("TextEditorView_AvalonContextMenu_SaveSelectedToFile", resourceCulture);
            }
        }
        
        public static string TextEditorView_AvalonContextMenu_Search {
            get {
                return ResourceManager.GetString("TextEditorView_AvalonContextMenu_Search", resourceCulture);
            }
        }
        
        public static string TextEditorView_AvalonContextMenu_SelectAll {
            get {
                return ResourceManager.GetString("TextEditorView_AvalonContextMenu_SelectAll", resourceCulture);
            }
        }
        
        public static string TextEditorViewModel_LoadScriptFileTitle {
            get {
                return ResourceManager.GetString("TextEditorViewModel_LoadScriptFileTitle", resourceCulture);
            }
        }
        
        public static string TextEditorViewModel_SaveAsresultFileTitle {
            get {
                return ResourceManager.GetString("TextEditorViewModel_SaveAsresultFileTitle", resourceCulture);
            }
        }
        
        public static string TextEditorViewModel_SaveAsScriptFileTitle {
            get {
                return ResourceManager.GetString("TextEditorViewModel_SaveAsScriptFileTitle", resourceCulture);
            }
        }
        
        public static string TextEditorViewModel_SaveResultFileTitle {
            get {
                return ResourceManager.GetString("TextEditorViewModel_SaveResultFileTitle", resourceCulture);
            }
        }
        
        public static string TextEditorViewModel_SaveScriptFileTitle {
            get {
                return ResourceManager.GetString("TextEditorViewModel_SaveScriptFileTitle", resourceCulture);
            }
        }
        
        public static string ToolbarView_Channel {
            get {
                return ResourceManager.GetString("ToolbarView_Channel", resourceCulture);
            }
        }
        
        public static string ToolbarView_ChannelTooltip {
            get {
                return ResourceManager.GetString("ToolbarView_ChannelTooltip", resourceCulture);
            }
        }
        
        public static string ToolbarView_CommandFWVersion {
            get {
                return ResourceManager.GetString("ToolbarView_CommandFWVersion", resourceCulture);
            }
        }
        
        public static string ToolbarView_CommandTooltipFWVersion {
            get {
                return ResourceManager.GetString("ToolbarView_CommandTooltipFWVersion", resourceCulture);
            }
        }
        
        public static string ToolbarView_EthernetAddress {
            get {
                return ResourceManager.GetString("ToolbarView_EthernetAddress", resourceCulture);
            }
        }
        
        public static string ToolbarView_EthernetPort {
            get {
                return ResourceManager.GetString("ToolbarView_EthernetPort", resourceCulture);
            }
        }
        
        public static string ToolbarView_EthernetTimeout {
            get {
                return ResourceManager.GetString("ToolbarView_EthernetTimeout", resourceCulture);
            }
        }
        
        public static string ToolbarView_EthernetTooltipAddress {
            get {
                return ResourceManager.GetString("ToolbarView_EthernetTooltipAddress", resourceCulture);
            }
        }
        
        public static string ToolbarView_EthernetTooltipPort {
            get {
                return ResourceManager.GetString("ToolbarView_EthernetTooltipPort", resourceCulture);
            }
        }
        
        public static string ToolbarView_EthernetTooltipTimeout {
            get {
                return ResourceManager.GetString("ToolbarView_EthernetTooltipTimeout", resourceCulture);
            }
        }
        
        public static string ToolbarView_ProtocolDecviceAddr {
            get {
                return ResourceManager.GetString("ToolbarView_ProtocolDecviceAddr", resourceCulture);
            }
        }
        
        public static string ToolbarView_ProtocolFirstByteTimeout {
            get {
                return ResourceManager.GetString("ToolbarView_ProtocolFirstByteTimeout", resourceCulture);
            }
        }
        
        public static string ToolbarView_ProtocolFrameSize {
            get {
                return ResourceManager.GetString("ToolbarView_ProtocolFrameSize", resourceCulture);
            }
        }
        
        public static string ToolbarView_ProtocolInterByteTimeout {
            get {
                return ResourceManager.GetString("ToolbarView_ProtocolInterByteTimeout", resourceCulture);
            }
        }
        
        public static string ToolbarView_ProtocolProtMode {
            get {
                return ResourceManager.GetString("ToolbarView_ProtocolProtMode", resourceCulture);
            }
        }
        
        public static string ToolbarView_ProtocolResponseTime {
            get {
                return ResourceManager.GetString("ToolbarView_ProtocolResponseTime", resourceCulture);
            }
        }
        
        public static string ToolbarView_ProtocolSecurityLevel {
            get {
                return ResourceManager.GetString("ToolbarView_ProtocolSecurityLevel", resourceCulture);
            }
        }
        
        public static string ToolbarView_ProtocolSecurityMode {
            get {
                return ResourceManager.GetString("ToolbarView_ProtocolSecurityMode", resourceCulture);
            }
        }
        
        public static string ToolbarView_ProtocolTooltipDecviceAddr {
            get {
                return ResourceManager.GetString("ToolbarView_ProtocolTooltipDecviceAddr", resourceCulture);
            }
        }
        
        public static string ToolbarView_ProtocolTooltipFirstByteTimeout {
            get {
                return ResourceManager.GetString("ToolbarView_ProtocolTooltipFirstByteTimeout", resourceCulture);
            }
        }
        
        public static string ToolbarView_ProtocolTooltipFrameSize {
            get {
                return ResourceManager.GetString("ToolbarView_ProtocolTooltipFrameSize", resourceCulture);
            }
        }
        
        public static string ToolbarView_ProtocolTooltipInterByteTimeout {
            get {
                return ResourceManager.GetString("ToolbarView_ProtocolTooltipInterByteTimeout", resourceCulture);
            }
        }
        
        public static string ToolbarView_ProtocolTooltipProtMode {
            get {
                return ResourceManager.GetString("ToolbarView_ProtocolTooltipProtMode", resourceCulture);
            }
        }
        
        public static string ToolbarView_ProtocolTooltipResponseTime {
            get {
                return ResourceManager.GetString("ToolbarView_ProtocolTooltipResponseTime", resourceCulture);
            }
        }
        
        public static string ToolbarView_ProtocolTooltipSecurityLevel {
            get {
                return ResourceManager.GetString("ToolbarView_ProtocolTooltipSecurityLevel", resourceCulture);
            }
        }
        
        public static string ToolbarView_ProtocolTooltipSecurityMode {
            get {
                return ResourceManager.GetString("ToolbarView_ProtocolTooltipSecurityMode", resourceCulture);
            }
        }
        
        public static string ToolbarView_ProtocolTooltipTriesMax {
            get {
                return ResourceManager.GetString("ToolbarView_ProtocolTooltipTriesMax", resourceCulture);
            }
        }
        
        public static string ToolbarView_ProtocolTriesMax {
            get {
                return ResourceManager.GetString("ToolbarView_ProtocolTriesMax", resourceCulture);
            }
        }
        
        public static string ToolbarView_SerialBaudrateSwitchTime {
            get {
                return ResourceManager.GetString("ToolbarView_SerialBaudrateSwitchTime", resourceCulture);
            }
        }
        
        public static string ToolbarView_SerialMaxBaudrate {
            get {
                return ResourceManager.GetString("ToolbarView_SerialMaxBaudrate", resourceCulture);
            }
        }
        
        public static string ToolbarView_SerialPort {
            get {
                return ResourceManager.GetString("ToolbarView_SerialPort", resourceCulture);
            }
        }
        
        public static string ToolbarView_SerialPortType {
            get {
                return ResourceManager.GetString("ToolbarView_SerialPortType", resourceCulture);
            }
        }
        
        public static string ToolbarView_SerialStartBaudrate {
            get {
                return ResourceManager.GetString("ToolbarView_SerialStartBaudrate", resourceCulture);
            }
        }
        
        public static string ToolbarView_SerialTooltipBaudrateSwitchTime {
            get {
                return ResourceManager.GetString("ToolbarView_SerialTooltipBaudrateSwitchTime", resourceCulture);
            }
        }
        
        public static string ToolbarView_SerialTooltipMaxBaudrate {
            get {
                return ResourceManager.GetString("ToolbarView_SerialTooltipMaxBaudrate", resourceCulture);
            }
        }
        
        public static string ToolbarView_SerialTooltipPort {
            get {
                return ResourceManager.GetString("ToolbarView_SerialTooltipPort", resourceCulture);
            }
        }
        
        public static string ToolbarView_SerialTooltipPortTpye {
            get {
                return ResourceManager.GetString("ToolbarView_SerialTooltipPortTpye", resourceCulture);
            }
        }
        
        public static string ToolbarView_SerialTooltipStartBaudrate {
            get {
                return ResourceManager.GetString("ToolbarView_SerialTooltipStartBaudrate", resourceCulture);
            }
        }
        
        public static string TraceView_ContextMenuClear {
            get {
                return ResourceManager.GetString("TraceView_ContextMenuClear", resourceCulture);
            }
        }
        
        public static string TraceView_ContextMenuCopy {
            get {
                return ResourceManager.GetString("TraceView_ContextMenuCopy", resourceCulture);
            }
        }
    }
}
