using System.Data;

namespace Map.AddIn.WFS.Models
{
    /// <summary>
    /// The configuration in the 1.0.0 format. It has no schema of its own: Import100ConfigFile
    /// reads a 1.0.0 file into it with ReadXml, which takes the tables from the file.
    /// </summary>
    public class DataSetConfiguration : DataSet
    {
    }
}
