using System.Windows.Forms;

namespace EvbeDex.SMConverterWizard_ME.Wizard_Controls
{
    /// <summary>
    /// Base class for all controls. This allows us to pull multiple controls into a single array and only use
    /// one controlHolder object.
    /// </summary>
    public class BaseControl : UserControl
    {
        /// <summary>
        /// Static, so every wizard page shares this one instance. Pages hand data forward through
        /// it; for example, post offices picked on one page are read by the domain and conversion
        /// pages.
        /// </summary>
        public static ConversionInfo conversionInfo = new ConversionInfo();

        private System.ComponentModel.Container components = null;

        public BaseControl()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            // Double buffering with all painting done in WM_PAINT cuts flicker when the background
            // image is redrawn.
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(BaseControl));
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.Name = "BaseControl";
			this.Size = new System.Drawing.Size(580, 270);

		}
		#endregion 

        //virtual functions for simple reuse in derived classes.
        public virtual void DoInit()
        {
        }
        /// <summary>
        /// By default every page lets the wizard move on.
        /// </summary>
        public virtual bool DoValidate()
        {
            return true;
        }

        public virtual void DoDone()
        {            
        }
    }
}
