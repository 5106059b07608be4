// Stand-in for DevExpress written for this project: only the members the program calls,
// built on System.Windows.Forms. Look-and-feel settings are stored, not applied.
namespace DevExpress.LookAndFeel
{
    /// <summary>
    /// The look-and-feel style. Only Skin is named by the program.
    /// </summary>
    public enum LookAndFeelStyle
    {
        Skin
    }

    /// <summary>
    /// Look-and-feel settings. The program passes them to XtraMessageBox and saves/restores
    /// SkinName; nothing here changes how the controls are drawn.
    /// </summary>
    public class UserLookAndFeel
    {
        private static readonly UserLookAndFeel DefaultInstance = new UserLookAndFeel();

        public static UserLookAndFeel Default
        {
            get { return DefaultInstance; }
        }

        public LookAndFeelStyle Style { get; set; }

        public bool UseWindowsXPTheme { get; set; }

        public string SkinName { get; set; }
    }
}
