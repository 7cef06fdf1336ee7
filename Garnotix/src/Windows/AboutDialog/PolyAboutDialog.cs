/*
 * Builds a fixed-size About box in code from PolyAssemblyInfo.Instance. A docked label holds the
 * assembly details one per line, and a docked OK button closes the box.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Garnotix.Windows.AboutDialog
{
	/// <summary>
	/// Shows the product, title, version, company, copyright and description of the entry assembly.
	/// </summary>
	public class PolyAboutDialog : Form
	{
		private readonly Label infoLabel = new Label();
		private readonly Button okButton = new Button();

		public PolyAboutDialog()
		{
			PolyAssemblyInfo info = PolyAssemblyInfo.Instance;

			infoLabel.Name = "infoLabel";
			infoLabel.Dock = DockStyle.Fill;
			infoLabel.Padding = new Padding(12);
			infoLabel.Text = String.Join(Environment.NewLine, new String[] {
				info.Product, info.Title, "Version " + info.Version, info.Company, info.Copyright, String.Empty, info.Description });

			okButton.Name = "okButton";
			okButton.Text = "OK";
			okButton.DialogResult = DialogResult.OK;
			okButton.Dock = DockStyle.Bottom;

			Controls.Add(infoLabel);
			// The button is added after the label that fills the form, so docking gives it the
			// bottom strip first and the label fills the rest.
			Controls.Add(okButton);
			AcceptButton = okButton;
			ClientSize = new Size(360, 190);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "About " + info.Product;
		}
	}
}
