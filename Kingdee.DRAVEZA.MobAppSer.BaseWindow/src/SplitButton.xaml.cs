/*
 * Supplies the resource key for the Vista split button style; each read builds a new, equal key.
 */
using System.Windows;

namespace Kingdee.DRAVEZA.MobAppSer.BaseWindow.Control
{
    public class SplitButtonResources
    {

        public static ComponentResourceKey VistaSplitButtonStyleKey
        {
            get { return new ComponentResourceKey(typeof(SplitButtonResources), "VistaSplitButtonStyle"); }
        }
    }
}
