/*
 * Handles two script commands. "metrics" pushes an analytics key/value record tagged with the
 * loaded save's chapter and episode. "survey" shows ModalSurvey with the named title, description
 * and param. Any other command name returns false.
 */
using System.Collections.Generic;

namespace QuavoTo
{
	public class CommonModule : ModuleBase<CommonModule>
	{
		public override bool ApplyCommandToState(string name, List<string> args, SceneStateManager.State state, CommandEngine engine)
		{
			if (name == "metrics")
			{
				if (args.Count > 0)
				{
					// Without loaded save data the command is consumed and nothing is sent.
					if (GameManager.Instance.LoadedSaveData == null)
						return true;

					// A "choice" metric is sent only once per IsChoiced flag, which is cleared
					// here; later calls are skipped until the flag is set again.
					if (string.Equals(args[0], "choice"))
					{
						if (UserDataManager.Instance.UserLocal.IsChoiced)
						{
							UserDataManager.Instance.UserLocal.IsChoiced = false;
						}
						else
						{
							return true;
						}
					}

					MetricsAnalyticsData analyticsData = new MetricsAnalyticsData();
					analyticsData.chapter_id = GameManager.Instance.LoadedSaveData.ChapterId;
					analyticsData.episode_id = GameManager.Instance.LoadedSaveData.EpisodeId;

					analyticsData.key = args[0];
					analyticsData.value = (args.Count > 1 ? args[1] : null);

					AnalyticsHelper.PushData(analyticsData);
				}

				return true;
			}
			else if (name == "survey")
			{
				Dictionary<string, string> namedArgs = NamedArgs(args, 0, "title", "description", "param");
				string title = null, description = null, param = null;
				namedArgs.TryGetValue("title", out title);
				namedArgs.TryGetValue("description", out description);
				namedArgs.TryGetValue("param", out param);

				ModalSurvey.Show(title, description, param, null);

				return true;
			}

			return false;
		}
	}
}
