/*
 * A role with an id, an actions string and a built-in flag; Clone copies all three into a new
 * instance.
 */
using System;

namespace Configuration.Security
{
    public class Role
    {
        public String Id { get; set; }

        public String Actions { get; set; }

        public Boolean IsBuiltIn { get; set; }

        public Role Clone() {
            return new Role {
                Id = Id,
                Actions = Actions,
                IsBuiltIn = IsBuiltIn
            };
        }
    }
}
