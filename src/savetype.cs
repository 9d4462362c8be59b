/*
 * Declares a serializable enum with three values: day, month, year.
 */
using System;

namespace ZenviNo
{
    [Serializable]
    internal enum savetype
    {
        /// <summary>
        /// Default underlying values are 0, 1 and 2, in declaration order.
        /// </summary>
        day,
        month,
        year,
    }
}
