/*
 * Keeps a static stack of navigation targets whose top entry is the current page. The static
 * constructor seeds it with the task page or the authentication page, depending on
 * Tools.keep_Me_SignedIn. NavigateTo pushes a target and then executes GoToPage. NavigateBack pops
 * the top entry and goes to the new top, and it refuses when only one entry is left, so the first
 * page is never removed. Unauthorized reduces the stack to a single authentication entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;


namespace JalraLio.Tools
{
    public static class NavigationService 
    {
        private static readonly Stack<object> NavigationStack = new Stack<object>();

        static NavigationService()
        {
            if (Tools.keep_Me_SignedIn()){
                NavigationStack.Push("/View/TaskWindow.xaml");
                
            }
            else
            {
                NavigationStack.Push("/View/AuthentificationWindow.xaml");
            }
            
        }

        public static void Unauthorized(object win, IInputElement target)
        {
            // The stack is cleared and left holding only the authentication entry, so
            // CanNavigateBack returns false afterwards.
            if (NavigationStack.Count > 0)
            {
                NavigationStack.Clear();
                

                NavigationStack.Push("/View/AuthentificationWindow.xaml");
                NavigationCommands.GoToPage.Execute(win, target);
            }
            else
            {
                NavigationCommands.GoToPage.Execute(win, target);
                NavigationStack.Push("/View/AuthentificationWindow.xaml");
            }
        }

        public static void NavigateTo(object win, IInputElement target)
        {
            NavigationStack.Push(win);

            NavigationCommands.GoToPage.Execute(win, target);
        }

        public static bool NavigateBack(IInputElement target)
        {
            // Going back needs at least two entries: the current page to pop and a page to return
            // to.
            if (NavigationStack.Count <= 1)
                return false;

            NavigationStack.Pop();

            // The new top may be a URI string or whatever object NavigateTo was given, and it is
            // passed to GoToPage as it is.
            var uri = NavigationStack.Peek();

            NavigationCommands.GoToPage.Execute(uri, target);

            return true;
        }

        public static bool CanNavigateBack()
        {
            return NavigationStack.Count > 1;
        }


    }
}
