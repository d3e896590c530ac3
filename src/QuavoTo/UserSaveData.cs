using System.Collections.Generic;

namespace QuavoTo
{
	/// <summary>
	/// Progress in one story: where it stands, the script's variables and the ids of the lines shown.
	/// </summary>
	public class UserSaveData
	{
		public int DramaId;
		public int EpisodeId;
		public int StoryId;
		public int ChapterId;
		public int CommandId;
		public int SaveSlot;
		public int Point;
		public bool IsDirty;
		public Expressions Data = new Expressions();
		public List<int> HistoryTextIDs = new List<int>();
	}
}
