/*
 * Plugs the profile dialog into the host's module interface. It reports the module's details,
 * accepts only versions that define the four addresses and offsets that Configuration.Initialize
 * reads, and runs only in writable-memory mode. Run shows the dialog modally and resumes the
 * target process when it finishes, whatever the result of Initialize.
 */
using System;
using System.Windows.Forms;
using Gibbed.DwarfFortress.Utilities;

namespace Valvovio.DwarfFortress.Tools.AdjustProfile
{
    public class Module : IModule
    {
        /// <summary>
        /// Fixed identifier returned by Id.
        /// </summary>
        private readonly Guid _Id = new Guid("{821069CC-03C1-4BDD-A71A-4147AF02CCB5}");

        #region Properties

        public string Author
        {
            get { return "Sam Doe (sam.doe@example.com)"; }
        }

        public string Name
        {
            get { return "Adjust Profile"; }
        }

        public Version Version
        {
            get { return new Version(1, 0); }
        }

        public string Website
        {
            get { return "http://wiki.example/index.php/User:SamDoe"; }
        }

        public string Description
        {
            get { return "Allows for saving and loading starting profiles before embarking."; }
        }

        public bool HideIfUnsupported
        {
            get { return true; }
        }

        public Guid Id
        {
            get { return this._Id; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initialize can return false while the process is still suspended, so the failure branch
        /// resumes it before showing the warning.
        /// </summary>
        public void Run(ModuleMode mode, IVersion version, IMemory memory, ILogger log, string[] args)
        {
            Configuration config = new Configuration();
            if (config.Initialize(version, memory))
            {
                config.ShowDialog();
                config.Dispose();
            }
            else
            {
                memory.Resume();
                MessageBox.Show("Initial skill arrays are not available.\nThis module can only be used when carefully preparing for the journey.",
                                "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                config.Dispose();
                return;
            }
            memory.Resume();
        }

        /// <summary>
        /// These four names are exactly the ones Initialize looks up, so a version lacking any of
        /// them is rejected here rather than failing at run time.
        /// </summary>
        public bool SupportsVersion(IVersion version)
        {
            return (version.HasAddress("game_pointer") &&
                    version.HasOffset("game_prepare_offset") &&
                    version.HasOffset("prepare_init_vector_offset") &&
                    version.HasOffset("init_skill_array_offset"));
        }

        /// <summary>
        /// Write Profile writes into the target process, so any other mode is refused.
        /// </summary>
        public bool SupportsMode(ModuleMode mode)
        {
            return (mode == ModuleMode.WritableMemory);
        }

        #endregion
    }
}
