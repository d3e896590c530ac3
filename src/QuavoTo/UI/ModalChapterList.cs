using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuavoTo
{
    /// <summary>
    /// The development build's chapter list: a row a chapter of the episode that is playing, from the manifest the
    /// engine holds (none for a plain script); a row starts its chapter at its first line.
    /// </summary>
    public class ModalChapterList : GNUIModal
    {
        [SerializeField] private Transform m_Content;

        public override void Init()
        {
            base.Init();
            GameManager game = GameManager.Instance;
            EpisodeManifest episode = game.Engine == null ? null : game.Engine.Manifest.Episodes.Find(e => e.EpisodeId == game.LoadedSaveData.EpisodeId);
            if (episode == null)
            {
                return;
            }
            foreach (ChapterManifest chapter in episode.Chapters)
            {
                int chapterId = chapter.ChapterId;
                var data = new Dictionary<string, object>
                {
                    { "title", chapter.Name ?? "Chapter " + chapterId },
                    { "OnClick", new Action(() => { Hide(); game.StartChapter(chapterId); }) },
                };
                GNUIManager.LoadUIBase("Items/SettingItem", m_Content, data);
            }
        }
    }
}
