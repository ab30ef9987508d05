using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace FenvaTo.Models
{
    /// <summary>
    /// A named set of bindings. SessionId lives only as long as the process; id is the saved one.
    /// </summary>
    public class Profile : DependencyObject
    {
        public static readonly DependencyProperty SessionIdProperty = DependencyProperty.Register("SessionId", typeof(int), typeof(Profile));

        public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(Profile));

        public static readonly DependencyProperty BindingsProperty = DependencyProperty.Register("Bindings", typeof(ObservableCollection<JoystickBinding>), typeof(Profile));

        public static readonly DependencyProperty IsDefaultProperty = DependencyProperty.Register("IsDefault", typeof(bool), typeof(Profile), new PropertyMetadata(false));

        public Guid id = Guid.NewGuid();

        public int SessionId
        {
            get { return (int)GetValue(SessionIdProperty); }
            set { SetValue(SessionIdProperty, value); }
        }

        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        public ObservableCollection<JoystickBinding> Bindings
        {
            get { return (ObservableCollection<JoystickBinding>)GetValue(BindingsProperty); }
            set { SetValue(BindingsProperty, value); }
        }

        public bool IsDefault
        {
            get { return (bool)GetValue(IsDefaultProperty); }
            set { SetValue(IsDefaultProperty, value); }
        }

        public Profile(int sessionId)
        {
            this.SessionId = sessionId;
        }
    }
}
