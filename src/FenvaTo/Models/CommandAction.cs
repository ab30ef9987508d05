/*
 * Pairs a name with an action that takes an AdditionalCommand, storing both as WPF dependency
 * properties; the constructor sets both.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace FenvaTo.Models{
  public class CommandAction : DependencyObject {
    /// <summary>
    /// Registered under the lowercase name "name" with an empty-string default. Action has no
    /// default, so it is null until set.
    /// </summary>
    public static readonly DependencyProperty NameProperty = DependencyProperty.Register("name", typeof(string), typeof(CommandAction), new PropertyMetadata(""));
    public string Name { get { return (string)GetValue(NameProperty); } set { SetValue(NameProperty, value); } }
    public static readonly DependencyProperty ActionProperty = DependencyProperty.Register("action", typeof(Action<AdditionalCommand>), typeof(CommandAction));
    public Action<AdditionalCommand> Action { get { return (Action<AdditionalCommand>)GetValue(ActionProperty); } set { SetValue(ActionProperty, value); } }
    public CommandAction(string name, Action<AdditionalCommand> action) {
      Name = name;
      Action = action;
    }
  }
}
