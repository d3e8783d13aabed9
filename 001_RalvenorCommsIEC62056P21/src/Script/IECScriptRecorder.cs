namespace Ralvenor.Comms.IEC62056P21.Script
{
    using System;
    using System.ComponentModel.Composition;
    using System.Text;

    using Ralvenor.Comms.IEC62056P21;
    using Ralvenor.Comms.IEC62056P21.Script.Interfaces;

    /// <summary>
    /// IEC scripting code recorder.
    /// </summary>
    [Export(typeof(IIECScriptRecorder))]
    public class IECScriptRecorder : IIECScriptRecorder
    {
        /// <summary>
        /// Recorder commands.
        /// </summary>
        public enum RecorderCommands
        {
            /// <summary>
            /// Formated readout.
            /// </summary>
            Readout,

            /// <summary>
            /// Unformated read.
            /// </summary>
            R1,

            /// <summary>
            /// Formated read.
            /// </summary>
            R2,

            /// <summary>
            /// Formated block read.
            /// </summary>
            R4,

            /// <summary>
            /// Formated read with password.
            /// </summary>
            R5,

            /// <summary>
            /// Formated block read with password.
            /// </summary>
            R6,

            /// <summary>
            /// Unformated write.
            /// </summary>
            W1,

            /// <summary>
            /// Formated write.
            /// </summary>
            W2,

            /// <summary>
            /// Formated block write.
            /// </summary>
            W4,

            /// <summary>
            /// Formated write with password
            /// </summary>
            W5,

            /// <summary>
            /// Formated execute with parameter.
            /// </summary>
            E2
        }

        /// <summary>
        /// Occurse if new scripting code is recorded.
        /// </summary>
        public event EventHandler<RecorderEventArgs> TextRecordedEvent;

       /// <summary>
       /// Initializes a new instance of the <see cref="IECScriptRecorder"/> class.
       /// </summary>
        public IECScriptRecorder()
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether recording is switched on/off.
        /// </summary>
        public bool IsRecording { get; set; }

        /// <summary>
        /// Raises the text recorded event.
        /// </summary>
        /// <param name="e">The recorder event argument</param>
        protected void OnTextRecorded(RecorderEventArgs e)
        {
            // With no subscriber the built text is discarded; the recorder itself keeps no copy of
            // the script.
            if (TextRecordedEvent != null)
            {
                TextRecordedEvent(this, e);
            }
        }

        /// <summary>
        /// Creates a new script header containing firmware and date.
        /// </summary>
        /// <param name="version"> Application version</param>
        /// <param name="firmware">Current firmware version.</param>
        public void CreateNew(string version, string firmware)
        {
            // Recording is off by default, so nothing is built or raised until a caller sets
            // IsRecording; the same guard opens every Record method.
            if (IsRecording == false)
            {
                return;
            }

            // The header must come first in a script, because it declares Result, which every
            // recorded block assigns.
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("// RALVENOR Engineering AG IEC-Terminal18 version {0}\n", version);
            sb.AppendFormat("// IEC Script Recorder generated code\n");
            // DateTime.Now.ToString() uses the current culture, so the date format in the header
            // depends on the machine that records.
            sb.AppendFormat("// Date: {0}\n", DateTime.Now.ToString());
            // With no firmware given, only Result is declared and no version check is emitted, so
            // the script replays against any firmware.
            if (string.IsNullOrEmpty(firmware))
            {
                sb.AppendFormat("// Firmware: {0}\n", "unknown");
                sb.AppendFormat("// Declare variables\n");
                sb.AppendFormat("VAR Result;\n");
            }
            else
            {
                // The extra newline leaves a blank line between the header comments and the
                // declarations.
                sb.AppendFormat("// Firmware: {0}\n\n", firmware);
                sb.AppendFormat("// Declare variables\n");
                // FWVersionScript and FWVersionFound exist only in this branch, so recorded blocks
                // must not refer to them.
                sb.AppendFormat("VAR FWVersionScript, FWVersionFound, Result;\n");
                sb.AppendFormat("FWVersionScript = \"{0}\";\n", firmware);
                sb.AppendFormat("FWVersionFound = \"\";\n");

                sb.AppendFormat("// Check for correct firmware version.\n");
                sb.AppendFormat("// Abort script if firmware version found is wrong.\n");
                // These three settings have no newline of their own, so they land on one script
                // line up to R2.DATA.
                sb.AppendFormat("R2.DEVADDR = \"\";");
                // The device address is empty here, so the version read does not use
                // pc.DeviceAddress.
                sb.AppendFormat("R2.CODE = \"$FF01\";");
                sb.AppendFormat("R2.DATA = \"\";\n");
                // The raw R2 result is compared as a string, so any difference in spacing or
                // formatting from the recorded firmware text also aborts.
                sb.AppendFormat("FWVersionFound = R2.RUN;");
                sb.AppendFormat("IF FWVersionFound <> FWVersionScript THEN\n");
                // The abort message names both versions so the technician sees what the script
                // expected and what it found.
                sb.AppendFormat("\tSCRIPT.ERROR = \"Srcipt was written for \" + FWVersionScript + \". Actual firmware version is: \" + FWVersionFound;\n");
                sb.AppendFormat("\tSCRIPT.ABORT;\n");
                sb.AppendFormat("END;\n\n");
            }

            // IsAppending is false so the header replaces any text held by the listener and starts
            // a new script; the Record methods below append.
            OnTextRecorded(new RecorderEventArgs { IsAppending = false, IsModified = true, RecordedText = sb.ToString() });
        }

        /// <summary>
        /// Record a formated readout.
        /// </summary>
        /// <param name="description">Some description comment.</param>
        /// <param name="pc">The protocol context.</param>
        public void RecordRO(string description, IECPTContext pc)
        {
            // Unlike the other Record methods, the readout block never emits a break, whatever
            // pc.SendBreakAtEnd says.
            if (IsRecording == false)
            {
                return;
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("\n// Readout:\n");
            sb.AppendFormat("READOUT.DEVADDR = \"{0}\";\n", pc.DeviceAddress);
            sb.AppendFormat("Result = READOUT.RUN;\n");
            // Read results are only shown to the user and never checked, so a failed read does not
            // stop the replay.
            sb.AppendFormat("MSG.TEXT = \"Readout returns: \" + Result; MSG.RUN;\n");
            OnTextRecorded(new RecorderEventArgs { IsAppending = true, IsModified = true, RecordedText = sb.ToString() });
        }

        /// <summary>
        /// Records an unformated read.
        /// </summary>
        /// <param name="description">Some description comment.</param>
        /// <param name="pc">The protocol context.</param>
        /// <param name="address">The specified address to read.</param>
        /// <param name="count">The number of characters to read.</param>
        public void RecordR1(string description, IECPTContext pc, string address, int count)
        {
            // The description is not written into this block; the comment line carries the address
            // and count instead.
            if (IsRecording == false)
            {
                return;
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("\n// Unformated read R1: address={0} count={1}\n", address, count);
            sb.AppendFormat("R1.DEVADDR = \"{0}\";\n", pc.DeviceAddress);
            sb.AppendFormat("R1.ADDR = \"{0}\";\n", address);
            // Count is written without quotes, so it becomes a number in the script, while the
            // address stays a string.
            sb.AppendFormat("R1.COUNT = {0};\n", count);
            sb.AppendFormat("Result = R1.RUN;\n");
            sb.AppendFormat("MSG.TEXT = \"R1 returns: \" + Result; MSG.RUN;\n");
            // The optional break follows the message, so it runs after the result has been shown.
            if (pc.SendBreakAtEnd)
            {
                sb.AppendFormat("BREAK.RUN;\n");
            }

            OnTextRecorded(new RecorderEventArgs { IsAppending = true, IsModified = true, RecordedText = sb.ToString() });
        }

        /// <summary>
        /// Records a formated read.
        /// </summary>
        /// <param name="description">Some description comment.</param>
        /// <param name="pc">The protocol context.</param>
        /// <param name="address">The specified address to read</param>
        /// <param name="data">The number of data bytes, in OBIS code format, to read</param>
        public void RecordR2(string description, IECPTContext pc, string address, string data)
        {
            if (IsRecording == false)
            {
                return;
            }

            StringBuilder sb = new StringBuilder();
            // The description is written verbatim into a script comment; a line break inside it
            // would end the comment early.
            sb.AppendFormat("\n// Formated read R2: {0}\n", description);
            sb.AppendFormat("R2.DEVADDR = \"{0}\";\n", pc.DeviceAddress);
            sb.AppendFormat("R2.CODE = \"{0}\";\n", address);
            sb.AppendFormat("R2.DATA = \"{0}\";\n", data);
            sb.AppendFormat("Result = R2.RUN;\n");
            sb.AppendFormat("MSG.TEXT = \"R2 returns: \" + Result; MSG.RUN;\n");
            if (pc.SendBreakAtEnd)
            {
                sb.AppendFormat("BREAK.RUN;\n");
            }

            OnTextRecorded(new RecorderEventArgs { IsAppending = true, IsModified = true, RecordedText = sb.ToString() });
        }

        /// <summary>
        /// Records a formated block read.
        /// </summary>
        /// <param name="description">Some description comment.</param>
        /// <param name="pc">The protocol context.</param>
        /// <param name="address">The specified address to read</param>
        /// <param name="data">The number of data bytes, in OBIS code format, to read</param>
        public void RecordR4(string description, IECPTContext pc, string address, string data)
        {
            if (IsRecording == false)
            {
                return;
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("\n// Formated block read R4: {0}\n", description);
            sb.AppendFormat("R4.DEVADDR = \"{0}\";\n", pc.DeviceAddress);
            sb.AppendFormat("R4.CODE = \"{0}\";\n", address);
            sb.AppendFormat("R4.DATA = \"{0}\";\n", data);
            sb.AppendFormat("Result = R4.RUN;\n");
            sb.AppendFormat("MSG.TEXT = \"R4 returns: \" + Result; MSG.RUN;\n");
            if (pc.SendBreakAtEnd)
            {
                sb.AppendFormat("BREAK.RUN;\n");
            }

            OnTextRecorded(new RecorderEventArgs { IsAppending = true, IsModified = true, RecordedText = sb.ToString() });
        }

        /// <summary>
        /// Records a formated read with password.
        /// </summary>
        /// <param name="description">Some description comment.</param>
        /// <param name="pc">The protocol context.</param>
        /// <param name="address">The specified address to read</param>
        /// <param name="data">The number of data bytes, in OBIS code format, to read</param>
        /// <param name="tag">The tag to write. (optional)</param>
        public void RecordR5(string description, IECPTContext pc, string address, string data, string tag)
        {
            if (IsRecording == false)
            {
                return;
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("\n// Formated read R5: {0}\n", description);
            sb.AppendFormat("R5.DEVADDR = \"{0}\";\n", pc.DeviceAddress);
            sb.AppendFormat("R5.CODE = \"{0}\";\n", address);
            sb.AppendFormat("R5.DATA = \"{0}\";\n", data);
            // The tag is written even when empty, giving R5.TAGS = "" in the script.
            sb.AppendFormat("R5.TAGS = \"{0}\";\n", tag);
            // Both password values from the protocol context are written into the script text as
            // they stand, so anyone who reads the script sees them.
            sb.AppendFormat("R5.PASSWORDW5 = \"{0}\";\n", pc.Password.PasswordW5);
            sb.AppendFormat("R5.PASSWORDW5V = \"{0}\";\n", pc.Password.PasswordW5V);
            sb.AppendFormat("Result = R5.RUN;\n");
            sb.AppendFormat("MSG.TEXT = \"R5 returns: \" + Result; MSG.RUN;\n");
            if (pc.SendBreakAtEnd)
            {
                sb.AppendFormat("BREAK.RUN;\n");
            }

            OnTextRecorded(new RecorderEventArgs { IsAppending = true, IsModified = true, RecordedText = sb.ToString() });
        }

        /// <summary>
        /// Records a formated block read with password.
        /// </summary>
        /// <param name="description">Some description comment.</param>
        /// <param name="pc">The protocol context.</param>
        /// <param name="address">The specified address to read</param>
        /// <param name="data">The number of data bytes, in OBIS code format, to read</param>
        /// <param name="tag">The tag to write. (optional)</param>
        public void RecordR6(string description, IECPTContext pc, string address, string data, string tag)
        {
            if (IsRecording == false)
            {
                return;
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("\n// Formated read R6: {0}\n", description);
            sb.AppendFormat("R6.DEVADDR = \"{0}\";\n", pc.DeviceAddress);
            sb.AppendFormat("R6.CODE = \"{0}\";\n", address);
            sb.AppendFormat("R6.DATA = \"{0}\";\n", data);
            // The tag is written even when empty, giving R6.TAGS = "" in the script.
            sb.AppendFormat("R6.TAGS = \"{0}\";\n", tag);
            // Both password values from the protocol context are written into the script text as
            // they stand, so anyone who reads the script sees them.
            sb.AppendFormat("R6.PASSWORDW5 = \"{0}\";\n", pc.Password.PasswordW5);
            sb.AppendFormat("R6.PASSWORDW5V = \"{0}\";\n", pc.Password.PasswordW5V);
            sb.AppendFormat("Result = R6.RUN;\n");
            sb.AppendFormat("MSG.TEXT = \"R6 returns: \" + Result; MSG.RUN;\n");
            if (pc.SendBreakAtEnd)
            {
                sb.AppendFormat("BREAK.RUN;\n");
            }

            OnTextRecorded(new RecorderEventArgs { IsAppending = true, IsModified = true, RecordedText = sb.ToString() });
        }

        /// <summary>
        /// Records an unformated write.
        /// </summary>
        /// <param name="description">Some description comment.</param>
        /// <param name="pc">The protocol context.</param>
        /// <param name="address">The specified address to write</param>
        /// <param name="data">The number of data bytes, to written.</param>
        public void RecordW1(string description, IECPTContext pc, string address, string data)
        {
            if (IsRecording == false)
            {
                return;
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("\n// Unformated write W1: address={0}\n", address);
            sb.AppendFormat("W1.DEVADDR = \"{0}\";\n", pc.DeviceAddress);
            sb.AppendFormat("W1.ADDR = \"{0}\";\n", address);
            sb.AppendFormat("W1.DATA = \"{0}\";\n", data);
            sb.AppendFormat("Result = W1.RUN;\n");
            // Writes count as successful only when Result is exactly the string "True"; any other
            // value, including an empty one, fails.
            sb.AppendFormat("IF Result <> \"True\" THEN\n");
            // On failure a break is sent before the abort, so the device does not stay in the
            // session the script opened.
            sb.AppendFormat("\tBREAK.RUN;\n");
            sb.AppendFormat("\tSCRIPT.ERROR = \"Command W1 returns: \" + Result;\n");
            sb.AppendFormat("\tSCRIPT.ABORT;\n");
            sb.AppendFormat("END;\n\n");
            // This break comes after the check, so it is only reached when the write succeeded; a
            // failed write has already sent its own break and aborted.
            if (pc.SendBreakAtEnd)
            {
                sb.AppendFormat("BREAK.RUN;\n");
            }

            OnTextRecorded(new RecorderEventArgs { IsAppending = true, IsModified = true, RecordedText = sb.ToString() });
        }

        /// <summary>
        /// Records a formated write.
        /// </summary>
        /// <param name="description">Some description comment.</param>
        /// <param name="pc">The protocol context.</param>
        /// <param name="address">The specified address to write</param>
        /// <param name="data">The number of data bytes, to written.</param>
        public void RecordW2(string description, IECPTContext pc, string address, string data)
        {
            if (IsRecording == false)
            {
                return;
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("\n// Formated write W2: {0}\n", description);
            sb.AppendFormat("W2.DEVADDR = \"{0}\";\n", pc.DeviceAddress);
            sb.AppendFormat("W2.CODE = \"{0}\";\n", address);
            // The hint is only emitted for these two codes, and only as a script comment; the data
            // value written below is unchanged.
            if (address == "C001" || address == "C003")
            {
                sb.AppendFormat("// Set W2.DATA to \"\" to write the systems time and date\n", description);
            }

            sb.AppendFormat("W2.DATA = \"{0}\";\n", data);
            sb.AppendFormat("Result = W2.RUN;\n");
            // The same success rule as W1: anything but "True" breaks and aborts.
            sb.AppendFormat("IF Result <> \"True\" THEN\n");
            sb.AppendFormat("\tBREAK.RUN;\n");
            sb.AppendFormat("\tSCRIPT.ERROR = \"Command W2 returns: \" + Result;\n");
            sb.AppendFormat("\tSCRIPT.ABORT;\n");
            sb.AppendFormat("END;\n\n");
            // Reached only when the write succeeded; the failure path sends its own break before
            // aborting.
            if (pc.SendBreakAtEnd)
            {
                sb.AppendFormat("BREAK.RUN;\n");
            }

            OnTextRecorded(new RecorderEventArgs { IsAppending = true, IsModified = true, RecordedText = sb.ToString() });
        }

        /// <summary>
        /// Records a formated block write.
        /// </summary>
        /// <param name="description">Some description comment.</param>
        /// <param name="pc">The protocol context.</param>
        /// <param name="address">The specified address to write</param>
        /// <param name="data">The number of data bytes, to written.</param>
        public void RecordW4(string description, IECPTContext pc, string address, string data)
        {
            if (IsRecording == false)
            {
                return;
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("\n// Formated block write W4: {0}\n", description);
            sb.AppendFormat("W4.DEVADDR = \"{0}\";\n", pc.DeviceAddress);
            sb.AppendFormat("W4.CODE = \"{0}\";\n", address);
            sb.AppendFormat("W4.DATA = \"{0}\";\n", data);
            sb.AppendFormat("Result = W4.RUN;\n");
            // The same success rule as W1: anything but "True" breaks and aborts.
            sb.AppendFormat("IF Result <> \"True\" THEN\n");
            sb.AppendFormat("\tBREAK.RUN;\n");
            sb.AppendFormat("\tSCRIPT.ERROR = \"Command W4 returns: \" + Result;\n");
            sb.AppendFormat("\tSCRIPT.ABORT;\n");
            sb.AppendFormat("END;\n\n");
            // Reached only when the block write succeeded.
            if (pc.SendBreakAtEnd)
            {
                sb.AppendFormat("BREAK.RUN;\n");
            }

            OnTextRecorded(new RecorderEventArgs { IsAppending = true, IsModified = true, RecordedText = sb.ToString() });
        }

        /// <summary>
        /// Records a formated write with password.
        /// </summary>
        /// <param name="description">Some description comment.</param>
        /// <param name="pc">The protocol context.</param>
        /// <param name="address">The specified address to write</param>
        /// <param name="data">The number of data bytes, to written.</param>
        /// <param name="tag">The tag to write. (optional)</param>
        public void RecordW5(string description, IECPTContext pc, string address, string data, string tag)
        {
            if (IsRecording == false)
            {
                return;
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("\n// Formated write W5: {0}\n", description);
            sb.AppendFormat("W5.DEVADDR = \"{0}\";\n", pc.DeviceAddress);
            sb.AppendFormat("W5.CODE = \"{0}\";\n", address);
            // The hint is only emitted for these two codes; the data value written below is
            // unchanged.
            if (address == "0.9.1" || address == "0.9.2")
            {
                sb.AppendFormat("// Set W5.DATA to \"\" to write the systems time and date\n", description);
            }

            sb.AppendFormat("W5.DATA = \"{0}\";\n", data);
            // Both password values from the protocol context are written into the script text as
            // they stand, so anyone who reads the script sees them.
            sb.AppendFormat("W5.PASSWORDW5 = \"{0}\";\n", pc.Password.PasswordW5);
            sb.AppendFormat("W5.PASSWORDW5V = \"{0}\";\n", pc.Password.PasswordW5V);
            sb.AppendFormat("Result = W5.RUN;\n");
            // The same success rule as W1: anything but "True" breaks and aborts.
            sb.AppendFormat("IF Result <> \"True\" THEN\n");
            sb.AppendFormat("\tBREAK.RUN;\n");
            sb.AppendFormat("\tSCRIPT.ERROR = \"Command W5 returns: \" + Result;\n");
            sb.AppendFormat("\tSCRIPT.ABORT;\n");
            sb.AppendFormat("END;\n\n");
            // Reached only when the write succeeded.
            if (pc.SendBreakAtEnd)
            {
                sb.AppendFormat("BREAK.RUN;\n");
            }

            OnTextRecorded(new RecorderEventArgs { IsAppending = true, IsModified = true, RecordedText = sb.ToString() });
        }

        /// <summary>
        /// Records a formated execute with parameter.
        /// </summary>
        /// <param name="description">Some description comment.</param>
        /// <param name="pc">The protocol context.</param>
        /// <param name="address">The specified address to execute</param>
        /// <param name="data">The number of data bytes, to execute.</param>
        public void RecordE2(string description, IECPTContext pc, string address, string data)
        {
            if (IsRecording == false)
            {
                return;
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("\n// Formated execute E2: {0}\n", description);
            sb.AppendFormat("E2.DEVADDR = \"{0}\";\n", pc.DeviceAddress);
            sb.AppendFormat("E2.CODE = \"{0}\";\n", address);
            sb.AppendFormat("E2.DATA = \"{0}\";\n", data);
            sb.AppendFormat("Result = E2.RUN;\n");
            // Executes are checked like writes, so a result other than "True" breaks and aborts
            // the script.
            sb.AppendFormat("IF Result <> \"True\" THEN\n");
            sb.AppendFormat("\tBREAK.RUN;\n");
            sb.AppendFormat("\tSCRIPT.ERROR = \"Command E2 returns: \" + Result;\n");
            sb.AppendFormat("\tSCRIPT.ABORT;\n");
            sb.AppendFormat("END;\n\n");
            // Reached only when the execute succeeded.
            if (pc.SendBreakAtEnd)
            {
                sb.AppendFormat("BREAK.RUN;\n");
            }

            OnTextRecorded(new RecorderEventArgs { IsAppending = true, IsModified = true, RecordedText = sb.ToString() });
        }
    }
}
