namespace Ralvenor.Comms.IEC62056P21.App
{
    #region Using

    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using Ralvenor.Comms.IEC62056P21.App.Interfaces;
    using Ralvenor.Comms.IEC62056P21.Interfaces;
    using Ralvenor.Comms.IEC62056P21.Models;
    using Ralvenor.Comms.IEC62056P21.Properties;
    using Ralvenor.Comms.IEC62056P21.Protocol;
    using Ralvenor.Comms.IEC62056P21.Protocol.Interfaces;
    using Ralvenor.Comms.IEC62056P21.Protocol.Msg;
    using Ralvenor.Comms.IEC62056P21.Protocol.Phys;

    #endregion // Using

    /// <summary>
    /// The IEC 62056-21 application layer (protocol mode C for programming mode): each call becomes
    /// the protocol's messages, sent over the physical IO, and the meter's answer is returned. The
    /// one shared instance keeps the link and the programming mode session between calls, so a
    /// command signs on by itself only when the session is not open yet.
    /// </summary>
    [Export(typeof(IIECApp))]
    public class IECApp : IIECApp, IProgressLevel
    {
        #region Constructors

        public IECApp()
        {
            // The threshold for this layer's own trace messages, as in IECClient.
            this.ProgressDoLevel = 2;
        }

        #endregion // Constructors

        #region Fields

        private static string InstanceName = "IECApp";

        /// <summary>
        /// Brackets in a code or data mark an operand list or formatted data, which no data set can
        /// hold.
        /// </summary>
        private static readonly char[] Brackets = new char[] { (char)Characters.PARO, (char)Characters.PARC };

        /// <summary>
        /// A value typed by the user may hold brackets (see Brackets), but not the end character.
        /// </summary>
        private static readonly char[] ValueExcludeChars = new char[] { (char)Characters.EndCh };

        /// <summary>
        /// Re-entrant, so the AfterProgrammingModeSetEvent handlers can call commands of this class.
        /// </summary>
        private readonly object _Lock = new object();

        private IIECPhysicalIO _PhysicalIO;
        // Set when the transport was made here from the IO context; then a new channel or port
        // replaces it.
        private bool _IsOwnPhysicalIO;
        private ComChannels _IOChannel;
        private string _IOPort;
        private int _ReactionTimeMS;

        private bool _IsProgrammingMode;
        private string _SessionDeviceAddress;
        private string _FullIdentifier = string.Empty;

        #endregion // Fields

        #region Level

        public int ProgressLevel { get; set; }

        public int ProgressDoLevel { get; set; }

        #endregion // Level

        #region Events

        public event EventHandler<IECAppContext> BevoreProgrammingModeSetEvent;

        public event EventHandler<IECAppProgModeEventArgs> AfterProgrammingModeSetEvent;

        #endregion // Events

        #region Property

        /// <summary>
        /// When not set, the transport is made from the IO context of the first call (see
        /// SetupPhysicalIO). Setting another transport ends the session kept with the old one.
        /// </summary>
        public IIECPhysicalIO PhysicalIO
        {
            get { return this._PhysicalIO; }
            set
            {
                lock (this._Lock)
                {
                    if (value != this._PhysicalIO)
                    {
                        this._PhysicalIO = value;
                        this._IsOwnPhysicalIO = false;
                        this._IsProgrammingMode = false;
                    }
                }
            }
        }

        public bool IsProgrammingMode => this._IsProgrammingMode;

        public string FullIdentifier => this._FullIdentifier;

        #endregion // Property

        #region Commands

