using System.Collections.Generic;

namespace QuavoTo
{
	/// <summary>
	/// Takes script commands into the scene state; the first responder (by GetOrder) that returns true owns a command.
	/// </summary>
	public interface CommandResponder
	{
		bool ApplyCommandToState(string name, List<string> args, SceneStateManager.State state, CommandEngine engine);

		void Force(bool playing);

		int GetOrder();
	}
}
