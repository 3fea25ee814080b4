/*
 * An immutable two-value holder; the values are set in the constructor and read through First and
 * Second.
 */
namespace Jalvevan.Util
{
    public sealed class Pair<k, v>
    {
        private k first;
        private v second;
        public Pair(k first, v second)
        {
            this.first = first;
            this.second = second;
        }
        public k First()
        {
            return this.first;
        }

        public v Second()
        {
            return this.second;
        }
    }
}
