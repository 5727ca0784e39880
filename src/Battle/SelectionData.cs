using System.Collections.Generic;

namespace Battle
{
    /// <summary>
    /// A command the server sent back for a target choice (error 90000): it is sent again with the
    /// chosen card added.
    /// </summary>
    public class SelectionData
    {
        public BattleApiCommand command;
        public Dictionary<string, string> args;
        public long selectId;
        public long[] candidates;

        public SelectionData(BattleApiCommand command, Dictionary<string, string> args, long selectId, long[] candidates)
        {
            this.command = command;
            this.args = args;
            this.selectId = selectId;
            this.candidates = candidates;
        }

        public bool Validate()
        {
            return candidates != null && candidates.Length > 0;
        }
    }
}
