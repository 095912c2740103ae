using Kingdee.Draveza.UI.InterfaceCom;
using System;
using System.Linq;
using System.Windows.Forms;

namespace UIServiceExample
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Timer timer = new Timer { Interval = 1000 };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    Console.WriteLine("opened: " + form.GetType().FullName + " \"" + form.Text + "\" " + form.Controls["lblState"].Text);
                    form.Close();
                }
            };
            timer.Start();
            // props as the host passes them; no ConnectionString here, so the form shows that the state can't be read
            new UIService().ShowMainForm("{\"AcctNumber\":\"001\",\"Tid\":\"T100\",\"IsPublic\":true,\"Pid\":\"\"}", "1", "");
            Console.WriteLine("closed");
        }
    }
}
