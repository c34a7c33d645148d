// Stand-in for ViewModelBase and ShowMessageArgs of ConetUI, the maker's UI library, which
// cannot be had here. Only the members this project calls.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;

namespace ConetUI.ViewModel
{
    /// <summary>
    /// ビューモデルの基底クラス
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            OnPropertyChanged(((MemberExpression)property.Body).Member.Name);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// メッセージ表示イベントの引数
    /// </summary>
    public class ShowMessageArgs : EventArgs
    {
        public string Message { get; set; }

        public MessageDialog.MessageTypes Type { get; set; }

        public MessageBoxResult Result { get; set; }
    }
}
