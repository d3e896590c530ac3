using System.Collections.Generic;

namespace QuavoTo.V1
{
	/// <summary>
	/// Start of a choice block: its options in order and its end. With useObjects the options are canvas object
	/// names picked by clicking the object; otherwise the question UI shows them.
	/// </summary>
	public class ChoiceStartCommand : CommandV1 {
		public bool useObjects;
		public List<ChoiceCommand> choices = new List<ChoiceCommand>();
		public ChoiceEndCommand choiceEnd;
		public override string ToString ()
		{
			return "ID : " + Id + " CHOICE START" + (useObjects ? "(OBJECTS)" : "");
		}
	}
	/// <summary>
	/// One option; its branch runs from the next command up to the next option or the block end.
	/// </summary>
	public class ChoiceCommand : CommandV1 {
		public string Text;
		public ChoiceEndCommand choiceEnd;
		public override string ToString ()
		{
			return "ID : " + Id + " CHOICE : " + Text;
		}
	}
	/// <summary>
	/// End of a choice block; Clear resets the scene state there.
	/// </summary>
	public class ChoiceEndCommand : CommandV1 {
		public bool Clear;
		public override string ToString ()
		{
			return "ID : " + Id + " CHOICE END" + (Clear ? "(CLEAR)" : "");
		}
	}
	/// <summary>
	/// Goes back to the enclosing choice so it is asked again.
	/// </summary>
	public class ChoiceRestartCommand : CommandV1 {
		public ChoiceStartCommand choiceStart;
		public override string ToString ()
		{
			return "ID : " + Id + " CHOICE RESTART";
		}
	}
	/// <summary>
	/// Resets the scene state.
	/// </summary>
	public class ClearCommand : CommandV1 {
		public override string ToString ()
		{
			return "ID : " + Id + " CLEAR";
		}
	}
	/// <summary>
	/// A call on one character, Name.FuncName(Args).
	/// </summary>
	public class CharacterCommand : CommandV1 {
		public string Name;
		public string FuncName;
		public List<string> Args;
		public override string ToString ()
		{
			return "ID : " + Id + " " + Name + "." + FuncName + "(" + string.Join(",", Args) + ")";
		}
	}
}
