/*
 * Orders SDK product events by LogTime, earliest first, returning -1, 1 or 0. Because equal times
 * compare as 0, an unstable sort such as List.Sort may reorder events that were logged at the same
 * time.
 */
using System;
using System.Collections.Generic;

namespace Obvilix.Console.MMC
{
    public class TimeComparer :IComparer<Obvilix.Console.SDK.ProductEvent>
    {

        #region IComparer<ProductEvent> Members

        public int Compare(Obvilix.Console.SDK.ProductEvent event1, Obvilix.Console.SDK.ProductEvent event2)
        {
            if (event2.LogTime > event1.LogTime)
            {
                return -1;
            }
            else if (event2.LogTime < event1.LogTime)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }
        #endregion
    }
}