        /// <summary>
        /// Signs on with the mode control character Y of the context and reads the readout. An open
        /// programming mode session is ended with a break first.
        /// </summary>
        public RDataMessage Readout(IECAppContext iecContext, IProgress<PgData> progress)
        {
            return this.Run(iecContext, progress, () =>
            {
                IECPTContext pt = iecContext.PTContext;

                if (this._IsProgrammingMode)
                    this.SendBreak(progress);

                this.SignOn(pt, pt.ModeControlCharY, progress);

                this.WaitFirstByte(pt);
                RDataMessage readout = new RDataMessage(progress);
                ProtocolError err = readout.Decode(new DecodeContext(this._PhysicalIO));
                if (!err.Success)
                    throw new IECProtocolException(err);

                return readout;
            });
        }

        public ADataMessage ProgrammingMode(IECAppContext iecContext, IProgress<PgData> progress)
        {
            return this.Run(iecContext, progress, () => this.EnsureProgrammingMode(iecContext, progress));
        }

        /// <summary>
        /// Reads count bytes from the hex address in frames of at most FrameSize bytes, one answer a
        /// frame: "address(count)" with the count in hex. Reading stops at the first answer that
        /// holds no data.
        /// </summary>
        public ADataMessage[] R1(IECAppContext iecContext, string address, int count, IProgress<PgData> progress)
        {
            int frameSize = iecContext.PTContext.FrameSize > 0 ? iecContext.PTContext.FrameSize : count;
            List<byte[]> frames = new List<byte[]>();

            for (int done = 0; done < count; done += frameSize)
            {
                // Example: address "0100", FrameSize 16 and count 20 give 0100(10) and 0110(04).
                string chunkAddress = done == 0 ? address
                    : (long.Parse(address, NumberStyles.HexNumber, CultureInfo.InvariantCulture) + done).ToString("X" + address.Length.ToString());
                frames.Add(this.EncodeCommand('R', '1', chunkAddress, IECApp.ToHexCount(Math.Min(frameSize, count - done)), null, true, progress));
            }

            return this.Run(iecContext, progress, () =>
            {
                ADataMessage answer = this.EnsureProgrammingMode(iecContext, progress);
                if (!this._IsProgrammingMode)
                    return new ADataMessage[] { answer };

                List<ADataMessage> answers = new List<ADataMessage>();
                foreach (byte[] frame in frames)
                {
                    answer = this.Exchange(iecContext.PTContext, frame, progress);
                    answers.Add(answer);
                    if (answer.Answer != ADataMessage.AnswerTypes.Acknowledge || answer.GetFirstDatasetOrNull() == null)
                        break;
                }

                return answers.ToArray();
            });
        }

        public ADataMessage R2(IECAppContext iecContext, string code, string data, IProgress<PgData> progress)
        {
            return this.Command(iecContext, this.EncodeCommand('R', '2', code, data, null, true, progress), false, progress);
        }

        /// <summary>
        /// Format reading: the answer may come in partial blocks, which are joined.
        /// </summary>
        public ADataMessage R4(IECAppContext iecContext, string code, string data, IProgress<PgData> progress)
        {
            return this.Command(iecContext, this.EncodeCommand('R', '4', code, data, null, true, progress), false, progress);
        }

        /// <summary>
        /// Direct readout of one operand "code()" or of an operand list; the data is not sent.
        /// </summary>
        public ADataMessage R5(IECAppContext iecContext, string code, string data, string tag, IProgress<PgData> progress)
        {
            return this.Command(iecContext, this.EncodeCommand('R', '5', code, string.Empty, tag, true, progress), true, progress);
        }

        /// <summary>
        /// Direct block reading "code(data)": the answer may come in partial blocks, which are
        /// joined.
        /// </summary>
        public ADataMessage R6(IECAppContext iecContext, string code, string data, string tag, IProgress<PgData> progress)
        {
            return this.Command(iecContext, this.EncodeCommand('R', '6', code, data, tag, true, progress), true, progress);
        }

        /// <summary>
        /// Writes the hex data (two characters a byte) to the hex address: "address(data)".
        /// </summary>
        public ADataMessage W1(IECAppContext iecContext, string address, string data, IProgress<PgData> progress)
        {
            return this.Command(iecContext, this.EncodeCommand('W', '1', address, data, null, true, progress), false, progress);
        }

