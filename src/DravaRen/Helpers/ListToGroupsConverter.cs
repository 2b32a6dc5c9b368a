/*
 * A MAUI value converter that splits a bound list into fixed-size groups for display. It takes the
 * group size from the converter parameter, either as an int or as numeric text. GetElements walks
 * the items once, fills an array per group, and wraps each finished group in a one-element
 * read-only collection. It converts one way only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace DravaRen.Helpers
{
    public class ListToGroupsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A missing, non-numeric, zero or negative size, or a value that is not enumerable,
            // returns the value unchanged. A string value is enumerable, so it is grouped
            // character by character.
            int groupSize = 0;
            if (parameter is int)
            {
                int number = (int)parameter;
                groupSize = number;
            }
            else
            {
                int result;
                string arg = parameter as string;
                if (arg != null && int.TryParse(arg, out result))
                    groupSize = result;
            }

            if (groupSize > 0)
            {
                IEnumerable elements = value as IEnumerable;
                if (elements != null)
                    return GetElements(groupSize, elements);
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Grouping only works one way, so a binding that writes back hits this exception.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Example with five items and size 2: the groups are [a,b], [c,d], then [e]. The last
        /// group is trimmed to its real length of 1 instead of keeping an empty slot.
        /// </summary>
        private Collection<object> GetElements(int groupSize, IEnumerable elements)
        {
            Collection<object> outList = new Collection<object>();

            int i = 0;
            object[] currentGroup = null;
            foreach (object element in elements)
            {
                if (i == 0)
                    currentGroup = new object[groupSize];

                currentGroup[i] = element;

                // i wraps to 0 exactly when a group fills. That both emits the group and makes the
                // next item start a new array.
                i = (i + 1) % groupSize;

                if (i == 0)
                    outList.Add(new ReadOnlyCollection<object[]>(new[] { currentGroup }));
            }

            if (i > 0)
            {
                if (i < groupSize)
                {
                    object[] oldGroup = currentGroup;
                    currentGroup = new object[i];
                    Array.Copy(oldGroup, currentGroup, i);
                }
                outList.Add(new ReadOnlyCollection<object[]>(new[] { currentGroup }));
            }

            return outList;
        }
    }
}
