using System;

namespace GartatiaTools
{
    public static class RandomExtension
    {
        /// <summary>
        /// A value in [0, max) other than excluded, each equally likely. An excluded value out of
        /// that range (such as -1) excludes nothing; with max 1 the only value, 0, is returned.
        /// </summary>
        public static int NextOtherThan(this Random random, int max, int excluded)
        {
            if (max < 2 || excluded < 0 || excluded >= max)
            {
                return random.Next(max);
            }
            // Draw from one value fewer and step over the excluded one.
            int value = random.Next(max - 1);
            if (value >= excluded)
            {
                value++;
            }
            return value;
        }
    }
}
