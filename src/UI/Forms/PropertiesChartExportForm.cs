/*
 * Exports a chart to the clipboard or to a PNG or EMF file at a size the user picks. Both export
 * paths go through CopyAndFormatChart, which clones the chart passed to the constructor and
 * applies a white background, the track bar size and the legend choice. The copy path renders the
 * clone as a dual EMF for the clipboard. The save path writes it in the format chosen in the save
 * dialog. UpdateSizeLabel keeps the description under the track bar in step with its value.
 */
using Com.Norritor.Cake.CakeApp.Utilities;
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Drawing.Imaging;
using System.Windows.Forms.DataVisualization.Charting;

namespace Com.Norritor.Cake.CakeApp.UI.Forms
{
    /// <summary>
    /// The form to facilitate properties page's chart's export operations.
    /// </summary>
    /// <seealso cref="System.Windows.Forms.Form" />
    public class PropertiesChartExportForm : Form
    {
        /// <summary>
        /// Export size in pixels at scale 1.0, which is the track bar's middle position; every
        /// other position scales both sides by the same factor, keeping the 3:2 ratio.
        /// </summary>
        private const int BaseChartWidth = 600, BaseChartHeight = 400;

        private Chart Chart
        {
            get;
            set;
        }

        /// <summary>
        /// Each track bar step multiplies both sides by the square root of 2, so the pixel area
        /// doubles per step: 0 gives 300x200, 1 gives 424x283, 2 gives 600x400, 3 gives 849x566 and
        /// 4 gives 1200x800.
        /// </summary>
        private double ExportScale => 0.5 * Math.Pow(Math.Sqrt(2), imageSizeTrackBar.Value);

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertiesChartExportForm" /> class.
        /// </summary>
        /// <param name="chart">The chart.</param>
        public PropertiesChartExportForm(Chart chart)
        {
            InitializeComponent();
            Chart = chart;
        }

