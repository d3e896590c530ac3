namespace QuavoTo
{
	/// <summary>
	/// One command of a parsed script; Id is its 1-based place in the list.
	/// </summary>
	public class Command
	{
		public int Id;

		public virtual void Execute(CommandEngine engine)
		{
		}
	}
}
