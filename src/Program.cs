/*
 * Starts the Windows Forms app with one main window. The window's constructor reads settings from
 * quarezoCumClass and uses them to set the interface language and the modBus meter-type flag and
 * address. It then fills a docked tab control with a Modbus read screen and an IR read screen, and
 * passes each screen the raw MeterType string.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;

namespace SolneZo
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormMain());
        }
    }

    //主界面: Modbus读取和红外读取
    public class FormMain : Form
    {
        public FormMain()
        {
            NameValueCollection settings = quarezoCumClass.S().m_Settings;
            string meterType = settings["MeterType"];
            // Enum.Parse throws when the Language setting is missing or names no LANUAGESUPPORT
            // member, so the window is not built.
            quarezoLanugaeClass.S().CurrentLanuage = (LANUAGESUPPORT)Enum.Parse(typeof(LANUAGESUPPORT), settings["Language"]);
            // The flag is true only for MeterType "1" or "2"; any other value, a missing one
            // included, gives false.
            modBus.S()._meterType = meterType == "1" || meterType == "2";
            modBus.S().mAddress = Convert.ToByte(settings["Address"]);

            this.Text = quarezoLanugaeClass.S().GetTranslateNameByChinese("上位机");
            this.ClientSize = new Size(800, 500);
            TabControl tabControl = new TabControl();
            tabControl.Dock = DockStyle.Fill;
            AddTab(tabControl, "Modbus", new UCmodRead(meterType));
            AddTab(tabControl, "IR", new UCmIrRead(meterType));
            this.Controls.Add(tabControl);
        }

        private void AddTab(TabControl tabControl, string strTitle, UCbase uc)
        {
            TabPage page = new TabPage(strTitle);
            uc.Dock = DockStyle.Fill;
            page.Controls.Add(uc);
            tabControl.TabPages.Add(page);
        }
    }
}
