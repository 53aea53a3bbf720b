namespace VeldaTra.TicClass
{
    using System.Collections.Generic;

    /// <summary>
    /// One bus module as the export reads it from its device: identification, process data length
    /// and parameter records.
    /// </summary>
    public class PLCNext
    {
        private readonly List<PLCNextPara> _paras = new List<PLCNextPara>();

        public string NodeID { get; set; } = string.Empty;

        public string ConsecutiveNumber { get; set; } = string.Empty;

        /// <summary>
        /// Module ident number in hex digits without the "16#" prefix.
        /// </summary>
        public string DeviceID { get; set; } = string.Empty;

        /// <summary>
        /// Process data length in bits: the larger of input and output.
        /// </summary>
        public long DeviceLength { get; set; }

        /// <summary>
        /// Parameter records in the order they are written.
        /// </summary>
        public List<PLCNextPara> Paras
        {
            get { return _paras; }
        }
    }

    /// <summary>
    /// One parameter record of a module; all values are written as text.
    /// </summary>
    public class PLCNextPara
    {
        public string Index { get; set; } = string.Empty;

        public string SubIndex { get; set; } = string.Empty;

        /// <summary>
        /// Length in bytes.
        /// </summary>
        public string Length { get; set; } = string.Empty;

        /// <summary>
        /// Value as uppercase hex digits, two per byte.
        /// </summary>
        public string Value { get; set; } = string.Empty;
    }

    /// <summary>
    /// One process data frame of the bus: its direction, filled length and ports.
    /// </summary>
    public class PLCNextFrame
    {
        private readonly List<PLCNextPort> _ports = new List<PLCNextPort>();

        public bool IsInput { get; set; }

        /// <summary>
        /// Set once a parameter did not fit; the frame takes no more parameters.
        /// </summary>
        public bool Full { get; set; }

        /// <summary>
        /// Filled length in bytes.
        /// </summary>
        public long Length { get; set; }

        /// <summary>
        /// Bit offset of the parameter being added.
        /// </summary>
        public long Offset { get; set; }

        public List<PLCNextPort> Ports
        {
            get { return _ports; }
        }
    }

    /// <summary>
    /// One port of a frame; offset and length are written as "byte.bit".
    /// </summary>
    public class PLCNextPort
    {
        public string NodeId { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        public string DataType { get; set; } = string.Empty;

        public string Offset { get; set; } = string.Empty;

        public string Length { get; set; } = string.Empty;
    }

    /// <summary>
    /// Numbers that identify the bus connector and its host parameters in the device description.
    /// </summary>
    public static class PLCNextConstants
    {
        /// <summary>
        /// Module type of the connector whose host parameters describe the bus module.
        /// </summary>
        public const int MODULE_TYPE = 1000;

        /// <summary>
        /// Parameter id holding the record data: two bytes entry count, then the entries.
        /// </summary>
        public const long RECORDDATA = 1;

        /// <summary>
        /// Parameter id holding the module ident number as an IEC literal (16#...).
        /// </summary>
        public const long MODULEIDENTNUMBER = 2;

        /// <summary>
        /// First parameter id of the input process data; the ids follow without gap.
        /// </summary>
        public const long STARTINPUTADDRESS = 1000;

        /// <summary>
        /// First parameter id of the output process data; the ids follow without gap.
        /// </summary>
        public const long STARTOUTPUTADDRESS = 2000;

        /// <summary>
        /// Size limit of one frame in bytes; a frame stays below it.
        /// </summary>
        public const long MAXFRAMESIZE = 512;
    }
}
