// A stand-in for the Map host, for running the add-in here: the host's part. It registers the
// host's resources, creates the add-in and calls Initialize, GetUI and Dispose as the Map host
// does, printing each step, what came back and any exception.
using System;
using System.Globalization;
using System.Linq;
using Map;

namespace MapHost
{
    public static class Program
    {
        private static int failures;

        /// <summary>
        /// Runs every step, even after one has failed. Returns 1 when a step threw, else 0.
        /// </summary>
        public static int Main()
        {
            Console.WriteLine("MapHost: a stand-in for the Map host, starting the WFS add-in");
            Host host = new Host("example.map", new CoordinateSystem("EPSG:25832"));
            foreach (string id in new[] { "0", "1", "2", "3" })
            {
                host.AddResource("LineStyles", "", id, id);
                host.AddResource("LineWeights", "", id, id);
            }
            host.AddResource("Fonts", "", "Arial", "Arial");
            host.AddResource("Fonts", "", "Courier New", "Courier New");
            host.AddResource("TextStyles", "", "Standard", "Standard");
            host.AddResource("Justifications", "", "0", "Left Top");
            host.AddResource("Justifications", "", "1", "Left Center");
            host.AddResource("Justifications", "", "2", "Left Bottom");
            host.AddResource("CellLibraries", "", "WFS.cel", "WFS.cel");
            host.AddResource("Cells", "WFS.cel", "Tree", "Tree");
            host.AddResource("Cells", "WFS.cel", "Well", "Well");
            foreach (string name in new[] { "ADDINDK_WFS_CONFIG", "ADDINDK_WFS_USE_MODEL", Host.ExtentVariable, Host.FenceVariable })
            {
                Console.WriteLine("  variable " + name + " = \"" + host.ReadVariable(name) + "\"");
            }
            Step("host extents", () => Text(host.GetExtent()) + ", fence " + Text(host.GetExtentFromFence()));

            Map.AddIn.WFS.AddIn addIn = null;
            Step("new Map.AddIn.WFS.AddIn()", () => addIn = new Map.AddIn.WFS.AddIn());
            Step("Initialize(host)", () =>
            {
                Created(addIn).Initialize(host);
                return "returned; models: " + string.Join(", ", host.Models.Select(m => m.Name))
                    + "; referenced from the active model: " + string.Join(", ", ((Model)host.ActiveModel).References);
            });
            Step("GetUI()", () => Created(addIn).GetUI());
            Step("Dispose()", () =>
            {
                Created(addIn).Dispose();
                return "returned";
            });
            Console.WriteLine("MapHost: done, " + failures + " step(s) threw");
            return failures == 0 ? 0 : 1;
        }

        /// <summary>
        /// Prints the step, runs it and prints what came back, or the exception's type and
        /// message (and those of its inner exceptions).
        /// </summary>
        private static void Step(string name, Func<object> step)
        {
            Console.WriteLine("step: " + name);
            try
            {
                object result = step();
                Console.WriteLine("  came back: " + (result == null ? "null" : result as string ?? "a " + result.GetType().FullName));
            }
            catch (Exception ex)
            {
                failures++;
                for (Exception e = ex; e != null; e = e.InnerException)
                {
                    Console.WriteLine("  threw " + e.GetType().FullName + ": " + e.Message);
                }
            }
        }

        /// <summary>
        /// The add-in, or an exception that says it was not created.
        /// </summary>
        private static Map.AddIn.WFS.AddIn Created(Map.AddIn.WFS.AddIn addIn)
        {
            if (addIn == null)
            {
                throw new InvalidOperationException("there is no add-in: creating it failed");
            }
            return addIn;
        }

        private static string Text(IBox box)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", box.Low.X, box.Low.Y, box.High.X, box.High.Y);
        }
    }
}
