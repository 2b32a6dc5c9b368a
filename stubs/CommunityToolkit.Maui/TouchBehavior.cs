// Stand-in for CommunityToolkit.Maui's TouchBehavior (the package is not served here): the commands a
// tap or a long press on the view runs. It takes the view's binding context, so
// Command="{Binding ...}" binds as on a device. The headless host has no touch: a test runs the command.
namespace CommunityToolkit.Maui.Behaviors
{
    public class TouchBehavior : Behavior<VisualElement>
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(System.Windows.Input.ICommand), typeof(TouchBehavior));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TouchBehavior));

        public static readonly BindableProperty LongPressCommandProperty =
            BindableProperty.Create(nameof(LongPressCommand), typeof(System.Windows.Input.ICommand), typeof(TouchBehavior));

        public static readonly BindableProperty LongPressCommandParameterProperty =
            BindableProperty.Create(nameof(LongPressCommandParameter), typeof(object), typeof(TouchBehavior));

        public static readonly BindableProperty LongPressDurationProperty =
            BindableProperty.Create(nameof(LongPressDuration), typeof(int), typeof(TouchBehavior), 500);

        public System.Windows.Input.ICommand? Command
        {
            get => (System.Windows.Input.ICommand?)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object? CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public System.Windows.Input.ICommand? LongPressCommand
        {
            get => (System.Windows.Input.ICommand?)GetValue(LongPressCommandProperty);
            set => SetValue(LongPressCommandProperty, value);
        }

        public object? LongPressCommandParameter
        {
            get => GetValue(LongPressCommandParameterProperty);
            set => SetValue(LongPressCommandParameterProperty, value);
        }

        /// <summary>
        /// This is stored but never read, since no press is timed here. In the toolkit it is the
        /// number of milliseconds a press must last before LongPressCommand runs.
        /// </summary>
        public int LongPressDuration
        {
            get => (int)GetValue(LongPressDurationProperty);
            set => SetValue(LongPressDurationProperty, value);
        }

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnViewBindingContextChanged;
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            bindable.BindingContextChanged -= OnViewBindingContextChanged;
            base.OnDetachingFrom(bindable);
        }

        private void OnViewBindingContextChanged(object? sender, EventArgs e)
        {
            BindingContext = ((BindableObject)sender!).BindingContext;
        }
    }
}
