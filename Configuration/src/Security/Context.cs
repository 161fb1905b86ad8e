/*
 * Security context pairing a type string with its roles; Clone copies each role into a new list
 * and leaves a null list null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Configuration.Security
{
    public class Context
    {
        public String Type { get; set; }

        public List<Role> Roles { get; set; }

        public Context Clone() {
            return new Context {
                Type = Type,
                Roles = Roles == null ? null : Roles.Select(r => r.Clone()).ToList()
            };
        }
    }
}
