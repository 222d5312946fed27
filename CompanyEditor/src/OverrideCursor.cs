/*
 * Sets a WPF mouse override cursor for the life of an instance and restores the earlier one on
 * Dispose, using a static stack shared by all instances so that nested uses unwind.
 */
using System;
using System.Windows.Input;
using System.Collections;
using System.Collections.Generic;

namespace CompanyEditor
{
    /// <summary>
    /// Provides a mechanism to change the cursor across the application using a stack-based mechanism.
    /// </summary>
    public class OverrideCursor : IDisposable
    {
        public OverrideCursor(Cursor changeToCursor)
        {
            s_Stack.Push(changeToCursor);
            if (Mouse.OverrideCursor != changeToCursor)
                Mouse.OverrideCursor = changeToCursor;
        }

       public void Dispose()
        {
            // This pops the top entry, not necessarily this instance's, so instances must be
            // disposed in reverse order of creation; once the stack is empty the override becomes
            // null.
            s_Stack.Pop();

            Cursor cursor = s_Stack.Count > 0 ? s_Stack.Peek() : null;
            if (cursor != Mouse.OverrideCursor)
                Mouse.OverrideCursor = cursor;
        }

        static Stack<Cursor> s_Stack = new Stack<Cursor>();
    }
}
