/*
 * Queues commands for the read screens. RegEvent packs a register name, an option and command
 * bytes into a cmdBuild and hands it to quarezoCumClass under this control; derived screens
 * override the empty FillinText and showIntxt.
 */
using System.Windows.Forms;

namespace SolneZo
{
    //读取界面基类
    public class UCbase : UserControl
    {
        //往发送队列里插入需要发送的命令,应答回到本界面的FillinText
        public void RegEvent(string reg, object opt, byte[] cmd)
        {
            cmdBuild obis = new cmdBuild();
            obis.reg = reg;
            obis.strOpt = opt;
            obis.cmdByte = cmd;
            quarezoCumClass.S().AddCmd(this, obis);
        }

        public virtual void FillinText(byte[] pData, int nDataLen, cmdBuild obis)
        {
        }

        public virtual void showIntxt(string strValue)
        {
        }
    }
}
