/*
 * Common base for the script command types; adds nothing to Command.
 */
using UnityEngine;

namespace QuavoTo.V1 {
	public class CommandV1 : Command {
		public CommandV1() {
		}
	}
}
