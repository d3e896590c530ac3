/*
 * Reports unlock_achievement as handled without changing state or using its arguments, and returns
 * false for every other command name.
 */
using QuavoTo.V1;

namespace QuavoTo
{
    public class SteamModule : ModuleBase<SteamModule>
    {

        public override bool ApplyCommandToState(string name, System.Collections.Generic.List<string> args,
            SceneStateManager.State state, CommandEngine engine)
        {
            switch (name)
            {
                case "unlock_achievement":
                    if(args.Count > 0)
                    {

                    }
                    break;

                default:
                    return false;
            }

            return true;
        }
    }
}
