/*
 * ScriptableObject asset, created from the ProjectFiles/ProjectSetting menu, holding a project's
 * identity, version strings and audio conversion settings. Its folder paths are derived from Name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OtomeBuilder
{
    [CreateAssetMenu(menuName = "ProjectFiles/ProjectSetting")]
    public class ProjectSettingData : ScriptableObject
    {
        [SerializeField]
        public string ProjectRoot;

        [SerializeField]
        public string PackageName;
        [SerializeField]
        public string Name;
        [SerializeField]
        public string Lang;
        [SerializeField]
        public string Version;
        [SerializeField]
        public string EngineVersion;
        [SerializeField]
        public List<string> AudioConvertFrom = new List<string>() { "mp3", "m4a" };
        [SerializeField]
        public string AudioConvertTo = "ogg";
        /// <summary>
        /// This and the two folder properties below are recomputed on each read from Name: "Demo"
        /// gives "Projects/Demo/Resources", and a null Name gives "Projects//Resources".
        /// </summary>
        [SerializeField]
        public string ResourcesFolder { get { return "Projects/" + Name + "/Resources"; } }

        [SerializeField]
        public string ExportFolder { get { return "Projects/" + Name + "/Export"; } }

        [SerializeField]
        public string OutputFolder { get { return "Projects/" + Name + "/Output"; } }

        /// <summary>
        /// Static, so one value is shared by every instance and is not saved in the asset.
        /// </summary>
        public static ProjectSettingData CurrentProjectOnSettingWin;


    }
}
