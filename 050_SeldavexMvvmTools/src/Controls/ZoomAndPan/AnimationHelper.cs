using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Seldavex.MvvmTools.Controls.ZoomAndPan;

/// <summary>
/// Animates a double dependency property. On completion it keeps the final value as a local value
/// and removes the animation.
/// </summary>
public static class AnimationHelper
{
    /// <summary>Starts an animation.</summary>
    /// <param name="animatableElement">The element.</param>
    /// <param name="dependencyProperty">The dependency property.</param>
    /// <param name="toValue">The final value.</param>
    /// <param name="animationDurationSeconds">The animation duration.</param>
    public static void StartAnimation(UIElement animatableElement, DependencyProperty dependencyProperty, double toValue
        , double animationDurationSeconds
    )
    {
        StartAnimation(animatableElement, dependencyProperty, toValue, animationDurationSeconds, null);
    }

    /// <summary>Starts an animation.</summary>
    /// <param name="animatableElement">The element.</param>
    /// <param name="dependencyProperty">The dependency property.</param>
    /// <param name="toValue">The final value.</param>
    /// <param name="animationDurationSeconds">The animation duration.</param>
    /// <param name="completedEvent">The delegate for the completed event.</param>
    public static void StartAnimation(UIElement animatableElement, DependencyProperty dependencyProperty, double toValue
        , double animationDurationSeconds, EventHandler completedEvent
    )
    {
        // Starts from the current effective value, so interrupting a running animation continues
        // from where it is. The property must be of type double or the cast throws.
        var valueSource = (double)animatableElement.GetValue(dependencyProperty);

        var animation = new DoubleAnimation
        {
            From = valueSource,
            To = toValue,
            Duration = TimeSpan.FromSeconds(animationDurationSeconds),
        };

        animation.Completed += delegate(object sender, EventArgs e)
        {
            // While the animation still holds, GetValue returns its final value. Storing that
            // locally before removal stops the property snapping back to its old base value.
            animatableElement.SetValue(dependencyProperty, animatableElement.GetValue(dependencyProperty));
            // Removing the held animation lets later SetValue calls take effect.
            CancelAnimation(animatableElement, dependencyProperty);
            completedEvent?.Invoke(sender, e);
        };

        // The handler is attached first because a frozen timeline accepts no new handlers.
        animation.Freeze();
        animatableElement.BeginAnimation(dependencyProperty, animation);
    }

    /// <summary>Cancels an animation.</summary>
    /// <param name="animatableElement">The element.</param>
    /// <param name="dependencyProperty">The dependency property.</param>
    public static void CancelAnimation(UIElement animatableElement, DependencyProperty dependencyProperty)
    {
        // A null animation removes any animation on the property, and the base value shows again.
        animatableElement.BeginAnimation(dependencyProperty, null);
    }
}
