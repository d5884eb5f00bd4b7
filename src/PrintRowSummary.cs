using System.Data;
using System.Windows.Forms;

namespace CardProduction
{
    /// <summary>How the printing of one row ended, for the print summary window.</summary>
    public class PrintRowSummary
    {
        public DataGridViewRow Row { get; set; }
        public DataRow DataRow { get; set; }
        public PrintRowStatus Status { get; set; }
        public string Message { get; set; }
        public string ID { get; set; }
    }
}
