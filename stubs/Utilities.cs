// Stand-in for the module launcher's library: the interfaces and types that the module calls, and
// only those. The launcher itself is not available here.
using System;

namespace Gibbed.DwarfFortress.Utilities
{
    public enum ModuleMode
    {
        ReadOnlyMemory,
        WritableMemory,
    }

    public interface ILogger
    {
    }

    public interface IVersion
    {
        uint GetAddress(string name);
        uint GetOffset(string name);
        bool HasAddress(string name);
        bool HasOffset(string name);
    }

    /// <summary>
    /// A vector in the game's memory: Size counts the bytes from its begin to its end, and Data
    /// holds those bytes when they were asked for.
    /// </summary>
    public class MemoryVector
    {
        public MemoryVector(uint size, byte[] data)
        {
            this.Size = size;
            this.Data = data;
        }

        public uint Size { get; private set; }
        public byte[] Data { get; private set; }
    }

    public interface IMemory
    {
        bool Suspend();
        void Resume();
        uint ReadU32(uint address);
        int ReadS32(uint address);
        void WriteS32(uint address, int value);
        MemoryVector ReadVector(uint address, bool readData = false);
    }

    public interface IModule
    {
        string Author { get; }
        string Name { get; }
        Version Version { get; }
        string Website { get; }
        string Description { get; }
        bool HideIfUnsupported { get; }
        Guid Id { get; }

        void Run(ModuleMode mode, IVersion version, IMemory memory, ILogger log, string[] args);
        bool SupportsVersion(IVersion version);
        bool SupportsMode(ModuleMode mode);
    }
}
