using System.Windows.Forms;

namespace Com.Norritor.Cake.CakeApp.UI.Controls
{
   public partial class FitSummariesDataGridView : DataGridView
   {
      private System.ComponentModel.IContainer components = null;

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
         components = new System.ComponentModel.Container();
      }
   }
}
