/*
 * A Windows Forms tab page holding native property page and site pointers.
 */
using System.Windows.Forms;

namespace Allatra.Utilities
{
	internal class PropertyPage : TabPage
	{
		private unsafe IPropertyPage* m_pPage;

		private unsafe IPropertyPageSite* m_pSite;
	}
}
