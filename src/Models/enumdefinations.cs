/*
 * Declares an internal class whose only member is an empty public parameterless constructor.
 */
namespace Map.AddIn.WFS.Models
{
    class enumdefinations
    {
        public enumdefinations()
        { }
    }
}
