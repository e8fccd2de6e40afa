/*
 * Adds a ToList<T> extension that copies a non-generic ArrayList into a List<T> sized to its
 * count, casting each element to T; an element of another type throws InvalidCastException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace ZalneLix.UDM_Pro.Tools
{
    internal static class Extensions
    {
        public static List<T> ToList<T>(this System.Collections.ArrayList arrayList)
        {
            List<T> list = new List<T>(arrayList.Count);
            foreach (T t in arrayList)
            {
                list.Add(t);
            }
            return list;
        }
    }

}
