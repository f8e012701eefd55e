using System;
using System.Windows.Forms;

namespace Welralix.License.Gui.Utils
{
    /// <summary>
    /// Курсор ожидания на время долгой операции.
    /// </summary>
    public static class CursorUtils
    {
        /// <summary>
        /// Выполняет действие под курсором ожидания; исключения действия проходят дальше, курсор
        /// возвращается в любом случае.
        /// </summary>
        public static void WaitProcess(Action action)
        {
            Cursor previous = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                action();
            }
            finally
            {
                Cursor.Current = previous;
            }
        }
    }
}
