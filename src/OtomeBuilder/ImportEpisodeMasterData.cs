/*
 * Builds an episode from a plist hashtable, reading only "name" and "episode_id" and ignoring
 * other keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace OtomeBuilder
{
    [Serializable]
    public class ImportEpisodeMasterData
    {
        public string Name;
        public int EpisodeId;
        public List<ImportChapterMasterData> ChapterList;

		public static ImportEpisodeMasterData LoadFromPlistHash(Hashtable ht)
		{
			var data = new ImportEpisodeMasterData();

			foreach(var key in ht.Keys) {
                if (Equals(key, "name")) { data.Name = (string)ht[key]; }
                else if (Equals(key, "episode_id")) { data.EpisodeId = (int)ht[key]; }
            }

            // ChapterList is returned empty and non-null; this method adds no chapters.
            data.ChapterList = new List<ImportChapterMasterData>();

			return data;
        }
    }
}
