/*
 * Reports whether a data record has a column of the given name, comparing names case-insensitively
 * with the invariant culture, so callers can check before reading an optional column.
 */
using System;
using System.Data;

namespace Dali.Common
{
    public static class DataRecordExtensions
    {
        public static bool HasColumn(this IDataRecord dr, string columnName)
        {
            for (int i = 0; i < dr.FieldCount; i++)
            {
                if (dr.GetName(i).Equals(columnName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
