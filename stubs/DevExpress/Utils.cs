// Stand-in for DevExpress written for this project: only the members the program calls,
// built on System.Windows.Forms.
namespace DevExpress.Utils
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Appearance of an editor. When Options.UseFont is true, Font is applied to the owning control.
    /// </summary>
    public class AppearanceObject
    {
        private readonly Control owner;
        private Font font;

        internal AppearanceObject(Control owner)
        {
            this.owner = owner;
            this.Options = new AppearanceOptions(this);
        }

        public Font Font
        {
            get
            {
                return this.font;
            }

            set
            {
                this.font = value;
                this.Apply();
            }
        }

        public AppearanceOptions Options { get; private set; }

        internal void Apply()
        {
            if (this.Options.UseFont && this.font != null)
            {
                this.owner.Font = this.font;
            }
        }
    }

    public class AppearanceOptions
    {
        private readonly AppearanceObject appearance;
        private bool useFont;

        internal AppearanceOptions(AppearanceObject appearance)
        {
            this.appearance = appearance;
        }

        public bool UseFont
        {
            get
            {
                return this.useFont;
            }

            set
            {
                this.useFont = value;
                this.appearance.Apply();
            }
        }
    }
}

namespace DevExpress.Utils.Menu
{
    /// <summary>
    /// Type of ProgressBarControl.MenuManager; BarManager implements it.
    /// </summary>
    public interface IDXMenuManager
    {
    }
}
