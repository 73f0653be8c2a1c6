using System;

namespace AdminToolkit
{
    /// <summary>
    /// Serialized to admintoolkit.json; the constructor defaults only apply when no parsable file
    /// exists.
    /// </summary>
    class AdminModConfig
    {
        #region user set configuraiton

        public string PlayerRoleRestrain { get; set; }
        public string PlayerRoleNormal { get; set; }
        public bool RuleRoleChangerEnabled { get; set; }
        public TimeSpan BackupDelay { get; set; }
        public uint BackupCount { get; set; }
        public bool Autobackup { get; set; }



       
        #endregion
        /// <summary>
        /// Set the default entries: in case of first time run, no config, all defaulted.
        /// </summary>
        public AdminModConfig()
        {
            // These must match server role codes exactly, or RulesCommand leaves role changes off.
            PlayerRoleRestrain = "suvisitor";
            PlayerRoleNormal = "suplayer";
            RuleRoleChangerEnabled = false;
            BackupDelay = new TimeSpan(4, 0, 0); // time between automatic system backups
            // The backups command accepts only 4 or more here.
            BackupCount = 6;    // number of backups to keep

            Autobackup = false; // when used; this can be set to come back on when server starts.
        }


    }
}
