// Stand-in for the workflow graph renderer: instead of drawing the process model it shows the
// model file's text.
using System.IO;
using System.Windows.Forms;

namespace UFIDA.U8.Workflow.GraphLib.UI
{
    public class GraphControl : TextBox
    {
        public GraphControl() { Multiline = true; ReadOnly = true; ScrollBars = ScrollBars.Both; }

        public void OpenFile(string fileName) { Text = File.ReadAllText(fileName); }
    }
}
