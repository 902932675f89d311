// Does the launcher's part for this one module: lists it, checks it, and runs it over the game's
// memory. Usage: Example.exe MEMORY-IMAGE VERSION-FILE
using System;
using Gibbed.DwarfFortress.Utilities;
using Stubs;
using Valvovio.DwarfFortress.Tools.AdjustProfile;

namespace Example
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            IMemory memory = new FileMemory(args[0]);
            IVersion version = new FileVersion(args[1]);
            Module module = new Module();
            if (module.HideIfUnsupported && !module.SupportsVersion(version))
            {
                Console.WriteLine("{0} is hidden: this version is not supported.", module.Name);
                return;
            }
            Console.WriteLine("{0} {1} by {2}: {3}", module.Name, module.Version, module.Author, module.Description);
            if (module.SupportsMode(ModuleMode.WritableMemory))
            {
                module.Run(ModuleMode.WritableMemory, version, memory, null, args);
            }
        }
    }
}
