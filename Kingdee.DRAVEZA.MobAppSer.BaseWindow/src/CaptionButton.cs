/*
 * Button subclass for title-bar buttons whose static constructor makes WPF look up a default style
 * keyed by CaptionButton.
 */
using System.Windows;
using System.Windows.Controls;

namespace Kingdee.DRAVEZA
{
    /// <summary>
    /// 标题栏按钮基类（关闭、最小化、最大化、设置、帮助按钮由此派生并重写OnClick）
    /// </summary>
    public class CaptionButton : Button
    {
        static CaptionButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CaptionButton), new FrameworkPropertyMetadata(typeof(CaptionButton)));
        }
    }
}
