/*
 * Group with an id and a name, tied to the security settings registered for its type.
 */
using System;

namespace GarlaZa.Security.Internal
{
    using Core;

    [Serializable()]
    public class Group : GarlaZa.Security.Group
    {
        protected internal Group(int id, string name)
            : base(id, name, Settings.Security[typeof(Group)])
        {
        }
    }
}
