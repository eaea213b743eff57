using System.Windows.Forms;

namespace 鹊桥采集
{
    /// <summary>
    /// Simulated keyboard input for the focused control.
    /// </summary>
    public static class MockInput
    {
        /// <summary>
        /// Presses Ctrl+V, so the focused control pastes the clipboard.
        /// </summary>
        public static void MultiKey_Ctrl_V()
        {
            SendKeys.SendWait("^v");
        }
    }
}
