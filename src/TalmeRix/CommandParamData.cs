/*
 * Plain holder of a Guid string, three command strings and an untyped object payload.
 */
using System;

namespace TalmeRix
{
    public class CommandParamData
    {
        public string Guid { get; set; }
        public string CommandParam { get; set; }
        public string CommandSubParam { get; set; }
        public string CommandParamOption { get; set; }

        public object Data { get; set; }
    }
}
