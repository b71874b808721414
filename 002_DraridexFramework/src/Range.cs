/*
 * Mutable pair of doubles for a lower and upper bound, with no check between them.
 */
namespace Draridex.Framework
{
    public struct Range
    {
        public double Minimum;
        public double Maximum;
    }
}