        public ADataMessage W2(IECAppContext iecContext, string code, string data, IProgress<PgData> progress)
        {
            return this.Command(iecContext, this.EncodeCommand('W', '2', code, data, null, true, progress), false, progress);
        }

        public ADataMessage E2(IECAppContext iecContext, string code, string data, IProgress<PgData> progress)
        {
            return this.Command(iecContext, this.EncodeCommand('E', '2', code, data, null, true, progress), false, progress);
        }

        /// <summary>
        /// Format oriented writing in blocks of ProtBlockSize data characters: every block but the
        /// last ends with EOT, and each one must be acknowledged. Returns the first answer that is
        /// no plain acknowledge, else the last one.
        /// </summary>
        public ADataMessage W4(IECAppContext iecContext, string code, string data, IProgress<PgData> progress)
        {
            data = data ?? string.Empty;
            int blockSize = iecContext.PTContext.ProtBlockSize > 0 ? iecContext.PTContext.ProtBlockSize : Math.Max(1, data.Length);
            List<byte[]> frames = new List<byte[]>();

            // Example: data "ABCDEFGHIJ" and ProtBlockSize 4 give code(ABCD) EOT, code(EFGH) EOT and
            // code(IJ) ETX.
            for (int done = 0; done == 0 || done < data.Length; done += blockSize)
                frames.Add(this.EncodeCommand('W', '4', code, data.Substring(done, Math.Min(blockSize, data.Length - done)), null,
                    done + blockSize >= data.Length, progress));

            return this.Run(iecContext, progress, () =>
            {
                ADataMessage answer = this.EnsureProgrammingMode(iecContext, progress);
                if (!this._IsProgrammingMode)
                    return answer;

                foreach (byte[] frame in frames)
                {
                    answer = this.Exchange(iecContext.PTContext, frame, progress);
                    if (answer.Answer != ADataMessage.AnswerTypes.Acknowledge || answer.GetFirstDatasetOrNull() != null)
                        break;
                }

                return answer;
            });
        }

        /// <summary>
        /// Direct writing "code(data)" or of an operand list, after the W5 password when the
        /// context asks for it.
        /// </summary>
        public ADataMessage W5(IECAppContext iecContext, string code, string data, string tag, IProgress<PgData> progress)
        {
            return this.Command(iecContext, this.EncodeCommand('W', '5', code, data, tag, true, progress), true, progress);
        }

        #endregion // Commands

        #region General

        /// <summary>
        /// Sends the break B0 when the link is open, even outside programming mode; the meter does
        /// not answer it. Nothing is sent when there is no open link.
        /// </summary>
        public void Break(IProgress<PgData> progress)
        {
            lock (this._Lock)
            {
                try
                {
                    if (this._PhysicalIO != null && this._PhysicalIO.IOContext != null && this._PhysicalIO.IsOpen)
                    {
                        this._PhysicalIO.Setup(this._PhysicalIO.IOContext, progress);
                        this.SendBreak(progress);
                    }

                    this._IsProgrammingMode = false;
                }
                catch (IOException ex)
                {
                    this._IsProgrammingMode = false;
                    throw new IECIOException(ex.Message, ex);
                }
            }
        }

        public Task BreakAsync(IProgress<PgData> progress)
        {
            // The synchronous transmit is used: EthernetIO's TransmitAsync would add parity bits.
            return Task.Run(() => this.Break(progress));
        }

