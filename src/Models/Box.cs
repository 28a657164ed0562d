/*
 * A read-only pair of corner points fixed by the constructor, which stores them as given without
 * comparing or reordering them.
 */
namespace Map.AddIn.WFS.Models
{
    public class Box : IBox
    {
        private IPoint low;
        private IPoint high;

        public Box(IPoint low, IPoint high)
        {
            this.low = low;
            this.high = high;
        }

        public IPoint Low
        {
            get { return low; }
        }

        public IPoint High
        {
            get { return high; }
        }
    }
}
