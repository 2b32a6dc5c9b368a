/*
 * Turns a Bluetooth serial byte stream into ParserResult entries by assembling frames byte by byte
 * in a buffer that survives between calls, so a frame split over several Parse calls is still
 * decoded. A frame is a start byte at index 0, a length byte L at index 1, a command byte at index
 * 2, payload bytes, and at index L an XOR checksum over bytes 0 to L-1 that CheckCRC verifies.
 * Frames starting with 0xFA carry the link's own commands: packed data, a connected device, and
 * code 0x03. Frames starting with 0xFE are manikin commands, read at the same offsets EvvaZoParser
 * uses. Parse and CheckCRC share _data and _index, and each decoded or rejected frame sets _index
 * back to 0.
 */
using System.Text;

namespace DeviceService;

/// <summary>
/// Framing state lives in fields, so the bytes of one stream must reach one instance in arrival
/// order. Instance hands out a shared parser, and the public constructor makes a separate one with
/// its own buffer.
/// </summary>
public class EvvaZoBTSerialParser
{
    /// <summary>
    /// Lazy&lt;T&gt; in its default mode builds the shared parser once, on the first read of
    /// Instance.
    /// </summary>
    static readonly Lazy<EvvaZoBTSerialParser> instanceHolder = new Lazy<EvvaZoBTSerialParser>(() => { return new EvvaZoBTSerialParser(); });
    public static EvvaZoBTSerialParser Instance => instanceHolder.Value;

    int skipcount = 0;
    /// <summary>
    /// Holds the frame being assembled: start byte, length L, command, payload, then the checksum
    /// at index L. Parse never writes past index 255. That is exactly the largest frame, L = 255,
    /// which spans indices 0 to 255. Bytes from earlier frames stay in place until they are
    /// overwritten.
    /// </summary>
    byte[] _data;
    /// <summary>
    /// Number of bytes stored for the open frame, which is also the next write position. 0 means
    /// the next byte becomes index 0.
    /// </summary>
    int _index = 0;

    public EvvaZoBTSerialParser()
    {
        _data = new byte[512];
    }


    /// <summary>
    /// Called with the frame's length byte once L+1 bytes are stored. It XORs every byte before
    /// index len, including the start and length bytes, and compares the result with the byte at
    /// len. Example: for FE 04 10 22 cs, cs must be FE^04^10^22 = C8.
    /// </summary>
    bool CheckCRC(byte len)
    {
        byte Xor = 0;
        for (int i = 0; i < len; i++)
        {
            Xor ^= _data[i];
        }
        return Xor == _data[len];
    }