        /// <summary>
        /// Normal sign-off: a break when programming mode is open, then the link is closed.
        /// </summary>
        public void CloseCommunication()
        {
            lock (this._Lock)
            {
                try
                {
                    if (this._PhysicalIO != null && this._PhysicalIO.IOContext != null)
                    {
                        if (this._IsProgrammingMode && this._PhysicalIO.IsOpen)
                            this.SendBreak(null);

                        this._PhysicalIO.CloseCommunication();
                    }

                    this._IsProgrammingMode = false;
                }
                catch (IOException ex)
                {
                    this._IsProgrammingMode = false;
                    throw new IECIOException(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Closes the link after a failure, without a break. It never throws, so it can be called
        /// from any catch block; the next command opens the link again.
        /// </summary>
        public void ErrorCloseCommunication()
        {
            lock (this._Lock)
            {
                this._IsProgrammingMode = false;

                try
                {
                    if (this._PhysicalIO != null && this._PhysicalIO.IOContext != null)
                        this._PhysicalIO.CloseCommunication();
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion // General

        #region Check

        /// <summary>
        /// Returns an empty string for an acceptable address, else the message for the user: only
        /// printable characters without '/', '!', '(' and ')'.
        /// </summary>
        public string CheckAddress(string value)
        {
            return IECApp.Check(value, Utilities.DataSetAddressExcludeChars, Resources.IECApp_AddressCheckInvalidChar);
        }

        /// <summary>
        /// Returns an empty string for an acceptable value, else the message for the user: printable
        /// characters without '!'; brackets are kept for formatted data and operand lists.
        /// </summary>
        public string CheckValue(string value)
        {
            return IECApp.Check(value, IECApp.ValueExcludeChars, Resources.IECApp_ValueCheckInvalidChar);
        }

        /// <summary>
        /// Returns an empty string for an acceptable tag, else the message for the user: printable
        /// characters without '/' and '!'.
        /// </summary>
        public string CheckTag(string value)
        {
            return IECApp.Check(value, Utilities.DataSetTagExcludeChars, Resources.IECApp_TagCheckInvalidChar);
        }

        private static string Check(string value, char[] excludeChars, string message)
        {
            if (string.IsNullOrEmpty(value) || value.All(c => Characters.IsPrintableWithExclude(c, excludeChars)))
                return string.Empty;

            return string.Format(message, Characters.PrintableCharsWithExclude(excludeChars));
        }

        #endregion // Check

        #region Session

        /// <summary>
        /// Runs one call under the lock, after the transport is set up. A failure inside leaves the
        /// session unknown, so programming mode counts as closed; a read that timed out or a broken
        /// link is thrown as IECIOException.
        /// </summary>
        private T Run<T>(IECAppContext iecContext, IProgress<PgData> progress, Func<T> job)
        {
            lock (this._Lock)
            {
                try
                {
                    this.SetupPhysicalIO(iecContext, progress);

                    return job();
                }
                catch (IOException ex)
                {
                    this._IsProgrammingMode = false;
                    throw new IECIOException(ex.Message, ex);
                }
                catch (Exception)
                {
                    this._IsProgrammingMode = false;
                    throw;
                }
            }
        }

        /// <summary>
        /// A single command frame in programming mode, signing on first when needed. With
        /// usePasswordW5 (R5, R6, W5) the W5 password is sent with P1 first when the context asks
        /// for it; when the meter refuses it, that answer is returned.
        /// </summary>
        private ADataMessage Command(IECAppContext iecContext, byte[] frame, bool usePasswordW5, IProgress<PgData> progress)
        {
            return this.Run(iecContext, progress, () =>
            {
                ADataMessage answer = this.EnsureProgrammingMode(iecContext, progress);
                if (!this._IsProgrammingMode)
                    return answer;

                if (usePasswordW5 && iecContext.PTContext.UsePasswordW5)
                {
                    answer = this.Exchange(iecContext.PTContext, this.EncodePassword(iecContext.PTContext, Passwords.PW5, progress), progress);
                    if (answer.Answer != ADataMessage.AnswerTypes.Acknowledge)
                        return answer;
                }

                return this.Exchange(iecContext.PTContext, frame, progress);
            });
        }

        /// <summary>
        /// Opens programming mode unless it is open for the same device address: the event before,
        /// the sign-on with Y = '1', the meter's P0, the P1 password where the access level asks for
        /// one, and the event after a success. The answer is the password's answer, or the P0
        /// operand as first value when no password was sent; a session that is already open gives
        /// an empty acknowledge.
        /// </summary>
        private ADataMessage EnsureProgrammingMode(IECAppContext iecContext, IProgress<PgData> progress)
        {
            if (this._IsProgrammingMode && this._SessionDeviceAddress == (iecContext.PTContext.DeviceAddress ?? string.Empty))
                return new ADataMessage(progress);

            if (this._IsProgrammingMode)
                this.SendBreak(progress);

            this.BevoreProgrammingModeSetEvent?.Invoke(this, iecContext);

            // Read after the event, whose handlers may change the context.
            IECPTContext pt = iecContext.PTContext;
            if (pt.AccessLevel != AccessLevels.Level_1_NoPW && pt.AccessLevel != AccessLevels.Level_2_PW && pt.AccessLevel != AccessLevels.Level_4_Physical)
                throw new NotSupportedException(string.Format("Access level {0} is not supported", pt.AccessLevel));

            if (this.SignOn(pt, Characters.MODE_CTRL_PROGMODE, progress) != ProtocolModes.ModeC)
                throw new IECException(string.Format("Programming mode needs protocol mode C, the meter {0} answered in another mode", this._FullIdentifier));

            this.WaitFirstByte(pt);
            PCmdMessage p0 = new PCmdMessage(progress);
            ProtocolError err = p0.Decode(new DecodeContext(this._PhysicalIO));
            if (!err.Success)
                throw new IECProtocolException(err);

            ADataMessage answer = new ADataMessage(new DataBlock(new DataLine[] { new DataLine(new DataSet[] { p0.DataMessage.DtaSet }, progress) }, false, progress), progress);
            if (pt.AccessLevel == AccessLevels.Level_2_PW)
                answer = this.Exchange(pt, this.EncodePassword(pt, Passwords.PW1, progress), progress);

            if (answer.Answer != ADataMessage.AnswerTypes.Acknowledge)
            {
                // A meter that did not end the session itself is sent back to its idle state.
                if (answer.Answer != ADataMessage.AnswerTypes.Terminated)
                    this.SendBreak(progress);

                this.PostPg(progress, "Programming mode refused: " + answer.Answer.ToString());
                return answer;
            }

            this._IsProgrammingMode = true;
            this._SessionDeviceAddress = pt.DeviceAddress ?? string.Empty;
            this.PostPg(progress, "Programming mode " + this._FullIdentifier);

            // Raised only on success: the handlers send commands, which would sign on again.
            if (this.AfterProgrammingModeSetEvent != null)
            {
                this.AfterProgrammingModeSetEvent(this, new IECAppProgModeEventArgs() { AppContext = iecContext, Progress = progress });
                // The handlers' commands set the transport up with their own progress.
                this.SetupPhysicalIO(iecContext, progress);
            }

            return answer;
        }

        /// <summary>
        /// Request and identification (repeated up to ComTriesMax times when no identification comes),
        /// then in mode C the acknowledgement with V = '0', the meter's baud rate up to
        /// ComMaxBaudrate and the given Y, and the switch to that baud rate; in mode B only the
        /// switch. Returns the protocol mode.
        /// </summary>
        private ProtocolModes SignOn(IECPTContext pt, char y, IProgress<PgData> progress)
        {
            this.PostPg(progress, "Sign on " + pt.DeviceAddress);
            this._PhysicalIO.SetParameter("Baudrate", pt.ComStartBaudrate.ToString(CultureInfo.InvariantCulture));

            byte[] request = new Request(pt.DeviceAddress, progress).Encode();
            Identification identification = this.Transfer(pt, request, () => new Identification(pt.ProtocolMode, progress));
            this._FullIdentifier = identification.FullIdentifier;

            if (identification.ProtocolMode == ProtocolModes.ModeC)
            {
                char z = identification.Z;
                ComBaudrate max = IEC.BaudrateListMax.FirstOrDefault(b => b.Baudrate == pt.ComMaxBaudrate);
                if (max != null && max.ModeC < z)
                    z = max.ModeC;

                this._PhysicalIO.Transmit(new Acknowledgement(ProtocolModes.ModeC, '0', z, y, progress).Encode());
                this.SwitchBaudrate(pt, IEC.BaudrateListMax.FirstOrDefault(b => b.ModeC == z));
            }
            else if (identification.ProtocolMode == ProtocolModes.ModeB)
            {
                this.SwitchBaudrate(pt, IEC.BaudrateListMax.FirstOrDefault(b => b.ModeB == identification.Z));
            }

            return identification.ProtocolMode;
        }

        /// <summary>
        /// Waits until the sign-on frame has left the line plus ComBdSwitchOffset, then switches
        /// the transport to the new baud rate.
        /// </summary>
        private void SwitchBaudrate(IECPTContext pt, ComBaudrate baudrate)
        {
            if (baudrate == null || baudrate.Baudrate == pt.ComStartBaudrate)
                return;

            this._PhysicalIO.Wait((int)Math.Ceiling(this._PhysicalIO.CalculateTransmitTime(pt.ComStartBaudrate, 6)) + pt.ComBdSwitchOffset);
            this._PhysicalIO.SetParameter("Baudrate", baudrate.Baudrate.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Sends a programming mode frame and returns the meter's answer. Partial blocks (ending
        /// with EOT) are each acknowledged with ACK, which asks for the next block, and their lines
        /// are joined in front of the last block's lines. An answer whose first data set is an
        /// error code "(ER...)" gets Answer = Error; a break from the meter ends the session.
        /// </summary>
        private ADataMessage Exchange(IECPTContext pt, byte[] frame, IProgress<PgData> progress)
        {
            ADataMessage answer = this.Transfer(pt, frame, () => new ADataMessage(progress));
            List<DataLine> lines = new List<DataLine>();

            while (answer.Answer == ADataMessage.AnswerTypes.Acknowledge && answer.DtaBlock.DatalineList.Count > 0 && !answer.IsLastMessage)
            {
                lines.AddRange(answer.DtaBlock.DatalineList);
                answer = this.Transfer(pt, new byte[] { Characters.ACK }, () => new ADataMessage(progress));
            }

            answer.DtaBlock.DatalineList.InsertRange(0, lines);

            DataSet first = answer.GetFirstDatasetOrNull();
            if (answer.Answer == ADataMessage.AnswerTypes.Acknowledge && first != null && string.IsNullOrEmpty(first.Address)
                && first.Value != null && first.Value.StartsWith("ER", StringComparison.Ordinal))
                answer.Answer = ADataMessage.AnswerTypes.Error;

            if (answer.Answer == ADataMessage.AnswerTypes.Terminated)
                this._IsProgrammingMode = false;

            return answer;
        }

        /// <summary>
        /// Sends the frame and decodes the answer, up to ComTriesMax times: the frame again when no
        /// answer came in time or the meter answered NAK, a NAK when the answer's BCC was wrong.
        /// After the last try a NAK answer is returned as it is, a timeout or a bad answer is thrown.
        /// </summary>
        private T Transfer<T>(IECPTContext pt, byte[] frame, Func<T> create) where T : class, IMessage
        {
            int tries = Math.Max(1, pt.ComTriesMax);
            byte[] send = frame;

            for (int n = 1; ; n++)
            {
                this._PhysicalIO.Transmit(send);

                T message = create();
                ProtocolError err;
                try
                {
                    this.WaitFirstByte(pt);
                    err = message.Decode(new DecodeContext(this._PhysicalIO));
                }
                catch (Exception ex) when (n < tries && (ex is IOException || ex is IECIOException))
                {
                    send = frame;
                    continue;
                }

                ADataMessage answer = message as ADataMessage;
                bool isRepeat = answer != null && answer.Answer == ADataMessage.AnswerTypes.Repeat;
                if ((err.Success && !isRepeat) || (isRepeat && n >= tries))
                    return message;

                if (n >= tries)
                    throw new IECProtocolException(err);

                send = err.Error == Errors.InvalidChecksum ? new byte[] { Characters.NAK } : frame;
            }
        }

        /// <summary>
        /// Waits for the first byte of an answer with ComFirstByteTimeoutMS; the rest of the answer
        /// is read with ComInterByteTimeoutMS. The byte stays queued for the decoder.
        /// </summary>
        private void WaitFirstByte(IECPTContext pt)
        {
            this._PhysicalIO.SetParameter("ReadTimeoutMS", pt.ComFirstByteTimeoutMS.ToString(CultureInfo.InvariantCulture));
            this._PhysicalIO.PeekOneByte();
            this._PhysicalIO.SetParameter("ReadTimeoutMS", pt.ComInterByteTimeoutMS.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Sends B0, which the meter does not answer, and waits the reaction time so the meter is
        /// idle before the next request.
        /// </summary>
        private void SendBreak(IProgress<PgData> progress)
        {
            this._IsProgrammingMode = false;
            this.PostPg(progress, "Break");
            this._PhysicalIO.Transmit(new PBreakMessage(progress).Encode());
            this._PhysicalIO.Wait(this._ReactionTimeMS);
        }

        #endregion // Session

        #region Transport

        /// <summary>
        /// The one place where the transport is chosen and set up, on every call. When PhysicalIO
        /// was not set, it is made from the IO context's Channel: Ethernet gives an EthernetIO for
        /// Port "host:port", Serial a ComPortIO for the port name with the data bits and parity of
        /// the port type. Timeouts, reaction time and baud rates come from the protocol context. A
        /// link that is not open is opened, which starts a new session.
        /// </summary>
        private void SetupPhysicalIO(IECAppContext iecContext, IProgress<PgData> progress)
        {
            IECIOContext io = iecContext.IOContext;
            IECPTContext pt = iecContext.PTContext;

            if (this._IsOwnPhysicalIO && (io.Channel != this._IOChannel || io.Port != this._IOPort))
            {
                this.ErrorCloseCommunication();
                this._PhysicalIO = null;
            }

            if (this._PhysicalIO == null)
            {
                if (io.Channel == ComChannels.Ethernet)
                    this._PhysicalIO = new EthernetIO();
                else
                    this._PhysicalIO = new ComPortIO();

                this._IsOwnPhysicalIO = true;
                this._IOChannel = io.Channel;
                this._IOPort = io.Port;
                this._IsProgrammingMode = false;
            }

            IOContextBase ioContext;
            if (io.Channel == ComChannels.Ethernet)
            {
                int colon = (io.Port ?? string.Empty).LastIndexOf(':');
                int tcpPort;
                if (colon < 0 || !int.TryParse(io.Port.Substring(colon + 1), NumberStyles.None, CultureInfo.InvariantCulture, out tcpPort))
                    throw new IECException(string.Format("Port '{0}' is no host:port", io.Port));

                ioContext = new IOContextEthernet() { TcpAddress = io.Port.Substring(0, colon), TcpPort = tcpPort };
            }
            else
            {
                ComPortType portType = IEC.ComPortTypeList.First(t => t.PortType == io.PortType);
                ioContext = new IOContextComPort()
                {
                    PortName = io.Port,
                    DataBits = portType.NumBits,
                    Parity = portType.ComParity,
                    Baudrate = pt.ComStartBaudrate,
                    BaudrateSwitchTime = pt.ComBdSwitchOffset,
                    HasEcho = io.HasEcho,
                    SetRTS = io.SetRTS
                };
            }

            ioContext.ReceiveTimeout = pt.ComFirstByteTimeoutMS;
            ioContext.HidPassword = true;

            // The transport traces its frames only at its own level.
            IProgressLevel ioLevel = this._PhysicalIO as IProgressLevel;
            if (ioLevel != null)
                ioLevel.ProgressLevel = this.ProgressLevel;

            this._PhysicalIO.Setup(ioContext, progress);
            this._PhysicalIO.SetParameter("ReactionTimeMS", pt.ComReactionTimeMS.ToString(CultureInfo.InvariantCulture));
            this._PhysicalIO.SetParameter("ReadTimeoutMS", pt.ComFirstByteTimeoutMS.ToString(CultureInfo.InvariantCulture));
            this._PhysicalIO.SetParameter("BaudrateSwitchTimeMS", pt.ComBdSwitchOffset.ToString(CultureInfo.InvariantCulture));
            this._ReactionTimeMS = pt.ComReactionTimeMS;

            if (!this._PhysicalIO.IsOpen)
            {
                this._IsProgrammingMode = false;
                this._PhysicalIO.OpenCommunication();
            }
        }

        #endregion // Transport

        #region Helpers

        /// <summary>
        /// The command frame SOH C D STX code(data)tag ETX|EOT BCC, checked by the message classes.
        /// Operand lists and formatted data with brackets, which a data set can't hold, go into the
        /// same frame as they are: e.g. code "0.0.0.0),(0.0.96.128.2.14" gives the body
        /// "(0.0.0.0),(0.0.96.128.2.14)" followed by the data and the tag.
        /// </summary>
        private byte[] EncodeCommand(char c, char d, string code, string data, string tag, bool isLastBlock, IProgress<PgData> progress)
        {
            code = code ?? string.Empty;
            data = data ?? string.Empty;

            if (code.IndexOfAny(IECApp.Brackets) < 0 && data.IndexOfAny(IECApp.Brackets) < 0)
                return new PCmdMessage(c, d, code, data, string.Empty, tag, isLastBlock, DataLine.ProgrammingModeValueMax, progress).Encode();

            string body = (code.IndexOf((char)Characters.PARC) >= 0 && !code.StartsWith("(") ? "(" : string.Empty) + code + data + tag;
            List<byte> frame = new List<byte>() { Characters.SOH, (byte)c, (byte)d, Characters.STX };
            frame.AddRange(Encoding.ASCII.GetBytes(body));
            frame.Add(isLastBlock ? Characters.ETX : Characters.EOT);
            frame.Add(Utilities.CalcBCC((byte)0, frame.ToArray()));
            return frame.ToArray();
        }

        /// <summary>
        /// P1 with the plain text of the password: SOH P 1 STX (password) ETX BCC.
        /// </summary>
        private byte[] EncodePassword(IECPTContext pt, Passwords kind, IProgress<PgData> progress)
        {
            return new PCmdMessage('P', '1', string.Empty, pt.Password.GetPlainText(kind), string.Empty, true, DataLine.ProgrammingModeValueMax, progress).Encode();
        }

        /// <summary>
        /// A byte count in hex of 2, 4 or 8 digits, as IECClient sends sizes: 16 gives "10".
        /// </summary>
        private static string ToHexCount(int count)
        {
            if (count < 0x100)
                return count.ToString("X2");
            else if (count < 0x10000)
                return count.ToString("X4");
            else
                return count.ToString("X8");
        }

        private void PostPg(IProgress<PgData> progress, string message)
        {
            if (progress != null && this.ProgressLevel >= this.ProgressDoLevel)
                progress.Report(new PgData(this.ProgressDoLevel, IECApp.InstanceName, message, PgData.Directions.None));
        }

        #endregion // Helpers
    }
}
