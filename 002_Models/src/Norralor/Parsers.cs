/*
 * Static versions of the parse helpers the content parsers use, plus an integer parser; each
 * returns a neutral default (None or 0) instead of throwing on bad input.
 */
using System;
using Cyvetix;
using Cyvetix.ContentParsers;
using Cymetra;
using Cymetra.UI;
using Norralor.Models;
using Cymetra.And;

namespace Norralor
{
    public static class Parsers
    {


        #region Functions

        /// <summary>
        /// Lower-cases before comparing, so "Full" and "FULL" both map to Full.
        /// </summary>
        public static ImageUrlType ParseImageUrlType(string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                value = value.ToLower();

                if (value == "thumbnail")
                {
                    return ImageUrlType.Thumbnail;
                }
                else if (value == "full")
                {
                    return ImageUrlType.Full;
                }
            }

            return ImageUrlType.None;
        }

        public static float ParseFloat(string value)
        {
            float outVal;

            if (!string.IsNullOrWhiteSpace(value))
            {
                if (float.TryParse(value, out outVal))
                {
                    return outVal;
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns 0 for null, blank, non-numeric or out-of-range text such as "3000000000",
        /// parsing with the current culture.
        /// </summary>
        public static int ParseInt(string value)
        {
            int outVal;

            if (!string.IsNullOrWhiteSpace(value))
            {
                if (int.TryParse(value, out outVal))
                {
                    return outVal;
                }
            }

            return 0;
        }


        #endregion
    }
}
