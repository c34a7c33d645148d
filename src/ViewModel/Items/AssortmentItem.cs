/*
 * A named item that can be selected. Whoever sets `ChangeSelectEvent` is told of every selection
 * change.
 */
using System;
using ConetUI.ViewModel;

namespace MotorAutoSetup.ViewModel.Items
{
    /// <summary>
    /// 選択項目
    /// </summary>
    public class AssortmentItem : ViewModelBase
    {
        private bool isSelected;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AssortmentItem(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// 選択変更時の処理
        /// </summary>
        public Action ChangeSelectEvent { get; set; }

        /// <summary>
        /// 選択されているか
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            // Every set raises the change notification and then the callback, even when the value
            // is unchanged. A callback that sets `IsSelected` again will recurse.
            set
            {
                isSelected = value;
                OnPropertyChanged(() => IsSelected);
                ChangeSelectEvent?.Invoke();
            }
        }
    }
}
