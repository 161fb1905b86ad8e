/*
 * Describes one serializable choice made for data-contract transfer: its descriptive text, a
 * script value, a list of actions, a delay and an assignee. Clone gives a copy that can be changed
 * without touching the original.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Configuration
{
    [DataContract]
    public class Choice
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string TaskDesignId { get; set; }

        [DataMember]
        public string ScriptValue { get; set; }

        [DataMember]
        public List<Action> Actions { get; set; }

        [DataMember]
        public int Delay { get; set; }

        [DataMember]
        public string AssignTo { get; set; }

        /// <summary>
        /// Actions are deep-cloned, so edits to the copy's actions leave the source's actions
        /// unchanged; a null list stays null.
        /// </summary>
        public Choice Clone()
        {
            // The string and int members are copied as they are, which is enough because strings
            // are immutable; only the action list needs rebuilding per item.
            return new Choice
            {
                Id = Id,
                Description = Description,
                TaskDesignId = TaskDesignId,
                ScriptValue = ScriptValue,
                Actions = Actions != null ? Actions.Select(a => a.Clone()).ToList() : null,
                Delay = Delay,
                AssignTo = AssignTo
            };
        }
    }
}
