/*
 * Declares non-generic set interfaces built on IList. ISet adds a bool-returning Add that hides
 * IList's index-returning Add, plus AddAll and First, and ISortedSet adds TailSet, which takes a
 * limit object.
 */
using System.Collections;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace Obvilix.Server.Scheduler
{
    public interface ISet:System.Collections.ICollection, System.Collections.IEnumerable, System.Collections.IList
    {
        new bool Add (object obj);
        bool AddAll (System.Collections.ICollection c);
        object First ();
    }

    public interface ISortedSet:Obvilix.Server.Scheduler.ISet, System.Collections.ICollection, System.Collections.IEnumerable, System.Collections.IList
    {
        Obvilix.Server.Scheduler.ISortedSet TailSet (object limit);
    }
}
