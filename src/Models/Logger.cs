/*
 * One StringBuilder shared by the whole process, with no locking around it.
 */
using System.Text;

namespace Map.AddIn.WFS.Models
{
    public static class Logger
    {
        public static StringBuilder Log = new StringBuilder();
    }
}