    /// <summary>
    /// Same output shape as EvvaZoParser.Parse: decoded entries in order, then one trailing
    /// "MoreNeed".
    /// </summary>
    public List<ParserResult> Parse(byte[] bytes)
    {
        // The list starts with one MoreNeed entry, which the first decoded frame fills. Input that
        // is empty or completes no frame therefore returns only that single entry.
        var resultLists = new List<ParserResult>();
        var currentResult = new ParserResult() { Result = "MoreNeed" };
        resultLists.Add(currentResult);
        // Bytes are taken one at a time. A frame still open when the input ends stays in _data and
        // _index for the next call.
        foreach (byte b in bytes)
        {
            // Only 0xFA restarts framing here, and only outside a frame that began with a start
            // byte and whose length byte is read: within one, 0xFA is a payload or checksum byte.
            // A 0xFE byte is stored like any other byte.
            if (b == 0xFA && (_index < 2 || _index > _data[1] || (_data[0] != 0xFA && _data[0] != 0xFE)))
            {
                // A restart stores the 0xFA at index 0 and counts it. Because of the _index < 2
                // test, a 0xFA arriving in the length position also restarts, so FA FA 05 … is
                // framed from the second byte. The _index > _data[1] test is true right after a
                // completed frame that did not reset _index.
                _index = 0;
                _data[_index] = b;
                _index++;
            }
            else if (_index < 256)
            {
                // Every other byte is appended, including a first byte that is not 0xFA. Once 256
                // bytes are stored, later bytes are dropped and _index stays at 256 until a 0xFA
                // restarts framing.
                _data[_index++] = b;
            }
            // A frame is complete when L+1 bytes, indices 0 to L, are stored. The _index > 1 guard
            // matters because _data[1] still holds the previous frame's length while only the new
            // start byte is in. Example: FA 06 01 03 x y cs completes on its seventh byte, when
            // _index is 7 and 7 - 1 = 6.
            if (_data[1] == _index - 1 && _index > 1 )
            {
                // Only start bytes 0xFA and 0xFE are decoded. A completed frame with any other
                // start byte reaches the outer default with _index unchanged, and bytes keep being
                // appended until a 0xFA arrives.
                switch (_data[0])
                {
                    case 0xFA:
                        // Every 0xFA frame has its checksum checked before its command byte is
                        // read. On a failed check the frame is dropped, and continue moves on to
                        // the next input byte without adding an entry.
                        if (!CheckCRC(_data[1]))
                        {
                            _index = 0;
                            continue;
                        }
                        switch (_data[2])
                        {
                            case 0x01:
                                // Bytes 0 to 3 are start, length, command and device number, so L
                                // must be at least 4. A shorter frame is dropped and nothing is
                                // reported for it.
                                if (_data[1] < 4)
                                {
                                    _index = 0;
                                    continue;
                                }
                                currentResult.Result = "PackedDataArrived";
                                // The payload is bytes 4 to L-1; the checksum at index L is left
                                // out. Example: L = 8 gives a 4-byte array from indices 4 to 7,
                                // and L = 4 gives an empty array.
                                var packedData = new byte[_data[1] - 4];
                                Array.Copy(_data, 4, packedData, 0, _data[1] - 4);
                                // DeviceID is byte 3 written as decimal text, so 0x0C becomes
                                // "12".
                                currentResult.Data = new CPRSerialBTDeviceData()
                                {
                                    DeviceID = $"{_data[3]}",
                                    Data = packedData
                                };
                                // Filling the current entry, appending a fresh MoreNeed entry as
                                // the new current one and resetting _index is how each decoding
                                // case below finishes a frame.
                                var currentResult1 = new ParserResult() { Result = "MoreNeed" };
                                resultLists.Add(currentResult1);
                                currentResult = currentResult1;
                                _index = 0;
                                break;
                            case 0x02:
                                currentResult.Result = "CPRDeviceConnected";
                                // The name is read through a fixed 20-byte buffer that receives up
                                // to L-4 bytes starting at index 4. Example: L = 10 copies the 6
                                // bytes at indices 4 to 9. Any L above 24 copies only 20 bytes,
                                // and an L below 4 clamps to 0, which gives an empty name.
                                var deviceNameBytes = new byte[20];
                                Array.Copy(_data, 4, deviceNameBytes, 0, Math.Clamp(_data[1] - 4, 0, 20));
                                // Trim('\0') strips the zero bytes left in the 20-byte buffer when
                                // the name is shorter than that.
                                currentResult.Data = new CPRDevice()
                                {
                                    DeviceID = $"{_data[3]}",
                                    DeviceName = Encoding.Default.GetString(deviceNameBytes).Trim('\0') ?? ""
                                };
                                var currentResult2 = new ParserResult() { Result = "MoreNeed" };
                                resultLists.Add(currentResult2);
                                currentResult = currentResult2;
                                _index = 0;
                                break;
                            case 0x03:
                                // Command 0x03 only logs. The current entry keeps Result MoreNeed
                                // with no Data, and a new MoreNeed entry is appended after it, so
                                // each such frame leaves an extra MoreNeed entry in the list.
                                System.Diagnostics.Trace.WriteLine("Parse =" + currentResult.Result);
                                var currentResult3 = new ParserResult() { Result = "MoreNeed" };
                                resultLists.Add(currentResult3);
                                currentResult = currentResult3;
                                _index = 0;
                                break;
                            // After an unknown 0xFA command, _index stays at L+1. The next 0xFA
                            // then restarts framing, because _index is above the length byte.
                            default:
                                break;
                        }
                        break;
                    // Manikin frames use the same command layout as EvvaZoParser. Each case
                    // checks its own checksum.
                    case 0xFE:
                        // A command whose case below only breaks yields no entry and leaves _index
                        // at L+1. Framing then resumes only at a later 0xFA; a 0xFE is not a
                        // restart in this class.
                        var command = _data[2];
                        switch (command)
                        {
                            // These nine commands are recognised but not decoded. Their checksum
                            // is not checked and they add nothing to the list.
                            case (byte)EvvaZoCommand.PackedData:
                                break;
                            case (byte)EvvaZoCommand.PackedDataArrived:
                                break;
                            case (byte)EvvaZoCommand.Connected:
                                break;
                            case (byte)EvvaZoCommand.DisConnected:
                                break;

                            case (byte)EvvaZoCommand.CPRPlayLang:
                                break;
                            case (byte)EvvaZoCommand.CPRPlayUpLoadSound:
                                break;
                            case (byte)EvvaZoCommand.CPRPlayCustomSoundInsert:
                                break;
                            case (byte)EvvaZoCommand.CPRPlayMode:
                                break;
                            case (byte)EvvaZoCommand.HandyDefine:
                                break;

                            //Evvazo design oringal answer code 
                            case (byte)EvvaZoCommand.CPRComplete:
                                if (!CheckCRC(_data[1]))
                                {
                                    _index = 0;
                                    continue;
                                }

                                currentResult.Result = "ChestCompressionEvData";

                                System.Diagnostics.Trace.WriteLine("Parse Old   =" + currentResult.Result);

                                // Byte 4 is stored whole as CPRError, and its GetBit indices 0, 1,
                                // 2, 3, 5 and 7 feed the six flags. Byte 3 gives IsCPREvalComplete
                                // through index 7 and CPRRunCount from its low seven bits, and
                                // CPRInterval is bytes 5 and 6 read high byte first. Example: byte
                                // 3 = 0x8A gives run count 10, and bytes 5 and 6 of 0x01 and 0x2C
                                // give interval 300. L must be at least 8 for byte 7 to be
                                // payload.
                                currentResult.Data = new ChestCompressionEvData()
                                {
                                    IsCPRRelaxInsufficent = EvvaZoCommand.GetBit(_data[4], 0),
                                    IsCPRDeptInsufficent = EvvaZoCommand.GetBit(_data[4], 1),
                                    IsCPRDeptOverflow = EvvaZoCommand.GetBit(_data[4], 2),
                                    IsCPRPosturError = EvvaZoCommand.GetBit(_data[4], 3),
                                    IsCPRIntervalError = EvvaZoCommand.GetBit(_data[4], 5),
                                    IsCPRNoactive = EvvaZoCommand.GetBit(_data[4], 7),
                                    IsCPREvalComplete = EvvaZoCommand.GetBit(_data[3], 7),
                                    CPRRunCount = _data[3] & 0x7F,
                                    CPRError = _data[4],
                                    CPRInterval = (int)_data[5] * 256 + (int)_data[6],
                                    CPREvResult = _data[7]
                                };
                                var currentResult23 = new ParserResult() { Result = "MoreNeed" };
                                resultLists.Add(currentResult23);
                                currentResult = currentResult23;
                                _index = 0;
                                break;
                            case (byte)EvvaZoCommand.CPRCompleteStatusExt:
                                if (!CheckCRC(_data[1]))
                                {
                                    _index = 0;
                                    continue;
                                }

                                // The fields read up to byte 7, so L must be at least 8 for all of
                                // them to come from this frame's payload. Example: byte 3 = 0x45
                                // gives cycle 5 and IsTrainingMode false. Byte 3 = 0x7F also gives
                                // cycle 63 but not training mode, since only 0x3F itself does.
                                currentResult.Result = "CPRCompleteStatusExtData";

                                System.Diagnostics.Trace.WriteLine("Parse New =" + currentResult.Result);

                                // The cycle is the low 6 bits of byte 3, and IsTrainingMode needs
                                // byte 3 to equal 0x3F. The CC, AR and PC/HOT flag groups all read
                                // the same bits of byte 6; byte 4 (the kind) says which applies.
                                currentResult.Data = new CPRCompleteStatusExtData()
                                {
                                    CRPEvalEventDataCycle = _data[3] & 0x3F,
                                    CRPEvalEventDataKind = _data[4],
                                    CRPEvalEventDataIndex = _data[5],
                                    CPREvResultLevel = _data[7],
                                    IsTrainingMode = _data[3] == 0x3F,
                                    IsCCCompleteMode = EvvaZoCommand.GetBit(_data[3], 6),
                                    IsInitMode = EvvaZoCommand.GetBit(_data[3], 7),
                                    HasCCRelaxError = EvvaZoCommand.GetBit(_data[6], 0),
                                    HasCCDepthInSufficentError = EvvaZoCommand.GetBit(_data[6], 1),
                                    HasCCDepthOverflowError = EvvaZoCommand.GetBit(_data[6], 2),
                                    HasCCPostureError = EvvaZoCommand.GetBit(_data[6], 3),
                                    HasCCIntervalError = EvvaZoCommand.GetBit(_data[6], 5),
                                    HasARCapacityInsufficentError = EvvaZoCommand.GetBit(_data[6], 0),
                                    HasARCapacityOverflowError = EvvaZoCommand.GetBit(_data[6], 1),
                                    HasARInHInsufficentError = EvvaZoCommand.GetBit(_data[6], 2),
                                    HasARInHOverflowError = EvvaZoCommand.GetBit(_data[6], 3),
                                    HasARExHInsufficentError = EvvaZoCommand.GetBit(_data[6], 4),
                                    HasARExHOverflowError = EvvaZoCommand.GetBit(_data[6], 5),
                                    HasARBreathInsufficentError = EvvaZoCommand.GetBit(_data[6], 6),
                                    HasABBreathOverflowError = EvvaZoCommand.GetBit(_data[6], 7),
                                    HasPC1InsufficentError = EvvaZoCommand.GetBit(_data[6], 0),
                                    HasPC1OverflowError = EvvaZoCommand.GetBit(_data[6], 1),
                                    HasPC2InsufficentError = EvvaZoCommand.GetBit(_data[6], 2),
                                    HasPC2OverflowError = EvvaZoCommand.GetBit(_data[6], 3),
                                    HasHOTInsufficentError = EvvaZoCommand.GetBit(_data[6], 4),
                                    HasHOTOverflowError = EvvaZoCommand.GetBit(_data[6], 5)

                                };
                                var currentResult_38 = new ParserResult() { Result = "MoreNeed" };
                                resultLists.Add(currentResult_38);
                                currentResult = currentResult_38;
                                _index = 0;
                                break;
                            case (byte)EvvaZoCommand.CPRStatus:
                                if (!CheckCRC(_data[1]))
                                {
                                    _index = 0;
                                    continue;
                                }
   
                                currentResult.Result = "CPRDeviceStatus";
                                // Only GetBit indices 1, 3, 4 and 5 of byte 3 are read here. Mode
                                // is 1 when index 3 is set and 0 otherwise, and Version comes from
                                // byte 6, so L must be at least 7.
                                currentResult.Data = new CPRDeviceStatus()
                                {
                                    Mode = EvvaZoCommand.GetBit(_data[3], 3) == true ? 1 : 0,
                                    IsCPREvalMode = EvvaZoCommand.GetBit(_data[3], 4),
                                    IsCPREvalCompleteMode = EvvaZoCommand.GetBit(_data[3], 5),
                                    IsRealtimeMode = EvvaZoCommand.GetBit(_data[3], 1),
                                    Version = _data[6]
                                };


                                System.Diagnostics.Trace.WriteLine("Parse =" + currentResult.Result);

                                var currentResult18 = new ParserResult() { Result = "MoreNeed" };
                                resultLists.Add(currentResult18);
                                currentResult = currentResult18;
                                _index = 0;
                                break;
                            case (byte)EvvaZoCommand.CPRStatus40:
                                if (!CheckCRC(_data[1]))
                                {
                                    _index = 0;
                                    continue;
                                }

                                currentResult.Result = "CPRDeviceStatus";
                                // This produces the same result name as CPRStatus but uses a
                                // different layout: byte 3 is read at indices 0, 1, 2, 3, 4, 6 and
                                // 7, and Version comes from byte 5. CPRCount is filled only by
                                // this case and is only ever 0 or 1.
                                currentResult.Data = new CPRDeviceStatus()
                                {
                                    Mode = EvvaZoCommand.GetBit(_data[3], 0) == true ? 1 : 0,
                                    IsCPREvalMode = EvvaZoCommand.GetBit(_data[3], 1),
                                    IsCPREvalCompleteMode = EvvaZoCommand.GetBit(_data[3], 2),
                                    CPRCount = EvvaZoCommand.GetBit(_data[3], 3) == true ? 1 : 0,
                                    IsRealtimeMode = EvvaZoCommand.GetBit(_data[3], 6),
                                    IsCPRCycleResultDetailAutoSendMode = EvvaZoCommand.GetBit(_data[3], 7),
                                    CPRDevciceHasError = EvvaZoCommand.GetBit(_data[3], 4),
                                    Version = _data[5]
                                };
                                System.Diagnostics.Trace.WriteLine("Parse  =" + currentResult.Result);

                                var currentResult19 = new ParserResult() { Result = "MoreNeed" };
                                resultLists.Add(currentResult19);
                                currentResult = currentResult19;
                                _index = 0;
                                // Only this case zeroes the whole buffer after decoding, so the
                                // finished frame's start, length and payload bytes are gone before
                                // the next frame is stored.
                                Array.Clear(_data);
                                break;
                            case (byte)EvvaZoCommand.CPRRealTimeCPRData:
                                if (!CheckCRC(_data[1]))
                                {
                                    _index = 0;
                                    continue;
                                }
                                currentResult.Result = "CPRRealTimeData";
                                // Depth is an 11-bit value: the low seven bits of byte 3 times 16,
                                // plus the high nibble of byte 4. BreathingCapacity is a 12-bit
                                // value: the low nibble of byte 4 times 256, plus byte 5. Example:
                                // bytes 3 to 5 of 0x85, 0x3A and 0x10 give Depth 5*16+3 = 83 and
                                // BreathingCapacity 10*256+16 = 2576.
                                currentResult.Data = new CPRRealTimeData()
                                {
                                    IsNormalPressurePosture = EvvaZoCommand.GetBit(_data[3], 7),
                                    Depth = (_data[3] & 0x7F) * 16 + ((_data[4] & 0xF0) / 16),
                                    BreathingCapacity = (_data[4] & 0x0F) * 256 + _data[5],
                                    TimerElasped = _data[6]
                                };
                                
                                var currentResult21 = new ParserResult() { Result = "MoreNeed" };
                                resultLists.Add(currentResult21);
                                currentResult = currentResult21;
                                _index = 0;
                                break;

                            case (byte)EvvaZoCommand.CPRComplete40:

                                if (!CheckCRC(_data[1]))
                                {
                                    _index = 0;
                                    continue;
                                }
                               
                                // Here this command is reported as "PackedData", unlike
                                // EvvaZoParser, and only Result is set.
                                currentResult.Result = "PackedData";

                                System.Diagnostics.Trace.WriteLine("Parse  PackedData  =" + currentResult.Result);

                                var currentResult17 = new ParserResult() { Result = "MoreNeed" };
                                resultLists.Add(currentResult17);
                                currentResult = currentResult17;
                                _index = 0;
                                break;
                            case (byte)EvvaZoCommand.CPREvalData:
                                if (!CheckCRC(_data[1]))
                                {
                                    _index = 0;
                                    continue;
                                }
                                // Only the result name is set. The frame's payload is not read,
                                // and Data stays unset on this entry.
                                currentResult.Result = "CPREvalData";
                                System.Diagnostics.Trace.WriteLine("Parse New 0x29 =" + currentResult.Result);

                                var currentResult81 = new ParserResult() { Result = "MoreNeed" };
                                resultLists.Add(currentResult81);
                                currentResult = currentResult81;
                                _index = 0;
                                break;
                            case (byte)EvvaZoCommand.CPRCompleteStatusExt40:
                                if (!CheckCRC(_data[1]))
                                {
                                    _index = 0;
                                    continue;
                                }

                                currentResult.Result = "CRPEvalExtTotalCompleteData";

                                // Each level is one byte at a fixed offset from 3 to 12, and byte
                                // 10 feeds both BreathingExHLevel and HOTLevel. The length byte is
                                // not compared with these offsets, so a full reading needs L of at
                                // least 13.
                                currentResult.Data = new CRPEvalExtTotalCompleteData()
                                {
                                    CPREvalLevel = _data[3],
                                    CPRDeptLevel = _data[4],
                                    CPRSpeedLevel = _data[5],
                                    CPRRelaxLevel = _data[6],
                                    CPRPostureLevel = _data[7],
                                    BreathingCapacityLevel = _data[8],
                                    BreathingInHLevel = _data[9],
                                    BreathingExHLevel = _data[10],
                                    HOTLevel = _data[10],
                                    BreathingPostureChange1Level = _data[11],
                                    BreathingPostureChange2Level = _data[12]
                                };
                                System.Diagnostics.Trace.WriteLine("Parse New 0x28 =" + currentResult.Result);
                                var currentResult16 = new ParserResult() { Result = "MoreNeed" };
                                resultLists.Add(currentResult16);
                                currentResult = currentResult16;
                                _index = 0;
                                break;
                            //Evvazo design oringal answer code 
                            case (byte)EvvaZoCommand.CPRStatusExt:
                                if (!CheckCRC(_data[1]))
                                {
                                    _index = 0;
                                    continue;
                                }

                                currentResult.Result = "CRPEvalCompleteData";

                                System.Diagnostics.Trace.WriteLine("Parse Old =" + currentResult.Result); 
                                // CPREvalLevel is byte 3. After it come level and success-count
                                // pairs: depth at 4 and 5, speed at 6 and 7, relax at 8 and 9,
                                // posture at 10 and 11. L must therefore be at least 12.
                                currentResult.Data = new CRPEvalCompleteData()
                                {
                                    CPREvalLevel = _data[3],
                                    CPRDeptLevel = _data[4],
                                    CPRDeptSucessCount = _data[5],
                                    CPRSpeedLevel = _data[6],
                                    CPRSpeedSucessCount = _data[7],
                                    CPRRelaxLevel = _data[8],
                                    CPRRelaSucessCount = _data[9],
                                    CPRPostureLevel = _data[10],
                                    CPRPostureSucessCount = _data[11]
                                };

                                var currentResult39 = new ParserResult() { Result = "MoreNeed" };
                                resultLists.Add(currentResult39);
                                currentResult = currentResult39;
                                _index = 0;
                                break;
                            case (byte)EvvaZoCommand.CPRLang:
                                if (!CheckCRC(_data[1]))
                                {
                                    _index = 0;
                                    continue;
                                }
                                // The frame is reported as LangSelect with no Data; none of its
                                // payload bytes are read.
                                currentResult.Result = "LangSelect";
                                System.Diagnostics.Trace.WriteLine("Parse New 0x29 =" + currentResult.Result);

                                var currentResult75 = new ParserResult() { Result = "MoreNeed" };
                                resultLists.Add(currentResult75);
                                currentResult = currentResult75;
                                _index = 0;
                                break;

                            case (byte)EvvaZoCommand.CPRError:
                                if (!CheckCRC(_data[1]))
                                {
                                    _index = 0;
                                    continue;
                                }

                                // Only the result name is set. Which error the device sent is not
                                // decoded from the payload.
                                currentResult.Result = "CPRErrorData";

                                System.Diagnostics.Trace.WriteLine("Parse New =" + currentResult.Result);
                                var currentResult30 = new ParserResult() { Result = "MoreNeed" };
                                resultLists.Add(currentResult30);
                                currentResult = currentResult30;
                                _index = 0;
                                break;

                            case (byte)EvvaZoCommand.CPREvalExtData:
                                if (!CheckCRC(_data[1]))
                                {
                                    _index = 0;
                                    continue;
                                }
                                currentResult.Result = "CRPEvalEventData";
                                // Bytes 3 to 9 are copied one for one. Here the kind comes before
                                // the cycle, whereas CPRCompleteStatusExt reads the cycle from
                                // byte 3 and the kind from byte 4.
                                currentResult.Data = new CRPEvalEventData()
                                {
                                    CRPEvalEventDataKind = _data[3],
                                    CRPEvalEventDataCycle = _data[4],
                                    CRPEvalEventDataIndex = _data[5],
                                    CRPEvalEventData1 = _data[6],
                                    CRPEvalEventData2 = _data[7],
                                    CRPEvalEventData3 = _data[8],
                                    CRPEvalEventData4 = _data[9]
                                };
                                System.Diagnostics.Trace.WriteLine("Parse New =" + currentResult.Result);

                                var currentResult42 = new ParserResult() { Result = "MoreNeed" };
                                resultLists.Add(currentResult42);
                                currentResult = currentResult42;
                                _index = 0;
                                break;
                            case (byte)EvvaZoCommand.CPRSetAck:
                                if (!CheckCRC(_data[1]))
                                {
                                    _index = 0;
                                    continue;
                                }
                                // This entry carries the CPRDeviceStatus name with no Data set, so
                                // entries with that name can arrive with or without a
                                // CPRDeviceStatus object.
                                currentResult.Result = "CPRDeviceStatus";

                                System.Diagnostics.Trace.WriteLine("Parse New =" + currentResult.Result);
                                var currentResult6 = new ParserResult() { Result = "MoreNeed" };
                                resultLists.Add(currentResult6);
                                currentResult = currentResult6;
                                _index = 0;
                                break;
                            case (byte)EvvaZoCommand.CPRAck:
                                if (!CheckCRC(_data[1]))
                                {
                                    _index = 0;
                                    continue;
                                }

                                currentResult.Result = "CRPAckData";

                                System.Diagnostics.Trace.WriteLine("Parse =" + currentResult.Result);
                                // IsAck is true only when byte 3 is 0x41 or 0x61; any other value,
                                // 0 included, gives false.
                                currentResult.Data = new CRPAckData()
                                {
                                    IsAck = (_data[3] == 0x41 ||  _data[3]== 0x61) ? true : false,
                                };
                                var currentResult40 = new ParserResult() { Result = "MoreNeed" };
                                resultLists.Add(currentResult40);
                                currentResult = currentResult40;
                                _index = 0;
                                break;
                             // An unknown manikin command is handled like the undecoded ones
                             // above: there is no entry, and _index stays at L+1.
                             default:
                                break;
                        }
                        break;
                    default:
                        break;
                }
            }           
        }
        // The bytes of an unfinished frame are not in the returned list. They wait in _data for
        // the next call, which completes the frame.
        return resultLists;
    }
}
