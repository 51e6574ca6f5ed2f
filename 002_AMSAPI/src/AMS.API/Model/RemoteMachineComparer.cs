/*
 * Equality by Id alone, so two records with Id 7 but different Name count as one in Distinct or a
 * HashSet.
 */
using System;
using System.Collections.Generic;

namespace AMS.API.Model
{
    public class RemoteMachineComparer : IEqualityComparer<RemoteMachine>
    {
        public Boolean Equals(RemoteMachine x, RemoteMachine y)
        {
            // A null argument throws NullReferenceException.
            return x.Id == y.Id;
        }

        public Int32 GetHashCode(RemoteMachine obj)
        {
            return obj.Id.GetHashCode();
        }
    }
}
