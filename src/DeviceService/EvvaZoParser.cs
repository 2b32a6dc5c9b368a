/*
 * Assembles frames that start with 0xFE from a byte stream and turns each one whose command it
 * decodes into a ParserResult. Bytes collect in a buffer that persists between Parse calls, so a
 * frame may span calls. A byte that arrives while no frame is open and is not 0xFE is thrown away.
 * A frame is complete when the length byte L at index 1 equals the stored count minus one. Each
 * decoding case then has CheckCRC compare the XOR of bytes 0 to L-1 with byte L before it reads
 * fields at fixed offsets.
 */
using System.Diagnostics;
using Microsoft.Maui.Controls.Shapes;
using Newtonsoft.Json;

namespace DeviceService
{
     /// <summary>
     /// Framing state lives in _data and _index, so one stream's bytes must reach one instance in
     /// arrival order. Instance gives a shared parser, and the public constructor gives a separate
     /// one.
     /// </summary>
     public class EvvaZoParser
    {
        int skipcount = 0;
        /// <summary>
        /// Layout: 0xFE at index 0, length L at 1, command at 2, payload from 3, checksum at L. At
        /// most 256 bytes are written before framing resets, which fits the largest frame, L = 255.
        /// </summary>
        byte[] _data;
        /// <summary>
        /// Count of bytes stored for the open frame; 0 means no frame is open and only a 0xFE is
        /// accepted.
        /// </summary>
        int _index = 0;
        static readonly Lazy<EvvaZoParser> instanceHolder = new Lazy<EvvaZoParser>(() => { return new EvvaZoParser(); });
        public static EvvaZoParser Instance => instanceHolder.Value;

        public EvvaZoParser()
        {
            _data = new byte[512];
        }


        /// <summary>
        /// Byte len must equal the XOR of bytes 0 to len-1, the start and length bytes included.
        /// Example: FE 03 2A cs needs cs = FE^03^2A = D7.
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

