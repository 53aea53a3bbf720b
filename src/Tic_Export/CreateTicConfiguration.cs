/*
 * Builds the XML export files for a device: a links file, a device .tic file and a .compmeta file
 * from the channels its GDSObject has selected, and a parent .tic file whose IO frames and ports
 * are packed from each module's host parameters. Each writer adds its target path to the caller's
 * file list, opens it through AuthFile, fills a serializable object tree and writes it with
 * XmlSerializer as indented UTF-8. GetConfiguration reads a device's connector parameters into a
 * PLCNext object, decoding record data bytes produced by ConvertStringToArray. The two
 * CollectPorts overloads share running input and output bit offsets by ref across modules, so each
 * module's ports start where the previous module's ended.
 */
namespace VeldaTra.Tic_Export
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;

    using _3S.CoDeSys.Core.LanguageModel;
    using _3S.CoDeSys.Utilities;

    using VeldaTra.GDS_Object;
    using VeldaTra.TicClass;
    using VeldaTra.metaconfigClasses;

    #endregion

    /// <summary>
    /// <para>Creates all files Identification, Configuration, Process Data, Parameterization and Firmware</para>
    /// </summary>
    internal static class CreateTicConfiguration
    {
        /// <summary>
        /// <para>Creates the links file</para>
        /// </summary>
        /// <param name="liFiles">List of files</param>
        /// <param name="stFilePath">File path without file name</param>
        /// <param name="nNbrSiblings">Number of attached devices </param>   
        internal static void CreateLinksXml(LList<string> liFiles, string stFilePath, int nNbrSiblings)
        {
            string stLinksFilePath = Path.Combine(stFilePath, "links.xml");

            // The path is added to liFiles before the file is opened, so it is listed even when
            // AuthFile.Open returns null and nothing is written.
            liFiles.Add(stLinksFilePath);
            AuthFileStream file = AuthFile.Open(stLinksFilePath, System.IO.FileMode.Create);
            // A null stream skips writing entirely; no error is reported for it.
            if (file != null)
            {
                Encoding encoding = System.Text.Encoding.GetEncoding("utf-8");
                XmlTextWriter writer = new XmlTextWriter(file, encoding);
                writer.Formatting = Formatting.Indented;
                try
                {
                    // Passing true writes the XML declaration with standalone set to yes.
                    writer.WriteStartDocument(true);
                    XmlSerializer xs = new XmlSerializer(typeof(LinksClass.TIC));
                    LinksClass.TIC config = new LinksClass.TIC();
                    // Slot 0 holds the parent arc and slots from 1 on hold the sibling arcs, so
                    // the array gets one slot more than the sibling count.
                    config.Arc = new LinksClass.Arc[nNbrSiblings + 1];
                    config.Arc[0] = new LinksClass.Arc();
                    config.Arc[0].role = "Parent";
                    // The parent arc starts at the same resource-based file name that
                    // CreateDeviceTicFile uses for the device .tic file.
                    config.Arc[0].from = Properties.Resources.TicFileName + ".tic";
                    config.Arc[0].to = ".tic";
                  
                    // Each sibling arc links a numbered file to the next one; with nNbrSiblings 3
                    // the loop runs for i 1 and 2, giving 1.tic to 2.tic and 2.tic to 3.tic.
                    for (int i = 1; i < nNbrSiblings; i++)
                    {
                        config.Arc[i] = new LinksClass.Arc();
                        config.Arc[i].role = "Sibling";
                        config.Arc[i].from = i.ToString() + ".tic";
                        config.Arc[i].to = (i + 1).ToString() + ".tic";
                    }
                    xs.Serialize(writer, config);
                }
                catch
                {
                }

                // An exception while building or serializing is discarded by the empty catch, and
                // the stream is still closed here.
                file.Close();
            }
        }

        /// <summary>
        /// <para>Creates the Configuration, Process Data and Parameterization file</para>
        /// </summary>
        /// <param name="liFiles">List of files</param>
        /// <param name="stPath">File path without file name</param>
        /// <param name="nProjectHandle">Project handle</param>
        /// <param name="objectGuidParent">Device object Guid</param>
        internal static void CreateTicFiles(LList<string> liFiles, string stPath, int nProjectHandle, Guid objectGuidParent)
        {
            // Module index 1 is used both for GetConfiguration and for the device file, so the
            // module's NodeID becomes 1 and its ConsecutiveNumber 2.
            int nIdx = 1;

            PLCNext module = GetConfiguration(nProjectHandle, objectGuidParent, 1);

            // The GDSObject supplies the selected input and output channels that the device file
            // lists as ports and the frame lengths it writes.
            GDSObject gdsObject = GDSObject.GetGDSObject(objectGuidParent, nProjectHandle);
           
            // Create device Tic file
            CreateDeviceTicFile(liFiles, stPath, nIdx, module, gdsObject);
        }

        /// <summary>
        /// <para>Returns the PLCNext configuration</para>
        /// </summary>
        /// <param name="nProjectHandle">Project handle</param>
        /// <param name="moduleGuid">Project module Guid</param>
        /// <param name="nModuleIndex">Module index</param>
        /// <returns>PLCNext</returns>
        internal static PLCNext GetConfiguration(int nProjectHandle, Guid moduleGuid, int nModuleIndex)
        {
            PLCNext module = new PLCNext();
            // NodeID is the module index and ConsecutiveNumber one higher, e.g. index 1 gives 1
            // and 2.
            module.NodeID = nModuleIndex.ToString();
            module.ConsecutiveNumber = (nModuleIndex + 1).ToString();

            // The null-conditional chain leaves device null when the object can't be read or isn't
            // a device object; the module then holds only the two fixed parameters added below.
            _3S.CoDeSys.DeviceObject.IDeviceObject device = APEnvironment.ObjectMgr.GetObjectToRead(nProjectHandle, moduleGuid)?.Object as _3S.CoDeSys.DeviceObject.IDeviceObject;

            // fetch data from device
            byte[] arrRecordData = null;
            // Only connectors of PLCNextConstants.MODULE_TYPE are read; if several match, a later
            // one overwrites DeviceLength and, when present, DeviceID and the record data of an
            // earlier one.
            if (device != null)
            {
                // iterate over the connectors
                foreach (_3S.CoDeSys.DeviceObject.IConnector connector in device.Connectors)
                {
                    // look for my connector
                    if (connector.ModuleType == PLCNextConstants.MODULE_TYPE)
                    {
                        // store the parameters
                        if (connector.HostParameterSet.Contains(PLCNextConstants.RECORDDATA))
                        {
                            // The record data text is the value of the RecordData sub-element; a
                            // missing parameter or sub-element yields null and the record data
                            // stays unset.
                            var recordData = connector.HostParameterSet.GetParameter(PLCNextConstants.RECORDDATA)?.SubElements["RecordData"]?.Value;
                            if (!string.IsNullOrEmpty(recordData))
                            {
                                // ConvertStringToArray turns the bracketed, comma-separated text
                                // into one byte per element for the decoding further down.
                                arrRecordData = ConvertStringToArray(recordData);
                            }
                        }

                        if (connector.HostParameterSet.Contains(PLCNextConstants.MODULEIDENTNUMBER))
                        {
                            var moduleIdent = connector.HostParameterSet.GetParameter(PLCNextConstants.MODULEIDENTNUMBER)?.SubElements["ModuleIdentNumber"]?.Value;
                            if (!string.IsNullOrEmpty(moduleIdent))
                            {
                                // The IEC base prefix 16# is stripped, so 16#000000A0 becomes
                                // 000000A0, the eight-digit form used as keys in GetTicDeviceType.
                                module.DeviceID = moduleIdent.Replace("16#", "");
                            }
                        }

                        long lInSize = 0;
                        // Parameter IDs are scanned upward from STARTINPUTADDRESS and the scan
                        // stops at the first ID not present, so a gap ends the count; two
                        // parameters of 8 and 16 bits give lInSize 24.
                        for (long i = PLCNextConstants.STARTINPUTADDRESS; connector.HostParameterSet.Contains(i); ++i)
                        {
                            lInSize += connector.HostParameterSet.GetParameter(i).GetBitSize();
                        }

                        long lOutSize = 0;
                        // Output sizes are summed the same way, starting from STARTOUTPUTADDRESS.
                        for (long i = PLCNextConstants.STARTOUTPUTADDRESS; connector.HostParameterSet.Contains(i); ++i)
                        {
                            lOutSize += connector.HostParameterSet.GetParameter(i).GetBitSize();
                        }

                        // DeviceLength is in bits and takes the larger direction, e.g. 24 input
                        // bits and 16 output bits give 24.
                        module.DeviceLength = Math.Max(lOutSize, lInSize);
                    }
                }
            }

            // frame reference (according to PLCNext)
            PLCNextPara para = new PLCNextPara();
            // Index 20 and index 21 are always added first, each with a two-byte zero value,
            // before any entries decoded from record data.
            para.Index = "20";
            para.SubIndex = "0";
            para.Length = "2";
            para.Value = "0000";
            module.Paras.Add(para);

            // cycle time (according to PLCNext)
            para = new PLCNextPara();
            para.Index = "21";
            para.SubIndex = "0";
            para.Length = "2";
            para.Value = "0000";
            module.Paras.Add(para);

            // handle record data, if some present
            if (arrRecordData != null)
            {
                // Decoded entries are collected keyed by their index and appended after the two
                // fixed parameters at the end.
                LSortedList<uint, PLCNextPara> paraSortedList = new LSortedList<uint, PLCNextPara>();
                // The first two bytes hold the entry count, big-endian: bytes 0x00,0x03 give 3
                // entries, read from byte 2 on. Record data of a single byte holds no entry.
                int nNbrValues = arrRecordData.Length > 1 ? (arrRecordData[0] * 256 + arrRecordData[1]) : 0;
                // nIdx walks the byte array and starts right after the two count bytes.
                int nIdx = 2;
                for (int i = 0; i < nNbrValues; ++i)
                {
                    uint nIdxValue = 0;
                    int nLngthValue = 0;
                    // An entry is read only while at least three bytes remain from nIdx. If fewer
                    // remain, or its value runs past the end, the entry is skipped.
                    if (arrRecordData.Length > nIdx + 2)
                    {
                        // A non-zero third byte selects the long header of a two-byte big-endian
                        // index and a length byte, e.g. 0x00,0x30,0x02 gives index 48 and length
                        // 2, with the value right after; a zero there selects the short header of
                        // one index byte and one length byte, and that zero byte is then read as
                        // the first value byte, e.g. 0x05,0x01,0x00 gives index 5, length 1 and
                        // value 00.
                        if (arrRecordData[nIdx + 2] > 0)
                        {
                            nIdxValue = (uint)(arrRecordData[nIdx] * 256 + arrRecordData[nIdx + 1]);
                            nLngthValue = arrRecordData[nIdx + 2];
                            nIdx += 3;
                        }
                        else
                        {
                            nIdxValue = arrRecordData[nIdx];
                            nLngthValue = arrRecordData[nIdx + 1];
                            nIdx += 2;
                        }
                    }

                    // When no header was read, nLngthValue stays 0 and nIdx does not move, so
                    // every later entry is skipped too; when a value overruns the end, nIdx has
                    // already moved past its header.
                    if (nLngthValue > 0 && nIdx + nLngthValue <= arrRecordData.Length)
                    {
                        string stValue = "";
                        for (int j = 0; j < nLngthValue; ++j)
                        {
                            // Each byte becomes two uppercase hex digits, so value bytes 0xAB,0x05
                            // give the string AB05 with Length 2.
                            stValue += arrRecordData[nIdx].ToString("X").PadLeft(2, '0');
                            ++nIdx;
                        }
                        para = new PLCNextPara();
                        para.Index = nIdxValue.ToString();
                        para.SubIndex = "0";
                        para.Length = nLngthValue.ToString();
                        para.Value = stValue;
                        // Every decoded entry gets SubIndex 0; the index is written as a decimal
                        // string.
                        paraSortedList[nIdxValue] = para;
                    }
                }

                // The collected entries are appended after the fixed index 20 and 21 parameters in
                // module.Paras.
                module.Paras.AddRange(paraSortedList.Values);
            }

            return module;
        }

        /// <summary>
        /// <para>Returns the record data as byte array</para>
        /// </summary>
        /// <param name="stValue">Record data as string</param>
        /// <returns>byte array</returns>
        internal static byte[] ConvertStringToArray(string stValue)
        {
            byte[] arrBytes = null;

            // Each element is parsed as an IEC integer by the language model's converter rather
            // than by a plain number parse.
            IConverterFromIEC convFromIEC = APEnvironment.LanguageModelMgr.GetConverterFromIEC();

            // remove '[' and ']'
            stValue = stValue.Replace("[", "").Replace("]", "");

            // Splitting on commas sets the element count, so [1,2,3] gives three elements and a
            // three-byte array.
            string[] arrValues = stValue.Split(new Char[] { ',' });
            // The array is sized before parsing, so its length always equals the element count
            // even when parsing stops early.
            arrBytes = new byte[arrValues.Length];

            try
            {
                TypeClass typeClass;
                object objValue;
                int nIdx = 0;
                foreach (string stOne in arrValues)
                {
                    convFromIEC.GetInteger(stOne, out objValue, out typeClass);
                    // Convert.ToByte throws for a value above 255 or below 0; the catch then ends
                    // the loop, leaving that slot and all later ones 0 while earlier bytes keep
                    // their values.
                    arrBytes[nIdx] = Convert.ToByte(objValue);
                    ++nIdx;
                }
            }
            catch
            {
            }

            // The result is not null once the split has run, because the array is created before
            // the try.
            return arrBytes;
        }

        /// <summary>
        /// Adds a port to frame for dataElement when it has a base type, then recurses into its
        /// sub-elements, naming each by appending its identifier with a dot, e.g. Param.Sub. Every
        /// port of one top-level parameter lands in the same frame, at frame.Offset plus the
        /// element's own bit offset.
        /// </summary>
        internal static void CollectPorts(int nNodeId, PLCNextFrame frame, _3S.CoDeSys.DeviceObject.IDataElement4 dataElement, string stParamPath)
        {
            if (dataElement.HasBaseType)
            {
                PLCNextPort port = new PLCNextPort();
                port.NodeId = nNodeId.ToString();
                port.Name = stParamPath;
                // The port's data type is the element's base type text as the device object
                // returns it.
                port.DataType = dataElement.BaseType;

                // frame.Offset is the bit offset the caller set for the current top-level
                // parameter; GetBitOffset adds the element's position within that parameter.
                long lOffset = frame.Offset + dataElement.GetBitOffset();
                long lLength = dataElement.GetBitSize();
                // if length <= 8 bit, we have to do a bit conversion
                if(lLength <= 8)
                {
                    // Values of eight bits or less move to the other byte of their 16-bit word:
                    // offset 3 becomes 11 and offset 10 becomes 2, while wider values keep their
                    // offset.
                    if(lOffset % 16 < 8)
                    {
                        lOffset += 8;
                    }
                    else
                    {
                        lOffset -= 8;
                    }
                }
                // Offset and length are written as byte.bit, e.g. offset 11 gives 1.3, length 16
                // gives 2.0 and length 1 gives 0.1.
                port.Offset = (lOffset / 8).ToString() + "." + (lOffset % 8).ToString();
                port.Length = (lLength / 8).ToString() + "." + (lLength % 8).ToString();

                frame.Ports.Add(port);
            }

            // An element with both a base type and sub-elements yields its own port and then one
            // port per sub-element.
            if(dataElement.HasSubElements)
            {
                foreach(_3S.CoDeSys.DeviceObject.IDataElement4 sub in dataElement.SubElements)
                {
                    CollectPorts(nNodeId, frame, sub, stParamPath + "." + sub.Identifier);
                }
            }
        }

        /// <summary>
        /// Assigns each input and output host parameter of the module's matching connectors to a
        /// frame in liFrames, creating frames as needed, and records its ports. lInOffset and
        /// lOutOffset are running bit offsets that the caller shares across all modules; they grow
        /// per parameter and are aligned after each matching connector.
        /// </summary>
        internal static void CollectPorts(int nNodeId, LList<PLCNextFrame> liFrames, int nProjectHandle, Guid moduleGuid, ref long lInOffset, ref long lOutOffset)
        {
            _3S.CoDeSys.DeviceObject.IDeviceObject device = APEnvironment.ObjectMgr.GetObjectToRead(nProjectHandle, moduleGuid)?.Object as _3S.CoDeSys.DeviceObject.IDeviceObject;
            // A device that can't be read adds no frames or ports and leaves both offsets
            // unchanged.
            if (device != null)
            {
                // iterate over the connectors
                foreach (_3S.CoDeSys.DeviceObject.IConnector connector in device.Connectors)
                {
                    // look for my connector
                    if (connector.ModuleType == PLCNextConstants.MODULE_TYPE)
                    {
                        // iterate the host parameters
                        foreach(_3S.CoDeSys.DeviceObject.IParameter parameter in connector.HostParameterSet)
                        {
                            PLCNextFrame inFrame = null;
                            PLCNextFrame outFrame = null;

                            // Frame fill is tracked in whole bytes: dividing the bit size by 8
                            // drops any remainder, so a 1-bit parameter adds 0 to the frame length
                            // while its ports still occupy a bit.
                            long lCurrentLength = parameter.GetBitSize() / 8;

                            if(parameter.ChannelType == _3S.CoDeSys.DeviceObject.ChannelType.Input)
                            {
                                // The first input frame that is not full and has room is used;
                                // room means the new total stays strictly below MAXFRAMESIZE, and
                                // any frame passed over is marked Full and never tried again.
                                foreach (PLCNextFrame frame in liFrames)
                                {
                                    if(frame.IsInput && !frame.Full)
                                    {
                                        if(frame.Length + lCurrentLength < PLCNextConstants.MAXFRAMESIZE)
                                        {
                                            inFrame = frame;
                                            inFrame.Length += lCurrentLength;
                                            break;
                                        }
                                        else
                                        {
                                            frame.Full = true;
                                        }
                                    }
                                }
                                if(inFrame == null)
                                {
                                    // When no input frame fits, a new input frame holding this
                                    // parameter and an empty output frame are appended together,
                                    // so frames are created in input/output pairs.
                                    inFrame = new PLCNextFrame();
                                    inFrame.IsInput = true;
                                    inFrame.Length = lCurrentLength;
                                    liFrames.Add(inFrame);

                                    outFrame = new PLCNextFrame();
                                    outFrame.IsInput = false;
                                    liFrames.Add(outFrame);
                                }
                                // Offset is overwritten with the running input offset for each
                                // parameter, so it is the base for this parameter's ports, not the
                                // frame's start; offsets keep counting across frames and modules.
                                inFrame.Offset = lInOffset;
                                CollectPorts(nNodeId, inFrame, parameter as _3S.CoDeSys.DeviceObject.IDataElement4, parameter.Identifier);
                                // The running offset moves by the full bit size, unlike the
                                // byte-rounded frame length.
                                lInOffset += parameter.GetBitSize();
                            }
                            // OutputReadOnly parameters are handled as outputs; a parameter of any
                            // other channel type gets no port and moves no offset.
                            if (parameter.ChannelType == _3S.CoDeSys.DeviceObject.ChannelType.Output ||
                                parameter.ChannelType == _3S.CoDeSys.DeviceObject.ChannelType.OutputReadOnly)
                            {
                                foreach (PLCNextFrame frame in liFrames)
                                {
                                    if (!frame.IsInput && !frame.Full)
                                    {
                                        if (frame.Length + lCurrentLength < PLCNextConstants.MAXFRAMESIZE)
                                        {
                                            outFrame = frame;
                                            outFrame.Length += lCurrentLength;
                                            break;
                                        }
                                        else
                                        {
                                            frame.Full = true;
                                        }
                                    }
                                }
                                if (outFrame == null)
                                {
                                    // The output branch mirrors the input branch: a new output
                                    // frame holding this parameter plus an empty input frame are
                                    // appended together.
                                    outFrame = new PLCNextFrame();
                                    outFrame.IsInput = false;
                                    outFrame.Length = lCurrentLength;
                                    liFrames.Add(outFrame);

                                    inFrame = new PLCNextFrame();
                                    inFrame.IsInput = true;
                                    liFrames.Add(inFrame);
                                }
                                outFrame.Offset = lOutOffset;
                                CollectPorts(nNodeId, outFrame, parameter as _3S.CoDeSys.DeviceObject.IDataElement4, parameter.Identifier);
                                lOutOffset += parameter.GetBitSize();
                            }
                        }
                        // Both offsets are rounded up to a multiple of 16 and then set to the
                        // larger one, e.g. in 20 and out 8 become 32 and 16, then both 32, so the
                        // next module starts on the same aligned bit in both directions.
                        lInOffset = (lInOffset + 15) / 16 * 16;
                        lOutOffset = (lOutOffset + 15) / 16 * 16;
                        if (lInOffset > lOutOffset)
                        {
                            lOutOffset = lInOffset;
                        }
                        else
                        {
                            lInOffset = lOutOffset;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// <para>Creates the Configuration, Process Data and Parameterization file</para>
        /// </summary>
        /// <param name="liFiles">List of files</param>
        /// <param name="stFilePath">File path without file name</param>
        /// <param name="nProjectHandle">Project handle</param>
        /// <param name="objectGuidParent">Device object Guid</param>
        /// <param name="liModules">List of project modules Guid</param>
        internal static void CreateParentTicFile(LList<string> liFiles, string stFilePath, int nProjectHandle, Guid objectGuidParent, LSortedList<int, Guid> liModules)
        {
            LList<PLCNextFrame> liFrames = new LList<PLCNextFrame>();

            // Node IDs count from 0 in the order that liModules.Values returns the modules, and
            // each module's ports carry its node ID.
            int nNodeId = 0;

            // Both running offsets start at 0 and are carried through every CollectPorts call, so
            // module order sets where each module's ports fall.
            long lInOffset = 0;
            long lOutOffset = 0;
            foreach (var moduleGuid in liModules.Values)
            {
                CollectPorts(nNodeId, liFrames, nProjectHandle, moduleGuid, ref lInOffset, ref lOutOffset); 
                ++nNodeId;
            }

            // Create parent Tic file
            string stTicFilePath = Path.Combine(stFilePath, objectGuidParent.ToString() + ".tic");
            // The parent file is named after the parent object's Guid and is listed before it is
            // opened.
            liFiles.Add(stTicFilePath);
            AuthFileStream file = AuthFile.Open(stTicFilePath, System.IO.FileMode.Create);
            if (file != null)
            {
                Encoding encoding = System.Text.Encoding.GetEncoding("utf-8");
                XmlTextWriter writer = new XmlTextWriter(file, encoding);
                writer.Formatting = Formatting.Indented;
                try
                {
                    writer.WriteStartDocument(true);
                    XmlSerializer xs = new XmlSerializer(typeof(TIC));
                    TIC config = new TIC();
                    E e = new E();
                    config.E = e;
                    // The controller element carries six attributes; only DeviceCount depends on
                    // input, being the number of modules, while the others are fixed.
                    e.n = "AXLF:Controller";
                    e.AL = new A[6];
                    e.AL[0] = new A();
                    e.AL[0].n = "DeviceCount";
                    V v = new V();
                    e.AL[0].Item = v;
                    v.Value = liModules.Count.ToString();
                    e.AL[1] = new A();
                    e.AL[1].n = "FrameReference";
                    v = new V();
                    e.AL[1].Item = v;
                    v.Value = "0001";
                    e.AL[2] = new A();
                    e.AL[2].n = "CycleTime";
                    v = new V();
                    e.AL[2].Item = v;
                    v.Value = "0";
                    e.AL[3] = new A();
                    e.AL[3].n = "ChangeTime";
                    v = new V();
                    e.AL[3].Item = v;
                    v.Value = "0";
                    e.AL[4] = new A();
                    e.AL[4].n = "InDelay";
                    v = new V();
                    e.AL[4].Item = v;
                    v.Value = "0";
                    e.AL[5] = new A();
                    e.AL[5].n = "OutDelay";
                    v = new V();
                    e.AL[5].Item = v;
                    v.Value = "0";
                    e.EL = new E[1];
                    E io = new E();
                    e.EL[0] = io;
                    io.n = "IO:Frames";
                    io.AL = new A[1];
                    io.AL[0] = new A();
                    io.AL[0].n = "FrameCount";
                    v = new V();
                    io.AL[0].Item = v;
                    // FrameCount counts every frame CollectPorts created, input and output alike,
                    // so it is always even.
                    v.Value = liFrames.Count.ToString();
                    io.EL = new E[liFrames.Count];
                    // Input and output frames are numbered separately from 1 in list order, e.g. a
                    // list of in, out, in, out gives 1:IN, 1:OUT, 2:IN, 2:OUT.
                    int inId = 1;
                    int outId = 1;
                    for (int i = 0; i < liFrames.Count; ++i)
                    {
                        PLCNextFrame current = liFrames[i];
                        io.EL[i] = new E();
                        io.EL[i].n = "IO:Frame";
                        io.EL[i].AL = new A[2];
                        io.EL[i].AL[0] = new A();
                        io.EL[i].AL[0].n = "FrameId";
                        v = new V();
                        io.EL[i].AL[0].Item = v;
                        if (current.IsInput)
                        {
                            v.Value = inId.ToString() + ":IN";
                            inId += 1;
                        }
                        else
                        {
                            v.Value = outId.ToString() + ":OUT";
                            outId += 1;
                        }
                        io.EL[i].AL[1] = new A();
                        io.EL[i].AL[1].n = "Length";
                        v = new V();
                        io.EL[i].AL[1].Item = v;
                        // Every frame's Length attribute is MAXFRAMESIZE, not the filled length
                        // that CollectPorts tracked in PLCNextFrame.Length.
                        v.Value = PLCNextConstants.MAXFRAMESIZE.ToString();

                        E iopart = new E();
                        io.EL[i].EL = new E[1];
                        io.EL[i].EL[0] = iopart;
                        iopart.n = "IO:Ports";
                        iopart.AL = new A[1];
                        iopart.AL[0]= new A();
                        iopart.AL[0].n = "PortCount";
                        v = new V();
                        iopart.AL[0].Item = v;
                        v.Value = current.Ports.Count.ToString();
                        // Ports are written in the order CollectPorts added them, with the
                        // byte.bit offset and length strings formatted there; an empty paired
                        // frame gets PortCount 0.
                        iopart.EL = new E[current.Ports.Count];
                        for (int k = 0; k < current.Ports.Count; ++k)
                        {
                            PLCNextPort port = current.Ports[k];
                            iopart.EL[k] = new E();
                            iopart.EL[k].n = "IO:Port";
                            iopart.EL[k].AL = new A[5];

                            iopart.EL[k].AL[0] = new A();
                            iopart.EL[k].AL[0].n = "NodeId";
                            v = new V();
                            iopart.EL[k].AL[0].Item = v;
                            v.Value = port.NodeId;

                            iopart.EL[k].AL[1] = new A();
                            iopart.EL[k].AL[1].n = "Name";
                            v = new V();
                            iopart.EL[k].AL[1].Item = v;
                            v.Value = port.Name;

                            iopart.EL[k].AL[2] = new A();
                            iopart.EL[k].AL[2].n = "DataType";
                            v = new V();
                            iopart.EL[k].AL[2].Item = v;
                            v.Value = port.DataType;

                            iopart.EL[k].AL[3] = new A();
                            iopart.EL[k].AL[3].n = "Offset";
                            v = new V();
                            iopart.EL[k].AL[3].Item = v;
                            v.Value = port.Offset;

                            iopart.EL[k].AL[4] = new A();
                            iopart.EL[k].AL[4].n = "Length";
                            v = new V();
                            iopart.EL[k].AL[4].Item = v;
                            v.Value = port.Length;
                        }
                    }

                    xs.Serialize(writer, config);
                }
                catch
                {
                }

                // An exception while building or serializing is discarded by the empty catch, and
                // the stream is still closed here.
                file.Close();
            }
        }

        /// <summary>
        /// <para>Creates a device Tic file</para>
        /// </summary>
        /// <param name="liFiles">List of files</param>
        /// <param name="stFilePath">File path without file name</param>
        /// <param name="nModuleIndex">Module index</param>
        /// <param name="module">PLCNext</param>
        internal static void CreateDeviceTicFile(LList<string> liFiles, string stFilePath, int nModuleIndex, PLCNext module, GDSObject gdsObject)
        {
            // The en-US culture makes F1 formatting use a point as decimal separator, e.g. 2.5
            // stays 2.5 and 3 becomes 3.0, whatever the machine's culture.
            CultureInfo cultureInfo = new CultureInfo("en-US");
            // The file name comes from the same resource that the links file uses as the source of
            // its parent arc.
            string stTicFilePath = Path.Combine(stFilePath, Properties.Resources.TicFileName + ".tic");
            liFiles.Add(stTicFilePath);
            AuthFileStream file = AuthFile.Open(stTicFilePath, System.IO.FileMode.Create);
            if (file != null)
            {
                Encoding encoding = System.Text.Encoding.GetEncoding("utf-8");
                XmlTextWriter writer = new XmlTextWriter(file, encoding);
                writer.Formatting = Formatting.Indented;
                try
                {
                    writer.WriteStartDocument(true);
                    XmlSerializer xs = new XmlSerializer(typeof(TIC));
                    TIC config = new TIC();
                    E e = new E();
                    config.E = e;
                    // The root element is named by the PLCnext library name with its namespace.
                    e.n = Strings.GetPLCnextLibraryNameWithNamespace();
                    List<GDSIOObject> liInChannels = gdsObject.GetSelectedChannels(VarDirection.Input);
                    List<GDSIOObject> liOutChannels = gdsObject.GetSelectedChannels(VarDirection.Output);
                    // FrameCount counts only the directions that have selected channels, so it is
                    // 0, 1 or 2.
                    int iCount = 0;
                    if (liInChannels.Count > 0)
                        iCount++;
                    if (liOutChannels.Count > 0)
                        iCount++;
                    e.EL = new E[1];
                    E io = new E();
                    e.EL[0] = io;
                    e.EL[0].n = "IO:Frames";
                    io.AL = new A[1];
                    io.AL[0] = new A();
                    io.AL[0].n = "FrameCount";
                    V v = new V {Value = iCount.ToString()};
                    io.AL[0].Item = v;
                    // io.EL always has two slots, index 0 for the input frame and index 1 for the
                    // output frame; a direction without channels leaves its slot null.
                    io.EL = new E[2];
                    E iopart = new E();
                    int iPort = 1;
                    if (liInChannels.Count > 0)
                    {
                        io.EL[0] = iopart;
                        iopart.n = "IO:Frame";
                        iopart.AL = new A[2];
                        iopart.AL[0] = new A();
                        iopart.AL[0].n = "FrameId";
                        v = new V {Value = "IN"};
                        iopart.AL[0].Item = v;
                        iopart.AL[1] = new A();
                        iopart.AL[1].n = "Length";
                        v = new V();
                        // The frame length comes from gdsObject.FrameLength for the direction, not
                        // from the ports listed under it.
                        v.Value = gdsObject.FrameLength(VarDirection.Input).ToString();
                        iopart.AL[1].Item = v;
                        iopart.EL = new E[1];
                        E ioPortPart = new E();
                        iopart.EL[0] = ioPortPart;
                        ioPortPart.n = "IO:Ports";
                        ioPortPart.AL = new A[1];
                        ioPortPart.AL[0] = new A();
                        ioPortPart.AL[0].n = "PortCount";
                        v = new V();
                        v.Value = liInChannels.Count.ToString();
                        ioPortPart.AL[0].Item = v;
                        ioPortPart.EL = new E[liInChannels.Count];

                        E portPart;
                        foreach (var item in liInChannels)
                        {
                            portPart = new E();
                            // iPort starts at 1, so input ports fill slots 0 to count - 1.
                            ioPortPart.EL[iPort - 1] = portPart;
                            portPart.n = "IO:Port";
                            portPart.AL = new A[5];

                            portPart.AL[0] = new A();
                            portPart.AL[0].n = "NodeId";
                            // Device ports always carry NodeId 0.
                            v = new V {Value = "0"};
                            portPart.AL[0].Item = v;

                            portPart.AL[1] = new A();
                            portPart.AL[1].n = "Name";
                            v = new V {Value = item.PortName};
                            portPart.AL[1].Item = v;

                            portPart.AL[2] = new A();
                            portPart.AL[2].n = "DataType";
                            v = new V {Value = item.PortType};
                            portPart.AL[2].Item = v;

                            portPart.AL[3] = new A();
                            portPart.AL[3].n = "Offset";
                            v = new V();
                            // PortOffset is written with one decimal place, e.g. 1.3 for an offset
                            // given in byte.bit form.
                            v.Value = item.PortOffset.ToString("F1", cultureInfo);
                            portPart.AL[3].Item = v;

                            portPart.AL[4] = new A();
                            portPart.AL[4].n = "Length";
                            // BOOL ports get the fixed length 0.1, one bit in byte.bit form; every
                            // other type uses PortDataSize with one decimal place.
                            if (item.PortType == "BOOL")
                            {
                                v = new V {Value = "0.1"};
                            }
                            else
                            {
                                v = new V {Value = item.PortDataSize.ToString("F1", cultureInfo)};
                            }
                            portPart.AL[4].Item = v;

                            iPort++;
                        }
                    }

                    if (liOutChannels.Count > 0)
                    {
                        // The output frame gets its own E object, so it shares nothing with the
                        // input frame filled above.
                        iopart = new E();
                        io.EL[1] = iopart;
                        io.EL[1].n = "IO:Frame";
                        iopart.AL = new A[2];
                        iopart.AL[0] = new A();
                        iopart.AL[0].n = "FrameId";
                        v = new V {Value = "OUT"};
                        iopart.AL[0].Item = v;
                        iopart.AL[1] = new A();
                        iopart.AL[1].n = "Length";
                        v = new V();
                        v.Value = gdsObject.FrameLength(VarDirection.Output).ToString();
                        iopart.AL[1].Item = v;
                        iopart.EL = new E[1];
                        E ioportPart = new E();
                        iopart.EL[0] = ioportPart;
                        ioportPart.n = "IO:Ports";
                        ioportPart.AL = new A[1];
                        ioportPart.AL[0] = new A();
                        ioportPart.AL[0].n = "PortCount";
                        v = new V();
                        v.Value = liOutChannels.Count.ToString();
                        ioportPart.AL[0].Item = v;
                        ioportPart.EL = new E[liOutChannels.Count];

                        E portPart;
                        int i = 0;
                        foreach (var item in liOutChannels)
                        {
                            portPart = new E();
                            // Output ports fill their array from slot 0 through i, independent of
                            // the input count.
                            ioportPart.EL[i] = portPart;
                            portPart.n = "IO:Port";
                            portPart.AL = new A[5];

                            portPart.AL[0] = new A();
                            portPart.AL[0].n = "NodeId";
                            v = new V {Value = "0"};
                            portPart.AL[0].Item = v;

                            portPart.AL[1] = new A();
                            portPart.AL[1].n = "Name";
                            v = new V {Value = item.PortName};
                            portPart.AL[1].Item = v;

                            portPart.AL[2] = new A();
                            portPart.AL[2].n = "DataType";
                            v = new V {Value = item.PortType};
                            portPart.AL[2].Item = v;

                            portPart.AL[3] = new A();
                            portPart.AL[3].n = "Offset";
                            v = new V();
                            v.Value = item.PortOffset.ToString("F1", cultureInfo);
                            portPart.AL[3].Item = v;

                            portPart.AL[4] = new A();
                            portPart.AL[4].n = "Length";
                            if (item.PortType == "BOOL")
                            {
                                v = new V { Value = "0.1" };
                            }
                            else
                            {
                                v = new V {Value = item.PortDataSize.ToString("F1", cultureInfo)};
                            }
                            portPart.AL[4].Item = v;

                            i++;
                            // iPort keeps counting here, but output slots are indexed by i.
                            iPort++;
                        }
                    }
                    xs.Serialize(writer, config);
                }
                catch (Exception caughtException)
                {
                    // The error is logged with the file path and the flattened exception against
                    // the primary project's handle, and the stream is still closed below.
                    Messages.WriteError(stTicFilePath + " not written:\r\n" + Messages.FlattenException(caughtException), APEnvironment.Engine.Projects.PrimaryProject.Handle);
                }

                file.Close();
            }
        }
        /// <summary>
        /// <para>Returns the TIC device type</para>
        /// </summary>
        /// <param name="stDeviceId">Current device Id</param>
        /// <returns></returns>
        internal static string GetTicDeviceType(string stDeviceId)
        {
            // IDs are upper-cased before matching, so 000000a0 matches 000000A0; several IDs can
            // share one result.
            switch(stDeviceId.ToUpperInvariant())
            {
                case "00000091":
                case "00531005":
                    return "00000100";
                case "000000A0":
                case "000000A1":
                case "000000AA":
                    return "00200010";
                case "000000A2":
                    return "00200012";
                case "000000A3":
                    return "00100010";
                case "000000A4":
                case "000000A5":
                case "000000A6":
                case "000000A8":
                case "00001A0C":
                case "00001A0D":
                case "00001A0E":
                    return "00200008";
                case "000000A7":
                case "00001A0F":
                case "00001A10":
                    return "00100008";
                case "000000A9":
                    return "00300008";
                case "000000AB":
                    return "0020000C";
                case "000000B1":
                case "000000B4":
                case "00001B06":
                    return "00020040";
                case "000000B0":
                case "000000F0":
                    return "000200FF";
                case "000000B3":
                    return "00020808";
                case "000000C0":
                case "00001C01":
                    return "00000814";
                case "000000D0":
                case "000000D6":
                case "000000DB":
                case "00001D18":
                    return "00800002";
                case "000000D1":
                case "000000D7":
                case "000000DC":
                case "000000DE":
                case "00000D07":
                case "00001D19":
                    return "00400002";
                case "000000D2":
                case "00000D03":
                    return "00800004";
                case "000000D3":
                case "00000D06":
                    return "00400004";
                case "000000D5":
                case "000000DA":
                    return "00400001";
                case "000000D8":
                    return "00800008";
                case "000000D9":
                    return "00800001";
                case "000000DF":
                    return "00400008";
                case "000000F1":
                    return "0008001C";
                case "000000F2":
                    return "0010100C";
                case "000000F3":
                    return "08301014";
                case "000000F4":
                    return "0000200C";
                case "000000F5":
                    return "00001014";
                case "000000F6":
                    return "00001010";
                case "000000F7":
                    return "0080102E";
                case "00000D01":
                    return "20800001";
                case "00000D04":
                case "00000D05":
                    return "00C00002";
                case "000000DD":
                case "00000D02":
                    return "00C00001";
                case "000D0D02":
                case "000D0D03":
                    return "00800001";
                case "00000A00":
                case "00000D00":
                    return "20400001";
                case "00000F00":
                    return "0881000A";
                case "00000F01":
                    return "0841000A";
                case "00000FD2":
                    return "00410008";
                case "00000FD0":
                    return "00410001";
                case "00000FD1":
                    return "00810001";
                case "00000FD3":
                    return "00810008";
                case "00000FD4":
                    return "00418030";
                case "0000E0A1":
                    return "00240040";
                case "010000DA":
                    return "0800200C";
                case "010000DB":
                    return "08002006";
                case "000000F8":
                    return "00002008";
                case "00001F09":
                case "00001F0A":
                    return "0008000A";
            }

            // An unlisted ID yields an empty string rather than an error; a null stDeviceId throws
            // at ToUpperInvariant.
            return "";
        }

        /// <summary>
        /// Follows the same steps as CreateTicFiles but writes the .compmeta file, passing index 1
        /// and the PLCNext object from GetConfiguration on to the writer.
        /// </summary>
        internal static void CreateCompMetaXml(LList<string> liFiles, string stPath, int nProjectHandle, Guid objectGuidParent)
        {
            int nIdx = 1;

            PLCNext module = GetConfiguration(nProjectHandle, objectGuidParent, 1);

            GDSObject gdsObject = GDSObject.GetGDSObject(objectGuidParent, nProjectHandle);

            // Create device compmeta file
            CreateDeviceCompMetaFile(liFiles, stPath, nIdx, module, gdsObject);
        }

        /// <summary>
        /// Writes a component definition whose first item is an empty program group list and whose
        /// second is a port list with all selected inputs followed by all selected outputs.
        /// </summary>
        private static void CreateDeviceCompMetaFile(LList<string> liFiles, string stFilePath, int nIndex, PLCNext module, GDSObject gdsObject)
        {
            // The file is named after the PLCnext library component name, the same name used as
            // the component type below.
            string stCompFilePath = Path.Combine(stFilePath, Strings.PLCnextLibraryComponentName + ".compmeta");
            liFiles.Add(stCompFilePath);
            AuthFileStream file = AuthFile.Open(stCompFilePath, System.IO.FileMode.Create);
            if (file != null)
            {
                var encoding = Encoding.GetEncoding("utf-8");
                var writer = new XmlTextWriter(file, encoding)
                             {
                                 Formatting = Formatting.Indented
                             };
                try
                {
                    writer.WriteStartDocument(true);
                    var xs = new XmlSerializer(typeof(MetaConfigurationDocument));
                    var config = new MetaConfigurationDocument();
                    var comp = new ComponentDefinition();
                    config.Item = comp;
                    comp.type = Strings.PLCnextLibraryComponentName;

                    comp.Items = new object[2];
                    var programGroupList = new ProgramGroupListDefinition();
                    comp.Items[0] = programGroupList;
                    var portList = new PortListDefinition();
                    comp.Items[1] = portList;

                    var liInChannels = gdsObject.GetSelectedChannels(VarDirection.Input);
                    var liOutChannels = gdsObject.GetSelectedChannels(VarDirection.Output);

                    // The port array holds exactly one slot per selected channel, and nPortIndex
                    // runs through it across both loops, so outputs start right after the last
                    // input.
                    var ports = new PortDefinition[liInChannels.Count + liOutChannels.Count];
                    portList.Port = ports;

                    var nPortIndex = 0;

                    for (var i = 0; i < liInChannels.Count; ++i)
                    {
                        var current = liInChannels[i];
                        ports[nPortIndex] = new PortDefinition();
                        // Every port name gets the prefix 0. through GetComponentPortName, e.g.
                        // PortName Speed gives 0.Speed.
                        ports[nPortIndex].name = GetComponentPortName(0 , current.PortName);
                        ports[nPortIndex].type = current.GetComponentPortType();
                        ports[nPortIndex].attributes = "Input";
                        // The port dimension is written as the text of the channel's
                        // GetPortDimension result.
                        ports[nPortIndex].dimensions = current.GetPortDimension().ToString();
                        ++nPortIndex;
                    }

                    for (var i = 0; i < liOutChannels.Count; ++i)
                    {
                        var current = liOutChannels[i];
                        ports[nPortIndex] = new PortDefinition();
                        ports[nPortIndex].name = GetComponentPortName(0, current.PortName);
                        ports[nPortIndex].type = current.GetComponentPortType();
                        ports[nPortIndex].attributes = "Output";
                        ports[nPortIndex].dimensions = current.GetPortDimension().ToString();
                        ++nPortIndex;
                    }
                    xs.Serialize(writer, config);
                }
                catch (Exception caughtException)
                {
                    // The error is logged with the file path and the flattened exception against
                    // the primary project's handle, and the stream is still closed below.
                    Messages.WriteError(stCompFilePath + " not written:\r\n" + Messages.FlattenException(caughtException), APEnvironment.Engine.Projects.PrimaryProject.Handle);
                }

                file.Close();
            }
        }

        /// <summary>
        /// Joins the index and the name with a dot, e.g. 0 and Speed give 0.Speed.
        /// </summary>
        private static string GetComponentPortName(int nIdx, string stName)
        {
            return nIdx.ToString() + "." + stName;
        }
    }
}