        private void CopyChartButton_Click(object sender, EventArgs e)
        {
            using (MemoryStream stream = new MemoryStream()) // Stream to write out of chart to export type first
            {
                Chart exportChart = CopyAndFormatChart();
                // EmfDual is rendered into the memory stream first so it can be read back as a
                // Metafile below.
                exportChart.SaveImage(stream, ChartImageFormat.EmfDual);

                // Rewinds the stream that SaveImage left at its end, so the Metafile reads the
                // image from its start.
                stream.Position = 0;
                Metafile enhWmf = new Metafile(stream); // Load the enhanced metafile into a Metafile

                // Put the enhanced metafile onto the clipboard
                bool success = ClipboardMethods.PutEnhMetafileOnClipboard(Handle, enhWmf);
                enhWmf.Dispose(); // MS example says to do this to the metafile
                exportChart.Dispose();

                // On success the form closes; on failure it stays open so the user can retry or
                // save to a file instead.
                if (success)
                {
                    Close();
                }
                else
                {
                    MessageBox.Show("Couldn't copy image to clipboard!", "Copy Unsuccessful", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
        }

        private void SaveChartButton_Click(object sender, EventArgs e)
        {
            if (saveChartDialog.ShowDialog(this) == DialogResult.OK)
            {
                using (var exportChart = CopyAndFormatChart())
                {
                    // FilterIndex is 1-based and follows the order of the dialog's Filter string
                    // "PNG|*.png|EMF|*.emf", so 1 is PNG and 2 is EMF; a new filter entry needs a
                    // matching case here.
                    switch (saveChartDialog.FilterIndex)
                    {
                        case 1:
                            exportChart.SaveImage(saveChartDialog.FileName, ChartImageFormat.Png);
                            break;
                        case 2:
                            exportChart.SaveImage(saveChartDialog.FileName, ChartImageFormat.Emf);
                            break;
                        default:
                            throw new InvalidOperationException("Expected only 2 options for save format (PNG and EMF).");
                    }
                }
            }
        }

        private Chart CopyAndFormatChart()
        {
            // Round-tripping through the chart serializer yields a separate Chart, so the changes
            // below leave the on-screen chart untouched. The caller owns and disposes the returned
            // chart.
            var stream = new MemoryStream();
            Chart.Serializer.Save(stream);
            stream.Position = 0;
            var copyChart = new Chart();
            copyChart.Serializer.Load(stream);
            stream.Dispose();

            copyChart.BackColor = Color.White;
            // Convert.ToInt32 rounds to the nearest integer, e.g. 424.26 becomes 424 and 282.84
            // becomes 283.
            var width = Convert.ToInt32(ExportScale * BaseChartWidth);
            var height = Convert.ToInt32(ExportScale * BaseChartHeight);
            copyChart.Size = new Size(width, height);

            if (legendCheckBox.Checked == false)
            {
                copyChart.Legends.Clear();
            }

            return copyChart;
        }

        /// <summary>
        /// Handles both the track bar's ValueChanged and the form's Load, so the text is filled in
        /// for the starting value of 2 before the form appears; values outside 0 to 4 leave it
        /// unchanged.
        /// </summary>
        private void UpdateSizeLabel(object sender, EventArgs e)
        {
            switch (imageSizeTrackBar.Value)
            {
                case 0:
                    sizeDescriptionLabel.Text = "XS: Best for small table cells";
                    return;
                case 1:
                    sizeDescriptionLabel.Text = "S: Good for A4/Letter (portrait)";
                    return;
                case 2:
                    sizeDescriptionLabel.Text = "M: Good for A4/Letter (portrait)";
                    return;
                case 3:
                    sizeDescriptionLabel.Text = "L: Best for presentations";
                    return;
                case 4:
                    sizeDescriptionLabel.Text = "XL: Best for large displays";
                    return;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Button for saving chart to file
        /// </summary>
        private Button SaveChartButton;

        /// <summary>
        /// Button for copying chart to Windows clipboard
        /// </summary>
        private Button copyChartButton;

        /// <summary>
        /// Dialog for saving a chart to a file
        /// </summary>
        private SaveFileDialog saveChartDialog;

        /// <summary>
        /// Checkbox for whether to include legend with chart export
        /// </summary>
        private CheckBox legendCheckBox;

        /// <summary>
        /// Track bar for selecting saved chart size
        /// </summary>
        private TrackBar imageSizeTrackBar;

        /// <summary>
        /// Label for description of selected size of chart
        /// </summary>
        private Label sizeDescriptionLabel;
        private Label selectedSizeLabel;

        /// <summary>
        /// Initializations the component.
        /// </summary>
        private void InitializeComponent()
        {
            this.SaveChartButton = new System.Windows.Forms.Button();
            this.copyChartButton = new System.Windows.Forms.Button();
            this.saveChartDialog = new System.Windows.Forms.SaveFileDialog();
            this.legendCheckBox = new System.Windows.Forms.CheckBox();
            this.imageSizeTrackBar = new System.Windows.Forms.TrackBar();
            this.sizeDescriptionLabel = new System.Windows.Forms.Label();
            this.selectedSizeLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.imageSizeTrackBar)).BeginInit();
            this.SuspendLayout();
            // 
            // SaveChartButton
            // 
            this.SaveChartButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.SaveChartButton.Location = new System.Drawing.Point(104, 127);
            this.SaveChartButton.Name = "SaveChartButton";
            this.SaveChartButton.Size = new System.Drawing.Size(75, 23);
            this.SaveChartButton.TabIndex = 4;
            this.SaveChartButton.Text = "&Save";
            this.SaveChartButton.UseVisualStyleBackColor = true;
            this.SaveChartButton.Click += new System.EventHandler(this.SaveChartButton_Click);
            // 
            // copyChartButton
            // 
            this.copyChartButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.copyChartButton.Location = new System.Drawing.Point(12, 127);
            this.copyChartButton.Name = "copyChartButton";
            this.copyChartButton.Size = new System.Drawing.Size(75, 23);
            this.copyChartButton.TabIndex = 3;
            this.copyChartButton.Text = "&Copy";
            this.copyChartButton.UseVisualStyleBackColor = true;
            this.copyChartButton.Click += new System.EventHandler(this.CopyChartButton_Click);
            // 
            // saveChartDialog
            // 
            this.saveChartDialog.Filter = "PNG|*.png|EMF|*.emf";
            this.saveChartDialog.RestoreDirectory = true;
            this.saveChartDialog.Title = "Save Chart";
            // 
            // legendCheckBox
            // 
            this.legendCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.legendCheckBox.AutoSize = true;
            this.legendCheckBox.Checked = true;
            this.legendCheckBox.CheckState = CheckState.Checked;
            this.legendCheckBox.Location = new System.Drawing.Point(15, 104);
            this.legendCheckBox.Name = "legendCheckBox";
            this.legendCheckBox.Size = new System.Drawing.Size(100, 17);
            this.legendCheckBox.TabIndex = 2;
            this.legendCheckBox.Text = "Include &Legend";
            this.legendCheckBox.UseVisualStyleBackColor = true;
            // 
            // imageSizeTrackBar
            // 
            this.imageSizeTrackBar.LargeChange = 1;
            this.imageSizeTrackBar.Location = new System.Drawing.Point(12, 33);
            this.imageSizeTrackBar.Maximum = 4;
            this.imageSizeTrackBar.Name = "imageSizeTrackBar";
            this.imageSizeTrackBar.Size = new System.Drawing.Size(167, 45);
            this.imageSizeTrackBar.TabIndex = 1;
            this.imageSizeTrackBar.Value = 2;
            this.imageSizeTrackBar.ValueChanged += this.UpdateSizeLabel;
            // 
            // sizeDescriptionLabel
            // 
            this.sizeDescriptionLabel.AutoSize = true;
            this.sizeDescriptionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.sizeDescriptionLabel.ForeColor = System.Drawing.SystemColors.GrayText;
            this.sizeDescriptionLabel.Location = new System.Drawing.Point(12, 70);
            this.sizeDescriptionLabel.Name = "sizeDescriptionLabel";
            this.sizeDescriptionLabel.Size = new System.Drawing.Size(0, 13);
            this.sizeDescriptionLabel.TabIndex = 0;
            // 
            // selectedSizeLabel
            // 
            this.selectedSizeLabel.AutoSize = true;
            this.selectedSizeLabel.Location = new System.Drawing.Point(12, 17);
            this.selectedSizeLabel.Name = "selectedSizeLabel";
            this.selectedSizeLabel.Size = new System.Drawing.Size(59, 13);
            this.selectedSizeLabel.TabIndex = 0;
            this.selectedSizeLabel.Text = "Image Si&ze";
            // 
            // PropertiesChartExportForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(191, 162);
            this.Controls.Add(this.selectedSizeLabel);
            this.Controls.Add(this.sizeDescriptionLabel);
            this.Controls.Add(this.imageSizeTrackBar);
            this.Controls.Add(this.legendCheckBox);
            this.Controls.Add(this.SaveChartButton);
            this.Controls.Add(this.copyChartButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PropertiesChartExportForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Export Chart";
            ((System.ComponentModel.ISupportInitialize)(this.imageSizeTrackBar)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

            this.Load += UpdateSizeLabel;
        }

        #endregion
    }
}