        public List<ParserResult> Parse(byte[] bytes)
        {
            // The first decoded frame fills this entry. When the input completes no frame, it is
            // the only entry returned.
            var resultLists = new List<ParserResult>();
            var currentResult = new ParserResult() { Result = "MoreNeed" };
            resultLists.Add(currentResult);
            foreach (byte b in bytes)
            {   
                // A 0xFE byte outside a frame whose length byte is read starts a new one at index
                // 0; within one, 0xFE is a payload or checksum byte.
                if (b == 0xFE && (_index < 2 || _index > _data[1]))
                {
                    // Because of the _index < 2 test, a 0xFE in the length position restarts the
                    // frame too. FE FE 04 … is therefore framed from the second byte, and no frame
                    // can have L = 0xFE.
                    _index = 0;
                    _data[_index] = b;
                    _index++;
                }
                else if (_index < 256 && _index > 0)
                {
                    // Bytes are appended only while a frame is open, and only up to index 255,
                    // which is where the checksum of the longest possible frame sits.
                    _data[_index++] = b;
                }
                else
                {
                    // A byte with no open frame, or one arriving after 256 bytes are stored, is
                    // discarded. Framing stays closed until the next 0xFE.
                    _index = 0;
                    continue;
                }
                // Completion needs L+1 stored bytes. _index > 1 stops the previous frame's length
                // byte from matching while only the new start byte is in.
                if (_data[1] == _index - 1 && _index > 1 && _data[0] == 0xFE)
                {
                    var command = _data[2];
                    switch (command)
                    {
                        // These nine commands are matched but neither checked nor reported. _index
                        // stays at L+1, so later non-0xFE bytes are appended without completing
                        // anything until a 0xFE reopens framing or 256 bytes force a reset.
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
                            // In each decoding case, a failed checksum drops the frame and
                            // continue moves on to the next input byte without adding an entry.
                            if (!CheckCRC(_data[1]))
                            {
                                _index = 0;
                                continue;
                            }
                            
                            currentResult.Result = "ChestCompressionEvData";

                            System.Diagnostics.Trace.WriteLine("Parse Old   =" + currentResult.Result);

                            // Byte 4 is kept whole as CPRError and feeds six flags through GetBit
                            // indices 0, 1, 2, 3, 5 and 7. Byte 3 gives IsCPREvalComplete through
                            // index 7 and CPRRunCount from its low seven bits. CPRInterval is
                            // bytes 5 and 6, high byte first. Example: bytes 5 and 6 of 0x00 and
                            // 0xFA give 250.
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

                            currentResult.Result = "CPRCompleteStatusExtData";

                            System.Diagnostics.Trace.WriteLine("Parse New =" + currentResult.Result);

                            // The low 6 bits of byte 3 give the cycle. Bit 6 gives
                            // IsCCCompleteMode and bit 7 gives IsInitMode. IsTrainingMode needs
                            // the whole byte to equal 0x3F: cycle 63 with both high bits clear.
                            // Byte 4 is the kind (1 CC, 2 AR, 3 posture change) and byte 6 holds
                            // the error flags of that kind's group.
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
                            // The filled entry stays in the list, and this new MoreNeed entry is
                            // the one the next decoded frame fills.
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
                            // CPRStatus and CPRStatus40 share the result name CPRDeviceStatus but
                            // read different GetBit indices of byte 3: 1, 3, 4 and 5 here. They
                            // also take Version from different bytes, byte 6 here, so L must be at
                            // least 7.
                            currentResult.Data = new CPRDeviceStatus()
                            {
                                Mode = EvvaZoCommand.GetBit(_data[3], 3) == true ? 1 : 0,
                                IsCPREvalMode = EvvaZoCommand.GetBit(_data[3], 4),
                                IsCPREvalCompleteMode = EvvaZoCommand.GetBit(_data[3], 5),
                                IsRealtimeMode = EvvaZoCommand.GetBit(_data[3], 1),
                                Version = _data[6]
                            };


                            System.Diagnostics.Trace.WriteLine("Parse =" + currentResult.Result);

                            var currentResult20 = new ParserResult() { Result = "MoreNeed" };
                            resultLists.Add(currentResult20);
                            currentResult = currentResult20;
                            _index = 0;
                            break;
                        case (byte)EvvaZoCommand.CPRStatus40:

                            if (!CheckCRC(_data[1]))
                            {
                                _index = 0;
                                continue;
                            }

                            currentResult.Result = "CPRDeviceStatus";
                            // CPRCount is set only in this case and is always 0 or 1, taken from
                            // index 3 of byte 3. CPRDevciceHasError comes from index 4.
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

                            var currentResult21 = new ParserResult() { Result = "MoreNeed" };
                            resultLists.Add(currentResult21);
                            currentResult = currentResult21;
                            _index = 0;
                            // This is the one case that zeroes the whole buffer after decoding,
                            // clearing the finished frame before the next 0xFE opens another.
                            Array.Clear(_data);
                            break;
                        case (byte)EvvaZoCommand.CPRRealTimeCPRData:
                            if (!CheckCRC(_data[1]))
                            {
                                _index = 0;
                                continue;
                            }
                            currentResult.Result = "CPRRealTimeData";
                            // Depth is the low seven bits of byte 3 times 16, plus the high nibble
                            // of byte 4. BreathingCapacity is the low nibble of byte 4 times 256,
                            // plus byte 5. Example: bytes 3 to 5 of 0x02, 0xC1 and 0x2C give Depth
                            // 2*16+12 = 44 and BreathingCapacity 1*256+44 = 300.
                            currentResult.Data = new CPRRealTimeData() {
                                IsNormalPressurePosture = EvvaZoCommand.GetBit(_data[3], 7),
                                Depth= (_data[3] & 0x7F) * 16 + ((_data[4] & 0xF0) / 16),
                                BreathingCapacity = (_data[4] & 0x0F) * 256 + _data[5] ,
                                TimerElasped = _data[6]
                            };
                            var currentResult19 = new ParserResult() { Result = "MoreNeed" };
                            resultLists.Add(currentResult19);
                            currentResult = currentResult19;
                            _index = 0;
                            break;

                        case (byte)EvvaZoCommand.CPRComplete40:

                            if (!CheckCRC(_data[1]))
                            {
                                _index = 0;
                                continue;
                            }

                            // This command reuses the CPRRealTimeData name without setting Data,
                            // so entries with that name may lack a CPRRealTimeData object.
                            // EvvaZoBTSerialParser reports the same command as PackedData.
                            currentResult.Result = "CPRRealTimeData";

                            System.Diagnostics.Trace.WriteLine("Parse  OLD  =" + currentResult.Result);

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
                            // Only the result name is set; the payload is not read into Data.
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

                            // The levels come from fixed offsets 3 to 12, and byte 10 feeds both
                            // BreathingExHLevel and HOTLevel. Nothing compares L with these
                            // offsets, so a complete reading needs L of at least 13.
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
                        
                            // After the overall level at byte 3, level and success count alternate
                            // in pairs: depth at 4 and 5, speed at 6 and 7, relax at 8 and 9,
                            // posture at 10 and 11. L must be at least 12.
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
                            var currentResult74 = new ParserResult() { Result = "MoreNeed" };
                            resultLists.Add(currentResult74);
                            currentResult = currentResult74;
                            _index = 0;
                            break;
                        case (byte)EvvaZoCommand.CPRLang:

                            if (!CheckCRC(_data[1]))
                            {
                                _index = 0;
                                continue;
                            }
                            // The frame is reported as LangSelect; its payload is not read and
                            // Data stays unset.
                            currentResult.Result = "LangSelect";
                            System.Diagnostics.Trace.WriteLine("Parse New 0x29 =" + currentResult.Result);

                            var currentResult82 = new ParserResult() { Result = "MoreNeed" };
                            resultLists.Add(currentResult82);
                            currentResult = currentResult82;
                            _index = 0;
                            break;

                        case (byte)EvvaZoCommand.CPRError:
                            if (!CheckCRC(_data[1]))
                            {
                                _index = 0;
                                continue;
                            }

                            // Only the name CPRErrorData is reported; the error itself is not
                            // decoded from the frame.
                            currentResult.Result = "CPRErrorData";

                            System.Diagnostics.Trace.WriteLine("Parse New =" + currentResult.Result);
                            var currentResult32 = new ParserResult() { Result = "MoreNeed" };
                            resultLists.Add(currentResult32);
                            currentResult = currentResult32;
                            _index = 0;
                            break;

                        case (byte)EvvaZoCommand.CPREvalExtData:
                            if (!CheckCRC(_data[1]))
                            {
                                _index = 0;
                                continue;
                            }
                            currentResult.Result = "CRPEvalEventData";
                            // Bytes 3 to 9 are copied in order: kind, cycle, index, then four raw
                            // values. This is the reverse of CPRCompleteStatusExt, which takes the
                            // cycle from byte 3 and the kind from byte 4.
                            currentResult.Data = new CRPEvalEventData() {
                                CRPEvalEventDataKind = _data[3] ,
                                CRPEvalEventDataCycle = _data[4] ,
                                CRPEvalEventDataIndex = _data[5] ,
                                CRPEvalEventData1 = _data[6] ,
                                CRPEvalEventData2  = _data[7],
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
                            // This reports CPRDeviceStatus with no Data, unlike the two status
                            // commands, which fill a CPRDeviceStatus object.
                            currentResult.Result = "CPRDeviceStatus";

                            System.Diagnostics.Trace.WriteLine("Parse New =" + currentResult.Result);
                            var currentResult5 = new ParserResult() { Result = "MoreNeed" };
                            resultLists.Add(currentResult5);
                            currentResult = currentResult5;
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
                            // IsAck is true only for a byte 3 of 0x41 or 0x61; every other value
                            // gives false.
                            currentResult.Data = new CRPAckData()
                            {
                                IsAck = (_data[3] == 0x41 || _data[3] == 0x61) ? true : false,
                            };
                            var currentResult40 = new ParserResult() { Result = "MoreNeed" };
                            resultLists.Add(currentResult40);
                            currentResult = currentResult40;
                            _index = 0;
                            break;
                        // An unknown command adds no entry and leaves _index at L+1, the same as
                        // the undecoded commands above.
                        default:
                            break;
                    }
                }
                
            }

            // The last entry is the unfilled MoreNeed one. Bytes of a frame still open stay in
            // _data for the next call.
            return resultLists;
        }
    }
}
