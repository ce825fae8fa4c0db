using System;
using System.Collections;


namespace Proto.libs.NumericStringComparer
{
    /// <summary>
    /// Compares two strings logically, in the way that a human would perceive them to be sorted, so that the number 2
    /// comes before the number 11. E.g.:
    /// 
    /// <pre>
    ///    1.gif
    ///    3.gif
    ///    11.gif
    /// </pre>
    /// 
    /// This sort order occurs naturally in Explorer shells but not in standard .NET sorting utilities.
    /// </summary>
    /// <remarks>
    /// This algorithm is labeled O(n^2) even though inspection reveals it to be much closer to O(n).
    /// It is actually closer to O(k*n) where k is the maximum size of numeric strings.
    /// It will perform poorly if person/business names are entirely numeric, like 55555555555555.
    /// </remarks>
    public sealed class StringLogicalComparer: IComparer
    {

        /// <summary>
        /// Singleton object.
        /// The logical string comparer.  The returned comparer is a static instance, and all
        /// callers are given a reference to the same comparer.
        /// </summary>
        public static IComparer Default
        {
            get
            {
                return _default;
            }
        }

        private static readonly IComparer _default = new StringLogicalComparer();

        /// <summary>
        /// Compares two strings logically.
        /// </summary>
        /// <param name="x">The first string to compare.</param>
        /// <param name="y">The second string to compare.</param>
        /// <returns>
        /// An integer value indicating the relative order of the two comparands.
        /// </returns>
        /// <example>
        /// Sort an array: <code>Array.Sort(objarray, new StringLogicalComparer())</code>
        /// </example>
        public int Compare(object x, object y)
        {
            if (x == null && y == null)
                return 0;

            if (x == null)
                return -1;

            if (y == null)
                return 1;

            if ((x is string) && (y is string))
                return Compare((string)x, (string)y);

            return Comparer.Default.Compare(x, y);
        }

        /// <summary>
        /// Compare two strings logically.
        /// </summary>
        /// <param name="s1">The first string to compare.</param>
        /// <param name="s2">The second string to compare.</param>
        /// <returns>
        /// An integer value indicating the relative order of the two comparands.
        /// </returns>
        public static int Compare(string s1, string s2)
        {
            if ((s1 == null) || (s1.Length == 0))
            {
                if ((s2 == null) || (s2.Length == 0))
                    return 0;
                else
                    return -1;
            }
            if ((s2 == null) || (s2.Length == 0))
                return 1;

            int len1 = s1.Length;
            int len2 = s2.Length;
            bool isDigit1 = Char.IsLetterOrDigit(s1[0]);
            bool isDigit2 = Char.IsLetterOrDigit(s2[0]);
            // If the first character in one string is not
            // a letter or digit, we want that string to come before 
            // (less than) the string with the letter or digit.
            if (isDigit1 && !isDigit2)
                return 1;
            else if (!isDigit1 && isDigit2)
                return -1;

            char c1, c2;
            int i1 = 0, i2 = 0;
            int result = 0;
            do
            {
                c1 = s1[i1];
                c2 = s2[i2];
                isDigit1 = Char.IsDigit(c1);
                isDigit2 = Char.IsDigit(c2);

                // Neither is a digit.
                if (!isDigit1 && !isDigit2)
                {
                    if (c1 != c2)
                    {
                        bool isAlpha1 = Char.IsLetter(c1);
                        bool isAlpha2 = Char.IsLetter(c2);
                        if (isAlpha1 && isAlpha2)
                        {
                            c1 = Char.ToUpper(c1);
                            c2 = Char.ToUpper(c2);
                            string sc1 = c1.ToString();
                            string sc2 = c2.ToString();
                            result = sc1.CompareTo(sc2);
                            if (result != 0)
                                return result;
                        }
                        else if (!(isAlpha1 || isAlpha2))
                        {
                            result = c1 - c2;
                            if (result != 0)
                                return (result);
                        }
                        else
                        {
                            // One is a letter, the other a symbol.
                            if (isAlpha1)
                            {
                                // String 1 is alpha, string 2 is symbol.
                                // Alphas come after symbols, so return positive 1.
                                return 1;
                            }
                            else
                            {
                                // String 2 is alpha, string 1 is symbol.
                                // Alphas come after symbols, so return negative 1.
                                return -1;
                            }
                        }
                    }
                }
                else if (isDigit1 && isDigit2)
                {
                    result = CompareNumbers(s1, len1, ref i1, s2, len2, ref i2);
                    if (result != 0)
                        return result;
                }
                else
                {
                    if (isDigit1)
                    {
                        // Number < letter.
                        return -1;
                    }
                    else
                    {
                        // Letter > number.
                        return 1;
                    }
                }
                i1++;
                i2++;

                // i1 is incremented as the index for scanning s1, and i2 for s2.
                // The loop ends when one string runs out of characters.
                if (i1 >= len1) // s1 ran out of data.
                {
                    if (i2 >= len2) // and s1 and s2 finished at the same time.
                        return 0;
                    else // s1 ran out of data first.
                        return -1;
                }
            }
            while (i2 < len2);

            return 1; // s2 ran out of data when s1 still had data.
        }

        private static int CompareNumbers(string s1, int s1Length, ref int i1, string s2, int s2Length, ref int i2)
        {
            int nzStart1 = i1, nzStart2 = i2;    // nz = non zero
            int end1 = i1, end2 = i2;
            int startIndex1 = i1, startIndex2 = i2;

            ScanNumber(s1, s1Length, i1, ref nzStart1, ref end1);
            ScanNumber(s2, s2Length, i2, ref nzStart2, ref end2);
            i1 = end1 - 1;
            i2 = end2 - 1;
            int diff2 = end2 - nzStart2;
            int diff1 = end1 - nzStart1;

            if (diff2 == diff1)
            {
                int diffx;
                for (int j = nzStart1, k = nzStart2; j <= i1; ++j, ++k)
                {
                    diffx = (int)(s1[j]) - (int)(s2[k]);
                    if (diffx != 0)
                    {
                        return diffx;       // Return non-zero difference between the first non equal chars.
                    }
                }
                /*
                This can occur with strings like 23 and 0023
                Note that we compare from the start of the number
                which includes the preceding zeros, but the above
                loop does not process those zeros.
                */
                diff2 = end2 - startIndex2;
                diff1 = end1 - startIndex1;
                if (diff2 == diff1)
                    return 0;
                else
                {
                    // The number with more preceding zeros comes first.
                    if (diff1 > diff2)
                        return -1;
                    else
                        return 1;
                }
            }
            else if (diff2 > diff1)
                return -1;
            else
                return 1;
        }

        private static void ScanNumber(string s, int length, int start, ref int nzStart, ref int end)
        {
            nzStart = start;
            end = start;
            bool countZeros = true;
            char c = s[end];

            do
            {
                if (countZeros)
                {
                    if ('0' == c)
                        nzStart++;
                    else
                    {
                        countZeros = false;
                    }
                }
                end++;
                if (end >= length)
                    break;
                c = s[end];
            }
            while (Char.IsDigit(c));
        }

    }
}
