/*
 * Small fixed-size window that keeps a message loop running in debug mode; closing it is what
 * triggers the service shutdown in Main.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Melbevia.Connect.Service
{
  public class DebugWindow : Form
  {
    #region Fields

    private IContainer components;

	  #endregion Fields

    #region Methods

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.SuspendLayout();
      // 
      // DebugWindow
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(243, 59);
      this.Name = "DebugWindow";
      this.Text = "Melbevia Connect Service";
      this.ResumeLayout(false);
    }

    public DebugWindow()
    {
      InitializeComponent();
    }

    #endregion Methods

  }
}
