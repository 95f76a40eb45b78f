using System.Drawing;
using System.Windows.Forms;

namespace Connectivity.Library.Common.Windows
{
	/// <summary>
	/// Puts the host's font on a control and on every control it holds, over the fonts that
	/// the designer resources set on them.
	/// </summary>
	public static class FontUtil
	{
		public static void SetControlFont(Control control, Font font)
		{
			control.Font = font;
			foreach (Control child in control.Controls)
			{
				SetControlFont(child, font);
			}
		}
	}
}
