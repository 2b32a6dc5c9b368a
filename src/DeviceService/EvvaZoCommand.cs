/*
 * Builds outgoing command frames by name and supplies the bit helpers used to fill their flag
 * bytes. Every frame built here except SendDummy follows one layout. It starts with a lead byte,
 * byte 1 equals the frame length minus one, and byte 2 is a command byte. The final byte is the
 * XOR of all earlier bytes. In the control and inquiry frames, byte 3 is a flag byte built from
 * zero one bit at a time through SetBit, and byte 4 follows it. BuildCommand returns null instead
 * of throwing for any name or option it does not handle.
 */
using System;

namespace DeviceService
{
    public class EvvaZoCommand
    {
        /// <summary>
        /// stx leads every frame built here except two: ScanDevice starts with stxa, and SendDummy
        /// has no header.
        /// </summary>
        const byte stx = 0xFE;
        const byte stxa = 0xFA;
        /// <summary>
        /// These hold the same values as the literals 0x11 and 0x12 written into byte 2 of the
        /// control and inquiry frames below.
        /// </summary>
        const byte controlcommand = 0x11;
        const byte inquerycommand = 0x12;

        // Command bytes of the frames the manikin and the relay send (byte 2). CPRAck is the
        // command of the Ack frame below; 0x28 and 0x29 are the values the parser's traces name.
        public const byte PackedData = 0x01;
        public const byte PackedDataArrived = 0x02;
        public const byte Connected = 0x03;
        public const byte DisConnected = 0x04;
        public const byte CPRPlayLang = 0x05;
        public const byte CPRPlayUpLoadSound = 0x06;
        public const byte CPRPlayCustomSoundInsert = 0x07;
        public const byte CPRPlayMode = 0x08;
        public const byte HandyDefine = 0x09;
        public const byte CPRAck = 0x10;
        public const byte CPRComplete = 0x20;
        public const byte CPRCompleteStatusExt = 0x21;
        public const byte CPRStatus = 0x22;
        public const byte CPRStatus40 = 0x23;
        public const byte CPRRealTimeCPRData = 0x24;
        public const byte CPRComplete40 = 0x25;
        public const byte CPRStatusExt = 0x26;
        public const byte CPRLang = 0x27;
        public const byte CPRCompleteStatusExt40 = 0x28;
        public const byte CPREvalData = 0x29;
        public const byte CPRError = 0x2A;
        public const byte CPREvalExtData = 0x2B;
        public const byte CPRSetAck = 0x2C;

        /// <summary>
        /// Bits are numbered from 0 at the least significant end. For example, GetBit(0x52, 4) is
        /// true because 0x52 &amp; 0x10 = 0x10. For a byte, bit numbers 8 to 31 always give false.
        /// </summary>
        public static bool GetBit(byte b, int bitNumber)
        {
            return (b & (1 << bitNumber)) != 0;
        }

