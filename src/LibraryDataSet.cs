using System.Data;

namespace GoMan
{
    /// <summary>
    /// DataSet placed on the main form by the designer.
    /// </summary>
    public class LibraryDataSet : DataSet
    {
    }
}
