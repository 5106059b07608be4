/*
 * Starts the WinForms message loop with MainForm as the main window. It keeps one shared instance
 * of each chart form, plus a settable slot for the engine form.
 */
using System;
using System.Windows.Forms;
using ParameterLoadingUtility.Forms;

namespace ParameterLoadingUtility
{
  internal static class Program
  {
    public static ChartFormTreeView ChartFormTreeView { get; } = new ChartFormTreeView();

    public static ChartFormTaskSwitching ChartFormTaskSwitching { get; } = new ChartFormTaskSwitching();

    public static EngineRpmGeneratorForm EngineForm { get; set; }

    [STAThread]
    private static void Main()
    {
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
      Application.Run(new MainForm());
    }
  }
}
