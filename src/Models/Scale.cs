/*
 * Pairs a name with a numeric value; both properties are settable and unchecked.
 */
namespace Map.AddIn.WFS.Models
{
    public class Scale
    {
        public string Name { get; set; }
        public double Value { get; set; }
    }
}
