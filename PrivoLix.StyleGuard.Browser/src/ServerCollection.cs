/*
 * Holds one collection entry from the server listing as plain settable properties. Nothing here
 * checks or derives a value; Installed, the two file names and the version are whatever the code
 * filling the entry assigns.
 */
using System;

namespace PrivoLix.StyleGuard.Browser
{
    /// <summary>
    /// One collection listed in the server's styles.xml.
    /// </summary>
    public class ServerCollection
    {
        public Guid ID { get; set; }
        public bool Installed { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Author { get; set; }
        public string License { get; set; }
        public string Price { get; set; }
        public string LogoPath { get; set; }
        public string FileName { get; set; }
        public string FullPathFileName { get; set; }
        public Version LatestVersion { get; set; }
        public DateTime UploadDate { get; set; }
    }
}
