/*
 * ScriptableObject gathering the imported project data: characters, episodes, background,
 * character and audio resources, and local products. Each list is initialized at declaration, so a
 * fresh instance holds empty lists rather than null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OtomeBuilder
{
	[Serializable]
    public class ImportProjectSettingData : ScriptableObject
    {
        public List<ImportCharacterMasterData> Characters = new List<ImportCharacterMasterData>();

        public List<ImportEpisodeMasterData> EpisodeList = new List<ImportEpisodeMasterData>();

        public List<ImportResourceData> BackgroundResourceList = new List<ImportResourceData>();
        public List<ImportResourceData> CharacterResourceList = new List<ImportResourceData>();
        public List<ImportResourceData> AudioResourceList = new List<ImportResourceData>();
        public List<ImportLocalDramaProductData> LocalProducts = new List<ImportLocalDramaProductData>();
    }
}
