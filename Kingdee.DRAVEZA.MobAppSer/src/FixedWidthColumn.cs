/*
 * Provides a grid view column whose Width always follows a FixedWidth dependency property. A
 * coerce callback on Width returns FixedWidth, and a change to FixedWidth re-runs that coercion so
 * the new value reaches Width at once. Because the coerced value replaces any width that is set or
 * dragged, the user cannot resize the column. FixedWidth defaults to NaN, which Width then takes,
 * as with an auto-sized column.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// 定制FixedWidthColumn类，继承GridViewColumn类
    /// </summary>
    public class FixedWidthColumn : GridViewColumn
    {
        /// <summary>
        /// 定制一个宽度依赖属性
        /// </summary>
        public static readonly DependencyProperty FixedWidthProperty = DependencyProperty.Register("FixedWidth", typeof(double), typeof(FixedWidthColumn), new FrameworkPropertyMetadata(Double.NaN, new PropertyChangedCallback(OnFixedWidthChanged)));

        /// <summary>
        /// 静态构造函数，设置约束回调属性
        /// </summary>
        static FixedWidthColumn()
        {
            // Attaches OnCoerceWidth to Width for this type only, so every Width value asked for
            // on this column passes through it.
            GridViewColumn.WidthProperty.OverrideMetadata(typeof(FixedWidthColumn), new FrameworkPropertyMetadata(null, new CoerceValueCallback(OnCoerceWidth)));
        }

        /// <summary>
        /// 一个依赖属性
        /// </summary>
        public double FixedWidth
        {
            get { return (double)GetValue(FixedWidthProperty); }
            set { SetValue(FixedWidthProperty, value); }
        }

        /// <summary>
        /// FixedWidth属性发生变化时，更改FixedWidth属性值
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        private static void OnFixedWidthChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FixedWidthColumn fwc = o as FixedWidthColumn;
            if (fwc != null)
            {
                //当前此属性值已经无效
                fwc.CoerceValue(FixedWidthColumn.WidthProperty);
            }
        }

        /// <summary>
        /// 约束该列宽度属性
        /// </summary>
        /// <param name="o"></param>
        /// <param name="baseValue"></param>
        /// <returns></returns>
        private static object OnCoerceWidth(DependencyObject o, object baseValue)
        {
            FixedWidthColumn fwc = o as FixedWidthColumn;
            if (fwc != null)
            {
                // The requested baseValue is ignored: with FixedWidth 120, asking for a width of
                // 300 still yields 120.
                return fwc.FixedWidth;
            }
            return baseValue;
        }
    }
}
