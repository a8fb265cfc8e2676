using System.Windows.Forms;

namespace SolneZo
{
    //按钮
    public class myButton : Button
    {
    }
}
