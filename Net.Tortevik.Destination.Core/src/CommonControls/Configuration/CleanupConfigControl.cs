/*
 * Builds a check box, a day counter and a label in code, and mirrors them into a KeepInfo object.
 * Setting KeepInfo loads the controls from that object, and every later change to either control
 * is written straight back into the same object. The control starts disabled until it is given a
 * KeepInfo that is not null.
 */
using System;
using System.Windows.Forms;
using Net.Tortevik.Destination.Data;
using Net.Tortevik.Destination.Resources;

namespace Net.Tortevik.Destination.CommonControls.Configuration
{
	/// <summary>
	/// Edits how long the backups on a destination are kept.
	/// </summary>
	public class CleanupConfigControl : UserControl
	{
		private readonly CheckBox _enabledCheckBox;
		private readonly NumericUpDown _daysNumericUpDown;
		private KeepInfo _keepInfo;

		public CleanupConfigControl()
		{
			_enabledCheckBox = new CheckBox {Text = Strings.CleanupOlderThan, AutoSize = true};
			_daysNumericUpDown = new NumericUpDown {Minimum = 1, Maximum = 3650, Width = 55};
			var daysLabel = new Label {Text = Strings.CleanupDays, AutoSize = true, Anchor = AnchorStyles.Left};
			var panel = new FlowLayoutPanel {Dock = DockStyle.Fill, WrapContents = false};
			panel.Controls.AddRange(new Control[] {_enabledCheckBox, _daysNumericUpDown, daysLabel});
			Controls.Add(panel);
			Size = new System.Drawing.Size(300, 27);
			_enabledCheckBox.CheckedChanged += OnValueChanged;
			_daysNumericUpDown.ValueChanged += OnValueChanged;
			Enabled = false;
		}

		/// <summary>
		/// The edited value; null shows nothing.
		/// </summary>
		public KeepInfo KeepInfo
		{
			get { return _keepInfo; }
			set
			{
				// Clearing the field first means the change handlers, which the two assignments
				// below trigger, cannot write half-loaded values into either the old or the new
				// object.
				_keepInfo = null;
				if (value != null)
				{
					_enabledCheckBox.Checked = value.Enabled;
					// Assigning a Value outside Minimum to Maximum would throw, so the stored days
					// are clamped first: 0 shows as 1 and 5000 as 3650. The object keeps its own
					// number until either control changes.
					_daysNumericUpDown.Value = Math.Max(_daysNumericUpDown.Minimum, Math.Min(_daysNumericUpDown.Maximum, value.Days));
				}
				_keepInfo = value;
				Enabled = value != null;
			}
		}

		private void OnValueChanged(object sender, EventArgs e)
		{
			_daysNumericUpDown.Enabled = _enabledCheckBox.Checked;
			if (_keepInfo != null)
			{
				_keepInfo.Enabled = _enabledCheckBox.Checked;
				// Both fields are written on every change, so touching either control overwrites
				// both.
				_keepInfo.Days = (int)_daysNumericUpDown.Value;
			}
		}
	}
}
