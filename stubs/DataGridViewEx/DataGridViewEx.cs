// Stand-in for the maker's DataGridViewEx library: the program's record grid, which uses only what
// every DataGridView has.
namespace DataGridViewEx
{
    public class DataGridViewEx : System.Windows.Forms.DataGridView
    {
    }
}
