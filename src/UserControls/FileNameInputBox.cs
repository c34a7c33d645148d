/*
 * A TextBox that keeps the characters listed in NgChars out of its text. Typed input that is one
 * of those characters is blocked before it is applied. Any listed characters that still arrive,
 * for example by paste or by setting Text in code, are removed after each change.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace MotorAutoSetup.UserControls
{
    public class FileNameInputBox : TextBox
    {
        private const string NgChars = "\\/:*?\"<>|";
        public FileNameInputBox()
        {
            this.PreviewTextInput += new TextCompositionEventHandler(this.FileNameInputBox_PreviewTextInput);
            this.TextChanged += new TextChangedEventHandler(this.FileNameInputBox_TextChanged);
        }

        /// <summary>
        /// 入力された１文字チェック
        /// </summary>
        private void FileNameInputBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Contains with a string argument looks for the whole composed text, so a
            // multi-character composition that includes a listed character is not blocked here.
            // The TextChanged handler still strips it.
            if (NgChars.Contains(e.Text))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 文字に変化があったら元に戻す
        /// </summary>
        private void FileNameInputBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var newStr = this.Text;
            for(int i = 0; i < NgChars.Length; i++)
            { 
                var chr = NgChars.Substring(i , 1);
                newStr = newStr.Replace(chr, string.Empty);
            }

            // Assigning only when something was removed stops endless recursion, since setting
            // Text raises TextChanged again. That second pass finds nothing to remove.
            if (newStr != this.Text)
            { 
                this.Text = newStr;
            }
        }
    }
}
