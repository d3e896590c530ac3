using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuavoTo
{
	/// <summary>
	/// Base of a script runner: its commands, where it stands (CommandId) and its status. A subclass runs the
	/// commands and answers the control calls.
	/// </summary>
	public abstract class CommandThread : MonoBehaviour
	{
		public enum COMMAND_STATUS
		{
			READY, READY_TO_PLAY, PLAYING, WAITING, TERMINATING, TERMINATED, END
		}

		public COMMAND_STATUS STATUS { get; set; }
		public bool IsPaused { get; set; }
		public int CommandId { get; set; }
		public CommandEngine Engine { get; private set; }

		protected List<Command> m_commands;
		public List<Command> Commands { get { return m_commands; } }

		/// <summary>The first state is ready and waits for Run.</summary>
		public bool IsReadyToPlay { get { return STATUS == COMMAND_STATUS.READY_TO_PLAY; } }

		public virtual void Init(CommandEngine engine, string text, int commandId)
		{
			Engine = engine;
			STATUS = COMMAND_STATUS.READY;
			IsPaused = false;
			CommandId = 1;
		}

		public abstract void Next();
		public abstract void Load(int commandId);
		public abstract void Jump(int commandId);
		public abstract void Run();
		public abstract void Pause();
		public abstract void Resume();
		public abstract void Terminate();

		/// <summary>The command with the given id (1-based), null past the end.</summary>
		public Command GetCommand(int id, List<Command> list)
		{
			if (list == null || id < 1 || id > list.Count)
				return null;
			return list[id - 1];
		}

		/// <summary>Waits until Next (or the auto mode through GameManager) lets the script go on.</summary>
		protected IEnumerator WaitInput()
		{
			STATUS = COMMAND_STATUS.WAITING;
			while (STATUS == COMMAND_STATUS.WAITING)
				yield return null;
		}
	}
}
