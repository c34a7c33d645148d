/*
 * Holds one object in the Data dependency property. Because the class derives from Freezable, an
 * instance declared as a resource can take part in bindings and hand a parent's DataContext to
 * display content.
 */
using System.Windows;

namespace MotorAutoSetup.UserControls
{
    /// <summary>
    /// 親のDataContextを表示用コンテンツに渡すためのプロキシクラス
    /// </summary>
    public class BindingProxy : Freezable
    {
        #region "定義"
        /// <summary>
        /// データコンテキスト渡しプロパティ:親のDataContext
        /// </summary>
        public static readonly DependencyProperty DataProperty = 
            DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));
        #endregion

        /// <summary>
        /// データコンテキスト渡しプロパティ:親のDataContext
        /// </summary>
        public object Data
        {
            get
            { 
                return GetValue(DataProperty);
            }

            set
            {
                SetValue(DataProperty, value);
            }
        }

        /// <summary>
        /// Freezable requires this override to create a blank instance when it is cloned or frozen.
        /// It returns a new proxy whose Data is still the registered default of null.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }
    }
}
