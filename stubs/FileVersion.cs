// Stand-in for the launcher's version definitions: one game version read from a plain text file,
// a line each, "address NAME VALUE" or "offset NAME VALUE" with the value in hex.
using System;
using System.Collections.Generic;
using System.IO;
using Gibbed.DwarfFortress.Utilities;

namespace Stubs
{
    public class FileVersion : IVersion
    {
        private readonly Dictionary<string, uint> addresses = new Dictionary<string, uint>();
        private readonly Dictionary<string, uint> offsets = new Dictionary<string, uint>();

        public FileVersion(string path)
        {
            foreach (string line in File.ReadAllLines(path))
            {
                string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 3)
                {
                    (parts[0] == "address" ? this.addresses : this.offsets)[parts[1]] = Convert.ToUInt32(parts[2], 16);
                }
            }
        }

        public uint GetAddress(string name)
        {
            return this.addresses[name];
        }

        public uint GetOffset(string name)
        {
            return this.offsets[name];
        }

        public bool HasAddress(string name)
        {
            return this.addresses.ContainsKey(name);
        }

        public bool HasOffset(string name)
        {
            return this.offsets.ContainsKey(name);
        }
    }
}
