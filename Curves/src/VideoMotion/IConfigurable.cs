/*
 * Lets an implementer hand out a Windows Forms window from GetConfigurationWindow.
 */
using System.Windows.Forms;

namespace VideoMotion {
	public interface IConfigurable {
		Form GetConfigurationWindow();
	}
}
