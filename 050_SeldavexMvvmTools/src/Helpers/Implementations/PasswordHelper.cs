/*
 * Connects a WPF PasswordBox to a consumer object through attached properties, so the consumer can
 * read, seed and clear the password without a binding on it. Setting a consumer on a PasswordBox
 * runs a change callback. The callback detaches the previous consumer, gives the new one a getter
 * delegate and its initial password, subscribes a stored reset action to its reset event, and
 * forwards PasswordChanged to it. A private attached property holds one reset action per box,
 * which both consumer variants share. The members ending in "2" repeat the same flow against a
 * second consumer interface.
 */
namespace Seldavex.MvvmTools.Helpers.Implementations
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public static class PasswordHelper
    {
        public static readonly DependencyProperty PasswordConsumerProperty =
            DependencyProperty.RegisterAttached("PasswordConsumer",
                typeof(IPasswordConsumer),
                typeof(PasswordHelper),
                new PropertyMetadata(null, PaswordConsumerPropertyChangedCallback));

        /// <summary>
        /// Elements other than PasswordBox are ignored. The old consumer is detached before the new
        /// one is attached, so only the current consumer holds the getter and receives events.
        /// </summary>
        private static void PaswordConsumerPropertyChangedCallback(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            if (dependencyObject is PasswordBox passwordBox)
            {
                // The reset action is created once per box and stored, so the same delegate
                // instance is used for both += and -=. A fresh lambda on each call would not match
                // on removal and would leave the old subscription in place.
                if (GetResetAction(passwordBox) == null)
                {
                    SetResetAction(passwordBox, (() =>
                    {
                        passwordBox.Password = "";
                    }));
                }

                if (dependencyPropertyChangedEventArgs.OldValue is IPasswordConsumer oldPasswordConsumer)
                {
                    // Clearing the getter stops a detached consumer from reading this box's
                    // password.
                    oldPasswordConsumer.GetPassword = null;
                    // del
                    oldPasswordConsumer.ResetPassword -= GetResetAction(passwordBox);
                    passwordBox.PasswordChanged -= PasswordBoxOnPasswordChanged;
                }

                if (dependencyPropertyChangedEventArgs.NewValue is IPasswordConsumer newPasswordConsumer)
                {
                    newPasswordConsumer.GetPassword = () => passwordBox.Password;
                    passwordBox.Password = newPasswordConsumer.InitialPassword;
                    // Selecting the seeded text lets the user's first keystroke replace it.
                    passwordBox.SelectAll();
                    // add
                    newPasswordConsumer.ResetPassword += GetResetAction(passwordBox);
                    passwordBox.PasswordChanged += PasswordBoxOnPasswordChanged;
                    // Initialized is set only after the getter, the initial text, the reset hook
                    // and change forwarding are all in place.
                    newPasswordConsumer.Initialized = true;
                }
            }
        }

        public static readonly DependencyProperty PasswordConsumerProperty2 =
            DependencyProperty.RegisterAttached("PasswordConsumer2",
                typeof(IPasswordConsumer2),
                typeof(PasswordHelper),
                new PropertyMetadata(null, PaswordConsumer2PropertyChangedCallback));

        private static void PaswordConsumer2PropertyChangedCallback(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            if (dependencyObject is PasswordBox passwordBox)
            {
                // Because of this null check, a box carrying both consumer properties reuses the
                // one action already stored.
                if (GetResetAction(passwordBox) == null)
                {
                    SetResetAction(passwordBox, (() =>
                    {
                        passwordBox.Password = "";
                    }));
                }

                if (dependencyPropertyChangedEventArgs.OldValue is IPasswordConsumer2 oldPasswordConsumer)
                {
                    oldPasswordConsumer.GetPassword2 = null;
                    // del
                    oldPasswordConsumer.ResetPassword2 -= GetResetAction(passwordBox);
                    passwordBox.PasswordChanged -= PasswordBoxOnPasswordChanged2;
                }

                if (dependencyPropertyChangedEventArgs.NewValue is IPasswordConsumer2 newPasswordConsumer)
                {
                    newPasswordConsumer.GetPassword2 = () => passwordBox.Password;
                    passwordBox.Password = newPasswordConsumer.InitialPassword2;
                    passwordBox.SelectAll();
                    // add
                    newPasswordConsumer.ResetPassword2 += GetResetAction(passwordBox);
                    passwordBox.PasswordChanged += PasswordBoxOnPasswordChanged2;
                    newPasswordConsumer.Initialized2 = true;
                }
            }
        }

        private static void PasswordBoxOnPasswordChanged(object sender, RoutedEventArgs routedEventArgs)
        {
            if (sender is PasswordBox passwordBox)
            {
                // The consumer is looked up from the box at event time rather than captured, so
                // after a swap events reach the new consumer. The null-conditionals skip the call
                // when no consumer or no handler is set.
                GetPasswordConsumer(passwordBox)?.PasswordChanged?.Invoke();
            }
        }

        private static void PasswordBoxOnPasswordChanged2(object sender, RoutedEventArgs routedEventArgs)
        {
            if (sender is PasswordBox passwordBox)
            {
                GetPasswordConsumer2(passwordBox)?.PasswordChanged2?.Invoke();
            }
        }

        public static void SetPasswordConsumer(DependencyObject element, IPasswordConsumer value)
        {
            element.SetValue(PasswordConsumerProperty, value);
        }

        public static void SetPasswordConsumer2(DependencyObject element, IPasswordConsumer2 value)
        {
            element.SetValue(PasswordConsumerProperty2, value);
        }

        /// <summary>
        /// This property is private, so only this class stores or reads the per-box reset action.
        /// </summary>
        private static readonly DependencyProperty ResetActionProperty =
            DependencyProperty.RegisterAttached("ResetAction",
                typeof(Action),
                typeof(PasswordHelper),
                new PropertyMetadata(null));

        private static void SetResetAction(DependencyObject element, Action value)
        {
            element.SetValue(ResetActionProperty, value);
        }

        private static Action GetResetAction(DependencyObject element)
        {
            return (Action)element.GetValue(ResetActionProperty);
        }

        /// <summary>
        /// Set and Get pairs like this one follow the attached-property accessor pattern, which
        /// lets XAML set the consumer on a PasswordBox.
        /// </summary>
        public static IPasswordConsumer GetPasswordConsumer(DependencyObject element)
        {
            return (IPasswordConsumer)element.GetValue(PasswordConsumerProperty);
        }

        public static IPasswordConsumer2 GetPasswordConsumer2(DependencyObject element)
        {
            return (IPasswordConsumer2)element.GetValue(PasswordConsumerProperty2);
        }
    }
}
