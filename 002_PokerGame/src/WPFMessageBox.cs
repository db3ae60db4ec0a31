/*
 * Offers the same Show overloads as the system MessageBox, plus versions that take a labels array,
 * and routes them all to ShowCore. ShowCore opens a WPFMessageBoxWindow on the application's
 * dispatcher thread and returns the clicked result. Calls from other threads are marshalled with a
 * synchronous Invoke, so they still block until the box closes. Setting DisableMessage makes every
 * call return OK without showing anything.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace PokerGame
{
    /// <summary>
    /// Represents a WPF MessageBox based on "System.Windows.MessageBox" class 
    /// </summary>
    public static class WPFMessageBox
    {
        /// <summary>
        /// Disable message box and force it to OK
        /// </summary>
        public static bool DisableMessage;

        /// <summary>
        /// Each overload passes only the values it takes, and the rest get ShowCore's defaults:
        /// empty caption, no labels, an OK button, no icon, no default result and no options.
        /// Overloads without an owner pass null for it.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText) => ShowCore(owner: null, messageBoxText: messageBoxText);
        public static MessageBoxResult Show(string messageBoxText, string caption) => ShowCore(owner: null, messageBoxText: messageBoxText, caption: caption);
        public static MessageBoxResult Show(Window owner, string messageBoxText) => ShowCore(owner: owner, messageBoxText: messageBoxText);
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button) => ShowCore(owner: null, messageBoxText: messageBoxText, caption: caption, button: button);
        /// <summary>
        /// Labels rename the shown buttons in their order. For OKCancel, labels[0] is the text of
        /// OK and labels[1] the text of Cancel; missing entries keep the default text.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, string[] labels, MessageBoxButton button) => ShowCore(owner: null, messageBoxText: messageBoxText, caption: caption, labels: labels, button: button);
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption) => ShowCore(owner: owner, messageBoxText: messageBoxText, caption: caption);
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon) => ShowCore(owner: null, messageBoxText: messageBoxText, caption: caption, button: button, icon: icon);
        public static MessageBoxResult Show(string messageBoxText, string caption, string[] labels, MessageBoxButton button, MessageBoxImage icon) => ShowCore(owner: null, messageBoxText: messageBoxText, caption: caption, labels: labels, button: button, icon: icon);
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button) => ShowCore(owner: owner, messageBoxText: messageBoxText, caption: caption, button: button);
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, string[] labels, MessageBoxButton button) => ShowCore(owner: owner, messageBoxText: messageBoxText, caption: caption, labels: labels, button: button);
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult) => ShowCore(owner: null, messageBoxText: messageBoxText, caption: caption, button: button, icon: icon, defaultResult: defaultResult);
        public static MessageBoxResult Show(string messageBoxText, string caption, string[] labels, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult) => ShowCore(owner: null, messageBoxText: messageBoxText, caption: caption, labels: labels, button: button, icon: icon, defaultResult: defaultResult);
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon) => ShowCore(owner: owner, messageBoxText: messageBoxText, caption: caption, button: button, icon: icon);
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, string[] labels, MessageBoxButton button, MessageBoxImage icon) => ShowCore(owner: owner, messageBoxText: messageBoxText, caption: caption, labels: labels, button: button, icon: icon);
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options) => ShowCore(owner: null, messageBoxText: messageBoxText, caption: caption, button: button, icon: icon, defaultResult: defaultResult, options: options);
        public static MessageBoxResult Show(string messageBoxText, string caption, string[] labels, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options) => ShowCore(owner: null, messageBoxText: messageBoxText, caption: caption, labels: labels, button: button, icon: icon, defaultResult: defaultResult, options: options);
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult) => ShowCore(owner: owner, messageBoxText: messageBoxText, caption: caption, button: button, icon: icon, defaultResult: defaultResult);
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, string[] labels, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult) => ShowCore(owner: owner, messageBoxText: messageBoxText, caption: caption, labels: labels, button: button, icon: icon, defaultResult: defaultResult);
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options) => ShowCore(owner: owner, messageBoxText: messageBoxText, caption: caption, button: button, icon: icon, defaultResult: defaultResult, options: options);
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, string[] labels, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options) => ShowCore(owner: owner, messageBoxText: messageBoxText, caption: caption, labels: labels, button: button, icon: icon, defaultResult: defaultResult, options: options);

        private static MessageBoxResult ShowCore(Window owner, string messageBoxText, string caption = "", string[] labels = null, MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None, MessageBoxResult defaultResult = MessageBoxResult.None, MessageBoxOptions options = MessageBoxOptions.None)
        {
            // Checked before any thread work. With DisableMessage set, this returns OK even from a
            // background thread, and even for a YesNo box, which shows no OK button.
            if (DisableMessage == true)
            {
                return MessageBoxResult.OK;
            }

            // Can crash mysteriously if not on source thread
            if (Application.Current.Dispatcher.CheckAccess() == true)
            {
                return WPFMessageBoxWindow.Show(messageBoxWindow =>
                {
                    // Owner is set only for a loaded window, because WPF refuses an owner that has
                    // not been shown. Otherwise the box opens without an owner.
                    if (owner != null && owner.IsLoaded == true)
                    {
                        messageBoxWindow.Owner = owner;
                    }
                },
                messageBoxText, caption, button, icon, defaultResult, options, labels);
            }
            else
            {
                // Only a placeholder: Invoke runs the delegate to completion before it returns, so
                // the value read below is the one the nested call set.
                MessageBoxResult mbResult = MessageBoxResult.Cancel;
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate ()
                {
                    // The nested call now passes the CheckAccess test and takes the first branch.
                    // The owner's IsLoaded is then read on the UI thread.
                    mbResult = ShowCore(owner, messageBoxText, caption, labels, button, icon, defaultResult, options);
                });
                return mbResult;
            }
        }
    }
}
