/*
 * Builds the packed body of a save request from up to two records. A "050004" map carries story
 * progress from SaveData, and a "050015" map carries the nickname from DramaSaveData. Each map is
 * emitted only when its record exists and reports IsDirty, so the list holds zero, one or two
 * maps.
 */
using System.Collections.Generic;
using MsgPack;
using MsgPack.Serialization;

namespace QuavoTo
{
	public class UserStorySaveRequest : ApiRequest
	{
		public UserSaveData SaveData { get; set; }

		public UserDramaSaveData DramaSaveData { get; set; }

		override public IList<MessagePackObject> packed
		{
			get
			{
				IList<MessagePackObject> packed = new List<MessagePackObject>();
				MessagePackObjectDictionary d = new MessagePackObjectDictionary();
				// Every numeric field below is sent as its ToString text rather than as a
				// MessagePack integer.
				if (this.SaveData != null && this.SaveData.IsDirty)
				{
					// id キー
					d.Add(new MessagePackObject("id"), (new MessagePackObject("050004")));

					// drama_id キー
					d.Add(new MessagePackObject("drama_id"), (new MessagePackObject(this.SaveData.DramaId.ToString())));

					// episode_id キー
					d.Add(new MessagePackObject("episode_id"), (new MessagePackObject(this.SaveData.EpisodeId.ToString())));

					// story_id キー
					d.Add(new MessagePackObject("story_id"), (new MessagePackObject(this.SaveData.StoryId.ToString())));

					// point キー
					d.Add(new MessagePackObject("point"), (new MessagePackObject(this.SaveData.Point.ToString())));

					// chapter_id キー
					d.Add(new MessagePackObject("chapter_id"), (new MessagePackObject(this.SaveData.ChapterId.ToString())));

					// command_id キー
					d.Add(new MessagePackObject("command_id"), (new MessagePackObject(this.SaveData.CommandId.ToString())));

					// save_slot キー
					d.Add(new MessagePackObject("save_slot"), (new MessagePackObject(this.SaveData.SaveSlot.ToString())));

					// data キー
					if (this.SaveData.Data != null)
					{
						// The data key is left out when Data is null; otherwise it carries the
						// JSON text from ToJson.
						d.Add(new MessagePackObject("data"), (new MessagePackObject(this.SaveData.Data.ToJson())));
					}
					// パックに入れる
					packed.Add(new MessagePackObject(d));
				}

				if (this.DramaSaveData != null && this.DramaSaveData.IsDirty)
				{
					// A new dictionary keeps the nickname map apart from the progress map.
					// Otherwise keys such as id and drama_id would collide in one map.
					d = new MessagePackObjectDictionary();

					// id キー
					d.Add(new MessagePackObject("id"), (new MessagePackObject("050015")));
					// drama_id キー
					d.Add(new MessagePackObject("drama_id"), (new MessagePackObject(this.DramaSaveData.DramaId.ToString())));

					// nickname キー
					d.Add(new MessagePackObject("nickname"), (new MessagePackObject(this.DramaSaveData.NickName.ToString())));

					// パックに入れる
					packed.Add(new MessagePackObject(d));
				}

				// IsDirty is only read here, so building packed does not clear the flags, and
				// reading it twice yields the same maps.
				return packed;
			}
		}
	}
}
