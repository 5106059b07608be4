namespace ParameterLoadingUtility.Forms
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;

    using DevExpress.XtraEditors;

    internal partial class AboutBox : XtraForm
    {
        public AboutBox()
        {
            InitializeComponent();

            // Set after InitializeComponent, so these values replace whatever the designer
            // assigned.
            this.Text = $@"About {AssemblyTitle}";
            this.labelProductName.Text = AssemblyProduct;
            this.labelVersion.Text = $@"Software Version {AssemblyVersion}";
            this.labelCopyright.Text = AssemblyCopyright;
            this.labelCompanyName.Text = AssemblyCompany;
            this.textBoxDescription.Text = AssemblyDescription;
        }

        #region Assembly Attribute Accessors

        public string AssemblyTitle
        {
            get
            {
                var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                if (attributes.Length > 0)
                {
                    var titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    // An empty title counts as missing and falls through to the file name.
                    if (titleAttribute.Title != "")
                    {
                        return titleAttribute.Title;
                    }
                }

                // CodeBase is a file URI, and only its file name without the extension is kept.
                return Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        public string AssemblyVersion => GetAssemblyVersion();

        public string AssemblyDescription
        {
            get
            {
                var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                if (attributes.Length == 0)
                {
                    return string.Empty;
                }

                return ((AssemblyDescriptionAttribute)attributes[0]).Description;
            }
        }

        public string AssemblyProduct
        {
            get
            {
                var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length == 0)
                {
                    return string.Empty;
                }

                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }

        public string AssemblyCopyright
        {
            get
            {
                var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length == 0)
                {
                    return string.Empty;
                }

                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }

        public string AssemblyCompany
        {
            get
            {
                var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                if (attributes.Length == 0)
                {
                    return string.Empty;
                }

                return ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
        }

        public static string GetAssemblyVersion()
        {
            var assembly = Assembly.GetExecutingAssembly();
            var assemblyName = assembly.GetName();

            // Original string
            var wholeVersion = assemblyName.Version.ToString();       // e.g. 1.3.5101.18031

            // Manipulate it
            var versionString = wholeVersion;
            var split = versionString.Split('.');
            // Only four-part versions are shortened. Any other form is returned unchanged.
            if (split.Length != 4)
            {
                return wholeVersion;
            }

            // Only the digits of the fourth part are parsed. For 1.3.5101.0, buildnum is 0 and the
            // result is 1.3.5101, while 1.3.5101.18031 is returned whole.
            var build = new string(split[3].Where(char.IsDigit).ToArray());
            var buildnum = Convert.ToInt32(build);

            if (buildnum != 0)
            {
                return wholeVersion;            // no changes needed!
            }

            // Remove the last segment
            Array.Resize(ref split, 3);

            // Re-join and use the result
            wholeVersion = string.Join(".", split);
            return wholeVersion;
        }

        #endregion

        /// <summary>
        /// Sealed, so the assignment to Text in the constructor cannot reach an override in a
        /// derived class.
        /// </summary>
        public sealed override string Text
        {
            get => base.Text;
            set => base.Text = value;
        }
    }
}