        /// <summary>
        /// Returns a new value with one bit changed and leaves pByte as it was. Setting bit 8 to 31
        /// pushes the value outside 0 to 255, so Convert.ToByte throws OverflowException. Clearing
        /// such a bit returns pByte unchanged.
        /// </summary>
        public static byte SetBit(byte pByte, int bitNo, Boolean value)
        {
            byte result;
            if (value)
            {
                result = Convert.ToByte((pByte | (1 << bitNo)));
            }
            else
            {
                result = Convert.ToByte((pByte & ~(1 << bitNo)));
            }
            return result;
        }        
        /// <summary>
        /// Selects a frame layout by command name. Only SendControl, SendControlForProtocol and
        /// InqueryControl read option.
        /// </summary>
        public static byte[] BuildCommand(string command, string? option = null , string? param = null)
        {
            System.Diagnostics.Trace.WriteLine("command =" + command + " option = " + option);
            byte[] data = null;
            switch(command)
            {
                case "Ack":
                    //ACK
                    data = new byte[5];
                    data[0] = stx;
                    data[1] = 0x04;
                    data[2] = 0x10;
                    data[3] = 0x61;
                    // The last byte is the XOR of all the bytes before it: 0xFE ^ 0x04 ^ 0x10 ^
                    // 0x61 = 0x8B. This makes Ack always the frame FE-04-10-61-8B.
                    data[4] = (byte)(data[0] ^ data[1] ^ data[2] ^ data[3]);
                    break;
                case "ScanDevice":
                    data = new byte[4];
                    data[0] = stxa;
                    data[1] = (byte)(0x03);
                    data[2] = (byte)(0x02);
                    // With checksum 0xFA ^ 0x03 ^ 0x02 = 0xFB, ScanDevice is always the frame
                    // FA-03-02-FB.
                    data[3] = (byte)(data[0] ^ data[1] ^ data[2]);
                    break;

                case "SetP400Param":
                    // Every byte of this frame is fixed, and option is not read.
                    data = new byte[11];
                    data[0] = stx;
                    data[1] = (byte)(0x0A);
                    data[2] = (byte)(0x31);
                    data[3] = (byte)(0x20);
                    data[4] = (byte)(0x02);
                    data[5] = (byte)(0x07);
                    data[6] = (byte)(0x96);
                    data[7] = (byte)(0x00);
                    data[8] = (byte)(0x00);
                    data[9] = (byte)(0x00);
                    data[10] = (byte)(data[0] ^ data[1] ^ data[2] ^ data[3] ^ data[4] ^ data[5] ^ data[6] ^ data[7] ^ data[8] ^ data[9]);
                    break;

                case "SendDummy":
                    // This frame is a single 0xFF byte, with no length byte and no checksum.
                    data = new byte[1];
                    data[0] = 0xff;
                    break;
                case "SendControl":
                    data = new byte[6];
                    data[0] = stx;
                    data[1] = 0x05;
                    data[2] = 0x11;
                    data[3] = 0x00;
                    // Clearing bit 0 of a zero byte changes nothing but leaves each bit's value
                    // written out. Bit 1 is set unless option is "Training".
                    data[3] = SetBit(data[3], 0, false);
                    if (option == "Training")
                        data[3] = SetBit(data[3], 1, false);
                    else
                    	data[3] = SetBit(data[3], 1, true);

                    data[3] = SetBit(data[3], 4, true);
                    // With option null, bits 1, 4, 6 and 7 make 0xD2, and the checksum is 0xFE ^
                    // 0x05 ^ 0x11 ^ 0xD2 ^ 0x01 = 0x39. "Realtime" gives 0x52 and "RealtimeStop"
                    // gives 0x12. "Training" falls into the default branch here and gives 0xD0.
                    switch (option)
                    {
                        case "Realtime":
                            data[3] = SetBit(data[3], 6, true);
                            data[3] = SetBit(data[3], 7, false);
                            break;
                        case "RealtimeStop":
                            data[3] = SetBit(data[3], 6, false);
                            data[3] = SetBit(data[3], 7, false);
                            break;
                        default:
                            data[3] = SetBit(data[3], 6, true);
                            data[3] = SetBit(data[3], 7, true);
                            break;
                    }
                    data[4] = 0x01;
                    data[5] = (byte)(data[0] ^ data[1] ^ data[2] ^ data[3] ^ data[4]);
                    break;
                case "SendControlForProtocol":
                    data = new byte[6];
                    data[0] = stx;
                    data[1] = 0x05;
                    data[2] = 0x11;
                    data[3] = 0x00;
                    // Every SetBit call here clears a bit in a zero byte, so the flag byte stays
                    // 0x00 and only byte 4 depends on option.
                    data[3] = SetBit(data[3], 0, false);
                    data[3] = SetBit(data[3], 1, false);
                    data[3] = SetBit(data[3], 2, false);
                    data[3] = SetBit(data[3], 4, false);
                    data[3] = SetBit(data[3], 6, false);
                    data[3] = SetBit(data[3], 7, false);
                    switch (option)
                    {
                        // "Kiosk" writes 0x00, while "App", null and any other value write 0x01.
                        case "Kiosk":
                            data[4] = 0x00;
                            break;
                        case "App":
                        default:
                            data[4] = 0x01;
                            break;
                    }
                    data[5] = (byte)(data[0] ^ data[1] ^ data[2] ^ data[3] ^ data[4]);
                    break;
                case "SendControlTraining":
                    data = new byte[6];
                    data[0] = stx;
                    data[1] = 0x05;
                    data[2] = 0x11;
                    data[3] = 0x00;
                    // The flag byte ends as 0x40, with only bit 6 set, and byte 4 is 0x00. option
                    // is never read.
                    data[3] = SetBit(data[3], 0, false);
                    data[3] = SetBit(data[3], 1, false);
                    data[3] = SetBit(data[3], 2, false);
                    data[3] = SetBit(data[3], 4, false);
                    data[3] = SetBit(data[3], 6, true);
                    data[3] = SetBit(data[3], 7, false);
                    data[4] = 0x00;
                    data[5] = (byte)(data[0] ^ data[1] ^ data[2] ^ data[3] ^ data[4]);
                    break;
                case "DisConnectControl":
                    data = new byte[6];
                    data[0] = stx;
                    data[1] = 0x05;
                    data[2] = 0x11;
                    data[3] = 0x00;
                    // The flag byte ends as 0x53, from bits 0, 1, 4 and 6, and byte 4 is 0x01.
                    data[3] = SetBit(data[3], 0, true);
                    data[3] = SetBit(data[3], 1, true);
                    data[3] = SetBit(data[3], 2, false);
                    data[3] = SetBit(data[3], 4, true);
                    data[3] = SetBit(data[3], 6, true);
                    data[3] = SetBit(data[3], 7, false);
                    data[4] = 0x01;
                    data[5] = (byte)(data[0] ^ data[1] ^ data[2] ^ data[3] ^ data[4]);
                    break;
                case "InqueryControl":
                    // Both inquiry frames carry 0x12 in byte 2 and differ only in the flag byte:
                    // 0x01 for Status and 0x40 for RealTimeCPRData. Any other option, null
                    // included, leaves data null.
                    switch(option)
                    {
                        case "Status":
                            data = new byte[6];
                            data[0] = stx;
                            data[1] = 0x05;
                            data[2] = 0x12;
                            data[3] = 0x00;
                            data[3] = SetBit(data[3], 0, true);
                            data[3] = SetBit(data[3], 1, false);
                            data[3] = SetBit(data[3], 3, false);
                            data[3] = SetBit(data[3], 4, false);
                            data[3] = SetBit(data[3], 6, false);
                            data[3] = SetBit(data[3], 7, false);
                            data[4] = 0x00;
                            data[5] = (byte)(data[0] ^ data[1] ^ data[2] ^ data[3] ^ data[4]);
                            break;
                        case "RealTimeCPRData":
                            data = new byte[6];
                            data[0] = stx;
                            data[1] = 0x05;
                            data[2] = 0x12;
                            data[3] = 0x00;
                            data[3] = SetBit(data[3], 0, false);
                            data[3] = SetBit(data[3], 1, false);
                            data[3] = SetBit(data[3], 3, false);
                            data[3] = SetBit(data[3], 4, false);
                            data[3] = SetBit(data[3], 6, true);
                            data[3] = SetBit(data[3], 7, false);
                            data[4] = 0x00;
                            data[5] = (byte)(data[0] ^ data[1] ^ data[2] ^ data[3] ^ data[4]);
                            break;
                    }
                    break;
                // An unrecognised command name also returns null, and that null goes back to
                // callers such as RequestCommand unchanged.
                default:
                    break;
            }
            return data;
        }

    }
}
