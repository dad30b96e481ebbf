/*
 * Plain data holders for manifest content: ManifestProperty keeps one parsed element's type, name,
 * version, path and file list, while ControllerManifest keeps controller-wide settings, with its
 * strings starting empty and its lists empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.BootServer
{
    /// <summary>
    /// Stores the manifest attribute and its position
    /// </summary>
    internal class ManifestProperty
    {
        public ManifestPropertyType Type;
        public string Path;
        public string Name;
        public string Version;
        public List<string> Files;
        public ManifestProperty()
        {
            Files = new List<string>();
        }
    }

    /// <summary>
    /// This class is used to store the controller manifest
    /// </summary>
    internal class ControllerManifest
    {
        public string SystemName;
        public string SystemPath;
        public string UASSettingsPath;
        public string BackupPath;
        public string ControllerName;
        public string ControllerId;
        public List<string> VolumeLicenses;
        public ControllerManifest()
        {
            // Chained assignment gives both fields the same empty string, so an element missing
            // from the manifest leaves empty text, not null.
            SystemName = SystemPath = string.Empty;
            UASSettingsPath = BackupPath = string.Empty;
            ControllerName = ControllerId = string.Empty;
            VolumeLicenses = new List<string>();
        }
    }
}
