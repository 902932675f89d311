// Stand-in for the running game's memory: a memory-image file, whose byte at file offset A is the
// game's byte at address A. Every read and write goes to the file. The game has no threads here to
// stop, so Suspend answers true and Resume does nothing.
using System;
using System.IO;
using Gibbed.DwarfFortress.Utilities;

namespace Stubs
{
    public class FileMemory : IMemory
    {
        private readonly string path;

        public FileMemory(string path)
        {
            this.path = path;
        }

        public bool Suspend()
        {
            return true;
        }

        public void Resume()
        {
        }

        public uint ReadU32(uint address)
        {
            return BitConverter.ToUInt32(this.Read(address, 4), 0);
        }

        public int ReadS32(uint address)
        {
            return BitConverter.ToInt32(this.Read(address, 4), 0);
        }

        public void WriteS32(uint address, int value)
        {
            using (FileStream stream = new FileStream(this.path, FileMode.Open, FileAccess.Write))
            {
                stream.Seek(address, SeekOrigin.Begin);
                stream.Write(BitConverter.GetBytes(value), 0, 4);
            }
        }

        /// <summary>
        /// A vector is two little-endian 32-bit pointers, its begin at the address and its end
        /// four bytes after.
        /// </summary>
        public MemoryVector ReadVector(uint address, bool readData = false)
        {
            uint begin = this.ReadU32(address);
            uint size = this.ReadU32(address + 4) - begin;
            return new MemoryVector(size, readData ? this.Read(begin, (int)size) : null);
        }

        private byte[] Read(uint address, int count)
        {
            byte[] data = new byte[count];
            using (FileStream stream = File.OpenRead(this.path))
            {
                stream.Seek(address, SeekOrigin.Begin);
                stream.Read(data, 0, count);
            }
            return data;
        }
    }
}
