using System.ComponentModel;
using System.Windows.Forms;

namespace Net.Tortevik.Destination.CommonControls.Components
{
	/// <summary>
	/// A NumericUpDown that may be left empty, for a value that is not set.
	/// </summary>
	public class SpecialNumericUpDown : NumericUpDown
	{
		public SpecialNumericUpDown(IContainer container)
		{
			container.Add(this);
		}

		protected override void ValidateEditText()
		{
			if (!string.IsNullOrEmpty(Text))
			{
				base.ValidateEditText();
			}
		}
	}
}
